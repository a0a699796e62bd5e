/*
 * Produces the vinç alçalt outputs: it reads point coordinates and optional heights (NcnOku), or a
 * ready difference list (FarkListesiOku). It can overwrite heights with levelling values matched
 * by normalised point number (NivelmanOku then KotlariBirlestir). Hesapla projects each point onto
 * an alignment and fills km, offset, design height and lift in place. The difference list, .ver
 * text and delimited table are then written from those fields, so Hesapla must run first for NCN
 * points. ProjeGeo separately writes GEO text from the alignment's horizontal segments and
 * vertical breakpoints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace XmlToValnetix
{
    /// <summary>
    /// Vinç Alçalt dosyalarının üretimi (NCN + nivelman → GEO / VER / fark listesi).
    /// GEO yatay kodları: 449 doğru / 450 kurp / 451 geçiş.
    /// </summary>
    public static class VinAlc
    {
        /// <summary>
        /// Index of "Kaldırma (mm)" in Basliklar and in the array returned by Degerler (zero-based
        /// column 10).
        /// </summary>
        public const int KaldirmaSutunu = 10;

        /// <summary>
        /// Every number is written with the invariant culture, so the decimal separator is always
        /// '.' whatever the machine locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Each GEO and VER section is wrapped between these two delimiter lines.
        /// </summary>
        const string BasTab = "========= BeginOfTab =========";
        const string SonTab = "========== EndOfTab ==========";
        /// <summary>
        /// Pulls both GEO range ends inward by 2 mm, so a 0–1000 m range is written as
        /// 0.002–999.998.
        /// </summary>
        const double UcPayi = 0.002;

        /// <summary>
        /// Header order must match the value order in Degerler.
        /// </summary>
        public static readonly string[] Basliklar =
        {
            "Nokta No", "Y", "X", "Ölçülen Kot", "Kot Kaynağı", "Km", "Ofset (mm)",
            "Kot Farkı (mm)", "Kaydırma (mm)", "Proje Kotu", "Kaldırma (mm)", "Not",
        };

        /// <summary>
        /// The d == 0 test maps -0.0 to 0.0, so no "-0.00000e+000" is written; 1234.5 gives
        /// "1.23450e+003".
        /// </summary>
        static string B(double d) => ((d == 0 ? 0.0 : d)).ToString("0.00000e+000", Inv);   // 5 ondalık üstel
        /// <summary>
        /// Same as B with four mantissa decimals, used by the .ver rows.
        /// </summary>
        static string E(double d) => ((d == 0 ? 0.0 : d)).ToString("0.0000e+000", Inv);    // 4 ondalık üstel

        /// <summary>Km'yi milimetreye (0.001) yuvarlar.</summary>
        static double Yuvarla(double km) => Math.Round(km, 3, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Fixed-width GEO horizontal row: km in 11 columns with 3 decimals, two exponent fields of
        /// 15 and 14, then two 5-wide codes.
        /// </summary>
        static string YatayKayit(double km, double f1, double f2, int kod1, int kod2)
            => string.Format(Inv, "{0,11:0.000}{1,15}{2,14}{3,5}{4,5}", km, B(f1), B(f2), kod1, kod2);

        /// <summary>
        /// Vertical row: the second column is always zero, T is the tangent length and the grade is
        /// per mille.
        /// </summary>
        static string DuseyKayit(double km, double t, double egimBinde, int kod)
            => string.Format(Inv, "{0,11:0.000}{1,15}{2,14}{3,14}{4,5}", km, B(0), B(t), B(egimBinde), kod);

        // ------------------------------------------------------------------ GEO
        /// <summary>Projeden GEO metni: 450 daire kurp (varsa dever F2), 451 geçiş parçası, 449 doğru.
        /// Düşey varsa GEO aralığı düşeyin içinde kalır. Karayolunda dever tablosu yazılmaz — kurplarda 0 dever.</summary>
        public static string ProjeGeo(XmlToValnetix.Cizim.GuzergahNesnesi g, List<string> uyarilar = null)
        {
            g.Hesapla();
            var dusey = g.Dusey ?? new List<XmlToValnetix.Cizim.DuseyNokta>();
            double bas = g.BaslangicKm, bit = g.BitisKm;
            // With a profile of two or more points the range is the intersection, e.g. horizontal
            // 0–1500 and vertical 100–1400 give 100.002–1399.998.
            if (dusey.Count >= 2)
            {
                bas = Math.Max(bas, dusey[0].Km);
                bit = Math.Min(bit, dusey[dusey.Count - 1].Km);
            }
            bas += UcPayi;
            bit -= UcPayi;
            var sb = new StringBuilder();
            sb.AppendLine("SollGeom             1.0Vorw___ ====EndOfFileHeader===");
            sb.AppendLine(BasTab);
            var parcalar = g.Parcalar;
            // Aralıkla kesişen parçalar, başlangıçları aralığa kırpılarak alınır.
            var kayitlar = new List<KeyValuePair<double, XmlToValnetix.Cizim.GuzergahParcasi>>();
            // The 1e-9 tolerance drops segments that only touch the range at an end point; the key
            // is the start clipped to bas, so the first record starts at bas.
            foreach (var p in parcalar)
                if (p.BitisKm > bas + 1e-9 && p.BaslangicKm < bit - 1e-9)
                    kayitlar.Add(new KeyValuePair<double, XmlToValnetix.Cizim.GuzergahParcasi>(Math.Max(p.BaslangicKm, bas), p));
            bool karayolu = g.Dever.Karayolu;
            // The warning is only collected when a list was passed in.
            if (karayolu && parcalar.Any(x => x.Tip == XmlToValnetix.Cizim.GuzergahParcaTipi.Kurp)) uyarilar?.Add("Karayolu dever tablosu GEO'ya yazılmaz; kurplarda dever 0 yazıldı.");
            for (int i = 0; i < kayitlar.Count; i++)
            {
                double km = kayitlar[i].Key;
                var p = kayitlar[i].Value;
                // A record ends where the next one starts, or at bit for the last; only spirals
                // use this end.
                double kmBitis = i + 1 < kayitlar.Count ? kayitlar[i + 1].Key : bit;
                switch (p.Tip)
                {
                    case XmlToValnetix.Cizim.GuzergahParcaTipi.Kurp:
                        // Left turns write negative radius and superelevation; right turns write
                        // positive values.
                        int yon = p.Yon == XmlToValnetix.Cizim.DonusYonu.Sol ? -1 : 1;
                        double dever = 0;                       // karayolunda 0
                        // Superelevation is read at the curve midpoint, and its magnitude is then
                        // given the turn's sign.
                        if (!karayolu) g.Dever.DeverGetir((p.BaslangicKm + p.BitisKm) / 2, out dever, out _);
                        sb.AppendLine(YatayKayit(km, yon * p.YaricapBaslangic, yon * Math.Abs(dever), 450, 464));
                        break;
                    case XmlToValnetix.Cizim.GuzergahParcaTipi.Spiral:
                        // The spiral field is a length from rounded km values, so a spiral clipped
                        // by the range is written shorter; 120.0004 to 180.0006 gives 180.001 −
                        // 120.000 = 60.001.
                        sb.AppendLine(YatayKayit(km, Yuvarla(kmBitis) - Yuvarla(km), 0, 451, 464));
                        break;
                    default:
                        sb.AppendLine(YatayKayit(km, 0, 0, 449, 464));
                        break;
                }
            }
            // A closing straight record at bit is written only when at least one segment was
            // written.
            if (kayitlar.Count > 0) sb.AppendLine(YatayKayit(bit, 0, 0, 449, 464));   // GEO 449 ile biter
            sb.AppendLine(SonTab);
            sb.AppendLine(BasTab);
            DuseyKayitlari(dusey, bas, bit, sb);
            sb.Append(SonTab);
            return sb.ToString();
        }

        /// <summary>GEO düşey bölümü: başlangıç satırı 480, aradaki kırık noktaları 478 (T = teğet boyu),
        /// sonda 478 kapama satırı. Eğimler binde olarak yazılır.</summary>
        static void DuseyKayitlari(List<XmlToValnetix.Cizim.DuseyNokta> d, double bas, double bit, StringBuilder sb)
        {
            // Grade of interval i in per mille: a rise from 10 to 11 over 200 m gives 5.
            double Egim(int i) => (d[i + 1].Kot - d[i].Kot) / (d[i + 1].Km - d[i].Km) * 1000.0;
            // Needs a preceding interval, so it is only called for interior points. For R = 10000
            // and grades of +5 and −5 per mille, the angle difference is about 0.01 rad and T ≈
            // 10000·tan(0.005) ≈ 50 m.
            double teget(int i)
            {
                var n = d[i];
                if (n.Tip == XmlToValnetix.Cizim.DuseyKurpTipi.Yok) return 0;
                if (n.Tip == XmlToValnetix.Cizim.DuseyKurpTipi.Daire && n.Yaricap > 0)
                {
                    double egimFark = Math.Abs(Math.Atan(Egim(i) / 1000) - Math.Atan(Egim(i - 1) / 1000));
                    return n.Yaricap * Math.Tan(egimFark / 2);
                }
                return n.Uzunluk / 2;
            }
            // Returns the interval holding km, clamped to 0 before d[1] and to the last interval
            // (Count − 2) beyond it.
            int aralik(double km)
            {
                for (int f = 0; f < d.Count - 2; f++) if (km < d[f + 1].Km) return f;
                return d.Count - 2;
            }
            // With fewer than two points the vertical block stays empty between its delimiters.
            if (d.Count < 2) return;
            sb.AppendLine(DuseyKayit(bas, 0, Egim(aralik(bas)), 480));
            // Only breakpoints strictly inside (bas, bit) are written; the ends come from the 480
            // and closing rows.
            for (int i = 1; i < d.Count - 1; i++)
                if (d[i].Km <= bas || d[i].Km >= bit) continue;
                else sb.AppendLine(DuseyKayit(d[i].Km, teget(i), Egim(i), 478));
            sb.AppendLine(DuseyKayit(bit, 0, Egim(aralik(bit)), 478));
        }

        // ------------------------------------------------------------------ vinç alçalt
        public static List<VinAlcNokta> NcnOku(string yol)
        {
            var n = new List<VinAlcNokta>();
            foreach (string s in File.ReadAllLines(yol))
            {
                // Tokens are split on space, tab or semicolon. Lines with fewer than three tokens,
                // or a non-numeric Y or X, such as headers, are skipped.
                var p = s.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length < 3 || !NcnDosyasi.SayiOku(p[1], out double y) || !NcnDosyasi.SayiOku(p[2], out double x)) continue;
                var v = new VinAlcNokta { No = p[0], Y = y, X = x };
                // A Z of exactly 0 counts as no height, so such a point has to get its height from
                // levelling.
                if (p.Length >= 4 && NcnDosyasi.SayiOku(p[3], out double z) && z != 0) { v.Kot = z; v.KotKaynagi = "NCN"; }
                n.Add(v);
            }
            return n;
        }

        /// <summary>Nivelman: .gsi dosyası boşluk/sekme, diğerleri (MDT) sekme ayrımlı okunur.
        /// Biçim uzantıdan anlaşılır.</summary>
        public static List<KeyValuePair<string, double>> NivelmanOku(string yol)
        {
            // Each line is stored as a string array. .gsi splits on spaces and tabs, while other
            // files split on tabs only, so fields containing spaces stay whole.
            var satirlar = new List<Array>();
            string uzanti = Path.GetExtension(yol).ToLowerInvariant();
            using (var r = new StreamReader(yol))
            {
                string s;
                while ((s = r.ReadLine()) != null)
                    satirlar.Add(uzanti == ".gsi" ? s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                                                  : s.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return uzanti == ".gsi" ? GsiIcerigi.NoktaKotlari(satirlar) : MDT_icerigi.NoktaKotlari(satirlar);
        }

        /// <summary>Nivelman↔NCN eşleştirme anahtarı: "80" ile "080" aynı noktayı göstersin diye
        /// baştaki sıfırlar atılır, harfler büyütülür.</summary>
        public static string NoAnahtari(string no)
        {
            // Examples: "080" → "80", "a12" → "A12", and "000", "" or null → "0".
            string s = (no ?? "").Trim().ToUpperInvariant().TrimStart('0');
            return s.Length == 0 ? "0" : s;
        }

        public static int KotlariBirlestir(List<VinAlcNokta> noktalar, IEnumerable<KeyValuePair<string, double>> kotlar)
        {
            var sozluk = new Dictionary<string, double>();
            // If a number occurs twice in the levelling data, the later height wins.
            foreach (var k in kotlar) sozluk[NoAnahtari(k.Key)] = k.Value;
            int say = 0;
            foreach (var n in noktalar)
                if (sozluk.TryGetValue(NoAnahtari(n.No), out double kot)) { n.Kot = kot; n.KotKaynagi = "Nivelman"; say++; }
            return say;
        }

        /// <summary>Her NCN noktasını güzergâha çıkarır. ekKaldirmaMm: kaldırmaya eklenen
        /// sabit pay (mm).</summary>
        public static void Hesapla(XmlToValnetix.Cizim.GuzergahNesnesi g, List<VinAlcNokta> noktalar,
                                   double ekKaldirmaMm, double enBuyukOfset)
        {
            foreach (var n in noktalar)
            {
                // All results are reset on each call, so a rerun never keeps values from an
                // earlier alignment or settings.
                n.Km = n.Ofset = n.ProjeKotu = n.KaydirmaMm = n.KaldirmaMm = n.KotFarkiMm = double.NaN;
                n.Not = "";
                if (!g.KmOfsetAl(n.Y, n.X, out double km, out double ofset)) { n.Not = "Güzergahın dışında"; continue; }
                // A limit of 0 or less turns this check off. Rejected points keep Km and Ofset but
                // get no lift.
                if (enBuyukOfset > 0 && Math.Abs(ofset) > enBuyukOfset)
                {
                    n.Km = km; n.Ofset = ofset;
                    n.Not = "Ofset " + ofset.ToString("0.###", Inv) + " m > " + enBuyukOfset.ToString("0.###", Inv) + " m (başka hat?)";
                    continue;
                }
                n.Km = km; n.Ofset = ofset;
                // Shift is the negated offset in mm to 0.1, e.g. offset 0.0123 m → −12.3.
                n.KaydirmaMm = Math.Round(-ofset * 1000.0, 1);
                var kot = XmlToValnetix.Cizim.DuseyGeometri.KotAl(g.Dusey, km);
                if (kot.HasValue) n.ProjeKotu = kot.Value;
                if (!kot.HasValue) { n.Not = "Düşey (proje hattı) yok"; }
                else if (double.IsNaN(n.Kot)) { n.Not = "Kot yok (NCN'de Z yok, nivelmanda eşleşmedi)"; }
                else
                {
                    // Design 100.050, measured 100.020 and extra 5 give 35.0 mm lift and −35.0
                    // height difference.
                    n.KaldirmaMm = Math.Round((kot.Value - n.Kot) * 1000.0 + ekKaldirmaMm, 1);
                    n.KotFarkiMm = -n.KaldirmaMm;
                }
            }
            // Sorts by km with unprojected (NaN) points moved to the end; List.Sort is not stable
            // for equal km.
            noktalar.Sort((a, b) => (double.IsNaN(a.Km) ? double.MaxValue : a.Km).CompareTo(double.IsNaN(b.Km) ? double.MaxValue : b.Km));
        }

        /// <summary>Hazır fark listesi: "Km Ofset_mm KotFarki_mm [Nokta]" satırları —
        /// NCN/nivelman olmadan doğrudan vinç alçalt noktaları üretilir.</summary>
        public static List<VinAlcNokta> FarkListesiOku(string yol)
        {
            var n = new List<VinAlcNokta>();
            foreach (string s in File.ReadAllLines(yol))
            {
                var p = s.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Km is read in kilometres and offset in mm. The line "1.25 12 -8 P7" gives Km
                // 1250 m, Ofset 0.012 m, shift −12, difference −8 and lift 8.
                if (p.Length < 3 || !NcnDosyasi.SayiOku(p[0], out double km) || !NcnDosyasi.SayiOku(p[1], out double ofMm) || !NcnDosyasi.SayiOku(p[2], out double farkMm)) continue;
                n.Add(new VinAlcNokta { No = p.Length >= 4 ? p[3] : "", Y = double.NaN, X = double.NaN,
                    Km = km * 1000.0, Ofset = ofMm / 1000.0, KaydirmaMm = -ofMm, KotFarkiMm = farkMm, KaldirmaMm = -farkMm, KotKaynagi = "Fark listesi" });
            }
            return n;
        }

        /// <summary>Milimetreye yuvarlama (orta değer sıfırdan uzağa).</summary>
        static double Mm(double mm) => Math.Round(mm, MidpointRounding.AwayFromZero);

        /// <summary>Fark listesi: km, ofset (mm), kot farkı (mm), nokta no — geçerli noktalar Km'ye göre sıralı.</summary>
        public static string FarkListesi(IEnumerable<VinAlcNokta> noktalar)
        {
            var sb = new StringBuilder();
            // Each line holds km in kilometres to five decimals, whole-mm offset, and whole-mm
            // height difference (0 when missing).
            foreach (var n in noktalar.Where(n => n.Gecerli).OrderBy(n => n.Km))
                sb.Append((n.Km / 1000.0).ToString("0.00000", Inv)).Append('\t')
                  .Append(Mm(n.Ofset * 1000.0).ToString("0", Inv)).Append('\t')
                  .Append(double.IsNaN(n.KotFarkiMm) ? "0" : Mm(n.KotFarkiMm).ToString("0", Inv)).Append('\t')
                  .AppendLine(n.No);
            // The trailing line break is removed, so the text does not end with an empty line.
            return sb.ToString().TrimEnd('\r', '\n');
        }

        /// <summary>Dozere yüklenen fark dosyası (.ver): her geçerli nokta için km, kaydırma (m),
        /// kot farkı (m), sayısal nokta numarası, 0 ve son sütun değeri.</summary>
        public static string VerDosyasi(IEnumerable<VinAlcNokta> noktalar, double sonSutun = 34)
        {
            var sb = new StringBuilder();
            sb.AppendLine("VerschHoehen         1.2Forward__======EndOfFileHeader======");
            sb.AppendLine(BasTab);
            foreach (var n in noktalar.Where(n => n.Gecerli).OrderBy(n => n.Km))
            {
                // Values are rounded to whole mm before conversion to metres, so an offset of
                // 0.01234 m is written as 1.2000e-002.
                double kaydMm = Mm(n.Ofset * 1000.0);
                double kalMm = double.IsNaN(n.KotFarkiMm) ? 0 : Mm(n.KotFarkiMm);   // −kaldırma
                // A non-numeric point number such as "P12" fails to parse and is written as 0.
                double.TryParse(n.No, System.Globalization.NumberStyles.Float, Inv, out double noDeger);
                // Km is in metres to three decimals, and each row ends with a space.
                sb.AppendLine(string.Format(Inv, "{0,11:0.000}{1,14}{2,13}{3,13}{4,13}{5,13} ",
                    Math.Round(n.Km, 3, MidpointRounding.AwayFromZero), E(kaydMm / 1000.0), E(kalMm / 1000.0), E(noDeger), E(0), E(sonSutun)));
            }
            sb.Append(SonTab);
            return sb.ToString();
        }

        public static string[] Degerler(VinAlcNokta n)
        {
            // NaN values become empty cells; the offset is shown in mm.
            string S(double d, string f) => double.IsNaN(d) ? "" : d.ToString(f, Inv);
            return new[]
            {
                n.No, S(n.Y, "0.000"), S(n.X, "0.000"), S(n.Kot, "0.000"), n.KotKaynagi,
                double.IsNaN(n.Km) ? "" : XmlToValnetix.Cizim.GuzergahNesnesi.KmMetni(n.Km, 3),
                S(n.Ofset * 1000.0, "0.0"), S(n.KotFarkiMm, "0.0"), S(n.KaydirmaMm, "0.0"),
                S(n.ProjeKotu, "0.000"), S(n.KaldirmaMm, "0.0"), n.Not,
            };
        }

        /// <summary>
        /// Writes the header row, then one row per point in the order given, joined with the chosen
        /// separator.
        /// </summary>
        public static string Tablo(IEnumerable<VinAlcNokta> noktalar, char ayirici)
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(ayirici.ToString(), Basliklar));
            foreach (var n in noktalar) sb.AppendLine(string.Join(ayirici.ToString(), Degerler(n)));
            return sb.ToString();
        }
    }
}
