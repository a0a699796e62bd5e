/*
 * Writes surfaces to a LandXML 1.2 file as TIN definitions. A header with the date and time,
 * metric units and the application name comes first. Then each input surface gets one Surface
 * element with its points and faces, built from parallel lists that CanliVeriAl fills. The method
 * returns the number of surfaces, points and triangles written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace XmlToValnetix.Cizim
{
    public sealed class YuzeyKayitOzeti
    {
        public int Yuzey;
        public int Nokta;
        public int Ucgen;
    }

    public static class YuzeyLandXml
    {
        /// <summary>
        /// Every element is written in this namespace so the whole document shares it.
        /// </summary>
        const string Ns = "http://www.landxml.org/schema/LandXML-1.2";

        /// <summary>
        /// Writes up to three decimals with a '.' separator and drops trailing zeros, so 12.3456
        /// gives "12.346" and 5.0 gives "5".
        /// </summary>
        static string Sayi(double d) => d.ToString("0.###", CultureInfo.InvariantCulture);

        public static YuzeyKayitOzeti Kaydet(string dosya, IList<YuzeyNesnesi> yuzeyler)
        {
            var ozet = new YuzeyKayitOzeti();
            // UTF8Encoding(false) writes no byte order mark. Indent with empty IndentChars puts
            // each element on its own line without leading spaces.
            var ayar = new XmlWriterSettings { Indent = true, IndentChars = "", Encoding = new UTF8Encoding(false) };
            using (var w = XmlWriter.Create(dosya, ayar))
            {
                // DateTime.Now is read once so the date and time come from the same moment.
                var simdi = DateTime.Now;
                w.WriteStartDocument();
                w.WriteStartElement("LandXML", Ns);
                w.WriteAttributeString("version", "1.2");
                w.WriteAttributeString("date", simdi.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                w.WriteAttributeString("time", simdi.ToString("HH:mm:ss", CultureInfo.InvariantCulture));

                w.WriteStartElement("Units", Ns);
                w.WriteStartElement("Metric", Ns);
                w.WriteAttributeString("areaUnit", "squareMeter");
                w.WriteAttributeString("linearUnit", "meter");
                w.WriteAttributeString("volumeUnit", "cubicMeter");
                w.WriteAttributeString("temperatureUnit", "celsius");
                w.WriteAttributeString("pressureUnit", "milliBars");
                w.WriteEndElement();
                w.WriteEndElement();

                w.WriteStartElement("Application", Ns);
                w.WriteAttributeString("name", "XmlToValnetix");
                w.WriteEndElement();

                w.WriteStartElement("Surfaces", Ns);
                // Names are compared without regard to case. When Add returns false, " (2)", "
                // (3)" and so on are tried, so "Zemin", "Zemin" and "zemin" become "Zemin", "Zemin
                // (2)" and "zemin (3)". A blank name becomes "Yüzey".
                var kullanilanAd = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var y in yuzeyler)
                {
                    var adlar = new List<string>();
                    var nlar = new List<double>();
                    var elar = new List<double>();
                    var zlar = new List<double>();
                    var fl = new List<int>();
                    y.CanliVeriAl(adlar, nlar, elar, zlar, fl);
                    var taban = string.IsNullOrWhiteSpace(y.Ad) ? "Yüzey" : y.Ad.Trim();
                    var ad = taban; var say = 2;
                    while (!kullanilanAd.Add(ad)) { ad = taban + " (" + say + ")"; say++; }

                    w.WriteStartElement("Surface", Ns);
                    w.WriteAttributeString("name", ad);
                    if (!string.IsNullOrWhiteSpace(y.Aciklama))
                        w.WriteAttributeString("desc", y.Aciklama);
                    w.WriteStartElement("Definition", Ns);
                    w.WriteAttributeString("surfType", "TIN");
                    w.WriteStartElement("Pnts", Ns);
                    for (var i = 0; i < nlar.Count; i++)
                    {
                        w.WriteStartElement("P", Ns);
                        // Point ids start at 1, which is why face indices are written plus one
                        // below.
                        w.WriteAttributeString("id", (i + 1).ToString(CultureInfo.InvariantCulture));
                        if (!string.IsNullOrEmpty(adlar[i]))
                            w.WriteAttributeString("name", adlar[i]);
                        // The elar value is written before the nlar value, followed by zlar.
                        w.WriteString(Sayi(elar[i]) + " " + Sayi(nlar[i]) + " " + Sayi(zlar[i]));
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    // The Faces element is left out when there are no faces, and a trailing
                    // partial triple is not written.
                    if (fl.Count > 0)
                    {
                        w.WriteStartElement("Faces", Ns);
                        for (var i = 0; i + 2 < fl.Count; i += 3)
                            w.WriteElementString("F", Ns, (fl[i] + 1) + " " + (fl[i + 1] + 1) + " " + (fl[i + 2] + 1));
                        w.WriteEndElement();
                    }
                    // These close Definition and then Surface.
                    w.WriteEndElement();
                    w.WriteEndElement();
                    ozet.Yuzey++;
                    ozet.Nokta += nlar.Count;
                    // Integer division counts only complete triples, which matches the faces
                    // written.
                    ozet.Ucgen += fl.Count / 3;
                }
                // These close Surfaces and then LandXML. Leaving the using block disposes the
                // writer and finishes the file.
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
            }
            return ozet;
        }
    }
}
