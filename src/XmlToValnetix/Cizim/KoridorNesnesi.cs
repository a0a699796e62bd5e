/*
 * Builds, caches and draws a road corridor from a GuzergahNesnesi, using its TipKesit, Dusey and
 * Dever data and an optional surface found through the static Yuzeyler delegate. Guncelle compares
 * a text signature of all those inputs (Imza) with the stored one. When they differ, it rebuilds
 * the sections, attribute lines, plan bounds, a version counter and a hash of the results. Every
 * public accessor calls Guncelle first. Derived data (volume table, material tables, exported
 * parts, slope strips) is then recomputed lazily, keyed either by the version counter or by its
 * own signature string. Ciz paints the result with GDI+ and IsabetEttiMi hit-tests it with the
 * same layer switches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace XmlToValnetix.Cizim
{
    public class KoridorNesnesi : CizimNesnesi, IStilliNesne
    {
        /// <summary>
        /// Shared by every instance and invoked on each AraziYuzeyiAl call; when it is null no
        /// surface is ever found, so sections are built without one.
        /// </summary>
        public static Func<IEnumerable<YuzeyNesnesi>> Yuzeyler;

        /// <summary>
        /// Not marked NonSerialized, unlike the caches below; a null value is replaced by a default
        /// pattern on first read through DolguSevKalibi or YarmaSevKalibi.
        /// </summary>
        private SevKalibi _dolguKalibi;
        private SevKalibi _yarmaKalibi;
        /// <summary>
        /// Km of the section that Ciz draws as a thick OrangeRed line; it is matched against
        /// section km values within 1e-06.
        /// </summary>
        [NonSerialized]
        private double? _vurguluKm;
        /// <summary>
        /// Null means no build has happened yet. Guncelle treats null as "must build" even when
        /// OtomatikYenile is off or the signature matches.
        /// </summary>
        [NonSerialized]
        private List<KoridorKesiti> _kesitler;
        [NonSerialized]
        private List<KoridorCizgisi> _cizgiler;
        /// <summary>
        /// Cleared on every rebuild and filled on the first HacimTablosu call after it.
        /// </summary>
        [NonSerialized]
        private List<KoridorHacimSatiri> _hacim;
        [NonSerialized]
        private List<CizimNesnesi> _parcalar;
        /// <summary>
        /// Input signature of the last build; GuncelMi compares it with a freshly computed Imza().
        /// </summary>
        [NonSerialized]
        private string _imza;
        [NonSerialized]
        private string _parcaImza;
        /// <summary>
        /// Incremented once per rebuild. The material and slope caches store the value they were
        /// built for in _malzemeSurum and _sevSurum and rebuild on mismatch.
        /// </summary>
        [NonSerialized]
        private int _surum;
        [NonSerialized]
        private long _sonucImzasi;
        /// <summary>
        /// Plan bounds of all valid section end points. Guncelle seeds min with MaxValue and max
        /// with MinValue, so with no usable section _minX stays above _maxX, which Ciz and
        /// UcNoktalariAl read as "nothing to show".
        /// </summary>
        private double _minX;
        private double _minY;
        private double _maxX;
        private double _maxY;
        [NonSerialized]
        private Dictionary<string, List<MalzemeHacimSatiri>> _malzemeTablolari;
        [NonSerialized]
        private List<List<SevKesiti>> _sevler;

        [Browsable(false)]
        public KoridorStili Stil { get; set; }

        [Browsable(false)]
        public KodSetiStili KodSeti { get; set; }

        [Category("Görünüm")]
        [DisplayName("Koridor Stili")]
        [TypeConverter(typeof(KoridorStiliAdiConverter))]
        [Description("Atanmışsa aşağıdaki görünüm ayarlarının yerine stilinkiler geçerlidir.")]
        public string StilAdi
        {
            get { return Stil?.Ad ?? ""; }
            // The lookup list comes from the current style when one is set, otherwise from
            // CizimStili.EtkinListe.
            set { Stil = StilListesi.Bul<KoridorStili>(Stil?.Liste ?? CizimStili.EtkinListe, value); }
        }

        [Category("Görünüm")]
        [DisplayName("Kod Seti Stili")]
        [TypeConverter(typeof(KodSetiStiliAdiConverter))]
        [Description("Parça kodlarının planda, kesit gezgininde ve enkesit paftalarında rengi ve kalınlığı.")]
        public string KodSetiAdi
        {
            get { return KodSeti?.Ad ?? ""; }
            set { KodSeti = StilListesi.Bul<KodSetiStili>(KodSeti?.Liste ?? CizimStili.EtkinListe, value); }
        }

        /// <summary>
        /// Both results are cast directly, so bagla must return an object of the matching style
        /// type or null; any other type throws InvalidCastException.
        /// </summary>
        public void StilleriBagla(Func<CizimStili, CizimStili> bagla)
        {
            Stil = (KoridorStili)bagla(Stil);
            KodSeti = (KodSetiStili)bagla(KodSeti);
        }

        /// <summary>
        /// Each effective switch takes the value from Stil when a style is assigned, and falls back
        /// to the object's own property only when Stil is null.
        /// </summary>
        private bool KesitCizgileriE => Stil?.KesitCizgileri ?? KesitCizgileri;

        private bool OznitelikCizgileriE => Stil?.OznitelikCizgileri ?? OznitelikCizgileri;

        private bool KodaGoreRenkE => Stil?.KodaGoreRenk ?? KodaGoreRenk;

        private bool SevCizgileriE => Stil?.SevCizgileri ?? SevCizgileri;

        /// <summary>
        /// ParcaRengi runs inside the scope returned by KodSetiStili.Kur(KodSeti), so the colour
        /// reflects this corridor's code set; the scope is disposed as soon as the colour is
        /// returned.
        /// </summary>
        public Color KodRengi(string kod)
        {
            using (KodSetiStili.Kur(KodSeti))
            {
                return KesitNoktasi.ParcaRengi(kod);
            }
        }

        /// <summary>
        /// Part of the Parcalar cache key, so renaming a style, bumping its Surum or flipping its
        /// switches forces the exported parts to be rebuilt.
        /// </summary>
        private string StilImzasi()
        {
            return (Stil == null
                    ? "-"
                    : Stil.Ad + Stil.Surum + KesitCizgileriE + OznitelikCizgileriE + KodaGoreRenkE + SevCizgileriE)
                + "|" + (KodSeti == null ? "-" : KodSeti.Ad + KodSeti.Surum);
        }

        [Browsable(false)]
        public GuzergahNesnesi Guzergah { get; }

        [Category("Koridor")]
        [DisplayName("Ad")]
        public string Ad { get; set; } = "";

        [Category("Koridor")]
        [DisplayName("Otomatik Yenile")]
        [Description("Açıksa güzergah, düşey, dever, tip kesit ya da arazi değişince koridor kendiliğinden yeniden oluşturulur. Kapalıysa \"Koridoru Yeniden Oluştur\" ile yenilenir.")]
        public bool OtomatikYenile { get; set; } = true;

        [Category("Aralık")]
        [DisplayName("Km Otomatik")]
        [Description("Açıksa koridor güzergahın tamamı boyuncadır; güzergah uzayıp kısalınca koridor da değişir.")]
        public bool KmOtomatik { get; set; } = true;

        [Category("Görünüm")]
        [DisplayName("Kesit Çizgileri")]
        [Description("Her kesit kilometresinde kesitin plandaki çizgisi.")]
        public bool KesitCizgileri { get; set; } = true;

        [Category("Görünüm")]
        [DisplayName("Öznitelik Çizgileri")]
        [Description("Aynı kodlu noktaları birleştiren çizgiler (kaplama kenarı, banket, şev topuğu...), koda göre renkli.")]
        public bool OznitelikCizgileri { get; set; } = true;

        [Category("Görünüm")]
        [DisplayName("Koda Göre Renk")]
        [Description("Açıksa öznitelik çizgileri nokta koduna göre, kapalıysa koridorun rengiyle çizilir.")]
        public bool KodaGoreRenk { get; set; } = true;

        [Category("Görünüm")]
        [DisplayName("Şev Çizgileri")]
        [Description("Şevlerin üstünden aşağı uzun/kısa çizgiler (Civil 3D slope pattern). Dolgu ve yarma şevinin kalıbı Koridor Özellikleri'nden seçilir.")]
        public bool SevCizgileri { get; set; } = true;

        [Category("Koridor")]
        [DisplayName("Açıklama")]
        public string Aciklama { get; set; } = "";

        [NonSerialized]
        private int _malzemeSurum = -1;
        [NonSerialized]
        private int _sevSurum = -1;

        /// <summary>
        /// Guzergah is required: many properties below dereference it and its TipKesit without a
        /// null check.
        /// </summary>
        public KoridorNesnesi(GuzergahNesnesi guzergah)
        {
            Guzergah = guzergah;
        }

        [DisplayName("Tip")]
        [ReadOnly(true)]
        public override string Tip => "Koridor";

        [Category("Koridor")]
        [DisplayName("Güzergah")]
        public string GuzergahAdi => Guzergah.Ad;

        [Category("Koridor")]
        [DisplayName("Arazi Yüzeyi")]
        [Description("Şevlerin bağlanacağı ve kazı/dolgunun hesaplanacağı arazi yüzeyi. Boşsa arazi kullanılmaz: şevler yaklaşık çizilir, hacim hesaplanmaz.")]
        [TypeConverter(typeof(KoridorYuzeyAdiConverter))]
        public string AraziYuzeyi
        {
            // Stored on the alignment's TipKesit, not on this object; a null assignment is stored
            // as an empty string, meaning no surface.
            get { return Guzergah.TipKesit.AraziYuzeyi; }
            set { Guzergah.TipKesit.AraziYuzeyi = value ?? ""; }
        }

        [Category("Koridor")]
        [DisplayName("Güncel")]
        [Description("Koridor, girdilerinin (güzergah, tip kesit, arazi...) son haline göre mi oluşturuldu?")]
        public bool GuncelMi => _imza != null && _imza == Imza();

        [Category("Kesit Sıklığı")]
        [DisplayName("Doğrularda Aralık (m)")]
        public double KesitAraligi
        {
            get { return Guzergah.TipKesit.KesitAraligi; }
            // Values below 0.1 m are raised, e.g. setting 0 stores 0.1; KurpKesitAraligi below
            // clamps the same way.
            set { Guzergah.TipKesit.KesitAraligi = Math.Max(0.1, value); }
        }

        [Category("Kesit Sıklığı")]
        [DisplayName("Kurplarda Aralık (m)")]
        public double KurpKesitAraligi
        {
            get { return Guzergah.TipKesit.KurpKesitAraligi; }
            set { Guzergah.TipKesit.KurpKesitAraligi = Math.Max(0.1, value); }
        }

        [Category("Kesit Sıklığı")]
        [DisplayName("Geometri Noktalarında")]
        [Description("Yatay/düşey geometri noktalarında, tip kesit aralık sınırlarında ve dever istasyonlarında da kesit alınır.")]
        public bool GeometriNoktalarindaKesit
        {
            get { return Guzergah.TipKesit.GeometriNoktalarindaKesit; }
            set { Guzergah.TipKesit.GeometriNoktalarindaKesit = value; }
        }

        [Category("Kesit Sıklığı")]
        [DisplayName("Dever Uygula")]
        public bool DeverUygula
        {
            get { return Guzergah.TipKesit.DeverUygula; }
            set { Guzergah.TipKesit.DeverUygula = value; }
        }

        [Category("Kesit Sıklığı")]
        [DisplayName("Şev Arama Mesafesi (m)")]
        public double SevAramaMesafesi
        {
            get { return Guzergah.TipKesit.SevAramaMesafesi; }
            // Clamped to at least 1 m, so 0.3 is stored as 1.
            set { Guzergah.TipKesit.SevAramaMesafesi = Math.Max(1d, value); }
        }

        [Category("Aralık")]
        [DisplayName("Başlangıç Km")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double BaslangicKm { get; set; }

        [Category("Aralık")]
        [DisplayName("Bitiş Km")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double BitisKm { get; set; }

        /// <summary>
        /// Keys of KoridorCizgisi.Anahtar to hide, compared case-insensitively by CizgiGorunur.
        /// </summary>
        [Browsable(false)]
        public List<string> GizliCizgiler { get; set; }

        public bool CizgiGorunur(KoridorCizgisi c)
        {
            // A null or empty list hides nothing.
            return GizliCizgiler == null
                || GizliCizgiler.Count == 0
                || !GizliCizgiler.Contains(c.Anahtar, StringComparer.OrdinalIgnoreCase);
        }

        public List<KoridorCizgisi> GorunenCizgiler()
        {
            return Cizgiler().Where(CizgiGorunur).ToList();
        }

        [Browsable(false)]
        public SevKalibi DolguSevKalibi
        {
            get { return _dolguKalibi ?? (_dolguKalibi = SevKalibi.VarsayilanDolgu()); }
            set { _dolguKalibi = value; }
        }

        [Browsable(false)]
        public SevKalibi YarmaSevKalibi
        {
            get { return _yarmaKalibi ?? (_yarmaKalibi = SevKalibi.VarsayilanYarma()); }
            set { _yarmaKalibi = value; }
        }

        [Category("Bilgi")]
        [DisplayName("Kesit Sayısı")]
        public int KesitSayisi => Kesitler().Count(k => k.Gecerli);

        [Category("Bilgi")]
        [DisplayName("Oluşmayan Kesit")]
        public int HataliKesitSayisi => Kesitler().Count(k => !k.Gecerli);

        [Category("Bilgi")]
        [DisplayName("Yaklaşık Noktalı Kesit")]
        [Description("Araziye bağlı ya da parçaya uzatılan noktalarından biri araziye/hedefe ulaşamayan (arazi yok, şev arama mesafesi yetmedi ya da uzatma hedefi bulunamadı) kesitler.")]
        public int YaklasikKesitSayisi => Kesitler().Count(k => k.Gecerli && k.Yaklasik);

        [Category("Bilgi")]
        [DisplayName("Toplam Kazı (m³)")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double ToplamKazi => HacimTablosu().Select(s => s.ToplamKazi).DefaultIfEmpty(0d).Last();

        [Category("Bilgi")]
        [DisplayName("Toplam Dolgu (m³)")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double ToplamDolgu => HacimTablosu().Select(s => s.ToplamDolgu).DefaultIfEmpty(0d).Last();

        [Browsable(false)]
        public double? VurguluKm
        {
            get { return _vurguluKm; }
            set { _vurguluKm = value; }
        }

        [Browsable(false)]
        public int Surum => _surum;

        [Browsable(false)]
        public long SonucImzasi
        {
            // Reading this property can trigger a full rebuild through Guncelle.
            get
            {
                Guncelle();
                return _sonucImzasi;
            }
        }

        /// <summary>
        /// Makes a shallow clone and clears the caches, so the copy rebuilds from its own inputs on
        /// first use. Guzergah, Stil and KodSeti stay shared references. The hidden-line list and
        /// both slope patterns are copied, the copy is not selected, and it has no highlighted km.
        /// The rebuild also bumps the copy's _surum, so a copied material cache is not reused.
        /// </summary>
        public KoridorNesnesi Kopyala()
        {
            KoridorNesnesi kopya = (KoridorNesnesi)MemberwiseClone();
            kopya._kesitler = null;
            kopya._cizgiler = null;
            kopya._hacim = null;
            kopya._parcalar = null;
            kopya._imza = null;
            kopya._sevler = null;
            kopya.GizliCizgiler = GizliCizgiler?.ToList();
            // Reads through the properties, so a null pattern is first replaced by its default and
            // then copied.
            kopya._dolguKalibi = DolguSevKalibi.Kopyala();
            kopya._yarmaKalibi = YarmaSevKalibi.Kopyala();
            kopya.Secili = false;
            kopya.VurguluKm = null;
            return kopya;
        }

        public YuzeyNesnesi AraziYuzeyiAl()
        {
            // The name is trimmed, and an empty name returns null without invoking Yuzeyler.
            // Otherwise the first surface whose YuzeyBoykesiti.YuzeyAdiAl matches
            // case-insensitively is returned.
            string ad = (AraziYuzeyi ?? "").Trim();
            if (ad.Length == 0)
                return null;
            return (Yuzeyler?.Invoke() ?? Enumerable.Empty<YuzeyNesnesi>())
                .FirstOrDefault(y => string.Equals(YuzeyBoykesiti.YuzeyAdiAl(y), ad, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Example: an alignment spanning 0–1000 with KmOtomatik off, BaslangicKm 200 and BitisKm
        /// 1500 gives 200–1000. With BitisKm not above BaslangicKm (both 0 by default), the full
        /// alignment range is used.
        /// </summary>
        public void Aralik(out double bas, out double bit)
        {
            if (KmOtomatik || BitisKm <= BaslangicKm)
            {
                bas = Guzergah.BaslangicKm;
                bit = Guzergah.BitisKm;
                return;
            }
            bas = Math.Max(Guzergah.BaslangicKm, BaslangicKm);
            bit = Math.Min(Guzergah.BitisKm, BitisKm);
        }

        private string Imza()
        {
            // Doubles use the round-trip "R" format under the invariant culture, so any change in
            // value changes the string and the user's locale has no effect.
            CultureInfo ic = CultureInfo.InvariantCulture;
            StringBuilder sb = new StringBuilder();
            sb.Append(Guzergah.GeometriImzasi()).Append('|').Append(KmOtomatik)
              .Append(BaslangicKm.ToString("R", ic)).Append(',').Append(BitisKm.ToString("R", ic));
            foreach (DuseyNokta n in Guzergah.Dusey)
            {
                sb.Append("|d").Append(n.Km.ToString("R", ic)).Append(',')
                  .Append(n.Kot.ToString("R", ic)).Append(',')
                  .Append((int)n.Tip).Append(',')
                  .Append(n.Uzunluk.ToString("R", ic));
            }
            sb.Append("|e").Append(Guzergah.Dever.Imza());
            sb.Append("|t").Append(Guzergah.TipKesit.Imza().ToString("R", ic));
            YuzeyNesnesi yuzey = AraziYuzeyiAl();
            // The surface enters by identity hash plus its Surum, so both replacing the surface
            // object and editing it make the signature differ.
            sb.Append("|y").Append(yuzey == null ? "-" : RuntimeHelpers.GetHashCode(yuzey) + "," + yuzey.Surum);
            return sb.ToString();
        }

        /// <summary>
        /// Skips work in two stages. Once built with OtomatikYenile off, nothing is checked at all;
        /// otherwise the rebuild runs only when the signature changed. Passing zorla skips both
        /// checks.
        /// </summary>
        public void Guncelle(bool zorla = false)
        {
            if (_kesitler != null && !OtomatikYenile && !zorla)
                return;
            string imza = Imza();
            if (_kesitler != null && !zorla && imza == _imza)
                return;
            _imza = imza;
            Aralik(out double bas, out double bit);
            // An alignment with no parts yields an empty section list without calling
            // KoridorHesap.
            _kesitler = Guzergah.Parcalar.Count == 0
                ? new List<KoridorKesiti>()
                : KoridorHesap.Olustur(Guzergah, AraziYuzeyiAl(), bas, bit);
            _cizgiler = KoridorHesap.OznitelikCizgileri(_kesitler);
            // _hacim and _parcalar are cleared here, while the material and slope caches notice
            // the rebuild through the _surum increment on the next line.
            _hacim = null;
            _parcalar = null;
            _surum++;
            _sonucImzasi = SonucImzasiHesapla(_kesitler);
            // Reset before widening; if no section yields end points, the inverted bounds mark the
            // corridor as empty.
            _minX = _minY = double.MaxValue;
            _maxX = _maxY = double.MinValue;
            foreach (double[] p in KapsamNoktalari())
            {
                _minX = Math.Min(_minX, p[0]);
                _maxX = Math.Max(_maxX, p[0]);
                _minY = Math.Min(_minY, p[1]);
                _maxY = Math.Max(_maxY, p[1]);
            }
        }

        /// <summary>
        /// Rolling 17/31 hash over km, placement and every part point of each section; invalid
        /// sections contribute only their km. Doubles enter through their raw bits, so -0.0 and 0.0
        /// hash differently. The long arithmetic relies on wrapping on overflow.
        /// </summary>
        private static long SonucImzasiHesapla(List<KoridorKesiti> kesitler)
        {
            long imza = 17L;
            void Kat(double deger)
            {
                imza = imza * 31L + BitConverter.DoubleToInt64Bits(deger);
            }
            foreach (KoridorKesiti k in kesitler)
            {
                Kat(k.Km);
                if (!k.Gecerli)
                    continue;
                Kat(k.X);
                Kat(k.Y);
                Kat(k.Aci);
                Kat(k.ProjeKotu);
                foreach (KesitParcasi parca in k.Parcalar())
                {
                    // string.GetHashCode is not guaranteed stable across processes, so this hash
                    // is only comparable within one run.
                    imza = imza * 31L + (parca.Kod ?? "").GetHashCode();
                    foreach (PointD n in parca.Noktalar)
                    {
                        Kat(n.X);
                        Kat(n.Y);
                    }
                }
            }
            return imza;
        }

        public List<KoridorKesiti> Kesitler()
        {
            Guncelle();
            return _kesitler;
        }

        public List<KoridorCizgisi> Cizgiler()
        {
            Guncelle();
            return _cizgiler;
        }

        public List<KoridorHacimSatiri> HacimTablosu()
        {
            Guncelle();
            // Computed on the first call after each rebuild, because Guncelle clears _hacim.
            return _hacim ?? (_hacim = KoridorHesap.HacimTablosu(_kesitler));
        }

        public Dictionary<string, List<MalzemeHacimSatiri>> MalzemeTablolari()
        {
            Guncelle();
            if (_malzemeTablolari == null || _malzemeSurum != _surum)
            {
                // Rebuilt when never built or when _surum moved since the last build.
                _malzemeTablolari = KoridorHesap.MalzemeTablolari(_kesitler);
                _malzemeSurum = _surum;
            }
            return _malzemeTablolari;
        }

        public List<string> ParcaKodlari()
        {
            // Codes from valid sections only. Empty codes are dropped, duplicates are merged
            // ignoring case (the first spelling wins), and the result is sorted by the current
            // culture ignoring case.
            return Kesitler()
                .Where(k => k.Gecerli)
                .SelectMany(k => k.Parcalar())
                .Select(p => p.Kod)
                .Where(k => k.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(k => k, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        private IEnumerable<double[]> KapsamNoktalari()
        {
            // Yields both world end points of each valid section whose Uclar succeeds; Z is
            // ignored.
            foreach (KoridorKesiti k in _kesitler)
            {
                if (k.Gecerli && k.Uclar(out PointD sol, out PointD sag))
                {
                    k.Dunya(sol, out double x1, out double y1, out _);
                    k.Dunya(sag, out double x2, out double y2, out _);
                    yield return new[] { x1, y1 };
                    yield return new[] { x2, y2 };
                }
            }
        }

        public Color CizgiRengi(string kod)
        {
            // With colour-by-code off, every line uses the object's drawing colour over a
            // DarkOrange default; otherwise the code colour is adjusted to the background by
            // ZemineUydur.
            if (!KodaGoreRenkE)
                return CizimRengi(Color.DarkOrange);
            return CizimBaglami.ZemineUydur(KodRengi(kod));
        }

        /// <summary>
        /// Returns the exportable drawing objects: polylines for visible attribute lines, an
        /// envelope polyline per valid section, and one line per slope tick. The cache key combines
        /// the build version, the style signature, the raw switches, colour, layer, both pattern
        /// signatures and the hidden keys. While the key is unchanged, the same list instance is
        /// returned to every caller.
        /// </summary>
        public List<CizimNesnesi> Parcalar()
        {
            Guncelle();
            string imza = _surum + "|" + StilImzasi() + "|" + KesitCizgileri + KodaGoreRenk + OzelRenk
                + "|" + Tabaka?.Ad + "|" + SevCizgileri + DolguSevKalibi.Imza() + YarmaSevKalibi.Imza()
                + "|" + OznitelikCizgileri + "|" + string.Join(",", GizliCizgiler ?? new List<string>());
            if (_parcalar != null && imza == _parcaImza)
                return _parcalar;
            _parcaImza = imza;

            List<CizimNesnesi> sonuc = new List<CizimNesnesi>();
            IEnumerable<KoridorCizgisi> cizgiler = OznitelikCizgileriE
                ? _cizgiler.Where(CizgiGorunur)
                : Enumerable.Empty<KoridorCizgisi>();
            foreach (KoridorCizgisi c in cizgiler)
            {
                CokluDogruNesnesi pl = new CokluDogruNesnesi
                {
                    Tabaka = this.Tabaka,
                    OzelRenk = KodaGoreRenkE ? KodRengi(c.Kod) : OzelRenk
                };
                foreach (double[] n in c.Noktalar)
                    pl.Koseler.Add(new CokluDogruKosesi { X = n[0], Y = n[1], Z = n[2] });
                sonuc.Add(pl);
            }

            if (KesitCizgileriE)
            {
                foreach (KoridorKesiti k in _kesitler.Where(k => k.Gecerli))
                {
                    // Sections whose envelope has fewer than two points are skipped; the envelope
                    // points are local and are converted to world X, Y, Z with k.Dunya.
                    List<PointD> zarf = KoridorHesap.Zarf(k.Parcalar().Select(p => p.Noktalar), true);
                    if (zarf.Count < 2)
                        continue;
                    CokluDogruNesnesi pl = new CokluDogruNesnesi { Tabaka = this.Tabaka, OzelRenk = OzelRenk };
                    foreach (PointD n in zarf)
                    {
                        k.Dunya(n, out double x, out double y, out double z);
                        pl.Koseler.Add(new CokluDogruKosesi { X = x, Y = y, Z = z });
                    }
                    sonuc.Add(pl);
                }
            }

            if (SevCizgileriE)
            {
                // Scale 0 keeps each pattern's own spacing (Adim never doubles it), and a null
                // filter emits every tick with full 3D end points.
                SevCizgileriniUret(0d, null, (x1, y1, z1, x2, y2, z2, kalip) =>
                    sonuc.Add(new CizgiNesnesi
                    {
                        BaslangicX = x1,
                        BaslangicY = y1,
                        BaslangicZ = z1,
                        BitisX = x2,
                        BitisY = y2,
                        BitisZ = z2,
                        Tabaka = this.Tabaka,
                        OzelRenk = kalip.Renk
                    }));
            }
            return _parcalar = sonuc;
        }

        /// <summary>
        /// Groups consecutive sections into strips, first for side -1 and then side 1. A strip
        /// breaks at any invalid section or any section without a slope point on that side, and
        /// strips of fewer than two sections are dropped. Example: A, B, gap, C gives [A, B]; [C]
        /// is removed.
        /// </summary>
        private List<List<SevKesiti>> SevSeritleri()
        {
            Guncelle();
            if (_sevler != null && _sevSurum == _surum)
                return _sevler;
            List<List<SevKesiti>> seritler = new List<List<SevKesiti>>();
            foreach (int taraf in new[] { -1, 1 })
            {
                List<SevKesiti> serit = null;
                foreach (KoridorKesiti k in _kesitler)
                {
                    SevKesiti sev = k.Gecerli ? SevAl(k, taraf) : null;
                    if (sev == null)
                    {
                        serit = null;
                        continue;
                    }
                    if (serit == null)
                    {
                        serit = new List<SevKesiti>();
                        seritler.Add(serit);
                    }
                    serit.Add(sev);
                }
            }
            seritler.RemoveAll(s => s.Count < 2);
            _sevSurum = _surum;
            return _sevler = seritler;
        }

        /// <summary>
        /// Picks the point farthest from the axis on the given side whose geometry type is
        /// EgimleAraziye or SevUygula. Math.Sign excludes points at offset 0 from both sides, and
        /// points that Kullanilir rejects or that are Bos are ignored.
        /// </summary>
        private static SevKesiti SevAl(KoridorKesiti k, int taraf)
        {
            NoktaKonumu enDis = null;
            foreach (NoktaKonumu nk in k.Konumlar)
            {
                if (!k.Kullanilir(nk) || nk.Bos || Math.Sign(nk.Konum.X) != taraf)
                    continue;
                NoktaGeometriTipi tip = (nk.Geometri ?? nk.Nokta).Tip;
                if (tip != NoktaGeometriTipi.EgimleAraziye && tip != NoktaGeometriTipi.SevUygula)
                    continue;
                if (enDis == null || Math.Abs(nk.Konum.X) > Math.Abs(enDis.Konum.X))
                    enDis = nk;
            }
            if (enDis == null)
                return null;
            PointD ust = enDis.Onceki;
            PointD uc = enDis.Konum;
            // An inner and outer point less than 1 mm apart horizontally gives no slope for this
            // section, which also breaks the strip.
            if (Math.Abs(uc.X - ust.X) < 0.001)
                return null;
            // Yarma is set when the outer end lies higher than its preceding point; that choice
            // picks the pattern and the direction of the ticks.
            SevKesiti sev = new SevKesiti { Yarma = uc.Y > ust.Y };
            k.Dunya(ust, out sev.Hx, out sev.Hy, out sev.Hz);
            k.Dunya(uc, out sev.Cx, out sev.Cy, out sev.Cz);
            return sev;
        }

        /// <summary>
        /// Walks each strip along the line through the inner points (H), placing ticks at pattern
        /// spacing. artan carries the leftover distance into the next segment so spacing stays even
        /// across sections, and sayac counts ticks so kalip.Oran sees one continuous sequence per
        /// strip.
        /// </summary>
        private void SevCizgileriniUret(double olcek, Func<double, double, double, double, bool> gorunurMu,
            Action<double, double, double, double, double, double, SevKalibi> ciz)
        {
            // Spacing is at least 0.05 and is doubled until spacing × olcek reaches 4. Example:
            // Aralik 0.5 with olcek 2 goes 0.5 → 1 → 2, since 2 × 2 = 4 stops the loop.
            double Adim(SevKalibi kalip)
            {
                double adim = Math.Max(0.05, kalip.Aralik);
                while (olcek > 0d && adim * olcek < 4d)
                    adim *= 2d;
                return adim;
            }

            foreach (List<SevKesiti> serit in SevSeritleri())
            {
                long sayac = 0L;
                double artan = 0d;
                for (int i = 0; i + 1 < serit.Count; i++)
                {
                    SevKesiti s1 = serit[i];
                    SevKesiti s2 = serit[i + 1];
                    // Segment length is measured in plan on the inner line only; a segment shorter
                    // than 1e-06 is skipped without advancing artan or sayac.
                    double uzunluk = Math.Sqrt((s2.Hx - s1.Hx) * (s2.Hx - s1.Hx) + (s2.Hy - s1.Hy) * (s2.Hy - s1.Hy));
                    if (uzunluk < 1e-06)
                        continue;

                    // Off-screen segments advance sayac and artan exactly as if their ticks were
                    // drawn, so the pattern does not shift while panning. Example: length 10,
                    // artan 0.5, step 2 gives floor(9.5 / 2) + 1 = 5 skipped ticks, and the new
                    // artan is 0.5 + 10 − 10 = 0.5.
                    if (gorunurMu != null)
                    {
                        double x1 = Math.Min(Math.Min(s1.Hx, s1.Cx), Math.Min(s2.Hx, s2.Cx));
                        double x2 = Math.Max(Math.Max(s1.Hx, s1.Cx), Math.Max(s2.Hx, s2.Cx));
                        double y1 = Math.Min(Math.Min(s1.Hy, s1.Cy), Math.Min(s2.Hy, s2.Cy));
                        double y2 = Math.Max(Math.Max(s1.Hy, s1.Cy), Math.Max(s2.Hy, s2.Cy));
                        if (!gorunurMu(x1, y1, x2, y2))
                        {
                            double adim = Adim(s1.Yarma ? YarmaSevKalibi : DolguSevKalibi);
                            if (uzunluk >= artan)
                            {
                                long atlanan = (long)Math.Floor((uzunluk - artan) / adim) + 1L;
                                sayac += atlanan;
                                artan = artan + atlanan * adim - uzunluk;
                            }
                            else
                            {
                                artan -= uzunluk;
                            }
                            continue;
                        }
                    }

                    // Each tick interpolates both lines at t. The pattern comes from whichever
                    // section is nearer (t < 0.5 uses s1). A Yarma tick starts on the outer line
                    // and points inward, otherwise it starts on the inner line, and its length is
                    // the fraction kalip.Oran(sayac) of the full slope width.
                    double mesafe = artan;
                    while (mesafe <= uzunluk)
                    {
                        double t = mesafe / uzunluk;
                        bool yarma = t < 0.5 ? s1.Yarma : s2.Yarma;
                        SevKalibi kalip = yarma ? YarmaSevKalibi : DolguSevKalibi;
                        double hx = s1.Hx + (s2.Hx - s1.Hx) * t;
                        double hy = s1.Hy + (s2.Hy - s1.Hy) * t;
                        double hz = s1.Hz + (s2.Hz - s1.Hz) * t;
                        double cx = s1.Cx + (s2.Cx - s1.Cx) * t;
                        double cy = s1.Cy + (s2.Cy - s1.Cy) * t;
                        double cz = s1.Cz + (s2.Cz - s1.Cz) * t;
                        double bx = yarma ? cx : hx;
                        double by = yarma ? cy : hy;
                        double bz = yarma ? cz : hz;
                        double ex = yarma ? hx : cx;
                        double ey = yarma ? hy : cy;
                        double ez = yarma ? hz : cz;
                        double oran = kalip.Oran(sayac);
                        ciz(bx, by, bz, bx + (ex - bx) * oran, by + (ey - by) * oran, bz + (ez - bz) * oran, kalip);
                        sayac++;
                        mesafe += Adim(kalip);
                    }
                    // Distance past this segment's end where the next tick falls, used as the
                    // start offset of the next segment.
                    artan = mesafe - uzunluk;
                }
            }
        }

        /// <summary>
        /// A point hits if its squared distance to the inner line, the outer line or the line
        /// midway between them, within any strip segment, is at most t2.
        /// </summary>
        private bool SevIsabet(double px, double py, double t2)
        {
            foreach (List<SevKesiti> serit in SevSeritleri())
            {
                for (int i = 0; i + 1 < serit.Count; i++)
                {
                    SevKesiti a = serit[i];
                    SevKesiti b = serit[i + 1];
                    if (UzaklikKare(px, py, a.Hx, a.Hy, b.Hx, b.Hy) <= t2
                        || UzaklikKare(px, py, a.Cx, a.Cy, b.Cx, b.Cy) <= t2
                        || UzaklikKare(px, py, (a.Hx + a.Cx) / 2d, (a.Hy + a.Cy) / 2d, (b.Hx + b.Cx) / 2d, (b.Hy + b.Cy) / 2d) <= t2)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drawing order is section lines, slope ticks, attribute lines, red crosses for failed
        /// sections, then the highlighted section; later layers paint over earlier ones. The whole
        /// object is skipped when its plan bounds fall entirely outside the panel.
        /// </summary>
        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            Guncelle();
            if (_kesitler.Count == 0 || _minX > _maxX)
                return;

            PointF Ekran(double x, double y) => gorunum.DunyadanEkrana(x, y, panelGenislik, panelYukseklik);

            PointF e1 = Ekran(_minX, _minY);
            PointF e2 = Ekran(_maxX, _maxY);
            if (Math.Max(e1.X, e2.X) < 0f || Math.Min(e1.X, e2.X) > panelGenislik
                || Math.Max(e1.Y, e2.Y) < 0f || Math.Min(e1.Y, e2.Y) > panelYukseklik)
                return;

            Color seciliRenk = Color.DodgerBlue;

            if (KesitCizgileriE)
            {
                // Selected sections use a translucent DodgerBlue, a style with a section colour
                // uses that colour at alpha 160, and otherwise the drawing colour over Gray at
                // alpha 110 is used.
                Color renk;
                if (Secili)
                    renk = Color.FromArgb(140, seciliRenk);
                else if (Stil != null && !Stil.KesitRenk.IsEmpty)
                    renk = Color.FromArgb(160, CizimBaglami.ZemineUydur(Stil.KesitRenk));
                else
                    renk = Color.FromArgb(110, CizimRengi(Color.Gray));
                using (Pen kalem = new Pen(renk, 1f))
                {
                    foreach (KoridorKesiti k in _kesitler)
                    {
                        if (k.Gecerli && k.Uclar(out PointD sol, out PointD sag))
                        {
                            k.Dunya(sol, out double x1, out double y1, out _);
                            k.Dunya(sag, out double x2, out double y2, out _);
                            grafik.DrawLine(kalem, Ekran(x1, y1), Ekran(x2, y2));
                        }
                    }
                }
            }

            if (SevCizgileriE)
            {
                // The world rectangle visible on screen comes from the panel's bottom-left and
                // top-right corners; segments whose bounding box misses it are skipped instead of
                // drawn.
                gorunum.EkrandanDunyayaHassas(new PointF(0f, panelYukseklik), panelGenislik, panelYukseklik, out double minX, out double minY);
                gorunum.EkrandanDunyayaHassas(new PointF(panelGenislik, 0f), panelGenislik, panelYukseklik, out double maxX, out double maxY);
                using (Pen dolguKalemi = new Pen(Secili ? Color.FromArgb(170, seciliRenk) : CizimBaglami.ZemineUydur(DolguSevKalibi.Renk),
                    Math.Max(0.5f, DolguSevKalibi.Kalinlik)))
                using (Pen yarmaKalemi = new Pen(Secili ? Color.FromArgb(170, seciliRenk) : CizimBaglami.ZemineUydur(YarmaSevKalibi.Renk),
                    Math.Max(0.5f, YarmaSevKalibi.Kalinlik)))
                {
                    // The pen is chosen by reference equality, which works because
                    // SevCizgileriniUret passes the very YarmaSevKalibi and DolguSevKalibi
                    // instances read here.
                    SevCizgileriniUret(gorunum.Olcek,
                        (x1, y1, x2, y2) => x2 >= minX && x1 <= maxX && y2 >= minY && y1 <= maxY,
                        (x1, y1, z1, x2, y2, z2, kalip) =>
                            grafik.DrawLine(ReferenceEquals(kalip, YarmaSevKalibi) ? yarmaKalemi : dolguKalemi,
                                Ekran(x1, y1), Ekran(x2, y2)));
                }
            }

            if (OznitelikCizgileriE)
            {
                foreach (KoridorCizgisi c in _cizgiler.Where(CizgiGorunur))
                {
                    PointF[] noktalar = c.Noktalar.Select(n => Ekran(n[0], n[1])).ToArray();
                    // With a style, its line width is used, scaled to 0.8 for lines with Taraf 0,
                    // and never below 0.5; without a style, KalemKalinligi gets 1.2 for Taraf 0
                    // and 1.5 otherwise.
                    float kalinlik = Stil != null
                        ? Math.Max(0.5f, Stil.CizgiKalinlik * (c.Taraf == 0 ? 0.8f : 1f))
                        : KalemKalinligi(c.Taraf == 0 ? 1.2f : 1.5f);
                    using (Pen kalem = new Pen(Secili ? seciliRenk : CizgiRengi(c.Kod), kalinlik))
                    {
                        grafik.DrawLines(kalem, noktalar);
                    }
                }
            }

            using (Pen hataKalemi = new Pen(Color.Red, 1.5f))
            {
                // Failed sections whose X is not NaN get an 8-pixel red cross at the alignment
                // position of their km, provided KonumAl succeeds.
                foreach (KoridorKesiti k in _kesitler.Where(k => !k.Gecerli && !double.IsNaN(k.X)))
                {
                    if (Guzergah.KonumAl(k.Km, out double x, out double y, out _))
                    {
                        PointF p = Ekran(x, y);
                        grafik.DrawLine(hataKalemi, p.X - 4f, p.Y - 4f, p.X + 4f, p.Y + 4f);
                        grafik.DrawLine(hataKalemi, p.X - 4f, p.Y + 4f, p.X + 4f, p.Y - 4f);
                    }
                }
            }

            if (VurguluKm.HasValue)
            {
                // Only the first section within 1e-06 of the highlighted km is drawn, and only if
                // it is valid and has end points.
                KoridorKesiti vurgulu = _kesitler.FirstOrDefault(s => Math.Abs(s.Km - VurguluKm.Value) < 1e-06);
                if (vurgulu != null && vurgulu.Gecerli && vurgulu.Uclar(out PointD sol, out PointD sag))
                {
                    vurgulu.Dunya(sol, out double x1, out double y1, out _);
                    vurgulu.Dunya(sag, out double x2, out double y2, out _);
                    using (Pen kalem = new Pen(Color.OrangeRed, 3f))
                    {
                        grafik.DrawLine(kalem, Ekran(x1, y1), Ekran(x2, y2));
                    }
                }
            }
        }

        /// <summary>
        /// Rejects quickly using the bounds grown by the tolerance, then compares squared distances
        /// with the squared tolerance. Layers are tested in order: attribute lines, slope strips,
        /// section lines. Each layer is tested only when its effective switch is on.
        /// </summary>
        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            Guncelle();
            double px = dunyaNoktasi.X;
            double py = dunyaNoktasi.Y;
            if (_kesitler.Count == 0
                || px < _minX - toleransDunya || px > _maxX + toleransDunya
                || py < _minY - toleransDunya || py > _maxY + toleransDunya)
                return false;

            double t2 = toleransDunya * toleransDunya;

            if (OznitelikCizgileriE)
            {
                foreach (KoridorCizgisi c in _cizgiler.Where(CizgiGorunur))
                {
                    for (int i = 0; i + 1 < c.Noktalar.Count; i++)
                    {
                        if (UzaklikKare(px, py, c.Noktalar[i][0], c.Noktalar[i][1], c.Noktalar[i + 1][0], c.Noktalar[i + 1][1]) <= t2)
                            return true;
                    }
                }
            }

            if (SevCizgileriE && SevIsabet(px, py, t2))
                return true;

            // When section lines are hidden but another layer is on, only the visible layers
            // count. With all three switches off, section lines are still tested so the corridor
            // stays selectable.
            if (!KesitCizgileriE && (OznitelikCizgileriE || SevCizgileriE))
                return false;

            foreach (KoridorKesiti k in _kesitler)
            {
                if (k.Gecerli && k.Uclar(out PointD sol, out PointD sag))
                {
                    k.Dunya(sol, out double x1, out double y1, out _);
                    k.Dunya(sag, out double x2, out double y2, out _);
                    if (UzaklikKare(px, py, x1, y1, x2, y2) <= t2)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Squared distance from the point to the segment, with the projection clamped to its ends.
        /// Example: point (5, 3) and segment (0, 0)–(10, 0) give t = 0.5 and 9. A segment shorter
        /// than 1e-6 is treated as its first point.
        /// </summary>
        private static double UzaklikKare(double px, double py, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            double uzKare = dx * dx + dy * dy;
            double t = uzKare < 1e-12 ? 0d : Math.Max(0d, Math.Min(1d, ((px - x1) * dx + (py - y1) * dy) / uzKare));
            double ex = x1 + t * dx - px;
            double ey = y1 + t * dy - py;
            return ex * ex + ey * ey;
        }

        /// <summary>
        /// Yields the two plan bounds corners as floats, or nothing when the corridor is empty.
        /// </summary>
        public override IEnumerable<PointF> UcNoktalariAl()
        {
            Guncelle();
            if (_kesitler.Count == 0 || _minX > _maxX)
                yield break;
            yield return new PointF((float)_minX, (float)_minY);
            yield return new PointF((float)_maxX, (float)_maxY);
        }

        public KoridorKesiti EnYakinKesit(double x, double y)
        {
            // The point is projected to a km on the alignment, and the valid section nearest in km
            // is returned. The result is null when the projection fails or no section is valid.
            if (!Guzergah.KmOfsetAl(x, y, out double km, out _))
                return null;
            return Kesitler()
                .Where(k => k.Gecerli)
                .OrderBy(k => Math.Abs(k.Km - km))
                .FirstOrDefault();
        }

        /// <summary>
        /// World coordinates of one section's slope: H from the point before the outermost slope
        /// point, C from that outermost point. Yarma records whether the outer end is higher.
        /// </summary>
        private class SevKesiti
        {
            public double Hx;
            public double Hy;
            public double Hz;
            public double Cx;
            public double Cy;
            public double Cz;
            public bool Yarma;
        }
    }
}
