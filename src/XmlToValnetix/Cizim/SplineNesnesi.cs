/*
 * Stores a NURBS curve as weighted control points, a knot vector and a degree, and evaluates it by
 * de Boor's algorithm in homogeneous coordinates. Ornekle turns each non-empty knot interval into
 * evenly spaced samples. The result is cached in _noktalar, and length, drawing, hit testing,
 * snapping and conversion to a polyline all work on that cached list. Anyone who edits the control
 * points, knots or degree must call GeometriDegisti, or every query keeps using the old samples.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>DWG'deki eğri (spline) nesne: kontrol noktaları, düğüm vektörü ve
    /// ağırlıklarıyla saklanan NURBS eğrisi. Kontrol noktaları bozulmadan tutulur;
    /// çizim için her düğüm aralığı düz parçalarla örneklenir.</summary>
    public class SplineNesnesi : CizimNesnesi
    {
        [Browsable(false)]
        public List<SplineKontrolNoktasi> KontrolNoktalari { get; } = new List<SplineKontrolNoktasi>();
        [Browsable(false)]
        public List<double> Dugumler { get; } = new List<double>();

        [DisplayName("Derece"), ReadOnly(true)]
        public int Derece { get; set; } = 3;

        [NonSerialized]
        private List<double[]> _noktalar;
        /// <summary>
        /// Each non-empty knot interval gets this many segments. Indices that are multiples of it
        /// therefore land on interval boundaries.
        /// </summary>
        private const int AralikOrnekSayisi = 16;

        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip { get { return "Spline"; } }

        [DisplayName("Kapalı"), ReadOnly(true)]
        public bool Kapali { get; set; }

        [DisplayName("Kontrol Noktası Sayısı")]
        public int KontrolNoktasiSayisi { get { return KontrolNoktalari.Count; } }

        [DisplayName("Uzunluk"), TypeConverter(typeof(OndalikDegerConverter))]
        public double Uzunluk
        {
            get
            {
                // Only X and Y count, because ParcaBoyu ignores Z. The sum is a chord-length
                // estimate over the samples.
                List<double[]> np = Noktalar();
                double toplam = 0;
                for (int i = 0; i + 1 < np.Count; i++)
                    toplam += ParcaBoyu(np[i], np[i + 1]);
                return toplam;
            }
        }

        public void GeometriDegisti() { _noktalar = null; }

        /// <summary>Eğrinin örneklenmiş noktaları; geometri değişene kadar önbellekte tutulur.</summary>
        public List<double[]> Noktalar()
        {
            return _noktalar ?? (_noktalar = Ornekle());
        }

        /// <summary>Her düğüm aralığı AralikOrnekSayisi düz parçaya bölünerek örneklenir.</summary>
        private List<double[]> Ornekle()
        {
            var sonuc = new List<double[]>();
            int sayi = KontrolNoktalari.Count;
            // A valid curve needs n + p + 1 knots. Four control points of degree 3 need 8 knots,
            // and only interval 3, from knot 3 to knot 4, is sampled. Anything else gives an empty
            // list.
            if (sayi < 2 || Derece < 1 || Dugumler.Count != sayi + Derece + 1) return sonuc;
            for (int aralik = Derece; aralik < sayi; aralik++)
            {
                double u0 = Dugumler[aralik], u1 = Dugumler[aralik + 1];
                // Repeated knots make zero-length intervals that would add duplicate points, so
                // they are skipped.
                if (u1 - u0 <= 1e-12) continue;
                // After the first interval, index 0 is skipped because it repeats the previous
                // interval's end. The first interval adds 17 points and each later one adds 16.
                for (int i = sonuc.Count == 0 ? 0 : 1; i <= AralikOrnekSayisi; i++)
                    sonuc.Add(DeBoor(aralik, u0 + (u1 - u0) * i / AralikOrnekSayisi));
            }
            return sonuc;
        }

        private double[] DeBoor(int aralik, double u)
        {
            int p = Derece;
            var d = new double[p + 1][];
            for (int j = 0; j <= p; j++)
            {
                SplineKontrolNoktasi kn = KontrolNoktalari[aralik - p + j];
                // Each point is multiplied by its weight and the weight is carried as a fourth
                // coordinate, so the blend below works on homogeneous coordinates.
                d[j] = new[] { kn.X * kn.Agirlik, kn.Y * kn.Agirlik, kn.Z * kn.Agirlik, kn.Agirlik };
            }
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    double sol = Dugumler[j + aralik - p];
                    double sag = Dugumler[j + 1 + aralik - r];
                    // For degree 1, j = 1 and r = 1 give sol = knot[aralik] and sag = knot[aralik
                    // + 1], so alfa is the position of u inside the interval. A zero-width span
                    // uses alfa 0.
                    double alfa = sag - sol > 1e-15 ? (u - sol) / (sag - sol) : 0;
                    for (int b = 0; b < 4; b++)
                        d[j][b] = (1 - alfa) * d[j - 1][b] + alfa * d[j][b];
                }
            double agirlik = d[p][3];
            // Dividing by the blended weight turns the homogeneous result back into a point in 3D
            // space.
            return new[] { d[p][0] / agirlik, d[p][1] / agirlik, d[p][2] / agirlik };
        }

        /// <summary>Eğri örnek noktalarıyla çoklu doğruya çevrilir;
        /// kapalıysa son nokta (ilkiyle aynı) alınmaz.</summary>
        public CokluDogruNesnesi CokluDogruyaCevir()
        {
            List<double[]> np = Noktalar();
            // A closed curve with more than 3 samples drops its last sample, and the polyline's
            // Kapali flag closes the shape instead.
            bool kapali = Kapali && np.Count > 3;
            int sayi = kapali ? np.Count - 1 : np.Count;
            var sonuc = new CokluDogruNesnesi { Kapali = kapali, Tabaka = Tabaka, OzelRenk = OzelRenk, CizgiKalinligi = CizgiKalinligi };
            for (int i = 0; i < sayi; i++)
                sonuc.Koseler.Add(new CokluDogruKosesi { X = np[i][0], Y = np[i][1], Z = np[i][2] });
            return sonuc;
        }

        public SplineNesnesi Kopyala()
        {
            var sonuc = new SplineNesnesi { Derece = Derece, Kapali = Kapali };
            sonuc.KontrolNoktalari.AddRange(KontrolNoktalari.Select(k => k.Kopyala()));
            sonuc.Dugumler.AddRange(Dugumler);
            return sonuc;
        }

        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik, int panelYukseklik, RectangleF kutu)
        {
            List<double[]> np = Noktalar();
            if (np.Count == 0) return false;
            double xEn = double.MaxValue, yEn = double.MaxValue, xEnBuyuk = double.MinValue, yEnBuyuk = double.MinValue;
            foreach (double[] n in np)
            {
                if (n[0] < xEn) xEn = n[0];
                if (n[0] > xEnBuyuk) xEnBuyuk = n[0];
                if (n[1] < yEn) yEn = n[1];
                if (n[1] > yEnBuyuk) yEnBuyuk = n[1];
            }
            return DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu, xEn, yEn, xEnBuyuk, yEnBuyuk, 12f);
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            List<double[]> np = Noktalar();
            // DrawLines needs at least two points.
            if (np.Count < 2) return;
            PointF[] ekran = new PointF[np.Count];
            for (int i = 0; i < np.Count; i++)
                ekran[i] = gorunum.DunyadanEkrana(np[i][0], np[i][1], panelGenislik, panelYukseklik);
            // A selected curve is drawn in blue with width 2; otherwise the object's colour and
            // pen-width helpers apply.
            using (Pen kalem = new Pen(Secili ? Color.DodgerBlue : CizimRengi(Color.Black), Secili ? 2f : KalemKalinligi(1f)))
                grafik.DrawLines(kalem, ekran);
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            double px, py;
            // With fewer than two samples no segment is tested, the distance stays at MaxValue,
            // and the hit test fails.
            return EnYakinNokta(dunyaNoktasi.X, dunyaNoktasi.Y, out px, out py) <= toleransDunya;
        }

        private double EnYakinNokta(double x, double y, out double px, out double py)
        {
            px = 0; py = 0;
            double enKucuk = double.MaxValue;
            List<double[]> np = Noktalar();
            for (int i = 0; i + 1 < np.Count; i++)
            {
                double ax = np[i][0], ay = np[i][1];
                double vx = np[i + 1][0] - ax, vy = np[i + 1][1] - ay;
                double kare = vx * vx + vy * vy;
                // The projection is clamped to the segment so the nearest point never leaves it.
                // Segments of near-zero length use their start point.
                double t = kare < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((x - ax) * vx + (y - ay) * vy) / kare));
                double tx = ax + t * vx, ty = ay + t * vy;
                double mesafe = Math.Sqrt((x - tx) * (x - tx) + (y - ty) * (y - ty));
                if (mesafe < enKucuk) { enKucuk = mesafe; px = tx; py = ty; }
            }
            return enKucuk;
        }

        public override IEnumerable<PointF> UcNoktalariAl()
        {
            List<double[]> np = Noktalar();
            // Because each interval adds exactly 16 samples after the first point, this yields
            // every knot-interval boundary, including both ends of the curve.
            for (int i = 0; i < np.Count; i += AralikOrnekSayisi)
                yield return new PointF((float)np[i][0], (float)np[i][1]);
        }

        public override IEnumerable<double[]> UcNoktalariTam()
        {
            List<double[]> np = Noktalar();
            for (int i = 0; i < np.Count; i += AralikOrnekSayisi)
                yield return new double[] { np[i][0], np[i][1] };
        }

        public override IEnumerable<double[]> OrtaNoktalari()
        {
            List<double[]> np = Noktalar();
            // The half-length is used up segment by segment until it falls inside one segment.
            // That point is then found by linear interpolation within the segment.
            double hedef = Uzunluk / 2;
            for (int i = 0; i + 1 < np.Count; i++)
            {
                double boy = ParcaBoyu(np[i], np[i + 1]);
                // The boy > 0 check keeps a zero-length segment from causing a division by zero
                // when hedef has reached 0.
                if (boy >= hedef && boy > 0)
                {
                    double oran = hedef / boy;
                    yield return new[] { np[i][0] + oran * (np[i + 1][0] - np[i][0]), np[i][1] + oran * (np[i + 1][1] - np[i][1]) };
                    yield break;
                }
                hedef -= boy;
            }
        }

        public override PointF? DikNoktaAl(PointF referansDunyaNoktasi)
        {
            // With fewer than two samples there is no segment, so no point is returned.
            if (Noktalar().Count < 2) return null;
            double px, py;
            EnYakinNokta(referansDunyaNoktasi.X, referansDunyaNoktasi.Y, out px, out py);
            return new PointF((float)px, (float)py);
        }

        private static double ParcaBoyu(double[] a, double[] b)
        {
            return Math.Sqrt((b[0] - a[0]) * (b[0] - a[0]) + (b[1] - a[1]) * (b[1] - a[1]));
        }
    }
}
