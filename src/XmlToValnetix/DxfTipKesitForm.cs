/*
 * Loads the entities of a DXF document into a drawing panel and groups them into layers through
 * TipKesitDxfDonusturucu. The user gives each layer a role, then enters or picks the axis X, the
 * project elevation Y, a simplification tolerance, a vertical exaggeration and the slope option.
 * Every change to these inputs goes through Guncelle. It rebuilds the platform definition with
 * Olustur and passes it to the preview and the status label, and the panel's overlay paint draws
 * the extracted section lines and the axis marker. The _dolduruluyor flag holds back those
 * rebuilds while the code itself writes boxes or table rows. Panel history changes rebuild the
 * layers but keep each layer's role by name. Tamam publishes Platform only when a definition could
 * be built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using netDxf;
using netDxf.Tables;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// DXF çiziminin katmanlarından tip kesit (platform) tanımı üretir. Her katmana bir kullanım
    /// (ana tanım, alt tanım ya da kullanma) verilir; eksen ve proje kotu girilir ya da ekrandan seçilir.
    /// Çizim tarafı <see cref="TipKesitDxfDonusturucu"/>'da.
    /// </summary>
    [DesignerCategory("Code")]
    public class DxfTipKesitForm : OlcekliForm
    {
        /// <summary>
        /// Each name's position in this array is used as the DxfKatmanRolu value in both
        /// directions: the table fill indexes by the role, and the cell handler casts the found
        /// index back to a role. The order must therefore follow the enum.
        /// </summary>
        private static readonly string[] RolAdlari = { "Kullanma", "Ana tanım (TANIM)", "Alt tanım" };
        /// <summary>
        /// Builds a right-aligned numeric input box, 90 pixels wide, with an optional starting
        /// text.
        /// </summary>
        private static TextBox SayiKutusu(string metin = "") =>
            new() { Width = 90, Text = metin, TextAlign = HorizontalAlignment.Right };

        private readonly CizimPaneli _panel = new() { Dock = DockStyle.Fill, BackColor = Color.White };
        private readonly TipKesitOnizleme _onizleme = new() { Dock = DockStyle.Fill, BosMetin = "Ana tanım katmanı seçilmedi." };
        /// <summary>
        /// Row i of the layer table always shows element i of this list, and the cell handler
        /// depends on that. The list is refilled in place rather than replaced.
        /// </summary>
        private readonly List<DxfKesitKatmani> _katmanlar;
        private readonly DataGridView _katmanTablosu = new()
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.CellSelect,
            MultiSelect = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            BackgroundColor = SystemColors.Window,
        };
        private readonly TextBox _adKutu = new() { Width = 240 };
        private readonly TextBox _eksenKutu = SayiKutusu();
        private readonly TextBox _kotKutu = SayiKutusu();
        /// <summary>
        /// The default of 0.01 is the same value every Oku call falls back to when this box cannot
        /// be parsed.
        /// </summary>
        private readonly TextBox _hassasiyetKutu = SayiKutusu("0.01");
        private readonly TextBox _olcekKutu = SayiKutusu("1");
        private readonly CheckBox _sevKutu = new() { Text = "Ana tanımın uçlarında şev uygula", AutoSize = true, Checked = true };
        private readonly Label _bilgi = new() { AutoSize = true, ForeColor = Color.DarkBlue };
        private readonly Label _komutLabel = new() { AutoSize = true, ForeColor = Color.Firebrick };
        /// <summary>
        /// While true, Guncelle and the cell-change handler return at once. Code that writes
        /// several boxes or refills the table then causes a single rebuild at the end instead of
        /// one per change.
        /// </summary>
        private bool _dolduruluyor;
        /// <summary>
        /// Set only between starting an axis pick and finishing it, so ordinary clicks on the
        /// drawing do not overwrite the axis and elevation boxes.
        /// </summary>
        private bool _eksenBekleniyor;

        /// <summary>Tamamla sonrası üretilen ve ana tanımı bulunan platform. Üretilemediyse null.</summary>
        public PlatformTanimi Platform { get; private set; }

        public DxfTipKesitForm(string dosyaYolu, DxfDocument belge)
        {
            Text = "DXF'ten Tip Kesit Yükle - " + Path.GetFileName(dosyaYolu);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1200, 760);
            MinimumSize = new Size(900, 560);
            ShowInTaskbar = false;
            MinimizeBox = false;

            // Case-insensitive, so layer names that differ only in letter case share one Tabaka.
            var tabakalar = new Dictionary<string, Tabaka>(StringComparer.OrdinalIgnoreCase);
            Tabaka TabakaBul(Layer katman)
            {
                if (!tabakalar.TryGetValue(katman.Name, out Tabaka tabaka))
                {
                    Color renk = katman.Color.ToColor();
                    // Colours with brightness above 0.92 are drawn black, because near-white lines
                    // would not show on the panel's white background.
                    tabaka = new Tabaka { Ad = katman.Name, Renk = renk.GetBrightness() > 0.92f ? Color.Black : renk };
                    tabakalar[katman.Name] = tabaka;
                }
                return tabaka;
            }
            // Ayikla calls TabakaBul for each layer it meets, so every entity gets its Tabaka from
            // the dictionary above.
            var nesneler = DxfIceAktarici.Ayikla(belge, TabakaBul);
            _panel.Nesneler.AddRange(nesneler);
            // Undo is switched on and the history is cleared right after the DXF entities are
            // added.
            _panel.GeriAlAcik = true;
            _panel.GecmisiTemizle();
            // The layers are built from the loaded entities, and their roles start from an
            // automatic guess that the user can change in the table.
            _katmanlar = TipKesitDxfDonusturucu.Katmanlar(nesneler);
            TipKesitDxfDonusturucu.RolleriTahminEt(_katmanlar);
            _adKutu.Text = Path.GetFileNameWithoutExtension(dosyaYolu);

            // ---- üst panel: ad, eksen, kot; sadeleştirme, abartma, şev ----
            var ust = new Panel { Dock = DockStyle.Top, Height = 66 };
            // A running horizontal cursor shared with Ekle. It is reset to 6 before the second row
            // is laid out.
            int x = 6;
            // Places a label, then the control just after the label's measured text width, then an
            // optional suffix label. It advances x past each of them and adds a 10-pixel gap.
            void Ekle(string etiket, Control kontrol, int y, string sonEk = null)
            {
                var lbl = new Label { Text = etiket, Location = new Point(x, y + 3), AutoSize = true };
                ust.Controls.Add(lbl);
                x += TextRenderer.MeasureText(etiket, Font).Width + 2;
                kontrol.Location = new Point(x, y);
                ust.Controls.Add(kontrol);
                x += kontrol.Width + 4;
                if (sonEk != null)
                {
                    ust.Controls.Add(new Label { Text = sonEk, Location = new Point(x, y + 3), AutoSize = true });
                    x += TextRenderer.MeasureText(sonEk, Font).Width;
                }
                x += 10;
            }
            Ekle("Platform adı:", _adKutu, 6);
            Ekle("Eksen X:", _eksenKutu, 6);
            Ekle("Proje kotu (Y):", _kotKutu, 6);
            // Placed at the cursor after the three first-row fields, on the same row.
            var eksenButon = new Button { Text = "Eksen Noktasını Ekrandan Seç", AutoSize = true, Location = new Point(x, 4) };
            eksenButon.Click += (s, e) => EksenSecBaslat();
            ust.Controls.Add(eksenButon);
            x = 6;
            Ekle("Sadeleştirme hassasiyeti:", _hassasiyetKutu, 36, "m");
            Ekle("Düşey abartma:", _olcekKutu, 36, "(çizim düşeyde abartılıysa, ör. 10)");
            _sevKutu.Location = new Point(x, 38);
            ust.Controls.Add(_sevKutu);
            var ipucu = new ToolTip();
            ipucu.SetToolTip(_eksenKutu, "Eksenin (EKS) çizimdeki X'i: tip kesit sola ve sağa buradan ayrılır.");
            ipucu.SetToolTip(_kotKutu, "Proje (kırmızı) kotunun çizimdeki Y'si: ana tanımın başlangıç yüksekliği buna göredir.\nBaşta ana tanımın eksendeki yüksekliği alınır.");
            ipucu.SetToolTip(_hassasiyetKutu, "Çizgiden bu kadar az sapan ara kırıklar atılır (eleman sayısı azalır). 0: hepsi kalır.");

            // ---- sol paneli: katmanlar ----
            _katmanTablosu.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Katman", ReadOnly = true, FillWeight = 45f });
            var rolKolonu = new DataGridViewComboBoxColumn
            {
                HeaderText = "Kullanım",
                FillWeight = 40f,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton,
                FlatStyle = FlatStyle.Flat,
            };
            rolKolonu.Items.AddRange(RolAdlari.Cast<object>().ToArray());
            _katmanTablosu.Columns.Add(rolKolonu);
            _katmanTablosu.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Çizgi", ReadOnly = true, FillWeight = 15f });
            // Sorting is disabled because reordering the rows would break the
            // row-index-to-_katmanlar mapping that the cell handler uses.
            foreach (DataGridViewColumn k in _katmanTablosu.Columns)
            {
                k.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            // Commits the combo box choice as soon as it is picked, so CellValueChanged fires
            // right away rather than only when the cell loses focus.
            _katmanTablosu.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (_katmanTablosu.IsCurrentCellDirty)
                {
                    _katmanTablosu.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            };
            // Grid data errors are swallowed instead of thrown.
            _katmanTablosu.DataError += (s, e) => e.ThrowException = false;
            _katmanTablosu.CellValueChanged += KatmanTablosu_CellValueChanged;

            var sol = new Panel { Dock = DockStyle.Left, Width = 320 };
            sol.Controls.Add(_katmanTablosu);
            sol.Controls.Add(new Label
            {
                Dock = DockStyle.Bottom,
                Height = 92,
                ForeColor = SystemColors.GrayText,
                Padding = new Padding(4),
                Text = "Her katman tek bir kesit çizgisi sayılır: üstten görünen çizgisi (üst zarfı) alınır, "
                     + "boşluklar düz geçilir. Kapalı şekillerden oluşan katmanlar (traversler, raylar) başta "
                     + "kullanılmaz. Fazla çizgileri çizimden silebilirsiniz (Del).",
            });

            // ---- orta: çizim bölmesi / önizleme bölmesi ----
            var orta = new GroupBox
            {
                Text = "DXF çizimi  (kırmızı artı: eksen ve proje kotu; renkli kalın çizgiler: katmanlardan çıkarılan kesit çizgileri)",
                Dock = DockStyle.Fill,
            };
            orta.Controls.Add(_panel);
            var onizlemeGroup = new GroupBox { Text = "Oluşacak platform tanımı", Dock = DockStyle.Fill };
            onizlemeGroup.Controls.Add(_onizleme);

            _dikey = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            _dikey.Panel1.Controls.Add(orta);
            _dikey.Panel2.Controls.Add(onizlemeGroup);

            // ---- alt: bilgi, komut, tamam/iptal ----
            var alt = new Panel { Dock = DockStyle.Bottom, Height = 42 };
            var tamam = new Button { Text = "Tamam", Size = new Size(96, 28), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            var iptal = new Button { Text = "İptal", Size = new Size(96, 28), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            // These positions use the panel's width at this point. The right anchor keeps the same
            // gap to the right edge once docking widens the panel.
            tamam.Location = new Point(alt.Width - 204, 7);
            iptal.Location = new Point(alt.Width - 102, 7);
            tamam.Click += (s, e) => Tamam();
            _bilgi.Location = new Point(8, 6);
            _komutLabel.Location = new Point(8, 23);
            alt.Controls.Add(_bilgi);
            alt.Controls.Add(_komutLabel);
            alt.Controls.Add(tamam);
            alt.Controls.Add(iptal);
            CancelButton = iptal;

            // Docked controls are laid out in reverse order of adding. The bottom and top panels
            // therefore take the full width first, then the left layer panel, and the split
            // container fills what remains.
            Controls.Add(_dikey);
            Controls.Add(sol);
            Controls.Add(ust);
            Controls.Add(alt);

            // When a point is picked, it snaps to line endpoints and intersections.
            _panel.AktifYakalamaModu = YakalamaModu.Uc | YakalamaModu.Kesisim;
            _panel.UstCizim += Panel_UstCizim;
            _panel.NoktaTiklandi += Panel_NoktaTiklandi;
            _panel.NoktaAlmaBitti += (s, e) => EksenSecmeyiBitir();
            // Any history change, such as deleting lines or undoing, rebuilds the layers from the
            // panel's current entities.
            _panel.GecmisDegisti += (s, e) => KatmanlariYenile();

            _eksenKutu.TextChanged += (s, e) => Guncelle();
            _kotKutu.TextChanged += (s, e) => Guncelle();
            _hassasiyetKutu.TextChanged += (s, e) => Guncelle();
            _olcekKutu.TextChanged += (s, e) => Guncelle();
            _sevKutu.CheckedChanged += (s, e) => Guncelle();
            _adKutu.TextChanged += (s, e) => Guncelle();

            // The table must be filled before the estimate, because EksenVeKotuTahminEt reads the
            // roles and ends with Guncelle.
            KatmanTablosunuDoldur();
            EksenVeKotuTahminEt();
            Shown += (s, e) =>
            {
                // Done on Shown, once the real size is known: 55% of the height goes to the
                // drawing, and the view is fitted to all entities.
                _dikey.SplitterDistance = (int)(_dikey.Height * 0.55);
                _panel.TumObjeleriGoster();
                _panel.Invalidate();
            };
        }

        private SplitContainer _dikey;

        /// <summary>
        /// Formats with up to three decimals in invariant culture, so 12.34567 becomes "12.346" and
        /// 5 becomes "5".
        /// </summary>
        private static string Sayi(double d) => d.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns the fallback when the box text does not parse.
        /// </summary>
        private double Oku(TextBox kutu, double varsayilan) =>
            NcnDosyasi.SayiOku(kutu.Text, out double d) ? d : varsayilan;

        /// <summary>Katman tablosunu mevcut katmanlardan kurar (Rol elle değiştirilebilir).</summary>
        private void KatmanTablosunuDoldur()
        {
            _dolduruluyor = true;
            _katmanTablosu.Rows.Clear();
            foreach (DxfKesitKatmani k in _katmanlar)
            {
                // The three columns are the layer name, the role's display name and the layer's
                // part count.
                int satir = _katmanTablosu.Rows.Add(k.Ad, RolAdlari[(int)k.Rol], k.Parcalar.Count.ToString());
                _katmanTablosu.Rows[satir].Cells[0].Style.ForeColor = k.Renk;
                _katmanTablosu.Rows[satir].Cells[0].Style.Font = new Font(_katmanTablosu.Font, FontStyle.Bold);
            }
            _dolduruluyor = false;
        }

        private void KatmanTablosu_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Only edits in the Kullanım column of an existing layer row are handled, and table
            // refills are ignored.
            if (_dolduruluyor || e.RowIndex < 0 || e.ColumnIndex != 1 || e.RowIndex >= _katmanlar.Count)
            {
                return;
            }
            // A value missing from RolAdlari gives -1, which Math.Max turns into 0 (Kullanma). For
            // example, "Alt tanım" gives 2.
            var rol = (DxfKatmanRolu)Math.Max(0, Array.IndexOf(RolAdlari, _katmanTablosu.Rows[e.RowIndex].Cells[1].Value?.ToString()));
            // At most one layer stays the main definition. If A is main and B is set to main, A is
            // first moved to AltTanim and then B becomes main.
            if (rol == DxfKatmanRolu.AnaTanim)
            {
                foreach (DxfKesitKatmani k in _katmanlar.Where(k => k.Rol == DxfKatmanRolu.AnaTanim))
                {
                    k.Rol = DxfKatmanRolu.AltTanim;
                }
            }
            _katmanlar[e.RowIndex].Rol = rol;
            // Deferred so the rows are not cleared and rebuilt while the grid is still raising
            // this edit event.
            BeginInvoke(new Action(() => { KatmanTablosunuDoldur(); Guncelle(); }));
        }

        /// <summary>
        /// Çizimin durumu (geri al vb. ile) nesne listesini değiştirince katmanları çizimden yeniden kurar;
        /// kullanıcının Kullanım seçimi korunur.
        /// </summary>
        private void KatmanlariYenile()
        {
            // Roles are saved by layer name, case-insensitively, before the layers are rebuilt.
            var roller = _katmanlar.ToDictionary(k => k.Ad, k => k.Rol, StringComparer.OrdinalIgnoreCase);
            List<DxfKesitKatmani> yeni = TipKesitDxfDonusturucu.Katmanlar(_panel.Nesneler);
            foreach (DxfKesitKatmani k in yeni)
            {
                // A layer that did not exist before starts as Kullanma.
                k.Rol = roller.TryGetValue(k.Ad, out DxfKatmanRolu r) ? r : DxfKatmanRolu.Kullanma;
            }
            _katmanlar.Clear();
            _katmanlar.AddRange(yeni);
            KatmanTablosunuDoldur();
            Guncelle();
        }

        private void EksenVeKotuTahminEt()
        {
            // The tolerance is clamped to zero or more, falling back to 0.01.
            double hassasiyet = Math.Max(0, Oku(_hassasiyetKutu, 0.01));
            double eksen = TipKesitDxfDonusturucu.EksenTahminEt(_katmanlar, hassasiyet);
            DxfKesitKatmani ana = _katmanlar.FirstOrDefault(k => k.Rol == DxfKatmanRolu.AnaTanim);
            // The elevation is the height of the main layer's extracted line at the guessed axis
            // X. It is 0 when there is no main layer or when Yukseklik returns null.
            double proje = ana == null ? 0
                : TipKesitDxfDonusturucu.Yukseklik(TipKesitDxfDonusturucu.CizgiCikar(ana, hassasiyet), eksen) ?? 0;
            // Both boxes are written under the flag, so only the final Guncelle rebuilds.
            _dolduruluyor = true;
            _eksenKutu.Text = Sayi(eksen);
            _kotKutu.Text = Sayi(proje);
            _dolduruluyor = false;
            Guncelle();
        }

        private void EksenSecBaslat()
        {
            _eksenBekleniyor = true;
            // Shows the pick instructions in the command label until the pick ends.
            _komutLabel.Text = "Eksen noktasını (proje kotunun eksendeki yerini) tıklayın; uç ve kesişim noktaları yakalanır. Esc: vazgeç.";
            _panel.NoktaAlmayaBasla(false);
            _panel.Focus();
        }

        private void EksenSecmeyiBitir()
        {
            // Runs both after a successful click and when the panel reports that point picking has
            // ended.
            _eksenBekleniyor = false;
            _komutLabel.Text = "";
        }

        private void Panel_NoktaTiklandi(double x, double y)
        {
            // Clicks count only while an axis pick is pending.
            if (!_eksenBekleniyor)
            {
                return;
            }
            _dolduruluyor = true;
            // The clicked point's X becomes the axis and its Y becomes the project elevation.
            _eksenKutu.Text = Sayi(x);
            _kotKutu.Text = Sayi(y);
            _dolduruluyor = false;
            // Returns the panel to the selection tool before leaving pick mode.
            _panel.AktifArac = CizimAraci.Sec;
            EksenSecmeyiBitir();
            Guncelle();
        }

        /// <summary>
        /// A blank name becomes "DXF Platformu", the tolerance is clamped to zero or more, and the
        /// exaggeration falls back to 1. Guncelle and Tamam treat a null result as no main layer
        /// having been chosen.
        /// </summary>
        private PlatformTanimi Olustur() =>
            TipKesitDxfDonusturucu.Olustur(
                string.IsNullOrWhiteSpace(_adKutu.Text) ? "DXF Platformu" : _adKutu.Text.Trim(),
                _katmanlar,
                Oku(_eksenKutu, 0),
                Oku(_kotKutu, 0),
                Math.Max(0, Oku(_hassasiyetKutu, 0.01)),
                Oku(_olcekKutu, 1),
                _sevKutu.Checked);

        private void Guncelle()
        {
            // Skipped while code is filling values. The caller runs Guncelle itself once the
            // filling is done.
            if (_dolduruluyor)
            {
                return;
            }
            PlatformTanimi p = Olustur();
            _onizleme.Platform = p;
            // Counts the points flagged ParcaEkle per ParcaKodu. For example, 12 points with three
            // flagged "A" and one flagged "B" read "12 nokta;  parçalar: A (3), B (1)".
            _bilgi.Text = p == null ? "Ana tanım katmanı seçin." :
                p.Noktalar.Count + " nokta;  parçalar: "
                + string.Join(", ", p.Noktalar.Where(n => n.ParcaEkle).GroupBy(n => n.ParcaKodu)
                    .Select(g => g.Key + " (" + g.Count() + ")"));
            // Redraws the panel so the overlay picks up the new tolerance, roles and axis.
            _panel.Invalidate();
        }

        private void Panel_UstCizim(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            SmoothingMode eski = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Lines are extracted at the current tolerance on every paint, so the overlay follows
            // the box as it is typed.
            double hassasiyet = Math.Max(0, Oku(_hassasiyetKutu, 0.01));
            foreach (DxfKesitKatmani k in _katmanlar.Where(k => k.Rol != DxfKatmanRolu.Kullanma))
            {
                List<PointD> cizgi = TipKesitDxfDonusturucu.CizgiCikar(k, hassasiyet);
                // Fewer than two points cannot form a line.
                if (cizgi.Count < 2)
                {
                    continue;
                }
                PointF[] ekranda = cizgi.Select(p => _panel.Gorunum.DunyadanEkrana(p.X, p.Y, _panel.Width, _panel.Height)).ToArray();
                // Semi-transparent (alpha 110) so the original DXF lines stay visible underneath.
                // The main layer is 7 pixels wide and the others are 5.
                using var kalem = new Pen(Color.FromArgb(110, k.Renk), k.Rol == DxfKatmanRolu.AnaTanim ? 7f : 5f)
                {
                    LineJoin = LineJoin.Round,
                };
                g.DrawLines(kalem, ekranda);
                // çıkarılan kesit noktaları çizimin üzerinde işaretli
                foreach (PointF ep in ekranda)
                {
                    g.FillRectangle(Brushes.Black, ep.X - 1.5f, ep.Y - 1.5f, 3f, 3f);
                }
            }
            // eksen ve proje kotu işareti
            if (NcnDosyasi.SayiOku(_eksenKutu.Text, out double ex) && NcnDosyasi.SayiOku(_kotKutu.Text, out double pk))
            {
                PointF ep = _panel.Gorunum.DunyadanEkrana(ex, pk, _panel.Width, _panel.Height);
                using (var kalem = new Pen(Color.Red, 1.5f))
                {
                    g.DrawLine(kalem, ep.X - 12, ep.Y, ep.X + 12, ep.Y);
                    g.DrawLine(kalem, ep.X, ep.Y - 12, ep.X, ep.Y + 12);
                }
                // eksen çizgisi: eksen X'inde panel boyunca dikine kesik çizgi
                using (var kalem = new Pen(Color.FromArgb(140, Color.Red), 1f) { DashStyle = DashStyle.DashDot })
                {
                    g.DrawLine(kalem, ep.X, 0, ep.X, _panel.Height);
                }
                g.DrawString("EKS", Font, Brushes.Red, ep.X + 4, ep.Y + 2);
            }
            // Restores the caller's smoothing mode, so drawing done by the panel after this
            // handler is unaffected.
            g.SmoothingMode = eski;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+Z is handled at the form level, so it undoes on the panel whichever control has
            // focus. When nothing can be undone, the key falls through to normal processing.
            if (keyData == (Keys.Z | Keys.Control) && _panel.GeriAlinabilir)
            {
                _panel.GeriAl();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void Tamam()
        {
            // The definition is rebuilt from the current inputs rather than taken from the
            // preview.
            PlatformTanimi p = Olustur();
            if (p == null)
            {
                // The dialog stays open until a main layer is chosen.
                MessageBox.Show("Ana tanım (TANIM) olacak katmanı seçin.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            Platform = p;
            // Setting DialogResult closes the modal dialog, with Platform already set.
            DialogResult = DialogResult.OK;
        }
    }
}
