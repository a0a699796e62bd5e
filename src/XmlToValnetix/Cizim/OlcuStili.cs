/*
 * Defines dimension styles as named sets of paper sizes multiplied by a global scale, plus number
 * and angle formatting, arrow type and text placement, along with the enums they use. OlcuNesnesi
 * converts every size through Boy and builds its text through UzunlukMetni and AciMetni. Styles
 * are grouped by the Liste each one carries; the property-grid converter offers the names in that
 * list so a dimension's style can be switched by name. HazirStiller builds the two preset styles
 * from a project scale.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>Ölçü yazı konumu: ölçü çizgisinin ortasında (yeterli yer varsa) ya da üstünde.</summary>
    public enum OlcuYaziKonumu { [Description("Ölçü çizgisinin ortasında")] Ortada, [Description("Ölçü çizgisinin üstünde")] Ustte }

    /// <summary>Ölçü çizgisi ucu tipi.</summary>
    public enum OlcuOkTipi
    {
        /// <summary>
        /// The first member, the filled arrow, is the value a new style's OkTipi starts with.
        /// </summary>
        [Description("Kapalı dolu ok")] KapaliDolu, [Description("Açık ok")] Acik, [Description("Eğik çizgi")] EgikCizgi,
        [Description("Nokta")] Nokta, [Description("Yok")] Yok
    }

    /// <summary>Açısal ölçü birimi; yüz grad dışındakiler derece olarak yazılır.</summary>
    public enum OlcuAciBirimi { Derece = 1, Radyan = 2, YuzGrad = 0 }

    /// <summary>Ölçü stili atanabilen nesne (özellikler tablosundaki stil adı kutusu bunu kullanır).</summary>
    public interface IOlcuStilli { OlcuStili Stil { get; set; } }

    /// <summary>Adlandırılmış ölçü stili: genel ölçek (DIMSCALE) dahil tüm boyutlar,
    /// ondalık/ayraç/ek, açı birimi, ok tipi ve yazı konumu.</summary>
    public class OlcuStili
    {
        [DisplayName("Ad"), Category("Genel")]
        public string Ad { get; set; } = "Standart";

        /// <summary>
        /// Example: at scale 0.5, a text height of 2.5 becomes 1.25 world units; zero or negative
        /// scales act as 1.
        /// </summary>
        [DisplayName("Genel Ölçek (DIMSCALE)"), Category("Genel"),
         Description("Bütün boyutlar bu sayıyla çarpılır. 1/1000 ölçekli haritada 1, 1/500'de 0.5 kullanın.")]
        public double GenelOlcek { get; set; } = 1.0;

        [DisplayName("Yazı Yüksekliği"), Category("Yazı")]
        public double YaziYuksekligi { get; set; } = 2.5;

        /// <summary>
        /// With no initializer, new styles start with centred text.
        /// </summary>
        [DisplayName("Yazı Konumu"), Category("Yazı")]
        public OlcuYaziKonumu YaziKonumu { get; set; }

        [DisplayName("Yazı Boşluğu (DIMGAP)"), Category("Yazı"),
         Description("Yazı ile ölçü çizgisi arasındaki boşluk.")]
        public double YaziBoslugu { get; set; } = 0.625;

        /// <summary>
        /// With no initializer, the enum's zero value applies, so a new style writes angles in
        /// grads.
        /// </summary>
        [DisplayName("Açı Birimi"), Category("Birimler")]
        public OlcuAciBirimi AciBirimi { get; set; }

        /// <summary>
        /// It is clamped to 0..8 when formatting, so out-of-range values still produce text.
        /// </summary>
        [DisplayName("Ondalık Basamak"), Category("Birimler")]
        public int OndalikBasamak { get; set; } = 2;

        [DisplayName("Uzunluk Çarpanı (DIMLFAC)"), Category("Birimler"),
         Description("Ölçülen uzunluk bu sayıyla çarpılarak yazılır (ör. m → cm için 100).")]
        public double UzunlukCarpani { get; set; } = 1.0;

        [DisplayName("Ön Ek"), Category("Birimler")]
        public string OnEk { get; set; } = "";

        [DisplayName("Son Ek"), Category("Birimler")]
        public string SonEk { get; set; } = "";

        /// <summary>
        /// Numbers are formatted with a period first, then that period is swapped for this
        /// character.
        /// </summary>
        [DisplayName("Ondalık Ayracı"), Category("Birimler")]
        public char OndalikAyraci { get; set; } = '.';

        [DisplayName("Açı Ondalık Basamak"), Category("Birimler")]
        public int AciOndalikBasamak { get; set; } = 4;

        [DisplayName("Ok Tipi"), Category("Çizgiler ve Oklar")]
        public OlcuOkTipi OkTipi { get; set; }

        [DisplayName("Ok Boyu"), Category("Çizgiler ve Oklar")]
        public double OkBoyu { get; set; } = 2.5;

        [DisplayName("Uzatma Çizgisi Aralığı (DIMEXO)"), Category("Çizgiler ve Oklar"),
         Description("Ölçülen noktayla uzatma çizgisinin başı arasındaki boşluk.")]
        public double UzatmaAraligi { get; set; } = 0.625;

        [DisplayName("Uzatma Çizgisi Taşması (DIMEXE)"), Category("Çizgiler ve Oklar"),
         Description("Uzatma çizgisinin ölçü çizgisini geçen kısmı.")]
        public double UzatmaTasmasi { get; set; } = 1.25;

        /// <summary>
        /// It defaults to zero, so a style without an explicit value draws no overrun even with
        /// slashes.
        /// </summary>
        [DisplayName("Ölçü Çizgisi Taşması (DIMDLE)"), Category("Çizgiler ve Oklar"),
         Description("Eğik çizgi ok tipinde ölçü çizgisinin uzatma çizgilerini geçen kısmı.")]
        public double OlcuCizgisiTasmasi { get; set; }

        /// <summary>
        /// This is the shared group of selectable styles; the name lookup in OlcuNesnesi and the
        /// converter both search it.
        /// </summary>
        [Browsable(false)]
        public List<OlcuStili> Liste { get; set; }

        public override string ToString() { return Ad; }

        public OlcuStili Kopyala(string ad)
        {
            // The shallow copy shares the same Liste object and gets only a new name; adding the
            // copy to the list is left to the caller.
            var s = (OlcuStili)MemberwiseClone();
            s.Ad = ad;
            return s;
        }

        /// <summary>Kağıt boyutunu genel ölçekle çarpar (ölçek tanımsızsa 1).</summary>
        public double Boy(double kagitBoyu) { return kagitBoyu * (GenelOlcek > 0 ? GenelOlcek : 1.0); }

        /// <summary>Uzunluk metni: ön ek + ondalık basamaklı sayı (ayraçla) + son ek.</summary>
        public string UzunlukMetni(double uzunluk)
        {
            double v = uzunluk * UzunlukCarpani;
            // Example: 1.23456 with a factor of 100 and 2 decimals gives "123.46"; a comma
            // separator gives "123,46", then the prefix and suffix are added.
            string sayi = v.ToString("F" + System.Math.Max(0, System.Math.Min(8, OndalikBasamak)),
                                     CultureInfo.InvariantCulture);
            if (OndalikAyraci != '.') sayi = sayi.Replace('.', OndalikAyraci);
            return OnEk + sayi + SonEk;
        }

        public string AciMetni(double radyan)
        {
            // Example: π/2 radians gives "90.0000°" at 4 decimals, or "100.0000g" in grads; the
            // radian setting also takes the degree path.
            double deger = AciBirimi == OlcuAciBirimi.YuzGrad ? radyan * 200.0 / System.Math.PI
                                                              : radyan * 180.0 / System.Math.PI;
            string sayi = deger.ToString("F" + System.Math.Max(0, System.Math.Min(8, AciOndalikBasamak)),
                                          CultureInfo.InvariantCulture);
            if (OndalikAyraci != '.') sayi = sayi.Replace('.', OndalikAyraci);
            return sayi + (AciBirimi == OlcuAciBirimi.YuzGrad ? "g" : "°");
        }

        /// <summary>
        /// A single instance is used by every dimension without a style, so changing it changes all
        /// of them.
        /// </summary>
        public static readonly OlcuStili Varsayilan = new OlcuStili();

        /// <summary>Hazır stiller ("Standart" ve "Harita"); genel ölçek proje ölçeğinin
        /// binde biridir, ölçek tanımsızsa 1.</summary>
        public static List<OlcuStili> HazirStiller(double projeOlcegi)
        {
            // Example: a project scale of 500 gives 0.5, 1000 gives 1, and 0 or negative gives 1.
            double olcek = projeOlcegi > 0 ? projeOlcegi / 1000.0 : 1.0;
            return new List<OlcuStili>
            {
                new OlcuStili { Ad = "Standart", GenelOlcek = olcek },
                new OlcuStili
                {
                    Ad = "Harita", GenelOlcek = olcek, YaziYuksekligi = 2.0, OkTipi = OlcuOkTipi.EgikCizgi,
                    OkBoyu = 1.5, OlcuCizgisiTasmasi = 1.0, UzatmaAraligi = 0.5, UzatmaTasmasi = 1.0, YaziBoslugu = 0.5,
                },
            };
        }
    }

    /// <summary>Ölçü stili adı açılır listesi: seçenekler, düzenlenen nesnenin
    /// (IOlcuStilli.Stil) stil listesindeki adlardır.</summary>
    public class OlcuStiliAdiConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // The dropdown is offered only when the edited object carries a style that belongs to
            // a list.
            return (context != null ? context.Instance : null) is IOlcuStilli ay && ay.Stil?.Liste != null;
        }

        /// <summary>
        /// Exclusive means only names from the list can be chosen, so the StilAdi setter's lookup
        /// can find a match.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var istil = (context != null ? context.Instance : null) as IOlcuStilli;
            List<OlcuStili> liste = istil?.Stil?.Liste;
            // An empty array is returned when there is no list, so the grid shows no choices
            // instead of failing.
            return new StandardValuesCollection(liste == null ? new string[0] : liste.Select(s => s.Ad).ToArray());
        }
    }
}
