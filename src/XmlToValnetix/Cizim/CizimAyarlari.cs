namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Projenin tüm çizimine uygulanan, uygulamanın belleğinde duran genel ayarlar.
    /// </summary>
    public static class CizimAyarlari
    {
        /// <summary> Kilometre yazılarının metin yüksekliği (mm). </summary>
        public const double KmYazisiYuksekligiMm = 2.0;

        /// <summary> Proje çiziminin ölçeği. </summary>
        public static double ProjeOlcegi { get; set; } = 1000;
    }

    /// <summary> Çizimin ekranda nasıl gösterileceğini, imlecin nasıl çizileceğini ve seçim
    /// davranışını belirleyen görünüm ayarları. </summary>
    public class GorunumSecenekleri
    {
        /// <summary> Nokta adları gösterilsin. </summary>
        public bool NoktaAdlari;
        /// <summary> Nokta kotları gösterilsin. </summary>
        public bool NoktaKotlari;
        /// <summary> Nokta kodları gösterilsin. </summary>
        public bool NoktaKodlari;
        /// <summary> Alan etiketleri gösterilsin. </summary>
        public bool AlanAdlari;
        /// <summary> Çizgi kotları gösterilsin. </summary>
        public bool CizgiKotlari;

        /// <summary> Çizgileri kalınlaştırır. </summary>
        public bool KalinCizim;

        /// <summary> Ekleme Shift tuşuyla yapılsın. </summary>
        public bool ShiftIleEkle;

        /// <summary> Etiket yazı boyu — pt. </summary>
        public float EtiketBoyu = 12f;

        /// <summary> Noktalar görünüm ölçeğine göre boyutlansın. </summary>
        public bool OlcekliNoktalar = true;

        /// <summary> Nokta yazılarının metin boyu (mm). </summary>
        public float NoktaYaziMm = 2f;

        /// <summary> Nokta simgesinin boyu (mm). </summary>
        public float NoktaSimgeMm = 1.5f;

        /// <summary> İmlecin çizim biçimi. </summary>
        public ImlecStili ImlecStili = ImlecStili.KareVeArti;

        /// <summary> Tıklanan yerin etrafındaki seçim kutusunun boyu (ekran pikseli). </summary>
        public int SecimKutusuBoyu = 10;

        /// <summary> İmlecin ortasındaki artının boy çarpanı. </summary>
        public int ArtiCarpani = 4;

        /// <summary> Seçili nesnenin üstüne tıklanınca doğrudan özellik penceresi açılsın. </summary>
        public bool TiklaTiklaPencere = true;

        /// <summary> Yüzey üzerinde kot ipucu gösterilsin. </summary>
        public bool YuzeyKotIpucu = true;

        public GorunumSecenekleri Kopyala() => (GorunumSecenekleri)MemberwiseClone();
        public void Ata(GorunumSecenekleri o)
        {
            NoktaAdlari = o.NoktaAdlari; NoktaKotlari = o.NoktaKotlari; NoktaKodlari = o.NoktaKodlari;
            AlanAdlari = o.AlanAdlari; CizgiKotlari = o.CizgiKotlari;
            KalinCizim = o.KalinCizim;
            EtiketBoyu = o.EtiketBoyu; OlcekliNoktalar = o.OlcekliNoktalar;
            NoktaYaziMm = o.NoktaYaziMm; NoktaSimgeMm = o.NoktaSimgeMm;
            ImlecStili = o.ImlecStili; SecimKutusuBoyu = o.SecimKutusuBoyu; ArtiCarpani = o.ArtiCarpani;
            ShiftIleEkle = o.ShiftIleEkle;
            TiklaTiklaPencere = o.TiklaTiklaPencere;
            YuzeyKotIpucu = o.YuzeyKotIpucu;
        }

        public static readonly GorunumSecenekleri Eski = new GorunumSecenekleri
        {
            ImlecStili = ImlecStili.Ok, ShiftIleEkle = true, TiklaTiklaPencere = false,
        };
    }
}
