/*
 * Models a dimension annotation (linear, aligned, radius, diameter or angular) from four stored
 * world points, a kind, an angle for linear dimensions, a text template and a style reference. All
 * visible geometry is rebuilt on demand. GeometriOlustur scales sizes through the effective style
 * and turns these values into a Geometri of line segments, arrow records and one text placement.
 * Ciz, IsabetEttiMi and Parcala each call it afresh, so drawing, hit-testing and exploding work
 * from the same shapes. Olcu derives the measured number from the same points, and DegerMetni and
 * YaziMetni format it through the style, falling back to the shared default style when none is
 * set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Ölçü nesnesi. Doğrusal, hizalı, yarıçap, çap ve açısal ölçü türlerini destekler.
    ///
    /// Geometri dört noktadan (A, B, C, D) türetilir; yalnızca bu noktalar, ölçü türü,
    /// doğrultu ve yazı saklanır, çizgiler, oklar ve yazı konumu her seferinde yeniden kurulur.
    ///
    /// Ölçü stili (OlcuStili) ondalık/ayraç/ek, oklar, boyutlar ve yazı konumunu belirler.
    /// </summary>
    public class OlcuNesnesi : CizimNesnesi, IOlcuStilli
    {
        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip { get { return "Ölçü"; } }

        /// <summary>
        /// Selects the branch taken in Olcu, DegerMetni and GeometriOlustur; it is read-only only
        /// in the property grid, so code can still assign it.
        /// </summary>
        [DisplayName("Ölçü Türü"), ReadOnly(true)]
        public OlcuTuru Tur { get; set; }

        // dört seçilebilir nokta (dünya koordinatlarında)
        [Browsable(false)] public double AX { get; set; }
        /// <summary>
        /// For linear and aligned kinds, A and B are the measured points and C fixes where the
        /// dimension line runs. For radius and diameter, A is the centre and B a point on the
        /// circle. For angular, A is the vertex, B and C lie on the two arms, and D picks the slice
        /// and sets the arc radius.
        /// </summary>
        [Browsable(false)] public double AY { get; set; }
        [Browsable(false)] public double BX { get; set; }
        [Browsable(false)] public double BY { get; set; }
        [Browsable(false)] public double CX { get; set; }
        [Browsable(false)] public double CY { get; set; }
        [Browsable(false)] public double DX { get; set; }
        [Browsable(false)] public double DY { get; set; }

        /// <summary>Doğrusal ölçüde ölçü çizgisinin doğrultusu (derece): 0 = yatay, 90 = düşey.</summary>
        [DisplayName("Ölçü Doğrultusu (derece)"),
         Description("Yalnızca doğrusal ölçüde: 0 yatay, 90 düşey.")]
        public double Aci { get; set; }

        /// <summary>
        /// Recomputed on every read from the current points and style, so it is never stale.
        /// </summary>
        [DisplayName("Ölçülen Değer"), ReadOnly(true)]
        public string OlculenMetin { get { return DegerMetni(); } }

        [Browsable(false)]
        public OlcuStili Stil { get; set; }

        /// <summary>Özellikler tablosundaki stil adı kutusu; seçilen ad, geçerli stilin
        /// Liste'sinde aranır ve bulunursa o stil atanır.</summary>
        [DisplayName("Ölçü Stili"), TypeConverter(typeof(OlcuStiliAdiConverter))]
        public string StilAdi
        {
            // Reports an empty name rather than null when no style is attached.
            get { return Stil?.Ad ?? ""; }
            set
            {
                // The search covers only the list hanging off the current style. With no style, no
                // list or an unknown name, nothing is assigned and Stil keeps its old value.
                var bulunan = Stil?.Liste?.Find(s => s.Ad == value);
                if (bulunan != null) Stil = bulunan;
            }
        }

        /// <summary>
        /// Every geometry and text path goes through this, so a null Stil means the shared static
        /// default style, whose edits would affect all such dimensions.
        /// </summary>
        private OlcuStili GecerliStil { get { return Stil ?? OlcuStili.Varsayilan; } }

        /// <summary>Ölçü türüne göre ölçülen değer (uzunluk; açısalda radyan).</summary>
        [Browsable(false)]
        public double Olcu
        {
            get
            {
                switch (Tur)
                {
                    case OlcuTuru.Dogrusal:
                        double r = Aci * Math.PI / 180.0;
                        // Projects A→B onto the chosen direction. For example, with A(0,0),
                        // B(3,4): Aci 0 gives 3, and Aci 90 gives 4.
                        return Math.Abs((BX - AX) * Math.Cos(r) + (BY - AY) * Math.Sin(r));
                    case OlcuTuru.Hizali:
                    case OlcuTuru.Yaricap:
                        // Aligned and radius both measure the straight A–B distance, e.g. A(0,0),
                        // B(3,4) gives 5; diameter doubles it to 10.
                        return Uzaklik(AX, AY, BX, BY);
                    case OlcuTuru.Cap:
                        return 2.0 * Uzaklik(AX, AY, BX, BY);
                    // Only the angular kind reaches here; the result is the slice sweep in
                    // radians, not a length.
                    default:
                        double bas, tar, yar;
                        AciDilimi(out bas, out tar, out yar);
                        return tar;
                }
            }
        }

        public string DegerMetni()
        {
            var st = GecerliStil;
            switch (Tur)
            {
                // The angle text uses the style's angle unit and precision, while radius and
                // diameter get an R or Ø prefix before the length text.
                case OlcuTuru.Acisal: return st.AciMetni(Olcu);
                case OlcuTuru.Yaricap: return "R" + st.UzunlukMetni(Olcu);
                case OlcuTuru.Cap: return "Ø" + st.UzunlukMetni(Olcu);
                default: return st.UzunlukMetni(Olcu);
            }
        }

        /// <summary>Gerçek metin yazısı: "<>" ölçülen değerin yerini tutar, boşsa ölçülen
        /// değerin kendisi.</summary>
        public string YaziMetni()
        {
            // For example, Metin "L = <> m" with measured text "10.00" gives "L = 10.00 m". Every
            // "<>" is replaced, and a template without "<>" is shown verbatim, ignoring the
            // measurement.
            if (string.IsNullOrEmpty(Metin)) return DegerMetni();
            return Metin.Contains("<>") ? Metin.Replace("<>", DegerMetni()) : Metin;
        }

        /// <summary>Kopya; stil referansı ortak tutulur.</summary>
        public OlcuNesnesi Kopyala()
        {
            // Sharing the Stil reference means later edits to that style change both the original
            // and the copy.
            return new OlcuNesnesi
            {
                Tur = Tur, AX = AX, AY = AY, BX = BX, BY = BY, CX = CX, CY = CY,
                DX = DX, DY = DY, Aci = Aci, Metin = Metin, Stil = Stil,
            };
        }

        /// <summary>
        /// Plain output of GeometriOlustur in world units; it holds no link back to the dimension,
        /// so it reflects the state at the moment it was built.
        /// </summary>
        public sealed class Geometri
        {
            // çizgi = [baslangicX, baslangicY, bitisX, bitisY]
            public readonly List<double[]> Cizgiler = new List<double[]>();
            // ok = [ucX, ucY, yonX, yonY]
            public readonly List<double[]> Oklar = new List<double[]>();
            /// <summary>
            /// YaziAci is in degrees and has already passed through OkunurAci; YaziYukseklik is the
            /// style text height after Boy scaling.
            /// </summary>
            public double YaziX, YaziY, YaziAci, YaziYukseklik;
            public string Yazi;
            /// <summary>
            /// Branches that never set the vertical alignment leave this bottom alignment, so the
            /// text sits on the side its anchor offset points to.
            /// </summary>
            public DikeyHizalama YaziDikey = DikeyHizalama.Alt;
        }

        public OlcuNesnesi()
        {
            // Starting empty makes YaziMetni show just the measured value.
            Metin = "";
        }

        /// <summary>Ölçü yazı metni: boşsa ölçülen değer yazılır. "&lt;&gt;" ölçülen değerin
        /// yerine geçer (ör. "L = <> m").</summary>
        [DisplayName("Yazı"), Description("Boşsa ölçülen değer yazılır. <> ölçülen değerin yerine geçer (ör. \"L = <> m\").")]
        public string Metin { get; set; }

        private static double Uzaklik(double ax, double ay, double bx, double by)
        {
            return Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
        }

        private static double Mod2Pi(double a)
        {
            // The C# remainder keeps the dividend's sign, so negatives are shifted up into [0,
            // 2π); for example, −π/2 becomes 3π/2.
            a %= 2.0 * Math.PI;
            return a < 0 ? a + 2.0 * Math.PI : a;
        }

        /// <summary>Açısal ölçüde ölçülen dilim: başlangıç açısı, tarama açısı (radyan) ve
        /// D noktasının merkeze uzaklığı. D, A-B'den A-C'ye saat yönü tersindeki dilimin
        /// içindeyse o dilim, değilse tamamlayıcı dilim seçilir.</summary>
        private void AciDilimi(out double baslangic, out double tarama, out double yaricap)
        {
            double ab = Math.Atan2(BY - AY, BX - AX);
            double ac = Math.Atan2(CY - AY, CX - AX);

            // This is the counter-clockwise sweep from arm AB to arm AC. Example: A at the origin,
            // B(1,0), C(0,1) gives π/2. D(1,1) lies at π/4 ≤ π/2, so the slice starts at 0 with
            // sweep π/2. D(−1,−1) lies at 5π/4, so the slice starts at π/2 with sweep 3π/2.
            double dilim = Mod2Pi(ac - ab);
            if (Mod2Pi(Math.Atan2(DY - AY, DX - AX) - ab) <= dilim)
            {
                baslangic = ab;
                tarama = dilim;
            }
            else
            {
                baslangic = ac;
                tarama = 2.0 * Math.PI - dilim;
            }
            // The arc is drawn through D, so moving D changes both the chosen slice and the arc
            // radius.
            yaricap = Uzaklik(AX, AY, DX, DY);
        }

        /// <summary>Açısal ölçü diliminin A-B doğrultusundan başlayıp başlamadığı.</summary>
        public bool AciB_denBasliyor()
        {
            double ab = Math.Atan2(BY - AY, BX - AX);
            double ac = Math.Atan2(CY - AY, CX - AX);
            // Repeats the test in AciDilimi. True means the slice starts on the AB edge, which
            // lets the caller match each slice edge with the distance of its own measured point.
            return Mod2Pi(Math.Atan2(DY - AY, DX - AX) - ab) <= Mod2Pi(ac - ab);
        }

        /// <summary>Ölçü metni ters okunmasın diye: açı 0-360 aralığına indirilir, 90 ile 270
        /// derece arasındakiler 180 derece çevrilir, sonuç -90..90 aralığında döner.</summary>
        private static double OkunurAci(double derece)
        {
            // Examples: 100 → −80, 270 → 90, 300 → −60, −45 → 315 → −45, 90 stays 90. Results fall
            // in (−90, 90].
            derece %= 360.0;
            if (derece < 0) derece += 360.0;
            if (derece > 90 && derece <= 270) derece -= 180;
            if (derece > 270) derece -= 360;
            return derece;
        }

        public Geometri GeometriOlustur()
        {
            var g = new Geometri();
            var st = GecerliStil;
            // Style sizes are paper sizes; Boy converts them to world units by multiplying by the
            // global scale.
            double okBoyu = st.Boy(st.OkBoyu);
            double bosluk = st.Boy(st.YaziBoslugu);
            double exo = st.Boy(st.UzatmaAraligi);
            double exe = st.Boy(st.UzatmaTasmasi);
            // Only the oblique-stroke arrow lets the dimension line run past the extension lines;
            // other arrow types use zero overrun.
            double tasma = st.OkTipi == OlcuOkTipi.EgikCizgi ? st.Boy(st.OlcuCizgisiTasmasi) : 0.0;
            g.YaziYukseklik = st.Boy(st.YaziYuksekligi);
            g.Yazi = YaziMetni();
            // yazı genişliği tahmini: karakter sayısı × yazı yüksekliği × 0.62
            double yaziGenislik = g.Yazi.Length * g.YaziYukseklik * 0.62;

            switch (Tur)
            {
                case OlcuTuru.Dogrusal:
                case OlcuTuru.Hizali:
                {
                    double ux, uy;
                    if (Tur == OlcuTuru.Dogrusal)
                    {
                        double rad = Aci * Math.PI / 180.0;
                        // A linear dimension uses the fixed style angle as its direction.
                        ux = Math.Cos(rad); uy = Math.Sin(rad);
                    }
                    else
                    {
                        double len = Uzaklik(AX, AY, BX, BY);
                        // An aligned dimension follows A→B; when A and B coincide, the direction
                        // falls back to the x axis so the division stays defined.
                        ux = len > 1e-12 ? (BX - AX) / len : 1;
                        uy = len > 1e-12 ? (BY - AY) / len : 0;
                    }
                    // The normal is the direction rotated 90° counter-clockwise. Extension lines
                    // run along it.
                    double nx = -uy, ny = ux;

                    // p1 and p2 are the signed offsets of C from lines through A and B along the
                    // direction. Shifting A and B by them puts both feet on the line through C.
                    // Example: Aci 0, A(0,0), B(10,5), C(3,8) gives p1 = 8 and p2 = 3, so the feet
                    // are (0,8) and (10,8).
                    double p1 = (CX - AX) * nx + (CY - AY) * ny;
                    double p2 = (CX - BX) * nx + (CY - BY) * ny;
                    double ax1 = AX + nx * p1, ay1 = AY + ny * p1;
                    double ax2 = BX + nx * p2, ay2 = BY + ny * p2;

                    UzatmaCizgisi(g, AX, AY, ax1, ay1, exo, exe);
                    UzatmaCizgisi(g, BX, BY, ax2, ay2, exo, exe);
                    // The distance between the feet equals Olcu for both kinds: the full A–B
                    // length when aligned, or its projection when linear.
                    double olculen = Uzaklik(ax1, ay1, ax2, ay2);
                    // With coincident feet the unit vector falls back to the measuring direction,
                    // so the arrows still get a heading.
                    double vx = olculen > 1e-12 ? (ax2 - ax1) / olculen : ux;
                    double vy = olculen > 1e-12 ? (ay2 - ay1) / olculen : uy;

                    // Example: an arrow length of 2.5 gives a threshold of 5.5, so a 4-unit
                    // dimension puts the arrows outside. Slash and no-arrow styles never switch.
                    bool icteOk = st.OkTipi != OlcuOkTipi.EgikCizgi
                        && st.OkTipi != OlcuOkTipi.Yok && olculen < 2.2 * okBoyu;
                    // icteOk: iki ok ölçü çizgisinin arasına sığmıyor; bu durumda oklar
                    // dışarı çevrilir ve ölçü çizgisi okların arkasına kadar uzatılır

                    double mx = (ax1 + ax2) / 2.0, my = (ay1 + ay2) / 2.0;
                    double rawAci = Math.Atan2(vy, vx) * 180.0 / Math.PI;
                    // The text follows the dimension line but is flipped to read left to right;
                    // (tnx, tny) is the normal of that flipped angle, pointing to the text's upper
                    // side.
                    double taramaAci = OkunurAci(rawAci);
                    double tnx = -Math.Sin(taramaAci * Math.PI / 180.0);
                    double tny = Math.Cos(taramaAci * Math.PI / 180.0);

                    // The text is centred only when it fits. Example: "10.00" at height 2.5 is
                    // estimated at 5 × 2.5 × 0.62 = 7.75 wide; with a gap of 0.625, the line must
                    // exceed 9.0. The half gap is then 4.5 on each side of the midpoint.
                    if (st.YaziKonumu == OlcuYaziKonumu.Ortada && !icteOk && olculen > yaziGenislik + 2.0 * bosluk)
                    {
                        // ölçü çizgisi ortadan ikiye bölünür; aradaki boşluk =
                        // yazı genişliği + 2 × yazı boşluğu
                        double boslukYari = yaziGenislik / 2.0 + bosluk;
                        g.Cizgiler.Add(new[] { ax1 - vx * tasma, ay1 - vy * tasma, mx - vx * boslukYari, my - vy * boslukYari });
                        g.Cizgiler.Add(new[] { mx + vx * boslukYari, my + vy * boslukYari, ax2 + vx * tasma, ay2 + vy * tasma });
                        g.YaziX = mx;
                        g.YaziY = my;
                        g.YaziDikey = DikeyHizalama.Orta;
                    }
                    else
                    {
                        // Otherwise the line stays whole and the text is lifted off its midpoint
                        // by one gap along the readable normal.
                        g.Cizgiler.Add(new[] { ax1 - vx * tasma, ay1 - vy * tasma, ax2 + vx * tasma, ay2 + vy * tasma });
                        g.YaziX = mx + tnx * bosluk;
                        g.YaziY = my + tny * bosluk;
                    }
                    g.YaziAci = taramaAci;

                    if (icteOk)
                    {
                        // For outside arrows, a tail of two arrow lengths is added past each foot,
                        // and the arrows point inward, so their bodies lie on those tails.
                        g.Cizgiler.Add(new[] { ax1, ay1, ax1 - vx * okBoyu * 2.0, ay1 - vy * okBoyu * 2.0 });
                        g.Cizgiler.Add(new[] { ax2, ay2, ax2 + vx * okBoyu * 2.0, ay2 + vy * okBoyu * 2.0 });
                        g.Oklar.Add(new[] { ax1, ay1, vx, vy });
                        g.Oklar.Add(new[] { ax2, ay2, -vx, -vy });
                    }
                    else
                    {
                        // Each arrow tip is at a foot and points away from the midpoint, so its
                        // body lies inside the dimension line.
                        g.Oklar.Add(new[] { ax1, ay1, -vx, -vy });
                        g.Oklar.Add(new[] { ax2, ay2, vx, vy });
                    }
                    break;
                }
                case OlcuTuru.Acisal:
                {
                    double bas, tar, yar;
                    AciDilimi(out bas, out tar, out yar);
                    // If D is on the vertex, no arc, extension lines, arrows or text position are
                    // produced.
                    if (yar >= 1e-9)
                    {
                        // yay en çok 3 derecelik, en az 8 parçaya bölünür
                        int parcalar = Math.Max(8, (int)Math.Ceiling(tar * 180.0 / Math.PI / 3.0));
                        double e1x = AX + yar * Math.Cos(bas), e1y = AY + yar * Math.Sin(bas);
                        // Example: a 90° sweep gives ceil(30) = 30 segments, while a 10° sweep
                        // gives 4, which is raised to 8.
                        for (int i = 1; i <= parcalar; i++)
                        {
                            double t2 = bas + tar * i / parcalar;
                            double e2x = AX + yar * Math.Cos(t2), e2y = AY + yar * Math.Sin(t2);
                            g.Cizgiler.Add(new[] { e1x, e1y, e2x, e2y });
                            e1x = e2x; e1y = e2y;
                        }

                        // dilimin iki kenarında, ölçülen noktanın ötesinden yaya kadar
                        // uzatma çizgisi; yay noktanın içinde kalıyorsa çizilmez
                        double son = bas + tar;
                        // Each slice edge is paired with the distance from the vertex to the
                        // measured point on that edge, B or C, depending on which arm the slice
                        // starts from.
                        bool aBasta = AciB_denBasliyor();
                        double uzaklikAB = Uzaklik(AX, AY, BX, BY);
                        double uzaklikAC = Uzaklik(AX, AY, CX, CY);
                        foreach (double[] ic in new[] { new[] { bas, aBasta ? uzaklikAB : uzaklikAC },
                                                        new[] { son, aBasta ? uzaklikAC : uzaklikAB } })
                        {
                            double aci = ic[0], uz = ic[1];
                            // Example: with the arm point at 10, exo 0.625 and the arc at 12, the
                            // line runs from 10.625 to 12 + exe; an arc at 10.5 gets no line.
                            if (yar > uz + exo)
                                g.Cizgiler.Add(new[] { AX + (uz + exo) * Math.Cos(aci), AY + (uz + exo) * Math.Sin(aci),
                                                       AX + (yar + exe) * Math.Cos(aci), AY + (yar + exe) * Math.Sin(aci) });
                        }

                        // oklar yayın iki ucunda, yaya teğet doğrultuda
                        g.Oklar.Add(new[] { AX + yar * Math.Cos(bas), AY + yar * Math.Sin(bas), Math.Sin(bas), -Math.Cos(bas) });
                        // The start arrow points clockwise and the end arrow counter-clockwise, so
                        // each tip is on an arc end with its body back along the arc.
                        g.Oklar.Add(new[] { AX + yar * Math.Cos(son), AY + yar * Math.Sin(son), -Math.Sin(son), Math.Cos(son) });

                        double taranma = bas + tar / 2.0;
                        // The text is set tangent to the arc at the middle of the slice, flipped
                        // for readability, and placed one gap outside the arc radius.
                        g.YaziAci = OkunurAci(taranma * 180.0 / Math.PI - 90.0);
                        // This compares the outward radial direction with the text's upward
                        // normal. Example: at mid angle 90°, text angle 0 gives cos 0 = 1, so the
                        // text is bottom-aligned above the arc. At 270°, text angle 0 gives cos
                        // 180° = −1, so it is top-aligned below the arc.
                        double tnx = Math.Cos(taranma - (g.YaziAci + 90.0) * Math.PI / 180.0);
                        g.YaziX = AX + (yar + bosluk) * Math.Cos(taranma);
                        g.YaziY = AY + (yar + bosluk) * Math.Sin(taranma);
                        g.YaziDikey = tnx > 0 ? DikeyHizalama.Alt : DikeyHizalama.Ust;
                    }
                    break;
                }
                case OlcuTuru.Yaricap:
                case OlcuTuru.Cap:
                {
                    double r = Uzaklik(AX, AY, BX, BY);
                    // A zero radius gives no direction, so nothing is built for this kind.
                    if (r >= 1e-9)
                    {
                        double ux = (BX - AX) / r, uy = (BY - AY) / r;
                        double rawAci = Math.Atan2(uy, ux) * 180.0 / Math.PI;
                        double taramaAci = OkunurAci(rawAci);
                        double nx = -Math.Sin(taramaAci * Math.PI / 180.0);
                        double ny = Math.Cos(taramaAci * Math.PI / 180.0);
                        g.YaziAci = taramaAci;

                        if (Tur == OlcuTuru.Yaricap)
                        {
                            // ölçü çizgisi merkezden başlar ve B noktasından yazı genişliği
                            // + 2 × yazı boşluğu kadar dışarı uzar; yazı bu uzantının üstüne konur
                            double dim = yaziGenislik + 2.0 * bosluk;
                            g.Cizgiler.Add(new[] { AX, AY, BX + ux * dim, BY + uy * dim });
                            // The arrow tip is at B, pointing away from the centre, with its body
                            // inside the circle.
                            g.Oklar.Add(new[] { BX, BY, ux, uy });
                            // The text centre sits half a text width plus one gap past B along the
                            // leader, lifted one gap along the readable normal.
                            g.YaziX = BX + ux * (bosluk + yaziGenislik / 2.0) + nx * bosluk;
                            g.YaziY = BY + uy * (bosluk + yaziGenislik / 2.0) + ny * bosluk;
                        }
                        else
                        {
                            // Reflecting B through centre A gives the opposite end of the
                            // diameter, which gets its own outward arrow.
                            double karsiX = 2.0 * AX - BX, karsiY = 2.0 * AY - BY;
                            g.Cizgiler.Add(new[] { karsiX, karsiY, BX, BY });
                            g.Oklar.Add(new[] { BX, BY, ux, uy });
                            g.Oklar.Add(new[] { karsiX, karsiY, -ux, -uy });
                            // The diameter text sits over the centre, lifted one gap to one side
                            // of the line.
                            g.YaziX = AX + nx * bosluk;
                            g.YaziY = AY + ny * bosluk;
                        }
                    }
                    break;
                }
            }
            return g;
        }

        private static void UzatmaCizgisi(Geometri g, double px, double py, double ax, double ay, double exo, double exe)
        {
            double len = Uzaklik(px, py, ax, ay);
            // A zero-length extension (the point already on the dimension line) has no direction
            // and is skipped.
            if (len < 1e-12) return;
            double ux = (ax - px) / len, uy = (ay - py) / len;
            // An extension no longer than the offset gap would start past the foot, so it is
            // skipped as well.
            if (len <= exo) return;
            g.Cizgiler.Add(new[] {
                px + ux * exo, py + uy * exo, ax + ux * exe, ay + uy * exe });
        }

        /// <summary>o = [ucX, ucY, yonX, yonY]; ok tipinin köşe noktalarını döndürür. Üçgen
        /// oklarda ilk nokta ok ucudur.</summary>
        private static List<double[]> OkCokgeni(double[] o, double boy, OlcuOkTipi tip)
        {
            // The ok record is [tip x, tip y, direction x, direction y]; v is the direction turned
            // 90°, used for the arrow's width.
            double px = o[0], py = o[1], ux = o[2], uy = o[3];
            double vx = -uy, vy = ux;
            switch (tip)
            {
                case OlcuOkTipi.KapaliDolu:
                case OlcuOkTipi.Acik:
                    // The triangle is one arrow length long with a half-width of a sixth of it; an
                    // arrow of 2.5 gives a base 0.83 wide.
                    double gen = boy / 6.0;
                    return new List<double[]> {
                        new[] { px, py },
                        new[] { px - ux * boy + vx * gen, py - uy * boy + vy * gen },
                        new[] { px - ux * boy - vx * gen, py - uy * boy - vy * gen } };
                case OlcuOkTipi.EgikCizgi:
                    double yarim = boy / 2.0;
                    // The slash is one arrow length long, centred on the tip and tilted 45°
                    // between the direction and its normal.
                    double egx = (ux + vx) / Math.Sqrt(2.0), egy = (uy + vy) / Math.Sqrt(2.0);
                    return new List<double[]> {
                        new[] { px - egx * yarim, py - egy * yarim },
                        new[] { px + egx * yarim, py + egy * yarim } };
                default:
                    return null; // Nokta, daireyle ayrı çizilir
            }
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            // All geometry is in world units and is converted to panel pixels only here.
            Func<double, double, PointF> idc = (x, y) => gorunum.DunyadanEkrana(x, y, panelGenislik, panelYukseklik);
            Geometri g = GeometriOlustur();
            OlcuStili st = GecerliStil;
            // The selection colour and 2-pixel width replace the object's own colour and width
            // while selected.
            Color renk = Secili ? Color.DodgerBlue : CizimRengi(Color.Black);
            using (Pen kalem = new Pen(renk, Secili ? 2f : KalemKalinligi(1f)))
            using (SolidBrush firca = new SolidBrush(renk))
            {
                foreach (double[] c in g.Cizgiler)
                    grafik.DrawLine(kalem, idc(c[0], c[1]), idc(c[2], c[3]));

                foreach (double[] o in g.Oklar)
                {
                    if (st.OkTipi == OlcuOkTipi.Nokta)
                    {
                        PointF m = idc(o[0], o[1]);
                        // The dot radius is a fifth of the arrow length converted to pixels
                        // through the view scale, with a minimum of 1.5 pixels so it stays visible
                        // when zoomed out.
                        float yari = Math.Max(1.5f, (float)(st.Boy(st.OkBoyu) / 5.0 * gorunum.Olcek));
                        grafik.FillEllipse(firca, m.X - yari, m.Y - yari, 2 * yari, 2 * yari);
                        continue;
                    }
                    List<double[]> v = OkCokgeni(o, st.Boy(st.OkBoyu), st.OkTipi);
                    // A null shape (the no-arrow type) draws nothing for that arrow.
                    if (v == null) continue;
                    PointF[] nokta = v.Select(p => idc(p[0], p[1])).ToArray();
                    switch (st.OkTipi)
                    {
                        case OlcuOkTipi.KapaliDolu:
                            grafik.FillPolygon(firca, nokta);
                            break;
                        case OlcuOkTipi.Acik:
                            // An open arrow is two strokes from the tip to each wing corner; no
                            // fill is used.
                            grafik.DrawLine(kalem, nokta[0], nokta[1]);
                            grafik.DrawLine(kalem, nokta[0], nokta[2]);
                            break;
                        case OlcuOkTipi.EgikCizgi:
                            grafik.DrawLine(kalem, nokta[0], nokta[1]);
                            break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(g.Yazi))
            {
                // The text is drawn after the lines, as a temporary text object in the same
                // colour.
                var yazi = YaziNesnesiOlustur(g, renk);
                yazi.Ciz(grafik, gorunum, panelGenislik, panelYukseklik);
            }
        }

        /// <summary>Ölçü yazısı için yazı nesnesi; Ciz, IsabetEttiMi ve Parcala aynı konum
        /// ve açıyı kullansın diye ortak kurulur.</summary>
        private static YaziNesnesi YaziNesnesiOlustur(Geometri g, Color? renk)
        {
            // A null colour leaves the text object's own colour handling in place; Parcala later
            // overwrites it with the dimension's OzelRenk.
            return new YaziNesnesi
            {
                Metin = g.Yazi, KonumX = g.YaziX, KonumY = g.YaziY, Yukseklik = g.YaziYukseklik,
                Donus = g.YaziAci, HizaYatay = YatayHizalama.Orta, HizaDikey = g.YaziDikey, OzelRenk = renk,
            };
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            Geometri g = GeometriOlustur();
            double gx = dunyaNoktasi.X, gy = dunyaNoktasi.Y;
            foreach (double[] c in g.Cizgiler)
            {
                double ddx = c[2] - c[0], ddy = c[3] - c[1];
                double bk = ddx * ddx + ddy * ddy;
                // The click is projected onto each segment and the parameter is clamped to [0,1],
                // so the nearest point stays on the segment. A degenerate segment uses its start
                // point.
                double t = bk < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((gx - c[0]) * ddx + (gy - c[1]) * ddy) / bk));
                double px = c[0] + t * ddx, py = c[1] + t * ddy;
                // Squared distances are compared, which avoids a square root per segment.
                if ((gx - px) * (gx - px) + (gy - py) * (gy - py) <= toleransDunya * toleransDunya)
                    return true;
            }
            // Arrow shapes are not tested on their own; after the lines, only the text's hit test
            // remains.
            if (!string.IsNullOrEmpty(g.Yazi))
                return YaziNesnesiOlustur(g, null).IsabetEttiMi(dunyaNoktasi, toleransDunya);
            return false;
        }

        /// <summary>
        /// Only A, B and, for angular dimensions, C are offered as end points; D is never returned.
        /// </summary>
        public override IEnumerable<PointF> UcNoktalariAl()
        {
            yield return new PointF((float)AX, (float)AY);
            yield return new PointF((float)BX, (float)BY);
            if (Tur == OlcuTuru.Acisal)
                yield return new PointF((float)CX, (float)CY);
        }

        public override IEnumerable<double[]> UcNoktalariTam()
        {
            yield return new[] { AX, AY };
            yield return new[] { BX, BY };
            if (Tur == OlcuTuru.Acisal)
                yield return new[] { CX, CY };
        }

        /// <summary>Ölçü geometrisini basit çizgi, çoklu doğru, daire ve yazı nesnelerine
        /// dönüştürür; ölçü çizgisi, uzatma çizgileri, oklar ve yazı parçalanır.</summary>
        public List<CizimNesnesi> Parcala()
        {
            Geometri g = GeometriOlustur();
            OlcuStili st = GecerliStil;
            List<CizimNesnesi> sonuc = new List<CizimNesnesi>();
            foreach (double[] c in g.Cizgiler)
                sonuc.Add(new CizgiNesnesi { BaslangicX = c[0], BaslangicY = c[1], BitisX = c[2], BitisY = c[3] });
            double okBoyu = st.Boy(st.OkBoyu);
            // Every arrow record becomes standalone drawing objects matching what Ciz paints for
            // the current arrow type.
            foreach (double[] o in g.Oklar)
            {
                if (st.OkTipi == OlcuOkTipi.Nokta)
                {
                    // A dot becomes a circle whose radius is a fifth of the scaled arrow length,
                    // matching the drawn dot in world units.
                    sonuc.Add(new DaireNesnesi { MerkezX = o[0], MerkezY = o[1], Yaricap = okBoyu / 5.0 });
                    continue;
                }
                List<double[]> ok = OkCokgeni(o, okBoyu, st.OkTipi);
                if (ok == null) continue;
                // Two corners means a slash, which becomes a single line.
                if (ok.Count == 2)
                    sonuc.Add(new CizgiNesnesi { BaslangicX = ok[0][0], BaslangicY = ok[0][1], BitisX = ok[1][0], BitisY = ok[1][1] });
                else
                {
                    // A filled arrow becomes a closed polyline; an open arrow stays open.
                    CokluDogruNesnesi coklu = new CokluDogruNesnesi { Kapali = st.OkTipi == OlcuOkTipi.KapaliDolu };
                    if (st.OkTipi == OlcuOkTipi.Acik)
                        ok = new List<double[]> { ok[1], ok[0], ok[2] }; // kanat ucu, ok ucu, kanat ucu
                    foreach (double[] k in ok)
                        coklu.Koseler.Add(new CokluDogruKosesi { X = k[0], Y = k[1] });
                    sonuc.Add(coklu);
                }
            }
            if (!string.IsNullOrEmpty(g.Yazi))
                sonuc.Add(YaziNesnesiOlustur(g, null));
            // Each piece inherits layer, colour and line width, so the exploded result looks like
            // the dimension it came from.
            foreach (CizimNesnesi n in sonuc)
            {
                n.Tabaka = Tabaka;
                n.OzelRenk = OzelRenk;
                n.CizgiKalinligi = CizgiKalinligi;
            }
            return sonuc;
        }
    }
}
