/*
 * Turns a route into drawing objects: stationing ticks with station text, labels where segments
 * meet, and optional radius and length notes on curves and spirals. Sizes are set in paper
 * millimetres and turned into ground metres through the project scale, so ticks and text grow with
 * the scale. Parcalar is the single producer; its local helpers share the text height, side sign,
 * colour and station range it computes first. Minor ticks are drawn before major ones, and the
 * minor pass skips positions that fall on major multiples.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace XmlToValnetix.Cizim
{
    /// <summary>Güzergah etiketlerinin (kilometre çentikleri ve yazıları, geometri noktası etiketleri) stili.</summary>
    public class GuzergahEtiketStili : CizimStili
    {
        /// <summary>
        /// These constants serve both as property categories and as the tab keys in Sekmeler, so
        /// the two must stay equal.
        /// </summary>
        public const string KmK = "Kilometre", GeometriK = "Geometri Noktaları", YaziK = "Yazı";

        /// <summary>
        /// Zero or negative makes Cizgiler return at once for the major pass; the minor pass also
        /// uses this value to skip positions that fall on its multiples.
        /// </summary>
        [Category(KmK)]
        [DisplayName("Ana Aralık (m)")]
        [Description("Ana çentik ve kilometre yazısı aralığı (0: yok).")]
        public double AnaAralik { get; set; } = 100;

        [Category(KmK)]
        [DisplayName("Ara Aralık (m)")]
        [Description("Yazısız ara çentik aralığı (0: yok).")]
        public double AraAralik { get; set; } = 20;

        /// <summary>
        /// Also sets the geometry marker line, which is two thirds of this length on the ground.
        /// </summary>
        [Category(KmK)]
        [DisplayName("Ana Çentik Boyu (mm)")]
        [Description("Kağıt üzerindeki boy; arazideki boyu proje ölçeğiyle bulunur.")]
        public double AnaCentikMm { get; set; } = 3;

        [Category(KmK)]
        [DisplayName("Ara Çentik Boyu (mm)")]
        [Description("Kağıt üzerindeki boy; arazideki boyu proje ölçeğiyle bulunur.")]
        public double AraCentikMm { get; set; } = 1.5;

        /// <summary>
        /// Sag gives the side sign -1; every other value gives +1. Station text goes to the chosen
        /// side and geometry labels to the opposite one.
        /// </summary>
        [Category(KmK)]
        [DisplayName("Taraf")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        [Description("Kilometre yazılarının, gidiş yönüne göre güzergahın hangi yanına yazılacağı. Geometri noktası etiketleri öbür yana yazılır.")]
        public EtiketTarafi Taraf { get; set; }

        [Category(KmK)]
        [DisplayName("Kilometre Yazısı")]
        public bool KmYazisi { get; set; } = true;

        /// <summary>
        /// Clamped to 0..3 where it is used.
        /// </summary>
        [Category(KmK)]
        [DisplayName("Km Ondalık Basamağı")]
        public int KmOndalik { get; set; }

        [Category(GeometriK)]
        [DisplayName("Geometri Noktası Etiketleri")]
        [Description("Parça başı ve sonları: KB/KS (kurp), SB/SS (spiral), kilometreleriyle.")]
        public bool GeometriEtiketleri { get; set; } = true;

        /// <summary>
        /// Clamped to 0..4 where it is used.
        /// </summary>
        [Category(GeometriK)]
        [DisplayName("Km Ondalık Basamağı")]
        public int GeometriOndalik { get; set; } = 2;

        [Category(GeometriK)]
        [DisplayName("Yarıçap ve Boy")]
        [Description("Kurp ve spiral ortasında yarıçap (R) ve boy (L).")]
        public bool ParcaBilgisi { get; set; }

        /// <summary>
        /// Zero or negative falls back to 2 mm; at a project scale of 1000, 2 mm gives h = 2 * 1000
        /// / 1000 = 2 m.
        /// </summary>
        [Category(YaziK)]
        [DisplayName("Yazı Yüksekliği (mm)")]
        [Description("Kağıt üzerindeki yazı yüksekliği; arazideki boyu proje ölçeğiyle bulunur (1/1000'de 2 mm = 2 m).")]
        public double YaziYuksekligiMm { get; set; } = 2;

        /// <summary>
        /// When empty, each produced object gets a null OzelRenk.
        /// </summary>
        [Category(YaziK)]
        [DisplayName("Renk")]
        [Description("Boşsa etiket objesinin (tabakasının) rengi.")]
        public Color Renk { get; set; } = Color.Empty;

        /// <summary>Şablondan gelen, yerinde düzenlenmeyen stil; kopyası düzenlenir.</summary>
        [Browsable(false)]
        public bool Salt { get; set; }

        public override string TurAdi => "Güzergah Etiket Stili";
        public override IEnumerable<StilSekmesi> Sekmeler => new[]
        {
            new StilSekmesi(KmK, KmK, "Çentikler güzergaha diktir; yazılar ana çentiklerin ucuna, güzergaha dik yazılır. Boylar kağıt üzerindeki mm'dir, proje ölçeğiyle büyür/küçülür."),
            new StilSekmesi(GeometriK, GeometriK, "Etiketler güzergahın öbür yanına yazılır; ardışık parçaların ortak noktası tek etiket olur (ör. SS=KB)."),
            new StilSekmesi(YaziK, YaziK, "Yazı yüksekliği kağıt üzerindeki mm'dir; arazideki boyu proje ölçeğiyle bulunur.")
        };

        public override IEnumerable<CizimStili> HazirStiller()
        {
            return new CizimStili[]
            {
                CizimStili.Hazir<GuzergahEtiketStili>("Km 100 / 20", "100 m'de bir yazılı, 20 m'de bir çentik; geometri noktaları.", null),
                CizimStili.Hazir<GuzergahEtiketStili>("Km 1000 / 100", "1000 m'de bir yazılı, 100 m'de bir çentik; geometri noktaları.", s => { s.AnaAralik = 1000; s.AraAralik = 100; }),
                CizimStili.Hazir<GuzergahEtiketStili>("Km 50 / 10", "50 m'de bir yazılı, 10 m'de bir çentik; geometri noktaları, yarıçap ve boy.", s => { s.AnaAralik = 50; s.AraAralik = 10; s.ParcaBilgisi = true; }),
                CizimStili.Hazir<GuzergahEtiketStili>("Yalnızca Geometri Noktaları", "Kilometre çentiği yok; geometri noktaları, yarıçap ve boy.", s => { s.AnaAralik = s.AraAralik = 0; s.ParcaBilgisi = true; })
            };
        }

        /// <summary>Kağıt üzerindeki mm → arazideki metre (proje ölçeğiyle).</summary>
        public static double Arazide(double mm) => Math.Max(0, mm) * CizimAyarlari.ProjeOlcegi / 1000.0;

        /// <summary>
        /// RuntimeHelpers.GetHashCode ties the string to this instance rather than its values, so a
        /// copy with equal settings still differs. The scale uses round-trip "R" with the invariant
        /// culture, so the string does not depend on the locale.
        /// </summary>
        public string Imza(GuzergahNesnesi g) => g.GeometriImzasi() + "|" + Surum + "|" + RuntimeHelpers.GetHashCode(this) + "|" + CizimAyarlari.ProjeOlcegi.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>Etiket parçaları: çentik çizgileri, km yazıları, geometri noktası ve parça etiketleri.</summary>
        public List<CizimNesnesi> Parcalar(GuzergahNesnesi g)
        {
            // Infinite radii are shown as ∞; others use at most two decimals, e.g. 250.456 gives
            // "250.46".
            string S(double dn) => double.IsInfinity(dn) ? "∞" : dn.ToString("0.##", CultureInfo.InvariantCulture);
            // Straights get null from Bas and Son, so a joint between two straights yields no
            // label.
            string Bas(GuzergahParcasi d) => d.Tip == GuzergahParcaTipi.Kurp ? "KB" : d.Tip == GuzergahParcaTipi.Spiral ? "SB" : null;
            string Son(GuzergahParcasi d) => d.Tip == GuzergahParcaTipi.Kurp ? "KS" : d.Tip == GuzergahParcaTipi.Spiral ? "SS" : null;
            var sonuc = new List<CizimNesnesi>();
            var parcalar = g.Parcalar;
            // With no segments, nothing is drawn, not even ticks.
            if (parcalar.Count == 0) return sonuc;
            double h = Arazide(YaziYuksekligiMm > 0 ? YaziYuksekligiMm : 2); // arazi metresi = çizim birimi
            // Sign applied to the left normal: +1 puts labels on the left of travel, -1 on the
            // right.
            double yan = Taraf == EtiketTarafi.Sag ? -1.0 : 1.0;
            Color? renk = Renk.IsEmpty ? (Color?)null : Renk;
            double bas = g.BaslangicKm, son = g.BitisKm;

            // Çentik ve işaret çizgileri.
            void Cizgi(double x1, double y1, double x2, double y2) => sonuc.Add(new CizgiNesnesi { BaslangicX = x1, BaslangicY = y1, BitisX = x2, BitisY = y2, OzelRenk = renk });

            // Dönüş: yazı yönünün açısı (derece); ters okunacaksa 180° çevrilir.
            double Donus(double ux, double uy, out bool ters)
            {
                // Example: direction (-1, 0) gives 180°, which is flipped to 0° so the text stays
                // readable; Yazi then right-aligns it, so the text still runs away from the route.
                double a = Math.Atan2(uy, ux) * 180.0 / Math.PI; // [-180,180]
                if (a < 0) a += 360;
                // The tiny tolerance flips 270° but leaves exactly 90° unflipped, even with
                // rounding error.
                ters = a > 90.000000001 && a <= 270.000000001;
                return ters ? a - 180 : a;
            }
            bool KonumYon(double km, out double x, out double y, out double tx, out double ty, out double nx, out double ny)
            {
                // The out values must be set before the early false return.
                x = y = tx = ty = nx = ny = 0;
                // t is the tangent angle in radians. A failed lookup makes each caller skip that
                // item.
                if (!g.KonumAl(km, out x, out y, out double t)) return false;
                tx = Math.Cos(t); ty = Math.Sin(t);
                // (-ty, tx) is the left perpendicular of the tangent; multiplying by yan moves it
                // to the chosen side.
                nx = -ty * yan; ny = tx * yan; // etiketin tarafı
                return true;
            }
            // The anchor is pushed bosluk along (ux, uy). The text is rotated along that direction
            // and aligned on the side facing the route.
            void Yazi(string metin, double x, double y, double ux, double uy, double bosluk) // tutuş noktasından bosluk kadar öteye
            {
                double d = Donus(ux, uy, out bool terssenris);
                sonuc.Add(new YaziNesnesi
                {
                    Metin = metin, KonumX = x + ux * bosluk, KonumY = y + uy * bosluk,
                    Yukseklik = h, Donus = d, HizaYatay = terssenris ? YatayHizalama.Sag : YatayHizalama.Sol, HizaDikey = DikeyHizalama.Orta,
                    OzelRenk = renk
                });
            }

            // Km çentikleri ve yazıları.
            void Cizgiler(double aralik, double boyMm, bool yazili)
            {
                // Skips the whole pass when it would make more than 20000 ticks, e.g. a 100000 m
                // route at a 1 m interval.
                if (aralik <= 0 || (son - bas) / aralik > 20000) return;
                double boy = Arazide(boyMm);
                // km counts interval multiples, not kilometres. Example: bas = 1234 and aralik =
                // 100 gives ceil(12.34) = 13, so the first tick is at 1300. The 1e-9 tolerances
                // keep exact start and end multiples.
                for (double km = Math.Ceiling(bas / aralik - 1e-9); km * aralik <= son + 1e-9; km++)
                {
                    double k = km * aralik;
                    // With AraAralik = 20 and AnaAralik = 100, the minor pass skips 100 and 200
                    // but draws 120, so major ticks are not drawn twice.
                    if (!yazili && AnaAralik > 0 && Math.Abs(k / AnaAralik - Math.Round(k / AnaAralik)) < 1e-6) continue;
                    if (!KonumYon(k, out double x, out double y, out _, out _, out double nx, out double ny)) continue;
                    // The tick runs from half its length on the far side to its full length on the
                    // label side; the text anchors at the outer tip.
                    double u = x + nx * boy, v = y + ny * boy;
                    if (boy > 0) Cizgi(x - nx * boy * .5, y - ny * boy * .5, u, v);
                    // Text is still placed when the tick length is zero.
                    if (yazili && KmYazisi) Yazi(GuzergahNesnesi.KmMetni(k, Math.Max(0, Math.Min(3, KmOndalik))), u, v, nx, ny, h * .4);
                }
            }
            Cizgiler(AraAralik, AraCentikMm, false);
            Cizgiler(AnaAralik, AnaCentikMm, true);

            // Geometri noktaları: parçaların birleştiği her yerde, ardışık parçalarda tek etiket.
            if (GeometriEtiketleri)
            {
                double boy = Arazide(AnaCentikMm) * 2 / 3; // işaret çizgisi ana çentiğin üçte ikisi
                double sonArazi = double.NegativeInfinity; // son etiketin kilometresi; çok yakın etiketler atlanır
                // i runs to Count inclusive: index i is the joint before segment i, and i == Count
                // is the end of the last segment.
                for (int i = 0; i <= parcalar.Count; i++)
                {
                    // Joins the previous segment's end label and this segment's start label, e.g.
                    // a spiral followed by a curve gives "SS=KB".
                    var et = new[] { i > 0 ? Son(parcalar[i - 1]) : null, i < parcalar.Count ? Bas(parcalar[i]) : null }.Where(s => s != null).ToList();
                    if (et.Count == 0) continue;
                    // The joint's station comes from the next segment's start, or from the last
                    // segment's end at the route end.
                    double km = i < parcalar.Count ? parcalar[i].BaslangicKm : parcalar[i - 1].BitisKm;
                    // Joints closer than 1.2h to the last placed label are dropped, e.g. 2.4 m
                    // when h = 2. The station is looked up only when that check passes.
                    if (km - sonArazi < h * 1.2 || !KonumYon(km, out double x, out double y, out _, out _, out double nx, out double ny)) continue;
                    // Updated only after a label is actually placed.
                    sonArazi = km;
                    // İşaret: noktadan öbür yana giden çizgi.
                    double sx = x - nx * boy, sy = y - ny * boy;
                    if (boy > 0)
                    {
                        Cizgi(x, y, sx, sy);
                    }
                    // Etiket: KB, KS, SB, SS (bağlantıda SS=KB gibi) ve kilometresi.
                    Yazi(string.Join("=", et) + "  " + GuzergahNesnesi.KmMetni(km, Math.Max(0, Math.Min(4, GeometriOndalik))),
                        sx, sy, -nx, -ny, h * .3);
                }
            }
            // Parça bilgisi: kurp ortasında yarıçap ve boy, spiralde spiral boyu ve yarıçap geçişi.
            if (ParcaBilgisi)
            {
                // Straights are skipped. Curves show radius and length; spirals show length and
                // the start→end radius.
                foreach (var d in parcalar)
                {
                    if (d.Tip == GuzergahParcaTipi.Dogru) continue;
                    string metin = d.Tip == GuzergahParcaTipi.Kurp ? "R=" + S(d.YaricapBaslangic) + "  L=" + S(d.Uzunluk)
                        : "Spiral L=" + S(d.Uzunluk) + "  R=" + S(d.YaricapBaslangic) + "→" + S(d.YaricapBitis);
                    // Rough fit test: each character counts as 0.6h wide. "R=500  L=120" (12
                    // characters, h = 2) needs 14.4 m and is drawn only on a segment longer than
                    // 18 m.
                    if (metin.Length * h * .6 > d.Uzunluk * .8) continue; // parçaya sığmıyor, yazma
                    // Placed at the middle station, offset h toward the geometry-label side,
                    // centred and turned along the tangent.
                    if (!KonumYon((d.BaslangicKm + d.BitisKm) / 2, out double x, out double y, out double tx, out double ty, out double nx, out double ny)) continue;
                    sonuc.Add(new YaziNesnesi { Metin = metin, KonumX = x - nx * h, KonumY = y - ny * h, Yukseklik = h,
                        Donus = Donus(tx, ty, out _), HizaYatay = YatayHizalama.Orta, HizaDikey = DikeyHizalama.Orta, OzelRenk = renk });
                }
            }
            return sonuc;
        }
    }

    /// <summary>Tasarım kriterleri tablosunun bir satırı (hıza göre sınırlar).</summary>
    public class TasarimKriteriSatiri
    {
        [DisplayName("Hız (km/sa)")]
        public double Hiz { get; set; }

        [DisplayName("En Küçük Yarıçap (m)")]
        public double EnKucukYaricap { get; set; }

        [DisplayName("En Küçük Spiral Boyu (m)")]
        [Description("0: denetlenmez.")]
        public double EnKucukSpiral { get; set; }

        [DisplayName("En Küçük Doğru Boyu (m)")]
        [Description("İki kurp arasındaki doğrunun en küçük boyu (0: denetlenmez).")]
        public double EnKucukDogru { get; set; }

        [DisplayName("En Büyük Dever")]
        [Description("Setin dever birimiyle (0: denetlenmez).")]
        public double EnBuyukDever { get; set; }

        [DisplayName("Spiral Gereken Yarıçap (m)")]
        [Description("Bu yarıçaptan küçük kurplar doğruya spiralsiz bağlanamaz (0: denetlenmez).")]
        public double SpiralsizYaricap { get; set; }

        [DisplayName("Dever Eksikliği (mm)")]
        [Description("Demiryolu: izin verilen dever eksikliği, 11,8·V²/R − dever (0: tanımsız).")]
        public double DeverEksikligi { get; set; }

        [DisplayName("Dever Fazlalığı (mm)")]
        [Description("Demiryolu: en düşük hızda izin verilen dever fazlalığı (0: tanımsız).")]
        public double DeverFazlaligi { get; set; }

        [DisplayName("En Büyük Rampa Eğimi (mm/m)")]
        [Description("Demiryolu: dever rampasının boyuna eğimi; 1:400 = 2,5 mm/m (0: denetlenmez).")]
        public double EnBuyukRampaEgimi { get; set; }

        [DisplayName("En Büyük Dever Değişim Hızı (mm/sn)")]
        [Description("Demiryolu: rampa eğimi × V / 3,6 (0: denetlenmez).")]
        public double EnBuyukDeverDegisimi { get; set; }

        [DisplayName("Yanal Sürtünme Katsayısı f")]
        [Description("Karayolu: en küçük yarıçap R = V² / (127 (e + f)) (0: tanımsız).")]
        public double YanSurtunmeKatsayisi { get; set; }

        [DisplayName("En Büyük Göreli Kenar Eğimi (%)")]
        [Description("Karayolu: dever rampasında dönen kenarın eksene göre boyuna eğimi Δ; rampa boyu L = w·n·e·b / Δ (0: denetlenmez).")]
        public double EnBuyukGoreliEgim { get; set; }

        /// <summary>
        /// Every property is a double, so the memberwise copy is fully independent.
        /// </summary>
        public TasarimKriteriSatiri Kopyala() => (TasarimKriteriSatiri)MemberwiseClone();
        /// <summary>
        /// Shows speed and minimum radius with no decimals, e.g. "80 km/sa: R≥400".
        /// </summary>
        public override string ToString() => Hiz.ToString("0", CultureInfo.InvariantCulture) + " km/sa: R≥" + EnKucukYaricap.ToString("0", CultureInfo.InvariantCulture);
    }
}
