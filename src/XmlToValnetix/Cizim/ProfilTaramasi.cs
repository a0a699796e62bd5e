using System.Drawing;

namespace XmlToValnetix.Cizim
{
    /// <summary>Profil görünümünde arazi ile proje hattı arasındaki kazı ya da dolgu alanının taraması.</summary>
    public class ProfilTaramasi
    {
        public TaramaAlaniTuru Tur { get; set; }

        /// <summary>Arazi olarak alınan yüzey boykesitinin adı; boşsa ilk boykesit.</summary>
        public string Boykesit { get; set; } = "";

        /// <summary>Saydamlık yüzdesi: 0 opak, 100 görünmez.</summary>
        public int Saydamlik { get; set; } = 50;

        /// <summary>Taramanın rengi: kazıda kırmızı, dolguda yeşil.</summary>
        public Color GecerliRenk => Tur == TaramaAlaniTuru.Kazi ? Color.Red : Color.LimeGreen;

        public ProfilTaramasi Kopyala() => (ProfilTaramasi)MemberwiseClone();

        /// <summary>Görünüm önbelleğinin anahtarına giren ayarlar.</summary>
        public string Imza() => string.Join(";", Tur, Boykesit, Saydamlik);
    }
}
