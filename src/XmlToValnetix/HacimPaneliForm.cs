/*
 * Shows the host's volume calculations (HacimHesabi) in a grid and lets the user rename them, pick
 * a base and a comparison surface, and set cut and fill factors. All data comes through the
 * constructor's delegates, and the list from the first one is changed in place. Doldur is the
 * single refresh path: it recomputes stale results, builds a signature and rebuilds the combo
 * items, rows and summary. An 800 ms timer calls it unforced, so the grid is rebuilt only when the
 * signature changes. Cell edits write back to the calculation, call the change callback and queue
 * a forced refresh, while _dolduruluyor keeps refresh-driven cell writes from counting as edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Çizimdeki yüzeyler arasındaki kazı/dolgu hacim hesaplarını listeleyen ve düzenleyen panel.
    /// Sonuçlar zamanlayıcıyla denetlenir ve değiştiklerinde tablo yenilenir;
    /// her değişiklikten sonra değişti geri çağrısı çağrılır.
    /// </summary>
    [DesignerCategory("Code")]
    public class HacimPaneliForm : OlcekliForm
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Color KaziRengi = Color.FromArgb(205, 70, 60);
        private static readonly Color DolguRengi = Color.FromArgb(60, 150, 80);

        /// <summary>
        /// Column indexes, which must match the order of the AddRange call in the constructor;
        /// HucreDegisti uses the literals 0–4 and PanoyaKopyala and GrafikCiz use 11, which equal
        /// AdS..DolguFS and GrafikS.
        /// </summary>
        private const int AdS = 0, TabanS = 1, KarsS = 2, KaziFS = 3, DolguFS = 4, AlanS = 5,
            KaziAlanS = 6, DolguAlanS = 7, KaziS = 8, DolguS = 9, NetS = 10,
            GrafikS = 11, DurumS = 12;

        private readonly DataGridView _tablo = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersWidth = 24,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            BackgroundColor = SystemColors.Window,
            EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2,
        };

        private readonly Label _ozet = new Label
        {
            Dock = DockStyle.Bottom,
            Height = 46,
            Padding = new Padding(8, 6, 8, 0),
            Font = new Font(SystemFonts.MessageBoxFont, FontStyle.Bold),
        };

        private readonly Func<List<HacimHesabi>> _hesaplar;
        private readonly Func<IEnumerable<YuzeyNesnesi>> _yuzeyler;
        private readonly Action _degisti;
        private readonly Action _tabloEkle;
        private readonly Action _yuzeyleriEsitle;
        private readonly Action<HacimHesabi> _yuzeyiSil;
        private readonly DataGridViewComboBoxColumn _taban;
        private readonly DataGridViewComboBoxColumn _kars;
        /// <summary>
        /// A Windows Forms timer, so Tick and the Doldur call it triggers run on the UI thread.
        /// </summary>
        private readonly Timer _zamanlayici = new Timer { Interval = 800 };
        /// <summary>
        /// Signature of the last rendered state; it stays null until the first refresh, so the
        /// first call always rebuilds.
        /// </summary>
        private string _imza;
        /// <summary>
        /// Stays true while Doldur writes cell values, so the CellValueChanged events this raises
        /// are ignored by HucreDegisti.
        /// </summary>
        private bool _dolduruluyor;

        /// <summary>
        /// Only the first two delegates are called without a null check, on every refresh; the four
        /// Action callbacks are all invoked with ?. and may be null.
        /// </summary>
        public HacimPaneliForm(Func<List<HacimHesabi>> hesaplar, Func<IEnumerable<YuzeyNesnesi>> yuzeyler,
            Action degisti, Action tabloEkle, Action yuzeyleriEsitle = null,
            Action<HacimHesabi> yuzeyiSil = null)
        {
            _hesaplar = hesaplar;
            _yuzeyler = yuzeyler;
            _degisti = degisti;
            _tabloEkle = tabloEkle;
            _yuzeyleriEsitle = yuzeyleriEsitle;
            _yuzeyiSil = yuzeyiSil;
            Text = "Hacim Paneli";
            ClientSize = new Size(1320, 360);
            MinimumSize = new Size(800, 240);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;

            var arac = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            Buton(arac, "Yeni Hacim Hesabı", "İki yüzey arasında yeni bir kazı/dolgu hesabı ekler", YeniHesap);
            Buton(arac, "Sil", "Seçili hacim hesabını siler", Sil);
            arac.Items.Add(new ToolStripSeparator());
            Buton(arac, "Yeniden Hesapla", "Bütün hesapları yeniden hesaplar", () => Doldur(true));
            Buton(arac, "Tabloyu Çizime Ekle", "Hacim hesaplarını dinamik tablo olarak çizime yerleştirir",
                () => _tabloEkle?.Invoke());
            Buton(arac, "Panoya Kopyala", "Tabloyu Excel'e yapıştırılabilir biçimde panoya kopyalar", PanoyaKopyala);

            _taban = new DataGridViewComboBoxColumn
            {
                HeaderText = "Taban Yüzey", Width = 140,
                FlatStyle = FlatStyle.Flat, SortMode = DataGridViewColumnSortMode.NotSortable,
            };
            _kars = new DataGridViewComboBoxColumn
            {
                HeaderText = "Karşılaştırma Yüzeyi", Width = 140,
                FlatStyle = FlatStyle.Flat, SortMode = DataGridViewColumnSortMode.NotSortable,
            };
            _tablo.Columns.AddRange(new DataGridViewColumn[]
            {
                Kol("Ad", 110, false, false),
                _taban,
                _kars,
                Kol("Kazı F.", 55, false, true),
                Kol("Dolgu F.", 55, false, true),
                Kol("2B Alan (m²)", 85, true, true),
                Kol("Kazı Alanı (m²)", 85, true, true),
                Kol("Dolgu Alanı (m²)", 85, true, true),
                Kol("Kazı (m³)", 85, true, true),
                Kol("Dolgu (m³)", 85, true, true),
                Kol("Net (m³)", 125, true, true),
                Kol("Net Grafiği", 110, true, false),
                Kol("Durum", 120, true, false),
            });
            _tablo.Columns[KaziS].DefaultCellStyle.ForeColor = KaziRengi;
            _tablo.Columns[DolguS].DefaultCellStyle.ForeColor = DolguRengi;
            // Setting a combo value also commits it through the handler below, so HucreDegisti
            // runs as soon as the user picks an item.
            _tablo.CellValueChanged += HucreDegisti;
            // Combo kutusu seçimi anında eklensin (aksi halde yalnız satır/hücre
            // değişiminde uygulanırdı).
            _tablo.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (_tablo.IsCurrentCellDirty && _tablo.CurrentCell is DataGridViewComboBoxCell)
                    _tablo.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            // Grid data errors, such as a combo value missing from its Items, are swallowed
            // instead of raising an exception.
            _tablo.DataError += (s, e) => { e.ThrowException = false; };
            _tablo.CellPainting += GrafikCiz;

            // The fill-docked grid is added before the bottom label and the tool strip, so docking
            // lays those out first and the grid takes the remaining space.
            Controls.Add(_tablo);
            Controls.Add(_ozet);
            Controls.Add(arac);

            _zamanlayici.Tick += (s, e) => Doldur(false);
            // The first refresh is forced before the timer starts, and the timer is disposed when
            // the form closes.
            Load += (s, e) => { Doldur(true); _zamanlayici.Start(); };
            FormClosed += (s, e) => _zamanlayici.Dispose();
        }

        /// <summary>
        /// Creates a text-only tool strip button whose click runs the given action; the constructor
        /// ignores the returned button.
        /// </summary>
        private static ToolStripButton Buton(ToolStrip arac, string metin, string ipucu, Action eylem)
        {
            var buton = new ToolStripButton(metin)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                ToolTipText = ipucu,
            };
            buton.Click += (s, e) => eylem();
            arac.Items.Add(buton);
            return buton;
        }

        /// <summary>
        /// Read-only columns get a light grey background to set them apart from editable ones; sag
        /// right-aligns numeric columns.
        /// </summary>
        private static DataGridViewTextBoxColumn Kol(string baslik, int genislik, bool salt, bool sag = false)
        {
            var kolon = new DataGridViewTextBoxColumn
            {
                HeaderText = baslik,
                Width = genislik,
                ReadOnly = salt,
                SortMode = DataGridViewColumnSortMode.NotSortable,
            };
            if (sag) kolon.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            if (salt) kolon.DefaultCellStyle.BackColor = Color.FromArgb(248, 248, 248);
            return kolon;
        }

        /// <summary>
        /// Returns the host's live list, so Add and Remove in YeniHesap and Sil change the host
        /// data; a null from the host yields a new empty list on each call.
        /// </summary>
        private List<HacimHesabi> Hesaplar => _hesaplar() ?? new List<HacimHesabi>();

        private IEnumerable<YuzeyNesnesi> GirdiYuzeyleri()
        {
            // Surfaces that carry a HacimKaynagi are left out, so they are never offered as inputs
            // to a calculation.
            return (_yuzeyler() ?? Enumerable.Empty<YuzeyNesnesi>()).Where(y => y.HacimKaynagi == null);
        }

        private List<string> YuzeyAdlari()
        {
            // Empty names are dropped and duplicates removed, keeping first-seen order; YeniHesap
            // relies on this to find two distinct names.
            return GirdiYuzeyleri()
                .Select(YuzeyBoykesiti.YuzeyAdiAl)
                .Where(a => !string.IsNullOrEmpty(a))
                .Distinct()
                .ToList();
        }

        private static string S(double d, string bicim = "#,##0.00")
        {
            // NaN becomes an empty cell. Invariant culture fixes separators: 1234.5 gives
            // "1,234.50", and with "0.###" 1.25 gives "1.25" and 1 gives "1".
            return double.IsNaN(d) ? "" : d.ToString(bicim, Inv);
        }

        private void Doldur(bool zorla)
        {
            if (_tablo.IsCurrentCellInEditMode) return; // düzenleme sürerken tabloyu yenileme
            var hesaplar = Hesaplar;
            var adlar = YuzeyAdlari();
            // Güncel olmayan hesapları yeniden hesapla
            if (hesaplar.Any(h => !h.Guncel))
            {
                Cursor = Cursors.WaitCursor;
                // Every calculation's Sonuc is called once any is stale; the finally restores the
                // cursor even if a calculation throws.
                try { foreach (var h in hesaplar) h.Sonuc(); }
                finally { Cursor = Cursors.Default; }
            }
            // For example, results with signatures "a" and "b" and surfaces X and Y give
            // "a§b|X,Y", so a changed result or surface name list triggers a rebuild.
            var imza = string.Join("§", hesaplar.Select(h => h.SonucImzasi())) + "|" + string.Join(",", adlar);
            if (!zorla && imza == _imza) return;
            _imza = imza;
            // The surface sync callback runs only when the grid is actually rebuilt, before the
            // rows are recreated.
            _yuzeyleriEsitle?.Invoke();

            _dolduruluyor = true;
            try
            {
                // The selected row index is remembered so selection can be restored after
                // Rows.Clear.
                int secili = _tablo.CurrentRow == null ? -1 : _tablo.CurrentRow.Index;
                _taban.Items.Clear();
                _kars.Items.Clear();
                // Names already used by calculations are added even if their surface is gone, so
                // every cell value exists in the combo items; the empty entry matches the ""
                // written for null surfaces.
                var tumAdlar = adlar.Concat(hesaplar.SelectMany(h => new[] { h.TabanYuzey, h.KarsilastirmaYuzeyi }))
                                    .Where(a => !string.IsNullOrEmpty(a)).Distinct().ToList();
                _taban.Items.Add(""); _kars.Items.Add("");
                foreach (var a in tumAdlar) { _taban.Items.Add(a); _kars.Items.Add(a); }

                _tablo.Rows.Clear();
                double toplamKazi = 0, toplamDolgu = 0, toplamAlan = 0;
                foreach (var h in hesaplar)
                {
                    // Sonuc is called again per row; its Hata decides whether the row shows
                    // numbers or a warning.
                    var nokta = h.Sonuc();
                    var indeks = _tablo.Rows.Add();
                    var row = _tablo.Rows[indeks];
                    row.Tag = h;
                    row.Cells[AdS].Value = h.Ad;
                    row.Cells[TabanS].Value = h.TabanYuzey ?? "";
                    row.Cells[KarsS].Value = h.KarsilastirmaYuzeyi ?? "";
                    row.Cells[KaziFS].Value = S(h.KaziFaktoru, "0.###");
                    row.Cells[DolguFS].Value = S(h.DolguFaktoru, "0.###");
                    // Only rows without an error add to the totals; error rows leave the area and
                    // volume cells blank.
                    if (nokta.Hata == null)
                    {
                        row.Cells[AlanS].Value = S(nokta.Alan2B);
                        row.Cells[KaziAlanS].Value = S(nokta.KaziAlani);
                        row.Cells[DolguAlanS].Value = S(nokta.DolguAlani);
                        row.Cells[KaziS].Value = S(h.Kazi);
                        row.Cells[DolguS].Value = S(h.Dolgu);
                        // Net is shown as a magnitude with its side: −12.5 gives "12.50 (Dolgu)"
                        // in fill colour, and exactly zero counts as Kazı.
                        row.Cells[NetS].Value = S(Math.Abs(h.Net)) + (h.Net >= 0 ? " (Kazı)" : " (Dolgu)");
                        row.Cells[NetS].Style.ForeColor = h.Net >= 0 ? KaziRengi : DolguRengi;
                        row.Cells[DurumS].Value = "Güncel";
                        toplamKazi += h.Kazi;
                        toplamDolgu += h.Dolgu;
                        toplamAlan += nokta.Alan2B;
                    }
                    else
                    {
                        row.Cells[DurumS].Value = "⚠ " + nokta.Hata;
                        row.Cells[DurumS].Style.ForeColor = Color.DarkOrange;
                    }
                }
                // Selection is restored by position, not by calculation, and is dropped if fewer
                // rows remain.
                if (secili >= 0 && secili < _tablo.Rows.Count)
                    _tablo.CurrentCell = _tablo.Rows[secili].Cells[0];

                // The summary net is total cut minus total fill: cut 100 and fill 40 give "60.00
                // m³ (kazı fazlası)".
                _ozet.Text = hesaplar.Count == 0
                    ? "Hacim hesabı yok. \"Yeni Hacim Hesabı\" ile taban (mevcut) ve karşılaştırma (proje) yüzeyini seçin."
                    : "Toplam   2B alan: " + S(toplamAlan) + " m²     Kazı: " + S(toplamKazi) + " m³     Dolgu: " + S(toplamDolgu)
                      + " m³     Net: " + S(Math.Abs(toplamKazi - toplamDolgu)) + " m³ "
                      + (toplamKazi - toplamDolgu >= 0 ? "(kazı fazlası)" : "(dolgu fazlası)");
            }
            finally { _dolduruluyor = false; }
        }

        // ---- düzenleme ----

        private void HucreDegisti(object sender, DataGridViewCellEventArgs e)
        {
            // Header-row events and writes made by Doldur are ignored.
            if (_dolduruluyor || e.RowIndex < 0) return;
            var h = _tablo.Rows[e.RowIndex].Tag as HacimHesabi;
            if (h == null) return;
            string metin = Convert.ToString(_tablo.Rows[e.RowIndex].Cells[e.ColumnIndex].Value, Inv) ?? "";
            switch (e.ColumnIndex)
            {
                // A blank or whitespace name keeps the previous name.
                case 0: h.Ad = metin.Trim().Length > 0 ? metin.Trim() : h.Ad; break;
                // Clearing a combo stores an empty string, not null.
                case 1: h.TabanYuzey = metin; break;
                case 2: h.KarsilastirmaYuzeyi = metin; break;
                case 3:
                case 4:
                    // A comma is read as a decimal point, so "1,25" gives 1.25; unparsable or
                    // non-positive input is ignored and the refresh shows the old factor again.
                    if (double.TryParse(metin.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float, Inv, out double f)
                        && f > 0)
                    {
                        if (e.ColumnIndex == 3) h.KaziFaktoru = f; else h.DolguFaktoru = f;
                    }
                    break;
                // Other columns return without calling the change callback or refreshing.
                default: return;
            }
            _degisti?.Invoke();
            // The refresh is queued with BeginInvoke so rows are not cleared while the grid is
            // still raising the event for one of them.
            BeginInvoke(new Action(() => Doldur(true)));
        }

        private void YeniHesap()
        {
            var adlar = YuzeyAdlari();
            // At least two distinct surface names are needed for a base and a different comparison
            // surface.
            if (adlar.Count < 2)
            {
                MessageBox.Show(this, "Hacim hesabı için çizimde en az iki yüzey olmalı.", "Hacim Paneli",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            var hesaplar = Hesaplar;
            string ad = "Hacim " + (hesaplar.Count + 1);
            // Takes the first free name from Count+1 upward: with "Hacim 1" and "Hacim 3" present,
            // "Hacim 3" is taken, so "Hacim 4" is chosen.
            for (int i = hesaplar.Count + 2; hesaplar.Any(h => h.Ad == ad); i++) ad = "Hacim " + i;
            // The comparison surface defaults to the first input surface with a KoridorKaynagi,
            // else the second name; the base is the first name that differs from it.
            var koridorYuzeyi = GirdiYuzeyleri().FirstOrDefault(y => y.KoridorKaynagi != null);
            string kars = koridorYuzeyi != null ? YuzeyBoykesiti.YuzeyAdiAl(koridorYuzeyi) : adlar[1];
            string taban = adlar.First(a => a != kars);
            hesaplar.Add(new HacimHesabi { Ad = ad, TabanYuzey = taban, KarsilastirmaYuzeyi = kars });
            _degisti?.Invoke();
            Doldur(true);
            // The new calculation is last in the list, so its row is the last row after the forced
            // refresh.
            _tablo.CurrentCell = _tablo.Rows[_tablo.Rows.Count - 1].Cells[0];
        }

        private void Sil()
        {
            var h = (_tablo.CurrentRow == null ? null : _tablo.CurrentRow.Tag) as HacimHesabi;
            if (h == null) return;
            // Checks whether any surface was generated from this exact calculation, compared by
            // reference.
            bool yuzeyVarMi = (_yuzeyler() ?? Enumerable.Empty<YuzeyNesnesi>()).Any(y => ReferenceEquals(y.HacimKaynagi?.Hesap, h));
            if (yuzeyVarMi)
            {
                var sonuc = MessageBox.Show(this,
                    "\"" + h.Ad + "\" hacim hesabı silinecek.\n\n" +
                    "Hacim yüzeyi de çizimden silinsin mi?\n\n" +
                    "Evet: hesap ve yüzey silinir.\nHayır: yalnız hesap silinir, yüzey çizimde (artık güncellenmeyen) yüzey olarak kalır.",
                    "Hacim Paneli", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (sonuc == DialogResult.Cancel) return;
                // Yes lets the host delete the generated surface; No unlinks it so it stays as a
                // plain surface; Cancel aborts before anything is removed.
                if (sonuc == DialogResult.Yes) _yuzeyiSil?.Invoke(h);
                else foreach (var y in (_yuzeyler() ?? Enumerable.Empty<YuzeyNesnesi>()).Where(y => ReferenceEquals(y.HacimKaynagi?.Hesap, h)))
                    y.HacimKaynagi = null;
            }
            else if (MessageBox.Show(this, "\"" + h.Ad + "\" hacim hesabı silinsin mi?", "Hacim Paneli",
                         MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // Removed from the host's live list, then the host is notified and the grid rebuilt.
            Hesaplar.Remove(h);
            _degisti?.Invoke();
            Doldur(true);
        }

        // ---- dışa aktar ----

        private void PanoyaKopyala()
        {
            // Builds tab-separated text, a header line, one line per row and the summary last, so
            // it pastes into spreadsheet columns; the graph column is skipped because it has no
            // text.
            var sb = new StringBuilder();
            sb.AppendLine(string.Join("\t", _tablo.Columns.Cast<DataGridViewColumn>()
                .Where(k => k.Index != 11).Select(k => k.HeaderText)));
            foreach (DataGridViewRow satir in _tablo.Rows)
                sb.AppendLine(string.Join("\t", satir.Cells.Cast<DataGridViewCell>()
                    .Where(c => c.ColumnIndex != 11).Select(c => Convert.ToString(c.Value, Inv))));
            sb.AppendLine(_ozet.Text);
            Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// Custom-paints the graph column as a bar from the cell centre, sized by |Net| relative to
        /// the largest |Net| among error-free calculations, drawn right for cut and left for fill.
        /// </summary>
        private void GrafikCiz(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != 11) return;
            var h = _tablo.Rows[e.RowIndex].Tag as HacimHesabi;
            if (h == null) return;
            e.PaintBackground(e.CellBounds, true);
            if (h.Sonuc().Hata == null)
            {
                double enbuyuk = Hesaplar.Where(x => x.Sonuc().Hata == null)
                                    .Select(x => Math.Abs(x.Net)).DefaultIfEmpty(0).Max();
                var dikd = Rectangle.Inflate(e.CellBounds, -6, -5);
                int orta = dikd.Left + dikd.Width / 2;
                // With every net near zero no bar is drawn, which avoids dividing by zero; the
                // centre line is still drawn.
                if (enbuyuk > 1e-9)
                {
                    // For example, with an inner width of 98, a largest |Net| of 200 and Net −50,
                    // the width is round(49·50/200) = 12, drawn from the centre minus 12.
                    int genislik = (int)Math.Round(dikd.Width / 2.0 * Math.Abs(h.Net) / enbuyuk);
                    using (var firca = new SolidBrush(h.Net >= 0 ? KaziRengi : DolguRengi))
                        e.Graphics.FillRectangle(firca, h.Net >= 0 ? orta : orta - genislik, dikd.Top, genislik, dikd.Height);
                }
                e.Graphics.DrawLine(SystemPens.ControlDarkDark, orta, dikd.Top - 2, orta, dikd.Bottom + 2);
            }
            // Marking the event handled stops default painting, so error rows show only the
            // background.
            e.Handled = true;
        }
    }
}
