/*
 * Builds two composite drawing objects that draw, hit-test and snap through child parts.
 * HizliProfilNesnesi makes a live profile of a feature line against the surfaces returned by the
 * static CizimYuzeyleri delegate. Guncelle builds a signature string from the vertices, surface
 * versions and display settings, and calls Uret only when that string changes. Uret samples the
 * path, looks up surface elevations through triangle indexes cached per surface version, and emits
 * grid, labels, title, colored polylines, vertex markers and a legend, while recording the world
 * bounds that Ciz, IsabetEttiMi and UcNoktalariAl use. BlokNesnesi groups children and hands each
 * call to them, lending its selection state and layer while each child draws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Xml.Serialization;

namespace XmlToValnetix.Cizim
{
    // ==============================================================
    //  HIZLI PROFİL
    // ==============================================================

    /// <summary>
    /// Bir feature line + yüzey listesinden canlı profil üretir. Nesnenin kendisi nokta saklamaz;
    /// ilk çizimde (ve bağlı kaynaklar değiştiğinde) <see cref="Parcalar"/> listesi üretilir.
    /// </summary>
    [Serializable]
    public class HizliProfilNesnesi : CizimNesnesi, IYerlesikParcaliNesne
    {
        /// <summary>Çizimdeki yüzey listesini sağlayan kaynak.</summary>
        public static Func<IEnumerable<YuzeyNesnesi>> CizimYuzeyleri;
        /// <summary>
        /// Invariant culture keeps the "R" round-trip numbers in the signature and the axis labels
        /// free of the current culture's decimal separator.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Colors are given by a surface's position among the surfaces that produced a profile,
        /// wrapping with modulo, so a seventh surface reuses the first color.
        /// </summary>
        private static readonly Color[] YuzeyRenkleri = new Color[]
        {
            Color.SaddleBrown, Color.ForestGreen, Color.SteelBlue, Color.DarkOrange, Color.Purple, Color.Teal
        };

        /// <summary>
        /// May be null or have fewer than two vertices; Uret then emits only a placeholder text
        /// instead of a profile.
        /// </summary>
        [Browsable(false)]
        public FeatureLineNesnesi FeatureLine { get; set; }

        [DisplayName("Tip")]
        [System.ComponentModel.ReadOnly(true)]
        public override string Tip { get { return "Hızlı Profil"; } }

        [Category("Profil"), DisplayName("Feature Line")]
        [System.ComponentModel.ReadOnly(true)]
        public string FeatureLineAdi { get { return FeatureLine?.Ad ?? ""; } }

        [Category("Profil"), DisplayName("Yüzeyler")]
        [System.ComponentModel.ReadOnly(true)]
        public string YuzeyAdlari
        {
            get
            {
                // Reading this property rebuilds the profile first if the signature changed, so
                // the names match the surfaces currently producing a profile; a property grid read
                // can therefore trigger a full regeneration.
                Guncelle();
                return string.Join(", ", _yuzeyAdlari);
            }
        }

        /// <summary>
        /// KonumX/KonumY are the world point where distance 0 and the rounded-down lowest grid
        /// elevation meet; every generated part is placed relative to it.
        /// </summary>
        [Category("Konum"), DisplayName("X")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double KonumX { get; set; }

        [Category("Konum"), DisplayName("Y")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double KonumY { get; set; }

        /// <summary>Diyalogdaki başlık; boşsa "HIZLI PROFİL - &lt;feature line adı&gt;".</summary>
        [Category("Profil"), DisplayName("Başlık"),
         Description("Boşsa \"HIZLI PROFİL - <feature line adı>\".")]
        public string Baslik { get; set; } = "";

        /// <summary>1'den büyük olursa kotlar yatay ölçeğe göre abartılı (Civil 3D vertical exaggeration) çizilir.</summary>
        [Category("Profil"), DisplayName("Düşey Abartma"),
         Description("Kotların yatay ölçeğe göre kaç kat büyütüleceği (Civil 3D vertical exaggeration).")]
        public double DuseyAbartma { get; set; } = 10;

        /// <summary>
        /// Uret clamps this to at least 0.01, and almost every label offset, marker radius and
        /// legend spacing is a multiple of it.
        /// </summary>
        [Category("Profil"), DisplayName("Yazı Yüksekliği (m)")]
        public double YaziYuksekligi { get; set; } = 2.5;

        [Category("Profil"), DisplayName("Köşe Kotları"),
         Description("Feature line köşelerinin kotları profilde yazılsın mı?")]
        public bool KoseKotlari { get; set; } = true;

        /// <summary>
        /// Generated parts and signature are not serialized; after binary deserialization the
        /// fields are null, so the null checks in Guncelle and the null signature force a rebuild
        /// on first use.
        /// </summary>
        [NonSerialized] private List<CizimNesnesi> _parcalar = new List<CizimNesnesi>();
        [NonSerialized] private string _imza;
        /// <summary>(yüzey, yüzey sürümü) → o yüzeyin üçgen indeksi. Yeniden üretimde sadece
        /// sürüm değişen yüzey yeniden indekslenir.</summary>
        [NonSerialized] private Dictionary<YuzeyNesnesi, KeyValuePair<int, EnkesitHesaplayici.UcgenIndeksi>> _indeksler;
        /// <summary>Yerleşim/isabet sınırları (dünya koordinatı, dikey abartma uygulanmış).</summary>
        private double _x0, _y0, _x1, _y1;

        /// <summary>Profili çıkarılabilen yüzeylerin adları (üretim sırasında doldurulur).</summary>
        [NonSerialized] private List<string> _yuzeyAdlari = new List<string>();

        /// <summary>
        /// Returns the typed copy from Kopyala as a CizimNesnesi.
        /// </summary>
        public CizimNesnesi KopyaAl() { return Kopyala(); }

        public HizliProfilNesnesi Kopyala()
        {
            // MemberwiseClone shares the FeatureLine reference and copies the settings; the caches
            // below are reset so the copy never shares a parts list or index dictionary with the
            // original and rebuilds on first use.
            HizliProfilNesnesi k = (HizliProfilNesnesi)MemberwiseClone();
            k._parcalar = new List<CizimNesnesi>();
            k._yuzeyAdlari = new List<string>();
            k._indeksler = null;
            k._imza = null;
            k.Secili = false;
            return k;
        }

        private List<YuzeyNesnesi> Yuzeyler()
        {
            // A null delegate gives no surfaces; surfaces with no triangles are dropped before the
            // signature is made, so they neither trigger rebuilds nor appear in the profile.
            return (CizimYuzeyleri?.Invoke() ?? Enumerable.Empty<YuzeyNesnesi>())
                .Where(y => y.UcgenSayisi > 0).ToList();
        }

        /// <summary>Birebir yeniden üretim için: feature line + yüzey SÜRÜMLERİ + başlık/parametreler/konum.</summary>
        private string Imza(List<YuzeyNesnesi> yuzeyler)
        {
            // Vertex coordinates and bulges use "R" so any change to a vertex changes the string;
            // surfaces add only name and version, not geometry. Layer name and custom color are
            // included because every generated part copies Tabaka and OzelRenk, so changing them
            // must rebuild.
            StringBuilder s = new StringBuilder();
            if (FeatureLine != null)
            {
                s.Append(FeatureLine.Ad).Append(FeatureLine.Kapali ? "K" : "A");
                foreach (CokluDogruKosesi v in FeatureLine.Koseler)
                    s.Append('|').Append(v.X.ToString("R", Inv)).Append(',').Append(v.Y.ToString("R", Inv))
                     .Append(',').Append(v.Z.ToString("R", Inv)).Append(',').Append(v.Bulge.ToString("R", Inv));
            }
            // Surface order is part of the signature, and reordering also reassigns the profile
            // colors.
            foreach (YuzeyNesnesi y in yuzeyler)
                s.Append("|y").Append(y.Ad).Append(',').Append(y.Surum); // geometri düzenlenince sürüm artar
            s.Append('|').Append(Baslik).Append('|').Append(DuseyAbartma.ToString("R", Inv))
             .Append('|').Append(YaziYuksekligi.ToString("R", Inv)).Append('|').Append(KoseKotlari)
             .Append('|').Append(KonumX.ToString("R", Inv)).Append(',').Append(KonumY.ToString("R", Inv))
             .Append('|').Append(Tabaka?.Ad).Append('|').Append(OzelRenk);
            return s.ToString();
        }

        public void Guncelle()
        {
            var yuzeyler = Yuzeyler();
            string imza = Imza(yuzeyler);
            // When nothing changed the cached parts and the bounds _x0.._y1 (set only inside Uret)
            // stay as they are.
            if (imza == _imza && _parcalar != null) return;
            _imza = imza;
            _parcalar = Uret(yuzeyler);
        }

        private EnkesitHesaplayici.UcgenIndeksi Indeks(YuzeyNesnesi yuzey)
        {
            // Built lazily; an entry is rebuilt only when the stored version differs from the
            // surface's current Surum, so unchanged surfaces reuse their index across
            // regenerations.
            _indeksler = _indeksler ?? new Dictionary<YuzeyNesnesi, KeyValuePair<int, EnkesitHesaplayici.UcgenIndeksi>>();
            KeyValuePair<int, EnkesitHesaplayici.UcgenIndeksi> kayit;
            if (!_indeksler.TryGetValue(yuzey, out kayit) || kayit.Key != yuzey.Surum)
            {
                kayit = new KeyValuePair<int, EnkesitHesaplayici.UcgenIndeksi>(yuzey.Surum, new EnkesitHesaplayici.UcgenIndeksi(yuzey));
                _indeksler[yuzey] = kayit;
            }
            return kayit.Value;
        }

        /// <summary>
        /// Picks a round step of 1, 2, 5 or 10 times a power of ten close to range/count. Example:
        /// range 250 with 10 steps gives 25, base 10, ratio 2.5 rounded up to 5, so step 50. The
        /// clamps keep Log10 away from zero or negative input.
        /// </summary>
        private static double Adim(double aralik, int adet)
        {
            double kaba = Math.Max(1e-6, aralik) / Math.Max(1, adet);
            double taban = Math.Pow(10, Math.Floor(Math.Log10(kaba)));
            double n = kaba / taban;
            return (n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10) * taban;
        }

        private List<CizimNesnesi> Uret(List<YuzeyNesnesi> yuzeyler)
        {
            var sonuc = new List<CizimNesnesi>();
            _yuzeyAdlari = new List<string>();
            double yaziYuk = Math.Max(0.01, YaziYuksekligi);
            double abartma = DuseyAbartma > 0 ? DuseyAbartma : 1;

            // A placeholder text is drawn, and the bounds are estimated as 20 text heights wide by
            // one high so the object can still be seen and picked.
            if (FeatureLine == null || FeatureLine.Koseler.Count < 2)
            {
                sonuc.Add(new YaziNesnesi
                {
                    Metin = "Hızlı profil: feature line yok",
                    KonumX = KonumX, KonumY = KonumY,
                    Yukseklik = yaziYuk, Tabaka = Tabaka, OzelRenk = OzelRenk
                });
                _x0 = KonumX; _y0 = KonumY; _x1 = KonumX + yaziYuk * 20; _y1 = KonumY + yaziYuk;
                return sonuc;
            }

            // Profile samples are pairs of distance at index 0 and elevation at index 1.
            double kot(double[] p) { return p[1]; }             // kot

            // Path samples are read here as distance at index 0 and elevation at index 3; the last
            // sample's distance is the total length, clamped to 1e-3 so the later divisions and
            // steps stay positive.
            var koseProfil = FeatureLine.YolOrnekleri(0).Select(p => new[] { p[0], p[3] }).ToList();
            double toplamAralik = Math.Max(1e-3, koseProfil[koseProfil.Count - 1][0]);
            // Sampling aims at about 600 samples with a floor of 0.1 m: a 1200 m line samples
            // every 2 m, a 30 m line every 0.1 m (300 samples).
            List<double[]> yol = FeatureLine.YolOrnekleri(Math.Max(0.1, toplamAralik / 600.0));

            var yuzeyProfilleri = new List<KeyValuePair<string, List<double[]>>>();
            foreach (YuzeyNesnesi yuzey in yuzeyler)
            {
                EnkesitHesaplayici.UcgenIndeksi indeks = Indeks(yuzey);
                // Indices 1 and 2 of each sample are the plan position passed to the surface
                // lookup.
                var nokta = yol.Select(p => new[] { p[0], indeks.KotAl(p[1], p[2]) }).ToList();
                // A surface where every sample is NaN is dropped from the profile, the name list
                // and the legend; partly covered surfaces are kept and split into pieces by
                // ParcaCiz.
                if (nokta.Any(p => !double.IsNaN(p[1])))
                {
                    yuzeyProfilleri.Add(new KeyValuePair<string, List<double[]>>(yuzey.Ad, nokta));
                    _yuzeyAdlari.Add(yuzey.Ad);
                }
            }

            // Kot aralığı: köşe kotları + tüm profil kotları
            var kotlar = koseProfil.Select(kot)
                .Concat(yuzeyProfilleri.SelectMany(y => y.Value.Select(kot)))
                .Where(k => !double.IsNaN(k)).ToList();
            // The range covers the feature line's vertex elevations and every non-NaN surface
            // elevation, so all drawn lines fit inside the grid.
            double kotMin = kotlar.Min(), kotMax = kotlar.Max();
            // Example: elevations 101.3 to 118.7 give range 17.4, 17.4/6 = 2.9, rounded up to step
            // 5, so the grid runs from 100 to 120.
            double kotAdim = Adim(kotMax - kotMin, 6);
            double dikenMin = Math.Floor(kotMin / kotAdim) * kotAdim;
            double dikenMax = Math.Ceiling(kotMax / kotAdim) * kotAdim;
            // When min and max round to the same grid line (a flat profile) the grid is widened to
            // one step so the elevation axis has height.
            if (dikenMax - dikenMin < kotAdim) dikenMax = dikenMin + kotAdim;
            // Distance grid aims at about 10 intervals, e.g. 237 m gives 23.7, rounded up to 50 m.
            double mesafeAdim = Adim(toplamAralik, 10);

            Color izgaraRengi = Color.FromArgb(150, 150, 150);
            Color yaziRengi = OzelRenk ?? Color.Empty;
            double jeo(double m) { return KonumX + m; }                                  // eksen → jeodezik X
            // Only elevation is exaggerated; distance maps 1:1. With exaggeration 10 and grid
            // minimum 100, elevation 103 lands at KonumY + 30.
            double kotY(double k) { return KonumY + (k - dikenMin) * abartma; }          // kot → jeodezik Y

            Action<double, double, double, double, Color?> cizgi = (x1, y1, x2, y2, r) =>
                sonuc.Add(new CizgiNesnesi
                {
                    BaslangicX = x1, BaslangicY = y1, BitisX = x2, BitisY = y2,
                    Tabaka = Tabaka, OzelRenk = r
                });
            // Text color is the explicit argument first, then the object's OzelRenk, otherwise
            // null so no override is set.
            Action<string, double, double, double, YatayHizalama, DikeyHizalama, double, Color?> yaz =
                (metin, x, y, yukseklik, hiza, dikey, donus, renk) =>
                    sonuc.Add(new YaziNesnesi
                    {
                        Metin = metin, KonumX = x, KonumY = y, Yukseklik = yukseklik, HizaYatay = hiza,
                        HizaDikey = dikey, Donus = donus, Tabaka = Tabaka,
                        OzelRenk = renk ?? (yaziRengi.IsEmpty ? (Color?)null : yaziRengi)
                    });

            // Izgara
            for (double m = 0; m <= toplamAralik + 1e-9; m += mesafeAdim)
            {
                // The 1e-9 tolerance lets a line at exactly the total length survive
                // floating-point build-up in m.
                cizgi(jeo(m), kotY(dikenMin), jeo(m), kotY(dikenMax), izgaraRengi);
                yaz(m.ToString("0.##", Inv), jeo(m), kotY(dikenMin) - yaziYuk * 0.8, yaziYuk,
                    YatayHizalama.Orta, DikeyHizalama.Alt, 0, null);
            }
            // Closes the grid at the line's end unless the last step already landed within 5% of a
            // step from it; e.g. 237 m with step 50 leaves 37 > 2.5, so an extra line is drawn at
            // 237.
            if (toplamAralik % mesafeAdim > mesafeAdim * 0.05)
                cizgi(jeo(toplamAralik), kotY(dikenMin), jeo(toplamAralik), kotY(dikenMax), izgaraRengi);
            for (double k = dikenMin; k <= dikenMax + 1e-9; k += kotAdim)
            {
                // Horizontal grid lines span the full distance axis, with elevation labels
                // right-aligned just left of it.
                cizgi(jeo(0), kotY(k), jeo(toplamAralik), kotY(k), izgaraRengi);
                yaz(k.ToString("0.##", Inv), jeo(0) - yaziYuk * 0.6, kotY(k), yaziYuk,
                    YatayHizalama.Sag, DikeyHizalama.Orta, 0, null);
            }
            // Eksenler
            cizgi(jeo(0), kotY(dikenMin), jeo(toplamAralik), kotY(dikenMin), OzelRenk);
            cizgi(jeo(0), kotY(dikenMin), jeo(0), kotY(dikenMax), OzelRenk);
            // The rotated axis title is pushed left by the character count of the top label at
            // about 0.75 text heights per character, so it clears the elevation numbers.
            double kotEtiketX = jeo(0) - yaziYuk * (dikenMax.ToString("0.##", Inv).Length * 0.75 + 2.5);
            yaz("Kot (m)", kotEtiketX, (kotY(dikenMin) + kotY(dikenMax)) / 2.0, yaziYuk,
                YatayHizalama.Orta, DikeyHizalama.Ust, 90, null);
            yaz("Mesafe (m)", jeo(toplamAralik / 2.0), kotY(dikenMin) - yaziYuk * 3.0, yaziYuk,
                YatayHizalama.Orta, DikeyHizalama.Alt, 0, null);

            // Başlık
            string baslik = string.IsNullOrWhiteSpace(Baslik)
                ? "HIZLI PROFİL - " + FeatureLine.Ad : Baslik;
            yaz(baslik, jeo(toplamAralik / 2.0), kotY(dikenMax) + yaziYuk * 1.5, yaziYuk * 1.4,
                YatayHizalama.Orta, DikeyHizalama.Ust, 0, null);

            // Profil çizgileri: feature line kırmızı, yüzeyler sırasıyla farklı renk
            for (int i = 0; i < yuzeyProfilleri.Count; i++)
                ParcaCiz(yuzeyProfilleri[i].Value, YuzeyRenkleri[i % YuzeyRenkleri.Length], 0.25, jeo, kotY, sonuc);
            ParcaCiz(koseProfil, Color.Red, 0.5, jeo, kotY, sonuc); // feature line kırmızı

            // Köşelerde daire ve kot yazıları
            double[] mesafeler = FeatureLine.Mesafeler();
            for (int i = 0; i < mesafeler.Length; i++)
            {
                double xEksen = mesafeler[i], k = FeatureLine.Koseler[i].Z;
                sonuc.Add(new DaireNesnesi { MerkezX = jeo(xEksen), MerkezY = kotY(k),
                    Yaricap = yaziYuk * 0.3, Tabaka = Tabaka, OzelRenk = Color.Red });
                if (KoseKotlari)
                    yaz(k.ToString("0.00", Inv), jeo(xEksen), kotY(k) + yaziYuk * 0.6,
                        yaziYuk * 0.8, YatayHizalama.Sol, DikeyHizalama.Orta, 90, Color.Red);
            }

            // Lejant
            var lejant = new List<KeyValuePair<string, Color>>();
            lejant.Add(new KeyValuePair<string, Color>("Feature Line: " + FeatureLine.Ad, Color.Red));
            for (int i = 0; i < yuzeyProfilleri.Count; i++)
                lejant.Add(new KeyValuePair<string, Color>("Yüzey: " + yuzeyProfilleri[i].Key,
                    YuzeyRenkleri[i % YuzeyRenkleri.Length]));
            // The legend sits 5.5 text heights below the baseline, under the distance labels (0.8)
            // and the axis title (3.0); each entry advances by an estimated text width plus 6
            // heights for swatch and gap.
            double lejantY = kotY(dikenMin) - yaziYuk * 5.5;
            double lejantX = jeo(0);
            foreach (KeyValuePair<string, Color> item in lejant)
            {
                cizgi(lejantX, lejantY, lejantX + yaziYuk * 3.0, lejantY, item.Value);
                yaz(item.Key, lejantX + yaziYuk * 3.6, lejantY, yaziYuk, YatayHizalama.Sol, DikeyHizalama.Orta, 0, null);
                lejantX += yaziYuk * (item.Key.Length * 0.75 + 6.0);
            }

            // Bounds run from the elevation title on the left to the further of the axis end and
            // legend end, and from below the legend to above the title.
            _x0 = kotEtiketX - yaziYuk;
            _x1 = Math.Max(jeo(toplamAralik), lejantX);
            _y0 = lejantY - yaziYuk;
            _y1 = kotY(dikenMax) + yaziYuk * 3.5;
            return sonuc;
        }

        /// <summary>
        /// Splits a profile into separate polylines wherever the elevation is NaN. A NaN sentinel
        /// is appended so the last run is flushed, and runs shorter than two points are dropped:
        /// elevations 1, 2, NaN, 3, 4, 5 give one 2-point and one 3-point polyline.
        /// </summary>
        private void ParcaCiz(List<double[]> noktalar, Color renk, double kalinlik,
            Func<double, double> jeo, Func<double, double> kotY, List<CizimNesnesi> sonuc)
        {
            var parca = new List<double[]>();
            foreach (double[] p in noktalar.Concat(new[] { new[] { double.NaN, double.NaN } }))
            {
                if (!double.IsNaN(p[1])) { parca.Add(p); continue; }
                if (parca.Count >= 2)
                {
                    var cd = new CokluDogruNesnesi { Tabaka = Tabaka, OzelRenk = renk, CizgiKalinligi = kalinlik };
                    cd.Koseler.AddRange(parca.Select(q => new CokluDogruKosesi { X = jeo(q[0]), Y = kotY(q[1]) }));
                    sonuc.Add(cd);
                }
                parca.Clear();
            }
        }

        // ---------------- IYerlesikParcaliNesne ----------------
        public List<CizimNesnesi> Parcalar() { Guncelle(); return _parcalar; }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            // The profile is brought up to date first so the bounds used for culling below are
            // current.
            Guncelle();
            PointF a = gorunum.DunyadanEkrana(_x0, _y0, panelGenislik, panelYukseklik);
            PointF b = gorunum.DunyadanEkrana(_x1, _y1, panelGenislik, panelYukseklik);
            // Min/max on both corners are used because the world-to-screen mapping may flip an
            // axis; parts are skipped when the bounds lie fully outside the panel.
            if (Math.Max(a.X, b.X) < 0 || Math.Min(a.X, b.X) > panelGenislik ||
                Math.Max(a.Y, b.Y) < 0 || Math.Min(a.Y, b.Y) > panelYukseklik) return;
            foreach (CizimNesnesi p in _parcalar)
            {
                // Each part takes the profile's selection state so the whole profile highlights as
                // one object.
                p.Secili = Secili;
                p.Ciz(grafik, gorunum, panelGenislik, panelYukseklik);
            }
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            Guncelle();
            // A cheap bounds check rejects far points before each generated part is tested.
            if (dunyaNoktasi.X < _x0 - toleransDunya || dunyaNoktasi.X > _x1 + toleransDunya ||
                dunyaNoktasi.Y < _y0 - toleransDunya || dunyaNoktasi.Y > _y1 + toleransDunya) return false;
            return _parcalar.Any(p => p.IsabetEttiMi(dunyaNoktasi, toleransDunya));
        }

        public override IEnumerable<PointF> UcNoktalariAl()
        {
            Guncelle();
            // Grip points are the four corners of the bounds: (x0,y0), (x1,y0), (x1,y1), (x0,y1).
            yield return new PointF((float)_x0, (float)_y0);
            yield return new PointF((float)_x1, (float)_y0);
            yield return new PointF((float)_x1, (float)_y1);
            yield return new PointF((float)_x0, (float)_y1);
        }
    }


    // ==============================================================
    //  BLOK
    // ==============================================================

    /// <summary>
    /// Çizgi/polyline/metin öğelerinin toplandığı tek bir nesne. Çizim, isabet, sınır kutusu
    /// ve snap noktaları bütün blok üzerinden, öğelere yayılarak hesaplanır.
    /// </summary>
    [Serializable]
    public class BlokNesnesi : CizimNesnesi
    {
        /// <summary>Bloğun öğeleri.</summary>
        [Browsable(false)]
        public List<CizimNesnesi> Ogeler { get; } = new List<CizimNesnesi>();

        [DisplayName("Tip")]
        [System.ComponentModel.ReadOnly(true)]
        public override string Tip { get { return "Blok"; } }

        /// <summary>
        /// Drawing and hit testing use the children's own coordinates; the insertion point is only
        /// added as an extra snap point.
        /// </summary>
        [DisplayName("Ekleme Noktası X")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        [System.ComponentModel.ReadOnly(true)]
        public double KonumX { get; set; }
        [DisplayName("Ekleme Noktası Y")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        [System.ComponentModel.ReadOnly(true)]
        public double KonumY { get; set; }

        [DisplayName("Blok Adı")] public string Ad { get; set; } = "";
        [DisplayName("Obje Sayısı")] public int ObjeSayisi { get { return Ogeler.Count; } }

        /// <summary>
        /// True as soon as any child may be in the box; an empty block is never in a box.
        /// </summary>
        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik, int panelYukseklik,
                                              RectangleF kutu)
        {
            foreach (CizimNesnesi o in Ogeler)
                if (o.EkranKutusundaOlabilir(gorunum, panelGenislik, panelYukseklik, kutu)) return true;
            return false;
        }

        /// <summary>Kutuda olabilecek yaprak öğeler; iç içe bloklar açılarak döndürülür.</summary>
        public IEnumerable<CizimNesnesi> KutudakiYapraklar(CizimGorunum gorunum, int panelGenislik, int panelYukseklik,
                                                     RectangleF kutu)
        {
            foreach (CizimNesnesi o in Ogeler)
            {
                // A nested block is opened and its leaves tested one by one, without testing the
                // nested block as a whole.
                BlokNesnesi icBlok = o as BlokNesnesi;
                if (icBlok != null)
                {
                    foreach (CizimNesnesi y in icBlok.KutudakiYapraklar(gorunum, panelGenislik, panelYukseklik, kutu))
                        yield return y;
                    continue;
                }
                if (!o.EkranKutusundaOlabilir(gorunum, panelGenislik, panelYukseklik, kutu)) continue;
                yield return o;
            }
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            // Mono'nun GDI+'ında Save/Restore'dan (döndürülmüş yazılar) sonra VisibleClipBounds kayık döner; görünen alan panelin kendisidir.
            RectangleF gorunenAlan = new RectangleF(0, 0, panelGenislik, panelYukseklik);
            foreach (CizimNesnesi o in Ogeler)
            {
                // Children outside the panel are skipped before their state is touched.
                if (!o.EkranKutusundaOlabilir(gorunum, panelGenislik, panelYukseklik, gorunenAlan)) continue;
                // Selection and layer are lent to the child only while it draws and then restored,
                // so the child keeps its own state; the layer is lent only when the child has
                // none.
                bool secili = o.Secili;
                Tabaka eskiTabaka = o.Tabaka;
                o.Secili = Secili;
                if (o.Tabaka == null) o.Tabaka = Tabaka;
                CizimNesnesi.GuvenliCiz(o, grafik, gorunum, panelGenislik, panelYukseklik);
                o.Secili = secili;
                o.Tabaka = eskiTabaka;
            }
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            // The block is hit when any child is hit within the tolerance.
            foreach (CizimNesnesi o in Ogeler)
                if (o.IsabetEttiMi(dunyaNoktasi, toleransDunya)) return true;
            return false;
        }

        public override IEnumerable<PointF> UcNoktalariAl()
        {
            // The insertion point comes first, followed by every child's points in child order.
            yield return new PointF((float)KonumX, (float)KonumY);
            foreach (CizimNesnesi o in Ogeler)
                foreach (PointF p in o.UcNoktalariAl()) yield return p;
        }

        public override IEnumerable<double[]> UcNoktalariTam()   // snap & OSNAP uç noktaları
        {
            yield return new double[] { KonumX, KonumY };
            foreach (CizimNesnesi o in Ogeler)
                foreach (double[] p in o.UcNoktalariTam()) yield return p;
        }

        public override IEnumerable<double[]> OrtaNoktalari()     // OSNAP MIDDLE
        {
            // Midpoints come only from the children; the insertion point adds none.
            return Ogeler.SelectMany(o => o.OrtaNoktalari());
        }

        public BlokNesnesi Kopyala()
        {
            // Only name, insertion point and cloned children are set on the copy; each child is
            // cloned through NesneDonusumleri.Klonla.
            var k = new BlokNesnesi { Ad = Ad, KonumX = KonumX, KonumY = KonumY };
            k.Ogeler.AddRange(Ogeler.Select(NesneDonusumleri.Klonla));
            return k;
        }
    }
}
