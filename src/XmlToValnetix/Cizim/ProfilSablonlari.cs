/*
 * Defines the settings used to draw a profile (scales, grid intervals, text sizes, component
 * styles and bands) and a static registry of them. The attributes group each property for a
 * property grid and drive XML serialization. ProfilSablonlari builds the built-in templates in
 * code and loads user templates from XML files in the application data folder; a user file
 * replaces any template with the same name, ignoring case. Saving and deleting write or remove the
 * file and reload the list, and Surum goes up on every load so holders of the list can tell it
 * changed. TabakalariAktar assigns drawing layers to components by matching layer name patterns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    public class ProfilSablonu
    {
        /// <summary>
        /// Marks built-in templates; it is not serialized, so every template read from a file has
        /// it false.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, System.ComponentModel.Browsable(false)]
        public bool Hazir { get; set; }

        [System.ComponentModel.Category("1 Genel"), System.ComponentModel.DisplayName("Ad")]
        public string Ad { get; set; } = "Yeni Şablon";

        [System.ComponentModel.Category("1 Genel"), System.ComponentModel.DisplayName("Açıklama")]
        public string Aciklama { get; set; } = "";

        /// <summary>
        /// Also fixes the paper scale: Mm turns millimetres into drawing units with this value.
        /// </summary>
        [System.ComponentModel.Category("1 Genel"), System.ComponentModel.DisplayName("Yatay Ölçek  1/")]
        [System.ComponentModel.Description("Kilometre doğrultusundaki ölçek; yazı ve bant boyları bu ölçeğe göre çizime çevrilir.")]
        public double YatayOlcek { get; set; } = 1000;

        [System.ComponentModel.Category("1 Genel"), System.ComponentModel.DisplayName("Düşey Ölçek  1/")]
        [System.ComponentModel.Description("Kot doğrultusundaki ölçek. Düşey abartma = yatay ölçek / düşey ölçek.")]
        public double DuseyOlcek { get; set; } = 100;

        /// <summary>
        /// Example: 1000 / 100 gives 10; a zero or negative vertical scale gives 1.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public double DuseyAbartma => DuseyOlcek > 0 ? YatayOlcek / DuseyOlcek : 1;

        [System.ComponentModel.Category("1 Genel"), System.ComponentModel.DisplayName("Yazı Yüksekliği (mm)")]
        public double YaziMm { get; set; } = 2;

        /// <summary>
        /// Example: 2 mm is 2 units at 1/1000 and 4 units at 1/2000; the vertical scale plays no
        /// part.
        /// </summary>
        public double Mm(double mm) => mm * YatayOlcek / 1000.0;

        // ---- Izgara
        [System.ComponentModel.Category("2 Izgara"), System.ComponentModel.DisplayName("Km Ara Çizgi Aralığı (m)")]
        public double KmAraAralik { get; set; } = 20;
        /// <summary>
        /// Minor lines that fall on a multiple of this step are drawn as major lines with km text.
        /// </summary>
        [System.ComponentModel.Category("2 Izgara"), System.ComponentModel.DisplayName("Km Ana Çizgi Aralığı (m)")]
        public double KmAnaAralik { get; set; } = 100;
        [System.ComponentModel.Category("2 Izgara"), System.ComponentModel.DisplayName("Kot Ara Çizgi Aralığı (m)")]
        public double KotAraAralik { get; set; } = 1;
        /// <summary>
        /// Also the rounding step for the automatic elevation window.
        /// </summary>
        [System.ComponentModel.Category("2 Izgara"), System.ComponentModel.DisplayName("Kot Ana Çizgi Aralığı (m)")]
        public double KotAnaAralik { get; set; } = 5;
        /// <summary>
        /// Example: with padding 2 and step 5, data from 103.4 to 118.2 gives a window of 100 to
        /// 125.
        /// </summary>
        [System.ComponentModel.Category("2 Izgara"), System.ComponentModel.DisplayName("Kot Payı (m)")]
        [System.ComponentModel.Description("Otomatik kot aralığında en düşük ve en yüksek kotun altına/üstüne bırakılan boşluk.")]
        public double KotPayi { get; set; } = 2;

        [System.ComponentModel.Category("2 Izgara"), System.ComponentModel.DisplayName("Çerçeve")]
        public BilesenStili Cerceve { get; set; } = new BilesenStili("PROFIL-CERCEVE", Color.White, 0.35);
        [System.ComponentModel.Category("2 Izgara"), System.ComponentModel.DisplayName("Ana Izgara")]
        public BilesenStili AnaIzgara { get; set; } = new BilesenStili("PROFIL-IZGARA-ANA", Color.FromArgb(170, 170, 170), 0.18);
        [System.ComponentModel.Category("2 Izgara"), System.ComponentModel.DisplayName("Ara Izgara")]
        public BilesenStili AraIzgara { get; set; } = new BilesenStili("PROFIL-IZGARA-ARA", Color.FromArgb(118, 118, 118), 0);
        /// <summary>
        /// Hidden by default; the railway preset turns it on.
        /// </summary>
        [System.ComponentModel.Category("2 Izgara"), System.ComponentModel.DisplayName("Ordinat Çizgileri")]
        [System.ComponentModel.Description("Bant istasyonlarında, bant üstünden arazi çizgisine kadar inen düşey çizgiler.")]
        public BilesenStili Ordinat { get; set; } = new BilesenStili("PROFIL-ORDINAT", Color.FromArgb(130, 130, 130), 0, false);

        // ---- Yazılar
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Km Yazıları (altta)")]
        [System.ComponentModel.Description("Ana ızgara çizgilerinde kilometre. Kilometre bandı varsa genellikle kapatılır.")]
        public bool KmYazilari { get; set; } = false;
        /// <summary>
        /// Placeholders are replaced by BaslikDoldur.
        /// </summary>
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Başlık")]
        [System.ComponentModel.Description("{GUZERGAH}, {YATAY}, {DUSEY}, {BASKM}, {BITKM} yer tutucuları kullanılabilir. Boş: başlık yok.")]
        public string BaslikMetni { get; set; } = "{GUZERGAH} BOYKESİTİ   Y: 1/{YATAY}  D: 1/{DUSEY}";
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Başlık Yazısı (mm)")]
        public double BaslikMm { get; set; } = 5;
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Başlık Stili")]
        public BilesenStili Baslik { get; set; } = new BilesenStili("PROFIL-BASLIK", Color.Yellow);
        /// <summary>
        /// Also used for the legend names.
        /// </summary>
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Izgara Yazıları")]
        [System.ComponentModel.Description("Kot ve kilometre eksen yazıları, mukayese kotu ve açıklama yazıları.")]
        public BilesenStili Yazi { get; set; } = new BilesenStili("PROFIL-YAZI", Color.Yellow);
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Kot Yazıları Solda")]
        public bool KotSolda { get; set; } = true;
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Kot Yazıları Sağda")]
        public bool KotSagda { get; set; } = true;
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Kot Ondalık")]
        public int KotOndalik { get; set; } = 2;
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Mukayese Kotu")]
        [System.ComponentModel.Description("Izgaranın sol altına \"M.K.= ...\" (kıyas kotu) yazılır.")]
        public bool MukayeseKotu { get; set; } = true;
        [System.ComponentModel.Category("3 Yazılar"), System.ComponentModel.DisplayName("Lejant")]
        [System.ComponentModel.Description("Izgaranın sol üstüne çizilen profillerin adları ve renkleri.")]
        public bool Lejant { get; set; } = true;

        // ---- Profiller
        [System.ComponentModel.Category("4 Profiller"), System.ComponentModel.DisplayName("Yüzey Profilleri")]
        [System.ComponentModel.Description("Yüzey boykesitlerinin çizgi stili (tabaka ve kalınlık). Rengi aşağıdaki renk listesinden sırayla alınır.")]
        public BilesenStili AraziCizgisi { get; set; } = new BilesenStili("PROFIL-ARAZI", Color.Empty, 0.25);
        /// <summary>
        /// Parsed by AraziRenkListesi; a style colour on the surface line overrides the list.
        /// </summary>
        [System.ComponentModel.Category("4 Profiller"), System.ComponentModel.DisplayName("Yüzey Profili Renkleri")]
        [System.ComponentModel.Description("Birden çok yüzey profilinde sırayla kullanılan renkler (#RRGGBB, ';' ile ayrılır).")]
        public string AraziRenkleri { get; set; } = "#00C000;#FF8000;#00C0FF;#FF00FF;#C0C000";
        [System.ComponentModel.Category("4 Profiller"), System.ComponentModel.DisplayName("Proje Hattı")]
        public BilesenStili ProjeCizgisi { get; set; } = new BilesenStili("PROFIL-PROJE", Color.Red, 0.5);
        /// <summary>
        /// Used for the default PVI labels and as the fallback for label styles with neither layer
        /// nor colour.
        /// </summary>
        [System.ComponentModel.Category("4 Profiller"), System.ComponentModel.DisplayName("Some (PVI) Etiketleri")]
        [System.ComponentModel.Description("Proje hattının some noktalarına düşey çizgi ve km/kot/kurp yazısı.")]
        public BilesenStili SomeEtiketi { get; set; } = new BilesenStili("PROFIL-SOME", Color.Cyan);

        // ---- Bantlar
        [System.ComponentModel.Category("5 Bantlar"), System.ComponentModel.DisplayName("Bantlar")]
        [System.ComponentModel.Description("Izgaranın altındaki tablo satırları, yukarıdan aşağı.")]
        public List<BantTanimi> Bantlar { get; set; } = new List<BantTanimi>();
        /// <summary>
        /// A band's own interval, when positive, overrides this.
        /// </summary>
        [System.ComponentModel.Category("5 Bantlar"), System.ComponentModel.DisplayName("İstasyon Aralığı (m)")]
        [System.ComponentModel.Description("Bantlardaki kilometre/kot yazılarının aralığı.")]
        public double BantAraligi { get; set; } = 20;
        /// <summary>
        /// Adds segment joints and PVIs to the interval stations.
        /// </summary>
        [System.ComponentModel.Category("5 Bantlar"), System.ComponentModel.DisplayName("Geometri Noktaları")]
        [System.ComponentModel.Description("Bantlara yatay geometri birleşimleri ve some noktaları da eklenir.")]
        public bool BantGeometriNoktalari { get; set; } = true;
        /// <summary>
        /// Width of the header column to the left of the grid.
        /// </summary>
        [System.ComponentModel.Category("5 Bantlar"), System.ComponentModel.DisplayName("Başlık Sütunu (mm)")]
        public double BantBaslikGenisligiMm { get; set; } = 40;
        [System.ComponentModel.Category("5 Bantlar"), System.ComponentModel.DisplayName("Bant Yazısı (mm)")]
        public double BantYaziMm { get; set; } = 1.8;
        [System.ComponentModel.Category("5 Bantlar"), System.ComponentModel.DisplayName("Bant Çizgileri")]
        public BilesenStili BantCizgisi { get; set; } = new BilesenStili("PROFIL-BANT", Color.White, 0.25);
        [System.ComponentModel.Category("5 Bantlar"), System.ComponentModel.DisplayName("Bant Yazıları")]
        public BilesenStili BantYazisi { get; set; } = new BilesenStili("PROFIL-BANT-YAZI", Color.White);
        /// <summary>
        /// Used for the horizontal and vertical geometry bands.
        /// </summary>
        [System.ComponentModel.Category("5 Bantlar"), System.ComponentModel.DisplayName("Geometri Çizgisi")]
        [System.ComponentModel.Description("Yatay ve düşey geometri bantlarındaki diyagram çizgisi.")]
        public BilesenStili GeometriCizgisi { get; set; } =
            new BilesenStili("PROFIL-BANT-GEOMETRI", Color.FromArgb(80, 80, 255), 0.35);

        /// <summary>Yüzey profili renk listesi.</summary>
        public List<Color> AraziRenkListesi()
        {
            // Entries split on semicolons, commas or spaces are each read as an HTML colour.
            var liste = new List<Color>();
            // Any entry that fails to parse is dropped silently.
            foreach (var bol in (AraziRenkleri ?? "").Split(new[] { ';', ',', ' ' },
                                                            StringSplitOptions.RemoveEmptyEntries))
                try { liste.Add(ColorTranslator.FromHtml(bol.Trim())); } catch { }
            // An empty or fully invalid list falls back to lime, so callers always get at least
            // one colour.
            if (liste.Count == 0) liste.Add(Color.Lime);
            return liste;
        }

        public ProfilSablonu Kopyala()
        {
            // MemberwiseClone copies references, so each style and the band list are copied next;
            // afterwards editing the copy leaves the original unchanged. Null styles stay null,
            // and a null band list becomes an empty one.
            ProfilSablonu k = (ProfilSablonu)MemberwiseClone();
            k.Cerceve = Cerceve?.Kopyala(); k.AnaIzgara = AnaIzgara?.Kopyala(); k.AraIzgara = AraIzgara?.Kopyala();
            k.Ordinat = Ordinat?.Kopyala(); k.Baslik = Baslik?.Kopyala(); k.Yazi = Yazi?.Kopyala();
            k.AraziCizgisi = AraziCizgisi?.Kopyala(); k.ProjeCizgisi = ProjeCizgisi?.Kopyala();
            k.SomeEtiketi = SomeEtiketi?.Kopyala(); k.BantCizgisi = BantCizgisi?.Kopyala();
            k.BantYazisi = BantYazisi?.Kopyala(); k.GeometriCizgisi = GeometriCizgisi?.Kopyala();
            k.Bantlar = (Bantlar ?? new List<BantTanimi>()).Select(b => b.Kopyala()).ToList();
            return k;
        }

        /// <summary>Tabaka eşlemede kullanılan tüm bileşenler.</summary>
        public IEnumerable<KeyValuePair<string, BilesenStili>> Bilesenler()
        {
            // Fixed order of twelve components with display names; TabakalariAktar builds its
            // report in this order.
            yield return new KeyValuePair<string, BilesenStili>("Çerçeve", Cerceve);
            yield return new KeyValuePair<string, BilesenStili>("Ana Izgara", AnaIzgara);
            yield return new KeyValuePair<string, BilesenStili>("Ara Izgara", AraIzgara);
            yield return new KeyValuePair<string, BilesenStili>("Ordinat", Ordinat);
            yield return new KeyValuePair<string, BilesenStili>("Başlık", Baslik);
            yield return new KeyValuePair<string, BilesenStili>("Yazı", Yazi);
            yield return new KeyValuePair<string, BilesenStili>("Yüzey Profilleri", AraziCizgisi);
            yield return new KeyValuePair<string, BilesenStili>("Proje Hattı", ProjeCizgisi);
            yield return new KeyValuePair<string, BilesenStili>("Some Etiketleri", SomeEtiketi);
            yield return new KeyValuePair<string, BilesenStili>("Bant Çizgileri", BantCizgisi);
            yield return new KeyValuePair<string, BilesenStili>("Bant Yazıları", BantYazisi);
            yield return new KeyValuePair<string, BilesenStili>("Geometri Çizgisi", GeometriCizgisi);
        }

        public override string ToString() => Ad;
    }

    public static class ProfilSablonlari
    {
        /// <summary>
        /// Stays null until the list is first read; Yukle replaces it as a whole.
        /// </summary>
        private static List<ProfilSablonu> _liste;
        /// <summary>
        /// Goes up by one on every load, including those done by Kaydet and Sil.
        /// </summary>
        public static int Surum { get; private set; }
        /// <summary>
        /// Name of the first built-in template, which is Bul's fallback.
        /// </summary>
        public const string VarsayilanAd = "Standart (Y 1/1000 - D 1/100)";
        /// <summary>
        /// Per-user roaming application data folder, subfolders XmlToValnetix and ProfilSablonlari.
        /// </summary>
        public static string Klasor => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "XmlToValnetix", "ProfilSablonlari");

        public static System.Collections.Generic.IReadOnlyList<ProfilSablonu> Liste
        {
            // The first read triggers Yukle.
            get { if (_liste == null) Yukle(); return _liste; }
        }

        public static ProfilSablonu Bul(string ad)
        {
            // Exact name ignoring case first, then the default name, then the first template;
            // Liste[0] exists because the built-ins are always loaded.
            var bulunan = Liste.FirstOrDefault(s => string.Equals(s.Ad, ad, StringComparison.OrdinalIgnoreCase))
                          ?? Liste.FirstOrDefault(s => s.Ad == VarsayilanAd) ?? Liste[0];
            return bulunan;
        }

        public static void Yukle()
        {
            // Starts each load from new built-in objects, so changes made to earlier instances are
            // not carried over.
            var liste = HazirSablonlar().ToList();
            try
            {
                if (System.IO.Directory.Exists(Klasor))
                {
                    var ser = new System.Xml.Serialization.XmlSerializer(typeof(ProfilSablonu));
                    // Each XML file is read on its own; a file that fails to read or deserialize
                    // is skipped and the others still load.
                    foreach (string dosya in System.IO.Directory.GetFiles(Klasor, "*.xml"))
                        try
                        {
                            using (var b = System.IO.File.OpenRead(dosya))
                            {
                                // Files without a name are ignored.
                                if (!(ser.Deserialize(b) is ProfilSablonu s) || string.IsNullOrWhiteSpace(s.Ad)) continue;
                                // A user template replaces any earlier template of the same name,
                                // built-in or user, ignoring case.
                                liste.RemoveAll(x => string.Equals(x.Ad, s.Ad, StringComparison.OrdinalIgnoreCase));
                                liste.Add(s);
                            }
                        }
                        catch { }
                }
            }
            catch { }
            // If the folder cannot be read at all, only the built-ins remain.
            _liste = liste;
            Surum++;
        }

        private static string DosyaAdi(string ad)
        {
            // Characters not allowed in file names are replaced with underscores by splitting and
            // rejoining; a null name becomes "sablon". "A/B" is stored as "A_B.xml".
            string temiz = string.Join("_", (ad ?? "sablon").Split(System.IO.Path.GetInvalidFileNameChars()));
            return System.IO.Path.Combine(Klasor, temiz + ".xml");
        }

        /// <summary>
        /// Writes the template to its file and reloads, so Liste and Surum reflect the change.
        /// </summary>
        public static void Kaydet(ProfilSablonu sablon)
        {
            // Creates the folder if needed; existing folders are left alone.
            System.IO.Directory.CreateDirectory(Klasor);
            // A copy is saved with the built-in flag cleared, leaving the caller's object
            // unchanged.
            ProfilSablonu kopya = sablon.Kopyala();
            kopya.Hazir = false;
            // Overwrites any existing file, UTF-8 without a byte order mark.
            using (var yazar = new System.IO.StreamWriter(DosyaAdi(kopya.Ad), false,
                                                          new System.Text.UTF8Encoding(false)))
            {
                var ser = new System.Xml.Serialization.XmlSerializer(typeof(ProfilSablonu));
                ser.Serialize(yazar, kopya);
            }
            // Saving under a built-in's name overrides that built-in from this reload on.
            Yukle();
        }

        public static void Sil(string ad)
        {
            string dosya = DosyaAdi(ad);
            // A missing file is not an error; after reloading, a built-in of the same name becomes
            // visible again.
            if (System.IO.File.Exists(dosya)) System.IO.File.Delete(dosya);
            Yukle();
        }

        /// <summary>
        /// Only checks whether a file exists for that name.
        /// </summary>
        public static bool KullaniciSablonuMu(string ad) => System.IO.File.Exists(DosyaAdi(ad));

        /// <summary>
        /// A new list on every call, so templates never share band objects.
        /// </summary>
        private static List<BantTanimi> StandartBantlar() => new List<BantTanimi>
        {
            new BantTanimi(BantTuru.KotFarki,    "KAZI (+) / DOLGU (-)", 12, 2),
            new BantTanimi(BantTuru.ProjeKotu,   "PROJE KOTU",            15, 2),
            new BantTanimi(BantTuru.AraziKotu,   "ARAZİ KOTU",            15, 2),
            new BantTanimi(BantTuru.AraMesafe,   "ARA MESAFE",            10, 2),
            new BantTanimi(BantTuru.Kilometre,   "KİLOMETRE",             18, 2),
            new BantTanimi(BantTuru.DuseyGeometri,"EĞİM",                 12, 2),
            new BantTanimi(BantTuru.YatayGeometri,"YATAY GEOMETRİ",       14, 2),
        };

        /// <summary>
        /// Railway band set in the same layout as the standard set, with railway headings and more
        /// decimals for elevations and chainage.
        /// </summary>
        private static List<BantTanimi> DemiryoluBantlari() => new List<BantTanimi>
        {
            new BantTanimi(BantTuru.KotFarki,    "YARMA (+) / DOLGU (-)", 12, 3),
            new BantTanimi(BantTuru.ProjeKotu,   "KIRMIZI KOT",            15, 3),
            new BantTanimi(BantTuru.AraziKotu,   "SİYAH KOT",              15, 3),
            new BantTanimi(BantTuru.AraMesafe,   "ARA MESAFE",             10, 2),
            new BantTanimi(BantTuru.Kilometre,   "KİLOMETRE",              18, 3),
            new BantTanimi(BantTuru.DuseyGeometri,"MEYİL (%)",             12, 2),
            new BantTanimi(BantTuru.YatayGeometri,"ALİNYMAN / KURP",       14, 2),
        };

        /// <summary>
        /// Returns new objects on every enumeration; each preset sets only what differs from the
        /// property defaults.
        /// </summary>
        public static IEnumerable<ProfilSablonu> HazirSablonlar()
        {
            yield return new ProfilSablonu
            {
                Ad = VarsayilanAd, Hazir = true,
                Aciklama = "Karayolu/demiryolu için genel boykesit: 1/1000 - 1/100, tam bant takımı.",
                Bantlar = StandartBantlar(),
            };
            yield return new ProfilSablonu
            {
                Ad = "Karayolu TCK (Y 1/2000 - D 1/200)", Hazir = true,
                Aciklama = "Uzun güzergahlar için küçük ölçekli boykesit.",
                YatayOlcek = 2000, DuseyOlcek = 200,
                KmAraAralik = 50, KmAnaAralik = 500,
                KotAraAralik = 2, KotAnaAralik = 10, KotPayi = 4,
                BantAraligi = 50, Bantlar = StandartBantlar(),
            };
            yield return new ProfilSablonu
            {
                Ad = "Demiryolu TCDD (Y 1/1000 - D 1/100)", Hazir = true,
                Aciklama = "Kırmızı kot (proje) ve arazi kotu ayrı bantlarda, ordinat çizgileriyle.",
                BaslikMetni = "{GUZERGAH} DEMİRYOLU BOYKESİTİ   Km {BASKM} - {BITKM}   Y: 1/{YATAY}  D: 1/{DUSEY}",
                KotAraAralik = 0.5, KotAnaAralik = 2.5, KotPayi = 1.5,
                Ordinat = new BilesenStili("PROFIL-ORDINAT", Color.FromArgb(130, 130, 130), 0, true),
                Bantlar = DemiryoluBantlari(),
            };
            // With an empty band list, BantlariCiz draws only ordinates and leaves room for the km
            // text, which this preset turns on.
            yield return new ProfilSablonu
            {
                Ad = "Sade (bantsız ızgara)", Hazir = true,
                Aciklama = "Yalnızca ızgara, kot/km yazıları ve profiller.",
                KmYazilari = true, MukayeseKotu = false,
                Bantlar = new List<BantTanimi>(),
            };
            // Renkler tabakadaki renkten okunur.
            yield return new ProfilSablonu
            {
                Ad = "Civil 3D tabaka standardı (civil2026.dwt)", Hazir = true,
                Aciklama = "Bileşenler Civil 3D şablonundaki C-ROAD-PROF-* tabakalarına çizilir; renkler tabakadan gelir.",
                BaslikMetni = "{GUZERGAH}", KmYazilari = true,
                AraziRenkleri = "#00FFFF;#00FF00;#FF00FF;#FFFF00",
                Cerceve = cbg("C-ROAD-PROF-VIEW", 255, 255, 255), AnaIzgara = cbg("C-ROAD-PROF-GRID-MAJR", 128, 128, 128),
                AraIzgara = cbg("C-ROAD-PROF-GRID-MINR", 128, 128, 128), Ordinat = cbg("C-ROAD-PROF-LINE-EXTN", 102, 102, 102, 0, false),
                Baslik = cbg("C-ROAD-PROF-TITL", 255, 255, 0), Yazi = cbg("C-ROAD-PROF-TEXT", 255, 255, 0),
                AraziCizgisi = cbg("C-ROAD-PROF-N", 0, 255, 255, 0.25), ProjeCizgisi = cbg("C-ROAD-PROF-LINE", 255, 0, 0, 0.5),
                SomeEtiketi = cbg("C-ROAD-PROF-PNTS", 102, 102, 102), BantCizgisi = cbg("C-ROAD-PROF-TTLB", 0, 0, 255),
                BantYazisi = cbg("C-ROAD-PROF-TEXT", 255, 255, 0), GeometriCizgisi = cbg("C-ROAD-PROF-GRID-GEOM", 0, 0, 255, 0.35),
                Bantlar = new List<BantTanimi>
                {
                    new BantTanimi(BantTuru.ProjeKotu, "PROFILE", 12, 2),
                    new BantTanimi(BantTuru.AraziKotu, "EXISTING GROUND", 12, 2),
                    new BantTanimi(BantTuru.Kilometre, "STATION", 15, 2),
                    new BantTanimi(BantTuru.YatayGeometri, "HORIZONTAL GEOMETRY", 14, 2),
                    new BantTanimi(BantTuru.DuseyGeometri, "VERTICAL GEOMETRY", 12, 2),
                },
            };
        }

        /// <summary>Tabaka adlarını bileşenlere eşler; eşlenen bileşen sayısını döndürür.</summary>
        public static int TabakalariAktar(ProfilSablonu sablon,
                                          IList<System.Collections.Generic.KeyValuePair<string, Color>> tabakalar,
                                          out System.Collections.Generic.List<string> rapor)
        {
            // Reports every component's layer afterwards, matched or not.
            rapor = new System.Collections.Generic.List<string>();
            int sayac = 0;
            // Patterns for each component, tried in order of preference.
            var beklenti = new[]
            {
                new KeyValuePair<BilesenStili, string[]>(sablon.AnaIzgara, new[]{"PROF-GRID-MAJR","PROF-GRID-MAJ","GRID-MAJ"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.AraIzgara, new[]{"PROF-GRID-MINR","PROF-GRID-MIN","GRID-MIN"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.Cerceve, new[]{"PROF-VIEW","PROF-GRID","PROF-FRAM"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.Baslik, new[]{"PROF-TITL"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.Yazi, new[]{"PROF-TEXT","PROF-ANNO"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.ProjeCizgisi, new[]{"PROF-LINE","PROF-FG","PROF-DSGN"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.AraziCizgisi, new[]{"PROF-EG","PROF-N","PROF-EXST","TOPO-PROF"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.SomeEtiketi, new[]{"PROF-PNTS","PROF-PVI"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.Ordinat, new[]{"PROF-LINE-EXTN","PROF-EXTN"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.BantCizgisi, new[]{"PROF-TTLB","PROF-BAND","BAND"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.BantYazisi, new[]{"PROF-BAND-TEXT","BAND-TEXT","PROF-TEXT"}),
                new KeyValuePair<BilesenStili, string[]>(sablon.GeometriCizgisi, new[]{"PROF-GRID-GEOM","PROF-STAN-GEOM","GEOM"}),
            };
            foreach (var wanted in beklenti)
            {
                // A missing component is skipped.
                if (wanted.Key == null) continue;
                System.Collections.Generic.KeyValuePair<string, Color>? bulunan = null;
                foreach (string ifade in wanted.Value)
                {
                    // For each pattern, the first layer whose name ends with it wins; only when
                    // none does is the first layer containing it taken.
                    var h = tabakalar.Where(t => t.Key.EndsWith(ifade, StringComparison.OrdinalIgnoreCase))
                                     .Cast<System.Collections.Generic.KeyValuePair<string, Color>?>().FirstOrDefault()
                            ?? tabakalar.Where(t => t.Key.IndexOf(ifade, StringComparison.OrdinalIgnoreCase) >= 0)
                                      .Cast<System.Collections.Generic.KeyValuePair<string, Color>?>().FirstOrDefault();
                    // The first pattern with a match decides; later patterns are not tried.
                    if (h.HasValue) { bulunan = h; break; }
                }
                // A match sets the layer, clears the colour so the layer colour applies, and keeps
                // the layer colour for new layers. Example: a layer ending in PROF-GRID-MAJR goes
                // to the major grid.
                if (bulunan.HasValue)
                {
                    wanted.Key.Tabaka = bulunan.Value.Key;
                    wanted.Key.Renk = Color.Empty;            // renk tabakadan
                    wanted.Key.TabakaRengi = bulunan.Value.Value;
                    sayac++;
                }
            }
            // Components without a layer are reported as drawn on the profile layer.
            foreach (var b in sablon.Bilesenler())
                rapor.Add(b.Key + " → " + (string.IsNullOrEmpty(b.Value?.Tabaka) ? "(profil tabakası)" : b.Value.Tabaka));
            return sayac;
        }

        public static string BaslikDoldur(string metin, string guzergah, ProfilSablonu s, double bas, double bit)
        {
            // Scales are formatted with up to three decimals, so 1000 prints as "1000" and 2.5 as
            // "2.5"; km values use two decimals.
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            return (metin ?? "")
                .Replace("{GUZERGAH}", guzergah ?? "")
                .Replace("{YATAY}", s.YatayOlcek.ToString("0.###", ci))
                .Replace("{DUSEY}", s.DuseyOlcek.ToString("0.###", ci))
                .Replace("{BASKM}", GuzergahNesnesi.KmMetni(bas, 2))
                .Replace("{BITKM}", GuzergahNesnesi.KmMetni(bit, 2));
        }
        /// <summary>
        /// Style with no colour of its own and a given layer colour, so objects take their colour
        /// from the layer.
        /// </summary>
        internal static BilesenStili cbg(string tabaka, int r, int g, int b, double kalinlik = 0, bool gorunur = true)
        { var x = new BilesenStili(tabaka, Color.Empty, kalinlik, gorunur); x.TabakaRengi = Color.FromArgb(r, g, b); return x; }
    }
}
