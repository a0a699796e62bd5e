using System.Collections.Generic;

namespace XmlToValnetix.Las
{
    public class LasRayHatti
    {
        /// <summary>
        /// The list references are readonly and cannot be replaced, but their contents can still be
        /// added to or cleared.
        /// </summary>
        public readonly List<double[]> Sol = new List<double[]>();
        public readonly List<double[]> Sag = new List<double[]>();
        public readonly List<double[]> Eksen = new List<double[]>();

        public double OrtalamaRayAraligi;
        public double OrtalamaHatAcikligi;
        public double EnAzHatAcikligi;
        public double EnFazlaHatAcikligi;
        public double Boy;
    }

    /// <summary>
    /// All fields are public and writable, so any default here can be overridden after
    /// construction.
    /// </summary>
    public class LasRayEksenAyarlari
    {
        public double Aralik = 0.5;                    // hat aralıklarında veri toplama adımı
        public double EksenMesafesi = 0.75;            // dış rayların eksene olan mesafesi

        public double EsEnAz = 1.35;                   // istenen en az hat açıklığı
        public double EsEnFazla = 1.68;                // istenen en fazla hat açıklığı
        public double RayAraligi = 1.507;              // hat içindeki ray aralığı
        /// <summary>
        /// Applies both ways around RayAraligi, so the defaults accept 1.467 to 1.547.
        /// </summary>
        public double RayAraligiToleransi = 0.04;      // ±
        public double EnFazlaBosluk = 10;              // bakılacak en fazla yatay boşluk

        public double Pencere = 1;                     // veri toplarken kullanılacak pencere genişliği
        public double AciklikDerinligi = 0.014;        // başlık altı açıklık
        public double Duzeltme = 2;
        public bool SiniflariDuzelt = true;

        public double RayYuksekligi = 0.172;
        public double MantarYariGenisligi = 0.036;
        public double AyakYariGenisligi = 0.075;
    }

}
