namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Profil görünümünün altındaki tablonun bir satırı (bant): türü, başlığı, yüksekliği ve yazı ayarları.
    /// Kot bantlarında değer okunan profil, bir yüzey boykesitinin adı ya da "Kırmızı kot (proje)" (proje hattı) olur.
    /// </summary>
    public class BantTanimi
    {
        /// <summary>Bantlarda proje hattını (düşey geometriyi) gösteren profil adı.</summary>
        private const string ProjeHatti = "Kırmızı kot (proje)";

        public BantTanimi() { }

        public BantTanimi(BantTuru tur, string baslik, double yukseklikMm, int ondalik)
        {
            Tur = tur;
            Baslik = baslik;
            YukseklikMm = yukseklikMm;
            Ondalik = ondalik;
        }

        public BantTuru Tur { get; set; }
        public string Baslik { get; set; } = "";
        /// <summary>Bant yüksekliği (kağıtta mm).</summary>
        public double YukseklikMm { get; set; } = 15;
        /// <summary>Yazılan değerlerin ondalık basamağı.</summary>
        public int Ondalik { get; set; } = 2;
        /// <summary>Yazı yüksekliği (mm); 0: şablonun bant yazısı yüksekliği.</summary>
        public double YaziMm { get; set; }
        /// <summary>Bandın istasyon aralığı (m); 0: şablonun istasyon aralığı.</summary>
        public double Aralik { get; set; }
        /// <summary>Eski sürümlerin tek profil alanı; <see cref="Profil1"/> boşsa onun yerine geçer.</summary>
        public string Boykesit { get; set; } = "";
        /// <summary>Kotu yazılan profil (kot farkında Profil1 − Profil2).</summary>
        public string Profil1 { get; set; } = "";
        /// <summary>Kot farkında Profil1'den çıkarılan profil.</summary>
        public string Profil2 { get; set; } = "";

        /// <summary>Profil1; boşsa eski Boykesit alanı; o da boşsa proje kotu bandında proje hattı,
        /// ötekilerde "" (ilk yüzey boykesiti).</summary>
        public string GecerliProfil1()
        {
            if (!string.IsNullOrWhiteSpace(Profil1)) return Profil1.Trim();
            if (!string.IsNullOrWhiteSpace(Boykesit)) return Boykesit.Trim();
            return Tur == BantTuru.ProjeKotu ? ProjeHatti : "";
        }

        /// <summary>Profil2; boşsa kot farkı bandında proje hattı, ötekilerde "".</summary>
        public string GecerliProfil2()
        {
            if (!string.IsNullOrWhiteSpace(Profil2)) return Profil2.Trim();
            return Tur == BantTuru.KotFarki ? ProjeHatti : "";
        }

        public BantTanimi Kopyala() => (BantTanimi)MemberwiseClone();

        /// <summary>Bant türünün kullandığı profil sayısı: kot farkı 2, arazi/proje kotu 1, ötekiler 0.</summary>
        public static int ProfilSayisi(BantTuru tur)
        {
            switch (tur)
            {
                case BantTuru.KotFarki: return 2;
                case BantTuru.AraziKotu:
                case BantTuru.ProjeKotu: return 1;
                default: return 0;
            }
        }
    }
}
