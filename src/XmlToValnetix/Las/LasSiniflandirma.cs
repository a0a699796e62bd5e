/*
 * Point-cloud classification options as public mutable fields, with every flag,
 * DosyaSiniflariniKoru included, starting true and each numeric threshold starting at a fixed
 * value.
 */
namespace XmlToValnetix.Las
{
    /// <summary>Nokta bulutu sınıflandırma ayarları.</summary>
    public class LasSiniflandirmaAyarlari
    {
        public LasVeriKaynagi Kaynak;
        public bool DosyaSiniflariniKoru = true;
        public bool Zemin = true, Bitki = true, Tel = true, Direk = true, Gurultu = true,
                    Tunel = true, KabloTavasi = true, Duvar = true, YalnizSiniflandirilmamis = true;
        public double ZeminHucresi = 0.5, ZeminPenceresi = 16, ZeminEgimi = 0.7, ZeminToleransi = 0.15;
        public double Voksel = 0.3, AlcakBitki = 0.5, OrtaBitki = 2, TelYuksekligi = 2, TelBoyu = 3, DirekBoyu = 2.5;
    }
}
