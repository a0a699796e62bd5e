/*
 * Assigns platform and slope definitions to kilometre intervals along a route and holds the
 * corridor, superelevation and slope-search settings. Lookups take the first interval that
 * contains a km. AralikSorunlari checks a set of intervals for gaps, overlaps and uncovered ends,
 * and Imza reduces the whole definition to a number through its XML text so changes can be
 * spotted. Each class offers Kopyala, which also copies nested lists, so a copy can be edited
 * without touching the original.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace XmlToValnetix.Cizim
{
    /// <summary>Şev kademesi</summary>
    public class SevKademesi
    {
        public double Egim { get; set; } = 1.5;
        public double Yukseklik { get; set; }
        public double BermGenisligi { get; set; }
        public double BermEgimi { get; set; } = -4;

        /// <summary>
        /// Every member is a double, so a memberwise copy is already independent.
        /// </summary>
        public SevKademesi Kopyala() { return (SevKademesi)MemberwiseClone(); }
    }

    /// <summary>Şev tanımı</summary>
    public class SevTanimi : IKutuphaneOgesi
    {
        public string Ad { get; set; } = "Yeni Şev";
        public string Kategori { get; set; } = "";
        public string Aciklama { get; set; } = "";
        public bool HendekVar { get; set; }
        public double HendekDerinligi { get; set; } = 0.5;
        public double HendekTabanGenisligi { get; set; }
        public double HendekIcSevi { get; set; } = 2.0;

        [XmlArrayItem("Kademe")]
        public List<SevKademesi> Kazi { get; set; } = new List<SevKademesi>();
        [XmlArrayItem("Kademe")]
        public List<SevKademesi> Dolgu { get; set; } = new List<SevKademesi>();

        public SevTanimi Kopyala()
        {
            // The memberwise copy would share the Kazi and Dolgu lists, so they are rebuilt from
            // copied steps; strings cannot change in place and can stay shared.
            var k = (SevTanimi)MemberwiseClone();
            k.Kazi = Kazi.Select(a => a.Kopyala()).ToList();
            k.Dolgu = Dolgu.Select(a => a.Kopyala()).ToList();
            return k;
        }

        public override string ToString() { return Ad; }
    }

    /// <summary>Platformun geçerli olduğu [Bas, Bit] km aralığı — aralıklar birleşince bütün güzergahı kaplamalıdır.</summary>
    public class PlatformAraligi : IKmAraligi
    {
        public double BaslangicKm { get; set; }
        public double BitisKm { get; set; }
        public PlatformTanimi Platform { get; set; } = new PlatformTanimi();
        [XmlIgnore]
        public string TanimAdi { get { return Platform?.Ad ?? ""; } }

        public PlatformAraligi Kopyala()
        {
            // A null Platform stays null in the copy.
            return new PlatformAraligi { BaslangicKm = BaslangicKm, BitisKm = BitisKm, Platform = Platform?.Kopyala() };
        }
    }

    public class SevAraligi : IKmAraligi
    {
        public double BaslangicKm { get; set; }
        public double BitisKm { get; set; }
        public SevTanimi Sev { get; set; } = new SevTanimi();
        [XmlIgnore]
        public string TanimAdi { get { return Sev?.Ad ?? ""; } }

        public SevAraligi Kopyala()
        {
            return new SevAraligi { BaslangicKm = BaslangicKm, BitisKm = BitisKm, Sev = Sev?.Kopyala() };
        }
    }

    /// <summary>
    /// Browsable(false) hides the interval lists and Bos from property-grid style editors, so only
    /// the attributed settings below appear there.
    /// </summary>
    public class TipKesitTanimi
    {
        /// <summary>Platform aralıkları — bütün güzergahı kesintisiz kaplamalı.</summary>
        [Browsable(false)]
        public List<PlatformAraligi> Platformlar { get; set; } = new List<PlatformAraligi>();

        /// <summary>Şev aralıkları</summary>
        [Browsable(false)]
        public List<SevAraligi> Sevler { get; set; } = new List<SevAraligi>();

        public TipKesitTanimi Kopyala()
        {
            // MemberwiseClone carries over the corridor and slope settings; only the two interval
            // lists need rebuilding.
            var k = (TipKesitTanimi)MemberwiseClone();
            k.Platformlar = Platformlar.Select(p => p.Kopyala()).ToList();
            k.Sevler = Sevler.Select(s => s.Kopyala()).ToList();
            return k;
        }

        /// <summary>Hiç aralık tanımlı değil.</summary>
        [Browsable(false)]
        public bool Bos { get { return Platformlar.Count == 0 && Sevler.Count == 0; } }

        public PlatformTanimi PlatformBul(double km)
        {
            // Intervals are searched in list order, not sorted, with 1e-6 tolerance at both ends.
            // On a shared boundary the earlier listed interval wins: km 1000 with [0,1000] and
            // [1000,2000] gives the first. No match gives null.
            var a = Platformlar.FirstOrDefault(x => km >= x.BaslangicKm - 1e-6 && km <= x.BitisKm + 1e-6);
            return a?.Platform;
        }

        public SevTanimi SevBul(double km)
        {
            // Uses the same first-match and tolerance rule as PlatformBul.
            var a = Sevler.FirstOrDefault(x => km >= x.BaslangicKm - 1e-6 && km <= x.BitisKm + 1e-6);
            return a?.Sev;
        }

        /// <summary>Değişim algılama için tanımın kısa imzası (XML metninin karması)</summary>
        public double Imza()
        {
            var sw = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            new XmlSerializer(typeof(TipKesitTanimi)).Serialize(sw, this);
            // The int hash of the XML text is widened to double. Equal text gives equal values,
            // but different definitions can collide, and runtimes that randomise string hashing
            // give other values in another process.
            return sw.ToString().GetHashCode();
        }

        /// <summary>Bir tanım listesi güzergahı kaplıyor mu? Boş dönerse sorunsuz.</summary>
        public static List<string> AralikSorunlari(IEnumerable<IKmAraligi> araliklar, double guzergahBas, double guzergahBit, string ad)
        {
            var sonuc = new List<string>();
            // Sorting by start lets gaps and overlaps be found by comparing neighbours. An empty
            // list reports no problems.
            var liste = araliklar.OrderBy(a => a.BaslangicKm).ToList();
            if (liste.Count == 0) return sonuc;
            // Zero-length or reversed intervals are reported but still take part in the checks
            // below.
            foreach (var a in liste.Where(a => a.BitisKm <= a.BaslangicKm))
                sonuc.Add(ad + ": " + GuzergahNesnesi.KmMetni(a.BaslangicKm, 3) + " aralığının bitişi başlangıcından büyük değil.");
            if (liste[0].BaslangicKm > guzergahBas + 1e-3)
                sonuc.Add(ad + ": " + GuzergahNesnesi.KmMetni(guzergahBas, 3) + " - " + GuzergahNesnesi.KmMetni(liste[0].BaslangicKm, 3) + " arası tanımsız.");
            // Gaps and overlaps under 1e-3 are ignored. E.g. a route 0–3000 with [0,1000] and
            // [1200,3000] reports 1000–1200 as undefined.
            for (int i = 1; i < liste.Count; i++)
            {
                double onceki = liste[i - 1].BitisKm, sonraki = liste[i].BaslangicKm;
                if (sonraki > onceki + 1e-3)
                    sonuc.Add(ad + ": " + GuzergahNesnesi.KmMetni(onceki, 3) + " - " + GuzergahNesnesi.KmMetni(sonraki, 3) + " arası tanımsız.");
                else if (sonraki < onceki - 1e-3)
                    sonuc.Add(ad + ": " + GuzergahNesnesi.KmMetni(sonraki, 3) + " - " + GuzergahNesnesi.KmMetni(onceki, 3) + " arası iki aralıkta birden tanımlı.");
            }
            // The end check uses the largest end over all intervals, not the end of the last
            // sorted one.
            double son = liste.Max(a => a.BitisKm);
            if (son < guzergahBit - 1e-3)
                sonuc.Add(ad + ": " + GuzergahNesnesi.KmMetni(son, 3) + " - " + GuzergahNesnesi.KmMetni(guzergahBit, 3) + " arası tanımsız.");
            return sonuc;
        }

        // ---------------- Koridor ----------------
        [Category("Koridor")]
        [DisplayName("Kesit Aralığı (m)")]
        [Description("Koridor oluşturulurken doğrularda kesit alınacak aralık.")]
        public double KesitAraligi { get; set; } = 20;
        [Category("Koridor")]
        [DisplayName("Kurplarda Kesit Aralığı (m)")]
        [Description("Kurp ve spirallerde kesit alınacak aralık.")]
        public double KurpKesitAraligi { get; set; } = 10;
        [Category("Koridor")]
        [DisplayName("Geometri Noktalarında Kesit")]
        [Description("Doğru/kurp/spiral birleşimlerinde ve aralık sınırlarında da kesit alınsın.")]
        public bool GeometriNoktalarindaKesit { get; set; } = true;

        // ---------------- Platform / şev ----------------
        [Category("Platform")]
        [DisplayName("Dever Uygula")]
        [Description("Kurplarda \"Dever Uygula\" işaretli noktaların eğimi yerine güzergahın dever eğimi kullanılır.")]
        public bool DeverUygula { get; set; } = true;
        [Category("Şev")]
        [DisplayName("Şev Arama Mesafesi (m)")]
        [Description("Şevin araziyle kesişimi platform ucundan en çok bu yatay mesafeye kadar aranır.")]
        public double SevAramaMesafesi { get; set; } = 50;
        [Category("Şev")]
        [DisplayName("Arazi Yüzeyi")]
        [Description("Şevlerin bağlanacağı arazi yüzeyinin (üçgen model) adı. Boşsa koridorda arazi kullanılmaz (şevler yaklaşık çizilir).")]
        public string AraziYuzeyi { get; set; } = "";
    }
}
