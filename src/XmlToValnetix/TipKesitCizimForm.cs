using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Tip kesit çiziminde gösterim seçeneklerini, şevi, seçili/bekleyen noktayı ve arazi kotunu tutan paylaşılan durum.
    /// </summary>
    public class TipKesitCizimAyari
    {
        /// <summary>
        /// The three label toggles start on; the other fields start as null or false.
        /// </summary>
        public bool NoktaNo = true;
        public bool NoktaKodu = true;
        public bool ParcaKodu = true;
        public SevTanimi Sev;
        public KesitNoktasi Secili;
        public KesitNoktasi Bekleyen;
        public double? AraziKotu;
        public bool AraziSurukleniyor;
    }
}
