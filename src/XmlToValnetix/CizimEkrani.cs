/*
 * Main drawing window: it holds per-form state for open editors, documents, command input and
 * printing. Its constructor wires the drawing panel's events and builds the menus, status bar and
 * toolbar items, and it also implements printing and the alignment editor launcher. Printing runs
 * from the settings dialog (YazdirmaPenceresiniAc) through YazdirmaAlaniniBul, which turns the
 * chosen area into drawing bounds, to YazdiriciOlustur, which builds the printer object. Picking a
 * window on the drawing returns to the same dialog through YazdirmaPenceresiTiklandi. Open editor
 * forms are kept in dictionaries keyed by the object they edit; GuzergahEditorunuAc reuses an open
 * editor and drops its entry when it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Editor forms currently open, keyed by the alignment or corridor they show.
        /// </summary>
        private readonly Dictionary<GuzergahNesnesi, TipKesitEditoruForm> _acikTipKesitEditorleri =
            new Dictionary<GuzergahNesnesi, TipKesitEditoruForm>();
        private readonly Dictionary<KoridorNesnesi, KoridorKesitleriForm> _acikKoridorKesitleri =
            new Dictionary<KoridorNesnesi, KoridorKesitleriForm>();
        /// <summary>
        /// Last used sheet settings, starting from a default instance.
        /// </summary>
        private KesitPaftaAyari _sonPaftaAyari = new KesitPaftaAyari();

        private readonly System.Windows.Forms.Timer _aracAlaniZamanlayici = new System.Windows.Forms.Timer { Interval = 700 };
        private string _sonKilavuzYazisi = "";

        private readonly ContextMenuStrip _sagTikMenusu = new ContextMenuStrip { ShowImageMargin = true };

        private readonly List<CizimBelgesi> _belgeler = new List<CizimBelgesi>();
        private readonly GorunumSecenekleri _gorunumSecenekleri = new GorunumSecenekleri();
        private readonly List<GorunumPenceresi> _ikincilPencereler = new List<GorunumPenceresi>();
        private readonly System.Windows.Forms.Timer _pencereYenileme = new System.Windows.Forms.Timer { Interval = 300 };

        private int _pencereSayisi = 1;

        /// <summary>
        /// Points clicked during the current command, each stored as a two-element {x, y} array;
        /// the print-window pick keeps its first corner here.
        /// </summary>
        private readonly List<double[]> _komutNoktalari = new List<double[]>();
        private List<CizimNesnesi> _komutNesneleri = new List<CizimNesnesi>();
        private double _paralelMesafe = 1.0;
        private readonly List<CizimNesnesi> _pano = new List<CizimNesnesi>();
        private List<CizimNesnesi> _sonSecim = new List<CizimNesnesi>();
        private List<CizimNesnesi> _oncekiSecim = new List<CizimNesnesi>();

        private readonly List<KeyValuePair<string, Action>> _sonKomutlar = new List<KeyValuePair<string, Action>>();
        private string _sonYaziMetni = "";

        /// <summary>
        /// Feature-line values kept per elevation method, with Kot as the initial method.
        /// </summary>
        private readonly Dictionary<KotYontemi, double> _flDegerler = new Dictionary<KotYontemi, double>();
        private KotYontemi _flIlkYontem = KotYontemi.Kot;
        private readonly Dictionary<XmlToValnetix.Cizim.FeatureLineNesnesi, FeatureLineYukseklikEditoruForm> _acikYukseklikEditorleri =
            new Dictionary<XmlToValnetix.Cizim.FeatureLineNesnesi, FeatureLineYukseklikEditoruForm>();

        private double _flGuzergahAraligi = 10.0;

        private readonly ToolStripStatusLabel oturumDurumLabel = new ToolStripStatusLabel();
        private readonly ContextMenuStrip _guzergahMenusu = new ContextMenuStrip();
        /// <summary>
        /// Open alignment and vertical editors, keyed by alignment, so a caller can find and reuse
        /// an editor that is already open.
        /// </summary>
        private readonly Dictionary<XmlToValnetix.Cizim.GuzergahNesnesi, GuzergahEditoruForm> _acikGuzergahEditorleri =
            new Dictionary<XmlToValnetix.Cizim.GuzergahNesnesi, GuzergahEditoruForm>();
        private readonly Dictionary<XmlToValnetix.Cizim.GuzergahNesnesi, DuseyEditoruForm> _acikDuseyEditorleri =
            new Dictionary<XmlToValnetix.Cizim.GuzergahNesnesi, DuseyEditoruForm>();

        private readonly List<Action<YuzeyStili>> _egriSatirlari = new List<Action<YuzeyStili>>();

        private void YazdirmaPenceresiniAc()
        {
            // Ends any running command, then loads the print settings once per form and reuses
            // them on later calls.
            KomutuBitir();
            if (_yazdirmaAyari == null)
                _yazdirmaAyari = YazdirmaAyari.Yukle();
            YazdirmaAyari ayar = _yazdirmaAyari;
            // When no printer is installed, the dialog is never opened.
            if (PrinterSettingsYok())
            {
                MessageBox.Show(this, "Bilgisayarda yüklü yazıcı bulunamadı.", "Yazdır",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            DialogResult sonuc;
            // The dialog receives the settings object, callbacks for finding the area and building
            // a printer, the satellite background's system flag, the drawing's colour legend and
            // the document name, which falls back to "Çizim".
            using (YazdirForm form = new YazdirForm(ayar, YazdirmaAlaniniBul, a => YazdiriciOlustur(a),
                _uyduAltligi.SistemTanimli, CizimRenkleri(), _aktifBelge?.Ad ?? "Çizim"))
            {
                sonuc = form.ShowDialog(this);
            }
            // Settings are saved whatever the dialog result, so changes made before a cancel are
            // kept.
            ayar.Kaydet();
            // A Retry result starts the window-picking command; YazdirmaPenceresiTiklandi reopens
            // this dialog once two valid corners have been clicked.
            if (sonuc == DialogResult.Retry)
            {
                KomutBaslat(DuzenKomutu.YazdirmaPenceresi);
                return;
            }
            if (sonuc != DialogResult.OK)
                return;

            Cursor eskiImlec = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // A new printer is built from the saved settings, and its print document is
                // disposed after printing. A missing area throws inside YazdiriciOlustur and is
                // reported by the catch below like any other print failure.
                using (PrintDocument belge = YazdiriciOlustur(ayar).BelgeOlustur(_aktifBelge?.Ad ?? "Çizim"))
                {
                    belge.Print();
                }
                KomutIpucu("Yazdır: çizim " + ayar.Yazici + " yazıcısına gönderildi.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Yazdırılamadı: " + ex.Message, "Yazdır",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = eskiImlec;
            }
        }

        private static bool PrinterSettingsYok()
        {
            return PrinterSettings.InstalledPrinters.Count == 0;
        }

        private CizimYazdirici YazdiriciOlustur(YazdirmaAyari ayar)
        {
            // Bounds come back as [left, bottom, right, top] in drawing units; a null area is
            // turned into an exception rather than a printer.
            double[] alan = YazdirmaAlaniniBul(ayar.Alan);
            if (alan == null)
                throw new InvalidOperationException("Yazdırılacak alan yok.");
            return new CizimYazdirici(ayar, cizimPaneli1.YazdirmaIcinNesneleriCiz, _uyduAltligi,
                alan[0], alan[1], alan[2], alan[3]);
        }

        private double[] YazdirmaAlaniniBul(YazdirmaAlani alan)
        {
            switch (alan)
            {
                // Screen area: the panel's pixel size is halved and divided by the view scale,
                // then placed around the view offset as its centre. For an 800×600 panel at Olcek
                // 2 with offset (1000, 500), the bounds are [800, 350, 1200, 650].
                case YazdirmaAlani.Ekran:
                {
                    CizimGorunum gorunum = cizimPaneli1.Gorunum;
                    double yariGenislik = cizimPaneli1.Width / 2.0 / gorunum.Olcek;
                    double yariYukseklik = cizimPaneli1.Height / 2.0 / gorunum.Olcek;
                    // Written as !(x > 0), so a zero, negative or NaN half-size returns null.
                    if (!(yariGenislik > 0) || !(yariYukseklik > 0))
                        return null;
                    return new double[]
                    {
                        gorunum.OfsetX - yariGenislik, gorunum.OfsetY - yariYukseklik,
                        gorunum.OfsetX + yariGenislik, gorunum.OfsetY + yariYukseklik
                    };
                }
                case YazdirmaAlani.Pencere:
                {
                    // The window area uses the corners stored by the window pick; when no window
                    // is stored, it returns null.
                    YazdirmaAyari ayar = _yazdirmaAyari;
                    if (ayar == null || !ayar.PencereVar)
                        return null;
                    return new double[] { ayar.PencereSol, ayar.PencereAlt, ayar.PencereSag, ayar.PencereUst };
                }
                default:
                {
                    // Extents: the minimums and maximums start at opposite extremes and then take
                    // in every end point of objects that have no layer or a visible layer.
                    double minX = double.MaxValue;
                    double minY = double.MaxValue;
                    double maxX = double.MinValue;
                    double maxY = double.MinValue;
                    foreach (CizimNesnesi nesne in cizimPaneli1.Nesneler.Where(n => n.Tabaka == null || n.Tabaka.Gorunur))
                    {
                        foreach (PointF nokta in nesne.UcNoktalariAl())
                        {
                            minX = Math.Min(minX, nokta.X);
                            maxX = Math.Max(maxX, nokta.X);
                            minY = Math.Min(minY, nokta.Y);
                            maxY = Math.Max(maxY, nokta.Y);
                        }
                    }
                    // If no point was seen, the minimum still exceeds the maximum and the result
                    // is null.
                    if (minX > maxX)
                        return null;
                    // A margin of 2% of the larger side, but at least 0.001, is added on all
                    // sides: extents 0..100 by 0..50 give a margin of 2 and bounds [-2, -2, 102,
                    // 52].
                    double pay = Math.Max(Math.Max(maxX - minX, maxY - minY) * 0.02, 0.001);
                    return new double[] { minX - pay, minY - pay, maxX + pay, maxY + pay };
                }
            }
        }

        /// <summary>
        /// Builds the colour legend for the print dialog. Colours are grouped by ARGB value, so
        /// equal colours from different sources share one entry.
        /// </summary>
        private List<KeyValuePair<Color, string>> CizimRenkleri()
        {
            Dictionary<int, List<string>> adlar = new Dictionary<int, List<string>>();
            Dictionary<int, Color> renkler = new Dictionary<int, Color>();

            void renkEkle(Color renk, string ad)
            {
                int anahtar = renk.ToArgb();
                renkler[anahtar] = renk;
                if (!adlar.TryGetValue(anahtar, out List<string> liste))
                {
                    liste = new List<string>();
                    adlar[anahtar] = liste;
                }
                if (!liste.Contains(ad))
                    liste.Add(ad);
            }

            // Layer colours are added first under the layer name (empty when the name is null),
            // then each object override colour under the label "(obje rengi)". Each name is stored
            // only once per colour.
            foreach (Tabaka tabaka in cizimPaneli1.Tabakalar)
                renkEkle(tabaka.Renk, tabaka.Ad ?? "");
            foreach (CizimNesnesi nesne in cizimPaneli1.Nesneler)
            {
                if (nesne.OzelRenk.HasValue)
                    renkEkle(nesne.OzelRenk.Value, "(obje rengi)");
            }
            // The names for each colour are joined with commas, and the entries are ordered by
            // hue, then by brightness.
            return adlar
                .Select(k => new KeyValuePair<Color, string>(renkler[k.Key], string.Join(", ", k.Value)))
                .OrderBy(k => k.Key.GetHue())
                .ThenBy(k => k.Key.GetBrightness())
                .ToList();
        }

        private void YazdirmaPenceresiTiklandi(double x, double y)
        {
            // First click: the corner is stored, the prompt is updated and the panel is redrawn.
            if (_komutNoktalari.Count == 0)
            {
                _komutNoktalari.Add(new double[] { x, y });
                KomutIpucunuGuncelle();
                cizimPaneli1.Invalidate();
                return;
            }
            double[] ilk = _komutNoktalari[0];
            // A second click that matches the first corner in x or in y would give a zero-width or
            // zero-height window, so it is ignored and the command keeps waiting for another
            // corner.
            if (Math.Abs(ilk[0] - x) < 1e-9 || Math.Abs(ilk[1] - y) < 1e-9)
                return;
            // ilk was read before the command is ended here.
            KomutuBitir();
            YazdirmaAyari ayar = _yazdirmaAyari ?? (_yazdirmaAyari = YazdirmaAyari.Yukle());
            // The corners are normalised so left and bottom are the minimums and right and top the
            // maximums, whichever diagonal was clicked: clicks at (10, 50) then (4, 20) give left
            // 4, right 10, bottom 20 and top 50.
            ayar.PencereSol = Math.Min(ilk[0], x);
            ayar.PencereSag = Math.Max(ilk[0], x);
            ayar.PencereAlt = Math.Min(ilk[1], y);
            ayar.PencereUst = Math.Max(ilk[1], y);
            ayar.PencereVar = true;
            // The area switches to the picked window, and the print dialog is reopened through
            // BeginInvoke so it opens after this click handler has returned.
            ayar.Alan = YazdirmaAlani.Pencere;
            BeginInvoke(new Action(YazdirmaPenceresiniAc));
        }

        public CizimEkrani()
        {
            // The panel events are hooked and the surface panels and menus are built right after
            // InitializeComponent, before the rest of the menu setup.
            InitializeComponent();
            OlcekliForm.EkranDegisincePencereyiOlcekleme(this);
            cizimPaneli1.SecimDegisti += CizimPaneli1_SecimDegisti;
            cizimPaneli1.FareKonumuDegisti += CizimPaneli1_FareKonumuDegisti;
            cizimPaneli1.NesnelerGuncellendi += (s, e) =>
            {
                ozellikGrid.Refresh();
            };
            cizimPaneli1.AracDegisti += (s, arac) =>
            {
                YuzeyDuzenleIpucunuGuncelle(arac);
            };
            YuzeyDuzenlePaneliniOlustur();
            YuzeyDuzenleMenusunuKur();
            YuzeyTanimMenusunuKur();
            EsYukseklikPaneliniOlustur();
            cizimPaneli1.TabakalarAcik = true;
            // Boykesitlerde yüzey, adıyla bulunur.
            YuzeyBoykesiti.YuzeyBulucu = ad =>
                cizimPaneli1.Nesneler.OfType<YuzeyNesnesi>()
                    .FirstOrDefault(y => YuzeyBoykesiti.YuzeyAdiAl(y) == ad);

            // Inserted directly after the alignment editor entry in the road menu.
            yolMenuItem.DropDownItems.Insert(yolMenuItem.DropDownItems.IndexOf(guzergahEditoruMenuItem) + 1,
                new ToolStripMenuItem("Güzergah Stilleri...", null,
                    (s, e) => GuzergahStilleriPenceresi())
                {
                    ToolTipText = "Güzergah stillerini düzenler (renk, kalınlık, çizgi tipi) ve seçili güzergahlara atar"
                });

            // Yol menüsünün sonuna Boykesit ve Enkesit Oluştur eklenir.
            ToolStripMenuItem enkesitMenuItem = new ToolStripMenuItem("Enkesit Oluştur...", null,
                (s, e) => EnkesitOlustur());
            yolMenuItem.DropDownItems.Add(new ToolStripSeparator());
            // The profile entry reads the selected alignment when clicked; SeciliGuzergah returns
            // null unless exactly one alignment is selected.
            yolMenuItem.DropDownItems.Add(new ToolStripMenuItem("Yüzeyden Boykesit Oluştur...", null,
                (s, e) => BoykesitOlustur(SeciliGuzergah()))
            {
                ToolTipText = "Seçilen güzergahın ekseninden ya da ofsetinden yüzeylerin boykesitlerini alır ve güzergahta saklar"
            });
            yolMenuItem.DropDownItems.Add(enkesitMenuItem);

            // Tabaka Ayarları alt menüye dönüşür; eski "Tabaka Ayarları..." giriş
            // noktası bu alt menüye taşınır.
            tabakaAyarlariMenuItem.Click -= tabakaAyarlariMenuItem_Click;
            tabakaAyarlariMenuItem.Text = "Tabaka Ayarları";
            tabakaAyarlariMenuItem.DropDownItems.Add("Tabaka Ayarları Penceresi...", null, tabakaAyarlariMenuItem_Click);
            tabakaAyarlariMenuItem.DropDownItems.Add("Tıklanan Objenin Tabakasını Kapat (ekrandan)", null, (s, e) =>
            {
                TabakaKapatmayiBaslat();
            });
            tabakaAyarlariMenuItem.DropDownItems.Add("Bütün Tabakaları Aç", null, (s, e) =>
            {
                ButunTabakalariAc();
            });
            // Picking for the layer-off command listens to point clicks on the panel, and its flag
            // is cleared when point picking ends.
            cizimPaneli1.NoktaTiklandi += TabakaKapatTiklandi;
            cizimPaneli1.NoktaAlmaBitti += (s, e) => { _tabakaKapatiliyor = false; };

            // Nokta bulutu (LAS) görüntüleyici — ana menüde Kesit Editörü'nün arkasına.
            ToolStripMenuItem lasMenuItem = new ToolStripMenuItem("Nokta Bulutu (LAS)");
            lasMenuItem.Click += (s, e) => new XmlToValnetix.Las.LasGoruntuleyiciForm().Show();
            // The LAS item is placed after the section-editor item. This must happen before that
            // item is moved out of the main menu below, because the insert position is looked up
            // from it.
            anaMenuStrip.Items.Insert(anaMenuStrip.Items.IndexOf(kesitEditoruMenuItem) + 1,
                lasMenuItem);

            ToolStripMenuItem bylMenuItem = new ToolStripMenuItem("Buraj Hesapları") { ToolTipText = "Buraj makinesi: proje GEO dosyası ve buraj öncesi ölçümlerden kaydırma/kaldırma tablosu" };
            bylMenuItem.Click += (s, e) => VinAlcAc();
            // The Buraj Hesapları item follows the LAS item, and its click calls VinAlcAc.
            anaMenuStrip.Items.Insert(anaMenuStrip.Items.IndexOf(lasMenuItem) + 1, bylMenuItem);

            // Kesit Editörü ana menüden Yol menüsünün en altına alınır:
            // Boykesit, Enkesit Oluştur, Kesit Editörü sırasıyla listelenir.
            anaMenuStrip.Items.Remove(kesitEditoruMenuItem);
            kesitEditoruMenuItem.Text = "Kesit Editörü...";
            yolMenuItem.DropDownItems.Add(kesitEditoruMenuItem);

            // The scale label must exist and sit in the status strip before OsecMenusunuOlustur
            // and DikeyDugmesiniOlustur run, because both insert their items just before it.
            _olcekDurumLabel = new ToolStripStatusLabel
            {
                Alignment = ToolStripItemAlignment.Right,
                IsLink = true,
                ToolTipText = "Proje ölçeği: kilometre yazıları gibi kağıtta sabit boyda olan yazıların boyunu belirler. Değiştirmek için tıklayın."
            };
            _olcekDurumLabel.Click += olcekDurumLabel_Click;
            durumStrip.Items.Add(_olcekDurumLabel);
            OsecMenusunuOlustur();
            DuzenlemeMenuleriniOlustur();
            OlcuMenusunuOlustur();
            GorunumMenusunuOlustur();
            OzellikleriKur();
            BelgeleriKur();
            ProfilKomutlariniKur();
            TipKesitKomutlariniKur();
            KoridorKomutlariniKur();
            HacimKomutlariniKur();
            PaftaKomutlariniKur();
            RasterKomutlariniKur();
            CizimSirasiMenusunuKur();
            AracAlaniniKur();
            HesapArayuzunuEkle();
            RibbonKur();
            OlcekEtiketiniGuncelle();

            // Spring lets the position label take the remaining status-strip width.
            konumDurumLabel.Spring = true;
            konumDurumLabel.TextAlign = ContentAlignment.MiddleLeft;

            // Alignment context menu: every entry resolves the selected alignment at click time,
            // so the menu follows the current selection.
            _guzergahMenusu.Items.Add("Güzergah Editörü", null, (s, e) => GuzergahEditorunuAc(SeciliGuzergah()));
            _guzergahMenusu.Items.Add("Düşey Editörü", null, (s, e) => DuseyEditorunuAc(SeciliGuzergah(), null));
            _guzergahMenusu.Items.Add("Dever Editörü", null, (s, e) => DeverEditorunuAc(SeciliGuzergah()));
            _guzergahMenusu.Items.Add("Dever Hesapla...", null, (s, e) => DeverHesapla(SeciliGuzergah()));
            _guzergahMenusu.Items.Add("Tip Kesit Editörü", null, (s, e) => TipKesitEditorunuAc(SeciliGuzergah()));
            _guzergahMenusu.Items.Add("Koridor Oluştur...", null, (s, e) => KoridorOlustur());
            _guzergahMenusu.Items.Add("Yüzeyden Boykesit Oluştur...", null, (s, e) => BoykesitOlustur(SeciliGuzergah()));
            _guzergahMenusu.Items.Add("Profil Görünümü Çiz...", null, (s, e) => ProfilGorunumuCiz(SeciliGuzergah()));
            _guzergahMenusu.Items.Add("Güzergah Stilleri...", null, (s, e) => GuzergahStilleriPenceresi());
            _guzergahMenusu.Items.Add(new ToolStripSeparator());
            _guzergahMenusu.Items.Add("Farklı Kaydet...", null, (s, e) => GuzergahiFarkliKaydet(SeciliGuzergah()));
            _guzergahMenusu.Items.Add("Kilometre Etiketi Ekle...", null, (s, e) => KmEtiketiEkle(SeciliGuzergah()));
        }

        private void OsecMenusunuOlustur()
        {
            // The snap toolbar buttons still hold each snap state but are hidden, along with their
            // separator; an OSEC drop-down in the status strip shows them as checkable menu items
            // instead.
            ToolStripButton[] dugmeler = null;
            // The intersection snap button is created here and uses yakalamaButonu_CheckedChanged
            // as its change handler.
            _kesisimYakalaButton = new ToolStripButton("Kesişim")
            {
                CheckOnClick = true,
                Visible = false,
                Alignment = System.Windows.Forms.ToolStripItemAlignment.Right
            };
            _kesisimYakalaButton.CheckedChanged += yakalamaButonu_CheckedChanged;
            toolStrip1.Items.Add(_kesisimYakalaButton);
            dugmeler = new ToolStripButton[]
                { ucYakalaButton, ortaYakalaButton, merkezYakalaButton,
                  dikYakalaButton, noktaYakalaButton, _kesisimYakalaButton };
            yakalamaAyraci.Visible = false;
            foreach (ToolStripButton dugme in dugmeler)
            {
                dugme.Visible = false;
            }

            ToolStripDropDownButton osec = new ToolStripDropDownButton("OSEC")
            {
                DropDownDirection = ToolStripDropDownDirection.AboveLeft,
                ShowDropDownArrow = true
            };
            ToolStripDropDownMenu menu = (ToolStripDropDownMenu)osec.DropDown;
            menu.ShowCheckMargin = true;
            menu.ShowImageMargin = true;

            // Links a button to a new menu item in both directions: clicking the item toggles the
            // button, and the button's CheckedChanged copies its state back onto the item. The
            // item is also stored in the button's Tag.
            void menuyeEkle(ToolStripButton dugme, YakalamaModu mod, string aciklama)
            {
                ToolStripMenuItem madde = new ToolStripMenuItem(aciklama, null,
                    (s, e) => dugme.Checked = !dugme.Checked)
                { ToolTipText = aciklama };
                menu.Items.Add(madde);
                dugme.Tag = madde;
                dugme.ToolTipText = aciklama;
                KilavuzEkle(dugme, aciklama);
                dugme.CheckedChanged += (s, e) =>
                {
                    madde.Checked = dugme.Checked;
                };
            }

            // Copies each button's current state onto its item through Tag. It runs once after all
            // items exist, so the initial states are shown.
            void menuIsaretleriniGuncelle()
            {
                foreach (ToolStripButton d in dugmeler)
                {
                    if (d.Tag is ToolStripMenuItem madde)
                        madde.Checked = d.Checked;
                }
            }

            menuyeEkle(ucYakalaButton, YakalamaModu.Uc, "Uç  —  çizgi, yay ve güzergah parçalarının uçları");
            menuyeEkle(ortaYakalaButton, YakalamaModu.Orta, "Orta  —  çizgilerin orta noktası");
            menuyeEkle(merkezYakalaButton, YakalamaModu.Merkez, "Merkez  —  daire ve yayların merkezi");
            menuyeEkle(dikYakalaButton, YakalamaModu.Dik, "Dik  —  objeye dik inilen nokta");
            menuyeEkle(noktaYakalaButton, YakalamaModu.Nokta, "Nokta  —  nokta objeleri ve yüzey noktaları");
            menuyeEkle(_kesisimYakalaButton, YakalamaModu.Kesisim, "Kesişim  —  iki objenin kesiştiği nokta");

            menu.Items.Add(new ToolStripSeparator());
            // Turning all modes on or off goes through the buttons, so each CheckedChanged updates
            // its item and runs its handler.
            menu.Items.Add("Tümünü Aç", null,
                delegate { foreach (ToolStripButton d in dugmeler) d.Checked = true; });
            menu.Items.Add("Tümünü Kapat", null,
                delegate { foreach (ToolStripButton d in dugmeler) d.Checked = false; });
            // Menü maddesine tıklayınca kapanmasın (çoklu seçim).
            menu.Closing += (s, e) =>
            {
                if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
                    e.Cancel = true;
            };
            // When the menu closes because of a click elsewhere in the application, the panel's
            // SiradakiTiklamayiYoksay is called.
            menu.Closed += (s, e) => { if (e.CloseReason == ToolStripDropDownCloseReason.AppClicked) cizimPaneli1.SiradakiTiklamayiYoksay(); };
            // The drop-down is inserted just before the scale label.
            durumStrip.Items.Insert(
                durumStrip.Items.IndexOf(_olcekDurumLabel), osec);
            menuIsaretleriniGuncelle();
            DikeyDugmesiniOlustur();
        }

        private void DikeyDugmesiniOlustur()
        {
            // The DİK button starts from the panel's shared DikeyMod value and writes it back on
            // each toggle.
            ToolStripButton dik = new ToolStripButton("DİK")
            {
                CheckOnClick = true,
                Checked = Cizim.CizimPaneli.DikeyMod,
                ToolTipText = "Dikey mod (F8): noktalar son noktadan yalnızca yatay ya da düşey verilir; nesne yakalama önceliklidir."
            };
            dik.CheckedChanged += (s, e) => Cizim.CizimPaneli.DikeyMod = dik.Checked;
            // Form dışı değişimler (komut satırı) da takibe düşsün.
            EventHandler degisti = (s, e) =>
            {
                // The equality check stops an echo: setting Checked raises CheckedChanged, which
                // writes DikeyMod again, and any notification that follows then finds the values
                // equal and does nothing.
                if (dik.Checked != Cizim.CizimPaneli.DikeyMod)
                    dik.Checked = Cizim.CizimPaneli.DikeyMod;
            };
            Cizim.CizimPaneli.DikeyModDegisti += degisti;
            // The handler is removed when the form closes, because DikeyModDegisti is reached
            // through the type and would otherwise keep calling into a closed form.
            FormClosed += (s, e) => Cizim.CizimPaneli.DikeyModDegisti -= degisti;
            durumStrip.Items.Insert(
                durumStrip.Items.IndexOf(_olcekDurumLabel), dik);
            KilavuzEkle(dik, "F8");
        }

        private void OlcekEtiketiniGuncelle()
        {
            // The scale is shown with invariant culture and up to three decimals: 1000 gives
            // "Ölçek: 1/1000" and 2500.5 gives "Ölçek: 1/2500.5".
            _olcekDurumLabel.Text = "Ölçek: 1/" +
                CizimAyarlari.ProjeOlcegi.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private void olcekDurumLabel_Click(object sender, EventArgs e)
        {
            using (OlcekFaktoruForm form = new OlcekFaktoruForm("Proje Ölçeği", "Ölçek  1 /", CizimAyarlari.ProjeOlcegi))
            {
                // Only an OK result changes the project scale; after that, the label is updated
                // and all windows are redrawn.
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                CizimAyarlari.ProjeOlcegi = form.Deger;
                OlcekEtiketiniGuncelle();
                TumPencereleriYenile();
            }
        }

        private GuzergahNesnesi SeciliGuzergah()
        {
            // Take(2) stops after a second selected object is found; any count other than one, or
            // a single object that is not an alignment, yields null.
            List<CizimNesnesi> secili = cizimPaneli1.Nesneler.Where(n => n.Secili).Take(2).ToList();
            if (secili.Count != 1)
                return null;
            return secili[0] as GuzergahNesnesi;
        }

        private void GuzergahEditorunuAc(GuzergahNesnesi guzergah)
        {
            if (guzergah == null)
                return;
            // If the alignment is already open in an editor, that editor is activated instead of
            // opening a second one.
            if (_acikGuzergahEditorleri.TryGetValue(guzergah, out GuzergahEditoruForm acik))
            {
                acik.Activate();
                return;
            }
            GuzergahEditoruForm editor = new GuzergahEditoruForm(cizimPaneli1, guzergah);
            // Placement: centred horizontally on this form but not left of its left edge, and
            // resting YapismaMesafesi above its bottom but not above its top. With Left 100, Width
            // 1200 and an editor 600 wide, x is 400.
            editor.Location = new Point(
                Math.Max(Left, Left + (Width - editor.Width) / 2),
                Math.Max(Top, Bottom - editor.Height - YapismaMesafesi));
            _acikGuzergahEditorleri[guzergah] = editor;
            // The request for a new alignment is posted with BeginInvoke, so drawing starts after
            // the editor's event has returned.
            editor.YeniGuzergahIstendi += (s, e) =>
            {
                BeginInvoke(new Action(YeniGuzergahCiz));
            };
            // On close, the entry is removed so the alignment can be opened again. An alignment
            // left with no parts is removed from the drawing before the grid and panel refresh.
            editor.FormClosed += (s, e) =>
            {
                _acikGuzergahEditorleri.Remove(guzergah);
                if (guzergah.Parcalar.Count == 0)
                    cizimPaneli1.Nesneler.Remove(guzergah);
                ozellikGrid.Refresh();
                cizimPaneli1.Invalidate();
            };
            editor.Show(this);
        }
    }
}
