using System.Drawing;

namespace XmlToValnetix
{
    /// <summary>Güzergah editörünün menü ve araç çubuğu simgeleri: şerit simgeleriyle aynı arama.</summary>
    internal static class GuzergahSimgeleri
    {
        /// <summary>
        /// Keys and sizes follow the ribbon icon lookup exactly.
        /// </summary>
        public static Image Al(string anahtar, int boyut)
        {
            return Arayuz.RibbonSimgeleri.Al(anahtar, boyut);
        }
    }
}
