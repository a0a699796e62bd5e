namespace XmlToValnetix.Cizim
{
    /// <summary>Düşey geometrinin bir some noktası (PVI): kilometre, kot ve noktadaki düşey kurp.</summary>
    public class DuseyNokta
    {
        public double Km { get; set; }
        public double Kot { get; set; }

        /// <summary>Noktadaki düşey kurbun tipi; uç noktalarda kurp olmaz.</summary>
        public DuseyKurpTipi Tip { get; set; } = DuseyKurpTipi.Yok;

        /// <summary>Kurp boyu L (m): kurp PVI'ye göre simetrik, Km − L/2 ile Km + L/2 arasındadır.</summary>
        public double Uzunluk { get; set; }

        /// <summary>Daire kurbun yarıçapı R (m); parabolde kullanılmaz.</summary>
        public double Yaricap { get; set; }

        public DuseyNokta Kopyala() => (DuseyNokta)MemberwiseClone();
    }
}
