/*
 * Holds the settings objects and fixed lookup tables that the drawing form's command code reads.
 * The public settings classes use DisplayName and Description attributes, so a PropertyGrid shows
 * each option under a Turkish caption with its help text. The tables link surface-definition
 * commands to their menu text, icons, tree nodes and data kinds, link commands to group captions
 * and display names, and list surface colours and surface-edit tools. The file also has helpers
 * that walk nested blocks, format numbers to three decimals, test object types and build menu
 * items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using XmlToValnetix.Projeksiyon;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Inherits CizimObjesiAyari, so besides the surface name it carries the drawing-object
        /// options and the description field. The name starts as an empty string, not null.
        /// </summary>
        public sealed class YeniYuzeyAyari : CizimObjesiAyari
        {
            [DisplayName("Yüzey Adı")]
            public string YuzeyAdi { get; set; } = "";
        }

        /// <summary>
        /// Settings for one boundary. KenarlardanKes starts as true, so boundary lines become
        /// triangle edges unless the user turns this off.
        /// </summary>
        public sealed class SinirAyari
        {
            [DisplayName("Sınır Türü")]
            [Description("Dış: dışındaki üçgenler gizlenir. Gizle: içindeki üçgenler gizlenir (delik). " +
                "Göster: gizlenen yerde içini yeniden gösterir. Veri Kırpma: kendisinden sonra eklenen veri yalnızca sınırın içinden alınır.")]
            public SinirTuru Tur { get; set; }

            [DisplayName("Açıklama")]
            public string Aciklama { get; set; } = "";

            [DisplayName("Üçgenleri Sınırda Kes")]
            [Description("Sınır çizgisi üçgen kenarı yapılır (kotu yüzeyden alınır; Civil 3D \"non-destructive\"). " +
                "Kapalıysa sınırı kesen üçgenler ağırlık merkezine göre bütün olarak alınır ya da atılır.")]
            public bool KenarlardanKes { get; set; } = true;
        }

        /// <summary>
        /// Settings for a breakline. A distance of 0 turns off the matching step: no extra points
        /// are added, and no vertices are skipped.
        /// </summary>
        public sealed class KirikHatAyari
        {
            [DisplayName("Kırıklı Hat Türü")]
            [Description("Standart: köşelerin kendi kotu. Yüzeyden kotlu: köşelerin kotu öbür veriyle kurulan yüzeyden alınır " +
                "(2B çizgiyle üçgen kenarı zorlamak için).")]
            public KirikHatTuru Tur { get; set; }

            [DisplayName("Ara Nokta Mesafesi (m)")]
            [Description("Parçalar bundan uzunsa aralarına (kotu doğrusal) nokta eklenir. 0: eklenmez.")]
            public double AraNoktaMesafesi { get; set; }

            [DisplayName("Ayıklama Mesafesi (m)")]
            [Description("Bir öncekine bundan yakın köşeler atlanır. 0: atlanmaz.")]
            public double AyiklamaMesafesi { get; set; }

            [DisplayName("Açıklama")]
            public string Aciklama { get; set; } = "";
        }

        /// <summary>
        /// Settings for contour data. It has the same two distances as breaklines, and a zero value
        /// again turns off that step.
        /// </summary>
        public sealed class EsYukseklikAyari
        {
            [DisplayName("Ayıklama Mesafesi (m)")]
            [Description("Sık sayısallaştırılmış eğrilerde bir öncekine bundan yakın köşeler atlanır " +
                "(Civil 3D weeding). 0: atlanmaz.")]
            public double AyiklamaMesafesi { get; set; }

            [DisplayName("Ara Nokta Mesafesi (m)")]
            [Description("Uzun parçalara bu aralıkla nokta eklenir (Civil 3D supplementing). 0: eklenmez.")]
            public double AraNoktaMesafesi { get; set; }

            [DisplayName("Açıklama")]
            public string Aciklama { get; set; } = "";
        }

        /// <summary>
        /// Spacing for thinning DEM pixels into points. An Aralik of 0 keeps every pixel.
        /// </summary>
        public sealed class DemAyari
        {
            [DisplayName("Nokta Aralığı (m)")]
            [Description("Pikseller bu aralıkla seyreltilir. 0: her piksel bir nokta.")]
            public double Aralik { get; set; }

            [DisplayName("Açıklama")]
            public string Aciklama { get; set; } = "";
        }

        /// <summary>
        /// One row of a surface-definition command: menu text, icon key, tree node caption,
        /// tooltip, and the kind of surface data it adds.
        /// </summary>
        private sealed class TanimKomutu
        {
            public string Metin, Simge, Dugum, Ipucu;
            public YuzeyVeriTuru Tur;
        }

        /// <summary>
        /// Seven commands, each tied to a different YuzeyVeriTuru value. The Dugum caption names
        /// the definition-tree node that groups items of that kind.
        /// </summary>
        private static readonly TanimKomutu[] TanimKomutlari = new[]
        {
            new TanimKomutu { Metin = "Sınır Ekle...", Simge = "yüzey: sınır", Dugum = "Sınırlar", Tur = YuzeyVeriTuru.Sinir,
                Ipucu = "Seçilen kapalı çoklu doğru/dairelerden dış, gizle (delik), göster ya da veri kırpma sınırı ekler" },
            new TanimKomutu { Metin = "Kırıklı Hat Ekle...", Simge = "yüzey: kırıklı hat", Dugum = "Kırıklı Hatlar", Tur = YuzeyVeriTuru.KirikHat,
                Ipucu = "Seçilen 3B çizgi/çoklu doğru/feature line'ları üçgen kenarı olmaya zorlar (breakline)" },
            new TanimKomutu { Metin = "Eş Yükseklik Eğrisi Ekle...", Simge = "yüzey: eş yükseklik", Dugum = "Eş Yükseklik Eğrileri", Tur = YuzeyVeriTuru.EsYukseklik,
                Ipucu = "Seçilen kotlu eğrilerden (contour) yüzey verisi ekler; eğriler üçgen kenarı olur" },
            new TanimKomutu { Metin = "DEM Dosyası Ekle...", Simge = "yüzey: dem", Dugum = "DEM Dosyaları", Tur = YuzeyVeriTuru.DemDosyasi,
                Ipucu = "GeoTIFF/ECW yükseklik modelinin piksellerini (istenen aralıkta) nokta olarak ekler" },
            new TanimKomutu { Metin = "Çizim Objesi Ekle...", Simge = "yüzey: çizim objeleri", Dugum = "Çizim Objeleri", Tur = YuzeyVeriTuru.CizimObjeleri,
                Ipucu = "Seçilen nokta, yazı, çizgi ve çoklu doğruların kotlu noktalarını ekler" },
            new TanimKomutu { Metin = "Nokta Dosyası Ekle...", Simge = "yüzey: nokta dosyası", Dugum = "Nokta Dosyaları", Tur = YuzeyVeriTuru.NoktaDosyasi,
                Ipucu = "NCN / \"no, Y, X, Z\" sütunlu metin dosyalarının noktalarını ekler" },
            new TanimKomutu { Metin = "Nokta Grubu Ekle...", Simge = "yüzey: nokta grubu", Dugum = "Nokta Grupları", Tur = YuzeyVeriTuru.NoktaGrubu,
                Ipucu = "Çizimdeki noktaları koduna göre ekler; noktalar değişince yüzey yeniden oluşturulabilir" },
        };

        /// <summary>
        /// Short alias for the invariant culture, so numbers are read and written with a dot
        /// separator whatever the UI language.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Maps a command's text to a group caption. The comparer ignores case, so a key differing
        /// only in letter case still matches.
        /// </summary>
        private static readonly Dictionary<string, string> GrupAdlari = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Çizgi Çiz"] = "Çizim",
            ["Nokta At"] = "Nokta ve Yazı",
            ["Geri Al"] = "Geri Al",
            ["Panoya Kopyala"] = "Pano",
            ["Kaydır"] = "Değiştir",
            ["Uzat"] = "Değiştir 2",
            ["Toplu Obje Değiştir"] = "Toplu İşlem",
            ["Nokta Editörü"] = "Nokta",
            ["Tümünü Seç"] = "Seçim",
            ["Tümünü Göster"] = "Yakınlaştırma",
            ["Yakınlaş"] = "Yakınlaş / Uzaklaş",
            ["Çit ile Seç"] = "Gelişmiş Seçim",
            ["Tek Pencere"] = "Pencereler",
            ["Arka Plan Rengi Seç"] = "Arka Plan",
            ["Xml Dosyasından Güzergah Çiz"] = "Güzergah",
            ["Enkesit Oluştur"] = "Enkesit",
            ["Yüzeyden Boykesit Oluştur"] = "Boykesit / Enkesit",
            ["Tip Kesit Editörü"] = "Tip Kesit",
            ["Koridor Oluştur"] = "Koridor",
            ["Poligon Hesabı"] = "Hesap",
            ["Ortometrik Kottan Elipsoidal Kota"] = "Kot Dönüşümü (Jeoit)",
            ["Yüzeyin Noktalarını Farklı Kaydet"] = "Yüzey",
            ["Giriş Ekranı"] = "Ekran",
            ["Görünüm Hassasiyeti"] = "Ayarlar",
            ["Klasik Menüyü Göster"] = "Menü",
        };

        /// <summary>
        /// One row of the edit list: a sequence number, a name, a time, and an untyped tag object.
        /// </summary>
        private sealed class DuzenlemeSatiri
        {
            public int Sira;
            public string Ad;
            public DateTime Zaman;
            public object Etiket;
        }

        /// <summary>
        /// Display names for edit commands. DuzenKomutu values without an entry here make the
        /// indexer throw KeyNotFoundException, while TryGetValue returns false for them.
        /// </summary>
        private static readonly Dictionary<DuzenKomutu, string> KomutAdlari = new Dictionary<DuzenKomutu, string>
        {
            [DuzenKomutu.PanoyaKopyala] = "Panoya Kopyala",
            [DuzenKomutu.PanoyaKes] = "Panoya Kes",
            [DuzenKomutu.ReferansKopyala] = "Referans Noktası ile Kopyala",
            [DuzenKomutu.Uzat] = "Uzat", [DuzenKomutu.KoseBirlestir] = "Köşe Birleştir",
            [DuzenKomutu.Paralel] = "Paralel", [DuzenKomutu.Aynala] = "Aynala",
            [DuzenKomutu.Hizala] = "2 Noktadan Dönüşüm", [DuzenKomutu.Patlat] = "Patlat",
            [DuzenKomutu.CokluDogruCiz] = "Çoklu Doğru Çiz", [DuzenKomutu.NoktaAt] = "Nokta At",
            [DuzenKomutu.YayCiz] = "Yay Çiz", [DuzenKomutu.YaziYaz] = "Yazı Yaz",
            [DuzenKomutu.CokluDogru] = "Çoklu Doğruya Dönüştür",
            [DuzenKomutu.TopluDegistir] = "Toplu Obje Değiştir",
            [DuzenKomutu.OlcuDogrusal] = "Doğrusal Ölçü", [DuzenKomutu.OlcuHizali] = "Hizalı Ölçü",
            [DuzenKomutu.OlcuAcisal] = "Açısal Ölçü", [DuzenKomutu.OlcuYaricap] = "Yarıçap Ölçüsü",
            [DuzenKomutu.OlcuCap] = "Çap Ölçüsü", [DuzenKomutu.Kilavuz] = "Kılavuz Çizgi",
            [DuzenKomutu.Sil] = "Sil", [DuzenKomutu.FeatureLineCiz] = "Feature Line Oluştur",
            [DuzenKomutu.FeatureLineObjeden] = "Objelerden Feature Line",
            [DuzenKomutu.YuzeyTanimiEkle] = "Yüzey Tanımına Ekle",
            [DuzenKomutu.PencereYakinlas] = "Pencereyle Yakınlaş",
            [DuzenKomutu.YazdirmaPenceresi] = "Yazdırma Penceresi",
            [DuzenKomutu.SecilenlereYakinlas] = "Seçilenlere Yakınlaş",
            [DuzenKomutu.EnOneGetir] = "En Öne Getir", [DuzenKomutu.EnArkayaGonder] = "En Arkaya Gönder",
            [DuzenKomutu.BirOne] = "Bir Kademe Öne", [DuzenKomutu.BirArkaya] = "Bir Kademe Arkaya",
            [DuzenKomutu.BlokOlustur] = "Blok Oluştur", [DuzenKomutu.BlokDuzenle] = "Bloğu Düzenle",
            [DuzenKomutu.BlokBazNoktasi] = "Blok Baz Noktası",
        };


        /// <summary>
        /// Six fixed colours for surfaces.
        /// </summary>
        private static readonly System.Drawing.Color[] YuzeyRenkleri =
        {
            Color.SaddleBrown, Color.DarkGreen, Color.DarkSlateBlue, Color.Firebrick, Color.Teal, Color.DarkGoldenrod
        };

        /// <summary>
        /// Left unsealed so YeniYuzeyAyari can extend it. It adds only a description on top of the
        /// inherited drawing-object options.
        /// </summary>
        public class CizimObjesiAyari : CizimObjesiSecenekleri
        {
            [DisplayName("Açıklama")]
            [Description("Tanımdaki işlemin açıklaması.")]
            public string Aciklama { get; set; } = "";
        }

        // Blokları, iç içe olanlarıyla birlikte özyinelemeli dolaşır.
        internal static System.Collections.Generic.IEnumerable<BlokNesnesi> TumBloklar(System.Collections.Generic.IEnumerable<CizimNesnesi> nesneler)
        {
            // Lazy depth-first walk that yields a block before the blocks inside it. For a block A
            // holding B, which holds C, the order is A, B, C. Objects that are not blocks are
            // skipped at every level.
            foreach (BlokNesnesi blok in nesneler.OfType<BlokNesnesi>())
            {
                yield return blok;
                // Each nesting level adds one nested iterator, so the recursion goes as deep as
                // the blocks are nested.
                foreach (BlokNesnesi ic in TumBloklar(blok.Ogeler))
                    yield return ic;
            }
        }

        /// <summary>
        /// Always three decimals, a dot separator and no grouping: 1234.5 gives "1234.500" and
        /// 2.34567 gives "2.346".
        /// </summary>
        internal static string UcBasamak(double d) => d.ToString("0.000", CultureInfo.InvariantCulture);

        /// <summary>
        /// Uses type tests, so subclasses of these eight types also count. A null argument returns
        /// false.
        /// </summary>
        internal static bool UstDuzeyNesneMi(CizimNesnesi n) =>
            n is NoktaNesnesi || n is YuzeyNesnesi || n is GuzergahNesnesi || n is BlokNesnesi ||
            n is GuzergahEtiketNesnesi || n is BoykesitGorunumNesnesi || n is KoridorNesnesi || n is FeatureLineNesnesi;

        /// <summary>
        /// The icon comes from Simge for the given character, cast to Image. Clicking the item runs
        /// eylem, and etkin sets whether the item starts enabled.
        /// </summary>
        internal static ToolStripMenuItem MenuOgesi(
            string metin, char simge, string kisayol, Action eylem, bool etkin = true)
        {
            var ogeAciklamasi = new ToolStripMenuItem(metin, (System.Drawing.Image)Simge(simge),
                (s, e) => eylem()) { Enabled = etkin };
            // A null kisayol leaves the shortcut text empty. This only shows text beside the item;
            // no ShortcutKeys are set here, so pressing the key does not trigger the item.
            if (kisayol != null)
                ogeAciklamasi.ShortcutKeyDisplayString = kisayol;
            return ogeAciklamasi;
        }

        /// <summary>
        /// Name and description for an empty surface. Unlike YeniYuzeyAyari, it has none of the
        /// drawing-object options.
        /// </summary>
        public sealed class BosYuzeyAyari
        {
            [DisplayName("Yüzey Adı")]
            public string YuzeyAdi { get; set; } = "";
            [DisplayName("Açıklama")]
            public string Aciklama { get; set; } = "";
        }

        /// <summary>
        /// State kept while a block is being edited: the block, the main object list, a history
        /// object stored as object, a base point with a flag for whether it changed, a set of items
        /// without a layer, and a panel strip.
        /// </summary>
        private sealed class BlokDuzenlemesi
        {
            public BlokNesnesi Blok;
            public List<CizimNesnesi> AnaNesneler;
            public object Gecmis;
            public double BazX, BazY;
            public bool BazDegisti;
            public HashSet<CizimNesnesi> TabakasizOgeler;
            public FlowLayoutPanel Serit;
        }

        /// <summary>
        /// Input for creating a block: the objects, the name, the base point, and the Koru flag.
        /// </summary>
        private sealed class BlokOlusturmaAyari
        {
            public List<CizimNesnesi> Nesneler;
            public string Ad; public double BazX, BazY;
            public bool Koru;
        }

        /// <summary>
        /// Options for geoid height conversion: an undulation surface, a model, and flags for
        /// selected objects only and for skipping zeros.
        /// </summary>
        private sealed class JeoitDonusumAyari
        {
            public YuzeyNesnesi OndulasyonYuzeyi;
            public bool DisariModelle;
            public JeoitModeli Model;
            public bool YalnizSecili;
            public bool SifirlariAtla;

            /// <summary>
            /// True when no undulation surface is chosen, or when DisariModelle is set. A surface
            /// with DisariModelle false gives false.
            /// </summary>
            public bool ModelKullanilir => OndulasyonYuzeyi == null || DisariModelle;
        }

        /// <summary>
        /// A surface-edit menu entry. Arac is nullable, so entries without a drawing tool leave it
        /// null.
        /// </summary>
        private sealed class YuzeyDuzenleKomutu
        {
            public string Metin, Simge; public CizimAraci? Arac;
        }

        /// <summary>
        /// Nine entries. The first seven set a CizimAraci, while "Düzenlemeyi Geri Al" and "Yüzey
        /// Yapıştır..." leave Arac null.
        /// </summary>
        private static readonly YuzeyDuzenleKomutu[] YuzeyDuzenleKomutlari =
        {
            new YuzeyDuzenleKomutu { Metin = "Çizgi Ekle", Simge = "yüzey: çizgi ekle", Arac = CizimAraci.YuzeyCizgiEkle },
            new YuzeyDuzenleKomutu { Metin = "Çizgi Sil", Simge = "yüzey: çizgi sil", Arac = CizimAraci.YuzeyCizgiSil },
            new YuzeyDuzenleKomutu { Metin = "Üçgen Döndür", Simge = "yüzey: üçgen döndür", Arac = CizimAraci.YuzeyUcgenDondur },
            new YuzeyDuzenleKomutu { Metin = "Nokta Ekle", Simge = "yüzey: nokta ekle", Arac = CizimAraci.YuzeyNoktaEkle },
            new YuzeyDuzenleKomutu { Metin = "Nokta Sil", Simge = "yüzey: nokta sil", Arac = CizimAraci.YuzeyNoktaSil },
            new YuzeyDuzenleKomutu { Metin = "Nokta Düzelt", Simge = "yüzey: nokta düzelt", Arac = CizimAraci.YuzeyNoktaDuzelt },
            new YuzeyDuzenleKomutu { Metin = "Nokta Taşı", Simge = "yüzey: nokta taşı", Arac = CizimAraci.YuzeyNoktaTasi },
            new YuzeyDuzenleKomutu { Metin = "Düzenlemeyi Geri Al", Simge = "geri al" },
            new YuzeyDuzenleKomutu { Metin = "Yüzey Yapıştır...", Simge = "yüzey: yapıştır" },
        };
    }
}
