/*
 * Lists projection systems; Tanimsiz is zero, so it is the default.
 */
namespace XmlToValnetix.Projeksiyon
{
    public enum ProjeksiyonSistemi
    {
        Tanimsiz,
        Ed50,
        Itrf96,
        UtmWgs84,
        Cografi,
        CografiEd50,
    }
}
