/*
 * Reads and writes point lists as text lines. Oku takes the name and coordinates from the unquoted
 * start of each line, and the code and sheet from its quoted fields. Yaz writes fixed-width lines
 * in the same field order, so its output reads back through Oku. Numbers go through SayiOku and
 * Sayi with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Nokta kaydı: ad, koordinatlar, kod, pafta ve tabaka adı.
    /// </summary>
    public class NoktaKaydi
    {
        public string Ad = "0";
        public double Y;
        public double X;
        public double Z;
        /// <summary>
        /// Oku leaves this null.
        /// </summary>
        public NoktaNesnesi Kaynak;
        public string Kod = "";
        public string Pafta = "";
        public string Tabaka = "";
    }

    /// <summary>
    /// .ncn nokta listesi dosyası: <c>ad kuzey doğu yükseklik 0 "kod" "" "pafta"</c>
    /// satır biçimi. Tırnaklı ilk alan kod, üçüncü alan paftadır.
    /// </summary>
    public static class NcnDosyasi
    {
        /// <summary>
        /// Satırlar: en az ad, Y (kuzey), X (doğu); varsa Z (yükseklik).
        /// Tırnaklı 1. alan kod, 3. alan pafta.
        /// </summary>
        public static List<NoktaKaydi> Oku(string dosyaYolu)
        {
            var noktalar = new List<NoktaKaydi>();
            foreach (var satir in File.ReadLines(dosyaYolu, Encoding.Default))
            {
                // Only the text before the first quote is split, so spaces inside quoted values
                // cannot shift the numeric fields.
                int icerik = satir.IndexOf('"');
                var alanlar = (icerik >= 0 ? satir.Substring(0, icerik) : satir)
                    .Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Lines with fewer than three fields or with non-numeric coordinates, such as
                // headers or blank lines, are skipped.
                if (alanlar.Length < 3 || !SayiOku(alanlar[1], out double y) || !SayiOku(alanlar[2], out double x))
                    continue;
                var nokta = new NoktaKaydi { Ad = alanlar[0], Y = y, X = x };
                // An unparsable fourth field leaves Z at 0, because TryParse writes 0 on failure.
                if (alanlar.Length >= 4) SayiOku(alanlar[3], out nokta.Z);
                var tirnakli = TirnakliAlan.Matches(satir);
                if (tirnakli.Count >= 1) nokta.Kod = tirnakli[0].Groups[1].Value.Trim();
                // The second quoted field is skipped; Yaz writes it empty, between the code and
                // the sheet.
                if (tirnakli.Count >= 3) nokta.Pafta = tirnakli[2].Groups[1].Value.Trim();
                noktalar.Add(nokta);
            }
            return noktalar;
        }

        public static void Yaz(IEnumerable<NoktaKaydi> noktalar, string dosyaYolu)
        {
            using (var yaz = new StreamWriter(dosyaYolu, false, Encoding.Default))
            {
                foreach (var n in noktalar)
                    yaz.WriteLine((n.Ad ?? "").PadLeft(10) + Sayi(n.Y).PadLeft(13) + Sayi(n.X).PadLeft(14)
                        + Sayi(n.Z).PadLeft(13) + " 0 " + "\"" + Alan(n.Kod, 10) + "\" \"  \" \"" + Alan(n.Pafta, 6) + "\"");
            }
        }

        /// <summary>
        /// Always three decimals with a dot: 12.3456 gives "12.346".
        /// </summary>
        private static string Sayi(double deger) => deger.ToString("0.000", CultureInfo.InvariantCulture);
        private static string Alan(string metin, int genislik) => (metin ?? "").Replace("\"", "").PadRight(genislik);
        private static readonly Regex TirnakliAlan = new Regex("\"([^\"]*)\"", RegexOptions.Compiled);

        /// <summary>
        /// Commas become dots first, so " 4512,34 " parses as 4512.34, while "1,234.5" becomes
        /// "1.234.5" and fails.
        /// </summary>
        public static bool SayiOku(string metin, out double sayi)
            => double.TryParse((metin ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out sayi);
    }
}
