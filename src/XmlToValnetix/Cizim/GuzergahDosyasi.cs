/*
 * Reads and writes routes in three formats and drives the save dialog for them. Writing always
 * turns the model into a LandXML object (LandXmlOlustur with Oge and DuseyOgesi) and then hands it
 * to XmlSerializer or one of the three converters under invariant culture. Reading a .gsi or .aln
 * file parses GSI-16 words here, AlnOku for the horizontal and PrfOku for the vertical from the
 * file PrfYolu names; every other extension is loaded as LandXML and built by GuzergahCizici.
 * PrfYolu is the one rule tying an ALN path to its PRF path, used by the overwrite check, by Oku
 * and by Yaz alike.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Common;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Güzergah dosyaları: LandXML (.xml), NetCAD VALNETIX (.valnetix) ve Leica ALN + PRF (.gsi/.aln; düşey yanındaki PRF
    /// dosyasında). Yazarken güzergah bir LandXML güzergahına çevrilip dönüştürücülerle (VALNETIXIcerigi, ALNIcerigi,
    /// PrfIcerigi) yazılır; okurken dosya LandXML'e çevrilip <see cref="GuzergahCizici"/> ile nesneye dönüştürülür.
    /// </summary>
    public static class GuzergahDosyasi
    {
        /// <summary>
        /// Invariant culture for round-trip number text and for GSI digit parsing.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Filter strings in the order the types are offered to SaveFileDialog; any value other
        /// than Xml or Valnetix gets the ALN + PRF filter.
        /// </summary>
        public static string Filtre(GuzergahDosyaTuru tur)
        {
            switch (tur)
            {
                case GuzergahDosyaTuru.Xml: return "LandXML (*.xml)|*.xml";
                case GuzergahDosyaTuru.Valnetix: return "NetCAD VALNETIX (*.valnetix)|*.valnetix";
                default: return "Leica ALN + PRF (*.gsi;*.aln)|*.gsi;*.aln";
            }
        }

        /// <summary>ALN dosyasının düşeyini taşıyan PRF dosyası: adın başındaki "ALN" "PRF" olur (yoksa başa "PRF" eklenir), .aln uzantısı .prf olur.</summary>
        public static string PrfYolu(string alnYolu)
        {
            // E.g. "ALN_Yol1.aln" gives "PRF_Yol1.prf", while "Yol1.gsi" gives "PRFYol1.gsi": the
            // prefix check ignores case and only the .aln extension is swapped.
            string ad = Path.GetFileNameWithoutExtension(alnYolu), uzanti = Path.GetExtension(alnYolu);
            ad = "PRF" + (ad.StartsWith("ALN", StringComparison.OrdinalIgnoreCase) ? ad.Substring(3) : ad);
            if (uzanti.Equals(".aln", StringComparison.OrdinalIgnoreCase)) uzanti = ".prf";
            // A path with no directory part gets null from GetDirectoryName, so the PRF path stays
            // relative.
            return Path.Combine(Path.GetDirectoryName(alnYolu) ?? "", ad + uzanti);
        }

        /// <param name="tur">Boşsa XML + VALNETIX + ALN/PRF olarak üçü de; doluysa yalnız o tür.</param>
        internal static void GuzergahiKaydet(IWin32Window sahip, GuzergahNesnesi guzergah, GuzergahDosyaTuru? tur)
        {
            // No route is a silent no-op; a route with no parts gets a warning instead of an empty
            // file.
            if (guzergah == null) return;
            var baslik = tur == GuzergahDosyaTuru.Xml ? "XML Olarak Kaydet"
                : tur == GuzergahDosyaTuru.Valnetix ? "VALNETIX Olarak Kaydet"
                : tur == GuzergahDosyaTuru.AlnPrf ? "ALN + PRF Olarak Kaydet" : "Farklı Kaydet";
            if (guzergah.Parcalar.Count == 0)
            { MessageBox.Show("Güzergahta kaydedilecek parça yok.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // With no type given, all three filters are offered and the user chooses the format
            // through the filter box.
            var turler = tur.HasValue ? new[] { tur.Value }
                : new[] { GuzergahDosyaTuru.Xml, GuzergahDosyaTuru.Valnetix, GuzergahDosyaTuru.AlnPrf };
            // Characters not allowed in file names become underscores, e.g. "A/B" gives "A_B"; a
            // blank name falls back to "guzergah".
            string taban = string.IsNullOrWhiteSpace(guzergah.Ad) ? "guzergah" : string.Join("_", guzergah.Ad.Split(Path.GetInvalidFileNameChars()));
            // The ALN default name gets an "ALN" prefix so PrfYolu turns it into a matching "PRF"
            // name.
            using (var dialog = new SaveFileDialog
                   {
                       Title = "Güzergahı " + baslik,
                       Filter = string.Join("|", turler.Select(Filtre)),
                       FileName = tur == GuzergahDosyaTuru.AlnPrf ? "ALN" + taban : taban
                   })
            {
                if (dialog.ShowDialog(sahip) != DialogResult.OK) return;
                // FilterIndex is 1-based; clamping keeps any index inside the offered types.
                var secilen = turler[Math.Max(0, Math.Min(turler.Length - 1, dialog.FilterIndex - 1))];
                if (secilen == GuzergahDosyaTuru.AlnPrf)
                {
                    // The dialog asks only about the chosen file, so the PRF written beside it is
                    // confirmed here; answering No cancels the whole save.
                    string prfYolu = PrfYolu(dialog.FileName);
                    if (File.Exists(prfYolu) && MessageBox.Show(Path.GetFileName(prfYolu) + " zaten var. Üzerine yazılsın mı?", baslik, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return;
                }
                // Write failures, from file access or from the converters, are shown to the user
                // instead of propagating.
                try { Yaz(guzergah, dialog.FileName, secilen); }
                catch (Exception hata) { MessageBox.Show("Güzergah kaydedilemedi: " + hata.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        public static GuzergahNesnesi Oku(string yol)
        {
            // Format is chosen by extension alone, case-insensitively; every extension other than
            // .gsi and .aln goes the LandXML way.
            string uzanti = Path.GetExtension(yol).ToLowerInvariant();
            GuzergahNesnesi guzergah;
            if (uzanti == ".gsi" || uzanti == ".aln")
            {
                guzergah = AlnOku(File.ReadAllLines(yol, Encoding.Default));
                string prf = PrfYolu(yol);
                // The vertical is optional: with no PRF beside the ALN the route has no vertical
                // points. AlnOku's InvalidDataException on unreadable content reaches the caller.
                if (File.Exists(prf)) guzergah.Dusey.AddRange(PrfOku(File.ReadAllLines(prf, Encoding.Default)));
            }
            else guzergah = GuzergahCizici.GuzergahOlustur(ProjeKesitiForm.GuzergahOku(yol));
            // An unnamed route takes the file name without extension.
            if (guzergah != null && string.IsNullOrWhiteSpace(guzergah.Ad)) guzergah.Ad = Path.GetFileNameWithoutExtension(yol);
            return guzergah;
        }

        public static void Yaz(GuzergahNesnesi guzergah, string yol, GuzergahDosyaTuru tur)
        {
            // The LandXML object is built before the culture switch; only the writers run under
            // invariant culture.
            LandXML xml = LandXmlOlustur(guzergah);
            string ad = Path.GetFileNameWithoutExtension(yol);
            // Dönüştürücüler sayıları geçerli kültürle yazar; dosyalar nokta ondalıklıdır.
            var kultur = Thread.CurrentThread.CurrentCulture;
            // Restored in finally, so the thread keeps its culture even when a write throws.
            Thread.CurrentThread.CurrentCulture = Inv;
            try
            {
                switch (tur)
                {
                    case GuzergahDosyaTuru.Xml:
                        // File.Create replaces any existing file.
                        using (var akis = File.Create(yol)) new XmlSerializer(typeof(LandXML)).Serialize(akis, xml);
                        break;
                    case GuzergahDosyaTuru.Valnetix:
                        File.WriteAllText(yol, VALNETIXIcerigi.Duzenleyici(xml), Encoding.Default);
                        break;
                    default:
                        File.WriteAllText(yol, ALNIcerigi.Duzenleyici(xml, ad), Encoding.Default);
                        // The PRF goes to PrfYolu's path and is given its own file name, without
                        // extension, as its name.
                        File.WriteAllText(PrfYolu(yol), PrfIcerigi.Duzenleyici(xml.Alignments.Alignment, Path.GetFileNameWithoutExtension(PrfYolu(yol))), Encoding.Default);
                        break;
                }
            }
            finally { Thread.CurrentThread.CurrentCulture = kultur; }
        }

        /// <summary>Güzergahın LandXML karşılığı (GuzergahCizici'nin tersi): yatay geometri, düşey, dever ve yüzey boykesitleri.</summary>
        private static LandXML LandXmlOlustur(GuzergahNesnesi g)
        {
            var alignment = new LandXMLAlignmentsAlignment
            {
                name = g.Ad,
                staStart = (decimal)g.BaslangicKm,
                CoordGeom = new LandXMLAlignmentsAlignmentCoordGeom { Items = g.Parcalar.Select(Oge).ToArray() }
            };
            // A Profile is written only when there is a vertical or a surface, with ProfAlign left
            // null when only surfaces exist; surface points with a NaN elevation are left out.
            if (g.Dusey.Count > 0 || g.Boykesitler.Count > 0)
                alignment.Profile = new LandXMLAlignmentsAlignmentProfile
                {
                    ProfAlign = g.Dusey.Count == 0 ? null : new LandXMLAlignmentsAlignmentProfileProfAlign { Items = g.Dusey.Select(DuseyOgesi).ToArray() },
                    ProfSurf = g.Boykesitler.Select(b => new LandXMLAlignmentsAlignmentProfileProfSurf
                    {
                        name = b.Ad,
                        PntList2D = string.Join(" ", b.Noktalar.Where(n => !double.IsNaN(n[1])).Select(n => Sayi(n[0]) + " " + Sayi(n[1])))
                    }).ToArray()
                };
            var satirlar = g.Dever.Satirlar;
            if (satirlar.Count > 0)
                alignment.Cant = new LandXMLAlignmentsAlignmentCant
                {
                    gauge = (decimal)g.Dever.Ekartman,
                    CantStation = satirlar.Select((s, i) =>
                    {
                        // Each cant station gets the speed at the midpoint to the next station,
                        // e.g. stations at 100 and 200 read it at 150; the last station has none,
                        // and speedSpecified false makes XmlSerializer omit the attribute.
                        double? hiz = i + 1 < satirlar.Count ? g.Dever.LivreHiziAl((s.Km + satirlar[i + 1].Km) / 2) : null;
                        return new LandXMLAlignmentsAlignmentCantCantStation
                        {
                            station = (decimal)s.Km, appliedCant = (decimal)s.Dever, curvature = s.Yon,
                            speed = (decimal)(hiz ?? 0), speedSpecified = hiz.HasValue
                        };
                    }).ToArray()
                };
            return new LandXML { Alignments = new LandXMLAlignments { Alignment = alignment } };
        }

        private static object Oge(GuzergahParcasi p)
        {
            // Points are written "North East", the reverse of GuzergahCizici's reading.
            string bas = Nokta(p.BaslangicX, p.BaslangicY), son = Nokta(p.BitisX, p.BitisY);
            string rot = p.Yon == DonusYonu.Sol ? "ccw" : "cw";
            switch (p.Tip)
            {
                case GuzergahParcaTipi.Dogru:
                    return new LandXMLAlignmentsAlignmentCoordGeomLine { Start = bas, End = son, length = (decimal)p.Uzunluk };
                case GuzergahParcaTipi.Kurp:
                    // The centre is the start moved r along the left normal (sign +1) or right
                    // normal (−1) of the start heading. E.g. heading east, r = 100, start (0, 0):
                    // left gives (0, 100), right (0, −100), which GuzergahCizici turns back into
                    // the same heading.
                    double r = p.YaricapBaslangic, isaret = p.Yon == DonusYonu.Sol ? 1 : -1;
                    return new LandXMLAlignmentsAlignmentCoordGeomCurve
                    {
                        Start = bas, End = son, rot = rot, radius = (decimal)r, length = (decimal)p.Uzunluk,
                        Center = Nokta(p.BaslangicX - isaret * r * Math.Sin(p.BaslangicAcisi), p.BaslangicY + isaret * r * Math.Cos(p.BaslangicAcisi))
                    };
                default:
                    // PI: başlangıç ve bitiş teğetlerinin kesişimi.
                    double c1 = Math.Cos(p.BaslangicAcisi), s1 = Math.Sin(p.BaslangicAcisi), c2 = Math.Cos(p.BitisAcisi), s2 = Math.Sin(p.BitisAcisi);
                    // The PI solves start + t·(c1, s1) = end + u·(c2, s2); crossing with (c2, s2)
                    // removes u, leaving t = (dx·s2 − dy·c2) / (c1·s2 − s1·c2). E.g. start (0, 0)
                    // heading east, end (10, 5) heading north: t = 10, PI (10, 0).
                    double dx = p.BitisX - p.BaslangicX, dy = p.BitisY - p.BaslangicY, payda = c1 * s2 - s1 * c2;
                    // Parallel tangents never meet, so the PI is then put half the length along
                    // the start tangent.
                    double t = Math.Abs(payda) < 1e-12 ? p.Uzunluk / 2 : (dx * s2 - dy * c2) / payda;
                    // An infinite radius is written "INF", which GuzergahCizici reads back as
                    // infinity.
                    return new LandXMLAlignmentsAlignmentCoordGeomSpiral
                    {
                        Start = bas, End = son, PI = Nokta(p.BaslangicX + t * c1, p.BaslangicY + t * s1), rot = rot, length = (decimal)p.Uzunluk,
                        radiusStart = YaricapMetni(p.YaricapBaslangic), radiusEnd = YaricapMetni(p.YaricapBitis)
                    };
            }
        }

        private static object DuseyOgesi(DuseyNokta n)
        {
            // Value carries "km elevation"; a parabola and a circle add length, a circle also
            // radius, and a point with no curve is a bare PVI.
            string deger = Sayi(n.Km) + " " + Sayi(n.Kot);
            switch (n.Tip)
            {
                case DuseyKurpTipi.Parabol:
                    return new LandXMLAlignmentsAlignmentProfileProfAlignParaCurve { Value = deger, length = (decimal)n.Uzunluk };
                case DuseyKurpTipi.Daire:
                    return new LandXMLAlignmentsAlignmentProfileProfAlignCircCurve { Value = deger, length = (decimal)n.Uzunluk, radius = (decimal)n.Yaricap };
                default:
                    return new LandXMLAlignmentsAlignmentProfileProfAlignPVI { Value = deger };
            }
        }

        /// <summary>
        /// The "R" format writes the double so it reads back to the same value.
        /// </summary>
        private static string Sayi(double d) => d.ToString("R", Inv);

        /// <summary>LandXML nokta metni "Kuzey Doğu".</summary>
        private static string Nokta(double x, double y) => Sayi(y) + " " + Sayi(x);

        private static string YaricapMetni(double r) => double.IsInfinity(r) ? "INF" : Sayi(r);

        /// <summary>GSI-16 satırının sözcükleri: koddan (11, 71, 72, 74, 81, 82, 83) işaretli değere; sayılar metreye çevrilmez.</summary>
        private static Dictionary<string, string> GsiSozcukleri(string satir)
        {
            var sozcukler = new Dictionary<string, string>();
            foreach (string s in satir.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A leading '*' is stripped and words under eight characters are skipped. The key
                // is the first two characters, the value the sign at index 6 plus the rest with
                // leading zeros trimmed: "110001+0000000000105000" gives key "11", value
                // "+105000". A later word with the same code overwrites an earlier one.
                string sozcuk = s.TrimStart('*');
                if (sozcuk.Length < 8) continue;
                sozcukler[sozcuk.Substring(0, 2)] = sozcuk[6] + sozcuk.Substring(7).TrimStart('0');
            }
            return sozcukler;
        }

        /// <summary>GSI-16 sayısı: milimetreden metreye, işaretiyle.</summary>
        private static double GsiSayi(Dictionary<string, string> sozcukler, string kod)
        {
            // A missing code gives NaN, as does anything but digits after the sign.
            if (!sozcukler.TryGetValue(kod, out string deger)) return double.NaN;
            if (deger.Length == 1) return 0;   // bütün haneler sıfır
            if (!double.TryParse(deger.Substring(1), NumberStyles.None, Inv, out double mm)) return double.NaN;
            // E.g. "+105000" is 105000 mm, so 105 m; a '-' sign negates it.
            return (deger[0] == '-' ? -mm : mm) / 1000;
        }

        /// <summary>
        /// The text value without its sign character; a missing code gives an empty string.
        /// </summary>
        private static string GsiMetin(Dictionary<string, string> sozcukler, string kod) =>
            sozcukler.TryGetValue(kod, out string deger) ? deger.Substring(1) : "";

        /// <summary>
        /// Leica ALN: her satır bir elemanın başı (km, tip, 72: ± yarıçap ya da klotoid parametresi A, 74: bitiş yarıçapı,
        /// 81/82: doğu/kuzey); eksi işaret sola dönüştür. Eleman boyu sonraki satırın km'sinden; EOP son noktadır.
        /// Doğrultu: ilk elemanda ve doğrudan sonra gelen doğruda kirişten, diğerlerinde önceki elemana teğet.
        /// </summary>
        private static GuzergahNesnesi AlnOku(IEnumerable<string> satirlar)
        {
            // Only lines with both km (11) and type (71) count as records. Two are needed because
            // each length comes from the next record.
            var kayitlar = satirlar.Select(GsiSozcukleri).Where(s => s.ContainsKey("11") && s.ContainsKey("71")).ToList();
            if (kayitlar.Count < 2) throw new InvalidDataException("Dosyada ALN yatay geometri satırı yok.");
            var guzergah = new GuzergahNesnesi { BaslangicKm = GsiSayi(kayitlar[0], "11") };
            double oncekiKiris = 0;
            // The last record only gives the end km and point of the one before it. Each pass adds
            // exactly one part, so Parcalar[i - 1] is the previous record's part.
            for (int i = 0; i + 1 < kayitlar.Count; i++)
            {
                var k = kayitlar[i];
                string tip = GsiMetin(k, "71");
                // EOP marks the end point; parsing stops there even if records follow.
                if (tip == "EOP") break;
                // Length is the km difference to the next record; a missing 72 or 74 reads as NaN.
                double uzunluk = GsiSayi(kayitlar[i + 1], "11") - GsiSayi(k, "11"), p72 = GsiSayi(k, "72"), p74 = GsiSayi(k, "74");
                // Spiral is the default, so SPIRIN and SPIROUT only set a radius. A negative 72
                // means a left turn; a missing 72 (NaN) is not negative, so it turns right.
                var parca = new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = uzunluk, Yon = p72 < 0 ? DonusYonu.Sol : DonusYonu.Sag };
                switch (tip)
                {
                    case "STRAIGHT": parca.Tip = GuzergahParcaTipi.Dogru; break;
                    case "CURVE": parca.Tip = GuzergahParcaTipi.Kurp; parca.YaricapBaslangic = parca.YaricapBitis = Math.Abs(p72); break;
                    // With clothoid parameter A, R·L = A², so the end radius is A²/L: A = 100, L =
                    // 50 gives R = 200. The sign of A drops out when squared.
                    case "SPIRIN": parca.YaricapBitis = p72 * p72 / uzunluk; break;
                    case "SPIROUT": parca.YaricapBaslangic = p72 * p72 / uzunluk; break;
                    case "CURVEIN":
                    case "CURVEOUT": parca.YaricapBaslangic = Math.Abs(p72); parca.YaricapBitis = Math.Abs(p74); break;
                    default: throw new InvalidDataException("Tanınmayan ALN eleman tipi: " + tip);
                }
                // Kirişin doğrultusu ile parçanın sıfır doğrultudan başlatılınca bulunan kirişinin farkı, parçanın başlangıç doğrultusudur.
                double x = GsiSayi(k, "81"), y = GsiSayi(k, "82");
                // Chord heading from this record's point to the next one's, from east and north
                // differences.
                double kiris = Math.Atan2(GsiSayi(kayitlar[i + 1], "82") - y, GsiSayi(kayitlar[i + 1], "81") - x);
                GuzergahNesnesi.ParcaKonumu(parca, uzunluk, out double yx, out double yy, out _, out _);
                // For a straight the local chord has no angle, so its heading equals the file
                // chord; for a curve the local chord's angle is removed to reach the start
                // tangent.
                double basAcisi = kiris - Math.Atan2(yy, yx);
                // Only the first part's point and heading are stored on the route; later parts are
                // not placed here.
                if (i == 0) { guzergah.BaslangicX = x; guzergah.BaslangicY = y; guzergah.BaslangicAcisi = basAcisi; }
                else if (parca.Tip == GuzergahParcaTipi.Dogru && guzergah.Parcalar[i - 1].Tip == GuzergahParcaTipi.Dogru)
                {
                    // Between two straights the kink is the chord difference wrapped to [−π, π] by
                    // IEEERemainder; under the tangent tolerance it counts as rounding and becomes
                    // 0. Other parts get no kink here.
                    double kirik = Math.IEEERemainder(kiris - oncekiKiris, 2 * Math.PI);
                    parca.KirikAcisi = Math.Abs(kirik) < GuzergahCizici.TegetToleransi ? 0 : kirik;
                }
                // Updated on every pass, so a kink always compares with the immediately preceding
                // record's chord.
                oncekiKiris = kiris;
                guzergah.Parcalar.Add(parca);
            }
            guzergah.Hesapla();
            return guzergah;
        }

        /// <summary>
        /// Leica PRF: her satır bir düşey elemanın başı (km, tip, 72: ± parabol parametresi ya da yarıçap, 83: kot).
        /// Eğim doğruları STRAIGHT satırından sonraki satıra kadardır; kurp satırı gelen eğim doğrusunun üstündedir.
        /// PVI'ler art arda iki eğim doğrusunun kesişimidir; arada kurp yoksa PVI ikinci doğrunun başıdır.
        /// </summary>
        private static List<DuseyNokta> PrfOku(IEnumerable<string> satirlar)
        {
            // A missing 72 or 83 reads as NaN; P is used only for CURVE radii.
            var kayitlar = satirlar.Select(GsiSozcukleri).Where(s => s.ContainsKey("11") && s.ContainsKey("71"))
                .Select(s => new { Km = GsiSayi(s, "11"), Tip = GsiMetin(s, "71"), P = GsiSayi(s, "72"), Kot = GsiSayi(s, "83") }).ToList();
            var dusey = new List<DuseyNokta>();
            // Unlike ALN, a PRF with fewer than two records gives an empty vertical instead of an
            // error.
            if (kayitlar.Count < 2) return dusey;
            // The first and last records become end points with no curve.
            dusey.Add(new DuseyNokta { Km = kayitlar[0].Km, Kot = kayitlar[0].Kot });
            // Grade of the segment from record i to record i + 1, as rise over km difference.
            double Egim(int i) => (kayitlar[i + 1].Kot - kayitlar[i].Kot) / (kayitlar[i + 1].Km - kayitlar[i].Km);
            int onceki = 0;   // son eğim doğrusunun (STRAIGHT) sırası
            for (int i = 1; i < kayitlar.Count - 1; i++)
            {
                var k = kayitlar[i];
                if (k.Tip == "STRAIGHT")
                {
                    // A STRAIGHT right after the previous STRAIGHT means two grade lines meet with
                    // no curve, so its start is a PVI. Record 0 counts as the first grade line
                    // whatever its type.
                    if (i - onceki == 1) dusey.Add(new DuseyNokta { Km = k.Km, Kot = k.Kot });
                    onceki = i;
                    continue;
                }
                // Egim(i + 1) needs record i + 2, so a curve whose exit line has no end record is
                // also skipped.
                if (kayitlar[i + 1].Tip != "STRAIGHT" || i + 2 >= kayitlar.Count) continue;   // çıkış doğrusu yazılmamış kurp
                // Kurp: gelen doğru (onceki) ile giden doğrunun (i + 1) kesişimi PVI'dir.
                double g1 = Egim(onceki), g2 = Egim(i + 1);
                var cikis = kayitlar[i + 1];
                // Solves k.Kot + g1·(km − k.Km) = cikis.Kot + g2·(km − cikis.Km) for km. E.g. k at
                // km 100, elevation 10, g1 = 0.02, and exit at km 200, elevation 11, g2 = −0.01:
                // km = 5 / 0.03 ≈ 166.67, elevation ≈ 11.333.
                double km = (cikis.Kot - k.Kot + g1 * k.Km - g2 * cikis.Km) / (g1 - g2);
                var pvi = new DuseyNokta { Km = km, Kot = k.Kot + g1 * (km - k.Km) };
                if (k.Tip == "CURVE")
                {
                    pvi.Tip = DuseyKurpTipi.Daire;
                    pvi.Yaricap = Math.Abs(k.P);
                    // Arc length is R·|Δangle|, e.g. R = 5000 with grades 0.02 and −0.01 gives
                    // about 150 m.
                    pvi.Uzunluk = pvi.Yaricap * Math.Abs(Math.Atan(g2) - Math.Atan(g1));
                }
                else
                {
                    pvi.Tip = DuseyKurpTipi.Parabol;
                    // A parabola's length is the km span from the curve record to the start of the
                    // exit line.
                    pvi.Uzunluk = cikis.Km - k.Km;
                }
                dusey.Add(pvi);
            }
            // The last record closes the vertical whatever its type.
            var son = kayitlar[kayitlar.Count - 1];
            dusey.Add(new DuseyNokta { Km = son.Km, Kot = son.Kot });
            return dusey;
        }
    }
}
