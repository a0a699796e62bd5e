/*
 * Turns a KTB text file back into a LandXML alignment. GetirXmlData reads the file into sections
 * keyed by each whole trimmed "$" header line, keeping the leading type code only for $ELEMENTS
 * rows; "$SON" ends the current section. The collected rows then go to YatayGeometri for
 * horizontal items, DuseyOgesi for profile items and Istasyon for cant stations. LandXmlOlustur
 * only names the alignment and wraps it in a document. Numbers are written with the invariant
 * culture and the "R" format so they survive a round trip as text.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace XmlToValnetix
{
    /// <summary>
    /// VALNETIX (KTB) güzergah dosyasını LandXML güzergahına geri çevirir; <see cref="VALNETIXIcerigi"/>'nin tersi.
    /// $KM0 başlangıç kilometresi, $ELEMENTS yatay geometri (LN/AR/SP), $DUSEY düşey geometri, $DEVER dever okunur.
    /// </summary>
    public static class KTBtoXML
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Dosyayı okur, yatay/düşey geometrisi ve deveri dolu bir güzergah ekseni döndürür.</summary>
        public static LandXMLAlignmentsAlignment GetirXmlData(StreamReader okuyucu)
        {
            var bolumler = new Dictionary<string, List<double[]>>();
            var elemanlar = new List<KeyValuePair<string, double[]>>();
            List<double[]> bolum = null;
            string ad = null, satir;
            while ((satir = okuyucu.ReadLine()) != null)
            {
                // With a null separator array, Split splits on whitespace; a blank line yields no
                // fields and is skipped.
                string[] alanlar = satir.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (alanlar.Length == 0) continue;
                if (alanlar[0].StartsWith("$"))
                {
                    // The key is the whole trimmed line, so a lookup such as "$KM0" matches only a
                    // header that carries nothing else; a repeated header replaces that section's
                    // earlier rows with a new list.
                    ad = alanlar[0] == "$SON" ? null : satir.Trim();
                    bolum = ad == null ? null : (bolumler[ad] = new List<double[]>());
                    continue;
                }
                // Rows before the first header or after "$SON" belong to no section and are
                // dropped.
                if (bolum == null) continue;
                bool harfli = ad == "$ELEMENTS";
                // In $ELEMENTS the first field is the type code, so numbers start at field 1: "LN
                // 0 100 200 150 250" gives the code "LN" and {0, 100, 200, 150, 250}. Any field
                // that cannot be read throws, naming the section and the line.
                var sayilar = new double[alanlar.Length - (harfli ? 1 : 0)];
                for (int i = 0; i < sayilar.Length; i++)
                    if (!NcnDosyasi.SayiOku(alanlar[i + (harfli ? 1 : 0)], out sayilar[i]))
                        throw new InvalidDataException(ad + " bölümünde okunamayan satır: " + satir.Trim());
                if (harfli) elemanlar.Add(new KeyValuePair<string, double[]>(alanlar[0].ToUpperInvariant(), sayilar));
                else bolum.Add(sayilar);
            }
            if (elemanlar.Count == 0) throw new InvalidDataException("Dosyada yatay geometri ($ELEMENTS) yok.");

            var alignment = new LandXMLAlignmentsAlignment
            {
                staStart = bolumler.TryGetValue("$KM0", out var km0) && km0.Count > 0 ? (decimal)km0[0][0] : (decimal)elemanlar[0].Value[0],
                CoordGeom = new LandXMLAlignmentsAlignmentCoordGeom { Items = YatayGeometri(elemanlar) }
            };
            if (bolumler.TryGetValue("$DUSEY", out var dusey) && dusey.Count > 0)
                alignment.Profile = new LandXMLAlignmentsAlignmentProfile
                {
                    ProfAlign = new LandXMLAlignmentsAlignmentProfileProfAlign { Items = dusey.Select(DuseyOgesi).ToArray() }
                };
            if (bolumler.TryGetValue("$DEVER", out var dever) && dever.Count > 0)
            {
                // Satır: km1 km2 0 m1 m2; m = dever / 15, saat yönü tersinde (ccw) negatif.
                var istasyonlar = dever.Where(d => d.Length >= 5).Select(d => Istasyon(d[0], d[3])).ToList();
                double[] son = dever.Last(d => d.Length >= 5);
                istasyonlar.Add(Istasyon(son[1], son[4]));
                alignment.Cant = new LandXMLAlignmentsAlignmentCant { CantStation = istasyonlar.ToArray() };
            }
            return alignment;
        }

        /// <summary>Okunan güzergah eksenini verilen adla bir LandXML belgesine koyar.</summary>
        public static LandXML LandXmlOlustur(string ad, LandXMLAlignmentsAlignment alignment)
        {
            alignment.name = ad;
            return new LandXML { Alignments = new LandXMLAlignments { Alignment = alignment } };
        }

        static LandXMLAlignmentsAlignmentCantCantStation Istasyon(double km, double m)
        {
            return new LandXMLAlignmentsAlignmentCantCantStation
            {
                station = (decimal)km,
                appliedCant = (decimal)Math.Abs(m * 15),
                curvature = m < 0 ? "ccw" : "cw"
            };
        }

        /// <summary>km kot L 0 → PVI (L = 0) ya da parabol; km kot L 1 0 0 R → daire kurp.</summary>
        static object DuseyOgesi(double[] d)
        {
            // d[0] is the kilometre and d[1] the elevation. At least seven numbers with d[3] = 1
            // make a circular curve with radius d[6]; otherwise a positive length makes a
            // parabola, and a zero or missing length makes a PVI.
            string deger = d[0].ToString("R", Inv) + " " + d[1].ToString("R", Inv);
            double uzunluk = d.Length > 2 ? d[2] : 0;
            if (d.Length >= 7 && d[3] == 1)
                return new LandXMLAlignmentsAlignmentProfileProfAlignCircCurve { Value = deger, length = (decimal)uzunluk, radius = (decimal)d[6] };
            if (uzunluk > 0)
                return new LandXMLAlignmentsAlignmentProfileProfAlignParaCurve { Value = deger, length = (decimal)uzunluk };
            return new LandXMLAlignmentsAlignmentProfileProfAlignPVI { Value = deger };
        }

        /// <summary>
        /// Writes y before x, so the file point (x, y) = (100, 200) becomes "200 100" in the
        /// LandXML text.
        /// </summary>
        static string Nokta(double x, double y) => y.ToString("R", Inv) + " " + x.ToString("R", Inv);

        /// <summary>
        /// LN km x1 y1 x2 y2; AR km R yön 0 0 xm ym x1 y1 x2 y2 (yön -1 = ccw); SP km L A² yön ±1 x y xPI yPI w 0.
        /// Klotoidin dosyada yazmayan ucu komşu elemanın ucudur; uzunluklar sonraki elemanın kilometresinden alınır.
        /// </summary>
        static object[] YatayGeometri(List<KeyValuePair<string, double[]>> elemanlar)
        {
            // Elemanın dosyada yazan başı (bas) ya da sonu; yazmıyorsa null.
            double[] Yazan(int i, bool bas)
            {
                if (i < 0 || i >= elemanlar.Count) return null;
                double[] e = elemanlar[i].Value;
                switch (elemanlar[i].Key)
                {
                    case "LN": return bas ? new[] { e[1], e[2] } : new[] { e[3], e[4] };
                    case "AR": return bas ? new[] { e[7], e[8] } : new[] { e[9], e[10] };
                    // For a spiral, the point in e[5], e[6] is taken as the start only when the
                    // direction flag e[4] is 1, as the end only when it is -1, and never for a
                    // curve-to-curve spiral (e[9] ≠ 0).
                    default: return e[4] == (bas ? 1 : -1) && e[9] == 0 ? new[] { e[5], e[6] } : null;
                }
            }
            // A missing end is borrowed from the neighbour: an element's start falls back to the
            // previous element's written end, its end to the next one's written start, and either
            // is null when neither is written.
            double[] Bas(int i) => Yazan(i, true) ?? Yazan(i - 1, false);
            double[] Bit(int i) => Yazan(i, false) ?? Yazan(i + 1, true);

            var ogeler = new List<object>();
            for (int i = 0; i < elemanlar.Count; i++)
            {
                double[] e = elemanlar[i].Value, b = Bas(i), s = Bit(i);
                // Lengths come from the km difference to the next element; only the last element
                // derives its length from geometry further down.
                double? sonraki = i + 1 < elemanlar.Count ? elemanlar[i + 1].Value[0] - e[0] : (double?)null;
                switch (elemanlar[i].Key)
                {
                    case "LN":
                        ogeler.Add(new LandXMLAlignmentsAlignmentCoordGeomLine
                        {
                            Start = Nokta(b[0], b[1]), End = Nokta(s[0], s[1]),
                            length = (decimal)(sonraki ?? Math.Sqrt(Math.Pow(s[0] - b[0], 2) + Math.Pow(s[1] - b[1], 2)))
                        });
                        break;
                    case "AR":
                    {
                        bool ccw = e[2] < 0;
                        double a1 = Math.Atan2(b[1] - e[6], b[0] - e[5]), a2 = Math.Atan2(s[1] - e[6], s[0] - e[5]);
                        // The swept angle is wrapped into [0, 2π): for a ccw arc with a1 = 0 and
                        // a2 = -π/2 it is -π/2 + 2π = 3π/2, while the same points read as cw give
                        // π/2; the fallback length is R times this angle.
                        double aci = ccw ? a2 - a1 : a1 - a2;
                        while (aci < 0) aci += 2 * Math.PI;
                        ogeler.Add(new LandXMLAlignmentsAlignmentCoordGeomCurve
                        {
                            Start = Nokta(b[0], b[1]), Center = Nokta(e[5], e[6]), End = Nokta(s[0], s[1]),
                            radius = (decimal)e[1], length = (decimal)(sonraki ?? e[1] * aci), rot = ccw ? "ccw" : "cw"
                        });
                        break;
                    }
                    default:
                    {
                        // Basit klotoid: e[1] = L, e[2] = A² (= R·L). Kurptan kurba: e[1], e[9] iki ucun klotoid yayı (A²/R).
                        bool giris = e[4] == 1;
                        bool kurptanKurba = e[9] != 0;
                        string r1 = "INF", r2 = "INF";
                        if (kurptanKurba)
                        {
                            // Each radius is A²/(arc value): with A² = 20000, e[1] = 100 and e[9]
                            // = 200, an entry spiral runs from 100 to 200 and an exit spiral from
                            // 200 to 100. A simple spiral has "INF" at its straight end and A²/L
                            // at its curve end, e.g. 30000 / 100 = 300.
                            r1 = (e[2] / (giris ? e[9] : e[1])).ToString("R", Inv);
                            r2 = (e[2] / (giris ? e[1] : e[9])).ToString("R", Inv);
                        }
                        else if (giris) r2 = (e[2] / e[1]).ToString("R", Inv);
                        else r1 = (e[2] / e[1]).ToString("R", Inv);
                        // A curve-to-curve exit spiral takes its PI from e[5], e[6]; every other
                        // spiral takes it from e[7], e[8].
                        double[] pi = kurptanKurba && !giris ? new[] { e[5], e[6] } : new[] { e[7], e[8] };
                        // Çıkış klotoidinde dosyadaki yön işareti ters yazılır.
                        bool ccw = giris ? e[3] < 0 : e[3] > 0;
                        ogeler.Add(new LandXMLAlignmentsAlignmentCoordGeomSpiral
                        {
                            Start = b == null ? null : Nokta(b[0], b[1]), PI = Nokta(pi[0], pi[1]), End = s == null ? null : Nokta(s[0], s[1]),
                            radiusStart = r1, radiusEnd = r2, rot = ccw ? "ccw" : "cw",
                            length = (decimal)(sonraki ?? (kurptanKurba ? Math.Abs(e[1] - e[9]) : e[1]))
                        });
                        break;
                    }
                }
            }
            return ogeler.ToArray();
        }
    }
}
