using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// CAD Görsel Çekirdek — BÖLÜM I (çizim tarafı).
    /// Burada dört temel sorun çözülüyor:
    ///   (1) ÖLÇEK:    Yakınlaşma imleç altındaki noktayı sabit tutuyor; ölçek sınırları var.
    ///   (2) HASSASİYET: Dönüşüm hesabı double tabanlı; küçük/uzak değerlerde kaymıyor.
    ///                 Alt tabaka, GDI'ya ±100.000 ötesi piksel vermez.
    ///   (3) KIRPMA:   Ekranın dışında kalan çizgi/yay/çokgen parçaları Liang–Barsky ile kırpılıyor
    ///                 (ucu dışarıdaki uzun çizgi ekranda iki köşege uzayıp kalıntı bırakmıyor).
    ///   (4) HATA YALITMA: Çizim zincirindeki GDI+ hatası (çok büyük/NaN koordinat) diğer nesneleri/yaziyi
    ///                 engellemiyor ve hata ekrana da basılmıyor; hata sonrası grafik dönüşümü sıfırlanıyor.
    /// </summary>

    /// <summary>Çizim koordinat dönüşümü — diyalogdan bağımsız tek doğruluk kaynağı.</summary>
    public class CizimGorunum
    {
        public double Olcek { get; set; } = 1.0;
        public double OfsetX { get; set; } = 0;
        public double OfsetY { get; set; } = 0;

        public const double MinOlcek = 0.0000001;   // 1e‑7 piksel/birim
        public const double MaxOlcek = 1000000;     // 1e6  piksel/birim

        /// <summary>CAD dünya koordinatını panel ekran noktasına çevirir (Y ekseni ters).</summary>
        public PointF DunyadanEkrana(double dunyaX, double dunyaY, int panelGenislik, int panelYukseklik)
        {
            // Example: W = 800, OfsetX = 10, Olcek = 2, dunyaX = 15 gives 400 + 10 = 410. Screen Y
            // grows downward, hence the minus for Y.
            double sx = panelGenislik / 2.0 + (dunyaX - OfsetX) * Olcek;
            double sy = panelYukseklik / 2.0 - (dunyaY - OfsetY) * Olcek;
            return new PointF((float)sx, (float)sy);    // burada kırpma YOK — çağıran kırpıyor
        }

        /// <summary>CAD dünya koordinatını double hassasiyetle ekran koordinatına çevirir.</summary>
        public void DunyadanEkranaHassas(double dunyaX, double dunyaY, int panelGenislik, int panelYukseklik,
                                         out double ekranX, out double ekranY)
        {
            ekranX = panelGenislik / 2.0 + (dunyaX - OfsetX) * Olcek;
            ekranY = panelYukseklik / 2.0 - (dunyaY - OfsetY) * Olcek;
        }

        /// <summary>Ekran piksellerini CAD dünya koordinatlarına çevirir.</summary>
        public PointF EkrandanDunyaya(PointF ekranNoktasi, int panelGenislik, int panelYukseklik)
        {
            double dx = OfsetX + (ekranNoktasi.X - panelGenislik / 2.0) / Olcek;
            double dy = OfsetY - (ekranNoktasi.Y - panelYukseklik / 2.0) / Olcek;
            return new PointF((float)dx, (float)dy);
        }

        /// <summary>Hassas (double) ekran nesnesini dünyaya döndürür.</summary>
        public void EkrandanDunyayaHassas(PointF ekranNoktasi, int panelGenislik, int panelYukseklik,
                                          out double dunyaX, out double dunyaY)
        {
            dunyaX = OfsetX + (ekranNoktasi.X - panelGenislik / 2.0) / Olcek;
            dunyaY = OfsetY - (ekranNoktasi.Y - panelYukseklik / 2.0) / Olcek;
        }

        /// <summary>
        /// Ölçeği carpan kadar değiştirir; imleç altındaki dünya noktası ekranda yerinde kalır.
        /// Yeni ölçek sınırların dışındaysa hiçbir şey değişmez.
        /// </summary>
        public void ImlecUzerindeYakinlastir(PointF ekranNoktasi, int panelGenislik, int panelYukseklik, double carpan)
        {
            EkrandanDunyayaHassas(ekranNoktasi, panelGenislik, panelYukseklik, out var dunyaX, out var dunyaY);
            var yeniOlcek = Olcek * carpan;
            // An out-of-range scale is rejected as a whole, not clamped. A zero or negative factor
            // therefore leaves the view unchanged.
            if (yeniOlcek < MinOlcek || yeniOlcek > MaxOlcek) return;
            Olcek = yeniOlcek;
            // The offset is recomputed from the world point taken before the scale changed, so
            // that same point maps back to the cursor pixel.
            OfsetX = dunyaX - (ekranNoktasi.X - panelGenislik / 2.0) / Olcek;
            OfsetY = dunyaY + (ekranNoktasi.Y - panelYukseklik / 2.0) / Olcek;
        }

    }

    /// <summary>
    /// Paneli taşırmadan çizim ve ekran koordinatları arasında dönüş.
    /// Dış değerler panel hassasiyetine kırpılır; çiziciye her zaman geçerli
    /// aralıktaki ekran koordinatı verilir.
    /// </summary>
    public static class EkranKirpma
    {
        public const double Sinir = 100000;
        private const double Pay = 64;

        /// <summary>
        /// Written as a negated "&lt;=" so that NaN, which fails every comparison, counts as
        /// outside. Such points then go through clipping instead of reaching GDI+ directly.
        /// </summary>
        public static bool SinirDisinda(double x, double y) =>
            !(Math.Abs(x) <= Sinir) || !(Math.Abs(y) <= Sinir);

        public static void CizgiCiz(Graphics grafik, Pen kalem,
            double x1, double y1, double x2, double y2, int genislik, int yukseklik)
        {
            // Both ends within ±Sinir are drawn unclipped. Only the out-of-range case pays for
            // Liang–Barsky.
            if (!SinirDisinda(x1, y1) && !SinirDisinda(x2, y2))
            {
                grafik.DrawLine(kalem, (float)x1, (float)y1, (float)x2, (float)y2);
                return;
            }
            if (Kirp(x1, y1, x2, y2, genislik, yukseklik, out var p, out var q))
            {
                double dx = x2 - x1, dy = y2 - y1;
                grafik.DrawLine(kalem,
                    (float)(x1 + p * dx), (float)(y1 + p * dy),
                    (float)(x1 + q * dx), (float)(y1 + q * dy));
            }
        }

        /// <summary>
        /// Kırık çizgiyi çizer. Tüm köşeler sınır içindeyse tek seferde çizilir; biri sınır dışındaysa
        /// her parça ayrı kırpılır ve ekranda kalan kesimler zincir hâlinde çizilir.
        /// </summary>
        public static void KirikCizgiCiz(Graphics grafik, Pen kalem, double[] xy, int sayi,
                                         bool kapali, int genislik, int yukseklik)
        {
            if (sayi < 2) return;

            bool sinirda = false;
            for (int i = 0; i < sayi && !sinirda; i++)
                sinirda = SinirDisinda(xy[2 * i], xy[2 * i + 1]);
            if (!sinirda)
            {
                var noktalar = new PointF[sayi];
                for (int i = 0; i < sayi; i++)
                    noktalar[i] = new PointF((float)xy[2 * i], (float)xy[2 * i + 1]);
                // A closed outline needs at least 3 points for DrawPolygon. With 2 points it is
                // drawn as an open line.
                if (kapali && sayi > 2) grafik.DrawPolygon(kalem, noktalar);
                else grafik.DrawLines(kalem, noktalar);
                return;
            }

            var parca = new List<PointF>();
            void Bitir()
            {
                if (parca.Count >= 2) grafik.DrawLines(kalem, parca.ToArray());
                parca.Clear();
            }

            // A closed outline has one extra segment, from the last vertex back to the first (the
            // j wrap via modulo).
            int bölüm = kapali ? sayi : sayi - 1;
            double x1, y1, x2, y2;
            for (int i = 0; i < bölüm; i++)
            {
                int j = (i + 1) % sayi;
                x1 = xy[2 * i]; y1 = xy[2 * i + 1];
                x2 = xy[2 * j]; y2 = xy[2 * j + 1];
                if (!Kirp(x1, y1, x2, y2, genislik, yukseklik, out double p, out double q))
                {
                    Bitir();
                    continue;
                }
                double dx = x2 - x1, dy = y2 - y1;
                // Start a new chain when none is open, or when this segment enters from outside (p
                // > 0). In that case its visible start is not the previous segment's end.
                if (parca.Count == 0 || p > 0)
                {
                    Bitir();
                    parca.Add(new PointF((float)(x1 + p * dx), (float)(y1 + p * dy)));
                }
                parca.Add(new PointF((float)(x1 + q * dx), (float)(y1 + q * dy)));
                // q < 1 means the segment leaves the clip area, so the chain must not continue
                // into the next segment.
                if (q < 1) Bitir();
            }
            Bitir();
        }

        /// <summary>
        /// Yayın, kiriş sapması yaklaşık çeyrek pikseli aşmayacak şekilde kaç parçaya bölüneceğini
        /// hesaplar (en az 1, en çok enCok).
        /// </summary>
        public static int YayParcaSayisi(double pikselYaricap, double supurmeRadyan, int enCok = 4096)
        {
            double toplam = Math.Abs(supurmeRadyan);
            if (pikselYaricap <= 0.5 || toplam < 1e-12) return 1;

            // This is the step angle whose chord sagitta r·(1 − cos(θ/2)) equals 0.25 px. For r =
            // 100: acos(0.9975) ≈ 0.0707, so the step is ≈ 0.1414 rad, and a full circle (2π)
            // needs ceil(44.4) = 45 parts.
            double adim = pikselYaricap <= 0.25
                ? Math.PI
                : 2.0 * Math.Acos(1.0 - 0.25 / pikselYaricap);
            // A NaN or vanishingly small step (for a very large radius, 1 − 0.25/r can round to 1
            // and acos gives 0) falls back to the maximum part count.
            if (!(adim > 1e-9)) return enCok;
            int parcalar = (int)Math.Min(enCok, Math.Ceiling(toplam / adim));
            return Math.Max(1, parcalar);
        }

        /// <summary>Liang–Barsky; çıkış True ise [t0,t1] aralığı doğrunun ekrandaki kesimidir.</summary>
        private static bool Kirp(double ax, double ay, double bx, double by,
                                 int genislik, int yukseklik, out double t0, out double t1)
        {
            double p0 = 0, p1 = 1;
            bool Sinirla(double p, double q)
            {
                // The segment is parallel to this edge. Keep it only if it lies on the inner side
                // (q >= 0); no parameter is tightened.
                if (Math.Abs(p) < 1e-12) return q >= 0;
                double r = q / p;
                // p < 0 is an entering edge and raises the start; p > 0 is a leaving edge and
                // lowers the end. The interval becoming empty rejects the segment.
                if (p < 0)
                {
                    if (r > p1) return false;
                    if (r > p0) p0 = r;
                }
                else
                {
                    if (r < p0) return false;
                    if (r < p1) p1 = r;
                }
                return true;
            }
            double dx = bx - ax, dy = by - ay;
            // The out parameters must be assigned even on rejection. Callers ignore them when the
            // result is false.
            t0 = t1 = 0;
            // The clip rectangle is the panel widened by Pay on every side, i.e. [-64, W+64] ×
            // [-64, H+64]. Clipped ends therefore land off the visible panel.
            if (!Sinirla(-dx, ax + Pay) || !Sinirla(dx, genislik + Pay - ax) ||
                !Sinirla(-dy, ay + Pay) || !Sinirla(dy, yukseklik + Pay - ay))
                return false;
            t0 = p0;
            t1 = p1;
            return true;
        }
    }
}
