/*
 * Holds the settings for drawing cross-section sheets and exposes them in a property grid, grouped
 * by the Category attributes. The two style objects are chosen by name through string properties
 * that look the name up in a style list. Tamamla fills in the default element list and area rows
 * from a corridor, while YuzeyEkle and YuzeyleriAyarla keep the surface entries in step and drop
 * difference entries whose surfaces are gone. KagitBoyutlari turns the paper choice into page size
 * in mm. Imza folds every public property, element, area row and style version into one string, so
 * changing any setting gives a different result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Enine kesit çiziminin sayıları: sayfa düzeni, ölçekler, ızgara ve hangi
    /// istasyonların hangi aralıkla basılacağı.
    /// </summary>
    public class KesitPaftaAyari
    {
        // Kayıtlı görünüm stili (boşsa burada dolu olan ölçek, ızgara, yazı ve
        // içerik seçenekleri kullanılır).
        [System.ComponentModel.Browsable(false)]
        public KesitGorunumStili GorunumStili { get; set; }

        // Kayıtlı kesit stili — arazi, eksen, kazı/dolgu görünüşü; parça renkleri
        // koridorun kod setinden gelir.
        [System.ComponentModel.Browsable(false)]
        public KesitStili KesitStili { get; set; }

        /// <summary>
        /// The number prefixes make the property grid's alphabetical category sort follow this
        /// order.
        /// </summary>
        private const string StilK = "0. Stiller";
        private const string KagitK = "1. Kağıt";
        private const string OlcekK = "2. Ölçek";
        private const string YerlesimK = "3. Yerleşim";
        private const string KesitK = "4. Kesitler";
        private const string IcerikK = "5. İçerik";
        private const string AntetK = "6. Antet";

        [System.ComponentModel.Category(StilK)]
        [System.ComponentModel.DisplayName("Kesit Görünüm Stili")]
        [System.ComponentModel.TypeConverter(typeof(KesitGorunumStiliAdiConverter))]
        [System.ComponentModel.Description("Atanmışsa ölçek, ızgara, yazı yükseklikleri ve içerik seçenekleri stilden alınır (buradakiler kullanılmaz).")]
        public string GorunumStiliAdi
        {
            // With no style assigned this reads as an empty string, not null.
            get { return GorunumStili?.Ad ?? ""; }
            // The name is looked up in the list the current style came from, falling back to the
            // active list when no style is assigned yet.
            set { GorunumStili = StilListesi.Bul<KesitGorunumStili>(GorunumStili?.Liste ?? CizimStili.EtkinListe, value); }
        }

        [System.ComponentModel.Category(StilK)]
        [System.ComponentModel.DisplayName("Kesit Stili")]
        [System.ComponentModel.TypeConverter(typeof(KesitStiliAdiConverter))]
        [System.ComponentModel.Description("Arazi, eksen ve kazı/dolgu görünüşü. Parça renkleri koridorun kod seti stilinden gelir.")]
        public string KesitStiliAdi
        {
            get { return KesitStili?.Ad ?? ""; }
            set { KesitStili = StilListesi.Bul<KesitStili>(KesitStili?.Liste ?? CizimStili.EtkinListe, value); }
        }

        /// <summary>
        /// A3 has no case of its own in KagitBoyutlari; the default branch there gives it 420 x 297
        /// mm.
        /// </summary>
        [System.ComponentModel.Category(KagitK)][System.ComponentModel.DisplayName("Kağıt Boyutu"), System.ComponentModel.TypeConverter(typeof(TurkceEnumConverter))]
        public KagitBoyutu Kagit { get; set; } = KagitBoyutu.A3;
        [System.ComponentModel.Category(KagitK)][System.ComponentModel.DisplayName("Yatay (Landscape)")]
        public bool Yatay { get; set; } = true;
        /// <summary>
        /// Used only when Kagit is Ozel, and then raised to at least 50 mm; OzelYukseklik works the
        /// same way.
        /// </summary>
        [System.ComponentModel.Category(KagitK)][System.ComponentModel.DisplayName("Özel Genişlik (mm)"), System.ComponentModel.Description("Kağıt boyutu Özel ise.")]
        public double OzelGenislik { get; set; } = 1000.0;
        [System.ComponentModel.Category(KagitK)][System.ComponentModel.DisplayName("Özel Yükseklik (mm)"), System.ComponentModel.Description("Kağıt boyutu Özel ise.")]
        public double OzelYukseklik { get; set; } = 297.0;
        [System.ComponentModel.Category(KagitK)][System.ComponentModel.DisplayName("Sol Boşluk (mm)"), System.ComponentModel.Description("Cilt payı dahil.")]
        public double SolBosluk { get; set; } = 20.0;
        [System.ComponentModel.Category(KagitK)][System.ComponentModel.DisplayName("Sağ Boşluk (mm)")]
        public double SagBosluk { get; set; } = 10.0;
        [System.ComponentModel.Category(KagitK)][System.ComponentModel.DisplayName("Üst Boşluk (mm)")]
        public double UstBosluk { get; set; } = 10.0;
        [System.ComponentModel.Category(KagitK)][System.ComponentModel.DisplayName("Alt Boşluk (mm)")]
        public double AltBosluk { get; set; } = 10.0;

        [System.ComponentModel.Category(OlcekK)][System.ComponentModel.DisplayName("Yatay Ölçek 1/"), System.ComponentModel.Description("Enkesitlerde genellikle 1/100 ya da 1/200.")]
        public double YatayOlcek { get; set; } = 100.0;
        [System.ComponentModel.Category(OlcekK)][System.ComponentModel.DisplayName("Düşey Ölçek 1/"), System.ComponentModel.Description("Yatayla aynıysa abartmasız çizilir.")]
        public double DuseyOlcek { get; set; } = 100.0;
        /// <summary>
        /// Zero means automatic spacing, as the description states.
        /// </summary>
        [System.ComponentModel.Category(OlcekK)][System.ComponentModel.DisplayName("Izgara Aralığı (m)"), System.ComponentModel.Description("0: ölçeğe göre otomatik (kağıtta yaklaşık 1 cm).")]
        public double IzgaraAraligi { get; set; }

        [System.ComponentModel.Category(YerlesimK)][System.ComponentModel.DisplayName("Dizilim"), System.ComponentModel.TypeConverter(typeof(TurkceEnumConverter))]
        public KesitDizilimi Dizilim { get; set; }
        [System.ComponentModel.Category(YerlesimK)][System.ComponentModel.DisplayName("Kesitler Arası Yatay (mm)")]
        public double AraYatay { get; set; } = 12;
        [System.ComponentModel.Category(YerlesimK)][System.ComponentModel.DisplayName("Kesitler Arası Düşey (mm)")]
        public double AraDusey { get; set; } = 8;

        [System.ComponentModel.Category(KesitK)][System.ComponentModel.DisplayName("Km Otomatik")]
        [System.ComponentModel.Description("Açıksa koridorun (koridor yoksa güzergahın) bütün kesitleri.")]
        public bool KmOtomatik { get; set; } = true;
        [System.ComponentModel.Category(KesitK)][System.ComponentModel.DisplayName("Başlangıç Km")]
        public double BaslangicKm { get; set; }
        [System.ComponentModel.Category(KesitK)][System.ComponentModel.DisplayName("Bitiş Km")]
        public double BitisKm { get; set; }
        /// <summary>
        /// Zero and nonzero values select stations differently, as the description explains.
        /// </summary>
        [System.ComponentModel.Category(KesitK)][System.ComponentModel.DisplayName("Kesit Aralığı (m)"), System.ComponentModel.Description("0: koridorun bütün kesitleri (koridor yoksa 20 m); değilse yalnızca bu aralığın katlarındaki kesitler (ör. 20 m). Koridor yoksa başlangıç ve bitiş kilometrelerinde de kesit alınır.")]
        public double KesitAraligi { get; set; }
        [System.ComponentModel.Category(KesitK)][System.ComponentModel.DisplayName("Kesit Payı (m)"), System.ComponentModel.Description("Kesitin en dış noktalarından sonra çizilen arazi genişliği.")]
        public double KesitPayi { get; set; } = 3.0;
        [System.ComponentModel.Category(KesitK)][System.ComponentModel.DisplayName("Sol Genişlik (m)"), System.ComponentModel.Description("Koridor yokken (güzergah ve yüzeyler) kesitin eksenin soluna genişliği.")]
        public double SolGenislik { get; set; } = 25.0;
        [System.ComponentModel.Category(KesitK)][System.ComponentModel.DisplayName("Sağ Genişlik (m)"), System.ComponentModel.Description("Koridor yokken (güzergah ve yüzeyler) kesitin eksenin sağına genişliği.")]
        public double SagGenislik { get; set; } = 25.0;

        [System.ComponentModel.Category(IcerikK)][System.ComponentModel.DisplayName("Yazı Yüksekliği (mm)")]
        public double YaziMm { get; set; } = 2.0;
        [System.ComponentModel.Category(IcerikK)][System.ComponentModel.DisplayName("Başlık Yüksekliği (mm)")]
        public double BaslikMm { get; set; } = 3.0;
        [System.ComponentModel.Category(IcerikK)][System.ComponentModel.DisplayName("Izgara")]
        public bool Izgara { get; set; } = true;
        [System.ComponentModel.Category(IcerikK)][System.ComponentModel.DisplayName("Kazı / Dolgu Tarama")]
        public bool KaziDolguTarama { get; set; } = true;
        [System.ComponentModel.Category(IcerikK)][System.ComponentModel.DisplayName("Malzeme Dolguları"), System.ComponentModel.Description("Platformun malzeme listesindeki alanlar renkleriyle boyanır.")]
        public bool MalzemeAlanlari { get; set; } = true;
        [System.ComponentModel.Category(IcerikK)][System.ComponentModel.DisplayName("Alan Tablosu"), System.ComponentModel.Description("Her kesitin sağ üstünde alan tablosu (satırları Alan Tablosu sekmesinden).")]
        public bool AlanYazilari { get; set; } = true;
        [System.ComponentModel.Category(IcerikK)][System.ComponentModel.DisplayName("Renkli"), System.ComponentModel.Description("Kapalıysa her şey siyah (dolgular gri tonlarında) çizilir.")]
        public bool Renkli { get; set; } = true;

        [System.ComponentModel.Category(AntetK)][System.ComponentModel.DisplayName("Antet")]
        public bool Antet { get; set; } = true;
        [System.ComponentModel.Category(AntetK)][System.ComponentModel.DisplayName("Kurum")]
        public string Kurum { get; set; } = "";
        [System.ComponentModel.Category(AntetK)][System.ComponentModel.DisplayName("Proje Adı")]
        public string ProjeAdi { get; set; } = "";
        [System.ComponentModel.Category(AntetK)][System.ComponentModel.DisplayName("Çizen")]
        public string Cizen { get; set; } = "";
        [System.ComponentModel.Category(AntetK)][System.ComponentModel.DisplayName("Antet Genişliği (mm)")]
        public double AntetGenislik { get; set; } = 180.0;
        [System.ComponentModel.Category(AntetK)][System.ComponentModel.DisplayName("Antet Yüksekliği (mm)")]
        public double AntetYukseklik { get; set; } = 40.0;

        /// <summary>Kesitte hangi öğenin nasıl görüneceği.</summary>
        [System.ComponentModel.Browsable(false)]
        public List<KesitOgesi> Ogeler { get; set; }
        /// <summary>Kesit alan tablosunun satırları (sıra gösterildiği gibi).</summary>
        [System.ComponentModel.Browsable(false)]
        public List<AlanSatiri> AlanSatirlari { get; set; }

        /// <summary>
        /// MemberwiseClone copies value properties but shares references, so the two lists are
        /// rebuilt with per-item copies to let the copy be edited without touching this object; the
        /// style objects stay shared.
        /// </summary>
        public KesitPaftaAyari Kopyala()
        {
            var k = (KesitPaftaAyari)MemberwiseClone();
            k.Ogeler = Ogeler?.Select(o => o.Kopyala()).ToList();
            k.AlanSatirlari = AlanSatirlari?.Select(s => s.Kopyala()).ToList();
            return k;
        }

        /// <summary>
        /// Öğe listesi ve alan satırları yoksa ya da yeni parçalar gelmişse
        /// varsayılanlarıyla tamamlanır.
        /// </summary>
        public void Tamamla(KoridorNesnesi koridor)
        {
            // Ensures Ogeler is not null before parts are added to it.
            VarsayilanOgeler();
            // Each corridor part code not already listed (compared case-insensitively) is added as
            // hidden; a null corridor adds nothing, and a code repeated by the corridor is added
            // once because the first copy is already in the list on the second check.
            foreach (string kod in koridor?.ParcaKodlari() ?? new List<string>())
                if (!Ogeler.Any(o => string.Equals(o.Kaynak, kod, StringComparison.OrdinalIgnoreCase)))
                    Ogeler.Add(new KesitOgesi { Kaynak = kod, Baslik = kod, Gosterim = OgeGosterimi.Gizle });
            // Rows are created only when the list is null; an existing list, even an empty one, is
            // kept, so materials that appear in the corridor later are not added here.
            if (AlanSatirlari == null)
            {
                AlanSatirlari = new List<AlanSatiri>
                {
                    new AlanSatiri { Tur = AlanTuru.Kazi },
                    new AlanSatiri { Tur = AlanTuru.Dolgu }
                };
                // One material row per key of the corridor's material tables, after the fixed cut
                // and fill rows.
                foreach (string m in koridor?.MalzemeTablolari().Keys ?? System.Linq.Enumerable.Empty<string>())
                    AlanSatirlari.Add(new AlanSatiri { Tur = AlanTuru.Malzeme, Malzeme = m });
            }
        }

        private void VarsayilanOgeler()
        {
            // Only a null list gets the terrain and design defaults; an empty list stays empty.
            if (Ogeler == null)
                Ogeler = new List<KesitOgesi>
                {
                    new KesitOgesi { Kaynak = "#ARAZI", Baslik = "Arazi", Gosterim = OgeGosterimi.Bant },
                    new KesitOgesi { Kaynak = "#PROJE", Baslik = "Proje", Gosterim = OgeGosterimi.Bant }
                };
        }

        /// <summary>Öğe listesindeki yüzeylerin adları.</summary>
        public List<string> YuzeyAdlari()
        {
            // A null Ogeler gives an empty list rather than an exception.
            return (Ogeler ?? new List<KesitOgesi>())
                .Where(o => o.YuzeyMi).Select(o => o.YuzeyAdi).ToList();
        }

        /// <summary>Tabloda yoksa yüzeyi verilen görünümüyle ekler.</summary>
        public KesitOgesi YuzeyEkle(string ad, OgeGosterimi gosterim)
        {
            VarsayilanOgeler();
            // Matching ignores case, and an existing entry is returned with its display mode
            // unchanged even if a different one is passed.
            var mevcut = Ogeler.FirstOrDefault(o => o.YuzeyMi
                && string.Equals(o.YuzeyAdi, ad, StringComparison.OrdinalIgnoreCase));
            if (mevcut != null) return mevcut;
            // The new surface's index is the count of surfaces already listed, e.g. 0 for the
            // first, 2 when two exist.
            var o = KesitOgesi.Yuzey(ad, Ogeler.Count(x => x.YuzeyMi), gosterim);
            Ogeler.Add(o);
            return o;
        }

        /// <summary>Görünüm tablosunu verilen yüzeylerle düzenler: listede olmayanlar kaldırılır,
        /// kaynağı kalmayan farklar temizlenir, yeniler verilen görünümle eklenir.</summary>
        public void YuzeyleriAyarla(IEnumerable<string> adlar, OgeGosterimi yeniGosterim)
        {
            // Materialized once because the names are enumerated twice, by Contains and by the
            // loop.
            var liste = adlar.ToList();
            VarsayilanOgeler();
            // Removal comes before the difference cleanup so differences that pointed to a removed
            // surface are dropped in the same call.
            Ogeler.RemoveAll(o => o.YuzeyMi
                && !liste.Contains(o.YuzeyAdi, StringComparer.OrdinalIgnoreCase));
            KaynagiOlmayanFarklariCikar();
            foreach (string a in liste)
                YuzeyEkle(a, yeniGosterim);
        }

        public void KaynagiOlmayanFarklariCikar()
        {
            // A source counts as present unless it has the "#YUZEY:" prefix (checked
            // case-sensitively) and no surface element has that exact Kaynak (compared ignoring
            // case); a null source counts as present.
            bool kaynakVar(string kaynak) => !(kaynak ?? "").StartsWith("#YUZEY:", StringComparison.Ordinal)
                || Ogeler.Any(o => o.YuzeyMi && string.Equals(o.Kaynak, kaynak,
                    StringComparison.OrdinalIgnoreCase));
            // A difference entry is removed when either of its two sources is missing; a null
            // Ogeler is left as is.
            Ogeler?.RemoveAll(o => o.FarkMi && (!kaynakVar(o.FarkKaynagi1) || !kaynakVar(o.FarkKaynagi2)));
        }

        /// <summary>Kağıt boyutu ve yön göz önüne alınarak sayfa eni ve boyu (mm).</summary>
        public void KagitBoyutlari(out double genislik, out double yukseklik)
        {
            // Long and short sides of the sheet; Yatay picks which becomes the width, e.g. A4
            // landscape gives 297 x 210 and portrait 210 x 297.
            double uzun, kisa;
            switch (Kagit)
            {
                case KagitBoyutu.A4: uzun = 297; kisa = 210; break;
                case KagitBoyutu.A2: uzun = 594; kisa = 420; break;
                case KagitBoyutu.A1: uzun = 841; kisa = 594; break;
                case KagitBoyutu.A0: uzun = 1189; kisa = 841; break;
                // A custom size is used as entered, ignoring Yatay, with each side at least 50 mm.
                case KagitBoyutu.Ozel:
                    genislik = Math.Max(50, OzelGenislik);
                    yukseklik = Math.Max(50, OzelYukseklik);
                    return;
                // Covers A3 and any other value not listed above.
                default: uzun = 420; kisa = 297; break;
            }
            genislik = Yatay ? uzun : kisa;
            yukseklik = Yatay ? kisa : uzun;
        }

        public string Imza()
        {
            // Reflection reads every public instance property, including the style name strings;
            // invariant culture keeps decimal separators independent of the user's locale, and
            // null values become empty strings. The lists and style versions are appended
            // separately so edits inside elements, rows or style contents also change the result.
            return string.Join("|", typeof(KesitPaftaAyari).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                .Select(p => Convert.ToString(p.GetValue(this), System.Globalization.CultureInfo.InvariantCulture)))
                   + "|o" + string.Join(";", (Ogeler ?? new List<KesitOgesi>()).Select(o => o.Imza()))
                   + "|a" + string.Join(";", (AlanSatirlari ?? new List<AlanSatiri>()).Select(s => s.Imza()))
                   + "|s" + GorunumStili?.Surum + "," + KesitStili?.Surum;
        }
    }
}
