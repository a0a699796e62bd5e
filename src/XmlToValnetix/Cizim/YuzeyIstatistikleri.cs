/*
 * Computes summary measures and area distributions for a triangulated surface. The surface keeps
 * parallel X, Y, Z and Nolar lists and a flat Ucgenler list with three point indices per triangle,
 * where a negative first index marks a triangle to skip. Hesapla collects point bounds,
 * elevations, areas, edge lengths, slopes and boundary counts. KotAraliklari and EgimAraliklari
 * split an elevation or slope range into coloured bands and give each band its plan area. Each of
 * them relies on the shared geometry helpers below.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    public class AnalizAraligi
    {
        public double Alt;
        public double Ust;
        public double Alan;
        public Color Renk;
    }

    /// <summary>
    /// Yüzeyin özet ölçütleri.
    /// </summary>
    public class YuzeyIstatistikleri
    {
        public int NoktaSayisi, UcgenSayisi;
        public int DisSinirSayisi, IcSinirSayisi;
        public double EnKucukX, EnKucukY, EnBuyukX, EnBuyukY;
        public double EnDusukKot, EnYuksekKot, OrtalamaKot;
        public double Alan2B, Alan3B;
        public double EnKucukUcgenAlani, EnBuyukUcgenAlani;
        public double EnKisaKenar, EnUzunKenar;
        public double EnKucukEgim, EnBuyukEgim, OrtalamaEgim;

        public static YuzeyIstatistikleri Hesapla(YuzeyNesnesi y)
        {
            // NaN marks a value with no data, so an empty surface reports NaN and not zero; the
            // min and max steps test for NaN to seed the first value.
            var s = new YuzeyIstatistikleri
            {
                EnKucukX = double.NaN, EnKucukY = double.NaN, EnBuyukX = double.NaN, EnBuyukY = double.NaN,
                EnDusukKot = double.NaN, EnYuksekKot = double.NaN, OrtalamaKot = double.NaN,
                EnKucukUcgenAlani = double.NaN, EnBuyukUcgenAlani = double.NaN,
                EnKisaKenar = double.NaN, EnUzunKenar = double.NaN,
                EnKucukEgim = double.NaN, EnBuyukEgim = double.NaN, OrtalamaEgim = double.NaN
            };
            double toplamKot = 0;
            for (int i = 0; i < y.X.Count; i++)
            {
                // Points whose Nolar entry is null are not counted and do not affect bounds or
                // elevations.
                if (y.Nolar[i] == null) continue;
                // The first counted point seeds every extreme.
                if (s.NoktaSayisi == 0)
                {
                    s.EnKucukX = s.EnBuyukX = y.X[i];
                    s.EnKucukY = s.EnBuyukY = y.Y[i];
                    s.EnDusukKot = s.EnYuksekKot = y.Z[i];
                }
                s.NoktaSayisi++;
                s.EnKucukX = Math.Min(s.EnKucukX, y.X[i]); s.EnBuyukX = Math.Max(s.EnBuyukX, y.X[i]);
                s.EnKucukY = Math.Min(s.EnKucukY, y.Y[i]); s.EnBuyukY = Math.Max(s.EnBuyukY, y.Y[i]);
                s.EnDusukKot = Math.Min(s.EnDusukKot, y.Z[i]);
                s.EnYuksekKot = Math.Max(s.EnYuksekKot, y.Z[i]);
                toplamKot += y.Z[i];
            }
            if (s.NoktaSayisi > 0)
                s.OrtalamaKot = toplamKot / s.NoktaSayisi;

            double egimAgirlik = 0;
            // The k + 2 test ignores a trailing partial triple.
            for (int k = 0; k + 2 < y.Ucgenler.Count; k += 3)
            {
                int a = y.Ucgenler[k], b = y.Ucgenler[k + 1], c = y.Ucgenler[k + 2];
                if (a < 0) continue;
                s.UcgenSayisi++;
                double alan = UcgenAlani2B(y, a, b, c);
                s.Alan2B += alan;
                s.Alan3B += UcgenAlani3B(y, a, b, c);
                s.EnKucukUcgenAlani = double.IsNaN(s.EnKucukUcgenAlani) ? alan : Math.Min(s.EnKucukUcgenAlani, alan);
                s.EnBuyukUcgenAlani = double.IsNaN(s.EnBuyukUcgenAlani) ? alan : Math.Max(s.EnBuyukUcgenAlani, alan);
                foreach (var kenar in new[] { Uzunluk(y, a, b), Uzunluk(y, b, c), Uzunluk(y, c, a) })
                {
                    s.EnKisaKenar = double.IsNaN(s.EnKisaKenar) ? kenar : Math.Min(s.EnKisaKenar, kenar);
                    s.EnUzunKenar = double.IsNaN(s.EnUzunKenar) ? kenar : Math.Max(s.EnUzunKenar, kenar);
                }
                double egim = UcgenEgimi(y, a, b, c);
                if (!double.IsNaN(egim))
                {
                    s.EnKucukEgim = double.IsNaN(s.EnKucukEgim) ? egim : Math.Min(s.EnKucukEgim, egim);
                    s.EnBuyukEgim = double.IsNaN(s.EnBuyukEgim) ? egim : Math.Max(s.EnBuyukEgim, egim);
                    // The mean slope is weighted by plan area. For example, 10% over 2 m² and 40%
                    // over 1 m² give (20 + 40) / 3 = 20%.
                    egimAgirlik += egim * alan;
                }
            }
            // With no plan area the mean slope stays NaN.
            if (s.Alan2B > 0) s.OrtalamaEgim = egimAgirlik / s.Alan2B;

            foreach (var h in y.SinirHalkalari())
            {
                if (h.Dis) s.DisSinirSayisi++; else s.IcSinirSayisi++;
            }
            return s;
        }

        public static List<AnalizAraligi> KotAraliklari(YuzeyNesnesi y, int sayi, YuzeyStili stil)
        {
            // User-defined bands replace the even split, and sayi is ignored then.
            if (stil.KullaniciAraligiVar) return KullaniciKotAraliklari(y, stil);

            sayi = Math.Max(1, sayi);
            // The range comes from the surface's own EnDusukKot and EnYuksekKot, not from Hesapla.
            double alt = y.EnDusukKot, ust = y.EnYuksekKot;
            var aralik = Araliklar(alt, ust, sayi, stil);

            // Her sınır kotunun altında kalan alan birikimli toplanır.
            var sinirlar = new double[sayi + 1];
            // These limits match the band limits that Araliklar builds from the same range and
            // count.
            for (int i = 0; i <= sayi; i++) sinirlar[i] = alt + (ust - alt) * i / sayi;
            // bantAlan[0] stays zero because nothing lies below the lowest elevation, and the top
            // slot gets the full area directly without clipping.
            var bantAlan = new double[sayi + 1];
            for (int k = 0; k + 2 < y.Ucgenler.Count; k += 3)
            {
                int a = y.Ucgenler[k];
                if (a < 0) continue;
                int b = y.Ucgenler[k + 1], c = y.Ucgenler[k + 2];
                double alan = UcgenAlani2B(y, a, b, c);
                for (int i = 1; i < sayi; i++)
                    bantAlan[i] += KotAltindakiAlan(y, a, b, c, sinirlar[i]);
                bantAlan[sayi] += alan;
            }
            for (int i = 0; i < sayi; i++)
                aralik[i].Alan = Math.Max(0, bantAlan[i + 1] - bantAlan[i]);
            return aralik;
        }

        /// <summary>Kullanıcı bantları: birden çok bant varsa ilk bandın altı ve
        /// son bandın üstü açık uçludur.</summary>
        static List<AnalizAraligi> KullaniciKotAraliklari(YuzeyNesnesi y, YuzeyStili stil)
        {
            var bantlar = stil.AnalizKotAraliklari;
            // An empty band list gives son = -1 and returns an empty result.
            int son = bantlar.Count - 1;
            var aralik = new List<AnalizAraligi>(bantlar.Count);
            var kritik = new List<double>();
            for (int i = 0; i <= son; i++)
            {
                var b = bantlar[i];
                var a = new AnalizAraligi
                {
                    Alt = i == 0 && son > 0 ? double.NegativeInfinity : b.Alt,
                    Ust = i == son && son > 0 ? double.PositiveInfinity : b.Ust,
                    Renk = b.Renk
                };
                aralik.Add(a);
                if (!double.IsInfinity(a.Alt)) kritik.Add(a.Alt);
                if (!double.IsInfinity(a.Ust)) kritik.Add(a.Ust);
            }
            // Distinct is needed because ToDictionary throws on duplicate keys. Shared limits such
            // as 10 in bands 0–10 and 10–20 are clipped only once.
            var dizi = kritik.Distinct().ToList();
            var altAlan = dizi.ToDictionary(k => k, k => 0.0);
            double toplam = 0;
            // Alti maps negative infinity to zero and positive infinity to the full area. The
            // lambda reads toplam when it is called, which is only after the loop has summed it.
            Func<double, double> Alti = k =>
                double.IsNegativeInfinity(k) ? 0
                : double.IsPositiveInfinity(k) ? toplam : altAlan[k];
            for (int i = 0; i + 2 < y.Ucgenler.Count; i += 3)
            {
                int a = y.Ucgenler[i];
                if (a < 0) continue;
                int b = y.Ucgenler[i + 1], c = y.Ucgenler[i + 2];
                toplam += UcgenAlani2B(y, a, b, c);
                foreach (var k in dizi) altAlan[k] += KotAltindakiAlan(y, a, b, c, k);
            }
            foreach (var a in aralik)
                a.Alan = Math.Max(0, Alti(a.Ust) - Alti(a.Alt));
            return aralik;
        }

        public static List<AnalizAraligi> EgimAraliklari(YuzeyNesnesi y, int sayi, YuzeyStili stil)
        {
            sayi = Math.Max(1, sayi);
            var egimler = new List<double>();
            var alanlar = new List<double>();
            double enKucuk = double.MaxValue, enBuyuk = double.MinValue;
            for (int k = 0; k + 2 < y.Ucgenler.Count; k += 3)
            {
                int a = y.Ucgenler[k];
                if (a < 0) continue;
                int b = y.Ucgenler[k + 1], c = y.Ucgenler[k + 2];
                double egim = UcgenEgimi(y, a, b, c);
                // Triangles with no defined slope are left out of both lists and of the range.
                if (double.IsNaN(egim)) continue;
                egimler.Add(egim);
                alanlar.Add(UcgenAlani2B(y, a, b, c));
                enKucuk = Math.Min(enKucuk, egim);
                enBuyuk = Math.Max(enBuyuk, egim);
            }
            // With no slopes the range is 0 to 0, so the bands have zero width and zero area.
            if (egimler.Count == 0) enKucuk = enBuyuk = 0;
            var aralik = Araliklar(enKucuk, enBuyuk, sayi, stil);
            double adim = (enBuyuk - enKucuk) / sayi;
            for (int i = 0; i < egimler.Count; i++)
            {
                // The Min clamp keeps the largest slope in the last band. For example, with a
                // range of 0 to 30, sayi 3 and adim 10, a slope of 30 gives index 3, which is
                // clamped to 2, while 9.9 gives 0. When adim is zero, every slope goes to band 0.
                int dilim = adim > 0 ? Math.Min(sayi - 1, (int)((egimler[i] - enKucuk) / adim)) : 0;
                aralik[dilim].Alan += alanlar[i];
            }
            return aralik;
        }

        static List<AnalizAraligi> Araliklar(double enKucuk, double enBuyuk, int sayi, YuzeyStili stil)
        {
            var liste = new List<AnalizAraligi>(sayi);
            for (int i = 0; i < sayi; i++)
            {
                // Each limit is computed from i rather than by adding a step repeatedly, and the
                // colour comes from stil.AnalizRengi for that index.
                double alt = enKucuk + (enBuyuk - enKucuk) * i / sayi;
                double ust = enKucuk + (enBuyuk - enKucuk) * (i + 1) / sayi;
                liste.Add(new AnalizAraligi { Alt = alt, Ust = ust, Renk = stil.AnalizRengi(i, sayi) });
            }
            return liste;
        }

        static double Uzunluk(YuzeyNesnesi y, int a, int b)
        {
            double dx = y.X[b] - y.X[a], dy = y.Y[b] - y.Y[a];
            return Math.Sqrt(dx * dx + dy * dy);
        }

        static double UcgenAlani2B(YuzeyNesnesi y, int a, int b, int c)
        {
            // This is half the absolute 2D cross product, so vertex order does not matter.
            return Math.Abs((y.X[b] - y.X[a]) * (y.Y[c] - y.Y[a])
                          - (y.X[c] - y.X[a]) * (y.Y[b] - y.Y[a])) / 2.0;
        }

        static double UcgenAlani3B(YuzeyNesnesi y, int a, int b, int c)
        {
            Normal(y, a, b, c, out double nx, out double ny, out double nz);
            // The length of the normal is twice the sloped area of the triangle.
            return Math.Sqrt(nx * nx + ny * ny + nz * nz) / 2.0;
        }

        /// <summary>Üçgenin eğimi, yüzde olarak.</summary>
        static double UcgenEgimi(YuzeyNesnesi y, int a, int b, int c)
        {
            Normal(y, a, b, c, out double nx, out double ny, out double nz);
            // nz is twice the signed plan area, so a near-zero value means a vertical or
            // degenerate triangle; its slope is NaN and callers skip it.
            if (Math.Abs(nz) < 1e-12) return double.NaN;
            // Slope is the horizontal part of the normal over the vertical part, times 100. For
            // example, a normal of (0, 1, 10) gives 10%.
            return Math.Sqrt(nx * nx + ny * ny) / Math.Abs(nz) * 100.0;
        }

        static void Normal(YuzeyNesnesi y, int a, int b, int c,
            out double nx, out double ny, out double nz)
        {
            double ux = y.X[b] - y.X[a], uy = y.Y[b] - y.Y[a], uz = y.Z[b] - y.Z[a];
            double vx = y.X[c] - y.X[a], vy = y.Y[c] - y.Y[a], vz = y.Z[c] - y.Z[a];
            // This is the cross product of edges a→b and a→c.
            nx = uy * vz - uz * vy;
            ny = uz * vx - ux * vz;
            nz = ux * vy - uy * vx;
        }

        static double KotAltindakiAlan(YuzeyNesnesi y, int a, int b, int c, double kot)
        {
            var kk = new[] { y.Z[a], y.Z[b], y.Z[c] };
            // If all three corners are at or below the level, the full triangle counts; a triangle
            // lying entirely on the level lands here too.
            if (kk[0] <= kot && kk[1] <= kot && kk[2] <= kot)
                return UcgenAlani2B(y, a, b, c);
            if (kk[0] >= kot && kk[1] >= kot && kk[2] >= kot)
                return 0;

            var ind = new[] { a, b, c };
            var px = new List<double>(4);
            var py = new List<double>(4);
            // Walking each edge in order keeps the corners at or below the level and adds the
            // points where edges cross it. The result is the part below the level as an ordered
            // polygon of three or four points.
            for (int i = 0; i < 3; i++)
            {
                int p = ind[i], q = ind[(i + 1) % 3];
                double kp = y.Z[p], kq = y.Z[q];
                if (kp <= kot) { px.Add(y.X[p]); py.Add(y.Y[p]); }
                // The crossing test uses strict comparisons, and the 1e-12 check keeps t from
                // dividing by zero.
                if ((kp < kot) != (kq < kot) && Math.Abs(kq - kp) > 1e-12)
                {
                    double t = (kot - kp) / (kq - kp);
                    px.Add(y.X[p] + (y.X[q] - y.X[p]) * t);
                    py.Add(y.Y[p] + (y.Y[q] - y.Y[p]) * t);
                }
            }
            double alan = 0;
            // The area is summed as a fan from the first point. For example, corners at z = 0, 0
            // and 10 with a level of 5 give a quadrilateral of three quarters of the triangle.
            for (int i = 0; i < px.Count; i++)
            {
                int j = (i + 1) % px.Count;
                alan += (px[i] - px[0]) * (py[j] - py[0]) - (px[j] - px[0]) * (py[i] - py[0]);
            }
            return Math.Abs(alan) / 2.0;
        }
    }
}
