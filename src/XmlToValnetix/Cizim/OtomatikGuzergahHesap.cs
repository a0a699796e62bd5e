using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Seçilen çoklu doğrudan (polyline) otomatik güzergah hesabı: doğrular, someler ve
    /// kurplar (spiral + daire + spiral) bulunur.
    /// 1) Köşe tabanlı: patlatılmış çizginin köşeleri kullanılır.
    /// 2) İz uydurma: sık örneklenen noktalara doğru ve kurp uydurulur.
    /// Kurplar someler üzerinde paralel olarak yerleştirilir.
    /// </summary>
    public static class OtomatikGuzergahHesap
    {
        // ------------------------------------------------------------------
        // Yardımcılar

        private static double AciyiSar(double a)
        {
            // Wraps an angle into the half-open range (-π, π] by adding or removing whole turns;
            // for example 3π/2 becomes -π/2 and -π becomes π. Every turn difference in this class
            // passes through here, so a left or right turn keeps its sign instead of appearing as
            // a near-full turn.
            for (; a > Math.PI; a -= 2.0 * Math.PI) { }
            for (; a <= -Math.PI; a += 2.0 * Math.PI) { }
            return a;
        }

        /// <summary>
        /// Formats with at most three decimals and the invariant culture, so 12.34567 prints as
        /// 12.346 in warning and error text whatever the system locale is.
        /// </summary>
        private static string S(double d)
        {
            return d.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        // ------------------------------------------------------------------
        // Sık örnekleme (tüm köşelerden aynı adım)

        private static List<double[]> SikNoktalar(CokluDogruNesnesi zincir, double adim)
        {
            // The vertices are copied into a new list, so a closed chain can get its first vertex
            // appended as a closing vertex without touching the chain's own vertex collection.
            var koseler = zincir.Koseler.ToList();
            if (zincir.Kapali && koseler.Count > 1)
                koseler.Add(new CokluDogruKosesi { X = koseler[0].X, Y = koseler[0].Y });
            var noktalar = new List<double[]>();
            if (koseler.Count == 0) return noktalar;
            noktalar.Add(new[] { koseler[0].X, koseler[0].Y });
            // Each segment contributes only its end point and, for arcs, interior arc points;
            // straight segments get nothing in between, so long straights are represented by their
            // two ends until YenidenOrnekle spreads points along them. Zero-length segments are
            // skipped entirely.
            for (int i = 0; i + 1 < koseler.Count; i++)
            {
                var a = koseler[i];
                var b = koseler[i + 1];
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double uzun = Math.Sqrt(dx * dx + dy * dy);
                if (uzun < 1e-9) continue;
                if (Math.Abs(a.Bulge) > 1e-9)
                {
                    // Polyline köşe bulge değeri: bulge = tan(θ/4)
                    double aci = 4.0 * Math.Atan(a.Bulge);
                    // The bulge gives the arc's included angle as 4·atan(bulge), with the sign
                    // giving direction, and the radius follows from chord and bulge; for example
                    // chord 10 with bulge 1 (a half circle) gives R = 10·2/4 = 5.
                    double R = uzun * (1.0 + a.Bulge * a.Bulge) / (4.0 * Math.Abs(a.Bulge));
                    // h is the signed distance from the chord midpoint to the arc centre along the
                    // chord's left normal (-dy, dx)/uzun; with bulge 1 it is zero, so the half
                    // circle's centre is the chord midpoint.
                    double h = uzun / 2.0 * (1.0 - a.Bulge * a.Bulge) / (2.0 * a.Bulge);
                    double cx = (a.X + b.X) / 2.0 - dy / uzun * h;
                    double cy = (a.Y + b.Y) / 2.0 + dx / uzun * h;
                    double baci = Math.Atan2(a.Y - cy, a.X - cx);
                    // Arc points are spaced at about a quarter of the sampling step, with at least
                    // two subdivisions, so arc shape survives resampling; for angle π, R = 5 and
                    // step 1 this is ceil(62.83) = 63 subdivisions. Only interior points are added
                    // here, because the end vertex is added after the arc.
                    int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(aci) * R / (adim / 4.0)));
                    for (int j = 1; j < n; j++)
                    {
                        double t = baci + aci * j / n;
                        noktalar.Add(new[] { cx + R * Math.Cos(t), cy + R * Math.Sin(t) });
                    }
                }
                noktalar.Add(new[] { b.X, b.Y });
            }
            return noktalar;
        }

        /// <summary>Nokta dizisini eşit adım aralığıyla yeniden örnekler.</summary>
        private static List<double[]> YenidenOrnekle(List<double[]> noktalar, double adim)
        {
            // s holds the cumulative chord length up to each input point. The last element is read
            // directly, so the input must hold at least one point; IzHesapla checks for two before
            // calling.
            int n = noktalar.Count;
            var s = new double[n];
            for (int i = 1; i < n; i++)
                s[i] = s[i - 1] + Math.Sqrt(Math.Pow(noktalar[i][0] - noktalar[i - 1][0], 2) + Math.Pow(noktalar[i][1] - noktalar[i - 1][1], 2));
            double L = s[s.Length - 1];
            var hedef = new List<double[]>();
            if (L < 1e-6) return hedef;
            // The output count is the length divided by the step, rounded, plus one, and at least
            // two. Points are spread evenly over the whole length, so the real spacing is L/(m−1)
            // rather than exactly adim; for example L = 103 and adim = 5 give m = 22 and spacing
            // 103/21 ≈ 4.905.
            int m = Math.Max(2, (int)Math.Round(L / adim) + 1);
            int k = 0;
            for (int i = 0; i < m; i++)
            {
                // Targets increase monotonically, so the segment index k only moves forward and
                // the walk over input segments stays linear; the k + 2 < n bound keeps k + 1 a
                // valid index.
                double t = L * i / (m - 1);
                while (k + 2 < n && s[k + 1] < t) k++;
                double seg = s[k + 1] - s[k];
                // A zero-length input segment gives ratio 0. Clamping to [0, 1] keeps rounding at
                // the first and last targets from extrapolating beyond the segment.
                double oran = seg < 1e-12 ? 0 : Math.Max(0, Math.Min(1, (t - s[k]) / seg));
                hedef.Add(new[] { noktalar[k][0] + oran * (noktalar[k + 1][0] - noktalar[k][0]),
                                  noktalar[k][1] + oran * (noktalar[k + 1][1] - noktalar[k][1]) });
            }
            return hedef;
        }

        // ------------------------------------------------------------------
        // En küçük kareler doğru uydurma (çevrimiçi toplamlarla)

        private class Dogru
        {
            /// <summary>
            /// Bas and Son are the inclusive sample indices the line covers; (Px, Py) is a point on
            /// the line and (Ux, Uy) is its unit direction.
            /// </summary>
            public int Bas, Son;
            public double Px, Py, Ux, Uy;
            /// <summary>
            /// Marks a line built from one point and a direction instead of fitted. Later steps
            /// treat such lines differently: they are never merged, their midpoint is the point
            /// itself and they get no reserved intermediate tangent.
            /// </summary>
            public bool Yapay;
            /// <summary>
            /// Running sums of count, coordinates, squares and cross product. They let points be
            /// added one at a time and the line re-solved without revisiting earlier points.
            /// </summary>
            public double N, Sx, Sy, Sxx, Syy, Sxy;
            /// <summary>
            /// Unsigned perpendicular distance to the line, taken as the cross product of the
            /// offset with the unit direction.
            /// </summary>
            public double Uzaklik(double x, double y) { return Math.Abs(-(x - Px) * Uy + (y - Py) * Ux); }
            public double Aci { get { return Math.Atan2(Uy, Ux); } }
        }

        private static void Ekle(Dogru d, double x, double y)
        {
            d.N += 1; d.Sx += x; d.Sy += y; d.Sxx += x * x; d.Syy += y * y; d.Sxy += x * y;
        }

        /// <summary>
        /// Solves the total-least-squares line from the covariance of the accumulated points. The
        /// principal-axis angle is half of atan2(2·cov, varX − varY), and the line passes through
        /// the centroid; for points on y = x, varX = varY = cov, which gives an angle of π/4. The
        /// sums must be non-empty, or the centroid is undefined.
        /// </summary>
        private static void Coz(Dogru d, double[][] p)
        {
            double mx = d.Sx / d.N, my = d.Sy / d.N;
            double a = d.Sxx / d.N - mx * mx, b = d.Syy / d.N - my * my, c = d.Sxy / d.N - mx * my;
            double alfa = 0.5 * Math.Atan2(2.0 * c, a - b);
            double ux = Math.Cos(alfa), uy = Math.Sin(alfa);
            double ddx = p[d.Son][0] - p[d.Bas][0], ddy = p[d.Son][1] - p[d.Bas][1];
            // The principal axis has no inherent sense, so it is flipped to point from the sample
            // at Bas toward the sample at Son; this keeps every line directed along the travel of
            // the trace.
            if (ux * ddx + uy * ddy < 0) { ux = -ux; uy = -uy; }
            d.Px = mx; d.Py = my; d.Ux = ux; d.Uy = uy;
        }

        /// <summary>
        /// Fits a fresh line to samples bas through son inclusive; bas must not exceed son, so that
        /// Coz sees at least one point.
        /// </summary>
        private static Dogru Uydur(double[][] p, int bas, int son)
        {
            var d = new Dogru { Bas = bas, Son = son };
            for (int i = bas; i <= son; i++) Ekle(d, p[i][0], p[i][1]);
            Coz(d, p);
            return d;
        }

        private static double EnBuyukSapma(double[][] p, Dogru d, out int indeks)
        {
            // The maximum starts below zero, so the first sample always sets the index. The result
            // is the largest perpendicular distance over Bas..Son and the sample where it occurs,
            // and it drives every split and merge test.
            double x = -1;
            indeks = d.Bas;
            for (int i = d.Bas; i <= d.Son; i++)
            {
                double v = d.Uzaklik(p[i][0], p[i][1]);
                if (v > x) { x = v; indeks = i; }
            }
            return x;
        }

        /// <summary>Verilen noktadan verilen açıyla geçen yapay doğru.</summary>
        private static Dogru YapayDogru(double x, double y, double aci, int indeks)
        {
            // Bas and Son both equal the given index, and the running sums stay zero, so the
            // position and direction come only from the arguments.
            return new Dogru { Bas = indeks, Son = indeks, Px = x, Py = y, Ux = Math.Cos(aci), Uy = Math.Sin(aci), Yapay = true };
        }

        private static double Yon(double[][] p, int a, int b)
        {
            return Math.Atan2(p[b][1] - p[a][1], p[b][0] - p[a][0]);
        }

        // ==================================================================
        // Ana yöntem seçimi

        public static bool Hesapla(CokluDogruNesnesi zincir, OtomatikGuzergahAyari a,
            out OtomatikGuzergahSonucu sonuc, out string hata)
        {
            // In automatic mode the chain is tested with PatlatilmisMi. A chain that looks
            // exploded into straight segments goes vertex-based; any other chain goes straight to
            // trace fitting.
            sonuc = new OtomatikGuzergahSonucu();
            var y = a.Yontem == OtomatikYontem.Otomatik
                ? (PatlatilmisMi(zincir, a) ? OtomatikYontem.KoseTabanli : OtomatikYontem.Iz)
                : a.Yontem;
            if (y == OtomatikYontem.KoseTabanli)
            {
                sonuc.Yontem = OtomatikYontem.KoseTabanli;
                string h1;
                if (KoseTabanli(zincir, a, sonuc, out h1)) { hata = null; return true; }
                // Only automatic mode falls back. If the caller explicitly asked for the
                // vertex-based method, its error is returned as is.
                if (a.Yontem == OtomatikYontem.KoseTabanli) { hata = h1; return false; }
                var ilk = h1;
                // A fresh result discards whatever the failed attempt had added, and the warning
                // about the fallback is the first entry of the result that trace fitting then
                // fills.
                sonuc = new OtomatikGuzergahSonucu();
                sonuc.Uyarilar.Add("Köşe tabanlı yöntem kullanılamadı (" + ilk + "); iz uydurma yöntemi kullanıldı.");
            }
            sonuc.Yontem = OtomatikYontem.Iz;
            return IzHesapla(zincir, a, sonuc, out hata);
        }

        // ------------------------------------------------------------------
        // 2) Doğru+kurp uydurma
        private static bool IzHesapla(CokluDogruNesnesi zincir, OtomatikGuzergahAyari a,
            OtomatikGuzergahSonucu sonuc, out string hata)
        {
            hata = null;
            // Floors keep the step and the line tolerance positive even when the settings are zero
            // or negative.
            double adim = Math.Max(0.05, a.Ornekleme);
            double tol = Math.Max(0.0001, a.DogruToleransi);
            var sikNoktalar = SikNoktalar(zincir, adim);
            if (sikNoktalar.Count < 2) { hata = "Seçilen objede yeterli nokta yok."; return false; }
            // Coordinates are shifted so the first sample is the origin, which keeps the fitting
            // sums small. Ornekler keeps the unshifted samples, and the offset is added back to
            // every output point.
            double ox = sikNoktalar[0][0], oy = sikNoktalar[0][1];
            var ham = YenidenOrnekle(sikNoktalar, adim);
            int n = ham.Count;
            // At least six resampled points are required, so that the curvature window below has
            // room on both sides.
            if (n < 6) { hata = "İz örnekleme aralığına göre çok kısa (" + n + " nokta). Örnekleme aralığını küçültün."; return false; }
            var p = ham.Select(q => new[] { q[0] - ox, q[1] - oy }).ToArray();
            sonuc.Ornekler = ham;

            // --- Eğrilik: m nokta aralıklı yön değişiminin yay boyuna oranı, ardından kayan ortalama
            double h = Math.Sqrt(Math.Pow(p[1][0] - p[0][0], 2) + Math.Pow(p[1][1] - p[0][1], 2));
            // The window m spans about max(3h, 20) units of length and at least two samples, where
            // h is the actual resampled spacing; it is then capped at a quarter of the samples and
            // floored at one. For example h = 5 gives m = round(20/5) = 4, while h = 10 gives m =
            // 3.
            int m = Math.Max(2, (int)Math.Round(Math.Max(3.0 * h, 20.0) / h));
            m = Math.Max(1, Math.Min(m, (n - 1) / 4));
            var dtet = new double[n];
            // dtet is the turn between the chord from i−m to i and the chord from i to i+m,
            // divided by the arc length m·h. This gives signed curvature in 1/length, positive for
            // a counterclockwise turn; on a circle of radius 100 it comes out close to 0.01.
            for (int i = m; i < n - m; i++) dtet[i] = AciyiSar(Yon(p, i, i + m) - Yon(p, i - m, i)) / (m * h);
            // The first and last m samples have no full window on both sides, so they copy the
            // nearest computed value.
            for (int i = 0; i < m; i++) { dtet[i] = dtet[m]; dtet[n - 1 - i] = dtet[n - 1 - m]; }
            var k = new double[n];
            for (int i = 0; i < n; i++)
            {
                // Moving average over m/2 samples on each side (integer division), truncated at
                // the ends of the trace.
                int a0 = Math.Max(0, i - m / 2), b0 = Math.Min(n - 1, i + m / 2);
                double s2 = 0;
                for (int j = a0; j <= b0; j++) s2 += dtet[j];
                k[i] = s2 / (b0 - a0 + 1);
            }

            // Eğriliği eşiğin altında kalan aralıklar doğru adayıdır
            double esik = 1.0 / Math.Max(1.0, a.DogruYaricapi);
            // Ranges shorter than max(3h, 10) in length are never fitted as lines and are left to
            // the curves.
            double kisaDogruSinir = Math.Max(3.0 * h, 10.0);
            var dogrular = new List<Dogru>();
            // Each maximal run of below-threshold samples becomes an initial index range. The
            // stack then splits ranges whose fitted line exceeds the tolerance until each piece
            // fits or becomes too short.
            var yigin = new Stack<int[]>();
            int i0 = 0;
            while (i0 < n)
            {
                if (Math.Abs(k[i0]) >= esik) { i0++; continue; }
                int i1 = i0;
                while (i1 + 1 < n && Math.Abs(k[i1 + 1]) < esik) i1++;
                yigin.Push(new[] { i0, i1 });
                i0 = i1 + 1;
            }
            while (yigin.Count > 0)
            {
                // A range within tolerance becomes a line. Otherwise it is split at the worst
                // sample, which both halves share; when the worst sample is at an end, that end is
                // dropped instead, so the range still shrinks.
                var aralik = yigin.Pop();
                if ((aralik[1] - aralik[0]) * h < kisaDogruSinir) continue; // çok kısa parça: kurp aralığı say
                var d = Uydur(p, aralik[0], aralik[1]);
                int kotu;
                double sapma = EnBuyukSapma(p, d, out kotu);
                if (sapma <= tol) { dogrular.Add(d); continue; }
                if (kotu <= aralik[0]) yigin.Push(new[] { aralik[0] + 1, aralik[1] });
                else if (kotu >= aralik[1]) yigin.Push(new[] { aralik[0], aralik[1] - 1 });
                else { yigin.Push(new[] { aralik[0], kotu }); yigin.Push(new[] { kotu, aralik[1] }); }
            }
            // Stack order does not follow position, so lines are sorted by start index before the
            // neighbour-based steps below.
            dogrular = dogrular.OrderBy(d => d.Bas).ToList();

            // Tolerans içindeki komşu noktalar doğrulara katılır
            for (int d0 = 0; d0 < dogrular.Count; d0++)
            {
                // Each line grows forward and then backward one sample at a time while the next
                // sample lies within tolerance, refitting after each addition. It never crosses
                // the neighbouring lines' current ranges.
                var d = dogrular[d0];
                int ustSinir = d0 + 1 < dogrular.Count ? dogrular[d0 + 1].Bas - 1 : n - 1;
                while (d.Son < ustSinir && d.Uzaklik(p[d.Son + 1][0], p[d.Son + 1][1]) <= tol)
                {
                    d.Son++; Ekle(d, p[d.Son][0], p[d.Son][1]); Coz(d, p);
                }
                int altSinir = d0 > 0 ? dogrular[d0 - 1].Son + 1 : 0;
                while (d.Bas > altSinir && d.Uzaklik(p[d.Bas - 1][0], p[d.Bas - 1][1]) <= tol)
                {
                    d.Bas--; Ekle(d, p[d.Bas][0], p[d.Bas][1]); Coz(d, p);
                }
            }
            // Tek doğruya sığan komşu doğrular birleştirilir
            for (int d0 = 0; d0 + 1 < dogrular.Count; )
            {
                // Two adjacent lines are replaced by one fit over both ranges when that fit stays
                // within tolerance. d0 is not advanced after a merge, so the merged line is tested
                // against the following line as well.
                var d1 = Uydur(p, dogrular[d0].Bas, dogrular[d0 + 1].Son);
                int kotu;
                double sapma = EnBuyukSapma(p, d1, out kotu);
                if (sapma <= tol) { dogrular[d0] = d1; dogrular.RemoveAt(d0 + 1); }
                else d0++;
            }

            // İzin başı ve sonu doğruyla örtülür
            if (dogrular.Count == 0 || dogrular[0].Bas > 2)
            {
                // When no line exists or the first line starts after sample 2, an artificial line
                // is put through the first sample. Its direction is the chord over the first
                // window, turned back by half the turn that the curvature k[0] accumulates along
                // that chord, which approximates the tangent at the start.
                int d0Sinir = Math.Min(m, n - 1);
                dogrular.Insert(0, YapayDogru(p[0][0], p[0][1], Yon(p, 0, d0Sinir) - k[0] * d0Sinir * h / 2.0, 0));
            }
            else dogrular[0].Bas = 0;
            var sonD = dogrular[dogrular.Count - 1];
            // An artificial end line is added when the last line stops more than two samples
            // short. It is also added when the last line is itself artificial and does not reach
            // the end, as when only the start line exists. Otherwise the last line is stretched to
            // the final sample.
            if (sonD.Son < n - 3 || sonD.Yapay && sonD.Son < n - 1)
            {
                int d1Sinir = Math.Min(m, n - 1);
                dogrular.Add(YapayDogru(p[n - 1][0], p[n - 1][1], Yon(p, n - 1 - d1Sinir, n - 1) + k[n - 1] * d1Sinir * h / 2.0, n - 1));
            }
            else sonD.Son = n - 1;

            // Ters kurplu aralıklarda dönüşün tepe noktasına yapay doğru eklenir
            for (int d0 = 0; d0 + 1 < dogrular.Count; d0++)
            {
                // Gaps of at least four samples between lines are tested for an S-shaped reverse
                // curve. Turning is summed separately by sign and also cumulatively; both signs
                // must carry at least 0.001, and the smaller at least a tenth of the larger.
                int t1 = dogrular[d0].Son, t2 = dogrular[d0 + 1].Bas;
                if (t2 - t1 < 4) continue;
                double sagToplam = 0, solToplam = 0, kum = 0, enBuyuk = 0;
                int enBuyukIdx = -1;
                for (int i = t1; i <= t2; i++)
                {
                    if (k[i] > 0) sagToplam += k[i] * h; else solToplam -= k[i] * h;
                    kum += k[i] * h;
                    if (Math.Abs(kum) > enBuyuk) { enBuyuk = Math.Abs(kum); enBuyukIdx = i; }
                }
                if (Math.Min(sagToplam, solToplam) < 0.001) continue;
                if (Math.Min(sagToplam, solToplam) < 0.1 * Math.Max(sagToplam, solToplam)) continue;
                // The sample where the cumulative turn is largest in magnitude marks the peak
                // between the two opposite curves. The artificial line through it follows the
                // chord across ±yariSinir samples and splits the gap into two single curves; it is
                // skipped when the peak is next to either line end.
                if (enBuyukIdx <= t1 + 1 || enBuyukIdx >= t2 - 1) continue;
                int yariSinir = Math.Max(1, Math.Min(m, Math.Min(enBuyukIdx - t1, t2 - enBuyukIdx)));
                dogrular.Insert(d0 + 1, YapayDogru(p[enBuyukIdx][0], p[enBuyukIdx][1],
                    Yon(p, enBuyukIdx - yariSinir, enBuyukIdx + yariSinir), enBuyukIdx));
                // The loop resumes after the inserted line, so neither of the two new sub-gaps is
                // tested again.
                d0++;
            }

            // --- Someler: ardışık doğruların kesişimleri; kesişmeyenler düzeltilir
            var someler = new List<double[]>();
            // Repeats until every consecutive pair of lines intersects properly. Each pass
            // recomputes all intersections, stops at the first violation, repairs it by merging,
            // inserting or removing a line, and starts over; the 10·n limit bounds the number of
            // repairs.
            for (int yineleme = 0; ; yineleme++)
            {
                if (yineleme > 10 * n) { hata = "Someler bulunamadı."; return false; }
                someler.Clear();
                int ihlal = -1;
                for (int d0 = 0; d0 + 1 < dogrular.Count; d0++)
                {
                    var d1 = dogrular[d0];
                    var d2 = dogrular[d0 + 1];
                    double arasAci = AciyiSar(d2.Aci - d1.Aci);
                    double payda = d1.Ux * d2.Uy - d1.Uy * d2.Ux;
                    double btx = d2.Px - d1.Px, bty = d2.Py - d1.Py;
                    // A pair that is nearly parallel has no usable intersection and counts as a
                    // violation.
                    if (Math.Abs(arasAci) < 1e-5 || Math.Abs(payda) < 1e-9) { ihlal = d0; break; } // neredeyse paralel
                    // t is the distance along the first line from its point to the intersection,
                    // from the 2D cross-product form of line–line intersection.
                    double t = (btx * d2.Uy - bty * d2.Ux) / payda;
                    double sx = d1.Px + t * d1.Ux, sy = d1.Py + t * d1.Uy;
                    // Kesişim, ilk doğrunun başından ileride ve ikinci doğrunun sonundan geride olmalı
                    double kucukK = (sx - p[d1.Bas][0]) * d1.Ux + (sy - p[d1.Bas][1]) * d1.Uy;
                    // kucukK is how far the intersection lies past the first line's start sample,
                    // and buyukK is how far it lies before the second line's end sample. Both must
                    // be positive and the deflection must not exceed the fixed limit, or the pair
                    // counts as a violation.
                    double buyukK = (p[d2.Son][0] - sx) * d2.Ux + (p[d2.Son][1] - sy) * d2.Uy;
                    if (kucukK <= 0 || buyukK <= 0 || Math.Abs(arasAci) > 3.1405926535897932) { ihlal = d0; break; }
                    someler.Add(new[] { sx, sy });
                }
                if (ihlal < 0) break;
                var ihlalSol = dogrular[ihlal];
                var ihlalSag = dogrular[ihlal + 1];
                // Repairs for a parallel pair: collinear fitted neighbours are merged into one
                // line. Offset neighbours with at least four samples between them get an
                // artificial middle line along the local chord, which turns the shift into two
                // curves.
                bool paralel = Math.Abs(AciyiSar(ihlalSag.Aci - ihlalSol.Aci)) < 1e-5;
                if (paralel && ihlalSol.Uzaklik(ihlalSag.Px, ihlalSag.Py) <= tol
                    && !ihlalSol.Yapay && !ihlalSag.Yapay)
                {
                    // Aynı doğrultudaki paralel doğrular birleştirilir
                    dogrular[ihlal] = Uydur(p, ihlalSol.Bas, ihlalSag.Son);
                    dogrular.RemoveAt(ihlal + 1);
                    continue;
                }
                if (paralel && ihlalSag.Bas - ihlalSol.Son >= 4)
                {
                    // Kaymış paralel doğrular: ortalarına yapay doğru eklenir
                    int mid = (ihlalSol.Son + ihlalSag.Bas) / 2;
                    int yariSinir = Math.Max(1, Math.Min(m, (ihlalSag.Bas - ihlalSol.Son) / 2));
                    dogrular.Insert(ihlal + 1, YapayDogru(p[mid][0], p[mid][1],
                        Yon(p, mid - yariSinir, mid + yariSinir), mid));
                    continue;
                }
                // Kesişmeyen komşu doğrulardan kısa olanı kaldırılır
                int ilkCekimli = (ihlal + 1 == dogrular.Count - 1) ? ihlal : (ihlal == 0) ? 1
                    : (ihlalSol.Son - ihlalSol.Bas <= ihlalSag.Son - ihlalSag.Bas ? ihlal : ihlal + 1);
                // Otherwise one line is dropped: the inner line when the violation touches the
                // last line, the second line when it touches the first, and the one with fewer
                // samples elsewhere. If only two lines remain, or the choice falls on an end line,
                // the start and end directions cannot meet and the calculation fails.
                if (dogrular.Count <= 2 || ilkCekimli == 0 || ilkCekimli == dogrular.Count - 1)
                {
                    hata = "İzin başındaki ve sonundaki doğrultular ileride kesişmiyor (toplam dönüş 200 grada yakın ya da fazla). İzi parçalara bölerek deneyin.";
                    return false;
                }
                // The chainage in the warning is the dropped line's start index times the sample
                // spacing.
                sonuc.Uyarilar.Add("Km " + S(dogrular[ilkCekimli].Bas * h) + " civarındaki kısa doğru, komşu doğrultularla kesişmediği için kaldırıldı (iki kurp birleşti).");
                dogrular.RemoveAt(ilkCekimli);
            }

            // The route's start and end points are the first and last samples projected onto the
            // first and last lines.
            var basNokta = IzNoktasi(dogrular[0], 0);
            var sonNokta = IzNoktasi(dogrular[dogrular.Count - 1], n - 1);

            // --- Someleri kurplandırma
            int sc = someler.Count;
            // Per-intersection results: radius, spiral length, entry and exit tangent lengths,
            // success flag, the first-pass tangent caps and local warnings.
            double[] yaricaplar = new double[sc], spiraller = new double[sc], girisler = new double[sc], cikislar = new double[sc];
            bool[] gecerli = new bool[sc];
            double[] ilkGiris = new double[sc], ilkCikis = new double[sc];
            var uyarilar = new List<string>[sc];
            // Kurplar paralel yerleştirilir; ikinci geçişte komşu kurplara göre yeniden denenir
            Parallel.For(0, sc, j => KurpYerlestir(j, 0));
            for (int j = 0; j < sc; j++) KurpYerlestir(j, 1);

            sonuc.Noktalar.Add(new[] { basNokta[0] + ox, basNokta[1] + oy });
            for (int j = 0; j < sc; j++)
            {
                sonuc.Noktalar.Add(new[] { someler[j][0] + ox, someler[j][1] + oy });
                // Signed deflection at intersection j, stored with the curve.
                double ic = AciyiSar(dogrular[j + 1].Aci - dogrular[j].Aci);
                if (gecerli[j])
                {
                    // Grup(r, l) builds equal entry and exit spirals, matching the Spiral and
                    // Spiral2 values stored below.
                    sonuc.Gruplar.Add(Grup(yaricaplar[j], spiraller[j]));
                    sonuc.Kurplar.Add(new OtomatikKurp
                    {
                        Some = j + 1, Sapma = ic, Yaricap = yaricaplar[j], Spiral = spiraller[j], Spiral2 = spiraller[j]
                    });
                }
                else
                {
                    // The empty group keeps groups aligned one-to-one with intersections.
                    sonuc.Gruplar.Add(new List<GuzergahParcasi>()); // kurpsuz some
                    sonuc.Uyarilar.Add((j + 1) + ". some: kurp yerleşmedi (komşu doğrular çok kısa ya da sapma çok büyük); kurpsuz some olarak kaldı.");
                }
                if (uyarilar[j] != null && uyarilar[j].Count > 0)
                    sonuc.Uyarilar.Add((j + 1) + ". some (R = " + S(yaricaplar[j]) + "): " + string.Join("; ", uyarilar[j]) + ".");
            }
            sonuc.Noktalar.Add(new[] { sonNokta[0] + ox, sonNokta[1] + oy });
            return true;

            double[] IzNoktasi(Dogru d, int i)
            {
                // Projects sample i orthogonally onto line d.
                double t = (p[i][0] - d.Px) * d.Ux + (p[i][1] - d.Py) * d.Uy;
                return new[] { d.Px + t * d.Ux, d.Py + t * d.Uy };
            }

            double[] DogruOrtasi(Dogru d)
            {
                // An artificial line has no sample range, so its defining point stands in as its
                // middle. For a fitted line, the middle is taken between its projected first and
                // last samples; in the first pass each of the two curves at a line's ends may
                // reach at most this midpoint.
                if (d.Yapay) return new[] { d.Px, d.Py };
                var s = IzNoktasi(d, d.Bas);
                var e = IzNoktasi(d, d.Son);
                return new[] { (s[0] + e[0]) / 2.0, (s[1] + e[1]) / 2.0 };
            }

            // Ara doğrular için ayrılan en küçük doğru payı (yapay ve uç doğrularda yok)
            double AraDogruPayi(int di)
            {
                // Only fitted inner lines reserve a minimum tangent (EnKucukDogru floored at
                // zero). In the first pass each adjacent curve gives up half of it.
                if (dogrular[di].Yapay || di == 0 || di + 1 >= dogrular.Count) return 0;
                return Math.Max(0, a.EnKucukDogru);
            }

            // j. someye kurp yerleştirir; gecis 0: doğru ortalarına göre, gecis 1: komşu kurplara göre
            void KurpYerlestir(int j, int gecis)
            {
                var d1 = dogrular[j];
                var d2 = dogrular[j + 1];
                double tavanGiris, tavanCikis;
                if (gecis == 0)
                {
                    // First-pass caps: the first and last intersections may reach the route ends,
                    // while inner ones reach the line midpoint minus half the reserve. For
                    // example, a midpoint 80 m away and EnKucukDogru = 20 give a cap of 70.
                    tavanGiris = j == 0 ? Mesafe(basNokta, someler[j]) : Mesafe(DogruOrtasi(d1), someler[j]) - AraDogruPayi(j) / 2.0;
                    tavanCikis = j == sc - 1 ? Mesafe(sonNokta, someler[j]) : Mesafe(DogruOrtasi(d2), someler[j]) - AraDogruPayi(j + 1) / 2.0;
                }
                else
                {
                    // The second pass revisits only curves that succeeded and used at least 98% of
                    // a first-pass cap on entry or on exit.
                    if (!gecerli[j] || girisler[j] < 0.98 * ilkGiris[j] && cikislar[j] < 0.98 * ilkCikis[j]) return;
                    // Second-pass caps are the distance to the neighbouring intersection, minus
                    // the neighbour's actual tangent on that side (zero if it has no curve), minus
                    // the full reserve. Because this pass runs in order, the previous intersection
                    // already holds second-pass values.
                    tavanGiris = j == 0 ? Mesafe(basNokta, someler[j])
                        : Mesafe(someler[j - 1], someler[j]) - (gecerli[j - 1] ? cikislar[j - 1] : 0) - AraDogruPayi(j);
                    tavanCikis = j == sc - 1 ? Mesafe(sonNokta, someler[j])
                        : Mesafe(someler[j + 1], someler[j]) - (gecerli[j + 1] ? girisler[j + 1] : 0) - AraDogruPayi(j + 1);
                }
                if (gecis == 0) { ilkGiris[j] = tavanGiris; ilkCikis[j] = tavanCikis; }
                // Fitting samples run from up to m before the first line's end to up to m after
                // the second line's start, so the curve is also judged against a little of each
                // adjoining tangent.
                int volG = Math.Max(d1.Bas, d1.Son - m), volC = Math.Min(d2.Son, d2.Bas + m);
                var parca = new List<double[]>();
                for (int i = volG; i <= volC; i++) parca.Add(p[i]);
                double arasAci = AciyiSar(d2.Aci - d1.Aci);
                var yerelUyarilar = new List<string>();
                // Radius estimate from the curvature peak of the gap between the two lines; it is
                // null when the gap is empty or straight.
                var bolge = IzinBolgesi(k, d1.Son, d2.Bas, h);
                bool o = KurpUydur(someler[j], d1, d2, arasAci, tavanGiris, tavanCikis, parca, a, bolge, yerelUyarilar,
                    out double yr, out double l, out double g1, out double g2);
                // Ara doğru payı ile sığmazsa paysız denenir
                if (!o && AraDogruPayi(j) + AraDogruPayi(j + 1) > 0)
                {
                    // Retry without the reserve: in the first pass the caps are recomputed without
                    // the halves, and in the second pass the subtracted reserve is added back.
                    double v1 = gecis == 0 ? (j == 0 ? Mesafe(basNokta, someler[j]) : Mesafe(DogruOrtasi(d1), someler[j])) : tavanGiris + AraDogruPayi(j);
                    double v2 = gecis == 0 ? (j == sc - 1 ? Mesafe(sonNokta, someler[j]) : Mesafe(DogruOrtasi(d2), someler[j])) : tavanCikis + AraDogruPayi(j + 1);
                    yerelUyarilar.Clear();
                    o = KurpUydur(someler[j], d1, d2, arasAci, v1, v2, parca, a, bolge, yerelUyarilar,
                        out yr, out l, out g1, out g2);
                    if (o) yerelUyarilar.Add("ara doğru en küçük boyu (" + S(a.EnKucukDogru) + " m) sağlanamadı");
                }
                // İkinci geçişte başarısız deneme ilk sonucu bozmaz
                if (gecis == 1 && !o) return;
                // Results are stored only at index j, which keeps the parallel first pass free of
                // shared writes.
                gecerli[j] = o;
                yaricaplar[j] = yr; spiraller[j] = l;
                girisler[j] = g1; cikislar[j] = g2;
                uyarilar[j] = yerelUyarilar;
            }
        }

        // ------------------------------------------------------------------
        // 1) Köşe tabanlı

        /// <summary>Eşikten uzun düz parçalar en az iki tane ve toplam boyun en az %20'si ise çizgi patlatılmış sayılır.</summary>
        private static bool PatlatilmisMi(CokluDogruNesnesi zincir, OtomatikGuzergahAyari a)
        {
            // Sums the straight (zero-bulge) segments at least DogruEsigi long. For example, a
            // total of 1000 with straights of 150 and 60 gives 210 ≥ 200 and two segments, so the
            // chain counts as exploded.
            var koseler = zincir.Koseler;
            double toplam = 0, kisa = 0;
            int adet = 0;
            for (int i = 0; i + 1 < koseler.Count; i++)
            {
                double u = Math.Sqrt(Math.Pow(koseler[i + 1].X - koseler[i].X, 2) + Math.Pow(koseler[i + 1].Y - koseler[i].Y, 2));
                toplam += u;
                if (u >= a.DogruEsigi && Math.Abs(koseler[i].Bulge) < 1e-9) { kisa += u; adet++; }
            }
            return adet >= 2 && kisa >= 0.2 * toplam;
        }

        /// <summary>Köşe noktaları; yaylar parçalanarak eklenir (kapalı zincirde başlangıç tekrarlanır).</summary>
        private static List<double[]> KoseNoktalari(CokluDogruNesnesi zincir)
        {
            const double uzaklikEsigi = 1e-6; // çakışan noktalar atlanır
            const double yayPolyGonAdimi = 5.0;   // yay parçalama adımı
            var koseler = zincir.Koseler.ToList();
            if (zincir.Kapali && koseler.Count > 1)
                koseler.Add(new CokluDogruKosesi { X = koseler[0].X, Y = koseler[0].Y });
            var sonuc = new List<double[]>();
            void Ekle(double x, double y)
            {
                // A point is skipped when its Manhattan distance to the last added point is within
                // 1e-6, so coincident vertices and arc ends do not create zero-length segments.
                if (sonuc.Count == 0 || Math.Abs(sonuc[sonuc.Count - 1][0] - x) + Math.Abs(sonuc[sonuc.Count - 1][1] - y) > uzaklikEsigi)
                    sonuc.Add(new[] { x, y });
            }
            for (int i = 0; i < koseler.Count; i++)
            {
                var a = koseler[i];
                Ekle(a.X, a.Y);
                // The last vertex's bulge is ignored, because no vertex follows it.
                if (i + 1 >= koseler.Count || Math.Abs(a.Bulge) < 1e-9) continue;
                var b = koseler[i + 1];
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double uzun = Math.Sqrt(dx * dx + dy * dy);
                if (uzun < 1e-9) continue;
                double aci = 4.0 * Math.Atan(a.Bulge);
                double R = uzun * (1.0 + a.Bulge * a.Bulge) / (4.0 * Math.Abs(a.Bulge));
                double h = uzun / 2.0 * (1.0 - a.Bulge * a.Bulge) / (2.0 * a.Bulge);
                double cx = (a.X + b.X) / 2.0 - dy / uzun * h;
                double cy = (a.Y + b.Y) / 2.0 + dx / uzun * h;
                double baci = Math.Atan2(a.Y - cy, a.X - cx);
                // Arcs use the same centre construction as SikNoktalar but are split into chords
                // of about 5 units, with at least two chords; a quarter arc of radius 100 gives
                // ceil(157.08/5) = 32 chords.
                int ekAdim = Math.Max(2, (int)Math.Ceiling(Math.Abs(aci) * R / yayPolyGonAdimi));
                for (int j = 1; j < ekAdim; j++)
                {
                    double t = baci + aci * j / ekAdim;
                    Ekle(cx + R * Math.Cos(t), cy + R * Math.Sin(t));
                }
            }
            return sonuc;
        }

        /// <summary>
        /// Vertex-based path: polyline vertices are the samples, long non-arc segments become
        /// tangent lines, and curves are fitted to the vertices between them. Unlike trace fitting,
        /// it returns an error instead of repairing lines that do not intersect properly.
        /// </summary>
        private static bool KoseTabanli(CokluDogruNesnesi zincir, OtomatikGuzergahAyari a,
            OtomatikGuzergahSonucu sonuc, out string hata)
        {
            hata = null;
            var koseNoktalari = KoseNoktalari(zincir);
            int n = koseNoktalari.Count;
            if (n < 2) { hata = "Seçilen objede yeterli köşe yok."; return false; }
            double ox = koseNoktalari[0][0], oy = koseNoktalari[0][1];
            var p = koseNoktalari.Select(q => new[] { q[0] - ox, q[1] - oy }).ToArray();
            sonuc.Ornekler = koseNoktalari;
            // The tolerance is floored at 1e-6 and the length threshold at 1.
            double tol = Math.Max(1e-6, a.KoseToleransi);
            double esik = Math.Max(1.0, a.DogruEsigi);
            var boy = new double[n - 1];
            var km = new double[n];
            // boy[i] is the length of segment i, and km[i] is the cumulative chainage at vertex i.
            for (int i = 0; i + 1 < n; i++)
            {
                boy[i] = NoktaMesafesi(p[i], p[i + 1]);
                km[i + 1] = km[i] + boy[i];
            }
            var don = new double[n];
            // don[i] is the signed turn at interior vertex i; the two end vertices keep zero.
            for (int i = 1; i + 1 < n; i++)
                don[i] = AciyiSar(Yon(p, i, i + 1) - Yon(p, i - 1, i));

            // Eşit boylu ardışık parçalar gruplanır
            var esBoylar = new List<int[]>();
            // Groups maximal runs of consecutive segments whose lengths equal the run's first
            // segment within max(0.001, 1e-5·length), as arcs split into equal chords produce.
            // Together the groups cover every segment exactly once.
            int g0 = 0;
            while (g0 < n - 1)
            {
                int g1 = g0;
                while (g1 + 1 < n - 1 && Math.Abs(boy[g1 + 1] - boy[g0]) <= Math.Max(0.001, 1e-5 * boy[g0])) g1++;
                esBoylar.Add(new[] { g0, g1 });
                g0 = g1 + 1;
            }

            // Eşikten uzun ve yay parçası olmayan gruplar doğru olur
            var dogrular = new List<Dogru>();
            foreach (var aralik in esBoylar)
            {
                // A group becomes a line when every segment reaches the threshold, none looks like
                // an arc chord and its vertices fit one line. Segments i..j map to vertices
                // i..j+1, and a group touching the previous line extends it if the union still
                // fits.
                bool uygun = true;
                for (int i = aralik[0]; i <= aralik[1] && uygun; i++)
                    uygun = boy[i] >= esik && !YayParcasi(i);
                if (uygun && TekDogru(aralik[0], aralik[1] + 1))
                {
                    var onceki = dogrular.Count > 0 ? dogrular[dogrular.Count - 1] : null;
                    if (onceki != null && onceki.Son == aralik[0] && TekDogru(onceki.Bas, aralik[1] + 1))
                        dogrular[dogrular.Count - 1] = Uydur(p, onceki.Bas, aralik[1] + 1);
                    else
                        dogrular.Add(Uydur(p, aralik[0], aralik[1] + 1));
                }
            }

            // Doğruya bitişik gruplar tolerans içindeyse doğruya katılır
            foreach (var aralik in esBoylar)
            {
                // Any group touching a line's end or start is absorbed when the combined vertices
                // still fit within tolerance and it does not overlap the neighbouring line, so
                // short segments collinear with a tangent join it.
                for (int i = 0; i < dogrular.Count; i++)
                {
                    var d = dogrular[i];
                    if (d.Son == aralik[0] && (i + 1 >= dogrular.Count || dogrular[i + 1].Bas >= aralik[1] + 1)
                        && TekDogru(d.Bas, aralik[1] + 1))
                    {
                        dogrular[i] = Uydur(p, d.Bas, aralik[1] + 1);
                        continue;
                    }
                    if (d.Bas == aralik[1] + 1 && (i == 0 || dogrular[i - 1].Son <= aralik[0]) && TekDogru(aralik[0], d.Son))
                        dogrular[i] = Uydur(p, aralik[0], d.Son);
                }
            }

            // Örtüşen ve tek doğruya sığan komşular birleştirilir
            for (int i = 0; i + 1 < dogrular.Count; )
            {
                // Lines sharing or overlapping vertices are merged when one line fits them all; i
                // is not advanced after a merge.
                if (dogrular[i].Son >= dogrular[i + 1].Bas && TekDogru(dogrular[i].Bas, dogrular[i + 1].Son))
                {
                    dogrular[i] = Uydur(p, dogrular[i].Bas, dogrular[i + 1].Son);
                    dogrular.RemoveAt(i + 1);
                }
                else i++;
            }
            if (dogrular.Count == 0)
            {
                hata = "eşikten (" + S(esik) + " m) uzun doğru parçası bulunamadı";
                return false;
            }
            // Start and end artificial lines follow the first or last segment direction, corrected
            // by half the turn that the curvature at the neighbouring vertex implies over that
            // segment.
            if (dogrular[0].Bas > 0)
                dogrular.Insert(0, YapayDogru(p[0][0], p[0][1], Yon(p, 0, 1) - Egrilik(1) * boy[0] / 2.0, 0));
            if (dogrular[dogrular.Count - 1].Son < n - 1)
                dogrular.Add(YapayDogru(p[n - 1][0], p[n - 1][1], Yon(p, n - 2, n - 1) + Egrilik(n - 2) * boy[n - 2] / 2.0, n - 1));

            // Ters kurplu aralıklarda dönüşün tepe köşesine yapay doğru eklenir
            for (int s = 0; s + 1 < dogrular.Count; s++)
            {
                int t1 = dogrular[s].Son, t2 = dogrular[s + 1].Bas;
                // Reverse-curve detection uses the same idea as trace fitting but with vertex
                // turns, a lower floor of 0.0001, and gaps of at least three vertices.
                if (t2 - t1 < 3) continue;
                double sagToplam = 0, solToplam = 0, kum = 0, enBuyuk = 0;
                int tepe = -1;
                for (int i = t1; i < t2; i++)
                {
                    if (don[i] > 0) sagToplam += don[i]; else solToplam -= don[i];
                    kum += don[i];
                    if (Math.Abs(kum) > enBuyuk) { enBuyuk = Math.Abs(kum); tepe = i; }
                }
                if (Math.Min(sagToplam, solToplam) < 0.0001) continue;
                if (Math.Min(sagToplam, solToplam) < 0.1 * Math.Max(sagToplam, solToplam)) continue;
                if (tepe <= t1 || tepe >= t2) continue;
                // The artificial line at the peak vertex takes the bisecting direction of the two
                // segments meeting there.
                double aci = Yon(p, tepe - 1, tepe) + AciyiSar(Yon(p, tepe, tepe + 1) - Yon(p, tepe - 1, tepe)) / 2.0;
                dogrular.Insert(s + 1, YapayDogru(p[tepe][0], p[tepe][1], aci, tepe));
                s++;
            }

            // Someler
            var someler = new List<double[]>();
            for (int i = 0; i + 1 < dogrular.Count; )
            {
                var d1 = dogrular[i];
                var d2 = dogrular[i + 1];
                double sapma = AciyiSar(d2.Aci - d1.Aci);
                double payda = d1.Ux * d2.Uy - d1.Uy * d2.Ux;
                if (Math.Abs(sapma) < 1e-7 || Math.Abs(payda) < 1e-12)
                {
                    // Collinear fitted parallel neighbours merge. The intersection already
                    // recorded for the pair before them is removed and i steps back, so that
                    // intersection is recomputed with the merged line.
                    if (d1.Uzaklik(d2.Px, d2.Py) <= tol && !d1.Yapay && !d2.Yapay)
                    {
                        dogrular[i] = Uydur(p, d1.Bas, d2.Son);
                        dogrular.RemoveAt(i + 1);
                        if (i > 0)
                        {
                            someler.RemoveAt(someler.Count - 1);
                            i--;
                        }
                    }
                    else
                    {
                        // An offset parallel pair with no reverse curve found between the lines is
                        // an error, reported at the first line's end chainage.
                        hata = "km " + S(km[d1.Son]) + " civarında art arda iki doğru paralel (kaydırma var, arada ters kurp bulunamadı)";
                        return false;
                    }
                }
                else
                {
                    double t = ((d2.Px - d1.Px) * d2.Uy - (d2.Py - d1.Py) * d2.Ux) / payda;
                    double sx = d1.Px + t * d1.Ux, sy = d1.Py + t * d1.Uy;
                    double once = (sx - p[d1.Bas][0]) * d1.Ux + (sy - p[d1.Bas][1]) * d1.Uy;
                    double sonra = (p[d2.Son][0] - sx) * d2.Ux + (p[d2.Son][1] - sy) * d2.Uy;
                    // The intersection may sit up to tol behind the first line's start or past the
                    // second line's end; beyond that, or at a deflection above the fixed limit,
                    // the calculation fails.
                    if (once < -tol || sonra < -tol || Math.Abs(sapma) > 3.1405926535897932)
                    {
                        hata = "km " + S(km[d1.Son]) + " civarındaki iki doğrunun kesişimi (some) ileride değil";
                        return false;
                    }
                    someler.Add(new[] { sx, sy });
                    i++;
                }
            }

            var basNokta = IzNoktasi(dogrular[0], 0);
            var sonNokta = IzNoktasi(dogrular[dogrular.Count - 1], n - 1);
            int sc = someler.Count;
            var gruplar = new List<GuzergahParcasi>[sc];
            var kurplar = new OtomatikKurp[sc];
            var girisler = new double[sc];
            var cikislar = new double[sc];
            var yerelUyarilar = new string[sc];
            // Curves are fitted concurrently; each KoseKurbu call writes only its own index in the
            // arrays above.
            Parallel.For(0, sc, KoseKurbu);

            sonuc.Noktalar.Add(new[] { basNokta[0] + ox, basNokta[1] + oy });
            for (int j = 0; j < sc; j++)
            {
                sonuc.Noktalar.Add(new[] { someler[j][0] + ox, someler[j][1] + oy });
                sonuc.Gruplar.Add(gruplar[j]);
                if (yerelUyarilar[j] != null) sonuc.Uyarilar.Add(yerelUyarilar[j]);
                var kurp = kurplar[j];
                if (kurp == null) continue;
                sonuc.Kurplar.Add(kurp);
                var ihlaller = new List<string>();
                // The criteria checks below only add warnings; the curve is kept either way.
                if (a.EnKucukYaricap > 0 && kurp.Yaricap < a.EnKucukYaricap - 1e-6)
                    ihlaller.Add("R kriterdeki en küçük yarıçaptan (" + S(a.EnKucukYaricap) + ") küçük");
                if (a.EnKucukSpiral > 0
                    && (kurp.Spiral > 0.001 && kurp.Spiral < a.EnKucukSpiral - 1e-6 || kurp.Spiral2 > 0.001 && kurp.Spiral2 < a.EnKucukSpiral - 1e-6))
                    ihlaller.Add("spiral kriterdeki en küçük boydan (" + S(a.EnKucukSpiral) + ") kısa");
                // Warns when the radius is below the radius that needs spirals but either spiral
                // is missing.
                if (a.SpiralGerekenYaricap > 0 && kurp.Yaricap < a.SpiralGerekenYaricap
                    && (kurp.Spiral < 0.001 || kurp.Spiral2 < 0.001))
                    ihlaller.Add("spiral gereken yarıçaptan (" + S(a.SpiralGerekenYaricap) + ") küçük ama spiralsiz");
                // The tangent between this curve and the next is the intersection distance minus
                // both tangent lengths, e.g. 300 − 120 − 150 = 30. It is checked only when both
                // curves exist and the line between them is fitted.
                if (a.EnKucukDogru > 0 && j + 1 < sc && kurplar[j + 1] != null && !dogrular[j + 1].Yapay)
                {
                    double araDogru = NoktaMesafesi(someler[j], someler[j + 1]) - cikislar[j] - girisler[j + 1];
                    if (araDogru < a.EnKucukDogru - 1e-6)
                        ihlaller.Add("sonraki kurpla arasındaki doğru " + S(araDogru) + " m (kriter " + S(a.EnKucukDogru) + ")");
                }
                if (ihlaller.Count > 0)
                    sonuc.Uyarilar.Add(kurp.Some + ". some (R = " + S(kurp.Yaricap) + "): " + string.Join("; ", ihlaller) + ".");
            }
            sonuc.Noktalar.Add(new[] { sonNokta[0] + ox, sonNokta[1] + oy });
            return true;

            // Köşedeki eğrilik: dönüş açısının komşu köşeler arası kirişe oranı (uçlarda sıfır)
            double Egrilik(int i)
            {
                // Signed curvature of the circle through the vertex and its two neighbours,
                // 2·sin(turn)/chord, where the chord joins the neighbours; end vertices return
                // zero.
                if (i <= 0 || i >= n - 1) return 0;
                return 2.0 * Math.Sin(don[i]) / Math.Max(1e-9, NoktaMesafesi(p[i - 1], p[i + 1]));
            }

            // Ardışık iki köşede aynı yönde, eşit dönüş: yayın parçalanmış hali
            bool YayParcasi(int s)
            {
                // Segment s counts as an arc chord when the turns at its two end vertices share a
                // sign, differ by at most 2%, and boy·|turn|/4 exceeds ten tolerances, so gentle
                // bends inside tolerance are not taken as arcs. Segments touching the chain ends
                // never qualify.
                if (s == 0 || s + 1 >= n - 1) return false;
                double birinci = don[s], ikinci = don[s + 1];
                return Math.Sign(birinci) == Math.Sign(ikinci) && Math.Abs(birinci) > 1e-6 && Math.Abs(birinci - ikinci) <= 0.02 * Math.Abs(birinci)
                    && (boy[s] * Math.Abs(birinci) / 4.0) > 10.0 * tol;
            }

            // Aralıktaki köşeler tek doğruya tolerans içinde sığıyor mu
            bool TekDogru(int bas, int son)
            {
                int kotu;
                // A range with no more than one vertex always counts as fitting one line.
                return bas >= son || EnBuyukSapma(p, Uydur(p, bas, son), out kotu) <= tol;
            }

            double[] IzNoktasi(Dogru d, int i)
            {
                double t = (p[i][0] - d.Px) * d.Ux + (p[i][1] - d.Py) * d.Uy;
                return new[] { d.Px + t * d.Ux, d.Py + t * d.Uy };
            }

            double[] DogruOrtasi(Dogru d)
            {
                if (d.Yapay) return new[] { d.Px, d.Py };
                var s = IzNoktasi(d, d.Bas);
                var e = IzNoktasi(d, d.Son);
                return new[] { (s[0] + e[0]) / 2.0, (s[1] + e[1]) / 2.0 };
            }

            // j. someye kurp yerleştirir; kurp yoksa kırık some kalır
            void KoseKurbu(int j)
            {
                // An artificial neighbour adds 0.01 of slack to the caps on top of tol.
                const double olcuTamponu = 0.01;
                var d1 = dogrular[j];
                var d2 = dogrular[j + 1];
                double sapma = AciyiSar(d2.Aci - d1.Aci);
                double tolTeget = (d1.Yapay || d2.Yapay ? olcuTamponu : 0.0) + tol;
                // Caps are the distance from the intersection to the route end or to the line
                // midpoint, plus the slack; no minimum tangent is reserved on this path.
                double tavanGiris = (j == 0 ? NoktaMesafesi(basNokta, someler[j]) : NoktaMesafesi(DogruOrtasi(d1), someler[j])) + tolTeget;
                double tavanCikis = (j == sc - 1 ? NoktaMesafesi(sonNokta, someler[j]) : NoktaMesafesi(DogruOrtasi(d2), someler[j])) + tolTeget;

                int volG = d1.Son, volC = d2.Bas;
                double spiral = 0;
                // Tests a radius with the current value of spiral, which the branch below may
                // change between calls.
                Func<double, bool> sigar = vr =>
                {
                    double g1, g2;
                    return GuzergahNesnesi.GrubuYerlestir(Grup(vr, spiral, spiral), sapma, out g1, out g2)
                        && g1 <= tavanGiris && g2 <= tavanCikis;
                };
                // When the first line ends where the second begins, no vertices lie between them
                // to fit a curve to.
                if (volC <= volG)
                {
                    // Köşede kurp yok: kriterdeki en küçük yarıçap (sığmazsa sığan en büyük) konulur
                    if (a.EnKucukYaricap > 0)
                    {
                        double r0 = a.EnKucukYaricap;
                        spiral = a.SpiralGerekenYaricap > 0 && r0 < a.SpiralGerekenYaricap ? a.EnKucukSpiral : 0;
                        // If the criterion radius with its spiral does not fit, the spiral is
                        // dropped and bisection finds the largest fitting radius between 0.5 and
                        // the criterion radius; it returns NaN if even 0.5 does not fit.
                        if (!sigar(r0)) { spiral = 0; r0 = EnBuyukSigan(sigar, 0.5, r0); }
                        // gruplar[j] is assigned inside the condition; on failure it is
                        // overwritten with an empty group below.
                        if (!double.IsNaN(r0) && GuzergahNesnesi.GrubuYerlestir(gruplar[j] = Grup(r0, spiral, spiral), sapma, out girisler[j], out cikislar[j]))
                        {
                            kurplar[j] = new OtomatikKurp { Some = j + 1, Sapma = sapma, Yaricap = r0, Spiral = spiral, Spiral2 = spiral };
                            yerelUyarilar[j] = (j + 1) + ". some: köşede kurp yoktu, R = " + S(r0) + (spiral > 0 ? ", L = " + S(spiral) : "") + " konuldu.";
                            return;
                        }
                    }
                    gruplar[j] = new List<GuzergahParcasi>();
                    yerelUyarilar[j] = (j + 1) + ". some (km " + S(km[volG]) + "): köşede kurp yok, kırık some olarak kaldı.";
                    return;
                }
                var parca = new List<double[]>();
                for (int i = volG; i <= volC; i++) parca.Add(p[i]);
                double tr, tl1, tl2;
                // The vertices from the first line's end to the second line's start are the
                // fitting points. KoseTahmini gives the starting radius and spirals, which are
                // refined until the RMS offset reaches tol/10.
                KoseTahmini(volG, volC, sapma, boy, don, Egrilik, out tr, out tl1, out tl2);
                double gr, gl1, gl2, gegir, gecik;
                if (!KurpIyilestir(someler[j], d1, sapma, tavanGiris, tavanCikis, parca, tr, tl1, tl2,
                        tol / 10.0,
                        out gr, out gl1, out gl2, out gegir, out gecik))
                {
                    gruplar[j] = new List<GuzergahParcasi>();
                    yerelUyarilar[j] = (j + 1) + ". some (km " + S(km[volG]) + "): kurp yerleşmedi (tahmin R = " + S(tr) + ", L = " + S(tl1) + "/" + S(tl2) + "); kırık some olarak kaldı.";
                    return;
                }
                gruplar[j] = Grup(gr, gl1, gl2);
                girisler[j] = gegir; cikislar[j] = gecik;
                kurplar[j] = new OtomatikKurp { Some = j + 1, Sapma = sapma, Yaricap = gr, Spiral = gl1, Spiral2 = gl2 };
            }
        }

        /// <summary>Köşelerden ilk yarıçap ve spiral boyu tahmini: eşit boylu, sabit eğrilikli bölüm daire, kalanlar spiral sayılır.</summary>
        private static void KoseTahmini(int bas, int son, double sapma, double[] boy, double[] don, Func<int, double> egrilik,
            out double r, out double l1, out double l2)
        {
            l1 = l2 = 0;
            double mutlak = Math.Abs(sapma);
            // With a single segment between the lines, the radius is the chord over 2·sin of the
            // mean turn at its ends; with no turn it is the chord over the deflection.
            if (son == bas + 1)
            {
                // Tek parça: iki uç köşedeki dönüşlerden
                double dt = (Math.Abs(don[bas]) + Math.Abs(don[son])) / 2.0;
                r = dt > 1e-9 ? boy[bas] / (2.0 * Math.Sin(dt)) : boy[bas] / Math.Max(1e-9, mutlak);
                return;
            }
            // En keskin sabit eğrilikli eşit boylu bölüm aranır
            int rb = -1, rs = -1;
            // Among runs of equal-length segments, the run with nearly constant interior curvature
            // (spread within 1%) and the highest mean curvature is taken as the circular part.
            // enUzun holds that mean curvature.
            double enUzun = 0;
            int i = bas;
            while (i < son)
            {
                int j = i;
                while (j + 1 < son && Math.Abs(boy[j + 1] - boy[i]) <= Math.Max(1e-3, 1e-5 * boy[i])) j++;
                if (j > i)
                {
                    double ko = 0, kMin = double.MaxValue, kMax = 0;
                    for (int t = i + 1; t <= j; t++)
                    {
                        double kt = Math.Abs(egrilik(t));
                        ko += kt; kMin = Math.Min(kMin, kt); kMax = Math.Max(kMax, kt);
                    }
                    double kOrtalik = ko / (j - i);
                    if ((j - i == 1 || kMax - kMin <= 0.01 * kOrtalik) && kOrtalik > enUzun)
                    { enUzun = kOrtalik; rb = i; rs = j; }
                }
                i = j + 1;
            }
            if (rb >= 0 && enUzun > 1e-9)
            {
                // The radius is the reciprocal of that curvature, and the segments before and
                // after the run become entry and exit spirals. Both are dropped when (l1 +
                // l2)/(2r) reaches 98% of the deflection; for example r = 200 with spirals of 40
                // each gives 0.2 rad, kept for a deflection of 0.5.
                r = 1.0 / enUzun;
                for (int t = bas; t < rb; t++) l1 += boy[t];
                for (int t = rs + 1; t < son; t++) l2 += boy[t];
                if ((l1 + l2) / (2.0 * r) >= mutlak * 0.98) l1 = l2 = 0;
                return;
            }
            // Bulunamazsa en büyük eğrilikten yarıçap, kalan boydan spiral
            double eMax = 0, toplam = 0;
            for (int t = bas + 1; t < son; t++) eMax = Math.Max(eMax, Math.Abs(egrilik(t)));
            for (int t = bas; t < son; t++) toplam += boy[t];
            // Fallback: the radius comes from the largest curvature, and each spiral gets the
            // leftover length capped at 0.9·r·|deflection|. For example total 300, r = 400 and
            // deflection 0.5 give min(100, 180) = 100 per spiral.
            r = eMax > 1e-9 ? 1.0 / eMax : toplam / Math.Max(1e-9, mutlak);
            l1 = l2 = Math.Max(0, Math.Min(toplam - r * mutlak, r * mutlak * 0.9));
        }

        /// <summary>Tahmin edilen yarıçap ve spiral boylarını noktalara en küçük kareler ile iyileştirir, sonra yuvarlar.</summary>
        private static bool KurpIyilestir(double[] some, Dogru d1, double sapma, double tavanGiris, double tavanCikis,
            List<double[]> noktalar, double r0, double l10, double l20, double kabul,
            out double r, out double l1, out double l2, out double girisTeget, out double cikisTeget)
        {
            r = r0; l1 = l10; l2 = l20; girisTeget = cikisTeget = 0;
            double mutlak = Math.Abs(sapma);
            // A curve needs a non-zero deflection no greater than the fixed limit and a positive
            // starting radius.
            if (mutlak < 1e-7 || mutlak > 3.1405926535897932 || !(r0 > 0)) return false;

            // Geçici güzergah: ilk doğru, kurp grubu, son doğru
            double uzak = noktalar.Max(q => Mesafe(q, some)) + tavanGiris + tavanCikis + 50;
            var g = new GuzergahNesnesi { BaslangicX = some[0] - d1.Ux * uzak, BaslangicY = some[1] - d1.Uy * uzak, BaslangicAcisi = Math.Atan2(d1.Uy, d1.Ux) };
            // Caches errors by the exact (radius, spiral, spiral) triple, since the searches
            // revisit the same values.
            var onbellek = new Dictionary<(double, double, double), double>();
            double enIyi = 0;

            double f0 = Hata(r0, l10, l20);
            // Refinement is skipped when the estimate already meets the RMS acceptance value.
            bool basladiIyi = f0 < double.MaxValue && Math.Sqrt(f0 / Math.Max(1, noktalar.Count)) <= kabul;
            double vr = r0, v1 = l10, v2 = l20;
            // Up to five rounds of coordinate descent. The radius is searched in log space within
            // ±3% of the estimate, then each non-zero spiral within ±6 of its estimate, and the
            // loop stops early once the values settle.
            for (int yineleme = 0; yineleme < 5 && !basladiIyi; yineleme++)
            {
                double onvr = vr, ov1 = v1, ov2 = v2;
                vr = Math.Exp(Ara(x => Hata(Math.Exp(x), ov1, ov2), Math.Log(r0 / 1.03), Math.Log(r0 * 1.03), 6, 22));
                if (l10 > 0) v1 = Ara(x => Hata(vr, x, ov2), Math.Max(0, l10 - 6), l10 + 6, 6, 20);
                if (l20 > 0) v2 = Ara(x => Hata(vr, v1, x), Math.Max(0, l20 - 6), l20 + 6, 6, 20);
                if (Math.Abs(vr - onvr) < 1e-5 * onvr && Math.Abs(v1 - ov1) < 1e-4 && Math.Abs(v2 - ov2) < 1e-4) break;
            }
            if (Hata(vr, v1, v2) == double.MaxValue) return false;
            enIyi = Hata(vr, v1, v2);
            // Yarıçap, uyumu bozmayan en kaba adıma yuvarlanır
            foreach (double kuvvetli in new[] { 1.0, 0.5, 0.1, 0.01, 0.001 })
            {
                // Rounding tries steps 1, 0.5, 0.1, 0.01 and 0.001 and keeps the coarsest accepted
                // one; for example 347.62 becomes 348 if that is within the RMS acceptance or
                // within 5% of the best error.
                double o1 = Math.Round(vr / kuvvetli) * kuvvetli;
                if (KabulEdilir(o1, v1, v2)) { vr = o1; break; }
            }
            // Spiral boyları da aynı şekilde yuvarlanır
            foreach (double kuvvetli in new[] { 1.0, 0.5, 0.1, 0.01, 0.001 })
            {
                double o1 = Math.Round(v1 / kuvvetli) * kuvvetli, o2 = Math.Round(v2 / kuvvetli) * kuvvetli;
                if (KabulEdilir(vr, o1, o2)) { v1 = o1; v2 = o2; break; }
            }

            // Spirals shorter than 0.001 become zero, i.e. no spiral.
            r = vr; l1 = v1 < 1e-3 ? 0 : v1; l2 = v2 < 1e-3 ? 0 : v2;
            return GuzergahNesnesi.GrubuYerlestir(Grup(r, l1, l2), sapma, out girisTeget, out cikisTeget);

            // Noktaların geçici güzergaha ofset kareleri toplamı; sığmayan grup için double.MaxValue
            double Hata(double ar, double a1, double a2)
            {
                // Rejects a non-positive radius, negative spirals, and spirals whose combined
                // angle (l1 + l2)/(2r) would reach 99.9% of the deflection.
                if (!(ar > 0) || a1 < 0 || a2 < 0 || (a1 + a2) / (2.0 * ar) >= mutlak * 0.999) return double.MaxValue;
                double acar;
                if (onbellek.TryGetValue((ar, a1, a2), out acar)) return acar;
                var gr = Grup(ar, a1, a2);
                double g1, g2;
                if (!GuzergahNesnesi.GrubuYerlestir(gr, sapma, out g1, out g2) || g1 > tavanGiris || g2 > tavanCikis)
                {
                    onbellek[(ar, a1, a2)] = double.MaxValue;
                    return double.MaxValue;
                }
                // Rebuilds the temporary route: a first tangent shortened by the entry tangent
                // length, then the group, then the exit tangent, so the group sits around the
                // intersection.
                g.Parcalar.Clear();
                g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = uzak - g1 });
                g.Parcalar.AddRange(gr);
                g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = uzak - g2 });
                g.Hesapla();
                double acar2 = 0;
                foreach (var nokta in noktalar)
                {
                    double O, ok;
                    // A point with no projection on the route adds its squared distance to the
                    // nearest route sample instead.
                    if (g.KmOfsetAl(nokta[0], nokta[1], out O, out ok)) acar2 += ok * ok;
                    else acar2 += OrnegeUzaklikKare(g, nokta);
                }
                onbellek[(ar, a1, a2)] = acar2;
                return acar2;
            }

            // Kabul ölçüsü içinde ya da en iyi sonuçtan en çok %5 kötü
            bool KabulEdilir(double ar, double a1, double a2)
            {
                double acar = Hata(ar, a1, a2);
                // Accepted when the RMS offset is within kabul, or when the total error is at most
                // 5% above the best refined error.
                return acar < double.MaxValue && (Math.Sqrt(acar / Math.Max(1, noktalar.Count)) <= kabul || acar <= enIyi * 1.05 + 1e-9);
            }
        }

        /// <summary>Eğrilik tepesi bölgesinden tahmini yarıçap ve bölge boyu.</summary>
        private static double[] IzinBolgesi(double[] k, int r0, int r1, double h)
        {
            // Estimates the radius as the reciprocal of the mean |k| over samples at least 60% of
            // the peak curvature; for example 0.01, 0.009 and 0.004 keep the first two, with mean
            // 0.0095 and radius ≈ 105.3. The second element is the gap length, and the result is
            // null for an empty or straight gap.
            if (r1 <= r0) return null;
            double kMax = 0;
            for (int i = r0; i <= r1; i++) kMax = Math.Max(kMax, Math.Abs(k[i]));
            if (kMax < 1e-9) return null;
            double toplam = 0; int adet = 0;
            for (int i = r0; i <= r1; i++)
                if (Math.Abs(k[i]) >= 0.6 * kMax) { toplam += Math.Abs(k[i]); adet++; }
            return new[] { adet / toplam, (r1 - r0) * h };
        }

        // ------------------------------------------------------------------
        // Kurp grubu ve arama yardımcıları

        private static List<GuzergahParcasi> Grup(double r, double l)
        {
            return Grup(r, l, l);
        }

        private static List<GuzergahParcasi> Grup(double r, double l1, double l2)
        {
            var grup = new List<GuzergahParcasi>();
            // Spirals shorter than 0.001 are omitted. The entry spiral runs from infinite radius
            // to r, and the exit spiral runs from r back to infinity.
            if (l1 >= 0.001)
                grup.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = l1, YaricapBaslangic = double.PositiveInfinity, YaricapBitis = r });
            grup.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Kurp, Uzunluk = 1.0, YaricapBaslangic = r, YaricapBitis = r });
            if (l2 >= 0.001)
                grup.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = l2, YaricapBaslangic = r, YaricapBitis = double.PositiveInfinity });
            return grup;
        }

        /// <summary>Güzergah izdüşümü bulunamayan nokta için en yakın örnek noktaya uzaklığın karesi.</summary>
        private static double OrnegeUzaklikKare(GuzergahNesnesi g, double[] q)
        {
            double enKucuk = double.MaxValue;
            foreach (var parca in g.Parcalar)
            {
                for (int i = 0; i < parca.OrnekX.Length; i++)
                    enKucuk = Math.Min(enKucuk, Math.Pow(parca.OrnekX[i] - q[0], 2) + Math.Pow(parca.OrnekY[i] - q[1], 2));
            }
            // Returns zero when the route has no sample points at all.
            return enKucuk != double.MaxValue ? enKucuk : 0;
        }

        /// <summary>[a, b] aralığında önce kaba tarama, ardından altın oran ile en küçük değer araması.</summary>
        private static double Ara(Func<double, double> f, double a, double b, int tarama = 24, int altinAdim = 28)
        {
            // Evaluates f at tarama + 1 evenly spaced points, then runs a golden-section search
            // between the neighbours of the best point, returning that result only if it is not
            // worse. For example a = 0, b = 12, tarama = 6 with the best at index 3 give the
            // bracket [4, 8].
            if (b - a < 1e-9) return (a + b) / 2.0;
            int enIyiIndeks = 0;
            double enIyi = double.MaxValue;
            for (int i = 0; i <= tarama; i++)
            {
                double v = f(a + (b - a) * i / tarama);
                if (v < enIyi) { enIyi = v; enIyiIndeks = i; }
            }
            double alt = a + (b - a) * Math.Max(0, enIyiIndeks - 1) / tarama;
            double ust = a + (b - a) * Math.Min(tarama, enIyiIndeks + 1) / tarama;
            double x = Altin(f, alt, ust, altinAdim);
            return f(x) <= enIyi ? x : a + (b - a) * enIyiIndeks / tarama;
        }

        private static double Altin(Func<double, double> f, double a, double b, int adim = 36)
        {
            const double oran = 0.6180339887498949;
            if (b - a < 1e-9) return (a + b) / 2.0;
            // Two interior points are kept at the golden ratio and the side beyond the worse one
            // is discarded, so each step reuses one evaluation; 36 steps shrink the bracket by
            // 0.618^36, about 3e-8.
            double c = b - oran * (b - a);
            double d = a + oran * (b - a);
            double fc = f(c), fd = f(d);
            for (int i = 0; i < adim; i++)
            {
                if (fc <= fd)
                {
                    b = d; d = c; fd = fc;
                    c = b - oran * (b - a);
                    fc = f(c);
                }
                else
                {
                    a = c; c = d; fc = fd;
                    d = a + oran * (b - a);
                    fd = f(d);
                }
            }
            return fc <= fd ? c : d;
        }

        /// <summary>Koşulu sağlayan en büyük değer (alt sağlamıyorsa NaN); ikiye bölme ile.</summary>
        private static double EnBuyukSigan(Func<double, bool> sigar, double alt, double ust)
        {
            // Assumes the predicate holds up to some value and fails above it. For ranges wider
            // than a factor of 100 it splits geometrically, so 0.5 to 1e6 first tries about 707;
            // it stops after 60 steps or at a relative width of 1e-5.
            if (!sigar(alt)) return double.NaN;
            if (sigar(ust)) return ust;
            double a = alt, b = ust;
            for (int i = 0; i < 60 && b - a > 1e-5 * Math.Max(1.0, a); i++)
            {
                double orta = alt > 0 && ust / alt > 100 ? Math.Sqrt(a * b) : (a + b) / 2.0;
                if (sigar(orta)) a = orta; else b = orta;
            }
            return a;
        }

        /// <summary>Someye simetrik kurp (daire ve eşit spiraller) uydurur; kriterler ve yuvarlama uygulanır.</summary>
        private static bool KurpUydur(double[] some, Dogru d1, Dogru d2, double sapma, double tavanGiris, double tavanCikis,
            List<double[]> noktalar, OtomatikGuzergahAyari a, double[] tahmin, List<string> uyarilar,
            out double yaricap, out double spiral, out double girisTeget, out double cikisTeget)
        {
            yaricap = spiral = girisTeget = cikisTeget = 0;
            double mutlak = Math.Abs(sapma);
            // Both tangent caps must be positive and the deflection must lie between 1e-6 and the
            // fixed limit.
            if (mutlak < 1e-6 || mutlak > 3.1405926535897932 || tavanGiris <= 0 || tavanCikis <= 0) return false;
            double uzak = noktalar.Max(q => Mesafe(q, some)) + tavanGiris + tavanCikis + 50;
            // More than 32 points are thinned to 32 evenly chosen ones, both ends included, to
            // bound the cost of each error evaluation.
            if (noktalar.Count > 32)
                noktalar = Enumerable.Range(0, 32).Select(i => noktalar[(int)Math.Round(i * (double)(noktalar.Count - 1) / 31.0)]).ToList();
            var gecici = new GuzergahNesnesi { BaslangicX = some[0] - d1.Ux * uzak, BaslangicY = some[1] - d1.Uy * uzak, BaslangicAcisi = Math.Atan2(d1.Uy, d1.Ux) };
            var onbellek = new Dictionary<(double, double), double>();
            var mod = a.SpiralModu;
            double rKriter = Math.Max(0, a.EnKucukYaricap);
            double spiralKosulu = a.SpiralGerekenYaricap;
            double lKriter = Math.Max(0, a.EnKucukSpiral);
            var ustler = new Dictionary<(double, double), double>();
            // The starting spiral is SabitSpiralBoyu in fixed mode. In automatic mode with an
            // estimate it is the minimum spiral required for the estimated radius.
            double l = mod == OtomatikSpiralModu.Sabit ? Math.Max(0, a.SabitSpiralBoyu) : 0;
            if (mod == OtomatikSpiralModu.Otomatik && tahmin != null) l = EnKucukL(tahmin[0]);
            double rk = rKriter;

            // If nothing fits with that spiral and the criterion radius, the spiral first falls
            // back to the minimum for the criterion radius, or to none. After that both spiral and
            // criterion radius are dropped, and the method fails only if no plain circle fits.
            if (double.IsNaN(UstR(l, rk)))
            {
                if (mod != OtomatikSpiralModu.Yok && l > 0)
                {
                    double lAlt = mod == OtomatikSpiralModu.Otomatik ? EnKucukL(rk) : 0;
                    l = !double.IsNaN(UstR(lAlt, rk)) ? lAlt : 0;
                    if (mod == OtomatikSpiralModu.Sabit || l == 0 && EnKucukL(rk) > 0)
                        uyarilar.Add("spiral sığmadı, spiral boyu " + S(l) + " m alındı");
                }
                if (double.IsNaN(UstR(l, rk)))
                {
                    l = 0;
                    rk = 0;
                    if (double.IsNaN(UstR(0, 0))) return false;
                    if (rKriter > 0)
                        uyarilar.Add("kriterdeki en küçük yarıçap (" + S(rKriter) + " m) sığmadı; sığan en büyük yarıçap alındı");
                }
            }
            double r = EnIyiR(l, rk);
            if (double.IsNaN(r)) return false;

            if (mod == OtomatikSpiralModu.Otomatik)
            {
                // yakinR finds the best radius for a given spiral within ±30% of the current
                // radius and searches the full range again if the result hits a narrowed bound.
                // yakinHata scores a spiral shorter than the minimum required for its radius as a
                // failure.
                double merkez = r;
                // Verilen spiral boyu için, önceki yarıçap çevresinde en iyi yarıçap
                Func<double, double> yakinR = vl =>
                {
                    double alt = AltR(vl, rk), ust = UstR(vl, rk);
                    if (double.IsNaN(ust)) return double.NaN;
                    double ra = Math.Max(alt, merkez / 1.3), rb = Math.Min(ust, merkez * 1.3);
                    if (rb <= ra) { ra = alt; rb = ust; }
                    double bulunan = Math.Exp(Ara(x => Hata(Math.Exp(x), vl), Math.Log(ra), Math.Log(rb), 6, 16));
                    // Sınıra dayandıysa tüm aralıkta yeniden aranır
                    if (bulunan < ra * 1.01 && ra > alt * 1.0001 || bulunan > rb * 0.99 && rb < ust * 0.9999)
                        bulunan = Math.Exp(Ara(x => Hata(Math.Exp(x), vl), Math.Log(alt), Math.Log(ust), 16, 18));
                    return bulunan;
                };
                Func<double, double> yakinHata = vl =>
                {
                    double ry = yakinR(vl);
                    return !double.IsNaN(ry) && !(vl < EnKucukL(ry) - 1e-9) ? Hata(ry, vl) : double.MaxValue;
                };
                // lUst is the longest spiral for which some radius still fits, searched up to
                // twice the smaller cap. The spiral search runs from the current l to lUst, and
                // its result is adopted only if it lowers the error.
                double lUst = EnBuyukSigan(x => !double.IsNaN(UstR(x, rk)), l, Math.Max(l + 1, 2 * Math.Min(tavanGiris, tavanCikis)));
                if (!double.IsNaN(lUst) && lUst > l)
                {
                    double lYeni = Ara(yakinHata, l, lUst, 10, 14);
                    double rYeni = yakinR(lYeni);
                    if (!double.IsNaN(rYeni) && yakinHata(lYeni) < Hata(r, l))
                    {
                        r = rYeni;
                        l = lYeni;
                    }
                }
                // Kriterden kısa spiral: spiralsiz ya da kriter boyunda olanın iyisi alınır
                if (l > 0.001 && l < lKriter && EnKucukL(r) == 0)
                {
                    double rSifir = EnIyiR(0, rk);
                    double rKriterli = EnIyiR(lKriter, rk);
                    double hSifir = double.IsNaN(rSifir) ? double.MaxValue : Hata(rSifir, 0);
                    double hKriterli = double.IsNaN(rKriterli) ? double.MaxValue : Hata(rKriterli, lKriter);
                    if (hSifir < double.MaxValue || hKriterli < double.MaxValue)
                    {
                        if (hSifir <= hKriterli) { r = rSifir; l = 0; }
                        else { r = rKriterli; l = lKriter; }
                    }
                }
            }
            if (mod == OtomatikSpiralModu.Yok && spiralKosulu > 0 && r < spiralKosulu)
                uyarilar.Add("yarıçap spiral gereken yarıçaptan (" + S(spiralKosulu) + " m) küçük ama spiral kapalı");

            // The radius is rounded to the nearest step, raised to the criterion radius if below
            // it, then stepped down while it does not fit, but not below max(rk, step); it is kept
            // only if it finally fits. For example step 5 turns 347.6 into 350, and 345 is tried
            // if 350 does not fit.
            if (a.YaricapYuvarlama > 0)
            {
                double adim = a.YaricapYuvarlama;
                double yuvarlak = Math.Round(r / adim) * adim;
                if (yuvarlak < rk) yuvarlak = Math.Ceiling(rk / adim) * adim;
                if (yuvarlak <= 0) yuvarlak = adim;
                for (int i = 0; i < 1000 && !Sigar(yuvarlak, l) && yuvarlak - adim >= Math.Max(rk, adim) - 1e-9; i++)
                    yuvarlak -= adim;
                if (Sigar(yuvarlak, l)) r = yuvarlak;
            }
            // After radius rounding, the spiral is re-optimised for the rounded radius and then
            // rounded the same way, never below the required minimum.
            if (mod == OtomatikSpiralModu.Otomatik && l > 0.001)
            {
                double lYeni = EnIyiL(r);
                if (!double.IsNaN(lYeni)) l = lYeni;
                if (a.SpiralYuvarlama > 0)
                {
                    double adim = a.SpiralYuvarlama;
                    double lAlt = EnKucukL(r);
                    double yuvarlak = Math.Round(l / adim) * adim;
                    if (yuvarlak < lAlt) yuvarlak = Math.Ceiling(lAlt / adim) * adim;
                    for (int i = 0; i < 1000 && !Sigar(r, yuvarlak) && yuvarlak - adim >= lAlt - 1e-9; i++)
                        yuvarlak -= adim;
                    if (Sigar(r, yuvarlak)) l = yuvarlak;
                }
            }
            if (!Sigar(r, l)) return false;
            if (spiralKosulu > 0 && r < spiralKosulu && l < 0.001 && mod == OtomatikSpiralModu.Otomatik)
                uyarilar.Add("spiral gerekirken spiral sığmadı");
            if (lKriter > 0 && l > 0.001 && l < lKriter - 1e-6)
                uyarilar.Add("spiral boyu kriterdeki en küçük boydan (" + S(lKriter) + " m) kısa");
            Yerlestir(r, l, out girisTeget, out cikisTeget);
            yaricap = r;
            spiral = l;
            return true;

            bool Yerlestir(double tr, double tl, out double tg, out double tc)
            {
                return GuzergahNesnesi.GrubuYerlestir(Grup(tr, tl), sapma, out tg, out tc);
            }

            // Grup someye yerleşiyor ve teğet boyları tavanları aşmıyor mu
            bool Sigar(double sr, double sl)
            {
                double g1, g2;
                // The spiral angle l/r must stay below 99.9% of the deflection, and the tangent
                // lengths may exceed the caps only by 1e-7.
                return sr > 0 && sl >= 0 && sl < sr * mutlak * 0.999 && Yerlestir(sr, sl, out g1, out g2)
                    && g1 <= tavanGiris + 1e-7 && g2 <= tavanCikis + 1e-7;
            }

            // Noktaların geçici güzergaha ofset kareleri toplamı; sığmayan grup için double.MaxValue
            double Hata(double ar, double al)
            {
                // Same error measure as in KurpIyilestir, but with one symmetric spiral length and
                // its own cache and temporary route.
                if (!(ar > 0) || !(al >= 0) || al >= ar * mutlak * 0.999) return double.MaxValue;
                var anahtar = (ar, al);
                double acar;
                if (onbellek.TryGetValue(anahtar, out acar)) return acar;
                var gr = Grup(ar, al);
                double g1, g2;
                if (!GuzergahNesnesi.GrubuYerlestir(gr, sapma, out g1, out g2) || g1 > tavanGiris + 1e-7 || g2 > tavanCikis + 1e-7)
                {
                    onbellek[anahtar] = double.MaxValue;
                    return double.MaxValue;
                }
                gecici.Parcalar.Clear();
                gecici.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = uzak - g1 });
                gecici.Parcalar.AddRange(gr);
                gecici.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = uzak - g2 });
                gecici.Hesapla();
                double acar2 = 0;
                foreach (var nokta in noktalar)
                {
                    double O, ok;
                    if (gecici.KmOfsetAl(nokta[0], nokta[1], out O, out ok)) acar2 += ok * ok;
                    else acar2 += OrnegeUzaklikKare(gecici, nokta);
                }
                onbellek[anahtar] = acar2;
                return acar2;
            }

            // Otomatik modda spiral gereken yarıçaptan küçük kurplar için en küçük spiral boyu
            double EnKucukL(double vr)
            {
                // Non-zero only in automatic mode, with a positive spiral-required radius and vr
                // below it; the value is then the criterion spiral length, at least 1.
                if (mod != OtomatikSpiralModu.Otomatik || !(spiralKosulu > 0) || !(vr < spiralKosulu)) return 0;
                return Math.Max(lKriter, 1.0);
            }

            // Verilen spiral boyu için en küçük yarıçap
            double AltR(double vl, double sinir)
            {
                // The lowest radius is at least the given bound and 0.5, and large enough that l/r
                // stays below 99.8% of the deflection; for example l = 60 at deflection 0.3 gives
                // about 200.4.
                return Math.Max(Math.Max(sinir, 0.5), vl / (mutlak * 0.998) + 1e-6);
            }

            // Verilen spiral boyu için sığan en büyük yarıçap (önbellekli)
            double UstR(double vl, double sinir)
            {
                // Results are cached per (spiral, bound) pair because the same pairs are queried
                // repeatedly; the search runs from AltR up to 1e6.
                double ust;
                if (!ustler.TryGetValue((vl, sinir), out ust))
                    ustler[(vl, sinir)] = ust = EnBuyukSigan(x => Sigar(x, vl), AltR(vl, sinir), 1e6);
                return ust;
            }

            // Verilen spiral boyu için en iyi yarıçap
            double EnIyiR(double vl, double sinir)
            {
                // The best radius is searched in log space between the lowest and the largest
                // fitting radius; it is NaN when nothing fits.
                double alt = AltR(vl, sinir), ust = UstR(vl, sinir);
                if (double.IsNaN(ust)) return double.NaN;
                return Math.Exp(Ara(x => Hata(Math.Exp(x), vl), Math.Log(alt), Math.Log(ust)));
            }

            // Verilen yarıçap için en iyi spiral boyu
            double EnIyiL(double vr)
            {
                // Searches between the minimum required spiral and the largest fitting spiral
                // below 0.99·r·|deflection|.
                double alt = EnKucukL(vr), ust = EnBuyukSigan(x => Sigar(vr, x), alt, vr * mutlak * 0.99);
                if (double.IsNaN(ust)) return double.NaN;
                return Ara(x => Hata(vr, x), alt, ust, 12, 28);
            }
        }

        /// <summary>Örnek noktaların güzergaha ofsetlerinden en büyük sapma, karesel ortalama ve en büyük sapmanın km'si.</summary>
        public static void Sapmalar(GuzergahNesnesi g, List<double[]> ornekler, out double enBuyuk, out double karesel, out double enBuyukKm)
        {
            // Samples the route cannot project are skipped and not counted. karesel ends as the
            // RMS of the counted offsets, or zero when none project.
            enBuyuk = karesel = enBuyukKm = 0;
            int adet = 0;
            foreach (var q in ornekler)
            {
                double km, ofset;
                if (!g.KmOfsetAl(q[0], q[1], out km, out ofset)) continue;
                adet++;
                karesel += ofset * ofset;
                if (Math.Abs(ofset) > enBuyuk)
                {
                    enBuyuk = Math.Abs(ofset);
                    enBuyukKm = km;
                }
            }
            karesel = adet > 0 ? Math.Sqrt(karesel / adet) : 0;
        }

        /// <summary>
        /// Euclidean distance between two [x, y] points; NoktaMesafesi below computes the same
        /// value.
        /// </summary>
        internal static double Mesafe(double[] u, double[] v) { return Math.Sqrt(Math.Pow(u[0] - v[0], 2) + Math.Pow(u[1] - v[1], 2)); }
        internal static double NoktaMesafesi(double[] u, double[] v) { return Math.Sqrt(Math.Pow(u[0] - v[0], 2) + Math.Pow(u[1] - v[1], 2)); }
    }
}
