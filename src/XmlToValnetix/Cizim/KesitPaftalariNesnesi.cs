/*
 * Turns the cross-section sheets generated from a bound corridor or alignment into world-space
 * fill, line, polyline and text parts, laid out in rows of sheets. Paftalar builds the sheet list
 * through KesitPaftaUretici and caches it under a signature string. Parcalar caches the converted
 * parts under a second signature that embeds the first, so regenerated sheets also rebuild the
 * parts. Parcalar refreshes the per-sheet rectangles in _sinirlar, which Ciz, PaftasiGorunur,
 * IsabetEttiMi and UcNoktalariAl read, so each of them calls Parcalar first.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>Enkesit paftaları yerleşik çiziminin belirgeci.</summary>
    public class KesitPaftalariNesnesi : CizimNesnesi, IYerlesikParcaliNesne, IStilliNesne
    {
        /// <summary>
        /// Gap between neighbouring sheets in sheet millimetres, applied both horizontally and
        /// vertically and scaled by Olcek.
        /// </summary>
        private const double PaftaArasi = 30.0;

        /// <summary>
        /// The non-serialized fields are caches; a null list or signature forces a rebuild on the
        /// next call.
        /// </summary>
        [System.NonSerialized]
        private List<Pafta> _paftalar;
        [System.NonSerialized]
        private string _paftaImza;
        [System.NonSerialized]
        private List<CizimNesnesi> _parcalar;
        [System.NonSerialized]
        private string _parcaImza;
        /// <summary>
        /// World rectangles of the sheets, index-aligned with the Paftalar order; rebuilt on each
        /// Parcalar regeneration.
        /// </summary>
        [System.NonSerialized]
        private List<RectangleF> _sinirlar = new List<RectangleF>();

        [System.ComponentModel.Browsable(false)]
        public KoridorNesnesi Koridor { get; set; }
        [System.ComponentModel.Browsable(false)]
        public GuzergahNesnesi Guzergah { get; set; }
        [System.ComponentModel.Browsable(false)]
        public CizimNesnesi Kaynak => (CizimNesnesi)Koridor ?? Guzergah;

        [DisplayName("Tip")]
        [ReadOnly(true)]
        public override string Tip => "Enkesit Paftaları";

        [Category("Paftalar"), DisplayName("Koridor")]
        public string KoridorAdi => Koridor?.Ad ?? "";
        [Category("Paftalar"), DisplayName("Güzergah")]
        public string GuzergahAdi => (Koridor?.Guzergah ?? Guzergah)?.Ad ?? "";

        [Category("Paftalar"), DisplayName("Yüzeyler")]
        [Description("Kesitleri gösterilen yüzeyler (Enkesit Paftası Ayarları > Kesit Öğeleri'nden eklenir/çıkarılır).")]
        public string YuzeyAdlari => string.Join(", ", Ayar.YuzeyAdlari());

        [Category("Paftalar"), DisplayName("Kağıt / Ölçek")]
        public string KagitOlcek
        {
            get
            {
                Ayar.KagitBoyutlari(out double g, out double y);
                // The vertical ratio is appended only when the scales differ by more than 1e-9;
                // for example, horizontal 1000 and vertical 100 gives "1/1000 - 1/100", while
                // equal scales show a single ratio.
                return $"{Ayar.Kagit} {g}x{y}  1/{Ayar.YatayOlcek}" +
                       (System.Math.Abs(Ayar.YatayOlcek - Ayar.DuseyOlcek) > 1e-9 ? $" - 1/{Ayar.DuseyOlcek}" : "");
            }
        }

        [Category("Paftalar"), DisplayName("Enkesit Paftası Sayısı")]
        public int PaftaSayisi => Paftalar().Count;
        [Category("Paftalar"), DisplayName("Kesit Sayısı")]
        public int KesitSayisi => Paftalar().Sum(p => p.Kilometreler.Count);

        [Category("Paftalar"), DisplayName("Ad")]
        public string Ad { get; set; } = "Enkesitler";
        [Category("Paftalar"), DisplayName("Satırdaki Enkesit Paftası")]
        [Description("Çizimde bir satırda yan yana duran enkesit paftası sayısı; sonrakiler alttaki satıra geçer.")]
        public int SatirdakiPafta { get; set; } = 8;

        [Browsable(false)]
        public KesitPaftaAyari Ayar { get; set; } = new KesitPaftaAyari();

        [Category("Konum"), DisplayName("X")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double KonumX { get; set; }
        [Category("Konum"), DisplayName("Y")]
        [TypeConverter(typeof(OndalikDegerConverter))]
        public double KonumY { get; set; }

        /// <summary>Görünüm ve kesit stillerini verilen eşlemeyle bağlar.</summary>
        public void StilleriBagla(System.Func<CizimStili, CizimStili> bagla)
        {
            Ayar.GorunumStili = (KesitGorunumStili)bagla((CizimStili)Ayar.GorunumStili);
            Ayar.KesitStili = (KesitStili)bagla((CizimStili)Ayar.KesitStili);
        }

        public KesitPaftalariNesnesi Kopyala()
        {
            // MemberwiseClone shares the caches and references, so the caches are reset and Ayar
            // is copied separately; this keeps edits on the copy from touching the original's
            // settings or cached geometry.
            var k = (KesitPaftalariNesnesi)MemberwiseClone();
            k.Ayar = Ayar.Kopyala();
            k._paftalar = null;
            k._parcalar = null;
            k._paftaImza = k._parcaImza = null;
            k._sinirlar = new List<RectangleF>();
            k.Secili = false;
            return k;
        }

        public CizimNesnesi KopyaAl() => Kopyala();

        /// <summary>Pafta milimetresinden dünya birimine ölçek: 1/N yatay ölçekte N/1000.</summary>
        private double Olcek => System.Math.Max(1, Ayar.YatayOlcek) / 1000.0;

        /// <summary>Paftalar bağlı koridorun / güzergahın geometrisinden üretilir; imza değişmedikçe önbellekten döner.</summary>
        public List<Pafta> Paftalar()
        {
            // Clearing the signature guarantees that a source bound later does not match a stale
            // cache; the empty list is returned without being cached.
            if (Koridor == null && Guzergah == null)
            {
                _paftaImza = null;
                return new List<Pafta>();
            }
            // The corridor is updated before the signature is taken, so the signature reflects its
            // current geometry.
            Koridor?.Guncelle(false);
            // Önbellek imzası: kaynağın imzası + enkesit nesnesi ayarları.
            var imza = KesitPaftaUretici.KaynakImzasi(Koridor, Guzergah, Ayar) + "|" + Ayar.Imza();
            // A cache hit needs both an existing list and an identical signature.
            if (_paftalar != null && imza == _paftaImza)
                return _paftalar;
            _paftaImza = imza;
            _paftalar = KesitPaftaUretici.Uret(Koridor, Guzergah, Ayar);
            return _paftalar;
        }

        /// <summary>Paftalar dünya koordinatlarında tarama, çizgi ve yazı parçalarına açılır; bir satırda
        /// <see cref="SatirdakiPafta"/> kadar pafta yan yana dizilir.</summary>
        public List<CizimNesnesi> Parcalar()
        {
            var paftalar = Paftalar();
            // The "R" format writes round-trippable doubles, so any position change alters the
            // signature; settings changes arrive through _paftaImza.
            var imza = _paftaImza + "|"
                + KonumX.ToString("R") + "," + KonumY.ToString("R") + "|"
                + (Tabaka?.Ad) + "|" + SatirdakiPafta;
            if (_parcalar != null && imza == _parcaImza)
                return _parcalar;

            _parcaImza = imza;
            // Olcek clamps the horizontal scale to at least 1; for example, 1/500 gives 0.5 world
            // units per sheet millimetre, and zero or a negative value gives 0.001.
            double olcek = Olcek;
            var liste = new List<CizimNesnesi>();
            _sinirlar = new List<RectangleF>();
            // The clamp to at least 1 prevents division and modulo by zero in the column and row
            // calculations.
            int buyukSatir = System.Math.Max(1, SatirdakiPafta);
            for (int i = 0; i < paftalar.Count; i++)
            {
                var p = paftalar[i];
                // Column is i % buyukSatir and row is i / buyukSatir; rows grow downward by
                // subtracting from Y. For example, with 8 per row, i = 10 gives column 2, row 1,
                // so with width 400 and olcek 1, ox = KonumX + 2 * 430.
                double ox = KonumX + (i % buyukSatir) * (p.Genislik + PaftaArasi) * olcek;
                double oy = KonumY - (i / buyukSatir) * (p.Yukseklik + PaftaArasi) * olcek;
                _sinirlar.Add(new RectangleF((float)ox, (float)oy, (float)(p.Genislik * olcek), (float)(p.Yukseklik * olcek)));
                // Sheet millimetres map to world coordinates relative to this sheet's origin,
                // using the same scale on both axes.
                double X(double mm) => ox + mm * olcek;
                double Y(double mm) => oy + mm * olcek;
                // Fills with fewer than three points cannot form an area and are skipped.
                foreach (var d in p.Dolgular.Where(d => d.Noktalar.Count >= 3))
                {
                    var t = new TaramaParcasi
                    {
                        Tabaka = Tabaka, OzelRenk = d.Renk, Saydamlik = 0,
                    };
                    t.Koseler.AddRange(d.Noktalar.Select(q => new[] { X(q.X), Y(q.Y) }));
                    liste.Add(t);
                }
                foreach (var c in p.Cizgiler.Where(c => c.Noktalar.Count >= 2))
                {
                    // An open two-point line becomes a single line object; longer lines, and
                    // closed ones of any length, become polylines.
                    if (c.Noktalar.Count == 2 && !c.Kapali)
                        liste.Add(new CizgiNesnesi
                        {
                            BaslangicX = X(c.Noktalar[0].X), BaslangicY = Y(c.Noktalar[0].Y),
                            BitisX = X(c.Noktalar[1].X), BitisY = Y(c.Noktalar[1].Y),
                            Tabaka = Tabaka, OzelRenk = c.Renk, CizgiKalinligi = c.KalinlikMm,
                        });
                    else
                    {
                        var pl = new CokluDogruNesnesi
                        {
                            Kapali = c.Kapali, Tabaka = Tabaka, OzelRenk = c.Renk, CizgiKalinligi = c.KalinlikMm,
                        };
                        foreach (var q in c.Noktalar)
                            pl.Koseler.Add(new CokluDogruKosesi { X = X(q.X), Y = Y(q.Y) });
                        liste.Add(pl);
                    }
                }
                foreach (var y in p.Yazilar)
                    liste.Add(new YaziNesnesi
                    {
                        Metin = y.Metin, KonumX = X(y.X), KonumY = Y(y.Y), Yukseklik = y.YukseklikMm * olcek,
                        Donus = y.Aci, HizaYatay = y.Yatay, HizaDikey = y.Dikey,
                        Tabaka = Tabaka, OzelRenk = y.Renk,
                    });
            }
            // The list is cached together with the signature set above.
            return _parcalar = liste;
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            var parcalar = Parcalar();
            // Each sheet's corners are projected to screen coordinates; min/max keeps the overlap
            // test independent of axis direction. A sheet counts as visible unless it lies wholly
            // outside the panel.
            var gorunur = _sinirlar.Select(r =>
            {
                var a = gorunum.DunyadanEkrana(r.Left, r.Top, panelGenislik, panelYukseklik);
                var b = gorunum.DunyadanEkrana(r.Right, r.Bottom, panelGenislik, panelYukseklik);
                return !(System.Math.Max(a.X, b.X) < 0 || System.Math.Min(a.X, b.X) > panelGenislik
                         || System.Math.Max(a.Y, b.Y) < 0 || System.Math.Min(a.Y, b.Y) > panelYukseklik);
            }).ToList();
            // Nothing is drawn when no sheet is on screen.
            if (!gorunur.Any(g => g)) return;
            foreach (var p in parcalar)
            {
                // Per-part culling runs only with several sheets; a single sheet that passed the
                // check above is drawn whole.
                if (_sinirlar.Count > 1 && !PaftasiGorunur(p, gorunur)) continue;
                // Parts inherit the selection state so that they draw highlighted together with
                // this object.
                p.Secili = Secili;
                p.Ciz(grafik, gorunum, panelGenislik, panelYukseklik);
            }
        }

        /// <summary>Parçanın ilk noktasının düştüğü paftanın görünürlüğünü döndürür.</summary>
        private bool PaftasiGorunur(CizimNesnesi parca, List<bool> gorunur)
        {
            // Only the first end point is used to assign a part to a sheet; parts that report no
            // points are always drawn.
            var nokta = parca.UcNoktalariAl().Take(1).ToList();
            if (nokta.Count == 0) return true;
            var p = nokta[0];
            for (int i = 0; i < _sinirlar.Count; i++)
            {
                var r = _sinirlar[i];
                // A one-unit world tolerance catches points on sheet edges; the first matching
                // rectangle decides, and a point outside every rectangle is drawn.
                if (p.X >= r.Left - 1 && p.X <= r.Right + 1 && p.Y >= r.Top - 1 && p.Y <= r.Bottom + 1)
                    return gorunur[i];
            }
            return true;
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            var parcalar = Parcalar();
            // The sheet rectangles, widened by the tolerance, act as a quick reject before the
            // parts are tested one by one.
            if (!_sinirlar.Any(r => dunyaNoktasi.X >= r.Left - toleransDunya && dunyaNoktasi.X <= r.Right + toleransDunya
                                    && dunyaNoktasi.Y >= r.Top - toleransDunya && dunyaNoktasi.Y <= r.Bottom + toleransDunya))
                return false;
            // Fills are hit by containment of the point; every other part uses its own tolerance
            // test.
            return parcalar.Any(p => p is TaramaParcasi t ? t.IcindeMi(dunyaNoktasi) : p.IsabetEttiMi(dunyaNoktasi, toleransDunya));
        }

        public override System.Collections.Generic.IEnumerable<PointF> UcNoktalariAl()
        {
            // Called only to refresh _sinirlar; the loop then yields four corners per sheet,
            // clockwise from the top-left.
            Parcalar();
            foreach (var r in _sinirlar)
            {
                yield return new PointF(r.Left, r.Top);
                yield return new PointF(r.Right, r.Top);
                yield return new PointF(r.Right, r.Bottom);
                yield return new PointF(r.Left, r.Bottom);
            }
        }
    }
}
