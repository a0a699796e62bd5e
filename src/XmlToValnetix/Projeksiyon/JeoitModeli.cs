/*
 * Reads an ISG-format geographic geoid grid into a flat float array and answers undulation queries
 * by bilinear interpolation between the four surrounding nodes. One process-wide instance is
 * cached behind a lock: Etkin returns it, first trying the path saved in a settings file under the
 * user's application data and falling back to the embedded TG-20 resource, while DosyaAyarla
 * replaces it and saves the new path. Both file and embedded sources go through Oku, which parses
 * the header between begin_of_head and end_of_head and then reads nrows × ncols values from the
 * same reader, reordered so row 0 is the southernmost. Nodata values become NaN, and any NaN
 * corner makes Ondulasyon return NaN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace XmlToValnetix.Projeksiyon
{
    /// <summary>
    /// ISG biçimli coğrafi jeoit ızgarasından ondülasyon.
    ///
    /// Yerleşik ızgara (TG-20.isg): dosya seçilmediğinde veya
    /// seçili dosya okunamadığında devreye girer.
    /// </summary>
    public sealed class JeoitModeli
    {
        /// <summary>
        /// Latitude of the southernmost node row in degrees; Oku may shift it half a step when the
        /// header bounds describe cell edges.
        /// </summary>
        private double _enlemMin;
        private double _boylamMin;
        private double _enlemAdim;
        private double _boylamAdim;
        /// <summary>
        /// Row and column counts; Oku rejects values below 2, which the cell indexing in Ondulasyon
        /// relies on.
        /// </summary>
        private int _satir;
        private int _sutun;
        /// <summary>
        /// Row-major values at index row * _sutun + column, with row 0 south and column 0 west; NaN
        /// marks nodata.
        /// </summary>
        private float[] _degerler;

        /// <summary>
        /// Kilit guards every read and write of _etkin, the cached model shared by all callers.
        /// </summary>
        private static readonly object Kilit = new object();
        private static JeoitModeli _etkin;

        /// <summary>
        /// Private, so instances come only from Oku, which fills every grid field before returning.
        /// </summary>
        private JeoitModeli()
        {
        }

        /// <summary>
        /// The file stores only the chosen grid path; empty or missing content means the embedded
        /// grid.
        /// </summary>
        private static string AyarDosyasi
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "XmlToValnetix",
                    "jeoit.ini");
            }
        }

        /// <summary>Ayarlı jeoit dosyasını okur; kullanılamazsa yerleşik modele döner.</summary>
        public static JeoitModeli Etkin(out string hata)
        {
            // hata stays null on success and on a cached return; it is set only when the saved
            // file exists but fails to parse.
            hata = null;
            lock (Kilit)
            {
                // Once loaded, the cached model is returned without re-reading the settings file,
                // so a changed selection takes effect only through DosyaAyarla or a new process.
                if (_etkin != null) return _etkin;
                var dosya = KayitliDosya();
                if (dosya != null)
                {
                    try
                    {
                        // Parsing runs inside the lock, so concurrent first callers wait and reuse
                        // one result.
                        _etkin = DosyadanOku(dosya);
                        return _etkin;
                    }
                    catch (Exception ex)
                    {
                        hata = "Seçili jeoit dosyası okunamadı, yerleşik TG-20 kullanılıyor.\n"
                            + dosya + "\n" + ex.Message;
                    }
                }
                // If the embedded resource is missing, Gomulu throws, _etkin stays null and the
                // next call tries again.
                _etkin = Gomulu();
                return _etkin;
            }
        }

        /// <summary>Kullanıcının seçtiği ızgarayı etkin kılar ve hatırlar (dosya null → yerleşik).</summary>
        public static JeoitModeli DosyaAyarla(string dosya)
        {
            // Parsing happens before the lock and before saving, so if DosyadanOku throws, neither
            // the active model nor the settings file changes.
            var model = dosya == null ? Gomulu() : DosyadanOku(dosya);
            lock (Kilit) { _etkin = model; }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AyarDosyasi));
                // Null is written as an empty string, which KayitliDosya reads back as null,
                // selecting the embedded grid.
                File.WriteAllText(AyarDosyasi, dosya ?? "", System.Text.Encoding.UTF8);
            }
            catch (Exception) { /* ayar yazılamadıysa oturum için yine de geçerli */ }
            return model;
        }

        private static string KayitliDosya()
        {
            try
            {
                if (!File.Exists(AyarDosyasi)) return null;
                var metin = File.ReadAllText(AyarDosyasi).Trim();
                // Whitespace-only content counts as no selection after Trim.
                return metin.Length == 0 ? null : metin;
            }
            catch (Exception) { return null; }
        }

        /// <summary>Uygulamaya gömülü TG-20.isg; kaynak bulunamazsa hata verir.</summary>
        private static JeoitModeli Gomulu()
        {
            var asm = Assembly.GetExecutingAssembly();
            string kaynak = null;
            foreach (var k in asm.GetManifestResourceNames())
            {
                // Manifest names carry a namespace prefix, so the first name ending in TG20.isg,
                // case-insensitive, is taken.
                if (k.EndsWith("TG20.isg", StringComparison.OrdinalIgnoreCase)) { kaynak = k; break; }
            }
            if (kaynak == null) throw new InvalidOperationException("Yerleşik TG-20 jeoit modeli uygulamada bulunamadı.");
            // The embedded model gets Dosya null, so Ad falls back to "Jeoit" when the header has
            // no model name.
            using (var stream = asm.GetManifestResourceStream(kaynak))
            using (var okuyucu = new StreamReader(stream, System.Text.Encoding.UTF8))
                return Oku(okuyucu, null);
        }

        public static JeoitModeli DosyadanOku(string dosya)
        {
            // The true flag lets a byte-order mark override the UTF-8 default.
            using (var okuyucu = new StreamReader(dosya, System.Text.Encoding.UTF8, true))
                return Oku(okuyucu, dosya);
        }

        /// <summary>
        /// Header and data are read in one pass over the same reader, so the data loop continues
        /// from the line after end_of_head.
        /// </summary>
        private static JeoitModeli Oku(TextReader okuyucu, string dosya)
        {
            // --- Başlık: "begin_of_head" ... "end_of_head" arası "anahtar: değer" --
            var baslik = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string satir;
            var baslikta = false;
            while ((satir = okuyucu.ReadLine()) != null)
            {
                // Lines before begin_of_head are skipped.
                if (satir.StartsWith("begin_of_head", StringComparison.OrdinalIgnoreCase)) { baslikta = true; continue; }
                if (satir.StartsWith("end_of_head", StringComparison.OrdinalIgnoreCase)) break;
                if (!baslikta) continue;
                // The key ends at the first ':' or '='; lines without a separator or starting with
                // one are ignored, and a repeated key keeps its last value.
                var noktali = satir.IndexOfAny(new[] { ':', '=' });
                if (noktali <= 0) continue;
                baslik[satir.Substring(0, noktali).Trim()] = satir.Substring(noktali + 1).Trim();
            }
            // A null line means the input ended before end_of_head, whether or not begin_of_head
            // was seen.
            if (satir == null) throw new FormatException("ISG başlığı (begin_of_head / end_of_head) bulunamadı.");

            string Al(string anahtar) { string v; return baslik.TryGetValue(anahtar, out v) ? v : null; }
            // A missing data format or coord type is accepted; only a present, different value is
            // rejected.
            if (Al("data format") != null && !Al("data format").StartsWith("grid", StringComparison.OrdinalIgnoreCase))
                throw new FormatException("Yalnızca ızgara (grid) biçimindeki ISG dosyaları okunabilir.");
            if (Al("coord type") != null && !Al("coord type").StartsWith("geodetic", StringComparison.OrdinalIgnoreCase))
                throw new FormatException("Yalnızca coğrafi (enlem/boylam) koordinatlı ISG ızgaraları okunabilir.");

            // Açı birimi: ondalık derece ya da DMS
            var dms = (Al("coord units") ?? "deg").StartsWith("dms", StringComparison.OrdinalIgnoreCase);
            double Aci(string anahtar)
            {
                var metin = Al(anahtar) ?? throw new FormatException("ISG başlığında '" + anahtar + "' yok.");
                return dms ? DmsCoz(metin) : double.Parse(metin, CultureInfo.InvariantCulture);
            }

            // A missing nrows, ncols or angle key throws FormatException while the initializer
            // runs, so no partial model escapes.
            var model = new JeoitModeli
            {
                Dosya = dosya,
                Ad = Al("model name") ?? (dosya != null ? Path.GetFileNameWithoutExtension(dosya) : "Jeoit"),
                Elipsoid = Al("ref ellipsoid"),
                YukseklikDatumu = Al("height datum"),
                _satir = int.Parse(Al("nrows") ?? throw new FormatException("ISG başlığında 'nrows' yok."), CultureInfo.InvariantCulture),
                _sutun = int.Parse(Al("ncols") ?? throw new FormatException("ISG başlığında 'ncols' yok."), CultureInfo.InvariantCulture),
                _enlemMin = Aci("lat min"),
                _boylamMin = Aci("lon min"),
                _enlemAdim = Aci("delta lat"),
                _boylamAdim = Aci("delta lon")
            };
            // At least two rows and columns keep one full interpolation cell; a non-positive step
            // would break the index division in Ondulasyon.
            if (model._satir < 2 || model._sutun < 2 || model._enlemAdim <= 0 || model._boylamAdim <= 0)
                throw new FormatException("ISG ızgara boyutları geçersiz.");

            // Sınırlar hücre kenarlarıysa düğümler hücre merkezlerine kaydırılır
            if (Math.Abs((Aci("lat max") - model._enlemMin) / model._enlemAdim - model._satir) < 1e-6)
            {
                model._enlemMin += model._enlemAdim / 2;
                model._boylamMin += model._boylamAdim / 2;
            }

            // --- Veri: başlığın hemen ardından nrows × ncols değer, satır satır ---
            var nodata = double.TryParse(Al("nodata"), System.Globalization.NumberStyles.Float,
                CultureInfo.InvariantCulture, out var nd) ? nd : -9999.0;
            // Without data ordering, rows are north-first; any value beginning with N counts as
            // north-first.
            var kuzeyden = (Al("data ordering") ?? "N-to-S").StartsWith("N", StringComparison.OrdinalIgnoreCase);

            var deger = new float[model._satir * model._sutun];
            int sayac = 0;
            string s;
            // Values may wrap across lines in any way; reading stops once the array is full and
            // later lines are ignored.
            while ((s = okuyucu.ReadLine()) != null && sayac < deger.Length)
            {
                foreach (var metin in s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (sayac >= deger.Length) break;
                    var v = double.Parse(metin, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture);
                    var satirNo = sayac / model._sutun;
                    var sutunNo = sayac % model._sutun;
                    // İç sıra: satır 0 = en güney, sütun 0 = en batı
                    var i = (kuzeyden ? (model._satir - 1 - satirNo) : satirNo) * model._sutun + sutunNo;
                    // A value within 1e-6 of nodata becomes NaN; a non-numeric token makes
                    // double.Parse throw.
                    deger[i] = Math.Abs(v - nodata) < 1e-6 ? float.NaN : (float)v;
                    sayac++;
                }
            }
            // Too few values is an error rather than leaving zero-filled nodes.
            if (sayac < deger.Length)
                throw new FormatException("ISG ızgarasında " + deger.Length + " değer olmalı, " + sayac + " değer okundu.");
            model._degerler = deger;
            return model;
        }

        public string Ad { get; private set; }
        public string Dosya { get; private set; }

        /// <summary>Başlıktaki referans elipsoidi.</summary>
        public string Elipsoid { get; private set; }

        /// <summary>Başlıktaki yükseklik datumu.</summary>
        public string YukseklikDatumu { get; private set; }
        public double EnlemMin { get { return _enlemMin; } }
        /// <summary>
        /// The last node's latitude, not a cell edge.
        /// </summary>
        public double EnlemMax { get { return _enlemMin + (_satir - 1) * _enlemAdim; } }
        public double BoylamMin { get { return _boylamMin; } }
        public double BoylamMax { get { return _boylamMin + (_sutun - 1) * _boylamAdim; } }
        /// <summary>
        /// Spacing in arc minutes, taken from the latitude step only.
        /// </summary>
        public double AralikDakika { get { return _enlemAdim * 60.0; } }

        /// <summary>Derece cinsinden noktanın ondülasyonu (m). Izgara dışı noktada NaN.</summary>
        public double Ondulasyon(double enlem, double boylam)
        {
            // Fractional row and column indices of the point within the node grid.
            var satirSirasi = (enlem - _enlemMin) / _enlemAdim;
            var sutunSirasi = (boylam - _boylamMin) / _boylamAdim;
            // A 1e-6 index tolerance accepts points on the border despite rounding; NaN input also
            // returns NaN.
            if (double.IsNaN(satirSirasi) || double.IsNaN(sutunSirasi) ||
                satirSirasi < -1e-6 || sutunSirasi < -1e-6 ||
                satirSirasi > _satir - 1 + 1e-6 || sutunSirasi > _sutun - 1 + 1e-6)
                return double.NaN;

            satirSirasi = Math.Max(0.0, Math.Min(satirSirasi, _satir - 1));
            sutunSirasi = Math.Max(0.0, Math.Min(sutunSirasi, _sutun - 1));
            // Capping at _satir − 2 makes a point on the northern or eastern edge use the last
            // cell with weight 1 instead of reading past the array, e.g. _satir 5, index 4.0 gives
            // i0 3 and t 1.
            var i0 = Math.Min((int)satirSirasi, _satir - 2);
            var j0 = Math.Min((int)sutunSirasi, _sutun - 2);
            var t = satirSirasi - i0;
            var u = sutunSirasi - j0;
            var p = i0 * _sutun + j0;

            var n00 = _degerler[p];
            var n01 = _degerler[p + 1];
            var n10 = _degerler[p + _sutun];
            var n11 = _degerler[p + _sutun + 1];
            // Any NaN corner gives NaN rather than a partial interpolation.
            if (double.IsNaN(n00) || double.IsNaN(n01) || double.IsNaN(n10) || double.IsNaN(n11)) return double.NaN;
            // Bilinear blend: t weights the northern row, u the eastern column.
            return (1.0 - t) * ((1.0 - u) * n00 + u * n01) + t * ((1.0 - u) * n10 + u * n11);
        }

        public override string ToString()
        {
            // Example: a step of 1/60 degree prints as "1′ ızgara".
            return Ad + " (" + AralikDakika.ToString("0.##", CultureInfo.InvariantCulture) + "′ ızgara"
                + (string.IsNullOrEmpty(YukseklikDatumu) ? "" : ", " + YukseklikDatumu) + ")";
        }

        /// <summary>"dd°mm'ss.s" / "dd mm ss.s" → ondalık derece.</summary>
        private static double DmsCoz(string metin)
        {
            // Only unsigned numbers are extracted; separators and signs are dropped, so the sign
            // is restored from the text below.
            var sayilar = System.Linq.Enumerable.Select(
                        System.Linq.Enumerable.Cast<System.Text.RegularExpressions.Match>(System.Text.RegularExpressions.Regex.Matches(metin, @"\d+(?:\.\d+)?")),
                        m => double.Parse(m.Value, CultureInfo.InvariantCulture))
                    .ToList();
            if (sayilar.Count == 0) throw new FormatException("Açı okunamadı: " + metin);
            // Derece işareti yoksa, üçten az sayı varsa ve dakika işareti varsa
            // sayılar dakika ve saniye olarak okunur
            double derece, dakika = 0, saniye = 0;
            // Example: "30°15'" takes the degree branch, 30 + 15/60 = 30.25; "15'30" has no degree
            // sign, two numbers and an apostrophe, so it reads 15 minutes 30 seconds ≈ 0.2583; "30
            // 15 0" has three numbers and is degrees.
            if (metin.IndexOf('°') >= 0 || sayilar.Count >= 3 || metin.IndexOf('\'') < 0)
            {
                derece = sayilar[0];
                if (sayilar.Count > 1) dakika = sayilar[1];
                if (sayilar.Count > 2) saniye = sayilar[2];
            }
            else
            {
                derece = 0;
                dakika = sayilar[0];
                if (sayilar.Count > 1) saniye = sayilar[1];
            }
            var mutlak = derece + dakika / 60.0 + saniye / 3600.0;
            // Negative only when the text, after leading whitespace, starts with '-'.
            return metin.TrimStart().StartsWith("-") ? -mutlak : mutlak;
        }
    }
}
