/*
 * These xUnit tests check reading, thinning, classifying, reclassifying, saving and surface
 * building of LAS point clouds, and opening one in the viewer form. Each test builds its own LAS
 * file in memory with LasYaz, writes it to a per-instance temporary folder, and reads it back with
 * LasBulutu.Oku. The resulting cloud then goes to the classifier, rail finder, planimetry
 * extractor, cross-section or surface builder under test. Outputs written to DXF, KSE and LandXML
 * are reread and compared with the values computed in memory. xUnit creates a new instance for
 * each test, so every test gets a fresh folder, and Dispose removes that folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using XmlToValnetix.Las;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class LasTestleri : IDisposable
    {
        /// <summary>
        /// The folder name ends in a fresh GUID, so tests that run in parallel never share files.
        /// </summary>
        private readonly string _klasor = Path.Combine(Path.GetTempPath(), "las_" + Guid.NewGuid().ToString("N"));

        public LasTestleri() { Directory.CreateDirectory(_klasor); }

        /// <summary>
        /// The folder is deleted recursively, which also removes the LAS, DXF, KSE and XML files
        /// the tests write into it.
        /// </summary>
        public void Dispose() { Directory.Delete(_klasor, true); }

        // LAS dosyası yazar (ölçek 0,001, öteleme 500000 / 4400000 / 0); nokta: x, y, z, sınıf, yoğunluk, r, g, b.
        // Sürüm 1.2 → 227, 1.4 → 375 baytlık başlık; biçim 3 (34 bayt, GPS + RGB) ya da 6 (30 bayt).
        private string LasYaz(int altSurum, int bicim, IList<double[]> noktalar, int kayitNo = 0, byte[] kayit = null)
        {
            // The header size follows the minor version. The record length follows the point
            // format: format 3 is 20 base bytes, 8 bytes of GPS time and 6 bytes of RGB, which
            // gives 34. Format 6 is 30 bytes. The optional VLR adds its 54-byte header plus its
            // payload.
            int baslik = altSurum >= 4 ? 375 : 227, boy = bicim == 3 ? 34 : 30, ek = kayit == null ? 0 : 54 + kayit.Length;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("LASF"));
            // These 20 zero bytes fill the file source ID, the global encoding and the project
            // GUID.
            w.Write(new byte[20]);
            w.Write((byte)1); w.Write((byte)altSurum);
            // These 32 zero bytes are the system identifier. The generating software name on the
            // next line is padded with NULs to its fixed 32 bytes.
            w.Write(new byte[32]);
            w.Write(Encoding.ASCII.GetBytes("Deneme".PadRight(32, '\0')));
            w.Write((ushort)1); w.Write((ushort)2024);
            // Point data starts right after the header and the optional VLR. For example, in the
            // 1.4 reclassification test this is 375 + 54 + 24.
            w.Write((ushort)baslik); w.Write((uint)(baslik + ek)); w.Write((uint)(kayit == null ? 0 : 1));
            w.Write((byte)bicim); w.Write((ushort)boy);
            // The legacy 32-bit point count is written only for formats below 6. Format 6 files
            // keep it at zero and carry the real count in the 64-bit field of the 1.4 header.
            w.Write((uint)(bicim < 6 ? noktalar.Count : 0)); w.Write(new byte[20]);
            // The scale is 0.001 on every axis and the offsets are 500000, 4400000 and 0, so
            // stored integers are millimetres relative to those offsets.
            foreach (double d in new[] { 0.001, 0.001, 0.001, 500000, 4400000, 0 }) w.Write(d);
            // The bounds are written per axis as max then min, in the order the LAS header uses.
            // They come from the same input values the points are encoded from.
            for (int e = 0; e < 3; e++) { w.Write(noktalar.Max(n => n[e])); w.Write(noktalar.Min(n => n[e])); }
            // The 1.4 header extension is written here: waveform start (8 bytes), first extended
            // VLR start (8), extended VLR count (4), 64-bit point count (8) and 15 eight-byte
            // per-return counts (120). Together with 227 this gives 375.
            if (altSurum >= 4) { w.Write(0L); w.Write(0L); w.Write(0u); w.Write((long)noktalar.Count); w.Write(new byte[120]); }
            if (kayit != null)
            {
                // The user ID is 15 characters plus a NUL, filling its fixed 16 bytes.
                w.Write((ushort)0); w.Write(Encoding.ASCII.GetBytes("LASF_Projection\0"));
                // The VLR header is 2 + 16 + 2 + 2 + 32 = 54 bytes, which matches the 54 used in
                // the offset calculation.
                w.Write((ushort)kayitNo); w.Write((ushort)kayit.Length); w.Write(new byte[32]); w.Write(kayit);
            }
            foreach (var n in noktalar)
            {
                // Rounding instead of truncating keeps values exact. For example, (500010.25 -
                // 500000) × 1000 is stored as 10250 even if the product comes out slightly below
                // it.
                w.Write((int)Math.Round((n[0] - 500000) * 1000)); w.Write((int)Math.Round((n[1] - 4400000) * 1000)); w.Write((int)Math.Round(n[2] * 1000));
                w.Write((ushort)n[4]);
                // In format 3 the classification is a single byte, so values above 255 cannot be
                // stored. After the flags come the class, scan angle, user data, a point source of
                // 7 and a GPS time of 12.5.
                if (bicim == 3) { w.Write((byte)9); w.Write((byte)n[3]); w.Write((byte)0); w.Write((byte)0); w.Write((ushort)7); w.Write(12.5); }
                else { w.Write((byte)0x11); w.Write((byte)0); w.Write((byte)n[3]); w.Write((byte)0); w.Write((short)0); w.Write((ushort)7); w.Write(12.5); }
                // Colour is written only for format 3. Format 6 records end after the GPS time,
                // which is why that test expects no Rgb.
                if (bicim == 3) { w.Write((ushort)n[5]); w.Write((ushort)n[6]); w.Write((ushort)n[7]); }
            }
            // Each call writes to its own GUID-named file, so one test can create several clouds
            // without overwriting earlier ones.
            string yol = Path.Combine(_klasor, Guid.NewGuid().ToString("N") + ".las");
            File.WriteAllBytes(yol, ms.ToArray());
            return yol;
        }

        // GeoKey dizini: 2 anahtar; 3072 (izdüşümlü sistem) = 5254 (ITRF96 / TM30).
        private static readonly byte[] GeoKey = new ushort[] { 1, 1, 0, 2, 1024, 0, 1, 1, 3072, 0, 1, 5254 }.SelectMany(BitConverter.GetBytes).ToArray();

        /// <summary>
        /// Each row holds x, y, z, class, intensity, R, G, B. This shared static array must never
        /// be changed in place; the 1.4 test copies it before editing.
        /// </summary>
        private static readonly double[][] UcNokta =
        {
            new double[] { 500000.00, 4400000.00, 100.00, 2, 100, 65535, 32768, 0 },
            new double[] { 500010.25, 4400020.50, 101.75, 5, 200, 0, 0, 65280 },
            new double[] { 500020.00, 4400040.00, 103.50, 6, 300, 0, 0, 0 },
        };

        // LAS 1.2 biçim 3: başlık, EPSG (GeoKey), orijin sınırların ortası (500010, 4400020), yerel koordinat, sınıf,
        // 16 bitlik renk üst baytıyla (65535, 32768, 0 → FF8000).
        [Fact]
        public void Las12Bicim3BaslikNoktaSinifVeRenkOkunur()
        {
            // A limit of 1000 is far above the three points, so no thinning happens and indices
            // match the input rows.
            var b = LasBulutu.Oku(LasYaz(2, 3, UcNokta, 34735, GeoKey), 1000, null);
            Assert.Equal("1.2", b.Surum);
            Assert.Equal(3, b.NoktaBicimi);
            Assert.Equal("Deneme", b.UretenYazilim);
            Assert.Equal(5254, b.Epsg);
            Assert.Equal(3, b.ToplamNokta);
            Assert.Equal(3, b.Sayi);
            // The bounds are 500000–500020 on x and 4400000–4400040 on y, so their midpoints are
            // 500010 and 4400020.
            Assert.Equal(500010, b.OrijinX);
            Assert.Equal(4400020, b.OrijinY);
            // Local coordinates are stored as floats relative to the origin: 500010.25 - 500010 =
            // 0.25 and 4400020.5 - 4400020 = 0.5.
            Assert.Equal(0.25f, b.X[1]);
            Assert.Equal(0.5f, b.Y[1]);
            Assert.Equal(101.75, b.Z[1], 3);
            Assert.Equal(500000, b.MinX, 3);
            Assert.Equal(103.5, b.MaxZ, 3);
            Assert.Equal(new byte[] { 2, 5, 6 }, b.Sinif);
            Assert.Equal(1, b.SinifSayilari[5]);
            Assert.Equal(0xFF8000, b.Rgb[0]);
            // The second point has colour (0, 0, 65280). Its high bytes are 0, 0 and 255, which
            // gives 0x0000FF.
            Assert.Equal(0x0000FF, b.Rgb[1]);
            Assert.Equal(100, b.MinYogunluk);
            Assert.Equal(300, b.MaxYogunluk);
        }

        // LAS 1.4 biçim 6: 64 bitlik nokta sayısı, 8 bitlik sınıf (64), renk yok, EPSG ve ad WKT kaydından.
        [Fact]
        public void Las14Bicim6SekizBitlikSinifVeWktOkunur()
        {
            byte[] wkt = Encoding.ASCII.GetBytes("PROJCS[\"ITRF96 / TM30\",GEOGCS[\"ITRF96\",AUTHORITY[\"EPSG\",\"5252\"]],AUTHORITY[\"EPSG\",\"5254\"]]\0");
            // Each row is copied with ToArray, so setting the third point's class to 64 leaves the
            // shared UcNokta untouched.
            var noktalar = UcNokta.Select(n => n.ToArray()).ToList();
            noktalar[2][3] = 64;
            // Record ID 2112 carries the WKT text. Both the EPSG code and the system name are
            // expected to come from it, because no GeoKey record is written.
            var b = LasBulutu.Oku(LasYaz(4, 6, noktalar, 2112, wkt), 1000, null);
            Assert.Equal("1.4", b.Surum);
            Assert.Equal(6, b.NoktaBicimi);
            Assert.Equal(3, b.ToplamNokta);
            Assert.Equal(5254, b.Epsg);
            Assert.Equal("ITRF96 / TM30", b.KoordinatSistemiAdi);
            Assert.Equal(new byte[] { 2, 5, 64 }, b.Sinif);
            Assert.Null(b.Rgb);
            Assert.Equal(20.0, b.X[2] - b.X[0], 3);
            // Class 64 is stored without loss in an 8-bit-class format, so there is nothing left
            // to report.
            Assert.Empty(b.EskiBicimdeSaklanamayanSiniflar());
        }

        // 10 nokta, sınır 4: adım ⌈10/4⌉ = 3, 0, 3, 6, 9. noktalar alınır; ilerleme 1'e varır.
        [Fact]
        public void SiniriAsanDosyaAdimlaSeyreltilir()
        {
            var noktalar = Enumerable.Range(0, 10).Select(i => new double[] { 500000 + i, 4400000, 100, 2, 0, 0, 0, 0 }).ToList();
            double son = 0;
            // The progress callback keeps only the last reported value. The final assertion
            // requires that value to be exactly 1.
            var b = LasBulutu.Oku(LasYaz(2, 3, noktalar), 4, o => son = o);
            Assert.Equal(10, b.ToplamNokta);
            Assert.Equal(3, b.Adim);
            Assert.Equal(4, b.Sayi);
            // Adding the origin back to the local x values recovers the kept points 0, 3, 6 and 9
            // from the 10 inputs.
            Assert.Equal(new[] { 500000.0, 500003, 500006, 500009 }, b.X.Select(x => b.OrijinX + x));
            Assert.Equal(1.0, son);
        }

        // Biçim 3'te 64 sığmaz: 1.4 biçim 7'ye yükseltilerek kaydedilir; sınıflar, renk, koordinat ve EPSG korunur.
        // Dosya boyu 375 + (54 + 24) VLR + 3 × 36 = 561.
        [Fact]
        public void SiniflarYukseltilerekKaydedilipYenidenOkunur()
        {
            var b = LasBulutu.Oku(LasYaz(2, 3, UcNokta, 34735, GeoKey), 1000, null);
            // Index 1 gets 64, which format 3 cannot hold. Index 2 gets 3, which fits. Only 64
            // should appear in the list checked next.
            b.SinifiDegistir(1, 64);
            b.SinifiDegistir(2, 3);
            Assert.Equal(new List<int> { 64 }, b.EskiBicimdeSaklanamayanSiniflar());
            string hedef = Path.Combine(_klasor, "sinifli.las");
            b.SiniflariKaydet(hedef, null, true);

            var k = LasBulutu.Oku(hedef, 1000, null);
            // The size is 375 (1.4 header) + 54 + 24 (GeoKey VLR with 12 ushorts) + 3 × 36 (format
            // 7 records) = 561.
            Assert.Equal(561, new FileInfo(hedef).Length);
            Assert.Equal("1.4", k.Surum);
            Assert.Equal(7, k.NoktaBicimi);
            Assert.Equal(3, k.ToplamNokta);
            // Reading the saved file back shows that the upgrade kept the class order, the colour,
            // the local coordinates and the GeoKey EPSG.
            Assert.Equal(new byte[] { 2, 64, 3 }, k.Sinif);
            Assert.Equal(0xFF8000, k.Rgb[0]);
            Assert.Equal(0.25f, k.X[1]);
            Assert.Equal(5254, k.Epsg);
        }

        // 20 × 20 m düz zemin (kot 100, 0,2 m aralık), ortasında 4 × 4 × 3 m kutu: zemin 2, kutunun dik yüzleri duvar (66),
        // damı zemin olmayan düz yüzey olarak sınıflandırılmamış (1) kalır.
        [Fact]
        public void DuzZemindekiKutuZeminVeDuvarOlarakSiniflanir()
        {
            var noktalar = new List<double[]>();
            // Every added point starts as class 1, so any other class seen later was assigned by
            // the classifier.
            void Ekle(double x, double y, double z) => noktalar.Add(new[] { 500000 + x, 4400000 + y, z, 1, 0, 0, 0, 0 });
            // This ground grid has 101 × 101 points at 0.2 m spacing over 20 m. Points inside the
            // 8–12 m footprint are skipped, so the box stands on open ground.
            for (int i = 0; i <= 100; i++)
                for (int j = 0; j <= 100; j++)
                    if (i * 0.2 < 8 || i * 0.2 > 12 || j * 0.2 < 8 || j * 0.2 > 12) Ekle(i * 0.2, j * 0.2, 100);
            for (int i = 0; i <= 40; i++)
                for (int j = 0; j <= 40; j++) Ekle(8 + i * 0.1, 8 + j * 0.1, 103);
            // Wall points use k from 1 to 29, which gives heights 100.1–102.9. This leaves out the
            // ground level and the roof level at each wall.
            for (int i = 0; i <= 40; i++)
                for (int k = 1; k < 30; k++)
                {
                    double t = 8 + i * 0.1, z = 100 + k * 0.1;
                    Ekle(t, 8, z); Ekle(t, 12, z); Ekle(8, t, z); Ekle(12, t, z);
                }
            // The limit of one million is far above the point count, so no thinning happens and
            // b.Sinif indices line up with the noktalar list.
            var b = LasBulutu.Oku(LasYaz(2, 3, noktalar), 1000000, null);

            int[] sayilar = LasSiniflandirici.Siniflandir(b, new LasSiniflandirmaAyarlari(), 10, null);

            // The point is found by its input coordinates with a 1e-6 tolerance. This only works
            // because the read keeps every point in input order.
            int Sinifi(double x, double y, double z) => b.Sinif[noktalar.FindIndex(n => Math.Abs(n[0] - 500000 - x) < 1e-6 && Math.Abs(n[1] - 4400000 - y) < 1e-6 && Math.Abs(n[2] - z) < 1e-6)];
            Assert.Equal(2, Sinifi(2, 2, 100));
            Assert.Equal(2, Sinifi(16, 6, 100));
            Assert.Equal(66, Sinifi(8, 10, 101.5));
            Assert.Equal(66, Sinifi(10, 12, 101.5));
            Assert.Equal(1, Sinifi(10, 10, 103));
            // Nearly all of the roughly ten thousand ground grid points must reach class 2, not
            // just the sampled ones.
            Assert.True(sayilar[2] > 9000);
        }

        // 6 m'lik hat: düz zemin (kot 0, 2 cm aralık) üstünde merkezleri 1,507 m aralıklı, 7 cm genişliğinde, 15 cm yüksek
        // iki ray başı: ray başı noktaları ray sınıfına (10) girer, raylardan uzak zemin girmez.
        [Fact]
        public void IkiParalelRayBasiRayOlarakBulunur()
        {
            var noktalar = new List<double[]>();
            // The ground grid is 301 × 151 points at 2 cm spacing. It covers 6 m along x and ±1.5
            // m across y, at height 0.
            for (int i = 0; i <= 300; i++)
                for (int j = 0; j <= 150; j++) noktalar.Add(new double[] { 500000 + i * 0.02, 4400000 - 1.5 + j * 0.02, 0, 1, 0, 0, 0, 0 });
            int zeminSayisi = noktalar.Count;
            // Each rail head gets 601 × 8 points at 1 cm spacing. That covers 7 cm across, centred
            // at ±0.7535 m, at height 0.15 m.
            for (int i = 0; i <= 600; i++)
                for (int j = 0; j < 8; j++)
                    foreach (double merkez in new[] { -0.7535, 0.7535 })
                        noktalar.Add(new double[] { 500000 + i * 0.01, 4400000 + merkez - 0.035 + j * 0.01, 0.15, 1, 0, 0, 0, 0 });
            var b = LasBulutu.Oku(LasYaz(2, 3, noktalar), 1000000, null);

            int sayi = LasRayBulucu.Siniflandir(b, new LasRayAyarlari(), null, null);

            // The count may include ground points next to the rails. It must at least cover every
            // rail head point.
            Assert.True(sayi >= noktalar.Count - zeminSayisi);
            Assert.All(Enumerable.Range(zeminSayisi, noktalar.Count - zeminSayisi), i => Assert.Equal(10, b.Sinif[i]));
            // Only ground points farther than 0.1 m from both rail centres are required to stay
            // class 1. Points near the rails may be claimed too.
            Assert.All(Enumerable.Range(0, zeminSayisi).Where(i => Math.Abs(Math.Abs(noktalar[i][1] - 4400000) - 0.7535) > 0.1),
                i => Assert.Equal(1, b.Sinif[i]));
        }

        // Düz zeminde 2 m genişliğinde, 30 m boyunda yol (11) şeridi: iki yol kenarı çizgisi, her biri yaklaşık 30 m,
        // kotu zeminden (50); DXF'e yazılıp okununca tabaka, köşeler ve tabaka rengi aynı kalır.
        [Fact]
        public void YolSeridininKenarlariCikarilipDxfeYazilir()
        {
            var noktalar = new List<double[]>();
            for (int i = 0; i <= 150; i++)
                for (int j = 0; j <= 50; j++)
                    noktalar.Add(new double[] { 500000 + i * 0.2, 4400000 + j * 0.2, 50, Math.Abs(j * 0.2 - 5) <= 1 ? 11 : 2, 0, 0, 0, 0 });
            var b = LasBulutu.Oku(LasYaz(2, 3, noktalar), 1000000, null);

            // Slope, building and rail extraction are turned off, so only road-derived lines are
            // expected on the YOL_KENARI layer.
            var sonuc = LasHalihazir.Cikar(b, new LasHalihazirAyarlari { Sev = false, Bina = false, Ray = false }, null);

            var kenarlar = sonuc.Cizgiler.Where(c => c.Tabaka == "YOL_KENARI").ToList();
            Assert.Equal(2, kenarlar.Count);
            Assert.All(kenarlar, c => Assert.InRange(c.Boy(), 28, 30.5));
            Assert.All(kenarlar, c => Assert.Equal(50, c.Noktalar[0][2], 3));
            // Rounding each edge's first vertex northing shows one edge at 4 m and one at 6 m,
            // whichever order they come in.
            Assert.Equal(new[] { 4.0, 6.0 }, kenarlar.Select(c => Math.Round(c.Noktalar[0][1] - 4400000)).OrderBy(y => y));

            string dxf = Path.Combine(_klasor, "halihazir.dxf");
            // Layer colours are taken from TabakaRengi. Reading the file back into a fresh
            // dictionary shows that the DXF carries them.
            LasHalihazir.DxfKaydet(kenarlar, dxf, LasHalihazir.TabakaRengi);
            var renkler = new Dictionary<string, Color>();
            var okunan = LasHalihazir.DxfOku(dxf, renkler);
            Assert.Equal(2, okunan.Count);
            Assert.Equal("YOL_KENARI", okunan[0].Tabaka);
            Assert.Equal(kenarlar[0].Noktalar.Count, okunan[0].Noktalar.Count);
            Assert.Equal(kenarlar[0].Noktalar[1][0], okunan[0].Noktalar[1][0], 6);
            Assert.Equal(Color.Yellow.ToArgb(), renkler["YOL_KENARI"].ToArgb());
        }
            // Doğuya giden 40 m'lik güzergahın km 20'sinde zemin enkesiti: zemin kuzeye %10 yükselir (kot = 100 + 0,1·kuzey),
        // 0,5 m aralıklı, eksenden ±0,25 m kaydırılmış noktalar; zeminden 2 m yukarıda bitki (5) ve 1 m aşağıda
        // gizli sınıfta gürültü (7). Kesitte ±4,75 m arası 20 nokta, sağ (güney) +: kot = 100 - 0,1·mesafe; KSE'ye yazılıp okunur.
        [Fact]
        public void GuzergahKmsindeBuluttanZeminEnkesitiAlinir()
        {
            var noktalar = new List<double[]>();
            for (int i = 0; i <= 80; i++)
                for (int j = 0; j < 40; j++)
                {
                    double x = 500000 + i * 0.5, kuzey = -9.75 + j * 0.5;
                    // The ground rises 0.1 m per metre north. Every third row gets a vegetation
                    // point 2 m higher and every fourth row a noise point 1 m lower.
                    noktalar.Add(new[] { x, 4400000 + kuzey, 100 + 0.1 * kuzey, 2, 0, 0, 0, 0 });
                    if (j % 3 == 0) noktalar.Add(new[] { x, 4400000 + kuzey, 102 + 0.1 * kuzey, 5, 0, 0, 0, 0 });
                    if (j % 4 == 0) noktalar.Add(new[] { x, 4400000 + kuzey, 99 + 0.1 * kuzey, 7, 0, 0, 0, 0 });
                }
            var b = LasBulutu.Oku(LasYaz(2, 3, noktalar), 1000000, null);
            // The route is straight, starting at (500000, 4400000) and 40 m long. Km 20 therefore
            // falls at x = 500020, on the grid column i = 40.
            var g = KesitTestleri.DogruGuzergah("", 500000, 4400000, 40);
            var gorunur = new bool[256];
            // Only classes 2 and 5 are visible, so the class-7 noise below the ground cannot
            // affect the section.
            gorunur[2] = gorunur[5] = true;
            var ayar = new LasEnkesitAyarlari { BaslangicKm = 20, BitisKm = 20, Genislik = 5, NoktaAraligi = 0.5, Tip = LasKesitTipi.Zemin };

            KseDosyasi kse = LasEnkesit.Olustur(b, g, ayar, gorunur, null, out int bos);
            string yol = Path.Combine(_klasor, "enkesit.kse");
            // Round-tripping through text shows that Yaz and Oku agree on km, offsets, heights and
            // codes.
            File.WriteAllText(yol, kse.Yaz(), Encoding.Default);
            var okunan = KseDosyasi.Oku(yol);

            Assert.Equal(0, bos);
            KseKesit kesit = Assert.Single(okunan.Kesitler);
            Assert.Equal(20, kesit.Km);
            // With width 5 and spacing 0.5 the offsets run from -4.75 to 4.75, which is 20 values.
            Assert.Equal(Enumerable.Range(0, 20).Select(k => -4.75 + k * 0.5), kesit.Noktalar.Select(n => n.Mesafe));
            // With positive offsets to the south, offset +4.75 lies at northing -4.75, so height =
            // 100 - 0.475.
            Assert.All(kesit.Noktalar, n => Assert.Equal(100 - 0.1 * n.Mesafe, n.Kot, 3));
            Assert.All(kesit.Noktalar, n => Assert.Equal("Zemin", n.Kod));
        }

        // 10 × 10 m'lik karenin köşelerinde kot 100, ortasında 101, (2,5; 5)'te 100,55 (zemin); ortada tikli gürültü (7,
        // modele girmez) ve tiksiz bitki. Tolerans 0,1: köşeler sınırdan girer; ortası düzlemden 1 m saptığı için eklenir,
        // sonra (2,5; 5)'in modeldeki kotu 100,5 olur (sapma 0,05): 5 nokta, 4 üçgen. LandXML'de 5 nokta, 4 yüz.
        [Fact]
        public void UcgenModelToleransaGoreKurulupLandXmleYazilir()
        {
            var noktalar = new List<double[]>
            {
                new double[] { 500000, 4400000, 100, 2, 0, 0, 0, 0 }, new double[] { 500010, 4400000, 100, 2, 0, 0, 0, 0 },
                new double[] { 500000, 4400010, 100, 2, 0, 0, 0, 0 }, new double[] { 500010, 4400010, 100, 2, 0, 0, 0, 0 },
                new double[] { 500005, 4400005, 101, 2, 0, 0, 0, 0 }, new double[] { 500002.5, 4400005, 100.55, 2, 0, 0, 0, 0 },
                new double[] { 500007, 4400003, 130, 7, 0, 0, 0, 0 }, new double[] { 500007.5, 4400007, 110, 5, 0, 0, 0, 0 },
            };
            var b = LasBulutu.Oku(LasYaz(2, 3, noktalar), 1000000, null);
            // Vegetation is left out of the selection. The tagged noise point stays selected, yet
            // the expected source count of 6 shows that it is still kept out of the model.
            bool[] secili = b.Sinif.Select(s => s != 5).ToArray();

            var s = LasModelYuzeyi.Olustur(b, secili, null, new List<LasHalihazirCizgisi>(),
                new LasModelAyarlari { Hucre = 1, Tolerans = 0.1, KenarAciklik = 20 }, null);
            string yol = Path.Combine(_klasor, "model.xml");
            LasModelYuzeyi.LandXmlKaydet(s, yol, "model");

            Assert.Equal(6, s.KaynakNokta);
            Assert.Equal(6, s.AdayNokta);
            Assert.Equal(5, s.X.Length);
            Assert.Equal(4, s.Ucgenler.Length / 3);
            // With the centre point in, (2.5; 5) lies on a face interpolating 100 and 101 halfway,
            // which gives 100.5. Its deviation is 0.05, which is below the 0.1 tolerance, so it is
            // not added.
            Assert.Equal(0.05, s.EnBuyukSapma, 3);
            var xml = System.Xml.Linq.XDocument.Load(yol);
            // The P elements are matched by local name, so any XML namespace on the elements does
            // not affect the count.
            var p = xml.Descendants().Where(e => e.Name.LocalName == "P").Select(e => e.Value).ToList();
            Assert.Equal(5, p.Count);
            // The point text has northing first, then easting, then height.
            Assert.Contains("4400005 500005 101", p);
            Assert.Equal(4, xml.Descendants().Count(e => e.Name.LocalName == "F"));
        }

        // 10 × 10 m'lik karenin köşeleri (100) ile (5; 4)'te 99, (5; 6)'da 101; kırık çizgi (1; 5; 100,2)-(9; 5; 100,2). Delaunay
        // kısa (5;4)-(5;6) kenarını seçerdi; kırık çizgi kenar olur, köşeleri kotuyla girer: 8 nokta, 2·8 - 4 - 2 = 10 üçgen.
        // Bulutun dışındaki ikinci kırık çizgi alınmaz ve notta söylenir.
        [Fact]
        public void KirikCizgiModeleKenarOlarakGirer()
        {
            var noktalar = new List<double[]>
            {
                new double[] { 500000, 4400000, 100, 2, 0, 0, 0, 0 }, new double[] { 500010, 4400000, 100, 2, 0, 0, 0, 0 },
                new double[] { 500000, 4400010, 100, 2, 0, 0, 0, 0 }, new double[] { 500010, 4400010, 100, 2, 0, 0, 0, 0 },
                new double[] { 500005, 4400004, 99, 2, 0, 0, 0, 0 }, new double[] { 500005, 4400006, 101, 2, 0, 0, 0, 0 },
            };
            var b = LasBulutu.Oku(LasYaz(2, 3, noktalar), 1000000, null);
            var kirik = new LasHalihazirCizgisi { Tabaka = "YOL_KENARI" };
            kirik.Noktalar.Add(new[] { 500001, 4400005, 100.2 });
            kirik.Noktalar.Add(new[] { 500009, 4400005, 100.2 });
            var disarida = new LasHalihazirCizgisi { Tabaka = "BINA" };
            disarida.Noktalar.Add(new double[] { 500050, 4400050, 100 });
            disarida.Noktalar.Add(new double[] { 500060, 4400060, 100 });

            // Every one of the six cloud points is selected, and the two breaklines are passed as
            // constraints.
            var s = LasModelYuzeyi.Olustur(b, new bool[6].Select(_ => true).ToArray(), null, new List<LasHalihazirCizgisi> { kirik, disarida },
                new LasModelAyarlari { Hucre = 1, Tolerans = 0.1, KenarAciklik = 20 }, null);

            // The count is 4 corners + 2 interior points + the 2 vertices of the inside breakline.
            // The outside breakline adds none.
            Assert.Equal(8, s.X.Length);
            Assert.Equal(10, s.Ucgenler.Length / 3);
            // Vertices are found by exact coordinate equality. This relies on cloud and breakline
            // coordinates reaching the model unchanged.
            int Nokta(double x, double y) => Enumerable.Range(0, s.X.Length).Single(i => s.X[i] == 500000 + x && s.Y[i] == 4400000 + y);
            // An edge exists when some triangle contains both vertex indices.
            bool Kenar(int a, int c) => Enumerable.Range(0, s.Ucgenler.Length / 3)
                .Any(t => s.Ucgenler.Skip(3 * t).Take(3).Contains(a) && s.Ucgenler.Skip(3 * t).Take(3).Contains(c));
            // A constrained edge from (1; 5) to (9; 5) crosses the Delaunay-preferred edge from
            // (5; 4) to (5; 6). At most one of the two can be in the model.
            Assert.True(Kenar(Nokta(1, 5), Nokta(9, 5)));
            Assert.False(Kenar(Nokta(5, 4), Nokta(5, 6)));
            Assert.Equal(100.2, s.Z[Nokta(9, 5)], 6);
            Assert.Same(kirik, Assert.Single(s.KirikCizgiler));
            Assert.Contains("1 kırık çizgi model sınırının dışında kaldığı için alınmadı.", s.Notlar);
        }

        // Aralarında 6 m boşluk olan 9 × 3 m'lik iki düz şerit (hücre ortalarında 1 m aralıklı noktalar): kenar açıklığı 4 m
        // iken boşluk modelde kalır (alan 2 × 27 = 54 m²), 8 m iken üçgenlenir (9 × 13 = 117 m²).
        [Fact]
        public void KenarAcikligindanDarBosluklarUcgenlenir()
        {
            var noktalar = new List<double[]>();
            // The points sit at cell centres 1 m apart: ten columns and rows 0–3 and 10–13. This
            // leaves empty rows between the two strips.
            for (int i = 0; i < 10; i++)
                foreach (int j in new[] { 0, 1, 2, 3, 10, 11, 12, 13 })
                    noktalar.Add(new double[] { 500000.5 + i, 4400000.5 + j, 100, 2, 0, 0, 0, 0 });
            var b = LasBulutu.Oku(LasYaz(2, 3, noktalar), 1000000, null);
            double Alan(double aciklik)
            {
                // A null breakline list is passed here, unlike the empty lists used in the other
                // surface tests.
                var s = LasModelYuzeyi.Olustur(b, new bool[b.Sayi].Select(_ => true).ToArray(), null, null,
                    new LasModelAyarlari { Hucre = 1, Tolerans = 0.1, KenarAciklik = aciklik }, null);
                double alan = 0;
                for (int k = 0; k < s.Ucgenler.Length; k += 3)
                {
                    int p = s.Ucgenler[k], q = s.Ucgenler[k + 1], r = s.Ucgenler[k + 2];
                    // Each triangle's area is half the absolute cross product of its two edge
                    // vectors from p.
                    alan += Math.Abs((s.X[q] - s.X[p]) * (s.Y[r] - s.Y[p]) - (s.Y[q] - s.Y[p]) * (s.X[r] - s.X[p])) / 2;
                }
                return alan;
            }
            // Each strip spans 9 × 3 m from its outer points, so 54 means no triangle bridges the
            // gap. 117 covers the full 9 × 13 m extent.
            Assert.Equal(54, Alan(4), 6);
            Assert.Equal(117, Alan(8), 6);
        }
            // Görüntüleyici, Dosya > Aç'ın yüklediği gibi, 10 × 10 m'lik 21 × 21 noktalı kırmızı (RGB) düz zemini açar: bilgi
        // kutusunda 441 nokta, sınıf listesinde "2 - Zemin (441)"; bulut sığdırılarak çizilir, her nokta bir piksel:
        // 441 kırmızı piksel, köşe siyah arka plan. Görünüm > Sınıfa Göre Renklendir ile 441 piksel zemin renginde (B07840).
        [Fact]
        public void GoruntuleyiciLasDosyasiniAcipGosterir()
        {
            var noktalar = new List<double[]>();
            for (int i = 0; i <= 20; i++)
                for (int j = 0; j <= 20; j++) noktalar.Add(new double[] { 500000 + i * 0.5, 4400000 + j * 0.5, 100, 2, 0, 65535, 0, 0 });
            string yol = LasYaz(2, 3, noktalar);
            Arayuz.Calistir(() =>
            {
                using (var f = new LasGoruntuleyiciForm())
                {
                    f.Show();
                    f.DosyayiYukle(yol);
                    Application.DoEvents();
                    // The info box is found as the only multiline, read-only TextBox on the form.
                    Assert.Contains("Toplam nokta: 441", Arayuz.Hepsi(f).OfType<TextBox>().Single(t => t.Multiline && t.ReadOnly).Text);
                    Assert.Contains("2 - Zemin  (441)", Arayuz.Hepsi(f).OfType<ListBox>().SelectMany(l => l.Items.Cast<object>()).Select(o => o.ToString()));
                    Control alan = Arayuz.Hepsi(f).Single(c => c.GetType().Name == "CizimAlani");
                    // The whole drawing surface is rendered to a bitmap and counted pixel by
                    // pixel. A count of 441 means no two points overlap and none are smoothed.
                    int Piksel(Color renk)
                    {
                        using (var resim = new Bitmap(alan.Width, alan.Height))
                        {
                            alan.DrawToBitmap(resim, new Rectangle(0, 0, alan.Width, alan.Height));
                            // Pixel (2, 2) must stay black, so the cloud is fitted inside the
                            // surface rather than filling it.
                            Assert.Equal(Color.Black.ToArgb(), resim.GetPixel(2, 2).ToArgb());
                            int sayi = 0;
                            for (int x = 0; x < resim.Width; x++)
                                for (int y = 0; y < resim.Height; y++)
                                    if (resim.GetPixel(x, y).ToArgb() == renk.ToArgb()) sayi++;
                            return sayi;
                        }
                    }
                    Assert.Equal(441, Piksel(Color.Red));
                    // The menu item is found by its text among the first-level drop-down items of
                    // the main menu and clicked as a user would.
                    f.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                        .Single(m => m.Text == "Sınıfa Göre Renklendir").PerformClick();
                    Assert.Equal(441, Piksel(Color.FromArgb(0xB0, 0x78, 0x40)));
                }
            });
        }
    }
}
