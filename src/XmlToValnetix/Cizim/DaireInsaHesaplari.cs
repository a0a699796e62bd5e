/*
 * Builds circles from geometric constraints: through three points, through two points with a given
 * radius, tangent to two drawing objects with a given radius, and tangent to three objects. Lines,
 * circles and arcs are first turned into one target form: a line as Ax+By+C with (A,B) a unit
 * normal, and a circle as center plus radius. The two-object case offsets each target by the
 * radius into two loci and intersects every pair of loci in closed form. The three-object case
 * runs a Newton solve from a caller-supplied guess for each of eight tangency-side combinations.
 * Both cases add results through a duplicate filter, so the lists hold distinct circles and may be
 * empty.
 */
using System;
using System.Collections.Generic;

namespace XmlToValnetix.Cizim;

/// <summary>
/// Daire inşa hesapları:
/// üç noktadan geçen, iki nokta+yarıçap, iki objeye teget+yarıçap,
/// üç objeye teget daireler.
/// </summary>
public static class DaireInsaHesaplari
{
    /// <summary>
    /// Threshold for treating a determinant or length as zero, and for deciding whether a mirrored
    /// second solution is distinct from the first.
    /// </summary>
    private const double Epsilon = 1e-9;

    /// <summary>
    /// Üç noktadan geçen daire (circumcenter).
    /// </summary>
    public static DaireNesnesi? UcNoktadanGecen((double X, double Y) p1, (double X, double Y) p2, (double X, double Y) p3)
    {
        double x1 = p1.X, y1 = p1.Y;
        double x2 = p2.X, y2 = p2.Y;
        double x3 = p3.X, y3 = p3.Y;

        // d is zero when the points are collinear or coincident, and then no circle exists.
        // Example: (0,0), (2,0), (0,2) gives d = 8, center (1,1) and radius √2.
        double d = 2 * (x1 * (y2 - y3) + x2 * (y3 - y1) + x3 * (y1 - y2));
        if (Math.Abs(d) < Epsilon) return null;

        double merkezX = ((x1 * x1 + y1 * y1) * (y2 - y3) + (x2 * x2 + y2 * y2) * (y3 - y1) + (x3 * x3 + y3 * y3) * (y1 - y2)) / d;
        double merkezY = ((x1 * x1 + y1 * y1) * (x3 - x2) + (x2 * x2 + y2 * y2) * (x1 - x3) + (x3 * x3 + y3 * y3) * (x2 - x1)) / d;
        // The radius is measured to p1; the other two points give the same value up to rounding.
        double yaricap = Math.Sqrt((merkezX - x1) * (merkezX - x1) + (merkezY - y1) * (merkezY - y1));

        return new DaireNesnesi { MerkezX = merkezX, MerkezY = merkezY, Yaricap = yaricap };
    }

    /// <summary>
    /// İki noktadan geçen, verilen yarıçaplı daireler (iki nokta + yarıçap).
    /// Merkezler iki noktanın orta dikmesi üzerindedir.
    /// </summary>
    public static List<DaireNesnesi> IkiNoktaVeYaricap((double X, double Y) p1, (double X, double Y) p2, double yaricap)
    {
        var sonuc = new List<DaireNesnesi>();
        if (yaricap <= 0) return sonuc;

        double ortaX = (p1.X + p2.X) / 2.0;
        double ortaY = (p1.Y + p2.Y) / 2.0;
        double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
        double uzaklik = Math.Sqrt(dx * dx + dy * dy);
        // Coincident points define no perpendicular bisector, so there are no centers.
        if (uzaklik < Epsilon) return sonuc;

        double yariUzaklik = uzaklik / 2.0;
        // The radius must reach at least half the chord, with Epsilon slack.
        if (yaricap < yariUzaklik - Epsilon) return sonuc;

        // h is the distance from the midpoint to each center along the bisector. Example: (0,0),
        // (6,0), r=5 gives half-distance 3, h=4 and centers (3,4) and (3,−4).
        double h2 = yaricap * yaricap - yariUzaklik * yariUzaklik;
        // A slightly negative h2 let through by the Epsilon slack is clamped to zero.
        double h = h2 > 0 ? Math.Sqrt(h2) : 0.0;

        // Orta dikmenin yönü (birim normal)
        double nx = -dy / uzaklik;
        double ny = dx / uzaklik;

        sonuc.Add(new DaireNesnesi { MerkezX = ortaX + h * nx, MerkezY = ortaY + h * ny, Yaricap = yaricap });
        // When the radius equals half the chord, both centers fall on the midpoint, so only one
        // circle is returned.
        if (h > Epsilon)
            sonuc.Add(new DaireNesnesi { MerkezX = ortaX - h * nx, MerkezY = ortaY - h * ny, Yaricap = yaricap });

        return sonuc;
    }

