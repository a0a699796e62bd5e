/*
 * Prints a 200 × 100 m window at 1:1000 through CizimYazdirici onto a bitmap, without a printer.
 * It checks the pixel size handed to the draw callback at the 300 dpi setting and where the black
 * window lands on the page.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class YazdirmaTestleri
    {
        // Pencere (0; 0)-(200; 100) m, 1:1000, ortalı: kağıtta 200 × 100 mm. A4 yatay (297 × 210 mm) sayfanın tamamı
        // basılabilir: sol 48.5 mm, üst 55 mm. Çizim pencereyi siyaha boyar; sayfa 1/100 inçlik (100 dpi) bir resme basılır:
        // siyah alan x = 48.5 / 0.254 = 190.9 ... 248.5 / 0.254 = 978.3, y = 55 / 0.254 = 216.5 ... 610.2 piksel.
        [Fact]
        public void YazdirmaBelgesiPencereyiOlcekteVeOrtadaBasar()
        {
            var ayar = new YazdirmaAyari
            {
                Alan = YazdirmaAlani.Pencere, Sigdir = false, Ortala = true, OlcekPaydasi = 1000, Dpi = 300,
                PencereVar = true, PencereSol = 0, PencereAlt = 0, PencereSag = 200, PencereUst = 100
            };
            int cizimGenisligi = 0, cizimYuksekligi = 0;
            // The callback records the size it is given and fills the world rectangle (0; 0)-(200;
            // 100) through DunyadanEkrana. The black area therefore marks exactly where the window
            // is placed on paper.
            var yazdirici = new CizimYazdirici(ayar, (g, gorunum, w, h) =>
            {
                cizimGenisligi = w; cizimYuksekligi = h;
                PointF solUst = gorunum.DunyadanEkrana(0, 100, w, h), sagAlt = gorunum.DunyadanEkrana(200, 0, w, h);
                g.FillRectangle(Brushes.Black, solUst.X, solUst.Y, sagAlt.X - solUst.X, sagAlt.Y - solUst.Y);
            }, null, ayar.PencereSol, ayar.PencereAlt, ayar.PencereSag, ayar.PencereUst) { Onizleme = true };

            using (PrintDocument belge = yazdirici.BelgeOlustur("Deneme"))
            using (var resim = new Bitmap(1169, 827))
            {
                Assert.Equal("Deneme", belge.DocumentName);
                resim.SetResolution(100, 100);
                using (Graphics g = Graphics.FromImage(resim))
                {
                    g.Clear(Color.White);
                    // PaperSize is in hundredths of an inch: 827 × 1169 is about 210 × 297 mm.
                    // Landscape swaps it to match the 1169 × 827 bounds and bitmap.
                    var sayfa = new PageSettings { Landscape = true, PaperSize = new PaperSize("A4", 827, 1169) };
                    var sinirlar = new Rectangle(0, 0, 1169, 827);
                    // OnPrintPage is protected, so it is invoked by reflection to raise PrintPage
                    // with these hand-built event arguments.
                    typeof(PrintDocument).GetMethod("OnPrintPage", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(belge, new object[] { new PrintPageEventArgs(g, sinirlar, sinirlar, sayfa) });
                }
                Assert.Equal(2362, cizimGenisligi);   // 200 mm × 300 / 25.4
                // 100 mm × 300 / 25.4 = 1181.1, truncated to 1181.
                Assert.Equal(1181, cizimYuksekligi);
                // (193, 219) and (976, 608) lie a few pixels inside the expected edges 190.9,
                // 216.5, 978.3 and 610.2. The four points below lie a few pixels outside them,
                // which leaves room for rounding at the borders.
                Assert.Equal(Color.Black.ToArgb(), resim.GetPixel(193, 219).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), resim.GetPixel(976, 608).ToArgb());
                foreach (Point disarida in new[] { new Point(188, 400), new Point(981, 400), new Point(500, 214), new Point(500, 613) })
                    Assert.Equal(Color.White.ToArgb(), resim.GetPixel(disarida.X, disarida.Y).ToArgb());
            }
        }
    }
}
