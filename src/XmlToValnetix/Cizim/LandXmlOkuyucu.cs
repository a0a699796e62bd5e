/*
 * Collects what is read from a LandXML file into four object lists and two string lists, with a
 * derived total object count.
 */
using System.Collections.Generic;

namespace XmlToValnetix.Cizim
{
    /// <summary>LandXML dosyasından okunan tüm içerik.</summary>
    public sealed class LandXmlIcerigi
    {
        /// <summary>
        /// Recounted on every read from the four object lists only; the string lists are excluded,
        /// so 2 surfaces and 3 points give 5.
        /// </summary>
        public int ObjeSayisi => Yuzeyler.Count + Guzergahlar.Count + FeatureLinelar.Count + Noktalar.Count;
        public readonly List<Yuzey> Yuzeyler = new List<Yuzey>();
        public readonly List<GuzergahNesnesi> Guzergahlar = new List<GuzergahNesnesi>();
        public readonly List<FeatureLineNesnesi> FeatureLinelar = new List<FeatureLineNesnesi>();
        public readonly List<NoktaNesnesi> Noktalar = new List<NoktaNesnesi>();
        public readonly List<string> Hatalar = new List<string>();
        public readonly List<string> Aktarilmayanlar = new List<string>();
    }
}
