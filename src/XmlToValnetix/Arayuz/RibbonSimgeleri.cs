using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;

namespace XmlToValnetix.Arayuz
{
    /// <summary>
    /// Şerit, menü ve araç alanı komutlarının simgeleri. Anahtar komut metni ya da etiketidir
    /// ("Kaydet", "Çoklu Doğru...", "görünüm: uydu"); boş anahtar genel simgedir. Simgeler kodla
    /// çizilir: çerçeve içinde komut adının baş harfleri (boş anahtarda yalnız çerçeve). Hiçbir
    /// zaman null dönmez; her anahtar ve boy için bir kez üretilir.
    /// </summary>
    public static class RibbonSimgeleri
    {
        /// <summary>
        /// The cache key is the simplified letters plus the size, so different commands with the
        /// same initials get the same Bitmap instance.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> Onbellek = new Dictionary<string, Bitmap>();
        private static readonly CultureInfo Turkce = new CultureInfo("tr-TR");
        private static readonly Color Cizgi = Color.FromArgb(40, 70, 120);

        public static Bitmap Al(string anahtar, int boyut)
        {
            // Sizes of 24 and above get two letters; smaller sizes get one.
            string harfler = BasHarfler(anahtar, boyut >= 24 ? 2 : 1);
            // A key looks like "KD|32". An empty key yields "|16", the frame-only icon.
            string kayit = Sadelestir(harfler) + "|" + boyut;
            // The lookup and the drawing both happen under the lock, so each key is drawn once
            // even with concurrent callers.
            lock (Onbellek)
            {
                if (Onbellek.TryGetValue(kayit, out Bitmap simge)) return simge;
                simge = Ciz(harfler, boyut);
                Onbellek[kayit] = simge;
                return simge;
            }
        }

        /// <summary>"görünüm: uydu" gibi etiketlerde iki noktadan sonrası; &amp;, "..." ve parantezli ek atılır.</summary>
        private static string BasHarfler(string anahtar, int adet)
        {
            string s = anahtar ?? "";
            int iki = s.LastIndexOf(':');
            // Only the text after the last colon counts, as in "görünüm: uydu".
            if (iki >= 0) s = s.Substring(iki + 1);
            s = RibbonGrubu.KisaMetin(s);
            var sonuc = new StringBuilder();
            foreach (string kelime in s.Split(new[] { ' ', '/', '-', '_' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // This stops once adet letters are collected. A word starting with neither a
                // letter nor a digit is skipped and does not count.
                if (sonuc.Length == adet) break;
                // Turkish casing is used so that 'i' becomes 'İ'. Sadelestir then maps it to 'I'.
                if (char.IsLetterOrDigit(kelime[0])) sonuc.Append(char.ToUpper(kelime[0], Turkce));
            }
            return sonuc.ToString();
        }

        /// <summary>Türkçe harfler ASCII karşılığına indirilir: "Aç" ile "Ac" aynı simgeyi alır.</summary>
        private static string Sadelestir(string harfler)
        {
            var sb = new StringBuilder(harfler.Length);
            foreach (char c in harfler)
            {
                // Only uppercase letters are mapped, since BasHarfler has already upper-cased
                // them.
                int i = "ÇĞİÖŞÜ".IndexOf(c);
                sb.Append(i >= 0 ? "CGIOSU"[i] : c);
            }
            return sb.ToString();
        }

        private static Bitmap Ciz(string harfler, int boyut)
        {
            var b = new Bitmap(boyut, boyut);
            using (Graphics g = Graphics.FromImage(b))
            using (var kalem = new Pen(Cizgi))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The border is 1/16 of the size, with a minimum of 1: 32 px gives 2 and 16 px
                // gives 1.
                float kenar = Math.Max(1, boyut / 16f);
                // The extra -1 keeps the pen's right and bottom edge inside the bitmap.
                var kutu = new RectangleF(kenar, kenar, boyut - 2 * kenar - 1, boyut - 2 * kenar - 1);
                g.FillRectangle(Brushes.White, kutu);
                kalem.Width = kenar;
                g.DrawRectangle(kalem, kutu.X, kutu.Y, kutu.Width, kutu.Height);
                if (harfler.Length == 0) return b;
                // Two letters use 36% of the size and one letter uses 56%. For example, at 32 px
                // two letters are 11.52 px high.
                float punto = boyut * (harfler.Length > 1 ? 0.36f : 0.56f);
                using (var yazi = new Font(FontFamily.GenericSansSerif, punto, FontStyle.Bold, GraphicsUnit.Pixel))
                using (var firca = new SolidBrush(Cizgi))
                using (var bicim = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    g.DrawString(harfler, yazi, firca, new RectangleF(0, 0, boyut, boyut + 1), bicim);
                }
            }
            return b;
        }
    }
}
