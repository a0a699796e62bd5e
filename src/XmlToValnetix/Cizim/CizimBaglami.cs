using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Threading;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Çizim üretilirken erişilen thread başına çizim seçenekleri ve arkaplan bağlamı.
    /// </summary>
    public static class CizimBaglami
    {
        // Thread başına: hem panel çizimi hem resim çizimi kendi seçeneğini taşısın diye.
        [ThreadStatic]
        static GorunumSecenekleri _secenekler;
        [ThreadStatic]
        static bool _koyuArkaPlan;
        /// <summary> Aynı karede çizilmiş pikselleri damga ile işaretleyen ızgara. </summary>
        [ThreadStatic]
        static int[] _noktaIzgarasi;
        [ThreadStatic]
        static int _noktaGenislik, _noktaYukseklik;
        [ThreadStatic]
        static int _noktaDamgasi;
        [ThreadStatic]
        static Dictionary<int, SolidBrush> _noktaFircalari;

        public static GorunumSecenekleri Secenekler => _secenekler;
        public static bool KoyuArkaPlan => _koyuArkaPlan;

        /// <summary>
        /// Bu thread için görünüm seçeneklerini ve arkaplan koyuluğunu kurar.
        /// Dönen nesne Dispose edilince önceki seçenekler geri gelir.
        /// </summary>
        public static System.IDisposable Kur(GorunumSecenekleri secenekler, Color arkaPlan)
        {
            var geri = new Geri(_secenekler, _koyuArkaPlan);
            _secenekler = secenekler;
            _koyuArkaPlan = KoyuMu(arkaPlan);
            _noktaDamgasi++;   // yeni küme, yeni izgara
            return geri;
        }

        /// <summary>
        /// Tek piksellik nokta çizer. Ekran içindeki bir konum aynı karede daha önce çizildiyse
        /// bir şey yapmaz; fırçalar renge göre önbelleklenir.
        /// </summary>
        public static void KucukNoktaCiz(Graphics grafik, Color renk,
            double x, double y, int panelGenislik, int panelYukseklik)
        {
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
                return;
            if (System.Math.Abs(x) >= 10000000 || System.Math.Abs(y) >= 10000000)
                return;

            int px = (int)System.Math.Floor(x), py = (int)System.Math.Floor(y);
            if (px >= 0 && py >= 0 && px < panelGenislik && py < panelYukseklik &&
                (long)panelGenislik * panelYukseklik <= 64000000L)
            {
                if (_noktaIzgarasi == null || _noktaGenislik != panelGenislik || _noktaYukseklik != panelYukseklik)
                {
                    _noktaIzgarasi = new int[panelGenislik * panelYukseklik];
                    _noktaGenislik = panelGenislik; _noktaYukseklik = panelYukseklik; _noktaDamgasi++;
                }
                if (_noktaDamgasi == 0)
                    _noktaDamgasi = 1;
                int konum = py * panelGenislik + px;
                if (_noktaIzgarasi[konum] == _noktaDamgasi)
                    return;
                _noktaIzgarasi[konum] = _noktaDamgasi;
            }

            if (_noktaFircalari == null)
                _noktaFircalari = new Dictionary<int, SolidBrush>();

            int rgb = renk.ToArgb();
            if (!_noktaFircalari.TryGetValue(rgb, out var firca))
            {
                if (_noktaFircalari.Count >= 512)
                {
                    foreach (var eski in _noktaFircalari.Values)
                        eski.Dispose();
                    _noktaFircalari.Clear();
                }

                firca = new SolidBrush(renk);
                _noktaFircalari[rgb] = firca;
            }

            grafik.FillRectangle(firca, px, py, 1, 1);
        }

        [ThreadStatic]
        static YazdirmaBaglami _yazdirma;
        [ThreadStatic]
        static Dictionary<float, Font> _yaziFontlari;
        [ThreadStatic]
        static FontFamily _yaziAilesi;

        /// <summary> Bu thread'deki yazdırma bağlamı. </summary>
        public static YazdirmaBaglami Yazdirma => _yazdirma;

        public static System.IDisposable YazdirmaKur(YazdirmaBaglami baglam)
        {
            var geri = _yazdirma;
            _yazdirma = baglam;
            return new YazdirmaGeri(geri);
        }

        /// <summary>
        /// Piksel boyuna göre önbelleklenen yazı fontu.
        /// </summary>
        public static Font YaziFontu(float piksel)
        {
            if (_yaziFontlari == null)
            {
                _yaziFontlari = new Dictionary<float, Font>();
                _yaziAilesi = FontFamily.GenericSansSerif;
            }

            if (_yaziFontlari.TryGetValue(piksel, out var font))
                return font;
            if (_yaziFontlari.Count >= 256)
            {
                foreach (var eski in _yaziFontlari.Values)
                    eski.Dispose();
                _yaziFontlari.Clear();
            }

            font = new Font(_yaziAilesi, piksel, GraphicsUnit.Pixel);
            _yaziFontlari[piksel] = font;
            return font;
        }

        /// <summary> Bir rengin "koyu" sayılıp sayılmadığı (parlaklık temelli). </summary>
        public static bool KoyuMu(Color renk)
        {
            // 0..255 skalasında ortalama parlaklık: ~110'un altı "koyu".
            int parlaklik = (renk.R * 299 + renk.G * 587 + renk.B * 114) / 1000;
            return parlaklik < 110;
        }

        /// <summary> Koyu arkaplanda okunsun diye renk gerekirse beyaza yükseltilir. </summary>
        public static Color ZemineUydur(Color renk)
        {
            if (!_koyuArkaPlan)
                return renk;               // açık zemin: aynen
            if (!KoyuMu(renk))
                return renk;               // açık renk koyu zeminde zaten okunur
            // Düşük doygunluklu koyu renk okunmaz — beyaza çek. Renkli koyular kendi hâlinde kalır.
            return renk.GetSaturation() < 0.25f ? Color.White : renk;
        }

        /// <summary>
        /// Ekran noktasına, istenirse döndürülmüş ve ortalanmış etiket yazar.
        /// </summary>
        public static void EtiketYaz(Graphics grafik, CizimGorunum gorunum,
            string metin, PointF ekran, Color renk, float dx = 0f, float dy = 0f,
            float aciDerece = 0f, bool ortala = false, float punto = 0f)
        {
            if (string.IsNullOrEmpty(metin) || _secenekler == null || _secenekler.EtiketBoyu <= 0)
                return;

            Color color = ZemineUydur(renk);
            Font font = YaziFontu((punto > 0 ? punto : _secenekler.EtiketBoyu) * grafik.DpiY / 72f);

            using (SolidBrush firca = new SolidBrush(color))
            {
                GraphicsState state = grafik.Save();
                grafik.TranslateTransform(ekran.X, ekran.Y);
                if (System.Math.Abs(aciDerece) > 0.01f)
                    grafik.RotateTransform(-aciDerece);

                SizeF olcu = grafik.MeasureString(metin, font);
                float sx = dx * font.Size;
                if (ortala)
                    sx -= olcu.Width / 2f;
                float sy = dy * font.Size - olcu.Height / 2f;

                grafik.DrawString(metin, font, firca, sx, sy);
                grafik.Restore(state);
            }
        }

        /// <summary> İki ekran noktasından okunabilir açı (yukarı sola doğru, ters dönmeden). </summary>
        public static float OkunurAci(PointF a, PointF b)
        {
            float v = (float)(System.Math.Atan2(-(b.Y - a.Y), b.X - a.X) * 180 / System.Math.PI);
            if (v > 90) v -= 180;
            else if (v <= -90) v += 180;
            return v;
        }

        public static string KotMetni(double kot) => kot.ToString("0.00", CultureInfo.InvariantCulture);

        private sealed class YazdirmaGeri : System.IDisposable
        {
            private readonly YazdirmaBaglami _onceki;
            public YazdirmaGeri(YazdirmaBaglami onceki) { _onceki = onceki; }
            public void Dispose() { _yazdirma = _onceki; }
        }

        private sealed class Geri : System.IDisposable
        {
            private readonly GorunumSecenekleri _secenekler;
            private readonly bool _koyu;

            public Geri(GorunumSecenekleri secenekler, bool koyu)
            {
                _secenekler = secenekler;
                _koyu = koyu;
            }

            public void Dispose()
            {
                CizimBaglami._secenekler = _secenekler;
                CizimBaglami._koyuArkaPlan = _koyu;
            }
        }
    }
}
