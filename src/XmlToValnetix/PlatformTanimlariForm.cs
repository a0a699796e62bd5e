/*
 * Edits platform cross-section definitions. It draws the selected definition's point chain against
 * a horizontal virtual ground line, lists the points in a grid under the drawing, and keeps
 * material areas in a side panel. Panel clicks do one of several things depending on the state
 * fields _bekleyen, _araziSurukleniyor and _malzemeModu: select points or segments, feed values to
 * a point being planned in the ParcaCizForm window, drag the ground line, or pick material area
 * vertices. Point positions are recomputed through TipKesitHesap.Hesapla for each paint, grid
 * refill and hit test, so the drawing, grid and material areas follow the current ground level. A
 * planned point stays in _bekleyen until the Parça Çiz window raises Eklendi, and only then joins
 * the definition's point list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Platform tanımları editörü: nokta geometrisini sanal arazi çizgisine (kota göre yarma/dolgu) bağlı çizer,
    // geometri panosunda noktaları listeler, sağ panelde malzeme alanlarını tutar; nokta özellikleri
    // ParcaCizForm/KesitNoktasiOzellikleri ile düzenlenir.
    [DesignerCategory("Code")]
    public class PlatformTanimlariForm : KutuphaneEditoruForm<PlatformTanimi>
    {
        /// <summary>
        /// The single floating Parça Çiz window. It is null while closed because its FormClosed
        /// handler clears it, so every use checks it first.
        /// </summary>
        private ParcaCizForm _parcaCiz;
        /// <summary>
        /// Point selected in the drawing or grid, not to be confused with Secili, the definition
        /// chosen in the tree. It serves as the previous point for new points, the start of a
        /// mirrored arm and the delete target.
        /// </summary>
        private KesitNoktasi _secili;
        /// <summary>
        /// While this is non-null the panel is in planning mode. Left clicks fill this point's
        /// values instead of selecting, and Esc on the panel closes the window. The point is also
        /// passed to Hesapla as an extra point, so it is drawn before it is added.
        /// </summary>
        private KesitNoktasi _bekleyen;    // Parça Çiz ile planlanan, henüz eklenmemiş nokta
        private KesitNoktasi _sonEklenen;  // Zincirin son noktası ("Parça Çiz" buradan devam eder)
        /// <summary>
        /// Set while ListeyiDoldur rebuilds rows, so the grid's SelectionChanged handler ignores
        /// the events the rebuild raises and does not re-enter selection.
        /// </summary>
        private bool _listeDolduruluyor;

        // Sanal profil görünümü ve sanal arazi
        private readonly CizimPaneli _panel = new CizimPaneli { Dock = DockStyle.Fill, BackColor = Color.White };
        /// <summary>
        /// Holds one row per point, in Secili.Noktalar order. Row index equals point index, and
        /// both SelectionChanged and CellDoubleClick rely on that to map a row back to its point.
        /// </summary>
        private readonly DataGridView _liste = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            ReadOnly = true,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            BackgroundColor = SystemColors.Window,
        };
        /// <summary>
        /// Status line. DurumYaz rewrites it on pointer movement, and the material and ground code
        /// writes its own messages into it.
        /// </summary>
        private readonly Label _durum = new Label
        {
            Dock = DockStyle.Bottom,
            Height = 20,
            Padding = new Padding(4, 3, 0, 0),
            ForeColor = Color.DarkBlue,
        };
        /// <summary>
        /// Drawing settings handed to TipKesitCizici.Ciz. The label toggles write into it, and
        /// Panel_UstCizim fills in the selected point, the pending point and the ground level
        /// before each draw.
        /// </summary>
        private readonly TipKesitCizimAyari _ayar = new TipKesitCizimAyari();
        /// <summary>
        /// Ground level relative to the project level, rounded to three decimals by
        /// AraziKotunuAyarla. The status text treats positive as cut and negative as fill.
        /// </summary>
        private double _araziKotu;
        private bool _araziGoster = true;
        /// <summary>
        /// True from a press near the ground line until the button is released. While it is true,
        /// AraziKotunuAyarla skips the grid refresh, and that refresh runs once when the drag ends.
        /// </summary>
        private bool _araziSurukleniyor;
        /// <summary>
        /// Set when a press starts a ground drag, so the MouseClick that follows the release is
        /// swallowed and does not also select a point.
        /// </summary>
        private bool _araziTiklamasiniYut;
        /// <summary>
        /// Mirrors _araziKotu with two decimals. It is read back when Enter is pressed or the box
        /// loses focus.
        /// </summary>
        private readonly ToolStripTextBox _araziKutusu = new ToolStripTextBox
        {
            Width = 64,
            TextBox = { TextAlign = HorizontalAlignment.Right },
            Text = "0.00",
        };

        // Malzeme alanları
        private readonly DataGridView _malzemeListesi = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            BackgroundColor = SystemColors.Window,
            EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2,
        };
        /// <summary>
        /// Material whose area is being picked or highlighted. It is kept in step with the material
        /// grid's current row.
        /// </summary>
        private MalzemeAlani _seciliMalzeme;
        /// <summary>
        /// Decides what panel clicks do to materials; Yok leaves them to the point selection and
        /// planning logic.
        /// </summary>
        private MalzemeModu _malzemeModu;
        /// <summary>
        /// Point numbers collected so far in Noktalar mode. They become the selected material's
        /// polygon once there are at least three.
        /// </summary>
        private readonly List<string> _malzemeNoktalari = new List<string>();
        /// <summary>
        /// Guards the material grid handlers while MalzemeListesiniDoldur rebuilds its rows.
        /// </summary>
        private bool _malzemeDolduruluyor;
        /// <summary>
        /// YeniMalzeme cycles through these by material count modulo the array length. For example,
        /// the ninth material (count 8) gets the first colour again.
        /// </summary>
        private static readonly Color[] MalzemeRenkleri =
        {
            Color.FromArgb(70, 130, 180), Color.FromArgb(160, 110, 60), Color.FromArgb(120, 170, 80),
            Color.FromArgb(200, 160, 60), Color.FromArgb(150, 100, 170), Color.FromArgb(90, 160, 160),
            Color.FromArgb(200, 100, 90), Color.FromArgb(130, 130, 130),
        };

        /// <summary>
        /// Yok: clicks select or plan points. Alan: one click inside an enclosed region picks the
        /// area. Noktalar: vertices are clicked one by one.
        /// </summary>
        private enum MalzemeModu { Yok, Alan, Noktalar }

        /// <summary>
        /// Builds the menus, toolbar, drawing, grid and material panel, and wires their handlers.
        /// Baslat is called last, after every control and handler exists.
        /// </summary>
        public PlatformTanimlariForm(PlatformTanimi tanim, string baslik = "Platform Tanımları Editörü")
            : base(tanim, baslik, "Platform")
        {
            // Casts the first main menu item to a menu and inserts DXF import plus a separator at
            // its top. The tree's context menu gets the same command at its end.
            var menu = (ToolStripMenuItem)MainMenuStrip.Items[0]; // Dosya
            menu.DropDownItems.Insert(0, new ToolStripMenuItem("DXF'ten Tip Kesit Yükle...", null,
                (s, e) => DxftenYukle()));
            menu.DropDownItems.Insert(1, new ToolStripSeparator());
            AgacMenusu.Items.Add(new ToolStripSeparator());
            AgacMenusu.Items.Add("DXF'ten Tip Kesit Yükle...", null, (s, e) => DxftenYukle());

            // Ana şerit
            var cubuk = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, RenderMode = ToolStripRenderMode.System };
            // Local helper that adds a text button to the strip. The button can be bold, runs
            // islem on click, and is returned to the caller.
            ToolStripButton Dugme(string metin, string ipucu, Action islem, bool kalin = false)
            {
                var d = new ToolStripButton(metin) { DisplayStyle = ToolStripItemDisplayStyle.Text, ToolTipText = ipucu };
                if (kalin) d.Font = new Font(d.Font, FontStyle.Bold);
                d.Click += (s, e) => islem();
                cubuk.Items.Add(d);
                return d;
            }
            // Local helper for a right-aligned checkable button. Its initial state comes from al,
            // and each change is written back through yaz and repaints the drawing.
            ToolStripButton Secenek(string metin, string ipucu, Func<bool> al, Action<bool> yaz)
            {
                var d = new ToolStripButton(metin)
                {
                    DisplayStyle = ToolStripItemDisplayStyle.Text,
                    ToolTipText = ipucu,
                    CheckOnClick = true,
                    Checked = al(),
                    Alignment = ToolStripItemAlignment.Right,
                };
                d.CheckedChanged += (s, e) => { yaz(d.Checked); _panel.Invalidate(); };
                cubuk.Items.Add(d);
                return d;
            }

            Dugme("Parça Çiz", "Seçili noktadan (yoksa son noktadan) yeni nokta ve parça çizer (Ctrl+N)",
                ParcaCizBaslat, true);
            // Uses the current point selection; OzellikleriAc returns without action when nothing
            // is selected.
            Dugme("Özellikler", "Seçili noktanın özelliklerini düzenler (çift tık)", () => OzellikleriAc(_secili));
            Dugme("Sil", "Seçili noktayı siler (Del)", NoktaSil);
            cubuk.Items.Add(new ToolStripSeparator());
            Dugme("Aynala", "Seçili noktadan sonra gelen bütün noktaları karşı yana aynalayarak kopyalar (RA ↔ RO)",
                Aynala);
            cubuk.Items.Add(new ToolStripSeparator());
            Dugme("Ekrana Sığdır", "Tanımın tamamını gösterir", Sigdir);
            cubuk.Items.Add(new ToolStripSeparator());
            var araziDugmesi = new ToolStripButton("Sanal Arazi")
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                CheckOnClick = true,
                Checked = true,
                ToolTipText = "Yatay sanal arazi çizgisini gösterir: yarma/dolgu kararları ve araziye bağlı " +
                              "noktalar ona göre çizilir. Çizgiyi fareyle sürükleyin.",
            };
            // Hiding the ground disables the level box and calls IcerikDegisti. Hesapla then gets
            // no terrain, so both the grid and the drawing are recomputed.
            araziDugmesi.CheckedChanged += (s, e) =>
            {
                _araziGoster = araziDugmesi.Checked;
                _araziKutusu.Enabled = _araziGoster;
                IcerikDegisti();
            };
            cubuk.Items.Add(araziDugmesi);
            cubuk.Items.Add(new ToolStripLabel("Kot:"));
            cubuk.Items.Add(_araziKutusu);
            _araziKutusu.ToolTipText = "Sanal arazinin kotu (proje kotuna göre): artı yarma, eksi dolgu. Enter ile uygulanır.";
            // Enter applies the level. SuppressKeyPress keeps the key from being passed on as a
            // key press.
            _araziKutusu.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return) { AraziKutusunuOku(); e.SuppressKeyPress = true; }
            };
            // Leaving the box also applies the value. An unparsable entry falls back to the
            // current level and is rewritten in the box.
            _araziKutusu.Leave += (s, e) => AraziKutusunuOku();
            Secenek("Parça Kodu", "Parça kodlarını göster", () => _ayar.ParcaKodu, v => _ayar.ParcaKodu = v);
            Secenek("Nokta Kodu", "Nokta kodlarını göster", () => _ayar.NoktaKodu, v => _ayar.NoktaKodu = v);
            Secenek("Nokta No", "Nokta numaralarını göster", () => _ayar.NoktaNo, v => _ayar.NoktaNo = v);
            OgeMenusu.DropDownItems.Add(new ToolStripSeparator());
            // The Ctrl+N shortcut lives on this menu item, not on the strip button.
            OgeMenusu.DropDownItems.Add(new ToolStripMenuItem("Parça Çiz", null, (s, e) => ParcaCizBaslat())
            { ShortcutKeys = Keys.Control | Keys.N });

            // Geometri panosu
            _liste.Columns.Add("No", "No");
            _liste.Columns.Add("Kod", "Nokta Kodu");
            _liste.Columns.Add("Onceki", "Önceki");
            _liste.Columns.Add("Tip", "Geometri Tipi");
            _liste.Columns.Add("Deger", "Değerler");
            _liste.Columns.Add("Parca", "Parça Kodu");
            // Relative fill weights for the six columns, summing to 100. For example, the Değerler
            // column takes 30 of 100 parts of the free width.
            int[] genislik = { 8, 13, 10, 22, 30, 17 };
            for (int i = 0; i < genislik.Length; i++)
            {
                _liste.Columns[i].FillWeight = genislik[i];
                _liste.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            // Ignores events raised during a refill. Otherwise it maps the current row to the
            // point at the same index and passes false, so the grid is not rebuilt from its own
            // selection event.
            _liste.SelectionChanged += (s, e) =>
            {
                if (_listeDolduruluyor || Secili == null || _liste.CurrentRow == null) return;
                int i = _liste.CurrentRow.Index;
                if (i >= 0 && i < Secili.Noktalar.Count) NoktaSec(Secili.Noktalar[i], false);
            };
            // A double click on a data row opens the properties of that row's point.
            _liste.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && Secili != null && e.RowIndex < Secili.Noktalar.Count)
                    OzellikleriAc(Secili.Noktalar[e.RowIndex]);
            };
            _panel.UstCizim += Panel_UstCizim;
            _panel.MouseClick += Panel_MouseClick;
            _panel.MouseDoubleClick += Panel_MouseDoubleClick;
            _panel.MouseMove += Panel_MouseMove;
            // The panel is given AraziSurukleBaslat, which returns true only when a left press
            // lands within five pixels of the ground line.
            _panel.FareBasisiniYakala = AraziSurukleBaslat;
            // If mouse capture is lost during a drag, for example when the button is released,
            // this ends the drag and runs the deferred AraziDegisti refresh. Panel_MouseMove has a
            // matching path for a release noticed while moving.
            _panel.MouseCaptureChanged += (s, e) =>
            {
                if (_araziSurukleniyor && !_panel.Capture)
                {
                    _araziSurukleniyor = false;
                    _ayar.AraziSurukleniyor = false;
                    AraziDegisti();
                    _panel.Invalidate();
                }
            };
            // Shows the world coordinates that the panel reports for the pointer.
            _panel.FareKonumuDegisti += (s, p) => DurumYaz(p.X, p.Y);

            // Drawing above, point grid below. Panel2 is fixed, so resizing the window changes
            // only the drawing's height.
            var bolme = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, FixedPanel = FixedPanel.Panel2 };
            bolme.Panel1.Controls.Add(_panel);
            bolme.Panel2.Controls.Add(_liste);

            var yanBolme = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Vertical,
                FixedPanel = FixedPanel.Panel2,
            };
            yanBolme.Panel1.Controls.Add(bolme);
            yanBolme.Panel2.Controls.Add(MalzemePaneliKur());
            IcerikPaneli.Controls.Add(yanBolme);
            IcerikPaneli.Controls.Add(_durum);
            IcerikPaneli.Controls.Add(cubuk);
            Load += (s, e) =>
            {
                // The side panel gets about 330 logical pixels, but the drawing side keeps at
                // least 300. For example, at 100 % scaling and width 1000 the splitter sits at
                // 670. The grid likewise gets about 170 pixels while the drawing keeps at least
                // 200.
                yanBolme.SplitterDistance = Math.Max(LogicalToDeviceUnits(300), yanBolme.Width - LogicalToDeviceUnits(330));
                bolme.SplitterDistance = Math.Max(LogicalToDeviceUnits(200), bolme.Height - LogicalToDeviceUnits(170));
            };
            // Fitting waits until the form is shown, because Sigdir returns early while the panel
            // is narrower than 10 pixels.
            Shown += (s, e) => Sigdir();
            // Closing the editor also closes the floating Parça Çiz window it owns.
            FormClosed += (s, e) => _parcaCiz?.Close();
            Baslat();
        }

        /// <summary>
        /// Connects the base editor to the library's platform list. New items start from the sample
        /// platform, and copies use Kopyala.
        /// </summary>
        protected override List<PlatformTanimi> Liste => Kutuphane.Platformlar;
        protected override PlatformTanimi YeniOge() => TipKesitKutuphanesi.OrnekPlatform("Yeni Platform");
        protected override PlatformTanimi Kopya(PlatformTanimi oge) => oge.Kopyala();
        protected override IEnumerable<PlatformTanimi> HazirOgeler(TipKesitKutuphanesi hazir) => hazir.Platformlar;

        /// <summary>
        /// Returns an error message or null. A definition needs at least one point, and point
        /// numbers are trimmed and compared without case. The first group that is empty or has more
        /// than one member is reported, so "P1" and " p1 " collide, and a null number counts as
        /// empty.
        /// </summary>
        protected override string Denetle(PlatformTanimi oge)
        {
            if (oge.Noktalar.Count == 0) return "Tanımda hiç nokta yok. \"Parça Çiz\" ile nokta ekleyin.";
            var tekrar = oge.Noktalar.GroupBy(n => (n.No ?? "").Trim(), StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault(g => g.Key.Length == 0 || g.Count() > 1);
            if (tekrar != null)
                return tekrar.Key.Length == 0 ? "Numarası boş nokta var." : $"\"{tekrar.Key}\" numaralı birden fazla nokta var.";
            return null;
        }

        // ---- Genel ----

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Delete removes a point only when the drawing or the grid has focus. Escape is
            // checked for material mode before planning mode, so one Esc leaves material picking
            // first.
            if (keyData == Keys.Delete && (_panel.Focused || _liste.Focused)) { NoktaSil(); return true; }
            if (keyData == Keys.Escape && _malzemeModu != MalzemeModu.Yok) { MalzemeModunuBitir("Malzeme alanı seçimi bırakıldı."); return true; }
            // Enter closes the material polygon only while vertex picking is active and the
            // drawing has focus.
            if (keyData == Keys.Return && _malzemeModu == MalzemeModu.Noktalar && _panel.Focused)
            { MalzemeNoktalariniKapat(); return true; }
            // Esc ends planning by closing the window; its FormClosed handler then clears
            // _bekleyen and repaints.
            if (keyData == Keys.Escape && _bekleyen != null && _panel.Focused) { _parcaCiz?.Close(); return true; }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Runs when another definition is shown. It closes the window and resets the material mode
        /// and the point and material selections, all of which belonged to the previous definition,
        /// then rebuilds the grid and fits the view.
        /// </summary>
        protected override void IcerigiDoldur()
        {
            _parcaCiz?.Close();
            _malzemeModu = MalzemeModu.Yok;
            _malzemeNoktalari.Clear();
            _seciliMalzeme = null;
            _secili = null;
            _sonEklenen = null;
            ListeyiDoldur();
            Sigdir();
        }

        /// <summary>
        /// General refresh after the definition changes: grid rows, material list and drawing.
        /// </summary>
        protected override void IcerikDegisti()
        {
            ListeyiDoldur();
            _panel.Invalidate();
        }

        // ---- Liste, seçim, durum ----

        private void ListeyiDoldur()
        {
            // The flag stays set through Rows.Clear and every Add, so the selection events these
            // raise do nothing.
            _listeDolduruluyor = true;
            _liste.Rows.Clear();
            if (Secili != null)
            {
                var tipAdi = new TurkceEnumConverter(typeof(NoktaGeometriTipi));
                // Positions are computed without the pending point and keyed by point object. A
                // point with no computed position leaves konum null, which skips the cut/fill
                // hints below.
                var konumlar = Hesapla(null).ToDictionary(k => k.Nokta);
                foreach (var n in Secili.Noktalar)
                {
                    konumlar.TryGetValue(n, out var konum);
                    int i;
                    // Segment code when the point adds a segment, otherwise a placeholder.
                    string Parca(KesitNoktasi t) => t.ParcaEkle ? t.ParcaKodu : "(parça yok)";
                    // A conditional point with a fill branch shows both branches in one row, with
                    // Y for the cut definition and D for the fill definition. Points without a
                    // previous number show "EKS" in the previous column.
                    if (n.KosulVar && n.Dolgu != null)
                        i = _liste.Rows.Add(n.No, n.Kod, string.IsNullOrWhiteSpace(n.OncekiNo) ? "EKS" : n.OncekiNo,
                            "Y: " + tipAdi.ConvertToString(n.Tip) + "  |  D: " + tipAdi.ConvertToString(n.Dolgu.Tip),
                            "Y: " + n.DegerMetni() + "  |  D: " + n.Dolgu.DegerMetni(),
                            "Y: " + Parca(n) + "  |  D: " + Parca(n.Dolgu));
                    else
                        i = _liste.Rows.Add(n.No, n.Kod, string.IsNullOrWhiteSpace(n.OncekiNo) ? "EKS" : n.OncekiNo,
                            tipAdi.ConvertToString(n.Tip), n.DegerMetni(), Parca(n));
                    // Conditional rows are tinted, and their tooltip and code suffix tell which
                    // branch the current ground level draws, taken from konum.Yarma.
                    if (n.KosulVar && n.Dolgu != null)
                    {
                        _liste.Rows[i].DefaultCellStyle.BackColor = Color.FromArgb(255, 250, 235);
                        if (konum != null)
                            _liste.Rows[i].Cells[0].ToolTipText =
                                "Sanal arazide " + (konum.Yarma ? "YARMA" : "DOLGU") + " tanımı çiziliyor.";
                        if (konum != null)
                            _liste.Rows[i].Cells[1].Value = n.Kod + (konum.Yarma ? "  [yarma]" : "  [dolgu]");
                    }
                    else
                    {
                        // Other rows colour the segment code with ParcaRengi, or grey when the
                        // point adds no segment.
                        _liste.Rows[i].Cells[5].Style.ForeColor =
                            n.ParcaEkle ? KesitNoktasi.ParcaRengi(n.ParcaKodu) : SystemColors.GrayText;
                    }
                    // Bu arazide oluşmayan tanımlar soluk gösterilir (platform yine de tamdır)
                    if (konum != null && konum.Bos)
                    {
                        // Bos positions are greyed, and the value column, index 4, gets a note
                        // appended to the already formatted text.
                        _liste.Rows[i].DefaultCellStyle.ForeColor = SystemColors.GrayText;
                        var cellP = _liste.Rows[i].Cells[4];
                        cellP.Value = cellP.Value?.ToString() + "  (bu arazide oluşmuyor)";
                    }
                }
                // Restores the point selection by list index; rows and points correspond one to
                // one, so the index is a valid row.
                int secIndex = _secili != null ? Secili.Noktalar.IndexOf(_secili) : -1;
                _liste.ClearSelection();
                if (secIndex >= 0)
                {
                    _liste.Rows[secIndex].Selected = true;
                    _liste.CurrentCell = _liste.Rows[secIndex].Cells[0];
                }
            }
            _listeDolduruluyor = false;
            // The material list is rebuilt as well, because material polygons and areas depend on
            // the same positions.
            MalzemeListesiniDoldur();
        }

        /// <summary>
        /// listedeSec is false when the grid itself triggered the selection, which avoids
        /// rebuilding it from its own event. The window shows the new point only when no new point
        /// is being planned, so a pending point is not replaced.
        /// </summary>
        private void NoktaSec(KesitNoktasi nokta, bool listedeSec = true)
        {
            _secili = nokta;
            if (listedeSec) ListeyiDoldur();
            if (_parcaCiz != null && _bekleyen == null && nokta != null)
                _parcaCiz.Yukle(Ozellikler(nokta, false));
            _panel.Invalidate();
        }

        /// <summary>
        /// Invariant culture keeps "." as the decimal separator, whatever the system locale is.
        /// </summary>
        private void DurumYaz(double x, double y)
        {
            string durum = "X: " + x.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) +
                           "   Y: " + y.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            if (_bekleyen != null)
                durum += "      Parça Çiz: önceki noktayı seçmek için bir noktaya, değer almak için boş bir yere " +
                         "tıklayın. Esc: bitir.";
            else if (Secili != null)
                durum += $"      {Secili.Noktalar.Count} nokta, {Secili.Noktalar.Count(n => n.ParcaEkle)} parça.  " +
                         "Nokta/parçaya tıkla: seç, sağ tık: özellikler.";
            // Adds a cut, fill or at-project-level summary only while the ground line is shown.
            if (_araziGoster)
                durum += "      Arazi " + (_araziKotu > 0 ? "yukarıda: YARMA" : _araziKotu < 0 ? "aşağıda: DOLGU" : "proje kotunda");
            _durum.Text = durum;
        }

        // ---- Geometri ve sanal arazi ----

        private List<PointD> Arazi() => _araziGoster ? TipKesitHesap.YatayArazi(_araziKotu) : null;

        /// <summary>
        /// Returns an empty list when no definition is selected. Otherwise it passes the optional
        /// extra point ek and the terrain, which is null while the ground line is hidden.
        /// </summary>
        private List<NoktaKonumu> Hesapla(KesitNoktasi ek = null)
        {
            if (Secili == null) return new List<NoktaKonumu>();
            return TipKesitHesap.Hesapla(Secili, null, null, ek, Arazi());
        }

        /// <summary>
        /// Includes the pending point. It is used for drawing and fitting, while hit tests and grid
        /// rows use Hesapla without it.
        /// </summary>
        private List<NoktaKonumu> Konumlar() => Hesapla(_bekleyen);

        // ---- Sanal arazi ----

        private void AraziKutusunuOku()
        {
            // If parsing fails, the current level is kept, and AraziKotunuAyarla rewrites the box
            // with it.
            if (!NcnDosyasi.SayiOku(_araziKutusu.Text, out double kot)) kot = _araziKotu;
            AraziKotunuAyarla(kot);
        }

        private void AraziKotunuAyarla(double kot)
        {
            // Stored with three decimals but displayed with two. For example, 0.1234 is stored as
            // 0.123 and shown as "0.12".
            _araziKotu = Math.Round(kot, 3);
            _araziKutusu.Text = _araziKotu.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            // During a drag only the drawing is repainted; the grid and the window follow once the
            // drag ends.
            if (!_araziSurukleniyor) AraziDegisti();
            _panel.Invalidate();
        }

        /// <summary>Arazi değişince geometri panosu yenilenir, seçili tanımın yarma/dolgu çizimi güncellenir.</summary>
        private void AraziDegisti()
        {
            // If the window is editing a conditional point, it switches the edited branch to the
            // one the current ground selects and refreshes the window. Nothing happens when the
            // branch already matches.
            ListeyiDoldur();
            var ozellikler = _parcaCiz?.Ozellikler;
            if (ozellikler != null && ozellikler.Nokta.KosulVar)
            {
                bool yarma = YarmadaMi(ozellikler.Nokta);
                if ((ozellikler.Duzenlenen == DuzenlenenTanim.Yarma) != yarma)
                {
                    ozellikler.Duzenlenen = yarma ? DuzenlenenTanim.Yarma : DuzenlenenTanim.Dolgu;
                    _parcaCiz.Yenile();
                }
            }
        }

        /// <summary>
        /// Clears the swallow flag on every press. A drag starts only for the left button, with the
        /// ground shown and a definition selected, and when the press is within five pixels
        /// vertically of the line. The line is horizontal, so only its screen y at x = 0 is
        /// compared.
        /// </summary>
        private bool AraziSurukleBaslat(MouseEventArgs e)
        {
            _araziTiklamasiniYut = false;
            if (e.Button != MouseButtons.Left || !_araziGoster || Secili == null) return false;
            if (Math.Abs(e.Y - Ekran(new PointD(0, _araziKotu)).Y) > 5) return false;
            _araziSurukleniyor = true;
            _araziTiklamasiniYut = true;
            _ayar.AraziSurukleniyor = true;
            _panel.Invalidate();
            return true;
        }

        /// <summary>
        /// During a drag, a left button no longer down ends the drag with the deferred refresh.
        /// Otherwise the pointer's world y is snapped to 0.1, or to 1 with Shift held. For example,
        /// 2.37 becomes 2.4, and with Shift becomes 2.
        /// </summary>
        private void Panel_MouseMove(object sender, MouseEventArgs e)
        {
            if (_araziSurukleniyor)
            {
                if ((Control.MouseButtons & MouseButtons.Left) == 0)
                {
                    _araziSurukleniyor = false;
                    _ayar.AraziSurukleniyor = false;
                    AraziDegisti();
                    _panel.Invalidate();
                    return;
                }
                _panel.Gorunum.EkrandanDunyayaHassas(e.Location, _panel.Width, _panel.Height, out _, out double kot);
                double adim = (Control.ModifierKeys & Keys.Shift) != 0 ? 1 : 0.1;
                AraziKotunuAyarla(Math.Round(kot / adim) * adim);
                return;
            }
            else if (_araziGoster && Secili != null &&
                     Math.Abs(e.Y - Ekran(new PointD(0, _araziKotu)).Y) <= 5)
            {
                // Shows a vertical resize cursor when hovering within five pixels of the ground
                // line.
                _panel.Cursor = Cursors.SizeNS;
            }
            // Repaints on each move while planning, so the dashed guide line and the dx/dy readout
            // follow the pointer.
            if (_bekleyen != null) _panel.Invalidate();
        }

        private void Sigdir()
        {
            // Does nothing without a definition, or before the panel has a real width.
            if (Secili == null) return;
            if (_panel.Width < 10) return;
            // Extent of all positions, including the pending point. When the ground is shown, the
            // box is stretched vertically to reach the ground level, so the line stays in view.
            var kapsam = TipKesitCizici.Kapsam(Konumlar());
            if (_araziGoster)
                kapsam = RectangleF.Union(kapsam, new RectangleF(kapsam.X,
                    (float)Math.Min(_araziKotu, kapsam.Y), kapsam.Width, (float)Math.Abs(_araziKotu - kapsam.Y)));
            // Margin of 8 % of the larger side plus 0.5. For example, a 20 wide by 6 high extent
            // gets 20 × 0.08 + 0.5 = 2.1 on every side.
            double pay = Math.Max(kapsam.Width, kapsam.Height) * 0.08 + 0.5;
            // Zooms onto a single line object whose end points are opposite corners of the padded
            // box.
            _panel.Yakinlastir(new CizimNesnesi[]
            {
                new CizgiNesnesi
                {
                    BaslangicX = kapsam.Left - pay,
                    BaslangicY = kapsam.Top - pay,
                    BitisX = kapsam.Right + pay,
                    BitisY = kapsam.Bottom + pay,
                }
            }, 2);
            _panel.Invalidate();
        }

        // ---- Sanal profil görünümü ----

        private PointF Ekran(PointD p) => _panel.Gorunum.DunyadanEkrana(p.X, p.Y, _panel.Width, _panel.Height);

        /// <summary>
        /// Draw order matters: material fills go first so they lie under the section lines, then
        /// the section itself, then the material vertex selection on top.
        /// </summary>
        private void Panel_UstCizim(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            if (Secili == null)
            {
                TextRenderer.DrawText(g, "Soldaki ağaçta bir platform tanımı seçin.", Font, _panel.ClientRectangle,
                    SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                return;
            }
            // Copies the current selection, pending point and ground level into the shared
            // settings just before drawing, so TipKesitCizici sees this frame's state.
            _ayar.Secili = _secili;
            _ayar.Bekleyen = _bekleyen;
            _ayar.AraziKotu = _araziGoster ? (double?)_araziKotu : null;
            var konumlar = Konumlar();
            MalzemeleriCiz(g);
            TipKesitCizici.Ciz(g, _panel.ClientRectangle, konumlar, Ekran, _ayar);
            MalzemeSeciminiCiz(g);
            // While planning, a dotted line runs from the pending point's previous point, or the
            // origin if that point is not found, to the pointer. dx, dy and the slope dy/|dx| ×
            // 100 are shown beside it. For example, dx 4 and dy -0.1 give %-2.50.
            if (_bekleyen != null)
            {
                // The pending point shares the list, so it is excluded when looking up its
                // previous point by number.
                var onceki = konumlar.FirstOrDefault(k => string.Equals(k.Nokta.No, _bekleyen.OncekiNo,
                    StringComparison.OrdinalIgnoreCase) && k.Nokta != _bekleyen);
                PointD baslangic = onceki != null ? onceki.Konum : new PointD(0, 0);
                var imleci = _panel.PointToClient(Cursor.Position);
                // The guide is skipped while the pointer is over a point, because a click there
                // picks that point as previous rather than reading values.
                if (_panel.ClientRectangle.Contains(imleci) && NoktaBul(imleci) == null)
                {
                    _panel.Gorunum.EkrandanDunyayaHassas(imleci, _panel.Width, _panel.Height, out double yatay, out double dusey);
                    using (var taslak = new Pen(Color.FromArgb(160, Color.OrangeRed), 1) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
                        g.DrawLine(taslak, Ekran(baslangic), imleci);
                    double dx = yatay - baslangic.X, dy = dusey - baslangic.Y;
                    string bilgi = "dx " + dx.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) +
                                   "  dy " + dy.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) +
                                   (Math.Abs(dx) > 1e-6 ? "  %" + (dy / Math.Abs(dx) * 100).ToString("0.00",
                                       System.Globalization.CultureInfo.InvariantCulture) : "");
                    using (var font = new Font("Segoe UI", 8))
                        g.DrawString(bilgi, font, Brushes.OrangeRed, imleci.X + 14, imleci.Y + 12);
                }
            }
        }

        /// <summary>
        /// Returns the nearest formed point whose screen distance is under 8 pixels; 64 is the
        /// squared limit. Positions without the pending point are used, and Bos positions are
        /// skipped.
        /// </summary>
        private KesitNoktasi NoktaBul(Point ekranNoktasi)
        {
            if (Secili == null) return null;
            KesitNoktasi secilen = null;
            double enKisa = 64;
            foreach (var konum in Hesapla())
            {
                if (konum.Bos) continue;
                var ep = Ekran(konum.Konum);
                double dx = ep.X - ekranNoktasi.X, dy = ep.Y - ekranNoktasi.Y;
                if (dx * dx + dy * dy < enKisa)
                {
                    enKisa = dx * dx + dy * dy;
                    secilen = konum.Nokta;
                }
            }
            return secilen;
        }

        /// <summary>Nokta ya da parça: nokta varsa o, yoksa tıklanan parçanın ait olduğu nokta.</summary>
        private KesitNoktasi NoktaVeyaParcaBul(Point ekranNoktasi)
        {
            // A point hit takes priority. Otherwise the nearest segment within 6 pixels is found,
            // and the point that owns that segment is returned.
            var noktaBulunan = NoktaBul(ekranNoktasi);
            if (noktaBulunan != null || Secili == null) return noktaBulunan;
            KesitNoktasi secilen = null;
            double enKisa = 6 * 6; // piksel kare karşılaştırması için
            foreach (var konum in Hesapla())
            {
                var noktalar = new List<List<PointD>>();
                if (konum.ParcaVar) noktalar.Add(konum.ParcaNoktalari());
                // A position can carry a second segment from IkinciOnceki to its own location, and
                // it is tested like the main one.
                if (konum.IkinciParcaVar) noktalar.Add(new List<PointD> { konum.IkinciOnceki.Value, konum.Konum });
                foreach (var bolum in noktalar)
                    for (int i = 0; i + 1 < bolum.Count; i++)
                    {
                        var a = Ekran(bolum[i]);
                        var b = Ekran(bolum[i + 1]);
                        double dx = b.X - a.X, dy = b.Y - a.Y;
                        double uzunluk = dx * dx + dy * dy;
                        // Projects the click onto segment a–b and clamps t to [0, 1], so the
                        // nearest spot stays on the segment; a zero-length segment uses a. For
                        // example, a = (0,0), b = (10,0) and a click at (15,3) give t = 1 and a
                        // squared distance of 25 + 9.
                        double t = uzunluk < 1e-9 ? 0 : Math.Max(0, Math.Min(1, ((ekranNoktasi.X - a.X) * dx + (ekranNoktasi.Y - a.Y) * dy) / uzunluk));
                        double ldx = a.X + t * dx - ekranNoktasi.X, ldy = a.Y + t * dy - ekranNoktasi.Y;
                        if (ldx * ldx + ldy * ldy < enKisa)
                        {
                            enKisa = ldx * ldx + ldy * ldy;
                            secilen = konum.Nokta;
                        }
                    }
            }
            return secilen;
        }

        /// <summary>
        /// A click that ended a ground drag is swallowed first. Clicks act only with the panel's
        /// select tool, and material mode takes them before any point handling.
        /// </summary>
        private void Panel_MouseClick(object sender, MouseEventArgs e)
        {
            if (_araziTiklamasiniYut) { _araziTiklamasiniYut = false; return; }
            if (Secili == null || _panel.AktifArac != CizimAraci.Sec) return;

            if (_malzemeModu != MalzemeModu.Yok) { MalzemeTiklamasi(e); return; }

            // A right click opens the properties of the point or segment under the pointer.
            if (e.Button == MouseButtons.Right)
            {
                var n = NoktaVeyaParcaBul(e.Location);
                if (n != null) OzellikleriAc(n);
                return;
            }
            if (e.Button != MouseButtons.Left) return;

            // Outside planning, a left click selects; clicking empty space passes null and clears
            // the point selection.
            if (_bekleyen == null)
            {
                NoktaSec(NoktaVeyaParcaBul(e.Location));
                return;
            }
            // Geometri planlanırken: nokta ya da boş yere tıklayarak bir sonraki noktanın karakteristiğini seç
            var tiklanan = NoktaBul(e.Location);
            // The window is open here, because closing it clears _bekleyen.
            var ozellikler = _parcaCiz.Ozellikler;
            if (tiklanan != null)
            {
                // A click on a point sets it as the previous point. For segment-intersection
                // points, Ctrl sets the second point instead.
                if (ozellikler.Tip == NoktaGeometriTipi.ParcaKesisimi && (Control.ModifierKeys & Keys.Control) != 0)
                    ozellikler.IkinciNokta = tiklanan.No;
                else
                    ozellikler.OncekiNokta = tiklanan.No;
            }
            else
            {
                // A click on empty space reads values from the vector between the previous point's
                // position, or the origin, and the click. The vector is rounded to millimetres.
                var onceki = Hesapla().FirstOrDefault(k => string.Equals(k.Nokta.No, _bekleyen.OncekiNo, StringComparison.OrdinalIgnoreCase));
                PointD baslangic = onceki != null ? onceki.Konum : new PointD(0, 0);
                _panel.Gorunum.EkrandanDunyayaHassas(e.Location, _panel.Width, _panel.Height, out double yatay, out double dusey);
                double dx = Math.Round(yatay - baslangic.X, 3), dy = Math.Round(dusey - baslangic.Y, 3);
                DegerleriTiklamadanAl(ozellikler.Geometri, dx, dy);
            }
            // The window, grid and drawing are refreshed so the pending point moves to its new
            // values.
            _parcaCiz.Yenile();
            ListeyiDoldur();
            _panel.Invalidate();
        }

        /// <summary>Önceki noktadan boş yere tıklandığında noktanın tipine göre uzunluk/açı/yatay/düşey değerlerini tıklama vektöründen alır.</summary>
        private static void DegerleriTiklamadanAl(KesitNoktasi n, double dx, double dy)
        {
            // The side flag changes only for a nonzero dx, so a purely vertical click keeps the
            // old side. Types not listed keep all their values.
            if (Math.Abs(dx) > 1e-9) n.Sola = dx < 0;
            switch (n.Tip)
            {
                case NoktaGeometriTipi.DxDy: n.Dx = dx; n.Dy = dy; break;
                case NoktaGeometriTipi.EgimDx:
                case NoktaGeometriTipi.DxArazide: n.Dx = dx; break;
                case NoktaGeometriTipi.EgimDy:
                case NoktaGeometriTipi.SevDy: n.Dy = dy; break;
                // For example, dx 3 and dy 4 give Mesafe 5 and Aci 53.1301, measured from the
                // positive x axis.
                case NoktaGeometriTipi.AciMesafe:
                    n.Mesafe = Math.Round(Math.Sqrt(dx * dx + dy * dy), 3);
                    n.Aci = Math.Round(Math.Atan2(dy, dx) * 180 / Math.PI, 4);
                    break;
            }
        }

        /// <summary>
        /// Ignored while planning or picking material, where single clicks already carry meaning.
        /// </summary>
        private void Panel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || _bekleyen != null || _malzemeModu != MalzemeModu.Yok) return;
            var n = NoktaVeyaParcaBul(e.Location);
            if (n != null) OzellikleriAc(n);
        }

        // ---- Özellikler ve Parça Çiz akışı ----

        private bool YarmadaMi(KesitNoktasi nokta)
        {
            var konum = Hesapla(Secili != null && Secili.Noktalar.Contains(nokta) ? null : nokta)
                .FirstOrDefault(k => k.Nokta == nokta);
            return konum?.Yarma == true;
        }

        /// <summary>
        /// Wraps a point for the window, telling it whether the point is new and which branch the
        /// ground currently selects. Every change refreshes the grid and the drawing.
        /// </summary>
        private KesitNoktasiOzellikleri Ozellikler(KesitNoktasi nokta, bool yeni)
        {
            var o = new KesitNoktasiOzellikleri(nokta, Secili, yeni, YarmadaMi(nokta));
            o.Degisti += () => { ListeyiDoldur(); _panel.Invalidate(); };
            return o;
        }

        /// <summary>
        /// Creates the window once and places it near the editor's right edge, kept inside the
        /// screen's working area and at least 80 pixels below the editor's top. Eklendi adds the
        /// pending point, and closing the window clears the reference and ends planning.
        /// </summary>
        private ParcaCizForm ParcaCizPenceresi()
        {
            if (_parcaCiz == null)
            {
                _parcaCiz = new ParcaCizForm { Owner = this };
                var calisma = Screen.FromControl(this).WorkingArea;
                _parcaCiz.Location = new Point(Math.Min(Right - 20, calisma.Right - _parcaCiz.Width), Math.Max(calisma.Top, Top + 80));
                _parcaCiz.Eklendi += BekleyeniEkle;
                _parcaCiz.FormClosed += (s, e) => { _parcaCiz = null; _bekleyen = null; ListeyiDoldur(); _panel.Invalidate(); };
                _parcaCiz.Show(this);
            }
            return _parcaCiz;
        }

        /// <summary>Seçili (yoksa son) noktadan yeni nokta planlar; uygulanana dek tanıma eklenmez.</summary>
        private void ParcaCizBaslat()
        {
            // Planning needs a selected definition.
            if (Secili == null)
            {
                MessageBox.Show("Önce soldaki ağaçta bir platform tanımı seçin.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            KesitNoktasi tasarim;
            // The first point of an empty definition is an EKS point with DxDy geometry and no
            // segment.
            if (Secili.Noktalar.Count == 0)
            {
                tasarim = new KesitNoktasi { Kod = "EKS", Tip = NoktaGeometriTipi.DxDy, ParcaEkle = false };
            }
            else
            {
                // Settings are copied from the last added point, else the selected point, else the
                // last point. The previous-point link, however, goes to the selected point, else
                // the last point.
                var kaynak = _sonEklenen ?? _secili ?? Secili.Noktalar[Secili.Noktalar.Count - 1];
                tasarim = kaynak.Kopyala();
                tasarim.Kod = "";
                tasarim.Aciklama = "";
                tasarim.OncekiNo = (_secili ?? Secili.Noktalar[Secili.Noktalar.Count - 1]).No;
                // When the source has no segment and a zero DxDy offset, the new point suggests a
                // 3.5 horizontal run at -2.5 slope with a Kaplama segment.
                if (!tasarim.ParcaEkle && kaynak.Tip == NoktaGeometriTipi.DxDy &&
                    Math.Abs(kaynak.Dx) < 1e-9 && Math.Abs(kaynak.Dy) < 1e-9)
                {
                    // Hiç parça/geometri atanmamış yeni noktaya varsayılan bir yatay eğim + kaplama öneri
                    tasarim.Tip = NoktaGeometriTipi.EgimDx;
                    tasarim.Dx = 3.5;
                    tasarim.Egim = -2.5;
                    tasarim.ParcaEkle = true;
                    tasarim.ParcaKodu = "Kaplama";
                }
            }
            // Numbered by the definition's YeniNo; BekleyeniEkle checks again for a clash before
            // adding.
            tasarim.No = Secili.YeniNo();
            _bekleyen = tasarim;
            ParcaCizPenceresi().Yukle(Ozellikler(tasarim, true));
            // The drawing gets focus, so Esc and Enter, which ProcessCmdKey handles only with the
            // panel focused, act on the plan.
            _panel.Focus();
            _panel.Invalidate();
        }

        private void BekleyeniEkle()
        {
            // A number that is empty or already in use is replaced, and a previous number that
            // names no existing point is cleared.
            if (_bekleyen == null || Secili == null) return;
            // Numara boşsa ya da başka bir noktada kullanılıyorsa yeni numara verilir; önceki nokta yoksa bağ kaldırılır.
            if (string.IsNullOrWhiteSpace(_bekleyen.No) || Secili.NoktaBul(_bekleyen.No) != null)
                _bekleyen.No = Secili.YeniNo();
            if (!string.IsNullOrWhiteSpace(_bekleyen.OncekiNo) && Secili.NoktaBul(_bekleyen.OncekiNo) == null)
                _bekleyen.OncekiNo = "";
            // The added point becomes both the last added and the selected point, so the next plan
            // continues from it.
            Secili.Noktalar.Add(_bekleyen);
            _sonEklenen = _bekleyen;
            _secili = _bekleyen;
            // Pencere açık kalınca bir sonraki nokta düzenlenebilsin diye eklenen noktadan bir taslak hazırlanır
            var taslak = _bekleyen.Kopyala();
            taslak.No = Secili.YeniNo();
            taslak.Kod = "";
            taslak.Aciklama = "";
            taslak.OncekiNo = _bekleyen.No;
            if (!taslak.ParcaEkle) taslak.ParcaEkle = true;
            _bekleyen = taslak;
            _parcaCiz.Yukle(Ozellikler(taslak, true));
            ListeyiDoldur();
            _panel.Invalidate();
        }

        /// <summary>
        /// Opening properties cancels any plan; the window then edits this existing point directly.
        /// </summary>
        private void OzellikleriAc(KesitNoktasi nokta)
        {
            if (nokta == null || Secili == null) return;
            _bekleyen = null;
            _secili = nokta;
            ParcaCizPenceresi().Yukle(Ozellikler(nokta, false));
            ListeyiDoldur();
            _panel.Invalidate();
        }

        // ---- Nokta silme ve aynalama ----

        private void NoktaSil()
        {
            // Acts only when the selected point belongs to the shown definition. The confirmation
            // counts the points whose previous number names it.
            if (_secili == null || Secili == null || !Secili.Noktalar.Contains(_secili)) return;
            var bagli = Secili.Noktalar.Where(n => string.Equals(n.OncekiNo, _secili.No, StringComparison.OrdinalIgnoreCase)).ToList();
            var onay = MessageBox.Show(
                $"\"{_secili.No}\" noktası silinsin mi?" +
                (bagli.Count > 0 ? $"\n\nBu noktaya bağlı {bagli.Count} nokta, silinen noktanın önceki noktasına bağlanır." : ""),
                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (onay != DialogResult.Yes) return;
            // Dependent points are relinked to the deleted point's previous point. Second-point
            // references in both branches of every point are redirected the same way.
            foreach (var n in bagli) n.OncekiNo = _secili.OncekiNo;
            foreach (var t in Secili.Noktalar.SelectMany(n => new[] { n, n.Dolgu }).Where(t => t != null))
                if (string.Equals(t.IkinciNoktaNo, _secili.No, StringComparison.OrdinalIgnoreCase))
                    t.IkinciNoktaNo = _secili.OncekiNo;
            int indis = Secili.Noktalar.IndexOf(_secili);
            Secili.Noktalar.Remove(_secili);
            if (_sonEklenen == _secili) _sonEklenen = null;
            // The window is closed only when it was editing an existing point; a plan in progress
            // stays open.
            if (_parcaCiz != null && _bekleyen == null) _parcaCiz.Close();
            // Selects the point now at the same index, or the new last one. For example, deleting
            // index 4 of five points selects index 3.
            _secili = Secili.Noktalar.Count > 0 ? Secili.Noktalar[Math.Min(indis, Secili.Noktalar.Count - 1)] : null;
            ListeyiDoldur();
            _panel.Invalidate();
        }

        /// <summary>Seçili noktadan sonra gelen noktalar karşı yana aynalanarak kopyalanır.</summary>
        private void Aynala()
        {
            // Mirroring needs a definition and a start point.
            if (Secili == null || _secili == null)
            {
                MessageBox.Show("Aynalanacak kolun başladığı noktayı seçin (ör. EKS).", Text, MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }
            // Collects the arm in one pass in list order. A point joins only if its previous point
            // is the start or was already collected earlier in the list.
            var kol = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { _secili.No };
            var gidilecek = new List<KesitNoktasi>();
            foreach (var n in Secili.Noktalar)
                if (n != _secili && kol.Contains(n.OncekiNo ?? "")) { gidilecek.Add(n); kol.Add(n.No); }
            if (gidilecek.Count == 0)
            {
                MessageBox.Show("Seçili noktaya bağlı nokta yok.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (MessageBox.Show(gidilecek.Count + " nokta karşı yana aynalanarak kopyalansın mı?", Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // Maps original numbers to copy numbers, so copies link to copies. The first copies
            // keep their link to the original start, which is not in the map, so the mirrored arm
            // grows from the same start.
            var eslesme = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var n in gidilecek)
            {
                var kopya = n.Kopyala();
                kopya.No = Secili.YeniNo();
                eslesme[n.No] = kopya.No;
                kopya.OncekiNo = eslesme.TryGetValue(n.OncekiNo ?? "", out var once) ? once : n.OncekiNo;
                // Horizontal values are negated, the side flag is flipped, and angles become 180
                // minus the angle; for example, 30° becomes 150°. Dy and slope values are left as
                // copied.
                kopya.Dx = -n.Dx;
                kopya.Sola = !n.Sola;
                kopya.Aci = 180 - n.Aci;
                if (kopya.Dolgu != null)
                {
                    kopya.Dolgu.Dx = -n.Dolgu.Dx;
                    kopya.Dolgu.Sola = !n.Dolgu.Sola;
                    kopya.Dolgu.Aci = 180 - n.Dolgu.Aci;
                }
                // Second-direction side and angle are flipped for both branches. A second-point
                // reference is remapped only when it points into the copied arm.
                foreach (var t in new[] { kopya, kopya.Dolgu }.Where(t => t != null))
                {
                    t.Sola2 = !t.Sola2;
                    t.Aci2 = 180 - t.Aci2;
                    if (eslesme.TryGetValue(t.IkinciNoktaNo ?? "", out var ikinci)) t.IkinciNoktaNo = ikinci;
                }
                // The copy's code is mirrored and the copy is appended after the originals.
                kopya.Kod = KoduAynala(n.Kod);
                Secili.Noktalar.Add(kopya);
            }
            ListeyiDoldur();
            _panel.Invalidate();
        }

        /// <summary>Kod aynalama: RA ↔ RO, SAĞ ↔ SOL (diğer kodlar aynen kalır).</summary>
        private static string KoduAynala(string kod)
        {
            // The prefix check ignores case, and the replacement is written in upper case, so
            // "ra1" becomes "RO1". The suffix check compares case as written, so "BANKET_SAĞ"
            // becomes "BANKET_SOL".
            if (string.IsNullOrEmpty(kod) || kod.Length < 2) return kod;
            string basi = kod.Substring(0, 2).ToUpperInvariant();
            if (basi == "RA") return "RO" + kod.Substring(2);
            if (basi == "RO") return "RA" + kod.Substring(2);
            if (kod.EndsWith("_SAĞ")) return kod.Substring(0, kod.Length - 4) + "_SOL";
            if (kod.EndsWith("_SOL")) return kod.Substring(0, kod.Length - 4) + "_SAĞ";
            return kod;
        }

        // ---- Malzeme alanları ----

        private Control MalzemePaneliKur()
        {
            // Controls are added grid first, then the help text, toolbar and title. WinForms docks
            // the later-added edge controls first, so the grid fills what remains.
            var panel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(4, 0, 0, 0) };
            var baslik = new Label
            {
                Text = "Malzeme Listesi",
                Dock = DockStyle.Top,
                Height = 24,
                Padding = new Padding(2, 5, 0, 0),
                Font = new Font(Font, FontStyle.Bold),
            };
            var cubuk = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, RenderMode = ToolStripRenderMode.System, Dock = DockStyle.Top };
            void Dugme(string metin, string ipucu, Action islem)
            {
                var d = new ToolStripButton(metin) { DisplayStyle = ToolStripItemDisplayStyle.Text, ToolTipText = ipucu };
                d.Click += (s, e) => islem();
                cubuk.Items.Add(d);
            }
            Dugme("Yeni", "Yeni malzeme ekler; ardından çizimde alanının ortasına tıklayın", YeniMalzeme);
            Dugme("Alan Seç", "Seçili malzemenin alanını çizimde ortasına tıklayarak seçer",
                () => MalzemeModunuBaslat(MalzemeModu.Alan));
            Dugme("Noktalarla", "Seçili malzemenin alanını nokta numaralarını sırayla tıklayarak kapatır",
                () => MalzemeModunuBaslat(MalzemeModu.Noktalar));
            Dugme("Sil", "Seçili malzemeyi siler", MalzemeSil);

            _malzemeListesi.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Renk", Width = 44, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            _malzemeListesi.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Malzeme Adı", Width = 110, SortMode = DataGridViewColumnSortMode.NotSortable });
            _malzemeListesi.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = "Alan (m²)", Width = 64, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable,
                DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleRight },
            });
            _malzemeListesi.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Noktalar", Width = 120, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            // The current row's Tag holds its material. Changes raised during a refill are
            // ignored.
            _malzemeListesi.SelectionChanged += (s, e) =>
            {
                if (_malzemeDolduruluyor || _malzemeListesi.CurrentRow == null) return;
                _seciliMalzeme = _malzemeListesi.CurrentRow.Tag as MalzemeAlani;
                _panel.Invalidate();
            };
            // Only the name column is handled. An empty name leaves the old one, which the
            // following refill shows again.
            _malzemeListesi.CellValueChanged += (s, e) =>
            {
                if (_malzemeDolduruluyor || e.RowIndex < 0 || e.ColumnIndex != 1) return;
                if (!(_malzemeListesi.Rows[e.RowIndex].Tag is MalzemeAlani m)) return;
                string yeni = Convert.ToString(_malzemeListesi.Rows[e.RowIndex].Cells[1].Value)?.Trim();
                if (!string.IsNullOrEmpty(yeni)) m.Ad = yeni;
                IcerikDegistiBildir();
            };
            // Clicking the colour cell opens a colour picker; cancelling leaves the colour
            // unchanged.
            _malzemeListesi.CellClick += (s, e) =>
            {
                if (e.RowIndex < 0 || e.ColumnIndex != 0) return;
                if (!(_malzemeListesi.Rows[e.RowIndex].Tag is MalzemeAlani m)) return;
                using (var dialog = new ColorDialog { Color = m.Renk, FullOpen = true })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    m.Renk = dialog.Color;
                }
                IcerikDegistiBildir();
            };
            // Double-clicking the area or points column starts area picking for the current
            // material.
            _malzemeListesi.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 2) MalzemeModunuBaslat(MalzemeModu.Alan);
            };

            var yardim = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 64,
                ForeColor = SystemColors.GrayText,
                Padding = new Padding(2, 4, 2, 0),
                Text = "Yeni ile malzeme ekleyip adını yazın, çizimde alanın ortasına tıklayın. Alan bulunamazsa " +
                       "noktaları sırayla tıklayın (aradaki parça noktaları kendiliğinden eklenir); ilk noktaya " +
                       "dönünce, Enter ya da sağ tıkla alan kapanır. Renk: renk hücresine tıklayın.",
            };
            panel.Controls.Add(_malzemeListesi);
            panel.Controls.Add(yardim);
            panel.Controls.Add(cubuk);
            panel.Controls.Add(baslik);
            return panel;
        }

        /// <summary>
        /// Refreshes after a material change: list rows and drawing.
        /// </summary>
        private void IcerikDegistiBildir()
        {
            MalzemeListesiniDoldur();
            _panel.Invalidate();
        }

        /// <summary>
        /// Only positions that form on the current ground, so material polygons and vertex hits
        /// ignore missing points.
        /// </summary>
        private List<NoktaKonumu> OlusanKonumlar() => Hesapla().Where(k => !k.Bos).ToList();

        private void MalzemeListesiniDoldur()
        {
            // No rebuild while a cell is being edited, so a name being typed is not lost.
            // try/finally clears the guard even on the early return.
            if (_malzemeListesi.IsCurrentCellInEditMode) return;
            _malzemeDolduruluyor = true;
            try
            {
                _malzemeListesi.Rows.Clear();
                if (Secili == null) return;
                // Creates the material list if the definition has none, so later code can add to
                // it.
                if (Secili.Malzemeler == null) Secili.Malzemeler = new List<MalzemeAlani>();
                var konumlar = OlusanKonumlar();
                foreach (var m in Secili.Malzemeler)
                {
                    // The area column shows "seçilmedi" when no points are set, and "oluşmuyor"
                    // when points are set but no polygon forms on this ground. Otherwise it shows
                    // the area with three decimals.
                    var cokgen = MalzemeHesap.Cokgen(m, konumlar);
                    var satir = _malzemeListesi.Rows[_malzemeListesi.Rows.Add(
                        "", m.Ad,
                        cokgen == null ? (m.NoktaNolari.Count == 0 ? "seçilmedi" : "oluşmuyor")
                                       : MalzemeHesap.Alan(cokgen).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                        string.Join("-", m.NoktaNolari))];
                    satir.Tag = m;
                    satir.Cells[0].Style.BackColor = m.Renk;
                    satir.Cells[0].Style.SelectionBackColor = m.Renk;
                    if (cokgen == null) satir.Cells[2].Style.ForeColor = Color.DarkOrange;
                    if (m == _seciliMalzeme)
                    {
                        satir.Selected = true;
                        _malzemeListesi.CurrentCell = satir.Cells[1];
                    }
                }
                // Drops a selected material that no longer belongs to the shown definition.
                if (_seciliMalzeme != null && !Secili.Malzemeler.Contains(_seciliMalzeme)) _seciliMalzeme = null;
            }
            finally
            {
                _malzemeDolduruluyor = false;
            }
        }

        /// <summary>
        /// Names the material by count plus one, picks its colour from the cycle, selects it and
        /// starts area picking. It then opens the name cell for editing.
        /// </summary>
        private void YeniMalzeme()
        {
            if (Secili == null) return;
            int sayi = Secili.Malzemeler.Count;
            var m = new MalzemeAlani
            {
                Ad = "Malzeme " + (sayi + 1).ToString(),
                Renk = MalzemeRenkleri[sayi % MalzemeRenkleri.Length],
            };
            Secili.Malzemeler.Add(m);
            _seciliMalzeme = m;
            MalzemeListesiniDoldur();
            MalzemeModunuBaslat(MalzemeModu.Alan);
            var satir = _malzemeListesi.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Tag == m);
            if (satir != null)
            {
                _malzemeListesi.CurrentCell = satir.Cells[1];
                _malzemeListesi.BeginEdit(true);
            }
        }

        private void MalzemeSil()
        {
            if (Secili == null || _seciliMalzeme == null) return;
            if (MessageBox.Show($"\"{_seciliMalzeme.Ad}\" malzemesi silinsin mi?", Text, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes) return;
            Secili.Malzemeler.Remove(_seciliMalzeme);
            _seciliMalzeme = null;
            // Leaves any picking mode, because the material it was collecting for is gone.
            MalzemeModunuBitir(null);
            IcerikDegistiBildir();
        }

        /// <summary>
        /// Requires a selected material. It closes the Parça Çiz window so planning clicks do not
        /// compete, and clears any vertices collected before.
        /// </summary>
        private void MalzemeModunuBaslat(MalzemeModu mod)
        {
            if (Secili == null) return;
            if (_seciliMalzeme == null)
            {
                MessageBox.Show("Önce listeden bir malzeme seçin ya da \"Yeni\" ile ekleyin.", Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            _parcaCiz?.Close();
            _malzemeModu = mod;
            _malzemeNoktalari.Clear();
            _durum.Text = mod == MalzemeModu.Alan
                ? $"\"{_seciliMalzeme.Ad}\": alanın ortasına tıklayın (Esc: bırak)."
                : $"\"{_seciliMalzeme.Ad}\": alanın noktalarını sırayla tıklayın; ilk noktaya dönünce, Enter ya " +
                  "da sağ tıkla kapanır (Esc: bırak).";
            _panel.Cursor = Cursors.Cross;
            _panel.Invalidate();
        }

        /// <summary>
        /// Resets the mode, the collected vertices and the cursor. A null message leaves the status
        /// text as it is.
        /// </summary>
        private void MalzemeModunuBitir(string mesaj)
        {
            _malzemeModu = MalzemeModu.Yok;
            _malzemeNoktalari.Clear();
            _panel.Cursor = Cursors.Default;
            if (mesaj != null) _durum.Text = mesaj;
            _panel.Invalidate();
        }

        private void MalzemeTiklamasi(MouseEventArgs e)
        {
            // A right click closes the polygon when at least three vertices are collected in
            // vertex mode; otherwise it abandons picking.
            if (e.Button == MouseButtons.Right)
            {
                if (_malzemeModu == MalzemeModu.Noktalar && _malzemeNoktalari.Count >= 3)
                    MalzemeNoktalariniKapat();
                else MalzemeModunuBitir("Malzeme alanı seçimi bırakıldı.");
                return;
            }
            if (e.Button != MouseButtons.Left || _seciliMalzeme == null) return;
            var konumlar = OlusanKonumlar();
            // Area mode: looks for an enclosed region around the click's world position. If none
            // is found, it falls back to vertex mode with an explanatory status.
            if (_malzemeModu == MalzemeModu.Alan)
            {
                _panel.Gorunum.EkrandanDunyayaHassas(e.Location, _panel.Width, _panel.Height, out double yatay, out double dusey);
                var kapali = MalzemeHesap.AlanBul(konumlar, new PointD(yatay, dusey));
                if (kapali != null)
                {
                    _seciliMalzeme.NoktaNolari = kapali;
                    MalzemeModunuBitir($"\"{_seciliMalzeme.Ad}\" alanı: {string.Join("-", kapali)}.");
                    IcerikDegistiBildir();
                }
                else
                {
                    MalzemeModunuBaslat(MalzemeModu.Noktalar);
                    _durum.Text = $"Tıklanan yerde kapalı alan bulunamadı. \"{_seciliMalzeme.Ad}\" alanının " +
                                  "noktalarını sırayla tıklayın; aradaki parça noktaları kendiliğinden eklenir.";
                }
                return;
            }
            // Nokta modu: tıklanan noktadan önceki noktaya göre en kısa yol (parça noktaları dahil) eklenir
            var nokta = NoktaBul(e.Location);
            // Vertex mode accepts only clicks on formed points, and a repeat click on the last
            // vertex is ignored.
            if (nokta == null) return;
            if (_malzemeNoktalari.Count == 0)
            {
                _malzemeNoktalari.Add(nokta.No);
            }
            else
            {
                string onceki = _malzemeNoktalari[_malzemeNoktalari.Count - 1];
                if (string.Equals(onceki, nokta.No, StringComparison.OrdinalIgnoreCase)) return;
                // Adds the shortest path from the last vertex to the clicked one, skipping its
                // first element, which is already in the list. Reaching the first vertex again
                // after three or more closes the polygon.
                foreach (var no in MalzemeHesap.EnKisaYol(konumlar, onceki, nokta.No).Skip(1))
                {
                    if (_malzemeNoktalari.Count >= 3 && string.Equals(no, _malzemeNoktalari[0], StringComparison.OrdinalIgnoreCase))
                    {
                        MalzemeNoktalariniKapat();
                        return;
                    }
                    _malzemeNoktalari.Add(no);
                }
            }
            _durum.Text = $"\"{_seciliMalzeme.Ad}\": {string.Join("-", _malzemeNoktalari)}   " +
                          "(ilk noktaya tıkla, Enter ya da sağ tık: kapat; Esc: bırak)";
            _panel.Invalidate();
        }

        private void MalzemeNoktalariniKapat()
        {
            // Refuses to close with fewer than three vertices. Otherwise the list is copied into
            // the material, so clearing the working list keeps it.
            if (_seciliMalzeme == null || _malzemeNoktalari.Count < 3)
            {
                _durum.Text = "Alanı kapatmak için en az üç nokta seçin.";
                return;
            }
            _seciliMalzeme.NoktaNolari = _malzemeNoktalari.ToList();
            MalzemeModunuBitir($"\"{_seciliMalzeme.Ad}\" alanı: {string.Join("-", _seciliMalzeme.NoktaNolari)}.");
            IcerikDegistiBildir();
        }

        /// <summary>
        /// Fills each formed polygon with partial transparency, stronger for the selected one,
        /// which also gets an outline. The name is centred on the vertex average and drawn only if
        /// narrower than the polygon's screen width.
        /// </summary>
        private void MalzemeleriCiz(Graphics g)
        {
            if (Secili?.Malzemeler == null || Secili.Malzemeler.Count == 0) return;
            var konumlar = OlusanKonumlar();
            foreach (var m in Secili.Malzemeler)
            {
                var cokgen = MalzemeHesap.Cokgen(m, konumlar);
                if (cokgen == null) continue;
                var ekran = cokgen.Select(Ekran).ToArray();
                using (var dolgu = new SolidBrush(Color.FromArgb(m == _seciliMalzeme ? 150 : 105, m.Renk)))
                    g.FillPolygon(dolgu, ekran);
                if (m == _seciliMalzeme)
                    using (var cizgi = new Pen(m.Renk, 2.5f)) g.DrawPolygon(cizgi, ekran);
                float orta_x = ekran.Average(p => p.X), orta_y = ekran.Average(p => p.Y);
                using (var font = new Font("Segoe UI", 8, FontStyle.Bold))
                {
                    var olcu = g.MeasureString(m.Ad, font);
                    if (olcu.Width < ekran.Max(p => p.X) - ekran.Min(p => p.X))
                        g.DrawString(m.Ad, font, Brushes.Black, orta_x - olcu.Width / 2, orta_y - olcu.Height / 2);
                }
            }
        }

        private void MalzemeSeciminiCiz(Graphics g)
        {
            // Draws only in vertex mode with vertices collected. Numbers are matched without case,
            // and the first position per number is used.
            if (_malzemeModu != MalzemeModu.Noktalar || _malzemeNoktalari.Count == 0) return;
            var yerler = OlusanKonumlar().GroupBy(k => k.Nokta.No, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(gr => gr.Key, gr => gr.First().Konum, StringComparer.OrdinalIgnoreCase);
            // Vertices that do not form on the current ground are skipped. A dashed polyline needs
            // at least two screen points.
            var ekran = _malzemeNoktalari.Where(yerler.ContainsKey).Select(n => Ekran(yerler[n])).ToArray();
            using (var cizgi = new Pen(Color.OrangeRed, 2.5f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                if (ekran.Length >= 2) g.DrawLines(cizgi, ekran);
            foreach (var p in ekran) g.FillEllipse(Brushes.OrangeRed, p.X - 4, p.Y - 4, 8, 8);
        }

        // ---- DXF'ten içe aktarma ----

        private void DxftenYukle()
        {
            // Loads the file through netDxf with a wait cursor, which finally restores. Load
            // errors and a null document are reported.
            using (var dialog = new OpenFileDialog { Title = "Tip Kesit DXF Dosyası Seçin", Filter = "DXF (*.dxf)|*.dxf" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                netDxf.DxfDocument document;
                try
                {
                    Cursor = Cursors.WaitCursor;
                    document = netDxf.DxfDocument.Load(dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("DXF dosyası okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
                if (document == null)
                {
                    MessageBox.Show("DXF dosyası okunamadı.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                using (var form = new DxfTipKesitForm(dialog.FileName, document))
                {
                    // Returns if the import dialog is cancelled or yields no platform.
                    if (form.ShowDialog(this) != DialogResult.OK || form.Platform == null) return;
                    var platform = form.Platform;
                    string temel = platform.Ad;
                    int sayac = 2;
                    // Makes the name unique within its category by appending " (2)", " (3)" and so
                    // on to the imported name. The platform is then added and the tree is rebuilt
                    // with it.
                    while (Liste.Any(p => p.Kategori == platform.Kategori && string.Equals(p.Ad, platform.Ad, StringComparison.OrdinalIgnoreCase)))
                        platform.Ad = temel + " (" + (sayac++) + ")";
                    Liste.Add(platform);
                    AgaciKur(platform);
                }
            }
        }
    }
}
