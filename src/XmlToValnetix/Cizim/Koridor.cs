/*
 * Computes a road corridor from an alignment and its template. Kilometreler picks the stations,
 * and KesitHesapla builds one cross section at each station: plan position, design elevation,
 * platform and slope, superelevation, the ground line cut from the terrain triangle index, and
 * cut/fill area. Olustur passes one terrain index and one platform-width cache to every station.
 * The resulting section list feeds OznitelikCizgileri (feature lines), YuzeyOlustur (sections'
 * envelopes stitched into triangles), HacimTablosu and MalzemeTablolari. A surface built from a
 * corridor stores its source and the corridor's signature, so YuzeyDurumu can report when it is
 * stale and YuzeyiGuncelle can rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Koridor hesabı: kilometre kesitleri, platform noktalarının yol hattına göre
    /// yerleştirilmesi, arazi kesiti (ön hesap) ve kazı/dolgu alanı.
    /// </summary>
    public static class KoridorHesap
    {
        /// <summary>Kesit kilometreleri: kesit aralığı ızgarası + (isteğe bağlı) geometri noktaları.</summary>
        public static System.Collections.Generic.List<double> Kilometreler(
            GuzergahNesnesi g, TipKesitTanimi t, double bas, double bit)
        {
            // The start and end stations are always seeded. When bas <= bit, the result therefore
            // contains at least bas; when bas > bit, the range filter below leaves it empty.
            var km = new System.Collections.Generic.List<double> { bas, bit };
            foreach (var p in g.Parcalar)
            {
                // Each alignment piece is clipped to the requested range, and pieces lying
                // entirely outside it are skipped with a 1e-9 tolerance.
                double a = Math.Max(p.BaslangicKm, bas), b = Math.Min(p.BitisKm, bit);
                if (b < a - 1e-9) continue;
                // Pieces of type Dogru use KesitAraligi; every other piece type uses
                // KurpKesitAraligi.
                double aralik = p.Tip == GuzergahParcaTipi.Dogru ? t.KesitAraligi : t.KurpKesitAraligi;
                // Any interval below 0.1, including zero or negative values, turns off grid
                // sampling for this piece, so the stepping loop cannot run with a zero or backward
                // step.
                if (aralik >= 0.1)
                {
                    // The grid is aligned to multiples of the interval, not to the piece start.
                    // For example, a=112.3 and aralik=20 give ceil(5.615)*20 = 120, then 140 and
                    // so on. The -1e-9 keeps a start that is already a multiple: a=120 yields 120,
                    // not 140.
                    double k = Math.Ceiling(a / aralik - 1e-9) * aralik;
                    // The 200000 cap counts the whole list, so a tiny interval over a long range
                    // cannot grow it without bound.
                    while (k <= b + 1e-9 && km.Count < 200000)
                    {
                        // Rounding to 6 decimals removes the drift that builds up from repeated
                        // addition of the interval.
                        km.Add(Math.Round(k, 6));
                        k += aralik;
                    }
                }
                if (t.GeometriNoktalarindaKesit)
                {
                    // Piece boundaries are added unclipped; any that fall outside [bas, bit] are
                    // removed by the final filter.
                    km.Add(p.BaslangicKm);
                    km.Add(p.BitisKm);
                }
            }
            if (t.GeometriNoktalarindaKesit)
            {
                // The start and end of every platform and slope range also become stations, so
                // each definition change has its own section.
                foreach (var s in t.Platformlar.Cast<IKmAraligi>().Concat(t.Sevler))
                {
                    km.Add(s.BaslangicKm);
                    km.Add(s.BitisKm);
                }
                var d = g.Dusey;
                for (int i = 0; i < d.Count; i++)
                {
                    // Each vertical point is sampled, and a curve adds its two ends at half its
                    // length either side. For example, Km=500 and Uzunluk=80 give 460, 500 and
                    // 540.
                    km.Add(d[i].Km);
                    if (d[i].Tip != DuseyKurpTipi.Yok && d[i].Uzunluk > 0)
                    {
                        km.Add(d[i].Km - d[i].Uzunluk / 2);
                        km.Add(d[i].Km + d[i].Uzunluk / 2);
                    }
                }
                // Dever tablosundaki satırların kilometreleri de kesit olarak örneklenir.
                if (t.DeverUygula) km.AddRange(g.Dever.Satirlar.Select(s => s.Km));
            }
            // The candidates are sorted, limited to [bas, bit] with a 1e-6 tolerance, and
            // de-duplicated. Each station is compared with the last one kept: 100.0000 is kept,
            // 100.0008 is dropped, and 100.0015 is kept because it is 0.0015 past 100.0000.
            var sonuc = new System.Collections.Generic.List<double>();
            foreach (var k in km.Where(k => k >= bas - 1e-6 && k <= bit + 1e-6).OrderBy(k => k))
                if (sonuc.Count == 0 || k - sonuc[sonuc.Count - 1] > 1e-3) sonuc.Add(k);
            return sonuc;
        }

        /// <summary>Tüm kesitleri hesaplar. Arazi yoksa kazı/dolgu alanı hesaplanmaz.</summary>
        public static System.Collections.Generic.List<KoridorKesiti> Olustur(
            GuzergahNesnesi g, YuzeyNesnesi arazi, double bas, double bit)
        {
            var t = g.TipKesit;
            // The index is built only for a surface that has triangles. With a null index,
            // sections get no ground line and no cut/fill areas.
            EnkesitHesaplayici.UcgenIndeksi indeks = arazi != null && arazi.UcgenSayisi > 0
                ? BoykesitHesaplayici.Indeks(arazi) : null;
            // Aynı platformun genişliği bir kez hesaplanıp her kesitte yeniden kullanılır.
            var genislikler = new System.Collections.Generic.Dictionary<PlatformTanimi, double>();
            // Stations are computed independently in ascending order, and all of them share one
            // index and one width cache.
            return Kilometreler(g, t, bas, bit).Select(km => KesitHesapla(g, t, indeks, km, genislikler)).ToList();
        }

        /// <summary>Tek kesit hesabı.</summary>
        public static KoridorKesiti KesitHesapla(GuzergahNesnesi g, YuzeyNesnesi arazi, double km)
        {
            // This overload rebuilds the triangle index and starts an empty width cache on every
            // call, while Olustur builds them once for all stations.
            EnkesitHesaplayici.UcgenIndeksi indeks = arazi != null && arazi.UcgenSayisi > 0
                ? BoykesitHesaplayici.Indeks(arazi) : null;
            return KesitHesapla(g, g.TipKesit, indeks, km, new System.Collections.Generic.Dictionary<PlatformTanimi, double>());
        }

        /// <summary><paramref name="genislikler"/> tekrar kullanılan platform genişlik önbelleğidir.</summary>
        private static KoridorKesiti KesitHesapla(GuzergahNesnesi g, TipKesitTanimi t,
            EnkesitHesaplayici.UcgenIndeksi indeks, double km,
            System.Collections.Generic.Dictionary<PlatformTanimi, double> genislikler)
        {
            // Each failed check below sets Hata and returns at once, so every later field keeps
            // its default value.
            var k = new KoridorKesiti { Km = km };
            // KonumAl supplies the plan point and the direction angle; a false result means the
            // station is off the alignment.
            if (!g.KonumAl(km, out k.X, out k.Y, out k.Aci)) { k.Hata = "Kilometre güzergahın dışında."; return k; }
            double? kot = DuseyGeometri.KotAl(g.Dusey, km);
            // Fewer than two vertical points is reported as a missing profile; otherwise the
            // station lies outside the profile.
            if (kot == null) { k.Hata = g.Dusey.Count < 2 ? "Güzergahın düşey geometrisi (proje hattı) yok."
                                                          : "Kilometre düşey geometrinin dışında."; return k; }
            k.ProjeKotu = kot.Value;
            k.Platform = t.PlatformBul(km);
            if (k.Platform == null || k.Platform.Noktalar.Count == 0)
            {
                k.Hata = k.Platform == null ? "Bu kilometreye platform atanmamış." : "Platform tanımında nokta yok.";
                return k;
            }
            k.Sev = t.SevBul(km);
            // Superelevation is applied only when the template enables it and the table yields a
            // slope at this station.
            if (t.DeverUygula && g.Dever.EgimGetir(km, out var egim, out _))
            {
                k.DeverEgimi = egim;
                // Eksen kotu dever nedeniyle oluşan farkla kaydırılır.
                k.EksenKotFarki = g.Dever.EksenKotFarki(km);
                // The design elevation is shifted before the terrain is sampled, because the
                // ground heights below are stored relative to this shifted value.
                k.ProjeKotu += k.EksenKotFarki;
            }
            if (indeks != null)
            {
                // The cache is keyed by platform instance, so a width is measured once per
                // platform for the whole run.
                if (!genislikler.TryGetValue(k.Platform, out double plGenislik))
                {
                    // Platformun eksenden en uzak (boş ve arazi noktaları hariç) noktasının uzaklığı.
                    var uzakliklar = TipKesitHesap.Hesapla(k.Platform, null, null, null, null)
                        .Where(n => !n.Bos && !n.Arazi).Select(n => Math.Abs(n.Konum.X)).ToList();
                    // A platform with no qualifying points has width 0, so the section still spans
                    // the minimum margin.
                    plGenislik = uzakliklar.Count == 0 ? 0 : uzakliklar.Max();
                    genislikler[k.Platform] = plGenislik;
                }
                // The half-width is the platform width plus the larger of 5 and the slope search
                // distance. For example, width 6 and search distance 12 give 18 on each side.
                double yari = plGenislik + Math.Max(5, t.SevAramaMesafesi);
                double dx = Math.Sin(k.Aci), dy = -Math.Cos(k.Aci); // güzergah eksenine dik
                // The left end is the axis point minus the perpendicular vector times yari, and
                // the right end is the axis point plus it.
                var yer = new EnkesitYeri
                {
                    Km = km, Aci = k.Aci, EksenX = k.X, EksenY = k.Y,
                    SolX = k.X - dx * yari, SolY = k.Y - dy * yari, SagX = k.X + dx * yari, SagY = k.Y + dy * yari
                };
                var cizgi = new System.Collections.Generic.List<PointD>();
                // Intersections whose second value is NaN are dropped, and the rest are sorted by
                // their first value, the offset along the section.
                foreach (var p in indeks.Kes(yer, yari, yari)
                    .Where(p => !double.IsNaN(p[1])).OrderBy(p => p[0]))
                {
                    if (cizgi.Count > 0 && p[0] - cizgi[cizgi.Count - 1].X < 1e-3) continue; // aynı x — ilk kazanır
                    // Heights are stored relative to the design elevation, so y=0 is the axis
                    // grade and negative y lies below it.
                    cizgi.Add(new PointD(p[0], p[1] - k.ProjeKotu));
                }
                // Enkesit x'i eksende 0; yeterli kesim noktası yoksa arazi null kalır.
                if (cizgi.Count >= 2) k.Arazi = cizgi;
            }
            // The template is now resolved again with slope, superelevation and the ground line,
            // giving the final point positions.
            k.Konumlar = TipKesitHesap.Hesapla(k.Platform, k.Sev, k.DeverEgimi, null, k.Arazi);
            k.Yaklasik = k.Konumlar.Any(n => n.Arazi && !n.Bos);
            if (k.Arazi != null)
            {
                // Cut/fill is measured between the ground line and the lower envelope of every
                // section piece, so the lowest template line acts as the base.
                AlanHesapla(k.Arazi, Zarf(k.Parcalar().Select(p => p.Noktalar), false), out k.KaziAlani, out k.DolguAlani);
                k.KaziAlani = Math.Round(k.KaziAlani, 4);
                k.DolguAlani = Math.Round(k.DolguAlani, 4);
            }
            return k;
        }

        /// <summary>
        /// Bir yüzeyin kesit hattı boyunca kesiti (x eksende 0, y proje kotuna göre). Yüzeyin
        /// dışında kalan aralıklarda çizgi ayrı parçalara bölünür.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.List<PointD>> YuzeyKesiti(
            YuzeyNesnesi yuzey, KoridorKesiti kesit, double yari)
        {
            var parcalar = new System.Collections.Generic.List<System.Collections.Generic.List<PointD>>();
            // Missing inputs, an invalid section or a surface without triangles give an empty list
            // rather than null.
            if (yuzey == null || kesit == null || !kesit.Gecerli || yuzey.UcgenSayisi == 0) return parcalar;
            // The index is rebuilt on every call, so repeated calls for many sections each pay
            // that cost.
            EnkesitHesaplayici.UcgenIndeksi indeks = BoykesitHesaplayici.Indeks(yuzey);
            double dx = Math.Sin(kesit.Aci), dy = -Math.Cos(kesit.Aci);
            var yer = new EnkesitYeri
            {
                Km = kesit.Km, Aci = kesit.Aci, EksenX = kesit.X, EksenY = kesit.Y,
                SolX = kesit.X - dx * yari, SolY = kesit.Y - dy * yari, SagX = kesit.X + dx * yari, SagY = kesit.Y + dy * yari
            };
            var noktalar = new System.Collections.Generic.List<PointD>();
            foreach (var p in indeks.Kes(yer, yari, yari)
                .Where(p => !double.IsNaN(p[1])).OrderBy(p => p[0]))
            {
                // As in KesitHesapla, a point within 1 mm of the previous kept offset is dropped
                // and the first one is kept.
                if (noktalar.Count > 0 && p[0] - noktalar[noktalar.Count - 1].X < 1e-3) continue;
                noktalar.Add(new PointD(p[0], p[1] - kesit.ProjeKotu));
            }
            System.Collections.Generic.List<PointD> cizgi = null;
            // Consecutive points are joined unless the midpoint between them is off the surface.
            // For example, points at x=-10 and x=4 test x=-3; if the surface has no height there,
            // 4 starts a new part.
            for (int i = 0; i < noktalar.Count; i++)
            {
                if (cizgi != null && i > 0)
                {
                    // İki nokta arasının ortası yüzeyin dışındaysa çizgi burada kesilir.
                    double orta = (noktalar[i - 1].X + noktalar[i].X) / 2;
                    if (double.IsNaN(indeks.KotAl(kesit.X + dx * orta, kesit.Y + dy * orta))) cizgi = null;
                }
                if (cizgi == null)
                {
                    cizgi = new System.Collections.Generic.List<PointD>();
                    parcalar.Add(cizgi);
                }
                cizgi.Add(noktalar[i]);
            }
            // Parts that hold a single isolated point cannot form a line, so they are dropped.
            parcalar.RemoveAll(p => p.Count < 2);
            return parcalar;
        }

        /// <summary>
        /// Çizgilerin üst (<paramref name="ust"/>) ya da alt zarfı. Düşey kenarlar atlanır;
        /// kenar kesişimleri de aday x olarak eklenir. Bir x'te soldan ve sağdan gelen değerler
        /// farklıysa iki nokta üretilir.
        /// </summary>
        public static System.Collections.Generic.List<PointD> Zarf(
            System.Collections.Generic.IEnumerable<System.Collections.Generic.List<PointD>> cizgiler, bool ust)
        {
            // 1) Tüm çizgilerin düşey olmayan kenarları, soldan sağa yönlü.
            var parcalar = new System.Collections.Generic.List<PointD[]>();
            // Every edge is stored left-to-right, so the coverage tests below can assume s[0].X <
            // s[1].X.
            foreach (var cizgi in cizgiler)
                for (int i = 0; i + 1 < cizgi.Count; i++)
                {
                    var p = cizgi[i]; var q = cizgi[i + 1];
                    if (Math.Abs(q.X - p.X) < 1e-9) continue; // düşey kenar
                    parcalar.Add(p.X < q.X ? new[] { p, q } : new[] { q, p });
                }
            var sonuc = new System.Collections.Generic.List<PointD>();
            // Input with only vertical edges, or with no edges at all, gives an empty envelope.
            if (parcalar.Count == 0) return sonuc;
            // 2) Aday x'ler: uç x'leri + kenar kesişimleri.
            var xler = new System.Collections.Generic.List<double>();
            foreach (var s in parcalar) { xler.Add(s[0].X); xler.Add(s[1].X); }
            // Every pair of edges is checked over their shared x range. A sign change in their
            // height difference marks a crossing, found by linear interpolation. For example, fl=2
            // and fh=-1 on [0, 3] give x = 0 + 3*2/3 = 2.
            for (int i = 0; i < parcalar.Count; i++)
                for (int j = i + 1; j < parcalar.Count; j++)
                {
                    var a = parcalar[i]; var b = parcalar[j];
                    double lo = Math.Max(a[0].X, b[0].X), hi = Math.Min(a[1].X, b[1].X);
                    // A shared x range shorter than 1e-9 cannot hold a crossing distinct from the
                    // endpoint candidates.
                    if (hi - lo < 1e-9) continue;
                    double fl = Deger(a, lo) - Deger(b, lo), fh = Deger(a, hi) - Deger(b, hi);
                    if (fl * fh < 0) xler.Add(lo + (hi - lo) * fl / (fl - fh));
                }
            xler.Sort();
            // 3) Her aday x'te soldan ve sağdan kapsayan kenarların zarf değeri.
            double sonX = double.NaN;
            foreach (var x in xler)
            {
                // Candidates within 1e-7 of the last one used are treated as the same x, so float
                // noise does not produce duplicate points.
                if (!double.IsNaN(sonX) && x - sonX < 1e-7) continue; // neredeyse aynı x
                sonX = x;
                // Edges that cover x from the left (starting before x and reaching it) and those
                // that cover it from the right (starting at or before x and continuing past it)
                // are evaluated separately. Each side yields its maximum for the upper envelope or
                // its minimum for the lower envelope.
                var det = new Func<bool, double?>(soldan =>
                {
                    double? d = null;
                    foreach (var s in parcalar)
                        if (soldan ? (s[0].X < x - 1e-9 && s[1].X >= x - 1e-9)
                                   : (s[0].X <= x + 1e-9 && s[1].X > x + 1e-9))
                        {
                            double y = Deger(s, x);
                            if (d == null || (ust ? y > d : y < d)) d = y;
                        }
                    return d;
                });
                double? g = det(true), s2 = det(false);
                // At a jump, for example one line ending at x=5 with y=2 and another starting
                // there with y=-1, both values are emitted at the same x, forming a vertical step.
                // Only one point is emitted when the two values agree within 1e-6 or when only one
                // side exists.
                if (g != null) sonuc.Add(new PointD(x, g.Value));
                if (s2 != null && (g == null || Math.Abs(s2.Value - g.Value) > 1e-6)) sonuc.Add(new PointD(x, s2.Value));
            }
            // 4) Art arda üç noktadan ortadaki, diğer ikisiyle aynı doğru üzerindeyse atılır.
            for (int i = sonuc.Count - 2; i >= 1; i--)
            {
                // The loop runs backward so that RemoveAt does not shift points not yet visited. A
                // near-zero cross product means the three points are collinear, and strictly
                // increasing x keeps the two points of a vertical step.
                var p = sonuc[i - 1]; var q = sonuc[i]; var r = sonuc[i + 1];
                if (Math.Abs((q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X)) < 1e-9
                    && q.X > p.X + 1e-9 && r.X > q.X + 1e-9)
                    sonuc.RemoveAt(i);
            }
            return sonuc;
        }

        /// <summary>
        /// Linear interpolation along an edge at x; the caller guarantees the edge is not vertical,
        /// because Zarf discards vertical edges.
        /// </summary>
        private static double Deger(PointD[] p, double x)
        {
            return p[0].Y + (p[1].Y - p[0].Y) * (x - p[0].X) / (p[1].X - p[0].X);
        }

        /// <summary>
        /// Returns the height at x on the first segment that runs left-to-right and spans the whole
        /// interval [xa, xb], or NaN when no segment spans it.
        /// </summary>
        private static double AraliktaDeger(System.Collections.Generic.List<PointD> cizgi, double xa, double xb, double x)
        {
            for (int i = 0; i + 1 < cizgi.Count; i++)
            {
                var p = cizgi[i]; var q = cizgi[i + 1];
                if (q.X - p.X < 1e-9 || p.X > xa + 1e-9 || q.X < xb - 1e-9) continue;
                return p.Y + (q.Y - p.Y) * (x - p.X) / (q.X - p.X);
            }
            return double.NaN;
        }

        /// <summary>
        /// Taban ile arazi kesiti arasındaki kazı/dolgu alanları. İkisi de soldan sağa artan
        /// x'lerde sıralı çizgilerdir; düşey kenarlar hesaba katılmaz.
        /// </summary>
        public static void AlanHesapla(
            System.Collections.Generic.List<PointD> arazi,
            System.Collections.Generic.List<PointD> taban,
            out double kazi, out double dolgu, System.Collections.Generic.List<AlanParcasi> parcalar = null)
        {
            kazi = dolgu = 0;
            // Both areas are zero when either line is missing or has fewer than two points.
            if (arazi == null || taban == null || arazi.Count < 2 || taban.Count < 2) return;
            // Only the x range that both lines cover is measured.
            double x0 = Math.Max(arazi[0].X, taban[0].X), x1 = Math.Min(arazi[arazi.Count - 1].X, taban[taban.Count - 1].X);
            if (x1 - x0 < 1e-6) return;
            // İstenirse alan parçaları da listeye eklenir.
            double toplamKazi = 0, toplamDolgu = 0;
            // Pieces below 1e-9 are ignored. The optional parcalar list receives each piece as a
            // polygon.
            void Ekle(bool kaziMi, double alan, params PointD[] koseler)
            {
                if (alan < 1e-9) return;
                if (kaziMi) toplamKazi += alan; else toplamDolgu += alan;
                parcalar?.Add(new AlanParcasi { Kazi = kaziMi, Koseler = koseler });
            }
            // Breakpoints of both lines inside the overlap, plus its two ends, split it into
            // intervals on which each line is a single straight segment.
            var xler = arazi.Select(p => p.X).Concat(taban.Select(p => p.X))
                .Where(x => x > x0 && x < x1).Concat(new double[] { x0, x1 }).OrderBy(x => x).ToList();
            for (int i = 0; i + 1 < xler.Count; i++)
            {
                double a = xler[i], b = xler[i + 1];
                if (b - a < 1e-7) continue;
                double ga = AraliktaDeger(arazi, a, b, a), gb = AraliktaDeger(arazi, a, b, b);
                double ta = AraliktaDeger(taban, a, b, a), tb = AraliktaDeger(taban, a, b, b);
                // An interval that one line does not span with a single segment contributes no
                // area.
                if (double.IsNaN(ga) || double.IsNaN(gb) || double.IsNaN(ta) || double.IsNaN(tb)) continue;
                // The difference is ground minus base, so a positive value means ground above the
                // base, which is counted as cut (kazi).
                double fa = ga - ta, fb = gb - tb;
                // When the ends have the same sign, the piece is a trapezoid. For example, fa=2
                // and fb=1 over a width of 4 give (3/2)*4 = 6 of cut.
                if (fa * fb >= 0)
                    Ekle(fa + fb >= 0, Math.Abs(fa + fb) / 2 * (b - a), new PointD(a, ta), new PointD(b, tb), new PointD(b, gb), new PointD(a, ga));
                else
                {
                    // The lines cross at m, where the linear difference is zero, and each side
                    // becomes a triangle. For example, a=0, b=4, fa=3 and fb=-1 give m=3, cut
                    // 1.5*3 = 4.5 and fill 0.5*1 = 0.5.
                    double m = a + (b - a) * fa / (fa - fb), tm = ta + (tb - ta) * (m - a) / (b - a);
                    Ekle(fa > 0, Math.Abs(fa) / 2 * (m - a), new PointD(a, ta), new PointD(m, tm), new PointD(a, ga));
                    Ekle(fb > 0, Math.Abs(fb) / 2 * (b - m), new PointD(m, tm), new PointD(b, tb), new PointD(b, gb));
                }
            }
            // The outputs are set only here, after every interval has been summed.
            kazi = toplamKazi; dolgu = toplamDolgu;
        }

        /// <summary>
        /// Kodlu platform noktalarının kesitler boyunca birleştirilmesiyle oluşan boyuna çizgiler
        /// (her nokta: dünya x, y, z ve kilometre). Aynı kod, taraf ve sıradaki noktalar ardışık
        /// geçerli kesitlerde aynı çizgiye eklenir.
        /// </summary>
        public static System.Collections.Generic.List<KoridorCizgisi> OznitelikCizgileri(
            System.Collections.Generic.List<KoridorKesiti> kesitler)
        {
            var cizgiler = new System.Collections.Generic.List<KoridorCizgisi>();
            // Anahtar -> sürmekte olan çizgi. Bir kesitte görülmeyen anahtarın çizgisi kapanır.
            var acik = new System.Collections.Generic.Dictionary<string, KoridorCizgisi>();
            foreach (var kesit in kesitler)
            {
                // An invalid section closes every open line, so no feature line jumps across it.
                if (!kesit.Gecerli) { acik.Clear(); continue; }
                var gorulen = new System.Collections.Generic.HashSet<string>();
                // Only points that Kullanilir accepts and that have a non-blank code are grouped,
                // by trimmed code and side. Side is -1 or 1, or 0 for points within 1e-4 of the
                // axis.
                foreach (var grup in kesit.Konumlar.Where(n => kesit.Kullanilir(n) && !string.IsNullOrWhiteSpace(n.Nokta.Kod))
                    .GroupBy(n => new { Kod = n.Nokta.Kod.Trim(), Taraf = Math.Abs(n.Konum.X) < 1e-4 ? 0 : Math.Sign(n.Konum.X) }))
                {
                    int sira = 0;
                    // Within a group, sira numbers the points outward from the axis. For example,
                    // two "EP" points on the right at 3.5 and 7 get the keys EP|1|0 and EP|1|1.
                    foreach (var n in grup.OrderBy(n => Math.Abs(n.Konum.X)))
                    {
                        // The key is upper-cased, so codes that differ only in case continue one
                        // line, while Kod keeps the spelling first seen.
                        string anahtar = grup.Key.Kod.ToUpperInvariant() + "|" + grup.Key.Taraf
                                         + "|" + sira.ToString(CultureInfo.InvariantCulture);
                        if (!acik.TryGetValue(anahtar, out var c))
                        {
                            c = new KoridorCizgisi { Kod = grup.Key.Kod, Taraf = grup.Key.Taraf, Sira = sira };
                            acik[anahtar] = c;
                            cizgiler.Add(c);
                        }
                        // Dunya converts the section-local offset and height into world x, y, z.
                        kesit.Dunya(n.Konum, out double dx, out double dy, out double dz);
                        c.Noktalar.Add(new double[] { dx, dy, dz, kesit.Km });
                        gorulen.Add(anahtar);
                        sira += 1;
                    }
                }
                // Bu kesitte görülmeyen çizgiler artık açık değil.
                foreach (var a in acik.Keys.Where(a => !gorulen.Contains(a)).ToList()) acik.Remove(a);
            }
            // Lines that reached only one section have no length and are dropped.
            return cizgiler.Where(c => c.Noktalar.Count >= 2).ToList();
        }

        /// <summary>
        /// Koridor yüzeyi: her geçerli kesitte seçili kodlu parçaların üst/alt zarfı dünya
        /// koordinatlarına çevrilir, ardışık kesitlerin zarfları üçgenlerle birleştirilir.
        /// </summary>
        public static YuzeyNesnesi YuzeyOlustur(string ad,
            System.Collections.Generic.List<KoridorKesiti> kesitler, bool ust,
            System.Collections.Generic.ICollection<string> kodlar)
        {
            var kodListe = new System.Collections.Generic.List<string>();
            var xler = new System.Collections.Generic.List<double>();
            var yler = new System.Collections.Generic.List<double>();
            var zler = new System.Collections.Generic.List<double>();
            var ucgenler = new System.Collections.Generic.List<int>();
            System.Collections.Generic.HashSet<string> kume = null;
            // A null code list selects every piece. Otherwise the codes are trimmed and matched
            // without regard to case.
            if (kodlar != null)
            {
                kume = new System.Collections.Generic.HashSet<string>(kodlar.Select(k => (k ?? "").Trim()),
                    System.StringComparer.OrdinalIgnoreCase);
            }
            System.Collections.Generic.List<int> oncekiZarf = null;
            System.Collections.Generic.List<double> oncekiX = null;
            foreach (var k in kesitler)
            {
                // An invalid section breaks the triangle strip, leaving a gap in the surface.
                if (!k.Gecerli) { oncekiZarf = null; continue; }
                var secili = System.Linq.Enumerable.Where(k.Parcalar(), p => kume == null || kume.Contains(p.Kod));
                var zarf = Zarf(System.Linq.Enumerable.Select(secili, p => p.Noktalar), ust);
                var sonNokta = new System.Collections.Generic.List<PointD>();
                // Points within 1e-4 in x collapse to one, keeping the higher value for an upper
                // envelope or the lower value otherwise. Zarf can emit two points at one x, and
                // Seritle needs x to advance.
                foreach (var p in zarf)
                {
                    if (sonNokta.Count > 0 && Math.Abs(p.X - sonNokta[sonNokta.Count - 1].X) < 1e-4)
                    {
                        if (ust ? p.Y > sonNokta[sonNokta.Count - 1].Y : p.Y < sonNokta[sonNokta.Count - 1].Y)
                            sonNokta[sonNokta.Count - 1] = p;
                    }
                    else sonNokta.Add(p);
                }
                // A section with fewer than two envelope points cannot form a strip edge, so it
                // breaks the strip like an invalid section.
                if (sonNokta.Count < 2) { oncekiZarf = null; continue; }
                var indeksler = new System.Collections.Generic.List<int>();
                var xler2 = new System.Collections.Generic.List<double>();
                foreach (var p in sonNokta)
                {
                    k.Dunya(p, out var dx, out var dy, out var dz);
                    // A vertex index is its position in the shared coordinate arrays, and its
                    // point code is that position plus one, as text.
                    indeksler.Add(xler.Count);
                    xler2.Add(p.X);
                    kodListe.Add((xler.Count + 1).ToString(CultureInfo.InvariantCulture));
                    xler.Add(dx); yler.Add(dy); zler.Add(dz);
                }
                if (oncekiZarf != null)
                    Seritle(oncekiZarf, oncekiX, indeksler, xler2, ucgenler);
                oncekiZarf = indeksler;
                oncekiX = xler2;
            }
            return new YuzeyNesnesi(ad, kodListe, xler, yler, zler, ucgenler);
        }

        /// <summary>Koridordan üretilen yüzey; kaynak koridor ve imzası yüzeyde saklanır, böylece
        /// koridor değiştiğinde yüzey güncellenebilir.</summary>
        public static YuzeyNesnesi YuzeyOlustur(string ad, KoridorNesnesi koridor, bool ust,
            System.Collections.Generic.List<string> kodlar, System.Collections.Generic.List<double> kilometreler = null)
        {
            // The stored Kodlar and Kilometreler are copies, so later edits to the caller's lists
            // do not change what YuzeyiGuncelle rebuilds.
            var yuzey = YuzeyOlustur(ad, KesitleriSec(koridor.Kesitler(), kilometreler), ust, kodlar);
            yuzey.KoridorKaynagi = new KoridorYuzeyKaynagi
            {
                Koridor = koridor, Ust = ust,
                Kodlar = kodlar?.ToList(), Kilometreler = kilometreler?.ToList(),
                KoridorImzasi = koridor.SonucImzasi,
            };
            return yuzey;
        }

        private static System.Collections.Generic.List<KoridorKesiti> KesitleriSec(
            System.Collections.Generic.List<KoridorKesiti> kesitler, System.Collections.Generic.List<double> kilometreler)
        {
            // A null station list keeps every section.
            if (kilometreler == null) return kesitler;
            var sirali = kilometreler.OrderBy(k => k).ToArray();
            return kesitler.Select(k =>
            {
                // The nearest stations on both sides are checked. For example, sirali {100, 200}
                // and Km=200.0004 give i=2; 200 lies within 0.001 of it, so the section is
                // selected.
                int ix = Array.BinarySearch(sirali, k.Km), i = ix >= 0 ? ix : ~ix;
                bool secili = ix >= 0
                    || (i < sirali.Length && sirali[i] - k.Km < 0.001)
                    || (i > 0 && k.Km - sirali[i - 1] < 0.001); // 1 mm payla eşleşir
                // Sections that are not selected are replaced by ones carrying only Km and Hata,
                // which keeps the list's length and order.
                return secili ? k : new KoridorKesiti { Km = k.Km, Hata = "Yüzeye seçilmedi." };
            }).ToList();
        }

        /// <summary>
        /// Yüzeyin kaynak koridorla uyumu: null ise güncel (veya kaynaksız), aksi halde kullanıcıya gösterilecek neden.
        /// </summary>
        public static string YuzeyDurumu(YuzeyNesnesi yuzey, Func<KoridorNesnesi, bool> cizimde)
        {
            // A surface with no corridor source gets no status message.
            var kaynak = yuzey?.KoridorKaynagi;
            if (kaynak == null) return null;
            // The caller's cizimde callback decides whether the source corridor still exists in
            // the drawing.
            if (kaynak.Koridor == null || !cizimde(kaynak.Koridor))
                return "Kaynak koridor çizimde yok; yüzey güncellenemez.";
            // A different result signature means the corridor has been recomputed since the
            // surface was built or last updated.
            if (kaynak.Koridor.SonucImzasi != kaynak.KoridorImzasi)
                return $"\"{kaynak.KoridorAdi}\" koridoru değişti; yüzey güncel değil.";
            return null;
        }

        /// <summary>
        /// Yüzeyi kaynak koridorun şu anki halinden yeniden kurar. Başarılıysa <b>true</b>, kaynak yoksa <b>false</b>.
        /// </summary>
        public static bool YuzeyiGuncelle(YuzeyNesnesi yuzey)
        {
            // A surface without a source corridor is left unchanged.
            var kaynak = yuzey?.KoridorKaynagi;
            if (kaynak?.Koridor == null) return false;
            // The rebuild reuses the stored side, codes and stations, so it reproduces the
            // original choices on the corridor's current sections.
            var yeni = YuzeyOlustur(yuzey.Ad, KesitleriSec(kaynak.Koridor.Kesitler(), kaynak.Kilometreler),
                kaynak.Ust, kaynak.Kodlar);
            // The data is replaced inside the existing surface object, so references held
            // elsewhere see the update.
            yuzey.VeriyiDegistir(yeni);
            // The signature is refreshed only after a successful rebuild, which makes
            // YuzeyDurumu's comparison match again.
            kaynak.KoridorImzasi = kaynak.Koridor.SonucImzasi;
            return true;
        }

        /// <summary>
        /// Merges two rows of vertices ordered by x, as in a merge step. Each loop emits one
        /// triangle and advances the row whose next x is smaller, with ties going to row a. This
        /// gives (a.Count-1)+(b.Count-1) triangles; for example, 3 and 2 points give 3.
        /// </summary>
        private static void Seritle(System.Collections.Generic.List<int> a, System.Collections.Generic.List<double> ax,
                                    System.Collections.Generic.List<int> b, System.Collections.Generic.List<double> bx,
                                    System.Collections.Generic.List<int> ucgenler)
        {
            int i = 0, j = 0;
            while (i < a.Count - 1 || j < b.Count - 1) // x'i küçük olan taraf önce ilerler
            {
                if (j >= b.Count - 1 || (i < a.Count - 1 && ax[i + 1] <= bx[j + 1]))
                { ucgenler.Add(a[i]); ucgenler.Add(a[i + 1]); ucgenler.Add(b[j]); i++; }
                else
                { ucgenler.Add(a[i]); ucgenler.Add(b[j + 1]); ucgenler.Add(b[j]); j++; }
            }
        }

        /// <summary>
        /// Koridor hacim tablosu: her kesitin kazı/dolgu alanı ve önceki kesitle arasındaki
        /// ortalama-alan hacmi. Arazi kesiti olmayan ya da hatalı kesitler zinciri keser.
        /// </summary>
        public static System.Collections.Generic.List<KoridorHacimSatiri> HacimTablosu(
            System.Collections.Generic.List<KoridorKesiti> kesitler)
        {
            var sonuc = new System.Collections.Generic.List<KoridorHacimSatiri>();
            KoridorKesiti onceki = null;
            double toplamKazi = 0, toplamDolgu = 0;
            foreach (var k in kesitler)
            {
                // A section without a ground line, or an invalid one, resets onceki, so the next
                // row gets no volume across the gap.
                if (!k.Gecerli || k.Arazi == null) { onceki = null; continue; }
                var s = new KoridorHacimSatiri { Km = k.Km, Platform = k.Platform?.Ad ?? "",
                    KaziAlani = k.KaziAlani, DolguAlani = k.DolguAlani };
                if (onceki != null)
                {
                    double ara = k.Km - onceki.Km;
                    // The average-end-area method is used. For example, areas 10 and 14 with 20
                    // between them give 12*20 = 240.
                    s.KaziHacmi = (onceki.KaziAlani + k.KaziAlani) / 2 * ara;
                    s.DolguHacmi = (onceki.DolguAlani + k.DolguAlani) / 2 * ara;
                }
                // Running totals are not reset at gaps, so the first row after a gap adds zero
                // volume but still shows the totals so far.
                toplamKazi += s.KaziHacmi; toplamDolgu += s.DolguHacmi;
                s.ToplamKazi = toplamKazi; s.ToplamDolgu = toplamDolgu;
                sonuc.Add(s);
                onceki = k;
            }
            return sonuc;
        }

        /// <summary>
        /// Koridorun malzeme tabloları: platformlarda tanımlı her malzeme için kesit alanları,
        /// ardışık geçerli kesitler arasındaki ortalama-alan hacmi ve kümülatif toplam.
        /// Bir kesitte görülmeyen malzemenin alanı 0 sayılır.
        /// </summary>
        public static Dictionary<string, List<MalzemeHacimSatiri>> MalzemeTablolari(
            List<KoridorKesiti> kesitler)
        {
            var sonuc = new Dictionary<string, List<MalzemeHacimSatiri>>(StringComparer.OrdinalIgnoreCase);
            // Material names are collected from the platforms of all valid sections, trimmed,
            // blanks dropped, and de-duplicated regardless of case.
            var adlar = kesitler.Where(k => k.Gecerli && k.Platform?.Malzemeler != null)
                .SelectMany(k => k.Platform.Malzemeler).Select(m => (m.Ad ?? "").Trim())
                .Where(a => a.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            foreach (var a in adlar) sonuc[a] = new List<MalzemeHacimSatiri>();
            // When no platform defines a material, the result is empty.
            if (adlar.Count == 0) return sonuc;
            Dictionary<string, double> onceki = null;
            KoridorKesiti oncekiGecerli = null;
            var kumulatif = adlar.ToDictionary(
                a => a, _ => 0d, StringComparer.OrdinalIgnoreCase);
            foreach (var k in kesitler)
            {
                // An invalid section breaks the volume chain for every material; the next valid
                // section gets no volume.
                if (!k.Gecerli) { oncekiGecerli = null; continue; }
                // Areas come only from the points that Kullanilir accepts.
                var alanlar = MalzemeHesap.Alanlar(k.Platform,
                    k.Konumlar.Where(k.Kullanilir).ToList());
                foreach (var a in adlar)
                {
                    // A material missing from this section's areas reads as 0, as the summary
                    // states.
                    alanlar.TryGetValue(a, out double alan);
                    var s = new MalzemeHacimSatiri { Km = k.Km, Alan = alan };
                    if (oncekiGecerli != null)
                    {
                        // onceki is always set together with oncekiGecerli, so it is non-null
                        // whenever this branch runs.
                        onceki.TryGetValue(a, out double onAlan);
                        s.AraMesafe = k.Km - oncekiGecerli.Km;
                        s.Hacim = (onAlan + alan) / 2 * s.AraMesafe;
                    }
                    // Cumulative totals continue across breaks; only the volume of the first
                    // section after a break is zero.
                    kumulatif[a] += s.Hacim;
                    s.Toplam = kumulatif[a];
                    sonuc[a].Add(s);
                }
                oncekiGecerli = k; onceki = alanlar;
            }
            return sonuc;
        }
    }
}
