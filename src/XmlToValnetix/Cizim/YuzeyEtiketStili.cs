/*
 * Defines two drawing style types with their property-grid layout and presets: one sets how
 * contour elevations and surface point labels are printed, the other how profile lines in a long
 * section are drawn. Each property's Category string matches a tab key returned by Sekmeler, so
 * the grid groups it under that tab. HazirStiller lists named presets, each with a name, a
 * description and an optional lambda that changes some properties. BoyKesitCizgiStili.Uygula
 * merges the style onto a template component style; empty, zero or Sablondan values leave the
 * template value in place. The two converters supply each style type to StilAdiConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace XmlToValnetix.Cizim
{
    /// <summary>Eğri kotlarının (yükseklik değerlerinin) basılma kuralları.</summary>
    public class YuzeyEtiketStili : CizimStili
    {
        /// <summary>
        /// These strings are both the Category of each property and the key and title of its tab in
        /// Sekmeler, so a renamed category must stay equal in both places.
        /// </summary>
        public const string EgriK    = "Eğri Kotları";
        public const string NoktaK   = "Nokta Etiketleri";
        public const string YaziK    = "Yazı";

        [Category(EgriK), DisplayName("Ana Eğri Kotları")]
        public bool AnaEgriKotlari { get; set; } = true;

        [Category(EgriK), DisplayName("Ara Eğri Kotları")]
        public bool AraEgriKotlari { get; set; }

        /// <summary>Aynı eğrideki kot yazıları arasındaki ekran aralığı.</summary>
        [Category(EgriK), DisplayName("Etiket Aralığı (piksel)"), Description("Aynı eğrideki kot yazıları ekranda yaklaşık bu kadar aralıklı yazılır.")]
        public int EtiketAraligi { get; set; } = 260;

        /// <summary>
        /// The default of 0 prints whole-number elevations; the "Bütün Eğri Kotları" preset raises
        /// it to 1.
        /// </summary>
        [Category(EgriK), DisplayName("Ondalık Basamak")]
        public int Ondalik { get; set; }

        [Category(EgriK), DisplayName("Eğriyi Kes"), Description("Yazının altında eğri görünmez (yazı arka planla maskelenir).")]
        public bool Maske { get; set; } = true;

        [Category(NoktaK), DisplayName("Nokta Numaraları")]
        public bool NoktaNumaralari { get; set; }

        [Category(NoktaK), DisplayName("Nokta Kotları")]
        public bool NoktaKotlari { get; set; }

        /// <summary>Ekranda bundan çok nokta görünürken nokta etiketleri yazılmaz (uzaktan bakışta).</summary>
        [Category(NoktaK), DisplayName("En Fazla Nokta"), Description("Ekranda bundan çok nokta görünürken nokta etiketleri yazılmaz (uzaktan bakışta).")]
        public int EnFazlaNokta { get; set; } = 1500;

        [Category(YaziK), DisplayName("Yazı Boyu (punto)"), Description("0: Görünüm menüsündeki etiket boyu.")]
        public float YaziBoyu { get; set; }

        /// <summary>
        /// Color.Empty marks "not set"; any other colour replaces the fallback colours named in the
        /// description.
        /// </summary>
        [Category(YaziK), DisplayName("Renk"), Description("Boşsa eğri kotları eğrinin, nokta etiketleri yüzeyin rengiyle.")]
        public Color Renk { get; set; } = Color.Empty;

        public override string TurAdi => "Yüzey Etiket Stili";

        public override IEnumerable<StilSekmesi> Sekmeler => new[]
        {
            new StilSekmesi(EgriK, EgriK, "Kotlar eğri boyunca, okunur yönde yazılır. Eğriler yüzey stilinde kapalıysa kot yazısı da çıkmaz."),
            new StilSekmesi(NoktaK, NoktaK),
            new StilSekmesi(YaziK, YaziK),
        };

        /// <summary>
        /// The first preset passes no lambda, and each lambda changes only the properties it names,
        /// for example "Nokta Kotları" turns main contour labels off and point elevations on.
        /// </summary>
        public override IEnumerable<CizimStili> HazirStiller() => new CizimStili[]
        {
            Hazir<YuzeyEtiketStili>("Ana Eğri Kotları", "Ana eş yükseklik eğrilerinde tam sayı kot."),
            Hazir<YuzeyEtiketStili>("Bütün Eğri Kotları", "Ana ve ara eğrilerde bir ondalıklı kot.",
                s => { s.AraEgriKotlari = true; s.Ondalik = 1; }),
            Hazir<YuzeyEtiketStili>("Nokta Kotları", "Yüzey noktalarının kotları (eğri kotu yok).",
                s => { s.AnaEgriKotlari = false; s.NoktaKotlari = true; }),
            Hazir<YuzeyEtiketStili>("Nokta Numarası ve Kotu", "Yüzey noktalarının numara ve kotları; ana eğri kotları.",
                s => s.NoktaNumaralari = s.NoktaKotlari = true),
        };
    }

    /// <summary>Boy kesitteki profil çizgilerinin çizim stili.</summary>
    public class BoyKesitCizgiStili : CizimStili
    {
        public const string CizgiK = "Çizgi";

        [Category(CizgiK), DisplayName("Görünür")]
        public bool Gorunur { get; set; } = true;

        [Category(CizgiK), DisplayName("Renk"), Description("Boşsa şablondaki renk.")]
        public Color Renk { get; set; } = Color.Empty;

        /// <summary>
        /// Uygula uses this only when it is greater than 0, so 0 or a negative value keeps the
        /// template thickness.
        /// </summary>
        [Category(CizgiK), DisplayName("Kalınlık (mm)"), Description("0: şablondaki kalınlık.")]
        public double Kalinlik { get; set; }

        /// <summary>
        /// Sablondan keeps the template's line type; Uygula maps any other value to a CizgiTipi by
        /// subtracting one.
        /// </summary>
        [Category(CizgiK), DisplayName("Çizgi Tipi"), TypeConverter(typeof(TurkceEnumConverter)), Editor(typeof(CizgiTipiEditoru), typeof(System.Drawing.Design.UITypeEditor))]
        public BoyKesitCizgiTipi CizgiTipi { get; set; }

        [Category(CizgiK), DisplayName("Çizgi Tipi Ölçeği"), Description("Büyüdükçe desen seyrekleşir, küçüldükçe sıklaşır. 0: şablondaki ölçek.")]
        public double CizgiTipiOlcegi { get; set; }

        [Category(CizgiK), DisplayName("Tabaka"), Description("Boşsa şablondaki tabaka; çizimde yoksa stilin rengiyle oluşturulur.")]
        public string Tabaka { get; set; } = "";

        public override string TurAdi => "Boy Kesit Çizgi Stili";

        public override IEnumerable<StilSekmesi> Sekmeler => new[]
        {
            new StilSekmesi(CizgiK, CizgiK, "Bir yüzey profiline ya da güzergahın proje hattına atanır (Araç Alanı'nda stile sağ tık > Profillere Ata)."),
        };

        public override IEnumerable<CizimStili> HazirStiller() => new CizimStili[]
        {
            Hazir<BoyKesitCizgiStili>("Şablondaki Gibi", "Bütün değerler profil şablonundan."),
            Hazir<BoyKesitCizgiStili>("Mevcut Arazi", "Yeşil, ince.",
                s => { s.Renk = Color.FromArgb(0, 170, 0); s.Kalinlik = 0.25; s.Tabaka = "PROFIL-ARAZI"; }),
            Hazir<BoyKesitCizgiStili>("Proje Hattı", "Kırmızı, kalın.",
                s => { s.Renk = Color.Red; s.Kalinlik = 0.5; s.Tabaka = "PROFIL-PROJE"; }),
            Hazir<BoyKesitCizgiStili>("Koridor Üst Yüzeyi", "Turuncu.", s => { s.Renk = Color.DarkOrange; s.Kalinlik = 0.35; }),
            Hazir<BoyKesitCizgiStili>("Taban / Datum", "Mor.", s => { s.Renk = Color.MediumPurple; s.Kalinlik = 0.25; }),
        };

        /// <summary>Şablondaki stile stilin farkı uygulanır.</summary>
        public BilesenStili Uygula(BilesenStili sablon)
        {
            // A null template is replaced by a new BilesenStili, and every assignment below goes
            // to the object returned by Kopyala.
            var s = (sablon ?? new BilesenStili()).Kopyala();
            // Visibility is combined with AND: this style can hide a line the template shows but
            // cannot show one the template hides.
            s.Gorunur = s.Gorunur && Gorunur;
            if (!Renk.IsEmpty) s.Renk = Renk;
            if (Kalinlik > 0) s.Kalinlik = Kalinlik;
            // This needs each non-Sablondan BoyKesitCizgiTipi value to be exactly one above its
            // matching CizgiTipi value; an underlying value of 3 becomes CizgiTipi value 2.
            if (CizgiTipi != BoyKesitCizgiTipi.Sablondan) s.CizgiTipi = (CizgiTipi)CizgiTipi - 1;
            if (CizgiTipiOlcegi > 0) s.CizgiTipiOlcegi = CizgiTipiOlcegi;
            // Whitespace-only names count as empty; a set name is trimmed, and only then does a
            // set Renk also become the layer colour, so the "Proje Hattı" preset gives
            // PROFIL-PROJE the colour red.
            if (!string.IsNullOrWhiteSpace(Tabaka))
            {
                s.Tabaka = Tabaka.Trim();
                if (!Renk.IsEmpty) s.TabakaRengi = Renk;
            }
            return s;
        }
    }

    /// <summary>
    /// The two converters differ only in the style type they report through StilTuru.
    /// </summary>
    public class YuzeyEtiketStiliAdiConverter : StilAdiConverter
    {
        protected override Type StilTuru => typeof(YuzeyEtiketStili);
    }

    public class BoyKesitCizgiStiliAdiConverter : StilAdiConverter
    {
        protected override Type StilTuru => typeof(BoyKesitCizgiStili);
    }
}
