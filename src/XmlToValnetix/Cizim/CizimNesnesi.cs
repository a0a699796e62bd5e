/*
 * Stores one polyline vertex's coordinates and bulge; Kopyala makes a field-by-field copy.
 */
namespace XmlToValnetix.Cizim
{
    public class CokluDogruKosesi
    {
        public double X, Y, Z;
        public double Bulge;
        public CokluDogruKosesi Kopyala() => new CokluDogruKosesi { X = X, Y = Y, Z = Z, Bulge = Bulge };
    }
}
