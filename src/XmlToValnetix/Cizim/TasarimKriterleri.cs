/*
 * Keeps a speed-indexed table of design criteria rows and checks a route against it. The presets
 * build rows from road speed and side-friction pairs or from railway cant limits, with each value
 * worked out by formula and rounded up. Denetle takes the row for the given speed from Satir. It
 * then checks curve radius, spiral length and intermediate tangent length on the route pieces,
 * followed by cant and its change along the cant rows. The route's cant setting and the table's
 * cant unit decide whether road or railway rules apply, and the violations come back sorted by
 * chainage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>Hıza göre tasarım kriterleri tablosu; güzergahı bu tabloya göre denetler.</summary>
    public class TasarimKriterleri : CizimStili
    {
        /// <summary>Tablonun bulunduğu ÖZELLIKLER sayfası.</summary>
        public const string TabloK = "Tablo";

        /// <summary>Dever birimi: mm ya da yüzde.</summary>
        [Category(TabloK), DisplayName("Dever Birimi"), TypeConverter(typeof(TurkceEnumConverter))]
        public DeverBirimi DeverBirimi { get; set; }

        public override string TurAdi => "Tasarım Kriterleri";

        public override IEnumerable<StilSekmesi> Sekmeler =>
            new[] { new StilSekmesi(TabloK, TabloK,
                "Satırları düzenlemek için \"Satırlar\"daki ... düğmesine basın. Güzergaha Özellikler'den Tasarım Kriterleri ve Tasarım Hızı verilir.") };

        /// <summary>
        /// Railway rows round the radius up to 10 m, the spiral to 5 m and the no-spiral radius to
        /// 100 m. For the first preset at 100 km/h: radius 11.8·100²/(150+100)=472 gives 480 m;
        /// spiral max(150/2.5=60, 100·150/(3.6·35)≈119) gives 120 m; tangent 0.4·100=40 m;
        /// no-spiral radius 11.8·100²/30≈3933 gives 4000 m.
        /// </summary>
        public override IEnumerable<CizimStili> HazirStiller() =>
            new CizimStili[]
            {
                Hazir<TasarimKriterleri>("Demiryolu (Normal Hat)",
                    "TCDD normal hat; dever 150 mm, eksik dever 100 mm, fazlalık 70 mm, rampa 1:400, 35 mm/sn.",
                    s => s.Satirlar = DemiryoluSatirlari(
                        new[] { 40.0, 60.0, 80.0, 100.0, 120.0, 140.0, 160.0, 200.0 },
                        v => 150.0, v => 100.0, 70.0, 2.50, 35.0)),
                Hazir<TasarimKriterleri>("Demiryolu (EN 13803)",
                    "EN 13803 önerilen sınırlar; dever 160 mm, eksiklik 130/100 mm, fazlalık 110 mm, rampa 2,25 mm/m, 50 mm/sn.",
                    s => s.Satirlar = DemiryoluSatirlari(
                        new[] { 40.0, 60.0, 80.0, 100.0, 120.0, 140.0, 160.0, 200.0, 250.0 },
                        v => 160.0, v => v <= 160.0 ? 130 : 100.0, 110.0, 2.25, 50.0)),
                Hazir<TasarimKriterleri>("Karayolu (e = %8)",
                    "KGM yaklaşımı; en büyük dever %8, f 0,16–0,10.",
                    s => {
                        // Road presets must switch to percent, because Denetle runs the road cant
                        // checks only when the unit is percent.
                        s.DeverBirimi = DeverBirimi.Yuzde;
                        var f = new Dictionary<double, double> { { 50, .16 }, { 60, .15 }, { 70, .14 }, { 80, .14 }, { 90, .13 }, { 100, .12 }, { 110, .11 }, { 120, .10 } };
                        // Road rows round the radius and spiral up to 5 m and leave the tangent at
                        // 0, which turns the tangent check off. At 50 km/h with f = 0.16:
                        // 50²/(127·(0.08+0.16))≈82 gives 85 m; spiral 50·0.6=30 m; relative slope
                        // GoreliEgim(50)=0.65.
                        s.Satirlar = KarayoluSatirlari(f, 8.0);
                    }),
                Hazir<TasarimKriterleri>("Karayolu (AASHTO, e = %8)",
                    "AASHTO; en büyük dever %8, f ve Δ AASHTO tablolarından.",
                    s => {
                        s.DeverBirimi = DeverBirimi.Yuzde;
                        var f = new Dictionary<double, double> { { 30, .28 }, { 40, .23 }, { 50, .19 }, { 60, .17 }, { 70, .15 }, { 80, .14 }, { 90, .13 }, { 100, .12 }, { 110, .11 }, { 120, .09 }, { 130, .08 } };
                        s.Satirlar = KarayoluSatirlari(f, 8.0);
                    }),
            };

        /// <summary>Hıza göre en büyük göreli kenar eğimi (%); tablo değerleri arasında doğrusal interpolasyon yapılır.</summary>
        public static double GoreliEgim(double hiz)
        {
            // Rows are speed and limit pairs in ascending speed, and the search depends on that
            // order. Example: 45 lies between 40 (0.70) and 50 (0.65), giving
            // 0.70−0.05·5/10=0.675. Speeds up to 20 give 0.80, and speeds above 130 give 0.35.
            var t = new[,] { { 20.0, .80 }, { 30, .75 }, { 40, .70 }, { 50, .65 }, { 60, .60 }, { 70, .55 }, { 80, .50 }, { 90, .47 }, { 100, .44 }, { 110, .41 }, { 120, .38 }, { 130, .35 } };
            if (hiz <= t[0, 0]) return t[0, 1];
            for (int i = 1; i < t.GetLength(0); i++)
                if (hiz <= t[i, 0])
                    return t[i - 1, 1] + (t[i, 1] - t[i - 1, 1]) * (hiz - t[i - 1, 0]) / (t[i, 0] - t[i - 1, 0]);
            return t[t.GetLength(0) - 1, 1];
        }

        /// <summary>Hız ve yanal sürtünme katsayısı çiftlerinden, verilen en büyük deverle karayolu kriter satırları üretir.</summary>
        private static List<TasarimKriteriSatiri> KarayoluSatirlari(Dictionary<double, double> f, double emax) =>
            f.Select(kv => new TasarimKriteriSatiri
            {
                Hiz = kv.Key,
                EnKucukYaricap = Math.Ceiling(kv.Key * kv.Key / (127.0 * (emax / 100.0 + kv.Value)) / 5) * 5,
                EnKucukSpiral = Math.Ceiling(kv.Key * 0.6 / 5) * 5,
                EnKucukDogru = 0,
                EnBuyukDever = emax,
                YanSurtunmeKatsayisi = kv.Value,
                EnBuyukGoreliEgim = GoreliEgim(kv.Key),
            }).ToList();

        /// <summary>Verilen hızlar için dever, dever eksikliği, fazlalığı, rampa eğimi ve dever değişim hızından demiryolu kriter satırları üretir.</summary>
        private static List<TasarimKriteriSatiri> DemiryoluSatirlari(double[] hizlar,
            Func<double, double> dever, Func<double, double> eksiklik, double fazlalik, double rampaEgimi, double degisimHizi) =>
            hizlar.Select(v => new TasarimKriteriSatiri
            {
                Hiz = v,
                EnKucukYaricap = Math.Ceiling(11.8 * v * v / (dever(v) + eksiklik(v)) / 10) * 10,
                EnKucukSpiral = Math.Ceiling(Math.Max(dever(v) / rampaEgimi, v * dever(v) / (3.6 * degisimHizi)) / 5) * 5,
                EnKucukDogru = Math.Ceiling(0.4 * v / 5) * 5,
                EnBuyukDever = dever(v),
                SpiralsizYaricap = Math.Ceiling(11.8 * v * v / 30.0 / 100) * 100,
                DeverEksikligi = eksiklik(v),
                DeverFazlaligi = fazlalik,
                EnBuyukRampaEgimi = rampaEgimi,
                EnBuyukDeverDegisimi = degisimHizi,
            }).ToList();

        /// <summary>
        /// Gives this copy its own row objects by copying each row with Kopyala. If the copied list
        /// comes back null, an empty list is used instead.
        /// </summary>
        protected override void IcerigiKopyala() =>
            Satirlar = StilListesi.ListeKopyala(Satirlar, s => s.Kopyala()) ?? new List<TasarimKriteriSatiri>();

        /// <summary>Verilen hızın geçerli kriter satırı: hızdan büyük ya da eşit ilk satır, hiçbiri değilse sonuncu.</summary>
        public TasarimKriteriSatiri Satir(double hiz)
        {
            // Null rows are dropped and the rest are sorted, so the table need not be kept in
            // order. With rows 80 and 100, speed 90 picks 100, and a speed above every row picks
            // the fastest row. An empty table gives null, and Denetle then reports nothing.
            var s = Satirlar.Where(x => x != null).OrderBy(x => x.Hiz).ToList();
            return s.FirstOrDefault(x => x.Hiz >= hiz - 1e-9) ?? s.LastOrDefault();
        }

        /// <summary>Güzergahın tasarım kriterlerine uymayan yerleri: kurp yarıçapı, spiral ve ara doğru boyu (metrik), dever ve eğim değişimi (ikisi de).</summary>
        public List<KriterIhlali> Denetle(GuzergahNesnesi g, double hiz)
        {
            // Numbers in messages show at most two decimals with a point separator, whatever the
            // current culture.
            string S(double x) => x.ToString("0.##", CultureInfo.InvariantCulture);
            var liste = new List<KriterIhlali>();
            var satir = Satir(hiz);
            if (satir == null || g == null) return liste;
            var parcalar = g.Parcalar;
            for (int i = 0; i < parcalar.Count; i++)
            {
                var p = parcalar[i];
                // Each limit check is skipped when its table value is zero or less. The 1e-6
                // margin keeps values equal to the limit from being flagged.
                if (p.Tip == GuzergahParcaTipi.Kurp && satir.EnKucukYaricap > 0 && p.YaricapBaslangic < satir.EnKucukYaricap - 1e-6)
                    liste.Add(new KriterIhlali { Km = p.BaslangicKm, Parca = i, Metin = "Kurp yarıçapı " + S(p.YaricapBaslangic) + " m < " + S(satir.EnKucukYaricap) + " m" });
                if (p.Tip == GuzergahParcaTipi.Spiral && satir.EnKucukSpiral > 0 && p.Uzunluk < satir.EnKucukSpiral - 1e-6)
                    liste.Add(new KriterIhlali { Km = p.BaslangicKm, Parca = i, Metin = "Spiral boyu " + S(p.Uzunluk) + " m < " + S(satir.EnKucukSpiral) + " m" });
                // Only tangents that lie between two pieces are checked; the first and last pieces
                // of the route never get a length check.
                if (p.Tip == GuzergahParcaTipi.Dogru && satir.EnKucukDogru > 0 && i > 0 && i < parcalar.Count - 1 && p.Uzunluk < satir.EnKucukDogru - 1e-6)
                    liste.Add(new KriterIhlali { Km = p.BaslangicKm, Parca = i, Metin = "Ara doğru " + S(p.Uzunluk) + " m < " + S(satir.EnKucukDogru) + " m" });
                // This runs independently of the radius check above, so one curve can produce two
                // violations.
                if (p.Tip == GuzergahParcaTipi.Kurp && satir.SpiralsizYaricap > 0 && p.YaricapBaslangic < satir.SpiralsizYaricap - 1e-6)
                {
                    // A route end counts as a tangent, so a small-radius curve at the start or end
                    // of the route is flagged.
                    var onceki = i > 0 ? parcalar[i - 1].Tip : GuzergahParcaTipi.Dogru;
                    var sonraki = i < parcalar.Count - 1 ? parcalar[i + 1].Tip : GuzergahParcaTipi.Dogru;
                    if (onceki == GuzergahParcaTipi.Dogru || sonraki == GuzergahParcaTipi.Dogru)
                        liste.Add(new KriterIhlali { Km = p.BaslangicKm, Parca = i, Metin = "R " + S(p.YaricapBaslangic) + " m kurp doğruya spiralsiz bağlanıyor (R < " + S(satir.SpiralsizYaricap) + " m spiral ister)" });
                }
            }
            bool yuzde = DeverBirimi == DeverBirimi.Yuzde;
            // Road cant with a mm unit skips every cant check. Railway cant with a percent unit
            // checks only the maximum, not the ramp or the change rate.
            if (g.Dever.Karayolu)
            {
                if (yuzde)
                {
                    // Karayolu: tablonun en büyük dever yüzdesini aşan satırlar gösterilir.
                    var dsatirlari = g.Dever.Satirlar;
                    if (satir.EnBuyukDever > 0)
                        foreach (var d in dsatirlari)
                        {
                            // Takes the larger of the left and right crossfall magnitudes, so
                            // superelevation in either direction is compared.
                            double e = Math.Max(Math.Abs(d.SolEgim), Math.Abs(d.SagEgim));
                            if (e > satir.EnBuyukDever + 1e-6)
                                liste.Add(new KriterIhlali { Km = d.Km, Metin = "Dever %" + S(e) + " > %" + S(satir.EnBuyukDever) });
                        }
                    if (satir.EnBuyukGoreliEgim > 0)
                    {
                        // Distance from the rotation axis to the edge: the rotated width as given
                        // when rotating about the centreline, doubled otherwise. Example: 3.5 m on
                        // the centreline, with crossfall changing from 2 to 8 % over 50 m, gives
                        // 3.5·6/50=0.42 %.
                        double da = g.Dever.DonenGenislik * (g.Dever.DonmeEkseni == DonmeEkseni.Eksen ? 1 : 2);
                        for (int i = 0; i < dsatirlari.Count - 1; i++)
                        {
                            double de = Math.Max(Math.Abs(dsatirlari[i + 1].SolEgim - dsatirlari[i].SolEgim),
                                Math.Abs(dsatirlari[i + 1].SagEgim - dsatirlari[i].SagEgim));
                            double ee = dsatirlari[i + 1].Km - dsatirlari[i].Km;
                            // Pairs with no change are skipped first, so only a real change over
                            // zero length becomes infinite and is reported as a sudden change.
                            if (de < 1e-6) continue;
                            double gin = ee < 1e-6 ? double.PositiveInfinity : da * de / ee;
                            if (gin > satir.EnBuyukGoreliEgim + 1e-6)
                                liste.Add(new KriterIhlali { Km = dsatirlari[i].Km, Metin = double.IsInfinity(gin) ? "Enine eğim ani değişiyor" : ("Göreli kenar eğimi %" + S(gin) + " > %" + S(satir.EnBuyukGoreliEgim)) });
                        }
                    }
                }
            }
            else
            {
                // The gauge is floored at 0.1 so the percent conversion never divides by zero.
                // Percent is mm/(10·gauge), so 150 mm on gauge 1.5 gives 10 %.
                double ekartman = Math.Max(0.1, g.Dever.Ekartman);
                Func<double, double> Birimli = mm => yuzde ? mm / (10.0 * ekartman) : mm;
                string e = yuzde ? " %" : " mm";
                if (satir.EnBuyukDever > 0)
                    foreach (var d in g.Dever.Satirlar)
                        if (Birimli(Math.Abs(d.Dever)) > satir.EnBuyukDever + 1e-6)
                            liste.Add(new KriterIhlali { Km = d.Km, Metin = "Dever " + S(Birimli(Math.Abs(d.Dever))) + e + " > " + S(satir.EnBuyukDever) + e });
                if (!yuzde && (satir.EnBuyukRampaEgimi > 0 || satir.EnBuyukDeverDegisimi > 0))
                {
                    var s = g.Dever.Satirlar;
                    for (int i = 0; i < s.Count - 1; i++)
                    {
                        // Signed cant makes a change of direction count in full: 100 mm cw to 100
                        // mm ccw is a 200 mm change.
                        double fark = Math.Abs(Isaretli(s[i + 1]) - Isaretli(s[i]));
                        double a = s[i + 1].Km - s[i].Km;
                        if (fark < 1e-6) continue;
                        if (a < 1e-6)
                        {
                            liste.Add(new KriterIhlali { Km = s[i].Km, Metin = "Dever " + S(fark) + " mm ani değişiyor" });
                            continue;
                        }
                        // The ramp is in mm per metre, and multiplying by hiz/3.6 turns it into mm
                        // per second. Example: 150 mm over 60 m is 2.5 mm/m, which at 100 km/h is
                        // 2.5·100/3.6≈69 mm/s. Because of the else, an interval over the ramp
                        // limit is not also reported for change rate.
                        double rampa = fark / a;
                        if (satir.EnBuyukRampaEgimi > 0 && rampa > satir.EnBuyukRampaEgimi + 1e-6)
                            liste.Add(new KriterIhlali { Km = s[i].Km, Metin = "Dever rampası " + S(rampa) + " mm/m > " + S(satir.EnBuyukRampaEgimi) + " mm/m" });
                        else if (satir.EnBuyukDeverDegisimi > 0 && rampa * hiz / 3.6 > satir.EnBuyukDeverDegisimi + 1e-6)
                            liste.Add(new KriterIhlali { Km = s[i].Km, Metin = "Dever değişim hızı " + S(rampa * hiz / 3.6) + " mm/sn > " + S(satir.EnBuyukDeverDegisimi) + " mm/sn" });
                    }
                }
            }
            // Sorting by chainage keeps entries at the same chainage in the order they were added.
            return liste.OrderBy(x => x.Km).ToList();
            // Only "ccw" is negated; any other Yon value keeps its cant positive.
            double Isaretli(DeverSatiri sa) => sa.Yon == "ccw" ? -sa.Dever : sa.Dever;
        }

        [Category(TabloK), DisplayName("Satırlar"), Description("Hıza göre sıralanır; denetimde güzergahın hızına eşit ya da büyük ilk satır kullanılır.")]
        public List<TasarimKriteriSatiri> Satirlar { get; set; } = new List<TasarimKriteriSatiri>();
    }

    /// <summary>
    /// Each of these converters only gives StilAdiConverter the style type it works with.
    /// </summary>
    public class GuzergahStiliAdiConverter : StilAdiConverter
    {
        protected override Type StilTuru => typeof(GuzergahStili);
    }

    public class GuzergahEtiketStiliAdiConverter : StilAdiConverter
    {
        protected override Type StilTuru => typeof(GuzergahEtiketStili);
    }

    public class TasarimKriterleriAdiConverter : StilAdiConverter
    {
        protected override Type StilTuru => typeof(TasarimKriterleri);
    }
}
