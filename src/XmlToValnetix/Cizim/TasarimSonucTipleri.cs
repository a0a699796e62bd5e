/*
 * Holds the settings and result types for superelevation (cant) calculation on railway and road
 * alignments. The two settings classes carry defaults and display attributes. Each is duplicated
 * with Kopyala and selectively overwritten from a TasarimKriteriSatiri through KriterdenAl. The
 * road settings also derive minimum radius, lane factors and ramp lengths from their own
 * properties. The result classes record per-curve values, ramps and warnings. DeverHesapSonucu
 * gathers rows, both kinds of curve result, Livre table rows and km-tagged warnings into one
 * object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Demiryolu dever hesabı ayarları.
    /// </summary>
    public class DemiryoluDeverAyarlari
    {
        /// <summary>
        /// The numeric prefixes make alphabetical ordering of the category names follow this
        /// sequence.
        /// </summary>
        private const string HizK = "1. Hızlar";
        private const string YontemK = "2. Yöntem";
        private const string SinirK = "3. Sınır Değerler";
        private const string RampaK = "4. Rampa";
        private const string VmaxK = "5. Hız Sınırları (Livre Tablosu)";

        [Category(HizK)]
        [DisplayName("En Yüksek Hız (km/sa)")]
        [Description("Dever eksikliği ve rampa değişim hızı bu hıza göre hesaplanır.")]
        public double Hiz { get; set; } = 100.0;

        [Category(HizK)]
        [DisplayName("Ortalama Hız (km/sa)")]
        [Description("Yöntem \"Ortalama hızın denge deveri\" ise kullanılır.")]
        public double OrtalamaHiz { get; set; } = 80.0;

        [Category(HizK)]
        [DisplayName("En Düşük Hız (km/sa)")]
        [Description("Yük trenlerinin hızı; dever fazlalığı buna göre denetlenir (0: denetlenmez).")]
        public double EnDusukHiz { get; set; }

        [Category(YontemK)]
        [DisplayName("Yöntem")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        [Description("Uygulanacak dever bu yöntemle bulunur, sonra eksiklik/fazlalık/en büyük dever sınırları içine alınır.")]
        public DemiryoluDeverYontemi Yontem { get; set; }

        [Category(YontemK)]
        [DisplayName("Denge Deveri Oranı")]
        [Description("Yöntem \"Denge deverinin oranı\" ise: dever = oran × 11,8·V²/R.")]
        public double DengeOrani { get; set; } = 0.65;

        [Category(YontemK)]
        [DisplayName("Yuvarlama Adımı (mm)")]
        [Description("Dever bu adıma yukarı yuvarlanır (sınırı aşarsa aşağı).")]
        public double YuvarlamaAdimi { get; set; } = 5.0;

        [Category(YontemK)]
        [DisplayName("Ekartman (m)")]
        [Description("Ray mihverleri arası açıklık; normal hatta 1,5 m.")]
        public double Ekartman { get; set; } = 1.5;

        [Category(SinirK)]
        [DisplayName("En Büyük Dever (mm)")]
        public double EnBuyukDever { get; set; } = 150.0;

        [Category(SinirK)]
        [DisplayName("İzin Verilen Dever Eksikliği (mm)")]
        [Description("I = 11,8·Vmax²/R − dever.")]
        public double DeverEksikligi { get; set; } = 100.0;

        [Category(SinirK)]
        [DisplayName("İzin Verilen Dever Fazlalığı (mm)")]
        [Description("E = dever − 11,8·Vmin²/R (0: denetlenmez).")]
        public double DeverFazlaligi { get; set; } = 70.0;

        [Category(RampaK)]
        [DisplayName("En Büyük Rampa Eğimi (mm/m)")]
        [Description("Dever rampasının boyuna eğimi; 1:400 = 2,5 mm/m.")]
        public double EnBuyukRampaEgimi { get; set; } = 2.5;

        [Category(RampaK)]
        [DisplayName("En Büyük Dever Değişim Hızı (mm/sn)")]
        [Description("dD/dt = rampa eğimi × V / 3,6.")]
        public double EnBuyukDeverDegisimi { get; set; } = 35.0;

        [Category(RampaK)]
        [DisplayName("Spiralsiz Kurpta Rampanın Kurptaki Oranı")]
        [Description("Kurp doğruya spiralsiz bağlanıyorsa rampa doğruda yapılır; 0,5 = yarısı kurpta, 0 = tamamı doğruda.")]
        public double SpiralsizKurptaOrani { get; set; }

        [Category(VmaxK)]
        [DisplayName("UIC: Dever Eksikliği (mm)")]
        [Description("Standart deverli en yüksek hız: √((D + I)·R / 11,8).")]
        public double UicEksiklik { get; set; } = 100.0;

        [Category(VmaxK)]
        [DisplayName("UIC: Dever Değişim Hızı (mm/sn)")]
        [Description("dD/dt = D·V / (3,6·L); 27,78 mm/sn = L ≥ D·V/100.")]
        public double UicDeverDegisimi { get; set; } = 27.78;

        [Category(VmaxK)]
        [DisplayName("UIC: Eksiklik Değişim Hızı (mm/sn)")]
        [Description("dI/dt = I·V / (3,6·L); 22,22 mm/sn = L ≥ I·V/80.")]
        public double UicEksiklikDegisimi { get; set; } = 22.22;

        [Category(VmaxK)]
        [DisplayName("EN: Dever Eksikliği (mm)")]
        public double EnEksiklik { get; set; } = 130.0;

        [Category(VmaxK)]
        [DisplayName("EN: Dever Değişim Hızı (mm/sn)")]
        public double EnDeverDegisimi { get; set; } = 50.0;

        [Category(VmaxK)]
        [DisplayName("EN: Eksiklik Değişim Hızı (mm/sn)")]
        public double EnEksiklikDegisimi { get; set; } = 55.0;

        [Category(VmaxK)]
        [DisplayName("Hız Yuvarlama (km/sa)")]
        [Description("En yüksek hızlar bu adıma aşağı yuvarlanır.")]
        public double HizAdimi { get; set; } = 5.0;

        public DemiryoluDeverAyarlari Kopyala()
        {
            // MemberwiseClone copies field by field. Every property here is a number or an enum,
            // so the copy shares nothing mutable with the original.
            return (DemiryoluDeverAyarlari) MemberwiseClone();
        }

        /// <summary>Verilen hızla bir kopya; ortalama ve en düşük hız bu hızı aşmaz.</summary>
        public DemiryoluDeverAyarlari Hizla(double hiz)
        {
            // Example: Hizla(60) with OrtalamaHiz 80 and EnDusukHiz 0 gives Hiz 60, OrtalamaHiz 60
            // and EnDusukHiz 0. Every other setting comes over from the copy unchanged.
            var k = Kopyala();
            k.Hiz = hiz;
            k.OrtalamaHiz = Math.Min(OrtalamaHiz, hiz);
            k.EnDusukHiz = Math.Min(EnDusukHiz, hiz);
            return k;
        }

        public void KriterdenAl(TasarimKriteriSatiri k)
        {
            // Only positive criterion values replace the current ones, so a zero or negative entry
            // keeps the previous setting. Speeds, method and the UIC/EN values are not touched
            // here.
            if (k == null) return;
            if (k.EnBuyukDever > 0) EnBuyukDever = k.EnBuyukDever;
            if (k.DeverEksikligi > 0) DeverEksikligi = k.DeverEksikligi;
            if (k.DeverFazlaligi > 0) DeverFazlaligi = k.DeverFazlaligi;
            if (k.EnBuyukRampaEgimi > 0) EnBuyukRampaEgimi = k.EnBuyukRampaEgimi;
            if (k.EnBuyukDeverDegisimi > 0) EnBuyukDeverDegisimi = k.EnBuyukDeverDegisimi;
        }
    }

    /// <summary>Bir kurp için demiryolu dever hesabı sonucu.</summary>
    public class DeverKurpSonucu
    {
        public int Parca;
        public double BaslangicKm;
        public double BitisKm;
        public double Yaricap;
        public DonusYonu Yon;
        public double DengeDeveri;                       // mm (11,8·V²/R)
        public double EnAz;                              // mm
        public double EnCok;                             // mm
        public double Dever;                             // mm (kurp içi)
        public double Eksiklik;                          // mm = 11,8·Vmax²/R − dever
        /// <summary>
        /// Starts as NaN so an unset excess stays distinct from a computed zero.
        /// </summary>
        public double Fazlalik = double.NaN;             // mm (yük treni Vmin ile)
        /// <summary>
        /// The reference is readonly but the list is not, so callers append warnings to it.
        /// </summary>
        public readonly List<string> Uyarilar = new List<string>();

        public DeverRampasi Giris;
        public DeverRampasi Cikis;

        public double Hiz;                               // km/sa
        public bool ElleGirildi;
        public bool ElleDever;

        // Livre tablosu (demiryolu):
        public double PO1, TO, PF1, PF2, TF, PO2;        // km
        public double L1, L2;                            // rampa boyları (m)
        public double VmaxUic, VmaxEn;                   // km/sa
    }

    /// <summary>Livre tablosu satırı.</summary>
    public class LivreSatiri
    {
        public DeverKurpSonucu Kurp;                     // null: doğru
        public double PO1, PO2;
        public double Hiz;                               // km/sa
        public bool ElleGirildi;
        /// <summary>
        /// NaN until assigned, so an unset slope differs from a level one.
        /// </summary>
        public double Egim = double.NaN;

        /// <summary>
        /// Negative if PO2 lies before PO1.
        /// </summary>
        public double Mesafe => PO2 - PO1;
        public bool Dogru => Kurp == null;
    }

    /// <summary>
    /// Demiryolu dever rampası: başlangıç ve bitiş km'si arasında dever farkı.
    /// </summary>
    public class DeverRampasi
    {
        public string Tur;
        public double BaslangicKm;
        public double BitisKm;
        public double Fark;                              // mm

        public double Boy => BitisKm - BaslangicKm;
        /// <summary>
        /// For a zero-length ramp, any positive difference gives +Infinity and so exceeds every
        /// finite slope limit; otherwise the slope is 0. A negative Fark over a positive length
        /// gives a negative slope.
        /// </summary>
        public double Egim => Boy > 1e-9 ? Fark / Boy : (Fark > 1e-9 ? double.PositiveInfinity : 0.0);
        /// <summary>
        /// Dividing by 3.6 turns km/h into m/s: Egim 2.5 at 100 gives about 69.4. An infinite Egim
        /// at speed 0 gives NaN.
        /// </summary>
        public double DegisimHizi(double hiz) { return Egim * hiz / 3.6; }
    }

    public class DeverUyarisi
    {
        public double Km;
        public string Metin;
    }

    public class DeverHesapSonucu
    {
        public readonly List<DeverSatiri> Satirlar = new List<DeverSatiri>();
        public readonly List<DeverKurpSonucu> Kurplar = new List<DeverKurpSonucu>();
        public readonly List<KarayoluKurpSonucu> KarayoluKurplari = new List<KarayoluKurpSonucu>();
        public readonly List<LivreSatiri> LivreSatirlari = new List<LivreSatiri>();
        public readonly List<DeverUyarisi> Uyarilar = new List<DeverUyarisi>();
        /// <summary>
        /// Sum of the railway and road curve lists.
        /// </summary>
        public int KurpSayisi => Kurplar.Count + KarayoluKurplari.Count;
    }

    /// <summary>
    /// Karayolu dever hesabı ayarları (AASHTO).
    /// </summary>
    public class KarayoluDeverAyarlari
    {
        private const string HizK = "1. Hız ve Dever";
        private const string YontemK = "2. Yöntem";
        private const string EnkesitK = "3. Enkesit";
        private const string RampaK = "4. Rampa";

        [Category(HizK)]
        [DisplayName("Tasarım Hızı (km/sa)")]
        public double Hiz { get; set; } = 80.0;

        /// <summary>
        /// R_min = V²/(127·(e_max + f)).
        /// </summary>
        [Category(HizK)]
        [DisplayName("En Küçük Yarıçap (m)")]
        [Description("R_min = V² / (127 (e_max + f)); e_max bu yarıçapta uygulanır.")]
        public double EnKucukYaricap { get { return Hiz * Hiz / (127.0 * (EnBuyukDever / 100.0 + YanSurtunme)); } }

        /// <summary>
        /// Enters EnKucukYaricap as a percent divided by 100: Hiz 80, 8 % and f 0.14 give 6400 /
        /// (127 · 0.22) ≈ 229 m. That property has no setter, so it follows these values.
        /// </summary>
        [Category(HizK)]
        [DisplayName("En Büyük Dever e_max (%)")]
        public double EnBuyukDever { get; set; } = 8.0;

        [Category(HizK)]
        [DisplayName("Yanal Sürtünme Katsayısı f")]
        public double YanSurtunme { get; set; } = 0.14;

        [Category(YontemK)]
        [DisplayName("Dağılım Yöntemi")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        public KarayoluDeverYontemi Yontem { get; set; }

        [Category(YontemK)]
        [DisplayName("Yuvarlama Adımı (%)")]
        [Description("Dever bu adıma yukarı yuvarlanır (e_max aşılmaz).")]
        public double YuvarlamaAdimi { get; set; } = 0.1;

        [Category(YontemK)]
        [DisplayName("Normal Bombe Sınırı (%)")]
        [Description("Hesaplanan dever bundan küçükse kurp normal bombede kalır (NB); bununla normal bombe arasındaysa ters bombe (TB) uygulanır.")]
        public double NormalBombeSiniri { get; set; } = 1.5;

        [Category(EnkesitK)]
        [DisplayName("Dönme Ekseni")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        [Description("Eksen: proje hattı eksen kotudur. Kenar: o kenarın kotu normal bombedeki yerinde kalır, eksen yükselir/alçalır.")]
        public DonmeEkseni DonmeEkseni { get; set; }

        [Category(EnkesitK)]
        [DisplayName("Normal Bombe (%)")]
        [Description("Doğrudaki enine eğim (her iki taraf eksenden dışa doğru düşer).")]
        public double NormalBombe { get; set; } = 2.5;

        [Category(EnkesitK)]
        [DisplayName("Şerit Genişliği (m)")]
        public double SeritGenisligi { get; set; } = 3.5;

        [Category(EnkesitK)]
        [DisplayName("Bir Taraftaki Şerit Sayısı")]
        public int TaraftakiSeritSayisi { get; set; } = 1;

        [Browsable(false)]
        public int DonenSeritSayisi
        {
            // At least one lane per side is counted. Rotation about any axis other than Eksen
            // doubles it, so two lanes per side rotating elsewhere give 4.
            get { return Math.Max(1, TaraftakiSeritSayisi) * (DonmeEkseni == DonmeEkseni.Eksen ? 1 : 2); }
        }

        /// <summary>
        /// Dönen şerit sayısına göre rampa boyu düzeltme katsayısı.
        /// </summary>
        [Browsable(false)]
        public double DuzeltmeKatsayisi
        {
            // Gives (1 + 0.5(n − 1)) / n: n = 1 → 1, 2 → 0.75, 3 → about 0.67. As a result n times
            // this factor grows by 0.5 per extra lane instead of 1.
            get { return (1.0 + 0.5 * (DonenSeritSayisi - 1)) / DonenSeritSayisi; }
        }

        /// <summary>
        /// Gereken rampa boyu: göreli kenar eğimi ölçütü (B·n·e·b/Δ) ile en kısa süre
        /// ölçütünden (V/3,6·t) büyüğü.
        /// </summary>
        public double GerekenRampaBoyu(double e)
        {
            // e is divided by GoreliEgim, so both must use the same unit. With the defaults, one
            // lane about Eksen and e = 8, this gives 3.5 · 1 · 8 · 1 / 0.5 = 56. A zero or
            // negative GoreliEgim drops this criterion.
            double ekNedeniyle = GoreliEgim > 0 ? SeritGenisligi * DonenSeritSayisi * e * DuzeltmeKatsayisi / GoreliEgim : 0;
            // At 80 km/h for 2 s this is 80 / 3.6 · 2 ≈ 44.4 m, so the example above needs 56 m. A
            // negative time counts as zero.
            double birakmaMesafesi = Hiz / 3.6 * Math.Max(0, EnKisaRampaSuresi);
            return Math.Max(ekNedeniyle, birakmaMesafesi);
        }

        /// <summary>Mevcut rampa boyunun gerektireceği göreli eğim.</summary>
        public double GercekGoreliEgim(double e, double boy)
        {
            // Inverts the first criterion: a 56 m ramp at e = 8 gives back 0.5. A length of about
            // zero gives +Infinity.
            return boy > 1e-9 ? SeritGenisligi * DonenSeritSayisi * e * DuzeltmeKatsayisi / boy : double.PositiveInfinity;
        }

        [Category(RampaK)]
        [DisplayName("En Büyük Göreli Kenar Eğimi Δ (%)")]
        [Description("Dönen kenarın dönme eksenine göre boyuna eğimi.")]
        public double GoreliEgim { get; set; } = 0.5;

        [Category(RampaK)]
        [DisplayName("En Kısa Rampa Süresi (sn)")]
        [Description("Rampa boyu en az bu sürede gidilen yol (V/3,6·t).")]
        public double EnKisaRampaSuresi { get; set; } = 2.0;

        [Category(RampaK)]
        [DisplayName("Spiralsiz Kurpta Rampanın Doğrudaki Oranı")]
        [Description("AASHTO: 0,6–0,8 (genelde 2/3).")]
        public double SpiralsizDogrudaOrani { get; set; } = 0.67;

        public KarayoluDeverAyarlari Kopyala()
        {
            // A shallow copy. All fields are numbers or enums, and the computed properties then
            // follow the copy's own values.
            return (KarayoluDeverAyarlari) MemberwiseClone();
        }

        public void KriterdenAl(TasarimKriteriSatiri k)
        {
            if (k == null)
                return;
            if (k.EnBuyukDever > 0)
                EnBuyukDever = k.EnBuyukDever;
            if (k.YanSurtunmeKatsayisi > 0)
                YanSurtunme = k.YanSurtunmeKatsayisi;
            // Unlike the other settings, GoreliEgim is replaced whenever k is not null. The
            // fallback reads Hiz at call time, so Hiz should be set before KriterdenAl is called.
            if (k.EnBuyukGoreliEgim > 0)
                GoreliEgim = k.EnBuyukGoreliEgim;
            else
                GoreliEgim = TasarimKriterleri.GoreliEgim(Hiz);
        }
    }

    /// <summary>Bir kurbun karayolu dever hesabı sonucu.</summary>
    public class KarayoluKurpSonucu
    {
        public int Parca;
        public double BaslangicKm;
        public double BitisKm;
        public double Yaricap;
        public DonusYonu Yon;
        public double HesapDeveri;
        public double Dever;
        public string Durum;
        public double GerekenRampa;
        public string GirisTuru;
        public string CikisTuru;
        public double GirisRampasi;
        public double CikisRampasi;
        public double[] GirisNoktalari;
        public double[] CikisNoktalari;
        public readonly List<string> Uyarilar = new List<string>();
    }
}
