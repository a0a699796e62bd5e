using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class YuzeyTestleri
    {
        // 3×3 ızgara (0, 10, 20 m), kot z = 100 + 0.1·Y + 0.2·X (Y doğu, X kuzey). Nokta dosyasından Delaunay:
        // 9 nokta, zarfta 8 nokta → 2·9 − 2 − 8 = 8 üçgen. (13, 7)'de kot 100 + 1.3 + 1.4 = 102.7.
        // 102.5 eğrisi 0.1·Y + 0.2·X = 2.5 doğrusu: (Y 0, X 12.5)'ten (Y 20, X 2.5)'e.
        [Fact]
        public void NoktalardanKurulanYuzeyKotUcgenVeEgriVerir()
        {
            string dosya = Path.GetTempFileName();
            try
            {
                var satirlar = new List<string>();
                int no = 1;
                foreach (int x in new[] { 0, 10, 20 })
                    foreach (int y in new[] { 0, 10, 20 })
                        satirlar.Add(no++ + " " + y + " " + x + " " + (100 + 0.1 * y + 0.2 * x).ToString(System.Globalization.CultureInfo.InvariantCulture));
                File.WriteAllLines(dosya, satirlar);
                YuzeyNesnesi yuzey = YuzeyNoktalari.NesneyeCevir(YuzeyNoktalari.NoktaDosyasindanOlustur(dosya));
                // Majors every 0.5 m make 102.5 a contour; triangles, minors and boundary are
                // hidden.
                yuzey.Stil = new YuzeyStili { MajorAralik = 0.5, MinorGoster = false, UcgenGoster = false, SinirGoster = false };

                Assert.Equal(9, yuzey.NoktaSayisi);
                Assert.Equal(8, yuzey.UcgenSayisi);
                Assert.Equal(102.7, yuzey.UcgenKotu(13, 7), 9);
                // Y = 25 lies beyond the 0–20 grid, so there is no triangle and the result is NaN.
                Assert.True(double.IsNaN(yuzey.UcgenKotu(25, 7)));

                var egri = yuzey.Patlat(false).OfType<CokluDogruNesnesi>().Single(c => Math.Abs(c.Koseler[0].Z - 102.5) < 1e-9);
                // In the drawing X is east and Y north, so the file's 0.1·Y + 0.2·X becomes 0.1·X
                // + 0.2·Y.
                foreach (var k in egri.Koseler) Assert.Equal(2.5, 0.1 * k.X + 0.2 * k.Y, 9);
                var uclar = new[] { egri.Koseler.First(), egri.Koseler.Last() }.OrderBy(k => k.X).ToList();
                Assert.Equal(0, uclar[0].X, 9); Assert.Equal(12.5, uclar[0].Y, 9);
                Assert.Equal(20, uclar[1].X, 9); Assert.Equal(2.5, uclar[1].Y, 9);
            }
            finally { File.Delete(dosya); }
        }

        // Eşkenar dörtgen A(0,0,0) B(10,−3,10) C(20,0,0) D(10,3,10): Delaunay kısa köşegen B-D'yi seçer,
        // A-C kırıklı hattı onu A-C yapar. Dış sınır y ≥ −0.5 yarısını bırakır: tek üçgen A-C-D,
        // düzlemi z = 10·y/3 → (10, 1)'de 3.333; (10, −1) yüzey dışında.
        [Fact]
        public void TanimdanKurulanYuzeyKirikHattaVeSiniraUyar()
        {
            var tanim = new YuzeyTanimi();
            tanim.Ogeler.Add(new YuzeyTanimOgesi
            {
                Tur = YuzeyVeriTuru.NoktaDosyasi, Nolar = new List<string> { "A", "B", "C", "D" },
                X = new double[] { 0, 10, 20, 10 }, Y = new double[] { 0, -3, 0, 3 }, Z = new double[] { 0, 10, 0, 10 }
            });
            // The breakline runs along A-C and must replace the shorter B-D diagonal.
            tanim.Ogeler.Add(new YuzeyTanimOgesi
            {
                Tur = YuzeyVeriTuru.KirikHat, KirikHatTuru = KirikHatTuru.Standart,
                Hatlar = new List<YuzeyHatti> { new YuzeyHatti { X = new double[] { 0, 20 }, Y = new double[] { 0, 0 }, Z = new double[] { 0, 0 } } }
            });
            // The boundary starts at y = -0.5, which cuts off triangle A-B-C below the axis and
            // keeps A-C-D.
            tanim.Ogeler.Add(new YuzeyTanimOgesi
            {
                Tur = YuzeyVeriTuru.Sinir, SinirTuru = SinirTuru.Dis,
                Hatlar = new List<YuzeyHatti> { new YuzeyHatti { X = new double[] { -1, 21, 21, -1 }, Y = new double[] { -0.5, -0.5, 4, 4 }, Z = new double[4], Kapali = true } }
            });

            YuzeyTanimSonucu sonuc = YuzeyTanimHesap.Olustur(tanim, "Tanımlı", new CizimNesnesi[0]);

            // The breakline is expected to be applied with no constraint error.
            Assert.Equal(0, sonuc.KisitHatasi);
            Assert.Equal(1, sonuc.Veri.UcgenSayisi);
            Assert.Equal(10.0 / 3, sonuc.Veri.UcgenKotu(10, 1), 9);
            Assert.True(double.IsNaN(sonuc.Veri.UcgenKotu(10, -1)));
        }

        // Taban z = 0, karşılaştırma z = x − 5; ikisi de 10×10 kare. x > 5'te dolgu ∫(x−5) = 12.5·10 = 125 m³,
        // x < 5'te aynı kadar kazı; çakışan alan 100 m², kazı ve dolgu alanları 50'şer m².
        [Fact]
        public void IkiYuzeyArasindakiHacimElleHesaplananaEsittir()
        {
            // Both squares share one extent, so the overlap is the full 100 m².
            YuzeyNesnesi Kare(string ad, Func<double, double, double> kot) => KesitTestleri.Dikdortgen(ad, 0, 0, 10, 10, kot);

            HacimSonucu s = YuzeyHacimHesap.Hesapla(Kare("Taban", (x, y) => 0), Kare("Proje", (x, y) => x - 5));

            Assert.Null(s.Hata);
            Assert.Equal(125, s.Dolgu, 6);
            Assert.Equal(125, s.Kazi, 6);
            Assert.Equal(100, s.Alan2B, 6);
            Assert.Equal(50, s.DolguAlani, 6);
            Assert.Equal(50, s.KaziAlani, 6);
        }

        // 10×20 dikdörtgen + merkez noktası (4 üçgen); merkez silinince boşluk 2 üçgenle dolar. LandXML'e yalnız canlı
        // 4 nokta ve 2 üçgen yazılır; okununca X kuzey (çizim Y), Y doğu (çizim X) olur. Köşeler z = 10 + 0.1·dx + 0.1·dy
        // düzleminde: hangi köşegen seçilse de merkezde 10 + 0.5 + 1 = 11.5.
        [Fact]
        public void YuzeyLandXmlOlarakYazilipGeriOkunur()
        {
            // Triangles are index triples; all four share the centre point at index 4, whose kot
            // 50 is off the corner plane.
            var yuzey = new YuzeyNesnesi("Arazi", new List<string> { "1", "2", "3", "4", "5" },
                new List<double> { 500000, 500010, 500010, 500000, 500005 },
                new List<double> { 4400000, 4400000, 4400020, 4400020, 4400010 },
                new List<double> { 10, 11, 13, 12, 50 },
                new List<int> { 0, 1, 4, 1, 2, 4, 2, 3, 4, 3, 0, 4 });
            // Deleting the centre leaves a hole that is refilled with 2 triangles; the deleted
            // point is not written.
            yuzey.NoktaSil(4);
            string dosya = Path.GetTempFileName();
            try
            {
                YuzeyKayitOzeti ozet = YuzeyLandXml.Kaydet(dosya, new List<YuzeyNesnesi> { yuzey });
                Yuzey okunan = YuzeyNoktalari.Oku(dosya).Single();

                Assert.Equal(4, ozet.Nokta);
                Assert.Equal("Arazi", okunan.Ad);
                Assert.Equal(new[] { "1", "2", "3", "4" }, okunan.Noktalar.Select(n => n.No));
                Assert.Equal(500010, okunan.Noktalar[2].Y, 3);
                Assert.Equal(4400020, okunan.Noktalar[2].X, 3);
                Assert.Equal(13, okunan.Noktalar[2].Z, 3);
                Assert.Equal(2, okunan.Ucgenler.Count / 3);
                // North 4400025 is past the edge at 4400020, so the point is outside the surface.
                Assert.True(double.IsNaN(YuzeyNoktalari.NesneyeCevir(okunan).UcgenKotu(500005, 4400025)));
                // The corners lie on one plane, so either diagonal gives 11.5 at the centre.
                Assert.Equal(11.5, YuzeyNoktalari.NesneyeCevir(okunan).UcgenKotu(500005, 4400010), 6);
            }
            finally { File.Delete(dosya); }
        }
    }
}
