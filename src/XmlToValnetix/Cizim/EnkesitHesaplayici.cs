/*
 * Builds cross sections along a route. KilometreleriBelirle picks the chainages. Olustur then
 * places each chainage on the route, spans a line perpendicular to it from SolGenislik left to
 * SagGenislik right of the axis, and cuts that line against the selected source. A surface is cut
 * through a grid index of its triangles, drawing objects through segment and circle intersections,
 * and points by keeping those nearest the plane in each distance bin. Each source yields raw
 * (distance, elevation) pairs, which Duzenle sorts, deduplicates, completes with an axis point and
 * thins before they become numbered KseKesit rows. UcgenIndeksi keeps a visit stamp between its
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Inputs for one cross-section run; KilometreleriBelirle clips the requested km range to the
    /// route's own range.
    /// </summary>
    public class EnkesitAyarlari
    {
        public GuzergahNesnesi Guzergah;
        public double BaslangicKm;
        public double BitisKm;
        /// <summary>Kesitler arası mesafe (metre); 0 ise aralıklı kesit üretilmez.</summary>
        public double Aralik = 20;
        /// <summary>
        /// When set, the first regular chainage is rounded up to a multiple of Aralik, e.g. start
        /// 13.5 with Aralik 20 gives 20, 40, ...; otherwise the steps begin at the clipped start.
        /// </summary>
        public bool AraligaYuvarla = true;
        /// <summary>Güzergah parçalarının başlangıç ve bitiş kilometreleri de kesit olarak eklenir.</summary>
        public bool GeometriNoktalari = true;
        /// <summary>
        /// Adds the clipped start and end chainages even when they fall between regular steps.
        /// </summary>
        public bool BaslangicVeBitis = true;
        /// <summary>
        /// Extra chainages go through the same range filter and 0.001 deduplication as the
        /// generated ones.
        /// </summary>
        public List<double> EkKilometreler = new List<double>();
        /// <summary>Güzergah boyunca solda/sağda eksenden bu kadar metreye kadar arazi alınır.</summary>
        public double SolGenislik = 30;
        public double SagGenislik = 30;
        /// <summary>Noktalar modunda: kesit düzlemine bundan fazla uzaktaki (dik mesafe) noktalar dikkate alınmaz.</summary>
        public double AramaMesafesi = 5.0;
        /// <summary>Noktalar modunda noktaların yatay mesafeye göre gruplandığı adım (metre).</summary>
        public double NoktaAraligi = 0.1;
        /// <summary>Kesitte eksen (0 mesafe) noktası yoksa komşu iki noktadan enterpolasyonla eklenir.</summary>
        public bool EksenNoktasiEkle = true;
        /// <summary>Birbirine bu mesafeden yakın kesit noktaları seyreltilir (0 = seyreltme yok).</summary>
        public double BirlestirmeHassasiyeti = 0.01;
        /// <summary>Arazi modu: Yüzey nesneleri, Çizim modu: Tabaka objeleri (çizgi/daire/yay) ya da Noktalar.</summary>
        public EnkesitKaynagi Kaynak;
        /// <summary>Yüzey modunda kullanılan yüzey (null olursa araziye eşleme yok).</summary>
        public YuzeyNesnesi Yuzey;
        /// <summary>Objeler ve Noktalar modunda kesen nesnelerin geldiği tabakalar (null = tüm tabakalar).</summary>
        public HashSet<Tabaka> Tabakalar;
    }

    /// <summary>
    /// Position of one section: the axis point, the route direction Aci in radians, and the left
    /// and right end points of the section line.
    /// </summary>
    public class EnkesitYeri
    {
        public double Km;
        public double EksenX, EksenY;
        public double SolX, SolY;
        public double SagX, SagY;
        public double Aci;
    }

    /// <summary>Enkesit (.kse) dosyası üretir.</summary>
    public static class EnkesitHesaplayici
    {
        /// <summary>
        /// Gathers regular, boundary, part-limit and extra chainages and keeps those inside the
        /// clipped range with a 1e-6 tolerance. It sorts them and drops any value within 0.001 of
        /// the last kept one, so the smaller of two near-equal chainages survives. It returns an
        /// empty list when the requested range and the route range do not overlap.
        /// </summary>
        public static List<double> KilometreleriBelirle(EnkesitAyarlari ayar)
        {
            var g = ayar.Guzergah;
            double bas = Math.Max(ayar.BaslangicKm, g.BaslangicKm);
            double son = Math.Min(ayar.BitisKm, g.BitisKm);
            var km = new List<double>();
            if (son < bas) return km;

            if (ayar.Aralik > 0)
            {
                // The 1e-9 nudge keeps an exact multiple from being pushed up a step by float
                // noise, e.g. 40/20 computed slightly above 2 still starts at 40.
                double baslangic = ayar.AraligaYuvarla ? Math.Ceiling(bas / ayar.Aralik - 1e-9) * ayar.Aralik : bas;
                // The 1e-9 tolerance lets the last step equal son, and the 1,000,000 cap bounds
                // the loop for a very small Aralik. Each value is rounded to 6 decimals to strip
                // accumulated addition error.
                for (double k = baslangic; k <= son + 1e-9 && km.Count < 1000000; k += ayar.Aralik)
                    km.Add(Math.Round(k, 6));
            }
            if (ayar.BaslangicVeBitis) { km.Add(bas); km.Add(son); }
            // Güzergah parçalarının sınırlarındaki kilometreler eklenir.
            if (ayar.GeometriNoktalari)
                foreach (var p in g.Parcalar) { km.Add(p.BaslangicKm); km.Add(p.BitisKm); }
            km.AddRange(ayar.EkKilometreler);

            km = km.Where(k => k >= bas - 1e-6 && k <= son + 1e-6).OrderBy(k => k).ToList();
            var sonuc = new List<double>();
            foreach (var k in km)
                if (sonuc.Count == 0 || k - sonuc[sonuc.Count - 1] > 0.001) sonuc.Add(k);
            return sonuc;
        }

        /// <summary>Ayarlar ve çizim nesneleriyle kesitleri üretir.
        /// Güzergah üzerinde konumu bulunamayan ya da ikiden az noktası olan kesitler boş kesit olarak sayılır.</summary>
        public static KseDosyasi Olustur(EnkesitAyarlari ayar,
            IList<CizimNesnesi> nesneler, Action<double> ilerleme,
            out int bosKesit, out List<EnkesitYeri> yerler)
        {
            bosKesit = 0;
            // Gets one entry per emitted section, in the same order as kse.Kesitler, so index i in
            // both lists describes the same section; skipped chainages show up only in bosKesit.
            yerler = new List<EnkesitYeri>();
            var kse = new KseDosyasi();

            var kmListesi = KilometreleriBelirle(ayar);
            // Yüzey modunda üçgenler her kesit için baştan taranmak yerine tek seferde konum ızgarasına alınır.
            var arazi = ayar.Kaynak == EnkesitKaynagi.Yuzey && ayar.Yuzey != null
                ? new UcgenIndeksi(ayar.Yuzey) : null;
            // Çizim modu: splineler çoklu doğruya çevrilir, çoklu doğrular ve bloklar kesimden önce
            // çizgi/daire/yay primitiflerine patlatılır.
            var objeler = ayar.Kaynak == EnkesitKaynagi.TabakaObjeleri
                ? nesneler.Where(n => !(n is NoktaNesnesi) && (ayar.Tabakalar == null || (n.Tabaka != null && ayar.Tabakalar.Contains(n.Tabaka))))
                    .Select(n => n is SplineNesnesi sp ? sp.CokluDogruyaCevir() : n)
                    .SelectMany(n => n is CokluDogruNesnesi || n is BlokNesnesi ? GeometriIslemleri.Patlat(n, false) : (IEnumerable<CizimNesnesi>)new[] { n }).ToList()
                : null;
            // Points mode takes only NoktaNesnesi items; when a layer set is given, items without
            // a layer are excluded.
            var noktaListesi = ayar.Kaynak == EnkesitKaynagi.Noktalar
                ? nesneler.OfType<NoktaNesnesi>().Where(n => ayar.Tabakalar == null || (n.Tabaka != null && ayar.Tabakalar.Contains(n.Tabaka))).ToList() : null;

            for (int i = 0; i < kmListesi.Count; i++)
            {
                // Progress is reported as a fraction before each chainage, e.g. 0.3 for index 3 of
                // 10, and as 1 after the loop.
                ilerleme?.Invoke((double)i / kmListesi.Count);
                double km = kmListesi[i];
                // A chainage the route cannot place is counted as empty and gets no section
                // number.
                if (!ayar.Guzergah.KonumAl(km, out double ex, out double ey, out double aci)) { bosKesit++; continue; }

                // The section is perpendicular to the route direction: with Aci 0 (heading +X) and
                // 30 m widths, the left end is (ex, ey+30) and the right end (ex, ey-30).
                double cosA = Math.Cos(aci), sinA = Math.Sin(aci);
                var yer = new EnkesitYeri
                {
                    Km = km, Aci = aci, EksenX = ex, EksenY = ey,
                    SolX = ex - sinA * ayar.SolGenislik, SolY = ey + cosA * ayar.SolGenislik,
                    SagX = ex + sinA * ayar.SagGenislik, SagY = ey - cosA * ayar.SagGenislik
                };

                List<double[]> ham;
                switch (ayar.Kaynak)
                {
                    case EnkesitKaynagi.Yuzey:
                        // Surface mode without a surface gives no raw points, so every chainage
                        // ends up counted as empty.
                        ham = arazi != null ? arazi.Kes(yer, ayar.SolGenislik, ayar.SagGenislik) : new List<double[]>();
                        break;
                    case EnkesitKaynagi.TabakaObjeleri:
                        ham = ObjeleriKes(objeler, yer, ayar.SolGenislik, ayar.SagGenislik);
                        break;
                    default:
                        // Any other source value is handled as points mode.
                        ham = NoktalardanKesit(noktaListesi, yer, ayar);
                        break;
                }

                var satirlar = Duzenle(ham, ayar);
                // A section with fewer than two cleaned points is counted as empty.
                if (satirlar.Count < 2) { bosKesit++; continue; }

                yerler.Add(yer);
                // Numbers come from the count of sections already added, so they stay consecutive
                // across skipped chainages; the title joins number and km, e.g. "3  120.000".
                string no = (kse.Kesitler.Count + 1).ToString(CultureInfo.InvariantCulture);
                string kmTxt = km.ToString("0.000", CultureInfo.InvariantCulture);
                // Distances and elevations are written rounded to 3 decimals.
                kse.Kesitler.Add(new KseKesit
                {
                    No = no,
                    Kilometre = kmTxt,
                    Km = km,
                    Aciklama = "",
                    Baslik = no + "  " + kmTxt,
                    Noktalar = satirlar.Select(p => new KseNokta { Mesafe = Math.Round(p[0], 3), Kot = Math.Round(p[1], 3), Kod = "" }).ToList()
                });
            }

            ilerleme?.Invoke(1);
            return kse;
        }

        /// <summary>Noktaları mesafeye göre sıralar, aynı mesafedekileri eler, gerekirse eksen noktasını
        /// enterpolasyonla ekler ve birbirine çok yakın noktaları seyreltir.</summary>
        private static List<double[]> Duzenle(List<double[]> ham, EnkesitAyarlari ayar)
        {
            // Kotu çözülemeyen (NaN) noktalar atılır.
            var sirali = ham.Where(p => !double.IsNaN(p[1])).OrderBy(p => p[0]).ToList();
            // Because the sort is stable, the earliest point of a near-equal group is kept. This
            // also collapses duplicate hits from edges shared by neighbouring triangles and the
            // repeated root of a tangent circle.
            var zincir = new List<double[]>();
            foreach (var p in sirali)
            {
                // Bir öncekine 0.001'den yakın mesafedeki nokta atılır.
                if (zincir.Count == 0 || p[0] - zincir[zincir.Count - 1][0] >= 0.001) zincir.Add(p);
            }

            // Eksen (0,0): kopya kalmasın diye önce 0'a yakın nokta varsa o kullanılır; yoksa enterpolasyonla eklenir.
            if (ayar.EksenNoktasiEkle && zincir.Count >= 2)
            {
                bool zaten = zincir.Any(p => Math.Abs(p[0]) < 0.001);
                if (!zaten)
                {
                    // j is the first point to the right. j > 0 means at least one point lies to
                    // the left, so zero lies between zincir[j-1] and zincir[j]. When all points
                    // are on one side (j is 0 or -1), no axis point is added. Example: a = (-2,
                    // 10) and b = (3, 15) give t = 0.4 and an axis elevation of 12.
                    int j = zincir.FindIndex(p => p[0] > 0);
                    if (j > 0) // 0 mesafesi iki nokta arasında kalıyor
                    {
                        var a = zincir[j - 1]; var b = zincir[j];
                        double t = -a[0] / (b[0] - a[0]);
                        zincir.Insert(j, new double[] { 0, a[1] + t * (b[1] - a[1]) });
                    }
                }
            }

            // With no tolerance, or with at most two points, the chain is returned without
            // thinning.
            if (ayar.BirlestirmeHassasiyeti <= 0 || zincir.Count <= 2) return zincir;

            // İlk ve son nokta ile eksen noktası daima korunur; son noktaya çok yakın ara nokta atılır.
            double Uzak(double[] a, double[] b) => Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]));
            var temiz = new List<double[]> { zincir[0] };
            // An interior point is kept if it is on the axis, or if it is at least the tolerance
            // away from the last kept point. The distance is measured in the distance–elevation
            // plane, so a 0.5 m elevation step over 0.001 m distance survives a 0.01 tolerance.
            for (int i = 1; i < zincir.Count - 1; i++)
                if (Math.Abs(zincir[i][0]) < 0.001 || Uzak(zincir[i], temiz[temiz.Count - 1]) >= ayar.BirlestirmeHassasiyeti) temiz.Add(zincir[i]);
            var son = zincir[zincir.Count - 1];
            // If the last kept interior point is closer than the tolerance to the final point, it
            // is replaced by the final point, unless it is the first point or the axis point, so
            // the section still ends at its outer point.
            if (temiz.Count > 1 && Math.Abs(temiz[temiz.Count - 1][0]) >= 0.001 && Uzak(son, temiz[temiz.Count - 1]) < ayar.BirlestirmeHassasiyeti)
                temiz.RemoveAt(temiz.Count - 1);
            temiz.Add(son);
            return temiz;
        }

        /// <summary>İki doğru parçasının kesişimi (her parametre [0,1] aralığında).</summary>
        private static bool ParcalarKesisir(double ax, double ay, double bx, double by,
            double cx, double cy, double dx, double dy, out double t, out double u)
        {
            // Solves A + t·(B−A) = C + u·(D−C) with 2D cross products. pay is the cross product of
            // the two directions, so parallel or zero-length segments return false. The 1e-9 slack
            // counts touches at end points as hits.
            t = u = 0;
            double d1x = bx - ax, d1y = by - ay, d2x = dx - cx, d2y = dy - cy;
            double pay = d1x * d2y - d1y * d2x;
            if (Math.Abs(pay) < 1e-12) return false;
            t = ((cx - ax) * d2y - (cy - ay) * d2x) / pay;
            u = ((cx - ax) * d1y - (cy - ay) * d1x) / pay;
            return t >= -1e-9 && t <= 1 + 1e-9 && u >= -1e-9 && u <= 1 + 1e-9;
        }

        /// <summary>Çizgi, daire ve yay objelerinin enkesit düzlemiyle kesim noktaları.</summary>
        private static List<double[]> ObjeleriKes(List<CizimNesnesi> objeler, EnkesitYeri yer, double sol, double sag)
        {
            var ham = new List<double[]>();
            // t runs from the left end (0) to the right end (1) and maps to the distance -sol +
            // t·genis, e.g. sol = sag = 30 and t = 0.25 give -15.
            double genis = sol + sag;

            foreach (var n in objeler)
            {
                if (n is CizgiNesnesi c)
                {
                    // A line's elevation is interpolated along the line by its own parameter u.
                    if (ParcalarKesisir(yer.SolX, yer.SolY, yer.SagX, yer.SagY, c.BaslangicX, c.BaslangicY, c.BitisX, c.BitisY, out double t, out double u))
                        ham.Add(new[] { -sol + t * genis, c.BaslangicZ + u * (c.BitisZ - c.BaslangicZ) });
                }
                else if (n is DaireNesnesi d)
                {
                    // A circle has a single elevation, the centre Z, at every crossing.
                    foreach (double t in CemberKesisimleri(yer, d.MerkezX, d.MerkezY, d.Yaricap))
                        ham.Add(new[] { -sol + t * genis, d.MerkezZ });
                }
                else if (n is YayNesnesi y)
                {
                    foreach (double t in CemberKesisimleri(yer, y.MerkezX, y.MerkezY, y.Yaricap))
                    {
                        double px = yer.SolX + t * (yer.SagX - yer.SolX), py = yer.SolY + t * (yer.SagY - yer.SolY);
                        double aci = Math.Atan2(py - y.MerkezY, px - y.MerkezX) * 180.0 / Math.PI;
                        // tam is the counter-clockwise sweep from start to end in [0,360), and
                        // fark is the hit's angle from the start; a hit lies on the arc when fark
                        // ≤ tam. Example: start 350 and end 10 give tam 20, and a hit at 5° gives
                        // fark 15 and is kept. tam 0 is treated as a full circle.
                        double tam = ((y.BitisAcisi - y.BaslangicAcisi) % 360 + 360) % 360;
                        double fark = ((aci - y.BaslangicAcisi) % 360 + 360) % 360;
                        if (tam == 0 || fark <= tam)
                            ham.Add(new[] { -sol + t * genis, y.MerkezZ });
                    }
                }
            }
            return ham;
        }

        /// <summary>Enkesit doğrusunun bir çemberle kesiştiği noktaların [0,1] aralığındaki (t) parametreleri.</summary>
        private static IEnumerable<double> CemberKesisimleri(EnkesitYeri yer, double mx, double my, double r)
        {
            double sx = yer.SagX - yer.SolX, sy = yer.SagY - yer.SolY;
            double fx = yer.SolX - mx, fy = yer.SolY - my;
            // İkinci derece: |F + t·S|² = r²
            double a = sx * sx + sy * sy;
            double b = 2 * (fx * sx + fy * sy);
            double c = fx * fx + fy * fy - r * r;
            double disk = b * b - 4 * a * c;
            // A zero-length section (a near 0) or no real root gives no hits, and roots outside
            // [0,1] lie beyond the section ends. A tangent (disk 0) yields the same t twice.
            if (a < 1e-12 || disk < 0) yield break;
            double kok = Math.Sqrt(disk);
            foreach (double t in new[] { (-b - kok) / (2 * a), (-b + kok) / (2 * a) })
                if (t >= 0 && t <= 1) yield return t;
        }

        // Noktalar modu: kesit düzlemine yakın noktalar yatay mesafe aralıklarına gruplanır; her grupta, düzlemin
        // önünde ve arkasında ayrı ayrı, düzleme en yakın nokta alınır.
        private static List<double[]> NoktalardanKesit(List<NoktaNesnesi> noktalar, EnkesitYeri yer, EnkesitAyarlari ayar)
        {
            // boylam is the offset along the route direction, and yatay is the offset along (sinA,
            // -cosA). With Aci 0, a point 5 m to the left (Y +5) gets yatay -5, matching the sign
            // of the section's left end.
            double cosA = Math.Cos(yer.Aci), sinA = Math.Sin(yer.Aci);
            // Yatay mesafe eksene dik yönde ölçülür (solda negatif, sağda pozitif).
            double syX = sinA, syY = -cosA;
            // The 0.001 floor keeps the bin division finite when NoktaAraligi is zero or negative.
            double aralik = Math.Max(0.001, ayar.NoktaAraligi);
            var sol = new Dictionary<long, NoktaNesnesi>();
            var sag = new Dictionary<long, NoktaNesnesi>();
            var uzak = new Dictionary<NoktaNesnesi, double>();
            foreach (var p in noktalar)
            {
                double dx = p.X - yer.EksenX, dy = p.Y - yer.EksenY;
                double boylam = dx * cosA + dy * sinA;
                double yatay = dx * syX + dy * syY;
                // Points farther than AramaMesafesi along the route, or outside the section width,
                // are ignored.
                if (Math.Abs(boylam) > ayar.AramaMesafesi) continue;
                if (yatay < -ayar.SolGenislik || yatay > ayar.SagGenislik) continue;
                // Bins are floor(yatay/aralik), e.g. yatay -0.25 with 0.1 gives bin -3.
                long g = (long)Math.Floor(yatay / aralik);
                // Each dictionary keeps, per bin, the point with the smallest |boylam|, so a bin
                // yields at most two points; Duzenle's sort settles their order later.
                var hedef = boylam >= 0 ? sol : sag;
                uzak[p] = Math.Abs(boylam);
                if (!hedef.TryGetValue(g, out var eski) || Math.Abs(boylam) < uzak[eski]) hedef[g] = p;
            }
            // The returned distance is recomputed from the point itself, not from its bin, and Z
            // is used unchanged as the elevation.
            return sol.Values.Concat(sag.Values).Select(p => new[] { (p.X - yer.EksenX) * syX + (p.Y - yer.EksenY) * syY, p.Z }).ToList();
        }

        /// <summary>Arazi araması için üçgen ağı üzerinde uzamsal ızgara: bir kesit aramasında yalnız geçilen hücrelere
        /// ve komşularına değen üçgenler denenir.</summary>
        internal class UcgenIndeksi
        {
            private readonly YuzeyNesnesi _yuzey;
            private readonly double _minX, _minY, _hucre;
            private readonly int _nx, _ny;
            /// <summary>
            /// For each cell, the indices of triangles whose bounding box overlaps it; null for
            /// cells no triangle touches.
            /// </summary>
            private readonly List<int>[] _hucreler;
            /// <summary>
            /// For each triangle slot, the _damgaNo of the last query that tested it; raising
            /// _damgaNo per query avoids clearing the array.
            /// </summary>
            private readonly int[] _damga;
            private int _damgaNo;

            /// <summary>
            /// Ucgenler is read as a flat list of vertex-index triples into X, Y and Z, and a
            /// triple whose first index is negative is skipped. The first pass finds the bounding
            /// box of the valid triangles. The second pass registers each triangle in every cell
            /// that its own bounding box covers.
            /// </summary>
            public UcgenIndeksi(YuzeyNesnesi yuzey)
            {
                _yuzey = yuzey;
                var tris = yuzey.Ucgenler;
                int n = tris.Count / 3;
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                int gecerli = 0;
                for (int t = 0; t < n; t++)
                {
                    if (tris[t * 3] < 0) continue; // boş üçgen kaydı
                    gecerli++;
                    for (int k = 0; k < 3; k++)
                    {
                        int i = tris[t * 3 + k];
                        minX = Math.Min(minX, yuzey.X[i]); maxX = Math.Max(maxX, yuzey.X[i]);
                        minY = Math.Min(minY, yuzey.Y[i]); maxY = Math.Max(maxY, yuzey.Y[i]);
                    }
                }
                // Without valid triangles both arrays are empty, so ParcaKes returns nothing and
                // KotAl returns NaN.
                if (gecerli == 0) { _hucreler = new List<int>[0]; _damga = new int[0]; return; }
                // Hücre kenarı, üçgen başına düşen ortalama alanın kenarının iki katı (en az 0.5 m)
                _hucre = Math.Max(0.5, Math.Sqrt(Math.Max(1e-6, (maxX - minX) * (maxY - minY)) / gecerli) * 2);
                _minX = minX; _minY = minY;
                _nx = Math.Max(1, (int)((maxX - minX) / _hucre) + 1);
                _ny = Math.Max(1, (int)((maxY - minY) / _hucre) + 1);
                _hucreler = new List<int>[_nx * _ny];
                // Sized by all triangle slots, empty ones included, so it can be indexed directly
                // by triangle index.
                _damga = new int[n];
                for (int t = 0; t < n; t++)
                {
                    if (tris[t * 3] < 0) continue;
                    double tminX = double.MaxValue, tminY = double.MaxValue, tmaxX = double.MinValue, tmaxY = double.MinValue;
                    for (int k = 0; k < 3; k++)
                    {
                        int i = tris[t * 3 + k];
                        tminX = Math.Min(tminX, yuzey.X[i]); tmaxX = Math.Max(tmaxX, yuzey.X[i]);
                        tminY = Math.Min(tminY, yuzey.Y[i]); tmaxY = Math.Max(tmaxY, yuzey.Y[i]);
                    }
                    int ix0 = Hx(tminX), ix1 = Hx(tmaxX), iy0 = Hy(tminY), iy1 = Hy(tmaxY);
                    for (int iy = iy0; iy <= iy1; iy++)
                        for (int ix = ix0; ix <= ix1; ix++)
                        {
                            int h = iy * _nx + ix;
                            (_hucreler[h] ?? (_hucreler[h] = new List<int>())).Add(t);
                        }
                }
            }

            /// <summary>
            /// Coordinates outside the grid clamp to the border cells.
            /// </summary>
            private int Hx(double x) => Math.Max(0, Math.Min(_nx - 1, (int)((x - _minX) / _hucre)));
            private int Hy(double y) => Math.Max(0, Math.Min(_ny - 1, (int)((y - _minY) / _hucre)));

            /// <summary>Enkesitin araziyi kestiği noktalar: [0] eksene göre mesafe, [1] araziden okunan kot.
            /// Üçgen kenarlarıyla kesişimlerin yanında kesitin iki ucunun kotu da eklenir.</summary>
            public List<double[]> Kes(EnkesitYeri yer, double sol, double sag)
            {
                // ParcaKes returns the segment parameter, 0 at the left end and 1 at the right;
                // here it is mapped to a distance from the axis.
                double boy = sol + sag;
                return ParcaKes(yer.SolX, yer.SolY, yer.SagX, yer.SagY).Select(p => new[] { -sol + p[0] * boy, p[1] }).ToList();
            }

            public List<double[]> ParcaKes(double ax, double ay, double bx, double by)
            {
                var sonuc = new List<double[]>();
                if (_hucreler.Length == 0) return sonuc;
                // A new stamp per call lets each triangle be tested at most once per query, even
                // though it is listed in many cells.
                _damgaNo++;
                // Parça boyunca yarım hücre adımlarla yürünür; her adımda komşu hücreler de taranır.
                int n = (int)Math.Ceiling(Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay)) / (_hucre / 2)) + 1;
                var X = _yuzey.X;
                var Y = _yuzey.Y;
                var Z = _yuzey.Z;
                var tris = _yuzey.Ucgenler;
                for (int j = 0; j <= n; j++)
                {
                    double t = Math.Min(1, (double)j / n);
                    int cx = Hx(ax + t * (bx - ax)), cy = Hy(ay + t * (by - ay));
                    for (int iy = Math.Max(0, cy - 1); iy <= Math.Min(_ny - 1, cy + 1); iy++)
                        for (int ix = Math.Max(0, cx - 1); ix <= Math.Min(_nx - 1, cx + 1); ix++)
                        {
                            var liste = _hucreler[iy * _nx + ix];
                            if (liste == null) continue;
                            foreach (int i in liste)
                            {
                                if (_damga[i] == _damgaNo) continue;
                                _damga[i] = _damgaNo;
                                int o = tris[i * 3], q = tris[i * 3 + 1], r = tris[i * 3 + 2];
                                if (o < 0) continue;
                                foreach (var kenar in new[] { new[] { o, q }, new[] { q, r }, new[] { r, o } })
                                {
                                    int a = kenar[0], b = kenar[1];
                                    // pos is the parameter on the query segment, and the elevation
                                    // is interpolated along the triangle edge by that edge's
                                    // parameter.
                                    if (ParcalarKesisir(ax, ay, bx, by, X[a], Y[a], X[b], Y[b], out double pos, out double aralik))
                                        sonuc.Add(new[] { pos, Z[a] + aralik * (Z[b] - Z[a]) });
                                }
                                // Each end of the segment, tagged with parameter 0 or 1, also gets
                                // an elevation from every visited triangle that contains it.
                                foreach (var b in new[] { new[] { ax, ay, 0d }, new[] { bx, by, 1d } })
                                {
                                    double z = UcgendeKot(b[0], b[1], X[o], Y[o], Z[o], X[q], Y[q], Z[q], X[r], Y[r], Z[r]);
                                    if (!double.IsNaN(z)) sonuc.Add(new[] { b[2], z });
                                }
                            }
                        }
                }
                return sonuc;
            }

            /// <summary>(x,y) noktasının bulunduğu hücredeki üçgenlerden okunan kot; ızgara dışında ya da
            /// hiçbir üçgenin içinde değilse NaN.</summary>
            public double KotAl(double x, double y)
            {
                // Points outside the grid extent give NaN. Only the triangles of the point's own
                // cell are tried, and the first one containing the point supplies the elevation.
                if (_hucreler.Length == 0 || x < _minX || y < _minY
                    || x > _minX + _nx * _hucre || y > _minY + _ny * _hucre) return double.NaN;
                var liste = _hucreler[Hy(y) * _nx + Hx(x)];
                if (liste == null) return double.NaN;
                var X = _yuzey.X;
                var Y = _yuzey.Y;
                var Z = _yuzey.Z;
                var tris = _yuzey.Ucgenler;
                foreach (int i in liste)
                {
                    int o = tris[i * 3], q = tris[i * 3 + 1], r = tris[i * 3 + 2];
                    if (o < 0) continue;
                    double z = UcgendeKot(x, y, X[o], Y[o], Z[o], X[q], Y[q], Z[q], X[r], Y[r], Z[r]);
                    if (!double.IsNaN(z)) return z;
                }
                return double.NaN;
            }

            /// <summary>
            /// Barycentric interpolation: l0, l1 and l2 weight the vertex elevations and sum to 1.
            /// A collinear triangle, or a point outside it by more than 1e-9, gives NaN; at vertex
            /// 0, l0 is 1 and the result is z0.
            /// </summary>
            private static double UcgendeKot(double x, double y, double x0, double y0, double z0, double x1, double y1, double z1, double x2, double y2, double z2)
            {
                double payda = (y1 - y2) * (x0 - x2) + (x2 - x1) * (y0 - y2);
                if (Math.Abs(payda) < 1e-12) return double.NaN;
                double l0 = ((y1 - y2) * (x - x2) + (x2 - x1) * (y - y2)) / payda;
                double l1 = ((y2 - y0) * (x - x2) + (x0 - x2) * (y - y2)) / payda;
                double l2 = 1 - l0 - l1;
                const double tol = -1e-9;
                if (l0 < tol || l1 < tol || l2 < tol) return double.NaN;
                return l0 * z0 + l1 * z1 + l2 * z2;
            }
        }
    }
}
