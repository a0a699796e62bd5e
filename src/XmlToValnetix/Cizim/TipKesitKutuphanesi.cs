/*
 * Keeps the library of platform and slope definitions in an XML file under the user's application
 * data folder, and builds the built-in set. Yukle reads that file through Oku and falls back to
 * Hazir when the file is missing or cannot be read; Kaydet writes it back. Hazir builds each
 * built-in platform with Simetrik, which chains points outward from an axis point through
 * ParcaEkle and Ekle and then adds layer rows below the axis. Each new point refers to a point
 * added before it, so the generated list is already in dependency order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace XmlToValnetix.Cizim
{
    /// <summary>Kütüphanedeki platform ve şev tanımları</summary>
    [XmlRoot("TipKesitKutuphanesi")]
    public class TipKesitKutuphanesi
    {
        public static string Dosya
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "XmlToValnetix", "TipKesitKutuphanesi.xml"); }
        }

        [XmlArrayItem("Platform")]
        public List<PlatformTanimi> Platformlar { get; set; } = new List<PlatformTanimi>();
        [XmlArrayItem("Sev")]
        public List<SevTanimi> Sevler { get; set; } = new List<SevTanimi>();

        public TipKesitKutuphanesi Kopyala()
        {
            return new TipKesitKutuphanesi
            {
                Platformlar = Platformlar.Select(p => p.Kopyala()).ToList(),
                Sevler = Sevler.Select(s => s.Kopyala()).ToList()
            };
        }

        public static TipKesitKutuphanesi Yukle()
        {
            // Any exception while reading, such as malformed XML, is swallowed by the empty catch,
            // and the built-in library is returned instead.
            try
            {
                if (File.Exists(Dosya))
                {
                    var k = Oku(Dosya);
                    // Platformların hepsi noktasızsa (eski biçim) hazır platform tanımları kullanılır.
                    if (k.Platformlar.Count > 0 && k.Platformlar.All(p => p.Noktalar.Count == 0)) k.Platformlar = Hazir().Platformlar;
                    return k;
                }
            }
            catch { }
            return Hazir();
        }

        public static TipKesitKutuphanesi Oku(string yol)
        {
            using (var fs = new FileStream(yol, FileMode.Open, FileAccess.Read))
                return (TipKesitKutuphanesi)new XmlSerializer(typeof(TipKesitKutuphanesi)).Deserialize(fs);
        }

        public void Kaydet(string yol = null)
        {
            yol = yol ?? Dosya;
            // Creates the folder on the first save. The file is then overwritten, not appended,
            // and written as UTF-8 without a byte-order mark.
            Directory.CreateDirectory(Path.GetDirectoryName(yol));
            using (var sw = new StreamWriter(yol, false, new UTF8Encoding(false)))
                new XmlSerializer(typeof(TipKesitKutuphanesi)).Serialize(sw, this);
        }

        // ---------------- Hazır platform üretimi ----------------
        private class Parca
        {
            /// <summary>
            /// A part is either a width-and-slope strip (Genislik, Egim, Dever) or, when SevDy is
            /// set, a step given by Dy and Sev; P and SevP build the two kinds.
            /// </summary>
            public string Kod; public bool SevDy; public double Genislik; public double Egim;
            public double Dy; public double Sev;
            public bool Dever;
        }
        private static Parca P(string kod, double genislik, double egim, bool dever = false)
        { return new Parca { Kod = kod, Genislik = genislik, Egim = egim, Dever = dever }; }
        private static Parca SevP(string kod, double dy, double sev)
        { return new Parca { Kod = kod, SevDy = true, Dy = dy, Sev = sev }; }

        /// <summary>
        /// Alternating name and thickness pairs. Simetrik casts even items to string and odd items
        /// to double, so a thickness written as an integer literal would fail the unboxing cast.
        /// </summary>
        static readonly object[] KaplamaTabakalari =
        {
            "Aşınma", 0.05, "Binder", 0.06, "Bitümlü Temel", 0.08, "Plentmiks Temel", 0.20, "Alt Temel", 0.25
        };

        private static KesitNoktasi Ekle(PlatformTanimi p, KesitNoktasi onceki, NoktaGeometriTipi tip, string kod, string parcaKodu)
        {
            // Each point gets the next free number and refers to onceki, or to nothing for a root.
            // A part is drawn only when a part code is given.
            var n = new KesitNoktasi { No = p.YeniNo(), Kod = kod ?? "", OncekiNo = onceki?.No ?? "", Tip = tip, ParcaKodu = parcaKodu ?? "", ParcaEkle = !string.IsNullOrEmpty(parcaKodu) };
            p.Noktalar.Add(n);
            return n;
        }
        private static KesitNoktasi ParcaEkle(PlatformTanimi p, KesitNoktasi onceki, Parca e, int yon, string kod, string parcaKodu)
        {
            // SevDy parts keep Dy and Sev and mark the left side through Sola. Width parts get Dx
            // = yon * Genislik, so the -1 side mirrors the +1 side: 3.50 becomes -3.50.
            if (e.SevDy)
            {
                var s = Ekle(p, onceki, NoktaGeometriTipi.SevDy, kod, parcaKodu);
                s.Dy = e.Dy; s.Sev = e.Sev; s.Sola = yon < 0;
                return s;
            }
            var d = Ekle(p, onceki, NoktaGeometriTipi.EgimDx, kod, parcaKodu);
            d.Dx = yon * e.Genislik; d.Egim = e.Egim; d.DeverUygula = e.Dever;
            return d;
        }

        /// <summary>Eksenden iki yana simetrik platform üretir; tabakalar verilen kalınlıklarla eksenin altına sırayla eklenir.</summary>
        private static PlatformTanimi Simetrik(string ad, string kategori, string aciklama, bool sevUygula, Parca[] parcalar, int tabakaParcaSayisi, bool tabakaUzat, params object[] tabakaAdKalinlik)
        {
            var p = new PlatformTanimi { Ad = ad, Kategori = kategori, Aciklama = aciklama };
            // The axis point is the root: both sides and every layer row chain back to it.
            var eks = Ekle(p, null, NoktaGeometriTipi.DxDy, "EKS", null);
            foreach (int yon in new[] { +1, -1 })
            {
                KesitNoktasi onceki = eks;
                for (int i = 0; i < parcalar.Length; i++)
                    onceki = ParcaEkle(p, onceki, parcalar[i], yon, (yon > 0 ? "RA" : "RO") + (i + 1), parcalar[i].Kod);
                if (sevUygula)
                {
                    var sev = Ekle(p, onceki, NoktaGeometriTipi.SevUygula, (yon > 0 ? "RA" : "RO") + "_ŞEV", "Şev");
                    sev.Sola = yon < 0;
                }
            }
            // uzat is how many leading parts are repeated under each layer. It covers all parts
            // when tabakaParcaSayisi is 0, otherwise at most that many; the tunnel passes 1.
            double toplam = 0; int uzat = tabakaParcaSayisi > 0 ? Math.Min(tabakaParcaSayisi, parcalar.Length) : parcalar.Length;
            for (int k = 0; k + 1 < tabakaAdKalinlik.Length; k += 2)
            {
                var tabaka = Ekle(p, eks, NoktaGeometriTipi.DxDy, "", null);
                toplam += (double)tabakaAdKalinlik[k + 1];
                // Thickness accumulates, so each layer row sits below the previous one. With
                // KaplamaTabakalari the rows fall at -0.05, -0.11, -0.19, -0.39 and -0.64, and
                // rounding to 3 places removes floating-point residue from the sums.
                tabaka.Dy = -Math.Round(toplam, 3);
                foreach (int yon in new[] { +1, -1 })
                {
                    KesitNoktasi onceki = tabaka;
                    // Layer points repeat the platform parts' geometry but carry the layer name as
                    // part code and an empty Kod.
                    for (int i = 0; i < uzat; i++) onceki = ParcaEkle(p, onceki, parcalar[i], yon, "", (string)tabakaAdKalinlik[k]);
                    if (tabakaUzat)
                    {
                        var son = Ekle(p, onceki, NoktaGeometriTipi.ParcayaUzat, "", (string)tabakaAdKalinlik[k]);
                        // The closing point extends toward the part coded Şev. It uses the slope
                        // of the last repeated part, or -5 when that part is a SevDy step, whose
                        // Egim is never set.
                        son.Egim = parcalar[uzat - 1].SevDy ? -5 : parcalar[uzat - 1].Egim;
                        son.Sola = yon < 0;
                        son.HedefParcaKodu = "Şev";
                        son.Alternatif = UzatmaAlternatifi.EgimleAraziye;
                    }
                }
            }
            return p;
        }

        /// <summary>Her yönde tek kaplama şeridi ve şevi olan örnek platform.</summary>
        public static PlatformTanimi OrnekPlatform(string ad = "Platform")
        {
            // One 3.50 m lane with dever per side, plus a slope point. No layer pairs are passed,
            // so the layer loop does not run.
            return Simetrik(ad, "", "", true, new Parca[] { P("Kaplama", 3.50, -2.5, true) }, 0, false);
        }

        /// <summary>Kütüphaneyle birlikte dağıtılan hazır platform ve şev tanımları</summary>
        public static TipKesitKutuphanesi Hazir()
        {
            // Builds seven platforms and four slope definitions afresh on each call, so a caller
            // can change the result without affecting later calls.
            var k = new TipKesitKutuphanesi();
            k.Platformlar.Add(Simetrik("2x1 Şeritli Yol (7.00 m)", "YOL/KGM 2016", "İki şeritli, iki yönlü devlet yolu: 2 x 3.50 m şerit, 1.50 m banket.", true,
                new[] { P("Kaplama", 3.50, -2.5, true), P("Banket", 1.50, -4), }, 0, true, KaplamaTabakalari));
            k.Platformlar.Add(Simetrik("2x2 Şeritli Yol (14.00 m)", "YOL/KGM 2016", "Bölünmemiş dört şeritli yol: 4 x 3.50 m şerit, 2.50 m banket.", true,
                new[] { P("Kaplama", 3.50, -2.5, true), P("Kaplama", 3.50, -2.5, true), P("Banket", 2.50, -4) }, 0, true, KaplamaTabakalari));
            k.Platformlar.Add(Simetrik("Tek Şeritli Yol (5.00 m)", "YOL/TEK_YOL", "Köy/orman yolu: 5.00 m kaplama, 1.00 m banket.", true,
                new[] { P("Kaplama", 2.50, -3, true), P("Banket", 1.0, -5) }, 0, true, "Kaplama Altı", 0.05, "Temel", 0.2, "Alt Temel", 0.2));
            k.Platformlar.Add(Simetrik("2x2 Bölünmüş Yol", "YOL/BOLUNMUS_YOL", "Ortada 3.00 m refüj; her yönde 2 x 3.75 m şerit, 0.50 m iç banket, 2.50 m dış banket.", true,
                new[] { P("Refüj", 1.50, 0), P("Banket", 0.50, -2.5, true), P("Kaplama", 3.75, -2.5, true), P("Kaplama", 3.75, -2.5, true), P("Banket", 2.50, -4) }, 0, true, KaplamaTabakalari));
            // With tabakaParcaSayisi 1, layers run only under the first lane, and no slope point
            // or layer extension is added. The middle part is a SevDy step with Dy 0.2 and Sev 0.
            k.Platformlar.Add(Simetrik("Tünel Platformu", "TUNEL/TUNEL", "Tünel içi: 2 x 3.50 m şerit, 0.20 m bordür, 1.00 m kaldırım. Tünelde şev yoktur.", false,
                new[] { P("Kaplama", 3.50, -2.5, true), new Parca { Kod = "Kaldırım", SevDy = true, Dy = 0.2, Sev = 0 }, P("Kaldırım", 1.00, 2.0) }, 1, false,
                "Aşınma", 0.05, "Binder", 0.06, "Beton Temel", 0.25));
            // All three parts repeat under the layers, so each layer extension takes the Banket
            // slope of -5.
            k.Platformlar.Add(Simetrik("Tek Hat Balastlı", "TCDD/TEK_RAY", "Tek hat: balast üstü 2 x 1.80 m, balast şevi 3/2, 0.80 m banket.", true,
                new[] { P("Balast", 1.8, 0, true), SevP("Balast", -0.55, 1.5), P("Banket", 0.8, -5) }, 0, true, "Alt Balast", 0.20, "Koruyucu Tabaka (PSS)", 0.30));
            k.Platformlar.Add(Simetrik("Çift Hat Balastlı", "TCDD/ÇİFT_RAY", "Hat eksenleri arası 4.00 m; balast üstü, balast şevi 3/2 ve banket.", true,
                new[] { P("Balast", 2.00, 0, true), P("Balast", 1.80, 0, true), SevP("Balast", -0.55, 1.5), P("Banket", 0.8, -5) }, 0, true, "Alt Balast", 0.20, "Koruyucu Tabaka (PSS)", 0.30));

            // Kazi = { ... } is a collection initializer: it adds to the lists SevTanimi already
            // creates rather than replacing them.
            k.Sevler.Add(new SevTanimi { Ad = "Standart (Kazı 1/1, Dolgu 3/2)", Kategori = "YOL", Aciklama = "Kazıda 0.50 m derin üçgen hendek ve 1/1 şev; dolguda 3/2 şev.",
                HendekVar = true, HendekDerinligi = 0.5, HendekIcSevi = 2, Kazi = { new SevKademesi { Egim = 1 } }, Dolgu = { new SevKademesi { Egim = 1.5 } } });
            k.Sevler.Add(new SevTanimi { Ad = "Kademeli (6 m'de 2 m berm)", Kategori = "YOL", Aciklama = "Yüksek kazı ve dolgularda her 6 m'de 2 m berm.",
                HendekVar = true, HendekDerinligi = 0.5, HendekIcSevi = 2, Kazi = { new SevKademesi { Egim = 1, Yukseklik = 6, BermGenisligi = 2 }, new SevKademesi { Egim = 1 } },
                Dolgu = { new SevKademesi { Egim = 1.5, Yukseklik = 6, BermGenisligi = 2 }, new SevKademesi { Egim = 2 } } });
            k.Sevler.Add(new SevTanimi { Ad = "Kayada Kazı (1/2)", Kategori = "YOL", Aciklama = "Kaya kazısında 1/2 (yatay/düşey = 0.5) şev.",
                HendekVar = true, HendekDerinligi = 0.5, HendekIcSevi = 1, Kazi = { new SevKademesi { Egim = 0.5 } }, Dolgu = { new SevKademesi { Egim = 1.5 } } });
            k.Sevler.Add(new SevTanimi { Ad = "Demiryolu (3/2)", Kategori = "TCDD", Aciklama = "Kazı ve dolguda 3/2 şev, kazıda 0.60 m derin, 0.40 m tabanlı hendek.",
                HendekVar = true, HendekDerinligi = 0.6, HendekTabanGenisligi = 0.4, HendekIcSevi = 1, Kazi = { new SevKademesi { Egim = 1.5 } }, Dolgu = { new SevKademesi { Egim = 1.5 } } });
            return k;
        }
    }
}
