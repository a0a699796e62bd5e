/*
 * Computes dayalı (closed between known points) and open traverses in a Windows Forms dialog, from
 * raw circle readings to corrected coordinates. Data moves one way: SilsileHesapla pairs the raw
 * silsile readings into angles and means them, and SilsileKarneyeYaz writes them as karne rows.
 * KarneHesapla reduces the karne to setups and averaged legs, HesabaAktar lays these out in the
 * _hesap grid, and PoligonHesapla carries bearings and coordinates, distributes misclosures,
 * checks limits, fills the Koordinatlar grid and runs the Kontrol analysis. Grid event handlers
 * start these recalculations. The shared _guncelleniyor flag (and _silsileGuncelleniyor for the
 * silsile grids) is set around every programmatic fill so that writing cells does not start them
 * again. The whole state is written to a tab-separated .pol text, which also serves as the
 * snapshot for detecting unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    // Dayalı ve açık poligon hesabı: karneye girilen ölçülerden kırılma açıları ve ortalama kenarlar
    // hesaplanır, koordinatlar taşınır, kapanmalar dağıtılır ve Madde 27 tecvizleriyle denetlenir.
    [DesignerCategory("Code")]
    public class PoligonHesabiForm : OlcekliForm
    {
        // Karne sütunları
        private const int KDurulan = 0, KBakilan = 1, KDurum1 = 2, KDurum2 = 3,
                          KMesafe1 = 4, KMesafe2 = 5, KOrtalama = 6, KIndirgenmis = 7,
                          KKirilma = 8, KKenar = 9;
        // Hesap sütunları (her nokta bir satır, aralarında bir bilgi satırı)
        private const int HNokta = 0, HAci = 1, HSemt = 2, HKenar = 3,
                          HDy = 4, HDx = 5, HY = 6, HX = 7, HNokta2 = 8;
        // Koordinat sütunları
        private const int CNo = 0, CY = 1, CX = 2, CDurum = 3;

        /// <summary>
        /// Values stored in the Durum column of _koordinatlar. KoordinatBul skips rows whose Durum
        /// equals Hesaplanan, and KoordinatlariAktar may rewrite or remove them; any other value,
        /// including an empty cell, makes the row a known point.
        /// </summary>
        private const string Gercek = "Gerçek", Hesaplanan = "Hesaplanan";
        /// <summary>
        /// Cell backgrounds in _hesap: RenkHesap for read-only computed cells, RenkBilinen for the
        /// Y/X cells of known points, and RenkToplam for the totals rows that are appended after
        /// the 2n−1 point and info rows.
        /// </summary>
        private static readonly Color RenkHesap = Color.FromArgb(238, 244, 250);
        private static readonly Color RenkBilinen = Color.FromArgb(198, 239, 206);
        private static readonly Color RenkToplam = Color.FromArgb(255, 242, 204);
        /// <summary>
        /// Colour override that CizimeAktar gives to point objects from known (non-Hesaplanan)
        /// rows; computed rows get a null override instead.
        /// </summary>
        private static readonly Color SabitNoktaRengi = Color.Red;

        /// <summary>
        /// Drawing panel that supplies point objects for Ekrandan Al and receives exported points;
        /// the constructor subscribes to its click and end events and FormClosed unsubscribes them.
        /// </summary>
        private readonly CizimPaneli _panel;
        private string _dosyaYolu;
        /// <summary>
        /// Set while code fills grids or text boxes, so that the CellValueChanged, RowsAdded and
        /// TextChanged handlers return at once instead of recalculating for every cell written;
        /// each writer clears or restores it in a finally block.
        /// </summary>
        private bool _guncelleniyor;
        /// <summary>
        /// Becomes true after a successful HesabaAktar or when a linked .pol file is loaded. From
        /// then on every karne edit re-runs HesabaAktar(false), which rebuilds the _hesap grid from
        /// the karne and so replaces values typed there by hand.
        /// </summary>
        private bool _hesabaBagli;
        /// <summary>
        /// True between EkrandanAlBaslat and the panel's end event; Panel_NoktaTiklandi ignores
        /// clicks while it is false.
        /// </summary>
        private bool _ekrandanAliniyor;
        private Font _kalinYazi, _kucukYazi;
        /// <summary>
        /// Number of points laid out by HesapTablosunuKur. The grid then holds 2n−1 rows: point s
        /// at row 2s and the info row of the leg s→s+1 at row 2s+1, so n = 6 uses rows 0–10,
        /// followed by any totals rows.
        /// </summary>
        private int _hesapNoktaSayisi;
        // Karneden üretilen istasyonlar: durulan, geri ve ileri noktalar ile kırılma açısı
        private List<Istasyon> _istasyonlar = new List<Istasyon>();
        /// <summary>
        /// Average distance per leg, keyed by KenarAnahtari so that readings taken from either end
        /// of a leg land in the same entry; KarneHesapla rebuilds it on every run.
        /// </summary>
        private readonly Dictionary<string, double> _kenarlar = new Dictionary<string, double>();
        // Kaydedilmiş son hâl (kaydedilmemiş değişiklikleri sormak için)
        private string _kayitliMetin;

        /// <summary>
        /// One setup from the karne. Geri is the target of the group's first row and Ileri the
        /// first other target. KirilmaAcisi is the mean reduced forward direction, or null when no
        /// forward reading could be reduced.
        /// </summary>
        private class Istasyon
        {
            public string Durulan, Geri, Ileri;
            public double? KirilmaAcisi;
        }

        // =====================================================================
        // Silsile (ham ölçülerden açı hesabı)
        // =====================================================================
        private const int SDn = 0, SBn = 1, SDurum = 2, STarih = 3,
                          SYatay = 4, SDusey = 5, SEgik = 6, SYatayMesafe = 7;
        /// <summary>
        /// Column indexes of _silsileAcilar; AKullan is the checkbox column that the change handler
        /// reads.
        /// </summary>
        private const int ADurulan = 0, ASira = 1, ADurum = 2, AGeri = 3, AGeriDog = 4,
                          AIleri = 5, AIleriDog = 6, AAci = 7, AFark = 8, AKullan = 9;

        /// <summary>
        /// One usable raw reading from _silsileHam. Ikinci is true for face II, Yatay is the
        /// horizontal circle reading in grads, and Mesafe is the horizontal distance; Mesafe is
        /// null when neither a horizontal distance nor a slope distance with a vertical angle was
        /// given.
        /// </summary>
        private sealed class SilsileOkuma
        {
            public string Dn, Bn;
            public bool Ikinci;
            public double Yatay;
            public double? Mesafe;
        }

        /// <summary>
        /// One angle formed from a back reading and a forward reading on the same face. Sira
        /// numbers a station's angles from 1 in the order they are formed, across both faces.
        /// Kullan is false when the angle's key is in _silsileHaric.
        /// </summary>
        private sealed class SilsileAcisi
        {
            public string Dn;
            public int Sira;
            public bool Ikinci;
            public double GeriDog, IleriDog, Aci;
            public bool Kullan;
            /// <summary>
            /// Exclusion key: station name and Sira joined by the \x01 character, which
            /// SilsileMetniniYaz splits apart again. Exclusions therefore follow the sequence
            /// number, so reordering the raw readings moves an exclusion to whichever angle then
            /// takes that number.
            /// </summary>
            public string Anahtar { get { return Dn + "\x01" + Sira; } }
        }

        /// <summary>
        /// Per-station result of SilsileHesapla: the chosen back and forward targets, every formed
        /// angle, the mean (KesinAci) and its mean error in cc, the per-face mean distances to each
        /// target, and Uyari text when no angle could be derived.
        /// </summary>
        private sealed class SilsileIstasyonu
        {
            public string Dn, Geri, Ileri, Uyari;
            public double? KesinAci, OrtalamaHataCc;
            public double? GeriMesafe1, GeriMesafe2, IleriMesafe1, IleriMesafe2;
            public readonly List<SilsileAcisi> Acilar = new List<SilsileAcisi>();
            /// <summary>
            /// Counts the angles still in the mean; the summary shows it against the total number
            /// of angles.
            /// </summary>
            public int KullanilanSayisi { get { return Acilar.Count(a => a.Kullan); } }
        }

        /// <summary>
        /// Guards the Kullan checkbox handler while SilsileTablolariniDoldur rewrites
        /// _silsileAcilar, so refilling the checkbox column does not toggle any exclusions.
        /// </summary>
        private bool _silsileGuncelleniyor;
        private readonly DataGridView _silsileHam = Tablo();
        private readonly DataGridView _silsileAcilar = Tablo();
        private readonly DataGridView _silsileOzet = Tablo();
        private readonly Label _silsileDurum = new Label
        {
            Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(6, 4, 0, 0),
            ForeColor = Color.DarkBlue
        };
        /// <summary>
        /// Keys (SilsileAcisi.Anahtar) of angles the user removed from the mean. The set survives
        /// recalculation and is saved in the [SILSILE_SECIM] section.
        /// </summary>
        private readonly HashSet<string> _silsileHaric = new HashSet<string>();
        // Geri noktası elle ileri, ileri noktası geri sayılsın isteyen istasyonlar
        private readonly HashSet<string> _silsileTers = new HashSet<string>();
        /// <summary>
        /// Result of the last SilsileHesapla. The rows of _silsileAcilar and _silsileOzet carry
        /// these objects in their Tag, and the selection commands read them back from there.
        /// </summary>
        private List<SilsileIstasyonu> _silsileIstasyonlari = new List<SilsileIstasyonu>();

        /// <summary>
        /// Builds the five tabs, wires grid events to the recalculation chain and records the empty
        /// state as the saved snapshot; the panel is kept for point picking and for exporting
        /// points.
        /// </summary>
        public PoligonHesabiForm(CizimPaneli panel)
        {
            _panel = panel;
            Text = "Poligon Hesabı";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1150, 560);
            MinimumSize = new Size(800, 400);
            ShowInTaskbar = false;
            // Fonts derived from the form font: _kalinYazi marks known points, totals and
            // highlighted results, and _kucukYazi, one point smaller, is used for the correction
            // cells in _hesap.
            _kalinYazi = new Font(Font, FontStyle.Bold);
            _kucukYazi = new Font(Font.FontFamily, Font.Size - 1.0f);

            // --- Karne sekmesi ---
            KolonEkle(_karne, "Durulan Nokta", false, 9);
            KolonEkle(_karne, "Bakılan Nokta", false, 9);
            KolonEkle(_karne, "I. Durum (g)", false, 10);
            KolonEkle(_karne, "II. Durum (g)", false, 10);
            KolonEkle(_karne, "Yatay Mesafe I. Durum (m)", false, 10);
            KolonEkle(_karne, "Yatay Mesafe II. Durum (m)", false, 10);
            KolonEkle(_karne, "Ortalama Doğrultu (g)", true, 11);
            KolonEkle(_karne, "İndirgenmiş Doğrultu (g)", true, 11);
            KolonEkle(_karne, "Kırılma Açısı (g)", true, 10);
            KolonEkle(_karne, "Ortalama Kenar (m)", true, 10);
            var tabKarne = new TabPage("Karne");
            var araKarne = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            // Passing true shows validation errors in a message box and switches to the Hesap tab
            // on success. The automatic re-runs pass false and report errors in _hesapOzet
            // instead.
            araKarne.Items.Add(new ToolStripButton("Hesaba Aktar", null, (s, e) => HesabaAktar(true))
            {
                ToolTipText = "Kırılma açılarını ve kenarları hesap sayfasına aktarır; sonraki değişiklikler kendiliğinden yansır"
            });
            araKarne.Items.Add(new ToolStripSeparator());
            araKarne.Items.Add(new ToolStripButton("Yapıştır (Ctrl+V)", null, (s, e) => Yapistir(_karne))
            {
                ToolTipText = "Excel'den kopyalanan hücreleri seçili hücreden başlayarak yapıştırır"
            });
            araKarne.Items.Add(new ToolStripButton("Satır Sil", null, (s, e) => SatirlariSil(_karne)));
            araKarne.Items.Add(new ToolStripButton("Temizle", null, (s, e) => { _karne.Rows.Clear(); KarneHesapla(); }));
            araKarne.Items.Add(new ToolStripSeparator());
            araKarne.Items.Add(new ToolStripLabel("Durulan nokta yalnızca ilk satıra yazılabilir; her durulan noktada ilk bakılan nokta geri, ikincisi ileri sayılır. Aynı istasyonda tekrar eden satırlar ayrı silsiledir.")
            {
                ForeColor = SystemColors.GrayText
            });
            // The Fill grid is added before the bottom label and the top tool strip, so that under
            // WinForms docking order it takes only the space those docked bars leave.
            tabKarne.Controls.Add(_karne);
            tabKarne.Controls.Add(_karneDurum);
            tabKarne.Controls.Add(araKarne);

            // --- Hesap sekmesi ---
            KolonEkle(_hesap, "Nokta No", false, 8);
            KolonEkle(_hesap, "Poligon Açısı β (g)", false, 10);
            KolonEkle(_hesap, "Semt α (g)", false, 10);
            KolonEkle(_hesap, "Kenar S (m)", false, 9);
            KolonEkle(_hesap, "S·Sinα  Δy (m)", false, 10);
            KolonEkle(_hesap, "S·Cosα  Δx (m)", false, 10);
            KolonEkle(_hesap, "Y (m)", false, 12);
            KolonEkle(_hesap, "X (m)", false, 12);
            KolonEkle(_hesap, "Nokta No", false, 8);
            // Rows of _hesap are created only by HesapTablosunuKur and the totals writers;
            // Yapistir also refuses to add rows to this grid.
            _hesap.AllowUserToAddRows = false;
            _hesap.AllowUserToDeleteRows = false;
            _hesap.RowHeadersVisible = false;
            _hesap.EnableHeadersVisualStyles = false;
            _hesap.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(221, 235, 247);
            _hesap.ColumnHeadersDefaultCellStyle.Font = _kalinYazi;
            _hesap.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _hesap.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;
            _hesap.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _hesap.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            _hesap.Columns[HNokta].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _hesap.Columns[HNokta2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            var ust = new Panel { Dock = DockStyle.Top, Height = 34, BackColor = Color.White };
            var sagUst = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 340, Padding = new Padding(0, 5, 6, 0), WrapContents = false };
            sagUst.Controls.Add(new Label { Text = "Tür:", AutoSize = true, Margin = new Padding(0, 4, 4, 0) });
            sagUst.Controls.Add(_poligonTuru);
            sagUst.Controls.Add(new Label { Text = "Tarih:", AutoSize = true, Margin = new Padding(10, 4, 4, 0) });
            sagUst.Controls.Add(_tarih);
            var solUst = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 430, Padding = new Padding(6, 5, 0, 0), WrapContents = false };
            solUst.Controls.Add(new Label { Text = "Hesaplanan Ölçek:", AutoSize = true, Margin = new Padding(0, 4, 4, 0) });
            solUst.Controls.Add(_hesaplananOlcek);
            solUst.Controls.Add(new Label { Text = "Girilen Ölçek:", AutoSize = true, Margin = new Padding(10, 4, 4, 0) });
            solUst.Controls.Add(_girilenOlcek);
            _baslikYazi.Font = new Font(Font.FontFamily, 13, FontStyle.Bold);
            ust.Controls.Add(_baslikYazi);
            _poligonTuru.Items.AddRange(new object[] { "Dayalı poligon", "Açık poligon" });
            _poligonTuru.SelectedIndex = 0;
            // Changing the type rebuilds the layout, because the set of known points and the range
            // of editable edges differ between dayalı and open traverses.
            _poligonTuru.SelectedIndexChanged += (s, e) => PoligonTuruDegisti();
            ust.Controls.Add(sagUst);
            ust.Controls.Add(solUst);
            new ToolTip().SetToolTip(_girilenOlcek,
                "Hesaptaki bütün kenarlar bu ölçekle çarpılır (varsayılan 1). " +
                "Hesaplanan ölçeği kopyalayıp buraya yapıştırabilirsiniz.");
            // Any change to the entered scale recalculates, unless code is writing the box.
            // PoligonHesapla shows an unparsable or non-positive value in pink and uses 1 in its
            // place.
            _girilenOlcek.TextChanged += (s, e) => { if (!_guncelleniyor) PoligonHesapla(); };
            var tabHesap = new TabPage("Hesap");
            var araHesap = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            araHesap.Items.Add(new ToolStripButton("Yeni", null, (s, e) => YeniHesap())
            {
                ToolTipText = "Bütün tabloları boşaltıp yeni bir poligon hesabı başlatır (kaydedilmemiş değişiklik varsa sorar)"
            });
            araHesap.Items.Add(new ToolStripButton("Aç...", null, (s, e) => DosyaAc())
            {
                ToolTipText = "Kaydedilmiş poligon hesabını (.pol) bütün sayfalarıyla açar"
            });
            araHesap.Items.Add(new ToolStripButton("Kaydet...", null, (s, e) => DosyaKaydet())
            {
                ToolTipText = "Karne, koordinatlar ve hesabın tamamını .pol dosyasına kaydeder"
            });
            araHesap.Items.Add(new ToolStripSeparator());
            araHesap.Items.Add(new ToolStripButton("Hesapla", null, (s, e) => PoligonHesapla()));
            araHesap.Items.Add(new ToolStripButton("Tabloyu Kopyala", null, (s, e) => TabloyuKopyala(_hesap))
            {
                ToolTipText = "Hesap tablosunu Excel'e yapıştırmak için panoya kopyalar"
            });
            araHesap.Items.Add(new ToolStripSeparator());
            araHesap.Items.Add(new ToolStripLabel("Bilinen noktalar (yeşil): dayalıda ilk iki ve son iki, açıkta ilk iki nokta. β ve kenarlar beyaz hücrelerde düzeltilebilir; kenar iki noktanın arasındaki satırdadır.")
            {
                ForeColor = SystemColors.GrayText
            });
            // Tecviz/uygunluk tablosu (alt bölüm); açık poligonda gizlenir
            foreach (string baslik in new[] { "Kontrol (BÖHHBÜY Madde 27)", "Hesaplanan Hata", "Tecviz (Sınır)", "Sonuç" })
                _tecvizTablosu.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = baslik, SortMode = DataGridViewColumnSortMode.NotSortable });
            _tecvizTablosu.Columns[0].FillWeight = 160;
            // The limits grid is read-only. Its selection colours are set equal to the normal cell
            // colours, so a selected row does not hide the green or red result text.
            _tecvizTablosu.DefaultCellStyle.SelectionBackColor = _tecvizTablosu.DefaultCellStyle.BackColor.IsEmpty
                ? SystemColors.Window : _tecvizTablosu.DefaultCellStyle.BackColor;
            _tecvizTablosu.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
            tabHesap.Controls.Add(_hesap);
            tabHesap.Controls.Add(_hesapOzet);
            tabHesap.Controls.Add(_tecvizTablosu);
            tabHesap.Controls.Add(ust);
            tabHesap.Controls.Add(araHesap);

            // --- Koordinatlar sekmesi ---
            KolonEkle(_koordinatlar, "Nokta No", false, 10);
            KolonEkle(_koordinatlar, "Y (sağa) (m)", false, 12);
            KolonEkle(_koordinatlar, "X (yukarı) (m)", false, 12);
            KolonEkle(_koordinatlar, "Durum", true, 8);
            var tabKoordinat = new TabPage("Koordinatlar");
            var araKoor = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            araKoor.Items.Add(new ToolStripButton("Kaydet (NCN)...", null, (s, e) => NcnKaydet())
            {
                ToolTipText = "Koordinatları NCN dosyasına kaydeder (Z = 0)"
            });
            araKoor.Items.Add(new ToolStripSeparator());
            araKoor.Items.Add(new ToolStripButton("Ekrandan Al", null, (s, e) => EkrandanAlBaslat())
            {
                ToolTipText = "Çizimdeki noktaları tıklayarak gerçek koordinat olarak alır"
            });
            araKoor.Items.Add(new ToolStripButton("Yapıştır (Ctrl+V)", null, (s, e) => Yapistir(_koordinatlar)));
            araKoor.Items.Add(new ToolStripButton("Satır Sil", null, (s, e) => SatirlariSil(_koordinatlar)));
            araKoor.Items.Add(new ToolStripSeparator());
            araKoor.Items.Add(new ToolStripButton("Noktaları Çizime Aktar", null, (s, e) => CizimeAktar())
            {
                ToolTipText = "Bütün noktaları çizime aktarır; sabit (bilinen) noktalar kırmızı gösterilir"
            });
            araKoor.Items.Add(new ToolStripButton("Tabloyu Kopyala", null, (s, e) => TabloyuKopyala(_koordinatlar)));
            tabKoordinat.Controls.Add(_koordinatlar);
            tabKoordinat.Controls.Add(_koordinatDurum);
            tabKoordinat.Controls.Add(araKoor);
            _koordinatDurum.Text = "Gerçek (bilinen) koordinatlar kalın, hesaplananlar normal yazılır. " +
                "Elle girilen ya da ekrandan alınan noktalar gerçek sayılır.";

            // Tab order matters: Hesap is index 0, which YeniHesap, PolYukle and HesabaAktar
            // select with SelectedIndex = 0.
            _sekmeler.TabPages.Add(tabHesap);
            _sekmeler.TabPages.Add(SilsileSayfasiniOlustur());
            _sekmeler.TabPages.Add(tabKarne);
            _sekmeler.TabPages.Add(tabKoordinat);

            // --- Kontrol sekmesi ---
            KolonEkle(_kontrol, "Nokta No", true, 9);
            KolonEkle(_kontrol, "dY (m)", true, 7);
            KolonEkle(_kontrol, "dX (m)", true, 7);
            KolonEkle(_kontrol, "dS (m)", true, 7);
            KolonEkle(_kontrol, "Tahmini Açı (g)", true, 9);
            KolonEkle(_kontrol, "Ölçülen Açı (g)", true, 9);
            KolonEkle(_kontrol, "Açı Hatası (cc)", true, 7);
            KolonEkle(_kontrol, "Düzeltilirse Enine fq (m)", true, 8);
            KolonEkle(_kontrol, "Düzeltilirse Boyuna fl (m)", true, 8);
            KolonEkle(_kontrol, "Düzeltilirse fs (m)", true, 8);
            KolonEkle(_kontrol, "Y Baştan (m)", true, 11);
            KolonEkle(_kontrol, "X Baştan (m)", true, 11);
            KolonEkle(_kontrol, "Y Sondan (m)", true, 11);
            KolonEkle(_kontrol, "X Sondan (m)", true, 11);
            _kontrol.AllowUserToAddRows = false;
            _kontrol.AllowUserToDeleteRows = false;
            _kontrol.ReadOnly = true;
            _kontrol.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            _kontrol.Columns[0].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            var araKontrol = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            araKontrol.Items.Add(new ToolStripButton("Tabloyu Kopyala", null, (s, e) => TabloyuKopyala(_kontrol)));
            araKontrol.Items.Add(new ToolStripSeparator());
            araKontrol.Items.Add(new ToolStripLabel("Her hesaplanan nokta, ölçülen açı ve kenarlarla (düzeltmesiz) baştaki iki noktadan ileriye ve sondaki iki noktadan geriye açık poligon olarak hesaplanır.")
            {
                ForeColor = SystemColors.GrayText
            });
            _kontrolSayfa.Controls.Add(_kontrol);
            _kontrolSayfa.Controls.Add(_kontrolDurum);
            _kontrolSayfa.Controls.Add(araKontrol);
            _sekmeler.TabPages.Add(_kontrolSayfa);
            // Kontrol hesaplanmadan sekmeye geçilmez
            _sekmeler.Selecting += (s, e) =>
            {
                // Only KontrolHesapla enables _kontrolSayfa, after a complete dayalı calculation,
                // and KontrolTemizle disables it again; the tab therefore stays unreachable for
                // open traverses and for incomplete input.
                if (e.TabPage == _kontrolSayfa && !_kontrolSayfa.Enabled)
                {
                    e.Cancel = true;
                    MessageBox.Show(this, "Kontrol, dayalı poligon hesabı yapıldıktan sonra açılır.",
                        "Kontrol", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };
            // Starts with the Kontrol tab disabled and its hint text shown.
            KontrolTemizle();

            Controls.Add(_sekmeler);

            // Tablolara yapıştır, sil ve otomatik hesap
            foreach (var tablo in new[] { _karne, _hesap, _koordinatlar, _silsileHam })
            {
                // Ctrl+V pastes the clipboard at the current cell. Delete outside edit mode clears
                // only the editable selected cells, and each cleared cell raises CellValueChanged,
                // which drives that grid's recalculation.
                tablo.KeyDown += (s, e) =>
                {
                    if (e.Control && e.KeyCode == Keys.V)
                    {
                        Yapistir(tablo);
                        e.Handled = true;
                    }
                    else if (e.KeyCode == Keys.Delete && !tablo.IsCurrentCellInEditMode)
                    {
                        foreach (DataGridViewCell cell in tablo.SelectedCells)
                            if (!cell.ReadOnly)
                                cell.Value = null;
                        e.Handled = true;
                    }
                };
                // Suppresses the grid's default error dialog for values that cannot be formatted
                // or parsed; bad numbers are rejected later, when Sayi returns null.
                tablo.DataError += (s, e) => e.ThrowException = false;
            }
            // Karne edits recompute the karne columns and, once the karne is linked, transfer it
            // to the Hesap grid again.
            _karne.CellValueChanged += (s, e) => { if (!_guncelleniyor) KarneDegisti(); };
            _karne.RowsRemoved += (s, e) => { if (!_guncelleniyor) KarneDegisti(); };
            // Hand edits of β, edges or point names recompute the traverse at once.
            _hesap.CellValueChanged += (s, e) => { if (!_guncelleniyor) PoligonHesapla(); };
            // Rows the user adds with a point number but no Durum are marked as known. Rows added
            // by KoordinatlariAktar or by loading arrive while _guncelleniyor is set, so they are
            // left alone.
            _koordinatlar.RowsAdded += (s, e) =>
            {
                if (_guncelleniyor)
                    return;
                for (int i = e.RowIndex; i < e.RowIndex + e.RowCount && i < _koordinatlar.Rows.Count; i++)
                {
                    var satir = _koordinatlar.Rows[i];
                    if (!satir.IsNewRow && Metin(satir, CNo).Length > 0 && Metin(satir, CDurum).Length == 0)
                        GercekYap(satir);
                }
            };
            // Editing Y, X or the number of any row, including a previously computed one, promotes
            // it to a known point, so KoordinatlariAktar no longer overwrites it. Editing the
            // Durum cell itself keeps the user's choice.
            _koordinatlar.CellValueChanged += (s, e) =>
            {
                if (_guncelleniyor || e.RowIndex < 0)
                    return;
                // Elle değiştirilen noktalar gerçek (bilinen) sayılır
                if (e.ColumnIndex != CDurum)
                    GercekYap(_koordinatlar.Rows[e.RowIndex]);
                PoligonHesapla();
            };
            _panel.NoktaTiklandi += Panel_NoktaTiklandi;
            _panel.NoktaAlmaBitti += Panel_NoktaAlmaBitti;
            // Detaches from the panel so a closed form no longer receives clicks, and returns the
            // panel to the selection tool if point picking was still active.
            FormClosed += (s, e) =>
            {
                _panel.NoktaTiklandi -= Panel_NoktaTiklandi;
                _panel.NoktaAlmaBitti -= Panel_NoktaAlmaBitti;
                if (_ekrandanAliniyor && _panel.AktifArac == CizimAraci.NoktaAl)
                    _panel.AktifArac = CizimAraci.Sec;
            };

            // Fills the karne status line, then stores the empty form's .pol text so that
            // YeniHesap sees no unsaved changes before anything is typed.
            KarneHesapla();
            _hesapOzet.Text = "Karne sayfasında ölçüleri girin (ya da Excel'den yapıştırın) ve Hesaba Aktar'a basın. Bilinen 4 noktanın koordinatlarını Koordinatlar sayfasına girin.";
            _kayitliMetin = PolMetni();
        }

        // Ortak tablo görünümü
        private static DataGridView Tablo()
        {
            // Shared grid setup: cell selection (so Ctrl+V and Delete act on cell ranges),
            // fill-width columns and clipboard copy without header text.
            return new DataGridView
            {
                Dock = DockStyle.Fill, AllowUserToResizeRows = false, RowHeadersWidth = 30,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText
            };
        }

        private readonly TabControl _sekmeler = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// _karne holds raw directions and distances, _hesap the traverse layout, _koordinatlar
        /// every coordinate with its Durum, and _kontrol the read-only check results.
        /// </summary>
        private readonly DataGridView _karne = Tablo(), _hesap = Tablo(), _koordinatlar = Tablo(), _kontrol = Tablo();
        private readonly TabPage _kontrolSayfa = new TabPage("Kontrol");
        private readonly Label _kontrolDurum = new Label
        {
            Dock = DockStyle.Bottom, Height = 76, Padding = new Padding(6, 4, 0, 0),
            ForeColor = Color.DarkBlue
        };
        private readonly Label _hesapOzet = new Label
        {
            Dock = DockStyle.Bottom, Height = 64, Padding = new Padding(6),
            BackColor = Color.FromArgb(245, 245, 235)
        };
        private readonly DataGridView _tecvizTablosu = new DataGridView
        {
            Dock = DockStyle.Bottom, Height = 140, ReadOnly = true,
            AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
            RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = SystemColors.Control
        };
        private readonly Label _karneDurum = new Label
        {
            Dock = DockStyle.Bottom, Height = 22, Padding = new Padding(6, 4, 0, 0),
            ForeColor = Color.DarkBlue
        };
        private readonly Label _koordinatDurum = new Label
        {
            Dock = DockStyle.Bottom, Height = 22, Padding = new Padding(6, 4, 0, 0),
            ForeColor = Color.DarkBlue
        };
        private readonly DateTimePicker _tarih = new DateTimePicker
        {
            Format = DateTimePickerFormat.Custom, CustomFormat = "dd.MM.yyyy", Width = 110
        };
        private readonly TextBox _hesaplananOlcek = new TextBox
        {
            Width = 105, ReadOnly = true, TextAlign = HorizontalAlignment.Right
        };
        private readonly TextBox _girilenOlcek = new TextBox
        {
            Width = 105, Text = "1", TextAlign = HorizontalAlignment.Right
        };
        // Dayalı ya da açık poligon
        private readonly ComboBox _poligonTuru = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList, Width = 120
        };
        private readonly Label _baslikYazi = new Label
        {
            Text = "DAYALI POLİGON HESABI", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter
        };
        /// <summary>
        /// Index 1 of _poligonTuru is the open traverse; index 0, the default, is dayalı.
        /// </summary>
        private bool AcikPoligon { get { return _poligonTuru.SelectedIndex == 1; } }

        // =====================================================================
        // Tablo yardımcıları
        // =====================================================================
        private static void KolonEkle(DataGridView tablo, string baslik, bool hesaplanan, float agirlik)
        {
            // Computed columns are read-only and tinted like RenkHesap. Sorting is disabled on
            // every column, because row order carries meaning in all of these grids.
            var c = new DataGridViewTextBoxColumn
            {
                HeaderText = baslik, ReadOnly = hesaplanan, FillWeight = agirlik,
                SortMode = DataGridViewColumnSortMode.NotSortable
            };
            if (hesaplanan)
                c.DefaultCellStyle.BackColor = Color.FromArgb(238, 244, 250);
            tablo.Columns.Add(c);
        }

        private static string Metin(DataGridViewRow satir, int kolon)
        {
            // Cell text trimmed, with a null value read as an empty string.
            return (Convert.ToString(satir.Cells[kolon].Value) ?? "").Trim();
        }

        private static double? Sayi(DataGridViewRow satir, int kolon)
        {
            double d;
            // Returns a value only when the cell text is non-empty and NcnDosyasi.SayiOku accepts
            // it; anything else gives null, which callers treat as a missing measurement.
            return NcnDosyasi.SayiOku(Metin(satir, kolon), out d) && Metin(satir, kolon).Length > 0 ? (double?)d : null;
        }

        /// <summary>
        /// Invariant-culture formatting: grads to four decimals (1 cc resolution) and metres to
        /// three (1 mm).
        /// </summary>
        private static string G(double grad) { return grad.ToString("0.0000", CultureInfo.InvariantCulture); }
        private static string M(double metre) { return metre.ToString("0.000", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Wraps any angle into [0, 400): 410 gives 10 and −10 gives 390.
        /// </summary>
        private static double Mod400(double grad)
        {
            grad = grad % 400.0;
            return grad < 0 ? grad + 400.0 : grad;
        }

        /// <summary>
        /// Signed smallest difference in (−200, 200]: 390 gives −10, 250 gives −150, and 200 stays
        /// 200.
        /// </summary>
        private static double Fark(double grad)
        {
            grad = Mod400(grad);
            return grad > 200.0 ? grad - 400.0 : grad;
        }

        // Grad cinsinden semt: kuzey 0, doğu 100
        public static double Semt(double ya, double xa, double yb, double xb)
        {
            // Atan2 of the easting difference over the northing difference, so bearings run
            // clockwise from north. From (Y 0, X 0) to (Y 10, X 0) gives 100 g, and to (Y 0, X
            // −10) gives 200 g.
            return Mod400(Math.Atan2(yb - ya, xb - xa) * 200.0 / Math.PI);
        }

        private static string KenarAnahtari(string a, string b)
        {
            // Order-independent key for a leg: (B, A) and (A, B) both give A\x01B, so distances
            // measured from either end are averaged together.
            return string.CompareOrdinal(a, b) < 0 ? a + "\x01" + b : b + "\x01" + a;
        }

        // =====================================================================
        // Yapıştır, sil, kopyala
        // =====================================================================
        private void Yapistir(DataGridView tablo)
        {
            // Pastes a tab-separated block starting at the current cell, or at the top-left cell
            // when no cell is current.
            string panoMetni = Clipboard.GetText();
            if (string.IsNullOrEmpty(panoMetni))
                return;
            // Normalises CRLF and drops trailing newlines, so a copied Excel range does not create
            // an extra empty row.
            string[] satirlar = panoMetni.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            int baslangicSatiri = tablo.CurrentCell != null ? tablo.CurrentCell.RowIndex : 0;
            int baslangicKolonu = tablo.CurrentCell != null ? tablo.CurrentCell.ColumnIndex : 0;
            _guncelleniyor = true;
            try
            {
                for (int i = 0; i < satirlar.Length; i++)
                {
                    int satirIndexi = baslangicSatiri + i;
                    // The Hesap grid keeps its fixed layout, so lines beyond its last row are
                    // dropped rather than added.
                    if (tablo == _hesap && satirIndexi >= tablo.Rows.Count)
                        break;                     // hesap tablosuna satır eklenmez
                    // Adds rows until the target index lies before the placeholder new row that
                    // grids with AllowUserToAddRows keep at the end.
                    while (satirIndexi >= tablo.Rows.Count - (tablo.AllowUserToAddRows ? 1 : 0))
                        tablo.Rows.Add();
                    string[] hucreler = satirlar[i].Split('\t');
                    for (int j = 0; j < hucreler.Length; j++)
                    {
                        int kolon = baslangicKolonu + j;
                        if (kolon >= tablo.Columns.Count)
                            break;
                        var cell = tablo.Rows[satirIndexi].Cells[kolon];
                        // Read-only computed cells are skipped, so a wide paste can span result
                        // columns without overwriting them.
                        if (!cell.ReadOnly)
                            cell.Value = hucreler[j].Trim();
                    }
                    // Pasted coordinate rows always become known points, whatever Durum text the
                    // block contained.
                    if (tablo == _koordinatlar)
                        GercekYap(tablo.Rows[satirIndexi]);
                }
            }
            finally
            {
                _guncelleniyor = false;
            }
            // Events were suppressed during the paste, so a single recalculation runs for the
            // whole block.
            TabloDegisti(tablo);
        }

        private void SatirlariSil(DataGridView tablo)
        {
            // Distinct row indices are deleted from the highest down, so earlier removals do not
            // shift rows that are still to be deleted; the placeholder new row is never removed.
            var satirlar = tablo.SelectedCells.Cast<DataGridViewCell>().Select(c => c.RowIndex).Distinct().OrderByDescending(i => i).ToList();
            foreach (int satir in satirlar)
                if (satir < tablo.Rows.Count && !tablo.Rows[satir].IsNewRow)
                    tablo.Rows.RemoveAt(satir);
            TabloDegisti(tablo);
        }

        /// <summary>
        /// Routes an edited grid to its own recalculation: the karne, the silsile raw readings, and
        /// otherwise the traverse.
        /// </summary>
        private void TabloDegisti(DataGridView tablo)
        {
            if (tablo == _karne)
            {
                KarneDegisti();
                return;
            }
            if (tablo == _silsileHam)
            {
                SilsileHesapla();
                return;
            }
            PoligonHesapla();
        }

        /// <summary>
        /// Copies the header row and every data row as tab-separated lines joined with CRLF, the
        /// layout Excel pastes into separate cells.
        /// </summary>
        private static void TabloyuKopyala(DataGridView tablo)
        {
            var satirlar = new List<string>();
            satirlar.Add(string.Join("\t", tablo.Columns.Cast<DataGridViewColumn>().Select(k => k.HeaderText)));
            foreach (DataGridViewRow satir in tablo.Rows)
                if (!satir.IsNewRow)
                    satirlar.Add(string.Join("\t", satir.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value))));
            Clipboard.SetText(string.Join("\r\n", satirlar));
        }

        // =====================================================================
        // Karne → Hesap
        // =====================================================================
        // Durulan nokta yalnızca istasyonun ilk satırına yazılır; boş satırlar önceki durulan noktayı
        // sürdürür. Farklı bir durulan nokta yeni bir istasyon başlatır.
        private void KarneDegisti()
        {
            // Recomputes the karne and, once the user has transferred it at least once, keeps the
            // Hesap grid in step with it.
            KarneHesapla();
            if (_hesabaBagli)
                HesabaAktar(false);
        }

        /// <summary>
        /// Reduces the karne in three steps. Rows are grouped into setups, and face I/II directions
        /// are meaned. Each setup's directions are then reduced to its backsight, with the forward
        /// readings giving the break angle. Finally all distances of each leg are averaged into
        /// _kenarlar.
        /// </summary>
        private void KarneHesapla()
        {
            _guncelleniyor = true;
            try
            {
                _istasyonlar = new List<Istasyon>();
                _kenarlar.Clear();
                var kenarOkumalari = new Dictionary<string, List<double>>();
                var kenarHucresi = new Dictionary<string, int>();
                string aktifDurulan = null;
                var silsilelerTablo = new List<List<int>>();   // her biri tablo satır numaraları
                var tabloDurula = new string[_karne.Rows.Count];
                for (int r = 0; r < _karne.Rows.Count; r++)
                {
                    var satir = _karne.Rows[r];
                    if (satir.IsNewRow)
                        continue;
                    // Computed columns are cleared on every row, including rows that are skipped
                    // later, so stale results never remain after an edit.
                    foreach (int k in new[] { KOrtalama, KIndirgenmis, KKirilma, KKenar })
                        satir.Cells[k].Value = null;
                    string durulan = Metin(satir, KDurulan);
                    if (Metin(satir, KBakilan).Length == 0)
                        continue;
                    // A new group starts only when a non-empty Durulan differs from the current
                    // one; writing the same name again keeps the rows in the current group.
                    bool yeniSilsile = durulan.Length > 0 && durulan != aktifDurulan;
                    if (durulan.Length > 0)
                        aktifDurulan = durulan;
                    // Rows before the first named setup have no group to belong to and are
                    // skipped.
                    if (aktifDurulan == null)
                        continue;
                    if (yeniSilsile || silsilelerTablo.Count == 0)
                        silsilelerTablo.Add(new List<int>());
                    silsilelerTablo[silsilelerTablo.Count - 1].Add(r);
                    tabloDurula[r] = aktifDurulan;
                }
                foreach (var satirlar in silsilelerTablo)
                {
                    // The target of a group's first row is its backsight.
                    var istasyon = new Istasyon { Durulan = tabloDurula[satirlar[0]], Geri = Metin(_karne.Rows[satirlar[0]], KBakilan) };
                    double? takipGeri = null;
                    var ileri = new List<double>();
                    int ileriIlkSatir = -1;
                    foreach (int r in satirlar)
                    {
                        var s = _karne.Rows[r];
                        string hedef = Metin(s, KBakilan);
                        double? d1 = Sayi(s, KDurum1);
                        double? d2 = Sayi(s, KDurum2);
                        double? ortalama = null;
                        // Example: I = 100.0010 and II = 300.0030 give II − 200 = 100.0030 and a
                        // mean of 100.0020. Near zero, I = 399.9990 and II = 200.0010 give 0.0010,
                        // which is moved to 400.0010 because it lies more than 200 g away; the
                        // mean is then 400.0000, which wraps to 0.
                        if (d1.HasValue && d2.HasValue)
                        {
                            // II. Durum 200 g çıkarılıp I. Duruma yanaştırılır ve ortalanır
                            double ikinci = Mod400(d2.Value - 200);
                            if (ikinci - d1.Value > 200) ikinci -= 400;
                            if (d1.Value - ikinci > 200) ikinci += 400;
                            ortalama = Mod400((d1.Value + ikinci) / 2);
                        }
                        else if (d1.HasValue)
                            ortalama = d1;
                        else if (d2.HasValue)
                            ortalama = Mod400(d2.Value - 200);
                        if (ortalama.HasValue)
                        {
                            s.Cells[KOrtalama].Value = G(ortalama.Value);
                            // Each backsight reading resets the reference, so forward readings are
                            // reduced against the nearest preceding backsight direction; readings
                            // that come before any backsight direction get no reduced value.
                            if (hedef == istasyon.Geri)
                                takipGeri = ortalama;
                            if (takipGeri.HasValue)
                            {
                                double indirgenmis = Mod400(ortalama.Value - takipGeri.Value);
                                s.Cells[KIndirgenmis].Value = G(indirgenmis);
                                if (hedef != istasyon.Geri)
                                {
                                    // The first target other than the backsight becomes the
                                    // forward point. Readings to any further targets are reduced
                                    // and shown, but they do not enter the angle.
                                    if (istasyon.Ileri == null) istasyon.Ileri = hedef;
                                    if (hedef == istasyon.Ileri)
                                    {
                                        // For example, when the first value is 399.9995, a later
                                        // 0.0005 becomes 400.0005, so the average is 400.0000
                                        // rather than about 200.
                                        if (ileri.Count > 0)      // okumalar ilk açıya yanaştırılır
                                            indirgenmis = ileri[0] + Fark(indirgenmis - ileri[0]);
                                        ileri.Add(indirgenmis);
                                        if (ileriIlkSatir < 0) ileriIlkSatir = r;
                                    }
                                }
                            }
                        }
                        else if (hedef != istasyon.Geri && istasyon.Ileri == null)
                            istasyon.Ileri = hedef;

                        // Either distance column counts if it is positive. Each value is filed
                        // under the leg from this setup to the row's target, and the row that
                        // first measured the leg is remembered for showing the result.
                        foreach (double? kenar in new[] { Sayi(s, KMesafe1), Sayi(s, KMesafe2) })
                        {
                            if (kenar.HasValue && kenar.Value > 0)
                            {
                                string anahtar = KenarAnahtari(istasyon.Durulan, hedef);
                                List<double> liste;
                                if (!kenarOkumalari.TryGetValue(anahtar, out liste))
                                {
                                    kenarOkumalari[anahtar] = liste = new List<double>();
                                    kenarHucresi[anahtar] = r;
                                }
                                liste.Add(kenar.Value);
                            }
                        }
                    }
                    if (ileri.Count > 0)
                    {
                        // The mean of the aligned forward reductions is wrapped back into [0, 400)
                        // and written on the first forward row.
                        istasyon.KirilmaAcisi = Mod400(ileri.Average());
                        _karne.Rows[ileriIlkSatir].Cells[KKirilma].Value = G(istasyon.KirilmaAcisi.Value);
                    }
                    _istasyonlar.Add(istasyon);
                }
                // All readings of a leg, from both ends and both faces, are averaged with equal
                // weight.
                foreach (var kayit in kenarOkumalari)
                    _kenarlar[kayit.Key] = kayit.Value.Average();

                // Kenar sonucu kenarın ilk ölçüldüğü satıra yazılır
                foreach (var kayit in kenarOkumalari)
                {
                    var hucre = _karne.Rows[kenarHucresi[kayit.Key]].Cells[KKenar];
                    // Example: 100.002 measured from A and 100.004 measured from B are shown on
                    // the first measuring row as 100.003 followed by the count of 2 readings.
                    hucre.Value = M(_kenarlar[kayit.Key]) + (kayit.Value.Count > 1 ? "  (" + kayit.Value.Count + " ölçü)" : "");
                }
                _karneDurum.Text = _istasyonlar.Count + " istasyon, " + _kenarlar.Count + " kenar." +
                                   (_hesabaBagli ? "  Hesaba bağlı: değişiklikler hesap sayfasına kendiliğinden aktarılıyor." : "");
            }
            finally
            {
                _guncelleniyor = false;
            }
        }

        // Karne → Hesap tablosunda noktaları, β'ları ve kenarları hazırlar
        private void HesabaAktar(bool kullanicidan)
        {
            // Recomputes first, so validation sees the current karne.
            KarneHesapla();
            string hata = null;
            bool acik = AcikPoligon;
            // An open traverse needs at least one setup and a dayalı one at least two, because the
            // first setup's backsight and the last setup's forward point complete the known points
            // at each end.
            if (acik && _istasyonlar.Count < 1)
                hata = "Karnede en az bir istasyon (başlangıç bilinen noktası) olmalıdır.";
            else if (!acik && _istasyonlar.Count < 2)
                hata = "Karnede en az iki istasyon (başlangıç ve bitiş bilinen noktaları) olmalıdır.";
            else
                for (int i = 0; i < _istasyonlar.Count && hata == null; i++)
                {
                    // Checks stop at the first problem: a missing forward point, a missing break
                    // angle, setups not written in traverse order (each forward point must be the
                    // next setup), or a missing leg distance.
                    var st = _istasyonlar[i];
                    if (st.Ileri == null)
                        hata = st.Durulan + " istasyonunda ileri nokta (ikinci bakılan nokta) yok.";
                    else if (!st.KirilmaAcisi.HasValue)
                        hata = st.Durulan + " istasyonunda kırılma açısı hesaplanamadı (doğrultu okumalarını kontrol edin).";
                    else if (i + 1 < _istasyonlar.Count && _istasyonlar[i + 1].Durulan != st.Ileri)
                        hata = st.Durulan + " istasyonunun ileri noktası (" + st.Ileri + ") sonraki istasyon (" + _istasyonlar[i + 1].Durulan +
                               ") değil. İstasyonlar poligon sırasıyla yazılmalıdır.";
                    else if ((acik || i + 1 < _istasyonlar.Count) && !_kenarlar.ContainsKey(KenarAnahtari(st.Durulan, st.Ileri)))
                        hata = st.Durulan + " - " + st.Ileri + " kenarının mesafesi karnede yok.";
                }
            if (hata != null)
            {
                // Automatic re-runs must not open dialogs while the user types in the karne, so
                // their errors go to the summary text and the previous Hesap grid is kept.
                if (kullanicidan)
                    MessageBox.Show(hata, "Hesaba Aktar", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    _hesapOzet.Text = "Karne hesaba aktarılamadı: " + hata;
                return;
            }

            // Dayalıda son istasyonun kenarı bilinen iki nokta arasındadır; boş bırakılır
            var noktalar = new List<string[]>();
            // Point list for HesapTablosunuKur: the first backsight, then each setup with its
            // angle and outgoing leg, then the last forward point. Setups A→B→C→D with backsight P
            // and final forward point Q give P, A, B, C, D, Q. In the dayalı case D–Q has no leg,
            // because both of its ends are known.
            noktalar.Add(new[] { _istasyonlar[0].Geri, "", "" });
            for (int i = 0; i < _istasyonlar.Count; i++)
            {
                var st = _istasyonlar[i];
                noktalar.Add(new[] { st.Durulan, G(st.KirilmaAcisi.Value), acik || i + 1 < _istasyonlar.Count ? M(_kenarlar[KenarAnahtari(st.Durulan, st.Ileri)]) : "" });
            }
            noktalar.Add(new[] { _istasyonlar[_istasyonlar.Count - 1].Ileri, "", "" });

            HesapTablosunuKur(noktalar);
            // The link is set only after a successful transfer; the second KarneHesapla refreshes
            // the karne status text so that it shows the link.
            _hesabaBagli = true;
            KarneHesapla();
            PoligonHesapla();
            if (kullanicidan)
                _sekmeler.SelectedIndex = 0;
        }

        // Hesap tablosunu kurar: her nokta bir satır, aralarında bilgi/kenar satırı; noktalar = {no, β, kenar}
        private void HesapTablosunuKur(IList<string[]> noktalar)
        {
            // Restores the caller's flag instead of clearing it, because callers such as PolYukle
            // and YeniHesap already hold _guncelleniyor.
            bool eski = _guncelleniyor;
            _guncelleniyor = true;
            try
            {
                _hesap.Rows.Clear();
                _hesapNoktaSayisi = noktalar.Count;
                for (int n = 0; n < _hesapNoktaSayisi; n++)
                {
                    // Known points are the first two points always, plus the last two in a dayalı
                    // traverse; their names and Y/X cells are bold and their Y/X cells green.
                    bool bilinen = n < 2 || (!AcikPoligon && n >= _hesapNoktaSayisi - 2);
                    var satir = _hesap.Rows[_hesap.Rows.Add()];
                    foreach (DataGridViewCell hucre in satir.Cells)
                    {
                        // Every cell starts read-only; only the point name, the interior β and the
                        // edge cells are reopened below.
                        hucre.ReadOnly = true;
                        hucre.Style.BackColor = RenkHesap;
                    }
                    var noktaHucresi = satir.Cells[HNokta];
                    noktaHucresi.Value = noktalar[n][0];
                    noktaHucresi.ReadOnly = false;
                    noktaHucresi.Style.BackColor = Color.White;
                    if (bilinen)
                    {
                        noktaHucresi.Style.Font = satir.Cells[HNokta2].Style.Font = _kalinYazi;
                        foreach (int h in new[] { HY, HX })
                        {
                            satir.Cells[h].Style.BackColor = RenkBilinen;
                            satir.Cells[h].Style.Font = _kalinYazi;
                        }
                    }
                    // Only interior points carry an angle: point 0 is the orientation target and
                    // the last point is only sighted.
                    if (n >= 1 && n <= _hesapNoktaSayisi - 2)
                    {
                        var aciHucresi = satir.Cells[HAci];
                        aciHucresi.Value = noktalar[n][1];
                        aciHucresi.ReadOnly = false;
                        aciHucresi.Style.BackColor = Color.White;
                        aciHucresi.Style.ForeColor = Color.Red;
                    }
                    // Nokta satırındaki Δy/Δx hücreleri koordinat düzeltmesini (mm) gösterir
                    foreach (int h in new[] { HDy, HDx })
                    {
                        // Red small text, because PoligonHesapla writes the signed millimetre
                        // coordinate correction of this point's outgoing leg into these cells.
                        satir.Cells[h].Style.ForeColor = Color.Red;
                        satir.Cells[h].Style.Font = _kucukYazi;
                    }
                    // The last point has no following leg, so the method returns before adding an
                    // info row; the finally block still restores the flag.
                    if (n == _hesapNoktaSayisi - 1)
                        return;
                    var bilgi = _hesap.Rows[_hesap.Rows.Add()];
                    foreach (DataGridViewCell hucre in bilgi.Cells)
                    {
                        hucre.ReadOnly = true;
                        hucre.Style.BackColor = RenkHesap;
                    }
                    // In the info row the angle column shows the angle correction in cc, written
                    // by PoligonHesapla.
                    bilgi.Cells[HAci].Style.ForeColor = Color.Red;
                    bilgi.Cells[HAci].Style.Font = _kucukYazi;
                    // Edges are editable only on legs that enter the calculation; SonKenarIndisi
                    // gives the last one.
                    if (n >= 1 && n <= SonKenarIndisi(_hesapNoktaSayisi))
                    {
                        var kenarHucresi = bilgi.Cells[HKenar];
                        kenarHucresi.Value = noktalar[n][2];
                        kenarHucresi.ReadOnly = false;
                        kenarHucresi.Style.BackColor = Color.White;
                    }
                }
            }
            finally { _guncelleniyor = eski; }
        }

        // Düzenlenebilir son kenarın nokta indisi: dayalıda sondaki bilinen iki nokta arasındaki kenar
        // hesaba girmez; açıkta son noktaya kadar bütün kenarlar ölçülüdür.
        private int SonKenarIndisi(int noktaSayisi)
        {
            // Example with 6 points: dayalı gives 3, so the info rows after points 1, 2 and 3 hold
            // edges 1–2, 2–3 and 3–4, and leg 4–5 between the closing known points is not used.
            // Open gives 4, which adds leg 4–5.
            return AcikPoligon ? noktaSayisi - 2 : noktaSayisi - 3;
        }

        private void PoligonTuruDegisti()
        {
            // Title, scale box and limits table follow the type immediately, even during loading,
            // while the grid rebuild below is skipped when _guncelleniyor is set.
            _baslikYazi.Text = AcikPoligon ? "AÇIK POLİGON HESABI" : "DAYALI POLİGON HESABI";
            _hesaplananOlcek.Enabled = !AcikPoligon;
            _tecvizTablosu.Visible = !AcikPoligon;
            if (AcikPoligon)
                KontrolTemizle();                          // açıkta kontrol yapılmaz
            if (_guncelleniyor)
                return;
            // When the karne is linked it is transferred again, which also rechecks the station
            // count for the new type.
            if (_hesabaBagli)
            {
                HesabaAktar(false);
                return;
            }
            // Karne henüz aktarılmamışsa mevcut hesap tablosunu yeni türe göre yeniden kur
            HesapTablosunuKur(HesapGirdileri());
            PoligonHesapla();
        }

        private List<string[]> HesapGirdileri()
        {
            // Reads the user inputs back from _hesap as {name, β, edge} triples, the same shape
            // HesapTablosunuKur takes; it also produces the [HESAP] section of the .pol file.
            int n = _hesapNoktaSayisi;
            var noktalar = new List<string[]>();
            for (int s = 0; s < n && 2 * s < _hesap.Rows.Count; s++)
            {
                var nokta = _hesap.Rows[2 * s];
                string aci = s >= 1 && s <= n - 2 ? Metin(nokta, HAci) : "";
                string kenar = s >= 1 && s <= SonKenarIndisi(n) && 2 * s + 1 < _hesap.Rows.Count
                    ? Metin(_hesap.Rows[2 * s + 1], HKenar) : "";
                noktalar.Add(new[] { Metin(nokta, HNokta), aci, kenar });
            }
            return noktalar;
        }

        // =====================================================================
        // Kontrol ve düzeltme yardımcıları
        // =====================================================================
        // Toplamı ağırlıklarla orantılı tam sayılara dağıtır; artan birimler en büyük kalanlılara verilir
        private static long[] TamDagit(long toplam, double[] agirliklar)
        {
            // Example: 7 over three equal weights gives shares of 2.333 each and floors of 2, 2,
            // 2, leaving one unit. That unit goes to index 0, because equal remainders and equal
            // weights keep their original order, giving 3, 2, 2; likewise −7 gives −3, −2, −2.
            // Empty weights or a non-positive weight total return all zeros.
            var sonuc = new long[agirliklar.Length];
            double agirlikToplami = agirliklar.Sum();
            if (sonuc.Length == 0 || agirlikToplami <= 0)
                return sonuc;
            int isaret = Math.Sign(toplam);
            long mutlak = Math.Abs(toplam);
            var kalanlar = new double[sonuc.Length];
            for (int i = 0; i < sonuc.Length; i++)
            {
                double pay = mutlak * agirliklar[i] / agirlikToplami;
                sonuc[i] = (long)Math.Floor(pay);
                kalanlar[i] = pay - sonuc[i];
            }
            long eksik = mutlak - sonuc.Sum();
            // Largest remainders come first, with larger weights breaking ties.
            foreach (int i in Enumerable.Range(0, sonuc.Length)
                                        .OrderByDescending(k => kalanlar[k]).ThenByDescending(k => agirliklar[k])
                                        .Take((int)eksik))
                sonuc[i]++;
            for (int i = 0; i < sonuc.Length; i++)
                sonuc[i] *= isaret;
            return sonuc;
        }

        /// <summary>
        /// Grads to cc is ×10000 and metres to mm is ×1000, with an explicit sign; 0.00123 g shows
        /// as +12.3.
        /// </summary>
        private static string Cc(double grad) { return (grad * 10000.0).ToString("+0.0;-0.0;0", CultureInfo.InvariantCulture); }
        private static string Mm(double metre) { return (metre * 1000.0).ToString("+0;-0;0", CultureInfo.InvariantCulture); }

        // Bilinen (hesaplanan olmayan) noktanın koordinatı
        private bool KoordinatBul(string no, out double y, out double x)
        {
            // Uses the first row with this number whose Durum is not Hesaplanan; if that row's Y
            // or X does not parse, the lookup fails without trying later rows.
            y = x = 0;
            foreach (DataGridViewRow satir in _koordinatlar.Rows)
            {
                if (satir.IsNewRow || Metin(satir, CNo) != no || Metin(satir, CDurum) == Hesaplanan)
                    continue;
                var cy = Sayi(satir, CY);
                var cx = Sayi(satir, CX);
                if (!(cy.HasValue && cx.HasValue))
                    return false;
                y = cy.Value;
                x = cx.Value;
                return true;
            }
            return false;
        }

        // =====================================================================
        // Dayalı poligon hesabı
        // =====================================================================
        private void PoligonHesapla()
        {
            // Runs on every edit; _guncelleniyor blocks re-entry from the cells this method
            // writes, and it also lets loaders postpone the calculation.
            if (_guncelleniyor)
                return;
            // The Kontrol tab stays disabled unless this run reaches KontrolHesapla, so an
            // incomplete calculation never leaves old check results visible.
            KontrolTemizle();
            int n = _hesapNoktaSayisi;
            // Needs at least four points (two known at each end) for dayalı and three for open,
            // and the grid must still have the layout HesapTablosunuKur built.
            if (n < (AcikPoligon ? 3 : 4) || _hesap.Rows.Count < 2 * n - 1)
                return;
            _guncelleniyor = true;
            try
            {
                _tecvizTablosu.Rows.Clear();
                _hesaplananOlcek.Text = "";
                double olcek;
                // A missing, unparsable or non-positive scale is flagged in pink and 1 is used
                // instead.
                bool olcekKayitsiz = !(NcnDosyasi.SayiOku(_girilenOlcek.Text, out olcek) && olcek > 0);
                _girilenOlcek.BackColor = olcekKayitsiz ? Color.MistyRose : SystemColors.Window;
                if (olcekKayitsiz)
                    olcek = 1;
                // Removes the totals rows of the previous run, leaving only the 2n−1 point and
                // info rows.
                while (_hesap.Rows.Count > 2 * n - 1)
                    _hesap.Rows.RemoveAt(_hesap.Rows.Count - 1);
                // Clears every computed cell first, so an early return for missing input leaves no
                // outdated results; user inputs (names, β, edges) are left untouched.
                for (int s = 0; s < n; s++)
                {
                    var nokta = _hesap.Rows[2 * s];
                    foreach (int k in new[] { HSemt, HKenar, HDy, HDx, HY, HX })
                        nokta.Cells[k].Value = null;
                    nokta.Cells[HNokta2].Value = Metin(nokta, HNokta);
                    if (s < n - 1)
                    {
                        var bilgi = _hesap.Rows[2 * s + 1];
                        foreach (int k in new[] { HAci, HSemt, HDy, HDx }) bilgi.Cells[k].Value = null;
                    }
                }

                var adlar = Enumerable.Range(0, n).Select(s => Metin(_hesap.Rows[2 * s], HNokta)).ToList();
                if (AcikPoligon)                 // bitişte bilinen nokta yok
                {
                    AcikPoligonHesapla(adlar, olcek);
                    return;
                }
                string baslangic1 = adlar[0], baslangic2 = adlar[1], bitis1 = adlar[n - 2], bitis2 = adlar[n - 1];
                // All four known points are checked before any computation, so one message can
                // list every missing coordinate; Distinct avoids listing a name twice.
                var eksik = new[] { baslangic1, baslangic2, bitis1, bitis2 }.Where(no =>
                {
                    double y, x;
                    return !KoordinatBul(no, out y, out x);
                }).Distinct().ToList();
                if (eksik.Count > 0)
                {
                    _hesapOzet.Text = "Bilinen noktaların koordinatları eksik: " + string.Join(", ", eksik) + ". Koordinatlar sayfasına gerçek koordinat olarak girin ya da ekrandan alın.";
                    return;
                }
                double y0, x0, y1, x1, yn, xn, ym, xm;
                KoordinatBul(baslangic1, out y0, out x0);
                KoordinatBul(baslangic2, out y1, out x1);
                KoordinatBul(bitis1, out yn, out xn);
                KoordinatBul(bitis2, out ym, out xm);

                // Stations are the points between the two end targets: n = 6 points give 4 angles
                // and 3 legs, the legs linking the second point to the second-to-last point.
                int istasyonSayisi = n - 2;
                var betalar = new double[istasyonSayisi];
                var kenarlar = new double[istasyonSayisi - 1];
                for (int i = 0; i < istasyonSayisi; i++)
                {
                    var aci = Sayi(_hesap.Rows[2 * (i + 1)], HAci);
                    if (!aci.HasValue) { _hesapOzet.Text = adlar[i + 1] + " noktasının kırılma açısı eksik."; return; }
                    betalar[i] = aci.Value;
                    if (i < istasyonSayisi - 1)
                    {
                        var kenarHucresi = _hesap.Rows[2 * (i + 1) + 1].Cells[HKenar];
                        var kenar = Sayi(_hesap.Rows[2 * (i + 1) + 1], HKenar);
                        if (!kenar.HasValue || kenar.Value <= 0) { _hesapOzet.Text = adlar[i + 1] + " - " + adlar[i + 2] + " kenarı eksik."; return; }
                        // Girilen kenarlar ölçekle (varsayılan 1) çarpılarak hesapta kullanılır
                        kenarlar[i] = kenar.Value * olcek;
                        // The tooltip shows the product only when the scale differs from 1; the
                        // grid itself keeps displaying the entered edge.
                        kenarHucresi.ToolTipText = olcek != 1 ? "Hesapta kullanılan: " + M(kenar.Value) + " × " +
                            olcek.ToString("0.0000000000", CultureInfo.InvariantCulture) + " = " + M(kenarlar[i]) + " m" : "";
                    }
                }

                // Semtler ve açı kapanmasının açılara eşit dağıtılması
                double vbas = Semt(y0, x0, y1, x1), vson = Semt(yn, xn, ym, xm);
                // Carried closing bearing = start bearing plus each β minus 200, wrapped. With a
                // start of 50 and β values of 210 and 190 it is 50 + 10 − 10 = 50.
                double bitisSemti = vbas;
                foreach (int i in Enumerable.Range(0, istasyonSayisi)) bitisSemti = Mod400(bitisSemti + betalar[i] - 200.0);
                // Example: a misclosure of 0.0013 g is 13 cc, or 130 units of 0.1 cc. Over four
                // angles TamDagit gives 33, 33, 32, 32, that is 3.3, 3.3, 3.2 and 3.2 cc, which
                // add back to exactly 13.0 cc.
                double fBeta = Fark(vson - bitisSemti);
                // Dağıtım 0,1 cc birimlerinde tam sayı olarak yapılır
                var dzBetalar = TamDagit((long)Math.Round(fBeta * 100000.0),
                                         Enumerable.Repeat(1.0, istasyonSayisi).ToArray());
                // The start bearing is shown in the info row between the first two points.
                _hesap.Rows[1].Cells[HSemt].Value = G(vbas);
                var semtler = new double[istasyonSayisi];
                double alfa = vbas;
                for (int i = 0; i < istasyonSayisi; i++)
                {
                    // Bearings are carried with the integer-distributed corrections, so the last
                    // bearing matches the known closing bearing to within the 0.1 cc rounding.
                    double fn = dzBetalar[i] / 100000.0;
                    alfa = Mod400(alfa + betalar[i] + fn - 200.0);
                    semtler[i] = alfa;
                    var bilgi = _hesap.Rows[2 * (i + 1) + 1];
                    bilgi.Cells[HAci].Value = Cc(fn);                  // açı düzeltmesi [cc]
                    bilgi.Cells[HSemt].Value = G(alfa);
                }

                // Δy/Δx milimetre tam sayısı olarak hesaplanır; koordinat kapanması kenarlarla orantılı dağıtılır
                double toplamKenar = kenarlar.Sum();
                // Each leg's components are rounded to whole millimetres before summing, so the
                // sums and the closure agree exactly with the printed Δy/Δx values.
                var dyMm = new long[istasyonSayisi - 1];
                var dxMm = new long[istasyonSayisi - 1];
                for (int i = 0; i < istasyonSayisi - 1; i++)
                {
                    double teta = semtler[i] * Math.PI / 200.0;
                    dyMm[i] = (long)Math.Round(kenarlar[i] * Math.Sin(teta) * 1000.0);
                    dxMm[i] = (long)Math.Round(kenarlar[i] * Math.Cos(teta) * 1000.0);
                }
                // Closure = the known B→C difference in mm minus the sum of the carried
                // components; it is shared among the legs in proportion to their length.
                long dyKapanma = (long)Math.Round((yn - y1) * 1000.0) - dyMm.Sum();
                long dxKapanma = (long)Math.Round((xn - x1) * 1000.0) - dxMm.Sum();
                // Example: a 30 mm Y closure over legs of 200, 300 and 500 m gives corrections of
                // 6, 9 and 15 mm.
                var dyDzMm = TamDagit(dyKapanma, kenarlar);
                var dxDzMm = TamDagit(dxKapanma, kenarlar);
                double toplamDy = dyMm.Sum() / 1000.0, toplamDx = dxMm.Sum() / 1000.0;
                double fy = dyKapanma / 1000.0, fx = dxKapanma / 1000.0;

                var noktalarTablo = new List<Tuple<string, double, double>>();
                // Coordinates are carried from the second known point. After the last leg the
                // corrected sum reaches the known closing point to within the millimetre rounding,
                // so that final point is not added to the computed list.
                double by = y1, bx = x1;
                for (int i = 0; i < istasyonSayisi - 1; i++)
                {
                    var bilgi = _hesap.Rows[2 * (i + 1) + 1];
                    bilgi.Cells[HDy].Value = M(dyMm[i] / 1000.0);
                    bilgi.Cells[HDx].Value = M(dxMm[i] / 1000.0);

                    var nokta = _hesap.Rows[2 * (i + 1)];
                    // The correction of leg i is shown on the row of the point where the leg
                    // starts.
                    nokta.Cells[HDy].Value = Mm(dyDzMm[i] / 1000.0);
                    nokta.Cells[HDx].Value = Mm(dxDzMm[i] / 1000.0);

                    by += (dyMm[i] + dyDzMm[i]) / 1000.0;
                    bx += (dxMm[i] + dxDzMm[i]) / 1000.0;
                    if (i < istasyonSayisi - 2)
                        noktalarTablo.Add(Tuple.Create(adlar[i + 2], by, bx));
                }
                for (int s = 0; s < n; s++)
                {
                    var nokta = _hesap.Rows[2 * s];
                    double ny, nx;
                    // Known points are displayed from the coordinate table; only the interior
                    // points use carried values.
                    if (s < 2 || s >= n - 2) KoordinatBul(adlar[s], out ny, out nx);
                    else { ny = noktalarTablo[s - 2].Item2; nx = noktalarTablo[s - 2].Item3; }
                    nokta.Cells[HY].Value = M(ny);
                    nokta.Cells[HX].Value = M(nx);
                }

                // The first totals row holds the carried closing bearing, Σs, ΣΔy, ΣΔx and the
                // known B→C differences; the second holds the known closing bearing and the
                // closures fy and fx.
                ToplamSatiri(G(bitisSemti), M(toplamKenar), M(toplamDy), M(toplamDx), M(yn - y1), M(xn - x1));
                ToplamSatiri(G(vson), "", M(fy), M(fx), "", "");
                double fs = Math.Sqrt(fy * fy + fx * fx);

                // The Δ sums are divided by the scale, so the computed scale factor compares the
                // known length with the unscaled measured one.
                TecvizleriYaz(istasyonSayisi, fBeta, fy, fx, yn - y1, xn - x1, toplamKenar, toplamDy / olcek, toplamDx / olcek);
                // Relative closure is [s]/fs rounded: 1000 m with fs = 0.05 m prints 1 / 20000,
                // and below 1e−9 m it reports that there is no closure.
                _hesapOzet.Text = string.Format(CultureInfo.InvariantCulture,
                    "Başlangıç semti ({0}→{1}) = {2} g      Bitiş semti ({3}→{4}) = {5} g      İstasyon sayısı n = {6}\r\n" +
                    "Açı kapanması fβ = {7:0.0} cc   (açı başına düzeltme {8:0.0} cc)\r\n" +
                    "Koordinat kapanmaları: fy = {9:0.000} m,  fx = {10:0.000} m,  fs = {11:0.000} m,  " +
                    "[s] = {12:0.000} m,  bağıl kapanma = {13}",
                    baslangic1, baslangic2, G(vbas), bitis1, bitis2, G(vson), istasyonSayisi,
                    fBeta * 10000.0, fBeta * 10000.0 / istasyonSayisi, fy, fx, fs,
                    toplamKenar, (fs > 1e-9 ? "1 / " + (toplamKenar / fs).ToString("0", CultureInfo.InvariantCulture) : "kapanma yok"));
                if (olcek != 1)
                    _hesapOzet.Text += "      (kenarlar girilen ölçek " + olcek.ToString("0.0000000000", CultureInfo.InvariantCulture) + " ile çarpıldı)";
                // Computed coordinates are pushed to the Koordinatlar tab while _guncelleniyor is
                // still set, so the rows it adds are not promoted to known points.
                KoordinatlariAktar(noktalarTablo);
                // The check uses the scaled edges and the uncorrected angles.
                KontrolHesapla(adlar, betalar, kenarlar, y1, x1, yn, xn, vbas, vson, olcek);
            }
            finally { _guncelleniyor = false; }

            // Appends a bold read-only totals row, with the values placed in the β, edge, Δ and
            // coordinate columns.
            void ToplamSatiri(string semtMetni, string kenarMetni, string dyMetni, string dxMetni, string yMetni, string xMetni)
            {
                var satir = _hesap.Rows[_hesap.Rows.Add()];
                foreach (DataGridViewCell hucre in satir.Cells)
                {
                    hucre.ReadOnly = true;
                    hucre.Style.BackColor = RenkToplam;
                    hucre.Style.Font = _kalinYazi;
                }
                satir.Cells[HAci].Value = semtMetni;
                satir.Cells[HKenar].Value = kenarMetni;
                satir.Cells[HDy].Value = dyMetni;
                satir.Cells[HDx].Value = dxMetni;
                satir.Cells[HY].Value = yMetni;
                satir.Cells[HX].Value = xMetni;
            }
        }

        /// <summary>
        /// Called at the start of every PoligonHesapla and when switching to open, so the check tab
        /// only shows results of the latest successful dayalı run.
        /// </summary>
        private void KontrolTemizle()
        {
            _kontrol.Rows.Clear();
            _kontrolSayfa.Enabled = false;
            _kontrolDurum.Text = "Kontrol, dayalı poligon hesabı yapıldıktan sonra hesaplanır.";
        }

        // Her nokta düzeltmesiz ölçülerle baştan ileriye ve sondan geriye taşınır; açı hatasının tek
        // noktada ya da kenar hatasının tek kenarda olduğu varsayımları karşılaştırılır.
        private void KontrolHesapla(List<string> noktalar, double[] betalar, double[] kenarlar, double yb, double xb,
                                    double yc, double xc, double baslangicSemti, double bitisSemti, double olcek)
        {
            // n is the number of stations: station 0 is the second known point B and station n−1
            // is the closing point C. kenarlar holds n−1 legs, and noktalar is offset by one
            // because it starts with the orientation target.
            var ci = CultureInfo.InvariantCulture;
            int n = betalar.Length;
            // With two stations there is no computed point, so no check is made and the tab stays
            // disabled.
            if (n < 3)
            {
                _kontrolDurum.Text = "Kontrol için en az bir hesaplanan nokta olmalıdır.";
                return;
            }
            // Baştan ileriye açılım
            var ileriY = new double[n];
            var ileriX = new double[n];
            var ileriSemt = new double[n];
            // Forward run from B: ileriSemt[i] is the bearing of the leg arriving at station i,
            // with the start bearing standing in for station 0.
            ileriY[0] = yb;
            ileriX[0] = xb;
            ileriSemt[0] = baslangicSemti;
            double semt = baslangicSemti;
            for (int i = 0; i < n - 1; i++)
            {
                semt = Mod400(semt + betalar[i] - 200.0);
                double teta = semt * Math.PI / 200.0;
                ileriY[i + 1] = ileriY[i] + kenarlar[i] * Math.Sin(teta);
                ileriX[i + 1] = ileriX[i] + kenarlar[i] * Math.Cos(teta);
                ileriSemt[i + 1] = semt;
            }
            // Sondan geriye açılım
            var geriY = new double[n];
            var geriX = new double[n];
            var geriSemt = new double[n];
            // Backward run from C: geriSemt[i] is the bearing from the next station back to
            // station i, with the reverse closing bearing used for C.
            geriY[n - 1] = yc;
            geriX[n - 1] = xc;
            geriSemt[n - 1] = Mod400(bitisSemti + 200.0);
            double geriDon = bitisSemti;
            for (int i = n - 1; i >= 1; i--)
            {
                // Going back through station i, the outgoing bearing minus β gives the bearing
                // from i back to i−1. The incoming bearing equals outgoing − β + 200, and its
                // reverse adds another 200.
                double ters = Mod400(geriDon - betalar[i]);
                double teta = ters * Math.PI / 200.0;
                geriY[i - 1] = geriY[i] + kenarlar[i - 1] * Math.Sin(teta);
                geriX[i - 1] = geriX[i] + kenarlar[i - 1] * Math.Cos(teta);
                geriSemt[i - 1] = ters;
                geriDon = Mod400(ters + 200.0);
            }

            // The B→C vector is used to split closures into an along-line part (fl) and an
            // across-line part (fq).
            double bcY = yc - yb, bcX = xc - xb;
            double bc = Math.Sqrt(bcY * bcY + bcX * bcX);
            // Kapanmanın bilinen B–C doğrultusuna göre enine ve boyuna bileşenleri
            void EnineBoyuna(double fy, double fx, out double fq, out double fl)
            {
                // fl is the projection of the closure onto B→C and fq is its perpendicular part;
                // when B and C coincide, the whole closure counts as fl. With B→C pointing north,
                // a closure of fy = 0.03 and fx = 0.04 gives fl = 0.04 and fq = 0.03.
                fl = bc > 1e-9 ? (fy * bcY + fx * bcX) / bc : Math.Sqrt(fy * fy + fx * fx);
                fq = bc > 1e-9 ? (fy * bcX - fx * bcY) / bc : 0.0;
            }

            double ty, tx, sonSemt;
            // The uncorrected carry gives the same angular misclosure fβ as PoligonHesapla.
            AcikTasima(betalar, kenarlar, yb, xb, baslangicSemti, out ty, out tx, out sonSemt);
            double fBeta = Fark(bitisSemti - sonSemt);
            var nokraFarklari = new List<Tuple<int, double>>();
            var aciDenemeleri = new List<Tuple<int, double>>();
            for (int i = 0; i < n; i++)
            {
                // Trial for each station: put the whole misclosure on station i alone, carry again
                // and keep the coordinate closure that remains. The station whose trial leaves the
                // smallest fs is the likeliest place of a single angle error.
                var denenen = (double[])betalar.Clone();
                denenen[i] += fBeta;
                double dy, dx, dSemt;
                AcikTasima(denenen, kenarlar, yb, xb, baslangicSemti, out dy, out dx, out dSemt);
                double kalanY = yc - dy, kalanX = xc - dx;
                double dzFq, dzFl;
                EnineBoyuna(kalanY, kalanX, out dzFq, out dzFl);
                double dzFs = Math.Sqrt(kalanY * kalanY + kalanX * kalanX);
                // The angle that would make the forward and backward bearings meet at this
                // station: the reverse outgoing bearing minus the incoming bearing.
                double tahmini = Mod400(geriSemt[i] - ileriSemt[i]);
                bool hesaplanan = i > 0 && i < n - 1;
                string dYMetni = "", dXMetni = "", dSMetni = "";
                if (hesaplanan)
                {
                    // For computed points only, the gap between the forward and backward
                    // positions; the smallest gaps mark where the two runs agree.
                    double farkY = ileriY[i] - geriY[i];
                    double farkX = ileriX[i] - geriX[i];
                    double fark = Math.Sqrt(farkY * farkY + farkX * farkX);
                    dYMetni = M(farkY);
                    dXMetni = M(farkX);
                    dSMetni = M(fark);
                    nokraFarklari.Add(Tuple.Create(i, fark));
                }
                // KontrolTemizle cleared the grid, so the row index equals station index i, which
                // the highlighting below relies on.
                var satir = _kontrol.Rows[_kontrol.Rows.Add(
                    noktalar[i + 1] + (hesaplanan ? "" : " (bilinen)"), dYMetni, dXMetni, dSMetni,
                    G(tahmini), G(betalar[i]),
                    (Fark(betalar[i] - tahmini) * 10000.0).ToString("+0.0;-0.0;0", ci),
                    M(dzFq), M(dzFl), M(dzFs),
                    hesaplanan ? M(ileriY[i]) : "", hesaplanan ? M(ileriX[i]) : "",
                    hesaplanan ? M(geriY[i]) : "", hesaplanan ? M(geriX[i]) : "")];
                if (!hesaplanan)
                    satir.DefaultCellStyle.ForeColor = SystemColors.GrayText;
                aciDenemeleri.Add(Tuple.Create(i, dzFs));
            }
            // İleri ve geri açılımın en iyi uyuştuğu üç nokta
            foreach (var uyum in nokraFarklari.OrderBy(d => d.Item2).Take(3).ToList())
            {
                // Bold green marks the three computed points whose forward and backward positions
                // agree best.
                _kontrol.Rows[uyum.Item1].DefaultCellStyle.Font = _kalinYazi;
                _kontrol.Rows[uyum.Item1].DefaultCellStyle.ForeColor = Color.DarkGreen;
            }
            // Stations are ordered by the fs left after their single-angle trial; the first one is
            // the angle hypothesis.
            var siralama = aciDenemeleri.OrderBy(v => v.Item2).ToList();
            int enIyi = siralama[0].Item1;

            // Açı kapanması eşit dağıtıldıktan sonra kalan koordinat kapanması
            var dagitilmis = betalar.Select(b => b + fBeta / n).ToArray();
            // Baseline: fβ is spread equally over all angles, and the closure that remains is what
            // a leg error would have to explain.
            double dagY, dagX, bosSemt;
            AcikTasima(dagitilmis, kenarlar, yb, xb, baslangicSemti, out dagY, out dagX, out bosSemt);
            double kalY = yc - dagY, kalX = xc - dagX;
            double kalFs = Math.Sqrt(kalY * kalY + kalX * kalX);
            double dagFq, dagFl;
            EnineBoyuna(kalY, kalX, out dagFq, out dagFl);

            // The angle hypothesis closure is split into fq and fl for the message.
            var tekHata = (double[])betalar.Clone();
            tekHata[enIyi] += fBeta;
            double tekY, tekX;
            AcikTasima(tekHata, kenarlar, yb, xb, baslangicSemti, out tekY, out tekX, out bosSemt);
            double tekFq, tekFl;
            EnineBoyuna(yc - tekY, xc - tekX, out tekFq, out tekFl);

            // The cc limit shown here is 150·√n, the same rule TecvizleriYaz applies.
            string genel = string.Format(ci,
                "Açı kapanması fβ = {0:+0.0;-0.0} cc (sınır {1:0.0} cc). Hata olmasaydı kapanmalar sıfır olurdu. " +
                "Açı kapanması açılara eşit dağıtılırsa: enine fq = {2} m, boyuna fl = {3} m, fs = {4} m.",
                fBeta * 10000.0, 150.0 * Math.Sqrt(n), M(dagFq), M(dagFl), M(kalFs));
            string aciVarsayimi = string.Format(ci,
                "açı hatası {0} noktasında {1:+0.0;-0.0} cc: açı {2} g yerine {3} g alınırsa enine hata {4} m, boyuna hata {5} m, fs {6} m olur.",
                noktalar[enIyi + 1], -fBeta * 10000.0, G(betalar[enIyi]), G(Mod400(betalar[enIyi] + fBeta)),
                M(tekFq), M(tekFl), M(siralama[0].Item2));
            // The runner-up is reported as indistinguishable when its fs is below 1.5 times the
            // best plus 5 mm; for a best of 0.010 m, a second of 0.018 m is below 0.020 m and is
            // reported.
            if (siralama.Count > 1 && siralama[1].Item2 < 1.5 * siralama[0].Item2 + 0.005)
                aciVarsayimi += string.Format(ci, " {0} noktası da benzer sonuç veriyor (fs {1} m); ikisi ayırt edilemiyor.",
                    noktalar[siralama[1].Item1 + 1], M(siralama[1].Item2));

            // Kenar hatası: kalan kapanmaya en paralel kenar
            string kenarVarsayimi = null;
            double kenarFs = double.MaxValue;
            // A leg hypothesis is formed only when some closure remains after equal distribution.
            if (kalFs > 1e-6)
            {
                double kapanmaSemti = Mod400(Math.Atan2(kalY, kalX) * 200.0 / Math.PI);
                int kenarIndisi = -1;
                double enKucukSapma = double.MaxValue;
                double kenarSemti = 0;
                semt = baslangicSemti;
                for (int i = 0; i < kenarlar.Length; i++)
                {
                    semt = Mod400(semt + dagitilmis[i] - 200.0);
                    // The direction difference is folded to 0–100 g, so parallel and opposite
                    // directions both count as aligned: a leg at 50 g and a closure at 250 g give
                    // 2·(−200), which folds to 0.
                    double sapma = Math.Abs(Fark(2.0 * (semt - kapanmaSemti)) / 2.0);
                    if (sapma < enKucukSapma)
                    {
                        enKucukSapma = sapma;
                        kenarIndisi = i;
                        kenarSemti = semt;
                    }
                }
                double teta = kenarSemti * Math.PI / 200.0;
                double sin = Math.Sin(teta), cos = Math.Cos(teta);
                // The closure component along the chosen leg is the length change that would
                // absorb it; the perpendicular remainder is what this hypothesis cannot explain.
                double uzama = kalY * sin + kalX * cos;
                double kFq, kFl;
                EnineBoyuna(kalY - uzama * sin, kalX - uzama * cos, out kFq, out kFl);
                kenarFs = Math.Sqrt(kFq * kFq + kFl * kFl);
                kenarVarsayimi = string.Format(ci,
                    "kenar hatası {0} - {1} kenarında (açılar dağıtıldıktan sonra kalan kapanmaya paralel, sapma {2:0.0} g): " +
                    "kenar {3} m yerine {4} m ({5:+0.000;-0.000} m) alınırsa enine hata {6} m, boyuna hata {7} m, fs {8} m olur.",
                    noktalar[kenarIndisi + 1], noktalar[kenarIndisi + 2], enKucukSapma,
                    M(kenarlar[kenarIndisi] / olcek), M((kenarlar[kenarIndisi] + uzama) / olcek), uzama / olcek,
                    M(kFq), M(kFl), M(kenarFs));
            }
            // The angle hypothesis wins when there is no leg hypothesis, when its fs is at most
            // half of the equal-distribution closure, or when it is no worse than the leg
            // hypothesis.
            bool aciOlasi = kenarVarsayimi == null || siralama[0].Item2 <= 0.5 * kalFs || siralama[0].Item2 <= kenarFs;
            // Pink marks the angle error cell and the three closure cells of the chosen station's
            // row.
            if (aciOlasi)
                foreach (int k in new[] { 6, 7, 8, 9 })
                    _kontrol.Rows[enIyi].Cells[k].Style.BackColor = Color.MistyRose;
            string metin = genel + "\r\nEn olası: " + (aciOlasi ? aciVarsayimi + " (satır pembe)" : kenarVarsayimi);
            if (kenarVarsayimi != null)
                metin += "\r\nDiğer varsayım: " + (aciOlasi ? kenarVarsayimi : aciVarsayimi);
            // Only a completed check enables the tab.
            _kontrolSayfa.Enabled = true;
            _kontrolDurum.Text = metin;
        }

        // Açılar ve kenarlarla düzeltmesiz taşıma; son noktanın koordinatı ve son semt döner
        private static void AcikTasima(double[] betalar, double[] kenarlar, double yb, double xb, double baslangicSemti,
                                       out double y, out double x, out double sonSemt)
        {
            // Angles are applied at every station, but legs only while one exists, so with n
            // angles and n−1 legs the last angle only turns the closing bearing.
            y = yb;
            x = xb;
            double semt = baslangicSemti;
            for (int i = 0; i < betalar.Length; i++)
            {
                semt = Mod400(semt + betalar[i] - 200.0);
                if (i < kenarlar.Length)
                {
                    double teta = semt * Math.PI / 200.0;
                    y += kenarlar[i] * Math.Sin(teta);
                    x += kenarlar[i] * Math.Cos(teta);
                }
            }
            sonSemt = semt;
        }

        // Açık poligon: bitişte bilinen nokta olmadığından ölçüler düzeltilmeden taşınır
        private void AcikPoligonHesapla(List<string> noktalar, double olcek)
        {
            // Open traverse: n points, of which the first two are known, then n−2 stations, each
            // with an angle and an outgoing leg up to the last point.
            int n = noktalar.Count;
            var bilinenler = new[] { noktalar[0], noktalar[1] };
            var eksik = bilinenler.Where(no => { double y, x; return !KoordinatBul(no, out y, out x); })
                .Distinct().ToList();
            if (eksik.Count > 0)
            {
                _hesapOzet.Text = "Başlangıç noktalarının koordinatları eksik: " + string.Join(", ", eksik) +
                    ". Koordinatlar sayfasına gerçek koordinat olarak girin ya da ekrandan alın.";
                return;
            }
            double y0, x0, y1, x1;
            KoordinatBul(noktalar[0], out y0, out x0);
            KoordinatBul(noktalar[1], out y1, out x1);
            int kenarSayisi = n - 2;
            var kenarlar = new double[kenarSayisi];
            var betalar = new double[kenarSayisi];
            for (int i = 0; i < kenarSayisi; i++)
            {
                var aci = Sayi(_hesap.Rows[2 * (i + 1)], HAci);
                if (!aci.HasValue) { _hesapOzet.Text = noktalar[i + 1] + " noktasının kırılma açısı eksik."; return; }
                betalar[i] = aci.Value;
                var kenarHucresi = _hesap.Rows[2 * (i + 1) + 1].Cells[HKenar];
                var kenar = Sayi(_hesap.Rows[2 * (i + 1) + 1], HKenar);
                if (!kenar.HasValue || kenar.Value <= 0) { _hesapOzet.Text = noktalar[i + 1] + " - " + noktalar[i + 2] + " kenarı eksik."; return; }
                kenarlar[i] = kenar.Value * olcek;
                kenarHucresi.ToolTipText = olcek != 1 ? "Hesapta kullanılan: " + M(kenar.Value) + " × " +
                    olcek.ToString("0.0000000000", CultureInfo.InvariantCulture) + " = " + M(kenarlar[i]) + " m" : "";
            }
            double vbas = Semt(y0, x0, y1, x1);
            _hesap.Rows[1].Cells[HSemt].Value = G(vbas);
            double alfa = vbas;
            // Running sums of the rounded millimetre components for the totals row.
            long ToplamMm = 0, ToplamMx = 0;
            var dyMm = new long[kenarSayisi];
            var dxMm = new long[kenarSayisi];
            double sonY = y1, sonX = x1;
            var noktalarTablo = new List<Tuple<string, double, double>>();
            for (int i = 0; i < kenarSayisi; i++)
            {
                alfa = Mod400(alfa + betalar[i] - 200.0);
                double teta = alfa * Math.PI / 200.0;
                dyMm[i] = (long)Math.Round(kenarlar[i] * Math.Sin(teta) * 1000.0);
                dxMm[i] = (long)Math.Round(kenarlar[i] * Math.Cos(teta) * 1000.0);
                ToplamMm += dyMm[i];
                ToplamMx += dxMm[i];
                var bilgi = _hesap.Rows[2 * (i + 1) + 1];
                bilgi.Cells[HSemt].Value = G(alfa);
                bilgi.Cells[HDy].Value = M(dyMm[i] / 1000.0);
                bilgi.Cells[HDx].Value = M(dxMm[i] / 1000.0);
                // No closure is available, so coordinates are plain sums of the rounded
                // components, and every point from the third on is stored as computed, the last
                // one included.
                sonY += dyMm[i] / 1000.0;
                sonX += dxMm[i] / 1000.0;
                noktalarTablo.Add(Tuple.Create(noktalar[i + 2], sonY, sonX));
            }
            for (int s = 0; s < n; s++)
            {
                var nokta = _hesap.Rows[2 * s];
                double ny, nx;
                if (s < 2) KoordinatBul(noktalar[s], out ny, out nx);
                else { ny = noktalarTablo[s - 2].Item2; nx = noktalarTablo[s - 2].Item3; }
                nokta.Cells[HY].Value = M(ny);
                nokta.Cells[HX].Value = M(nx);
            }
            // A single totals row holds the final bearing, Σs and the Δ sums; open traverses have
            // no closure row.
            var toplamSatiri = _hesap.Rows.Add();
            var ozetToplam = _hesap.Rows[toplamSatiri];
            foreach (DataGridViewCell hucre in ozetToplam.Cells)
            {
                hucre.ReadOnly = true;
                hucre.Style.BackColor = RenkToplam;
                hucre.Style.Font = _kalinYazi;
            }
            ozetToplam.Cells[HAci].Value = G(alfa);
            ozetToplam.Cells[HKenar].Value = M(kenarlar.Sum());
            ozetToplam.Cells[HDy].Value = M(ToplamMm / 1000.0);
            ozetToplam.Cells[HDx].Value = M(ToplamMx / 1000.0);
            _hesapOzet.Text = string.Format(CultureInfo.InvariantCulture,
                "Açık poligon: başlangıç semti ({0}→{1}) = {2} g      İstasyon sayısı n = {3}      " +
                "Hesaplanan nokta sayısı = {4}\r\n[s] = {5:0.000} m      Son nokta {6}: Y = {7:0.000}  X = {8:0.000}\r\n" +
                "Bitişte bilinen nokta olmadığından açı ve koordinat kapanması denetlenemez; ölçüler düzeltilmeden kullanılmıştır.",
                noktalar[0], noktalar[1], G(vbas), kenarSayisi, noktalarTablo.Count, kenarlar.Sum(),
                noktalar[n - 1], sonY, sonX);
            if (olcek != 1)
                _hesapOzet.Text += "      (kenarlar girilen ölçek " + olcek.ToString("0.0000000000", CultureInfo.InvariantCulture) + " ile çarpıldı)";
            KoordinatlariAktar(noktalarTablo);
        }

        // Madde 27 tecvizleri: Fβ = 1,5ᶜ·√n; FQ = 0,05 + 0,15·√S[km]; FL = 0,05 + 0,04·√(n−1); FS = √(FQ² + FL²)
        private void TecvizleriYaz(int n, double aciKapanmasiGrad, double fy, double fx, double bcY, double bcX,
                                   double toplamS, double toplamDy, double toplamDx)
        {
            // Adds one result row with its verdict coloured green or red.
            void Satir(string kontrol, string hata, string sinir, bool uygun)
            {
                var satir = _tecvizTablosu.Rows[_tecvizTablosu.Rows.Add(
                    kontrol, hata, sinir, uygun ? "Uygun" : "SINIRI AŞIYOR")];
                satir.Cells[3].Style.ForeColor = uygun ? Color.DarkGreen : Color.Firebrick;
                satir.Cells[3].Style.Font = _kalinYazi;
            }
            _tecvizTablosu.Rows.Clear();
            double bc = Math.Sqrt(bcY * bcY + bcX * bcX);
            // The same along/across split as EnineBoyuna in KontrolHesapla.
            double fl = bc > 1e-9 ? (fy * bcY + fx * bcX) / bc : Math.Sqrt(fy * fy + fx * fx);
            double fq = bc > 1e-9 ? (fy * bcX - fx * bcY) / bc : 0.0;
            // Limits: n = 4 gives Fβ = 300 cc; S = 2000 m gives FQ = 0.05 + 0.15·√2 ≈ 0.262 m; and
            // with n = 5, FL = 0.05 + 0.04·2 = 0.130 m, so FS ≈ 0.292 m.
            double fsMaks = 150.0 * Math.Sqrt(n);
            double fqMaks = 0.05 + 0.15 * Math.Sqrt(toplamS / 1000.0);
            double flMaks = 0.05 + 0.04 * Math.Sqrt(Math.Max(0, n - 1));
            var ci = CultureInfo.InvariantCulture;
            Satir("Açı kapanması  fβ  ≤  Fβ = 1,5ᶜ·√n   (n = " + n + ")",
                  (aciKapanmasiGrad * 10000.0).ToString("0.0", ci) + " cc", fsMaks.ToString("0.0", ci) + " cc",
                  Math.Abs(aciKapanmasiGrad * 10000.0) <= fsMaks);
            double fsHata = Math.Sqrt(fy * fy + fx * fx), fsSinir = Math.Sqrt(fqMaks * fqMaks + flMaks * flMaks);
            Satir("Konum hatası  fs = √(fy² + fx²)  ≤  FS = √(FQ² + FL²)",
                  fsHata.ToString("0.000", ci) + " m", fsSinir.ToString("0.000", ci) + " m", fsHata <= fsSinir);
            Satir("Enine hata  fq = (fy·[Δx] − fx·[Δy]) / S  ≤  FQ = 0,05 + 0,15·√S[km]   (S = " +
                  (toplamS / 1000.0).ToString("0.000", ci) + " km)",
                  fq.ToString("0.000", ci) + " m", fqMaks.ToString("0.000", ci) + " m", Math.Abs(fq) <= fqMaks);
            Satir("Boyuna hata  fl = (fy·[Δy] + fx·[Δx]) / S  ≤  FL = 0,05 + 0,04·√(n−1)",
                  fl.ToString("0.000", ci) + " m", flMaks.ToString("0.000", ci) + " m", Math.Abs(fl) <= flMaks);
            // Hesaplanan ölçek: bilinen B–C uzunluğunun ölçekten arındırılmış taşınan uzunluğa oranı
            double tbc = Math.Sqrt(toplamDy * toplamDy + toplamDx * toplamDx);
            // Example: a known B–C length of 1000.100 m and a carried unscaled length of 1000.000
            // m give 1.0001000000, which can be copied into the entered scale.
            if (tbc > 1e-9)
            {
                string olcek = (bc / tbc).ToString("0.0000000000", ci);
                _hesaplananOlcek.Text = olcek;
                _tecvizTablosu.Rows[_tecvizTablosu.Rows.Add("Hesaplanan ölçek  k = bilinen B–C uzunluğu / √([Δy]² + [Δx]²)  (ölçek uygulanmadan)",
                    olcek, "—", "Bilgi")].Cells[3].Style.ForeColor = Color.DarkBlue;
            }
        }

        // =====================================================================
        // Yeni hesap / Aç / Kaydet — .pol dosyası: bütün sayfalar (karne, koordinatlar, hesap, silsile)
        // =====================================================================
        private bool DosyaKaydet()
        {
            // Returns true only when the file was written, which lets YeniHesap stop when the user
            // cancels the save.
            using (var dlg = new SaveFileDialog
            {
                Title = "Poligon Hesabını Kaydet",
                Filter = "Poligon hesabı (*.pol)|*.pol",
                FileName = _dosyaYolu != null ? Path.GetFileName(_dosyaYolu) : "poligon.pol"
            })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return false;
                try
                {
                    string metin = PolMetni();
                    // The saved text becomes the new snapshot for detecting unsaved changes.
                    File.WriteAllText(dlg.FileName, metin, new UTF8Encoding(false));
                    _kayitliMetin = metin;
                    _dosyaYolu = dlg.FileName;
                    Text = "Poligon Hesabı - " + Path.GetFileName(_dosyaYolu);
                    return true;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Dosya kaydedilemedi: " + e.Message, "Poligon Hesabı", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
        }

        private void YeniHesap()
        {
            // Changes count as unsaved when the current .pol text differs from the last saved or
            // loaded snapshot.
            if (_kayitliMetin != null && PolMetni() != _kayitliMetin)
            {
                var sonuc = MessageBox.Show(this, "Mevcut poligon hesabında kaydedilmemiş değişiklikler var. Kaydedilsin mi?",
                    "Yeni Poligon Hesabı", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (sonuc == DialogResult.Cancel || (sonuc == DialogResult.Yes && !DosyaKaydet()))
                    return;
            }
            // All grids and inputs are reset with events suppressed, then recalculated once below.
            _guncelleniyor = true;
            try
            {
                _karne.Rows.Clear();
                _koordinatlar.Rows.Clear();
                SilsileTemizle();
                HesapTablosunuKur(new List<string[]>());
                _girilenOlcek.Text = "1";
                _girilenOlcek.BackColor = SystemColors.Window;
                _poligonTuru.SelectedIndex = 0;
                _tarih.Value = DateTime.Today;
            }
            finally
            {
                _guncelleniyor = false;
            }
            _hesabaBagli = false;
            // Called after the flag is released, so the empty grid and the labels follow the
            // default type.
            PoligonTuruDegisti();
            _tecvizTablosu.Rows.Clear();
            _hesaplananOlcek.Text = "";
            KontrolTemizle();
            KarneHesapla();
            SilsileHesapla();
            _dosyaYolu = null;
            Text = "Poligon Hesabı";
            _hesapOzet.Text = "Karne sayfasında ölçüleri girin (ya da Excel'den yapıştırın) ve Hesaba Aktar'a basın. Bilinen 4 noktanın koordinatlarını Koordinatlar sayfasına girin.";
            _koordinatDurum.Text = "Gerçek (bilinen) koordinatlar kalın, hesaplananlar normal yazılır. Elle girilen ya da ekrandan alınan noktalar gerçek sayılır.";
            _sekmeler.SelectedIndex = 0;
            // The fresh state becomes the snapshot, so a new empty calculation does not ask to be
            // saved.
            _kayitliMetin = PolMetni();
        }

        /// <summary>
        /// Replaces tabs and line breaks with spaces, so each value stays in one tab-separated
        /// field on one line.
        /// </summary>
        private static string Temiz(object deger)
        {
            return (Convert.ToString(deger) ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// Sections in order: header, [KARNE] (the six input columns), [KOORDINATLAR], [HESAP]
        /// (user inputs only), [SILSILE], [SILSILE_SECIM] and [DURUM]. Computed columns are not
        /// saved; they are rebuilt on load.
        /// </summary>
        public string PolMetni()
        {
            var sb = new StringBuilder();
            // PolYukle only checks that the first line begins with #XMLTOKTB POLIGON.
            sb.AppendLine("#XMLTOKTB POLIGON 2");
            sb.AppendLine("[KARNE]");
            foreach (DataGridViewRow satir in _karne.Rows)
                if (!satir.IsNewRow)
                    sb.AppendLine(string.Join("\t", new[] { KDurulan, KBakilan, KDurum1, KDurum2, KMesafe1, KMesafe2 }.Select(k => Temiz(satir.Cells[k].Value))));
            sb.AppendLine("[KOORDINATLAR]");
            foreach (DataGridViewRow satir in _koordinatlar.Rows)
                if (!satir.IsNewRow)
                    sb.AppendLine(string.Join("\t", new[] { CNo, CY, CX, CDurum }.Select(k => Temiz(satir.Cells[k].Value))));
            sb.AppendLine("[HESAP]");
            foreach (var nokta in HesapGirdileri())
                sb.AppendLine(string.Join("\t", nokta.Select(Temiz)));
            SilsileMetniniYaz(sb);
            sb.AppendLine("[DURUM]");
            sb.AppendLine("HesabaBagli\t" + (_hesabaBagli ? "1" : "0"));
            sb.AppendLine("Tur\t" + (AcikPoligon ? "Acik" : "Dayali"));
            sb.AppendLine("Tarih\t" + _tarih.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            sb.AppendLine("Olcek\t" + Temiz(_girilenOlcek.Text.Trim()));
            return sb.ToString();
        }

        private void DosyaAc()
        {
            using (var dlg = new OpenFileDialog { Title = "Poligon Hesabı Aç", Filter = "Poligon hesabı (*.pol)|*.pol|Tüm dosyalar (*.*)|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    PolYukle(File.ReadAllText(dlg.FileName, Encoding.UTF8));
                    // The snapshot is taken from the form after loading rather than from the file
                    // text, so later comparisons set PolMetni output against PolMetni output.
                    _kayitliMetin = PolMetni();
                    _dosyaYolu = dlg.FileName;
                    Text = "Poligon Hesabı - " + Path.GetFileName(_dosyaYolu);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Dosya açılamadı: " + e.Message, "Poligon Hesabı", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public void PolYukle(string metin)
        {
            // Unknown sections and unknown DURUM keys are ignored, and Al returns an empty string
            // for missing fields, so short lines load as partly empty rows.
            string[] satirlar = metin.Replace("\r\n", "\n").Split('\n');
            if (satirlar.Length == 0 || !satirlar[0].StartsWith("#XMLTOKTB POLIGON"))
                throw new InvalidDataException("Bu bir poligon hesabı (.pol) dosyası değil.");
            // Setting the type or the scale here raises their change events, which return early
            // while _guncelleniyor is set.
            _guncelleniyor = true;
            bool hesabaBagli = false;
            var hesapNoktalari = new List<string[]>();
            try
            {
                _karne.Rows.Clear();
                _koordinatlar.Rows.Clear();
                SilsileTemizle();
                _girilenOlcek.Text = "1";
                _poligonTuru.SelectedIndex = 0;
                string bolum = null;
                foreach (string satir in satirlar.Skip(1))
                {
                    if (satir.Length == 0)
                        continue;
                    if (satir.StartsWith("[") && satir.EndsWith("]"))
                    {
                        bolum = satir;
                        continue;
                    }
                    string[] p = satir.Split('\t');
                    string Al(int i) { return i < p.Length ? p[i] : ""; }
                    switch (bolum)
                    {
                        case "[KARNE]":
                            _karne.Rows.Add(Al(0), Al(1), Al(2), Al(3), Al(4), Al(5));
                            break;
                        case "[KOORDINATLAR]":
                            var kk = _koordinatlar.Rows[_koordinatlar.Rows.Add(Al(0), Al(1), Al(2), Al(3))];
                            // Rows marked Hesaplanan keep the normal font; every other row is made
                            // known.
                            if (Al(3) == Hesaplanan)
                                kk.DefaultCellStyle.Font = null;
                            else
                                GercekYap(kk);
                            break;
                        case "[HESAP]":
                            hesapNoktalari.Add(new[] { Al(0), Al(1), Al(2) });
                            break;
                        case "[SILSILE]":
                        case "[SILSILE_SECIM]":
                            SilsileSatiriniYukle(bolum, p);
                            break;
                        case "[DURUM]":
                            if (Al(0) == "HesabaBagli") hesabaBagli = Al(1) == "1";
                            else if (Al(0) == "Tur") _poligonTuru.SelectedIndex = Al(1) == "Acik" ? 1 : 0;
                            else if (Al(0) == "Tarih") { DateTime t; if (DateTime.TryParseExact(Al(1), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out t)) _tarih.Value = t; }
                            else if (Al(0) == "Olcek" && Al(1).Length > 0) _girilenOlcek.Text = Al(1);
                            break;
                    }
                }
                HesapTablosunuKur(hesapNoktalari);     // tür okunduktan sonra kurulur
            }
            finally
            {
                _guncelleniyor = false;
            }
            // The link flag is restored after loading; a linked file is transferred again from its
            // karne, which replaces the saved [HESAP] values.
            _hesabaBagli = hesabaBagli;
            KarneHesapla();
            SilsileHesapla();
            if (hesabaBagli)
                HesabaAktar(false);
            else
                PoligonHesapla();
            _sekmeler.SelectedIndex = 0;
        }

        // Koordinatlar NCN olarak kaydedilir (Z = 0)
        private void NcnKaydet()
        {
            // Exports every row whose Y and X parse, computed or known, with Z set to 0.
            var noktalar = new List<NoktaKaydi>();
            foreach (DataGridViewRow satir in _koordinatlar.Rows)
            {
                if (satir.IsNewRow)
                    continue;
                var y = Sayi(satir, CY);
                var x = Sayi(satir, CX);
                if (y.HasValue && x.HasValue)
                    noktalar.Add(new NoktaKaydi { Ad = Metin(satir, CNo), Y = y.Value, X = x.Value, Z = 0 });
            }
            if (noktalar.Count == 0)
            {
                MessageBox.Show("Kaydedilecek koordinat yok.", "Kaydet (NCN)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var dlg = new SaveFileDialog
            {
                Title = "Koordinatları NCN Olarak Kaydet", Filter = "NCN (*.ncn)|*.ncn",
                FileName = _dosyaYolu != null ? Path.GetFileNameWithoutExtension(_dosyaYolu) + ".ncn" : "poligon.ncn"
            })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    NcnDosyasi.Yaz(noktalar, dlg.FileName);
                    _koordinatDurum.Text = noktalar.Count + " nokta NCN olarak kaydedildi (Z = 0): " + dlg.FileName;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Dosya kaydedilemedi: " + e.Message, "Kaydet (NCN)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        // =====================================================================
        // Koordinatlar: gerçek / hesaplanan ayrımı ve çizime aktarma
        // =====================================================================
        private void GercekYap(DataGridViewRow satir)
        {
            // Marks a row as known and bold, so KoordinatlariAktar will not overwrite it
            // afterwards.
            satir.Cells[CDurum].Value = Gercek;
            satir.DefaultCellStyle.Font = _kalinYazi;
        }

        // Hesaplanan koordinatlar koordinatlar tablosuna yazılır; hesap yeniden yapılırsa güncellenir,
        // elle girilen (gerçek) noktalara dokunulmaz
        private void KoordinatlariAktar(List<Tuple<string, double, double>> hesaplananlar)
        {
            // First drops computed rows whose point is no longer produced, iterating backwards so
            // that removals do not shift rows not yet visited.
            var hesaplananAdlar = new HashSet<string>(hesaplananlar.Select(h => h.Item1));
            for (int i = _koordinatlar.Rows.Count - 1; i >= 0; i--)
            {
                var satir = _koordinatlar.Rows[i];
                if (!satir.IsNewRow && Metin(satir, CDurum) == Hesaplanan && !hesaplananAdlar.Contains(Metin(satir, CNo)))
                    _koordinatlar.Rows.RemoveAt(i);
            }
            foreach (var h in hesaplananlar)
            {
                // Matched by point number; a known row with the same number wins, and the computed
                // value is discarded.
                var satir = _koordinatlar.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => !r.IsNewRow && Metin(r, CNo) == h.Item1);
                if (satir != null && Metin(satir, CDurum) != Hesaplanan)
                    continue;                              // elle girilen ya da ekrandan alınan nokta: dokunulmaz
                if (satir == null)
                    satir = _koordinatlar.Rows[_koordinatlar.Rows.Add()];
                satir.Cells[CNo].Value = h.Item1;
                satir.Cells[CY].Value = M(h.Item2);
                satir.Cells[CX].Value = M(h.Item3);
                satir.Cells[CDurum].Value = Hesaplanan;
                satir.DefaultCellStyle.Font = null;
            }
        }

        // Çizimde tıklandıkça her nokta gerçek koordinat olarak koordinatlar tablosuna eklenir
        private void EkrandanAlBaslat()
        {
            // The owning window is activated and the panel focused, so the next clicks land in the
            // drawing.
            _ekrandanAliniyor = true;
            _panel.NoktaAlmayaBasla(true);
            _koordinatDurum.Text = "Ekrandan Al: çizimdeki noktaları tıklayın (her nokta gerçek koordinat olarak eklenir). Bitirmek için çizimde sağ tık ya da Esc.";
            Owner?.Activate();
            _panel.Focus();
        }

        private void Panel_NoktaTiklandi(double x, double y)
        {
            if (!_ekrandanAliniyor)
                return;
            // The search radius is 8 divided by the view's Olcek; the nearest point object within
            // it that is on a visible layer, or has no layer, is taken.
            double tolerans = 8.0 / _panel.Gorunum.Olcek;
            var nokta = _panel.Nesneler.OfType<NoktaNesnesi>().Where(n => n.Tabaka == null || n.Tabaka.Gorunur)
                .OrderBy(n => (n.X - x) * (n.X - x) + (n.Y - y) * (n.Y - y)).FirstOrDefault(n => Math.Sqrt((n.X - x) * (n.X - x) + (n.Y - y) * (n.Y - y)) <= tolerans);
            if (nokta == null)
            {
                _koordinatDurum.Text = "Ekrandan Al: tıklanan yerde nokta objesi yok. Bir noktanın üzerine tıklayın.";
                return;
            }
            _guncelleniyor = true;
            try
            {
                // Unnamed points are stored as "?", so picking several unnamed points overwrites
                // the same row.
                string no = string.IsNullOrWhiteSpace(nokta.NoktaAdi) ? "?" : nokta.NoktaAdi;
                var satir = _koordinatlar.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => !r.IsNewRow && Metin(r, CNo) == no)
                    ?? _koordinatlar.Rows[_koordinatlar.Rows.Add()];
                satir.Cells[CNo].Value = no;
                // The drawing's X goes to the Y (rightward) column and its Y to the X (upward)
                // column, matching the column headings.
                satir.Cells[CY].Value = M(nokta.X);
                satir.Cells[CX].Value = M(nokta.Y);
                GercekYap(satir);
                _koordinatDurum.Text = "Ekrandan Al: " + no + " noktası alındı. Başka nokta tıklayın ya da sağ tıkla bitirin.";
            }
            finally
            {
                _guncelleniyor = false;
            }
            // One recalculation runs after the row has been written with events suppressed.
            PoligonHesapla();
        }

        private void Panel_NoktaAlmaBitti(object sender, EventArgs e)
        {
            if (!_ekrandanAliniyor)
                return;
            _ekrandanAliniyor = false;
            _koordinatDurum.Text = "Gerçek (bilinen) koordinatlar kalın, hesaplananlar normal yazılır.";
            // Picking ends by activating this form again.
            Activate();
        }

        // Aynı ada sahip mevcut nokta objesi güncellenir; sabit (bilinen) noktalar kırmızı gösterilir
        private void CizimeAktar()
        {
            // Creates or moves point objects by name; the first object with the same name is
            // updated. Known rows get the red override, while computed rows lose any override.
            int sabit = 0, hesaplanan = 0;
            foreach (DataGridViewRow satir in _koordinatlar.Rows)
            {
                if (satir.IsNewRow)
                    continue;
                string no = Metin(satir, CNo);
                var y = Sayi(satir, CY);
                var x = Sayi(satir, CX);
                if (no.Length == 0 || !y.HasValue || !x.HasValue)
                    continue;
                bool gercek = Metin(satir, CDurum) != Hesaplanan;
                var mevcut = _panel.Nesneler.OfType<NoktaNesnesi>().FirstOrDefault(n => n.NoktaAdi == no);
                if (mevcut == null)
                {
                    mevcut = new NoktaNesnesi { NoktaAdi = no };
                    _panel.Nesneler.Add(mevcut);
                }
                mevcut.X = y.Value;
                mevcut.Y = x.Value;
                mevcut.OzelRenk = gercek ? (Color?)SabitNoktaRengi : null;
                if (gercek) sabit++; else hesaplanan++;
            }
            // Records the change with the panel and repaints once, after all points are written.
            _panel.DegisiklikKaydet();
            _panel.Invalidate();
            _koordinatDurum.Text = (sabit + hesaplanan) + " nokta çizime aktarıldı: " + sabit + " sabit (kırmızı), " +
                                   hesaplanan + " hesaplanan. Aynı numaralı nokta varsa yeri güncellendi.";
        }

        // =====================================================================
        // Silsile sayfası: ham ölçüler, açı ölçüleri ve istasyon özeti
        // =====================================================================
        private TabPage SilsileSayfasiniOlustur()
        {
            // Builds the Silsile tab: editable raw readings on top, with the formed angles (and
            // their Kullan checkbox) and the per-station summary below.
            foreach (string baslik in new[] { "DN (Durulan)", "BN (Bakılan)", "Durum", "Tarih",
                                              "Yatay Açı (g)", "Düşey Açı (g)", "Eğik Mesafe (m)", "Yatay Mesafe (m)" })
                KolonEkle(_silsileHam, baslik, false, baslik == "Tarih" ? 14 : 9);
            KolonEkle(_silsileAcilar, "Durulan", true, 9);
            KolonEkle(_silsileAcilar, "Silsile", true, 6);
            KolonEkle(_silsileAcilar, "Durum", true, 6);
            KolonEkle(_silsileAcilar, "Geri Nokta", true, 9);
            KolonEkle(_silsileAcilar, "Geri Doğrultu (g)", true, 10);
            KolonEkle(_silsileAcilar, "İleri Nokta", true, 9);
            KolonEkle(_silsileAcilar, "İleri Doğrultu (g)", true, 10);
            KolonEkle(_silsileAcilar, "Açı (g)", true, 10);
            KolonEkle(_silsileAcilar, "Fark (cc)", true, 8);
            // The only editable column of _silsileAcilar; SilsileTablolariniDoldur opens each
            // row's cell explicitly.
            _silsileAcilar.Columns.Add(new DataGridViewCheckBoxColumn
            {
                HeaderText = "Kullan", FillWeight = 6, SortMode = DataGridViewColumnSortMode.NotSortable
            });
            _silsileAcilar.AllowUserToAddRows = false;
            _silsileAcilar.AllowUserToDeleteRows = false;
            _silsileAcilar.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            foreach (string baslik in new[] { "Durulan", "Geri", "İleri", "Ölçü", "Kesin Açı (g)", "m (cc)",
                                              "Geri Kenar (m)", "İleri Kenar (m)", "Not" })
                KolonEkle(_silsileOzet, baslik, true, baslik == "Kesin Açı (g)" || baslik.EndsWith("(m)") ? 11 : (baslik == "Not" ? 14 : 7));
            _silsileOzet.Columns[3].ToolTipText = "kullanılan / toplam açı ölçüsü";
            _silsileOzet.Columns[5].ToolTipText = "Kesin açının ortalama hatası: √([vv] / (n − 1))";
            _silsileOzet.AllowUserToAddRows = false;
            _silsileOzet.AllowUserToDeleteRows = false;
            _silsileOzet.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            var arac = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            arac.Items.Add(new ToolStripButton("Excel'den Yapıştır", null, (s, e) => SilsileYapistir())
            {
                ToolTipText = "Panodaki tabloyu (başlık satırı olabilir) ham ölçü tablosunun yerine yapıştırır"
            });
            arac.Items.Add(new ToolStripButton("Satır Sil", null, (s, e) => SatirlariSil(_silsileHam)));
            arac.Items.Add(new ToolStripButton("Temizle", null, (s, e) => { SilsileTemizle(); SilsileHesapla(); }));
            arac.Items.Add(new ToolStripSeparator());
            arac.Items.Add(new ToolStripButton("Seçili Ölçüleri Çıkar", null, (s, e) => SeciliAcilariKullan(false))
            {
                ToolTipText = "Açı ölçüleri tablosunda seçili ölçüleri hesaptan çıkarır (Delete)"
            });
            arac.Items.Add(new ToolStripButton("Geri Al (Kullan)", null, (s, e) => SeciliAcilariKullan(true))
            {
                ToolTipText = "Seçili ölçüleri yeniden hesaba katar"
            });
            arac.Items.Add(new ToolStripButton("Geri / İleri Değiştir", null, (s, e) => SeciliIstasyonlariTersCevir())
            {
                ToolTipText = "Özet tablosunda seçili istasyonun geri ve ileri noktasını değiştirir"
            });
            arac.Items.Add(new ToolStripSeparator());
            var karneyeYaz = new ToolStripButton("Karneye Yaz", null, (s, e) => SilsileKarneyeYaz())
            {
                ToolTipText = "Kesin açıları ve kenarları karneye yazar", Font = new Font(arac.Font, FontStyle.Bold)
            };
            arac.Items.Add(karneyeYaz);

            var altBolum = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical };
            altBolum.Panel1.Controls.Add(_silsileAcilar);
            altBolum.Panel1.Controls.Add(new Label
            {
                Text = "Açı Ölçüleri (farkı büyük olanı Kullan işaretini kaldırarak ya da Delete ile hesaptan çıkarın)",
                Dock = DockStyle.Top, Height = 20, Padding = new Padding(4, 3, 0, 0), Font = new Font(Font, FontStyle.Bold)
            });
            altBolum.Panel2.Controls.Add(_silsileOzet);
            altBolum.Panel2.Controls.Add(new Label
            {
                Text = "İstasyonlar (karneye yazılacak kesin açılar ve kenarlar)",
                Dock = DockStyle.Top, Height = 20, Padding = new Padding(4, 3, 0, 0), Font = new Font(Font, FontStyle.Bold)
            });
            var bolum = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            bolum.Panel1.Controls.Add(_silsileHam);
            bolum.Panel1.Controls.Add(new Label
            {
                Text = "Ham Silsile Ölçüleri (Excel'den yapıştırın; düzeltilebilir)",
                Dock = DockStyle.Top, Height = 20, Padding = new Padding(4, 3, 0, 0), Font = new Font(Font, FontStyle.Bold)
            });
            bolum.Panel2.Controls.Add(altBolum);
            // Bölme oranları pencere oluşturulunca uygulanır
            bolum.HandleCreated += (s, e) =>
            {
                // SplitterDistance depends on the control's real size, which is known only once
                // the handle exists.
                bolum.SplitterDistance = Math.Max(80, bolum.Height * 2 / 5);
                altBolum.SplitterDistance = Math.Max(200, altBolum.Width * 52 / 100);
            };

            var tabSilsile = new TabPage("Silsile");
            tabSilsile.Controls.Add(bolum);
            tabSilsile.Controls.Add(_silsileDurum);
            tabSilsile.Controls.Add(arac);

            _silsileHam.CellValueChanged += (s, e) => { if (!_guncelleniyor) SilsileHesapla(); };
            _silsileHam.RowsRemoved += (s, e) => { if (!_guncelleniyor) SilsileHesapla(); };
            _silsileAcilar.DataError += (s, e) => e.ThrowException = false;
            _silsileOzet.DataError += (s, e) => e.ThrowException = false;
            _silsileAcilar.CurrentCellDirtyStateChanged += (s, e) =>
            {
                // Commits a checkbox click at once, so CellValueChanged fires without leaving the
                // cell.
                if (_silsileAcilar.IsCurrentCellDirty)
                    _silsileAcilar.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _silsileAcilar.CellValueChanged += (s, e) =>
            {
                if (_silsileGuncelleniyor || e.RowIndex < 0 || e.ColumnIndex != AKullan)
                    return;
                var ol = _silsileAcilar.Rows[e.RowIndex].Tag as SilsileAcisi;
                if (ol == null)
                    return;
                // Only the key is recorded; the rebuilt tables take Kullan from _silsileHaric.
                if (Convert.ToBoolean(_silsileAcilar.Rows[e.RowIndex].Cells[AKullan].Value)) _silsileHaric.Remove(ol.Anahtar);
                else _silsileHaric.Add(ol.Anahtar);
                // Tablo, hücre düzenlemesi bittikten sonra yeniden doldurulur
                BeginInvoke((Action)SilsileHesapla);
            };
            _silsileAcilar.KeyDown += (s, e) =>
            {
                // Delete excludes the selected angles instead of clearing cells.
                if (e.KeyCode == Keys.Delete) { SeciliAcilariKullan(false); e.Handled = true; }
            };
            SilsileHesapla();
            return tabSilsile;
        }

        /// <summary>
        /// Clears the raw readings together with the exclusions and swaps, because both are keyed
        /// by station names and sequence numbers of those readings.
        /// </summary>
        private void SilsileTemizle()
        {
            _silsileHam.Rows.Clear();
            _silsileHaric.Clear();
            _silsileTers.Clear();
        }

        private void SilsileYapistir()
        {
            string panoMetni = Clipboard.GetText();
            if (string.IsNullOrWhiteSpace(panoMetni))
            {
                MessageBox.Show(this, "Panoda tablo yok. Excel'de tabloyu seçip kopyalayın (Ctrl+C).",
                    "Silsile", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The grid always has the placeholder row, so more than one row means data exists.
            if (_silsileHam.Rows.Count > 1)
            {
                if (MessageBox.Show(this, "Mevcut ham ölçüler silinip panodaki tablo yapıştırılsın mı?",
                        "Silsile", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
            }
            _guncelleniyor = true;
            try
            {
                SilsileTemizle();
                foreach (string satir in panoMetni.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
                {
                    var p = satir.Split('\t').Select(h => h.Trim()).ToList();
                    // Seven columns mean the date column is missing; an empty value is inserted at
                    // index 3 so the later columns line up.
                    if (p.Count == 7)                                 // tarih sütunu yoksa boş eklenir
                        p.Insert(3, "");
                    while (p.Count < 8)
                        p.Add("");
                    // A row is taken only when its horizontal angle parses or its face column is
                    // recognised, which drops a header line.
                    if (SilsileSayi(p[SYatay]) == null && SilsileDurumu(p[SDurum]) == null)
                        continue;                                     // başlık satırı ya da ölçü olmayan satır
                    _silsileHam.Rows.Add(p.Take(8).Cast<object>().ToArray());
                }
            }
            finally { _guncelleniyor = false; }
            SilsileHesapla();
        }

        private static double? SilsileSayi(string metin)
        {
            metin = (metin ?? "").Trim();
            double d;
            return metin.Length > 0 && NcnDosyasi.SayiOku(metin, out d) ? (double?)d : null;
        }

        /// <summary>
        /// Face from text: I, 1 or I. give face I (false); II, 2 or II. give face II (true);
        /// anything else gives null, and the reading is skipped.
        /// </summary>
        private static bool? SilsileDurumu(string metin)
        {
            switch ((metin ?? "").Trim().ToUpperInvariant())
            {
                case "I": case "1": case "I.": return false;
                case "II": case "2": case "II.": return true;
            }
            return null;
        }

        /// <summary>
        /// Rows need a station, a target, a face and a horizontal reading; rows failing this are
        /// skipped and do not update the carried station name.
        /// </summary>
        private List<SilsileOkuma> SilsileOkumalari()
        {
            var okumalar = new List<SilsileOkuma>();
            string son = "";
            foreach (DataGridViewRow satir in _silsileHam.Rows)
            {
                if (satir.IsNewRow)
                    continue;
                string dn = Metin(satir, SDn);
                if (dn.Length == 0) dn = son;          // boş DN önceki durulan noktayı sürdürür
                string bn = Metin(satir, SBn);
                bool? durum = SilsileDurumu(Metin(satir, SDurum));
                double? yatay = SilsileSayi(Metin(satir, SYatay));
                if (dn.Length == 0 || bn.Length == 0 || yatay == null || durum == null)
                    continue;
                son = dn;
                double? mesafe = SilsileSayi(Metin(satir, SYatayMesafe));
                // Without a horizontal distance, it is derived from the slope distance and the
                // zenith angle.
                if (mesafe == null)
                {
                    double? eslik = SilsileSayi(Metin(satir, SEgik));
                    double? dusey = SilsileSayi(Metin(satir, SDusey));
                    if (eslik != null && dusey != null)
                    {
                        // Face II zeniths above 200 are mirrored, so 305 g becomes 95 g; a slope
                        // of 100 m at 95 g gives 100·sin(95 g) ≈ 99.692 m.
                        double v = dusey.Value > 200.0 ? 400.0 - dusey.Value : dusey.Value;
                        mesafe = eslik.Value * Math.Sin(v * Math.PI / 200.0);
                    }
                }
                okumalar.Add(new SilsileOkuma { Dn = dn, Bn = bn, Ikinci = durum.Value, Yatay = yatay.Value, Mesafe = mesafe });
            }
            return okumalar;
        }

        // Bir istasyonun okumalarından hedefe verilen durumdaki mesafelerin ortalaması
        private static double? OrtMesafe(List<SilsileOkuma> okumalar, string hedef, bool ikinci)
        {
            // Mean of the given face's distances to one target at this station, or null when there
            // are none.
            var mesafeler = okumalar.Where(o => o.Bn == hedef && o.Ikinci == ikinci && o.Mesafe.HasValue)
                .Select(o => o.Mesafe.Value).ToList();
            return mesafeler.Count > 0 ? (double?)mesafeler.Average() : null;
        }

        private void SilsileHesapla()
        {
            // Recomputes everything from the raw readings: one station per distinct DN in
            // first-seen order, then angles from paired readings, means and distances; afterwards
            // both lower grids are refilled.
            var okumalar = SilsileOkumalari();
            var durulanlar = okumalar.Select(o => o.Dn).Distinct().ToList();
            var istasyonlar = new List<SilsileIstasyonu>();
            for (int i = 0; i < durulanlar.Count; i++)
            {
                string dn = durulanlar[i];
                var ist = new SilsileIstasyonu { Dn = dn };
                istasyonlar.Add(ist);
                var bu = okumalar.Where(o => o.Dn == dn).ToList();
                var hedefler = bu.Select(o => o.Bn).Distinct().ToList();
                // A station needs exactly two distinct targets; otherwise it is listed with a
                // warning and no angle.
                if (hedefler.Count != 2)
                {
                    ist.Uyari = hedefler.Count < 2 ? "Tek hedef var; açı oluşmaz."
                                                   : "İkiden fazla hedef (" + string.Join(", ", hedefler) +
                                                     "); poligon istasyonu iki hedefli olmalıdır.";
                    continue;
                }
                // Sonraki istasyonlardan biri olan hedef ileri, önceki istasyonlardan biri olan hedef geri sayılır
                var sonrakiler = durulanlar.Skip(i + 1).ToList();
                var oncekiler = durulanlar.Take(i).ToList();
                // By default the first target read is the back point. Example: with stations A, B
                // and C in that order and targets C then A read at B, C is a later station and A
                // is not, so A becomes the back point and C the forward point.
                string geri = hedefler[0], ileri = hedefler[1];
                if (sonrakiler.Contains(hedefler[0]) && !sonrakiler.Contains(hedefler[1]))
                { geri = hedefler[1]; ileri = hedefler[0]; }
                else if (oncekiler.Contains(hedefler[1]) && !oncekiler.Contains(hedefler[0]))
                { geri = hedefler[1]; ileri = hedefler[0]; }
                if (_silsileTers.Contains(dn))       // elle geri/ileri değiştirildi
                { var yer = geri; geri = ileri; ileri = yer; }
                ist.Geri = geri;
                ist.Ileri = ileri;

                // Aynı durumda iki hedefin art arda okunması bir açı ölçüsü verir
                var eslesme = new SilsileOkuma[2];
                int sira = 0;
                foreach (var o in bu)
                {
                    int kanal = o.Ikinci ? 1 : 0;
                    var onceki = eslesme[kanal];
                    if (onceki == null || onceki.Bn == o.Bn) { eslesme[kanal] = o; continue; }
                    eslesme[kanal] = null;
                    // Whichever reading of the pair is to the back point supplies GeriDog,
                    // whatever order the two were read in.
                    var geriOkuma = onceki.Bn == geri ? onceki : o;
                    var ileriOkuma = onceki.Bn == geri ? o : onceki;
                    var acı = new SilsileAcisi
                    {
                        Dn = dn, Sira = ++sira, Ikinci = o.Ikinci,
                        GeriDog = geriOkuma.Yatay, IleriDog = ileriOkuma.Yatay,
                        Aci = Mod400(ileriOkuma.Yatay - geriOkuma.Yatay)
                    };
                    // Exclusions survive recalculation because they are looked up by key.
                    acı.Kullan = !_silsileHaric.Contains(acı.Anahtar);
                    ist.Acilar.Add(acı);
                }

                // Kesin açı: kullanılan ölçülerin ilk ölçüye göre farklarının ortalaması
                var kullanilanlar = ist.Acilar.Where(a => a.Kullan).ToList();
                if (kullanilanlar.Count > 0)
                {
                    double taban = kullanilanlar[0].Aci;
                    // Example: used angles of 399.9998 and 0.0004 differ from the first by 0 and
                    // 0.0006, with a mean of 0.0003, so KesinAci is 0.0001 rather than about 200.
                    double kesin = Mod400(taban + kullanilanlar.Average(a => Fark(a.Aci - taban)));
                    ist.KesinAci = kesin;
                    // Mean error √(Σv²/(n−1)), with v in cc against the mean; it is only defined
                    // when two or more angles are used.
                    if (kullanilanlar.Count > 1)
                        ist.OrtalamaHataCc = Math.Sqrt(kullanilanlar.Sum(a => Math.Pow(Fark(a.Aci - kesin) * 10000.0, 2)) / (kullanilanlar.Count - 1));
                }
                else if (ist.Acilar.Count == 0)
                    ist.Uyari = "Eşleşen açı ölçüsü yok (aynı durumda iki hedef art arda okunmamış).";
                else
                    ist.Uyari = "Bütün ölçüler hesaptan çıkarıldı.";

                // Distances are averaged per face and target; the summary later averages the two
                // faces, falling back to whichever one exists.
                ist.GeriMesafe1 = OrtMesafe(bu, geri, false);
                ist.GeriMesafe2 = OrtMesafe(bu, geri, true);
                ist.IleriMesafe1 = OrtMesafe(bu, ileri, false);
                ist.IleriMesafe2 = OrtMesafe(bu, ileri, true);
            }
            _silsileIstasyonlari = istasyonlar;
            SilsileTablolariniDoldur();
        }

        private static double? IkiOrtalama(double? a, double? b)
        {
            // Mean of two optional values; if one is missing the other is returned, and null when
            // both are missing.
            return a == null || b == null ? (a ?? b) : (double?)((a.Value + b.Value) / 2.0);
        }

        private void SilsileTablolariniDoldur()
        {
            // Scroll position, selected angles (by key) and the focused station (by name) are
            // captured before clearing, then restored on the rebuilt rows.
            int ust = _silsileAcilar.FirstDisplayedScrollingRowIndex;
            var secili = _silsileAcilar.SelectedRows.Cast<DataGridViewRow>()
                .Select(r => (r.Tag as SilsileAcisi)?.Anahtar).Where(a => a != null).ToHashSet();
            string odak = _silsileOzet.SelectedRows.Count > 0 ? (_silsileOzet.SelectedRows[0].Tag as SilsileIstasyonu)?.Dn : null;
            var ci = CultureInfo.InvariantCulture;
            _silsileGuncelleniyor = true;
            try
            {
                _silsileAcilar.Rows.Clear();
                _silsileOzet.Rows.Clear();
                var zebra = new[] { Color.White, Color.FromArgb(242, 246, 252) };
                for (int i = 0; i < _silsileIstasyonlari.Count; i++)
                {
                    var ist = _silsileIstasyonlari[i];
                    // The used angle farthest from the mean; it is highlighted only when at least
                    // two angles are used.
                    var enCokSapan = ist.KesinAci == null ? null : ist.Acilar.Where(a => a.Kullan)
                        .OrderByDescending(a => Math.Abs(Fark(a.Aci - ist.KesinAci.Value))).FirstOrDefault();
                    foreach (var a in ist.Acilar)
                    {
                        string fark = ist.KesinAci != null ? (Fark(a.Aci - ist.KesinAci.Value) * 10000.0).ToString("+0.0;-0.0;0", ci) : "";
                        var satir = _silsileAcilar.Rows[_silsileAcilar.Rows.Add(ist.Dn, a.Sira, a.Ikinci ? "II" : "I",
                            ist.Geri, G(a.GeriDog), ist.Ileri, G(a.IleriDog), G(a.Aci), fark, a.Kullan)];
                        satir.Tag = a;
                        // Rows of the same station share one of two alternating backgrounds.
                        satir.DefaultCellStyle.BackColor = zebra[i % 2];
                        satir.Cells[AKullan].ReadOnly = false;       // tablonun tek düzenlenebilir hücresi
                        if (!a.Kullan)
                        {
                            satir.DefaultCellStyle.ForeColor = SystemColors.GrayText;
                            satir.DefaultCellStyle.Font = new Font(_silsileAcilar.Font, FontStyle.Strikeout);
                        }
                        else if (a == enCokSapan && ist.KullanilanSayisi > 1)
                        {
                            satir.Cells[AFark].Style.ForeColor = Color.Firebrick;    // kesin açıdan en çok sapan ölçü
                            satir.Cells[AFark].Style.Font = _kalinYazi;
                        }
                        satir.Selected = secili.Contains(a.Anahtar);
                    }
                    var ozet = _silsileOzet.Rows[_silsileOzet.Rows.Add(ist.Dn, ist.Geri, ist.Ileri,
                        ist.KullanilanSayisi + " / " + ist.Acilar.Count,
                        ist.KesinAci == null ? "" : G(ist.KesinAci.Value),
                        ist.OrtalamaHataCc == null ? "" : ist.OrtalamaHataCc.Value.ToString("±0.0", ci),
                        IkiOrtalama(ist.GeriMesafe1, ist.GeriMesafe2) is double gm ? M(gm) : "",
                        IkiOrtalama(ist.IleriMesafe1, ist.IleriMesafe2) is double im ? M(im) : "",
                        ist.Uyari ?? (_silsileTers.Contains(ist.Dn) ? "geri/ileri elle değiştirildi" : ""))];
                    ozet.Tag = ist;
                    if (ist.KesinAci != null)
                        ozet.Cells[4].Style.Font = _kalinYazi;
                    if (ist.Uyari != null)
                        ozet.Cells[8].Style.ForeColor = Color.Firebrick;
                    ozet.Selected = ist.Dn == odak;
                }
            }
            finally { _silsileGuncelleniyor = false; }
            // Scrolling is restored only if the old first row still exists.
            if (ust >= 0 && ust < _silsileAcilar.Rows.Count)
                _silsileAcilar.FirstDisplayedScrollingRowIndex = ust;
            int hazir = _silsileIstasyonlari.Count(i => i.KesinAci != null);
            _silsileDurum.Text = _silsileIstasyonlari.Count == 0
                ? "Excel'deki silsile tablosunu kopyalayıp \"Excel'den Yapıştır\" ile buraya alın. " +
                  "Kolonlar: DN, BN, Durum (I/II), Tarih, Yatay açı, Düşey açı, Eğik mesafe, Yatay mesafe."
                : _silsileIstasyonlari.Count + " istasyon, " + _silsileIstasyonlari.Sum(i => i.Acilar.Count) +
                  " açı ölçüsü (" + _silsileIstasyonlari.Sum(i => i.Acilar.Count(a => !a.Kullan)) + " çıkarıldı). " +
                  hazir + " istasyonun kesin açısı hazır; irdelemeden sonra \"Karneye Yaz\" ile karneye aktarın.";
        }

        /// <summary>
        /// Acts alike on whole selected rows and on the rows of any selected cells; it toggles the
        /// exclusion keys, then recomputes.
        /// </summary>
        private void SeciliAcilariKullan(bool kullan)
        {
            var secilenler = _silsileAcilar.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Tag as SilsileAcisi)
                .Where(a => a != null)
                .Concat(_silsileAcilar.SelectedCells.Cast<DataGridViewCell>().Select(h => h.OwningRow.Tag as SilsileAcisi).Where(a => a != null)).Distinct().ToList();
            if (secilenler.Count == 0)
                return;
            foreach (var a in secilenler)
            {
                if (kullan) _silsileHaric.Remove(a.Anahtar);
                else _silsileHaric.Add(a.Anahtar);
            }
            SilsileHesapla();
        }

        /// <summary>
        /// Each selected station's swap is toggled, so using the command twice restores the
        /// automatic choice.
        /// </summary>
        private void SeciliIstasyonlariTersCevir()
        {
            var secilenler = _silsileOzet.SelectedRows.Cast<DataGridViewRow>()
                .Select(r => r.Tag as SilsileIstasyonu).Where(i => i != null).ToList();
            if (secilenler.Count == 0)
            {
                MessageBox.Show(this, "İstasyonlar tablosunda geri/ileri noktası değiştirilecek istasyonu seçin.",
                    "Silsile", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            foreach (var ist in secilenler)
                if (!_silsileTers.Remove(ist.Dn))
                    _silsileTers.Add(ist.Dn);
            SilsileHesapla();
        }

        /// <summary>
        /// Writes only stations that have a mean angle, as two karne rows each: the back point at 0
        /// / 200 g and the forward point at the mean / mean + 200 g, so KarneHesapla reduces them
        /// back to exactly the mean. Example: 123.4567 is written with 323.4567 for face II.
        /// </summary>
        private void SilsileKarneyeYaz()
        {
            var istasyonlar = _silsileIstasyonlari.Where(i => i.KesinAci != null).ToList();
            if (istasyonlar.Count == 0)
            {
                MessageBox.Show(this, "Karneye yazılacak kesin açı yok. Önce silsile ölçülerini yapıştırın.",
                    "Karneye Yaz", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            var eksik = _silsileIstasyonlari.Where(i => i.KesinAci == null).Select(i => i.Dn).ToList();
            string Mesafe(double? m) { return m != null ? M(m.Value) : ""; }

            // Asks before replacing existing karne rows, or when some stations will be left out.
            if (_karne.Rows.Count > 1 || eksik.Count > 0)
            {
                string soru = "Karnedeki mevcut ölçüler silinip " + istasyonlar.Count +
                    " istasyonun kesin açısı ve kenarları yazılsın mı?" +
                    (eksik.Count > 0 ? "\n\nKesin açısı olmayan istasyonlar yazılmayacak: " + string.Join(", ", eksik) : "");
                if (MessageBox.Show(this, soru, "Karneye Yaz", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
            }
            _guncelleniyor = true;
            try
            {
                _karne.Rows.Clear();
                foreach (var ist in istasyonlar)
                {
                    // Back distances go in the back row and forward distances in the forward row,
                    // per face, so KarneHesapla averages them per leg.
                    _karne.Rows.Add(ist.Dn, ist.Geri, G(0.0), G(200.0), Mesafe(ist.GeriMesafe1), Mesafe(ist.GeriMesafe2));
                    _karne.Rows.Add("", ist.Ileri, G(ist.KesinAci.Value), G(Mod400(ist.KesinAci.Value + 200.0)),
                        Mesafe(ist.IleriMesafe1), Mesafe(ist.IleriMesafe2));
                }
            }
            finally { _guncelleniyor = false; }
            KarneDegisti();
            // Switches to the Karne tab, whose page hosts _karne.
            _sekmeler.SelectedTab = (_karne.Parent as TabPage) ?? _sekmeler.SelectedTab;
            _karneDurum.Text = istasyonlar.Count + " istasyon silsileden karneye yazıldı. " + _karneDurum.Text;
        }

        // .pol dosyasında silsile kaydı: ham ölçüler, çıkarılan ölçüler ve geri/ileri değiştirilen istasyonlar
        private void SilsileMetniniYaz(StringBuilder sb)
        {
            // Raw rows are written with all eight columns.
            sb.AppendLine("[SILSILE]");
            foreach (DataGridViewRow satir in _silsileHam.Rows)
                if (!satir.IsNewRow)
                    sb.AppendLine(string.Join("\t", Enumerable.Range(0, 8).Select(k => Temiz(satir.Cells[k].Value))));
            sb.AppendLine("[SILSILE_SECIM]");
            // Sets are written in ordinal order, so the text, and with it the unsaved-change
            // comparison, does not depend on insertion order.
            foreach (var anahtar in _silsileHaric.OrderBy(a => a, StringComparer.Ordinal))
            {
                var parca = anahtar.Split('\x01');
                sb.AppendLine("Haric\t" + Temiz(parca[0]) + "\t" + parca[1]);
            }
            foreach (var dn in _silsileTers.OrderBy(a => a, StringComparer.Ordinal))
                sb.AppendLine("Ters\t" + Temiz(dn));
        }

        private void SilsileSatiriniYukle(string bolum, string[] p)
        {
            // Rebuilds one item from a saved line: a raw row, an exclusion key (name and sequence
            // joined again with \x01) or a swapped station.
            string Al(int i) { return i < p.Length ? p[i] : ""; }
            if (bolum == "[SILSILE]")
                _silsileHam.Rows.Add(Enumerable.Range(0, 8).Select(i => (object)Al(i)).ToArray());
            else if (Al(0) == "Haric")
                _silsileHaric.Add(Al(1) + "\x01" + Al(2));
            else if (Al(0) == "Ters")
                _silsileTers.Add(Al(1));
        }
    }
}
