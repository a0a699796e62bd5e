/*
 * Describes profile label settings. A style holds text templates with placeholders, decimal
 * counts, options for the start, end and PVI of vertical curves, marker colours and a nested
 * appearance. A rule ties a label type to a style, a km range, a placement and a thinning
 * distance. A set of rules is written to and read from XML. A static factory supplies ready-made
 * styles per type and default rules. Each of the three data types can deep-copy itself through
 * Kopyala, and the style and rule build a flat signature string of every setting through Imza.
 * Colours reach XML only as hex text through hidden string properties, because the Color
 * properties themselves are XmlIgnore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing;

namespace XmlToValnetix.Cizim
{
    /// <summary>Profil etiketi stili — etiket metni (Metin) yer tutucular içerebilir: {Km} {Kot}
    /// (profil noktasında), {Egim} {EgimBinde} {Boy} (doğrultu), {GirisEgim} {CikisEgim} (kırılma
    /// noktası), {L} {R} {K} {A} {T} (düşey kurp), {PviKm} {PviKot} {GirisKm} {GirisKot} {CikisKm}
    /// {CikisKot} (kurp PVI/baş/son), {Km} {Kot} {Boy} {Egim} {EgimBinde} {Nokta} (yatay geometri noktası).</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ProfilEtiketStili
    {
        [Category("1 Genel"), DisplayName("Ad")]
        public string Ad { get; set; } = "";

        /// <summary>
        /// The description appends the YerTutucular constant, which works inside an attribute only
        /// because that value is a compile-time constant string.
        /// </summary>
        [Category("1 Genel"), DisplayName("Metin"),
         Description("Etiket yazısı (kurplarda PVI'deki yazı)." + YerTutucular)]
        public string Metin { get; set; } = "";
        [Category("1 Genel"), DisplayName("Dik Yazı"),
         Description("Yazı 90° döndürülerek (aşağıdan yukarı) yazılır; yoksa yataydır (doğrultu etiketi doğrultuya paraleldir).")]
        public bool Dikey { get; set; } = false;
        [Category("1 Genel"), DisplayName("Yazı Yüksekliği (mm)")]
        public double YaziMm { get; set; } = 2.0;
        [Category("1 Genel"), DisplayName("Kılavuz Çizgisi"),
         Description("Profil noktasından etikete çizgi çizilir (kurplarda kurbun başı ile sonu arasında köşeli ayraç).")]
        public bool Kilavuz { get; set; } = true;

        [Category("2 Ondalıklar"), DisplayName("Km Ondalık")]
        public int KmOndalik { get; set; } = 2;
        [Category("2 Ondalıklar"), DisplayName("Kot Ondalık")]
        public int KotOndalik { get; set; } = 3;
        [Category("2 Ondalıklar"), DisplayName("Eğim Ondalık")]
        public int EgimOndalik { get; set; } = 3;
        [Category("2 Ondalıklar"), DisplayName("Boy Ondalık")]
        public int BoyOndalik { get; set; } = 2;
        /// <summary>
        /// There is no initializer, so radius values default to 0 decimals unless a preset sets
        /// YaricapOndalik, as the curve preset in Hazir does with 3.
        /// </summary>
        [Category("2 Ondalıklar"), DisplayName("Yarıçap Ondalık")]
        public int YaricapOndalik { get; set; }

        // Kurp başı / sonu etiketleri (3 Düşey Kurp kategorisi).
        [Category("3 Düşey Kurp"), DisplayName("Kurp Başı/Sonu Etiketleri"),
         Description("Kurbun başında ve sonunda profilden yukarı sabit boyda kılavuz çizgisi ve yazı (Kurp Başı / Kurp Sonu Metni).")]
        public bool UcEtiketleri { get; set; } = false;
        /// <summary>
        /// The default holds a backslash followed by n as two literal characters, not a newline,
        /// matching the line-break syntax that YerTutucular tells users to type.
        /// </summary>
        [Category("3 Düşey Kurp"), DisplayName("Kurp Başı Metni"),
         Description("Kurbun başındaki yazı." + YerTutucular)]
        public string BasMetni { get; set; } = "KM:{GirisKm}\\nKOT:{GirisKot}";
        [Category("3 Düşey Kurp"), DisplayName("Kurp Sonu Metni"),
         Description("Kurbun sonundaki yazı." + YerTutucular)]
        public string SonMetni { get; set; } = "KM:{CikisKm}\\nKOT:{CikisKot}";
        [Category("3 Düşey Kurp"), DisplayName("Baş/Son Kılavuz Boyu (mm)"),
         Description("Kurp başı ve sonu kılavuz çizgisinin profilden yukarı boyu (eksi: aşağı); yazı çizginin ucuna yazılır.")]
        public double UcKilavuzMm { get; set; } = 20.0;
        [Category("3 Düşey Kurp"), DisplayName("Baş/Son Yazısı Dik")]
        public bool UcYaziDikey { get; set; } = true;

        /// <summary>
        /// This must stay a const, because the Description attributes above and below concatenate
        /// it at compile time.
        /// </summary>
        private const string YerTutucular =
            " Yer tutucular: {Km} {Kot} — kilometre ve kot; {Egim} {EgimBinde} {Boy} — doğrultu eğimi (%, ‰) " +
            "ve PVI'ler arası boy; {GirisEgim} {CikisEgim} — PVI'deki eğimler (%); {L} {R} {K} {A} {T} — kurp " +
            "boyu, yarıçapı, K değeri, eğim farkı (%) ve teğet boyu; {PviKm} {PviKot} {GirisKm} {GirisKot} " +
            "{CikisKm} {CikisKot} — kurbun PVI'si, başı ve sonu; {Nokta} — yatay geometri noktasının türü. " +
            "Alt satıra geçmek için \\n yazın (ör. KM:{Km}\\nKOT:{Kot}).";

        // Kurp PVI işareti (PVI'de bir işaret) ve teğet uzantıları rengi (kurp türü etiketleri için);
        // boş (Empty) renk = etiketin rengi.
        [Category("3 Düşey Kurp"), DisplayName("PVI İşareti"),
         Description("Kurbun PVI'sine (teğetlerin kesiştiği noktaya) üçgen çizilir; PVI yazısı bu noktaya göre konumlanır.")]
        public bool PviIsareti { get; set; } = false;
        [Category("3 Düşey Kurp"), DisplayName("PVI İşareti Rengi"),
         Description("Boş (Empty): etiketin rengi.")]
        [XmlIgnore]
        public Color IsaretRengi { get; set; } = Color.Empty;
        /// <summary>
        /// This is a hidden companion to IsaretRengi. It takes the XML element name IsaretRengi, so
        /// the file stores "#RRGGBB" text or an empty string instead of the XmlIgnore'd Color.
        /// During deserialization the setter parses the text back through RenkOku.
        /// </summary>
        [Browsable(false)]
        [XmlElement("IsaretRengi")]
        public string IsaretRengiMetni
        {
            get => RenkYaz(IsaretRengi);
            set => IsaretRengi = RenkOku(value);
        }
        [Category("3 Düşey Kurp"), DisplayName("Teğet Uzantıları")]
        [Description("Kurbun başından ve sonundan PVI'ye kesikli teğet çizgileri çizilir.")]
        public bool TegetUzantilari { get; set; } = false;
        [Category("3 Düşey Kurp"), DisplayName("Teğet Uzantısı Rengi")]
        [Description("Boş (Empty): etiketin rengi.")]
        [XmlIgnore]
        public Color TegetRengi { get; set; } = Color.Empty;
        /// <summary>
        /// This plays the same companion role for TegetRengi: it is hidden from the property grid
        /// and carries the colour as hex text under the TegetRengi element.
        /// </summary>
        [Browsable(false)]
        [XmlElement("TegetRengi")]
        public string TegetRengiMetni
        {
            get => RenkYaz(TegetRengi);
            set => TegetRengi = RenkOku(value);
        }

        // İşaret (PVI işareti, teğet uzantısı) renkleri: "#RRGGBB" metni, boşsa "".
        internal static string RenkYaz(Color renk) =>
            renk.IsEmpty ? "" : ColorTranslator.ToHtml(Color.FromArgb(renk.R, renk.G, renk.B));
        /// <summary>
        /// Null, empty or whitespace-only text yields Color.Empty, meaning "use the label's
        /// colour". Any other text goes to ColorTranslator.FromHtml, so a malformed value fails
        /// while the set is being read.
        /// </summary>
        internal static Color RenkOku(string metin) =>
            string.IsNullOrWhiteSpace(metin) ? Color.Empty : ColorTranslator.FromHtml(metin);

        [Category("4 Görünüm"), DisplayName("Görünüm"),
         Description("Tabaka, renk ve kalınlık. Tabaka ve renk boşsa şablonun some etiketi tabakası kullanılır.")]
        public BilesenStili Gorunum { get; set; } = new BilesenStili();

        /// <summary>
        /// The copy is deep: MemberwiseClone already copies strings, numbers, bools and the Color
        /// structs by value. Only Gorunum is a shared reference, so it is cloned separately, and a
        /// null Gorunum becomes a fresh default.
        /// </summary>
        public ProfilEtiketStili Kopyala()
        {
            var kopya = (ProfilEtiketStili)MemberwiseClone();
            kopya.Gorunum = Gorunum?.Kopyala() ?? new BilesenStili();
            return kopya;
        }

        /// <summary>
        /// Doubles use the "R" round-trip format with the invariant culture, so the signature is
        /// the same under any locale and differs whenever a value differs. Colours enter through
        /// their hex text, so two colours differing only in alpha give equal signatures. If Gorunum
        /// is null, each of its five fields joins as an empty string.
        /// </summary>
        public string Imza() => string.Join("|", Ad, Metin, YaziMm.ToString("R", CultureInfo.InvariantCulture),
            Dikey, Kilavuz, KmOndalik, KotOndalik, EgimOndalik, BoyOndalik, YaricapOndalik, UcEtiketleri,
            BasMetni, SonMetni, UcKilavuzMm.ToString("R", CultureInfo.InvariantCulture), UcYaziDikey,
            PviIsareti, TegetUzantilari, IsaretRengiMetni, TegetRengiMetni,
            Gorunum?.Gorunur, Gorunum?.Tabaka, Gorunum?.RenkMetni, Gorunum?.TabakaRengiMetni,
            Gorunum?.Kalinlik.ToString("R", CultureInfo.InvariantCulture));

        public override string ToString() => Ad;
    }

    /// <summary>Bir etiket kuralı: hangi profil noktalarına, hangi stille, ne aralık/konumla.</summary>
    public class ProfilEtiketi
    {
        /// <summary>
        /// The label type selects which profile points the rule applies to; Yeni and Hazir branch
        /// on it.
        /// </summary>
        public ProfilEtiketTuru Tur { get; set; }
        public ProfilEtiketStili Stil { get; set; } = new ProfilEtiketStili();
        /// <summary>
        /// The default of 100 is kept by Yeni for every type except AraKm, which sets 20.
        /// </summary>
        public double Aralik { get; set; } = 100.0;
        public bool BaslangicOtomatik { get; set; } = true;
        public double BaslangicKm { get; set; }
        public bool BitisOtomatik { get; set; } = true;
        public double BitisKm { get; set; }
        public EtiketKonumTuru Konum { get; set; }
        /// <summary>Çizimden mm yönünde ek uzaklık (ızgara üstü/altıyla birlikte kullanılır).</summary>
        public double KonumMm { get; set; } = 5.0;
        /// <summary>Mesafe tabanlı seyreltme (mm): iki ardışık etiket arası en az bu kadar olmalı; 0 = kapalı.</summary>
        public double Seyreltme { get; set; }
        public bool Kademeli { get; set; }

        /// <summary>
        /// Stil is cloned through its own Kopyala, so editing the copy's style never alters the
        /// original. A null Stil is replaced by a default style.
        /// </summary>
        public ProfilEtiketi Kopyala()
        {
            var kopya = (ProfilEtiketi)MemberwiseClone();
            kopya.Stil = Stil?.Kopyala() ?? new ProfilEtiketStili();
            return kopya;
        }

        /// <summary>
        /// Fields are joined with ";" and the nested style signature, itself joined with "|", is
        /// embedded whole. A null Stil leaves that field empty.
        /// </summary>
        public string Imza() => string.Join(";", Tur, Stil?.Imza(), Aralik.ToString("R", CultureInfo.InvariantCulture),
            BaslangicOtomatik, BaslangicKm.ToString("R", CultureInfo.InvariantCulture), BitisOtomatik,
            BitisKm.ToString("R", CultureInfo.InvariantCulture), Konum,
            KonumMm.ToString("R", CultureInfo.InvariantCulture), Seyreltme.ToString("R", CultureInfo.InvariantCulture), Kademeli);
    }

    /// <summary>Kaydedilebilir etiket seti — tüm profil etiketi kuralları.</summary>
    [XmlRoot("ProfilEtiketSeti")]
    public class ProfilEtiketSeti
    {
        /// <summary>
        /// XmlElement on the list writes each rule as a repeated Etiket element directly under the
        /// root, with no wrapping list element.
        /// </summary>
        [XmlElement("Etiket")]
        public List<ProfilEtiketi> Etiketler { get; set; } = new List<ProfilEtiketi>();

        /// <summary>
        /// The path sits under the user's roaming application data folder. It is recomputed on each
        /// access, and nothing here creates the directory.
        /// </summary>
        public static string Klasor => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "XmlToValnetix", "ProfilEtiketSetleri");

        /// <summary>
        /// FileMode.Create truncates an existing file, so saving replaces the previous set
        /// entirely.
        /// </summary>
        public void Kaydet(string yol)
        {
            using (var akim = new FileStream(yol, FileMode.Create))
                new XmlSerializer(typeof(ProfilEtiketSeti)).Serialize(akim, this);
        }

        /// <summary>
        /// FileMode.Open throws if the file does not exist. Colours come back through the hex
        /// properties, and values missing from the XML keep their initializer defaults.
        /// </summary>
        public static ProfilEtiketSeti Oku(string yol)
        {
            using (var akim = new FileStream(yol, FileMode.Open, FileAccess.Read))
                return (ProfilEtiketSeti)new XmlSerializer(typeof(ProfilEtiketSeti)).Deserialize(akim);
        }
    }

    /// <summary>Hazır etiket stilleri ve varsayılan kurulum.</summary>
    public static class ProfilEtiketStilleri
    {
        /// <summary>
        /// The three display names for label positions: from the profile, from above the grid and
        /// from below the grid.
        /// </summary>
        public static readonly string[] KonumAdlari =
            { "Profilden", "Izgara üstünden", "Izgara altından" };

        /// <summary>Etiket türüne göre kullanıcıya gösterilen ad.</summary>
        public static string TurAdi(ProfilEtiketTuru tur) => tur switch
        {
            ProfilEtiketTuru.AnaKm => "Ana Km",
            ProfilEtiketTuru.AraKm => "Ara Km",
            ProfilEtiketTuru.KirilmaNoktalari => "Kırılma Noktaları (PVI)",
            ProfilEtiketTuru.Dogrultular => "Doğrultular",
            ProfilEtiketTuru.TepeKurplari => "Tepe Kurpları",
            ProfilEtiketTuru.CukurKurplari => "Çukur Kurpları",
            _ => "Yatay Geometri Noktaları",
        };

        /// <summary>
        /// This is a shorthand for simple presets. Properties it does not set keep the class
        /// defaults, for example Km with 2 decimals and Kot with 3.
        /// </summary>
        private static ProfilEtiketStili S(string ad, string metin, bool dikey, bool kilavuz, double yaziMm = 2.0)
            => new ProfilEtiketStili { Ad = ad, Metin = metin, Dikey = dikey, Kilavuz = kilavuz, YaziMm = yaziMm };

        /// <summary>
        /// This two-line KM/KOT preset differs from S by using 3 Km decimals, and it is shared by
        /// the main km and PVI lists.
        /// </summary>
        private static ProfilEtiketStili KmKot(string ad) => new ProfilEtiketStili
        { Ad = ad, Metin = "KM:{Km}\\nKOT:{Kot}", Dikey = true, Kilavuz = true, YaziMm = 2.0, KmOndalik = 3, KotOndalik = 3 };

        /// <summary>Bir türe ait hazır stiller (ilk madde varsayılan).</summary>
        public static List<ProfilEtiketStili> Hazir(ProfilEtiketTuru tur) => tur switch
        {
            ProfilEtiketTuru.AnaKm => new List<ProfilEtiketStili>
            {
                S("Km ve Kot", "{Km}  {Kot}", true, true, 2.0),
                S("TR KGM Ana Km", "Km {Km}", true, true, 2.5),
                S("Yalnız Km", "{Km}", true, true, 2.0),
                KmKot("KM-KOT (iki satır)"),
            },
            ProfilEtiketTuru.AraKm => new List<ProfilEtiketStili>
            {
                S("Ara Km Çentiği", "", false, true, 2.0),
                S("Ara Km ve Kot", "{Km}  {Kot}", true, true, 1.8),
            },
            ProfilEtiketTuru.KirilmaNoktalari => new List<ProfilEtiketStili>
            {
                S("PVI", "PVI {Km}  {Kot}", true, true, 2.0),
                S("TR KGM Km ve Kot", "{Km}  {Kot}", true, true, 2.0),
                S("PVI ve Eğimler", "PVI {Km}  {Kot}  %{GirisEgim} / %{CikisEgim}", true, true, 2.0),
                KmKot("KM-KOT (iki satır)"),
            },
            ProfilEtiketTuru.Dogrultular => new List<ProfilEtiketStili>
            {
                S("TCDD Eğim %", "%{Egim}  L={Boy}", false, false, 2.0),
                S("Eğim Binde", "‰{EgimBinde}  L={Boy}", false, false, 2.0),
                S("Yalnız Eğim %", "%{Egim}", false, false, 2.0),
            },
            ProfilEtiketTuru.TepeKurplari or ProfilEtiketTuru.CukurKurplari => new List<ProfilEtiketStili>
            {
                new ProfilEtiketStili { Ad = "Kurp KM-KOT (baş, PVI, son)", Metin = "KM:{PviKm}\\nKOT:{PviKot}\\nL:{L}\\nR:{R}",
                    YaziMm = 2.0, Dikey = false, Kilavuz = false,
                    KmOndalik = 3, KotOndalik = 3, BoyOndalik = 3, YaricapOndalik = 3,
                    UcEtiketleri = true, UcKilavuzMm = 20.0, UcYaziDikey = true,
                    PviIsareti = true, TegetUzantilari = true,
                    IsaretRengi = Color.DodgerBlue, TegetRengi = Color.Gray },
                S("TCDD Düşey Kurb", "L={L}  R={R}", false, true, 2.0),
                S("Kurp K Değeri", "L={L}  K={K}  A=%{A}", false, true, 2.0),
                S("Kurp Ayrıntılı", "PVI {PviKm}  L={L}  R={R}  T={T}", false, true, 2.0),
            },
            _ => new List<ProfilEtiketStili>
            {
                S("Yatay Geometri Noktası", "{Nokta}  {Km}", true, true, 2.0),
            },
        };

        /// <summary>Türe göre varsayılan konum + seçili stil ile yeni bir etiket kuralı.</summary>
        public static ProfilEtiketi Yeni(ProfilEtiketTuru tur, string stilAdi = null)
        {
            // Hazir builds new style objects on every call, so the chosen style belongs to this
            // rule alone and can be edited without touching other rules.
            var listedeki = Hazir(tur);
            // A null or unmatched style name falls back to the first entry, the type's default.
            // For example, Yeni(TepeKurplari) takes "Kurp KM-KOT (baş, PVI, son)".
            var stil = listedeki.FirstOrDefault(s => s.Ad == stilAdi) ?? listedeki[0];
            var etiket = new ProfilEtiketi { Tur = tur, Stil = stil };
            // The switch sets only placement and, for km types, spacing. Types without their own
            // case keep the default spacing of 100.
            switch (tur)
            {
                case ProfilEtiketTuru.AnaKm:
                    etiket.Aralik = 100; etiket.Konum = EtiketKonumTuru.ProfilUzerinden; etiket.KonumMm = 10; break;
                case ProfilEtiketTuru.AraKm:
                    etiket.Aralik = 20; etiket.Konum = EtiketKonumTuru.ProfilUzerinden; etiket.KonumMm = 2; break;
                case ProfilEtiketTuru.KirilmaNoktalari:
                    etiket.Konum = EtiketKonumTuru.IzgaraUstunden; etiket.KonumMm = 1.5; break;
                case ProfilEtiketTuru.Dogrultular:
                    etiket.Konum = EtiketKonumTuru.ProfilUzerinden; etiket.KonumMm = 1.5; break;
                case ProfilEtiketTuru.TepeKurplari:
                    // The offset depends on the chosen style: the default curve preset has
                    // PviIsareti set, which gives 3 mm, while "TCDD Düşey Kurb" does not and gives
                    // 6 mm.
                    etiket.Konum = EtiketKonumTuru.ProfilUzerinden; etiket.KonumMm = stil.PviIsareti ? 3 : 6; break;
                case ProfilEtiketTuru.CukurKurplari:
                    // This mirrors the crest case, but without a PVI marker the offset is -6 mm,
                    // the opposite sign. For example, Yeni(CukurKurplari, "Kurp K Değeri") gives
                    // -6.
                    etiket.Konum = EtiketKonumTuru.ProfilUzerinden; etiket.KonumMm = stil.PviIsareti ? 3 : -6; break;
                default:
                    // Every type not listed above, which in TurAdi is the horizontal geometry
                    // points, is placed from below the grid.
                    etiket.Konum = EtiketKonumTuru.IzgaraAltindan; etiket.KonumMm = 1.5; break;
            }
            return etiket;
        }

        /// <summary>
        /// The default set is a single PVI rule: the "PVI" style, positioned from above the grid
        /// with a 1.5 mm offset and the default spacing of 100.
        /// </summary>
        public static List<ProfilEtiketi> VarsayilanSet() => new List<ProfilEtiketi> { Yeni(ProfilEtiketTuru.KirilmaNoktalari) };
    }
}
