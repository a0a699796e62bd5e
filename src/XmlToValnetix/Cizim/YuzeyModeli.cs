/*
 * Holds the data model of a surface definition: YuzeyTanimi keeps an ordered list of
 * YuzeyTanimOgesi rows plus edge-length and elevation limit settings, and each row fills only the
 * fields its Tur needs, such as points, triangles, lines, boundary or breakline settings, a code
 * filter or DEM spacing. Rows build their own display name and one-line summary from those fields.
 * YuzeyTanimSonucu carries a built surface with warnings and a constraint error count,
 * YuzeyYapistirmaSonucu holds the counters of a surface paste, and CizimObjesiSecenekleri chooses
 * which drawing objects give points.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    public sealed class YuzeyYapistirmaSonucu
    {
        public int SilinenUcgen, SilinenNokta;
        public int EklenenNokta, EklenenUcgen, DikisUcgeni, KesisimNoktasi, YeniNumaraliNokta, BirlesenNokta, BolunenKenar;
        public int KisitHatasi;
        public bool Ortusmedi;
    }

    /// <summary>Bir tanım satırındaki tek hat.</summary>
    public class YuzeyHatti
    {
        /// <summary>
        /// Parallel coordinate arrays indexed together; Sayi reads only X, and a null X gives 0.
        /// </summary>
        public double[] X, Y, Z;
        public bool Kapali;
        public int Sayi => X?.Length ?? 0;
    }

    /// <summary>Yüzey tanımının sırayla uygulanan bir satırı.</summary>
    public class YuzeyTanimOgesi
    {
        public YuzeyVeriTuru Tur;
        public DateTime Tarih;
        public string Aciklama = "", Kaynak = "";
        public bool Etkin = true;

        // --- veri (türe göre dolu) ---
        public List<string>     Nolar;
        /// <summary>Satırın nokta koordinatları.</summary>
        public double[] X, Y, Z;
        /// <summary>
        /// Every three entries index one triangle into X, Y and Z; Ozet divides the length by 3
        /// with integer division, so 9 entries give 3 triangles and 10 also give 3.
        /// </summary>
        public int[]    Ucgenler;                   // BaslangicVerisi: üçer nokta dizini
        /// <summary>Sınır / kırık hat / eş yükseklik hatları.</summary>
        public List<YuzeyHatti> Hatlar;
        public SinirTuru SinirTuru;      // Sinir
        public bool      KenarlardanKes;
        public KirikHatTuru KirikHatTuru; // KirikHat
        public double    AraNoktaMesafesi, AyiklamaMesafesi;
        public List<string> Kodlar;                // NoktaGrubu filtresi
        /// <summary>Dem aralığı (metre); 0 ise piksel aralığı.</summary>
        public double    DemAraligi;
        public string    Imza;

        /// <summary>Türün görünen adı.</summary>
        public string TurAdi => TurAdiAl(Tur, SinirTuru);
        /// <summary>
        /// For Sinir the boundary type is appended in parentheses, defaulting to Dis; every other
        /// type uses only its converted type name.
        /// </summary>
        public static string TurAdiAl(YuzeyVeriTuru tur, SinirTuru sinir = SinirTuru.Dis) => tur == YuzeyVeriTuru.Sinir
            ? "Sınır (" + new TurkceEnumConverter(typeof(SinirTuru)).ConvertToString(sinir) + ")"
            : new TurkceEnumConverter(typeof(YuzeyVeriTuru)).ConvertToString(tur);
        public string Ozet
        {
            get
            {
                switch (Tur)
                {
                    case YuzeyVeriTuru.BaslangicVerisi:
                        return $"{NoktaSayisi:N0} nokta, {(Ucgenler?.Length ?? 0) / 3:N0} üçgen";
                    case YuzeyVeriTuru.Sinir:
                        // The "cuts at boundary" suffix is left out for VeriKirpma boundaries even
                        // when KenarlardanKes is true.
                        return new TurkceEnumConverter(typeof(SinirTuru)).ConvertToString(SinirTuru) + ", " + HatSayisi + " sınır" + (KenarlardanKes && SinirTuru != SinirTuru.VeriKirpma ? ", sınırda keser" : "");
                    case YuzeyVeriTuru.KirikHat:
                        return $"{HatSayisi} hat, {new TurkceEnumConverter(typeof(KirikHatTuru)).ConvertToString(KirikHatTuru)}";
                    case YuzeyVeriTuru.EsYukseklik:
                        return $"{HatSayisi} eğri";
                    case YuzeyVeriTuru.DemDosyasi:
                        // InvariantCulture with "0.###" prints at most three decimals with a dot,
                        // so 2.5 gives "aralık 2.5 m"; 0 or a negative spacing reads as pixel
                        // spacing.
                        return DemAraligi > 0 ? "aralık " + DemAraligi.ToString("0.###", CultureInfo.InvariantCulture) + " m" : "piksel aralığında";
                    case YuzeyVeriTuru.NoktaGrubu:
                        // A null or empty code list means the row takes every point.
                        return Kodlar != null && Kodlar.Count > 0 ? "kod: " + string.Join(", ", Kodlar) : "bütün noktalar";
                    default:
                        return $"{NoktaSayisi:N0} nokta";
                }
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the arrays and lists of the original, so
        /// changing their contents changes both.
        /// </summary>
        public YuzeyTanimOgesi Kopyala() => (YuzeyTanimOgesi)MemberwiseClone();

        public int NoktaSayisi => X?.Length ?? 0;
        public int HatSayisi => Hatlar?.Count ?? 0;
    }

    /// <summary>Yüzey tanım satırlarının sırayla uygulandığı liste.</summary>
    public class YuzeyTanimi
    {
        public List<YuzeyTanimOgesi> Ogeler = new List<YuzeyTanimOgesi>();

        public bool EnUzunKenarKullan;
        public bool KotSiniriKullan;
        public double EnUzunKenar = 100, EnDusukKot = -500, EnYuksekKot = 9000;

        public int OlusturmaSurumu = -1;

        public YuzeyTanimi Kopyala()
        {
            var k = (YuzeyTanimi)MemberwiseClone();
            // The copy gets its own list and row objects, so adding, removing or reordering rows
            // or changing a row's scalar fields leaves the original intact; the rows' arrays and
            // lists are still shared.
            k.Ogeler = Ogeler.Select(o => o.Kopyala()).ToList();
            return k;
        }

        /// <summary>
        /// The query is deferred and runs over Ogeler in list order only when enumerated, so it
        /// reflects the list as it is at that time.
        /// </summary>
        public IEnumerable<YuzeyTanimOgesi> Turdekiler(YuzeyVeriTuru tur) => Ogeler.Where(o => o.Tur == tur);
    }

    /// <summary>Tanımdan kurulan yüzey ve uyarılar.</summary>
    public class YuzeyTanimSonucu
    {
        public YuzeyNesnesi Veri;
        /// <summary>
        /// Only the reference is readonly; warnings are added to this same list.
        /// </summary>
        public readonly List<string> Uyarilar = new List<string>();
        public int KisitHatasi;
    }

    /// <summary>Çizim objelerinden yüzey noktası alma seçenekleri.</summary>
    public class CizimObjesiSecenekleri
    {
        [DisplayName("Noktalar"), Description("Nokta objeleri (nokta numarasıyla).")]
        public bool Noktalar { get; set; } = true;

        [DisplayName("Çizgi Uçları"), Description("Çizgilerin iki ucu.")]
        public bool CizgiUclari { get; set; } = true;

        [DisplayName("Çoklu Doğru Köşeleri"), Description("Çoklu doğru, 3B polyline ve feature line köşeleri.")]
        public bool CokluDogruKoseleri { get; set; } = true;

        [DisplayName("Yazılar"), Description("Yazıların konumu; kotu metindeki sayıdan ya da yazının Z'sinden.")]
        public bool Yazilar { get; set; }

        [DisplayName("Yazı Kotu"), Description("Yazının kotunun nereden alınacağı.")]
        public YaziKotuKaynagi YaziKotu { get; set; }

        [DisplayName("Kotu 0 Olanları Alma"), Description("Kotu tam 0 olan noktalar kotsuz (2B) sayılır ve alınmaz.")]
        public bool SifirKotluAtla { get; set; } = true;
    }
}
