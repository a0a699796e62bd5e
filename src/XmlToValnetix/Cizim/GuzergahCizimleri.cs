/*
 * GuzergahParcasi holds one alignment piece: its defining values (type, length, start and end
 * radius, direction, KirikAcisi), its computed position and angles, an optional fixed position and
 * sample point arrays. GuzergahSomesi holds a point with entry, exit and optional middle handles,
 * together with a group of pieces and a list of integer orders. Signed curvature is derived from
 * the radius and direction.
 */
using System.Collections.Generic;

namespace XmlToValnetix.Cizim
{
    /// <summary>Güzergahın tek parçası: doğru, kurp ya da spiral.</summary>
    public class GuzergahParcasi
    {
        public GuzergahParcaTipi Tip;
        public double Uzunluk;
        /// <summary>
        /// Radii default to positive infinity, which Egrilik reads as zero curvature, so a piece
        /// whose radius is never set behaves as straight.
        /// </summary>
        public double YaricapBaslangic = double.PositiveInfinity;
        public double YaricapBitis = double.PositiveInfinity;
        public DonusYonu Yon;
        public double KirikAcisi;
        public double BaslangicKm;
        public double BitisKm;
        public double BaslangicX;
        public double BaslangicY;
        public double BitisX;
        public double BitisY;
        public double BaslangicAcisi;
        public double BitisAcisi;
        public bool Sabit;
        public double SabitX;
        public double SabitY;
        public double SabitAci;
        public bool AraBaglanti;
        /// <summary>
        /// The sample arrays start empty rather than null.
        /// </summary>
        public double[] OrnekX = new double[0];
        public double[] OrnekY = new double[0];

        /// <summary>
        /// Only the defining values are copied; kilometres, coordinates, angles and samples keep
        /// their defaults in the copy.
        /// </summary>
        public GuzergahParcasi Kopyala(bool sabitleriyle = false)
        {
            var p = new GuzergahParcasi
            {
                Tip = Tip, Uzunluk = Uzunluk, YaricapBaslangic = YaricapBaslangic,
                YaricapBitis = YaricapBitis, Yon = Yon, KirikAcisi = KirikAcisi
            };
            // The fixed position and AraBaglanti are carried over only when asked for and when the
            // source is Sabit; otherwise the copy is unfixed.
            if (sabitleriyle && Sabit)
            {
                p.Sabit = true;
                p.SabitX = SabitX;
                p.SabitY = SabitY;
                p.SabitAci = SabitAci;
                p.AraBaglanti = AraBaglanti;
            }
            return p;
        }

        double Egrilik(double yaricap)
        {
            // Straight pieces and infinite, zero or negative radii all give zero curvature.
            if (Tip == GuzergahParcaTipi.Dogru || double.IsInfinity(yaricap) || yaricap <= 0) return 0;
            // For example, a Sol piece with radius 500 gives 0.002; any other direction gives
            // -0.002.
            return (Yon == DonusYonu.Sol ? 1.0 : -1.0) / yaricap;
        }

        public double BaslangicEgriligi => Egrilik(YaricapBaslangic);

        /// <summary>
        /// A Kurp uses its start radius at both ends, so its end curvature matches its start even
        /// if YaricapBitis holds another value.
        /// </summary>
        public double BitisEgriligi => Egrilik(Tip == GuzergahParcaTipi.Kurp ? YaricapBaslangic : YaricapBitis);
    }

    public class GuzergahSomesi
    {
        public double X;
        public double Y;
        public double GirisX;
        public double GirisY;
        public double CikisX;
        public double CikisY;
        public bool OrtaTutamacVar;
        public double OrtaX;
        public double OrtaY;
        public List<GuzergahParcasi> Grup = new List<GuzergahParcasi>();
        public List<int> ParcaSiralari = new List<int>();
    }
}
