/*
 * Names three button size choices; Buyuk, at zero, is the default.
 */
namespace XmlToValnetix.Arayuz
{
    public enum DugmeBoyu
    {
        Buyuk,
        Kucuk,
        Simge,
    }
}
