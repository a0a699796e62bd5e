/*
 * Defines the editable drawing styles for code sets, cross-sections, section views, volume tables
 * and corridors. Each is a CizimStili whose properties carry System.ComponentModel Category,
 * DisplayName and Description attributes for a property editor, plus a list of tabs and named
 * presets built through Hazir. KodSetiStili matches part and point codes against an ordered list
 * of wildcard rows. Kur installs a code set as the active one for the current thread, so drawing
 * code can ask Kalinlik for a thickness without being handed the style. KesitGorunumStili pushes
 * all its values into a KesitPaftaAyari through Uygula.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace XmlToValnetix.Cizim
{
    // ------------------------------------------------------------------
    // Kod Seti Stili
    // ------------------------------------------------------------------

    /// <summary>
    /// Kod setinde uyanlar üzerine çizilen renk satırı. <see cref="Desen"/> parça/nokta
    /// koduyla karşılaştırılır; sıralamadaki ilk uyan satır kullanılır. * herhangi bir
    /// dizi, ? tek karakter — büyük/küçük harf ayrılmaz.
    /// </summary>
    public class KodStili
    {
        /// <summary>
        /// The default "*" matches any single-line code, so a newly added, unedited row catches
        /// every code that reaches it.
        /// </summary>
        [DisplayName("Kod Deseni"), Description("Parça/nokta koduyla karşılaştırılır; * herhangi bir dizi, ? tek karakter. Büyük/küçük harf ayrılmaz.")]
        public string Desen { get; set; } = "*";

        [DisplayName("Renk")]
        public Color Renk { get; set; } = Color.Gray;

        [DisplayName("Kalınlık (mm)"), Description("Enkesit paftasında çizgi kalınlığı.")]
        public double KalinlikMm { get; set; } = 0.3;

        [DisplayName("Açıklama")]
        public string Aciklama { get; set; } = "";

        /// <summary>Kodu bu satırın deseniyle karşılaştırır.</summary>
        public bool Uyar(string kod)
        {
            // Escaping first makes every regex metacharacter literal. Regex.Escape turns * and ?
            // into \* and \?, and these are then rewritten to .* and . so that only those two act
            // as wildcards. The anchors force a whole-code match, so "*balast*" becomes
            // ^.*balast.*$. A null Desen gives ^$, which matches only an empty or blank code.
            string desen = "^" + Regex.Escape(Desen ?? "").Replace("\\*", ".*").Replace("\\?", ".") + "$";
            // The code is trimmed and null is treated as empty. Case is ignored
            // culture-invariantly, so "ALT BALAST" matches "*alt balast*". The pattern is rebuilt
            // and parsed on every call.
            return Regex.IsMatch((kod ?? "").Trim(), desen, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        public KodStili Kopyala()
        {
            // A shallow copy is enough here because every property is a string, a Color struct or
            // a number, so the clone shares nothing mutable with the original.
            return (KodStili)MemberwiseClone();
        }

        public override string ToString()
        {
            return Desen ?? "";
        }
    }

    public class KodSetiStili : CizimStili
    {
        /// <summary>
        /// The same constant names both the Category attribute on Kodlar and the tab in Sekmeler,
        /// which keeps the two in step.
        /// </summary>
        public const string KodlarK = "Kodlar";

        /// <summary>
        /// With ThreadStatic, each thread has its own active style, and it starts as null on every
        /// thread.
        /// </summary>
        [ThreadStatic]
        private static KodSetiStili _etkin;

        /// <summary>
        /// Order is significant: Bul returns the first row that matches, so narrower patterns must
        /// come before broader ones that would also match.
        /// </summary>
        [Category(KodlarK), DisplayName("Kodlar"), Description("Sırayla denenir; koda ilk uyan satır kullanılır.")]
        public List<KodStili> Kodlar { get; set; } = new List<KodStili>();

        public override string TurAdi { get { return "Kod Seti Stili"; } }

        public override IEnumerable<StilSekmesi> Sekmeler
        {
            get
            {
                yield return new StilSekmesi(KodlarK, KodlarK,
                    "Satırları düzenlemek için \"Kodlar\"daki ... düğmesine basın. Uymayan kodlar yerleşik renklerle çizilir.");
            }
        }

        public override IEnumerable<CizimStili> HazirStiller()
        {
            // The Standard preset leaves Kodlar empty. Bul then finds nothing, and Kalinlik
            // returns the caller's default for every code.
            yield return Hazir<KodSetiStili>("Standart", "Yerleşik renkler (kod listesi boş).", null);
            yield return Hazir<KodSetiStili>("Demiryolu", "Balast, alt balast, PSS, şev ve banket renkleri.", s =>
            {
                // "*alt balast*" is placed before "*balast*" because a code like "Alt Balast"
                // matches both. Since the first match wins, it gets SteelBlue at 0.35 mm instead
                // of SaddleBrown at 0.4 mm.
                s.Kodlar = new List<KodStili>
                {
                    new KodStili { Desen = "*alt balast*", Renk = Color.SteelBlue, KalinlikMm = 0.35 },
                    new KodStili { Desen = "*subbalast*",  Renk = Color.SteelBlue, KalinlikMm = 0.35 },
                    new KodStili { Desen = "*balast*",     Renk = Color.SaddleBrown, KalinlikMm = 0.4 },
                    new KodStili { Desen = "*pss*",        Renk = Color.Chocolate, KalinlikMm = 0.3 },
                    new KodStili { Desen = "*şev*",        Renk = Color.Sienna, KalinlikMm = 0.25 },
                    new KodStili { Desen = "*banket*",     Renk = Color.Olive, KalinlikMm = 0.25 }
                };
            });
            yield return Hazir<KodSetiStili>("Karayolu", "Kaplama, binder, temel, alt temel, banket, şev.", s =>
            {
                // For the same reason, "*alt temel*" precedes "*temel*", so "Alt Temel" codes get
                // SeaGreen rather than DarkOrange.
                s.Kodlar = new List<KodStili>
                {
                    new KodStili { Desen = "*aşınma*",   Renk = Color.FromArgb(30, 30, 30), KalinlikMm = 0.5 },
                    new KodStili { Desen = "*kaplama*",  Renk = Color.FromArgb(30, 30, 30), KalinlikMm = 0.5 },
                    new KodStili { Desen = "*binder*",   Renk = Color.DimGray, KalinlikMm = 0.35 },
                    new KodStili { Desen = "*alt temel*", Renk = Color.SeaGreen, KalinlikMm = 0.3 },
                    new KodStili { Desen = "*temel*",    Renk = Color.DarkOrange, KalinlikMm = 0.3 },
                    new KodStili { Desen = "*banket*",   Renk = Color.Olive, KalinlikMm = 0.25 },
                    new KodStili { Desen = "*şev*",      Renk = Color.Sienna, KalinlikMm = 0.25 }
                };
            });
            yield return Hazir<KodSetiStili>("Siyah Beyaz", "Bütün kodlar siyah, kaplama kalın.", s =>
            {
                // "*kaplama*" must come first because the trailing "*" row matches every code that
                // no earlier row took. In this preset, surfacing codes are drawn at 0.5 mm and
                // everything else at 0.25 mm.
                s.Kodlar = new List<KodStili>
                {
                    new KodStili { Desen = "*kaplama*", Renk = Color.Black, KalinlikMm = 0.5 },
                    new KodStili { Desen = "*", Renk = Color.Black, KalinlikMm = 0.25 }
                };
            });
        }

        protected override void IcerigiKopyala()
        {
            // Each row is cloned through Kopyala, so the copy's list and rows are not shared with
            // the source. If ListeKopyala returns null, an empty list is used instead.
            Kodlar = StilListesi.ListeKopyala(Kodlar, (KodStili k) => k.Kopyala()) ?? new List<KodStili>();
        }

        /// <summary>Koda uyan ilk satır; uymayan kodlar için null.</summary>
        public KodStili Bul(string kod)
        {
            // Null rows are skipped. Rows are tried in order until one matches, and the result is
            // null for an empty list or when no row matches.
            return Kodlar.FirstOrDefault(k => k != null && k.Uyar(kod));
        }

        /// <summary>
        /// Read-only view of the calling thread's active style; it is null outside any Kur scope on
        /// that thread.
        /// </summary>
        public static KodSetiStili Etkin { get { return _etkin; } }

        /// <summary>Stili etkin yapar; dispose edilince önceki haline döner.</summary>
        public static IDisposable Kur(KodSetiStili stil)
        {
            // The previous value is captured so that nested Kur scopes unwind correctly when they
            // are disposed in reverse order, as using blocks do.
            KodSetiStili onceki = _etkin;
            _etkin = stil;
            // Because _etkin is per-thread, the restore affects the thread that calls Dispose.
            return new Geri(() => _etkin = onceki);
        }

        /// <summary>Etkin stilde <paramref name="kod"/> için mm kalınlık; yoksa verilen varsayılan.</summary>
        public static double Kalinlik(string kod, double varsayilan)
        {
            // Either fallback yields varsayilan: no active style, or no matching row. For example,
            // with the Demiryolu preset active, "PSS Tabakası" hits the "*pss*" row and returns
            // 0.3, while "Asfalt" matches nothing and returns varsayilan.
            return _etkin?.Bul(kod)?.KalinlikMm ?? varsayilan;
        }

        private sealed class Geri : IDisposable
        {
            private Action _eylem;
            public Geri(Action eylem) { _eylem = eylem; }
            /// <summary>
            /// The action is cleared after the first call, so disposing again does not restore a
            /// second time.
            /// </summary>
            public void Dispose() { _eylem?.Invoke(); _eylem = null; }
        }
    }

    // ------------------------------------------------------------------
    // Kesit Stili
    // ------------------------------------------------------------------

    /// <summary>
    /// Paftadaki proje kesitinin görünüm ayarları: arazi/eksen/kazı/dolgu renkleri,
    /// kalınlıklar ve tarama yoğunluğu. Kalınlıklar kağıt milimetresi cinsindendir.
    /// Parça renkleri kod setinden gelir (<see cref="KodSetiStili"/>).
    /// </summary>
    public class KesitStili : CizimStili
    {
        /// <summary>
        /// These constants serve both as Category names on the properties and as tab keys in
        /// Sekmeler.
        /// </summary>
        public const string AraziK = "Arazi ve Eksen";
        public const string AlanK = "Kazı / Dolgu";

        [Category(AraziK), DisplayName("Arazi Rengi")]
        public Color AraziRenk { get; set; } = Color.SaddleBrown;

        [Category(AraziK), DisplayName("Arazi Kalınlığı (mm)")]
        public double AraziKalinlik { get; set; } = 0.35;

        [Category(AraziK), DisplayName("Proje Yazı Rengi"), Description("Proje hattı kot/mesafe yazılarının rengi.")]
        public Color ProjeRenk { get; set; } = Color.Red;

        [Category(AraziK), DisplayName("Eksen Rengi")]
        public Color EksenRenk { get; set; } = Color.Red;

        [Category(AraziK), DisplayName("Eksen")]
        public bool EksenGoster { get; set; } = true;

        [Category(AraziK), DisplayName("Parça Kalınlığı (mm)"), Description("Kod setinde kalınlığı verilmeyen parçalar.")]
        public double ParcaKalinlik { get; set; } = 0.3;

        [Category(AlanK), DisplayName("Kazı Rengi")]
        public Color KaziRenk { get; set; } = Color.Red;

        [Category(AlanK), DisplayName("Dolgu Rengi")]
        public Color DolguRenk { get; set; } = Color.LimeGreen;

        /// <summary>
        /// The default is 23 percent. Per the description, 100 gives the full colour and lower
        /// values blend toward white. No range is enforced here.
        /// </summary>
        [Category(AlanK), DisplayName("Tarama Yoğunluğu (%)"), Description("Kazı/dolgu renginin beyaza karışma oranı (100: tam renk).")]
        public int TaramaYogunlugu { get; set; } = 23;

        [Category(AlanK), DisplayName("Malzeme Yoğunluğu (%)"), Description("Malzeme dolgularının renk yoğunluğu.")]
        public int MalzemeYogunlugu { get; set; } = 45;

        public override string TurAdi { get { return "Kesit Stili"; } }

        public override IEnumerable<StilSekmesi> Sekmeler
        {
            get
            {
                yield return new StilSekmesi(AraziK, AraziK,
                    "Kalınlıklar kağıt milimetresidir. Parça renkleri koridorun kod seti stilinden gelir.");
                yield return new StilSekmesi(AlanK, AlanK);
            }
        }

        public override IEnumerable<CizimStili> HazirStiller()
        {
            yield return Hazir<KesitStili>("Standart", "Kahverengi arazi, kırmızı eksen; kırmızı kazı, yeşil dolgu.");
            yield return Hazir<KesitStili>("Koyu Tarama", "Kazı ve dolgu daha belirgin.", s =>
            {
                // This preset darkens the hatching by raising the cut/fill value from 23 to 45 and
                // the material value from 45 to 65.
                s.TaramaYogunlugu = 45; s.MalzemeYogunlugu = 65;
            });
            yield return Hazir<KesitStili>("Siyah Beyaz", "Arazi ve eksen siyah; gri tarama.", s =>
            {
                // The chained assignment sets ground, axis and project text colours to black in
                // one statement.
                s.AraziRenk = s.EksenRenk = s.ProjeRenk = Color.Black;
                s.KaziRenk = Color.DimGray;
                s.DolguRenk = Color.Silver;
            });
        }

        /// <summary>
        /// This is a single shared instance holding the built-in defaults. Its properties are
        /// settable, so changing them affects every reader of Varsayilan.
        /// </summary>
        public static readonly KesitStili Varsayilan = new KesitStili();
    }

    // ------------------------------------------------------------------
    // Kesit Görünüm Stili
    // ------------------------------------------------------------------

    /// <summary>
    /// Tek kesitlik örgünün (<see cref="KesitPaftaAyari"/>) görünüm ayarları: ölçek,
    /// ızgara ve içerik seçenekleri. Atandığı pafta ayarındaki değerlerin yerine geçer.
    /// </summary>
    public class KesitGorunumStili : CizimStili
    {
        public const string OlcekK = "Ölçek ve Izgara";
        public const string IcerikK = "İçerik";

        [Category(OlcekK), DisplayName("Yatay Ölçek 1/")]
        public double YatayOlcek { get; set; } = 100;

        [Category(OlcekK), DisplayName("Düşey Ölçek 1/")]
        public double DuseyOlcek { get; set; } = 100;

        [Category(OlcekK), DisplayName("Izgara")]
        public bool Izgara { get; set; } = true;

        /// <summary>
        /// Zero means automatic spacing, per the description. Uygula copies the value through
        /// unchanged.
        /// </summary>
        [Category(OlcekK), DisplayName("Izgara Aralığı (m)"), Description("0: ölçeğe göre otomatik (kağıtta yaklaşık 1 cm).")]
        public double IzgaraAraligi { get; set; } = 0;

        [Category(OlcekK), DisplayName("Kesit Payı (m)"), Description("Kesitin en dış noktalarından sonra çizilen arazi genişliği.")]
        public double KesitPayi { get; set; } = 3;

        [Category(IcerikK), DisplayName("Yazı Yüksekliği (mm)")]
        public double YaziMm { get; set; } = 2;

        [Category(IcerikK), DisplayName("Başlık Yüksekliği (mm)")]
        public double BaslikMm { get; set; } = 3;

        [Category(IcerikK), DisplayName("Kazı / Dolgu Tarama")]
        public bool KaziDolguTarama { get; set; } = true;

        [Category(IcerikK), DisplayName("Malzeme Dolguları")]
        public bool MalzemeAlanlari { get; set; } = true;

        [Category(IcerikK), DisplayName("Alan Tablosu")]
        public bool AlanYazilari { get; set; } = true;

        [Category(IcerikK), DisplayName("Renkli")]
        public bool Renkli { get; set; } = true;

        public override string TurAdi { get { return "Kesit Görünüm Stili"; } }

        public override IEnumerable<StilSekmesi> Sekmeler
        {
            get
            {
                yield return new StilSekmesi(OlcekK, OlcekK, "Atandığı paftada bu değerler pafta ayarlarındakilerin yerine geçer.");
                yield return new StilSekmesi(IcerikK, IcerikK);
            }
        }

        public override IEnumerable<CizimStili> HazirStiller()
        {
            yield return Hazir<KesitGorunumStili>("1/100", "1/100, ızgaralı, renkli.");
            // The chained assignment sets both scales to 200.
            yield return Hazir<KesitGorunumStili>("1/200", "1/200, ızgaralı, renkli.", s => s.YatayOlcek = s.DuseyOlcek = 200);
            // Only the vertical scale changes, giving horizontal 1/100 and vertical 1/50. Heights
            // are therefore drawn twice as large as horizontal distances (100 / 50 = 2).
            yield return Hazir<KesitGorunumStili>("1/100 - 1/50 Abartılı", "Yatay 1/100, düşey 1/50.", s => s.DuseyOlcek = 50);
            yield return Hazir<KesitGorunumStili>("1/100 Siyah Beyaz", "Izgarasız, taramasız, siyah beyaz.", s =>
            {
                s.Izgara = false;
                s.KaziDolguTarama = false;
                s.Renkli = false;
            });
        }

        /// <summary>Görünüm değerlerini pafta ayarlarına yazar.</summary>
        public void Uygula(KesitPaftaAyari a)
        {
            // All eleven view values are written onto a, including false flags and a zero grid
            // interval, so the style fully replaces the sheet settings rather than merging with
            // them. a must not be null.
            a.YatayOlcek = YatayOlcek;
            a.DuseyOlcek = DuseyOlcek;
            a.Izgara = Izgara;
            a.IzgaraAraligi = IzgaraAraligi;
            a.KesitPayi = KesitPayi;
            a.YaziMm = YaziMm;
            a.BaslikMm = BaslikMm;
            a.KaziDolguTarama = KaziDolguTarama;
            a.MalzemeAlanlari = MalzemeAlanlari;
            a.AlanYazilari = AlanYazilari;
            a.Renkli = Renkli;
        }
    }

    // ------------------------------------------------------------------
    // Hacim Tablosu Stili
    // ------------------------------------------------------------------

    /// <summary>
    /// Örgünün hacim/kot tablosunun (<see cref="HacimTablosuAyari"/>) görünüm ayarları:
    /// yazı yüksekliği, renkler ve satır düzeni. Atandığı tablo ayarındaki
    /// değerlerin yerine geçer.
    /// </summary>
    public class HacimTablosuStili : CizimStili
    {
        public const string YaziK = "Yazı";
        public const string DuzenK = "Düzen";

        /// <summary>
        /// Heights are in drawing units (metres), as the tab text states, unlike the millimetre
        /// values in KesitGorunumStili.
        /// </summary>
        [Category(YaziK), DisplayName("Yazı Yüksekliği (m)")]
        public double YaziYuksekligi { get; set; } = 2.5;

        [Category(YaziK), DisplayName("Başlık Oranı"), Description("Başlık yazısının yazı yüksekliğine oranı.")]
        public double BaslikOrani { get; set; } = 1.4;

        [Category(YaziK), DisplayName("Ondalık Basamak")]
        public int Ondalik { get; set; } = 2;

        /// <summary>
        /// The default is Color.Empty, which per the description means the table's own layer colour
        /// is used.
        /// </summary>
        [Category(YaziK), DisplayName("Yazı Rengi"), Description("Boşsa tablonun (tabakanın) rengi.")]
        public Color YaziRenk { get; set; } = Color.Empty;

        [Category(YaziK), DisplayName("Başlık Satırı Rengi"), Description("Sütun başlıklarının rengi; boşsa yazı rengi.")]
        public Color BaslikRenk { get; set; } = Color.Empty;

        [Category(DuzenK), DisplayName("Satır Yüksekliği Oranı"), Description("Satır yüksekliğinin yazı yüksekliğine oranı.")]
        public double SatirOrani { get; set; } = 2;

        /// <summary>
        /// The default is 40 rows per block. Per the description, 0 turns splitting off.
        /// </summary>
        [Category(DuzenK), DisplayName("En Fazla Satır"), Description("Aşarsa tablo yan yana bloklara bölünür (0: bölünmez).")]
        public int EnFazlaSatir { get; set; } = 40;

        [Category(DuzenK), DisplayName("Toplam Satırı")]
        public bool ToplamSatiri { get; set; } = true;

        [Category(DuzenK), DisplayName("Çizgi Rengi"), Description("Boşsa tablonun (tabakanın) rengi.")]
        public Color CizgiRenk { get; set; } = Color.Empty;

        public override string TurAdi { get { return "Hacim Tablosu Stili"; } }

        public override IEnumerable<StilSekmesi> Sekmeler
        {
            get
            {
                yield return new StilSekmesi(YaziK, YaziK, "Yükseklikler çizim birimidir (m). Atandığı tabloda tablonun kendi yazı ve ondalık ayarlarının yerine geçer.");
                yield return new StilSekmesi(DuzenK, DuzenK);
            }
        }

        public override IEnumerable<CizimStili> HazirStiller()
        {
            yield return Hazir<HacimTablosuStili>("Standart", "2.5 m yazı, 2 ondalık, 40 satırda bir bölünür.");
            // This preset shrinks the text to 1.5, the row ratio to 1.6 and allows 60 rows before
            // splitting.
            yield return Hazir<HacimTablosuStili>("Sıkışık", "1.5 m yazı, dar satırlar, 60 satırda bir bölünür.", s =>
            {
                s.YaziYuksekligi = 1.5; s.SatirOrani = 1.6; s.EnFazlaSatir = 60;
            });
            yield return Hazir<HacimTablosuStili>("Renkli Başlık", "Mavi başlık satırı, gri çizgiler.", s =>
            {
                s.BaslikRenk = Color.RoyalBlue; s.CizgiRenk = Color.Gray;
            });
            yield return Hazir<HacimTablosuStili>("Tam Sayı", "Ondalıksız (m³).", s => s.Ondalik = 0);
        }
    }

    // ------------------------------------------------------------------
    // Koridor Stili
    // ------------------------------------------------------------------

    /// <summary>
    /// Koridorun (<see cref="KoridorAyari"/>) ve onun üzerinde çizilen kesit/öznitelik
    /// çizgilerinin görünüm ayarları. Atandığı koridordaki değerlerin yerine geçer.
    /// Şev çizgileri de bu stilden çizilir; desenleri koridor özelliklerindendir.
    /// </summary>
    public class KoridorStili : CizimStili
    {
        public const string GorunumK = "Görünüm";

        [Category(GorunumK), DisplayName("Kesit Çizgileri")]
        public bool KesitCizgileri { get; set; } = true;

        /// <summary>
        /// The default is Color.Empty; the description says an empty colour falls back to a faded
        /// corridor colour.
        /// </summary>
        [Category(GorunumK), DisplayName("Kesit Çizgisi Rengi"), Description("Boşsa koridorun rengi (soluk).")]
        public Color KesitRenk { get; set; } = Color.Empty;

        [Category(GorunumK), DisplayName("Öznitelik Çizgileri")]
        public bool OznitelikCizgileri { get; set; } = true;

        [Category(GorunumK), DisplayName("Koda Göre Renk"), Description("Öznitelik çizgileri kod seti stilindeki renkle; kapalıysa koridorun renginde.")]
        public bool KodaGoreRenk { get; set; } = true;

        [Category(GorunumK), DisplayName("Öznitelik Çizgisi Kalınlığı (piksel)")]
        public float CizgiKalinlik { get; set; } = 1.5f;

        [Category(GorunumK), DisplayName("Şev Çizgileri")]
        public bool SevCizgileri { get; set; } = true;

        public override string TurAdi { get { return "Koridor Stili"; } }

        public override IEnumerable<StilSekmesi> Sekmeler
        {
            get
            {
                yield return new StilSekmesi(GorunumK, GorunumK,
                    "Atandığı koridorda koridorun kendi Görünüm ayarlarının yerine geçer. Şev çizgilerinin deseni koridor özelliklerindedir.");
            }
        }

        public override IEnumerable<CizimStili> HazirStiller()
        {
            yield return Hazir<KoridorStili>("Standart", "Kesit, öznitelik (koda göre renkli) ve şev çizgileri.");
            yield return Hazir<KoridorStili>("Yalnızca Öznitelik Çizgileri", "Kesit ve şev çizgileri kapalı.", s =>
            {
                // The chained assignment turns off both section and slope lines; attribute lines
                // keep their default of true.
                s.KesitCizgileri = s.SevCizgileri = false;
            });
            yield return Hazir<KoridorStili>("Sunum", "Öznitelik ve şev çizgileri, kalın; kesit çizgisi yok.", s =>
            {
                s.KesitCizgileri = false; s.CizgiKalinlik = 2.5f;
            });
            // Only KodaGoreRenk changes, so attribute lines take the corridor colour instead of
            // the code set colour.
            yield return Hazir<KoridorStili>("Tek Renk", "Bütün çizgiler koridorun renginde.", s => s.KodaGoreRenk = false);
        }
    }
}
