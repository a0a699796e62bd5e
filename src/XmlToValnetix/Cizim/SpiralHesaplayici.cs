using System;
using System.Collections.Generic;
using System.Drawing;

namespace XmlToValnetix.Cizim
{
    /// <summary>Geçiş eğrisi (klotoid) örnekleme: eğrilik boy boyunca başlangıç yarıçapından bitiş yarıçapına doğrusal değişir.</summary>
    public static class SpiralHesaplayici
    {
        /// <summary>
        /// Spiral üzerinde eşit aralıklı n+1 nokta. Koordinatlar ölçme düzenindedir (önce Y, sonra X) ve noktalar da
        /// PointF(Y, X) olarak döner. Başlangıç teğeti PI noktasına doğrudur; nokta konumları güzergah parçası
        /// hesabıyla (<see cref="GuzergahNesnesi.ParcaKonumu"/>) bulunur, sonra eğri bitiş noktasına oturtulur.
        /// Sonsuz yarıçap (düz uç) double.PositiveInfinity ya da 0 ile verilir.
        /// </summary>
        public static List<PointF> NoktalariHesapla(double basY, double basX, double bitY, double bitX, double piY, double piX,
            double yaricapBaslangic, double yaricapBitis, double uzunluk, bool sol, int n)
        {
            n = Math.Max(1, n);
            var parca = new GuzergahParcasi
            {
                Tip = GuzergahParcaTipi.Spiral, Uzunluk = uzunluk,
                YaricapBaslangic = yaricapBaslangic, YaricapBitis = yaricapBitis,
                Yon = sol ? DonusYonu.Sol : DonusYonu.Sag,
                BaslangicX = basX, BaslangicY = basY,
                BaslangicAcisi = Math.Atan2(piY - basY, piX - basX)
            };
            var xs = new double[n + 1];
            var ys = new double[n + 1];
            for (int i = 0; i <= n; i++)
                GuzergahNesnesi.ParcaKonumu(parca, uzunluk * i / n, out xs[i], out ys[i], out _, out _);

            // Hesaplanan bitiş verilen bitişe başlangıç çevresinde döndürülüp ölçeklenerek oturtulur.
            double hx = xs[n] - basX, hy = ys[n] - basY, vx = bitX - basX, vy = bitY - basY;
            double hKare = hx * hx + hy * hy;
            double c = 1, s = 0;
            if (hKare > 1e-18)
            {
                c = (vx * hx + vy * hy) / hKare;
                s = (vy * hx - vx * hy) / hKare;
            }
            var sonuc = new List<PointF>(n + 1);
            for (int i = 0; i <= n; i++)
            {
                double dx = xs[i] - basX, dy = ys[i] - basY;
                sonuc.Add(new PointF((float)(basY + s * dx + c * dy), (float)(basX + c * dx - s * dy)));
            }
            return sonuc;
        }
    }
}
