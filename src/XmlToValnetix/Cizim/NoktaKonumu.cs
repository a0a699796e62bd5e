using System.Collections.Generic;

namespace XmlToValnetix.Cizim
{
    /// <summary>Hesaplanmış platform noktası (yanal uzaklık + kot)</summary>
    public class NoktaKonumu
    {
        public KesitNoktasi Nokta;
        public PointD Konum;        // x = yanal, y = kot
        public PointD Onceki;
        public bool Arazi;
        public bool Uzatildi;
        public bool Bos;             // geometri üretmedi (çizilmez)

        // --- Çizim ---
        public bool Yarma;
        /// <summary>
        /// When set, Geometri replaces Nokta as the source of the part flags and codes read by the
        /// properties below.
        /// </summary>
        public KesitNoktasi Geometri;
        public PointD Dogrultu;
        public List<PointD> Yol;

        /// <summary>Üzerine parça çizilir mi</summary>
        public bool ParcaVar { get { return (Geometri ?? Nokta).ParcaEkle && !Bos; } }
        /// <summary>Çizimde kullanılacak parça kodu</summary>
        public string ParcaKodu { get { return (Geometri ?? Nokta).ParcaKodu; } }
        /// <summary>Bu noktada ikinci parça çizilmeli mi?</summary>
        public bool IkinciParcaVar { get { return IkinciOnceki.HasValue && !Bos && (Geometri ?? Nokta).IkinciParcaEkle; } }
        public string IkinciParcaKodu { get { return (Geometri ?? Nokta).IkinciParcaKodu; } }
        public PointD? IkinciOnceki;
        public List<PointD> ParcaNoktalari()
        {
            // With no explicit Yol, the part is the straight segment from Onceki to Konum. When
            // Yol is set, the caller gets that same list, so changing it changes this point's
            // path.
            var y = Yol ?? new List<PointD> { Onceki, Konum };
            return y;
        }
    }
}
