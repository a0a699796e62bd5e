/*
 * Plain settings holder for LAS cross sections, with public mutable fields, some preset to
 * defaults.
 */
namespace XmlToValnetix.Las
{
    public class LasEnkesitAyarlari
    {
        public double BaslangicKm;
        public double BitisKm;
        public double Aralik = 1.0;
        public LasKesitTipi Tip;
        public double Genislik = 10.0;
        public double DilimKalinligi = 1.0;
        public double NoktaAraligi = 0.1;
    }
}
