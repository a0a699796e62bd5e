using System.Collections.Generic;
using System.Drawing;
using XmlToValnetix.Projeksiyon;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Bir <c>.czm</c> çizim dosyasının içeriği. CzmDosyasi alanları yansıma ile yazıp okuduğu için
    /// bütün içerik düz alanlarda durur; alan adları dosya biçiminin parçasıdır.
    /// </summary>
    public class CzmIcerik
    {
        public List<CizimNesnesi> Nesneler;
        public List<Tabaka> Tabakalar;
        public Tabaka AktifTabaka;
        public List<OlcuStili> OlcuStilleri;
        public OlcuStili AktifOlcuStili;

        // Görünüm
        public double Olcek;
        public double OfsetX;
        public double OfsetY;

        // Koordinat sistemi ve proje ölçeği
        public ProjeksiyonSistemi Sistem;
        public DilimBilgisi? Dilim;
        public double ProjeOlcegi;

        public List<YuzeyStili> YuzeyStilleri;
        public List<CizimStili> Stiller;
        public List<HacimHesabi> HacimHesaplari;

        // Uydu altlığı
        public bool UyduAltligi;
        public int UyduOpaklik;

        // Yüzey stilleri gelmeden önceki dosyalarda eş yükselti eğrisi ayarları çizimin kendisindeydi;
        // böyle bir dosya açılınca varsayılan yüzey stiline aktarılır.
        public bool MajorGoster;
        public double MajorAralik;
        public Color MajorRenk;
        public bool MinorGoster;
        public double MinorAralik;
        public Color MinorRenk;
    }
}
