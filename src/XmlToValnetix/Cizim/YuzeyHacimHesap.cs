/*
 * Computes cut and fill volumes between two triangulated surfaces by intersecting their triangles
 * in plan and integrating the height difference over each overlap polygon. Hesapla first turns
 * both surfaces into triangles with plane equations, relative to a shared origin. It then buckets
 * the comparison triangles in a grid, clips each base triangle against nearby comparison triangles
 * and accumulates the results in a HacimSonucu. When asked, the same overlap polygons are also
 * fanned into a FarkYuzeyiVerisi whose heights are the difference. The remaining types carry
 * results or offer surface names to a property editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    public class MalzemeHacimSatiri
    {
        public double Km;
        public double AraMesafe;
        public double Alan;
        public double Hacim;
        public double Toplam;
    }

    /// <summary>Yüzey adı alanında çizimdeki yüzeylerin adlarını öneri olarak listeler; serbest yazıma da izin verir.</summary>
    public class KoridorYuzeyAdiConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

        /// <summary>
        /// Non-exclusive values let names that are not in the list be typed.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The list starts with an empty entry, followed by surface names from
            // KoridorNesnesi.Yuzeyler with repeated names listed once; a missing provider leaves
            // just the empty entry.
            return new StandardValuesCollection(new[] { "" }
                .Concat((KoridorNesnesi.Yuzeyler?.Invoke() ?? Enumerable.Empty<YuzeyNesnesi>()).Select(y => YuzeyBoykesiti.YuzeyAdiAl(y)))
                .Distinct()
                .ToArray());
        }
    }

    /// <summary>İki yüzeyin karşılaştırılmasıyla bulunan hacim sonucu.</summary>
    public class HacimSonucu
    {
        public double Alan2B;   // çakışan toplam alan [m²]
        /// <summary>
        /// Plan areas with negative or positive difference; sign-changing triangles are split
        /// between the two.
        /// </summary>
        public double KaziAlani;
        public double DolguAlani;
        public double Kazi;     // m³
        public double Dolgu;    // m³
        public string Hata;     // doluysa sonuç geçersiz; mesajı
    }

    /// <summary>Fark yüzeyi çizimi için kaynak hesap ve onun imzası.</summary>
    public class HacimYuzeyKaynagi
    {
        public HacimHesabi Hesap;
        public string Imza;
    }

    /// <summary>Çakışma alanının üçgenlenmiş fark yüzeyi: benzersiz tepe noktaları ve üçgen indeksleri.</summary>
    public class FarkYuzeyiVerisi
    {
        // Tepe noktaları mutlak koordinatta; Z iki yüzey arasındaki farktır.
        public readonly List<double> X = new List<double>();
        public readonly List<double> Y = new List<double>();
        public readonly List<double> Z = new List<double>();
        /// <summary>Üçgenler: her üçlü, tepe noktası indeksleridir.</summary>
        public readonly List<int> Ucgenler = new List<int>();
        /// <summary>
        /// Maps a packed, rounded plan position to a vertex index so that adjacent overlap polygons
        /// share vertices; the comparer comes from YuzeyNesnesi.
        /// </summary>
        private readonly Dictionary<long, int> _noktalar = new Dictionary<long, int>(YuzeyNesnesi.KenarKarsilastirici);

        /// <summary>
        /// ox and oy are the origin the incoming coordinates are relative to; they are added back
        /// when a vertex is stored.
        /// </summary>
        internal FarkYuzeyiVerisi(double ox, double oy) { _ox = ox; _oy = oy; }

        private readonly double _ox, _oy;

        /// <summary>Aynı konumdaki tepe noktaları paylaşılsın diye konum 1000'de yuvarlanıp anahtar olarak paketlenir.</summary>
        private int Nokta(double x, double y, double z)
        {
            // Rounded x fills the upper 32 bits and rounded y the lower 32, and the uint cast
            // keeps a negative y from sign-extending over the x part. For example, y = -0.5 gives
            // -500, which becomes 4294966796 in the low half. Points that round to the same key
            // reuse the first vertex and its Z.
            var anahtar = (((long)Math.Round(x * 1000)) << 32) ^ ((uint)(int)Math.Round(y * 1000));
            if (_noktalar.TryGetValue(anahtar, out var indeks)) return indeks;
            indeks = X.Count;
            X.Add(x + _ox);
            Y.Add(y + _oy);
            Z.Add(z);
            _noktalar[anahtar] = indeks;
            return indeks;
        }

        /// <summary>Çakışma çokgenini ilk köşeden fan üçgenlemesiyle ekler.</summary>
        internal void CokgenEkle(List<double> c, Func<int, double> kot)
        {
            // c holds x,y pairs relative to the origin and kot(i) gives the height of pair i.
            // Repeated consecutive vertices and a closing vertex equal to the first are dropped,
            // so corners merged by rounding do not form empty triangles.
            _kose.Clear();
            for (int n = c.Count / 2, i = 0; i < n; i++)
            {
                int v = Nokta(c[2 * i], c[2 * i + 1], kot(i));
                if (_kose.Count == 0 || _kose[_kose.Count - 1] != v) _kose.Add(v);
            }
            while (_kose.Count > 1 && _kose[0] == _kose[_kose.Count - 1]) _kose.RemoveAt(_kose.Count - 1);
            for (int i = 1; i + 1 < _kose.Count; i++)
            {
                int a = _kose[0], b = _kose[i], c2 = _kose[i + 1];
                if (a == b || b == c2 || a == c2) continue;
                double ex = X[b] - X[a], ey = Y[b] - Y[a], fx = X[c2] - X[a], fy = Y[c2] - Y[a];
                // The test uses the absolute coordinates stored in X and Y.
                if (Math.Abs(ex * fy - fx * ey) < 1e-8) continue; // dejenere üçgen
                Ucgenler.Add(a); Ucgenler.Add(b); Ucgenler.Add(c2);
            }
        }

        /// <summary>
        /// Scratch list that every CokgenEkle call clears and reuses.
        /// </summary>
        private readonly List<int> _kose = new List<int>(12);
    }

    public static class YuzeyHacimHesap
    {
        public static HacimSonucu Hesapla(YuzeyNesnesi taban, YuzeyNesnesi karsilastirma)
        {
            // Volumes only, without building a difference surface.
            return Hesapla(taban, karsilastirma, out _, false);
        }

        private struct Ucgen
        {
            /// <summary>
            /// Vertices relative to the origin in counter-clockwise order, the plane z = A x + B y
            /// + C through them, and the plan bounding box.
            /// </summary>
            public double X0, Y0, X1, Y1, X2, Y2, A, B, C, MinX, MinY, MaxX, MaxY;
        }

        /// <summary>Taban ve karşılaştırma üçgenlerini XY'de kesiştirip her kesişim çokgeninde farkı integre eder:
        /// fark&gt;0 dolgu, fark&lt;0 kazı. İstenirse kesişim çokgenlerinden fark yüzeyi de kurulur.</summary>
        public static HacimSonucu Hesapla(YuzeyNesnesi taban, YuzeyNesnesi karsilastirma, out FarkYuzeyiVerisi fark, bool farkIste)
        {
            fark = null;
            var s = new HacimSonucu();
            if (taban == null || karsilastirma == null) { s.Hata = "Yüzey çizimde yok."; return s; }
            if (taban.UcgenSayisi == 0 || karsilastirma.UcgenSayisi == 0) { s.Hata = "Yüzeyin üçgeni yok."; return s; }
            // Koordinatlar taban yüzeyin ilk dolu noktasına göre göreli alınır.
            double ox = 0, oy = 0;
            // If no point has a non-null Nolar entry, the origin stays at 0,0.
            for (int i = 0; i < taban.X.Count; i++) if (taban.Nolar[i] != null) { ox = taban.X[i]; oy = taban.Y[i]; break; }

            var ta = Ucgenler(taban, ox, oy); var tk = Ucgenler(karsilastirma, ox, oy);
            if (ta.Count == 0 || tk.Count == 0) { s.Hata = "Yüzeyin geçerli üçgeni yok."; return s; }

            // Karşılaştırma üçgenleri için hücre ızgarası.
            double minX = tk.Min(u => u.MinX), minY = tk.Min(u => u.MinY), maxX = tk.Max(u => u.MaxX), maxY = tk.Max(u => u.MaxY);
            // Cell size is about twice the side of the average comparison triangle area, with a
            // minimum of 1e-3. For a 100 by 50 extent with 200 triangles: 5000 / 200 = 25, whose
            // root is 5, so h = 10. That gives nx = 11 and ny = 6, clamped to 1..4096, and dx and
            // dy then spread the extent over the cells at about 9.09 and 8.33.
            double h = Math.Max(1e-3, Math.Sqrt(Math.Max(1e-6, (maxX - minX) * (maxY - minY)) / tk.Count) * 2);
            int nx = Math.Max(1, Math.Min(4096, (int)Math.Ceiling((maxX - minX) / h) + 1));
            int ny = Math.Max(1, Math.Min(4096, (int)Math.Ceiling((maxY - minY) / h) + 1));
            double dx = Math.Max(1e-9, (maxX - minX) / nx), dy = Math.Max(1e-9, (maxY - minY) / ny);
            var hucreler = new List<int>[nx * ny];
            for (int i = 0; i < tk.Count; i++)
            {
                int hx0 = Hucre(tk[i].MinX, minX, dx, nx), hx1 = Hucre(tk[i].MaxX, minX, dx, nx), hy0 = Hucre(tk[i].MinY, minY, dy, ny), hy1 = Hucre(tk[i].MaxY, minY, dy, ny);
                // Each comparison triangle is listed in every cell its bounding box touches.
                for (int hx = hx0; hx <= hx1; hx++) for (int hy = hy0; hy <= hy1; hy++) (hucreler[hy * nx + hx] ?? (hucreler[hy * nx + hx] = new List<int>())).Add(i);
            }

            var ff = farkIste ? new FarkYuzeyiVerisi(ox, oy) : null;
            // son[v] holds the last base triangle that tested comparison triangle v, so a triangle
            // found in several cells is clipped only once per base triangle.
            var son = new int[tk.Count]; for (int i = 0; i < son.Length; i++) son[i] = -1;
            var gecici = new List<double>(24);
            var gecici2 = new List<double>(24);
            for (int u = 0; u < ta.Count; u++)
            {
                var t = ta[u];
                if (t.MaxX < minX || t.MinX > maxX || t.MaxY < minY || t.MinY > maxY) continue;
                int hx0 = Hucre(t.MinX, minX, dx, nx), hx1 = Hucre(t.MaxX, minX, dx, nx), hy0 = Hucre(t.MinY, minY, dy, ny), hy1 = Hucre(t.MaxY, minY, dy, ny);
                for (int hx = hx0; hx <= hx1; hx++) for (int hy = hy0; hy <= hy1; hy++)
                    {
                        var adaylar = hucreler[hy * nx + hx]; if (adaylar == null) continue;
                        foreach (int v in adaylar)
                        {
                            if (son[v] == u) continue; son[v] = u; // bir kez: aynı üçgen birden çok hücrede olabilir
                            var k = tk[v];
                            if (k.MaxX < t.MinX || k.MinX > t.MaxX || k.MaxY < t.MinY || k.MinY > t.MaxY) continue;
                            gecici.Clear();
                            gecici.Add(t.X0); gecici.Add(t.Y0); gecici.Add(t.X1); gecici.Add(t.Y1); gecici.Add(t.X2); gecici.Add(t.Y2);
                            // Both triangles are counter-clockwise, so keeping the left side of
                            // each comparison edge leaves their overlap. Fewer than three vertices
                            // after any edge means there is no overlap.
                            if (!Kirp(gecici, gecici2, k.X0, k.Y0, k.X1, k.Y1) || !Kirp(gecici, gecici2, k.X1, k.Y1, k.X2, k.Y2) || !Kirp(gecici, gecici2, k.X2, k.Y2, k.X0, k.Y0)) continue;
                            CokgeniTopla(gecici, t, k, s);
                            if (ff != null)
                            {
                                var kTaban = t; var kKars = k; var kc = gecici;
                                // The height is evaluated inside CokgenEkle while gecici still
                                // holds this polygon: the comparison plane minus the base plane at
                                // each vertex.
                                ff.CokgenEkle(gecici, i => (kKars.A - kTaban.A) * kc[2 * i] + (kKars.B - kTaban.B) * kc[2 * i + 1] + (kKars.C - kTaban.C));
                            }
                        }
                    }
            }
            // Negligible overlap yields an error and no difference surface. Otherwise fark is ff,
            // which is null when farkIste is false.
            if (s.Alan2B <= 1e-9) s.Hata = "Yüzeyler üst üste gelmiyor.";
            else fark = ff;
            return s;
        }

        private static int Hucre(double v, double min, double h, int n)
        {
            // Positions are clamped to the grid. For example, v = min + 25 with a cell size of
            // 9.09 gives cell 2, and values past either edge map to the first or last cell.
            int i = (int)((v - min) / h);
            return Math.Max(0, Math.Min(n - 1, i));
        }

        private static List<Ucgen> Ucgenler(YuzeyNesnesi y, double ox, double oy)
        {
            var liste = new List<Ucgen>(y.UcgenSayisi);
            for (int i = 0; i + 2 < y.Ucgenler.Count; i += 3)
            {
                // Entries whose first index is negative are skipped, as are collinear triangles.
                int a = y.Ucgenler[i]; if (a < 0) continue;
                int b = y.Ucgenler[i + 1], c = y.Ucgenler[i + 2];
                double x1 = y.X[a] - ox, y1 = y.Y[a] - oy, x2 = y.X[b] - ox, y2 = y.Y[b] - oy, x3 = y.X[c] - ox, y3 = y.Y[c] - oy;
                double z1 = y.Z[a], z2 = y.Z[b], z3 = y.Z[c];
                double d = (x2 - x1) * (y3 - y1) - (x3 - x1) * (y2 - y1);
                if (Math.Abs(d) < 1e-10) continue; // doğrusal
                // Swapping the second and third vertices makes d positive, so every triangle is
                // counter-clockwise, which the clipping relies on.
                if (d < 0) { var t = x2; x2 = x3; x3 = t; t = y2; y2 = y3; y3 = t; t = z2; z2 = z3; z3 = t; d = -d; }
                // Cramer's rule gives the plane slopes. For (0,0,0), (1,0,2) and (0,1,3): d = 1, A
                // = 2, B = 3 and C = 0, so z = 2x + 3y.
                double A = ((z2 - z1) * (y3 - y1) - (z3 - z1) * (y2 - y1)) / d;
                double B = ((x2 - x1) * (z3 - z1) - (x3 - x1) * (z2 - z1)) / d;
                liste.Add(new Ucgen { X0 = x1, Y0 = y1, X1 = x2, Y1 = y2, X2 = x3, Y2 = y3, A = A, B = B, C = z1 - A * x1 - B * y1, MinX = Math.Min(x1, Math.Min(x2, x3)), MaxX = Math.Max(x1, Math.Max(x2, x3)), MinY = Math.Min(y1, Math.Min(y2, y3)), MaxY = Math.Max(y1, Math.Max(y2, y3)) });
            }
            return liste;
        }

        /// <summary>Çokgeni bir kenar doğrusunun sol tarafına kırpar (Sutherland-Hodgman tek adım).
        /// En az 3 köşe kalırsa true döner.</summary>
        private static bool Kirp(List<double> cokgen, List<double> gecici, double ax, double ay, double bx, double by)
        {
            gecici.Clear();
            int n = cokgen.Count / 2;
            double ex = bx - ax, ey = by - ay;
            for (int i = 0; i < n; i++)
            {
                double px = cokgen[2 * i], py = cokgen[2 * i + 1];
                int j = (i + 1) % n;
                double qx = cokgen[2 * j], qy = cokgen[2 * j + 1];
                // The cross products place p and q relative to edge a→b, where non-negative means
                // on the left or on the line. Points on the left are kept, and a side change adds
                // the crossing at f = dp / (dp - dq).
                double dp = ex * (py - ay) - ey * (px - ax), dq = ex * (qy - ay) - ey * (qx - ax);
                if (dp >= 0) { gecici.Add(px); gecici.Add(py); }
                if ((dp >= 0) != (dq >= 0))
                {
                    double f = dp / (dp - dq);
                    gecici.Add(px + (qx - px) * f); gecici.Add(py + (qy - py) * f);
                }
            }
            // The clipped polygon replaces the input; gecici is only scratch space.
            cokgen.Clear(); cokgen.AddRange(gecici);
            return cokgen.Count >= 6;
        }

        private static void CokgeniTopla(List<double> c, Ucgen taban, Ucgen kars, HacimSonucu s)
        {
            // Both surfaces are planes over this polygon, so the difference is linear and is
            // evaluated from the coefficient differences at each vertex.
            double Fark(int i) => (kars.A - taban.A) * c[2 * i] + (kars.B - taban.B) * c[2 * i + 1] + (kars.C - taban.C);
            int n = c.Count / 2;
            double d0 = Fark(0);
            // Fans the convex clipped polygon from its first vertex.
            for (int i = 1; i + 1 < n; i++) UcgeniTopla(c[0], c[1], d0, c[2 * i], c[2 * i + 1], Fark(i), c[2 * i + 2], c[2 * i + 3], Fark(i + 1), s);
        }

        /// <summary>Bir üçgen üzerindeki doğrusal farkın hacmi; fark işaret değiştiriyorsa üçgen sıfır çizgisinden
        /// bölünüp dolgu ve kazı ayrı toplanır.</summary>
        private static void UcgeniTopla(double x0, double y0, double d0, double x1, double y1, double d1, double x2, double y2, double d2, HacimSonucu s)
        {
            // Area times the mean vertex difference is the exact integral of a linear difference
            // over the triangle.
            double A = Math.Abs((x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0)) / 2;
            if (A < 1e-12) return;
            s.Alan2B += A;
            double h = A * (d0 + d1 + d2) / 3;
            bool allP = d0 >= 0 && d1 >= 0 && d2 >= 0, allN = d0 <= 0 && d1 <= 0 && d2 <= 0;
            // All non-negative counts as fill. When all three are zero this branch adds zero
            // volume and no area.
            if (allP) { s.Dolgu += h; if (h > 0) s.DolguAlani += A; return; }
            // h is non-positive here, so subtracting it adds its magnitude to Kazi.
            if (allN) { s.Kazi -= h; if (h < 0) s.KaziAlani += A; return; }
            // işaret değişiyor: pozitif kısım dolgu, kalanı kazı.
            double[] xs = new[] { x0, x1, x2 }, ys = new[] { y0, y1, y2 }, ds = new[] { d0, d1, d2 };
            var px = new List<double>(4); var py = new List<double>(4); var pd = new List<double>(4);
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3;
                // Builds the positive part of the triangle, with zero difference at the crossing
                // points.
                if (ds[i] >= 0) { px.Add(xs[i]); py.Add(ys[i]); pd.Add(ds[i]); }
                if ((ds[i] >= 0) != (ds[j] >= 0))
                { double f = ds[i] / (ds[i] - ds[j]); px.Add(xs[i] + (xs[j] - xs[i]) * f); py.Add(ys[i] + (ys[j] - ys[i]) * f); pd.Add(0.0); }
            }
            double alanDol = 0, ham = 0;
            for (int i = 1; i + 1 < px.Count; i++) { double a = Math.Abs((px[i] - px[0]) * (py[i + 1] - py[0]) - (px[i + 1] - px[0]) * (py[i] - py[0])) / 2; alanDol += a; ham += a * (pd[0] + pd[i] + pd[i + 1]) / 3; }
            // The negative part integrates to h - ham, so Kazi gains ham - h. Example with area 1
            // and d = 2, -1, -1: h = 0, the crossings lie two thirds along both edges from vertex
            // 0, the positive area is 4/9 and ham = 4/9 * 2/3 = 8/27. Dolgu and Kazi each gain
            // 8/27, DolguAlani gains 4/9 and KaziAlani gains 5/9.
            s.Dolgu += ham; s.DolguAlani += alanDol; s.Kazi += (ham - h); s.KaziAlani += Math.Max(0, A - alanDol);
        }
    }
}
