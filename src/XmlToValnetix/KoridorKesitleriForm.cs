/*
 * Shows a corridor's cross sections one at a time, lets the user step between stations and choose
 * which objects are drawn, and lists the selected section's points, the corridor's volume table
 * and per-section warnings. The constructor builds the toolbar, the canvas, the object checklist
 * and the tabbed grids, then calls Yenile. Yenile pulls the section list from the corridor and
 * refills the combo box, object list, volume and warning tables, then reselects a station.
 * Changing the combo selection runs KesitGoster, which feeds the panel, recomputes surface lines,
 * fills the point grid and sets the plan highlight. A 700 ms timer polls the corridor and its
 * surfaces for changes. _gizli keeps hidden-object keys across list rebuilds, and two flags mute
 * event handlers while lists are refilled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Koridorun tip kesitlerini gösterir: kesit seçimi, kesitin planda vurgulanması, nokta, hacim ve
    /// uyarı tabloları.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class KoridorKesitleriForm : OlcekliForm
    {
        private readonly Cizim.KoridorNesnesi _koridor;
        private readonly Func<IEnumerable<Cizim.YuzeyNesnesi>> _yuzeyler;
        private readonly Action _planYenile;
        private readonly Action<Cizim.KoridorKesiti> _plandaGoster;
        /// <summary>
        /// True only while Yenile refills the combo box, so that clearing and adding items does not
        /// trigger KesitGoster for each intermediate selection change.
        /// </summary>
        private bool _dolduruluyor;
        private readonly KoridorKesitPaneli _panel = new KoridorKesitPaneli { Dock = DockStyle.Fill };
        private readonly ToolStripComboBox _kmKutu = new ToolStripComboBox
        { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150, MaxDropDownItems = 25 };
        private readonly ToolStripButton _vurgula = new ToolStripButton("Planda Vurgula")
        { CheckOnClick = true, Checked = true, DisplayStyle = ToolStripItemDisplayStyle.Text };
        private readonly DataGridView _noktalar = Tablo();
        private readonly DataGridView _hacim = Tablo();
        private readonly DataGridView _uyarilar = Tablo();
        private readonly Label _durum = new Label
        {
            Dock = DockStyle.Bottom, Height = 20, Padding = new Padding(4, 3, 0, 0),
            ForeColor = Color.DarkBlue
        };
        private readonly Timer _zamanlayici = new Timer { Interval = 700 };
        /// <summary>
        /// Combo box item i always describes _kesitler[i], so the selected index doubles as an
        /// index into this list.
        /// </summary>
        private List<Cizim.KoridorKesiti> _kesitler = new List<Cizim.KoridorKesiti>();
        /// <summary>
        /// Starts at -1 so that any real corridor version differs from it; Yenile overwrites it
        /// with the version it has just read.
        /// </summary>
        private int _surum = -1;
        private readonly CheckedListBox _objeListesi = new CheckedListBox
        {
            Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false, BorderStyle = BorderStyle.None
        };
        /// <summary>
        /// Keys of unchecked objects ("tip", "arazi", "taban", "kazi" or "y:" plus a surface name).
        /// Because it outlives list rebuilds, an object the user hid stays hidden, while newly
        /// appearing objects start checked.
        /// </summary>
        private readonly HashSet<string> _gizli = new HashSet<string>();
        /// <summary>
        /// Signature of the surface set the object list was last built from; the timer compares it
        /// against a fresh one to detect added, removed or changed surfaces.
        /// </summary>
        private string _listeImzasi;
        /// <summary>
        /// Set while ObjeListesiniKur re-adds items, so that their initial check states do not
        /// raise ItemCheck work.
        /// </summary>
        private bool _listeKuruluyor;

        public KoridorKesitleriForm(Cizim.KoridorNesnesi koridor, Func<IEnumerable<Cizim.YuzeyNesnesi>> yuzeyler,
            Action planYenile, Action<Cizim.KoridorKesiti> plandaGoster)
        {
            _koridor = koridor;
            _panel.Koridor = koridor;
            _yuzeyler = yuzeyler;
            _planYenile = planYenile;
            _plandaGoster = plandaGoster;
            Text = "Koridor Kesitleri - " + (string.IsNullOrWhiteSpace(koridor.Ad) ? "Koridor" : koridor.Ad);
            StartPosition = FormStartPosition.Manual;
            Size = new Size(980, 700);
            MinimumSize = new Size(640, 420);
            ShowInTaskbar = false;
            KeyPreview = true;

            var cubuk = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, RenderMode = ToolStripRenderMode.System };

            // Adds the button to cubuk as it is created, so the toolbar order matches the order of
            // these calls.
            ToolStripButton Buton(string metin, string ipucu, Action islem)
            {
                var b = new ToolStripButton(metin) { DisplayStyle = ToolStripItemDisplayStyle.Text, ToolTipText = ipucu };
                b.Click += (s, e) => islem();
                cubuk.Items.Add(b);
                return b;
            }

            // Right-aligned toggle that reads its initial state from the panel through al, writes
            // each change back through yaz and repaints the panel.
            ToolStripButton Onay(string metin, Func<bool> al, Action<bool> yaz)
            {
                var d = new ToolStripButton(metin)
                {
                    DisplayStyle = ToolStripItemDisplayStyle.Text, CheckOnClick = true, Checked = al(),
                    Alignment = ToolStripItemAlignment.Right
                };
                d.CheckedChanged += (s, e) =>
                {
                    yaz(d.Checked);
                    _panel.Invalidate();
                };
                cubuk.Items.Add(d);
                return d;
            }

            Buton("◀", "Önceki kesit (Sayfa Yukarı)", () => Git(-1));
            cubuk.Items.Add(_kmKutu);
            Buton("▶", "Sonraki kesit (Sayfa Aşağı)", () => Git(1));
            cubuk.Items.Add(new ToolStripSeparator());
            Buton("Ekrana Sığdır", "Kesitin tamamını gösterir (çift tık)", _panel.Sigdir);
            Buton("Planda Yakınlaş", "Çizim ekranında bu kesite yakınlaşır",
                () => { if (SeciliKesit != null) _plandaGoster?.Invoke(SeciliKesit); });
            cubuk.Items.Add(_vurgula);
            cubuk.Items.Add(new ToolStripSeparator());
            // Unlike the timer's call, this passes true; afterwards the tables and the plan view
            // are refreshed from the result.
            Buton("Yeniden Oluştur", "Koridoru girdilerinden yeniden oluşturur", () =>
            {
                _koridor.Guncelle(true);
                Yenile();
                _planYenile?.Invoke();
            });
            Onay("Nokta Kodu", () => _panel.NoktaKodlari, v => _panel.NoktaKodlari = v);
            Onay("Parça Kodu", () => _panel.ParcaKodlari, v => _panel.ParcaKodlari = v);
            Onay("Her Kesitte Sığdır", () => _panel.HerKesitteSigdir, v => _panel.HerKesitteSigdir = v);

            _kmKutu.SelectedIndexChanged += (s, e) => { if (!_dolduruluyor) KesitGoster(); };
            _vurgula.CheckedChanged += (s, e) => Vurgula();
            _panel.FareKonumu += (ofset, kot) => _durum.Text =
                "Ofset: " + ofset.ToString("0.000", Inv) + "   Kot: " + kot.ToString("0.000", Inv) +
                "      Tekerlek: yakınlaş, sürükle: kaydır, çift tık: sığdır, Sayfa Yukarı/Aşağı: önceki/sonraki kesit.";

            _noktalar.Columns.Add("No", "No");
            _noktalar.Columns.Add("Kod", "Nokta Kodu");
            _noktalar.Columns.Add("Ofset", "Ofset");
            _noktalar.Columns.Add("Yukseklik", "Yükseklik");
            _noktalar.Columns.Add("Kot", "Kot");
            _noktalar.Columns.Add("X", "X (sağa)");
            _noktalar.Columns.Add("Y", "Y (yukarı)");
            _noktalar.Columns.Add("Parca", "Parça Kodu");

            foreach (var baslik in new[]
                     {"Km", "Platform", "Kazı Alanı (m²)", "Dolgu Alanı (m²)", "Kazı Hacmi (m³)",
                      "Dolgu Hacmi (m³)", "Toplam Kazı (m³)", "Toplam Dolgu (m³)"})
                _hacim.Columns.Add(baslik, baslik);
            // Header clicks have RowIndex -1, and the pattern match skips rows whose Tag is not a
            // km value; KmSec then jumps to the nearest section.
            _hacim.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0 && _hacim.Rows[e.RowIndex].Tag is double km) KmSec(km); };
            _uyarilar.Columns.Add("Km", "Km");
            _uyarilar.Columns.Add("Durum", "Durum");
            _uyarilar.Columns[1].FillWeight = 400;
            _uyarilar.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0 && _uyarilar.Rows[e.RowIndex].Tag is double km) KmSec(km); };

            var sekmeler = new TabControl { Dock = DockStyle.Fill };
            var sekmeNokta = new TabPage("Noktalar");
            sekmeNokta.Controls.Add(_noktalar);
            var sekmeHacim = new TabPage("Hacim Tablosu");
            var hacimCubuk = new ToolStrip
            {
                GripStyle = ToolStripGripStyle.Hidden, RenderMode = ToolStripRenderMode.System,
                Dock = DockStyle.Top
            };
            hacimCubuk.Items.Add(new ToolStripButton("Panoya Kopyala", null, (s, e) => HacmiKopyala())
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                ToolTipText = "Tabloyu Excel'e yapıştırılabilir biçimde panoya kopyalar"
            });
            hacimCubuk.Items.Add(new ToolStripButton("CSV Kaydet...", null, (s, e) => HacmiKaydet())
            { DisplayStyle = ToolStripItemDisplayStyle.Text });
            hacimCubuk.Items.Add(new ToolStripLabel("Ortalama alan yöntemi; kazı/dolgu arazi ile taban (parçaların alt zarfı) arasında. Satıra çift tık: kesite git.")
            { ForeColor = SystemColors.GrayText });
            sekmeHacim.Controls.Add(_hacim);
            sekmeHacim.Controls.Add(hacimCubuk);
            var sekmeUyari = new TabPage("Uyarılar");
            sekmeUyari.Controls.Add(_uyarilar);
            sekmeler.TabPages.Add(sekmeNokta);
            sekmeler.TabPages.Add(sekmeHacim);
            sekmeler.TabPages.Add(sekmeUyari);

            var objeBasligi = new Label
            {
                Text = "Görünen Objeler", Dock = DockStyle.Top, Height = 22,
                Padding = new Padding(4, 4, 0, 0), Font = new Font(Font, FontStyle.Bold)
            };
            var objeNotu = new Label
            {
                Text = "Tikli olanlar kesitte görünür.", Dock = DockStyle.Bottom, Height = 18,
                Padding = new Padding(4, 2, 0, 0), ForeColor = SystemColors.GrayText
            };
            // ItemCheck fires before the new check state is stored, so ObjeleriUygula is deferred
            // with BeginInvoke; run directly, GetItemChecked would still return the old state.
            _objeListesi.ItemCheck += (s, e) =>
            {
                if (_listeKuruluyor) return;
                BeginInvoke(new Action(ObjeleriUygula));
            };
            // FixedPanel.Panel2 keeps the object list's width fixed when the form is resized, so
            // the canvas absorbs the change.
            var yatay = new SplitContainer
            {
                Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel2
            };
            yatay.Panel1.Controls.Add(_panel);
            yatay.Panel2.Controls.Add(_objeListesi);
            yatay.Panel2.Controls.Add(objeNotu);
            yatay.Panel2.Controls.Add(objeBasligi);

            var bolme = new SplitContainer
            {
                Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, FixedPanel = FixedPanel.Panel2
            };
            bolme.Panel1.Controls.Add(yatay);
            bolme.Panel2.Controls.Add(sekmeler);
            // The Fill container is added before the status label and toolbar, which are docked
            // first and take their edges; the split container then fills the space left.
            Controls.Add(bolme);
            Controls.Add(_durum);
            Controls.Add(cubuk);

            Load += (s, e) =>
            {
                // Set on Load, when real sizes are known, and scaled for DPI. Example: at 100%
                // scaling with bolme 600 px tall, the distance is max(220, 600 - 230) = 370,
                // leaving about 230 px for the tables.
                bolme.SplitterDistance = Math.Max(LogicalToDeviceUnits(220), bolme.Height - LogicalToDeviceUnits(230));
                yatay.SplitterDistance = Math.Max(LogicalToDeviceUnits(200), yatay.Width - LogicalToDeviceUnits(210));
            };
            _zamanlayici.Tick += (s, e) =>
            {
                // Skips polling while the form is hidden.
                if (!Visible) return;
                _koridor.Guncelle(false);
                // A new corridor version needs a full refresh; otherwise only a changed surface
                // signature (a surface added, removed, renamed or re-versioned) rebuilds the
                // object list and recomputes the intersection lines.
                if (_koridor.Surum != _surum) Yenile();
                else if (ObjeListesiImzasi() != _listeImzasi)
                {
                    ObjeListesiniKur();
                    YuzeyHatlariniHesapla();
                }
            };
            _zamanlayici.Start();
            // Clears the plan highlight on close so the plan no longer marks a station from this
            // form.
            FormClosed += (s, e) =>
            {
                _zamanlayici.Stop();
                _koridor.VurguluKm = null;
                _planYenile?.Invoke();
            };
            Yenile();
        }

        /// <summary>
        /// Shared read-only grid setup; EnableAlwaysIncludeHeaderText makes Ctrl+C copies include
        /// the column headers.
        /// </summary>
        private static DataGridView Tablo()
        {
            return new DataGridView
            {
                Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false, ReadOnly = true, RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = SystemColors.Window,
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText
            };
        }

        /// <summary>
        /// Null when nothing is selected (index -1, for example right after Items.Clear) or when
        /// the index falls outside _kesitler.
        /// </summary>
        private Cizim.KoridorKesiti SeciliKesit =>
            _kmKutu.SelectedIndex >= 0 && _kmKutu.SelectedIndex < _kesitler.Count ? _kesitler[_kmKutu.SelectedIndex] : null;

        /// <summary>
        /// Runs before the focused control handles the key, so Page Up/Down and Ctrl+arrows step
        /// through sections even when a grid has focus; returning true consumes the key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.PageDown || keyData == (Keys.Control | Keys.Right)) { Git(1); return true; }
            if (keyData == Keys.PageUp || keyData == (Keys.Control | Keys.Left)) { Git(-1); return true; }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Linear search for the section whose km is closest to the request. Because the comparison
        /// is strict, ties keep the earlier section: with sections at 100, 120 and 140 and km 130,
        /// both neighbours are 10 away and 120 is chosen. Setting SelectedIndex raises
        /// SelectedIndexChanged, which shows the section.
        /// </summary>
        public void KmSec(double km)
        {
            if (_kesitler.Count == 0) return;
            var enIyi = 0;
            for (var i = 1; i < _kesitler.Count; i++)
                if (Math.Abs(_kesitler[i].Km - km) < Math.Abs(_kesitler[enIyi].Km - km)) enIyi = i;
            _kmKutu.SelectedIndex = enIyi;
        }

        /// <summary>
        /// Clamps to the list bounds. Example: with five sections, stepping +1 from index 4 stays
        /// at 4, and stepping -1 from no selection (-1) gives max(0, -2) = 0.
        /// </summary>
        private void Git(int adim)
        {
            if (_kesitler.Count == 0) return;
            _kmKutu.SelectedIndex = Math.Max(0, Math.Min(_kesitler.Count - 1, _kmKutu.SelectedIndex + adim));
        }

        /// <summary>
        /// Reads the current km before the list is replaced, so the same station (or the one
        /// nearest to it) is reselected after the rebuild.
        /// </summary>
        private void Yenile()
        {
            var secili = SeciliKesit?.Km;
            _kesitler = _koridor.Kesitler();
            _surum = _koridor.Surum;
            _dolduruluyor = true;
            _kmKutu.Items.Clear();
            // Valid sections get a suffix only when approximate; failed sections are marked as not
            // formed.
            foreach (var k in _kesitler)
                _kmKutu.Items.Add(Cizim.GuzergahNesnesi.KmMetni(k.Km, 3) + (k.Gecerli ? (k.Yaklasik ? "  (yaklaşık)" : "") : "  (oluşmadı)"));
            _dolduruluyor = false;
            // The object list is built before a section is selected, because KesitGoster reads its
            // checked items through YuzeyHatlariniHesapla.
            ObjeListesiniKur();
            HacimDoldur();
            UyarilariDoldur();
            // Without a previous selection, picks the first valid section; the k == Last() clause
            // makes the search succeed on the last section when none are valid. An empty list
            // instead calls KesitGoster with no selection, clearing the panel and point grid.
            if (_kesitler.Count > 0)
                KmSec(secili ?? _kesitler.First(k => k.Gecerli || k == _kesitler.Last()).Km);
            else KesitGoster();
        }

        /// <summary>Kesitte gösterilecek öteki yüzeyler (arazi ayrı tutulur).</summary>
        private List<Cizim.YuzeyNesnesi> DigerYuzeyler()
        {
            // Drops the terrain surface and surfaces without triangles, lists surfaces belonging
            // to this corridor first (sort key 0), then the rest, each group sorted by name
            // ignoring case.
            var arazi = _koridor.AraziYuzeyiAl();
            return (_yuzeyler?.Invoke() ?? Enumerable.Empty<Cizim.YuzeyNesnesi>())
                .Where(y => y != arazi && y.UcgenSayisi > 0)
                .OrderBy(y => y.KoridorKaynagi?.Koridor != _koridor ? 1 : 0)
                .ThenBy(y => Cizim.YuzeyBoykesiti.YuzeyAdiAl(y), StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Concatenates the terrain surface name with each other surface's name and Surum, for
        /// example "Arazi|Yol,3|Hendek,5". It changes whenever a surface is added, removed, renamed
        /// or its version changes.
        /// </summary>
        private string ObjeListesiImzasi()
        {
            var imza = new System.Text.StringBuilder(_koridor.AraziYuzeyi ?? "");
            foreach (var y in DigerYuzeyler())
                imza.Append('|').Append(Cizim.YuzeyBoykesiti.YuzeyAdiAl(y)).Append(',').Append(y.Surum);
            return imza.ToString();
        }

        /// <summary>
        /// Four fixed entries come first, then one entry per surface keyed "y:" plus its name. Each
        /// entry's check state comes from _gizli, and the scroll position (TopIndex) is restored
        /// when it is still in range.
        /// </summary>
        private void ObjeListesiniKur()
        {
            _listeImzasi = ObjeListesiImzasi();
            var ogeler = new List<ObjeOgesi>
            {
                new ObjeOgesi { Anahtar = "tip", Metin = "Tip Kesit (koridor)" },
                new ObjeOgesi { Anahtar = "arazi", Metin = "Arazi" + (string.IsNullOrWhiteSpace(_koridor.AraziYuzeyi) ? " (yok)" : ": " + _koridor.AraziYuzeyi) },
                new ObjeOgesi { Anahtar = "taban", Metin = "Taban (Datum)" },
                new ObjeOgesi { Anahtar = "kazi", Metin = "Kazı / Dolgu Taraması" }
            };
            foreach (var y in DigerYuzeyler())
            {
                var ad = Cizim.YuzeyBoykesiti.YuzeyAdiAl(y);
                ogeler.Add(new ObjeOgesi
                {
                    Anahtar = "y:" + ad, Metin = "Yüzey: " + ad + (y.KoridorKaynagi?.Koridor == _koridor ? " (koridor yüzeyi)" : ""),
                    Yuzey = y
                });
            }
            _listeKuruluyor = true;
            var ust = _objeListesi.TopIndex;
            _objeListesi.Items.Clear();
            foreach (var o in ogeler) _objeListesi.Items.Add(o, !_gizli.Contains(o.Anahtar));
            if (ust < _objeListesi.Items.Count) _objeListesi.TopIndex = ust;
            _listeKuruluyor = false;
            ObjeleriUygula();
        }

        private sealed class ObjeOgesi
        {
            public string Anahtar;
            public string Metin;
            public Cizim.YuzeyNesnesi Yuzey;
            public override string ToString() { return Metin; }
        }

        /// <summary>
        /// Rebuilds _gizli from the current check boxes, then pushes the four fixed toggles to the
        /// panel. Keys of objects no longer listed are left in _gizli, so they stay hidden if they
        /// reappear.
        /// </summary>
        private void ObjeleriUygula()
        {
            for (var i = 0; i < _objeListesi.Items.Count; i++)
            {
                var o = (ObjeOgesi)_objeListesi.Items[i];
                if (_objeListesi.GetItemChecked(i)) _gizli.Remove(o.Anahtar);
                else _gizli.Add(o.Anahtar);
            }
            _panel.TipKesitGoster = !_gizli.Contains("tip");
            _panel.AraziGoster = !_gizli.Contains("arazi");
            _panel.TabanGoster = !_gizli.Contains("taban");
            _panel.KaziDolgu = !_gizli.Contains("kazi");
            YuzeyHatlariniHesapla();
        }

        /// <summary>Seçili yüzeylerin bu kesitle arakesitini hesaplar ve panele verir.</summary>
        private void YuzeyHatlariniHesapla()
        {
            // An empty list is still assigned when no valid section is selected, which clears
            // lines from a previous section.
            var hatlar = new List<KesitYuzeyHatti>();
            var kesit = SeciliKesit;
            if (kesit != null && kesit.Gecerli)
            {
                // The search half-width is the largest absolute offset among non-empty points and
                // terrain points, plus 5. Example: points reaching -12 and 9.5 with terrain out to
                // 15 give 15 + 5 = 20.
                var enHat = kesit.Konumlar.Where(n => !n.Bos).Select(n => Math.Abs(n.Konum.X)).DefaultIfEmpty(0).Max();
                if (kesit.Arazi != null) enHat = Math.Max(enHat, kesit.Arazi.Max(p => Math.Abs(p.X)));
                enHat += 5;
                // Only surface entries carry a Yuzey, so the four fixed entries are skipped;
                // surfaces with no intersection pieces add no line.
                foreach (ObjeOgesi o in _objeListesi.CheckedItems)
                {
                    if (o.Yuzey == null) continue;
                    var parcalar = Cizim.KoridorHesap.YuzeyKesiti(o.Yuzey, kesit, enHat);
                    if (parcalar.Count > 0)
                        hatlar.Add(new KesitYuzeyHatti
                        {
                            Ad = Cizim.YuzeyBoykesiti.YuzeyAdiAl(o.Yuzey), Renk = o.Yuzey.Renk, Parcalar = parcalar
                        });
                }
            }
            _panel.YuzeyHatlari = hatlar;
            _panel.Invalidate();
        }

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private void KesitGoster()
        {
            var k = SeciliKesit;
            _panel.Kesit = k;
            YuzeyHatlariniHesapla();
            _noktalar.Rows.Clear();
            // Failed sections leave the point grid empty; the status line shows their error
            // instead.
            if (k != null && k.Gecerli)
                foreach (var n in k.Konumlar)
                {
                    if (n.Bos) continue;
                    double dx, dy, kot;
                    // Converts the section-local offset and height into world coordinates and an
                    // elevation for the X, Y and Kot columns.
                    k.Dunya(n.Konum, out dx, out dy, out kot);
                    var satir = _noktalar.Rows.Add(n.Nokta.No, n.Nokta.Kod,
                        n.Konum.X.ToString("0.000", Inv), n.Konum.Y.ToString("0.000", Inv), kot.ToString("0.000", Inv),
                        dx.ToString("0.000", Inv), dy.ToString("0.000", Inv), n.ParcaVar ? n.ParcaKodu : "");
                    // Points flagged Arazi are shown in red.
                    if (n.Arazi) _noktalar.Rows[satir].DefaultCellStyle.ForeColor = Color.Firebrick;
                }
            // For valid sections shows a 1-based position, for example "3 / 40 kesit".
            _durum.Text = k == null ? "" : k.Gecerli
                ? (_kmKutu.SelectedIndex + 1) + " / " + _kesitler.Count + " kesit"
                : "Kesit oluşmadı: " + k.Hata;
            Vurgula();
        }

        /// <summary>
        /// With the toggle off, the corridor's highlight is cleared; either way the plan view is
        /// asked to redraw.
        /// </summary>
        private void Vurgula()
        {
            _koridor.VurguluKm = _vurgula.Checked ? SeciliKesit?.Km : null;
            _planYenile?.Invoke();
        }

        /// <summary>
        /// Numbers are formatted with two decimals in the invariant culture, and each row's Tag
        /// keeps the raw km for the double-click jump.
        /// </summary>
        private void HacimDoldur()
        {
            _hacim.Rows.Clear();
            foreach (var h in _koridor.HacimTablosu())
            {
                var satir = _hacim.Rows.Add(Cizim.GuzergahNesnesi.KmMetni(h.Km, 3), h.Platform,
                    h.KaziAlani.ToString("0.00", Inv), h.DolguAlani.ToString("0.00", Inv),
                    h.KaziHacmi.ToString("0.00", Inv), h.DolguHacmi.ToString("0.00", Inv),
                    h.ToplamKazi.ToString("0.00", Inv), h.ToplamDolgu.ToString("0.00", Inv));
                _hacim.Rows[satir].Tag = h.Km;
            }
        }

        /// <summary>
        /// Adds at most one row per section and only when there is a problem, checked in order: not
        /// formed, no terrain, approximate. The approximate message names up to six non-empty
        /// terrain-flagged points by number and code.
        /// </summary>
        private void UyarilariDoldur()
        {
            _uyarilar.Rows.Clear();
            foreach (var k in _kesitler)
            {
                string durum = null;
                if (!k.Gecerli) durum = "Oluşmadı: " + k.Hata;
                else if (k.Arazi == null) durum = "Arazi bulunamadı (yüzey yok ya da kesit yüzeyin dışında): şevler yaklaşık, hacme katılmadı.";
                else if (k.Yaklasik)
                    durum = "Bazı noktalar araziye ya da hedef parçaya ulaşamadı (yaklaşık; yüzeye ve hacme katılmadı): " +
                            string.Join(", ", k.Konumlar.Where(n => n.Arazi && !n.Bos).Select(n => n.Nokta.No + (string.IsNullOrWhiteSpace(n.Nokta.Kod) ? "" : " " + n.Nokta.Kod)).Take(6));
                if (durum != null)
                {
                    var satir = _uyarilar.Rows.Add(Cizim.GuzergahNesnesi.KmMetni(k.Km, 3), durum);
                    _uyarilar.Rows[satir].Tag = k.Km;
                }
            }
        }

        /// <summary>
        /// One header line, then one line per row, with cells joined by the given separator. The
        /// cells already hold formatted strings, so the invariant conversion leaves them unchanged.
        /// </summary>
        private string HacimMetni(char ayrac)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(string.Join(ayrac.ToString(), _hacim.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText)));
            foreach (DataGridViewRow satir in _hacim.Rows)
                sb.AppendLine(string.Join(ayrac.ToString(), satir.Cells.Cast<DataGridViewCell>()
                    .Select(c => Convert.ToString(c.Value, Inv))));
            return sb.ToString();
        }

        /// <summary>
        /// Uses tab separators, which spreadsheet programs split into columns when pasted. An empty
        /// table does nothing.
        /// </summary>
        private void HacmiKopyala()
        {
            if (_hacim.Rows.Count == 0) return;
            Clipboard.SetText(HacimMetni('\t'));
            _durum.Text = "Hacim tablosu panoya kopyalandı (" + _hacim.Rows.Count + " satır).";
        }

        /// <summary>
        /// An empty table returns before any dialog opens, and the default file name falls back to
        /// "Koridor" when the corridor is unnamed.
        /// </summary>
        private void HacmiKaydet()
        {
            if (_hacim.Rows.Count == 0) return;
            using (var sf = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = (string.IsNullOrWhiteSpace(_koridor.Ad) ? "Koridor" : _koridor.Ad) + " Hacim.csv" })
            {
                if (sf.ShowDialog(this) != DialogResult.OK) return;
                // Semicolon-separated, and UTF8Encoding(true) writes a byte order mark, which lets
                // spreadsheet programs such as Excel read characters like ² and Turkish letters as
                // UTF-8.
                File.WriteAllText(sf.FileName, HacimMetni(';'), new System.Text.UTF8Encoding(true));
                _durum.Text = "Kaydedildi: " + sf.FileName;
            }
        }
    }
}
