/*
 * Writes sheets as a multi-page PDF by building every object's bytes in memory, then streaming
 * them out with a hand-built xref table. Object numbers are fixed: 1 catalog, 2 page tree, 3 and 4
 * regular and bold Helvetica, 5 the info dictionary, then one page plus one content stream per
 * sheet. Icerik turns a sheet into PDF operators, using Yol for paths, Metin for escaped
 * single-byte strings and Genislik for GDI+ text widths used in alignment. Sheet millimetres are
 * converted to points with Pt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace XmlToValnetix.Cizim
{
    /// <summary>Enkesit paftalarını doğrudan çok sayfalı PDF 1.4 olarak yazar.</summary>
    public static class PdfYazici
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // PDF metin dizeleri WinAnsiEncoding ile yazılır; Türkçe harfler boş kodlara yerleştirilip
        // Differences ile glif adlarına eşlenir.
        private static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);

        private static readonly Dictionary<char, byte> Ozel = new Dictionary<char, byte>
        {
            {'Ğ', 0x81}, {'ğ', 0x8D}, {'Ş', 0x8F}, {'ş', 0x90}, {'İ', 0x9D}, {'ı', 0x80},
        };

        private const string Farklar = "/Differences [128 /dotlessi 129 /Gbreve 141 /gbreve 143 /Scedilla 144 /scedilla 157 /Idotaccent]";

        /// <summary>
        /// Points per millimetre: a 210 mm side becomes 595.276 pt after F rounds it.
        /// </summary>
        private const double Pt = 72.0 / 25.4;
        private static System.Drawing.Bitmap _olcmeResmi;
        private static Graphics _olcme;
        // Yazı genişliği ölçümü pahalıdır; aynı yazı + kalınlık için önbelleğe alınır.
        private static readonly Dictionary<string, double> _genislikler = new Dictionary<string, double>();

        public static void Yaz(string yol, IList<Pafta> paftalar, string baslik)
        {
            // An object's number is its list index plus one, so the adds must stay in this order
            // to match the fixed references.
            var nesneler = new List<byte[]>();
            // Page i is object 6 + 2i and its content stream 7 + 2i; with two sheets the pages are
            // 6 and 8, the contents 7 and 9.
            var sayfalar = paftalar.Select((_, i) => 6 + i * 2).ToList();
            nesneler.Add(Ascii("<< /Type /Catalog /Pages 2 0 R >>"));
            nesneler.Add(Ascii("<< /Type /Pages /Count " + paftalar.Count + " /Kids ["
                + string.Join(" ", sayfalar.Select(n => n + " 0 R")) + "] >>"));
            nesneler.Add(Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding << /Type /Encoding /BaseEncoding /WinAnsiEncoding " + Farklar + " >> >>"));
            nesneler.Add(Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding << /Type /Encoding /BaseEncoding /WinAnsiEncoding " + Farklar + " >> >>"));
            nesneler.Add(Birlestir(Ascii("<< /Title "), Metin(baslik ?? "Enkesitler"),
                Ascii(" /Producer (XmlToValnetix) /CreationDate (D:" + DateTime.Now.ToString("yyyyMMddHHmmss", Inv) + ") >>")));

            for (int i = 0; i < paftalar.Count; i++)
            {
                var p = paftalar[i];
                var icerik = Icerik(p);
                nesneler.Add(Ascii("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + F(p.Genislik * Pt) + " " + F(p.Yukseklik * Pt)
                    + "] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents " + (sayfalar[i] + 1) + " 0 R >>"));
                nesneler.Add(Birlestir(Ascii("<< /Length " + icerik.Length + " >>\nstream\n"), icerik, Ascii("\nendstream")));
            }

            using (var akis = new FileStream(yol, FileMode.Create, FileAccess.Write))
            {
                void Yaz(byte[] buf) => akis.Write(buf, 0, buf.Length);
                var konumlar = new List<long>();
                Yaz(Ascii("%PDF-1.4\n%âãÏÓ\n"));
                for (int i = 0; i < nesneler.Count; i++)
                {
                    // The byte offset is taken before the object header is written, as the xref
                    // table expects.
                    konumlar.Add(akis.Position);
                    Yaz(Ascii((i + 1) + " 0 obj\n"));
                    Yaz(nesneler[i]);
                    Yaz(Ascii("\nendobj\n"));
                }
                long xref = akis.Position;
                var xs = new StringBuilder();
                // Entry 0 is the free-list head; each entry is exactly 20 bytes (ten-digit offset,
                // space, generation, space, flag, space, newline).
                xs.Append("xref\n0 ").Append(nesneler.Count + 1).Append("\n0000000000 65535 f \n");
                foreach (long k in konumlar)
                    xs.Append(k.ToString("0000000000", Inv)).Append(" 00000 n \n");
                xs.Append("trailer\n<< /Size ").Append(nesneler.Count + 1).Append(" /Root 1 0 R /Info 5 0 R >>\nstartxref\n")
                  .Append(xref).Append("\n%%EOF\n");
                Yaz(Ascii(xs.ToString()));
            }
        }

        /// <summary>
        /// ISO-8859-1 maps each char up to U+00FF to one byte, so the header's high characters and
        /// all operators come out byte for byte.
        /// </summary>
        private static byte[] Ascii(string s) => Encoding.GetEncoding(28591).GetBytes(s);

        private static byte[] Birlestir(params byte[][] parcalar)
        {
            var t = new byte[parcalar.Sum(p => p.Length)];
            int o = 0;
            foreach (var p in parcalar) { Buffer.BlockCopy(p, 0, t, o, p.Length); o += p.Length; }
            return t;
        }

        private static string F(double d) => d.ToString("0.###", Inv);

        private static byte[] Metin(string s)
        {
            // Builds a PDF literal string: opening parenthesis, one byte per char, closing
            // parenthesis; the capacity allows every byte to be escaped. Null input gives ().
            var b = new List<byte>(2 * (s?.Length + 2 ?? 2)) { 0x28 };
            foreach (char ch in s ?? "")
            {
                byte v;
                // Turkish letters missing from code page 1252 use the codes remapped by Farklar; a
                // character with no single-byte form becomes '?'.
                if (Ozel.TryGetValue(ch, out var m))
                    v = m;
                else
                {
                    var kod = Cp1252.GetBytes(new[] { ch });
                    v = kod.Length == 1 ? kod[0] : (byte)'?';
                }
                // Parentheses and backslash get a backslash escape so they cannot end or alter the
                // string.
                if (v == 0x28 || v == 0x29 || v == 0x5C) b.Add(0x5C);
                b.Add(v);
            }
            b.Add(0x29);
            return b.ToArray();
        }

        private static string Renk(Color c) => F(c.R / 255.0) + " " + F(c.G / 255.0) + " " + F(c.B / 255.0);

        private static byte[] Icerik(Pafta p)
        {
            var parcalar = new List<byte[]>();
            var sb = new StringBuilder();
            void Bosalt() { parcalar.Add(Ascii(sb.ToString())); sb.Clear(); }
            sb.Append("1 J 1 j\n"); // yuvarlak uç ve köşe
            foreach (var d in p.Dolgular.Where(d => d.Noktalar.Count >= 3))
            {
                sb.Append(Renk(d.Renk)).Append(" rg\n"); Yol(sb, d.Noktalar, true); sb.Append("f\n");
            }
            foreach (var c in p.Cizgiler.Where(c => c.Noktalar.Count >= 2))
            {
                // Width has a 0.05 mm floor; the dash array 3, 1, 0.5, 1 mm gives dash-dot, and
                // solid lines reset it with [] so an earlier dash does not carry over.
                sb.Append(F(Math.Max(0.05, c.KalinlikMm) * Pt)).Append(" w ").Append(Renk(c.Renk)).Append(" RG ")
                  .Append(c.Kesikli ? "[" + F(3 * Pt) + " " + F(Pt) + " " + F(0.5 * Pt) + " " + F(Pt) + "] 0 d\n" : "[] 0 d\n");
                Yol(sb, c.Noktalar, c.Kapali);
                sb.Append("S\n");
            }
            foreach (var y in p.Yazilar)
            {
                double fs = y.YukseklikMm * Pt;
                // Genislik returns width per unit of height, so multiplying by the size gives the
                // string width; a ratio of 2.5 at 3 mm (8.504 pt) gives about 21.26 pt.
                double gen = Genislik(y.Metin, y.Kalin) * fs;
                double sol = y.Yatay == Cizim.YatayHizalama.Orta ? -gen / 2 : y.Yatay == Cizim.YatayHizalama.Sag ? -gen : 0;
                // Top and middle alignment lower the baseline below the anchor by 0.72 or 0.36 of
                // the size; otherwise the baseline sits on the anchor.
                double ust = y.Dikey == Cizim.DikeyHizalama.Ust ? -0.72 * fs
                             : y.Dikey == Cizim.DikeyHizalama.Orta ? -0.36 * fs : 0;
                double aci = y.Aci * Math.PI / 180;
                double ca = Math.Cos(aci), sa = Math.Sin(aci);
                // The alignment offset is rotated by the text angle before being added to the
                // anchor, and the Tm matrix turns the glyphs by the same angle counterclockwise in
                // PDF's Y-up space.
                double x = y.X * Pt + sol * ca - ust * sa;
                double yy = y.Y * Pt + sol * sa + ust * ca;
                sb.Append("BT /").Append(y.Kalin ? "F2" : "F1").Append(' ').Append(F(fs)).Append(" Tf ")
                  .Append(Renk(y.Renk)).Append(" rg ").Append(F(ca)).Append(' ').Append(F(sa)).Append(' ')
                  .Append(F(-sa)).Append(' ').Append(F(ca)).Append(' ').Append(F(x)).Append(' ').Append(F(yy)).Append(" Tm ");
                // Pending operators are flushed first because Metin emits its own byte codes,
                // which Ascii would turn into '?' for Turkish letters.
                Bosalt();
                parcalar.Add(Metin(y.Metin));
                sb.Append(" Tj ET\n");
            }
            Bosalt();
            return Birlestir(parcalar.ToArray());
        }

        private static void Yol(StringBuilder sb, List<PointD> noktalar, bool kapali)
        {
            // The first point moves (m), the rest draw lines (l); h closes back to the first
            // point.
            for (int i = 0; i < noktalar.Count; i++)
                sb.Append(F(noktalar[i].X * Pt)).Append(' ').Append(F(noktalar[i].Y * Pt)).Append(i == 0 ? " m\n" : " l\n");
            if (kapali) sb.Append("h\n");
        }

        /// <summary>Yazının yazı yüksekliği başına genişliği (Arial ile ölçülür, önbelleğe alınır).</summary>
        internal static double Genislik(string metin, bool kalin)
        {
            // The K/N prefix keeps regular and bold widths of the same text apart in the cache.
            string anahtar = (kalin ? "K" : "N") + metin;
            if (_genislikler.TryGetValue(anahtar, out var gen))
                return gen;
            // A single 1x1 bitmap's Graphics is created on first use and reused for later
            // measurements.
            if (_olcme == null)
            {
                _olcmeResmi = new System.Drawing.Bitmap(1, 1);
                _olcme = Graphics.FromImage(_olcmeResmi);
                _olcme.PageUnit = GraphicsUnit.Pixel;
            }
            // Measured at 100 px, so dividing by 100 gives width per unit of font height.
            using (var font = new Font("Arial", 100f, kalin ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
                gen = _olcme.MeasureString(metin, font, PointF.Empty, StringFormat.GenericTypographic).Width / 100.0;
            // Past 20000 entries the cache is emptied entirely rather than trimmed.
            if (_genislikler.Count > 20000)
                _genislikler.Clear();
            _genislikler[anahtar] = gen;
            return gen;
        }
    }
}
