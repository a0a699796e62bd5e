using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TileServer;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Uydu altlığı: karolar yerel karo sunucusu stand-in'inden (stubs/TileServer) gelir, önbellek klasörüne yazılır
    // ve çizimin projeksiyonuna bükülerek çizilir.
    public class UyduAltligiTestleri
    {
        [Fact]
        public void KarolarSunucudanGelirOnbellegeYazilirVeMerkezMeridyeneOturur()
        {
            int port;
            // Port 0 lets the system choose a free port, which is released again for the
            // HttpListener to take.
            var bos = new TcpListener(IPAddress.Loopback, 0);
            bos.Start();
            port = ((IPEndPoint)bos.LocalEndpoint).Port;
            bos.Stop();
            HttpListener sunucu = KaroSunucusu.Baslat(port);
            // Address and cache folder are static; they are restored in finally so other tests see
            // the originals.
            string eskiAdres = UyduAltligi.KaroAdresi, eskiKlasor = UyduAltligi.OnbellekKlasoru;
            // A fresh folder per run keeps tiles cached by earlier runs from passing the test.
            string klasor = Path.Combine(Path.GetTempPath(), "uydu-" + Guid.NewGuid().ToString("N"));
            UyduAltligi.KaroAdresi = "http://127.0.0.1:" + port + "/tile/{z}/{y}/{x}";
            UyduAltligi.OnbellekKlasoru = klasor;
            try
            {
                // ITRF96 TM45 dilimi: merkez meridyen 45°, sağa değeri 500000. 45° = (0,625·360 − 180)°, yani her
                // zumda bir karo sütunu sınırı; merkez meridyende sağa değeri tam 500000 olduğundan sınır ekranın
                // ortasından (x = 128) dikey geçer. Ölçek 1 piksel/m, enlem ≈ 39,7°: 256 m = 256 / (111320·cos 39,7°)
                // = 0,002989° boylam = 8,30e-6 tur → z = round(log2(1 / 8,30e-6)) = round(16,88) = 17.
                // Sınırın solu 81919., sağı 81920. sütun: her satırda iki yan zıt dama rengindedir.
                var altlik = new UyduAltligi(() => ProjeksiyonSistemi.Itrf96, () => ProjeksiyonBilgisi.Itrf96Dilimleri[6]) { Acik = true };
                var gorunum = new CizimGorunum { Olcek = 1, OfsetX = 500000, OfsetY = 4400000 };
                var geldi = new AutoResetEvent(false);
                altlik.KaroGeldi += () => geldi.Set();
                // The two colours the tile server uses for neighbouring columns of the
                // checkerboard.
                Color acik = KaroSunucusu.Renk(17, 0, 0), koyu = KaroSunucusu.Renk(17, 1, 0);
                using (var resim = new Bitmap(256, 256))
                {
                    int zitSatir = 0;
                    DateTime son = DateTime.Now.AddSeconds(20);
                    // Tiles arrive asynchronously, so the view is redrawn until 28 of 32 rows
                    // match or 20 s pass; KaroGeldi wakes the loop early.
                    while (DateTime.Now < son)
                    {
                        using (Graphics g = Graphics.FromImage(resim))
                        {
                            g.Clear(Color.Black);
                            altlik.Ciz(g, gorunum, 256, 256);
                        }
                        zitSatir = Enumerable.Range(0, 32).Count(i =>
                        {
                            // Samples every 8 px at x = 64 and 192, a quarter width on each side
                            // of the boundary at x = 128.
                            Color sol = resim.GetPixel(64, i * 8), sag = resim.GetPixel(192, i * 8);
                            return (Ayni(sol, acik) && Ayni(sag, koyu)) || (Ayni(sol, koyu) && Ayni(sag, acik));
                        });
                        if (zitSatir >= 28) break;
                        geldi.WaitOne(2000);
                    }
                    Assert.True(zitSatir >= 28, zitSatir + " satır");   // karo köşesindeki "z/y/x" yazısı birkaç satırı kapatabilir
                }
                // Cache layout is host_port, then zoom, then the tile column and row beneath it.
                string[] karolar = Directory.GetFiles(Path.Combine(klasor, "127.0.0.1_" + port, "17"), "*.karo", SearchOption.AllDirectories);
                Assert.Contains(karolar, k => k.Contains(Path.Combine("17", "81920")));
            }
            finally
            {
                sunucu.Stop();
                UyduAltligi.KaroAdresi = eskiAdres;
                UyduAltligi.OnbellekKlasoru = eskiKlasor;
                if (Directory.Exists(klasor)) Directory.Delete(klasor, true);
            }
        }

        /// <summary>
        /// Allows 2 per channel, since warping into the projection resamples the tile pixels.
        /// </summary>
        private static bool Ayni(Color a, Color b) =>
            Math.Abs(a.R - b.R) <= 2 && Math.Abs(a.G - b.G) <= 2 && Math.Abs(a.B - b.B) <= 2;
    }
}
