/*
 * A WinForms panel that owns the drawing's object list, view transform, layers, styles and undo
 * history, and turns mouse and keyboard input into drawing and editing actions. Painting runs in
 * two passes: a cached scene bitmap holds imagery, grid and objects, and overlays such as
 * previews, snap markers and selection boxes are drawn over it on every paint. A press in
 * OnMouseDown passes through DunyaNoktasiHesaplaVeYakala for snapping and the F8 perpendicular
 * lock, then goes to the handler for the active tool, and finally to DegisiklikKaydet, which
 * snapshots per-object values for undo. The AktifArac setter resets all tool phase state, and each
 * tool handler relies on it to leave a finished command cleanly. Undo snapshots are applied back
 * onto the same object instances rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace XmlToValnetix.Cizim;

/// <summary>
/// Nesneleri çizer; seçme, yakalama, panoramlama, yakınlaştırma ve geri alma davranışını sağlar.
/// </summary>
public class CizimPaneli : Panel
{
    // Mono'nun WinForms'unda DeviceDpi ve LogicalToDeviceUnits yoktur; pencereler sistem ölçeğinde kalır (OlcekliForm).
    private new int DeviceDpi => (int)Math.Round(96 * OlcekliForm.SistemDpiOrani);
    private new int LogicalToDeviceUnits(int deger) => OlcekliForm.LogicalToDeviceUnits(deger);
    /// <summary>
    /// Raised by SecimBildir with the single selected object, or with null when no object or
    /// several objects are selected, so listeners cannot tell "none" from "many" through the
    /// argument alone.
    /// </summary>
    public event EventHandler<CizimNesnesi?>? SecimDegisti;
    public event EventHandler<PointF>? FareKonumuDegisti;
    public event EventHandler<CizimAraci>? AracDegisti;
    public event EventHandler? NesnelerGuncellendi;
    /// <summary>Seç aracında Enter ya da sağ tık ile seçimin onaylandığını bildirir.</summary>
    public event EventHandler? SecimOnaylandi;
    public event EventHandler? SecimIptalEdildi;
    /// <summary>
    /// Raised last in OnPaint, after every built-in overlay, so handlers draw on top of the scene,
    /// the previews and the snap markers.
    /// </summary>
    public event PaintEventHandler? UstCizim;
    /// <summary>
    /// Carries the exact double coordinates that HassasNoktaAl produces while the NoktaAl tool is
    /// active, after snapping, the perpendicular lock and optional millimetre rounding have been
    /// applied.
    /// </summary>
    public event Action<double, double>? NoktaTiklandi;
    public event EventHandler? NoktaAlmaBitti;
    /// <summary>
    /// Raised with Basladi when NesneTutamaciBaslat grabs a handle. It is raised with Surukleniyor
    /// only when TutamacTasi reports a change, and with Bitti on mouse up, after the undo snapshot
    /// has been taken.
    /// </summary>
    public event Action<CizimNesnesi, TutamacAsamasi>? TutamacSuruklendi;
    public event EventHandler? GecmisDegisti;
    public event EventHandler? YuzeyDuzenlendi;
    /// <summary>
    /// Used by DaireCozumSec. It is divided by the view scale to become a world distance: at a
    /// scale of 2 px per unit, 5 px is 2.5 units.
    /// </summary>
    private const float SecimToleransPiksel = 5f;
    /// <summary>
    /// Sets a 20×20 px search box around the cursor. Candidates are compared by squared distance,
    /// so the limit is 100 px².
    /// </summary>
    private const float YakalamaToleransPiksel = 10f;
    /// <summary>
    /// Each wheel notch multiplies the scale by 1.15 or divides it by 1.15, so one notch in and one
    /// notch out return to the same scale.
    /// </summary>
    private const double ZoomCarpani = 1.15;
    private CizimAraci _aktifArac;
    private YakalamaModu _aktifYakalamaModu;
    /// <summary>
    /// Start of the segment the Cizgi tool is drawing; null when no segment is pending. This float
    /// copy drives the rubber band and the Dik snap, and _beklemedekiBaslangicX/Y keep the exact
    /// doubles used to build the line.
    /// </summary>
    private PointF? _beklemedekiBaslangic;
    private PointF _sonFareEkranKonumu;
    /// <summary>
    /// Non-null when the last processed pointer position snapped to something. _yakalananTam then
    /// holds the same point in full double precision if the candidate supplied one.
    /// </summary>
    private PointF? _yakalananDunyaNoktasi;
    private YakalamaModu _yakalananTuru;
    /// <summary>Yakalanan noktanın yuvarlanmamış tam koordinatı.</summary>
    private double[]? _yakalananTam;
    private bool _panSurukleniyor;
    private Point _panBaslangicEkran;
    private double _panBaslangicOfsetX;
    private double _panBaslangicOfsetY;
    /// <summary>
    /// Phase of the Kaydir/Kopyala/Dondur/Olcekle tools: ObjeSeciliyor, then
    /// TabanNoktasiBekleniyor, then IkinciNoktaBekleniyor. The AktifArac setter skips the first
    /// phase when objects are already selected.
    /// </summary>
    private DuzenlemeAsamasi _duzenlemeAsamasi;
    private (double X, double Y) _tabanNoktasi;
    /// <summary>
    /// GirdiBekleniyor while points or tangent objects are being collected. It becomes
    /// CozumSeciliyor when several candidate circles are shown and the next click must pick one of
    /// them.
    /// </summary>
    private DaireAsamasi _daireAsamasi;
    private List<DaireNesnesi>? _daireAdaylari;
    private bool _secimKutusuBekleniyor;
    private bool _secimKutusuSurukleniyor;
    private Point _secimKutusuBaslangicEkran;
    private CizimNesnesi? _suruklenenNesne;
    private int _suruklenenTutamac = -1;
    /// <summary>
    /// Snapshot of the document as last recorded. The undo stack holds older snapshots, so GeriAl
    /// swaps between the top of that stack and this value.
    /// </summary>
    private List<DurumKaydi> _sonDurum = [];
    private const float TutamacToleransPiksel = 6f;
    /// <summary>
    /// Shared tolerance. It matches coincident line ends, where both axes must differ by at most
    /// 0.001, and it decides whether a pan offset is close enough to a whole pixel to shift the
    /// cached scene.
    /// </summary>
    public const double UcEsitlikToleransi = 0.001;
    private Tabaka? _aktifTabaka;
    private OlcuStili? _aktifOlcuStili;
    /// <summary>
    /// Created once, on first use in NesneleriCiz, so styled objects are rebound with the same
    /// delegate on every paint instead of a new delegate per object per frame.
    /// </summary>
    private Func<CizimStili, CizimStili>? _stilBaglayici;
    private const float YuzeySecimToleransPiksel = 8f;
    private bool _tutamacSurukleniyor;
    private double _beklemedekiBaslangicX, _beklemedekiBaslangicY;
    /// <summary>
    /// Left unset here on purpose. ImlecleriHazirla creates all three cursors on the first
    /// ImleciGuncelle call, which the constructor makes before anything else reads them.
    /// </summary>
    private Cursor _kareImleci = null!, _kareArtiImleci = null!, _artiImleci = null!;
    /// <summary>
    /// Key built from dark background, box size and cross size. The cursors are rebuilt only when
    /// this key changes, and setting it to null forces a rebuild.
    /// </summary>
    private string? _imlecImzasi;
    private bool _noktaAlNesneSecer;
    private bool _secimBekleniyor;
    private static bool _dikeyMod;
    /// <summary>
    /// Point locked by the F8 perpendicular mode for the current pointer position.
    /// DunyaNoktasiHesaplaVeYakala clears it whenever a snap wins, so a snap always takes priority
    /// over the lock.
    /// </summary>
    private double[]? _dikeyTam;
    /// <summary>
    /// World position of the handle or line end when its drag began. DikeyTabani uses it as the
    /// perpendicular base while that drag is in progress.
    /// </summary>
    private double[]? _tutamacBaslangic;
    private GorunumSecenekleri? _secenekler;
    /// <summary>
    /// Cached rendering of the grid, imagery and objects. OnPaint copies it to the screen and draws
    /// only the overlays live.
    /// </summary>
    private Bitmap? _sahne;
    /// <summary>
    /// Spare buffer of the same size. SahneyiKaydir copies the shifted scene into it and then swaps
    /// the two bitmaps, so a pan allocates no new bitmap.
    /// </summary>
    private Bitmap? _sahneYedek;
    /// <summary>
    /// True only for the duration of UstKatmaniYenile's Invalidate call; while it is set,
    /// OnInvalidated leaves _sahneKirli alone.
    /// </summary>
    private bool _sahneKorunsun;
    /// <summary>
    /// Scale, offsets and background colour that the cached scene was drawn with. SahneyiHazirla
    /// compares them with the current view to choose between shifting the scene and redrawing it.
    /// </summary>
    private double _sahneOlcek;
    private double _sahneOfsetX, _sahneOfsetY;
    private Color _sahneArkaPlan;
    /// <summary>
    /// Reusable transparent layer for SolukCiz. It is recreated only when the panel size changes.
    /// </summary>
    private Bitmap? _solukKatman;
    /// <summary>
    /// Scale factor typed into the open Olcekle dialog, used for the live preview. It is set back
    /// to null as soon as the dialog closes.
    /// </summary>
    private double? _olcekOnizleme;
    private int? _tiklamaYoksayZamani;
    /// <summary>
    /// Set when a mouse-down was swallowed, so the matching mouse-up is also ignored. Middle-button
    /// events are exempt, which keeps panning working.
    /// </summary>
    private bool _tiklamaYutuldu;
    /// <summary>
    /// True after a plain click on empty space when click-click window selection is on. The next
    /// left click then completes the window instead of picking.
    /// </summary>
    private bool _pencereIkinciTikBekleniyor;
    /// <summary>
    /// Location of the last processed mouse-down. TiklananNesne picks from here rather than from
    /// the current pointer position.
    /// </summary>
    private Point _tiklamaEkranNoktasi;
    /// <summary>İsabet testi için yeniden kullanılan bitmap; gerekenden küçük kalmadıkça yenisi ayrılmaz.</summary>
    private Bitmap? _isabetBitmapi;
    private CizimNesnesi? _kirpHedef;
    private List<CizimNesnesi>? _kirpParcalari;
    private Point _kirpEkranNoktasi;
    private const int GorunumGecmisiSiniri = 30;
    private int? _sonTekerlekZamani;

    /// <summary>
    /// Draw order: index 0 is painted first and the last item ends up on top. Hit tests walk the
    /// list from the end, so they find the topmost object first.
    /// </summary>
    public readonly List<CizimNesnesi> Nesneler = [];
    public readonly CizimGorunum Gorunum = new();
    private readonly List<CizimNesnesi> _duzenlenecekNesneler = [];
    private readonly List<(double X, double Y)> _daireNoktalar = [];
    private readonly List<CizimNesnesi> _daireObjeleri = [];
    private readonly List<Point> _kementNoktalari = [];
    private readonly List<List<DurumKaydi>> _geriAlYigini = [];
    private readonly List<List<DurumKaydi>> _ilerleYigini = [];
    public readonly List<Tabaka> Tabakalar = [];
    public readonly List<OlcuStili> OlcuStilleri = [];
    public readonly List<HacimHesabi> HacimHesaplari = [];
    public readonly List<YuzeyStili> YuzeyStilleri = [];
    public readonly List<CizimStili> Stiller = [];
    /// <summary>
    /// Index into DuzenlenenYuzey's point lists of the first point of a two-click surface command,
    /// or -1 when none is pending.
    /// </summary>
    private int _yuzeyIlkNokta = -1;
    /// <summary>
    /// Line ends moved together during a drag. The bool is true for the start point and false for
    /// the end point of that line.
    /// </summary>
    private readonly List<KeyValuePair<CizgiNesnesi, bool>> _suruklenenUclar = [];
    private bool _sahneKirli = true;
    private bool _izgaraGorunur = true;
    private readonly List<KeyValuePair<string, double>> _yuzeyKotlari = [];
    /// <summary>
    /// Saved views stored as [Olcek, OfsetX, OfsetY]. The list is capped at GorunumGecmisiSiniri
    /// entries and works as a stack, so OncekiGorunumeDon restores the newest entry.
    /// </summary>
    private readonly List<double[]> _gorunumGecmisi = [];

    public CizimPaneli()
    {
        // UserPaint with AllPaintingInWmPaint routes all drawing through OnPaint,
        // OptimizedDoubleBuffer avoids flicker over the cached scene, and ResizeRedraw invalidates
        // the panel on every size change.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = Color.White;
        TabStop = true;
        ImleciGuncelle();
        KeyDown += CizimPaneli_KeyDown;
        // Subscribes to a static event. Dispose removes the handler, because a static event would
        // otherwise keep the panel reachable after its form closes.
        DikeyModDegisti += DikeyModDegistiIsle;
    }

    public YuzeyNesnesi? DuzenlenenYuzey { get; set; }

    /// <summary>Ekranda seçili çizginin ucunu tutup taşıma özelliğini aç/kapat.</summary>
    public bool TutamacSuruklemeAcik { get; set; }
    /// <summary>Aynı noktada birleşen çizgi uçlarının birlikte düzenlenmesi.</summary>
    public bool OrtakUclariBirlikteTasi { get; set; }
    /// <summary>Ortak uçların hangi çizgiler arasında eşleneceğini uygulama buradan belirtir.</summary>
    public Func<CizgiNesnesi, object?>? OrtakUcGrubu { get; set; }
    /// <summary>
    /// When set, free and perpendicular-locked coordinates are rounded to 3 decimals; for example,
    /// 12.34567 becomes 12.346. Snapped exact points are never rounded.
    /// </summary>
    public bool YeniNoktalariMilimetreyeYuvarla { get; set; }
    public bool ReferansNoktasiGoster { get; set; }
    /// <summary>
    /// When false, DegisiklikKaydet and SonDurumuGuncelle return at once, so no undo snapshots are
    /// taken at all.
    /// </summary>
    public bool GeriAlAcik { get; set; }
    public bool GeriAlinabilir => _geriAlYigini.Count > 0;
    public bool Ilerlenebilir => _ilerleYigini.Count > 0;
    /// <summary>
    /// Zero or a negative value means unlimited. With a limit of 50, pushing a 51st entry drops the
    /// oldest snapshot.
    /// </summary>
    public int GeriAlSiniri { get; set; }
    /// <summary>
    /// When true, objects without a layer are given the active layer, both during painting and when
    /// a change is recorded.
    /// </summary>
    public bool TabakalarAcik { get; set; }

    /// <summary>
    /// F8 Dikey Mod: açıkken yeni nokta, tabana göre X ya da Y yönündeki büyük sapmaya bakılarak yatay ya da
    /// düşey hizalanır. Statik olduğu için tüm paneller aynı durumu paylaşır.
    /// </summary>
    public static bool DikeyMod
    {
        get => _dikeyMod;
        set
        {
            // The event is raised only on a real change, and with a null sender because the state
            // is static; every open panel then refreshes its overlay.
            if (_dikeyMod == value) return;
            _dikeyMod = value;
            DikeyModDegisti?.Invoke(null, EventArgs.Empty);
        }
    }
    public static event EventHandler? DikeyModDegisti;
    /// <summary>Nokta Al aracında Dikey Modun tabanını dışarıdan verir.</summary>
    public Func<double[]?>? DikeyTabaniAl { get; set; }
    public PointF EtkinFareEkranNoktasi => _sonFareEkranKonumu;

    private void DikeyModDegistiIsle(object? sender, EventArgs e)
    {
        if (!IsDisposed) UstKatmaniYenile();
    }

    /// <summary>
    /// F8 Dikey Modun o an dikeyleyeceği tabanı döndürür; null ise dikeyleme yapılmaz.
    /// </summary>
    private double[]? DikeyTabani()
    {
        // The lock applies only while the mode is on, and the base is chosen by priority. A handle
        // or end drag comes first, then a pending line start, then the base point of an editing
        // command, then the last circle input point, and finally an external base for point
        // picking. When none applies, no base is returned.
        if (!_dikeyMod) return null;
        if (_suruklenenNesne != null || _tutamacSurukleniyor) return _tutamacBaslangic;
        if (AktifArac == CizimAraci.Cizgi && _beklemedekiBaslangic.HasValue)
            return [_beklemedekiBaslangicX, _beklemedekiBaslangicY];
        if (DuzenlemeAraciMi(AktifArac) && _duzenlemeAsamasi == DuzenlemeAsamasi.IkinciNoktaBekleniyor)
            return [_tabanNoktasi.X, _tabanNoktasi.Y];
        if (DaireAraciMi(AktifArac) && _daireAsamasi == DaireAsamasi.GirdiBekleniyor && _daireNoktalar.Count > 0)
        {
            var (ax, ay) = _daireNoktalar[_daireNoktalar.Count - 1];
            return [ax, ay];
        }
        if (AktifArac == CizimAraci.NoktaAl && !_noktaAlNesneSecer)
            return DikeyTabaniAl?.Invoke();
        return null;
    }

    /// <summary>Enter tuşu panelin kendi KeyDown işleyicisine ulaşsın diye tuş kısıtlaması kapatılır; aksi halde Form.AcceptButton önce yutardı.</summary>
    protected override bool IsInputKey(Keys keyData) => keyData == Keys.Return || base.IsInputKey(keyData);
    /// <summary>
    /// Delete removes the selection and records it as one undo step, Enter confirms the selection,
    /// Esc cancels, and F8 without modifiers toggles the shared perpendicular mode.
    /// </summary>
    private void CizimPaneli_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete && AktifArac == CizimAraci.Sec)
        {
            SeciliNesneleriSil();
            DegisiklikKaydet();
            e.Handled = true;
        }
        else if (e.KeyCode == Keys.Return && AktifArac == CizimAraci.Sec)
        {
            SecimOnaylandi?.Invoke(this, EventArgs.Empty);
            e.Handled = true;
        }
        else if (e.KeyCode == Keys.Escape)
        {
            EscUygula();
            e.Handled = true;
        }
        else if (e.KeyCode == Keys.F8 && e.Modifiers == Keys.None)
        {
            DikeyMod = !DikeyMod;
            e.Handled = true;
        }
    }

    /// <summary>
    /// In the Sec tool, Esc clears the selection and any pending box, lasso or click-click window.
    /// SecimDegisti is raised only if something was actually deselected, while SecimIptalEdildi is
    /// raised every time.
    /// </summary>
    private void EscUygula()
    {
        if (AktifArac == CizimAraci.Sec)
        {
            var iptal = false;
            foreach (var nesne in Nesneler)
            {
                if (nesne.Secili)
                {
                    nesne.Secili = false;
                    iptal = true;
                }
            }
            _secimKutusuBekleniyor = false;
            _secimKutusuSurukleniyor = false;
            _pencereIkinciTikBekleniyor = false;
            _kementNoktalari.Clear();
            if (iptal) SecimBildir();
            SecimIptalEdildi?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }
        else
        {
            // These flags must be cleared before AktifArac changes, because the setter empties
            // both lists and would leave their objects highlighted.
            foreach (var nesne in _duzenlenecekNesneler) nesne.Secili = false;
            foreach (var nesne in _daireObjeleri) nesne.Secili = false;
            var iptalEdilenNoktaAlma = AktifArac == CizimAraci.NoktaAl;
            AktifArac = CizimAraci.Sec;
            if (iptalEdilenNoktaAlma) NoktaAlmaBitti?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Only the objects themselves are removed. The cleanup that follows then drops dependent
    /// objects whose parent is gone.
    /// </summary>
    public void SeciliNesneleriSil()
    {
        var silinecek = new List<CizimNesnesi>();
        foreach (var nesne in Nesneler)
            if (nesne.Secili) silinecek.Add(nesne);
        if (silinecek.Count == 0) return;
        foreach (var nesne in silinecek) Nesneler.Remove(nesne);
        // Silinen güzergaha/koridora bağlı alt nesneler tek başlarına kalmamalı.
        Nesneler.RemoveAll(n => n is GuzergahEtiketNesnesi e && !Nesneler.Contains(e.Guzergah));
        Nesneler.RemoveAll(n => n is BoykesitGorunumNesnesi b && !Nesneler.Contains(b.Guzergah));
        Nesneler.RemoveAll(n => n is KoridorNesnesi k && !Nesneler.Contains(k.Guzergah));
        // The order matters: corridors left without an alignment are removed on the line above, so
        // a volume table tied to such a corridor is dropped here in the same call.
        Nesneler.RemoveAll(n => n is HacimTablosuNesnesi ht && ht.Koridor != null && !Nesneler.Contains(ht.Koridor));
        Nesneler.RemoveAll(n => n is KesitPaftalariNesnesi kp && !Nesneler.Contains(kp.Kaynak));
        Nesneler.RemoveAll(n => n is HizliProfilNesnesi hp && !Nesneler.Contains(hp.FeatureLine));
        SecimBildir();
        Invalidate();
    }

    public void SecimDegistiBildir() => SecimBildir();

    private void SecimBildir()
    {
        CizimNesnesi? tek = null;
        var sayi = 0;
        foreach (var nesne in Nesneler) if (nesne.Secili) { sayi++; tek = nesne; }
        SecimDegisti?.Invoke(this, sayi == 1 ? tek : null);
    }

    private int MilimetreyiPikselYap(double milimetre)
    {
        var dpi = DeviceDpi > 0 ? DeviceDpi : 96;
        return Math.Max(1, (int)Math.Round(milimetre / 25.4 * dpi));
    }

    /// <summary>Verilen kare ve artı boyutlarıyla imleç bitmapi üzerinde merkez işareti çizer.</summary>
    private static Cursor ImlecOlustur(int kare, int arti, Color renk)
    {
        var taban = Math.Max(kare, arti) | 1;
        var merkez = taban / 2;
        using var bmp = new Bitmap(taban, taban);
        using (var grafik = Graphics.FromImage(bmp))
        {
            grafik.Clear(Color.Transparent);
            using var kalem = new Pen(renk, 1f);
            if (arti > 0)
            {
                var kol = arti / 2;
                grafik.DrawLine(kalem, merkez - kol, merkez, merkez + kol, merkez);
                grafik.DrawLine(kalem, merkez, merkez - kol, merkez, merkez + kol);
            }
            if (kare > 0)
            {
                var kol = kare / 2;
                grafik.DrawRectangle(kalem, merkez - kol, merkez - kol, kol * 2, kol * 2);
            }
        }
        return new Cursor(bmp.GetHicon());
    }

    public GorunumSecenekleri? Secenekler
    {
        get => _secenekler;
        set
        {
            _secenekler = value;
            ImlecAyarlariDegisti();
        }
    }

    /// <summary>
    /// Falls back to GorunumSecenekleri.Eski when no options are assigned, so selection and cursor
    /// code never has to check for null.
    /// </summary>
    private GorunumSecenekleri SecimAyari => Secenekler ?? GorunumSecenekleri.Eski;

    /// <summary>
    /// The configured box size is clamped to 3–50 px; for example, 80 becomes 50 and 1 becomes 3.
    /// </summary>
    private int SecimKutusuPiksel => Math.Max(3, Math.Min(50, SecimAyari.SecimKutusuBoyu));

    /// <summary>
    /// Full off-screen rendering: the same layers as the cached scene plus the grid labels, drawn
    /// onto any Graphics with an explicit view and size.
    /// </summary>
    public void ArkaPlaniVeNesneleriCiz(Graphics grafik, CizimGorunum gorunum, int genislik, int yukseklik)
    {
        SahneCiz(grafik, gorunum, genislik, yukseklik);
        IzgaraYazilariCiz(grafik, gorunum, genislik, yukseklik);
    }

    /// <summary>
    /// Layers are drawn back to front: imagery, grid, faded background objects, then document
    /// objects. Each object is skipped when it is hidden or cannot reach the visible clip.
    /// </summary>
    private void SahneCiz(Graphics grafik, CizimGorunum gorunum, int genislik, int yukseklik)
    {
        grafik.SmoothingMode = SmoothingMode.AntiAlias;
        var gorunurKutu = grafik.VisibleClipBounds;
        // The returned scope is disposed when the method ends, so the drawing context applies only
        // to this pass.
        using var _ = CizimBaglami.Kur(Secenekler, BackColor);
        try
        {
            Altlik?.Ciz(grafik, gorunum, genislik, yukseklik);
        }
        catch (Exception)
        {
            // Uydu altlığı isteğe bağlı bir katmandır; bozuk bir kare çizimi durdurmamalı.
        }
        GridCiz(grafik, gorunum, genislik, yukseklik);
        ArkaPlanNesneleriniCiz(grafik, gorunum, genislik, yukseklik, gorunurKutu);
        NesneleriCiz(grafik, gorunum, genislik, yukseklik, gorunurKutu);
    }

    /// <summary>Belgenin arkasında soluk gösterilen, seçim işaretleri çizilmeyen nesneler.</summary>
    public List<CizimNesnesi>? ArkaPlanNesneleri { get; set; }

    /// <summary>
    /// Selection flags are cleared around each draw so background objects never show selection
    /// markers. A veil in the background colour at alpha 170 of 255 then dims everything drawn so
    /// far, which includes the imagery and the grid.
    /// </summary>
    private void ArkaPlanNesneleriniCiz(Graphics grafik, CizimGorunum gorunum, int genislik, int yukseklik, RectangleF gorunurKutu)
    {
        if (ArkaPlanNesneleri == null) return;
        foreach (var nesne in ArkaPlanNesneleri)
        {
            if (!Gorunur(nesne) || !nesne.EkranKutusundaOlabilir(gorunum, genislik, yukseklik, gorunurKutu)) continue;
            var secili = nesne.Secili;
            nesne.Secili = false;
            CizimNesnesi.GuvenliCiz(nesne, grafik, gorunum, genislik, yukseklik);
            nesne.Secili = secili;
        }
        using var perde = new SolidBrush(Color.FromArgb(170, BackColor));
        grafik.FillRectangle(perde, gorunurKutu);
    }

    /// <summary>Geri al/ilerle geçmişini panelden ayırıp döndürür; geçmiş boşaltılır.</summary>
    public object GecmisiAyir()
    {
        var ayrilmis = new AyrilmisGecmis
        {
            GeriAl = new List<List<DurumKaydi>>(_geriAlYigini),
            Ilerle = new List<List<DurumKaydi>>(_ilerleYigini),
            SonDurum = _sonDurum
        };
        _geriAlYigini.Clear();
        _ilerleYigini.Clear();
        _sonDurum = DurumAl();
        GecmisDegisti?.Invoke(this, EventArgs.Empty);
        return ayrilmis;
    }

    /// <summary>
    /// Accepts only objects returned by GecmisiAyir; anything else, including null, is ignored and
    /// the current history stays as it is.
    /// </summary>
    public void GecmisiGeriYukle(object? gecmis)
    {
        if (gecmis is not AyrilmisGecmis a) return;
        _geriAlYigini.Clear();
        _geriAlYigini.AddRange(a.GeriAl);
        _ilerleYigini.Clear();
        _ilerleYigini.AddRange(a.Ilerle);
        _sonDurum = a.SonDurum;
        GecmisDegisti?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Yazdırma ve dışa aktarma için nesneleri seçim işaretleri olmadan çizer.</summary>
    public void YazdirmaIcinNesneleriCiz(Graphics grafik, CizimGorunum gorunum, int genislik, int yukseklik)
    {
        // The try/finally restores the selection flags even if drawing throws. A white background
        // is passed, so colours follow light-background rules regardless of the panel colour.
        var seciliNesneler = Nesneler.Where(n => n.Secili).ToList();
        foreach (var nesne in seciliNesneler) nesne.Secili = false;
        try
        {
            grafik.SmoothingMode = SmoothingMode.AntiAlias;
            using var _ = CizimBaglami.Kur(Secenekler, Color.White);
            NesneleriCiz(grafik, gorunum, genislik, yukseklik, grafik.VisibleClipBounds);
        }
        finally
        {
            foreach (var nesne in seciliNesneler) nesne.Secili = true;
        }
    }

    /// <summary>
    /// Painting also normalises objects. Unassigned objects receive the active layer, surfaces get
    /// a style from this drawing's list plus their editing flag, and styled objects are rebound to
    /// this panel's styles.
    /// </summary>
    private void NesneleriCiz(Graphics grafik, CizimGorunum gorunum, int genislik, int yukseklik, RectangleF gorunurKutu)
    {
        foreach (var nesne in Nesneler)
        {
            if (TabakalarAcik && nesne.Tabaka == null) nesne.Tabaka = AktifTabaka;
            if (nesne is YuzeyNesnesi y)
            {
                if (y.Stil == null || !YuzeyStilleri.Contains(y.Stil)) y.Stil = YuzeyStiliBulVeyaEkle(y.Stil);
                y.DuzenlemeGorunumu = ReferenceEquals(y, DuzenlenenYuzey) && YuzeyAraciMi(AktifArac);
            }
            if (nesne is IStilliNesne s) s.StilleriBagla(_stilBaglayici ??= new Func<CizimStili, CizimStili>(StilBagla));
            if (Gorunur(nesne) && nesne.EkranKutusundaOlabilir(gorunum, genislik, yukseklik, gorunurKutu))
                CizimNesnesi.GuvenliCiz(nesne, grafik, gorunum, genislik, yukseklik);
        }
    }

    public UyduAltligi? Altlik { get; set; }

    /// <summary>Sahneyi yeniden üretmeden yalnız üst katmanı yeniden çizdirir.</summary>
    public void UstKatmaniYenile()
    {
        // Control.Invalidate raises OnInvalidated synchronously, so the flag is already set when
        // that override runs. The paint that follows therefore reuses or shifts the cached scene
        // instead of redrawing it.
        _sahneKorunsun = true;
        Invalidate();
        _sahneKorunsun = false;
    }

    /// <summary>
    /// Every ordinary Invalidate marks the scene dirty, which forces a full redraw on the next
    /// paint; only UstKatmaniYenile avoids this.
    /// </summary>
    protected override void OnInvalidated(InvalidateEventArgs e)
    {
        if (!_sahneKorunsun) _sahneKirli = true;
        base.OnInvalidated(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DikeyModDegisti -= DikeyModDegistiIsle;
            _solukKatman?.Dispose();
            _solukKatman = null;
            _sahne?.Dispose();
            _sahneYedek?.Dispose();
            _sahne = _sahneYedek = null;
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Ölçek ve arka plan değişmediyse önceki sahneyi tam piksel kaydırarak yeniden kullanır; yalnız açılan
    /// şeritler yeniden çizilir. Aksi halde sahne baştan çizilir.
    /// </summary>
    private void SahneyiHazirla(Graphics ekran)
    {
        var genislik = Width;
        var yukseklik = Height;
        if (_sahne == null || _sahne.Width != genislik || _sahne.Height != yukseklik || _sahne.HorizontalResolution != ekran.DpiX)
        {
            _sahne?.Dispose();
            _sahneYedek?.Dispose();
            _sahneYedek = null;
            _sahne = SahneBitmapiOlustur(ekran);
            _sahneKirli = true;
        }
        if (!_sahneKirli && _sahneArkaPlan == BackColor && _sahneOlcek == Gorunum.Olcek)
        {
            // Screen Y grows downward while world Y grows upward, which is why the two
            // subtractions run in opposite directions.
            var dx = (_sahneOfsetX - Gorunum.OfsetX) * Gorunum.Olcek;
            var dy = (Gorunum.OfsetY - _sahneOfsetY) * Gorunum.Olcek;
            var tamDx = (int)Math.Round(dx);
            var tamDy = (int)Math.Round(dy);
            if (Math.Abs(dx - tamDx) < UcEsitlikToleransi && Math.Abs(dy - tamDy) < UcEsitlikToleransi
                && Math.Abs(tamDx) < genislik && Math.Abs(tamDy) < yukseklik)
            {
                if (tamDx != 0 || tamDy != 0) SahneyiKaydir(ekran, tamDx, tamDy);
                return;
            }
        }
        using (var g = Graphics.FromImage(_sahne))
        {
            g.Clear(BackColor);
            SahneCiz(g, Gorunum, genislik, yukseklik);
        }
        _sahneKirli = false;
        _sahneArkaPlan = BackColor;
        _sahneOlcek = Gorunum.Olcek;
        _sahneOfsetX = Gorunum.OfsetX;
        _sahneOfsetY = Gorunum.OfsetY;
    }

    private Bitmap SahneBitmapiOlustur(Graphics ekran)
    {
        var bmp = new Bitmap(Width, Height, PixelFormat.Format32bppPArgb);
        // Sahne bitmapi ekranın çözünürlüğünü taşımalıdır.
        bmp.SetResolution(ekran.DpiX, ekran.DpiY);
        return bmp;
    }

    /// <summary>
    /// Mevcut sahne yedek bitmape kaydırılarak kopyalanır; yalnız yeni görünen şeritler yeniden çizilir.
    /// Pozitif dx sağa, pozitif dy aşağı kaydırmayı temsil eder.
    /// </summary>
    private void SahneyiKaydir(Graphics ekran, int dx, int dy)
    {
        var genislik = Width;
        var yukseklik = Height;
        if (_sahneYedek == null) _sahneYedek = SahneBitmapiOlustur(ekran);
        using (var g = Graphics.FromImage(_sahneYedek))
        {
            // SourceCopy replaces pixels instead of blending them, so stale content in the spare
            // buffer cannot show through the moved image.
            g.CompositingMode = CompositingMode.SourceCopy;
            g.DrawImageUnscaled(_sahne!, dx, dy);
        }
        (_sahne, _sahneYedek) = (_sahneYedek, _sahne);
        _sahneOfsetX = Gorunum.OfsetX;
        _sahneOfsetY = Gorunum.OfsetY;
        if (dx != 0)
            SeritCiz(new Rectangle(dx > 0 ? 0 : genislik + dx, 0, Math.Abs(dx), yukseklik));
        if (dy != 0)
            SeritCiz(new Rectangle(0, dy > 0 ? 0 : yukseklik + dy, genislik, Math.Abs(dy)));
    }

    /// <summary>
    /// The clip limits both the clear and the full SahneCiz call to the strip, so only those pixels
    /// change.
    /// </summary>
    private void SeritCiz(Rectangle serit)
    {
        using var g = Graphics.FromImage(_sahne!);
        g.SetClip(serit);
        g.Clear(BackColor);
        SahneCiz(g, Gorunum, Width, Height);
    }

    /// <summary>
    /// Overlay order: grid labels and attribution, reference mark, surface rubber band, line rubber
    /// band, snap marker, editing and circle previews, scale and trim previews, selection box,
    /// elevation tip, then the UstCizim event.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (Width <= 0 || Height <= 0) return;
        SahneyiHazirla(e.Graphics);
        // Sahne opaktır; pencereye SourceCopy ile çizmek Mono'nun GDI+'ında boyamanın tamamını siler.
        e.Graphics.DrawImageUnscaled(_sahne!, 0, 0);
        e.Graphics.CompositingMode = CompositingMode.SourceOver;
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using (CizimBaglami.Kur(Secenekler, BackColor))
        {
            IzgaraYazilariCiz(e.Graphics, Gorunum, Width, Height);
            Altlik?.AtifCiz(e.Graphics, Width, Height);
        }

        if (ReferansNoktasiGoster) ReferansNoktasiCiz(e.Graphics);
        // The index is checked against the point count because the pending surface point may have
        // been removed since it was picked.
        if (YuzeyAraciMi(AktifArac) && _yuzeyIlkNokta >= 0 && DuzenlenenYuzey != null
            && _yuzeyIlkNokta < DuzenlenenYuzey.X.Count)
        {
            var baslangic = Gorunum.DunyadanEkrana(DuzenlenenYuzey.X[_yuzeyIlkNokta], DuzenlenenYuzey.Y[_yuzeyIlkNokta], Width, Height);
            using (var kalem = new Pen(Color.Red, 1.5f) { DashStyle = DashStyle.Dash })
                e.Graphics.DrawLine(kalem, baslangic, _sonFareEkranKonumu);
            using var kose = new Pen(Color.Red, 2f);
            e.Graphics.DrawRectangle(kose, baslangic.X - 5, baslangic.Y - 5, 10, 10);
        }
        if (AktifArac == CizimAraci.Cizgi && _beklemedekiBaslangic.HasValue)
        {
            var baslangic = Gorunum.DunyadanEkrana(_beklemedekiBaslangic.Value.X, _beklemedekiBaslangic.Value.Y, Width, Height);
            using var kalem = new Pen(Color.Gray, 1f) { DashStyle = DashStyle.Dash };
            e.Graphics.DrawLine(kalem, baslangic, _sonFareEkranKonumu);
        }
        // The snap marker is placed from the exact double coordinate when one is available, so it
        // sits on the true point rather than its float rounding.
        if (_yakalananDunyaNoktasi.HasValue)
        {
            var nokta = _yakalananTam != null
                ? Gorunum.DunyadanEkrana(_yakalananTam[0], _yakalananTam[1], Width, Height)
                : Gorunum.DunyadanEkrana(_yakalananDunyaNoktasi.Value.X, _yakalananDunyaNoktasi.Value.Y, Width, Height);
            YakalamaIsaretiCiz(e.Graphics, nokta, _yakalananTuru);
        }
        if (DuzenlemeAraciMi(AktifArac) && _duzenlemeAsamasi == DuzenlemeAsamasi.IkinciNoktaBekleniyor)
            OnizlemeCiz(e.Graphics);
        if (DaireAraciMi(AktifArac)) DaireOnizlemeCiz(e.Graphics);
        OlcekOnizlemesiCiz(e.Graphics);
        KirpOnizlemesiCiz(e.Graphics);
        if (_secimKutusuSurukleniyor || _pencereIkinciTikBekleniyor) SecimKutusuCiz(e.Graphics);
        YuzeyKotIpucuCiz(e.Graphics);
        UstCizim?.Invoke(this, e);
    }
    private void ReferansNoktasiCiz(Graphics grafik)
    {
        var nokta = Gorunum.DunyadanEkrana(0, 0, Width, Height);
        using var kalem = new Pen(Color.Red, 2f);
        grafik.DrawLine(kalem, nokta.X - 12f, nokta.Y, nokta.X + 12f, nokta.Y);
        grafik.DrawLine(kalem, nokta.X, nokta.Y - 12f, nokta.X, nokta.Y + 12f);
        grafik.DrawEllipse(kalem, nokta.X - 6f, nokta.Y - 6f, 12f, 12f);
    }

    /// <summary>
    /// Draws the lasso when the Sec tool has collected lasso points and no click-click window is
    /// pending; otherwise it draws the rectangle. A right-to-left drag or a lasso with a negative
    /// signed area is shown green and dashed, meaning crossing selection.
    /// </summary>
    private void SecimKutusuCiz(Graphics grafik)
    {
        var kesisim = false;
        var satirlar = !_pencereIkinciTikBekleniyor && KementMi ? KementCokgeni(Point.Round(_sonFareEkranKonumu), out kesisim) : null;
        if (satirlar != null)
        {
            var renk = kesisim ? Color.LimeGreen : Color.DodgerBlue;
            using var dolgu = new SolidBrush(Color.FromArgb(40, renk));
            using var kalem = new Pen(renk, 1f) { DashStyle = kesisim ? DashStyle.Dash : DashStyle.Solid };
            grafik.FillPolygon(dolgu, satirlar);
            grafik.DrawPolygon(kalem, satirlar);
            return;
        }
        var x = Math.Min(_secimKutusuBaslangicEkran.X, _sonFareEkranKonumu.X);
        var y = Math.Min(_secimKutusuBaslangicEkran.Y, _sonFareEkranKonumu.Y);
        var genislik = Math.Abs(_sonFareEkranKonumu.X - _secimKutusuBaslangicEkran.X);
        var yukseklik = Math.Abs(_sonFareEkranKonumu.Y - _secimKutusuBaslangicEkran.Y);
        var gecisSecimi = _sonFareEkranKonumu.X < _secimKutusuBaslangicEkran.X;
        var secimRengi = gecisSecimi ? Color.LimeGreen : Color.DodgerBlue;
        using var secimDolgusu = new SolidBrush(Color.FromArgb(40, secimRengi));
        using var secimKalemi = new Pen(secimRengi, 1f) { DashStyle = gecisSecimi ? DashStyle.Dash : DashStyle.Solid };
        grafik.FillRectangle(secimDolgusu, x, y, genislik, yukseklik);
        grafik.DrawRectangle(secimKalemi, x, y, genislik, yukseklik);
    }
    /// <summary>
    /// While several solutions are waiting for a choice, every candidate circle is drawn. Otherwise
    /// the method marks each collected input point with a small cross and draws a rubber band from
    /// the last one to the cursor.
    /// </summary>
    private void DaireOnizlemeCiz(Graphics grafik)
    {
        if (_daireAsamasi == DaireAsamasi.CozumSeciliyor && _daireAdaylari != null)
        {
            // Birden çok çözüm varsa hepsi çizilir; kullanıcı istediğini tıklayarak seçer.
            using var adayKalemi = new Pen(Color.DarkOrange, 1.5f) { DashStyle = DashStyle.Dash };
            foreach (DaireNesnesi aday in _daireAdaylari)
            {
                var merkez = Gorunum.DunyadanEkrana(aday.MerkezX, aday.MerkezY, Width, Height);
                var r = (float)(aday.Yaricap * Gorunum.Olcek);
                grafik.DrawEllipse(adayKalemi, merkez.X - r, merkez.Y - r, r * 2, r * 2);
            }
            return;
        }
        if (_daireNoktalar.Count == 0) return;
        using (var kalem = new Pen(Color.DarkOrange, 1.5f))
        {
            foreach (var (x, y) in _daireNoktalar)
            {
                var ekran = Gorunum.DunyadanEkrana(x, y, Width, Height);
                grafik.DrawLine(kalem, ekran.X - 4, ekran.Y, ekran.X + 4, ekran.Y);
                grafik.DrawLine(kalem, ekran.X, ekran.Y - 4, ekran.X, ekran.Y + 4);
            }
        }
        var son = _daireNoktalar[_daireNoktalar.Count - 1];
        var sonEkran = Gorunum.DunyadanEkrana(son.X, son.Y, Width, Height);
        using var cizgi = new Pen(Color.Gray, 1f) { DashStyle = DashStyle.Dash };
        grafik.DrawLine(cizgi, sonEkran, _sonFareEkranKonumu);
    }

    /// <summary>Farenin yakalama ve dikey taban kilitleri uygulanmış tam dünya koordinatını döndürür.</summary>
    private (double X, double Y) FareTamNoktasi()
    {
        if (_yakalananDunyaNoktasi.HasValue)
        {
            TamKoordinatAl(_yakalananDunyaNoktasi.Value, out var xt, out var yt);
            return (xt, yt);
        }
        if (_dikeyTam != null) return (_dikeyTam[0], _dikeyTam[1]);
        Gorunum.EkrandanDunyayaHassas(Point.Round(_sonFareEkranKonumu), Width, Height, out var x, out var y);
        return (x, y);
    }

    /// <summary>
    /// The preview transforms clones, so the selected objects keep their position until the second
    /// click. The rubber band starts at the base point, and the clones are drawn faded.
    /// </summary>
    private void OnizlemeCiz(Graphics grafik)
    {
        var fare = FareTamNoktasi();
        var tabanEkran = Gorunum.DunyadanEkrana(_tabanNoktasi.X, _tabanNoktasi.Y, Width, Height);
        using (var cizgi = new Pen(Color.Gray, 1f) { DashStyle = DashStyle.Dash })
            grafik.DrawLine(cizgi, tabanEkran, _sonFareEkranKonumu);
        var onizleme = new List<CizimNesnesi>();
        foreach (var nesne in _duzenlenecekNesneler)
        {
            var kopya = NesneDonusumleri.Klonla(nesne);
            switch (AktifArac)
            {
                case CizimAraci.Kaydir or CizimAraci.Kopyala:
                    NesneDonusumleri.Tasi(kopya, fare.X - _tabanNoktasi.X, fare.Y - _tabanNoktasi.Y);
                    break;
                case CizimAraci.Dondur:
                    // The angle is absolute from the +X axis. A cursor straight above the base
                    // point gives Atan2(+, 0) = 90°.
                    double aci = Math.Atan2(fare.Y - _tabanNoktasi.Y, fare.X - _tabanNoktasi.X) * 180.0 / Math.PI;
                    NesneDonusumleri.Dondur(kopya, _tabanNoktasi.X, _tabanNoktasi.Y, aci);
                    break;
            }
            onizleme.Add(kopya);
        }
        SolukCiz(grafik, onizleme);
    }

    /// <summary>
    /// Nesneleri seçim işaretleri olmadan şeffaf bir katmana çizer ve bu katmanı verilen opaklıkla
    /// ekrana basar.
    /// </summary>
    public void SolukCiz(Graphics grafik, IEnumerable<CizimNesnesi>? nesneler, float opaklik = 0.4f)
    {
        if (nesneler == null || Width <= 0 || Height <= 0) return;
        if (_solukKatman == null || _solukKatman.Width != Width || _solukKatman.Height != Height)
        {
            _solukKatman?.Dispose();
            _solukKatman = new Bitmap(Width, Height, PixelFormat.Format32bppPArgb);
        }
        var ciziliVar = false;
        using (var g = Graphics.FromImage(_solukKatman))
        {
            g.Clear(Color.Transparent);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using var _ = CizimBaglami.Kur(Secenekler, BackColor);
            foreach (CizimNesnesi nesne in nesneler)
            {
                if (nesne == null) continue;
                var secili = nesne.Secili;
                nesne.Secili = false;
                try
                {
                    nesne.Ciz(g, Gorunum, Width, Height);
                    ciziliVar = true;
                }
                catch (Exception)
                {
                    // Soluk önizleme yalnız bir görünüm katmanıdır; hatalı bir nesne paneli boş bırakmasın.
                }
                finally { nesne.Secili = secili; }
            }
        }
        if (!ciziliVar) return;
        using var nitelik = new ImageAttributes();
        // Matrix33 multiplies each pixel's alpha, so the default 0.4 shows the layer at 40%
        // opacity.
        nitelik.SetColorMatrix(new ColorMatrix { Matrix33 = opaklik });
        grafik.DrawImage(_solukKatman, new Rectangle(0, 0, Width, Height), 0, 0, Width, Height, GraphicsUnit.Pixel, nitelik);
    }
    /// <summary>
    /// Shows the dialog's current factor on clones scaled about the base point, and only while an
    /// editing tool is active.
    /// </summary>
    private void OlcekOnizlemesiCiz(Graphics grafik)
    {
        if (!_olcekOnizleme.HasValue || !DuzenlemeAraciMi(AktifArac)) return;
        var onizleme = _duzenlenecekNesneler.Select(NesneDonusumleri.Klonla).ToList();
        foreach (var nesne in onizleme)
            NesneDonusumleri.Olcekle(nesne, _tabanNoktasi.X, _tabanNoktasi.Y, _olcekOnizleme.Value);
        SolukCiz(grafik, onizleme);
    }
    /// <summary>
    /// Each snap mode has its own shape and colour at about ±6 px. Any mode not tested here falls
    /// through to the magenta square.
    /// </summary>
    public static void YakalamaIsaretiCiz(Graphics grafik, PointF ekranNoktasi, YakalamaModu turu)
    {
        if (turu == YakalamaModu.Orta)
        {
            var ucgen = new[] {
                new PointF(ekranNoktasi.X, ekranNoktasi.Y - 6f),
                new PointF(ekranNoktasi.X - 6f, ekranNoktasi.Y + 6f),
                new PointF(ekranNoktasi.X + 6f, ekranNoktasi.Y + 6f)
            };
            using var kalem = new Pen(Color.DarkCyan, 2f);
            grafik.DrawPolygon(kalem, ucgen);
            return;
        }
        if (turu == YakalamaModu.Dik)
        {
            using var kalem = new Pen(Color.OrangeRed, 2f);
            // Dik açı sembolü.
            grafik.DrawLine(kalem, ekranNoktasi.X - 6f, ekranNoktasi.Y, ekranNoktasi.X, ekranNoktasi.Y);
            grafik.DrawLine(kalem, ekranNoktasi.X, ekranNoktasi.Y, ekranNoktasi.X, ekranNoktasi.Y - 6f);
            grafik.DrawRectangle(kalem, ekranNoktasi.X - 2.4f, ekranNoktasi.Y - 2.4f, 2.4f, 2.4f);
            return;
        }
        if (turu == YakalamaModu.Merkez)
        {
            using var kalem = new Pen(Color.ForestGreen, 2f);
            grafik.DrawEllipse(kalem, ekranNoktasi.X - 6f, ekranNoktasi.Y - 6f, 12f, 12f);
            grafik.DrawLine(kalem, ekranNoktasi.X - 2f, ekranNoktasi.Y, ekranNoktasi.X + 2f, ekranNoktasi.Y);
            grafik.DrawLine(kalem, ekranNoktasi.X, ekranNoktasi.Y - 2f, ekranNoktasi.X, ekranNoktasi.Y + 2f);
            return;
        }
        if (turu == YakalamaModu.Nokta)
        {
            // Nokta işareti: çember içinde çarpı.
            using var kalem = new Pen(Color.DarkViolet, 2f);
            const float r = 3.9f;
            grafik.DrawEllipse(kalem, ekranNoktasi.X - 6f, ekranNoktasi.Y - 6f, 12f, 12f);
            grafik.DrawLine(kalem, ekranNoktasi.X - r, ekranNoktasi.Y - r, ekranNoktasi.X + r, ekranNoktasi.Y + r);
            grafik.DrawLine(kalem, ekranNoktasi.X - r, ekranNoktasi.Y + r, ekranNoktasi.X + r, ekranNoktasi.Y - r);
            return;
        }
        if (turu == YakalamaModu.Kesisim)
        {
            using var kalem = new Pen(Color.DarkOrange, 2.2f);
            grafik.DrawLine(kalem, ekranNoktasi.X - 6f, ekranNoktasi.Y - 6f, ekranNoktasi.X + 6f, ekranNoktasi.Y + 6f);
            grafik.DrawLine(kalem, ekranNoktasi.X - 6f, ekranNoktasi.Y + 6f, ekranNoktasi.X + 6f, ekranNoktasi.Y - 6f);
            return;
        }
        using (var kalem = new Pen(Color.Magenta, 2f))
            grafik.DrawRectangle(kalem, ekranNoktasi.X - 6f, ekranNoktasi.Y - 6f, 12f, 12f);
    }

    /// <summary>Yakalama modları listesindeki simge aynı işaretten üretilir.</summary>
    public static Bitmap YakalamaSimgesi(YakalamaModu turu)
    {
        var bmp = new Bitmap(16, 16);
        using var g = Graphics.FromImage(bmp);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        if (turu == YakalamaModu.Dik)
        {
            using var kalem = new Pen(Color.OrangeRed, 2f);
            g.DrawLine(kalem, 1, 14, 15, 14);
            g.DrawLine(kalem, 6, 14, 6, 1);
            g.DrawRectangle(kalem, 6, 9, 5, 5);
        }
        else YakalamaIsaretiCiz(g, new PointF(8, 8), turu);
        return bmp;
    }
    /// <summary>
    /// Adds a brightness offset to each channel of the background and clamps the result. On white
    /// with -35 this gives (220, 220, 220); dark backgrounds use the second, positive offset.
    /// </summary>
    private Color IzgaraRengi(int acikZeminde, int koyuZeminde)
    {
        var fark = CizimBaglami.KoyuMu(BackColor) ? koyuZeminde : acikZeminde;
        return Color.FromArgb(
            Sinirla(BackColor.R + fark),
            Sinirla(BackColor.G + fark),
            Sinirla(BackColor.B + fark));
    }

    /// <summary>Izgara çizimi ile yazılarının aynı çizgi seçimini paylaşmasını sağlar.</summary>
    private static void IzgaraAraligi(CizimGorunum gorunum, int genislik, int yukseklik, out double minX, out double maxX, out double minY, out double maxY, out double adim)
    {
        gorunum.EkrandanDunyayaHassas(new PointF(0, 0), genislik, yukseklik, out var x1, out var y1);
        gorunum.EkrandanDunyayaHassas(new PointF(genislik, yukseklik), genislik, yukseklik, out var x2, out var y2);
        minX = Math.Min(x1, x2);
        maxX = Math.Max(x1, x2);
        minY = Math.Min(y1, y2);
        maxY = Math.Max(y1, y2);
        adim = UygunAdimHesapla(100d / gorunum.Olcek);
    }

    public bool IzgaraGorunur
    {
        get => _izgaraGorunur;
        set
        {
            if (_izgaraGorunur == value) return;
            _izgaraGorunur = value;
            Invalidate();
        }
    }

    /// <summary>
    /// These labels are drawn on every paint rather than into the cached scene, so they stay pinned
    /// to the top and left edges while the scene bitmap is shifted during a pan.
    /// </summary>
    private void IzgaraYazilariCiz(Graphics grafik, CizimGorunum gorunum, int genislik, int yukseklik)
    {
        if (genislik <= 0 || yukseklik <= 0 || !IzgaraGorunur) return;
        IzgaraAraligi(gorunum, genislik, yukseklik, out var minX, out var maxX, out var minY, out var maxY, out var adim);
        using var yaziRengi = new SolidBrush(IzgaraRengi(-127, 110));
        using var yazi = new Font(FontFamily.GenericSansSerif, 7.5f);
        // The first value is snapped down to a multiple of the step; for example, minX 123 with
        // step 50 starts at 100, and its label sits just off screen.
        for (var x = Math.Floor(minX / adim) * adim; x <= maxX; x += adim)
        {
            var ekran = gorunum.DunyadanEkrana(x, 0, genislik, yukseklik);
            grafik.DrawString(x.ToString("0.##"), yazi, yaziRengi, ekran.X + 2f, 2f);
        }
        for (var y = Math.Floor(minY / adim) * adim; y <= maxY; y += adim)
        {
            var ekran = gorunum.DunyadanEkrana(0, y, genislik, yukseklik);
            grafik.DrawString(y.ToString("0.##"), yazi, yaziRengi, 2f, ekran.Y + 2f);
        }
    }

    /// <summary>Izgara, nesnelerden önce çizilir.</summary>
    private void GridCiz(Graphics grafik, CizimGorunum gorunum, int genislik, int yukseklik)
    {
        if (genislik <= 0 || yukseklik <= 0 || !IzgaraGorunur) return;
        IzgaraAraligi(gorunum, genislik, yukseklik, out var minX, out var maxX, out var minY, out var maxY, out var adim);
        using var izgaraKalemi = new Pen(IzgaraRengi(-35, 35), 1f);
        using var eksenKalemi = new Pen(IzgaraRengi(-63, 70), 1.5f);
        for (var x = Math.Floor(minX / adim) * adim; x <= maxX; x += adim)
        {
            var ekran = gorunum.DunyadanEkrana(x, 0, genislik, yukseklik);
            var xPiksel = (float)Math.Round(ekran.X);
            grafik.DrawLine(izgaraKalemi, xPiksel, 0, xPiksel, yukseklik);
        }
        for (var y = Math.Floor(minY / adim) * adim; y <= maxY; y += adim)
        {
            var ekran = gorunum.DunyadanEkrana(0, y, genislik, yukseklik);
            var yPiksel = (float)Math.Round(ekran.Y);
            grafik.DrawLine(izgaraKalemi, 0, yPiksel, genislik, yPiksel);
        }
        if (minX <= 0 && maxX >= 0)
        {
            var eksen = gorunum.DunyadanEkrana(0, 0, genislik, yukseklik);
            grafik.DrawLine(eksenKalemi, eksen.X, 0, eksen.X, yukseklik);
        }
        if (minY <= 0 && maxY >= 0)
        {
            var eksen = gorunum.DunyadanEkrana(0, 0, genislik, yukseklik);
            grafik.DrawLine(eksenKalemi, 0, eksen.Y, genislik, eksen.Y);
        }
    }
    private static int Sinirla(int deger) => Math.Max(0, Math.Min(255, deger));

    /// <summary>
    /// Rounds a raw step to 1, 2 or 5 times a power of ten. For example, 37 gives a power of 10 and
    /// a ratio of 3.7, so the step is 50; 0.23 gives 0.2; 8 rounds up to 10. A raw step of zero or
    /// less gives 1.
    /// </summary>
    private static double UygunAdimHesapla(double hamAdim)
    {
        if (hamAdim <= 0) return 1;
        // Grid adımı 1-2-5 yöntemiyle seçilir.
        var onlu = Math.Pow(10, Math.Floor(Math.Log10(hamAdim)));
        var oran = hamAdim / onlu;
        double carpan;
        if (oran < 1.5) carpan = 1;
        else if (oran < 3.5) carpan = 2;
        else if (oran < 7.5) carpan = 5;
        else carpan = 10;
        return carpan * onlu;
    }

    /// <summary>
    /// Yakalama için ekran kutusuna düşebilecek nesneleri verir; boy kesiti, koridor ve yerleşik parçalı
    /// nesnelerin parçaları, blokların ise konum noktası ve kutudaki yaprakları ayrı ayrı verilir.
    /// Yüzeyler kutu testi yapılmadan verilir.
    /// </summary>
    private IEnumerable<CizimNesnesi> YakalamaNesneleri(RectangleF kutu)
    {
        var taranacak = ArkaPlanNesneleri != null ? Nesneler.Concat(ArkaPlanNesneleri) : Nesneler;
        foreach (var nesne in taranacak)
        {
            if (!Gorunur(nesne)) continue;
            if (nesne is BoykesitGorunumNesnesi boykesit)
            {
                foreach (var parca in boykesit.Parcalar())
                    if (parca is not YaziNesnesi && Gorunur(parca) && KutudaOlabilir(parca)) yield return parca;
            }
            else if (nesne is KoridorNesnesi koridor)
            {
                foreach (var parca in koridor.Parcalar())
                    if (Gorunur(parca) && KutudaOlabilir(parca)) yield return parca;
            }
            else if (nesne is IYerlesikParcaliNesne yerlesik)
            {
                foreach (var parca in yerlesik.Parcalar())
                    if (parca is CizgiNesnesi && Gorunur(parca) && KutudaOlabilir(parca)) yield return parca;
            }
            else if (nesne is BlokNesnesi blok)
            {
                if (ReferenceEquals(blok, _suruklenenNesne)) continue;
                var blokNokta = new NoktaNesnesi { X = blok.KonumX, Y = blok.KonumY };
                if (KutudaOlabilir(blokNokta)) yield return blokNokta;
                foreach (var yaprak in blok.KutudakiYapraklar(Gorunum, Width, Height, kutu)) yield return yaprak;
            }
            else if (nesne is YuzeyNesnesi || KutudaOlabilir(nesne))
                yield return nesne;
        }

        bool KutudaOlabilir(CizimNesnesi n) => n.EkranKutusundaOlabilir(Gorunum, Width, Height, kutu);
    }

    /// <summary>
    /// Collects snap candidates for every active mode from the objects near the cursor and keeps
    /// the one nearest on screen within 10 px. A later candidate replaces the current one only if
    /// it is strictly closer, so the earlier candidate wins a tie. The method returns the float
    /// world point and leaves the exact point in _yakalananTam.
    /// </summary>
    private PointF? YakalamaUygula(PointF ekranNoktasi, out YakalamaModu bulunanTur)
    {
        bulunanTur = YakalamaModu.Yok;
        if (_aktifYakalamaModu == YakalamaModu.Yok) return null;
        PointF? yakalanan = null;
        var enKucukKareMesafe = double.MaxValue;
        _yakalananTam = null;
        var kutu = new RectangleF(ekranNoktasi.X - YakalamaToleransPiksel, ekranNoktasi.Y - YakalamaToleransPiksel,
            YakalamaToleransPiksel * 2, YakalamaToleransPiksel * 2);
        foreach (var nesne in YakalamaNesneleri(kutu))
        {
            // Lines whose ends are being dragged, and the object whose handle is being dragged,
            // are skipped so the moving point cannot snap to itself.
            if (_tutamacSurukleniyor && _suruklenenUclar.Any(u => ReferenceEquals(u.Key, nesne))) continue;
            if (ReferenceEquals(nesne, _suruklenenNesne)) continue;
            // Surfaces offer only their nearest vertex. The tolerance check happens inside
            // EnYakinNokta, in world units (10 px / scale), and then the vertex competes with
            // other candidates on squared screen distance.
            if (nesne is YuzeyNesnesi yuzey)
            {
                if ((_aktifYakalamaModu & (YakalamaModu.Nokta | YakalamaModu.Uc)) != 0)
                {
                    Gorunum.EkrandanDunyayaHassas(ekranNoktasi, Width, Height, out var dunyaX, out var dunyaY);
                    var nokta = yuzey.EnYakinNokta(dunyaX, dunyaY, YakalamaToleransPiksel / Gorunum.Olcek);
                    if (nokta >= 0)
                    {
                        var ekran = Gorunum.DunyadanEkrana(yuzey.X[nokta], yuzey.Y[nokta], Width, Height);
                        var dx = ekran.X - ekranNoktasi.X; var dy = ekran.Y - ekranNoktasi.Y;
                        var mesafe = (double)dx * dx + (double)dy * dy;
                        if (mesafe < enKucukKareMesafe) { enKucukKareMesafe = mesafe; yakalanan = new PointF((float)yuzey.X[nokta], (float)yuzey.Y[nokta]); bulunanTur = YakalamaModu.Nokta; _yakalananTam = [yuzey.X[nokta], yuzey.Y[nokta]]; }
                    }
                }
                continue;
            }
            var adaylar = new List<YakalamaAdayi>();
            if ((_aktifYakalamaModu & (YakalamaModu.Nokta | YakalamaModu.Uc)) != 0)
            {
                // If both Uc and Nokta are enabled, end points are reported as Uc, which selects
                // which marker shape is drawn.
                var tur = (_aktifYakalamaModu & YakalamaModu.Uc) != 0 ? YakalamaModu.Uc : YakalamaModu.Nokta;
                if (nesne is GuzergahNesnesi guzergah)
                    foreach (var uc in guzergah.YakalamaUclari()) adaylar.Add(new(new PointF((float)uc[0], (float)uc[1]), tur) { Tam = uc });
                else
                    foreach (var uc in nesne.UcNoktalariTam()) adaylar.Add(new(new PointF((float)uc[0], (float)uc[1]), tur) { Tam = uc });
            }
            if ((_aktifYakalamaModu & YakalamaModu.Orta) != 0)
                foreach (var orta in nesne.OrtaNoktalari()) adaylar.Add(new(new PointF((float)orta[0], (float)orta[1]), YakalamaModu.Orta) { Tam = orta });
            // Perpendicular candidates exist only while a line start is pending, since the foot
            // point is measured from that start.
            if ((_aktifYakalamaModu & YakalamaModu.Dik) != 0 && _beklemedekiBaslangic.HasValue)
            {
                if (nesne is GuzergahNesnesi guz)
                {
                    var dikUc = guz.DikNoktaTam(_beklemedekiBaslangic.Value.X, _beklemedekiBaslangic.Value.Y);
                    if (dikUc != null) adaylar.Add(new(new PointF((float)dikUc[0], (float)dikUc[1]), YakalamaModu.Dik) { Tam = dikUc });
                }
                else
                {
                    var dik = nesne.DikNoktaAl(_beklemedekiBaslangic.Value);
                    if (dik.HasValue) adaylar.Add(new(dik.Value, YakalamaModu.Dik));
                }
            }
            if ((_aktifYakalamaModu & YakalamaModu.Merkez) != 0)
            {
                var merkez = nesne.MerkezNoktaTam();
                if (merkez != null) adaylar.Add(new(new PointF((float)merkez[0], (float)merkez[1]), YakalamaModu.Merkez) { Tam = merkez });
                if (nesne is GuzergahNesnesi gmer) foreach (var kurp in gmer.KurpMerkezleri()) adaylar.Add(new(new PointF((float)kurp[0], (float)kurp[1]), YakalamaModu.Merkez) { Tam = kurp });
            }
            // The distance is measured from the exact coordinate when there is one, so float
            // rounding cannot change which candidate wins.
            foreach (var aday in adaylar)
            {
                var ekran = aday.Tam == null
                    ? Gorunum.DunyadanEkrana(aday.Nokta.X, aday.Nokta.Y, Width, Height)
                    : Gorunum.DunyadanEkrana(aday.Tam[0], aday.Tam[1], Width, Height);
                var dx = ekran.X - ekranNoktasi.X;
                var dy = ekran.Y - ekranNoktasi.Y;
                var kareMesafe = (double)dx * dx + (double)dy * dy;
                if (kareMesafe > YakalamaToleransPiksel * YakalamaToleransPiksel || kareMesafe >= enKucukKareMesafe) continue;
                enKucukKareMesafe = kareMesafe;
                yakalanan = aday.Nokta;
                bulunanTur = aday.Tur;
                _yakalananTam = aday.Tam;
            }
        }
        // Kesişim: fareye yakın iki farklı nesnenin geometrik parçalarının gerçek kesişme noktası.
        if ((_aktifYakalamaModu & YakalamaModu.Kesisim) != 0)
        {
            Gorunum.EkrandanDunyayaHassas(ekranNoktasi, Width, Height, out var ix, out var iy);
            var primitifler = new List<KeyValuePair<CizimNesnesi, Primitif>>();
            foreach (var nesne in YakalamaNesneleri(kutu))
            {
                if (nesne is YuzeyNesnesi || nesne is NoktaNesnesi || nesne is YaziNesnesi) continue;
                if (_tutamacSurukleniyor && _suruklenenUclar.Any(u => ReferenceEquals(u.Key, nesne))) continue;
                if (ReferenceEquals(nesne, _suruklenenNesne)) continue;
                // A cheap object-level hit test runs before the primitives are expanded and
                // measured one by one.
                if (!nesne.IsabetEttiMi(new PointF((float)ix, (float)iy), YakalamaToleransPiksel / Gorunum.Olcek)) continue;
                foreach (var p in GeometriIslemleri.Primitifler(nesne))
                {
                    var uzaklik = p.YayMi
                        ? Math.Abs(Math.Sqrt((ix - p.Mx) * (ix - p.Mx) + (iy - p.My) * (iy - p.My)) - p.R)
                        : GeometriIslemleri.NoktaParcaUzakligi(ix, iy, p.X1, p.Y1, p.X2, p.Y2);
                    if (uzaklik <= YakalamaToleransPiksel / Gorunum.Olcek) primitifler.Add(new(nesne, p));
                }
                // Collection stops after the object whose primitives push the count past 200,
                // which bounds the quadratic pair loop below.
                if (primitifler.Count > 200) break;
            }
            for (var i = 0; i < primitifler.Count; i++)
                for (var j = i + 1; j < primitifler.Count; j++)
                {
                    if (ReferenceEquals(primitifler[i].Key, primitifler[j].Key)) continue;
                    foreach (var ds in GeometriIslemleri.PrimitifKesisimleri(primitifler[i].Value, primitifler[j].Value))
                    {
                        var ekran = Gorunum.DunyadanEkrana(ds[0], ds[1], Width, Height);
                        double dx = ekran.X - ekranNoktasi.X;
                        double dy = ekran.Y - ekranNoktasi.Y;
                        var kareMesafe = dx * dx + dy * dy;
                        if (kareMesafe > YakalamaToleransPiksel * YakalamaToleransPiksel || kareMesafe >= enKucukKareMesafe) continue;
                        enKucukKareMesafe = kareMesafe;
                        yakalanan = new PointF((float)ds[0], (float)ds[1]);
                        bulunanTur = YakalamaModu.Kesisim;
                        _yakalananTam = ds;
                    }
                }
        }
        // Referans noktası (0,0) da nokta/uç olarak yakalanabilir.
        if (ReferansNoktasiGoster && (_aktifYakalamaModu & (YakalamaModu.Nokta | YakalamaModu.Uc)) != 0)
        {
            var nokta = Gorunum.DunyadanEkrana(0, 0, Width, Height);
            var dx = nokta.X - ekranNoktasi.X;
            var dy = nokta.Y - ekranNoktasi.Y;
            var kareMesafe = (double)dx * dx + (double)dy * dy;
            if (kareMesafe <= YakalamaToleransPiksel * YakalamaToleransPiksel && kareMesafe < enKucukKareMesafe)
            {
                yakalanan = new PointF(0, 0);
                bulunanTur = YakalamaModu.Nokta;
                _yakalananTam = [0d, 0d];
            }
        }
        return yakalanan;
    }
    /// <summary>
    /// Snapping applies only when the next click will consume a point: always during handle or end
    /// drags, and never in the tools listed first. For editing tools it applies outside the
    /// object-picking phase, and for point picking only when no object is being chosen.
    /// </summary>
    private bool NoktaIsteniyor() =>
        _suruklenenNesne != null || _tutamacSurukleniyor || _aktifArac switch
        {
            CizimAraci.Sec or CizimAraci.Kes or CizimAraci.DaireTegetIkiObje or CizimAraci.DaireTegetUcObje
            or CizimAraci.YuzeyCizgiSil or CizimAraci.YuzeyUcgenDondur => false,
            CizimAraci.NoktaAl => !_noktaAlNesneSecer,
            _ => !DuzenlemeAraciMi(_aktifArac) || _duzenlemeAsamasi != DuzenlemeAsamasi.ObjeSeciliyor
        };
    /// <summary>
    /// A snap wins first. If there is none and a perpendicular base exists, the cursor is locked
    /// along the axis with the larger offset; for example, base (100, 50) and cursor (130, 58) give
    /// |30| ≥ |8|, so the lock is (130, 50). _sonFareEkranKonumu is moved to the locked point so
    /// the rubber bands follow it.
    /// </summary>
    private PointF DunyaNoktasiHesaplaVeYakala(Point ekranNoktasi)
    {
        var bulunanTur = YakalamaModu.Yok;
        var yakalanan = NoktaIsteniyor()
            ? YakalamaUygula(ekranNoktasi, out bulunanTur)
            : null;
        if (yakalanan.HasValue)
        {
            _yakalananDunyaNoktasi = yakalanan;
            _yakalananTuru = bulunanTur;
            return yakalanan.Value;
        }
        _yakalananDunyaNoktasi = null;
        _dikeyTam = null;
        var tabanDikey = DikeyTabani();
        if (tabanDikey != null)
        {
            Gorunum.EkrandanDunyayaHassas(ekranNoktasi, Width, Height, out var x, out var y);
            _dikeyTam = Math.Abs(x - tabanDikey[0]) >= Math.Abs(y - tabanDikey[1])
                ? new[] { x, tabanDikey[1] }
                : new[] { tabanDikey[0], y };
            _sonFareEkranKonumu = Gorunum.DunyadanEkrana(_dikeyTam[0], _dikeyTam[1], Width, Height);
            return new((float)_dikeyTam[0], (float)_dikeyTam[1]);
        }
        _sonFareEkranKonumu = ekranNoktasi;
        return Gorunum.EkrandanDunyaya(ekranNoktasi, Width, Height);
    }

    /// <summary>Fare basışını panelden önce işleyip yutmak isteyen dış işleyici; true dönerse tıklama panelde işlenmez.</summary>
    public Func<MouseEventArgs, bool>? FareBasisiniYakala { get; set; }

    /// <summary>Kısa süre içinde gelen bir sonraki tıklamanın panelde işlenmemesini sağlar.</summary>
    public void SiradakiTiklamayiYoksay() => _tiklamaYoksayZamani = Environment.TickCount;
    /// <summary>
    /// External interception and the ignore window come first. Then the middle button pans or shows
    /// all objects, the right button finishes or cancels per tool, and the left button goes to the
    /// active tool. Left-button tools that fall through to the end are recorded as one undo step.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Middle && FareBasisiniYakala is { } yakalayici && yakalayici(e)) { _tiklamaYutuldu = true; Focus(); return; }
        if (_tiklamaYoksayZamani.HasValue && e.Button != MouseButtons.Middle)
        {
            // A negative difference fails the 0–500 ms range check, so a stale stamp cannot
            // swallow the click. The stamp is consumed either way.
            var gecen = Environment.TickCount - _tiklamaYoksayZamani.Value; _tiklamaYoksayZamani = null;
            if (gecen >= 0 && gecen < 500) { _tiklamaYutuldu = true; Focus(); return; }
        }
        base.OnMouseDown(e);
        Focus();
        _tiklamaEkranNoktasi = e.Location;
        // Pan stores the starting pixel and offsets; OnMouseMove computes absolute offsets from
        // them, so rounding errors do not accumulate during a long drag.
        if (e.Button == MouseButtons.Middle)
        {
            // Orta tuşa çift tıklama tüm nesneleri gösterir.
            if (e.Clicks >= 2) { TumObjeleriGoster(); return; }
            GorunumuGecmiseKaydet();
            _panSurukleniyor = true;
            _panBaslangicEkran = e.Location;
            _panBaslangicOfsetX = Gorunum.OfsetX;
            _panBaslangicOfsetY = Gorunum.OfsetY;
            return;
        }
        // Right-click ends point picking, line drawing and trimming. In surface tools it first
        // drops a pending point, and in editing tools it finishes object picking. Circle tools are
        // cancelled, and the Sec tool confirms the selection.
        if (e.Button == MouseButtons.Right)
        {
            if (AktifArac == CizimAraci.NoktaAl)
            {
                AktifArac = CizimAraci.Sec;
                NoktaAlmaBitti?.Invoke(this, EventArgs.Empty);
            }
            else if (AktifArac == CizimAraci.Cizgi || AktifArac == CizimAraci.Kes)
                AktifArac = CizimAraci.Sec;
            else if (YuzeyAraciMi(AktifArac))
            {
                if (_yuzeyIlkNokta >= 0)
                {
                    _yuzeyIlkNokta = -1;
                    Invalidate();
                }
                else AktifArac = CizimAraci.Sec;
            }
            else if (DuzenlemeAraciMi(AktifArac))
            {
                // With objects already picked, right-click advances to the base-point phase; with
                // none picked, it abandons the command and clears the highlights.
                if (_duzenlemeAsamasi == DuzenlemeAsamasi.ObjeSeciliyor && _duzenlenecekNesneler.Count > 0)
                {
                    _duzenlemeAsamasi = DuzenlemeAsamasi.TabanNoktasiBekleniyor;
                    ImleciGuncelle();
                    Invalidate();
                }
                else
                {
                    foreach (var nesne in _duzenlenecekNesneler) nesne.Secili = false;
                    AktifArac = CizimAraci.Sec;
                }
            }
            else if (DaireAraciMi(AktifArac))
            {
                foreach (var nesne in _daireObjeleri) nesne.Secili = false;
                AktifArac = CizimAraci.Sec;
            }
            else if (AktifArac == CizimAraci.Sec) SecimOnaylandi?.Invoke(this, EventArgs.Empty);
            return;
        }
        if (e.Button != MouseButtons.Left) return;
        // Point picking raises the coordinate and returns before DegisiklikKaydet, since no
        // document change is made.
        if (AktifArac == CizimAraci.NoktaAl)
        {
            HassasNoktaAl(e.Location, out var x, out var y);
            NoktaTiklandi?.Invoke(x, y);
            Invalidate();
            return;
        }
        if (AktifArac == CizimAraci.YuzeyCizgiSil)
        {
            // Tıklama ya da pencere sürükleme, fare bırakılınca ayırt edilir.
            _secimKutusuBekleniyor = true;
            _secimKutusuSurukleniyor = false;
            _secimKutusuBaslangicEkran = e.Location;
            return;
        }
        if (YuzeyAraciMi(AktifArac))
        {
            YuzeyDuzenleTikla(e.Location);
            return;
        }
        var yakalananNokta = DunyaNoktasiHesaplaVeYakala(e.Location);
        // Works as a chain: each click after the first closes a segment from the pending start and
        // makes the clicked point the next start. The first click only stores the point.
        if (AktifArac == CizimAraci.Cizgi)
        {
            TamKoordinatAl(yakalananNokta, out var x, out var y);
            if (_beklemedekiBaslangic.HasValue)
            {
                var cizgi = new CizgiNesnesi
                {
                    BaslangicX = _beklemedekiBaslangicX, BaslangicY = _beklemedekiBaslangicY, BitisX = x, BitisY = y
                };
                Nesneler.Add(cizgi);
            }
            _beklemedekiBaslangic = yakalananNokta;
            _beklemedekiBaslangicX = x;
            _beklemedekiBaslangicY = y;
            Invalidate();
        }
        else if (AktifArac == CizimAraci.Kes)
        {
            KesUygula(e.Location);
        }
        else if (DuzenlemeAraciMi(AktifArac))
        {
            TamKoordinatAl(yakalananNokta, out var x, out var y);
            DuzenlemeTikla((x, y));
        }
        else if (DaireAraciMi(AktifArac))
        {
            TamKoordinatAl(yakalananNokta, out var x, out var y);
            DaireTikla(yakalananNokta, (x, y));
        }
        else SecAraciMouseDown(yakalananNokta, e.Location);
        DegisiklikKaydet();
    }

    /// <summary>Ekran noktasının yakalama ve dikey mod uygulanmış tam dünya koordinatını verir.</summary>
    private void HassasNoktaAl(Point ekranNoktasi, out double x, out double y)
    {
        var dunyaNoktasi = DunyaNoktasiHesaplaVeYakala(ekranNoktasi);
        if (_yakalananDunyaNoktasi.HasValue)
        {
            TamKoordinatAl(dunyaNoktasi, out x, out y);
            return;
        }
        if (_dikeyTam != null)
        {
            DikeyKoordinatAl(out x, out y);
            return;
        }
        Gorunum.EkrandanDunyayaHassas(ekranNoktasi, Width, Height, out x, out y);
    }

    /// <summary>
    /// Yakalanan noktanın tam koordinatını verir; yakalama yoksa dikey mod ya da (isteniyorsa milimetreye
    /// yuvarlanmış) fare koordinatı kullanılır.
    /// </summary>
    private void TamKoordinatAl(PointF dunyaNoktasi, out double x, out double y)
    {
        if (_yakalananDunyaNoktasi.HasValue && _yakalananTam != null)
        {
            x = _yakalananTam[0]; y = _yakalananTam[1]; return;
        }
        if (!_yakalananDunyaNoktasi.HasValue && _dikeyTam != null)
        {
            DikeyKoordinatAl(out x, out y);
            return;
        }
        if (_yakalananDunyaNoktasi.HasValue)
        {
            foreach (var nesne in Nesneler)
            {
                if (nesne is not CizgiNesnesi cizgi) continue;
                // Matching uses exact float equality, which is how the snapped PointF was produced
                // from these same doubles.
                if ((float)cizgi.BaslangicX == dunyaNoktasi.X && (float)cizgi.BaslangicY == dunyaNoktasi.Y)
                { x = cizgi.BaslangicX; y = cizgi.BaslangicY; return; }
                if ((float)cizgi.BitisX == dunyaNoktasi.X && (float)cizgi.BitisY == dunyaNoktasi.Y)
                { x = cizgi.BitisX; y = cizgi.BitisY; return; }
            }
        }
        if (_yakalananDunyaNoktasi.HasValue)
        {
            x = dunyaNoktasi.X;
            y = dunyaNoktasi.Y;
        }
        else Gorunum.EkrandanDunyayaHassas(Point.Round(_sonFareEkranKonumu), Width, Height, out x, out y);
        if (YeniNoktalariMilimetreyeYuvarla)
        {
            x = Math.Round(x, 3);
            y = Math.Round(y, 3);
        }
    }
    /// <summary>Dikey modun ürettiği noktayı verir; tabandan alınan bileşen yuvarlanmaz.</summary>
    private void DikeyKoordinatAl(out double x, out double y)
    {
        x = _dikeyTam![0]; y = _dikeyTam[1];
        if (!YeniNoktalariMilimetreyeYuvarla) return;
        var taban = DikeyTabani();
        if (taban == null || x != taban[0]) x = Math.Round(x, 3);
        if (taban == null || y != taban[1]) y = Math.Round(y, 3);
    }
    /// <summary>
    /// Both axes are checked separately, so the matching area is a 0.002-wide square, not a circle.
    /// </summary>
    private static bool UclarAyniMi(double x1, double y1, double x2, double y2) =>
        Math.Abs(x1 - x2) <= UcEsitlikToleransi && Math.Abs(y1 - y2) <= UcEsitlikToleransi;

    /// <summary>
    /// Searches selectable objects that expose handles, topmost first, and the first handle within
    /// tolerance wins. It does not require the object to be selected.
    /// </summary>
    private bool NesneTutamaciBaslat(Point ekranNoktasi)
    {
        for (int i = Nesneler.Count - 1; i >= 0; i--)
        {
            if (Nesneler[i] is not ITutamacli tutamacli || !Secilebilir(Nesneler[i])) continue;
            var tutamaclar = tutamacli.TutamaclariAl();
            for (int j = 0; j < tutamaclar.Count; j++)
            {
                if (!TutamacaIsabetEttiMi(tutamaclar[j][0], tutamaclar[j][1], ekranNoktasi)) continue;
                _suruklenenNesne = Nesneler[i];
                _suruklenenTutamac = j;
                _tutamacBaslangic = [tutamaclar[j][0], tutamaclar[j][1]];
                TutamacSuruklendi?.Invoke(_suruklenenNesne, TutamacAsamasi.Basladi);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only selected lines are searched, and the start point is tried before the end point when
    /// both are within reach. With shared-end editing on, coincident ends of lines in the same
    /// group are collected so they move together.
    /// </summary>
    private bool TutamacSuruklemeBaslat(Point ekranNoktasi)
    {
        for (int i = Nesneler.Count - 1; i >= 0; i--)
        {
            if (!Nesneler[i].Secili) continue;
            if (Nesneler[i] is not CizgiNesnesi cizgi) continue;
            bool baslangic;
            if (TutamacaIsabetEttiMi(cizgi.BaslangicX, cizgi.BaslangicY, ekranNoktasi))
                baslangic = true;
            else if (TutamacaIsabetEttiMi(cizgi.BitisX, cizgi.BitisY, ekranNoktasi))
                baslangic = false;
            else continue;
            var ucX = baslangic ? cizgi.BaslangicX : cizgi.BitisX;
            var ucY = baslangic ? cizgi.BaslangicY : cizgi.BitisY;
            _suruklenenUclar.Clear();
            _suruklenenUclar.Add(new(cizgi, baslangic));
            if (OrtakUclariBirlikteTasi)
            {
                foreach (var aday in Nesneler)
                {
                    if (aday is not CizgiNesnesi diger || ReferenceEquals(diger, cizgi) || !AyniUcGrubundaMi(diger, cizgi)) continue;
                    if (UclarAyniMi(diger.BaslangicX, diger.BaslangicY, ucX, ucY)) _suruklenenUclar.Add(new(diger, true));
                    if (UclarAyniMi(diger.BitisX, diger.BitisY, ucX, ucY)) _suruklenenUclar.Add(new(diger, false));
                }
            }
            _tutamacSurukleniyor = true;
            _tutamacBaslangic = [ucX, ucY];
            return true;
        }
        return false;
    }

    /// <summary>Kaynak çizginin eski ucuyla çakışan, aynı gruptaki diğer çizgi uçlarını yeni konuma taşır.</summary>
    public void OrtakUclariGuncelle(CizgiNesnesi kaynak, double eskiX, double eskiY, double yeniX, double yeniY)
    {
        foreach (var nesne in Nesneler)
        {
            if (nesne is not CizgiNesnesi diger || ReferenceEquals(diger, kaynak) || !AyniUcGrubundaMi(diger, kaynak)) continue;
            if (UclarAyniMi(diger.BaslangicX, diger.BaslangicY, eskiX, eskiY)) { diger.BaslangicX = yeniX; diger.BaslangicY = yeniY; }
            if (UclarAyniMi(diger.BitisX, diger.BitisY, eskiX, eskiY)) { diger.BitisX = yeniX; diger.BitisY = yeniY; }
        }
        Invalidate();
    }

    /// <summary>Özellik panelinden bir değer değiştiğinde ortak uçları günceller ve değişikliği kaydeder.</summary>
    public void OzellikDegisti(object? nesne, string ozellikAdi, object? eskiDeger)
    {
        if (OrtakUclariBirlikteTasi && nesne is CizgiNesnesi cizgi && eskiDeger is double eski)
        {
            switch (ozellikAdi)
            {
                case "BaslangicX":
                    OrtakUclariGuncelle(cizgi, eski, cizgi.BaslangicY, cizgi.BaslangicX, cizgi.BaslangicY);
                    break;
                case "BaslangicY":
                    OrtakUclariGuncelle(cizgi, cizgi.BaslangicX, eski, cizgi.BaslangicX, cizgi.BaslangicY);
                    break;
                case "BitisX":
                    OrtakUclariGuncelle(cizgi, eski, cizgi.BitisY, cizgi.BitisX, cizgi.BitisY);
                    break;
                case "BitisY":
                    OrtakUclariGuncelle(cizgi, cizgi.BitisX, eski, cizgi.BitisX, cizgi.BitisY);
                    break;
            }
        }
        DegisiklikKaydet();
        Invalidate();
    }

    /// <summary>
    /// With no grouping function, every line belongs to one group. Equals is used, so two null keys
    /// also match each other.
    /// </summary>
    private bool AyniUcGrubundaMi(CizgiNesnesi a, CizgiNesnesi b) =>
        OrtakUcGrubu == null || Equals(OrtakUcGrubu(a), OrtakUcGrubu(b));
    /// <summary>
    /// The hit area is a square of ±6 px around the handle, not a circle.
    /// </summary>
    private bool TutamacaIsabetEttiMi(double dunyaX, double dunyaY, Point ekranNoktasi)
    {
        var nokta = Gorunum.DunyadanEkrana(dunyaX, dunyaY, Width, Height);
        return Math.Abs(nokta.X - ekranNoktasi.X) <= TutamacToleransPiksel
            && Math.Abs(nokta.Y - ekranNoktasi.Y) <= TutamacToleransPiksel;
    }

    /// <summary>
    /// A right-to-left drag removes edges that touch the window; the other direction passes false
    /// to CizgileriSil. If the edited surface is missing, the tool is abandoned.
    /// </summary>
    private void YuzeyPencereyleCizgiSil(Point baslangicEkran, Point bitisEkran)
    {
        var yuzey = DuzenlenenYuzey;
        if (yuzey == null || !Nesneler.Contains(yuzey))
        {
            AktifArac = CizimAraci.Sec;
            return;
        }
        Gorunum.EkrandanDunyayaHassas(baslangicEkran, Width, Height, out var x1, out var y1);
        Gorunum.EkrandanDunyayaHassas(bitisEkran, Width, Height, out var x2, out var y2);
        var gecisSecimi = bitisEkran.X < baslangicEkran.X;
        if (yuzey.CizgileriSil(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2), gecisSecimi) > 0)
        {
            YuzeyDuzenlendi?.Invoke(this, EventArgs.Empty);
            NesnelerGuncellendi?.Invoke(this, EventArgs.Empty);
        }
        Invalidate();
    }

    /// <summary>
    /// Tolerances become world units: at scale 4, 8 px is 2 units for points, and a box of 9 px
    /// gives max(2, 4.5) = 4.5 px, or 1.125 units, for edges. Any failure text is shown, and events
    /// are raised only when the surface changed.
    /// </summary>
    private void YuzeyDuzenleTikla(Point ekranNoktasi)
    {
        var yuzey = DuzenlenenYuzey;
        if (yuzey == null || !Nesneler.Contains(yuzey))
        {
            AktifArac = CizimAraci.Sec;
            return;
        }
        Gorunum.EkrandanDunyayaHassas(ekranNoktasi, Width, Height, out var x, out var y);
        var noktaToleransi = YuzeySecimToleransPiksel / Gorunum.Olcek;
        var kenarToleransi = Math.Max(2d, SecimKutusuPiksel / 2d) / Gorunum.Olcek;
        string? hata = null;
        var degisti = false;
        switch (AktifArac)
        {
            case CizimAraci.YuzeyCizgiEkle:
            {
                var nokta = yuzey.EnYakinNokta(x, y, noktaToleransi);
                if (nokta >= 0)
                {
                    if (_yuzeyIlkNokta < 0) _yuzeyIlkNokta = nokta;
                    else if (nokta != _yuzeyIlkNokta)
                    {
                        degisti = yuzey.CizgiEkle(_yuzeyIlkNokta, nokta, out hata);
                        _yuzeyIlkNokta = -1;
                    }
                }
                break;
            }
            case CizimAraci.YuzeyCizgiSil:
            {
                if (yuzey.EnYakinKenar(x, y, kenarToleransi, out var a, out var b))
                    degisti = yuzey.CizgiSil(a, b);
                break;
            }
            case CizimAraci.YuzeyUcgenDondur:
            {
                if (yuzey.EnYakinKenar(x, y, kenarToleransi, out var a, out var b))
                    degisti = yuzey.UcgenDondur(a, b, out hata);
                break;
            }
            case CizimAraci.YuzeyNoktaEkle:
            {
                using var form = new YuzeyNoktaForm("Nokta Ekle", yuzey.SonrakiNoktaNo(), x, y, yuzey.UcgenKotu(x, y));
                if (form.ShowDialog(FindForm()) == DialogResult.OK)
                {
                    yuzey.NoktaEkle(form.No, form.Y, form.X, form.Z);
                    degisti = true;
                }
                break;
            }
            case CizimAraci.YuzeyNoktaSil:
            {
                var nokta = yuzey.EnYakinNokta(x, y, noktaToleransi);
                if (nokta >= 0)
                {
                    yuzey.NoktaSil(nokta);
                    degisti = true;
                }
                break;
            }
            case CizimAraci.YuzeyNoktaDuzelt:
            {
                var nokta = yuzey.EnYakinNokta(x, y, noktaToleransi);
                if (nokta >= 0)
                {
                    using var form = new YuzeyNoktaForm("Nokta Düzelt", yuzey.Nolar[nokta], yuzey.X[nokta], yuzey.Y[nokta], yuzey.Z[nokta]);
                    if (form.ShowDialog(FindForm()) == DialogResult.OK)
                    {
                        yuzey.NoktaDuzelt(nokta, form.No, form.Y, form.X, form.Z);
                        degisti = true;
                    }
                }
                break;
            }
            // Two clicks: the first picks the nearest point (a miss leaves -1, so the tool keeps
            // waiting), and the second moves that point to the clicked location.
            case CizimAraci.YuzeyNoktaTasi:
                if (_yuzeyIlkNokta < 0) _yuzeyIlkNokta = yuzey.EnYakinNokta(x, y, noktaToleransi);
                else
                {
                    yuzey.NoktaTasi(_yuzeyIlkNokta, x, y);
                    _yuzeyIlkNokta = -1;
                    degisti = true;
                }
                break;
        }
        if (hata != null) MessageBox.Show(hata, "Yüzey Düzenle", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        if (degisti)
        {
            YuzeyDuzenlendi?.Invoke(this, EventArgs.Empty);
            NesnelerGuncellendi?.Invoke(this, EventArgs.Empty);
        }
        Invalidate();
    }

    public void YuzeyDegistiBildir()
    {
        YuzeyDuzenlendi?.Invoke(this, EventArgs.Empty);
        NesnelerGuncellendi?.Invoke(this, EventArgs.Empty);
    }

    public void SeciliNesneGuncellendi() => Invalidate();

    /// <summary>Menüden ya da şeritten gelen görünüm komutunu çalıştırır; klavye odağı (Esc, Enter, F8) panele döner.</summary>
    public void KomutGonder(Action komut)
    {
        komut();
        Focus();
    }

    /// <summary>
    /// Only visible objects are framed, with a minimum box of 1 unit so a single point does not
    /// zoom in without limit.
    /// </summary>
    public void TumObjeleriGoster()
    {
        if (Nesneler.Count == 0) return;
        Yakinlastir(Nesneler.Where(Gorunur), 1);
    }

    /// <summary>
    /// Frames the bounding box of the objects' end points with a 20% margin; objects that yield no
    /// points leave the view unchanged.
    /// </summary>
    public void Yakinlastir(IEnumerable<CizimNesnesi> nesneler, double minimumBoyut = 20)
    {
        if (Width <= 0 || Height <= 0) return;
        var minX = double.MaxValue; var minY = double.MaxValue;
        var maxX = double.MinValue; var maxY = double.MinValue;
        var noktaVar = false;
        foreach (var nesne in nesneler)
        {
            foreach (var nokta in nesne.UcNoktalariAl())
            {
                noktaVar = true;
                if (nokta.X < minX) minX = nokta.X;
                if (nokta.X > maxX) maxX = nokta.X;
                if (nokta.Y < minY) minY = nokta.Y;
                if (nokta.Y > maxY) maxY = nokta.Y;
            }
        }
        if (!noktaVar) return;
        KutuyaYakinlastir(minX, minY, maxX, maxY, minimumBoyut, 1.2);
    }

    public void PencereyeYakinlastir(double x1, double y1, double x2, double y2)
    {
        if (Width <= 0 || Height <= 0) return;
        KutuyaYakinlastir(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2), 1e-6, 1);
    }

    /// <summary>
    /// Centres the box and fits the tighter axis. For example, a 100×50 box in an 800×600 panel
    /// with margin 1.2 gives min(800/120, 600/60) = 6.67 px per unit. The result is clamped to
    /// 1e-7…1e6.
    /// </summary>
    private void KutuyaYakinlastir(double minX, double minY, double maxX, double maxY, double minimumBoyut, double kenarBosluguCarpani)
    {
        GorunumuGecmiseKaydet();
        var genislik = Math.Max(maxX - minX, minimumBoyut);
        var yukseklik = Math.Max(maxY - minY, minimumBoyut);
        Gorunum.OfsetX = (minX + maxX) / 2;
        Gorunum.OfsetY = (minY + maxY) / 2;
        var olcek = Math.Min(Width / (genislik * kenarBosluguCarpani), Height / (yukseklik * kenarBosluguCarpani));
        Gorunum.Olcek = Math.Max(0.0000001, Math.Min(1_000_000, olcek));
        Invalidate();
    }

    public void MerkezdenYakinlastir(double carpan)
    {
        GorunumuGecmiseKaydet();
        Gorunum.ImlecUzerindeYakinlastir(new PointF(Width / 2f, Height / 2f), Width, Height, carpan);
        Invalidate();
    }

    /// <summary>
    /// Skips a view equal to the newest saved one, so repeated calls add no duplicates. When the
    /// 31st entry arrives, the oldest is dropped.
    /// </summary>
    public void GorunumuGecmiseKaydet()
    {
        var gorunum = Gorunum;
        if (_gorunumGecmisi.Count > 0)
        {
            var son = _gorunumGecmisi[_gorunumGecmisi.Count - 1];
            if (son[0] == gorunum.Olcek && son[1] == gorunum.OfsetX && son[2] == gorunum.OfsetY) return;
        }
        _gorunumGecmisi.Add(new[] { gorunum.Olcek, gorunum.OfsetX, gorunum.OfsetY });
        if (_gorunumGecmisi.Count > GorunumGecmisiSiniri) _gorunumGecmisi.RemoveAt(0);
    }

    public bool OncekiGorunumVar => _gorunumGecmisi.Count > 0;

    /// <summary>
    /// Pops the newest saved view without saving the current one, so going back cannot be reversed.
    /// </summary>
    public bool OncekiGorunumeDon()
    {
        if (_gorunumGecmisi.Count == 0) return false;
        var son = _gorunumGecmisi[_gorunumGecmisi.Count - 1];
        _gorunumGecmisi.RemoveAt(_gorunumGecmisi.Count - 1);
        Gorunum.Olcek = son[0];
        Gorunum.OfsetX = son[1];
        Gorunum.OfsetY = son[2];
        Invalidate();
        return true;
    }

    /// <summary>
    /// Changing the modes drops the stale snap so its marker and exact point are not reused.
    /// </summary>
    public YakalamaModu AktifYakalamaModu
    {
        get => _aktifYakalamaModu;
        set
        {
            if (_aktifYakalamaModu == value) return;
            _aktifYakalamaModu = value;
            _yakalananDunyaNoktasi = null;
            Invalidate();
        }
    }
    /// <summary>
    /// Order of checks: completing a pending click-click window, starting a line-end drag, grabbing
    /// an object handle, picking an object, and finally starting a box or lasso on empty space.
    /// </summary>
    private void SecAraciMouseDown(PointF dunyaNoktasi, Point ekranNoktasi)
    {
        // Tıkla-tıkla pencere seçiminde ikinci tıklama pencereyi tamamlar.
        if (_pencereIkinciTikBekleniyor)
        {
            _pencereIkinciTikBekleniyor = false;
            _secimKutusuBekleniyor = false;
            _secimKutusuSurukleniyor = false;
            SecimKutusuTamamla(ekranNoktasi);
            return;
        }
        if (TutamacSuruklemeAcik && TutamacSuruklemeBaslat(ekranNoktasi)) return;
        if (NesneTutamaciBaslat(ekranNoktasi)) return;
        var nesne = KaredekiNesne(ekranNoktasi, Secilebilir);
        if (nesne != null)
        {
            // Without ShiftIleEkle, a click adds the object and Shift+click removes it. With it,
            // Shift+click toggles the object and a plain click makes it the only selection.
            var shift = ModifierKeys.HasFlag(Keys.Shift);
            if (!SecimAyari.ShiftIleEkle) nesne.Secili = !shift;
            else if (shift) nesne.Secili = !nesne.Secili;
            else foreach (var n in Nesneler) n.Secili = ReferenceEquals(n, nesne);
            SecimBildir();
            Invalidate();
        }
        else
        {
            // Boş alana basıldı: pencere ya da kement seçimi başlar.
            _secimKutusuBekleniyor = true;
            _secimKutusuSurukleniyor = false;
            _secimKutusuBaslangicEkran = ekranNoktasi;
            _kementNoktalari.Clear();
            _kementNoktalari.Add(ekranNoktasi);
        }
    }

    /// <summary>Ekran noktası çevresindeki seçim karesinde çizili olan en üstteki nesneyi döndürür.</summary>
    public CizimNesnesi? KaredekiNesne(Point ekranNoktasi, Func<CizimNesnesi, bool>? uygun = null)
    {
        var yaricap = SecimKutusuPiksel / 2;
        var kutu = new Rectangle(ekranNoktasi.X - yaricap, ekranNoktasi.Y - yaricap, yaricap * 2 + 1, yaricap * 2 + 1);
        for (int i = Nesneler.Count - 1; i >= 0; i--)
        {
            var nesne = Nesneler[i];
            if (!Gorunur(nesne)) continue;
            if (uygun != null && !uygun(nesne)) continue;
            if (EkranKutusundaCiziliMi(nesne, kutu)) return nesne;
        }
        return null;
    }
    /// <summary>
    /// Uses the mouse-down location, not the pointer's current position, and adds the selectable
    /// check to any caller filter.
    /// </summary>
    private CizimNesnesi? TiklananNesne(Func<CizimNesnesi, bool>? uygun = null) =>
        KaredekiNesne(_tiklamaEkranNoktasi, n => Secilebilir(n) && (uygun == null || uygun(n)));

    public CizimNesnesi? KaredekiNesne(double x, double y, Func<CizimNesnesi, bool>? uygun = null)
    {
        var nokta = Gorunum.DunyadanEkrana(x, y, Width, Height);
        return KaredekiNesne(new Point((int)Math.Round(nokta.X), (int)Math.Round(nokta.Y)), uygun);
    }

    /// <summary>
    /// Nesneyi ekran kutusu boyutunda bir bitmape çizip kutuda yeterince opak piksel olup olmadığına bakar.
    /// </summary>
    private bool EkranKutusundaCiziliMi(CizimNesnesi nesne, Rectangle kutu, GraphicsPath? kirpma = null)
    {
        // The box is first clipped to the panel, so off-screen parts are ignored and an empty
        // intersection returns false at once.
        kutu.Intersect(new Rectangle(0, 0, Math.Max(1, Width), Math.Max(1, Height)));
        if (kutu.Width <= 0 || kutu.Height <= 0) return false;
        using (CizimBaglami.Kur(Secenekler, BackColor))
        {
            if (!nesne.EkranKutusundaOlabilir(Gorunum, Width, Height, kutu)) return false;
        }
        if (nesne is RasterResimNesnesi raster) return raster.CerceveEkranKutusunda(Gorunum, Width, Height, kutu);
        // The bitmap only grows (each side keeps its previous maximum), so the largest box size
        // seen is allocated once.
        if (_isabetBitmapi == null || _isabetBitmapi.Width < kutu.Width || _isabetBitmapi.Height < kutu.Height)
        {
            var genislik = Math.Max(kutu.Width, _isabetBitmapi?.Width ?? 0);
            var yukseklik = Math.Max(kutu.Height, _isabetBitmapi?.Height ?? 0);
            _isabetBitmapi?.Dispose();
            _isabetBitmapi = new Bitmap(genislik, yukseklik, PixelFormat.Format32bppArgb);
            _isabetBitmapi.SetResolution(DeviceDpi, DeviceDpi);
        }
        using (var g = Graphics.FromImage(_isabetBitmapi))
        {
            g.Clear(Color.Transparent);
            g.SetClip(new Rectangle(0, 0, kutu.Width, kutu.Height));
            // An optional clip path, such as the lasso, is combined after the translation, so it
            // is given in panel coordinates.
            g.TranslateTransform(-kutu.X, -kutu.Y);
            if (kirpma != null) g.SetClip(kirpma, CombineMode.Intersect);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Line patterns are turned off during the test so gaps in dashed linetypes cannot make
            // a click miss; the finally block turns them back on.
            CizgiTipiCizici.DesensizCiz = true;
            try
            {
                using (CizimBaglami.Kur(Secenekler, BackColor))
                    nesne.Ciz(g, Gorunum, Width, Height);
            }
            finally
            {
                CizgiTipiCizici.DesensizCiz = false;
            }
        }
        var veri = _isabetBitmapi.LockBits(new Rectangle(0, 0, kutu.Width, kutu.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            var satir = new int[kutu.Width];
            for (var i = 0; i < kutu.Height; i++)
            {
                // Only the box's rows and columns are read, one row at a time through the stride;
                // the scan stops at the first opaque pixel.
                Marshal.Copy(veri.Scan0 + i * veri.Stride, satir, 0, kutu.Width);
                foreach (var piksel in satir)
                    if ((uint)piksel >> 24 > 40u) return true;
            }
        }
        finally
        {
            _isabetBitmapi.UnlockBits(veri);
        }
        return false;
    }

    private static bool KirpilabilirMi(CizimNesnesi n) =>
        n is CizgiNesnesi || n is YayNesnesi || n is DaireNesnesi || n is CokluDogruNesnesi;

    /// <summary>
    /// Selected visible objects act as cutting edges. When nothing else is selected, every visible
    /// object is used, the target included.
    /// </summary>
    private List<CizimNesnesi>? KirpParcalari(CizimNesnesi hedef, double x, double y)
    {
        var sinirlar = Nesneler.Where(n => n.Secili && !ReferenceEquals(n, hedef) && Gorunur(n)).ToList();
        return Kesisimler.Kirp(hedef, x, y, sinirlar.Count > 0 ? sinirlar : Nesneler.Where(Gorunur));
    }

    /// <summary>
    /// The trim preview is recomputed only when the target changes or the pointer moves more than 3
    /// px (a squared distance of 9). A failed calculation simply shows no preview.
    /// </summary>
    private void KirpOnizlemesiniGuncelle(Point ekranNoktasi)
    {
        if (AktifArac != CizimAraci.Kes)
        {
            _kirpHedef = null;
            _kirpParcalari = null;
            return;
        }
        var hedef = KaredekiNesne(ekranNoktasi, n => Secilebilir(n) && KirpilabilirMi(n));
        if (ReferenceEquals(hedef, _kirpHedef) && KareUzaklik(_kirpEkranNoktasi, ekranNoktasi) <= 9) return;
        _kirpEkranNoktasi = ekranNoktasi;
        _kirpHedef = hedef;
        _kirpParcalari = null;
        if (hedef != null)
        {
            try
            {
                Gorunum.EkrandanDunyayaHassas(ekranNoktasi, Width, Height, out var x, out var y);
                _kirpParcalari = KirpParcalari(hedef, x, y);
            }
            catch (Exception)
            {
                _kirpParcalari = null;
            }
        }
        UstKatmaniYenile();
    }

    /// <summary>
    /// The target is first painted over with a clone in the background colour, then shown faded,
    /// and the remaining pieces are drawn in the target's layer and colour.
    /// </summary>
    private void KirpOnizlemesiCiz(Graphics grafik)
    {
        if (AktifArac != CizimAraci.Kes || _kirpHedef == null || _kirpParcalari == null || !Nesneler.Contains(_kirpHedef)) return;
        // Hedef önce arka plan rengiyle örtülür, sonra soluk hali ve kalan parçalar çizilir.
        var ortu = NesneDonusumleri.Klonla(_kirpHedef);
        ortu.Secili = false;
        ortu.OzelRenk = BackColor;
        using (CizimBaglami.Kur(Secenekler, BackColor))
            ortu.Ciz(grafik, Gorunum, Width, Height);
        SolukCiz(grafik, new[] { _kirpHedef });
        using (CizimBaglami.Kur(Secenekler, BackColor))
        {
            foreach (var parca in _kirpParcalari)
            {
                var kopya = NesneDonusumleri.Klonla(parca);
                kopya.Tabaka = _kirpHedef.Tabaka;
                kopya.OzelRenk = _kirpHedef.OzelRenk;
                kopya.Ciz(grafik, Gorunum, Width, Height);
            }
        }
    }

    /// <summary>
    /// Picks the target at the mouse-down point and cuts it at the clicked world position. The
    /// pieces are given the target's layer and colour before replacing it.
    /// </summary>
    private void KesUygula(Point ekranNoktasi)
    {
        _kirpHedef = null;
        _kirpParcalari = null;
        var hedef = TiklananNesne(KirpilabilirMi);
        if (hedef == null) return;
        Gorunum.EkrandanDunyayaHassas(ekranNoktasi, Width, Height, out var x, out var y);
        var parcalar = KirpParcalari(hedef, x, y);
        if (parcalar == null) return;
        foreach (var parca in parcalar)
        {
            parca.Tabaka = hedef.Tabaka;
            parca.OzelRenk = hedef.OzelRenk;
        }
        // The pieces are appended at the end of the list, so they draw above objects that were
        // previously over the target.
        Nesneler.Remove(hedef);
        Nesneler.AddRange(parcalar);
        Invalidate();
    }

    /// <summary>
    /// Clicking an object during picking toggles it in and out of the working set. The next click
    /// stores the base point; Olcekle asks for a factor right away, while the other tools wait for
    /// a second point.
    /// </summary>
    private void DuzenlemeTikla((double X, double Y) dunyaNoktasi)
    {
        switch (_duzenlemeAsamasi)
        {
            case DuzenlemeAsamasi.ObjeSeciliyor:
            {
                var nesne = TiklananNesne();
                if (nesne != null)
                {
                    if (_duzenlenecekNesneler.Contains(nesne))
                    {
                        _duzenlenecekNesneler.Remove(nesne);
                        nesne.Secili = false;
                    }
                    else
                    {
                        _duzenlenecekNesneler.Add(nesne);
                        nesne.Secili = true;
                    }
                }
                Invalidate();
                return;
            }
            case DuzenlemeAsamasi.TabanNoktasiBekleniyor:
                _tabanNoktasi = dunyaNoktasi;
                if (AktifArac == CizimAraci.Olcekle)
                {
                    OlcekleUygulaDiyalogIle();
                    return;
                }
                _duzenlemeAsamasi = DuzenlemeAsamasi.IkinciNoktaBekleniyor;
                Invalidate();
                return;
            case DuzenlemeAsamasi.IkinciNoktaBekleniyor:
                DuzenlemeUygula(dunyaNoktasi);
                // Kopyala stays in the second-point phase, so further clicks place more copies
                // from the same base point.
                if (AktifArac == CizimAraci.Kopyala)
                {
                    NesnelerGuncellendi?.Invoke(this, EventArgs.Empty);
                    Invalidate();
                    return;
                }
                foreach (var nesne in _duzenlenecekNesneler) nesne.Secili = false;
                AktifArac = CizimAraci.Sec;
                Invalidate();
                return;
        }
    }

    /// <summary>
    /// While the dialog is open, each value change refreshes only the overlay preview. The preview
    /// is cleared whatever the result, and OK scales the originals about the base point.
    /// </summary>
    private void OlcekleUygulaDiyalogIle()
    {
        using var form = new OlcekFaktoruForm();
        form.DegerDegisti += k =>
        {
            _olcekOnizleme = k;
            UstKatmaniYenile();
        };
        var sonuc = form.ShowDialog(FindForm());
        _olcekOnizleme = null;
        if (sonuc == DialogResult.OK)
        {
            foreach (var nesne in _duzenlenecekNesneler)
                NesneDonusumleri.Olcekle(nesne, _tabanNoktasi.X, _tabanNoktasi.Y, form.Deger);
        }
        foreach (var nesne in _duzenlenecekNesneler) nesne.Secili = false;
        AktifArac = CizimAraci.Sec;
        Invalidate();
    }

    private void DuzenlemeUygula((double X, double Y) ikinciNokta)
    {
        switch (AktifArac)
        {
            case CizimAraci.Kaydir:
            {
                var dx = ikinciNokta.X - _tabanNoktasi.X;
                var dy = ikinciNokta.Y - _tabanNoktasi.Y;
                foreach (var nesne in _duzenlenecekNesneler) NesneDonusumleri.Tasi(nesne, dx, dy);
                break;
            }
            case CizimAraci.Kopyala:
            {
                var dx = ikinciNokta.X - _tabanNoktasi.X;
                var dy = ikinciNokta.Y - _tabanNoktasi.Y;
                foreach (var nesne in _duzenlenecekNesneler)
                {
                    var kopya = NesneDonusumleri.Klonla(nesne);
                    NesneDonusumleri.Tasi(kopya, dx, dy);
                    Nesneler.Add(kopya);
                }
                break;
            }
            case CizimAraci.Dondur:
            {
                // The rotation angle is absolute, measured from +X. A second point directly to the
                // left of the base rotates by 180°.
                var aci = Math.Atan2(ikinciNokta.Y - _tabanNoktasi.Y, ikinciNokta.X - _tabanNoktasi.X) * 180.0 / Math.PI;
                foreach (var nesne in _duzenlenecekNesneler)
                    NesneDonusumleri.Dondur(nesne, _tabanNoktasi.X, _tabanNoktasi.Y, aci);
                break;
            }
        }
    }

    /// <summary>
    /// The float point is used to pick among candidate solutions, and the exact coordinate is used
    /// as geometric input.
    /// </summary>
    private void DaireTikla(PointF dunyaNoktasi, (double X, double Y) tam)
    {
        if (_daireAsamasi == DaireAsamasi.CozumSeciliyor)
        {
            DaireCozumSec(dunyaNoktasi);
            return;
        }
        switch (AktifArac)
        {
            case CizimAraci.DaireMerkezYaricap:
                DaireMerkezYaricapTikla(tam);
                return;
            case CizimAraci.Daire3Nokta:
                Daire3NoktaTikla(tam);
                return;
            case CizimAraci.Daire2NoktaYaricap:
                Daire2NoktaYaricapTikla(tam);
                return;
            case CizimAraci.DaireTegetIkiObje:
                DaireTegetObjeTikla(tam, 2);
                return;
            case CizimAraci.DaireTegetUcObje:
                DaireTegetObjeTikla(tam, 3);
                return;
        }
    }

    /// <summary>
    /// The radius dialog opens on the first click, with a default of 1. Cancelling adds nothing,
    /// and the tool ends either way.
    /// </summary>
    private void DaireMerkezYaricapTikla((double X, double Y) merkez)
    {
        using (var form = new OlcekFaktoruForm("Daire Çiz", "Yarıçap:", 1d))
        {
            if (form.ShowDialog(FindForm()) == DialogResult.OK)
                Nesneler.Add(new DaireNesnesi { MerkezX = merkez.X, MerkezY = merkez.Y, Yaricap = form.Deger });
        }
        AktifArac = CizimAraci.Sec;
        Invalidate();
    }

    /// <summary>
    /// Nothing is built until the third point. UcNoktadanGecen returns null for collinear points,
    /// which triggers the warning.
    /// </summary>
    private void Daire3NoktaTikla((double X, double Y) nokta)
    {
        _daireNoktalar.Add(nokta);
        if (_daireNoktalar.Count < 3)
        {
            Invalidate();
            return;
        }
        var daire = DaireInsaHesaplari.UcNoktadanGecen(_daireNoktalar[0], _daireNoktalar[1], _daireNoktalar[2]);
        if (daire != null) Nesneler.Add(daire);
        else MessageBox.Show("Seçilen 3 nokta aynı doğru üzerinde, daire oluşturulamadı.", "Daire Çiz", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        AktifArac = CizimAraci.Sec;
        Invalidate();
    }

    /// <summary>
    /// After the second point, a radius is asked for. Cancelling ends the tool, and otherwise the
    /// candidate circles go to DaireAdaylariIsle.
    /// </summary>
    private void Daire2NoktaYaricapTikla((double X, double Y) nokta)
    {
        _daireNoktalar.Add(nokta);
        if (_daireNoktalar.Count < 2)
        {
            Invalidate();
            return;
        }
        using var form = new OlcekFaktoruForm("Daire Çiz", "Yarıçap:", 1d);
        if (form.ShowDialog(FindForm()) != DialogResult.OK)
        {
            AktifArac = CizimAraci.Sec;
            return;
        }
        var adaylar = DaireInsaHesaplari.IkiNoktaVeYaricap(_daireNoktalar[0], _daireNoktalar[1], form.Deger);
        DaireAdaylariIsle(adaylar);
    }

    /// <summary>
    /// A second click on an object already chosen is ignored. Each click location is kept, and in
    /// three-object mode their average is the hint; for example, (0,0), (6,0) and (0,3) give (2,1).
    /// </summary>
    private void DaireTegetObjeTikla((double X, double Y) dunyaNoktasi, int gerekenObjeSayisi)
    {
        var nesne = TiklananNesne(DaireTegetObjesiOlabilirMi);
        if (nesne == null || _daireObjeleri.Contains(nesne)) return;
        _daireObjeleri.Add(nesne);
        nesne.Secili = true;
        _daireNoktalar.Add(dunyaNoktasi);
        if (_daireObjeleri.Count < gerekenObjeSayisi)
        {
            Invalidate();
            return;
        }
        List<DaireNesnesi>? adaylar;
        if (gerekenObjeSayisi == 2)
        {
            using var form = new OlcekFaktoruForm("Daire Çiz", "Yarıçap:", 1d);
            if (form.ShowDialog(FindForm()) != DialogResult.OK)
            {
                foreach (var obje in _daireObjeleri) obje.Secili = false;
                AktifArac = CizimAraci.Sec;
                return;
            }
            adaylar = DaireInsaHesaplari.TegetIkiObjeYaricap(_daireObjeleri[0], _daireObjeleri[1], form.Deger);
        }
        else
        {
            var ipucu = ((_daireNoktalar[0].X + _daireNoktalar[1].X + _daireNoktalar[2].X) / 3d,
                (_daireNoktalar[0].Y + _daireNoktalar[1].Y + _daireNoktalar[2].Y) / 3d);
            adaylar = DaireInsaHesaplari.TegetUcObje(_daireObjeleri[0], _daireObjeleri[1], _daireObjeleri[2], ipucu);
        }
        foreach (var obje in _daireObjeleri) obje.Secili = false;
        DaireAdaylariIsle(adaylar);
    }

    /// <summary>
    /// No candidate shows a warning, one candidate is added directly, and with several the tool
    /// waits for a click that chooses.
    /// </summary>
    private void DaireAdaylariIsle(List<DaireNesnesi>? adaylar)
    {
        if (adaylar == null || adaylar.Count == 0)
        {
            MessageBox.Show("Verilen koşullara uyan bir daire bulunamadı.", "Daire Çiz", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            AktifArac = CizimAraci.Sec;
            return;
        }
        if (adaylar.Count == 1)
        {
            Nesneler.Add(adaylar[0]);
            AktifArac = CizimAraci.Sec;
            Invalidate();
            return;
        }
        _daireAdaylari = adaylar;
        _daireAsamasi = DaireAsamasi.CozumSeciliyor;
        Invalidate();
    }

    /// <summary>
    /// Chooses the candidate whose circumference is nearest the click, within 5 px. A click away
    /// from all of them adds nothing, but the tool still ends.
    /// </summary>
    private void DaireCozumSec(PointF dunyaNoktasi)
    {
        var tolerans = SecimToleransPiksel / Gorunum.Olcek;
        DaireNesnesi? secilen = null;
        var enKucuk = double.MaxValue;
        foreach (var aday in _daireAdaylari!)
        {
            double dx = dunyaNoktasi.X - aday.MerkezX;
            double dy = dunyaNoktasi.Y - aday.MerkezY;
            var uzaklik = Math.Abs(Math.Sqrt(dx * dx + dy * dy) - aday.Yaricap);
            if (uzaklik > tolerans || uzaklik >= enKucuk) continue;
            enKucuk = uzaklik;
            secilen = aday;
        }
        if (secilen != null) Nesneler.Add(secilen);
        AktifArac = CizimAraci.Sec;
        Invalidate();
    }

    /// <summary>
    /// Modes are checked in priority order: pan, handle drag, line-end drag, then selection box,
    /// then general tracking. Each drag mode returns early, so snapping and overlay updates for
    /// other tools do not run during it.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        _sonFareEkranKonumu = e.Location;
        if (_panSurukleniyor)
        {
            FareKonumuDegisti?.Invoke(this, Gorunum.EkrandanDunyaya(e.Location, Width, Height));
            var dx = e.Location.X - _panBaslangicEkran.X;
            var dy = e.Location.Y - _panBaslangicEkran.Y;
            // Dragging 10 px right at scale 2 lowers OfsetX by 5. Only the overlay is invalidated,
            // so the next paint shifts the cached scene by whole pixels instead of redrawing it.
            Gorunum.OfsetX = _panBaslangicOfsetX - dx / Gorunum.Olcek;
            Gorunum.OfsetY = _panBaslangicOfsetY + dy / Gorunum.Olcek;
            UstKatmaniYenile();
            return;
        }
        if (_suruklenenNesne != null)
        {
            HassasNoktaAl(e.Location, out var x, out var y);
            FareKonumuDegisti?.Invoke(this, new PointF((float)x, (float)y));
            if (((ITutamacli)_suruklenenNesne).TutamacTasi(_suruklenenTutamac, x, y))
                TutamacSuruklendi?.Invoke(_suruklenenNesne, TutamacAsamasi.Surukleniyor);
            Invalidate();
            return;
        }
        if (_tutamacSurukleniyor)
        {
            var nokta = DunyaNoktasiHesaplaVeYakala(e.Location);
            FareKonumuDegisti?.Invoke(this, nokta);
            TamKoordinatAl(nokta, out var x, out var y);
            foreach (var uc in _suruklenenUclar)
            {
                if (uc.Value)
                {
                    uc.Key.BaslangicX = x;
                    uc.Key.BaslangicY = y;
                }
                else
                {
                    uc.Key.BitisX = x;
                    uc.Key.BitisY = y;
                }
            }
            Invalidate();
            return;
        }
        if (_secimKutusuBekleniyor)
        {
            var dx = e.Location.X - _secimKutusuBaslangicEkran.X;
            var dy = e.Location.Y - _secimKutusuBaslangicEkran.Y;
            // A press becomes a drag only after moving more than 3 px on either axis; a smaller
            // movement is still treated as a click on release.
            if (!_secimKutusuSurukleniyor && (Math.Abs(dx) > 3 || Math.Abs(dy) > 3))
                _secimKutusuSurukleniyor = true;
            if (_secimKutusuSurukleniyor)
            {
                // A lasso point is added only when the pointer is at least 2 px (a squared
                // distance of 4) from the previous one, which limits the polygon's size.
                if (KementMi && KareUzaklik(_kementNoktalari[_kementNoktalari.Count - 1], e.Location) >= 4)
                    _kementNoktalari.Add(e.Location);
                UstKatmaniYenile();
            }
        }
        if (_pencereIkinciTikBekleniyor) UstKatmaniYenile();
        var dunyaNoktasi = DunyaNoktasiHesaplaVeYakala(e.Location);
        FareKonumuDegisti?.Invoke(this, dunyaNoktasi);
        if (AktifArac == CizimAraci.Kes || _kirpHedef != null) KirpOnizlemesiniGuncelle(e.Location);
        if (YuzeyAraciMi(AktifArac) && _yuzeyIlkNokta >= 0) UstKatmaniYenile();
        // The overlay is refreshed only when something follows the cursor: a rubber band, a snap
        // marker, a perpendicular lock or an editing preview.
        if ((AktifArac == CizimAraci.Cizgi && _beklemedekiBaslangic.HasValue)
            || _aktifYakalamaModu != YakalamaModu.Yok
            || _dikeyTam != null
            || (DuzenlemeAraciMi(AktifArac) && _duzenlemeAsamasi == DuzenlemeAsamasi.IkinciNoktaBekleniyor)
            || (DaireAraciMi(AktifArac) && _daireAsamasi == DaireAsamasi.GirdiBekleniyor && _daireNoktalar.Count > 0))
            UstKatmaniYenile();
        YuzeyKotlariniGuncelle(e.Location);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (_yuzeyKotlari.Count > 0)
        {
            _yuzeyKotlari.Clear();
            UstKatmaniYenile();
        }
    }

    /// <summary>
    /// Collects the elevation under the cursor for every visible surface; NaN marks a position
    /// outside all triangles. The overlay is refreshed when the tip appears, changes or disappears.
    /// </summary>
    private void YuzeyKotlariniGuncelle(Point ekranNoktasi)
    {
        var oncedenVardi = _yuzeyKotlari.Count > 0;
        _yuzeyKotlari.Clear();
        if (Secenekler != null && Secenekler.YuzeyKotIpucu)
        {
            Gorunum.EkrandanDunyayaHassas(ekranNoktasi, Width, Height, out var x, out var y);
            foreach (var nesne in Nesneler)
            {
                if (nesne is not YuzeyNesnesi yuzey || !Gorunur(yuzey)) continue;
                var kot = yuzey.UcgenKotu(x, y);
                if (!double.IsNaN(kot))
                    _yuzeyKotlari.Add(new(string.IsNullOrEmpty(yuzey.Ad) ? "Yüzey" : yuzey.Ad, kot));
            }
        }
        if (oncedenVardi || _yuzeyKotlari.Count > 0) UstKatmaniYenile();
    }

    private void YuzeyKotIpucuCiz(Graphics grafik)
    {
        if (_yuzeyKotlari.Count == 0 || _panSurukleniyor || _suruklenenNesne != null || _tutamacSurukleniyor || _secimKutusuSurukleniyor) return;
        var satirlar = _yuzeyKotlari.Select(k => k.Key + " : " + k.Value.ToString("0.000")).ToArray();
        // The font size is in device pixels: 9 pt at 96 dpi gives Math.Round(12) = 12.
        var font = CizimBaglami.YaziFontu((float)Math.Round(9f * grafik.DpiY / 72f));
        var boyutlar = satirlar.Select(s => grafik.MeasureString(s, font)).ToArray();
        var bosluk = LogicalToDeviceUnits(4);
        var genislik = boyutlar.Max(b => b.Width) + 2 * bosluk;
        var satirYuksekligi = boyutlar.Max(b => b.Height);
        var yukseklik = satirYuksekligi * satirlar.Length + 2 * bosluk;
        var kayma = SecimAyari.SecimKutusuBoyu / 2f + LogicalToDeviceUnits(10);
        var x = _sonFareEkranKonumu.X + kayma;
        var y = _sonFareEkranKonumu.Y + kayma;
        // The tip is flipped to the left or upward of the cursor when it would run past the right
        // or bottom edge.
        if (x + genislik > Width) x = _sonFareEkranKonumu.X - kayma - genislik;
        if (y + yukseklik > Height) y = _sonFareEkranKonumu.Y - kayma - yukseklik;
        var koyu = CizimBaglami.KoyuMu(BackColor);
        var kutu = new RectangleF(x, y, genislik, yukseklik);
        using var zemin = new SolidBrush(koyu ? Color.FromArgb(170, 30, 30, 30) : Color.FromArgb(170, 255, 255, 240));
        using var kenar = new Pen(koyu ? Color.FromArgb(200, 140, 140, 140) : Color.FromArgb(200, 120, 120, 120));
        using var yazi = new SolidBrush(koyu ? Color.White : Color.Black);
        grafik.FillRectangle(zemin, kutu);
        grafik.DrawRectangle(kenar, kutu.X, kutu.Y, kutu.Width, kutu.Height);
        for (var i = 0; i < satirlar.Length; i++)
            grafik.DrawString(satirlar[i], font, yazi, x + bosluk, y + bosluk + i * satirYuksekligi);
    }

    /// <summary>
    /// A swallowed press also skips its release. Ending a pan invalidates fully, so the scene is
    /// redrawn once at rest.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (_tiklamaYutuldu && e.Button != MouseButtons.Middle)
        {
            _tiklamaYutuldu = false;
            return;
        }
        base.OnMouseUp(e);
        // Middle release is not exclusive with the left-button branches below, which require the
        // left button and so cannot run for it.
        if (e.Button == MouseButtons.Middle)
        {
            _panSurukleniyor = false;
            Invalidate();
        }
        if (e.Button == MouseButtons.Left && _suruklenenNesne != null)
        {
            var nesne = _suruklenenNesne;
            _suruklenenNesne = null;
            _suruklenenTutamac = -1;
            _yakalananDunyaNoktasi = null;
            DegisiklikKaydet();
            TutamacSuruklendi?.Invoke(nesne, TutamacAsamasi.Bitti);
            NesnelerGuncellendi?.Invoke(this, EventArgs.Empty);
            Invalidate();
            return;
        }
        if (e.Button == MouseButtons.Left && _tutamacSurukleniyor)
        {
            _tutamacSurukleniyor = false;
            _suruklenenUclar.Clear();
            _yakalananDunyaNoktasi = null;
            DegisiklikKaydet();
            NesnelerGuncellendi?.Invoke(this, EventArgs.Empty);
            Invalidate();
            return;
        }
        // For the edge-delete tool, a drag deletes by window and a plain click deletes the nearest
        // edge, decided only now on release.
        if (e.Button == MouseButtons.Left && _secimKutusuBekleniyor && AktifArac == CizimAraci.YuzeyCizgiSil)
        {
            var suruklendi = _secimKutusuSurukleniyor;
            _secimKutusuBekleniyor = false;
            _secimKutusuSurukleniyor = false;
            if (suruklendi) YuzeyPencereyleCizgiSil(_secimKutusuBaslangicEkran, e.Location);
            else YuzeyDuzenleTikla(e.Location);
            return;
        }
        if (e.Button == MouseButtons.Left && _secimKutusuBekleniyor)
        {
            if (_secimKutusuSurukleniyor)
            {
                if (!KementMi || !KementTamamla(e.Location)) SecimKutusuTamamla(e.Location);
                _kementNoktalari.Clear();
            }
            else
            {
                // A plain click on empty space starts a click-click window instead of clearing the
                // selection.
                if (SecimAyari.TiklaTiklaPencere)
                {
                    _pencereIkinciTikBekleniyor = true;
                    _secimKutusuBekleniyor = false;
                    Invalidate();
                    return;
                }
                // Without Shift, a plain click on empty space clears the whole selection.
                if (!ModifierKeys.HasFlag(Keys.Shift))
                {
                    foreach (var nesne in Nesneler) nesne.Secili = false;
                    SecimBildir();
                    Invalidate();
                }
            }
            _secimKutusuBekleniyor = false;
            _secimKutusuSurukleniyor = false;
        }
    }

    /// <summary>
    /// Builds both a world box for end-point tests and a screen box for pixel tests. The +1 makes
    /// the screen box include its last pixel row and column.
    /// </summary>
    private void SecimKutusuTamamla(Point ekranBitisNoktasi)
    {
        var baslangic = Gorunum.EkrandanDunyaya(_secimKutusuBaslangicEkran, Width, Height);
        var bitis = Gorunum.EkrandanDunyaya(ekranBitisNoktasi, Width, Height);
        var kutu = RectangleF.FromLTRB(Math.Min(baslangic.X, bitis.X), Math.Min(baslangic.Y, bitis.Y),
            Math.Max(baslangic.X, bitis.X), Math.Max(baslangic.Y, bitis.Y));
        // Sağdan sola çekilen pencere kesişim seçimidir.
        var gecisSecimi = ekranBitisNoktasi.X < _secimKutusuBaslangicEkran.X;
        var ekranKutusu = Rectangle.FromLTRB(
            Math.Min(_secimKutusuBaslangicEkran.X, ekranBitisNoktasi.X),
            Math.Min(_secimKutusuBaslangicEkran.Y, ekranBitisNoktasi.Y),
            Math.Max(_secimKutusuBaslangicEkran.X, ekranBitisNoktasi.X) + 1,
            Math.Max(_secimKutusuBaslangicEkran.Y, ekranBitisNoktasi.Y) + 1);
        AlanSeciminiUygula(nesne => gecisSecimi ? NesneKutuyuKesiyorMu(nesne, kutu, ekranKutusu) : TumUcNoktalarKutuIcindeMi(nesne, kutu));
    }

    /// <summary>
    /// With ShiftIleEkle: no Shift means the selection is cleared and matches selected, and Shift
    /// toggles matches. Without it: no Shift adds matches, and Shift removes them.
    /// </summary>
    private void AlanSeciminiUygula(Func<CizimNesnesi, bool> uygun)
    {
        var shift = ModifierKeys.HasFlag(Keys.Shift);
        var shiftIleEkle = SecimAyari.ShiftIleEkle;
        if (shiftIleEkle && !shift)
            foreach (var nesne in Nesneler) nesne.Secili = false;
        foreach (var nesne in Nesneler)
        {
            if (Secilebilir(nesne) && uygun(nesne))
                nesne.Secili = shiftIleEkle ? !shift || !nesne.Secili : !shift;
        }
        SecimBildir();
        Invalidate();
    }

    private bool KementMi => AktifArac == CizimAraci.Sec && _kementNoktalari.Count > 0;

    private static int KareUzaklik(Point a, Point b) => (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);

    /// <summary>
    /// Kement noktalarından kapalı çokgen üretir; alan çok küçükse null döner. Saat yönündeki çizim
    /// kesişim seçimi sayılır.
    /// </summary>
    private Point[]? KementCokgeni(Point son, out bool gecisSecimi)
    {
        gecisSecimi = false;
        if (_kementNoktalari.Count == 0) return null;
        var noktalar = new List<Point>(_kementNoktalari);
        if (noktalar[noktalar.Count - 1] != son) noktalar.Add(son);
        if (noktalar.Count < 3) return null;
        double alan = 0;
        int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
        for (var i = 0; i < noktalar.Count; i++)
        {
            var p = noktalar[i];
            var q = noktalar[(i + 1) % noktalar.Count];
            alan += (double)p.X * q.Y - (double)q.X * p.Y;
            minX = Math.Min(minX, p.X);
            maxX = Math.Max(maxX, p.X);
            minY = Math.Min(minY, p.Y);
            maxY = Math.Max(maxY, p.Y);
        }
        if (Math.Abs(alan) / 2 < Math.Max(64d, 0.05 * (maxX - minX) * (maxY - minY))) return null;
        gecisSecimi = alan < 0;
        return noktalar.ToArray();
    }

    /// <summary>
    /// Returns false when the lasso is too small, so the caller falls back to a rectangle from the
    /// drag start.
    /// </summary>
    private bool KementTamamla(Point son)
    {
        var cokgen = KementCokgeni(son, out var gecisSecimi);
        if (cokgen == null) return false;
        var dunya = cokgen.Select(p => Gorunum.EkrandanDunyaya(p, Width, Height)).ToArray();
        var kutu = RectangleF.FromLTRB(dunya.Min(p => p.X), dunya.Min(p => p.Y), dunya.Max(p => p.X), dunya.Max(p => p.Y));
        var ekranKutusu = Rectangle.FromLTRB(cokgen.Min(p => p.X), cokgen.Min(p => p.Y), cokgen.Max(p => p.X) + 1, cokgen.Max(p => p.Y) + 1);
        using var yol = new GraphicsPath();
        yol.AddPolygon(cokgen);
        AlanSeciminiUygula(nesne => gecisSecimi
            ? KementiKesiyorMu(nesne, dunya, kutu, ekranKutusu, yol)
            : TumUcNoktalarCokgendeMi(nesne, dunya, kutu));
        return true;
    }

    /// <summary>
    /// Objects that report no end points never count as fully inside. The bounding box rejects most
    /// points before the polygon test runs.
    /// </summary>
    private static bool TumUcNoktalarCokgendeMi(CizimNesnesi nesne, PointF[] cokgen, RectangleF kutu)
    {
        var noktaVar = false;
        foreach (var nokta in nesne.UcNoktalariAl())
        {
            noktaVar = true;
            if (!kutu.Contains(nokta) || !CokgenIcindeMi(nokta, cokgen)) return false;
        }
        return noktaVar;
    }

    /// <summary>
    /// Any end point inside the lasso is enough. Otherwise the object's pixels are tested inside
    /// the lasso's screen bounds, clipped to the lasso path.
    /// </summary>
    private bool KementiKesiyorMu(CizimNesnesi nesne, PointF[] cokgen, RectangleF kutu, Rectangle ekranKutusu, GraphicsPath yol)
    {
        foreach (var nokta in nesne.UcNoktalariAl())
            if (kutu.Contains(nokta) && CokgenIcindeMi(nokta, cokgen)) return true;
        return EkranKutusundaCiziliMi(nesne, ekranKutusu, yol);
    }

    /// <summary>
    /// Even-odd ray casting: each edge crossing the horizontal line through the point to its right
    /// flips the result.
    /// </summary>
    private static bool CokgenIcindeMi(PointF nokta, PointF[] cokgen)
    {
        double x = nokta.X;
        double y = nokta.Y;
        var icinde = false;
        for (int i = 0, j = cokgen.Length - 1; i < cokgen.Length; j = i++)
        {
            double xi = cokgen[i].X, yi = cokgen[i].Y;
            double xj = cokgen[j].X, yj = cokgen[j].Y;
            // The first condition means yi and yj are on opposite sides of y, so yj - yi is never
            // zero in the division.
            if (yi > y != yj > y && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                icinde = !icinde;
        }
        return icinde;
    }

    private static bool TumUcNoktalarKutuIcindeMi(CizimNesnesi nesne, RectangleF kutu)
    {
        var noktaVar = false;
        foreach (var nokta in nesne.UcNoktalariAl())
        {
            noktaVar = true;
            if (!kutu.Contains(nokta)) return false;
        }
        return noktaVar;
    }

    /// <summary>
    /// An end point inside the box is enough. Otherwise exact geometry is used per type, and any
    /// other type falls back to the pixel test.
    /// </summary>
    private bool NesneKutuyuKesiyorMu(CizimNesnesi nesne, RectangleF kutu, Rectangle ekranKutusu)
    {
        foreach (var nokta in nesne.UcNoktalariAl())
            if (kutu.Contains(nokta)) return true;
        switch (nesne)
        {
            case CizgiNesnesi cizgi:
                return DogruParcasiKutuyuKesiyorMu(cizgi.BaslangicX, cizgi.BaslangicY, cizgi.BitisX, cizgi.BitisY, kutu);
            case DaireNesnesi daire:
                return DaireKutuyuKesiyorMu(daire.MerkezX, daire.MerkezY, daire.Yaricap, kutu);
            case YayNesnesi yay:
                return DaireKutuyuKesiyorMu(yay.MerkezX, yay.MerkezY, yay.Yaricap, kutu);
            case SpiralNesnesi spiral:
                return SpiralKutuyuKesiyorMu(spiral, kutu);
            case CokluDogruNesnesi or SplineNesnesi or BlokNesnesi or GuzergahNesnesi:
                return GeometriIslemleri.KutuyuKesiyorMu(nesne, kutu.Left, kutu.Top, kutu.Right, kutu.Bottom);
            default:
                return EkranKutusundaCiziliMi(nesne, ekranKutusu);
        }
    }

    private static bool SpiralKutuyuKesiyorMu(SpiralNesnesi spiral, RectangleF kutu)
    {
        var noktalar = spiral.OrnekNoktalariGetir(20);
        for (var i = 0; i < noktalar.Count - 1; i++)
            if (DogruParcasiKutuyuKesiyorMu(noktalar[i].X, noktalar[i].Y, noktalar[i + 1].X, noktalar[i + 1].Y, kutu)) return true;
        return false;
    }

    /// <summary>
    /// Tests the segment against the four box edges; a segment fully inside has already been caught
    /// by the end-point test.
    /// </summary>
    private static bool DogruParcasiKutuyuKesiyorMu(double x1, double y1, double x2, double y2, RectangleF kutu) =>
        DogruDoruKesisiyorMu(x1, y1, x2, y2, kutu.Left, kutu.Top, kutu.Right, kutu.Top)
        || DogruDoruKesisiyorMu(x1, y1, x2, y2, kutu.Right, kutu.Top, kutu.Right, kutu.Bottom)
        || DogruDoruKesisiyorMu(x1, y1, x2, y2, kutu.Right, kutu.Bottom, kutu.Left, kutu.Bottom)
        || DogruDoruKesisiyorMu(x1, y1, x2, y2, kutu.Left, kutu.Bottom, kutu.Left, kutu.Top);

    /// <summary>
    /// Parametric segment intersection: t and u in [0, 1] place the crossing on both segments.
    /// Parallel segments, including overlapping collinear ones, return false.
    /// </summary>
    private static bool DogruDoruKesisiyorMu(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
    {
        var payda = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
        if (Math.Abs(payda) < 1e-9) return false;
        var t = ((x1 - x3) * (y3 - y4) - (y1 - y3) * (x3 - x4)) / payda;
        var u = ((x1 - x3) * (y1 - y2) - (y1 - y3) * (x1 - x2)) / payda;
        return t >= 0 && t <= 1 && u >= 0 && u <= 1;
    }

    /// <summary>
    /// The circle crosses the box border only when the nearest box point is within the radius and
    /// the farthest corner is outside it. For example, centre (0,0) with radius 10 and a box from 1
    /// to 2 gives a farthest corner at 2.83 &lt; 10, so the result is false.
    /// </summary>
    private static bool DaireKutuyuKesiyorMu(double merkezX, double merkezY, double yaricap, RectangleF kutu)
    {
        var enYakinX = Math.Max(kutu.Left, Math.Min(merkezX, kutu.Right));
        var enYakinY = Math.Max(kutu.Top, Math.Min(merkezY, kutu.Bottom));
        var dx = merkezX - enYakinX;
        var dy = merkezY - enYakinY;
        var uzakX = Math.Max(Math.Abs(merkezX - kutu.Left), Math.Abs(merkezX - kutu.Right));
        var uzakY = Math.Max(Math.Abs(merkezY - kutu.Top), Math.Abs(merkezY - kutu.Bottom));
        return dx * dx + dy * dy <= yaricap * yaricap && uzakX * uzakX + uzakY * uzakY >= yaricap * yaricap;
    }

    /// <summary>
    /// A burst of wheel notches less than 700 ms apart saves one view-history entry. Each notch
    /// zooms about the cursor.
    /// </summary>
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        var simdi = Environment.TickCount;
        if (!_sonTekerlekZamani.HasValue || simdi - _sonTekerlekZamani.Value > 700) GorunumuGecmiseKaydet();
        _sonTekerlekZamani = simdi;
        var carpan = e.Delta > 0 ? ZoomCarpani : 1 / ZoomCarpani;
        Gorunum.ImlecUzerindeYakinlastir(e.Location, Width, Height, carpan);
        Invalidate();
    }

    /// <summary>
    /// Flattens each type's editable numbers into a fixed order, used both for change detection and
    /// for restoring. A block stores a length before each child; a line child gives [kx, ky, 6, six
    /// values]. Types without a case return null.
    /// </summary>
    private static double[]? DegerleriAl(CizimNesnesi nesne)
    {
        switch (nesne)
        {
            case CizgiNesnesi c:
                return [c.BaslangicX, c.BaslangicY, c.BaslangicZ, c.BitisX, c.BitisY, c.BitisZ];
            case NoktaNesnesi n:
                return [n.X, n.Y, n.Z];
            case DaireNesnesi d:
                return [d.MerkezX, d.MerkezY, d.MerkezZ, d.Yaricap];
            case YayNesnesi y:
                return [y.MerkezX, y.MerkezY, y.MerkezZ, y.Yaricap, y.BaslangicAcisi, y.BitisAcisi];
            case YaziNesnesi t:
                return [t.KonumX, t.KonumY, t.KonumZ, t.Yukseklik, t.Donus, (int)t.HizaYatay, (int)t.HizaDikey];
            case SpiralNesnesi s:
                return [s.BaslangicX, s.BaslangicY, s.BaslangicZ, s.BitisX, s.BitisY, s.BitisZ, s.PiX, s.PiY, s.PiZ, s.YaricapBaslangic, s.YaricapBitis, s.Uzunluk, (int)s.Yon];
            case CokluDogruNesnesi cd:
            {
                var degerler = new List<double> { cd.Kapali ? 1 : 0 };
                foreach (var kose in cd.Koseler)
                {
                    degerler.Add(kose.X);
                    degerler.Add(kose.Y);
                    degerler.Add(kose.Z);
                    degerler.Add(kose.Bulge);
                }
                return degerler.ToArray();
            }
            case SplineNesnesi sp:
            {
                var degerler = new List<double>();
                foreach (var kontrol in sp.KontrolNoktalari)
                {
                    degerler.Add(kontrol.X);
                    degerler.Add(kontrol.Y);
                    degerler.Add(kontrol.Z);
                    degerler.Add(kontrol.Agirlik);
                }
                return degerler.ToArray();
            }
            case BlokNesnesi b:
            {
                var degerler = new List<double> { b.KonumX, b.KonumY };
                foreach (var oge in b.Ogeler)
                {
                    var ogeDegerleri = DegerleriAl(oge) ?? new double[0];
                    degerler.Add(ogeDegerleri.Length);
                    degerler.AddRange(ogeDegerleri);
                }
                return degerler.ToArray();
            }
            case GuzergahNesnesi g:
            {
                var degerler = new List<double> { g.BaslangicKm, g.BaslangicX, g.BaslangicY, g.BaslangicAcisi, g.Dusey.Count, g.Dever.Satirlar.Count };
                degerler.Add(g.KopukParcalar.Count);
                foreach (var parca in g.TumParcalar)
                    degerler.AddRange(new double[] { (int)parca.Tip, parca.Uzunluk, parca.YaricapBaslangic, parca.YaricapBitis, (int)parca.Yon, parca.KirikAcisi, parca.Sabit ? 1 : 0, parca.SabitX, parca.SabitY, parca.SabitAci });
                foreach (var dusey in g.Dusey)
                    degerler.AddRange(new double[] { dusey.Km, dusey.Kot, (int)dusey.Tip, dusey.Uzunluk, dusey.Yaricap });
                // Profile settings, including a hash of the surface name, go into the array so a
                // change to any of them makes the snapshot differ.
                degerler.Add(g.Boykesitler.Count);
                foreach (var boykesit in g.Boykesitler)
                    degerler.AddRange(new double[] { boykesit.Ofset, boykesit.TumGuzergah ? double.NaN : boykesit.BaslangicKm, boykesit.TumGuzergah ? double.NaN : boykesit.BitisKm, (boykesit.YuzeyAdi ?? "").GetHashCode() });
                degerler.Add(g.TipKesit.Bos ? 0d : g.TipKesit.Imza());
                return degerler.ToArray();
            }
            // For a surface, only its version and point count are compared; the coordinates
            // themselves are carried in the snapshot's Kopya.
            case YuzeyNesnesi yz:
                return [yz.KoordinatSurumu, yz.X.Count];
            case BoykesitGorunumNesnesi bg:
                return [bg.KonumX, bg.KonumY, bg.KmOtomatik ? 1 : 0, bg.BaslangicKm, bg.BitisKm, bg.KotOtomatik ? 1 : 0, bg.AltKot, bg.UstKot, bg.ProjeHatti ? 1 : 0];
            case KoridorNesnesi k:
                return [k.KmOtomatik ? 1 : 0, k.BaslangicKm, k.BitisKm, k.OtomatikYenile ? 1 : 0, k.KesitCizgileri ? 1 : 0, k.OznitelikCizgileri ? 1 : 0, k.KodaGoreRenk ? 1 : 0];
            case HacimTablosuNesnesi ht:
                return [ht.KonumX, ht.KonumY, ht.YaziYuksekligi, ht.Ondalik, ht.EnFazlaSatir, ht.ToplamSatiri ? 1 : 0];
            case HizliProfilNesnesi hp:
                return [hp.KonumX, hp.KonumY, hp.DuseyAbartma, hp.YaziYuksekligi, hp.KoseKotlari ? 1 : 0];
            case KesitPaftalariNesnesi kp:
                return [kp.KonumX, kp.KonumY, kp.SatirdakiPafta];
            case RasterResimNesnesi r:
                return [r.SolX, r.UstY, r.PikselX, r.PikselY, r.Opaklik, (int)r.KenarGizleme, r.CerceveGoster ? 1 : 0, (int)r.YukseklikGosterimi, r.DuseyAbartma];
            case OlcuNesnesi o:
                return [(int)o.Tur, o.AX, o.AY, o.BX, o.BY, o.CX, o.CY, o.DX, o.DY, o.Aci];
            case KilavuzNesnesi kl:
            {
                var degerler = new List<double> { kl.Inis ? 1 : 0 };
                foreach (var kose in kl.Koseler)
                {
                    degerler.Add(kose[0]);
                    degerler.Add(kose[1]);
                }
                return degerler.ToArray();
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// Reads the values back using exactly the indices DegerleriAl writes, so both methods must
    /// change together for any type. A null array leaves the object untouched.
    /// </summary>
    private static void DegerleriYukle(CizimNesnesi nesne, double[]? d)
    {
        if (d == null) return;
        switch (nesne)
        {
            case CizgiNesnesi c:
                c.BaslangicX = d[0]; c.BaslangicY = d[1]; c.BaslangicZ = d[2];
                c.BitisX = d[3]; c.BitisY = d[4]; c.BitisZ = d[5];
                return;
            case NoktaNesnesi n:
                n.X = d[0]; n.Y = d[1]; n.Z = d[2];
                return;
            case DaireNesnesi dr:
                dr.MerkezX = d[0]; dr.MerkezY = d[1]; dr.MerkezZ = d[2]; dr.Yaricap = d[3];
                return;
            case YayNesnesi y:
                y.MerkezX = d[0]; y.MerkezY = d[1]; y.MerkezZ = d[2]; y.Yaricap = d[3];
                y.BaslangicAcisi = d[4]; y.BitisAcisi = d[5];
                return;
            case YaziNesnesi t:
                t.KonumX = d[0]; t.KonumY = d[1]; t.KonumZ = d[2]; t.Yukseklik = d[3]; t.Donus = d[4];
                t.HizaYatay = (YatayHizalama)(int)d[5];
                t.HizaDikey = (DikeyHizalama)(int)d[6];
                return;
            case SpiralNesnesi s:
                s.BaslangicX = d[0]; s.BaslangicY = d[1]; s.BaslangicZ = d[2];
                s.BitisX = d[3]; s.BitisY = d[4]; s.BitisZ = d[5];
                s.PiX = d[6]; s.PiY = d[7]; s.PiZ = d[8];
                s.YaricapBaslangic = d[9]; s.YaricapBitis = d[10]; s.Uzunluk = d[11];
                s.Yon = (DonusYonu)(int)d[12];
                return;
            case CokluDogruNesnesi cd:
                cd.Kapali = d[0] != 0d;
                cd.Koseler.Clear();
                for (var i = 1; i + 3 < d.Length; i += 4)
                    cd.Koseler.Add(new CokluDogruKosesi { X = d[i], Y = d[i + 1], Z = d[i + 2], Bulge = d[i + 3] });
                return;
            case SplineNesnesi sp:
                sp.KontrolNoktalari.Clear();
                for (var i = 0; i + 3 < d.Length; i += 4)
                    sp.KontrolNoktalari.Add(new SplineKontrolNoktasi { X = d[i], Y = d[i + 1], Z = d[i + 2], Agirlik = d[i + 3] });
                sp.GeometriDegisti();
                return;
            case BoykesitGorunumNesnesi bg:
                bg.KonumX = d[0]; bg.KonumY = d[1]; bg.KmOtomatik = d[2] != 0d;
                bg.BaslangicKm = d[3]; bg.BitisKm = d[4]; bg.KotOtomatik = d[5] != 0d;
                bg.AltKot = d[6]; bg.UstKot = d[7]; bg.ProjeHatti = d[8] != 0d;
                return;
            case KoridorNesnesi k:
                k.KmOtomatik = d[0] != 0d; k.BaslangicKm = d[1]; k.BitisKm = d[2];
                k.OtomatikYenile = d[3] != 0d; k.KesitCizgileri = d[4] != 0d;
                k.OznitelikCizgileri = d[5] != 0d; k.KodaGoreRenk = d[6] != 0d;
                return;
            case HizliProfilNesnesi hp:
                hp.KonumX = d[0]; hp.KonumY = d[1]; hp.DuseyAbartma = d[2]; hp.YaziYuksekligi = d[3];
                hp.KoseKotlari = d[4] != 0d;
                return;
            case HacimTablosuNesnesi ht:
                ht.KonumX = d[0]; ht.KonumY = d[1]; ht.YaziYuksekligi = d[2];
                ht.Ondalik = (int)d[3]; ht.EnFazlaSatir = (int)d[4]; ht.ToplamSatiri = d[5] != 0d;
                return;
            case KesitPaftalariNesnesi kp:
                kp.KonumX = d[0]; kp.KonumY = d[1]; kp.SatirdakiPafta = (int)d[2];
                return;
            case RasterResimNesnesi r:
                r.SolX = d[0]; r.UstY = d[1]; r.PikselX = d[2]; r.PikselY = d[3];
                r.Opaklik = (int)d[4];
                r.KenarGizleme = (RasterKenarGizleme)(int)d[5];
                r.CerceveGoster = d[6] != 0d;
                r.YukseklikGosterimi = (RasterYukseklikGosterimi)(int)d[7];
                r.DuseyAbartma = d[8];
                return;
            case KilavuzNesnesi kl:
                kl.Inis = d[0] != 0d;
                kl.Koseler.Clear();
                for (var i = 1; i + 1 < d.Length; i += 2)
                    kl.Koseler.Add([d[i], d[i + 1]]);
                return;
            case OlcuNesnesi o:
                o.Tur = (OlcuTuru)(int)d[0];
                o.AX = d[1]; o.AY = d[2]; o.BX = d[3]; o.BY = d[4];
                o.CX = d[5]; o.CY = d[6]; o.DX = d[7]; o.DY = d[8]; o.Aci = d[9];
                return;
            // Walks the length-prefixed child data in the block's current child order. A zero
            // length passes null and leaves that child unchanged, and running out of data stops
            // the walk.
            case BlokNesnesi b:
            {
                b.KonumX = d[0]; b.KonumY = d[1];
                var konum = 2;
                foreach (var oge in b.Ogeler)
                {
                    if (konum >= d.Length) return;
                    var uzunluk = (int)d[konum++];
                    var ogeDegerleri = new double[uzunluk];
                    Array.Copy(d, konum, ogeDegerleri, 0, uzunluk);
                    konum += uzunluk;
                    DegerleriYukle(oge, uzunluk > 0 ? ogeDegerleri : null);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Collects each type's text fields for snapshots. For a block, the texts of its text children
    /// are taken in order.
    /// </summary>
    private static string[]? MetinleriAl(CizimNesnesi nesne)
    {
        switch (nesne)
        {
            case YaziNesnesi y:
                return [y.Metin];
            case NoktaNesnesi n:
                return [n.NoktaAdi, n.Kod, n.Pafta];
            case GuzergahNesnesi g:
                return [g.Ad];
            case KoridorNesnesi k:
                return [k.Ad];
            case HacimTablosuNesnesi ht:
                return [ht.Baslik, ht.MalzemeAdi];
            case HizliProfilNesnesi hp:
                return [hp.Baslik];
            case FeatureLineNesnesi f:
                return [f.Ad];
            case BoykesitGorunumNesnesi bg:
                // The last element only signals whether labels, band sets or extra settings
                // changed; MetinleriYukle restores just the first three.
                return [bg.Ad, bg.SablonAdi, bg.Boykesitler, (bg.ProfilEtiketleri != null).ToString() + (bg.BantSeti != null).ToString() + bg.EkAyarlarImzasi()];
            case OlcuNesnesi o:
                return [o.Metin, o.StilAdi];
            case KilavuzNesnesi kl:
                return [kl.Metin, kl.StilAdi];
            case BlokNesnesi b:
                return b.Ogeler.OfType<YaziNesnesi>().Select(y => y.Metin).ToArray();
            default:
                return null;
        }
    }

    private static void MetinleriYukle(CizimNesnesi nesne, string[]? m)
    {
        if (m == null) return;
        switch (nesne)
        {
            case YaziNesnesi y:
                y.Metin = m[0];
                return;
            case NoktaNesnesi n:
                n.NoktaAdi = m[0]; n.Kod = m[1]; n.Pafta = m[2];
                return;
            case OlcuNesnesi o:
                o.Metin = m[0]; o.StilAdi = m[1];
                return;
            case KilavuzNesnesi kl:
                kl.Metin = m[0]; kl.StilAdi = m[1];
                return;
            case BoykesitGorunumNesnesi bg:
                bg.Ad = m[0]; bg.SablonAdi = m[1]; bg.Boykesitler = m[2];
                return;
            case KoridorNesnesi k:
                k.Ad = m[0];
                return;
            case HacimTablosuNesnesi ht:
                ht.Baslik = m[0]; ht.MalzemeAdi = m[1];
                return;
            case HizliProfilNesnesi hp:
                hp.Baslik = m[0];
                return;
            case FeatureLineNesnesi f:
                f.Ad = m[0];
                return;
            case BlokNesnesi b:
            {
                var yazilar = b.Ogeler.OfType<YaziNesnesi>().ToList();
                for (var i = 0; i < yazilar.Count && i < m.Length; i++) yazilar[i].Metin = m[i];
                return;
            }
        }
    }

    /// <summary>
    /// Builds a record per object in the current draw order. Heavy copies of alignments, surfaces
    /// and profile settings are reused from the previous snapshot when that object's values and
    /// texts are unchanged, so an unchanged large surface is not copied on every record.
    /// </summary>
    private List<DurumKaydi> DurumAl()
    {
        var onceki = new Dictionary<CizimNesnesi, DurumKaydi>();
        foreach (var kayit in _sonDurum) onceki[kayit.Nesne] = kayit;
        var durum = new List<DurumKaydi>(Nesneler.Count);
        foreach (var nesne in Nesneler)
        {
            // The layer reference, colour, flattened values and texts form the part that
            // DegerlerAyniMi compares.
            var kayit = new DurumKaydi
            {
                Nesne = nesne,
                Tabaka = nesne.Tabaka,
                Renk = nesne.OzelRenk,
                Degerler = DegerleriAl(nesne),
                Metinler = MetinleriAl(nesne)
            };
            // Ağır kopyalar yalnız nesne değiştiyse yeniden alınır.
            if (nesne is GuzergahNesnesi guzergah)
                kayit.Kopya = onceki.TryGetValue(nesne, out var eskiGuzergah) && DegerlerAyniMi(eskiGuzergah, kayit) ? eskiGuzergah.Kopya : guzergah.Kopyala();
            else if (nesne is YuzeyNesnesi yuzey)
                kayit.Kopya = onceki.TryGetValue(nesne, out var eskiYuzey) && DegerlerAyniMi(eskiYuzey, kayit)
                    ? eskiYuzey.Kopya
                    : new[] { new List<double>(yuzey.X), new List<double>(yuzey.Y), new List<double>(yuzey.Z) };
            else if (nesne is BoykesitGorunumNesnesi boykesit)
                kayit.Kopya = onceki.TryGetValue(nesne, out var eskiBoykesit) && DegerlerAyniMi(eskiBoykesit, kayit) ? eskiBoykesit.Kopya : boykesit.EkAyarlariAl();
            durum.Add(kayit);
        }
        return durum;
    }

    /// <summary>
    /// The layer is compared by reference, the colour by value, and the arrays element by element.
    /// A null array equals only another null.
    /// </summary>
    private static bool DegerlerAyniMi(DurumKaydi a, DurumKaydi b)
    {
        if (!ReferenceEquals(a.Tabaka, b.Tabaka) || a.Renk != b.Renk) return false;
        if ((a.Degerler == null) != (b.Degerler == null)
            || (a.Degerler != null && (a.Degerler.Length != b.Degerler!.Length || !a.Degerler.SequenceEqual(b.Degerler))))
            return false;
        if ((a.Metinler == null) != (b.Metinler == null)
            || (a.Metinler != null && !a.Metinler.SequenceEqual(b.Metinler!)))
            return false;
        return true;
    }

    /// <summary>
    /// The comparison is order-sensitive, so a draw-order change alone counts as a new state.
    /// </summary>
    private static bool DurumlarAyniMi(List<DurumKaydi> a, List<DurumKaydi> b)
    {
        if (a.Count != b.Count) return false;
        for (var i = 0; i < a.Count; i++)
            if (!ReferenceEquals(a[i].Nesne, b[i].Nesne) || !DegerlerAyniMi(a[i], b[i])) return false;
        return true;
    }

    /// <summary>
    /// Restores onto the same object instances, in the snapshot's order, and clears selection and
    /// drag state. Surface coordinates are reloaded only when the point count matches and the
    /// stored version differs from the live one.
    /// </summary>
    private void DurumYukle(List<DurumKaydi> durum)
    {
        if (AktifArac == CizimAraci.Sec)
        {
            _tutamacSurukleniyor = false;
            _suruklenenUclar.Clear();
        }
        else AktifArac = CizimAraci.Sec;
        Nesneler.Clear();
        foreach (var kayit in durum)
        {
            var nesne = kayit.Nesne;
            nesne.Secili = false;
            nesne.Tabaka = kayit.Tabaka;
            nesne.OzelRenk = kayit.Renk;
            if (nesne is GuzergahNesnesi guzergah && kayit.Kopya is GuzergahNesnesi guzergahKopya)
                guzergah.DurumunuYukle(guzergahKopya);
            else if (nesne is YuzeyNesnesi yuzey && kayit.Kopya is List<double>[] koordinatlar)
            {
                // The surface version is the first value DegerleriAl stored for it; a missing
                // array gives 0.
                var surum = kayit.Degerler != null && kayit.Degerler.Length != 0 ? (int)kayit.Degerler[0] : 0;
                if (koordinatlar[0].Count == yuzey.X.Count && surum != yuzey.KoordinatSurumu)
                    yuzey.KoordinatlariYukle(koordinatlar[0], koordinatlar[1], koordinatlar[2], surum);
            }
            else
            {
                DegerleriYukle(nesne, kayit.Degerler);
                if (nesne is BoykesitGorunumNesnesi boykesit) boykesit.EkAyarlariYukle(kayit.Kopya);
            }
            MetinleriYukle(nesne, kayit.Metinler);
            Nesneler.Add(nesne);
        }
        // The restored list is set first so the DurumAl that follows can reuse its heavy copies
        // rather than copying again.
        _sonDurum = durum;
        _sonDurum = DurumAl();
        _yakalananDunyaNoktasi = null;
        SecimBildir();
        NesnelerGuncellendi?.Invoke(this, EventArgs.Empty);
        GecmisDegisti?.Invoke(this, EventArgs.Empty);
        Invalidate();
    }

    /// <summary>
    /// Does nothing when the state equals the last snapshot. Otherwise the old snapshot goes onto
    /// the undo stack, the oldest entry is dropped past the limit, and the redo stack is cleared.
    /// </summary>
    public void DegisiklikKaydet()
    {
        if (!GeriAlAcik) return;
        if (TabakalarAcik)
        {
            foreach (var nesne in Nesneler)
                if (nesne.Tabaka == null) nesne.Tabaka = AktifTabaka;
        }
        var durum = DurumAl();
        if (DurumlarAyniMi(durum, _sonDurum)) return;
        _geriAlYigini.Add(_sonDurum);
        if (GeriAlSiniri > 0 && _geriAlYigini.Count > GeriAlSiniri) _geriAlYigini.RemoveAt(0);
        _ilerleYigini.Clear();
        _sonDurum = durum;
        GecmisDegisti?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// EnOne and EnArkaya move the selected objects as a group while keeping their relative order.
    /// The single steps swap each selected object with an unselected neighbour; for example, [A,
    /// S1, S2, B] becomes [A, B, S1, S2] after BirOne. Returns whether the order changed.
    /// </summary>
    public bool CizimSirasiniDegistir(IEnumerable<CizimNesnesi> nesneler, CizimSirasi sira)
    {
        var secilen = new HashSet<CizimNesnesi>(nesneler);
        if (secilen.Count == 0) return false;
        var onceki = Nesneler.ToList();
        switch (sira)
        {
            case CizimSirasi.EnOne:
            case CizimSirasi.EnArkaya:
                var tasinacak = Nesneler.Where(secilen.Contains).ToList();
                Nesneler.RemoveAll(secilen.Contains);
                if (sira == CizimSirasi.EnOne) Nesneler.AddRange(tasinacak);
                else Nesneler.InsertRange(0, tasinacak);
                break;
            case CizimSirasi.BirOne:
                // Walking from the back lets a run of selected objects advance one place as a
                // block instead of colliding with each other.
                for (var i = Nesneler.Count - 2; i >= 0; i--)
                {
                    if (secilen.Contains(Nesneler[i]) && !secilen.Contains(Nesneler[i + 1]))
                    {
                        var gecici = Nesneler[i];
                        Nesneler[i] = Nesneler[i + 1];
                        Nesneler[i + 1] = gecici;
                    }
                }
                break;
            case CizimSirasi.BirArkaya:
                for (var i = 1; i < Nesneler.Count; i++)
                {
                    if (secilen.Contains(Nesneler[i]) && !secilen.Contains(Nesneler[i - 1]))
                    {
                        var gecici = Nesneler[i];
                        Nesneler[i] = Nesneler[i - 1];
                        Nesneler[i - 1] = gecici;
                    }
                }
                break;
        }
        if (onceki.SequenceEqual(Nesneler)) return false;
        Invalidate();
        return true;
    }

    /// <summary>
    /// Accepts outside changes as the new baseline without creating an undo step.
    /// </summary>
    public void SonDurumuGuncelle()
    {
        if (GeriAlAcik) _sonDurum = DurumAl();
    }

    public void GecmisiTemizle()
    {
        _geriAlYigini.Clear();
        _ilerleYigini.Clear();
        _sonDurum = DurumAl();
        GecmisDegisti?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Records any change not yet recorded first, so it becomes the step undone here and can be
    /// redone. The current snapshot moves to the redo stack before the older one is applied.
    /// </summary>
    public void GeriAl()
    {
        if (_geriAlYigini.Count == 0) return;
        DegisiklikKaydet();
        var durum = _geriAlYigini[_geriAlYigini.Count - 1];
        _geriAlYigini.RemoveAt(_geriAlYigini.Count - 1);
        _ilerleYigini.Add(_sonDurum);
        DurumYukle(durum);
    }

    /// <summary>
    /// Pushes the current snapshot back onto the undo stack, respecting the limit, and applies the
    /// newest redo entry.
    /// </summary>
    public void Ilerle()
    {
        if (_ilerleYigini.Count == 0) return;
        var durum = _ilerleYigini[_ilerleYigini.Count - 1];
        _ilerleYigini.RemoveAt(_ilerleYigini.Count - 1);
        _geriAlYigini.Add(_sonDurum);
        if (GeriAlSiniri > 0 && _geriAlYigini.Count > GeriAlSiniri) _geriAlYigini.RemoveAt(0);
        DurumYukle(durum);
    }

    /// <summary>
    /// Captures the document into new lists. The objects, layers and styles are the same instances
    /// as the live document, not copies.
    /// </summary>
    public BelgeDurumu BelgeDurumunuAl()
    {
        var belge = new BelgeDurumu
        {
            AktifTabaka = _aktifTabaka,
            Olcek = Gorunum.Olcek,
            OfsetX = Gorunum.OfsetX,
            OfsetY = Gorunum.OfsetY,
            SonDurum = _sonDurum
        };
        belge.Nesneler.AddRange(Nesneler);
        belge.Tabakalar.AddRange(Tabakalar);
        belge.GeriAl.AddRange(_geriAlYigini);
        belge.Ilerle.AddRange(_ilerleYigini);
        belge.OlcuStilleri.AddRange(OlcuStilleri);
        belge.AktifOlcuStili = _aktifOlcuStili;
        belge.YuzeyStilleri.AddRange(YuzeyStilleri);
        belge.Stiller.AddRange(Stiller);
        belge.HacimHesaplari.AddRange(HacimHesaplari);
        return belge;
    }

    /// <summary>
    /// Replaces the whole document. Each layer and style list is reparented so its items point to
    /// this panel's lists, the static active style list is switched, the view history is cleared,
    /// and a missing baseline is rebuilt from the loaded objects.
    /// </summary>
    public void BelgeDurumunuYukle(BelgeDurumu d)
    {
        AktifArac = CizimAraci.Sec;
        _tutamacSurukleniyor = false;
        _suruklenenUclar.Clear();
        DuzenlenenYuzey = null;
        _yakalananDunyaNoktasi = null;
        Nesneler.Clear();
        Nesneler.AddRange(d.Nesneler);
        Tabakalar.Clear();
        Tabakalar.AddRange(d.Tabakalar);
        foreach (var tabaka in Tabakalar) tabaka.Liste = Tabakalar;
        _aktifTabaka = d.AktifTabaka;
        OlcuStilleri.Clear();
        OlcuStilleri.AddRange(d.OlcuStilleri);
        foreach (var stil in OlcuStilleri) stil.Liste = OlcuStilleri;
        _aktifOlcuStili = d.AktifOlcuStili;
        YuzeyStilleri.Clear();
        YuzeyStilleri.AddRange(d.YuzeyStilleri);
        foreach (var stil in YuzeyStilleri) stil.Liste = YuzeyStilleri;
        Stiller.Clear();
        Stiller.AddRange(d.Stiller);
        foreach (var stil in Stiller) stil.Liste = Stiller;
        CizimStili.EtkinListe = Stiller;
        HacimHesaplari.Clear();
        HacimHesaplari.AddRange(d.HacimHesaplari);
        Gorunum.Olcek = d.Olcek;
        Gorunum.OfsetX = d.OfsetX;
        Gorunum.OfsetY = d.OfsetY;
        _gorunumGecmisi.Clear();
        _geriAlYigini.Clear();
        _geriAlYigini.AddRange(d.GeriAl);
        _ilerleYigini.Clear();
        _ilerleYigini.AddRange(d.Ilerle);
        _sonDurum = d.SonDurum ?? DurumAl();
        SecimBildir();
        NesnelerGuncellendi?.Invoke(this, EventArgs.Empty);
        GecmisDegisti?.Invoke(this, EventArgs.Empty);
        Invalidate();
    }

    /// <summary>
    /// Never returns null. A missing or removed active layer falls back to the first layer, and an
    /// empty list creates a visible, unlocked layer named "0".
    /// </summary>
    public Tabaka AktifTabaka
    {
        get
        {
            if (_aktifTabaka == null || !Tabakalar.Contains(_aktifTabaka))
                _aktifTabaka = Tabakalar.Count > 0 ? Tabakalar[0] : TabakaBulVeyaEkle("0", Color.Black, true, false);
            return _aktifTabaka;
        }
        set => _aktifTabaka = value;
    }

    public OlcuStili AktifOlcuStili
    {
        get
        {
            if (OlcuStilleri.Count == 0)
            {
                foreach (var stil in OlcuStili.HazirStiller(CizimAyarlari.ProjeOlcegi))
                {
                    stil.Liste = OlcuStilleri;
                    OlcuStilleri.Add(stil);
                }
            }
            if (_aktifOlcuStili == null || !OlcuStilleri.Contains(_aktifOlcuStili))
                _aktifOlcuStili = OlcuStilleri[0];
            return _aktifOlcuStili;
        }
        set => _aktifOlcuStili = value;
    }

    /// <summary>
    /// Matches by name ignoring case first. An unknown style is added as is if already listed, and
    /// otherwise as a copy under the same name.
    /// </summary>
    public OlcuStili? OlcuStiliBulVeyaEkle(OlcuStili? kaynak)
    {
        if (kaynak == null) return null;
        var stil = OlcuStilleri.Find(s => string.Equals(s.Ad, kaynak.Ad, StringComparison.OrdinalIgnoreCase));
        if (stil != null) return stil;
        stil = OlcuStilleri.Contains(kaynak) ? kaynak : kaynak.Kopyala(kaynak.Ad);
        stil.Liste = OlcuStilleri;
        OlcuStilleri.Add(stil);
        return stil;
    }

    public YuzeyStili VarsayilanYuzeyStili
    {
        get
        {
            if (YuzeyStilleri.Count == 0)
            {
                foreach (var stil in YuzeyStili.HazirStiller())
                {
                    stil.Liste = YuzeyStilleri;
                    YuzeyStilleri.Add(stil);
                }
            }
            return YuzeyStilleri[0];
        }
    }

    /// <summary>
    /// Order: null gives the default, a listed instance is returned as is, then a case-insensitive
    /// name match, and finally a copy is added.
    /// </summary>
    public YuzeyStili YuzeyStiliBulVeyaEkle(YuzeyStili? kaynak)
    {
        var varsayilan = VarsayilanYuzeyStili;
        if (kaynak == null) return varsayilan;
        if (YuzeyStilleri.Contains(kaynak)) return kaynak;
        var stil = YuzeyStilleri.Find(s => string.Equals(s.Ad, kaynak.Ad, StringComparison.OrdinalIgnoreCase));
        if (stil != null) return stil;
        stil = kaynak.Kopyala(kaynak.Ad);
        stil.Liste = YuzeyStilleri;
        YuzeyStilleri.Add(stil);
        return stil;
    }

    /// <summary>
    /// A style already in this drawing's list is returned unchanged; any other is matched or added
    /// through StilListesi.
    /// </summary>
    public CizimStili StilBagla(CizimStili kaynak)
    {
        if (kaynak == null || ReferenceEquals(kaynak.Liste, Stiller)) return kaynak!;
        return StilListesi.BulVeyaEkle(Stiller, kaynak);
    }

    /// <summary>Yeni stili, türünde başka stilin kullanmadığı bir adla çizimin stil listesine ekler ve döndürür.</summary>
    public T StilEkle<T>(T stil) where T : CizimStili
    {
        if (Stiller.Contains(stil)) return stil;
        stil.Ad = StilListesi.BosAd(Stiller, stil.GetType(), stil.Ad);
        stil.Liste = Stiller;
        Stiller.Add(stil);
        return stil;
    }

    // Türün varsayılan stili: listede yoksa hazır şablonlar eklenir, ilki döner.
    public NoktaStili NoktaStili => StilListesi.Varsayilan<NoktaStili>(Stiller);
    public NoktaEtiketStili NoktaEtiketStili => StilListesi.Varsayilan<NoktaEtiketStili>(Stiller);
    public TanimAnahtariSeti TanimAnahtarlari => StilListesi.Varsayilan<TanimAnahtariSeti>(Stiller);
    public YuzeyEtiketStili YuzeyEtiketStili => StilListesi.Varsayilan<YuzeyEtiketStili>(Stiller);
    public GuzergahStili VarsayilanGuzergahStili => StilListesi.Varsayilan<GuzergahStili>(Stiller);
    public GuzergahEtiketStili GuzergahEtiketStili => StilListesi.Varsayilan<GuzergahEtiketStili>(Stiller);
    public TasarimKriterleri TasarimKriterleri => StilListesi.Varsayilan<TasarimKriterleri>(Stiller);
    public BoyKesitCizgiStili BoyKesitCizgiStili => StilListesi.Varsayilan<BoyKesitCizgiStili>(Stiller);
    public KesitStili KesitStili => StilListesi.Varsayilan<KesitStili>(Stiller);
    public KesitGorunumStili KesitGorunumStili => StilListesi.Varsayilan<KesitGorunumStili>(Stiller);
    public KoridorStili KoridorStili => StilListesi.Varsayilan<KoridorStili>(Stiller);
    public HacimTablosuStili HacimTablosuStili => StilListesi.Varsayilan<HacimTablosuStili>(Stiller);
    public KodSetiStili KodSetiStili => StilListesi.Varsayilan<KodSetiStili>(Stiller);

    /// <summary>
    /// Looks up a layer by name, ignoring case; otherwise a new layer bound to this list is
    /// created.
    /// </summary>
    public Tabaka TabakaBulVeyaEkle(string ad, Color renk, bool gorunur, bool kilitli)
    {
        var tabaka = Tabakalar.Find(t => string.Equals(t.Ad, ad, StringComparison.OrdinalIgnoreCase));
        if (tabaka != null) return tabaka;
        tabaka = new Tabaka { Ad = ad, Renk = renk, Gorunur = gorunur, Kilitli = kilitli, Liste = Tabakalar };
        Tabakalar.Add(tabaka);
        return tabaka;
    }

    /// <summary>
    /// Deselects objects that a layer change made hidden or locked, and reports the new selection
    /// only if it changed.
    /// </summary>
    public void TabakalarDegisti()
    {
        var secimDegisti = false;
        foreach (var nesne in Nesneler)
        {
            if (nesne.Secili && !Secilebilir(nesne))
            {
                nesne.Secili = false;
                secimDegisti = true;
            }
        }
        if (secimDegisti) SecimBildir();
        Invalidate();
    }

    private static bool Gorunur(CizimNesnesi nesne) => nesne.Tabaka == null || nesne.Tabaka.Gorunur;

    /// <summary>
    /// An object is selectable only when it is not locked and its layer, if any, is visible and
    /// unlocked.
    /// </summary>
    private static bool Secilebilir(CizimNesnesi nesne) =>
        !nesne.Kilitli && (nesne.Tabaka == null || (nesne.Tabaka.Gorunur && !nesne.Tabaka.Kilitli));

    /// <summary>
    /// Depends on the surface tools being declared consecutively between YuzeyCizgiEkle and
    /// YuzeyNoktaTasi in the enum.
    /// </summary>
    public static bool YuzeyAraciMi(CizimAraci arac) =>
        arac >= CizimAraci.YuzeyCizgiEkle && arac <= CizimAraci.YuzeyNoktaTasi;

    /// <summary>
    /// Any tool change discards pending line starts, windows, lassos, circle inputs and editing
    /// state, updates the cursor and raises AracDegisti.
    /// </summary>
    public CizimAraci AktifArac
    {
        get => _aktifArac;
        set
        {
            if (_aktifArac == value) return;
            _aktifArac = value;
            _pencereIkinciTikBekleniyor = false;
            _kementNoktalari.Clear();
            _beklemedekiBaslangic = null;
            _yuzeyIlkNokta = -1;
            _duzenlenecekNesneler.Clear();
            _duzenlemeAsamasi = DuzenlemeAsamasi.ObjeSeciliyor;
            _daireNoktalar.Clear();
            _daireObjeleri.Clear();
            _daireAdaylari = null;
            _daireAsamasi = DaireAsamasi.GirdiBekleniyor;
            // Editing tools take over the current selection, and with objects already selected
            // they start directly at the base-point phase.
            if (DuzenlemeAraciMi(value))
            {
                foreach (var nesne in Nesneler)
                    if (nesne.Secili) _duzenlenecekNesneler.Add(nesne);
                if (_duzenlenecekNesneler.Count > 0) _duzenlemeAsamasi = DuzenlemeAsamasi.TabanNoktasiBekleniyor;
            }
            ImleciGuncelle();
            AracDegisti?.Invoke(this, _aktifArac);
            Invalidate();
        }
    }

    private static bool DuzenlemeAraciMi(CizimAraci arac) =>
        arac == CizimAraci.Kaydir || arac == CizimAraci.Kopyala || arac == CizimAraci.Dondur || arac == CizimAraci.Olcekle;

    private static bool DaireAraciMi(CizimAraci arac) =>
        arac == CizimAraci.DaireMerkezYaricap || arac == CizimAraci.Daire3Nokta || arac == CizimAraci.Daire2NoktaYaricap
        || arac == CizimAraci.DaireTegetIkiObje || arac == CizimAraci.DaireTegetUcObje;

    private static bool DaireTegetObjesiOlabilirMi(CizimNesnesi nesne) =>
        nesne is CizgiNesnesi || nesne is YayNesnesi || nesne is DaireNesnesi;

    /// <summary>Dışarıdan başlatılan seçim beklenirken imleç seçim karesine döner.</summary>
    public bool SecimBekleniyor
    {
        get => _secimBekleniyor;
        set
        {
            _secimBekleniyor = value;
            ImleciGuncelle();
        }
    }

    /// <summary>
    /// Tools that pick objects show the box cursor. The Sec tool follows the configured style, and
    /// other tools show the cross cursor or the system crosshair.
    /// </summary>
    private void ImleciGuncelle()
    {
        ImlecleriHazirla();
        var secimDurumu = _aktifArac is CizimAraci.YuzeyCizgiSil or CizimAraci.YuzeyUcgenDondur or CizimAraci.Kes
                or CizimAraci.DaireTegetIkiObje or CizimAraci.DaireTegetUcObje
            || (DuzenlemeAraciMi(_aktifArac) && _duzenlemeAsamasi == DuzenlemeAsamasi.ObjeSeciliyor)
            || (_aktifArac == CizimAraci.NoktaAl && _noktaAlNesneSecer)
            || (_aktifArac == CizimAraci.Sec && _secimBekleniyor);
        var stil = SecimAyari.ImlecStili;
        if (secimDurumu) Cursor = _kareImleci;
        else if (_aktifArac == CizimAraci.Sec)
            Cursor = stil switch
            {
                ImlecStili.Kare => _kareImleci,
                ImlecStili.Ok => Cursors.Default,
                _ => _kareArtiImleci
            };
        else Cursor = stil == ImlecStili.KareVeArti ? _artiImleci : Cursors.Cross;
    }

    public void ImlecAyarlariDegisti() { _imlecImzasi = null; ImleciGuncelle(); }

    protected override void OnBackColorChanged(EventArgs e)
    {
        base.OnBackColorChanged(e);
        ImleciGuncelle();
    }

    /// <summary>
    /// The cross size is max(box + 4, min(127, box × multiplier)); for example, box 9 with
    /// multiplier 5 gives 45, and a multiplier of 0 counts as 1, giving 13.
    /// </summary>
    private void ImlecleriHazirla()
    {
        // İmleç rengi zeminin koyuluğuna göre seçilir; ayarlar değişmedikçe imleçler yeniden üretilmez.
        var koyu = CizimBaglami.KoyuMu(BackColor);
        var kare = SecimKutusuPiksel;
        var arti = Math.Max(kare + 4, Math.Min(127, kare * Math.Max(1, SecimAyari.ArtiCarpani)));
        var imza = $"{koyu}|{kare}|{arti}";
        if (imza == _imlecImzasi) return;
        _imlecImzasi = imza;
        var renk = koyu ? Color.White : Color.Black;
        _kareImleci = ImlecOlustur(kare, 0, renk);
        _kareArtiImleci = ImlecOlustur(kare, arti, renk);
        _artiImleci = ImlecOlustur(0, arti, renk);
    }

    /// <summary>
    /// The flag is set before the tool so the setter's cursor update already sees it. The extra
    /// call covers a tool that was already NoktaAl, since the setter returns early on no change.
    /// </summary>
    public void NoktaAlmayaBasla(bool nesneSecilecek)
    {
        _noktaAlNesneSecer = nesneSecilecek;
        AktifArac = CizimAraci.NoktaAl;
        ImleciGuncelle();
    }

    /// <summary>
    /// One object's undo record. Kopya holds the heavy copy: a cloned alignment, X/Y/Z coordinate
    /// lists for a surface, or profile view settings.
    /// </summary>
    internal class DurumKaydi
    {
        public CizimNesnesi Nesne = null!;
        public Tabaka? Tabaka;
        public Color? Renk;
        public double[]? Degerler;
        public string[]? Metinler;
        public object? Kopya;
    }

    /// <summary>
    /// Complete document state for BelgeDurumunuAl and BelgeDurumunuYukle, including the undo
    /// history and the view.
    /// </summary>
    public sealed class BelgeDurumu
    {
        internal Tabaka? AktifTabaka;
        internal double OfsetX;
        internal double OfsetY;
        internal List<DurumKaydi>? SonDurum;
        internal OlcuStili? AktifOlcuStili;
        public int NesneSayisi => Nesneler.Count;
        internal readonly List<CizimNesnesi> Nesneler = [];
        internal readonly List<Tabaka> Tabakalar = [];
        internal double Olcek = 1;
        internal readonly List<List<DurumKaydi>> GeriAl = [];
        internal readonly List<List<DurumKaydi>> Ilerle = [];
        internal readonly List<OlcuStili> OlcuStilleri = [];
        internal readonly List<YuzeyStili> YuzeyStilleri = [];
        internal readonly List<CizimStili> Stiller = [];
        internal readonly List<HacimHesabi> HacimHesaplari = [];
    }

    /// <summary>
    /// Opaque container for the history handed out by GecmisiAyir and accepted back by
    /// GecmisiGeriYukle.
    /// </summary>
    private sealed class AyrilmisGecmis
    {
        public List<List<DurumKaydi>> GeriAl = null!;
        public List<List<DurumKaydi>> Ilerle = null!;
        public List<DurumKaydi> SonDurum = null!;
    }

    /// <summary>
    /// A snap candidate. Tam stays null when only a float point is known, and the screen distance
    /// is then measured from Nokta.
    /// </summary>
    private struct YakalamaAdayi
    {
        public PointF Nokta;
        public YakalamaModu Tur;
        public double[]? Tam;

        public YakalamaAdayi(PointF nokta, YakalamaModu tur)
        {
            Nokta = nokta;
            Tur = tur;
            Tam = null;
        }
    }

    /// <summary>
    /// The stored numbers give each order mode a fixed value.
    /// </summary>
    public enum CizimSirasi
    {
        EnOne = 0,
        EnArkaya = 1,
        BirOne = 2,
        BirArkaya = 3,
    }
}
