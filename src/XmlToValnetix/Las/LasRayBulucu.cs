/*
 * Marks rail-head points in a point cloud and can move them into a rail class. Bul splits the
 * visible points into overlapping square tiles with a counting sort and processes the tiles in
 * parallel. Each tile's KaroIsle builds its own cell grid. From it, it works out per-cell ground,
 * a robust top height per cell, cells standing clear of their sides, and connected strips
 * summarised by Parca. It then runs a pairing test at track offset, helped for long strips by
 * EsSeridiAra. Tiles share only the output flag array, and each tile flags only points inside its
 * own unpadded square.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace XmlToValnetix.Las
{
    /// <summary>
    /// Nokta bulutunda ray başı noktalarını bulan motor.
    /// Bulut paylı karolara bölünür, karolar paralel işlenir; her karoda zeminden
    /// yükselen dar şeritler aranır, hat açıklığında eşi olan şeritlerin noktaları ray sayılır.
    /// </summary>
    public static class LasRayBulucu
    {
        /// <summary>
        /// Tile side in the cloud's local coordinate units.
        /// </summary>
        private const double KaroBoyu = 24;
        /// <summary>
        /// Each tile also covers this margin on every side, so strips crossing a tile edge are seen
        /// whole; since the margin is far below the tile side, a point is copied into at most four
        /// tiles.
        /// </summary>
        private const double KaroPayi = 1;

        /// <summary>Ayarlara uyan noktaları ray sınıfına alır; ray sınıfında olup artık uymayanları eski sınıflarına döndürür.</summary>
        public static int Siniflandir(LasBulutu b, LasRayAyarlari ayar, bool[] sinifGorunur, Action<double> ilerleme)
        {
            // Bul runs over the whole cloud before any class changes, so its visibility test sees
            // the classes as they were on entry.
            var ray = Bul(b, ayar, sinifGorunur, ilerleme);
            int altin = 0;
            for (int i = 0; i < b.Sayi; i++)
            {
                // A rail-class point not found this time gets the class CikinceSinifi returns for
                // it.
                if (ray[i]) { b.SinifiDegistir(i, ayar.RaySinifi); altin++; }
                else if (b.Sinif[i] == ayar.RaySinifi) b.SinifiDegistir(i, b.CikinceSinifi(i, ayar.RaySinifi, true));
            }
            // Counts every point flagged by Bul, including ones already in the rail class; points
            // handed back to another class are not counted.
            return altin;
        }

        /// <summary>Görünür sınıflardaki noktalar arasından ray noktalarını işaretler.</summary>
        public static bool[] Bul(LasBulutu b, LasRayAyarlari ayar, bool[] sinifGorunur, Action<double> ilerleme)
        {
            // Starts all false; tile workers only ever set entries to true.
            var sonuc = new bool[b.Sayi];
            double minX = b.MinX - b.OrijinX, minY = b.MinY - b.OrijinY;   // yerel çerçevede
            // Tile counts round the extent up and never drop below one. Example: an extent of 50
            // gives ceil(50 / 24) = 3 columns.
            int kx = Math.Max(1, (int)Math.Ceiling((b.MaxX - b.MinX) / KaroBoyu));
            int ky = Math.Max(1, (int)Math.Ceiling((b.MaxY - b.MinY) / KaroBoyu));
            int karoSayisi = kx * ky;

            // pay şeridindeki noktalar komşu karolara da girer
            void KarolaraUygula(int i, Action<int> islem)
            {
                double x = b.X[i] - minX, y = b.Y[i] - minY;
                // Example: x = 23.5 gives the padded range 22.5 to 24.5, so x0 = 0 and x1 = 1 and
                // the point joins columns 0 and 1; x = 10 joins only column 0. Clamping keeps edge
                // points inside the grid.
                int x0 = Math.Max(0, (int)Math.Floor((x - KaroPayi) / KaroBoyu));
                int x1 = Math.Min(kx - 1, (int)Math.Floor((x + KaroPayi) / KaroBoyu));
                int y0 = Math.Max(0, (int)Math.Floor((y - KaroPayi) / KaroBoyu));
                int y1 = Math.Min(ky - 1, (int)Math.Floor((y + KaroPayi) / KaroBoyu));
                for (int ty = y0; ty <= y1; ty++)
                    for (int tx = x0; tx <= x1; tx++)
                        islem(ty * kx + tx);
            }

            // karolara sayarak sıralama; paydaki noktalar birden fazla karoya düşebilir
            var adet = new int[karoSayisi + 1];
            // The first pass counts each tile's points into adet[k + 1]. The class value indexes
            // sinifGorunur, and a null array lets every class through.
            for (int i = 0; i < b.Sayi; i++)
                if (sinifGorunur == null || sinifGorunur[(int)b.Sinif[i]])
                    KarolaraUygula(i, k => adet[k + 1]++);
            // The prefix sum turns counts into offsets, so tile k's points end up in dizi from
            // adet[k] up to adet[k + 1].
            for (int k = 0; k < karoSayisi; k++) adet[k + 1] += adet[k];
            var dizi = new int[adet[karoSayisi]];
            // yer is a per-tile write cursor, which leaves adet intact as the ranges the workers
            // read.
            var yer = (int[])adet.Clone();
            // This pass must use the same filter and tile rule as the first, or the writes would
            // not fill dizi exactly.
            for (int i = 0; i < b.Sayi; i++)
                if (sinifGorunur == null || sinifGorunur[(int)b.Sinif[i]])
                    KarolaraUygula(i, k => dizi[yer[k]++] = i);

            int biten = 0;
            // Each tile reads shared inputs and writes only into sonuc; ilerleme may be called
            // from several worker threads.
            Parallel.For(0, karoSayisi,
                new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                k =>
                {
                    // Tiles with 100 or fewer points, margin copies included, yield no flags but
                    // still count toward progress.
                    if (adet[k + 1] - adet[k] > 100)        // seyrek karoları atla
                    {
                        // Tile k sits at column k % kx and row k / kx; this gives its lower-left
                        // corner in the local frame.
                        double karoX = minX + (k % kx) * KaroBoyu;
                        double karoY = minY + (k / kx) * KaroBoyu;
                        KaroIsle(b, ayar, dizi, adet[k], adet[k + 1], karoX, karoY, sonuc);
                    }
                    int bitenSayi = Interlocked.Increment(ref biten);   // iş parçacıklarının eş zamanlı sayması
                    // Example: with 12 tiles, the fourth tile to finish reports 4 / 12, whatever
                    // its index.
                    ilerleme?.Invoke((double)bitenSayi / karoSayisi);
                });
            return sonuc;
        }

        /// <summary>
        /// Reads only dizi from bas up to son, and sets sonuc only for points inside the tile's own
        /// square.
        /// </summary>
        private static void KaroIsle(LasBulutu b, LasRayAyarlari ayar, int[] dizi, int bas, int son,
            double karoX, double karoY, bool[] sonuc)
        {
            // The grid origin sits one margin below and left of the tile, so cells cover the
            // padded square.
            double h = ayar.Hucre, ox = karoX - KaroPayi, oy = karoY - KaroPayi;
            double c = KaroBoyu + 2 * KaroPayi;     // ızgara karoyu payıyla birlikte kapsar
            // One extra cell covers rounding at the far edge. Example: h = 0.25 over the padded
            // width 26 gives 104 + 1 = 105 cells per side.
            int nx = (int)Math.Ceiling(c / h) + 1, ny = nx;
            int hucreSayisi = nx * ny;
            const int Komsuluk = 2;

            int HucreOf(int i)                       // ızgaranın dışındaki noktalar -1 verir
            {
                int hx = (int)((b.X[i] - ox) / h), hy = (int)((b.Y[i] - oy) / h);
                return (hx >= 0 && hy >= 0 && hx < nx && hy < ny) ? hy * nx + hx : -1;
            }

            // hücre başına en düşük nokta, ardından pencere boyunca en küçük süzgeçle zemin
            var enAlt = new float[hucreSayisi];
            // NaN marks an empty cell; every later step treats NaN as no data.
            for (int k = 0; k < hucreSayisi; k++) enAlt[k] = float.NaN;
            for (int a = bas; a < son; a++)
            {
                int i = dizi[a];
                int hucre = HucreOf(i);
                if (hucre >= 0 && (float.IsNaN(enAlt[hucre]) || b.Z[i] < enAlt[hucre])) enAlt[hucre] = b.Z[i];
            }
            // Window radius in cells. Example: ZeminPenceresi 16 with h = 0.25 gives r = 64.
            int r = Math.Max(1, (int)Math.Round(ayar.ZeminPenceresi / h));
            // Filtering rows and then columns gives the minimum over a (2r + 1) by (2r + 1) square
            // of cells, skipping empty ones.
            var zemin = MinFiltre(MinFiltre(enAlt, nx, ny, r, true), nx, ny, r, false);

            // zeminden alt katman kadar yukarıya kadarki noktalardan, üstten yüzde onluk dilimdeki kot
            var enSayisi = new int[hucreSayisi + 1];
            // ekAt holds each point's cell, or -1 if the point is off-grid, has no ground below
            // it, or is above the band, so the second pass repeats no tests.
            var ekAt = new int[son - bas];
            for (int a = bas; a < son; a++)
            {
                int i = dizi[a], hucre = HucreOf(i);
                if (hucre >= 0 && !float.IsNaN(zemin[hucre]) && b.Z[i] <= zemin[hucre] + ayar.AltKatman)
                { ekAt[a - bas] = hucre; enSayisi[hucre + 1]++; }
                else ekAt[a - bas] = -1;
            }
            // Same layout as the tile split: cell k's kept heights occupy enZ from enSayisi[k] up
            // to enSayisi[k + 1].
            for (int k = 0; k < hucreSayisi; k++) enSayisi[k + 1] += enSayisi[k];
            var enZ = new float[enSayisi[hucreSayisi]];
            var enYer = new int[hucreSayisi];
            for (int a = bas; a < son; a++)
            {
                int hucre = ekAt[a - bas];
                if (hucre >= 0) enZ[enSayisi[hucre] + enYer[hucre]++] = b.Z[dizi[a]];
            }
            var ust = new float[hucreSayisi];
            for (int k = 0; k < hucreSayisi; k++)
            {
                int boy = enSayisi[k + 1] - enSayisi[k];
                if (boy == 0) { ust[k] = float.NaN; continue; }
                Array.Sort(enZ, enSayisi[k], boy);
                // d is the rank from the top: at least the second highest, about the top tenth for
                // full cells, and the only value when there is one. Example: 30 heights give d =
                // 3, 5 give 2, 1 gives 1.
                int d = Math.Min(boy, Math.Max(2, (int)Math.Ceiling(boy * 0.1)));
                ust[k] = enZ[enSayisi[k + 1] - d];
            }

            // iki yanından belirgin biçimde yüksek kalan hücreler ray adayıdır
            int m = Math.Max(1, (int)Math.Round(ayar.YanMesafesiEnAz / h));
            int n = Math.Max(m, (int)Math.Round(ayar.YanMesafesiEnFazla / h));
            // Horizontal, vertical and both diagonals, each checked to both sides of the cell.
            var yonler = new[] { new[] { 1, 0 }, new[] { 0, 1 }, new[] { 1, 1 }, new[] { 1, -1 } };
            var esday = new bool[hucreSayisi];
            for (int iz = n + 1; iz < ny - n - 1; iz++)          // yan aramaları ızgaranın dışına taşmasın
            for (int kh = n + 1; kh < nx - n - 1; kh++)
            {
                int i = iz * nx + kh;
                float z0 = ust[i];
                if (float.IsNaN(z0) || z0 - zemin[i] < ayar.EnAzRayYuksekligi) continue;  // zemine yakın hücreler ray olamaz
                foreach (var y in yonler)
                {
                    bool capraz = y[0] != 0 && y[1] != 0;
                    // A diagonal step spans about 1.414 cells, so step counts shrink to search
                    // about the same distance. Example: m = 4 and n = 10 give diagonal steps 3 to
                    // 7.
                    int mMin = capraz ? Math.Max(1, (int)Math.Round(m / 1.41421356)) : m;
                    int mMax = capraz ? Math.Max(mMin, (int)Math.Round(n / 1.41421356)) : n;
                    // A side with no data keeps float.MinValue, so its difference is huge and it
                    // passes as clearly lower. A direction is skipped only when both sides lack
                    // data.
                    float zMaxSag = float.MinValue, zMaxSol = float.MinValue;
                    bool veri = false;
                    for (int t = mMin; t <= mMax; t++)
                    {
                        float s1 = ust[(iz + y[1] * t) * nx + kh + y[0] * t];
                        float s2 = ust[(iz - y[1] * t) * nx + kh - y[0] * t];
                        if (!float.IsNaN(s1)) { zMaxSag = Math.Max(zMaxSag, s1); veri = true; }
                        if (!float.IsNaN(s2)) { zMaxSol = Math.Max(zMaxSol, s2); veri = true; }
                    }
                    if (!veri) continue;
                    double farkSag = z0 - zMaxSag, farkSol = z0 - zMaxSol;
                    // bir yan tam farkı, öbür yan en az karşı yan farkını sağlamalı
                    if ((farkSag >= ayar.YanFarki && farkSol >= ayar.KarsiYanFarki) ||
                        (farkSol >= ayar.YanFarki && farkSag >= ayar.KarsiYanFarki))
                    { esday[i] = true; break; }
                }
            }

            // aday hücreleri bağlı parçalara ayır
            var parcaNo = new int[hucreSayisi];
            var parcalar = new List<Parca>();
            var kuyruk = new Queue<int>();
            for (int i = 0; i < hucreSayisi; i++)
            {
                // parcaNo 0 means unassigned; strip numbers start at 1 so they index hatSonuc
                // directly.
                if (!esday[i] || parcaNo[i] != 0) continue;
                var p = new Parca { No = parcalar.Count + 1 };
                parcalar.Add(p);
                parcaNo[i] = p.No;
                kuyruk.Enqueue(i);
                while (kuyruk.Count > 0)
                {
                    int j = kuyruk.Dequeue();
                    int en = j % nx, ex = j / nx;
                    // Strips store grid-relative cell corners rather than cloud coordinates, so
                    // EsSeridiAra maps positions back to cells by dividing by h.
                    p.Ekle(en * h, ex * h);
                    // The 5 by 5 neighbourhood joins cells up to two apart, so a one-cell gap does
                    // not split a strip.
                    for (int t = -Komsuluk; t <= Komsuluk; t++)
                    for (int u = -Komsuluk; u <= Komsuluk; u++)
                    {
                        int tt = en + u, uu = ex + t;
                        if (tt >= 0 && uu >= 0 && tt < nx && uu < ny)
                        {
                            int k = uu * nx + tt;
                            if (esday[k] && parcaNo[k] == 0) { parcaNo[k] = p.No; kuyruk.Enqueue(k); }
                        }
                    }
                }
            }
            foreach (var p in parcalar) p.Hesapla(h);

            // yeterince uzun ve dar parçalar
            var adaylar = new List<Parca>();
            foreach (var p in parcalar)
                if (p.Boy >= ayar.EnAzBoy && p.Sayi * h * h / p.Boy <= ayar.EnFazlaGenislik)
                    adaylar.Add(p);

            // hat açıklığında paralel eşi olan parçalar ray sayılır
            var hatSonuc = new bool[parcalar.Count + 1];
            foreach (var p in adaylar)
            {
                // With EsAra off, every long, narrow strip is kept without a partner.
                if (!ayar.EsAra) { hatSonuc[p.No] = true; continue; }
                foreach (var q in adaylar)
                {
                    if (p == q) continue;
                    // Both axes are unit vectors, so this is the sine of the angle between them;
                    // 0.09 allows about 5 degrees.
                    double aci = Math.Abs(p.Ux * q.Uy - p.Uy * q.Ux);
                    if (aci > 0.09) continue;  // paralel olmayan parçalar eş değildir
                    double gX = q.Mx - p.Mx, gY = q.My - p.My;
                    // q's centroid offset across p's axis must match HatAcikligi plus
                    // RayBasiGenisligi within EsToleransi. Its offset along the axis must not
                    // exceed the mean of the two lengths, so the strips lie side by side.
                    double enine = Math.Abs(-gX * p.Uy + gY * p.Ux);
                    double boylamas = gX * p.Ux + gY * p.Uy;
                    if (Math.Abs(enine - (ayar.HatAcikligi + ayar.RayBasiGenisligi)) <= ayar.EsToleransi &&
                        Math.Abs(boylamas) <= (p.Boy + q.Boy) / 2)
                    { hatSonuc[p.No] = true; break; }
                }
            }
            var esHucresi = new bool[hucreSayisi];
            if (ayar.EsAra)
                foreach (var p in adaylar)
                    if (p.Boy >= 2 * ayar.EnAzBoy && EsSeridiAra(p, ust, nx, ny, h, ayar, esHucresi))
                        hatSonuc[p.No] = true;   // eşi ızgarada seçilemeyen uzun parça karşı şeridiyle birlikte kalır

            // ray hücrelerinin kotu 3×3 komşuluğa yayılır
            var rayKotu = new float[hucreSayisi];
            for (int i = 0; i < hucreSayisi; i++) rayKotu[i] = float.NaN;
            for (int i = 0; i < hucreSayisi; i++)
            {
                // A cell contributes if it belongs to an accepted strip or was marked as a partner
                // cell.
                if (!esHucresi[i] && (parcaNo[i] == 0 || !hatSonuc[parcaNo[i]])) continue;
                int en = i % nx, ex = i / nx;
                for (int t = -1; t <= 1; t++)
                for (int u = -1; u <= 1; u++)
                {
                    int tt = en + u, uu = ex + t;
                    if (tt >= 0 && uu >= 0 && tt < nx && uu < ny)
                    {
                        int k = uu * nx + tt;
                        // Overlaps keep the highest top height, so a point is tested against the
                        // tallest rail cell beside it.
                        if (float.IsNaN(rayKotu[k]) || ust[i] > rayKotu[k]) rayKotu[k] = ust[i];
                    }
                }
            }

            // yalnızca karonun kendi alanındaki noktalar, ray kotunun hemen altındaki bantta işaretlenir
            for (int a = bas; a < son; a++)
            {
                int i = dizi[a];
                double nx2 = b.X[i], ny2 = b.Y[i];
                // Margin points belong to a neighbouring tile's square, so each point is flagged
                // by one tile at most.
                if (nx2 < karoX || nx2 >= karoX + KaroBoyu || ny2 < karoY || ny2 >= karoY + KaroBoyu) continue;
                int hc = HucreOf(i);
                if (hc < 0 || float.IsNaN(rayKotu[hc])) continue;
                float dz = b.Z[i];
                // Example: a rail height of 1.20 with RayYuksekligi 0.15 keeps Z from 1.05 to
                // 1.22.
                if (dz > rayKotu[hc] + 0.02 || dz < rayKotu[hc] - ayar.RayYuksekligi) continue;
                sonuc[i] = true;
            }
        }

        /// <summary>
        /// Looks in the top-height grid beside a long strip for a parallel partner at offset
        /// HatAcikligi plus RayBasiGenisligi. On success it marks that partner's cells in esHucresi
        /// and returns true.
        /// </summary>
        private static bool EsSeridiAra(Parca p, float[] ust, int nx, int ny, double h,
            LasRayAyarlari ayar, bool[] esHucresi)
        {
            float Ust(double x, double y)
            {
                // Rounds to the nearest cell, which undoes the cell-corner coordinates stored in
                // Parca; off-grid positions read as NaN.
                int en = (int)Math.Floor(x / h + 0.5), ex = (int)Math.Floor(y / h + 0.5);
                return (en >= 0 && ex >= 0 && en < nx && ex < ny) ? ust[ex * nx + en] : float.NaN;
            }

            // parça boyunca 10 cm'lik dilimler: her dilimde ortalama enine ofset ve kot
            double bas = double.MaxValue, son = double.MinValue;
            for (int q = 0; q < p.Sayi; q++)
            {
                double s = (p.Xs[q] - p.Mx) * p.Ux + (p.Ys[q] - p.My) * p.Uy;
                bas = Math.Min(bas, s);
                son = Math.Max(son, s);
            }
            // Example: a strip spanning 2.35 along its axis gives 24 slices.
            int dilim = (int)((son - bas) / 0.1) + 1;
            var enine = new double[dilim];
            var kot = new double[dilim];
            var sayi = new int[dilim];
            for (int q = 0; q < p.Sayi; q++)
            {
                double dx = p.Xs[q] - p.Mx, dy = p.Ys[q] - p.My;
                // Clamping keeps the far end from rounding past the last slice.
                int d = Math.Min(dilim - 1, (int)((dx * p.Ux + dy * p.Uy - bas) / 0.1));
                float z = Ust(p.Xs[q], p.Ys[q]);
                if (!float.IsNaN(z))
                { enine[d] += -dx * p.Uy + dy * p.Ux; kot[d] += z; sayi[d]++; }
            }
            int t = Math.Max(1, (int)Math.Round(ayar.YanMesafesiEnAz / h));
            int u = Math.Max(t, (int)Math.Round(ayar.YanMesafesiEnFazla / h));
            double tol = ayar.HatAcikligi + ayar.RayBasiGenisligi;   // eş rayın beklenen enine uzaklığı
            // An odd count of offsets centred on the expected distance. Example: EsToleransi 0.03
            // and h = 0.01 give 7 offsets, from 3 cells short to 3 cells beyond.
            int toop = 2 * (int)Math.Round(ayar.EsToleransi / h) + 1;
            var ektop = new[] { new int[dilim], new int[dilim] };
            var enA = new double[dilim];          // dilim başına kestirilen enine merkez
            var gex = new double[dilim];          // dilim başına enine eğim
            var say = new int[2];
            var gm = new double[11];
            var gs = new double[11];
            for (int i = 0; i < dilim; i++)
            {
                ektop[0][i] = ektop[1][i] = -1;
                double pay = 0, en = 0, kareler = 0, carp = 0, gmpay = 0;
                int gsayisi = 0;
                double kx = bas + (i + 0.5) * 0.1;
                // Up to 21 slices, about 1 each way, feed a least-squares line of mean offset
                // against distance from this slice's centre.
                for (int j = Math.Max(0, i - 10); j <= Math.Min(dilim - 1, i + 10); j++)
                {
                    if (sayi[j] == 0) continue;
                    double gpay = (bas + (j + 0.5) * 0.1) - kx;
                    double gen = enine[j] / sayi[j];
                    pay += gpay; en += gen; kareler += gpay * gpay; carp += gpay * gen; gmpay += kot[j] / sayi[j]; gsayisi++;
                }
                // Fewer than three slices with data leave both sides unmatched here.
                if (gsayisi < 3) continue;
                // enine merkez, yakın dilimlere uydurulan doğrudan alınır
                double denom = gsayisi * kareler - pay * pay;
                // A near-zero denominator falls back to slope 0. Distances are measured from the
                // slice centre, so enA[i] is the fitted offset at that centre.
                double a = Math.Abs(denom) < 1e-12 ? 0 : (gsayisi * carp - pay * en) / denom;
                enA[i] = (en - a * pay) / gsayisi;
                gex[i] = a;
                double ygt = gmpay / gsayisi;
                double esN = Math.Sqrt(1 + a * a);
                // Unit direction of the fitted local line. The side probes use it turned a quarter
                // turn, so they run across the line rather than across the strip axis.
                double nux = (p.Ux - a * p.Uy) / esN, nuy = -((p.Uy + a * p.Ux) / esN);
                for (int k = 0; k < 2; k++)
                {
                    int isaret = k == 0 ? 1 : -1;
                    double hata = double.MaxValue;
                    for (int ek = 0; ek < toop; ek++)
                    {
                        // Candidates step one cell at a time, and ek = toop / 2 sits exactly at
                        // the expected distance.
                        double ofset = enA[i] + isaret * (tol + (ek - toop / 2) * h);
                        int gc = 0;
                        // Eleven samples 0.1 apart, about 0.5 each way, follow the slope a.
                        for (int kk = -5; kk <= 5; kk++)
                        {
                            double ek2 = kk * 0.1;
                            double sx = p.Mx + (kx + ek2) * p.Ux - (ofset + a * ek2) * p.Uy;
                            double sy = p.My + (kx + ek2) * p.Uy + (ofset + a * ek2) * p.Ux;
                            float z = Ust(sx, sy);
                            if (float.IsNaN(z) || Math.Abs(z - ygt) > ayar.EsKotFarki) continue;
                            // A side with no data stays float.MinValue and so passes the lowness
                            // test below.
                            float gayn = float.MinValue, gayr = float.MinValue;
                            for (int em = t; em <= u; em++)
                            {
                                float y1 = Ust(sx + nuy * em * h, sy + nux * em * h);
                                float y2 = Ust(sx - nuy * em * h, sy - nux * em * h);
                                if (!float.IsNaN(y1)) gayn = Math.Max(gayn, y1);
                                if (!float.IsNaN(y2)) gayr = Math.Max(gayr, y2);
                            }
                            if (z - gayn < ayar.KarsiYanFarki && z - gayr < ayar.KarsiYanFarki) continue;  // en az bir yanı belirgin alçak olmalı
                            gs[gc] = ek2;
                            gm[gc] = z;
                            gc++;
                        }
                        // At least 7 of 11 samples must pass. The offset with the lowest deviation
                        // within EsDuzgunlugu wins, and ties keep the earlier offset.
                        if (gc >= 7)
                        {
                            double sapma = DogruSapmasi(gs, gm, gc);
                            if (sapma <= ayar.EsDuzgunlugu && sapma < hata) { hata = sapma; ektop[k][i] = ek; }
                        }
                    }
                    if (ektop[k][i] >= 0) say[k]++;
                }
            }

            // daha çok dilimde bulunan yan seçilir; yeterince uzun değilse eş yok sayılır
            int g = say[0] < say[1] ? 1 : 0;
            // Each matched slice counts 0.1. Example: 25 slices give 2.5, which fails if EnAzBoy
            // is 3.
            if (say[g] * 0.1 < ayar.EnAzBoy) return false;
            int isaret2 = g == 0 ? 1 : -1;
            for (int i = 0; i < dilim; i++)
            {
                int ek = ektop[g][i];
                if (ek < 0) continue;
                double kx = bas + (i + 0.5) * 0.1;
                // Each matched slice is traced in half-cell steps over its length at the chosen
                // offset and one cell to either side, so the partner is marked without gaps.
                for (double ek2 = -0.05; ek2 < 0.05; ek2 += h / 2)
                for (int kk = -1; kk <= 1; kk++)
                {
                    double ofset = enA[i] + isaret2 * (tol + (ek + kk - toop / 2) * h);
                    double sx = p.Mx + (kx + ek2) * p.Ux - (ofset + gex[i] * ek2) * p.Uy;
                    double sy = p.My + (kx + ek2) * p.Uy + (ofset + gex[i] * ek2) * p.Ux;
                    int ix = (int)Math.Floor(sx / h + 0.5), iy = (int)Math.Floor(sy / h + 0.5);
                    // Only cells holding a top height are marked.
                    if (ix >= 0 && iy >= 0 && ix < nx && iy < ny && !float.IsNaN(ust[iy * nx + ix]))
                        esHucresi[iy * nx + ix] = true;
                }
            }
            return true;
        }

        /// <summary>Noktalara uydurulan doğrudan kök ortalama kare sapma.</summary>
        private static double DogruSapmasi(double[] t, double[] z, int sayi)
        {
            // Least-squares line of z on t from running sums; if all t are equal, the denominator
            // is near zero and the fit falls back to a flat line at the mean. Returns the root
            // mean squared residual.
            double st = 0, sz = 0, stt = 0, stz = 0;
            for (int i = 0; i < sayi; i++)
            {
                st += t[i];
                sz += z[i];
                stt += t[i] * t[i];
                stz += t[i] * z[i];
            }
            double denom = sayi * stt - st * st;
            double egim = Math.Abs(denom) < 1e-12 ? 0 : (sayi * stz - st * sz) / denom;
            double kesen = (sz - egim * st) / sayi;
            double kareler = 0;
            for (int i = 0; i < sayi; i++)
            {
                double fark = z[i] - (kesen + egim * t[i]);
                kareler += fark * fark;
            }
            return Math.Sqrt(kareler / sayi);
        }

        /// <summary>Tek eksende ±r hücrelik pencerede boş hücreleri atlayan en küçük süzgeci.</summary>
        private static float[] MinFiltre(float[] giris, int nx, int ny, int r, bool yatay)
        {
            // Each row (yatay) or column is copied into satir, and each window is clipped at the
            // ends with NaN skipped; an all-NaN window gives NaN. Example: r = 1 over [NaN, 3, 1]
            // gives [3, 1, 1].
            var cikis = new float[giris.Length];
            int uzunluk = yatay ? nx : ny;
            int satirSayisi = yatay ? ny : nx;
            var satir = new float[uzunluk];
            for (int s = 0; s < satirSayisi; s++)
            {
                for (int k = 0; k < uzunluk; k++)
                    satir[k] = giris[yatay ? s * nx + k : k * nx + s];
                for (int k = 0; k < uzunluk; k++)
                {
                    float enKucuk = float.NaN;
                    for (int j = Math.Max(0, k - r); j <= Math.Min(uzunluk - 1, k + r); j++)
                    {
                        float v = satir[j];
                        if (!float.IsNaN(v) && (float.IsNaN(enKucuk) || v < enKucuk)) enKucuk = v;
                    }
                    cikis[yatay ? s * nx + k : k * nx + s] = enKucuk;
                }
            }
            return cikis;
        }

        /// <summary>
        /// Collects one strip's cell positions; Hesapla must run after the last Ekle and before Mx,
        /// My, Ux, Uy or Boy are read.
        /// </summary>
        private sealed class Parca
        {
            public int No;
            public int Sayi;
            /// <summary>
            /// Running sums from which Hesapla gets the covariance without another pass.
            /// </summary>
            private double _sx, _sy, _sxx, _syy, _sxy;
            public double Mx, My, Ux, Uy, Boy;
            public readonly List<double> Xs = new List<double>();
            public readonly List<double> Ys = new List<double>();

            public void Ekle(double x, double y)
            {
                Sayi++;
                _sx += x;
                _sy += y;
                _sxx += x * x;
                _syy += y * y;
                _sxy += x * y;
                Xs.Add(x);
                Ys.Add(y);
            }

            /// <summary>Ağırlık merkezi, ana eksen yönü ve bu eksen boyunca uzunluk.</summary>
            public void Hesapla(double hucre)
            {
                Mx = _sx / Sayi;
                My = _sy / Sayi;
                double vxx = _sxx / Sayi - Mx * Mx;
                double vyy = _syy / Sayi - My * My;
                double vxy = _sxy / Sayi - Mx * My;
                // Half of atan2(2vxy, vxx - vyy) is the direction of greatest spread. Example:
                // cells along the x axis give vxy = 0 and vxx > vyy, so the angle is 0 and the
                // axis is (1, 0).
                double aci = 0.5 * Math.Atan2(2 * vxy, vxx - vyy);
                Ux = Math.Cos(aci);
                Uy = Math.Sin(aci);
                double enAz = double.MaxValue, enCok = double.MinValue;
                for (int i = 0; i < Xs.Count; i++)
                {
                    double s = (Xs[i] - Mx) * Ux + (Ys[i] - My) * Uy;
                    if (s < enAz) enAz = s;
                    if (s > enCok) enCok = s;
                }
                // Positions are cell corners, so one cell is added; a single-cell strip has Boy
                // equal to one cell.
                Boy = enCok - enAz + hucre;
            }
        }
    }
}
