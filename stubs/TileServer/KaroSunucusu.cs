// Stand-in for the Esri World Imagery tile server: on 127.0.0.1:<port> answers GET /tile/{z}/{y}/{x} with a generated 256x256 PNG (a plain colour per zoom, a shade darker on every other tile like a chessboard, the z/y/x written on it).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;

namespace TileServer
{
    public static class KaroSunucusu
    {
        /// <summary>Kullanım: TileServer.exe [port] (varsayılan 8765); durdurulana kadar çalışır.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            Baslat(port);
            Console.WriteLine("Karo sunucusu: http://127.0.0.1:" + port + "/tile/{z}/{y}/{x}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Karonun düz rengi: zuma göre değişir; x + y tek olan karolarda bir ton koyu (dama).</summary>
        public static Color Renk(int z, int x, int y)
        {
            int koyu = (x + y) % 2 == 0 ? 0 : 40;
            return Color.FromArgb(80 + (z * 53) % 170 - koyu, 200 - (z * 29) % 150 - koyu, 90 + (z * 71) % 160 - koyu);
        }

        /// <summary>127.0.0.1:port üzerinde dinlemeye başlar; Stop() ile durur.</summary>
        public static HttpListener Baslat(int port)
        {
            var dinleyici = new HttpListener();
            dinleyici.Prefixes.Add("http://127.0.0.1:" + port + "/");
            dinleyici.Start();
            var is_ = new Thread(() =>
            {
                while (dinleyici.IsListening)
                {
                    HttpListenerContext baglam;
                    try { baglam = dinleyici.GetContext(); }
                    catch (Exception) { return; }   // durduruldu
                    Yanitla(baglam);   // tek tek: Mono'nun GDI+ yazı çizimi iş parçacıkları arasında güvenli değil
                }
            }) { IsBackground = true };
            is_.Start();
            return dinleyici;
        }

        private static void Yanitla(HttpListenerContext baglam)
        {
            using (HttpListenerResponse yanit = baglam.Response)
            {
                string[] parca = baglam.Request.Url.AbsolutePath.Trim('/').Split('/');
                if (baglam.Request.HttpMethod != "GET" || parca.Length != 4 || parca[0] != "tile"
                    || !int.TryParse(parca[1], out int z) || !int.TryParse(parca[2], out int y) || !int.TryParse(parca[3], out int x))
                {
                    yanit.StatusCode = 404;
                    return;
                }
                byte[] png = KaroUret(z, y, x);
                yanit.ContentType = "image/png";
                yanit.ContentLength64 = png.Length;
                yanit.OutputStream.Write(png, 0, png.Length);
            }
        }

        /// <summary>256x256 PNG: karonun rengiyle dolu, sol üstte "z/y/x" yazılı.</summary>
        public static byte[] KaroUret(int z, int y, int x)
        {
            using (var resim = new Bitmap(256, 256))
            using (Graphics g = Graphics.FromImage(resim))
            using (var yazi = new Font(FontFamily.GenericSansSerif, 11f, GraphicsUnit.Pixel))
            using (var akis = new MemoryStream())
            {
                g.Clear(Renk(z, x, y));
                g.DrawString(z + "/" + y + "/" + x, yazi, Brushes.White, 4, 4);
                resim.Save(akis, ImageFormat.Png);
                return akis.ToArray();
            }
        }
    }
}
