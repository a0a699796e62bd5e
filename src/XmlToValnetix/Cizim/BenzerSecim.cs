/*
 * Loads and saves the "select similar" criteria as 0/1 lines in a per-user ini file, and builds a
 * text key for each drawing object from those criteria. Objects whose keys are equal count as
 * similar. Kosul gathers the keys of the sample objects into a set and returns a test that
 * recomputes the key for each candidate. Ozet lists the same criteria as readable text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace XmlToValnetix.Cizim
{
    /// <summary> Benzer nesne seçerken hangi ölçütlere bakılacağı. </summary>
    public class BenzerSecimAyari
    {
        /// <summary>
        /// Defaults apply when the file is missing or a key is absent: layer, style and name are
        /// on; colour, line type and line weight are off.
        /// </summary>
        public bool Tabaka = true, Renk, CizgiTipi, CizgiKalinligi, Stil = true, Ad = true;

        static string Yol => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "XmlToValnetix", "benzersecim.ini");

        static BenzerSecimAyari _gecerli;
        /// <summary> Uygulama boyunca geçerli olan benzer seçim ölçütleri. </summary>
        public static BenzerSecimAyari Gecerli => _gecerli ?? (_gecerli = Yukle());

        /// <summary>
        /// Every field is a bool, so the shallow copy is fully independent.
        /// </summary>
        public BenzerSecimAyari Kopyala() => (BenzerSecimAyari)MemberwiseClone();

        static BenzerSecimAyari Yukle()
        {
            var a = new BenzerSecimAyari();
            try
            {
                if (!File.Exists(Yol)) return a;
                foreach (string satir in File.ReadAllLines(Yol))
                {
                    int eq = satir.IndexOf('=');
                    // Lines with no '=', or with '=' as the first character, are skipped.
                    if (eq <= 0) continue;
                    // Only the exact value "1" (after trimming) means true, so "true" or "yes"
                    // read as false.
                    bool d = satir.Substring(eq + 1).Trim() == "1";
                    switch (satir.Substring(0, eq).Trim())
                    {
                        case "Tabaka": a.Tabaka = d; break;
                        case "Renk": a.Renk = d; break;
                        case "CizgiTipi": a.CizgiTipi = d; break;
                        case "CizgiKalinligi": a.CizgiKalinligi = d; break;
                        case "Stil": a.Stil = d; break;
                        case "Ad": a.Ad = d; break;
                    }
                }
            }
            catch (Exception) { }
            return a;
        }

        public void Kaydet()
        {
            // Gecerli is replaced even if the write below fails, so the settings apply for this
            // session. A copy is stored so later edits to this instance don't leak in.
            _gecerli = Kopyala();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Yol));
                string B(bool v) => v ? "1" : "0";
                File.WriteAllLines(Yol, new[]
                {
                    "Tabaka=" + B(Tabaka), "Renk=" + B(Renk), "CizgiTipi=" + B(CizgiTipi),
                    "CizgiKalinligi=" + B(CizgiKalinligi), "Stil=" + B(Stil), "Ad=" + B(Ad),
                });
            }
            catch (Exception) { }
        }
    }

    /// <summary> "Benzerini seç" – seçili nesnelerle aynı tipte ve seçilen ölçütlerde uyan
    /// nesneleri bulur. </summary>
    public static class BenzerSecim
    {
        /// <summary>
        /// Per-type cache, guarded by a lock on the dictionary itself.
        /// </summary>
        static readonly Dictionary<Type, PropertyInfo[]> StilOzellikleri =
            new Dictionary<Type, PropertyInfo[]>();
        static PropertyInfo[] Stiller(Type tip)
        {
            lock (StilOzellikleri)
            {
                if (!StilOzellikleri.TryGetValue(tip, out var s))
                    StilOzellikleri[tip] = s = tip.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 &&
                                    typeof(CizimStili).IsAssignableFrom(p.PropertyType))
                        .OrderBy(p => p.Name, StringComparer.Ordinal).ToArray();
                return s;
            }
        }

        /// <summary> Bir nesnenin seçim ölçütlerindeki biçimi (aynı anahtarlı nesneler grupta olur). </summary>
        public static string Anahtar(CizimNesnesi n, BenzerSecimAyari a)
        {
            // The full type name always comes first, so objects of different types never share a
            // key.
            var parca = new List<string> { n.GetType().FullName };
            if (a.Tabaka) parca.Add("T:" + n.TabakaAdi);
            if (a.Renk) parca.Add("R:" + (n.OzelRenk.HasValue ? n.OzelRenk.Value.ToArgb().ToString() : "tabaka"));
            if (a.CizgiTipi) parca.Add("C:" + n.CizgiTipi.ToString());
            // "R" with the invariant culture keeps all digits, so only exactly equal weights
            // match.
            if (a.CizgiKalinligi) parca.Add("K:" + n.CizgiKalinligi.ToString("R", CultureInfo.InvariantCulture));
            if (a.Stil)
                foreach (var p in Stiller(n.GetType()))
                {
                    string v;
                    // A null style or name gives "", and a getter that throws gives "?".
                    try { v = (p.GetValue(n) as CizimStili)?.Ad ?? ""; }
                    catch (Exception) { v = "?"; }
                    parca.Add("S:" + p.Name + "=" + v);
                }
            // Only block objects add a name part.
            if (a.Ad && n is BlokNesnesi bn) parca.Add("A:" + bn.Ad);
            return string.Join("|", parca);
        }

        /// <summary> Örneklerden uyan-nesne koşulu üretir (boş seçimde null). </summary>
        public static Func<CizimNesnesi, bool> Kosul(IEnumerable<CizimNesnesi> ornekler, BenzerSecimAyari a)
        {
            // Two samples with identical keys give a set of one. No samples give null instead of a
            // test that matches nothing.
            var kume = new HashSet<string>(ornekler.Select(n => Anahtar(n, a)));
            return kume.Count == 0 ? null : (Func<CizimNesnesi, bool>)(n => kume.Contains(Anahtar(n, a)));
        }

        /// <summary> Seçilen ölçütlerin okunur özeti ("tip, tabaka, stil"). </summary>
        public static string Ozet(BenzerSecimAyari a)
        {
            var s = new List<string> { "tip" };
            if (a.Tabaka) s.Add("tabaka");
            if (a.Renk) s.Add("renk");
            if (a.CizgiTipi) s.Add("çizgi tipi");
            if (a.CizgiKalinligi) s.Add("kalınlık");
            if (a.Stil) s.Add("stil");
            if (a.Ad) s.Add("blok adı");
            return string.Join(", ", s);
        }
    }
}
