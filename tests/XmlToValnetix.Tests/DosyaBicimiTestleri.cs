using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class DosyaBicimiTestleri
    {
        // Leica GSI nivelman kaydı: kotlu satır istasyonu kapatır; okuma ve mesafeler geri (1/5) ve ileri (2/6) ayrılır.
        [Fact]
        public void GsiNivelmanKaydiNoktaKotlariVeListeOlarakOkunur()
        {
            var satirlar = new List<Array>
            {
                new[] { "110001+00000A01", "830000+100000000" },
                new[] { "110002+00000A01", "320000+000015000", "331000+000200000" },
                new[] { "110003+00000B02", "320000+000012000", "332000+000250000" },
                new[] { "110004+00000B02", "830000+100300000" },
            };

            var kotlar = GsiIcerigi.NoktaKotlari(satirlar);
            Assert.Equal(new[] { "A01", "B02" }, kotlar.Select(k => k.Key));
            Assert.Equal(100.0, kotlar[0].Value, 6);
            Assert.Equal(100.3, kotlar[1].Value, 6);

            string[] liste = GsiIcerigi.Excellistesi(satirlar).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("A01,20.000000,0,1.500000,0,100.000000", liste[1]);
            Assert.Equal("B02,0,25.000000,0,1.200000,100.300000", liste[2]);
        }

        // Konumlu (GeoTIFF) 3x2 RGB resim: boyut, konum ve piksel rengi okunur.
        [Fact]
        public void GeoTiffBoyutKonumVePikselIleOkunur()
        {
            string yol = Path.Combine(Path.GetTempPath(), "deneme_" + Guid.NewGuid().ToString("N") + ".tif");
            byte[] pikseller = { 0, 0, 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 200, 150, 100, 255, 255, 255 };
            File.WriteAllBytes(yol, TiffYaz(3, 2, pikseller, new[] { 10.0, 5.0, 0 }, new[] { 0, 0, 0, 500000.0, 4400000.0, 0 }));
            try
            {
                RasterKaynagi kaynak = RasterKaynagi.Ac(yol);
                Assert.Equal(3, kaynak.Genislik);
                Assert.Equal(2, kaynak.Yukseklik);
                Assert.True(kaynak.KonumVar);
                Assert.Equal(500000.0, kaynak.SolX);
                Assert.Equal(4400000.0, kaynak.UstY);
                Assert.Equal(10.0, kaynak.PikselX);
                Assert.Equal(5.0, kaynak.PikselY);
                RasterKaro karo = kaynak.KaroOku(0, 0, 0);
                Assert.Equal(Color.FromArgb(200, 150, 100).ToArgb(), karo.Argb[1 * 3 + 1]);
                kaynak.Dispose();
            }
            finally { File.Delete(yol); }
        }

        // Enkesit paftaları çok sayfalı PDF olur: sayfa sayısı, geçerli xref konumları, Türkçe harfler özel kodlarla.
        [Fact]
        public void PaftalarCokSayfaliPdfOlarakYazilir()
        {
            var paftalar = new List<Pafta>();
            for (int i = 1; i <= 2; i++)
            {
                var p = new Pafta { Genislik = 420, Yukseklik = 297, No = i, Toplam = 2 };
                p.Dikdortgen(10, 10, 410, 287, Color.Black, 0.5);
                p.Cizgi(Color.Red, 0.25, new PointD(20, 20), new PointD(200, 100));
                p.Yazi("Km 0+" + i + "00 şev", 30, 30, 3.5);
                paftalar.Add(p);
            }
            string yol = Path.GetTempFileName();
            try
            {
                PdfYazici.Yaz(yol, paftalar, "Enkesitler");
                byte[] veri = File.ReadAllBytes(yol);
                string metin = Encoding.GetEncoding(28591).GetString(veri);

                Assert.StartsWith("%PDF-1.4", metin);
                Assert.Contains("/Type /Pages /Count 2", metin);
                Assert.Equal(2, Regex.Matches(metin, @"/Type /Page /Parent").Count);
                Assert.Contains("\u0090ev", metin);   // ş → 0x90 (Differences: /scedilla)

                int xref = int.Parse(Regex.Match(metin, @"startxref\n(\d+)").Groups[1].Value);
                Assert.StartsWith("xref", metin.Substring(xref));
                var konumlar = Regex.Matches(metin.Substring(xref), @"(\d{10}) 00000 n").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
                Assert.Equal(9, konumlar.Count);
                for (int i = 0; i < konumlar.Count; i++)
                    Assert.StartsWith((i + 1) + " 0 obj", metin.Substring(konumlar[i]));
            }
            finally { File.Delete(yol); }
        }

        // Sıkıştırmasız, bantları bitişik 8 bit RGB; GeoTIFF piksel ölçeği ve bağlantı noktasıyla.
        private static byte[] TiffYaz(int genislik, int yukseklik, byte[] pikseller, double[] olcek, double[] baglanti)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            const int etiketSayisi = 11;
            int ekBasi = 8 + 2 + etiketSayisi * 12 + 4;
            int bitBasi = ekBasi, olcekBasi = bitBasi + 6, baglantiBasi = olcekBasi + 24, veriBasi = baglantiBasi + 48;
            w.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 }); w.Write(8);
            w.Write((ushort)etiketSayisi);
            void Etiket(ushort kod, ushort tip, int sayi, int deger) { w.Write(kod); w.Write(tip); w.Write(sayi); w.Write(deger); }
            Etiket(256, 3, 1, genislik);
            Etiket(257, 3, 1, yukseklik);
            Etiket(258, 3, 3, bitBasi);
            Etiket(259, 3, 1, 1);
            Etiket(262, 3, 1, 2);
            Etiket(273, 4, 1, veriBasi);
            Etiket(277, 3, 1, 3);
            Etiket(278, 3, 1, yukseklik);
            Etiket(279, 4, 1, pikseller.Length);
            Etiket(33550, 12, 3, olcekBasi);
            Etiket(33922, 12, 6, baglantiBasi);
            w.Write(0);
            w.Write((ushort)8); w.Write((ushort)8); w.Write((ushort)8);
            foreach (double d in olcek.Concat(baglanti)) w.Write(d);
            w.Write(pikseller);
            return ms.ToArray();
        }
    }
}
