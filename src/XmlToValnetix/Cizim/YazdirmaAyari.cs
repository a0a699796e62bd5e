/*
 * Holds print-dialog settings and a pen table, and persists them as key=value lines in an ini file
 * under the user's application data folder. Yukle starts from the field defaults and overrides
 * only keys it recognises whose values parse. Kaydet writes the same keys back, plus one Kalem
 * line per pen table row, with numbers in invariant culture so the file reads back identically.
 * Both methods swallow every exception, so a missing or unreadable file leaves the defaults and a
 * failed write is silent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>Kalem tablosunun bir satırı: çizim rengi (ARGB), kağıttaki renk (null = obje rengi), kalınlık (0 = obje kalınlığı).</summary>
    public class KalemTablosuSatiri
    {
        /// <summary>
        /// The drawing colour as a 32-bit ARGB integer; lookups force its alpha to 255 before
        /// comparing.
        /// </summary>
        public int Renk;
        public Color? Cikis;
        public double KalinlikMm;
    }

    /// <summary>Çizim renklerini kağıttaki renk ve kalınlığa eşleyen tablo ve renk modu.</summary>
    public class KalemTablosu
    {
        /// <summary>Seçilebilen kalem kalınlıkları (mm); 0 = obje kalınlığı.</summary>
        public static readonly double[] StandartKalinliklar =
            { 0, 0.05, 0.09, 0.13, 0.15, 0.18, 0.20, 0.25, 0.30, 0.35, 0.40, 0.50, 0.53, 0.60, 0.70, 0.80, 0.90, 1.00, 1.06, 1.20, 1.40, 1.58, 2.00, 2.11 };

        public KalemRenkModu Mod { get; set; }
        public List<KalemTablosuSatiri> Satirlar { get; set; } = new List<KalemTablosuSatiri>();

        /// <summary>Rengin satırı (saydamlık dikkate alınmaz); yoksa null.</summary>
        public KalemTablosuSatiri Bul(Color renk)
        {
            // Alpha is forced to 255 on both sides, so half-transparent red and opaque red find
            // the same row; with duplicate colours the first matching row wins.
            int anahtar = Color.FromArgb(255, renk).ToArgb();
            return Satirlar.FirstOrDefault(s => Color.FromArgb(255, Color.FromArgb(s.Renk)).ToArgb() == anahtar);
        }
    }

    /// <summary>Yazdır penceresinin ayarları; %AppData%\XmlToValnetix\yazdirma.ini dosyasında saklanır.
    /// Yazdırma penceresi (dünya koordinatı) oturum boyunca tutulur, dosyaya yazılmaz.</summary>
    public class YazdirmaAyari
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static string Yol => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "XmlToValnetix", "yazdirma.ini");

        public string Yazici = "";
        public string Kagit = "A4";
        public bool Yatay = true;
        public YazdirmaAlani Alan = YazdirmaAlani.Ekran;
        public bool Sigdir = true;
        public bool Ortala = true;
        public double OlcekPaydasi = 1000;
        public double OfsetXMm, OfsetYMm;
        public KalemTablosu Tablo = new KalemTablosu();
        public bool NesneKalinliklari = true;
        public double VarsayilanKalinlikMm = 0.25;
        public int Dpi = 300;
        public bool UyduYazdir;

        /// <summary>
        /// PencereVar marks whether the window bounds below are set; Yukle and Kaydet never read or
        /// write these fields, so each new instance starts without a window.
        /// </summary>
        public bool PencereVar;
        public double PencereSol, PencereAlt, PencereSag, PencereUst;

        public static YazdirmaAyari Yukle()
        {
            var a = new YazdirmaAyari();
            try
            {
                if (!File.Exists(Yol)) return a;
                foreach (string satir in File.ReadAllLines(Yol))
                {
                    // Lines with no '=' or starting with '=' (eq <= 0) are skipped; the value is
                    // everything after the first '=', trimmed, so a value may itself contain '='.
                    int eq = satir.IndexOf('=');
                    if (eq <= 0) continue;
                    string d = satir.Substring(eq + 1).Trim();
                    // Parsed once per line for every numeric key; on failure s is 0, which the
                    // positive-only keys ignore and the offset keys accept as 0.
                    double.TryParse(d, NumberStyles.Float, Inv, out double s);
                    switch (satir.Substring(0, eq).Trim())
                    {
                        case "Yazici": a.Yazici = d; break;
                        case "Kagit": a.Kagit = d; break;
                        case "Yatay": a.Yatay = d == "1"; break;
                        case "Alan": if (Enum.TryParse(d, out YazdirmaAlani alan)) a.Alan = alan; break;
                        case "Sigdir": a.Sigdir = d == "1"; break;
                        case "Ortala": a.Ortala = d == "1"; break;
                        // Only a positive value replaces the default of 1000, so a missing, zero
                        // or unparsable value keeps 1000.
                        case "OlcekPaydasi": if (s > 0) a.OlcekPaydasi = s; break;
                        case "OfsetXMm": a.OfsetXMm = s; break;
                        case "OfsetYMm": a.OfsetYMm = s; break;
                        case "RenkModu": if (Enum.TryParse(d, out KalemRenkModu mod)) a.Tablo.Mod = mod; break;
                        case "NesneKalinliklari": a.NesneKalinliklari = d == "1"; break;
                        case "VarsayilanKalinlikMm": if (s > 0) a.VarsayilanKalinlikMm = s; break;
                        // The parsed double is truncated to int, so 299.9 becomes 299.
                        case "Dpi": if (s > 0) a.Dpi = (int)s; break;
                        case "UyduYazdir": a.UyduYazdir = d == "1"; break;
                        case "Kalem":
                            // renk;çıkış (boş = obje rengi);kalınlık
                            string[] p = d.Split(';');
                            // A row needs exactly three fields, an integer colour and a numeric
                            // thickness. An empty or non-numeric middle field gives a null Cikis,
                            // meaning the object's own colour. Rows are appended, so duplicate
                            // colours in the file all load.
                            if (p.Length == 3 && int.TryParse(p[0], NumberStyles.Integer, Inv, out int renk)
                                && double.TryParse(p[2], NumberStyles.Float, Inv, out double kalinlik))
                                a.Tablo.Satirlar.Add(new KalemTablosuSatiri
                                {
                                    Renk = renk,
                                    Cikis = int.TryParse(p[1], NumberStyles.Integer, Inv, out int cikis) ? Color.FromArgb(cikis) : (Color?)null,
                                    KalinlikMm = kalinlik
                                });
                            break;
                    }
                }
            }
            catch (Exception) { }
            return a;
        }

        public void Kaydet()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Yol));
                string B(bool v) => v ? "1" : "0";
                // Round-trip formatting writes each double so that Yukle's TryParse restores the
                // identical value.
                string S(double v) => v.ToString("R", Inv);
                var satirlar = new List<string>
                {
                    "Yazici=" + Yazici, "Kagit=" + Kagit, "Yatay=" + B(Yatay), "Alan=" + Alan, "Sigdir=" + B(Sigdir),
                    "Ortala=" + B(Ortala), "OlcekPaydasi=" + S(OlcekPaydasi), "OfsetXMm=" + S(OfsetXMm), "OfsetYMm=" + S(OfsetYMm),
                    "RenkModu=" + Tablo.Mod, "NesneKalinliklari=" + B(NesneKalinliklari),
                    "VarsayilanKalinlikMm=" + S(VarsayilanKalinlikMm), "Dpi=" + Dpi.ToString(Inv), "UyduYazdir=" + B(UyduYazdir)
                };
                foreach (KalemTablosuSatiri k in Tablo.Satirlar)
                    satirlar.Add("Kalem=" + k.Renk.ToString(Inv) + ";" + (k.Cikis.HasValue ? k.Cikis.Value.ToArgb().ToString(Inv) : "") + ";" + S(k.KalinlikMm));
                File.WriteAllLines(Yol, satirlar);
            }
            catch (Exception) { }
        }
    }
}
