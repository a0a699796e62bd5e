/*
 * Maps drawing objects through one affine transform: an optional reflection about a line, a
 * rotation, a uniform scale, and a move from a source anchor to a target anchor. The static
 * factories set only the fields their kind of transform needs. Nokta and Yon then apply those
 * fields to points and to directions. Uygula switches on an object's concrete type and rewrites
 * its coordinates, sizes, angles and handedness in place. It recurses into blocks and asks
 * splines, surfaces and alignments to rebuild their derived data afterwards. Primitif holds a
 * plain line or circular arc in radians, with helpers that test an angle against the arc's span
 * and sample the arc into points.
 */
using System;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Konum, doğrultu, boyut ve çizim sırasını (ayna) kapsayan afin dönüşüm.
    /// </summary>
    public sealed class Donusum
    {
        /// <summary>Ölçek (hizalamada uzunluk oranı).</summary>
        public double Olcek = 1.0;
        /// <summary>
        /// Points are taken relative to KaynakX/KaynakY and land relative to HedefX/HedefY. Equal
        /// anchors therefore give a transform about a fixed centre, and differing anchors add a
        /// move.
        /// </summary>
        public double KaynakX, KaynakY, HedefX, HedefY;
        /// <summary>
        /// Rotation is applied after any reflection, so it acts on the already mirrored offset.
        /// </summary>
        public double Aci;          // radyan
        public bool Aynali;
        /// <summary>
        /// Only read when Aynali is true; it is the angle of the mirror line, which passes through
        /// the source anchor.
        /// </summary>
        public double AynaAcisi;    // radyan

        /// <summary>
        /// The source anchor stays at its default of zero, so every point is shifted by exactly
        /// (dx, dy).
        /// </summary>
        public static Donusum Oteleme(double dx, double dy) =>
            new Donusum { HedefX = dx, HedefY = dy, Aci = 0, Aynali = false, Olcek = 1.0 };

        /// <summary>Verilen merkez etrafında döndürme.</summary>
        public static Donusum Dondurme(double mx, double my, double aciRadyan) =>
            new Donusum { KaynakX = mx, KaynakY = my, HedefX = mx, HedefY = my, Aci = aciRadyan };

        /// <summary>Verilen merkeze göre ölçekleme.</summary>
        public static Donusum Olcekleme(double mx, double my, double olcek) =>
            new Donusum { KaynakX = mx, KaynakY = my, HedefX = mx, HedefY = my, Olcek = olcek };

        /// <summary>Verilen çizgi etrafında ayna.</summary>
        public static Donusum Aynalama(double x1, double y1, double x2, double y2) =>
            new Donusum
            {
                KaynakX = x1, KaynakY = y1, HedefX = x1, HedefY = y1,
                Aynali = true, AynaAcisi = Math.Atan2(y2 - y1, x2 - x1), Olcek = 1.0
            };

        /// <summary>
        /// İki referans noktasını iki hedef noktasına dönüştüren afin. İstenirse ve referans
        /// noktaları çakışık değilse uzunluk oranıyla ölçeklenir.
        /// </summary>
        public static Donusum Hizalama(double kx1, double ky1, double hx1, double hy1,
                                       double kx2, double ky2, double hx2, double hy2, bool olceklensin)
        {
            // The reference and target segment lengths are used only for the scale ratio. The
            // 1e-12 guard keeps coincident reference points from dividing by zero, and the scale
            // falls back to 1 in that case.
            double uk = Math.Sqrt((kx2 - kx1) * (kx2 - kx1) + (ky2 - ky1) * (ky2 - ky1));
            double uh = Math.Sqrt((hx2 - hx1) * (hx2 - hx1) + (hy2 - hy1) * (hy2 - hy1));
            // Example: reference (0,0)→(1,0) and target (2,2)→(2,4) with scaling give Aci=π/2 and
            // Olcek=2. The point (1,0) then maps to (2,4).
            return new Donusum
            {
                KaynakX = kx1, KaynakY = ky1, HedefX = hx1, HedefY = hy1,
                Aci = Math.Atan2(hy2 - hy1, hx2 - hx1) - Math.Atan2(ky2 - ky1, kx2 - kx1),
                Aynali = false, Olcek = (olceklensin && uk > 1e-12) ? (uh / uk) : 1.0
            };
        }

        /// <summary>Dönüştürülmüş nokta.</summary>
        public void Nokta(double x, double y, out double nx, out double ny)
        {
            // Order of steps: offset from the source anchor, reflect, rotate, scale, then add the
            // target anchor.
            double dx = x - KaynakX, dy = y - KaynakY;
            if (Aynali)
            {
                // This is the reflection matrix for a line through the origin at angle AynaAcisi.
                // With AynaAcisi=0 it maps (dx,dy) to (dx,−dy).
                double c2 = Math.Cos(2.0 * AynaAcisi), s2 = Math.Sin(2.0 * AynaAcisi);
                double rx = dx * c2 + dy * s2, ry = dx * s2 - dy * c2;
                dx = rx; dy = ry;
            }
            double ca = Math.Cos(Aci), sa = Math.Sin(Aci);
            nx = HedefX + Olcek * (dx * ca - dy * sa);
            ny = HedefY + Olcek * (dx * sa + dy * ca);
        }

        /// <summary>
        /// Dönüştürülmüş açı. Ayna modunda açı yansır (2α_ayna − θ).
        /// </summary>
        public double Yon(double radyan)
        {
            // Scale and translation do not change a direction, so only the reflection and the
            // rotation are applied.
            double t = Aynali ? (2.0 * AynaAcisi - radyan) : radyan;
            return t + Aci;
        }

        /// <summary>
        /// Degree wrapper around Yon; the result is not normalised, and callers pass it through
        /// AciNormal where they need 0–360.
        /// </summary>
        public double YonDerece(double derece) => Yon(derece * Math.PI / 180.0) * 180.0 / Math.PI;

        /// <summary>
        /// Bir nesneyi kendi yerinde dönüştürür.
        /// </summary>
        public void Uygula(CizimNesnesi nesne)
        {
            // Types not listed below fall through unchanged. Every case mutates the passed object
            // rather than returning a copy.
            switch (nesne)
            {
                case CizgiNesnesi d:
                    Nokta(d.BaslangicX, d.BaslangicY, out double nx1, out double ny1);
                    d.BaslangicX = nx1; d.BaslangicY = ny1;
                    Nokta(d.BitisX, d.BitisY, out double nx2, out double ny2);
                    d.BitisX = nx2; d.BitisY = ny2;
                    break;
                case NoktaNesnesi p:
                    Nokta(p.X, p.Y, out double npx, out double npy);
                    p.X = npx; p.Y = npy;
                    break;
                case YaziNesnesi t:
                    Nokta(t.KonumX, t.KonumY, out double ntx, out double nty);
                    t.KonumX = ntx; t.KonumY = nty;
                    // Sizes use the absolute scale so that a negative Olcek cannot produce a
                    // negative height or radius.
                    t.Yukseklik = t.Yukseklik * Math.Abs(Olcek);
                    // Example: a mirror about a vertical line (AynaAcisi=90°) turns Donus 0 into
                    // 180. The check below flips it back to 0 and turns Sol alignment into Sag.
                    double yedek = AciNormal(YonDerece(t.Donus));
                    // Aynalanan yazı üst-altçı okunmasın: 90°-270° aralığına düşen yön TERSİNE
                    // çevrilir ve hizalama tarafı tamamlayıcısına geçer.
                    if (Aynali && yedek > 90.0 && yedek <= 270.0)
                    {
                        yedek = AciNormal(yedek + 180.0);
                        t.HizaYatay = t.HizaYatay == YatayHizalama.Sol ? YatayHizalama.Sag
                                     : t.HizaYatay == YatayHizalama.Sag ? YatayHizalama.Sol
                                     : t.HizaYatay;
                    }
                    t.Donus = yedek;
                    break;
                case DaireNesnesi c:
                    Nokta(c.MerkezX, c.MerkezY, out double ncx, out double ncy);
                    c.MerkezX = ncx; c.MerkezY = ncy;
                    c.Yaricap = c.Yaricap * Math.Abs(Olcek);
                    break;
                case YayNesnesi a:
                    Nokta(a.MerkezX, a.MerkezY, out double nax, out double nay);
                    a.MerkezX = nax; a.MerkezY = nay;
                    a.Yaricap = a.Yaricap * Math.Abs(Olcek);
                    // Aynada dünya-saat yönü ters dönüşür: sınır dereceleri takas edilip normalize edilir.
                    double s0 = YonDerece(a.BaslangicAcisi), s1 = YonDerece(a.BitisAcisi);
                    // A reflection reverses the turning sense, so the transformed start and end
                    // are swapped to keep the arc covering the same points. Example: mirroring
                    // about the x-axis turns 0→90 into −90→0, which is stored as start 270 and end
                    // 0.
                    a.BaslangicAcisi = AciNormal(Aynali ? s1 : s0);
                    a.BitisAcisi = AciNormal(Aynali ? s0 : s1);
                    break;
                case SpiralNesnesi s:
                    Nokta(s.BaslangicX, s.BaslangicY, out double sx1, out double sy1);
                    s.BaslangicX = sx1; s.BaslangicY = sy1;
                    Nokta(s.BitisX, s.BitisY, out double sx2, out double sy2);
                    s.BitisX = sx2; s.BitisY = sy2;
                    Nokta(s.PiX, s.PiY, out double px, out double py);
                    s.PiX = px; s.PiY = py;
                    // The start and end radii and the length are scaled together; a mirror also
                    // swaps the turning side.
                    s.YaricapBaslangic = s.YaricapBaslangic * Math.Abs(Olcek);
                    s.YaricapBitis = s.YaricapBitis * Math.Abs(Olcek);
                    s.Uzunluk = s.Uzunluk * Math.Abs(Olcek);
                    if (Aynali)
                    {
                        s.Yon = s.Yon == DonusYonu.Sol ? DonusYonu.Sag : DonusYonu.Sol;
                    }
                    break;
                case CokluDogruNesnesi h:
                    foreach (CokluDogruKosesi k in h.Koseler)
                    {
                        Nokta(k.X, k.Y, out double kx, out double ky);
                        k.X = kx; k.Y = ky;
                        if (Aynali) k.Bulge = -k.Bulge;   // dünya-saat yönü ters döner
                    }
                    break;
                case SplineNesnesi sp:
                    foreach (SplineKontrolNoktasi k in sp.KontrolNoktalari)
                    {
                        Nokta(k.X, k.Y, out double kx, out double ky);
                        k.X = kx; k.Y = ky;
                    }
                    // Dönüşüm sonrası eğri yeniden örneklensin.
                    sp.GeometriDegisti();
                    break;
                case OlcuNesnesi m:
                    Nokta(m.AX, m.AY, out double ma1, out double ma2);
                    m.AX = ma1; m.AY = ma2;
                    Nokta(m.BX, m.BY, out double mb1, out double mb2);
                    m.BX = mb1; m.BY = mb2;
                    Nokta(m.CX, m.CY, out double mc1, out double mc2);
                    m.CX = mc1; m.CY = mc2;
                    Nokta(m.DX, m.DY, out double md1, out double md2);
                    m.DX = md1; m.DY = md2;
                    // The dimension angle is in degrees here, unlike the radian angles of
                    // GuzergahNesnesi below.
                    m.Aci = AciNormal(YonDerece(m.Aci));
                    break;
                case KilavuzNesnesi kl:
                    // Each corner array is updated in place, using index 0 as X and index 1 as Y.
                    foreach (double[] knt in kl.Koseler)
                    {
                        Nokta(knt[0], knt[1], out double klx, out double kly);
                        knt[0] = klx; knt[1] = kly;
                    }
                    break;
                case BlokNesnesi b:
                    Nokta(b.KonumX, b.KonumY, out double bkx, out double bky);
                    b.KonumX = bkx; b.KonumY = bky;
                    // Each child gets the same transform as the insertion point, recursing into
                    // nested blocks.
                    foreach (CizimNesnesi iki in b.Ogeler) Uygula(iki);
                    break;
                case YuzeyNesnesi yz:
                    // Indexes Y by the count of X, so Y needs at least as many entries as X.
                    for (int i = 0; i < yz.X.Count; i++)
                    {
                        Nokta(yz.X[i], yz.Y[i], out double yx, out double yy);
                        yz.X[i] = yx; yz.Y[i] = yy;
                    }
                    yz.KoordinatlarDegisti();
                    break;
                case GuzergahNesnesi gz:
                    Nokta(gz.BaslangicX, gz.BaslangicY, out double gzx, out double gzy);
                    gz.BaslangicX = gzx; gz.BaslangicY = gzy;
                    // Alignment angles go straight through Yon, so they are in radians.
                    gz.BaslangicAcisi = Yon(gz.BaslangicAcisi);
                    foreach (GuzergahParcasi pr in gz.TumParcalar)
                    {
                        pr.Uzunluk = pr.Uzunluk * Math.Abs(Olcek);
                        // Infinite radii are left alone so that an Olcek of 0 cannot turn infinity
                        // times zero into NaN.
                        if (!double.IsInfinity(pr.YaricapBaslangic)) pr.YaricapBaslangic = pr.YaricapBaslangic * Math.Abs(Olcek);
                        if (!double.IsInfinity(pr.YaricapBitis)) pr.YaricapBitis = pr.YaricapBitis * Math.Abs(Olcek);
                        if (Aynali)
                        {
                            // Aynada yön ters; kırık açı işareti değişir.
                            pr.Yon = pr.Yon == DonusYonu.Sol ? DonusYonu.Sag : DonusYonu.Sol;
                            pr.KirikAcisi = -pr.KirikAcisi;
                        }
                        Nokta(pr.SabitX, pr.SabitY, out double gpx, out double gpy);
                        pr.SabitX = gpx; pr.SabitY = gpy;
                        pr.SabitAci = Yon(pr.SabitAci);
                    }
                    // Recomputes the alignment from the transformed start, parts and fixed points.
                    gz.Hesapla();
                    break;
            }
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, so negatives are lifted by 360. For example, −90
        /// becomes 270 and 720 becomes 0.
        /// </summary>
        private static double AciNormal(double derece) { double d = derece % 360.0; return d < 0 ? d + 360.0 : d; }
    }

    /// <summary>
    /// Düz bir geometri ilkeli: doğru (YayMi=false) veya yay
    /// (Mx/My/R/BasAci/Supurme; Supurme mutlak değeri tam daireyse 360°).
    /// </summary>
    public class Primitif
    {
        /// <summary>
        /// When false only the endpoints are meaningful. When true, Mx, My, R, BasAci and Supurme
        /// describe the arc and the endpoints are derived from them.
        /// </summary>
        public bool YayMi;
        public double X1, Y1, Z1, X2, Y2, Z2;
        public double Mx, My, R, BasAci, Supurme;

        public static Primitif Dogru(double x1, double y1, double z1, double x2, double y2, double z2) =>
            new Primitif { X1 = x1, Y1 = y1, Z1 = z1, X2 = x2, Y2 = y2, Z2 = z2 };

        /// <summary>
        /// The endpoints are computed from the centre at BasAci and at BasAci+Supurme, both at the
        /// single height z. A negative sweep runs clockwise.
        /// </summary>
        public static Primitif Yay(double mx, double my, double r, double basAci, double supurme, double z) =>
            new Primitif
            {
                YayMi = true, Mx = mx, My = my, R = r, BasAci = basAci, Supurme = supurme,
                X1 = mx + r * Math.Cos(basAci), Y1 = my + r * Math.Sin(basAci), Z1 = z,
                X2 = mx + r * Math.Cos(basAci + supurme), Y2 = my + r * Math.Sin(basAci + supurme), Z2 = z
            };

        /// <summary>
        /// Açı yayın sınırları içinde mi (artan ise başlangıçtan, azalan ise başlangıçtan aşağı
        /// geriye doğru süpürür; tam daire Supurme mutlak değerince eşdeğerdir).
        /// </summary>
        public bool AciIcindeMi(double aci)
        {
            // Measures how far the angle lies past BasAci in the sweep's own direction, wrapped
            // into [0, 2π). Example: BasAci=0, Supurme=−π/2 and aci=−π/4 give d=π/4, which is
            // inside.
            var d = (Supurme >= 0 ? (aci - BasAci) : (BasAci - aci)) % (2.0 * Math.PI);
            if (d < 0) d += 2.0 * Math.PI;
            // The 1e-9 tolerance admits angles at the arc's end, and a sweep of 2π or more accepts
            // every angle.
            return d <= Math.Abs(Supurme) + 1e-9 || Math.Abs(Supurme) >= 2.0 * Math.PI - 1e-9;
        }

        /// <summary>Ölçek ve görselleştirme için nokta listesi [ [x,y],... ].</summary>
        public System.Collections.Generic.List<double[]> Noktalar(int tamDaireOrnek = 96)
        {
            if (!YayMi)
                return new System.Collections.Generic.List<double[]>
                    { new double[]{X1,Y1}, new double[]{X2,Y2} };
            // Steps scale with the share of a full circle, with at least 2. A quarter arc with the
            // default 96 gives 24 steps and 25 points, and a full circle repeats its first point
            // at the end.
            int adim = Math.Max(2, (int)Math.Ceiling(tamDaireOrnek * Math.Abs(Supurme) / (2.0 * Math.PI)));
            var l = new System.Collections.Generic.List<double[]>();
            for (int i = 0; i <= adim; i++)
            {
                double a = BasAci + Supurme * i / adim;
                l.Add(new double[]{ Mx + R * Math.Cos(a), My + R * Math.Sin(a) });
            }
            return l;
        }
    }
}
