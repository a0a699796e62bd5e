/*
 * Builds a drawable volume table from one of three sources: surface volume calculations supplied
 * through a static delegate, a corridor's cut/fill schedule, or a corridor's table for one
 * material. IcerikUret turns the chosen source into a Tablo of strings. Guncelle derives a
 * signature from that content plus every display setting, and only when it changes does Uret lay
 * the table out as line and text parts and record a bounding box. SatirSayisi, SagKenar, Parcalar,
 * Ciz, IsabetEttiMi and UcNoktalariAl all call Guncelle first, so they see current data. When a
 * style is assigned, its settings replace the object's own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    public class HacimTablosuNesnesi : CizimNesnesi, IYerlesikParcaliNesne, IStilliNesne
    {
        [Browsable(false)]
        public HacimTablosuStili Stil { get; set; }

        [Category("Tablo")]
        [DisplayName("Tablo Stili")]
        [TypeConverter(typeof(HacimTablosuStiliAdiConverter))]
        [Description("Atanmışsa yazı yüksekliği, ondalık, en fazla satır ve toplam satırı stilden alınır.")]
        public string StilAdi
        {
            get { return Stil?.Ad ?? ""; }
            // Looks the name up in the current style's list, or in the active list when no style
            // is assigned yet.
            set { Stil = StilListesi.Bul<HacimTablosuStili>(Stil?.Liste ?? CizimStili.EtkinListe, value); }
        }

        /// <summary>
        /// Replaces the style with whatever the delegate maps it to; the cast throws if that result
        /// is a style of another type.
        /// </summary>
        public void StilleriBagla(Func<CizimStili, CizimStili> bagla)
        {
            Stil = (HacimTablosuStili)bagla(Stil);
        }

        /// <summary>
        /// These effective values take the style's setting whenever a style is assigned, otherwise
        /// the object's own property; layout and the signature read only these.
        /// </summary>
        private double YaziE
        {
            get { return Stil != null ? Stil.YaziYuksekligi : YaziYuksekligi; }
        }

        private int OndalikE
        {
            get { return Stil != null ? Stil.Ondalik : Ondalik; }
        }

        private int EnFazlaSatirE
        {
            get { return Stil != null ? Stil.EnFazlaSatir : EnFazlaSatir; }
        }

        private bool ToplamSatiriE
        {
            get { return Stil != null ? Stil.ToplamSatiri : ToplamSatiri; }
        }

        public CizimNesnesi KopyaAl()
        {
            return Kopyala();
        }

        [Browsable(false)]
        public KoridorNesnesi Koridor { get; set; }

        // Boşsa koridorun toplam kazı/dolgu kübajı tablosu; doluysa bu malzemenin kübajı.
        [Category("Tablo")]
        [DisplayName("Malzeme")]
        [Description("Boşsa koridorun kazı/dolgu kübajı; doluysa bu malzemenin (platform malzeme listesindeki adıyla) kübajı.")]
        public string MalzemeAdi { get; set; } = "";

        [DisplayName("Tip")]
        [ReadOnly(true)]
        public override string Tip
        {
            get { return "Hacim Tablosu"; }
        }

        [Category("Tablo")]
        [DisplayName("Kaynak")]
        public string Kaynak
        {
            // Read-only text that names the same source IcerikUret picks: no corridor means
            // surface volumes, and a material name is appended only when one is set.
            get
            {
                if (Koridor == null) return "Yüzey hacimleri (Hacim Paneli)";
                return "Koridor: " + Koridor.Ad + (string.IsNullOrWhiteSpace(MalzemeAdi) ? "" : " / Malzeme: " + MalzemeAdi);
            }
        }

        [Category("Tablo")]
        [DisplayName("Başlık")]
        public string Baslik { get; set; } = "";

        [Category("Tablo")]
        [DisplayName("Yazı Yüksekliği (m)")]
        [Description("Çizimdeki yazı yüksekliği; satır yüksekliği bunun iki katıdır.")]
        public double YaziYuksekligi { get; set; } = 2.5;

        [Category("Tablo")]
        [DisplayName("Ondalık Basamak")]
        public int Ondalik { get; set; } = 2;

        [Category("Tablo")]
        [DisplayName("En Fazla Satır")]
        [Description("Satır sayısı bunu aşarsa tablo yan yana bloklara bölünür (0: bölünmez).")]
        public int EnFazlaSatir { get; set; } = 40;

        [Category("Tablo")]
        [DisplayName("Toplam Satırı")]
        public bool ToplamSatiri { get; set; } = true;

        [Category("Konum")]
        [DisplayName("X")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double KonumX { get; set; }

        [Category("Konum")]
        [DisplayName("Y")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double KonumY { get; set; }

        // Tablonun sol üst noktası KonumX,KonumY'de; aşağı doğru uzar. SagKenar
        // tablonun sağ kenarıdır.
        [Browsable(false)]
        public double SagKenar
        {
            // Calls Guncelle so the value reflects the current layout; _x1 is the right edge of
            // the last block when the table is split.
            get { Guncelle(); return _x1; }
        }

        // Çizim ve isabet için üretilen tablo parçaları; Guncelle ile yenilenir.
        [NonSerialized]
        private List<CizimNesnesi> _parcalar = new List<CizimNesnesi>();

        /// <summary>
        /// Signature of the last layout; null forces the next Guncelle to rebuild the parts.
        /// </summary>
        [NonSerialized]
        private string _imza;
        /// <summary>
        /// Counts data rows only, excluding the total row and the placeholder row.
        /// </summary>
        [NonSerialized]
        private int _satirSayisi;
        /// <summary>
        /// Bounding box set by Uret: _x0/_x1 are left/right, _y1 is the top (KonumY) and _y0 is the
        /// lowest block bottom.
        /// </summary>
        private double _x0, _y0, _x1, _y1;

        [Category("Bilgi")]
        [DisplayName("Satır Sayısı")]
        public int SatirSayisi
        {
            get { Guncelle(); return _satirSayisi; }
        }

        public HacimTablosuNesnesi Kopyala()
        {
            // MemberwiseClone would share the parts list, so the copy gets a new list and a null
            // signature and builds its own parts; Stil and Koridor stay shared references.
            var k = (HacimTablosuNesnesi)MemberwiseClone();
            k._parcalar = new List<CizimNesnesi>();
            k._imza = null;
            k.Secili = false;
            return k;
        }

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Supplies the surface volume calculations; when unset the surface table is simply empty.
        /// </summary>
        public static Func<IEnumerable<HacimHesabi>> HacimHesaplari;

        /// <summary>
        /// NaN becomes an empty cell, which is how the first row's distance is left blank; decimals
        /// are clamped to 0..6, so with OndalikE = 2 the format is "#,##0.00" and 1234.5 prints as
        /// "1,234.50".
        /// </summary>
        private string S(double d)
        {
            if (double.IsNaN(d)) return "";
            return d.ToString("#,##0." + new string('0', Math.Max(0, Math.Min(6, OndalikE))), Inv);
        }

        private Tablo IcerikUret()
        {
            // No corridor selects surface volumes; a corridor with a non-blank material name
            // selects that material; otherwise the corridor's cut/fill schedule is used.
            if (Koridor == null) return YuzeyHacimTablosu();
            if (!string.IsNullOrWhiteSpace(MalzemeAdi)) return MalzemeTablosu();
            return KoridorTablosu();
        }

        // Platform malzeme kübajı.
        private Tablo MalzemeTablosu()
        {
            var ad = MalzemeAdi.Trim();
            List<MalzemeHacimSatiri> liste;
            // An unknown material leaves the list null, which becomes empty, so only the
            // placeholder row is drawn.
            Koridor.MalzemeTablolari().TryGetValue(ad, out liste);
            liste = liste ?? new List<MalzemeHacimSatiri>();
            // Upper-casing uses the Turkish culture so "i" becomes "İ"; the signature includes
            // corridor version, name, material and row count so corridor edits trigger a rebuild.
            var t = new Tablo
            {
                Baslik = string.IsNullOrWhiteSpace(Baslik)
                    ? "MALZEME KÜBAJI - " + ad.ToUpper(new CultureInfo("tr-TR")) + " - " + Koridor.Ad
                    : Baslik,
                Sutunlar = new[] { "Km", "Ara Mesafe (m)", "Alan (m²)", "Hacim (m³)", "Toplam (m³)" },
                Hizalar = new[] { 0, 1, 1, 1, 1 },
                Imza = Koridor.Surum + "|" + Koridor.Ad + "|" + ad + "|" + liste.Count
            };
            double ara = 0;
            for (int i = 0; i < liste.Count; i++)
            {
                var m = liste[i];
                // The total distance sums AraMesafe over every row, including the first, whose
                // cell is shown blank.
                ara += m.AraMesafe;
                t.Satirlar.Add(new[]
                {
                    GuzergahNesnesi.KmMetni(m.Km, 3),
                    i == 0 ? "" : S(m.AraMesafe),
                    S(m.Alan),
                    i == 0 ? "" : S(m.Hacim),
                    S(m.Toplam)
                });
            }
            // The total row repeats the last row's cumulative Toplam in both the volume and
            // cumulative columns.
            if (liste.Count > 0)
                t.Toplam = new[] { "TOPLAM", S(ara), "", S(liste[liste.Count - 1].Toplam), S(liste[liste.Count - 1].Toplam) };
            return t;
        }

        // Koridorun kübaj cetveli.
        private Tablo KoridorTablosu()
        {
            var satirlar = Koridor.HacimTablosu();
            var t = new Tablo
            {
                Baslik = string.IsNullOrWhiteSpace(Baslik) ? "KÜBAJ CETVELİ - " + Koridor.Ad : Baslik,
                Sutunlar = new[] { "Km", "Ara Mesafe (m)", "Kazı Alanı (m²)", "Dolgu Alanı (m²)", "Kazı Hacmi (m³)", "Dolgu Hacmi (m³)", "Toplam Kazı (m³)", "Toplam Dolgu (m³)", "Net (m³)" },
                Hizalar = new[] { 0, 1, 1, 1, 1, 1, 1, 1, 1 },
                Imza = Koridor.Surum + "|" + Koridor.Ad + "|" + satirlar.Count
            };
            double ara = 0;
            for (int i = 0; i < satirlar.Count; i++)
            {
                var s = satirlar[i];
                // The distance is the Km difference to the previous row, e.g. Km 100 then 120
                // gives 20; the first row gets NaN, which prints blank and is not summed.
                double d = i == 0 ? double.NaN : s.Km - satirlar[i - 1].Km;
                if (!double.IsNaN(d)) ara += d;
                t.Satirlar.Add(new[]
                {
                    GuzergahNesnesi.KmMetni(s.Km, 3), S(d), S(s.KaziAlani), S(s.DolguAlani),
                    S(s.KaziHacmi), S(s.DolguHacmi), S(s.ToplamKazi), S(s.ToplamDolgu), S(s.ToplamKazi - s.ToplamDolgu)
                });
            }
            if (satirlar.Count > 0)
            {
                // Cumulative columns already hold running sums, so the total row takes them from
                // the last row; Net is cumulative cut minus cumulative fill.
                var son = satirlar[satirlar.Count - 1];
                t.Toplam = new[] { "TOPLAM", S(ara), "", "", S(son.ToplamKazi), S(son.ToplamDolgu), S(son.ToplamKazi), S(son.ToplamDolgu), S(son.ToplamKazi - son.ToplamDolgu) };
            }
            return t;
        }

        private Tablo YuzeyHacimTablosu()
        {
            // Materialized once so the delegate and each calculation are enumerated a single time
            // for both the signature and the rows.
            var hesaplar = (HacimHesaplari?.Invoke() ?? Enumerable.Empty<HacimHesabi>()).ToList();
            var t = new Tablo
            {
                Baslik = string.IsNullOrWhiteSpace(Baslik) ? "HACİM TABLOSU" : Baslik,
                Sutunlar = new[] { "Ad", "Taban Yüzey", "Karşılaştırma Yüzeyi", "Kazı F.", "Dolgu F.", "2B Alan (m²)", "Kazı (m³)", "Dolgu (m³)", "Net (m³)" },
                Hizalar = new[] { -1, -1, -1, 1, 1, 1, 1, 1, 1 },
                Imza = string.Join("§", hesaplar.Select(h => h.SonucImzasi()))
            };
            double a2 = 0, kazi = 0, dolgu = 0;
            foreach (var h in hesaplar)
            {
                var s = h.Sonuc();
                // A failed calculation shows its error text in the area column and adds nothing to
                // the totals.
                if (s.Hata != null)
                {
                    t.Satirlar.Add(new[] { h.Ad, h.TabanYuzey, h.KarsilastirmaYuzeyi, S(h.KaziFaktoru), S(h.DolguFaktoru), s.Hata, "", "", "" });
                    continue;
                }
                a2 += s.Alan2B;
                kazi += h.Kazi;
                dolgu += h.Dolgu;
                t.Satirlar.Add(new[]
                {
                    h.Ad, h.TabanYuzey, h.KarsilastirmaYuzeyi, S(h.KaziFaktoru), S(h.DolguFaktoru),
                    S(s.Alan2B), S(h.Kazi), S(h.Dolgu), S(h.Net)
                });
            }
            // A total row appears only with two or more calculations, counting failed ones.
            if (hesaplar.Count > 1)
                t.Toplam = new[] { "TOPLAM", "", "", "", "", S(a2), S(kazi), S(dolgu), S(kazi - dolgu) };
            return t;
        }

        private string Imza(Tablo t)
        {
            // Round-trip "R" formatting makes even tiny position or height changes alter the
            // signature; style name plus Surum catches edits to the style itself.
            return t.Imza + "|" + t.Baslik + "|"
                + YaziE.ToString("R", Inv) + "|" + OndalikE + "|" + EnFazlaSatirE + "|" + ToplamSatiriE + "|"
                + (Stil != null ? Stil.Ad + Stil.Surum : "-") + "|"
                + KonumX.ToString("R", Inv) + "," + KonumY.ToString("R", Inv) + "|"
                + (Tabaka != null ? Tabaka.Ad : "") + "|" + OzelRenk;
        }

        public void Guncelle()
        {
            // Content is regenerated on every call; only the layout step is skipped when the
            // signature is unchanged.
            var t = IcerikUret();
            var imza = Imza(t);
            if (imza == _imza && _parcalar != null)
                return;
            _imza = imza;
            _parcalar = Uret(t);
        }

        // Başlık üstte; altında kolon başlıklı satır blokları. Bölünen tablo blokları
        // yan yana dizilir ve her blokta kolon başlıkları tekrar eder.
        private List<CizimNesnesi> Uret(Tablo t)
        {
            var sonuc = new List<CizimNesnesi>();
            // Row height is text height times SatirOrani (at least 1.1), or twice the text height
            // without a style, e.g. 2.5 gives 5.
            double yazi = Math.Max(0.01, YaziE);
            double satir = yazi * Math.Max(1.1, Stil != null ? Stil.SatirOrani : 2);
            // Style colors are used only when non-empty, otherwise the object's own color; header
            // text falls back to the body text color.
            var cizgiRengi = Stil != null && !Stil.CizgiRenk.IsEmpty ? Stil.CizgiRenk : OzelRenk;
            var yaziRengi = Stil != null && !Stil.YaziRenk.IsEmpty ? Stil.YaziRenk : OzelRenk;
            var baslikRengi = Stil != null && !Stil.BaslikRenk.IsEmpty ? Stil.BaslikRenk : yaziRengi;
            var satirlar = t.Satirlar.ToList();
            // The total row joins the rows before splitting, so it counts toward EnFazlaSatir and
            // can end up alone in the last block.
            if (ToplamSatiriE && t.Toplam != null) satirlar.Add(t.Toplam);
            _satirSayisi = t.Satirlar.Count;
            // The placeholder guarantees at least one row, which the Max call in the width loop
            // needs, since Max throws on an empty sequence.
            if (satirlar.Count == 0)
                satirlar.Add(new[] { Koridor == null ? "Hacim hesabı yok (Hacim Paneli'nden ekleyin)"
                    : string.IsNullOrWhiteSpace(MalzemeAdi) ? "Koridorda hacim yok (arazi yüzeyi seçili mi?)"
                    : "Bu malzeme koridorun platformlarında yok" }.Concat(Enumerable.Repeat("", t.Sutunlar.Length - 1)).ToArray());

            // Kolon genişlikleri (en uzun metin yazı yüksekliğine göre karakter başına
            // 0,75 + iki tarafta adım payı) ve bölme.
            var genislik = new double[t.Sutunlar.Length];
            for (int c = 0; c < genislik.Length; c++)
            {
                int maks = Math.Max(t.Sutunlar[c].Length, satirlar.Max(s => c < s.Length ? (s[c] ?? "").Length : 0));
                // E.g. a longest text of 10 characters at height 2.5 gives 10 × 2.5 × 0.75 + 3.75
                // = 22.5.
                genislik[c] = maks * yazi * 0.75 + yazi * 1.5;
            }
            double toplamGenislik = genislik.Sum();
            // Zero or negative EnFazlaSatir keeps all rows in one block; e.g. 45 rows with a limit
            // of 40 give blocks of 40 and 5.
            int sigan = EnFazlaSatirE > 0 ? EnFazlaSatirE : satirlar.Count;
            var bloklar = new List<List<string[]>>();
            for (int i = 0; i < satirlar.Count; i += sigan)
                bloklar.Add(satirlar.Skip(i).Take(sigan).ToList());

            // The title is centred over the width of one block, not over all blocks.
            YaziEkle(sonuc, t.Baslik, KonumX + toplamGenislik / 2, KonumY - yazi * 1.2, yazi * Math.Max(0.5, Stil != null ? Stil.BaslikOrani : 1.4), YatayHizalama.Orta, yaziRengi);
            double tabloAlt = KonumY - yazi * 3;
            double alt = tabloAlt;
            double xSon = KonumX;
            foreach (var blok in bloklar)
            {
                // Each block holds its rows plus a repeated header row, so it needs bSatir + 1
                // horizontal lines.
                int bSatir = blok.Count + 1;
                double bAlt = tabloAlt - bSatir * satir;
                alt = Math.Min(alt, bAlt);
                for (int i = 0; i <= bSatir; i++) // yatay çizgiler
                    Cizgi(sonuc, xSon, tabloAlt - i * satir, xSon + toplamGenislik, tabloAlt - i * satir, cizgiRengi);
                // A second line just below the header row draws a double rule between header and
                // data.
                Cizgi(sonuc, xSon, tabloAlt - satir + yazi * 0.15, xSon + toplamGenislik, tabloAlt - satir + yazi * 0.15, cizgiRengi); // başlık/veri arası
                double x = xSon;
                for (int i = 0; i <= genislik.Length; i++) // dikey çizgiler
                {
                    Cizgi(sonuc, x, tabloAlt, x, bAlt, cizgiRengi);
                    if (i < genislik.Length) x += genislik[i];
                }
                for (int s = 0; s < bSatir; s++)
                {
                    var metinler = s == 0 ? t.Sutunlar : blok[s - 1];
                    double ortaY = tabloAlt - s * satir - satir / 2;
                    double hx = xSon;
                    for (int c = 0; c < genislik.Length; c++)
                    {
                        string m = c < metinler.Length ? metinler[c] : "";
                        // Header cells are always centred; data cells use Hizalar: negative left,
                        // positive right, zero centre, each offset 0.6 text heights from the cell
                        // edge.
                        int h = s == 0 ? 0 : t.Hizalar[c];
                        Color? renk = s == 0 ? baslikRengi : yaziRengi;
                        if (h < 0) YaziEkle(sonuc, m, hx + yazi * 0.6, ortaY, yazi, YatayHizalama.Sol, renk);
                        else if (h > 0) YaziEkle(sonuc, m, hx + genislik[c] - yazi * 0.6, ortaY, yazi, YatayHizalama.Sag, renk);
                        else YaziEkle(sonuc, m, hx + genislik[c] / 2, ortaY, yazi, YatayHizalama.Orta, renk);
                        hx += genislik[c];
                    }
                }
                // Blocks sit side by side with a gap of three text heights; _x1 later subtracts
                // the trailing gap.
                xSon += toplamGenislik + yazi * 3;
            }
            _x0 = KonumX;
            _x1 = xSon - yazi * 3;
            _y1 = KonumY;
            // The first block is the tallest, so alt ends at its bottom.
            _y0 = alt;
            return sonuc;
        }

        /// <summary>
        /// Every line inherits this object's layer.
        /// </summary>
        private void Cizgi(List<CizimNesnesi> sonuc, double x1, double y1, double x2, double y2, Color? renk)
        {
            sonuc.Add(new CizgiNesnesi { BaslangicX = x1, BaslangicY = y1, BitisX = x2, BitisY = y2,
                Tabaka = Tabaka, OzelRenk = renk });
        }

        private void YaziEkle(List<CizimNesnesi> sonuc, string metin, double x, double y, double yukseklik, YatayHizalama hiza, Color? renk)
        {
            // Blank cells produce no text object at all.
            if (string.IsNullOrEmpty(metin)) return;
            sonuc.Add(new YaziNesnesi
            {
                Metin = metin, KonumX = x, KonumY = y, Yukseklik = yukseklik, HizaYatay = hiza,
                HizaDikey = DikeyHizalama.Orta, Tabaka = Tabaka, OzelRenk = renk
            });
        }

        public List<CizimNesnesi> Parcalar()
        {
            Guncelle();
            // Returns the cached list itself, which the next rebuild replaces.
            return _parcalar;
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            Guncelle();
            var a = gorunum.DunyadanEkrana(_x0, _y0, panelGenislik, panelYukseklik);
            var b = gorunum.DunyadanEkrana(_x1, _y1, panelGenislik, panelYukseklik);
            // Skips drawing when the bounding box lies entirely outside the panel.
            if (Math.Max(a.X, b.X) < 0 || Math.Min(a.X, b.X) > panelGenislik
                || Math.Max(a.Y, b.Y) < 0 || Math.Min(a.Y, b.Y) > panelYukseklik) return;
            foreach (var p in _parcalar)
            {
                // Parts take this object's selection state so they highlight together.
                p.Secili = Secili;
                p.Ciz(grafik, gorunum, panelGenislik, panelYukseklik);
            }
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            Guncelle();
            // A cheap bounding-box test with tolerance rejects far points before testing each
            // part.
            if (dunyaNoktasi.X < _x0 - toleransDunya || dunyaNoktasi.X > _x1 + toleransDunya
                || dunyaNoktasi.Y < _y0 - toleransDunya || dunyaNoktasi.Y > _y1 + toleransDunya) return false;
            return _parcalar.Any(p => p.IsabetEttiMi(dunyaNoktasi, toleransDunya));
        }

        public override IEnumerable<PointF> UcNoktalariAl()
        {
            // Being an iterator, Guncelle runs only when enumeration starts; corners follow
            // bottom-left, bottom-right, top-right, top-left.
            Guncelle();
            yield return new PointF((float)_x0, (float)_y0);
            yield return new PointF((float)_x1, (float)_y0);
            yield return new PointF((float)_x1, (float)_y1);
            yield return new PointF((float)_x0, (float)_y1);
        }

        /// <summary>
        /// Plain content holder: Satirlar has data rows only, Toplam stays null when there is no
        /// total, and Imza identifies the source data.
        /// </summary>
        private sealed class Tablo
        {
            public string Baslik;
            public string[] Sutunlar;
            public int[] Hizalar;
            public string[] Toplam;
            public readonly List<string[]> Satirlar = new List<string[]>();
            public string Imza;
        }
    }
}
