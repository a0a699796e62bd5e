/*
 * Turns corridor cross-sections into drawing sheets. With a corridor, its valid sections are used.
 * Without one, stations are generated along the alignment and only surface, difference and
 * design-level items are kept. Each station is first measured into a Gorunum (window in metres,
 * size on paper in millimetres). Yerlestir then splits the views into pages and sets their paper
 * positions, and each page gets its frame, title block and views. Page totals go into the title
 * block, so all layout has to finish before any drawing starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Tasarlanmış enkesitlerden enkesit paftalarını üretir.
    ///
    /// Her enkesit istasyonu, alanları, kot bandını ve alan tablosunu içeren bir görünüm kutusuna
    /// dönüştürülür. Sonra bu görünüm kutuları kâğıda yerleştirilir; antette tarih, proje adı ve
    /// Km aralığı yazılır.
    /// </summary>
    public static class KesitPaftaUretici
    {
        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator in signatures and printed levels,
        /// whatever the system culture is.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Paper margins in millimetres: the minimum left label column and the fixed right gap that
        /// GorunumOlc adds to each view width.
        /// </summary>
        const double EnAzSolPay = 22.0;
        const double SagPay = 4.0;
        /// <summary>
        /// Station spacing in metres for alignment-only sections when the settings give none, or
        /// give less than 0.1.
        /// </summary>
        const double GuzergahKesitAraligi = 20.0;

        /// <summary>
        /// Per-station layout record. GorunumOlc fills the measurements, Yerlestir sets X, Y and
        /// Sutun, and GorunumCiz reads all of them.
        /// </summary>
        sealed class Gorunum
        {
            public KoridorKesiti Kesit;
            /// <summary>
            /// Window bounds in metres. X is the offset from the axis; Y is relative to the
            /// section's ProjeKotu. Both are snapped to grid steps.
            /// </summary>
            public double Xmin, Xmax, Ymin, Ymax;
            public double Genislik, Yukseklik;
            /// <summary>
            /// Heights and left margin in paper millimetres: the band under the grid, the grid
            /// itself, the space above it, and the label column left of the grid.
            /// </summary>
            public double BantH, IzgaraH, UstH, SolPay;
            public List<KeyValuePair<string, string>> Tablo;
            /// <summary>
            /// In row layout, Y first holds the row's top edge and SatiriHizala later replaces it
            /// with the row's common bottom.
            /// </summary>
            public double X, Y;      // kâğıt üzerindeki alt-sol konumu
            /// <summary>
            /// Column index in column layout and row index in row layout; Ortala and SatiriHizala
            /// group views by it.
            /// </summary>
            public int Sutun;

            /// <summary>Güzergâhın düşey geometrisi bu Km'de bir proje kotu veriyor mu.</summary>
            public bool ProjeNoktasi;

            /// <summary>Seçili yüzeylerin bu kesitteki parçaları. Ölçüm aşamasında bir kez hesaplanır.</summary>
            public readonly Dictionary<KesitOgesi, List<List<PointD>>> Yuzeyler = new Dictionary<KesitOgesi, List<List<PointD>>>();
        }

        /// <summary>
        /// Returns the first surface whose name matches case-insensitively and whose HacimKaynagi
        /// is null. It returns null when nothing matches or when the KoridorNesnesi.Yuzeyler
        /// delegate is not set.
        /// </summary>
        public static YuzeyNesnesi YuzeyBul(string ad)
        {
            return (KoridorNesnesi.Yuzeyler != null ? KoridorNesnesi.Yuzeyler()
                                                    : Enumerable.Empty<YuzeyNesnesi>())
                .FirstOrDefault(y => y.HacimKaynagi == null && string.Equals(YuzeyBoykesiti.YuzeyAdiAl(y), ad, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Koridor ya da güzergâh ile seçili yüzeylerin sürümlerinden üretilen değişmezlik imzası.</summary>
        public static string KaynakImzasi(KoridorNesnesi koridor, GuzergahNesnesi guzergah, KesitPaftaAyari a)
        {
            // The string is compared as a whole, so every part that changes the drawing must be
            // appended here.
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            if (koridor != null)
            {
                // Corridor case: its version, name and code set name and version, so editing any
                // of them changes the signature.
                s.Append(koridor.Surum).Append('|').Append(koridor.Ad).Append('|')
                 .Append(koridor.KodSeti?.Ad)
                 .Append(koridor.KodSeti?.Surum);
            }
            else if (guzergah != null)
            {
                // Alignment-only case: geometry signature and name, plus every vertical point
                // written with round-trip "R" formatting, so even tiny level changes show up.
                s.Append(guzergah.GeometriImzasi()).Append('|').Append(guzergah.Ad);
                foreach (DuseyNokta n in guzergah.Dusey)
                {
                    s.Append("|d").Append(n.Km.ToString("R", Inv)).Append(',').Append(n.Kot.ToString("R", Inv))
                     .Append(',').Append((int)n.Tip).Append(',').Append(n.Uzunluk.ToString("R", Inv));
                }
            }
            // Each selected surface is keyed by name. A missing surface writes "-", so a surface
            // appearing or disappearing also changes the signature.
            foreach (string k in a.YuzeyAdlari())
            {
                YuzeyNesnesi y = YuzeyBul(k);
                // RuntimeHelpers.GetHashCode is the identity hash, so a different surface object
                // with the same name and version normally gives a different signature.
                s.Append("|y").Append(k).Append(':').Append(
                    y != null ? RuntimeHelpers.GetHashCode(y) + "," + y.Surum : "-");
            }
            return s.ToString();
        }

        // Öğe yazı boyu, bant satır yüksekliklerini belirler.
        static double KotSatiriH(KesitPaftaAyari a) { return Math.Max(9.0, a.YaziMm * 4.6); }
        /// <summary>
        /// The offset row is drawn as tall as the level row. Example: YaziMm 2.5 gives 11.5 mm per
        /// row, so each band item adds 23 mm.
        /// </summary>
        static double AraSatiriH(KesitPaftaAyari a) { return KotSatiriH(a); }

        /// <summary>
        /// Items shown in the band below the grid. GorunumOlc and GorunumCiz both call this, so the
        /// band height and the band drawing count the same items.
        /// </summary>
        static IEnumerable<KesitOgesi> BantOgeleri(KesitPaftaAyari a)
        {
            return a.Ogeler.Where(o => o.Gosterim == OgeGosterimi.Bant);
        }

        /// <summary>
        /// Builds the area table shown above the grid as name/value text pairs. The list is empty
        /// when area texts are turned off.
        /// </summary>
        static List<KeyValuePair<string, string>> AlanTablosu(KoridorKesiti k, KesitPaftaAyari a)
        {
            List<KeyValuePair<string, string>> sonuc = new List<KeyValuePair<string, string>>();
            if (!a.AlanYazilari)
            {
                return sonuc;
            }
            // Material areas are computed lazily, once per section, and then shared by all
            // material rows.
            Dictionary<string, double> malzeme = null;
            foreach (AlanSatiri s in a.AlanSatirlari.Where(s => s.Goster))
            {
                double? alan;
                switch (s.Tur)
                {
                    // Cut and fill rows need terrain. Without it the value stays null and the row
                    // is omitted rather than shown as zero.
                    case AlanTuru.Kazi: alan = k.Arazi != null ? k.KaziAlani : (double?)null; break;
                    case AlanTuru.Dolgu: alan = k.Arazi != null ? k.DolguAlani : (double?)null; break;
                    default:
                        if (k.Platform == null) { alan = null; break; }
                        // Material rows need a platform. Only the positions the section marks as
                        // usable are passed to MalzemeHesap.Alanlar.
                        malzeme = malzeme ?? MalzemeHesap.Alanlar(k.Platform, k.Konumlar.Where(k.Kullanilir).ToList());
                        double d;
                        // A material name missing from the computed areas shows as 0.00 m². A null
                        // name is looked up as an empty trimmed string.
                        alan = malzeme.TryGetValue((s.Malzeme ?? "").Trim(), out d) ? d : 0.0;
                        break;
                }
                if (alan.HasValue)
                {
                    // Two decimals with invariant culture; for example 12.3 becomes "12.30 m²".
                    sonuc.Add(new KeyValuePair<string, string>(s.GorunenAd, S(alan.Value, 2) + " m²"));
                }
            }
            return sonuc;
        }

        /// <summary>
        /// Collects an item's points inside the window, sorted by offset, with near-duplicate
        /// offsets merged. The source key selects a surface, the terrain, the design envelope, or a
        /// platform code.
        /// </summary>
        static List<PointD> OgeNoktalari(string kaynak, Gorunum g, List<NoktaKonumu> konumlar)
        {
            KoridorKesiti k = g.Kesit;
            double xmin = g.Xmin, xmax = g.Xmax;
            IEnumerable<PointD> ham;
            // "#YUZEY:" sources use the surface pieces GorunumOlc already cut for this view,
            // flattened into one point set.
            if ((kaynak ?? "").StartsWith("#YUZEY:", StringComparison.Ordinal))
            {
                ham = YuzeyParcalari(kaynak, g).SelectMany(p => p);
            }
            else if (kaynak == "#ARAZI")
            {
                ham = k.Arazi ?? new List<PointD>();
            }
            else if (kaynak == "#PROJE")
            {
                // With a platform, the design points are the envelope of its parts. Without one, a
                // single axis point at design level 0 is used, and only if the vertical geometry
                // gives a level here.
                if (k.Platform != null) ham = KoridorHesap.Zarf(k.Parcalar().Select(x => x.Noktalar), true);
                else ham = g.ProjeNoktasi ? new[] { new PointD(0, 0) } : new PointD[0];
            }
            else
            {
                List<PointD> p = new List<PointD>();
                foreach (NoktaKonumu n in konumlar)
                {
                    // Code sources match trimmed, case-insensitive part codes. The first part adds
                    // all its points; the second part adds only its previous point and the
                    // position.
                    if (n.ParcaVar && string.Equals((n.ParcaKodu ?? "").Trim(), kaynak, StringComparison.OrdinalIgnoreCase)) p.AddRange(n.ParcaNoktalari());
                    if (n.IkinciParcaVar && string.Equals((n.IkinciParcaKodu ?? "").Trim(), kaynak, StringComparison.OrdinalIgnoreCase)) { p.Add(n.IkinciOnceki.Value); p.Add(n.Konum); }
                }
                ham = p;
            }
            List<PointD> sonuc = new List<PointD>();
            // Points within 1e-6 m outside the window still count, so points sitting exactly on a
            // snapped edge are kept.
            foreach (PointD q in ham.Where(p => p.X >= xmin - 1e-6 && p.X <= xmax + 1e-6).OrderBy(p => p.X))
            {
                // Points less than 1 mm apart in offset merge into the higher one. Example: (2.0,
                // 1.1) followed by (2.0004, 1.5) leaves only (2.0004, 1.5).
                if (sonuc.Count > 0 && Math.Abs(q.X - sonuc[sonuc.Count - 1].X) < 0.001)
                {
                    if (q.Y > sonuc[sonuc.Count - 1].Y) sonuc[sonuc.Count - 1] = q;
                }
                else sonuc.Add(q);
            }
            return sonuc;
        }

        /// <summary>
        /// Surface pieces for a "#YUZEY:" key, compared case-insensitively. An empty list is
        /// returned when the surface gave no pieces in this window.
        /// </summary>
        static List<List<PointD>> YuzeyParcalari(string kaynak, Gorunum g)
        {
            return g.Yuzeyler.Where(y => string.Equals(y.Key.Kaynak, kaynak, StringComparison.OrdinalIgnoreCase)).Select(y => y.Value).FirstOrDefault() ?? new List<List<PointD>>();
        }

        // Öğenin kesitteki noktası ve yazılacak kot metni.
        sealed class OgeDegeri { public PointD Nokta; public string Kot; }

        /// <summary>Öğenin noktaları ve kotları. Fark öğesinde referans noktalarındaki
        /// diğer hatla olan kot farkı yazılır.</summary>
        static List<OgeDegeri> OgeDegerleri(KesitOgesi o, Gorunum g, List<NoktaKonumu> konumlar)
        {
            // Plain items print the absolute level, which is ProjeKotu plus the relative Y.
            if (!o.FarkMi)
            {
                return OgeNoktalari(o.Kaynak, g, konumlar)
                    .Select(q => new OgeDegeri { Nokta = q, Kot = S(g.Kesit.ProjeKotu + q.Y) }).ToList();
            }
            List<OgeDegeri> sonuc = new List<OgeDegeri>();
            // The other line is read as polylines, so each surface piece keeps its own extent.
            List<List<PointD>> diger = OgeHatlari(o.DigerKaynak, g, konumlar);
            foreach (PointD q in OgeNoktalari(o.ReferansKaynagi, g, konumlar))
            {
                double kot = HattakiKot(diger, q.X);
                // Reference points that no other line covers are skipped instead of printed as
                // empty.
                if (double.IsNaN(kot)) continue;
                double fark = kot - q.Y;
                // Values under 5 mm print as "0.00" so no signed zero appears. Positive
                // differences get a "+": other 1.25 minus reference 0.80 gives "+0.45".
                sonuc.Add(new OgeDegeri {
                    Nokta = q,
                    Kot = Math.Abs(fark) < 0.005 ? S(0.0) : (fark > 0 ? "+" : "") + S(fark)
                });
            }
            return sonuc;
        }

        /// <summary>
        /// Gives an item's geometry as separate polylines for HattakiKot. Terrain is returned
        /// whole, not clipped to the window; other sources become a single merged line.
        /// </summary>
        static List<List<PointD>> OgeHatlari(string kaynak, Gorunum g, List<NoktaKonumu> konumlar)
        {
            if ((kaynak ?? "").StartsWith("#YUZEY:", StringComparison.Ordinal)) return YuzeyParcalari(kaynak, g);
            // Terrain is returned unclipped, so differences can still be read at window edges.
            if (kaynak == "#ARAZI") return g.Kesit.Arazi != null ? new List<List<PointD>> { g.Kesit.Arazi } : new List<List<PointD>>();
            List<PointD> p = OgeNoktalari(kaynak, g, konumlar);
            return p.Count > 0 ? new List<List<PointD>> { p } : new List<List<PointD>>();
        }

        /// <summary>İlk parçası bu istasyonu kapsayan hattan kot okur.</summary>
        static double HattakiKot(List<List<PointD>> hatlar, double x)
        {
            // Lines are tried in order, and the first whose offset span covers x, within 1e-6,
            // gives the answer.
            foreach (List<PointD> hat in hatlar)
            {
                if (hat.Count == 0 || x < hat[0].X - 1e-6 || x > hat[hat.Count - 1].X + 1e-6) continue;
                // Finds the first segment whose end reaches x. Math.Max clamps an x slightly
                // before the first point onto the segment start.
                for (int i = 0; i + 1 < hat.Count; i++)
                    if (x <= hat[i + 1].X + 1e-9)
                        return Ara(hat[i], hat[i + 1], Math.Max(hat[i].X, x)).Y;
                // A one-point line has no segments, so its single Y is returned.
                return hat[hat.Count - 1].Y;
            }
            // NaN means no line covers x; OgeDegerleri skips such points.
            return double.NaN;
        }

        /// <summary>
        /// Surface and difference items use their own colour; terrain and design items use the
        /// style colours; any other item uses its part code's colour.
        /// </summary>
        static Color OgeRengi(KesitOgesi o, KesitStili s)
        {
            return o.YuzeyMi || o.FarkMi ? o.Renk :
                (o.Kaynak == "#ARAZI" ? s.AraziRenk : (o.Kaynak == "#PROJE" ? s.ProjeRenk : KesitNoktasi.ParcaRengi(o.Kaynak)));
        }

        /// <summary>
        /// Fixed decimals with invariant culture; for example S(2.5) gives "2.50".
        /// </summary>
        static string S(double d, int ondalik = 2) { return d.ToString("0." + new string('0', ondalik), Inv); }

        /// <summary>Ayar verilmemişse kâğıtta yaklaşık 10 mm'ye karşılık gelen, 1-2-5 dizisinden
        /// bir ızgara adımı seçer.</summary>
        static double Adim(double olcek, double ayar)
        {
            // A positive grid setting is used as-is for both axes.
            if (ayar > 0) return ayar;
            // Ground length in metres that covers 10 mm of paper. Example: scale 250 gives 2.5 m,
            // power 1, candidates 1, 2, 5, and the step is 5. Scale 200 gives 2.
            double hedef = 10.0 * olcek / 1000.0;
            double us = Math.Pow(10, Math.Floor(Math.Log10(hedef)));
            // The 0.999 factor lets a target like 1.9999 still pick 2 instead of jumping to 5.
            return new[] { 1, 2, 5, 10 }.Select(c => c * us).First(aday => aday >= hedef * 0.999);
        }

        /// <summary>Geçerli, Km aralığındaki ve kesit aralığına düşen enkesitler.</summary>
        public static List<KoridorKesiti> Kesitler(KoridorNesnesi koridor, KesitPaftaAyari a)
        {
            // Only sections flagged valid are candidates.
            IEnumerable<KoridorKesiti> adaylar = koridor.Kesitler().Where(k => k.Gecerli);
            // The Km range applies only when automatic Km is off and the end is after the start,
            // with a 1e-6 tolerance on both ends.
            if (!a.KmOtomatik && a.BitisKm > a.BaslangicKm)
                adaylar = adaylar.Where(k => k.Km >= a.BaslangicKm - 1e-6 && k.Km <= a.BitisKm + 1e-6);
            // Keeps stations within 1 mm of a multiple of the interval. With 20: Km 140.0004 stays
            // (0.4 mm off) and Km 150 is dropped (10 m off).
            if (a.KesitAraligi > 0)
                adaylar = adaylar.Where(k => Math.Abs(k.Km / a.KesitAraligi - Math.Round(k.Km / a.KesitAraligi)) * a.KesitAraligi < 0.001);
            return adaylar.ToList();
        }

        /// <summary>
        /// Koridoru olmayan bir güzergâh için enkesit istasyonları. Aralık verilmemişse 20 m
        /// kullanılır; başlangıç ile bitiş her zaman eklenir.
        /// </summary>
        public static List<KoridorKesiti> GuzergahKesitleri(GuzergahNesnesi g, KesitPaftaAyari a)
        {
            List<KoridorKesiti> sonuc = new List<KoridorKesiti>();
            // An empty alignment, or one without geometry parts, gives no stations.
            if (g == null || g.Parcalar.Count == 0) return sonuc;
            double bas = g.BaslangicKm, bit = g.BitisKm;
            // A user Km range can only narrow the alignment's own range. A range outside the
            // alignment leaves bit below bas and returns empty.
            if (!a.KmOtomatik && a.BitisKm > a.BaslangicKm)
            {
                bas = Math.Max(bas, a.BaslangicKm);
                bit = Math.Min(bit, a.BitisKm);
            }
            if (bit < bas) return sonuc;
            // Intervals below 0.1 m count as unset, which also keeps the loop below from taking
            // too many steps.
            double ara = a.KesitAraligi >= 0.1 ? a.KesitAraligi : GuzergahKesitAraligi;
            List<double> kmler = new List<double> { bas, bit };
            // The first multiple at or after the start, with epsilon so an exact multiple is not
            // skipped. The list is capped at 100000 stations. Example: 1003.5 to 1060 with step 20
            // gives 1003.5, 1060, 1020, 1040, 1060.
            for (double km = Math.Ceiling(bas / ara - 1e-9) * ara;
                 km <= bit + 1e-9 && kmler.Count < 100000; km += ara)
                kmler.Add(Math.Round(km, 6));

            double son = double.NegativeInfinity;
            foreach (double km in kmler.OrderBy(x => x))
            {
                // After sorting, stations within 1 mm of the previous are dropped, so a start or
                // end on a grid multiple is only drawn once.
                if (km - son < 0.001) continue;
                son = km;
                KoridorKesiti k = new KoridorKesiti { Km = km };
                // Stations where the alignment returns no position are skipped. The duplicate
                // check above has already recorded them.
                if (!g.KonumAl(km, out k.X, out k.Y, out k.Aci)) continue;
                // With no vertical level at this Km, the design level is 0.
                k.ProjeKotu = DuseyGeometri.KotAl(g.Dusey, km) ?? 0;
                sonuc.Add(k);
            }
            return sonuc;
        }

        /// <summary>Tüm enkesitlerden, enkesit sırasıyla doldurulmuş kâğıtlar üretir.</summary>
        public static List<Pafta> Uret(KoridorNesnesi koridor, KesitPaftaAyari a)
        {
            // The corridor's own alignment is used; null-conditional access lets a null corridor
            // pass through to the alignment-only path.
            return Uret(koridor, koridor?.Guzergah, a);
        }

        /// <summary>Koridor yoksa enkesitler güzergâh üzerinde, yalnız yüzey ve proje kotu
        /// öğeleriyle üretilir.</summary>
        public static List<Pafta> Uret(KoridorNesnesi koridor, GuzergahNesnesi guzergah, KesitPaftaAyari a)
        {
            // The style scope from KodSetiStili.Kur is disposed when generation returns or throws,
            // so KodSetiStili.Kalinlik calls during drawing see this code set.
            using (KodSetiStili.Kur(koridor != null ? koridor.KodSeti : null))
            {
                // A corridor's own alignment takes precedence over the one passed in.
                return UretKodSetiyle(koridor, koridor?.Guzergah ?? guzergah, a);
            }
        }

        static List<Pafta> UretKodSetiyle(KoridorNesnesi koridor, GuzergahNesnesi guzergah, KesitPaftaAyari a)
        {
            // The Kopyala result replaces the settings before the style, completion and item
            // removal below are applied to it.
            a = a.Kopyala();
            a.GorunumStili?.Uygula(a);
            a.Tamamla(koridor);

            double kw, kh;
            // Paper width and height in millimetres; both are needed for layout.
            a.KagitBoyutlari(out kw, out kh);

            List<Gorunum> gorunumler;
            if (koridor != null)
            {
                // Corridor sections are measured without an alignment, so the window comes from
                // the section's geometry.
                gorunumler = Kesitler(koridor, a).Select(k => GorunumOlc(k, a, null)).ToList();
            }
            else
            {
                // A vertical geometry needs at least two points to count as giving design levels.
                bool duseyVar = guzergah != null && guzergah.Dusey.Count >= 2;
                // Without a corridor, only surface items, difference items and, when levels exist,
                // "#PROJE" items remain.
                a.Ogeler.RemoveAll(o => !o.YuzeyMi && !o.FarkMi && (o.Kaynak != "#PROJE" || !duseyVar));
                // Stations with neither a design level nor any surface piece would draw an empty
                // grid, so they are dropped.
                gorunumler = GuzergahKesitleri(guzergah, a).Select(k => GorunumOlc(k, a, guzergah)).Where(g => g.ProjeNoktasi || g.Yuzeyler.Count > 0).ToList();
            }
            // Pagination runs before any drawing because every page's title block shows the total
            // page count.
            List<List<Gorunum>> sayfalar = Yerlestir(gorunumler, a, kw, kh);
            // The title name falls back from the corridor name to its alignment name, or to the
            // alignment's name when there is no corridor.
            string ad = koridor != null ? (string.IsNullOrWhiteSpace(koridor.Ad) ? koridor.GuzergahAdi : koridor.Ad) : (guzergah?.Ad ?? "");

            List<Pafta> sonuc = new List<Pafta>();
            for (int i = 0; i < sayfalar.Count; i++)
            {
                Pafta p = new Pafta { Genislik = kw, Yukseklik = kh, No = i + 1, Toplam = sayfalar.Count };
                // The frame is drawn first, then views in page order. The Km of each view is
                // recorded in the page's list.
                CerceveVeAntet(p, a, ad, sayfalar[i]);
                foreach (Gorunum g in sayfalar[i])
                {
                    GorunumCiz(p, g, a);
                    p.Kilometreler.Add(g.Kesit.Km);
                }
                sonuc.Add(p);
            }
            return sonuc;
        }

        /// <summary>Bir enkesitin görünüm penceresini ve kâğıttaki boyutlarını ölçer.</summary>
        static Gorunum GorunumOlc(KoridorKesiti k, KesitPaftaAyari a, GuzergahNesnesi guzergah)
        {
            // Geometry gathers the usable point positions and their path points; these set the
            // window and heights when there is no alignment.
            List<PointD> geometri = k.Konumlar.Where(k.Kullanilir)
                .Select(n => n.Konum).ToList();
            foreach (NoktaKonumu n in k.Konumlar.Where(k.Kullanilir).Where(n => n.Yol != null))
            {
                geometri.AddRange(n.Yol);
            }

            double xmin, xmax;
            // Alignment stations use fixed widths from the settings, each at least 0.5 m on either
            // side.
            if (guzergah != null)
            {
                xmin = -Math.Max(0.5, a.SolGenislik);
                xmax = Math.Max(0.5, a.SagGenislik);
            }
            else
            {
                // Corridor windows span the geometry plus KesitPayi, or ±5 m before the margin
                // when there is no geometry.
                xmin = (geometri.Count > 0 ? geometri.Min(p => p.X) : -5.0) - a.KesitPayi;
                xmax = (geometri.Count > 0 ? geometri.Max(p => p.X) : 5.0) + a.KesitPayi;
            }
            // Terrain adds its points inside the window plus its interpolated levels at both
            // edges, so the grid covers the terrain line.
            List<double> kotlar = geometri.Select(p => p.Y).ToList();
            if (k.Arazi != null)
            {
                kotlar.AddRange(k.Arazi.Where(p => p.X >= xmin && p.X <= xmax).Select(p => p.Y));
                kotlar.Add(TipKesitHesap.AraziKotu(k.Arazi, xmin));
                kotlar.Add(TipKesitHesap.AraziKotu(k.Arazi, xmax));
            }
            // The horizontal grid step; the window edges snap outward to it. Example: step 2 and
            // xmin -13.4 give Xmin -14.
            double olcek = Adim(a.YatayOlcek, a.IzgaraAraligi);
            Gorunum g = new Gorunum
            {
                Kesit = k,
                ProjeNoktasi = guzergah != null && DuseyGeometri.KotAl(guzergah.Dusey, k.Km) != null,
                Xmin = Math.Floor(xmin / olcek) * olcek,
                Xmax = Math.Ceiling(xmax / olcek) * olcek
            };
            // The larger absolute window edge plus 1 m is passed to KoridorHesap.YuzeyKesiti.
            double donmeSiniri = Math.Max(Math.Abs(g.Xmin), Math.Abs(g.Xmax)) + 1;
            foreach (KesitOgesi o in a.Ogeler.Where(o => o.YuzeyMi))
            {
                YuzeyNesnesi y = YuzeyBul(o.YuzeyAdi);
                if (y == null)
                {
                    continue;
                }
                // Surface pieces are clipped to the snapped window. Pieces with fewer than two
                // points are dropped, so g.Yuzeyler only has drawable lines.
                List<List<PointD>> parcalar = KoridorHesap.YuzeyKesiti(y, k, donmeSiniri)
                    .Select(p => Kirp(p, g.Xmin, g.Xmax)).Where(p => p.Count >= 2).ToList();
                if (parcalar.Count > 0)
                {
                    g.Yuzeyler[o] = parcalar;
                    kotlar.AddRange(parcalar.SelectMany(p => p).Select(p => p.Y));
                }
            }
            // Relative 0 is the design level, so it is included to keep the design marker inside
            // the grid.
            if (g.ProjeNoktasi)
            {
                kotlar.Add(0.0);
            }
            double ymin = kotlar.Count > 0 ? kotlar.Min() : -1.0;
            double ymax = kotlar.Count > 0 ? kotlar.Max() : 1.0;
            // Spans under 1 m are widened by 0.5 m on each side so flat sections still get some
            // height.
            if (ymax - ymin < 1.0) { ymin -= 0.5; ymax += 0.5; }
            // Çizimde yazılan öğe değerleri için ızgaranın üstünde yer bırakılır.
            if (a.Ogeler.Any(o => o.Gosterim >= OgeGosterimi.CizimdeKot))
            {
                // Reserves 5 text heights, or 9 when a combined offset/level item exists,
                // converted from paper millimetres to metres at the vertical scale.
                ymax += a.YaziMm *
                    ((a.Ogeler.Any(o => o.Gosterim == OgeGosterimi.CizimdeHepsi) ? 9 : 5) * a.DuseyOlcek / 1000.0);
            }
            double izgaraOlcek = Adim(a.DuseyOlcek, a.IzgaraAraligi);
            // The bottom snaps to the absolute grid and then drops one more step; this lowest line
            // holds the M.K. label. Example: level 100.3, ymin -2.1, step 1 gives 97, so Ymin is
            // -3.3.
            double ilk = Math.Floor((k.ProjeKotu + ymin) / izgaraOlcek - 1e-9) * izgaraOlcek - izgaraOlcek;
            double son = Math.Ceiling((k.ProjeKotu + ymax) / izgaraOlcek + 1e-9) * izgaraOlcek;
            // Snapping happens in absolute levels so grid labels fall on round values. The window
            // is then stored relative to ProjeKotu again.
            g.Ymin = ilk - k.ProjeKotu;
            g.Ymax = son - k.ProjeKotu;

            List<KesitOgesi> bant = BantOgeleri(a).ToList();
            g.BantH = bant.Count * (KotSatiriH(a) + AraSatiriH(a));
            // The longest band title plus 12 characters, with 0 when there is no band item.
            int enUzun = Enumerable.Max(Enumerable.DefaultIfEmpty(bant.Select(o => (o.Baslik ?? "").Length + 12), 0));
            // The label column width is estimated from character count at the band text size, and
            // never goes below EnAzSolPay.
            g.SolPay = Math.Max(EnAzSolPay, enUzun * a.YaziMm * 0.85 * 0.58 + 3);
            g.IzgaraH = (g.Ymax - g.Ymin) * 1000.0 / a.DuseyOlcek;
            g.Tablo = AlanTablosu(k, a);
            // The top space fits either the station title or the table. The table rows use the
            // same 1.8 × YaziMm height as GorunumCiz, plus 1.5 mm.
            g.UstH = Math.Max(a.BaslikMm * 1.9, g.Tablo.Count * a.YaziMm * 1.8 + 1.5);
            // Paper width is label column plus window width at the horizontal scale plus SagPay.
            // Example: 28 m at 1/200 gives 140 mm of grid.
            g.Genislik = g.SolPay + (g.Xmax - g.Xmin) * 1000.0 / a.YatayOlcek + SagPay;
            g.Yukseklik = g.BantH + g.IzgaraH + g.UstH;
            return g;
        }

        /// <summary>Görünümleri sırayla sayfalara yerleştirir; antet bölgesine taşmamaya çalışır.
        /// Sığmayan görünüm boş bir sayfaya tek başına konur.</summary>
        static List<List<Gorunum>> Yerlestir(List<Gorunum> gorunumler, KesitPaftaAyari a, double kw, double kh)
        {
            // Usable area is the frame inset by 2 mm on each side.
            double sol = a.SolBosluk + 2, sag = kw - a.SagBosluk - 2, alt = a.AltBosluk + 2, ust = kh - a.UstBosluk - 2;
            // Without a title block these sentinels make the title-block checks below never
            // trigger.
            double antSagStart = a.Antet ? kw - a.SagBosluk - a.AntetGenislik : double.MaxValue;
            double antUstSonu = a.Antet ? a.AltBosluk + a.AntetYukseklik : double.MinValue;
            List<List<Gorunum>> sonuc = new List<List<Gorunum>>();
            List<Gorunum> sayfa = new List<Gorunum>();
            // Column layout fills columns bottom-up, left to right. Row layout fills rows
            // top-down.
            if (a.Dizilim == KesitDizilimi.SutunlarAsagidanYukari)
            {
                // x is the column's left edge, sutunX the next free height in it, sutunG its width
                // so far, and tepe its starting height.
                double x = sol, sutunX = 0, sutunG = 0, tepe = alt;
                int sutun = 0; bool bos = true;
                foreach (Gorunum g in gorunumler)
                {
                    for (int deneme = 0; deneme < 3; deneme++)
                    {
                        // A column takes the width of its widest view.
                        double sutunGenisligi = Math.Max(sutunG, g.Genislik);
                        // A column that reaches over the title block horizontally must start above
                        // it.
                        double y = x + sutunGenisligi > antSagStart ? antUstSonu + a.AraDusey : alt;
                        // An empty column needs the whole view height below the top. A started
                        // column accepts the view only if its start need not rise and the view
                        // fits on top. An empty page always accepts, so oversized views still get
                        // placed.
                        if (x + sutunGenisligi <= sag && (bos ? y + g.Yukseklik <= ust : (y <= tepe && sutunX + g.Yukseklik <= ust)) || (bos && sayfa.Count == 0))
                        {
                            // The first view sets where the column starts.
                            if (bos) { tepe = y; sutunX = tepe; }
                            g.X = x; g.Y = sutunX; g.Sutun = sutun;
                            sutunX += g.Yukseklik + a.AraDusey;
                            sutunG = sutunGenisligi; bos = false;
                            sayfa.Add(g);
                            break;
                        }
                        // On failure a started column closes and the next begins right of it; an
                        // empty column stays where it is.
                        if (!bos) { x += sutunG + a.AraYatay; sutun++; }
                        sutunG = 0; bos = true;
                        // A second failure, or no horizontal room, closes the page with its
                        // columns centred. The third attempt then lands on the empty page.
                        if (x + g.Genislik > sag || deneme == 1)
                        {
                            Ortala(sayfa, true);
                            sonuc.Add(sayfa);
                            sayfa = new List<Gorunum>(); x = sol; sutun = 0;
                        }
                    }
                }
            }
            else
            {
                // y is the top of the current row, x the next left edge, and satirY the row's
                // tallest height so far.
                double y = ust, x = sol, satirY = 0;
                int satir = 0; bool bos = true;
                foreach (Gorunum g in gorunumler)
                {
                    for (int deneme = 0; deneme < 3; deneme++)
                    {
                        // The row height grows to the tallest view in it.
                        double satirGenisligi = Math.Max(satirY, g.Yukseklik);
                        double ayakUst = y - satirGenisligi;
                        // A row whose bottom would reach the title block's top area must end left
                        // of the title block.
                        double sag2 = y - satirGenisligi < antUstSonu + a.AraDusey ? antSagStart - a.AraYatay : sag;
                        // Accepted if the row bottom stays above the bottom margin and the view
                        // fits before the right limit, or if it is the first view of an empty
                        // page.
                        if ((ayakUst >= alt && x + g.Genislik <= sag2) || (bos && sayfa.Count == 0))
                        {
                            // Y is the row top for now; SatiriHizala moves it to the row bottom.
                            g.X = x; g.Sutun = satir; g.Y = y;
                            x += g.Genislik + a.AraYatay;
                            satirY = satirGenisligi; bos = false;
                            sayfa.Add(g);
                            break;
                        }
                        if (!bos)
                        {
                            // Before moving down, every view in the finished row gets the row's
                            // bottom as its Y, so views of different heights share a base line.
                            SatiriHizala(sayfa, satir, y - satirY);
                            y -= satirY + a.AraDusey;
                            satir++;
                        }
                        x = sol; satirY = 0; bos = true;
                        // A second failure, or a view too tall for the remaining height, starts a
                        // new page at the top.
                        if (y - g.Yukseklik < alt || deneme == 1) { sonuc.Add(sayfa); sayfa = new List<Gorunum>(); y = ust; satir = 0; }
                    }
                }
                // The last row is aligned here, because no later view triggers its alignment.
                if (!bos)
                {
                    SatiriHizala(sayfa, satir, y - satirY);
                }
            }
            if (sayfa.Count > 0)
            {
                // Only column layout centres views; rows keep their left-packed positions.
                if (a.Dizilim == KesitDizilimi.SutunlarAsagidanYukari) Ortala(sayfa, true);
                sonuc.Add(sayfa);
            }
            return sonuc;
        }
        /// <summary>
        /// Centres each view in its column on the column's widest view. Example: widths 100 and 80
        /// with left edge 20 place the narrower view at 30.
        /// </summary>
        static void Ortala(List<Gorunum> pafta, bool sutunlar)
        {
            foreach (IGrouping<int, Gorunum> grup in pafta.GroupBy(g => g.Sutun))
            {
                double g = grup.Max(x => x.Genislik), x0 = grup.Min(x => x.X);
                foreach (Gorunum h in grup) h.X = x0 + (g - h.Genislik) / 2.0;
            }
        }
        /// <summary>
        /// Gives every view in the row the same bottom height.
        /// </summary>
        static void SatiriHizala(List<Gorunum> pafta, int satir, double alt)
        {
            foreach (Gorunum g in pafta.Where(g => g.Sutun == satir))
            {
                g.Y = alt;
            }
        }

        static void CerceveVeAntet(Pafta p, KesitPaftaAyari a, string ad, List<Gorunum> gorunumler)
        {
            // A light sheet border is drawn, then the inner frame at the configured margins.
            p.Dikdortgen(0, 0, p.Genislik, p.Yukseklik, Color.FromArgb(200, 200, 200), 0.10);
            double x0 = a.SolBosluk, y0 = a.AltBosluk, x1 = p.Genislik - a.SagBosluk, y1 = p.Yukseklik - a.UstBosluk;
            p.Dikdortgen(x0, y0, x1, y1, Color.Black, 0.5);
            if (!a.Antet) return;

            double ax = x1 - a.AntetGenislik, ah = y0 + a.AntetYukseklik;
            p.Dikdortgen(ax, y0, x1, ah, Color.Black, 0.35);
            // The title block is split into five equal rows; row 0 is the top.
            double satirH = a.AntetYukseklik / 5.0;
            for (int i = 1; i < 5; i++) p.Cizgi(Color.Black, 0.18, new PointD(ax, y0 + i * satirH), new PointD(x1, y0 + i * satirH));
            // Centre height of a row counted from the top. Example: height 40 gives row height 8,
            // so row 0 is centred at y0 + 36 and row 4 at y0 + 4.
            double Orta(int satir) { return y0 + (4 - satir) * satirH + satirH / 2.0; }

            // Text height is 42% of a row, at most 3 mm.
            double h = Math.Min(3.0, satirH * 0.42), cx = (ax + x1) / 2.0;
            p.Yazi(string.IsNullOrWhiteSpace(a.Kurum) ? "" : a.Kurum, cx, Orta(0), h * 1.1, YatayHizalama.Orta, DikeyHizalama.Orta, 0, true);
            p.Yazi(a.ProjeAdi, cx, Orta(1), h, YatayHizalama.Orta, DikeyHizalama.Orta, 0, false);
            p.Yazi("ENKESİTLER - " + ad, cx, Orta(2), h * 1.1, YatayHizalama.Orta, DikeyHizalama.Orta, 0, true);

            // Row 3 is split at 45% of the width: scale on the left, page Km range on the right.
            double ortaDikey = ax + a.AntetGenislik * 0.45;
            p.Cizgi(Color.Black, 0.18, new PointD(ortaDikey, y0 + satirH), new PointD(ortaDikey, y0 + 2 * satirH));
            // Equal scales print once; otherwise horizontal and vertical scales print separately.
            string olcek = Math.Abs(a.YatayOlcek - a.DuseyOlcek) < 1e-9 ? "Ölçek: 1/" + S(a.YatayOlcek, 0) : "Ölçek: Y 1/" + S(a.YatayOlcek, 0) + "  D 1/" + S(a.DuseyOlcek, 0);
            p.Yazi(olcek, ax + 2, Orta(3), h, YatayHizalama.Sol, DikeyHizalama.Orta, 0, false);
            if (gorunumler.Count > 0)
            {
                // The Km range covers only this page's stations.
                p.Yazi("Km: " + GuzergahNesnesi.KmMetni(gorunumler.Min(g => g.Kesit.Km), 3) + " - " + GuzergahNesnesi.KmMetni(gorunumler.Max(g => g.Kesit.Km), 3), ortaDikey + 2, Orta(3), h, YatayHizalama.Sol, DikeyHizalama.Orta, 0, false);
            }

            // The bottom row is split at 40% and 68% into page number, date and drafter fields.
            double m = ax + a.AntetGenislik * 0.40, n = ax + a.AntetGenislik * 0.68;
            p.Cizgi(Color.Black, 0.18, new PointD(m, y0), new PointD(m, y0 + satirH));
            p.Cizgi(Color.Black, 0.18, new PointD(n, y0), new PointD(n, y0 + satirH));
            p.Yazi("Enkesit Paftası: " + p.No + " / " + p.Toplam, ax + 2, Orta(4), h, YatayHizalama.Sol, DikeyHizalama.Orta, 0, true);
            // Today's date with invariant culture in day.month.year form.
            p.Yazi("Tarih: " + DateTime.Today.ToString("dd.MM.yyyy", Inv), m + 2, Orta(4), h, YatayHizalama.Sol, DikeyHizalama.Orta, 0, false);
            p.Yazi("Çizen: " + a.Cizen, n + 2, Orta(4), h, YatayHizalama.Sol, DikeyHizalama.Orta, 0, false);
        }

        static void GorunumCiz(Pafta p, Gorunum g, KesitPaftaAyari a)
        {
            KoridorKesiti k = g.Kesit;
            // The band sits at the bottom, the grid starts above it, and the label column is to
            // its left.
            double gx0 = g.X + g.SolPay, gy0 = g.Y + g.BantH;
            // Maps window metres to paper millimetres: offset from Xmin at the horizontal scale,
            // height from Ymin at the vertical scale.
            PointD ekran(PointD q)
            {
                return new PointD(gx0 + (q.X - g.Xmin) * 1000.0 / a.YatayOlcek,
                                  gy0 + (q.Y - g.Ymin) * 1000.0 / a.DuseyOlcek);
            }
            double gx1 = gx0 + (g.Xmax - g.Xmin) * 1000.0 / a.YatayOlcek;
            double gy1 = gy0 + g.IzgaraH;
            // Monochrome output turns every line and text colour black.
            Color renk(Color r) { return a.Renkli ? r : Color.Black; }
            // Dolgular oranla açılarak tonlanır; renksiz baskıda griye çevrilir.
            Color ton(Color r, double oran)
            {
                // The colour is lightened toward white by the ratio: channel 0 at ratio 0.2
                // becomes 204. Greyscale uses the channel average.
                if (!a.Renkli) { int gri = (int)(255 - (255 - (r.R + r.G + r.B) / 3.0) * oran); return Color.FromArgb(gri, gri, gri); }
                return Color.FromArgb((int)(255 - (255 - r.R) * oran), (int)(255 - (255 - r.G) * oran), (int)(255 - (255 - r.B) * oran));
            }
            KesitStili s = a.KesitStili ?? KesitStili.Varsayilan;
            List<NoktaKonumu> kullanilan = k.Konumlar.Where(k.Kullanilir).ToList();
            // Grid steps are recomputed with the same inputs GorunumOlc used, so lines fall on the
            // snapped window edges.
            double aday = Adim(a.YatayOlcek, a.IzgaraAraligi), yaday = Adim(a.DuseyOlcek, a.IzgaraAraligi);
            Color tg = Color.FromArgb(190, 190, 190);

            if (a.Izgara)
            {
                for (double u = g.Xmin; u <= g.Xmax + 1e-9; u += aday)
                {
                    double x = ekran(new PointD(u, 0)).X; p.Cizgi(tg, 0.10, new PointD(x, gy0), new PointD(x, gy1));
                }
                for (double w = g.Ymin; w <= g.Ymax + 1e-9; w += yaday)
                {
                    double y = ekran(new PointD(0, w)).Y; p.Cizgi(tg, 0.10, new PointD(gx0, y), new PointD(gx1, y));
                }
            }
            // İlk ızgara kotu yazılmaz; yerine M.K. etiketi gelir.
            for (double w = g.Ymin + yaday; w <= g.Ymax + 1e-9; w += yaday)
            {
                // Labels are absolute levels right-aligned 1.2 mm left of the grid.
                p.Yazi(S(k.ProjeKotu + w, 2), gx0 - 1.2, ekran(new PointD(0, w)).Y, a.YaziMm * 0.85, YatayHizalama.Sag, DikeyHizalama.Orta, 0, false);
            }
            p.Dikdortgen(gx0, gy0, gx1, gy1, Color.Black, 0.25);
            // The datum is the absolute level of the lowest grid line.
            p.Yazi("M.K.= " + S(k.ProjeKotu + g.Ymin, 2), g.X + 1, gy0 + 1, a.YaziMm * 0.85, YatayHizalama.Sol, DikeyHizalama.Alt, 0, false);

            // Kazı/dolgu alanları KoridorHesap.AlanHesapla parçalarıyla, görünüme kırpılarak taranır.
            if (a.KaziDolguTarama && k.Arazi != null)
            {
                List<PointD> zarf = KoridorHesap.Zarf(k.Parcalar().Select(x => x.Noktalar), false);
                List<AlanParcasi> ham = new List<AlanParcasi>();
                double kazi, dolgu;
                KoridorHesap.AlanHesapla(k.Arazi, zarf, out kazi, out dolgu, ham);
                foreach (AlanParcasi dilim in ham)
                {
                    // Fill gets two percentage points more than cut. Corners are clamped into the
                    // window, so parts outside flatten onto its border.
                    p.Dolgular.Add(new PaftaDolgu
                    {
                        Renk = ton(dilim.Kazi ? s.KaziRenk : s.DolguRenk, (s.TaramaYogunlugu + (dilim.Kazi ? 0 : 2)) / 100.0),
                        Noktalar = dilim.Koseler.Select(q => ekran(Kirp(q, g))).ToList()
                    });
                }
            }
            // Malzeme alanları platformdaki sırayla, görünüme kırpılarak doldurulur.
            if (a.MalzemeAlanlari && k.Platform != null && k.Platform.Malzemeler != null)
            {
                foreach (MalzemeAlani alan in k.Platform.Malzemeler)
                {
                    // Materials without a polygon for these positions are skipped.
                    List<PointD> poligon = MalzemeHesap.Cokgen(alan, kullanilan);
                    if (poligon == null) continue;
                    p.Dolgular.Add(new PaftaDolgu
                    {
                        Renk = ton(alan.Renk, s.MalzemeYogunlugu / 100.0),
                        Noktalar = poligon.Select(q => ekran(Kirp(q, g))).ToList()
                    });
                }
            }

            // Eksen çizgisi kesikli çizilir; CL yazısı ızgaranın üstüne gelir.
            if (s.EksenGoster && g.Xmin <= 0 && 0 <= g.Xmax)
            {
                double x = ekran(new PointD(0, 0)).X;
                // The axis line goes 1.5 mm past the grid top, up to the CL text at 2 mm.
                p.Cizgiler.Add(new PaftaCizgi { Renk = renk(s.EksenRenk), KalinlikMm = 0.18, Kesikli = true, Noktalar = { new PointD(x, gy0), new PointD(x, gy1 + 1.5) } });
                p.Yazi("CL", x, gy1 + 2, a.YaziMm, YatayHizalama.Orta, DikeyHizalama.Alt, 0, true, renk(s.EksenRenk));
            }
            // Arazi çizgisi görünüm sınırlarında kesilerek çizilir.
            if (k.Arazi != null)
            {
                PaftaCizgi arazi = new PaftaCizgi { Renk = renk(s.AraziRenk), KalinlikMm = Math.Max(0.05, s.AraziKalinlik) };
                // The terrain starts and ends at its interpolated levels on the window edges, with
                // only strictly inner points between.
                arazi.Noktalar.Add(ekran(new PointD(g.Xmin, TipKesitHesap.AraziKotu(k.Arazi, g.Xmin))));
                foreach (PointD q in k.Arazi.Where(q => q.X > g.Xmin && q.X < g.Xmax))
                {
                    arazi.Noktalar.Add(ekran(q));
                }
                arazi.Noktalar.Add(ekran(new PointD(g.Xmax, TipKesitHesap.AraziKotu(k.Arazi, g.Xmax))));
                p.Cizgiler.Add(arazi);
            }
            // Seçili yüzeylerin kesit parçaları; başlık son noktanın yanına yazılır.
            foreach (KesitOgesi o in a.Ogeler.Where(o => o.YuzeyMi && g.Yuzeyler.ContainsKey(o)))
            {
                Color oc = renk(o.Renk);
                List<List<PointD>> hatlar = g.Yuzeyler[o];
                foreach (List<PointD> parca in hatlar)
                {
                    p.Cizgiler.Add(new PaftaCizgi { Renk = oc, KalinlikMm = Math.Max(0.05, s.AraziKalinlik), Noktalar = parca.Select(ekran).ToList() });
                }
                // The title goes next to the last point of the last piece; the pieces are never
                // empty after clipping in GorunumOlc.
                PointD son = ekran(hatlar.Last().Last());
                p.Yazi(o.Baslik, son.X - 0.6, son.Y + 0.6, a.YaziMm * 0.8, YatayHizalama.Sag, DikeyHizalama.Alt, 0, false, oc);
            }
            // Eksende proje kotu işareti: üçgen ve yatay çizgi.
            if (g.ProjeNoktasi && g.Xmin <= 0 && 0 <= g.Xmax)
            {
                PointD q = ekran(new PointD(0, 0)); Color r = renk(s.ProjeRenk);
                // A closed triangle with its apex on the design point and a 2.4 mm base 1.8 mm
                // above it, plus a 6 mm horizontal line.
                p.Cizgiler.Add(new PaftaCizgi { Renk = r, KalinlikMm = 0.25, Kapali = true, Noktalar = { q, new PointD(q.X - 1.2, q.Y + 1.8), new PointD(q.X + 1.2, q.Y + 1.8) } });
                p.Cizgi(r, 0.25, new PointD(q.X - 3, q.Y), new PointD(q.X + 3, q.Y));
            }
            // Platform parçaları kod setindeki kalınlıklarla çizilir.
            foreach (NoktaKonumu n in kullanilan)
            {
                // Part segments are clamped into the window. The second part is a single segment
                // from its previous point to the position.
                if (n.ParcaVar) p.Cizgiler.Add(new PaftaCizgi { Renk = renk(KesitNoktasi.ParcaRengi(n.ParcaKodu)), KalinlikMm = KodSetiStili.Kalinlik(n.ParcaKodu, s.ParcaKalinlik), Noktalar = n.ParcaNoktalari().Select(q => ekran(Kirp(q, g))).ToList() });
                if (n.IkinciParcaVar) p.Cizgiler.Add(new PaftaCizgi { Renk = renk(KesitNoktasi.ParcaRengi(n.IkinciParcaKodu)), KalinlikMm = KodSetiStili.Kalinlik(n.IkinciParcaKodu, s.ParcaKalinlik), Noktalar = { ekran(n.IkinciOnceki.Value), ekran(n.Konum) } });
            }

            // Çizimde gösterilen öğelerin değerleri noktaların üstüne dikey yazılır; sık noktalar atlanır.
            double yazi = a.YaziMm * 0.85;
            foreach (KesitOgesi o in a.Ogeler.Where(o => o.Gosterim >= OgeGosterimi.CizimdeKot))
            {
                Color oc = renk(OgeRengi(o, s));
                double son = double.NegativeInfinity;
                foreach (OgeDegeri d in OgeDegerleri(o, g, kullanilan))
                {
                    PointD q = d.Nokta; PointD e = ekran(q);
                    // A label closer than 1.25 text heights on paper to the last kept one is
                    // skipped, so the first of a close group wins.
                    if (e.X - son < yazi * 1.25) continue;
                    son = e.X;
                    // Offset-only mode prints X, level mode prints the level or difference, and
                    // any other mode prints both.
                    string yazi2 = o.Gosterim == OgeGosterimi.CizimdeMesafe
                        ? S(q.X) : o.Gosterim == OgeGosterimi.CizimdeKot ? d.Kot : S(q.X) + " / " + d.Kot;
                    p.Cizgi(oc, 0.10, e, new PointD(e.X, e.Y + 1));
                    p.Yazi(yazi2, e.X, e.Y + 1.3, yazi, YatayHizalama.Sol, DikeyHizalama.Orta, 90, false, oc);
                }
            }

            // İstasyon etiketi ızgaranın üstünde, solda.
            string km = "Km " + GuzergahNesnesi.KmMetni(k.Km, 3);
            // The station title sits 0.8 text heights above the grid, aligned with the grid's left
            // edge.
            p.Yazi(km, gx0, gy1 + a.YaziMm * 0.8, a.BaslikMm, YatayHizalama.Sol, DikeyHizalama.Alt, 0, true);

            // Alan tablosu ızgaranın üstünde, sağ kenara dayalı.
            if (g.Tablo.Count > 0)
            {
                double ss = a.YaziMm * 1.8;
                // Column widths come from the widest text scaled by text height, plus 1.6 text
                // heights of padding.
                double sol = g.Tablo.Max(t => PdfYazici.Genislik(t.Key, false)) * yazi + yazi * 1.6;
                double sag = g.Tablo.Max(t => PdfYazici.Genislik(t.Value, false)) * yazi + yazi * 1.6;
                double tx1 = gx1, tx0 = tx1 - sag - sol;
                // The table rests 0.8 mm above the grid, with rows of 1.8 × YaziMm matching UstH.
                double ty0 = gy1 + 0.8, ty1 = ty0 + g.Tablo.Count * ss;
                p.Dikdortgen(tx0, ty0, tx1, ty1, Color.Black, 0.25);
                p.Cizgi(Color.Black, 0.18, new PointD(tx0 + sol, ty0), new PointD(tx0 + sol, ty1));
                for (int i = 0; i < g.Tablo.Count; i++)
                {
                    // Rows fill from the top down; row i is centred half a row below its top line.
                    double iy = ty1 - (i * ss) - ss / 2.0;
                    if (i > 0) p.Cizgi(Color.Black, 0.10, new PointD(tx0, ty1 - i * ss), new PointD(tx1, ty1 - i * ss));
                    p.Yazi(g.Tablo[i].Key, tx0 + yazi * 0.8, iy, yazi, YatayHizalama.Sol, DikeyHizalama.Orta);
                    p.Yazi(g.Tablo[i].Value, tx1 - yazi * 0.8, iy, yazi, YatayHizalama.Sag, DikeyHizalama.Orta);
                }
            }

            List<KesitOgesi> bant = BantOgeleri(a).ToList();
            if (bant.Count == 0) return;
            double ksh = KotSatiriH(a), ash = AraSatiriH(a);
            // bt starts at the band top and moves down by two rows per item.
            double bt = g.Y + g.BantH;
            p.Cizgi(Color.Black, 0.25, new PointD(g.X, bt), new PointD(gx1, bt));
            // Vertical band borders run at the view's left edge, the grid's left edge and the
            // grid's right edge.
            p.Cizgi(Color.Black, 0.25, new PointD(g.X, g.Y), new PointD(g.X, bt));
            p.Cizgi(Color.Black, 0.25, new PointD(gx0, g.Y), new PointD(gx0, bt));
            p.Cizgi(Color.Black, 0.25, new PointD(gx1, g.Y), new PointD(gx1, bt));
            foreach (KesitOgesi o in bant)
            {
                // Terrain values are always black in the band, whatever the style.
                Color oc = renk(o.Kaynak == "#ARAZI" ? Color.Black : OgeRengi(o, s));
                // Each item has a level row (b0 to ust) and an offset row below it (ust to alt).
                double b0 = bt, ust = bt - ksh, alt = ust - ash;
                p.Cizgi(Color.Black, 0.18, new PointD(g.X, ust), new PointD(gx1, ust));
                p.Cizgi(Color.Black, 0.25, new PointD(g.X, alt), new PointD(gx1, alt));
                p.Yazi(o.FarkMi ? o.Baslik : o.Baslik + " Kotu", g.X + 1, (b0 + ust) / 2.0, yazi, YatayHizalama.Sol, DikeyHizalama.Orta);
                p.Yazi(o.Baslik + " Ara Mesafe", g.X + 1, (ust + alt) / 2.0, yazi, YatayHizalama.Sol, DikeyHizalama.Orta);
                // Birbirine çok yakın değerler ekrandaki aralıklarına göre elenir.
                List<OgeDegeri> degerler = new List<OgeDegeri>();
                double son = double.NegativeInfinity;
                foreach (OgeDegeri d in OgeDegerleri(o, g, kullanilan))
                {
                    double ax = ekran(new PointD(d.Nokta.X, 0)).X;
                    // The same spacing rule as the in-grid labels, applied to horizontal paper
                    // positions only.
                    if (ax - son < yazi * 1.25) continue;
                    son = ax;
                    degerler.Add(d);
                }
                foreach (OgeDegeri d in degerler)
                {
                    double x = ekran(new PointD(d.Nokta.X, 0)).X;
                    p.Cizgi(Color.FromArgb(150, 150, 150), 0.10, new PointD(x, alt), new PointD(x, b0));
                    p.Yazi(d.Kot, x - 0.3, (b0 + ust) / 2.0, yazi, YatayHizalama.Orta, DikeyHizalama.Alt, 90, false, oc);
                    p.Yazi(S(d.Nokta.X), x - 0.3, (ust + alt) / 2.0, yazi, YatayHizalama.Orta, DikeyHizalama.Alt, 90, false, oc);
                }
                // The next item's rows start under this one.
                bt = alt;
            }
        }

        /// <summary>
        /// Clamps a point into the window on both axes.
        /// </summary>
        static PointD Kirp(PointD q, Gorunum g)
        {
            return new PointD(Math.Max(g.Xmin, Math.Min(g.Xmax, q.X)), Math.Max(g.Ymin, Math.Min(g.Ymax, q.Y)));
        }

        /// <summary>Hattı xmin-xmax aralığına kırpar; aralıktan ilk çıkışta durur.</summary>
        static List<PointD> Kirp(List<PointD> hat, double xmin, double xmax)
        {
            // Points left of the window are skipped until the first point inside.
            List<PointD> sonuc = new List<PointD>();
            for (int i = 0; i < hat.Count; i++)
            {
                PointD q = hat[i];
                if (q.X >= xmin && q.X <= xmax)
                {
                    // When entering from the left, the crossing at xmin is added before the first
                    // inside point.
                    if (sonuc.Count == 0 && i > 0 && hat[i - 1].X < xmin) sonuc.Add(Ara(hat[i - 1], q, xmin));
                    sonuc.Add(q);
                }
                else if (q.X > xmax)
                {
                    // The first point past xmax ends the result: the crossing at xmax is added
                    // when coming from inside, otherwise nothing.
                    if (i > 0 && hat[i - 1].X < xmax)
                    {
                        // A segment that spans the whole window yields just its two crossings at
                        // xmin and xmax.
                        if (hat[i - 1].X < xmin) sonuc.Add(Ara(hat[i - 1], q, xmin));
                        sonuc.Add(Ara(hat[i - 1], q, xmax));
                        break;
                    }
                    else break;
                }
            }
            return sonuc;
        }

        /// <summary>
        /// Linear interpolation at x. Example: (0,1) to (4,3) at x=1 gives 1.5. A vertical segment
        /// returns the first point's Y.
        /// </summary>
        static PointD Ara(PointD a, PointD b, double x)
        {
            return Math.Abs(b.X - a.X) < 1e-12 ? new PointD(x, a.Y) :
                new PointD(x, a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X));
        }
    }
}
