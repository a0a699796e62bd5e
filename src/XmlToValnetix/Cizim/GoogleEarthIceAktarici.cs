/*
 * Reads Google Earth KML or KMZ data and turns each Placemark's Point, LineString and Polygon
 * geometry into drawing objects in a chosen projection. DosyadanOku picks the XML source, and
 * KmlAyikla walks every Placemark. For each geometry, KoordinatlariOku parses the "lon,lat,alt"
 * tuples and projects them from geographic coordinates, and HatEkle decides between a single line,
 * an open polyline or a closed polyline. When a layer callback is given, style colours are read
 * once up front by StilRenkleriniOku. TabakayaKoy then assigns each placemark's new objects to a
 * layer per Folder name, caching layers for the rest of that call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using XmlToValnetix.Projeksiyon;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Google Earth .kml / .kmz dosyalarindan Nokta / Cizgi / CokluDogru okur.
    /// KMZ = zip icinde doc.kml. Koordinat sirasi KML'de "lon,lat,alt".
    /// Placemark'lar, icinde bulunduklari Folder adiyla bir <see cref="Tabaka"/>'ya konabilir.
    /// </summary>
    public static class GoogleEarthIceAktarici
    {
        /// <summary>
        /// Any path not ending in .kmz (case-insensitive) is loaded directly as XML. A .kmz is
        /// opened as a zip archive, and one .kml entry inside it is parsed.
        /// </summary>
        public static List<CizimNesnesi> DosyadanOku(string dosyaYolu,
                                                     ProjeksiyonSistemi hedefSistem,
                                                     DilimBilgisi? hedefDilim,
                                                     Func<string, Color, Tabaka> tabakaBul = null)
        {
            bool kmz = Path.GetExtension(dosyaYolu)
                           .Equals(".kmz", StringComparison.OrdinalIgnoreCase);

            if (!kmz)
                return KmlAyikla(XDocument.Load(dosyaYolu), hedefSistem,
                                 hedefDilim, tabakaBul);

            using (ZipArchive zip = ZipFile.OpenRead(dosyaYolu))
            {
                // Prefers an entry whose full path is exactly doc.kml, so it must sit at the
                // archive root. Otherwise it falls back to the first entry anywhere whose name
                // ends in .kml.
                ZipArchiveEntry entry =
                    zip.Entries.FirstOrDefault(e => e.FullName.Equals(
                                                   "doc.kml",
                                                   StringComparison.OrdinalIgnoreCase)) ??
                    zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(
                                                   ".kml",
                                                   StringComparison.OrdinalIgnoreCase));

                if (entry == null)
                    throw new InvalidDataException("KMZ içinde .kml dosyası bulunamadı.");

                // The whole document is loaded into memory before the stream and archive are
                // disposed, so the returned objects do not depend on either.
                using (Stream akim = entry.Open())
                {
                    return KmlAyikla(XDocument.Load(akim), hedefSistem,
                                     hedefDilim, tabakaBul);
                }
            }
        }

        /// <summary>
        /// All element matching uses LocalName, so KML with or without a namespace is read the same
        /// way. Objects are returned in document order, placemark by placemark.
        /// </summary>
        public static List<CizimNesnesi> KmlAyikla(XDocument belge,
                                                   ProjeksiyonSistemi hedefSistem,
                                                   DilimBilgisi? hedefDilim,
                                                   Func<string, Color, Tabaka> tabakaBul = null)
        {
            List<CizimNesnesi> sonuc = new List<CizimNesnesi>();
            // Style colours are collected once for the whole document, because styleUrl references
            // may point to styles defined anywhere in it.
            Dictionary<string, Color> stilRenkleri = StilRenkleriniOku(belge);
            // Shared across placemarks so that tabakaBul is called only once per folder name
            // within one call.
            Dictionary<string, Tabaka> katlanmisTabakalar =
                new Dictionary<string, Tabaka>();

            foreach (XElement pm in belge.Descendants().Where(
                         e => e.Name.LocalName == "Placemark"))
            {
                string ad = pm.Elements().FirstOrDefault(
                    e => e.Name.LocalName == "name")?.Value;

                // Marks where this placemark's objects begin in sonuc, so TabakayaKoy touches only
                // the objects added below.
                int ilkObje = sonuc.Count;
                // Descendants also finds geometries nested deeper, for example inside a
                // MultiGeometry. A placemark with several geometries yields several objects.
                List<XElement> geometriler = pm.Descendants().Where(e =>
                    e.Name.LocalName == "Point" || e.Name.LocalName == "LineString" ||
                    e.Name.LocalName == "Polygon").ToList();
                // Placemark'ta tek bir Point varsa adi yazi olarak da eklenir.
                bool tektekNoktalar = geometriler.Count(e => e.Name.LocalName == "Point") == 1;

                foreach (XElement geo in geometriler)
                {
                    switch (geo.Name.LocalName)
                    {
                        case "Point":
                            List<(double, double, double)> noktaList =
                                KoordinatlariOku(geo, hedefSistem, hedefDilim);
                            // When no coordinate survived parsing or projection, this skips to the
                            // next geometry of the same placemark.
                            if (noktaList.Count == 0) continue;
                            (double x, double y, double z) nokta = noktaList[0];

                            sonuc.Add(new NoktaNesnesi { X = nokta.x, Y = nokta.y, Z = nokta.z });

                            // Placemark adi, otomatik uretilmis bir sira adi degilse
                            // noktanin konumunda ayri bir yazi olarak eklenir.
                            if (tektekNoktalar && !string.IsNullOrWhiteSpace(ad) &&
                                !OtomatikUretilenIsimMi(pm, ad))
                            {
                                // The label uses a fixed height of 1.5 and sits at the same
                                // projected position as the point.
                                sonuc.Add(new YaziNesnesi
                                {
                                    KonumX     = nokta.x,
                                    KonumY     = nokta.y,
                                    KonumZ     = nokta.z,
                                    Metin      = ad,
                                    Yukseklik  = 1.5
                                });
                            }
                            break;

                        case "LineString":
                            // <LineString> kendi icinde alt eleman olarak <coordinates> tasir.
                            HatEkle(KoordinatlariOku(geo, hedefSistem, hedefDilim), false, sonuc);
                            break;

                        case "Polygon":
                            // Genelde halka var; ancak delik icin ek inner ring de olabilir.
                            foreach (XElement dis in geo.Descendants().Where(
                                         e => e.Name.LocalName == "LinearRing"))
                            {
                                // Every LinearRing, outer or inner, becomes its own closed
                                // polyline. Inner rings are not linked to their outer ring.
                                HatEkle(KoordinatlariOku(dis, hedefSistem, hedefDilim), true, sonuc);
                            }
                            break;
                    }
                }

                // Skipped when there is no callback or this placemark produced no objects. In that
                // case the objects keep the layer and colour they were created with.
                if (tabakaBul != null && sonuc.Count > ilkObje)
                {
                    TabakayaKoy(pm, sonuc, ilkObje, stilRenkleri,
                                katlanmisTabakalar, tabakaBul);
                }
            }
            return sonuc;
        }

        /// <summary>
        /// Placemark'tan uretilen objeler, en yakin ust <c>Folder</c>'in adiyla
        /// bulunan tabakaya konur. Placemark'in <c>styleUrl</c> stili tabaka
        /// renginden farkliysa objelere <see cref="CizimNesnesi.OzelRenk"/>
        /// yazilir, aksi halde null.
        /// </summary>
        private static void TabakayaKoy(XElement pm,
                                        List<CizimNesnesi> sonuc, int ilkObje,
                                        Dictionary<string, Color> stilRenkleri,
                                        Dictionary<string, Tabaka> katlanmisTabakalar,
                                        Func<string, Color, Tabaka> tabakaBul)
        {
            // Takes the name of the nearest enclosing Folder, trimmed. Placemarks outside any
            // folder, or in a folder with an empty name, are left unchanged.
            string adimi = pm.Ancestors().FirstOrDefault(
                               e => e.Name.LocalName == "Folder")?
                            .Elements().FirstOrDefault(
                                e => e.Name.LocalName == "name")?.Value?.Trim();
            if (string.IsNullOrEmpty(adimi)) return;

            // A local reference such as "#kirmizi" becomes "kirmizi". Only ids that
            // StilRenkleriniOku found can give a colour.
            string styleUrl = pm.Elements().FirstOrDefault(
                                  e => e.Name.LocalName == "styleUrl")?.Value
                              ?.Trim().TrimStart('#');

            Color? stilRengi = null;
            if (styleUrl != null && stilRenkleri.TryGetValue(styleUrl, out Color renk))
                stilRengi = renk;

            // The first placemark seen in a folder decides the colour passed to tabakaBul. It
            // falls back to black when that placemark has no resolvable style.
            if (!katlanmisTabakalar.TryGetValue(adimi, out Tabaka tabaka))
            {
                tabaka = tabakaBul(adimi, stilRengi ?? Color.Black);
                katlanmisTabakalar[adimi] = tabaka;
            }

            // Compared by ARGB value. For example, with a red layer, a blue-styled placemark gets
            // blue as OzelRenk, while a red-styled one gets null.
            Color? ozelRenk = (stilRengi.HasValue &&
                               stilRengi.Value.ToArgb() != tabaka.Renk.ToArgb())
                ? stilRengi
                : null;

            for (int i = ilkObje; i < sonuc.Count; i++)
            {
                sonuc[i].Tabaka    = tabaka;
                sonuc[i].OzelRenk  = ozelRenk;
            }
        }

        /// <summary>
        /// KML'deki &lt;Style id="..."&gt; tanimlarindan LineStyle/PolyStyle/
        /// IconStyle/LabelStyle &lt;color&gt; degerini okur
        /// (KML sozdizimi <c>aabbggrr</c>).
        /// </summary>
        private static Dictionary<string, Color> StilRenkleriniOku(XDocument belge)
        {
            Dictionary<string, Color> sonuc =
                new Dictionary<string, Color>();

            // Style elements without an id are skipped because nothing could reference them. If
            // two styles share an id, the later one overwrites the earlier.
            foreach (XElement style in belge.Descendants()
                .Where(e => e.Name.LocalName == "Style"))
            {
                string id = style.Attributes()
                    .FirstOrDefault(a => a.Name.LocalName == "id")?.Value;
                if (string.IsNullOrEmpty(id)) continue;

                // The order sets precedence: the first of these sub-styles with a parsable colour
                // decides the style's colour, and the rest are ignored.
                foreach (string tur in new[] { "LineStyle", "PolyStyle", "IconStyle", "LabelStyle" })
                {
                    XElement stilEl = style.Elements()
                        .FirstOrDefault(e => e.Name.LocalName == tur);
                    string renkMetni = stilEl?.Elements()
                        .FirstOrDefault(e => e.Name.LocalName == "color")?.Value;
                    if (KmlRengiCoz(renkMetni, out Color renk))
                    {
                        sonuc[id] = renk;
                        break;
                    }
                }
            }
            return sonuc;
        }

        private static bool KmlRengiCoz(string metin, out Color renk)
        {
            renk = Color.Black;
            metin = metin?.Trim();
            // Accepts exactly eight hex digits after trimming. Anything else returns false and
            // leaves renk black.
            if (string.IsNullOrEmpty(metin) || metin.Length != 8 ||
                !uint.TryParse(metin, NumberStyles.HexNumber,
                               CultureInfo.InvariantCulture, out uint aabbggrr))
                return false;

            // The top byte (alpha) is discarded. Blue sits in the second byte and red in the
            // lowest. For example, "ff0000ff" gives r=255, g=0, b=0, which is red.
            int b  = (int)((aabbggrr >> 16) & 0xFF);
            int g  = (int)((aabbggrr >> 8) & 0xFF);
            int r  = (int)(aabbggrr & 0xFF);

            // Beyaza yakin tonlar siyaha indirgenir.
            renk = (r >= 240 && g >= 240 && b >= 240) ? Color.Black : Color.FromArgb(r, g, b);
            // A returned colour is always opaque, since FromArgb with three components uses full
            // alpha.
            return true;
        }

        /// <summary>
        /// Bir Placemark'in <c>name</c>'i, en yakin ust <c>Folder</c> adinin
        /// boslukla ayrilmis sira numarali bir kopyasi mi? (or. klasor "Nokta",
        /// ad "Nokta 1"). Bu tur adlar anlamli bir etiket degil, sira sayacidir.
        /// </summary>
        private static bool OtomatikUretilenIsimMi(XElement placemark, string ad)
        {
            // Unlike TabakayaKoy, the folder name is not trimmed here, so surrounding whitespace
            // in it will prevent a match.
            string tabaka = placemark.Ancestors()
                .FirstOrDefault(e => e.Name.LocalName == "Folder")?.Elements()
                .FirstOrDefault(e => e.Name.LocalName == "name")?.Value;
            if (string.IsNullOrEmpty(tabaka)) return false;
            // The folder name is escaped so it matches literally. For folder "Nokta", the names
            // "Nokta 12" and "Nokta  3" match, while "Nokta1" and "Nokta A" do not.
            return Regex.IsMatch(ad, "^" + Regex.Escape(tabaka) + @"\s+\d+$");
        }

        private static void HatEkle(List<(double, double, double)> noktalar, bool halka, List<CizimNesnesi> sonuc)
        {
            // An open LineString with more than three points whose first and last points are
            // identical in x, y and z is treated as closed. For example, A,B,C,A becomes a closed
            // triangle, while A,B,A stays open.
            if (!halka && noktalar.Count > 3 &&
                noktalar[0].Item1 == noktalar[noktalar.Count - 1].Item1 &&
                noktalar[0].Item2 == noktalar[noktalar.Count - 1].Item2 &&
                noktalar[0].Item3 == noktalar[noktalar.Count - 1].Item3)
            {
                halka = true;
            }

            // The repeated closing vertex is removed because the Kapali flag already closes the
            // shape. Rings from Polygons reach here with halka already true.
            if (halka && noktalar.Count > 1 &&
                noktalar[0].Item1 == noktalar[noktalar.Count - 1].Item1 &&
                noktalar[0].Item2 == noktalar[noktalar.Count - 1].Item2 &&
                noktalar[0].Item3 == noktalar[noktalar.Count - 1].Item3)
            {
                noktalar.RemoveAt(noktalar.Count - 1);
            }

            // Fewer than two points cannot form a line, so nothing is added. This includes a ring
            // that shrank to one point after its closing duplicate was removed.
            if (noktalar.Count < 2) return;

            // Only an open two-point path becomes a single line. A closed two-point shape still
            // becomes a closed polyline.
            if (noktalar.Count == 2 && !halka)
            {
                var (x0, y0, z0) = noktalar[0];
                var (x1, y1, z1) = noktalar[1];
                sonuc.Add(new CizgiNesnesi
                {
                    BaslangicX = x0, BaslangicY = y0, BaslangicZ = z0,
                    BitisX = x1, BitisY = y1, BitisZ = z1
                });
                return;
            }

            CokluDogruNesnesi cd = new CokluDogruNesnesi { Kapali = halka };
            foreach (var (x, y, z) in noktalar)
                cd.Koseler.Add(new CokluDogruKosesi { X = x, Y = y, Z = z });

            sonuc.Add(cd);
        }

        /// <summary>
        /// Reads only a direct coordinates child of the given element. X and Y come from the
        /// projection, while Z is the raw KML altitude.
        /// </summary>
        private static List<(double x, double y, double z)> KoordinatlariOku(
            XElement icerenEleman, ProjeksiyonSistemi hedefSistem, DilimBilgisi? hedefDilim)
        {
            List<(double, double, double)> sonuc = new List<(double, double, double)>();
            XElement coords = icerenEleman.Elements().FirstOrDefault(
                e => e.Name.LocalName == "coordinates");
            if (coords == null) return sonuc;

            // Whitespace separates tuples and commas separate components. For example,
            // "30.5,39.9,100 31,40" gives two tuples, the second with altitude 0.
            foreach (string parca in coords.Value.Split(
                         new[] { ' ', '\r', '\n', '\t' },
                         StringSplitOptions.RemoveEmptyEntries))
            {
                string[] s = parca.Split(',');
                // KML sirasi: boylam, enlem, [yukseklik]
                if (s.Length >= 2 &&
                    double.TryParse(s[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double boylam) &&
                    double.TryParse(s[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double enlem))
                {
                    double z = 0;
                    // If the altitude fails to parse, TryParse leaves z at 0.
                    if (s.Length >= 3) double.TryParse(s[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);

                    // The source is always geographic with no zone. A point that the converter
                    // reports as not convertible is dropped rather than failing the read.
                    if (KoordinatDonusturucu.Donustur(
                            ProjeksiyonSistemi.Cografi, null, boylam, enlem,
                            hedefSistem, hedefDilim, out double eksenX, out double eksenY))
                    {
                        sonuc.Add((eksenX, eksenY, z));
                    }
                }
            }
            return sonuc;
        }
    }
}