    /// <summary>
    /// İki objeye teget, verilen yarıçaplı daireler.
    /// Çizgi hedefler için paralel offset çizgileri, daire hedefler için
    /// dış/iç eşmerkezli lokuslar kullanılır.
    /// </summary>
    public static List<DaireNesnesi> TegetIkiObjeYaricap(
        CizimNesnesi obje1,
        CizimNesnesi obje2,
        double yaricap)
    {
        var sonuc = new List<DaireNesnesi>();
        if (yaricap <= 0) return sonuc;

        // A zero-length line or an unsupported object type yields null, and the result is then
        // empty.
        var h1q = HedefOlustur(obje1);
        var h2q = HedefOlustur(obje2);
        if (h1q == null || h2q == null) return sonuc;

        // Each target gives two loci, so there are four locus pairings, each with up to two
        // intersections: at most eight candidates before duplicates are removed.
        var lokuslar1 = OffsetLokuslari(h1q.Value, yaricap);
        var lokuslar2 = OffsetLokuslari(h2q.Value, yaricap);

        foreach (var l1 in lokuslar1)
        {
            foreach (var l2 in lokuslar2)
            {
                var kesisimler = LokusKesisimi(l1, l2);
                foreach (var k in kesisimler)
                    EkleBenzersiz(sonuc, new DaireNesnesi { MerkezX = k.x, MerkezY = k.y, Yaricap = yaricap });
            }
        }
        return sonuc;
    }

    /// <summary>
    /// Üç objeye teget daire.
    /// Her obje için iki varyant bayrağı (çizgi: işaretli mesafe = ±r,
    /// daire: merkez mesafesi = r+R veya |r-R|) denenir; 8 kombinasyonun her biri
    /// başlangıç tahmininden Newton ile çözülür.
    /// </summary>
    public static List<DaireNesnesi> TegetUcObje(
        CizimNesnesi obje1,
        CizimNesnesi obje2,
        CizimNesnesi obje3,
        (double X, double Y) baslangicTahmini)
    {
        // There is no radius argument here, because the radius is solved for along with the
        // center.
        var sonuc = new List<DaireNesnesi>();

        var h1q = HedefOlustur(obje1);
        var h2q = HedefOlustur(obje2);
        var h3q = HedefOlustur(obje3);
        if (h1q == null || h2q == null || h3q == null) return sonuc;

        // The array order matches the varyant flag indices used by NewtonIleCoz.
        var hedefler = new[] { h1q.Value, h2q.Value, h3q.Value };

        // Her bayrak kombinasyonu (8 deneme) Newton ile çözülür; girdi
        // dairelerinden biriyle çakışan sonuçlar elenir.
        for (int b0 = 0; b0 < 2; b0++)
            for (int b1 = 0; b1 < 2; b1++)
                for (int b2 = 0; b2 < 2; b2++)
                {
                    var varyant = new[] { b0, b1, b2 };
                    // Every combination starts from the same guess, so which tangent circles are
                    // found depends on that guess. Different combinations can converge to the same
                    // circle, and EkleBenzersiz drops the repeats.
                    var aday = NewtonIleCoz(hedefler, varyant, baslangicTahmini);
                    if (aday != null && !GirdiObjelerdenBiriyleAyni(aday, hedefler))
                        EkleBenzersiz(sonuc, aday);
                }

        return sonuc;
    }

    /// <summary>
    /// Rejects a candidate that coincides with an input circle or arc. With flag 1 and r equal to
    /// R, a center on the input center makes that residual zero, so Newton can land on the input
    /// itself. Line targets are skipped.
    /// </summary>
    private static bool GirdiObjelerdenBiriyleAyni(DaireNesnesi aday, HedefEgri[] hedefler)
    {
        foreach (var hq in hedefler)
        {
            if (hq.Cizgi) continue;
            double dx = hq.Cx - aday.MerkezX;
            double dy = hq.Cy - aday.MerkezY;
            if (dx * dx + dy * dy < 1e-6 && Math.Abs(hq.R - aday.Yaricap) < 1e-6)
                return true;
        }
        return false;
    }

