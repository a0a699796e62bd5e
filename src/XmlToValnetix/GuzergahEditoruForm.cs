/*
 * Provides a window that edits a route object in place. The constructor builds the menus, the
 * bottom toolbar, the start-value boxes and a parts grid, and subscribes to the drawing panel's
 * click, drag, overlay-paint and mouse-move events. Doldur recalculates the route and rebuilds the
 * whole grid: connected parts come first, then, when any exist, a red header row followed by the
 * disconnected parts. DegerlerDegisti recalculates after an edit and either refills the grid or
 * rewrites its rows in place. DurumuGuncelle refreshes the summary and the undo and paste buttons,
 * and repaints the panel. The _dolduruluyor flag is raised around the grid writes in Doldur and
 * DegerlerDegisti.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Bir güzergahın parçalarını tablo, menüler ve ekran komutlarıyla düzenleyen pencere.
    /// Üstte başlangıç değerleri, ortada parça tablosu (km ve koordinatlar salt okunur), altta araç çubuğu yer alır.
    /// "Vazgeç" güzergahı pencere açıldığındaki haline döndürür.
    /// </summary>
    [DesignerCategory("Code")]
    public partial class GuzergahEditoruForm : OlcekliForm
    {
        private readonly CizimPaneli _panel;
        private readonly GuzergahNesnesi _guzergah;
        /// <summary>
        /// Copy taken in the constructor before any edit and kept apart from _guzergah, so Vazgeç
        /// has an untouched state to return to.
        /// </summary>
        private readonly GuzergahNesnesi _acilisHali;   // "Vazgeç" ile geri dönmek için
        /// <summary>
        /// The undo button is enabled only while this list has entries, as set in DurumuGuncelle.
        /// </summary>
        private readonly List<GuzergahNesnesi> _geriAlListesi = new List<GuzergahNesnesi>();   // Geri Al ile dönülecek haller
        /// <summary>
        /// Paste is enabled only while this list is non-empty, as set in DurumuGuncelle.
        /// </summary>
        private readonly List<GuzergahParcasi> _pano = new List<GuzergahParcasi>();                          // Kes/Kopyala ile alınan parçalar
        private readonly TextBox _adKutusu = new TextBox() { Width = 130 };
        private readonly TextBox _kmKutusu = new TextBox() { Width = 90, TextAlign = HorizontalAlignment.Right };
        /// <summary>
        /// The box labelled Y shows BaslangicX and the box labelled X shows BaslangicY. The grid's
        /// Y and X columns use the same pairing, so change both together.
        /// </summary>
        private readonly TextBox _yKutusu = new TextBox() { Width = 100, TextAlign = HorizontalAlignment.Right };
        private readonly TextBox _xKutusu = new TextBox() { Width = 100, TextAlign = HorizontalAlignment.Right };
        private readonly TextBox _semtKutusu = new TextBox() { Width = 80, TextAlign = HorizontalAlignment.Right };
        private readonly Label _ozetLabel = new Label() { AutoSize = true, Location = new Point(8, 5) };
        private readonly Label _komutLabel = new Label() { AutoSize = true, Location = new Point(8, 5), ForeColor = Color.Firebrick, Visible = false };
        /// <summary>
        /// Column indices must follow the order in which the constructor adds columns: row number,
        /// type, length, start and end radius, direction, then the six read-only computed columns
        /// from start km to end X.
        /// </summary>
        private const int SiraKolon = 0, TipKolon = 1, UzunlukKolon = 2, YaricapBasKolon = 3, YaricapBitKolon = 4,
            YonKolon = 5, BasKmKolon = 6, BitKmKolon = 7, BasYKolon = 8, BasXKolon = 9, BitYKolon = 10, BitXKolon = 11;
        private const string SagMetni = "Sağ", SolMetni = "Sol";
        /// <summary>
        /// Text written for an infinite radius, which YaricapOku also accepts back, in any letter
        /// case.
        /// </summary>
        private const string SonsuzMetni = "INF";
        /// <summary>
        /// Set only while Doldur or DegerlerDegisti are writing cells into the grid.
        /// </summary>
        private bool _dolduruluyor;
        /// <summary>
        /// Set by the Vazgeç button just before Close, so it is already true when FormClosed runs.
        /// </summary>
        private bool _vazgecildi;
        private int _araSpiralIlk = -1;
        private bool _araSpiralKopuk;
        private double? _dogrultuAci;
        private double[] _dogrultuNoktasi;
        private double _komutYaricapi;
        private double[] _araNokta;
        private EkranKomutu _komut;
        private double[] _ilkNokta;
        /// <summary>
        /// The radius starts at 500, and the entry and exit spiral lengths start at 60.
        /// </summary>
        private double _sonYaricap = 500, _sonGirisSpirali = 60, _sonCikisSpirali = 60;
        private ToolStripButton _geriAlDugmesi, _yapistirDugmesi;
        private double[] _ilkTiklama;
        private bool _otomatikOlustur;
        private GuzergahNesnesi _boslukOnizleme;
        private double _sonBoslukR;
        private BoslukYontemi _sonBoslukYontemi = BoslukYontemi.SpiralKurpSpiral;
        private double _sonBoslukL1 = 60, _sonBoslukL2 = 60;
        private GuzergahParcasi _tekSpiralGeri;
        /// <summary>
        /// Static, so one value is shared by every instance of this form for the life of the
        /// process.
        /// </summary>
        private static OtomatikGuzergahAyari _sonOtomatikAyar;
        /// <summary>
        /// Rows are added and removed only by code, because user add and delete are turned off.
        /// Row-header selection lets whole rows be selected.
        /// </summary>
        private readonly DataGridView _tablo = new DataGridView()
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersWidth = 28,
            SelectionMode = DataGridViewSelectionMode.RowHeaderSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };
        private readonly List<CizimNesnesi> _secilenObjeler = new List<CizimNesnesi>();

        /// <summary>
        /// Builds the whole UI, hooks the panel's events and ends with Doldur(0), so the grid is
        /// filled before the form is shown. The route passed in is edited directly; only
        /// _acilisHali is a separate copy.
        /// </summary>
        public GuzergahEditoruForm(CizimPaneli panel, GuzergahNesnesi guzergah)
        {
            _panel = panel;
            _guzergah = guzergah;
            _acilisHali = guzergah.Kopyala();
            Text = "Güzergah Editörü";
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(1040, 420);
            MinimumSize = new Size(760, 300);
            MinimizeBox = false;
            ShowInTaskbar = false;

            // Local helper that wraps a parameterless action in a click handler, adds the item to
            // the given menu and returns it, so callers can set extra properties such as
            // ShortcutKeys.
            ToolStripMenuItem Oge(ToolStripMenuItem ust, string metin, string simge, Action eylem)
            {
                var x = new ToolStripMenuItem(metin, GuzergahSimgeleri.Al(simge, 16), (s, e) => eylem());
                ust.DropDownItems.Add(x);
                return x;
            }

            var menu = new MenuStrip();
            var dosya = new ToolStripMenuItem("Dosya");
            Oge(dosya, "Yeni", "Yeni", YeniGuzergah).ShortcutKeys = Keys.Control | Keys.N;
            Oge(dosya, "Aç (XML, VALNETIX, ALN)...", "Ac", DosyaAc);
            dosya.DropDownItems.Add(new ToolStripSeparator());
            // The save commands receive _guzergah, so they save the current edited state, not the
            // opening copy.
            Oge(dosya, "XML Olarak Kaydet...", "Kaydet", () => GuzergahDosyasi.GuzergahiKaydet(this, _guzergah, GuzergahDosyaTuru.Xml));
            Oge(dosya, "VALNETIX Olarak Kaydet...", "Kaydet", () => GuzergahDosyasi.GuzergahiKaydet(this, _guzergah, GuzergahDosyaTuru.Valnetix));
            Oge(dosya, "ALN + PRF Olarak Kaydet...", "Kaydet", () => GuzergahDosyasi.GuzergahiKaydet(this, _guzergah, GuzergahDosyaTuru.AlnPrf));

            var dogruMenu = new ToolStripMenuItem("Doğru");
            Oge(dogruMenu, "Some Noktalarıyla Çiz (ekrandan)", "SomeCiz", () => KomutuBaslat(EkranKomutu.SomeCiz));
            Oge(dogruMenu, "Tıklanan Yere Some Ekle (ekrandan)", "SomeEkle", () => KomutuBaslat(EkranKomutu.SomeEkle));
            Oge(dogruMenu, "Some Sil (ekrandan)", "SomeSil", () => KomutuBaslat(EkranKomutu.SomeSil));
            Oge(dogruMenu, "Doğrultudan Çiz: objeyi tıkla, sonra doğrunun biteceği yeri tıkla", "DogrultudanCiz", () => KomutuBaslat(EkranKomutu.DogrultudanCiz));
            Oge(dogruMenu, "Doğru Çiz: başlangıç ve bitiş noktası (güzergahın sonundan uzakta başlarsa arada boşluk bırakılır)", "SomeCiz", () => KomutuBaslat(EkranKomutu.DogruIkiNokta));

            var aracMenu = new ToolStripMenuItem("Araçlar");
            Oge(aracMenu, "Seçilen Objelerden Güzergah Oluştur (çizgi, yay, çoklu doğru)", "ObjedenOlustur", () => ObjedenOlusturBaslat(false));
            Oge(aracMenu, "Otomatik Güzergah: seçilen çoklu doğrudan (patlatılmış güzergah ya da iz) doğru / kurp / spiral oluştur...", "ObjedenOlustur", () => ObjedenOlusturBaslat(true));

			var kurpMenu = new ToolStripMenuItem("Kurp");
			Oge(kurpMenu, "Someye Kurp Yerleştir / Değiştir (ekrandan)", "KurpYerlestir", () => KomutuBaslat(EkranKomutu.KurpYerlestir));
            kurpMenu.DropDownItems.Add(new ToolStripSeparator());
            Oge(kurpMenu, "Sona Kurp Ekle: Teğet, bitiş noktasını tıkla (yarıçap hesaplanır)", "KurpTeget", () => KomutuBaslat(EkranKomutu.KurpTegetNokta));
            Oge(kurpMenu, "Sona Kurp Ekle: Teğet, yarıçap ver, bitiş yönünü tıkla", "KurpYaricap", () => KomutuBaslat(EkranKomutu.KurpYaricapNokta));
            Oge(kurpMenu, "Sona Kurp Ekle: Bitiş noktası ve kurp üzerinde bir nokta (yarıçap hesaplanır)", "KurpUcNokta", () => KomutuBaslat(EkranKomutu.KurpUcNokta));
            Oge(kurpMenu, "Kurp Çiz: 3 nokta (başlangıç, bitiş, kurp üzerinde bir nokta; uzakta başlarsa arada boşluk bırakılır)", "KurpUcNokta", () => KomutuBaslat(EkranKomutu.KurpUcNoktaSerbest));
            Oge(kurpMenu, "Sona Kurp Ekle: Yarıçap, boy ve yön gir...", "KurpDeger", SonaKurpDegerleEkle);

            var spiralMenu = new ToolStripMenuItem("Spiral");
            Oge(spiralMenu, "Sona Spiral Ekle: Boy ve yarıçap (ya da A) gir...", "SpiralEkle", SonaSpiralEkle);
            Oge(spiralMenu, "Kurba Giriş/Çıkış Spirali Ekle (ekrandan kurp tıkla)", "SpiralKurba", () => KomutuBaslat(EkranKomutu.SpiralKurbaEkle));
            Oge(spiralMenu, "Araya Spiral Ekle: seçilen iki parça arasına (tabloda art arda iki satır seç ya da ekrandan iki parçayı tıkla)", "SpiralEkle", AraSpiralEkleBaslat);

            var spiraliMenu = new ToolStripMenuItem("Geçiş Eğrili Kurp");
            Oge(spiraliMenu, "Someye Geçiş Eğrili Kurp Yerleştir / Değiştir (ekrandan)", "SpiralliKurp", () => KomutuBaslat(EkranKomutu.SpiralliKurpYerlestir));

            var duzenle = new ToolStripMenuItem("Düzenle");
            Oge(duzenle, "Parça Sil (ekrandan)", "ParcaSil", () => KomutuBaslat(EkranKomutu.ParcaSil));
            Oge(duzenle, "Seçili Satırları Sil", "SatirSil", () => SecilenleriCikar(false));
            duzenle.DropDownItems.Add(new ToolStripSeparator());
            Oge(duzenle, "Boşluğu Kapat: Spiral / Kurp / Spiral + Kurp + Spiral / Tek Spiral ile bağla...", "KopukBagla", BosluguKapatBaslat);
            Oge(duzenle, "Tek Spiralle Bağla: geri ve ileri parçayı tıkla (doğru ↔ kurp/spiral; yakalar kırpılır)", "SpiralEkle", () => KomutuBaslat(EkranKomutu.TekSpiralBagla));
            Oge(duzenle, "Kopuk Parçaları Güzergaha Bağla", "KopukBagla", KopuklariBagla);
            Oge(duzenle, "Kopuk Parçaları Sil", "KopukSil", KopuklariSil);
            menu.Items.AddRange(new ToolStripItem[] { dosya, dogruMenu, kurpMenu, spiralMenu, spiraliMenu, duzenle, aracMenu });

            var araclar = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Bottom };
            // Works like Oge for the bottom toolbar. The paste and undo buttons it returns are
            // kept in fields so DurumuGuncelle can enable or disable them.
            ToolStripButton Dugme(string metin, string simge, string ipucu, EventHandler tiklama)
            {
                var dugme = new ToolStripButton(metin, GuzergahSimgeleri.Al(simge, 16), tiklama) { ToolTipText = ipucu };
                araclar.Items.Add(dugme);
                return dugme;
            }
            var ekleDugmesi = new ToolStripDropDownButton("Ekle", GuzergahSimgeleri.Al("Ekle", 16)) { ToolTipText = "Seçili parçadan sonra yeni parça ekler" };
            ekleDugmesi.DropDownItems.Add("Doğru", GuzergahSimgeleri.Al("Dogru", 16), (s, e) => ParcaEkle(GuzergahParcaTipi.Dogru));
            ekleDugmesi.DropDownItems.Add("Kurp", GuzergahSimgeleri.Al("Kurp", 16), (s, e) => ParcaEkle(GuzergahParcaTipi.Kurp));
            ekleDugmesi.DropDownItems.Add("Spiral", GuzergahSimgeleri.Al("Spiral", 16), (s, e) => ParcaEkle(GuzergahParcaTipi.Spiral));
            araclar.Items.Add(ekleDugmesi);
            Dugme("Çıkar", "Cikar", "Seçili parçaları güzergahtan çıkarır", (s, e) => SecilenleriCikar(false));
            araclar.Items.Add(new ToolStripSeparator());
            Dugme("Kes", "Kes", "Seçili parçaları çıkarır ve panoya alır", (s, e) => SecilenleriCikar(true));
            Dugme("Kopyala", "Kopyala", "Seçili parçaları panoya kopyalar", (s, e) => SecilenleriKopyala());
            _yapistirDugmesi = Dugme("Yapıştır", "Yapistir", "Panodaki parçaları seçili parçadan sonra ekler", (s, e) => Yapistir());
            araclar.Items.Add(new ToolStripSeparator());
            Dugme("Uzat", "Uzat", "Seçili parçanın uzunluğunu verilen miktar kadar artırır (kısaltmak için eksi)", (s, e) => Uzat());
            Dugme("Yukarı", "Yukari", "Seçili parçayı bir sıra öne alır", (s, e) => SiraDegistir(-1));
            Dugme("Aşağı", "Asagi", "Seçili parçayı bir sıra sona alır", (s, e) => SiraDegistir(1));
            araclar.Items.Add(new ToolStripSeparator());
            _geriAlDugmesi = Dugme("Geri Al", "GeriAl", "Son değişikliği geri alır", (s, e) => GeriAl());
            var baslangicPaneli = new FlowLayoutPanel() { Dock = DockStyle.Top, Height = 34, Padding = new Padding(6, 6, 0, 0), WrapContents = false };
            // Adds a caption label and its input box side by side to the top panel.
            void Ekle(string baslik, Control kutu)
            {
                baslangicPaneli.Controls.Add(new Label() { Text = baslik, AutoSize = true, Margin = new Padding(0, 3, 2, 0) });
                baslangicPaneli.Controls.Add(kutu);
            }
            Ekle("Ad:", _adKutusu);
            Ekle("Başlangıç Km:", _kmKutusu);
            Ekle("Başlangıç Y:", _yKutusu);
            Ekle("X:", _xKutusu);
            Ekle("Semt (grad):", _semtKutusu);

            _tablo.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Sıra", ReadOnly = true, FillWeight = 5 });
            // Type and direction are combo columns. The type list comes from TipAdlari, which
            // SatiriYaz also indexes by the numeric value of GuzergahParcaTipi.
            var tipSutunu = new DataGridViewComboBoxColumn()
            {
                HeaderText = "Tip",
                FillWeight = 8,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton,
            };
            tipSutunu.Items.AddRange(TipAdlari);
            _tablo.Columns.Add(tipSutunu);
            _tablo.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Uzunluk", FillWeight = 9 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Yarıçap (Baş.)", FillWeight = 10 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Yarıçap (Bitiş)", FillWeight = 10 });
            var yonSutunu = new DataGridViewComboBoxColumn()
            {
                HeaderText = "Yön",
                FillWeight = 7,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton,
            };
            yonSutunu.Items.AddRange(new object[] { SagMetni, SolMetni });
            _tablo.Columns.Add(yonSutunu);
            string[] hesaplanan = { "Baş. Km", "Bitiş Km", "Baş. Y", "Baş. X", "Bitiş Y", "Bitiş X" };
            foreach (string baslik in hesaplanan)
                _tablo.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = baslik, ReadOnly = true, FillWeight = 10 });
            // Sorting is turned off for every column because SatiriYaz and KopukSirasi map a row
            // index straight to a part index. Read-only columns get a grey background, and all
            // non-combo columns are right-aligned.
            foreach (DataGridViewColumn sutun in _tablo.Columns)
            {
                sutun.SortMode = DataGridViewColumnSortMode.NotSortable;
                if (sutun.ReadOnly)
                    sutun.DefaultCellStyle.BackColor = Color.FromArgb(244, 244, 244);
                if (!(sutun is DataGridViewComboBoxColumn))
                    sutun.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            // A combo edit is committed as soon as its cell becomes dirty, so CellValueChanged
            // fires at once on a new choice instead of waiting for the cell to lose focus.
            _tablo.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (_tablo.IsCurrentCellDirty && _tablo.CurrentCell is DataGridViewComboBoxCell)
                    _tablo.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _tablo.CellValueChanged += Tablo_CellValueChanged;
            // Cell values that fail to format or parse do not raise an exception; the error is
            // swallowed here.
            _tablo.DataError += (s, e) => e.ThrowException = false;
            // The panel highlight follows both the row selection and the current cell.
            _tablo.SelectionChanged += (s, e) => VurguyuGuncelle();
            _tablo.CurrentCellChanged += (s, e) => VurguyuGuncelle();

            var tamam = new ToolStripButton("Kapat") { DisplayStyle = ToolStripItemDisplayStyle.Text, Alignment = ToolStripItemAlignment.Right, ToolTipText = "Değişiklikleri koruyarak kapatır" };
            var vazgec = new ToolStripButton("Vazgeç") { DisplayStyle = ToolStripItemDisplayStyle.Text, Alignment = ToolStripItemAlignment.Right, ToolTipText = "Güzergahı pencere açıldığındaki haline döndürür" };
            // Kapat closes and keeps every change made so far. Vazgeç sets _vazgecildi first, so
            // the flag is in place before the close handler runs.
            tamam.Click += (s, e) => Close();
            vazgec.Click += (s, e) => { _vazgecildi = true; Close(); };
            araclar.Items.Add(tamam);
            araclar.Items.Add(vazgec);

            var altPanel = new Panel() { Dock = DockStyle.Bottom, Height = 24 };
            altPanel.Controls.Add(_ozetLabel);
            altPanel.Controls.Add(_komutLabel);
            // The fill control is added first and the menu last. WinForms docks in reverse of this
            // order, so the menu and start panel stack at the top, the toolbar and status strip
            // sit at the bottom, and the grid takes the rest.
            Controls.Add(_tablo);
            Controls.Add(altPanel);
            Controls.Add(araclar);
            Controls.Add(baslangicPaneli);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // These subscriptions deliver the panel's clicks, end of point picking, handle drags,
            // overlay painting and mouse movement to this form.
            _panel.NoktaTiklandi += Panel_NoktaTiklandi;
            _panel.NoktaAlmaBitti += Panel_NoktaAlmaBitti;
            _panel.TutamacSuruklendi += Panel_TutamacSuruklendi;
            _panel.UstCizim += Panel_UstCizim;
            _panel.MouseMove += Panel_MouseMove;
            FormClosed += GuzergahEditoruForm_FormClosed;
            // Fills the grid and makes row 0 current, if there is any row.
            Doldur(0);
        }

        /// <summary>
        /// Uses three decimals and the invariant culture, so 1234.5 becomes "1234.500" with a dot
        /// on any locale.
        /// </summary>
        private static string Sayi(double deger)
        {
            return deger.ToString("0.000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An infinite radius is shown as INF and any other value through Sayi; for example, 250
        /// gives "250.000".
        /// </summary>
        private static string YaricapMetni(double yaricap)
        {
            return double.IsInfinity(yaricap) ? SonsuzMetni : Sayi(yaricap);
        }

        // Boş, "INF" ya da "∞" sonsuz sayılır; limitli yarıçap hâlâ pozitif olmak zorunda
        private static bool YaricapOku(string metin, bool sonsuzOlabilir, out double yaricap)
        {
            // Null text is treated as empty before trimming.
            metin = (metin ?? "").Trim();
            // Only when sonsuzOlabilir is true do empty text, INF in any letter case, or ∞ mean an
            // infinite radius. Otherwise these texts go on to number parsing.
            if (sonsuzOlabilir && (metin == "" || metin.Equals(SonsuzMetni, StringComparison.OrdinalIgnoreCase) || metin == "∞"))
            {
                yaricap = double.PositiveInfinity;
                return true;
            }
            // Parsed by NcnDosyasi.SayiOku and accepted only if above zero, so 0 and negative
            // values fail even when an infinite radius would be allowed.
            return NcnDosyasi.SayiOku(metin, out yaricap) && yaricap > 0;
        }

        /// <summary>
        /// Converts a math angle in radians to a grad bearing: subtract it from π/2, scale by
        /// 200/π, then wrap into 0–400. For example, 0 rad gives 100, π/2 gives 0, and π gives
        /// -100, which wraps to 300.
        /// </summary>
        private static double SemtGrad(double aciRadyan)
        {
            // C# % keeps the sign of the left operand, so a negative remainder is shifted up by
            // 400 on the next line.
            double semt = (Math.PI / 2 - aciRadyan) * 200.0 / Math.PI % 400.0;
            return semt < 0 ? semt + 400.0 : semt;
        }

        private static double AciRadyan(double semtGrad)
        {
            // Inverse of SemtGrad without wrapping: 100 grad gives 0 rad, and 300 grad gives -π
            // rad.
            return Math.PI / 2 - semtGrad * Math.PI / 200.0;
        }

        // Kopuk parçanın tablodaki satır indeksi (kopuk başlık satırından sonra)
        private int KopukSatiri(int kopukSirasi)
        {
            // Rows 0 to Count-1 hold route parts and row Count is the header. With 5 parts,
            // disconnected part 0 sits at row 6.
            return _guzergah.Parcalar.Count + 1 + kopukSirasi;
        }

        private void Doldur(int secilecekSatir)
        {
            // Recalculates first so every computed cell reflects the current route. It then clears
            // and rebuilds all rows, and refreshes the status and panel highlight last.
            _guzergah.Hesapla();
            _dolduruluyor = true;
            _adKutusu.Text = _guzergah.Ad;
            _kmKutusu.Text = Sayi(_guzergah.BaslangicKm);
            _yKutusu.Text = Sayi(_guzergah.BaslangicX);
            _xKutusu.Text = Sayi(_guzergah.BaslangicY);
            _semtKutusu.Text = SemtGrad(_guzergah.BaslangicAcisi).ToString("0.0000", CultureInfo.InvariantCulture);
            _tablo.Rows.Clear();
            for (int i = 0; i < _guzergah.Parcalar.Count; i++)
            {
                _tablo.Rows.Add();
                SatiriYaz(i);
            }
            // Tabloda, güzergahtaki parçalardan sonra ayrı bir başlık satırıyla kopuk parçalar yer alır
            if (_guzergah.KopukParcalar.Count > 0)
            {
                // The header row is read-only and stays red even when selected. It holds no part,
                // so KopukSirasi returns -1 for it.
                DataGridViewRow basliklar = _tablo.Rows[_tablo.Rows.Add()];
                basliklar.ReadOnly = true;
                basliklar.DefaultCellStyle.BackColor = basliklar.DefaultCellStyle.SelectionBackColor = Color.IndianRed;
                basliklar.DefaultCellStyle.ForeColor = basliklar.DefaultCellStyle.SelectionForeColor = Color.White;
                basliklar.Cells[SiraKolon].Value = "—";
                basliklar.Cells[BasKmKolon].Value = "KOPUK";
                basliklar.Cells[BitKmKolon].Value = "(km yok)";
                basliklar.Cells[BasYKolon].Value = "Açıklık:";
                // Shows the route's disconnection gap value next to the "Açıklık:" caption.
                basliklar.Cells[BasXKolon].Value = Sayi(_guzergah.KopuklukAcikligi);
                for (int i = 0; i < _guzergah.KopukParcalar.Count; i++)
                {
                    _tablo.Rows.Add();
                    SatiriYaz(KopukSatiri(i));
                }
            }
            if (_tablo.Rows.Count > 0)
            {
                // Clamps the requested row to the rows that exist: with 8 rows, 10 becomes 7 and
                // -1 becomes 0.
                int secilenSatir = Math.Max(0, Math.Min(secilecekSatir, _tablo.Rows.Count - 1));
                _tablo.ClearSelection();
                // Drops any earlier multi-row selection and puts the current cell on the length
                // column of the chosen row.
                _tablo.CurrentCell = _tablo.Rows[secilenSatir].Cells[UzunlukKolon];
            }
            _dolduruluyor = false;
            DurumuGuncelle();
            VurguyuGuncelle();
        }

        /// <summary>
        /// Expected grid row count. For example, 5 parts and 2 disconnected parts give 5 + 2 + 1 =
        /// 8; with no disconnected parts there is no header row, so the count equals the part
        /// count.
        /// </summary>
        private int TabloSatirSayisi { get { return _guzergah.Parcalar.Count + (_guzergah.KopukParcalar.Count > 0 ? _guzergah.KopukParcalar.Count + 1 : 0); } }
        // Tabloda kopuk parçalar başlıkla sona konuyor; satır indeksinden kopuk sırası (değilse -1)
        private int KopukSirasi(int satir)
        {
            // With 5 parts, row 6 gives 0, while row 5 (the header) and every route row give a
            // negative value and so -1. Rows past the last disconnected part also give -1.
            int kopukSirasi = satir - _guzergah.Parcalar.Count - 1;
            return kopukSirasi < 0 || kopukSirasi >= _guzergah.KopukParcalar.Count ? -1 : kopukSirasi;
        }

        private void SatiriYaz(int i)
        {
            // Picks the part from either list depending on KopukSirasi. i must not be the header
            // row, because there KopukSirasi is -1 and Parcalar[i] would be out of range.
            int kopukSirasi = KopukSirasi(i);
            GuzergahParcasi p = kopukSirasi >= 0 ? _guzergah.KopukParcalar[kopukSirasi] : _guzergah.Parcalar[i];
            DataGridViewRow satir = _tablo.Rows[i];
            bool dogru = p.Tip == GuzergahParcaTipi.Dogru;
            bool kurp = p.Tip == GuzergahParcaTipi.Kurp;
            // Route rows are numbered from 1, and disconnected rows as K1, K2 and so on.
            satir.Cells[SiraKolon].Value = kopukSirasi >= 0 ? "K" + (kopukSirasi + 1) : (i + 1).ToString();
            if (kopukSirasi >= 0)
                satir.DefaultCellStyle.BackColor = Color.FromArgb(255, 236, 236);
            // Indexes TipAdlari by the enum's numeric value, so both must list the types in the
            // same order.
            satir.Cells[TipKolon].Value = TipAdlari[(int)p.Tip];
            satir.Cells[UzunlukKolon].Value = Sayi(p.Uzunluk);
            // A straight has no radius, so its radius cells are blank and are made read-only
            // further down.
            satir.Cells[YaricapBasKolon].Value = dogru ? "" : YaricapMetni(p.YaricapBaslangic);
            // Kurpta yarıçap tek olduğu için başlangıç yarıçapı bitiş sütununa da yazılır
            satir.Cells[YaricapBitKolon].Value = dogru ? "" : YaricapMetni(kurp ? p.YaricapBaslangic : p.YaricapBitis);
            // Direction is null for a straight; for other types, any value other than Sol shows as
            // Sağ.
            satir.Cells[YonKolon].Value = dogru ? null : p.Yon == DonusYonu.Sol ? SolMetni : SagMetni;
            // Disconnected parts have no kilometre, so their km cells stay blank, but their
            // coordinates are still shown.
            satir.Cells[BasKmKolon].Value = kopukSirasi >= 0 ? "" : Sayi(p.BaslangicKm);
            satir.Cells[BitKmKolon].Value = kopukSirasi >= 0 ? "" : Sayi(p.BitisKm);
            satir.Cells[BasYKolon].Value = Sayi(p.BaslangicX);
            satir.Cells[BasXKolon].Value = Sayi(p.BaslangicY);
            satir.Cells[BitYKolon].Value = Sayi(p.BitisX);
            satir.Cells[BitXKolon].Value = Sayi(p.BitisY);
            // Read-only flags are set on every write, because the type combo can turn a row from a
            // straight into a curve and back. Straights lock both radii and the direction, and
            // curves lock only the end radius.
            satir.Cells[YaricapBasKolon].ReadOnly = dogru;
            satir.Cells[YaricapBitKolon].ReadOnly = dogru || kurp;
            satir.Cells[YonKolon].ReadOnly = dogru;
        }

        // Hesaplamadan sonra satır sayısı değiştiyse tablo baştan doldurulur, değişmediyse her satır yeniden yazılır
        private void DegerlerDegisti()
        {
            // Recalculation can change how many rows the lists need. If the row count differs, a
            // full Doldur runs and keeps the current row, or row 0 when there is no current cell.
            _guzergah.Hesapla();
            if (_tablo.Rows.Count != TabloSatirSayisi)
            {
                Doldur(_tablo.CurrentCell?.RowIndex ?? 0);
                return;
            }
            _dolduruluyor = true;
            for (int i = 0; i < _tablo.Rows.Count; i++)
                if (i < _guzergah.Parcalar.Count || KopukSirasi(i) >= 0) SatiriYaz(i);
            // Unlike Doldur, this path leaves the selection untouched and does not call
            // VurguyuGuncelle.
            _dolduruluyor = false;
            DurumuGuncelle();
        }

        private void DurumuGuncelle()
        {
            // The summary shows the part count, total length and km range. The note on
            // disconnected parts and their gap is added only when such parts exist.
            _ozetLabel.Text = _guzergah.Parcalar.Count + " parça   |   Uzunluk: " + Sayi(_guzergah.ToplamUzunluk) + " m   |   Km " + Sayi(_guzergah.BaslangicKm) + " - " + Sayi(_guzergah.BitisKm)
                + (_guzergah.KopukParcalar.Count > 0 ? "   |   " + _guzergah.KopukParcalar.Count + " kopuk parça (kilometresiz, açıklık " + Sayi(_guzergah.KopuklukAcikligi) + " m)" : "");
            _geriAlDugmesi.Enabled = _geriAlListesi.Count > 0;
            _yapistirDugmesi.Enabled = _pano.Count > 0;
            // Repaints the panel so its overlay drawing reflects the new route state.
            _panel.Invalidate();
        }
    }
}
