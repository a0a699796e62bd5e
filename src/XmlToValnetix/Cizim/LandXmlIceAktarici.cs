/*
 * Reads a LandXML file into one LandXmlIcerigi holding surfaces, alignments, CgPoints, feature
 * lines and counts of elements that are not imported. Surfaces are read first through
 * YuzeyNoktalari so that alignment profiles can be linked to surface names by their name pattern.
 * Each Alignment is copied into a standalone single-alignment document and deserialized with
 * XmlSerializer before GuzergahCizici builds it. Feature lines are built from CoordGeom elements
 * plus Location elevation points as polyline vertices with bulges. Per-item problems go to
 * Hatalar; a root element other than LandXML throws InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace XmlToValnetix.Cizim
{
    public static class LandXmlIceAktarici
    {
        /// <summary>
        /// Namespace that TekGuzergahliLandXml moves every copied element into, so the namespace
        /// the source file used, or the lack of one, does not reach the serializer.
        /// </summary>
        private static readonly XNamespace ModelAdAlani = "http://www.landxml.org/schema/LandXML-1.2";

        /// <summary>
        /// Built once and shared by every alignment read, so the serializer for the LandXML type is
        /// not constructed again for each alignment.
        /// </summary>
        private static readonly XmlSerializer Serilestirici = new XmlSerializer(typeof(LandXML));

        /// <summary>
        /// Whitespace separators for coordinate text; with RemoveEmptyEntries, runs of spaces and
        /// line breaks count as a single separator.
        /// </summary>
        private static readonly char[] Ayiricilar = { ' ', '\t', '\r', '\n' };

        /// <summary>
        /// Matches "&lt;name&gt; - Surface (n)" or "&lt;name&gt; - &lt;number&gt;", each with an
        /// optional trailing " (n)". Group 1 is the surface name and group 2 succeeds only for the
        /// numeric form: "EG - 12.5 (1)" gives "EG" and "12.5", while "EG - Surface (1)" gives "EG"
        /// with group 2 failed.
        /// </summary>
        private static readonly Regex CivilProfilAdi = new Regex(
            @"^(.+) - (?:Surface \(\d+\)|([-+]?\d+(?:\.\d+)?))(?: \(\d+\))?$",
            RegexOptions.Compiled);

        /// <summary>
        /// Largest plan distance at which a Location still counts as lying on a feature line
        /// element; farther points are reported and skipped.
        /// </summary>
        private const double KotNoktasiToleransi = 0.05;

        /// <summary>
        /// One plan element of a feature line. It is a chord when Merkez is null and an arc
        /// otherwise. Each entry in Kirilmalar is {ratio along element, x, y, z}.
        /// </summary>
        private sealed class Parca
        {
            public double[] Bas;

            public double[] Bit;

            public double[] Merkez;

            public bool Sola;

            public readonly List<double[]> Kirilmalar = new List<double[]>();

            /// <summary>
            /// Signed sweep from Bas to Bit around Merkez: in (0, 2π] for counterclockwise, in
            /// [-2π, 0) for clockwise. Coincident ends give a full circle instead of zero. Example:
            /// start at 0 and end at π/2 clockwise gives π/2 - 2π = -3π/2. Merkez must be set.
            /// </summary>
            public double Supurme()
            {
                double acı = Math.Atan2(Bit[1] - Merkez[1], Bit[0] - Merkez[0])
                           - Math.Atan2(Bas[1] - Merkez[1], Bas[0] - Merkez[0]);
                if (Sola)
                {
                    while (acı <= 0)
                    {
                        acı += 2 * Math.PI;
                    }

                    while (acı > 2 * Math.PI)
                    {
                        acı -= 2 * Math.PI;
                    }
                }
                else
                {
                    while (acı >= 0)
                    {
                        acı -= 2 * Math.PI;
                    }

                    while (acı < -2 * Math.PI)
                    {
                        acı += 2 * Math.PI;
                    }
                }

                return acı;
            }

            /// <summary>
            /// Returns the distance from (x, y) to the element and sets oran to the position along
            /// it. For a chord the projection is clamped to [0, 1], so points beyond an end are
            /// measured to that end. A near-zero-length chord gives oran 0. Example: Bas (0,0), Bit
            /// (10,0), point (4,3) gives oran 0.4 and distance 3.
            /// </summary>
            public double Uzaklik(double x, double y, out double oran)
            {
                if (Merkez == null)
                {
                    double dx = Bit[0] - Bas[0], dy = Bit[1] - Bas[1];
                    double u = dx * dx + dy * dy;
                    oran = u < 1e-18 ? 0
                        : Math.Max(0, Math.Min(1, ((x - Bas[0]) * dx + (y - Bas[1]) * dy) / u));
                    double ex = Bas[0] + oran * dx - x, ey = Bas[1] + oran * dy - y;
                    return Math.Sqrt(ex * ex + ey * ey);
                }

                double supurme = Supurme();
                double yarıçap = Math.Sqrt((Bas[0] - Merkez[0]) * (Bas[0] - Merkez[0])
                                         + (Bas[1] - Merkez[1]) * (Bas[1] - Merkez[1]));
                double açı = Math.Atan2(y - Merkez[1], x - Merkez[0])
                           - Math.Atan2(Bas[1] - Merkez[1], Bas[0] - Merkez[0]);
                // Angle of the point from Bas, measured in the arc's own direction and normalised
                // to [0, 2π) for counterclockwise or (-2π, 0] for clockwise. It therefore has the
                // sign of the sweep, and the ratio is never negative. Example: a counterclockwise
                // sweep of π/2 with the point at π/4 gives oran 0.5.
                açı = Sola ? ((açı % (2 * Math.PI)) + 2 * Math.PI) % (2 * Math.PI)
                    : -(((-açı % (2 * Math.PI)) + 2 * Math.PI) % (2 * Math.PI));
                oran = açı / supurme;
                // Points outside the arc's angular span return MaxValue so they never win the
                // nearest-element search in KotNoktalariniYerlestir. A point just before Bas wraps
                // to nearly 2π and lands here too.
                if (oran > 1)
                {
                    return double.MaxValue;
                }

                // For an arc, the distance is the radial gap between the point's distance from the
                // centre and the radius.
                double lx = x - Merkez[0], ly = y - Merkez[1];
                return Math.Abs(Math.Sqrt(lx * lx + ly * ly) - yarıçap);
            }
        }

        /// <summary>
        /// tabakaBul turns layer names into Tabaka objects. It is called with CgPoints group names
        /// and with feature line "layer" property values.
        /// </summary>
        public static LandXmlIcerigi Oku(string yol, Func<string, Tabaka> tabakaBul)
        {
            XDocument xDok = XDocument.Load(yol);
            var kok = xDok.Root;
            if (kok == null || kok.Name.LocalName != "LandXML")
            {
                throw new InvalidDataException("Bu bir LandXML dosyası değil.");
            }

            var sonuc = new LandXmlIcerigi();
            // Noktası olmayan yüzey nesneye dönüşmez.
            sonuc.Yuzeyler.AddRange(YuzeyNoktalari.Oku(yol).Where(y => y.Noktalar.Count > 0));

            // The invariant culture is set only while alignments are read. The finally block
            // restores the caller's culture even if reading throws.
            var kültür = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Only surfaces that kept at least one point are candidates for profile linking.
                var yüzeyAdları = new HashSet<string>(sonuc.Yuzeyler.Select(y => y.Ad));
                foreach (var alignment in Ogeler(kok, "Alignments").SelectMany(a => Ogeler(a, "Alignment")))
                {
                    GuzergahOku(alignment, yüzeyAdları, sonuc);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = kültür;
            }

            NoktalariOku(kok, tabakaBul, sonuc);
            FeatureLinelariOku(kok, tabakaBul, sonuc);
            AktarilmayanlariSay(kok, sonuc);
            return sonuc;
        }

        /// <summary>
        /// Looks at direct children only and compares local names, so elements in any namespace, or
        /// in none, are found.
        /// </summary>
        private static IEnumerable<XElement> Ogeler(XElement üst, string ad) =>
            üst.Elements().Where(e => e.Name.LocalName == ad);

        /// <summary>
        /// Returns null when the child is missing; callers rely on ?. for that case.
        /// </summary>
        private static XElement Oge(XElement üst, string ad) => Ogeler(üst, ad).FirstOrDefault();

        /// <summary>
        /// Each alignment is deserialized in isolation, so a failure is recorded in Hatalar under
        /// the alignment's name and the remaining alignments are still read. The inner exception's
        /// message is preferred because XmlSerializer wraps read errors in
        /// InvalidOperationException.
        /// </summary>
        private static void GuzergahOku(XElement alignment, HashSet<string> yüzeyAdları, LandXmlIcerigi sonuc)
        {
            var ad = (string)alignment.Attribute("name") ?? "(adsız)";
            try
            {
                LandXML belge;
                using (var okuyucu = TekGuzergahliLandXml(alignment).CreateReader())
                {
                    belge = (LandXML)Serilestirici.Deserialize(okuyucu);
                }

                var guzergah = GuzergahCizici.GuzergahOlustur(belge);
                // An alignment that yields no horizontal elements is reported and not added to the
                // result.
                if (guzergah == null || guzergah.Parcalar.Count == 0)
                {
                    sonuc.Hatalar.Add("Güzergah " + ad + ": yatay geometri yok.");
                    return;
                }

                BoykesitleriYuzeyeBagla(guzergah, yüzeyAdları);
                sonuc.Guzergahlar.Add(guzergah);
                // Counts ProfAlign elements across all Profile children of the alignment; only a
                // warning is added, and the alignment is kept.
                if (Ogeler(alignment, "Profile").SelectMany(p => Ogeler(p, "ProfAlign")).Count() > 1)
                {
                    sonuc.Hatalar.Add("Güzergah " + ad + ": birden fazla proje profili var, yalnızca biri alındı.");
                }
            }
            catch (Exception hata)
            {
                sonuc.Hatalar.Add("Güzergah " + ad + ": " + (hata.InnerException ?? hata).Message);
            }
        }

        /// <summary>
        /// Deep-copies the alignment so the loaded tree is left untouched. CrossSects are dropped
        /// from the copy; AktarilmayanlariSay counts them instead. Every element is then renamed
        /// into ModelAdAlani and wrapped in LandXML/Alignments as the serializer's root.
        /// </summary>
        private static XElement TekGuzergahliLandXml(XElement alignment)
        {
            var alignmentSurumu = new XElement(alignment);
            foreach (var enkesitler in Ogeler(alignmentSurumu, "CrossSects").ToList())
            {
                enkesitler.Remove();
            }

            foreach (var eleman in alignmentSurumu.DescendantsAndSelf())
            {
                eleman.Name = ModelAdAlani + eleman.Name.LocalName;
            }

            // Leftover xmlns declarations would name the old namespace while the elements now use
            // ModelAdAlani, so they are removed. Unprefixed attributes stay in no namespace.
            alignmentSurumu.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            return new XElement(ModelAdAlani + "LandXML", new XElement(ModelAdAlani + "Alignments", alignmentSurumu));
        }

        /// <summary>
        /// A profile is linked only when its name matches the pattern and group 1 is a known
        /// surface name. Ofset is set only for the numeric form. Example: "EG - -5 (2)" with
        /// surface "EG" gives YuzeyAdi "EG" and Ofset -5.
        /// </summary>
        private static void BoykesitleriYuzeyeBagla(GuzergahNesnesi guzergah, HashSet<string> yüzeyAdları)
        {
            foreach (var boykesit in guzergah.Boykesitler)
            {
                var eşleşme = CivilProfilAdi.Match(boykesit.Ad ?? "");
                if (eşleşme.Success && yüzeyAdları.Contains(eşleşme.Groups[1].Value))
                {
                    boykesit.YuzeyAdi = eşleşme.Groups[1].Value;
                    if (eşleşme.Groups[2].Success)
                    {
                        boykesit.Ofset = double.Parse(eşleşme.Groups[2].Value, CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Parses whitespace-separated numbers with the invariant culture. It returns null if there
        /// are fewer than two numbers or either of the first two fails to parse. A missing or
        /// unparsable third number leaves z at 0, and extra numbers are ignored.
        /// </summary>
        private static double[] NoktaCoz(string metin)
        {
            var parça = (metin ?? "").Split(Ayiricilar, StringSplitOptions.RemoveEmptyEntries);
            if (parça.Length < 2
                || !double.TryParse(parça[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                || !double.TryParse(parça[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
            {
                return null;
            }

            double z = 0;
            if (parça.Length >= 3)
            {
                double.TryParse(parça[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);
            }

            // The second number comes first: "100 200 5" gives {200, 100, 5}.
            return new[] { y, x, z };
        }

        /// <summary>
        /// Works in two passes over all CgPoints groups. The first pass creates every point and
        /// indexes it by name. The second pass gives each named group's layer to the points it
        /// references by pntRef or name, so a group can refer to a point defined in another group.
        /// With duplicate names both points are added, but references resolve to the later one.
        /// </summary>
        private static void NoktalariOku(XElement kok, Func<string, Tabaka> tabakaBul, LandXmlIcerigi sonuc)
        {
            var sözlük = new Dictionary<string, NoktaNesnesi>();
            var cgPoints = Ogeler(kok, "CgPoints").ToList();
            foreach (var cgPoints2 in cgPoints)
            {
                foreach (var nokta in Ogeler(cgPoints2, "CgPoint"))
                {
                    var xyz = NoktaCoz(nokta.Value);
                    if (xyz == null)
                    {
                        continue;
                    }

                    // The last fallback name is the point's position in the result list, counted
                    // from 1.
                    var ad = (string)nokta.Attribute("name") ?? (string)nokta.Attribute("oID")
                        ?? (sonuc.Noktalar.Count + 1).ToString();
                    var nesne = new NoktaNesnesi
                    {
                        X = xyz[0], Y = xyz[1], Z = xyz[2],
                        NoktaAdi = ad,
                        Kod = (string)nokta.Attribute("code") ?? (string)nokta.Attribute("desc") ?? "",
                    };
                    sonuc.Noktalar.Add(nesne);
                    sözlük[ad] = nesne;
                }
            }

            foreach (var cgPoints2 in cgPoints)
            {
                var tabakaAdı = (string)cgPoints2.Attribute("name");
                if (string.IsNullOrWhiteSpace(tabakaAdı))
                {
                    continue;
                }

                // tabakaBul is called once for each named group, even when none of its references
                // resolve.
                var tabaka = tabakaBul(tabakaAdı);
                foreach (var nokta in Ogeler(cgPoints2, "CgPoint"))
                {
                    var referans = (string)nokta.Attribute("pntRef") ?? (string)nokta.Attribute("name");
                    if (referans != null && sözlük.TryGetValue(referans, out var nokta2))
                    {
                        nokta2.Tabaka = tabaka;
                    }
                }
            }
        }

        private static void FeatureLinelariOku(XElement kok, Func<string, Tabaka> tabakaBul, LandXmlIcerigi sonuc)
        {
            var ŞekilSayacı = new Dictionary<string, int>();
            foreach (var plan in Ogeler(kok, "PlanFeatures").SelectMany(p => Ogeler(p, "PlanFeature")))
            {
                // Properties are gathered from every Feature child; Özellik returns the value of
                // the first property whose label matches, or null.
                var özellikler = Ogeler(plan, "Feature").SelectMany(f => Ogeler(f, "Property")).ToList();
                string Özellik(string etiket) =>
                    (string)özellikler.FirstOrDefault(o => (string)o.Attribute("label") == etiket)?.Attribute("value");

                var tür = Özellik("site") ?? "Feature Line";
                ŞekilSayacı.TryGetValue(tür, out var sayı);
                ŞekilSayacı[tür] = ++sayı;
                var ad = (string)plan.Attribute("name");
                if (string.IsNullOrWhiteSpace(ad))
                {
                    ad = tür + " " + sayı;
                }

                var geometri = Oge(plan, "CoordGeom");
                // Without CoordGeom the element list is empty. Every Location is then reported as
                // off the line, and the feature ends with a "geometri yok" error.
                var parcalar = geometri == null ? new List<Parca>() : ParcalariOku(geometri, ad, sonuc);
                KotNoktalariniYerlestir(plan, parcalar, ad, sonuc);
                var nesne = FeatureLineKur(parcalar);
                if (nesne == null)
                {
                    sonuc.Hatalar.Add("Feature line " + ad + ": geometri yok.");
                    continue;
                }

                nesne.Ad = ad;
                var katman = Özellik("layer");
                if (!string.IsNullOrWhiteSpace(katman))
                {
                    nesne.Tabaka = tabakaBul(katman);
                }

                sonuc.FeatureLinelar.Add(nesne);
            }
        }

        /// <summary>
        /// Makes one Parca per CoordGeom child. Elements with unreadable ends are skipped with an
        /// error. A Curve without a readable centre, and any kind other than Line or Curve, is kept
        /// as a chord with a warning.
        /// </summary>
        private static List<Parca> ParcalariOku(XElement geometri, string ad, LandXmlIcerigi sonuc)
        {
            var liste = new List<Parca>();
            foreach (var parça in geometri.Elements())
            {
                // Ayrım yalnızca elemanın adıyla yapılır.
                var p = new Parca
                {
                    Bas = NoktaCoz(Oge(parça, "Start")?.Value),
                    Bit = NoktaCoz(Oge(parça, "End")?.Value),
                };
                if (p.Bas == null || p.Bit == null)
                {
                    sonuc.Hatalar.Add("Feature line " + ad + ": " + parça.Name.LocalName + " elemanının uçları okunamadı.");
                    continue;
                }

                if (parça.Name.LocalName == "Curve")
                {
                    p.Merkez = NoktaCoz(Oge(parça, "Center")?.Value);
                    // Only an exact "ccw" gives counterclockwise; a missing or different rot value
                    // is taken as clockwise.
                    p.Sola = (string)parça.Attribute("rot") == "ccw";
                    if (p.Merkez == null)
                    {
                        sonuc.Hatalar.Add("Feature line " + ad + ": kurp merkezi okunamadı, kiriş olarak alındı.");
                    }
                }
                else if (parça.Name.LocalName != "Line")
                {
                    sonuc.Hatalar.Add("Feature line " + ad + ": " + parça.Name.LocalName + " elemanı kiriş olarak alındı.");
                }

                liste.Add(p);
            }

            return liste;
        }

        /// <summary>
        /// Each Location goes to the nearest element; the strict comparison keeps the first element
        /// on ties. A point at a ratio within 1e-6 of either end is dropped without a message, and
        /// its z is not used.
        /// </summary>
        private static void KotNoktalariniYerlestir(XElement plan, List<Parca> parcalar, string ad, LandXmlIcerigi sonuc)
        {
            foreach (var konum in Ogeler(plan, "Location"))
            {
                var xyz = NoktaCoz(konum.Value);
                if (xyz == null)
                {
                    continue;
                }

                Parca en_yakin = null;
                var uzaklık = double.MaxValue;
                var oran = 0.0;
                foreach (var p in parcalar)
                {
                    var d = p.Uzaklik(xyz[0], xyz[1], out var o);
                    if (d < uzaklık)
                    {
                        (uzaklık, en_yakin, oran) = (d, p, o);
                    }
                }

                // en_yakin stays null when there are no elements or every arc rejected the point
                // with MaxValue.
                if (en_yakin == null || uzaklık > KotNoktasiToleransi)
                {
                    sonuc.Hatalar.Add("Feature line " + ad + ": bir kot noktası hattın üzerinde değil, atlandı.");
                }
                else if (oran > 1e-6 && oran < 1 - 1e-6)
                {
                    // Yalnızca elemanın ortasındaki kot noktaları kırılma olur; uçtaki nokta yeni bir eleman istemez.
                    en_yakin.Kirilmalar.Add(new[] { oran, xyz[0], xyz[1], xyz[2] });
                }
            }
        }

        /// <summary>
        /// Bulge is tan(sweep × Δratio / 4), so breaks split an arc in proportion to their ratios,
        /// and chords get 0. Example: a counterclockwise quarter arc gives tan(π/8) ≈ 0.414. With a
        /// break at 0.5 it gives two vertices of tan(π/16) ≈ 0.199 each.
        /// </summary>
        private static FeatureLineNesnesi FeatureLineKur(List<Parca> parcalar)
        {
            if (parcalar.Count == 0)
            {
                return null;
            }

            var nesne = new FeatureLineNesnesi();
            foreach (var p in parcalar)
            {
                var noktalar = new List<double[]> { new[] { 0.0, p.Bas[0], p.Bas[1], p.Bas[2] } };
                noktalar.AddRange(p.Kirilmalar.OrderBy(k => k[0]));
                noktalar.Add(new[] { 1.0, p.Bit[0], p.Bit[1], p.Bit[2] });
                var supurme = p.Merkez != null ? p.Supurme() : 0.0;
                for (var i = 0; i + 1 < noktalar.Count; i++)
                {
                    // For the first point of an element, the previous element's end vertex is
                    // reused when it lies within 1e-6, and its bulge is overwritten. That vertex
                    // keeps the previous element's Z. If the ends do not meet, a new vertex is
                    // added, and the previous end keeps its default bulge.
                    var son = nesne.Koseler.Count > 0 ? nesne.Koseler[nesne.Koseler.Count - 1] : null;
                    if (son == null || i > 0 || Math.Abs(son.X - noktalar[i][1]) > 1e-6
                        || Math.Abs(son.Y - noktalar[i][2]) > 1e-6)
                    {
                        son = new CokluDogruKosesi { X = noktalar[i][1], Y = noktalar[i][2], Z = noktalar[i][3] };
                        nesne.Koseler.Add(son);
                    }

                    son.Bulge = Math.Tan(supurme * (noktalar[i + 1][0] - noktalar[i][0]) / 4);
                }

                // Closes each element with its Bit vertex; the next element may reuse it as its
                // start.
                nesne.Koseler.Add(new CokluDogruKosesi { X = p.Bit[0], Y = p.Bit[1], Z = p.Bit[2] });
            }

            // Son köşe ilk köşeyle çakışıyorsa hat kapalı sayılır.
            if (nesne.Koseler.Count > 2)
            {
                var ilk = nesne.Koseler[0];
                var son = nesne.Koseler[nesne.Koseler.Count - 1];
                if (Math.Abs(ilk.X - son.X) < 1e-6 && Math.Abs(ilk.Y - son.Y) < 1e-6)
                {
                    // The vertex before the removed duplicate already holds the bulge of the last
                    // segment, which becomes the closing segment.
                    nesne.Koseler.RemoveAt(nesne.Koseler.Count - 1);
                    nesne.Kapali = true;
                }
            }

            return nesne;
        }

        /// <summary>
        /// Adds "count label" entries only for nonzero counts. Pipe networks are counted by their
        /// Pipes and Structs groups, not by individual pipes. GradeModel is counted as a direct
        /// child of the root.
        /// </summary>
        private static void AktarilmayanlariSay(XElement kok, LandXmlIcerigi sonuc)
        {
            void Ekle(int adet, string ad)
            {
                if (adet > 0)
                {
                    sonuc.Aktarilmayanlar.Add(adet + " " + ad);
                }
            }

            var alignmentler = Ogeler(kok, "Alignments").SelectMany(a => Ogeler(a, "Alignment")).ToList();
            Ekle(Ogeler(kok, "Roadways").SelectMany(r => Ogeler(r, "Roadway")).Count(), "koridor kaydı (LandXML'de tanımı yok)");
            Ekle(alignmentler.SelectMany(a => Ogeler(a, "CrossSects")).SelectMany(c => Ogeler(c, "CrossSect")).Count(), "tasarım enkesiti");
            Ekle(Ogeler(kok, "Parcels").SelectMany(p => Ogeler(p, "Parcel")).Count(), "parsel");
            Ekle(Ogeler(kok, "PipeNetworks").SelectMany(p => Ogeler(p, "Pipes").Concat(Ogeler(p, "Structs"))).Count(), "boru ağı bölümü");
            Ekle(Ogeler(kok, "GradeModel").Count(), "grading modeli");
        }
    }
}
