using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Çizgi tipi desenlerini çizer, adlarını tanımlar ve desen kalemini kırpma ekranına göre
    /// uyarlar. Tipler AutoCAD adlarıyla: sürekli (<c>CONTINUOUS</c>), sınır (<c>BORDER</c>),
    /// eksen (<c>CENTER</c>), kesik-nokta (<c>DASHDOT</c>), kesikli (<c>DASHED</c>), bölme
    /// (<c>DIVIDE</c>), noktalı (<c>DOT</c>), gizli (<c>HIDDEN</c>) ve hayalet (<c>PHANTOM</c>),
    /// varyantlarıyla (<c>...2</c>: yarım, <c>...X2</c>: iki kat adımlı) birlikte.
    /// Desen birimlerinde pozitif değer çizgi, negatif değer boşluk, sıfır noktadır.
    /// Bir desen birimi 12 piksel sayılır.
    /// </summary>
    public static class CizgiTipiCizici
    {
        private sealed class Tanim
        {
            public string Ad;
            public string Aciklama;
            public double[] Birimler;
        }

        private static Dictionary<CizgiTipi, Tanim> TabloKur()
        {
            // Tip → tanım; her desen "...2" (yarım adım) ve "...X2" (iki kat adım) varyantıyla
            // eşleşir (ör. Sınır / Sınır2 / SınırX2 → BORDER / BORDER2 / BORDERX2).
            var tablo = new Dictionary<CizgiTipi, Tanim>
            {
                { CizgiTipi.Surekli, new Tanim { Ad = "Continuous", Aciklama = "Sürekli çizgi" } },
            };
            void Grup(CizgiTipi normal, CizgiTipi yarim, CizgiTipi iki, string ad,
                      string aciklama, double[] birimler)
            {
                tablo[normal] = new Tanim
                { Ad = ad, Aciklama = aciklama, Birimler = birimler };
                tablo[yarim] = new Tanim
                { Ad = ad + "2", Aciklama = aciklama + " (.5x)",
                  Birimler = birimler.Select(b => b * 0.5).ToArray() };
                tablo[iki] = new Tanim
                { Ad = ad + "X2", Aciklama = aciklama + " (2x)",
                  Birimler = birimler.Select(b => b * 2.0).ToArray() };
            }
            Grup(CizgiTipi.Sinir, CizgiTipi.Sinir2, CizgiTipi.SinirX2,
                 "BORDER", "Sınır: iki uzun, bir nokta", new[] { 0.5, -0.25, 0.5, -0.25, 0.0, -0.25 });
            Grup(CizgiTipi.Eksen, CizgiTipi.Eksen2, CizgiTipi.EksenX2,
                 "CENTER", "Eksen: uzun, kısa", new[] { 1.25, -0.25, 0.25, -0.25 });
            Grup(CizgiTipi.KesikNoktali, CizgiTipi.KesikNoktali2, CizgiTipi.KesikNoktaliX2,
                 "DASHDOT", "Kesik-nokta", new[] { 0.5, -0.25, 0.0, -0.25 });
            Grup(CizgiTipi.Kesikli, CizgiTipi.Kesikli2, CizgiTipi.KesikliX2,
                 "DASHED", "Kesikli", new[] { 0.5, -0.25 });
            Grup(CizgiTipi.Bolme, CizgiTipi.Bolme2, CizgiTipi.BolmeX2,
                 "DIVIDE", "Bölme: kesik, iki nokta", new[] { 0.5, -0.25, 0.0, -0.25, 0.0, -0.25 });
            Grup(CizgiTipi.Noktali, CizgiTipi.Noktali2, CizgiTipi.NoktaliX2,
                 "DOT", "Noktalı", new[] { 0.0, -0.25 });
            Grup(CizgiTipi.Gizli, CizgiTipi.Gizli2, CizgiTipi.GizliX2,
                 "HIDDEN", "Gizli: kısa kesikli", new[] { 0.25, -0.125 });
            Grup(CizgiTipi.Hayalet, CizgiTipi.Hayalet2, CizgiTipi.HayaletX2,
                 "PHANTOM", "Hayalet: uzun, iki kısa", new[] { 1.25, -0.25, 0.25, -0.25, 0.25, -0.25 });
            return tablo;
        }

        private static readonly Dictionary<CizgiTipi, Tanim> Tablo = TabloKur();

        /// <summary>Seçim listeleri için sıra: önce sürekli, kalanı ada göre.</summary>
        public static readonly IReadOnlyList<CizgiTipi> Sirali = Tablo
            .OrderBy(t => t.Key == CizgiTipi.Surekli ? 0 : 1)
            .ThenBy(t => t.Value.Ad, StringComparer.Ordinal)
            .Select(t => t.Key).ToList();

        /// <summary>Çizgi tipinin adı.</summary>
        public static string Ad(CizgiTipi tip)
        {
            return Tablo[tip].Ad;
        }

        /// <summary>Türkçe açıklama (ör. "Sınır: iki uzun, bir nokta").</summary>
        public static string Aciklama(CizgiTipi tip)
        {
            return Tablo[tip].Aciklama;
        }

        /// <summary>Desenin birim dizisi; <see cref="CizgiTipi.Surekli"/>'de null.</summary>
        public static double[] Birimler(CizgiTipi tip)
        {
            return Tablo[tip].Birimler;
        }

        /// <summary>Bir desen biriminin piksel karşılığı.</summary>
        private const float BirimPiksel = 12f;

        /// <summary>Çizgi tipinin desen dizisi piksel birimine çevrilmiş; sıfır birimli parçalar
        /// (noktalar) 1 piksel olur. Sürekli çizgide null.</summary>
        private static float[] Desen(CizgiTipi tip, double olcek = 1d)
        {
            double[] birimler = Tablo[tip].Birimler;
            if (birimler == null)
                return null;
            // Uzunluk çizgi tipi ölçeğiyle çarpılır
            return birimler.Select(b => b == 0
                                         ? 1f // nokta 1 px
                                         : Math.Max(1f, (float)(Math.Abs(b) * BirimPiksel
                                                                * GecerliOlcek(olcek)))).ToArray();
        }

        /// <summary>Kırpma ekranının kenarlarına eklenen pay (piksel).</summary>
        private const float KirpmaPayi = 20f;

        /// <summary>Çizgi tipi ölçeği yoksa 1 sayılır.</summary>
        public static double GecerliOlcek(double olcek)
        {
            return olcek > 0 ? olcek : 1;
        }

        /// <summary>
        /// Çizgi tipinin desenini kaleme uygular. Desen kalem genişliği biriminde tutulduğundan
        /// 1,5 pikselden ince kalemlerde desen 1,5 piksel kalınlığa göre uzatılır. Sürekli
        /// çizgide ya da <see cref="DesensizCiz"/> açıkken kalem değişmez.
        /// </summary>
        public static void KalemeUygula(Pen kalem, CizgiTipi tip, double olcek = 1d)
        {
            float[] desen = Desen(tip, olcek);
            if (desen == null || DesensizCiz)
                return;
            float kat = Math.Max(kalem.Width, 1.5f) / kalem.Width;
            kalem.DashPattern = desen.Select(d => d * kat).ToArray();
        }

        /// <summary>Kutunun ortasından yatay bir çizgiyle çizgi tipinin örneğini çizer.</summary>
        public static void OrnekCiz(Graphics grafik, Rectangle kutu, CizgiTipi tip, Color renk,
            float kalinlik = 1.5f, float pikselOlcegi = 1f)
        {
            using (Pen kalem = new Pen(renk, kalinlik))
            {
                float[] desen = Desen(tip);
                if (desen != null)
                {
                    // piksel uzunlukları kalem genişliği birimine çevrilir
                    kalem.DashPattern = desen
                        .Select(d => Math.Max(kalinlik, d * pikselOlcegi) / kalinlik).ToArray();
                }
                int y = kutu.Top + kutu.Height / 2;
                grafik.DrawLine(kalem, kutu.Left, y, kutu.Right, y);
            }
        }

        /// <summary>Liste satırı: tip adı solda, örnek ortada, açıklama sağda.</summary>
        public static void SatirCiz(Graphics grafik, Rectangle satir, CizgiTipi? tip, string ad,
            string aciklama, Font yazi, Color renk)
        {
            TextRenderer.DrawText(grafik, ad, yazi,
                new Rectangle(satir.Left + 4, satir.Top, AdSutunu - 6, satir.Height), renk,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
            if (tip != null)
                OrnekCiz(grafik, new Rectangle(satir.Left + AdSutunu, satir.Top, 110, satir.Height), tip.Value, renk);
            TextRenderer.DrawText(grafik, aciklama, yazi,
                new Rectangle(satir.Left + AdSutunu + ResimSutunu, satir.Top,
                              Math.Max(0, satir.Width - AdSutunu - ResimSutunu), satir.Height), renk,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
        }

        /// <summary>Liste düzeni: tip adı / simge / açıklama sütunları (piksel).</summary>
        private const int AdSutunu = 92;
        private const int ResimSutunu = 120;
        public const int ListeGenisligi = AdSutunu + ResimSutunu + 190;

        /// <summary>Açıksa bu iş parçacığında <see cref="KalemeUygula"/> kaleme desen uygulamaz.</summary>
        [ThreadStatic]
        public static bool DesensizCiz;

        /// <summary>
        /// Çokgen çizgisini deseniyle çizer; yalnızca ekranla (pay eklenmiş hâliyle) kesişen
        /// parçalar çizilir. Her parçanın desen evresi, çizginin başından o parçaya kadarki
        /// uzunluğa göre ayarlanır; böylece desen kırpılan yerlerde kaymaz. Düz kalemle
        /// çokgen kırpılmadan çizilir.
        /// </summary>
        public static void Ciz(Graphics grafik, Pen kalem, PointF[] noktalar, int genislik, int yukseklik)
        {
            if (kalem.DashStyle == DashStyle.Solid)
            {
                grafik.DrawLines(kalem, noktalar);
                return;
            }
            // desen boyu, kalem genişliği biriminde
            float desenBoyu = kalem.DashPattern.Sum();
            List<PointF> parca = new List<PointF>();
            double kumulatif = 0; // çizginin başından birikmiş uzunluk
            double parcaBasi = 0; // bu parçanın başlangıç DashOffset'i

            void Bitir()
            {
                if (parca.Count >= 2)
                {
                    kalem.DashOffset = (float)((parcaBasi / kalem.Width) % desenBoyu);
                    grafik.DrawLines(kalem, parca.ToArray());
                }
                parca.Clear();
            }

            for (int i = 0; i + 1 < noktalar.Length; i++)
            {
                PointF p0 = noktalar[i];
                PointF p1 = noktalar[i + 1];
                double boy = Math.Sqrt((p1.X - p0.X) * (double)(p1.X - p0.X)
                                       + (p1.Y - p0.Y) * (double)(p1.Y - p0.Y));
                double t0, t1;
                if (Kirp(p0, p1, genislik, yukseklik, out t0, out t1))
                {
                    PointF a = new PointF(p0.X + (float)t0 * (p1.X - p0.X),
                                          p0.Y + (float)t0 * (p1.Y - p0.Y));
                    if (parca.Count == 0 || t0 > 0)
                    {
                        Bitir();
                        parcaBasi = kumulatif + t0 * boy;
                        parca.Add(a);
                    }
                    parca.Add(new PointF(p0.X + (float)t1 * (p1.X - p0.X),
                                         p0.Y + (float)t1 * (p1.Y - p0.Y)));
                    if (t1 < 1)
                        Bitir();
                }
                else
                {
                    Bitir();
                }
                kumulatif += boy;
            }
            Bitir();
        }

        /// <summary>
        /// Segmenti, kenarlarına <see cref="KirpmaPayi"/> eklenmiş ekranla kırpar (Liang-Barsky);
        /// görünen parçanın [0;1] aralığındaki başlangıç ve bitiş parametrelerini döndürür.
        /// Segment ekranın tamamen dışındaysa false.
        /// </summary>
        private static bool Kirp(PointF a, PointF b, int genislik, int yukseklik,
            out double t0, out double t1)
        {
            double bas = 0, son = 1;
            bool Sinir(double p, double q)
            {
                if (Math.Abs(p) < 1e-12)
                    return q >= 0;
                double r = q / p;
                if (p < 0)
                {
                    if (r > son) return false;
                    if (r > bas) bas = r;
                }
                else
                {
                    if (r < bas) return false;
                    if (r < son) son = r;
                }
                return true;
            }
            double dx = b.X - a.X, dy = b.Y - a.Y;
            t0 = t1 = 0;
            if (!Sinir(-dx, a.X + KirpmaPayi) || !Sinir(dx, genislik + KirpmaPayi - a.X)
                || !Sinir(-dy, a.Y + KirpmaPayi) || !Sinir(dy, yukseklik + KirpmaPayi - a.Y))
                return false;
            t0 = bas;
            t1 = son;
            return true;
        }
    }
}
