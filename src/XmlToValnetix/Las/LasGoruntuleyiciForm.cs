/*
 * A Windows Forms viewer for LAS point clouds. The constructor builds the menus, the status strip,
 * a left panel with file info and a class list, and the black drawing area, then wires mouse
 * events to view navigation and to the editing handlers. DosyayiYukle reads a file under a
 * memory-derived point limit. Only after a successful read does it replace the cloud, reset
 * selection, colours and class visibility, and refresh the list, info text and menus before
 * fitting the view. Long jobs are bracketed by IslemBasladi and IslemBitti, which toggle
 * _isleniyor so that MenuleriGuncelle disables commands, and they report progress through
 * IlerlemeBildir.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix.Las
{
    /// <summary>Nokta bulutunu (LAS) gösterir; güzergah varsa enkesit alınmasını sağlar.</summary>
    public partial class LasGoruntuleyiciForm : OlcekliForm
    {
        /// <summary>
        /// Runs the range callback over [0, sayi). It splits the work only for large counts, so the
        /// callback must tolerate concurrent calls on disjoint ranges. A count of zero still
        /// produces one call, aralik(0, 0).
        /// </summary>
        static void Paralel(int sayi, Action<int, int> aralik)
        {
            // Below 200,000 items the whole range is handled in a single call on the calling
            // thread.
            if (sayi < 200000)
            {
                aralik(0, sayi);
                return;
            }
            // Chunks hold at least 65,536 items, or sayi / (cores × 8) if that is larger. For
            // example, 10,000,000 points on 8 cores gives 10,000,000 / 64 = 156,250 per chunk,
            // about 64 ranges. Each tuple is a half-open [Item1, Item2) range.
            System.Threading.Tasks.Parallel.ForEach(
                Partitioner.Create(0, sayi, Math.Max(65536, sayi / (Environment.ProcessorCount * 8))),
                r => aralik(r.Item1, r.Item2));
        }

        readonly LasModelAyarlari _modelAyarlari = new LasModelAyarlari();
        readonly List<int> _seciliNoktalar = new List<int>();
        /// <summary>
        /// Indexed by the LAS class byte 0–255, where true means points of that class are drawn.
        /// Loading sets every entry to true, and the class list tick handler flips single entries.
        /// </summary>
        readonly bool[] _sinifGorunur = new bool[256];

        int _noktaBoyutu = 1;
        /// <summary>
        /// The initial azimuth of −π/4 and tilt of π/6 are −45° and 30°, the same view the
        /// "İzometrik Bakış" menu item requests with Bakis(-45, 30).
        /// </summary>
        double _olcek = 1, _azimut = -Math.PI / 4, _egim = Math.PI / 6;
        readonly List<float[]> _parcaDerinlikleri = new List<float[]>();
        readonly List<int[]> _parcaNoktalari = new List<int[]>();
        readonly CizimAlani _alan = new CizimAlani { Dock = DockStyle.Fill, BackColor = Color.Black };
        readonly TextBox _bilgiKutusu = new TextBox
        {
            Multiline = true, ReadOnly = true, Dock = DockStyle.Top,
            Height = 240, BorderStyle = BorderStyle.None,
            BackColor = SystemColors.Control, ScrollBars = ScrollBars.Vertical
        };
        readonly LejantliListe _sinifListesi = new LejantliListe { Dock = DockStyle.Fill };
        /// <summary>
        /// Spring makes this label absorb the spare strip width, which keeps the progress bar and
        /// coordinate system label at the right.
        /// </summary>
        readonly ToolStripStatusLabel _konumLabel = new ToolStripStatusLabel("Bir LAS dosyası açın (Dosya > Aç).")
        {
            Spring = true, TextAlign = ContentAlignment.MiddleLeft
        };
        readonly ToolStripProgressBar _ilerleme = new ToolStripProgressBar { Visible = false, Width = 160 };
        readonly List<ToolStripMenuItem> _renkMenuleri = new List<ToolStripMenuItem>();
        readonly List<ToolStripMenuItem> _boyutMenuleri = new List<ToolStripMenuItem>();

        readonly LasSiniflandirmaAyarlari _siniflandirmaAyarlari = new LasSiniflandirmaAyarlari();
        bool _raylariDaBul = true;
        readonly LasRayEksenAyarlari _rayEksenAyarlari = new LasRayEksenAyarlari();
        bool _rayEkseniDeYaz = true;
        readonly LasRayAyarlari _rayAyarlari = new LasRayAyarlari();
        readonly LasHalihazirAyarlari _halihazirAyarlari = new LasHalihazirAyarlari();
        readonly DatumParametreleri _datum = new DatumParametreleri();
        /// <summary>
        /// Acts as a clickable link. Its Click handler, wired in the constructor, opens the same
        /// coordinate system dialog as the File menu item.
        /// </summary>
        readonly ToolStripStatusLabel _sistemLabel = new ToolStripStatusLabel("")
        {
            IsLink = true,
            ToolTipText = "Koordinat sistemini tanımlamak ya da dönüştürmek için tıklayın"
        };
        readonly LasEnkesitAyarlari _enkesitAyarlari = new LasEnkesitAyarlari();

        bool _yalnizGorunenSiniflarda = true;
        int _sonIlerleme = -1;

        readonly List<LasHalihazirCizgisi> _cizgiler = new List<LasHalihazirCizgisi>();
        /// <summary>
        /// The layer list starts with a single layer "0" drawn in white, and _aktifTabaka initially
        /// names that layer.
        /// </summary>
        readonly List<LasTabaka> _tabakalar = new List<LasTabaka> { new LasTabaka { Ad = "0", Renk = Color.White } };
        string _aktifTabaka = "0";
        readonly HashSet<LasHalihazirCizgisi> _secili = new HashSet<LasHalihazirCizgisi>();
        readonly List<double[]> _yeniCizgi = new List<double[]>();
        bool _koseYakala = true, _bulutYakala = true;
        /// <summary>
        /// Undo and redo history of drawing states, kept as two stacks.
        /// </summary>
        readonly Stack<CizimDurumu> _geriAlYigini = new Stack<CizimDurumu>();
        readonly Stack<CizimDurumu> _ileriAlYigini = new Stack<CizimDurumu>();
        int _tutamacSirasi = -1;

        readonly LejantliListe _tabakaListesi = new LejantliListe { Dock = DockStyle.Fill, TikYalnizKutuda = true };
        readonly Label _seciliBilgi = new Label { Dock = DockStyle.Top, Height = 48, Padding = new Padding(0, 4, 0, 0) };
        readonly ComboBox _seciliTabaka = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        readonly CheckBox _seciliKapali = new CheckBox { Dock = DockStyle.Top, Text = "Kapalı", ThreeState = true, Height = 24 };
        readonly Dictionary<DuzenKomutu, ToolStripButton> _komutDugmeleri = new Dictionary<DuzenKomutu, ToolStripButton>();

        public LasGoruntuleyiciForm()
        {
            Text = "Nokta Bulutu (LAS)";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1200, 760);
            MinimumSize = new Size(760, 480);

            var menu = new MenuStrip();
            var dosya = new ToolStripMenuItem("Dosya");
            dosya.DropDownItems.Add("Aç (LAS)...", null, (s, e) => DosyaAc());
            _disaAktarMenusu = new ToolStripMenuItem("Görünen Noktaları Dışa Aktar (NCN)...", null, (s, e) => DisaAktar())
            { Enabled = false };
            dosya.DropDownItems.Add(_disaAktarMenusu);
            dosya.DropDownItems.Add(ModelMenusunuKur());
            _sistemMenusu = new ToolStripMenuItem("Koordinat Sistemi / Dönüşüm...", null,
                (s, e) => KoordinatSisteminiAyarla()) { Enabled = false };
            dosya.DropDownItems.Add(_sistemMenusu);

            var gorunum = new ToolStripMenuItem("Görünüm");
            // Each colouring item stores its Renklendirme value in Tag. MenuleriGuncelle reads it
            // back to set the check mark and to disable the RGB option for clouds without colour.
            void Renklendir(string metin, Renklendirme tur)
            {
                var m = new ToolStripMenuItem(metin, null, (s, e) => RenklendirmeyiSec(tur)) { Tag = tur };
                _renkMenuleri.Add(m);
                gorunum.DropDownItems.Add(m);
            }
            Renklendir("Kota Göre Renklendir", Renklendirme.Kot);
            Renklendir("Sınıfa Göre Renklendir", Renklendirme.Sinif);
            Renklendir("Yoğunluğa Göre Renklendir", Renklendirme.Yogunluk);
            Renklendir("Dosyadaki Renklerle (RGB)", Renklendirme.Renk);
            gorunum.DropDownItems.Add(new ToolStripSeparator());
            // Each lambda captures its own loop value, so every item sets its own size. The size
            // is also stored in Tag so MenuleriGuncelle can check the active one.
            foreach (int boyut in new[] { 1, 2, 3 })
            {
                var m = new ToolStripMenuItem("Nokta Boyutu: " + boyut, null,
                    (s, e) => { _noktaBoyutu = boyut; MenuleriGuncelle(); Yenile(); }) { Tag = boyut };
                _boyutMenuleri.Add(m);
                gorunum.DropDownItems.Add(m);
            }
            gorunum.DropDownItems.Add(new ToolStripSeparator());
            // Bakis takes azimuth and tilt in degrees. Per the item texts, (0, 90) looks straight
            // down, (0, 0) looks from the south and (90, 0) looks from the east.
            gorunum.DropDownItems.Add("İzometrik Bakış", null, (s, e) => Bakis(-45, 30));
            gorunum.DropDownItems.Add("Üstten Bakış (Plan)", null, (s, e) => Bakis(0, 90));
            gorunum.DropDownItems.Add("Önden Bakış (Güneyden)", null, (s, e) => Bakis(0, 0));
            gorunum.DropDownItems.Add("Yandan Bakış (Doğudan)", null, (s, e) => Bakis(90, 0));
            gorunum.DropDownItems.Add(new ToolStripSeparator());
            gorunum.DropDownItems.Add("Tümünü Göster", null, (s, e) => TumunuGoster());

            menu.Items.Add(dosya);
            menu.Items.Add(gorunum);

            // Sınıflandırma menüsü
            var sinifMenu = new ToolStripMenuItem("Sınıflandırma");
            _siniflandirMenusu = new ToolStripMenuItem("Otomatik Sınıflandır (Zemin, Bitki, Tel, Direk)...",
                null, (s, e) => OtomatikSiniflandir()) { Enabled = false };
            _geriAlMenusu = new ToolStripMenuItem("Dosyadaki Sınıflara Dön", null, (s, e) => DosyaSiniflarinaDon())
            { Enabled = false };
            _rayBulMenusu = new ToolStripMenuItem("Rayları Otomatik Bul (Ray sınıfı)...",
                null, (s, e) => RaylariBul()) { Enabled = false };
            _rayTemizleMenusu = new ToolStripMenuItem("Ray Sınıfını Temizle", null,
                (s, e) => RaySinifiniTemizle()) { Enabled = false };
            _sinifKaydetMenusu = new ToolStripMenuItem("Sınıflandırılmış Bulutu Kaydet (LAS)...", null,
                (s, e) => SiniflariKaydet()) { Enabled = false };
            _rayCizgileriMenusu = new ToolStripMenuItem("Ray Çizgileri: Eksenden ±75 cm 3B Çoklu Doğru (DXF)...", null,
                (s, e) => RayCizgileriniCikar()) { Enabled = false };

            sinifMenu.DropDownItems.AddRange(new ToolStripItem[]
            {
                _siniflandirMenusu, new ToolStripSeparator(),
                _rayBulMenusu, _rayTemizleMenusu,
                new ToolStripSeparator(),
                _rayCizgileriMenusu,
                new ToolStripSeparator(), _geriAlMenusu, _sinifKaydetMenusu
            });
            menu.Items.Add(sinifMenu);

            // Halihazır menüsü
            var hhMenu = new ToolStripMenuItem("Halihazır");
            _halihazirMenusu = new ToolStripMenuItem("Halihazır Çizgilerini Çıkar (Yol, Şev, Bina, Ray)...",
                null, (s, e) => HalihazirCikar()) { Enabled = false };
            _halihazirKaydetMenusu = new ToolStripMenuItem("Çizimi Kaydet (DXF)...", null,
                (s, e) => CizimiKaydet()) { Enabled = false };
            _halihazirTemizleMenusu = new ToolStripMenuItem("Çizimi Temizle", null,
                (s, e) => CizimiTemizle()) { Enabled = false };
            hhMenu.DropDownItems.AddRange(new ToolStripItem[]
            {
                _halihazirMenusu, _halihazirKaydetMenusu, _halihazirTemizleMenusu
            });
            menu.Items.Add(hhMenu);

            // Güzergah / Enkesit
            var guz = new ToolStripMenuItem("Güzergah");
            guz.DropDownItems.Add("XML'den Güzergah Yükle...", null, (s, e) => GuzergahSec());
            _enkesitMenusu = new ToolStripMenuItem("Enkesit Al (KSE)...", null, (s, e) => EnkesitAl())
            { Enabled = false };
            guz.DropDownItems.Add(_enkesitMenusu);
            menu.Items.Add(guz);

            // Sınıf listesi paneli (sol)
            var panel = new Panel { Dock = DockStyle.Left, Width = 280, Padding = new Padding(6) };
            var etiket = new Label
            {
                Text = "Sınıflar (tikli olanlar gösterilir)", Dock = DockStyle.Top, Height = 22,
                Font = new Font(Font, FontStyle.Bold)
            };
            panel.Controls.Add(_sinifListesi);
            panel.Controls.Add(etiket);
            panel.Controls.Add(_bilgiKutusu);

            var durum = new StatusStrip();
            durum.Items.Add(_konumLabel);
            durum.Items.Add(_ilerleme);
            durum.Items.Add(_sistemLabel);
            durum.ShowItemToolTips = true;
            _sistemLabel.Click += (s, e) => KoordinatSisteminiAyarla();

            // Places the edit menu directly after "Görünüm", so the top menu order is Dosya,
            // Görünüm, then the edit menu, then Sınıflandırma.
            menu.Items.Insert(menu.Items.IndexOf(gorunum) + 1, DuzenMenusunuKur());

            // WinForms docks controls in reverse order of addition. The menu, added last, takes
            // the top first, then the status strip the bottom, then the toolbar, the side panels,
            // and finally _alan fills whatever space remains. Changing this order changes the
            // layout.
            Controls.Add(_alan);
            Controls.Add(DuzenPaneliniKur());
            Controls.Add(panel);
            Controls.Add(DuzenCubugunuKur());
            Controls.Add(durum);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // Maps the ticked row back to its class byte, updates visibility and redraws.
            _sinifListesi.TikDegisti += satir =>
            {
                _sinifGorunur[((SinifSatiri)satir).Sinif] = satir.Tikli;
                Yenile();
            };

            _alan.Paint += Alan_Paint;
            // A size change invalidates the cached frame so the next paint rebuilds it at the new
            // size.
            _alan.Resize += (s, e) => _resimGecerli = false;
            // Gives the drawing area focus on hover so it receives MouseWheel events.
            _alan.MouseEnter += (s, e) => _alan.Focus();
            _alan.MouseWheel += Alan_MouseWheel;
            // Handlers run in priority order. Nothing happens without a cloud. A left click on the
            // north marker snaps to the plan view. A double click in select mode fits the whole
            // cloud. Otherwise the drag button and start point are recorded, and the editing
            // handler may consume the press.
            _alan.MouseDown += (s, e) =>
            {
                if (_bulut == null)
                    return;
                if (e.Button == MouseButtons.Left && KuzeyIsaretinde(e.Location))
                {
                    Bakis(0, 90); // üstten bakış
                    return;
                }
                if (e.Clicks >= 2 && _komut == DuzenKomutu.Sec)
                {
                    TumunuGoster();
                    return;
                }
                _surukDugme = e.Button;
                _surukSon = e.Location;
                if (DuzenFareBasildi(e))
                    return;
                // sol tık: o noktanın etrafında dönsün
                int n = e.Button == MouseButtons.Left ? PikseldekiNokta(e.X, e.Y, 3) : -1;
                if (n >= 0)
                {
                    _pivotX = _bulut.X[n]; _pivotY = _bulut.Y[n]; _pivotZ = _bulut.Z[n];
                    _kayX = e.X - _alan.Width / 2.0; _kayY = e.Y - _alan.Height / 2.0;
                }
            };
            _alan.MouseUp += (s, e) =>
            {
                // Any press that set a drag button counts here, even a click without movement. The
                // editing handler only gets the release while a cloud is loaded.
                bool suruklendi = _surukDugme != MouseButtons.None;
                _surukDugme = MouseButtons.None;
                if (suruklendi && _bulut != null)
                    DuzenFareBirakildi(e);
                // Ends the fast drawing mode used during interaction and requests a full-quality
                // redraw.
                if (_hizliCizim)
                {
                    _hizliCizim = false;
                    Yenile();
                }
            };
            _alan.MouseMove += Alan_MouseMove;

            MenuleriGuncelle();
            // Releases the cached frame bitmap when the form closes.
            FormClosed += (s, e) => _resim?.Dispose();
        }

        void DosyaAc()
        {
            using (var dialog = new OpenFileDialog
            {
                Title = "LAS Dosyası Seçin",
                Filter = "LAS nokta bulutu (*.las)|*.las|Tüm dosyalar (*.*)|*.*"
            })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                DosyayiYukle(dialog.FileName);
            }
        }

        /// <summary>LAS dosyasını açar (ayrıca dışarıdan, ör. başka bir arayüzden de çağrılabilir).</summary>
        public void DosyayiYukle(string dosyaYolu)
        {
            // The read below runs synchronously on the UI thread. Refresh forces the label and
            // progress bar to paint before the UI stops processing messages.
            Cursor = Cursors.WaitCursor;
            _ilerleme.Value = 0;
            _ilerleme.Visible = true;
            _konumLabel.Text = Path.GetFileName(dosyaYolu) + " okunuyor...";
            Refresh();
            LasBulutu bulut;
            try
            {
                int sonYuzde = -1;
                // Bellek sınırı
                _noktaSiniri = NoktaSiniriniHesapla();
                // The progress callback only acts when the integer percentage changes. It clamps
                // the value to 0–100 and repaints the status strip directly, because the busy UI
                // thread cannot paint it otherwise.
                bulut = LasBulutu.Oku(dosyaYolu, (int)_noktaSiniri, oran =>
                {
                    var y = (int)(oran * 100);
                    if (y == sonYuzde)
                        return;
                    sonYuzde = y;
                    _ilerleme.Value = Math.Max(0, Math.Min(100, y));
                    _ilerleme.GetCurrentParent()?.Refresh();
                });
            }
            catch (Exception ex)
            {
                // On failure the previously loaded cloud and all view state stay untouched, since
                // _bulut is only replaced after a successful read.
                MessageBox.Show("LAS dosyası okunamadı: " + ex.Message, "Nokta Bulutu",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                _konumLabel.Text = "";
                return;
            }
            finally
            {
                // Runs on both paths, including the early return from the catch, so the progress
                // bar never stays visible and the wait cursor never remains.
                _ilerleme.Visible = false;
                Cursor = Cursors.Default;
            }

            // From here the order matters. Class visibility must be reset before the list is
            // refilled from it, and the colouring mode must be chosen before MenuleriGuncelle
            // checks it. Colours are computed before TumunuGoster fits and draws the cloud.
            _bulut = bulut;
            _seciliNoktalar.Clear();
            _rayHatlari = null;
            // Allocates one colour entry per loaded point.
            _renkler = new int[bulut.Sayi];
            Text = "Nokta Bulutu (LAS) - " + Path.GetFileName(dosyaYolu);
            _disaAktarMenusu.Enabled = true;
            _sistemMenusu.Enabled = true;
            // The coordinate system is taken from the file's EPSG code. The source is marked
            // "dosyadan" only when a matching system is found.
            _sistem = KoordinatSistemi.Bul(bulut.Epsg);
            _sistemKaynagi = _sistem != null ? "dosyadan" : null;
            SistemEtiketiniGuncelle();
            _konumLabel.Text = Ipucu;
            // Defaults to the file's own RGB colours when present, and otherwise to elevation
            // colouring.
            _renklendirme = bulut.Rgb != null ? Renklendirme.Renk : Renklendirme.Kot;
            for (int i = 0; i < 256; i++)
                _sinifGorunur[i] = true;
            SinifListesiniDoldur();
            GuzergahCizgisiniHazirla();
            BilgiyiYaz();
            MenuleriGuncelle();
            RenkleriHesapla();
            TumunuGoster();
        }

        /// <summary>
        /// Lists only classes that have at least one point. Each row's tick mirrors _sinifGorunur.
        /// BeginUpdate and EndUpdate suppress repainting while the rows are rebuilt.
        /// </summary>
        void SinifListesiniDoldur()
        {
            _sinifListesi.BeginUpdate();
            _sinifListesi.Items.Clear();
            for (int c = 0; c < 256; c++)
            {
                if (_bulut.SinifSayilari[c] <= 0)
                    continue;
                _sinifListesi.Items.Add(new SinifSatiri { Sinif = c, Sayi = _bulut.SinifSayilari[c], Tikli = _sinifGorunur[c] });
            }
            _sinifListesi.EndUpdate();
        }

        /// <summary>
        /// Uses the invariant culture, so the decimal separator is always a dot. For example,
        /// 1234.5 with the default format gives "1234.500".
        /// </summary>
        static string Sayi(double deger, string bicim = "0.000")
            => deger.ToString(bicim, System.Globalization.CultureInfo.InvariantCulture);

        void BilgiyiYaz()
        {
            var bulut = _bulut;
            var satirlar = new List<string>();
            satirlar.Add("Dosya: " + Path.GetFileName(bulut.DosyaYolu));
            satirlar.Add("LAS sürümü: " + bulut.Surum + "   Nokta biçimi: " + bulut.NoktaBicimi);
            satirlar.Add("Üreten: " + (string.IsNullOrWhiteSpace(bulut.UretenYazilim) ? "-" : bulut.UretenYazilim));
            satirlar.Add("Toplam nokta: " + bulut.ToplamNokta.ToString("N0"));
            // An Adim greater than 1 means the file was thinned to every Adim-th point, for
            // example 3 for every third point.
            satirlar.Add("Yüklenen: " + bulut.Sayi.ToString("N0") + (bulut.Adim > 1 ? "  (her " + bulut.Adim + " noktadan biri)" : "  (tamamı)"));
            satirlar.Add("Bellek sınırı: " + _noktaSiniri.ToString("N0") + " nokta (boş bellek " + _bosBellekGb.ToString("0.0") + " GB"
                + (Environment.Is64BitProcess ? ")" : ", 32 bit)"));
            satirlar.Add("");
            // The cloud's X range is printed under the label "Y (sağa)" and its Y range under "X
            // (yukarı)", following those labels' right and up axes.
            satirlar.Add("Y (sağa):   " + Sayi(bulut.MinX) + " ... " + Sayi(bulut.MaxX));
            satirlar.Add("X (yukarı): " + Sayi(bulut.MinY) + " ... " + Sayi(bulut.MaxY));
            satirlar.Add("Z (kot):    " + Sayi(bulut.MinZ) + " ... " + Sayi(bulut.MaxZ));
            satirlar.Add("Boyut: " + Sayi(bulut.MaxX - bulut.MinX, "0.0") + " m x " + Sayi(bulut.MaxY - bulut.MinY, "0.0") + " m");
            satirlar.Add("Yoğunluk: " + bulut.MinYogunluk + " ... " + bulut.MaxYogunluk);
            satirlar.Add("Renk (RGB): " + (bulut.Rgb != null ? "var" : "yok"));
            if (_guzergah != null)
            {
                satirlar.Add("");
                satirlar.Add("Güzergah: " + _guzergah.Ad);
                // A NaN start chainage marks a route that does not cross the cloud's area.
                satirlar.Add(double.IsNaN(_gzBasKm)
                    ? "Nokta bulutu alanından geçmiyor!"
                    : "Buluttaki kısmı: " + GuzergahNesnesi.KmMetni(_gzBasKm, 3) + " - " + GuzergahNesnesi.KmMetni(_gzBitKm, 3));
            }
            _bilgiKutusu.Text = string.Join(Environment.NewLine, satirlar);
        }

        /// <summary>
        /// Enablement rules: RGB colouring needs a cloud with colour. Clearing the rail class and
        /// exporting rail lines need at least one point in the configured rail class. All cloud
        /// operations except the cross-section are disabled while a job runs, and the cross-section
        /// needs both a cloud and a route.
        /// </summary>
        void MenuleriGuncelle()
        {
            foreach (var menu in _renkMenuleri)
            {
                var tur = (Renklendirme)menu.Tag;
                menu.Checked = tur == _renklendirme;
                menu.Enabled = tur != Renklendirme.Renk || (_bulut != null && _bulut.Rgb != null);
            }
            foreach (var m in _boyutMenuleri)
                m.Checked = (int)m.Tag == _noktaBoyutu;
            _enkesitMenusu.Enabled = _bulut != null && _guzergah != null;
            _rayBulMenusu.Enabled = _bulut != null && !_isleniyor;
            _siniflandirMenusu.Enabled = _bulut != null && !_isleniyor;
            _geriAlMenusu.Enabled = _bulut != null && !_isleniyor;
            _rayTemizleMenusu.Enabled = _bulut != null && !_isleniyor
                && _bulut.SinifSayilari[_rayAyarlari.RaySinifi] > 0;
            _sinifKaydetMenusu.Enabled = _bulut != null && !_isleniyor;
            _rayCizgileriMenusu.Enabled = _bulut != null && !_isleniyor
                && _bulut.SinifSayilari[_rayAyarlari.RaySinifi] > 0;
            _halihazirMenusu.Enabled = _bulut != null && !_isleniyor;
            _modelMenusu.Enabled = _bulut != null && !_isleniyor;
            // Saving or clearing the drawing needs at least one line and no running job.
            _halihazirKaydetMenusu.Enabled = _halihazirTemizleMenusu.Enabled = _cizgiler.Count > 0 && !_isleniyor;
        }

        /// <summary>Uzun sürecek arka plan işlemi öncesi: arayüz kilitlenir, ilerleme çubuğu açılır.</summary>
        void IslemBasladi(string metin)
        {
            // The flag must be set before MenuleriGuncelle so the menus are disabled immediately.
            // Every call needs a matching IslemBitti, which clears the flag and re-enables them.
            _isleniyor = true;
            MenuleriGuncelle();
            _ilerleme.Value = 0;
            _ilerleme.Visible = true;
            _konumLabel.Text = metin;
            Cursor = Cursors.WaitCursor;
        }

        void IslemBitti()
        {
            _isleniyor = false;
            _ilerleme.Visible = false;
            Cursor = Cursors.Default;
            MenuleriGuncelle();
        }

        /// <summary>
        /// Can be called from worker threads. The value is posted to the UI thread with
        /// BeginInvoke, and it is skipped when the percentage is unchanged or the form has no
        /// handle yet. For example, 0.427 becomes 42, and 1.3 is clamped to 100.
        /// </summary>
        void IlerlemeBildir(double oran)
        {
            int yuzde = Math.Max(0, Math.Min(100, (int)(oran * 100)));
            if (yuzde == _sonIlerleme || !IsHandleCreated)
                return;
            _sonIlerleme = yuzde;
            BeginInvoke(new Action(() => _ilerleme.Value = yuzde));
        }

        /// <summary>
        /// Shows the rail search options and returns true only when the user confirms with "Bul".
        /// Settings are written back only on that confirmation, so cancelling leaves _rayAyarlari
        /// and the visible-class flag unchanged.
        /// </summary>
        bool RayAyarlariniSor()
        {
            var a = _rayAyarlari;
            var dlg = new OlcekliForm
            {
                Text = "Rayları Otomatik Bul",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false,
                ClientSize = new Size(430, 300)
            };
            // Running vertical position for the next row. Each Alan call advances it through the
            // ref parameter.
            var y = 12;
            dlg.Controls.Add(new Label
            {
                Text = "Raylar, yanlarından yüksekte duran dar ve uzun sırtlar (ray başı) olarak aranır ve "
                    + LasBulutu.SinifAdi(a.RaySinifi) + " sınıfına (" + a.RaySinifi + ") alınır. "
                    + "Diğer sınıflar korunur.",
                Location = new Point(12, y), Size = new Size(406, 40)
            });
            y += 40;
            // Wraps the form's Sayi dialog helper, which adds a labelled numeric field at row sy
            // and advances sy.
            SayiKutusu Alan(string metin, double deger, ref int sy) => (SayiKutusu)Sayi(dlg, metin, deger, ref sy);
            // Settings are stored in metres but edited in mm and cm. For example, a gauge of 1.435
            // m is shown as 1435 mm, and 1435 is divided by 1000 again on confirmation.
            var acikliK = Alan("Hat açıklığı (mm):", a.HatAcikligi * 1000, ref y);
            var yukseklikK = Alan("Ray yüksekliği, baştan aşağı (cm):", a.RayYuksekligi * 100, ref y);
            var yanK = Alan("Ray başının yanlardan en az yüksekliği (cm):", a.YanFarki * 100, ref y);
            var boyK = Alan("En kısa ray parçası (m):", a.EnAzBoy, ref y);
            var esK = new CheckBox
            {
                Text = "Yalnızca eşi olan raylar (hat açıklığı kadar ötede paralel ray)", Checked = a.EsAra,
                Location = new Point(12, y), AutoSize = true
            };
            y += 26;
            var gorunenK = new CheckBox
            {
                Text = "Yalnızca görünen (tikli) sınıflardaki noktalarda ara", Checked = _yalnizGorunenSiniflarda,
                Location = new Point(12, y), AutoSize = true
            };
            dlg.Controls.AddRange(new Control[] { esK, gorunenK });

            var tamam = new Button
            {
                Text = "Bul", Location = new Point(262, 262), Size = new Size(75, 26)
            };
            var iptal = new Button
            {
                Text = "İptal", Location = new Point(343, 262), Size = new Size(75, 26),
                DialogResult = DialogResult.Cancel
            };
            // Reads every field back into the settings before closing with OK. The unit divisions
            // reverse the multiplications used when the fields were filled.
            tamam.Click += (s, ev) =>
            {
                a.HatAcikligi = acikliK.Deger() / 1000;
                a.RayYuksekligi = yukseklikK.Deger() / 100;
                a.YanFarki = yanK.Deger() / 100;
                a.EnAzBoy = boyK.Deger();
                a.EsAra = esK.Checked;
                _yalnizGorunenSiniflarda = gorunenK.Checked;
                dlg.DialogResult = DialogResult.OK;
            };
            dlg.Controls.AddRange(new Control[] { tamam, iptal });
            dlg.AcceptButton = tamam;
            dlg.CancelButton = iptal;
            // The dialog is disposed after ShowDialog returns, whichever button closed it.
            using (dlg)
                return dlg.ShowDialog(this) == DialogResult.OK;
        }
    }
}