    /// <summary>
    /// For lines, A, B and C are used, and A*x+B*y+C is the signed distance because (A,B) has unit
    /// length. For circles, Cx, Cy and R are used. Fields of the other kind stay zero.
    /// </summary>
    private struct HedefEgri
    {
        public bool Cizgi;
        public double A, B, C;
        public double Cx, Cy, R;
    }

    private static HedefEgri? HedefOlustur(CizimNesnesi nesne)
    {
        if (nesne is CizgiNesnesi c)
        {
            double dx = c.BitisX - c.BaslangicX, dy = c.BitisY - c.BaslangicY;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < Epsilon) return null;
            // The normal is the direction turned −90°. Example: a line from (0,0) to (1,0) gives
            // normal (0,−1) and C=0, so the point (0,2) has signed distance −2.
            double uxn = dy / len, uyn = -dx / len;  // birim normal
            double k = -(uxn * c.BaslangicX + uyn * c.BaslangicY);
            return new HedefEgri { Cizgi = true, A = uxn, B = uyn, C = k };
        }
        if (nesne is DaireNesnesi d)
            return new HedefEgri { Cizgi = false, Cx = d.MerkezX, Cy = d.MerkezY, R = d.Yaricap };
        // Only the center and radius are kept, so an arc is treated as its full circle.
        if (nesne is YayNesnesi y)
            return new HedefEgri { Cizgi = false, Cx = y.MerkezX, Cy = y.MerkezY, R = y.Yaricap };
        return null;
    }

    /// <summary>
    /// Bir hedef obje için teget lokusu çiftini üretir: çizgide iki paralel
    /// offset, dairede iki eşmerkezli daire.
    /// </summary>
    private static List<HedefEgri> OffsetLokuslari(HedefEgri h, double r)
    {
        var lokuslar = new List<HedefEgri>();
        if (h.Cizgi)
        {
            // |Ax+By+C| = r  ⇔  (Ax+By+C) = ±r — iki paralel çizgi
            lokuslar.Add(new HedefEgri { Cizgi = true, A = h.A, B = h.B, C = h.C - r });
            // Shifting C by ∓r moves the zero set to points whose signed distance is ±r.
            lokuslar.Add(new HedefEgri { Cizgi = true, A = h.A, B = h.B, C = h.C + r });
        }
        else
        {
            // eşmerkezli daireler yarıçapları (R+r) ve |R-r|
            lokuslar.Add(new HedefEgri { Cizgi = false, Cx = h.Cx, Cy = h.Cy, R = h.R + r });
            // When R equals r, the inner locus has radius zero and is just the center point.
            lokuslar.Add(new HedefEgri { Cizgi = false, Cx = h.Cx, Cy = h.Cy, R = Math.Abs(h.R - r) });
        }
        return lokuslar;
    }

    /// <summary>
    /// İki lokus arasındaki kesişimleri bulur. Desteklenen çiftler:
    /// çizgi-çizgi (tek çözüm veya boş), çizgi-daire, daire-daire.
    /// </summary>
    private static List<(double x, double y)> LokusKesisimi(HedefEgri l1, HedefEgri l2)
    {
        // The mixed cases are ordered so that CizgiDaireKesisimi always receives the line first.
        if (l1.Cizgi && l2.Cizgi)
            return CizgiCizgiKesisimi(l1, l2);
        if (l1.Cizgi && !l2.Cizgi)
            return CizgiDaireKesisimi(l1, l2);
        if (!l1.Cizgi && l2.Cizgi)
            return CizgiDaireKesisimi(l2, l1);
        return DaireDaireKesisimi(l1, l2);
    }

    private static List<(double x, double y)> CizgiCizgiKesisimi(HedefEgri l1, HedefEgri l2)
    {
        // The determinant is zero for parallel lines, such as the two offsets of one line, and
        // then there is no single point.
        double det = l1.A * l2.B - l2.A * l1.B;
        if (Math.Abs(det) < Epsilon) return new List<(double, double)>();
        // Cramer's rule on A1x+B1y=−C1 and A2x+B2y=−C2.
        double x = (l1.B * l2.C - l2.B * l1.C) / det;
        double y = (l2.A * l1.C - l1.A * l2.C) / det;
        return new List<(double, double)> { (x, y) };
    }

    private static List<(double x, double y)> CizgiDaireKesisimi(HedefEgri cizgi, HedefEgri daire)
    {
        // Çizginin normal n=(A,B) yönündeki işaretli mesafesi: s = A*x+B*y+C
        // Kesişimlerin x,y'si: (Cx, Cy) - s*(A,B) ± sqrt(R² - s²)*(-B, A)
        double s = cizgi.A * daire.Cx + cizgi.B * daire.Cy + cizgi.C;
        // This is the foot of the perpendicular from the circle center, valid only because (A,B)
        // is unit length.
        double baseX = daire.Cx - s * cizgi.A;
        double baseY = daire.Cy - s * cizgi.B;
        double kalanR2 = daire.R * daire.R - s * s;
        // Small negative values are treated as tangency and clamped, so they yield one point.
        if (kalanR2 < -1e-9) return new List<(double, double)>();
        if (kalanR2 < 0) kalanR2 = 0;
        double kalanR = Math.Sqrt(kalanR2);
        double pX = -cizgi.B, pY = cizgi.A;  // normalin 90° döndürülmüş hali
        var s1 = (baseX + kalanR * pX, baseY + kalanR * pY);
        var liste = new List<(double, double)> { s1 };
        if (kalanR > Epsilon)
            liste.Add((baseX - kalanR * pX, baseY - kalanR * pY));
        return liste;
    }

    private static List<(double x, double y)> DaireDaireKesisimi(HedefEgri d1, HedefEgri d2)
    {
        double dx = d2.Cx - d1.Cx, dy = d2.Cy - d1.Cy;
        double d = Math.Sqrt(dx * dx + dy * dy);
        // Rejects concentric circles (including identical ones), circles too far apart, and one
        // circle nested inside the other.
        if (d < Epsilon || d > d1.R + d2.R + Epsilon || d < Math.Abs(d1.R - d2.R) - Epsilon)
            return new List<(double, double)>();
        // a is the distance from d1's center to the chord midpoint. Example: (0,0) R=5 and (8,0)
        // R=5 give a=4, h=3 and points (4,−3) and (4,3).
        double a = (d1.R * d1.R - d2.R * d2.R + d * d) / (2 * d);
        double h2 = d1.R * d1.R - a * a;
        double h = h2 > 0 ? Math.Sqrt(h2) : 0;
        double mx = d1.Cx + a * dx / d, my = d1.Cy + a * dy / d;
        double px = -dy / d, py = dx / d;
        var sonuc = new List<(double, double)> { (mx - h * px, my - h * py) };
        if (h > Epsilon)
            sonuc.Add((mx + h * px, my + h * py));
        return sonuc;
    }

    /// <summary>
    /// Two circles count as the same when the squared center distance and the radius difference are
    /// both under 1e-6. The check is a linear scan.
    /// </summary>
    private static void EkleBenzersiz(List<DaireNesnesi> liste, DaireNesnesi aday)
    {
        foreach (var m in liste)
        {
            double dx = m.MerkezX - aday.MerkezX;
            double dy = m.MerkezY - aday.MerkezY;
            if (dx * dx + dy * dy < 1e-6 && Math.Abs(m.Yaricap - aday.Yaricap) < 1e-6)
                return;
        }
        liste.Add(aday);
    }

    /// <summary>
    /// 3 hedefe de teget daire için verilen varyant bayraklarıyla Newton çözümü.
    /// Hedef=çizgi: A*x + B*y + C = r (b=0) veya -r (b=1),
    /// hedef=daire: merkez mesafesi = r + R (b=0) veya |r - R| (b=1).
    /// </summary>
    private static DaireNesnesi? NewtonIleCoz(
        HedefEgri[] hedefler,
        int[] varyant,
        (double X, double Y) baslangicTahmini)
    {
        double x = baslangicTahmini.X, y = baslangicTahmini.Y;

        double ortalama = 0.0;
        for (int i = 0; i < 3; i++)
            ortalama += MesafeTahmini(hedefler[i], x, y);
        // The initial radius is the mean distance from the guess to the three targets, floored at
        // 1e-3 so that the r derivative is taken at a positive radius.
        double r = Math.Max(ortalama / 3.0, 1.0e-3);

        // Runs at most 80 iterations and stops early once every residual is below 1e-7.
        for (int iter = 0; iter < 80; iter++)
        {
            double[] f = new double[3];
            for (int i = 0; i < 3; i++)
                f[i] = Kalinti(hedefler[i], varyant[i], x, y, r);

            double maxF = Math.Max(Math.Abs(f[0]), Math.Max(Math.Abs(f[1]), Math.Abs(f[2])));
            if (maxF < 1.0e-7) break;

            // The Jacobian uses forward differences with step 1e-5 on x, y and r.
            const double h = 1.0e-5;
            double[,] J = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                J[i, 0] = (Kalinti(hedefler[i], varyant[i], x + h, y, r) - f[i]) / h;
                J[i, 1] = (Kalinti(hedefler[i], varyant[i], x, y + h, r) - f[i]) / h;
                J[i, 2] = (Kalinti(hedefler[i], varyant[i], x, y, r + h) - f[i]) / h;
            }

            // A singular Jacobian abandons this flag combination.
            if (!DogrusalSistemCoz(J, f, out double[] delta))
                return null;

            // delta solves J·delta = f, so subtracting it is the Newton step.
            x -= delta[0];
            y -= delta[1];
            r -= delta[2];
            // Keeps r positive so the ±r and r±R meanings of the flags stay valid.
            if (r <= 0) r = 1.0e-3;
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(r)) return null;
        }

        // Yakınsamayan veya dejenere (sıfır yarıçaplı) çözümler elenir.
        const double KALINTI_TOL = 1e-4;
        // Re-checks after the loop with a looser 1e-4 tolerance, which rejects runs that hit the
        // iteration limit without converging, as well as near-zero radii.
        if (Math.Max(Math.Abs(Kalinti(hedefler[0], varyant[0], x, y, r)),
                     Math.Max(
                         Math.Abs(Kalinti(hedefler[1], varyant[1], x, y, r)),
                         Math.Abs(Kalinti(hedefler[2], varyant[2], x, y, r)))) > KALINTI_TOL
            || r <= 1.0e-6 || double.IsNaN(x) || double.IsNaN(y))
            return null;

        return new DaireNesnesi { MerkezX = x, MerkezY = y, Yaricap = r };
    }

    private static double MesafeTahmini(HedefEgri h, double x, double y)
    {
        if (h.Cizgi)
            return Math.Abs(h.A * x + h.B * y + h.C);
        return Math.Sqrt((x - h.Cx) * (x - h.Cx) + (y - h.Cy) * (y - h.Cy));
    }

    /// <summary>
    /// Residual of one tangency condition. For a line, flag 0 puts the center on the
    /// positive-normal side at distance r and flag 1 on the negative side. For a circle, flag 0 is
    /// external tangency and flag 1 is internal.
    /// </summary>
    private static double Kalinti(HedefEgri h, int varyant, double x, double y, double r)
    {
        if (h.Cizgi)
            return h.A * x + h.B * y + h.C - (varyant == 0 ? r : -r);
        double dist = Math.Sqrt((x - h.Cx) * (x - h.Cx) + (y - h.Cy) * (y - h.Cy));
        double istenen = varyant == 0 ? r + h.R : Math.Abs(r - h.R);
        return dist - istenen;
    }

    /// <summary>
    /// 3x3 doğrusal sistemi Gauss eliminasyonla çözer (kısmi pivotlama).
    /// </summary>
    private static bool DogrusalSistemCoz(double[,] m, double[] f, out double[] delta)
    {
        // Works on copies, so the caller's Jacobian and residual vector are left unchanged.
        var a = (double[,])m.Clone();
        var b = (double[])f.Clone();
        delta = new double[3];

        for (int k = 0; k < 3; k++)
        {
            int piv = k;
            for (int i = k + 1; i < 3; i++)
                if (Math.Abs(a[i, k]) > Math.Abs(a[piv, k])) piv = i;
            // A pivot below 1e-12 means the matrix is singular; delta is then left at zeros and
            // the method returns false.
            if (Math.Abs(a[piv, k]) < 1.0e-12) return false;
            if (piv != k)
            {
                for (int j = 0; j < 3; j++) (a[k, j], a[piv, j]) = (a[piv, j], a[k, j]);
                (b[k], b[piv]) = (b[piv], b[k]);
            }
            for (int i = k + 1; i < 3; i++)
            {
                double c = a[i, k] / a[k, k];
                for (int j = k; j < 3; j++) a[i, j] -= c * a[k, j];
                b[i] -= c * b[k];
            }
        }
        // Back substitution on the upper-triangular system, from the last row up.
        for (int i = 2; i >= 0; i--)
        {
            double sagTaraf = b[i];
            for (int j = i + 1; j < 3; j++) sagTaraf -= a[i, j] * delta[j];
            delta[i] = sagTaraf / a[i, i];
        }
        return true;
    }
}
