/*
 * Shows a preview, settings editor and PDF export for cross-section sheets (Pafta) built by
 * KesitPaftaUretici.Uret from a corridor, or from an alignment alone, using the settings object in
 * Ayar. The property grid, the item grid and the area grid all edit Ayar directly. Every confirmed
 * edit calls Uret, which rebuilds the whole _paftalar list, refreshes the summary line and
 * re-clamps the shown page through SayfaGoster. While the grids are refilled from Ayar,
 * _dolduruluyor is true so their change handlers ignore the rows being written. The dialog returns
 * OK only when at least one sheet exists, and the caller then reads the edited Ayar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Enkesit paftası önizleme/ayar/PDF penceresi. Koridor ya da güzergahtan kurulur:
    /// - koridor: kesit öğelerinin hepsi gösterilir, alan tablosu sekmesi de eklenir;
    /// - yalnız güzergah: yüzeyler (hacim yüzeyleri hariç), kot farkları ve güzergahın düşeyi varsa
    ///   proje hattı gösterilir.
    /// Öğe / alan listelerini ve ayarları KesitPaftaAyari'nin bir kopyası üzerinde düzenler.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class KesitPaftaForm : OlcekliForm
    {
        /// <summary>
        /// In corridor mode this is non-null and decides which tabs, menus and messages appear.
        /// </summary>
        private readonly KoridorNesnesi _koridor;                       /* enkesiti alınacak koridor; null ise yalnız güzergah */
        /// <summary>
        /// Taken from the corridor when there is one, so the alignment argument is only used when
        /// the corridor is null.
        /// </summary>
        private readonly GuzergahNesnesi _guzergah;                     /* koridorun güzergahı */
        /// <summary>
        /// Source for the "Yüzey Ekle" menu; it is filtered once in the constructor and not
        /// refreshed later.
        /// </summary>
        private readonly List<YuzeyNesnesi> _yuzeyler;                  /* hacim yüzeyi olmayan (eklenebilir) yüzeyler */
        /// <summary>
        /// Zero-based index into _paftalar of the sheet in the preview; SayfaGoster keeps it in
        /// range.
        /// </summary>
        private int _gosterilen;
        /// <summary>
        /// True while OgeleriDoldur or AlanlariDoldur rebuild rows, so CellValueChanged does not
        /// treat those writes as user edits and call Uret.
        /// </summary>
        private bool _dolduruluyor;

        /// <summary>
        /// Shows Ayar itself, so a property change is already stored in Ayar when
        /// PropertyValueChanged fires.
        /// </summary>
        private readonly PropertyGrid _ayarlar = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.Categorized };
        private readonly Panel _onizleme = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(96, 96, 96) };
        private readonly ToolStripLabel _sayfa = new ToolStripLabel();
        private readonly Label _ozet = new Label { Dock = DockStyle.Bottom, Height = 22, Padding = new Padding(6, 4, 0, 0) };
        /// <summary>
        /// Replaced as a whole by each Uret call; it stays empty until the first generation on
        /// Load.
        /// </summary>
        private List<Pafta> _paftalar = new List<Pafta>();

        /// <summary>
        /// The settings the caller reads after OK; every tab edits this object, not the ayar
        /// argument.
        /// </summary>
        public KesitPaftaAyari Ayar { get; }

        public KesitPaftaForm(KoridorNesnesi koridor, GuzergahNesnesi guzergah, KesitPaftaAyari ayar,
            bool mevcutPaftalar, IEnumerable<YuzeyNesnesi> yuzeyler)
        {
            _koridor = koridor;
            _guzergah = koridor?.Guzergah ?? guzergah;
            // A null sequence counts as empty; surfaces whose HacimKaynagi is set are dropped and
            // are never offered for adding.
            _yuzeyler = (yuzeyler ?? Enumerable.Empty<YuzeyNesnesi>()).Where(y => y.HacimKaynagi == null).ToList();
            Ayar = ayar.Kopyala();
            // Receives the corridor, which may be null in alignment-only mode.
            Ayar.Tamamla(koridor);

            Text = "Enkesit Paftaları - " + KaynakAdi;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1200, 760);
            MinimumSize = new Size(900, 560);
            MinimizeBox = false;
            ShowInTaskbar = false;

            _ayarlar.SelectedObject = Ayar;
            // Any property change regenerates every sheet, not just the page shown.
            _ayarlar.PropertyValueChanged += (s, e) => Uret();

            ToolStrip gezinti = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };
            ToolStripButton once = new ToolStripButton("◀ Önceki") { DisplayStyle = ToolStripItemDisplayStyle.Text };
            ToolStripButton sonra = new ToolStripButton("Sonraki ▶") { DisplayStyle = ToolStripItemDisplayStyle.Text };
            // SayfaGoster clamps the index, so these buttons need no bounds checks at the first or
            // last page.
            once.Click += (s, e) => SayfaGoster(_gosterilen - 1);
            sonra.Click += (s, e) => SayfaGoster(_gosterilen + 1);
            gezinti.Items.AddRange(new ToolStripItem[] { once, _sayfa, sonra });

            _onizleme.Paint += OnizlemeCiz;
            _onizleme.Resize += (s, e) => _onizleme.Invalidate();
            // A negative wheel delta (scrolling down) moves to the next page, and a positive one
            // to the previous page.
            _onizleme.MouseWheel += (s, e) => SayfaGoster(_gosterilen + (e.Delta < 0 ? 1 : -1));
            Panel sagPanel = new Panel { Dock = DockStyle.Fill };
            sagPanel.Controls.Add(_onizleme);
            sagPanel.Controls.Add(gezinti);

            TabControl sol = new TabControl { Dock = DockStyle.Fill };
            TabPage ayarSekme = new TabPage("Ayarlar");
            ayarSekme.Controls.Add(_ayarlar);
            sol.TabPages.Add(ayarSekme);
            sol.TabPages.Add(OgelerSekmesi());
            // Only added with a corridor, because the area tab's menu calls
            // _koridor.MalzemeTablolari().
            if (_koridor != null)
                sol.TabPages.Add(AlanSekmesi());
            Panel solPanel = new Panel { Dock = DockStyle.Left, Width = 420 };
            solPanel.Controls.Add(sol);

            FlowLayoutPanel butonlar = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(8, 8, 8, 0),
            };
            Button iptal = new Button { Text = "İptal", Size = new Size(100, 27), DialogResult = DialogResult.Cancel };
            // This button has no DialogResult, so it closes the form only through the handler
            // below.
            Button uygula = new Button { Text = mevcutPaftalar ? "Uygula" : "Çizime Yerleştir", Size = new Size(130, 27) };
            Button pdf = new Button { Text = "PDF Kaydet...", Size = new Size(120, 27) };
            uygula.Click += (s, e) =>
            {
                // With no sheets the form stays open, so the caller never gets OK with an empty
                // list.
                if (_paftalar.Count == 0)
                {
                    MessageBox.Show(this, "Enkesit paftasına konacak kesit yok.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                DialogResult = DialogResult.OK;
            };
            pdf.Click += (s, e) => PdfKaydet();
            butonlar.Controls.AddRange(new Control[] { iptal, uygula, pdf });
            CancelButton = iptal;

            // Added first so it is docked last: WinForms docks later-added controls first, so this
            // Fill panel gets the space left over by the bottom bars, the left panel and the
            // splitter.
            Controls.Add(sagPanel);
            Controls.Add(new Splitter { Dock = DockStyle.Left, Width = 4 });
            Controls.Add(solPanel);
            Controls.Add(_ozet);
            Controls.Add(butonlar);

            // The first generation waits until Load, after both grids and all tabs exist.
            Load += (s, e) => Uret();
        }

        /// <summary>Pencere / PDF başlığındaki ad: koridor varsa onun adı, yoksa güzergahın.</summary>
        private string KaynakAdi
        {
            get
            {
                // A blank name falls back to a generic word, so the title and the PDF file name
                // are never empty.
                if (_koridor != null) return string.IsNullOrWhiteSpace(_koridor.Ad) ? "Koridor" : _koridor.Ad;
                return string.IsNullOrWhiteSpace(_guzergah?.Ad) ? "Güzergah" : _guzergah.Ad;
            }
        }

        /// <summary>Listede gösterilen öğeler: koridorda hepsi; güzergah modunda yüzeyler, kot farkları
        /// ve güzergahın düşeyi (en az iki nokta) varsa proje hattı.</summary>
        private bool OgeGorunur(KesitOgesi o)
        {
            if (_koridor != null) return true;
            // The project line is listed only when the alignment has a vertical profile with at
            // least two points; for example, one profile point hides it.
            return o.YuzeyMi || o.FarkMi || (o.Kaynak == "#PROJE" && _guzergah != null && !(_guzergah.Dusey.Count < 2));
        }

        #region Kesit öğeleri sekmesi

        /// <summary>
        /// Both grids come from Tablo, so they share the same look and behaviour.
        /// </summary>
        private readonly DataGridView _ogeler = Tablo();
        /// <summary>
        /// Used in both directions: enum to combo text when filling rows, and combo text back to
        /// enum when the user picks one.
        /// </summary>
        private readonly TurkceEnumConverter _gosterimDonusturucu = new TurkceEnumConverter(typeof(OgeGosterimi));

        private static DataGridView Tablo()
        {
            return new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false, BackgroundColor = SystemColors.Window, EditMode = DataGridViewEditMode.EditOnEnter,
            };
        }

        private TabPage OgelerSekmesi()
        {
            TabPage sekme = new TabPage("Kesit Öğeleri");

            DataGridViewComboBoxColumn gosterimKolonu = new DataGridViewComboBoxColumn
            {
                HeaderText = "Gösterim", Width = 170, FlatStyle = FlatStyle.Flat, SortMode = DataGridViewColumnSortMode.NotSortable,
            };
            // Combo items are the converter's strings, so the cell value is a string that must
            // convert back through ConvertFrom.
            foreach (OgeGosterimi g in Enum.GetValues(typeof(OgeGosterimi)))
                gosterimKolonu.Items.Add(_gosterimDonusturucu.ConvertToString(g));

            _ogeler.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Öğe", Width = 110, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            _ogeler.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Başlık", Width = 90, SortMode = DataGridViewColumnSortMode.NotSortable });
            _ogeler.Columns.Add(gosterimKolonu);
            _ogeler.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Renk", Width = 40, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            // A combo box change is committed at once, so CellValueChanged fires on selection
            // instead of when the cell loses focus.
            _ogeler.CurrentCellDirtyStateChanged += (o, e) =>
            {
                if (_ogeler.IsCurrentCellDirty && _ogeler.CurrentCell is DataGridViewComboBoxCell)
                    _ogeler.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _ogeler.CellValueChanged += (o, e) =>
            {
                // Skips refills, the header row and rows without a KesitOgesi in Tag.
                if (_dolduruluyor || e.RowIndex < 0 || !(_ogeler.Rows[e.RowIndex].Tag is KesitOgesi oge)) return;
                string deger = Convert.ToString(_ogeler.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ?? "";
                // Column 1 is the title and an all-blank entry keeps the old title; column 2 is
                // the display mode; other columns return without regenerating.
                if (e.ColumnIndex == 1) oge.Baslik = deger.Trim().Length > 0 ? deger.Trim() : oge.Baslik;
                else if (e.ColumnIndex == 2) oge.Gosterim = (OgeGosterimi)_gosterimDonusturucu.ConvertFrom(deger);
                else return;
                Uret();
            };
            _ogeler.CellDoubleClick += (o, e) =>
            {
                // Only a double-click on the first column of a difference row opens the editor,
                // and the grid and sheets refresh only if the dialog was confirmed.
                if (e.RowIndex < 0 || e.ColumnIndex != 0) return;
                if (_ogeler.Rows[e.RowIndex].Tag is KesitOgesi oge && oge.FarkMi && FarkDuzenle(oge))
                {
                    OgeleriDoldur(oge);
                    Uret();
                }
            };
            _ogeler.CellClick += (o, e) =>
            {
                // The colour picker works only on column 3 of surface or difference rows; other
                // rows show nothing.
                if (e.RowIndex < 0 || e.ColumnIndex != 3 || !(_ogeler.Rows[e.RowIndex].Tag is KesitOgesi oge) || (!oge.YuzeyMi && !oge.FarkMi)) return;
                using (ColorDialog dlg = new ColorDialog { Color = oge.Renk, FullOpen = true })
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    oge.Renk = dlg.Color;
                }
                // Refilling repaints the colour cell and keeps the edited row current.
                OgeleriDoldur(oge);
                Uret();
            };
            // Grid data errors are swallowed instead of raising an exception dialog.
            _ogeler.DataError += (o, e) => e.ThrowException = false;

            ToolStrip ust = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };
            ToolStripDropDownButton ekle = new ToolStripDropDownButton("Yüzey Ekle") { DisplayStyle = ToolStripItemDisplayStyle.Text, ToolTipText = "Çizimdeki bir yüzeyin kesitini enkesitlere ekler" };
            // The menu is rebuilt on every opening, so it reflects surfaces added or removed since
            // last time.
            ekle.DropDownOpening += (o, e) =>
            {
                ekle.DropDownItems.Clear();
                List<string> eklenmis = Ayar.YuzeyAdlari();
                // Names are de-duplicated case-insensitively and exclude names already in Ayar, so
                // one surface cannot be offered twice.
                List<string> adlar = _yuzeyler.Select(YuzeyBoykesiti.YuzeyAdiAl).Distinct(StringComparer.OrdinalIgnoreCase)
                    .Where(ad => !eklenmis.Contains(ad, StringComparer.OrdinalIgnoreCase)).ToList();
                foreach (string ad in adlar)
                    ekle.DropDownItems.Add(ad, null, (o2, e2) => YuzeyEkle(new[] { ad }));
                // "Hepsi" adds the same filtered list in one go and appears only when there are at
                // least two names.
                if (adlar.Count > 1)
                {
                    ekle.DropDownItems.Add(new ToolStripSeparator());
                    ekle.DropDownItems.Add("Hepsi", null, (o2, e2) => YuzeyEkle(adlar));
                }
                // A disabled placeholder explains an empty menu, telling apart "no surfaces in the
                // drawing" from "all already added".
                if (adlar.Count == 0)
                    ekle.DropDownItems.Add(new ToolStripMenuItem(_yuzeyler.Count == 0 ? "(çizimde yüzey yok)" : "(bütün yüzeyler eklenmiş)") { Enabled = false });
            };
            ToolStripButton farkEkle = new ToolStripButton("Kot Farkı Ekle...") { ToolTipText = "İki kesit öğesi (yüzey, arazi, proje hattı...) arasındaki kot farkını, birinin noktalarında eksene mesafesiyle yazar" };
            farkEkle.Click += (o, e) =>
            {
                // The new difference item is added to Ayar only after the dialog is confirmed, so
                // Cancel leaves nothing behind.
                KesitOgesi o2 = new KesitOgesi { Kaynak = "#FARK", Baslik = "Kot Farkı", Gosterim = OgeGosterimi.Bant, Renk = Color.Black };
                if (!FarkDuzenle(o2)) return;
                Ayar.Ogeler.Add(o2);
                OgeleriDoldur(o2);
                Uret();
            };
            ToolStripButton cikar = new ToolStripButton("Çıkar") { ToolTipText = "Seçili yüzeyi ya da kot farkını enkesitlerden çıkarır" };
            cikar.Click += (o, e) =>
            {
                // Only surface and difference rows can be removed; terrain, project line and
                // part-code items are filtered out here.
                List<KesitOgesi> secili = _ogeler.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Tag).OfType<KesitOgesi>().Where(x => x.YuzeyMi || x.FarkMi).ToList();
                // With no row selected, the current row is used when it is a removable item.
                if (secili.Count == 0 && _ogeler.CurrentRow?.Tag is KesitOgesi o3 && (o3.YuzeyMi || o3.FarkMi)) secili.Add(o3);
                if (secili.Count == 0)
                {
                    MessageBox.Show(this, "Çıkarılacak yüzey ya da kot farkı satırını seçin (arazi, proje hattı ve parça kodları çıkarılamaz; \"Gösterme\" seçilebilir).", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                foreach (KesitOgesi s in secili)
                    Ayar.Ogeler.Remove(s);
                // Runs after the removal and before the grid is rebuilt, so the refill shows the
                // list it leaves.
                Ayar.KaynagiOlmayanFarklariCikar();
                OgeleriDoldur(null);
                Uret();
            };
            ToolStripButton yukari = new ToolStripButton("▲") { ToolTipText = "Yukarı taşı (bant sırası)" };
            ToolStripButton asagi = new ToolStripButton("▼") { ToolTipText = "Aşağı taşı (bant sırası)" };
            yukari.Click += (o, e) => OgeTasi(-1);
            asagi.Click += (o, e) => OgeTasi(1);
            ust.Items.AddRange(new ToolStripItem[] { ekle, farkEkle, cikar, new ToolStripSeparator(), yukari, asagi });

            // The grid is added before the toolbar and the help label, so it is docked last and
            // fills the space between them.
            sekme.Controls.Add(_ogeler);
            sekme.Controls.Add(ust);
            sekme.Controls.Add(new Label
            {
                Dock = DockStyle.Bottom, Height = 104, ForeColor = SystemColors.GrayText, Padding = new Padding(4, 6, 4, 0),
                Text = "Bant: her öğe için iki satır (\"Başlık Kotu\" ve \"Başlık Ara Mesafe\"). " +
                    "Çizimde: öğenin noktalarının üstüne eksene mesafe ve/veya kot dik yazılır. " +
                    "Proje hattı tip kesitin üst zarfıdır; diğerleri parça kodlarının noktalarıdır. " +
                    "Eklenen yüzeylerin kesiti her zaman çizilir (rengi Renk hücresinden); gösterim yalnızca yazılarını belirler. " +
                    "Kot farkı: referans öğenin noktalarında eksene mesafe ve diğer öğe − referans kot farkı (düzenlemek için satıra çift tıklayın).",
            });
            // The first fill happens while the tab is being built, before Load triggers the first
            // Uret.
            OgeleriDoldur(null);
            return sekme;
        }

        /// <summary>
        /// Rebuilds every row from Ayar.Ogeler filtered by OgeGorunur, storing each item in its
        /// row's Tag; the item passed in becomes the current row, and null selects none.
        /// </summary>
        private void OgeleriDoldur(KesitOgesi secilecek)
        {
            _dolduruluyor = true;
            try
            {
                _ogeler.Rows.Clear();
                foreach (KesitOgesi oge in Ayar.Ogeler.Where(OgeGorunur))
                {
                    // First column text: "Yüzey: " plus the surface name, "Fark: " plus the
                    // difference description, or the display name of the source code.
                    string kaynak = oge.YuzeyMi ? "Yüzey: " + oge.YuzeyAdi : oge.FarkMi ? "Fark: " + oge.FarkAciklamasi : KesitOgesi.KaynakAdi(oge.Kaynak);
                    // Rows.Add returns the new row's index; the colour cell gets empty text
                    // because only its background shows the colour.
                    DataGridViewRow satir = _ogeler.Rows[_ogeler.Rows.Add(kaynak, oge.Baslik, _gosterimDonusturucu.ConvertToString(oge.Gosterim), "")];
                    satir.Tag = oge;
                    if (oge.FarkMi)
                    {
                        // SelectionBackColor is set too, so the colour stays visible while the row
                        // is selected.
                        satir.Cells[3].Style.BackColor = satir.Cells[3].Style.SelectionBackColor = oge.Renk;
                        satir.Cells[3].ToolTipText = "Yazı rengini değiştirmek için tıklayın";
                        satir.Cells[0].ToolTipText = "Kot farkı: " + oge.FarkAciklamasi + ". Değiştirmek için çift tıklayın.";
                    }
                    else if (oge.YuzeyMi)
                    {
                        satir.Cells[0].Style.ForeColor = oge.Renk;
                        satir.Cells[3].Style.BackColor = satir.Cells[3].Style.SelectionBackColor = oge.Renk;
                        satir.Cells[3].ToolTipText = "Rengi değiştirmek için tıklayın";
                        // A surface whose name YuzeyBul cannot find stays in the list but gets a
                        // warning tooltip.
                        if (KesitPaftaUretici.YuzeyBul(oge.YuzeyAdi) == null)
                            satir.Cells[0].ToolTipText = "Bu adla bir yüzey çizimde yok.";
                    }
                    else if (oge.Kaynak != "#ARAZI" && oge.Kaynak != "#PROJE")
                        satir.Cells[0].Style.ForeColor = KesitNoktasi.ParcaRengi(oge.Kaynak);
                    // Setting CurrentCell moves the grid's current row, which OgeTasi and the
                    // "Çıkar" fallback read.
                    if (oge == secilecek) _ogeler.CurrentCell = satir.Cells[0];
                }
            }
            finally { _dolduruluyor = false; }
        }

        private bool FarkDuzenle(KesitOgesi oge)
        {
            // Candidates are the raw source codes of visible items other than differences; at
            // least two are needed, or a message is shown and false is returned.
            List<string> adaylar = Ayar.Ogeler.Where(o => !o.FarkMi && OgeGorunur(o)).Select(o => o.Kaynak).ToList();
            if (adaylar.Count < 2)
            {
                MessageBox.Show(this, "Kot farkı için en az iki kesit öğesi gerekir (önce \"Yüzey Ekle\" ile yüzey ekleyin).", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            using (OlcekliForm pencere = new OlcekliForm { Text = "Kot Farkı", FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(500, 236) })
            {
                // Both combos list the same candidates in the same order and preselect the item's
                // saved sources when they are found.
                ComboBox k1 = Oge(adaylar, oge.FarkKaynagi1, 14), k2 = Oge(adaylar, oge.FarkKaynagi2, 44);
                // For a new difference the second combo avoids the first one's choice; for
                // example, the first at index 0 puts the second at index 1, otherwise at 0.
                if (string.IsNullOrEmpty(oge.FarkKaynagi2) && k2.Items.Count > 1) k2.SelectedIndex = k1.SelectedIndex == 0 ? 1 : 0;
                // Reference 1 is checked unless FarkReferansi is exactly 2, so a new item with 0
                // starts at 1.
                RadioButton r1 = new RadioButton { Location = new Point(110, 78), AutoSize = true, Checked = oge.FarkReferansi != 2 };
                RadioButton r2 = new RadioButton { Location = new Point(110, 102), AutoSize = true, Checked = oge.FarkReferansi == 2 };
                // Rewrites both radio captions from the current selections; it runs on each combo
                // change and once now to set the first text.
                EventHandler etiket = (s, e) =>
                {
                    string o1 = Convert.ToString(k1.SelectedItem), o2 = Convert.ToString(k2.SelectedItem);
                    r1.Text = "1. öğeye göre: " + o1 + " noktalarında, fark = " + o2 + " − " + o1;
                    r2.Text = "2. öğeye göre: " + o2 + " noktalarında, fark = " + o1 + " − " + o2;
                };
                k1.SelectedIndexChanged += etiket;
                k2.SelectedIndexChanged += etiket;
                etiket(null, null);
                TextBox baslik = new TextBox { Location = new Point(110, 134), Width = 376, Text = oge.Baslik };
                Button tamam = new Button { Text = "Tamam", Location = new Point(304, 192), Size = new Size(88, 27), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(398, 192), Size = new Size(88, 27), DialogResult = DialogResult.Cancel };
                pencere.Controls.AddRange(new Control[] {
                    new Label { Text = "1. öğe:", Location = new Point(12, 17), AutoSize = true }, k1,
                    new Label { Text = "2. öğe:", Location = new Point(12, 47), AutoSize = true }, k2,
                    new Label { Text = "Referans:", Location = new Point(12, 80), AutoSize = true }, r1, r2,
                    new Label { Text = "Başlık:", Location = new Point(12, 137), AutoSize = true }, baslik,
                    new Label { Text = "Bantta üst satır başlığın kendisi, alt satır \"Başlık Ara Mesafe\" olur.", Location = new Point(110, 162), AutoSize = true, ForeColor = SystemColors.GrayText },
                    tamam, iptal,
                });
                pencere.AcceptButton = tamam;
                pencere.CancelButton = iptal;

                // The dialog is shown again, keeping its values, until two different items are
                // chosen or the user cancels, which returns false and leaves the item unchanged.
                while (true)
                {
                    if (pencere.ShowDialog(this) != DialogResult.OK) return false;
                    if (k1.SelectedIndex != k2.SelectedIndex) break;
                    MessageBox.Show(pencere, "İki farklı öğe seçin.", pencere.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // Combo indices map straight back to adaylar because Oge filled the items in the
                // same order.
                oge.FarkKaynagi1 = adaylar[k1.SelectedIndex];
                oge.FarkKaynagi2 = adaylar[k2.SelectedIndex];
                oge.FarkReferansi = r2.Checked ? 2 : 1;
                // A blank title falls back to "Kot Farkı".
                oge.Baslik = baslik.Text.Trim().Length > 0 ? baslik.Text.Trim() : "Kot Farkı";
                return true;
            }
        }

        /// <summary>
        /// Shows display names but matches the saved source against the raw codes
        /// case-insensitively; with no match, the first candidate is selected.
        /// </summary>
        private static ComboBox Oge(List<string> adaylar, string secili, int y)
        {
            ComboBox c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, y), Width = 376 };
            foreach (string k in adaylar) c.Items.Add(KesitOgesi.KaynakAdi(k));
            int i = adaylar.FindIndex(a => string.Equals(a, secili, StringComparison.OrdinalIgnoreCase));
            c.SelectedIndex = i >= 0 ? i : 0;
            return c;
        }

        /// <summary>
        /// Adds one surface item per name and regenerates once at the end; the last one added
        /// becomes the current row.
        /// </summary>
        private void YuzeyEkle(IEnumerable<string> adlar)
        {
            KesitOgesi son = null;
            // The display mode is decided again for each name: in alignment-only mode, while Ayar
            // has no surface item the new one gets CizimdeHepsi, otherwise Bant.
            foreach (string ad in adlar)
                son = Ayar.YuzeyEkle(ad, _koridor == null && !Ayar.Ogeler.Any(o => o.YuzeyMi) ? OgeGosterimi.CizimdeHepsi : OgeGosterimi.Bant);
            // With an empty name list son stays null, and the refill selects no row.
            OgeleriDoldur(son);
            Uret();
        }

        /// <summary>
        /// Moves the current item one step among the visible items by swapping two slots in
        /// Ayar.Ogeler, so hidden items keep their positions; for example, [A, H, B] with H hidden
        /// and B moved up becomes [B, H, A].
        /// </summary>
        private void OgeTasi(int yon)
        {
            if (!(_ogeler.CurrentRow?.Tag is KesitOgesi oge)) return;
            List<KesitOgesi> gorunen = Ayar.Ogeler.Where(OgeGorunur).ToList();
            int i = gorunen.IndexOf(oge), j = i + yon;
            // Moving past either end of the visible list does nothing.
            if (j < 0 || j >= gorunen.Count) return;
            int a = Ayar.Ogeler.IndexOf(oge), b = Ayar.Ogeler.IndexOf(gorunen[j]);
            Ayar.Ogeler[a] = gorunen[j];
            Ayar.Ogeler[b] = oge;
            OgeleriDoldur(oge);
            Uret();
        }

        #endregion

        #region Alan tablosu sekmesi

        /// <summary>
        /// Built even in alignment-only mode, but it gets columns and rows only when AlanSekmesi
        /// runs.
        /// </summary>
        private readonly DataGridView _alanlar = Tablo();

        private TabPage AlanSekmesi()
        {
            TabPage sekme = new TabPage("Alan Tablosu");
            _alanlar.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Göster", Width = 50, SortMode = DataGridViewColumnSortMode.NotSortable });
            _alanlar.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Alan", Width = 130, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            _alanlar.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Tabloda Yazılan Ad", Width = 170, SortMode = DataGridViewColumnSortMode.NotSortable });
            // A checkbox click is committed at once, so Goster changes and the preview updates
            // without leaving the cell.
            _alanlar.CurrentCellDirtyStateChanged += (o, e) =>
            {
                if (_alanlar.IsCurrentCellDirty && _alanlar.CurrentCell is DataGridViewCheckBoxCell)
                    _alanlar.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _alanlar.CellValueChanged += (o, e) =>
            {
                if (_dolduruluyor || e.RowIndex < 0 || !(_alanlar.Rows[e.RowIndex].Tag is AlanSatiri satir)) return;
                DataGridViewCell hucre = _alanlar.Rows[e.RowIndex].Cells[e.ColumnIndex];
                // Column 0 stores the check state, and anything that is not a true bool counts as
                // unchecked; column 2 stores the trimmed label.
                if (e.ColumnIndex == 0) satir.Goster = hucre.Value is bool secili && secili;
                else if (e.ColumnIndex == 2) satir.Etiket = (Convert.ToString(hucre.Value) ?? "").Trim();
                Uret();
            };

            ToolStrip ust = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };
            ToolStripDropDownButton ekle = new ToolStripDropDownButton("Ekle") { DisplayStyle = ToolStripItemDisplayStyle.Text };
            // Rebuilt on every opening: Kazı and Dolgu are always offered, followed by the
            // corridor's material names sorted case-insensitively in the current culture.
            ekle.DropDownOpening += (o, e) =>
            {
                ekle.DropDownItems.Clear();
                ekle.DropDownItems.Add("Kazı", null, (o2, e2) => AlanEkle(new AlanSatiri { Tur = AlanTuru.Kazi }));
                ekle.DropDownItems.Add("Dolgu", null, (o2, e2) => AlanEkle(new AlanSatiri { Tur = AlanTuru.Dolgu }));
                List<string> adlar = _koridor.MalzemeTablolari().Keys.OrderBy(a => a, StringComparer.CurrentCultureIgnoreCase).ToList();
                if (adlar.Count > 0) ekle.DropDownItems.Add(new ToolStripSeparator());
                foreach (string m in adlar)
                    ekle.DropDownItems.Add("Malzeme: " + m, null, (o2, e2) => AlanEkle(new AlanSatiri { Tur = AlanTuru.Malzeme, Malzeme = m }));
                // Without materials, a disabled entry explains why none are listed.
                if (adlar.Count == 0)
                    ekle.DropDownItems.Add(new ToolStripMenuItem("(platformlarda malzeme tanımlı değil)") { Enabled = false });
            };
            ToolStripButton yukari = new ToolStripButton("▲") { ToolTipText = "Yukarı taşı" };
            ToolStripButton asagi = new ToolStripButton("▼") { ToolTipText = "Aşağı taşı" };
            ToolStripButton cikar = new ToolStripButton("Çıkar") { ToolTipText = "Satırı tablodan çıkarır" };
            yukari.Click += (o, e) => AlanTasi(-1);
            asagi.Click += (o, e) => AlanTasi(1);
            cikar.Click += (o, e) =>
            {
                // Removes the current row's entry from Ayar and then refills with no selection.
                if (!(_alanlar.CurrentRow?.Tag is AlanSatiri satir)) return;
                Ayar.AlanSatirlari.Remove(satir);
                AlanlariDoldur(-1);
                Uret();
            };
            ust.Items.AddRange(new ToolStripItem[] { ekle, new ToolStripSeparator(), yukari, asagi, cikar });

            sekme.Controls.Add(_alanlar);
            sekme.Controls.Add(ust);
            sekme.Controls.Add(new Label
            {
                Dock = DockStyle.Bottom, Height = 48, ForeColor = SystemColors.GrayText, Padding = new Padding(4, 6, 4, 0),
                Text = "Tablo her kesitin sağ üstüne yazılır (Ayarlar > Alan Tablosu açıkken). Malzeme alanları platformun malzeme listesinden; kazı/dolgu için arazi yüzeyi gerekir.",
            });
            AlanlariDoldur(-1);
            return sekme;
        }

        /// <summary>
        /// Rebuilds rows from Ayar.AlanSatirlari in list order, storing each entry in Tag; an index
        /// outside the rows, such as -1, selects nothing.
        /// </summary>
        private void AlanlariDoldur(int secilecek)
        {
            _dolduruluyor = true;
            try
            {
                _alanlar.Rows.Clear();
                foreach (AlanSatiri a in Ayar.AlanSatirlari)
                {
                    string alan = a.Tur == AlanTuru.Malzeme ? "Malzeme: " + a.Malzeme : a.Tur == AlanTuru.Kazi ? "Kazı" : "Dolgu";
                    // Goster goes into the checkbox column as a bool, and the type name or
                    // material name into the read-only column.
                    _alanlar.Rows[_alanlar.Rows.Add(a.Goster, alan, a.Etiket)].Tag = a;
                }
                if (secilecek >= 0 && secilecek < _alanlar.Rows.Count)
                    _alanlar.CurrentCell = _alanlar.Rows[secilecek].Cells[1];
            }
            finally { _dolduruluyor = false; }
        }

        private void AlanEkle(AlanSatiri satir)
        {
            Ayar.AlanSatirlari.Add(satir);
            // The new entry is last in the list, so its index is Count - 1 and it becomes the
            // current row.
            AlanlariDoldur(Ayar.AlanSatirlari.Count - 1);
            Uret();
        }

        /// <summary>
        /// Moves the current entry one position by removing it and inserting it at the neighbouring
        /// index; for example, i = 2 moving up gives j = 1. Moves past either end are ignored.
        /// </summary>
        private void AlanTasi(int yon)
        {
            if (!(_alanlar.CurrentRow?.Tag is AlanSatiri satir)) return;
            int i = Ayar.AlanSatirlari.IndexOf(satir), j = i + yon;
            if (j < 0 || j >= Ayar.AlanSatirlari.Count) return;
            Ayar.AlanSatirlari.RemoveAt(i);
            Ayar.AlanSatirlari.Insert(j, satir);
            AlanlariDoldur(j);
            Uret();
        }

        #endregion

        /// <summary>
        /// Regenerates every sheet from the current Ayar; the wait cursor is restored even when
        /// generation throws, and the exception is not caught here.
        /// </summary>
        private void Uret()
        {
            Cursor = Cursors.WaitCursor;
            try { _paftalar = KesitPaftaUretici.Uret(_koridor, _guzergah, Ayar); }
            finally { Cursor = Cursors.Default; }
            // The summary counts kilometres over all sheets; the vertical scale is shown only when
            // it differs from the horizontal one by more than 1e-9.
            Ayar.KagitBoyutlari(out double gen, out double yuk);
            _ozet.Text = _paftalar.Sum(p => p.Kilometreler.Count) + " kesit, " + _paftalar.Count + " enkesit paftası  —  kağıt "
                + gen + " x " + yuk + " mm, ölçek 1/" + Ayar.YatayOlcek
                + (Math.Abs(Ayar.YatayOlcek - Ayar.DuseyOlcek) > 1e-9 ? " (düşey 1/" + Ayar.DuseyOlcek + ")" : "");
            // Stays on the same page when it still exists, otherwise goes to the new last page, or
            // to 0 when there are no sheets.
            SayfaGoster(Math.Min(_gosterilen, Math.Max(0, _paftalar.Count - 1)));
        }

        private void SayfaGoster(int i)
        {
            // Clamps to the valid range; with no sheets Min gives -1 and Max raises it to 0, and
            // the label branch below does not index the list.
            _gosterilen = Math.Max(0, Math.Min(_paftalar.Count - 1, i));
            _sayfa.Text = _paftalar.Count == 0
                ? "Enkesit paftası yok"
                : "Enkesit Paftası " + (_gosterilen + 1) + " / " + _paftalar.Count
                    + "   (Km " + GuzergahNesnesi.KmMetni(_paftalar[_gosterilen].Kilometreler.DefaultIfEmpty(0).Min(), 3)
                    + " - " + GuzergahNesnesi.KmMetni(_paftalar[_gosterilen].Kilometreler.DefaultIfEmpty(0).Max(), 3) + ")";
            _onizleme.Invalidate();
        }

        private void OnizlemeCiz(object sender, PaintEventArgs e)
        {
            // With no sheets, a centred message is drawn instead, and its reason depends on the
            // mode and on whether any surface was added.
            if (_paftalar.Count == 0)
            {
                string neden = _koridor != null
                    ? "koridorda oluşan kesit ya da seçilen km aralığında kesit yok"
                    : !Ayar.Ogeler.Any(o => o.YuzeyMi)
                        ? "Kesit Öğeleri sekmesinden \"Yüzey Ekle\" ile kesiti gösterilecek yüzeyleri ekleyin"
                        : "eklenen yüzeyler güzergahın kesitlerine değmiyor ya da seçilen km aralığında kesit yok";
                TextRenderer.DrawText(e.Graphics, "Enkesit paftasına konacak kesit yok (" + neden + ").", Font,
                    _onizleme.ClientRectangle, Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                return;
            }
            // Leaves a 14-pixel margin and scales the sheet to fit without distortion; for
            // example, an 800x600 area and a 420x297 sheet give a scale of about 1.905, so 800x566
            // centred with a 17-pixel top offset.
            Rectangle alan = _onizleme.ClientRectangle;
            alan.Inflate(-14, -14);
            Pafta pafta = _paftalar[_gosterilen];
            double olcek = Math.Min(alan.Width / pafta.Genislik, alan.Height / pafta.Yukseklik);
            float cizimGen = (float)(pafta.Genislik * olcek), cizimYuk = (float)(pafta.Yukseklik * olcek);
            RectangleF cerceve = new RectangleF(alan.X + (alan.Width - cizimGen) / 2f, alan.Y + (alan.Height - cizimYuk) / 2f, cizimGen, cizimYuk);
            // The shadow is filled 4 pixels down and right before the sheet, so the sheet covers
            // all of it except that offset edge.
            using (SolidBrush golge = new SolidBrush(Color.FromArgb(60, 60, 60)))
                e.Graphics.FillRectangle(golge, cerceve.X + 4, cerceve.Y + 4, cerceve.Width, cerceve.Height);
            PaftaCizici.Ciz(e.Graphics, pafta, cerceve);
        }

        private void PdfKaydet()
        {
            // The button does nothing when there are no sheets.
            if (_paftalar.Count == 0) return;
            // Each character not allowed in a file name splits the text, and the pieces are joined
            // with underscores; for example, "A/B Enkesitler" becomes "A_B Enkesitler".
            string varsayilanDosya = string.Join("_", (KaynakAdi + " Enkesitler").Split(Path.GetInvalidFileNameChars()));
            using (SaveFileDialog dlg = new SaveFileDialog { Title = "Enkesit Paftalarını PDF Olarak Kaydet", Filter = "PDF (*.pdf)|*.pdf", FileName = varsayilanDosya + ".pdf" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // Set inside try so the finally block restores the cursor after success or
                    // failure; on a write error the user is told and is not offered to open the
                    // file.
                    Cursor = Cursors.WaitCursor;
                    PdfYazici.Yaz(dlg.FileName, _paftalar, "Enkesit Paftaları - " + KaynakAdi);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "PDF yazılamadı: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally { Cursor = Cursors.Default; }
                if (MessageBox.Show(this, _paftalar.Count + " sayfalık PDF kaydedildi:\n" + dlg.FileName + "\n\nAçılsın mı?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    // UseShellExecute opens the PDF in the system's associated program; a failure
                    // only shows a warning.
                    try { Process.Start(new ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); }
                    catch (Exception ex) { MessageBox.Show(this, "PDF açılamadı: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                }
            }
        }
    }
}
