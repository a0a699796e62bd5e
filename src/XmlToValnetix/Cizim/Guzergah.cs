/*
 * Models a horizontal alignment as a main chain of Dogru, Kurp and Spiral segments, plus a group
 * of detached segments, and holds its drawing, querying and handle editing. Most edit methods here
 * end with Hesapla: ZinciriHesapla lays out both chains by Simpson integration of a heading whose
 * curvature varies linearly along each segment, SomeleriGuncelle splits the main chain into some
 * points and curve groups, and a detached group lying within KopuklukToleransi of the main end is
 * joined on. Queries such as KonumAl, KmOfsetAl, DikNoktaTam and the hit tests read the start
 * poses and OrnekX/OrnekY samples that layout stores, so they reflect the last Hesapla. Handle
 * edits export the model with SomeModeliAl, change points or groups, fit each group to its
 * deflection with GrubuYerlestir and rebuild Parcalar through SomeModelindenKur. Drawing reuses
 * cached criteria violations and label parts while their signature strings stay the same.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>XYKM'de olduğu gibi köşeler (<see cref="GuzergahParcasi.KirikAcisi"/>) + kurplar (<see cref="GuzergahParcasi.BaslangicEgriligi"/>).</summary>
    public class GuzergahNesnesi : CizimNesnesi, IStilliNesne, ITutamacli
    {
        /// <summary>Birleşme noktasının dünya birimi cinsinden kopukluk toleransı (m). Sağlaması: <see cref="KopuklukAcikligi"/>.</summary>
        public const double KopuklukToleransi = 0.001;

        /// <summary>Kriter ihlallerinin önbelleği ve imzası.</summary>
        [NonSerialized] List<KriterIhlali> _ihlaller;
        /// <summary>
        /// Holds the signature string built in KriterIhlalleri; when the freshly built signature
        /// differs from it, Kriterler.Denetle runs again and both fields are replaced together.
        /// </summary>
        [NonSerialized] string _ihlalImzasi;

        /// <summary>Önek yazısının son üretilen parçaları ve imzası — seçim/vurgu yeniden çizimleri için.</summary>
        [NonSerialized] List<CizimNesnesi> _etiketParcalari;
        /// <summary>
        /// Compared with EtiketStili.Imza(this) on each draw; a mismatch regenerates
        /// _etiketParcalari from the label style, otherwise the same part objects are drawn again.
        /// </summary>
        [NonSerialized] string _etiketImzasi;

        /// <summary>
        /// Created on first read of Boykesitler, with this alignment passed to the list's
        /// constructor.
        /// </summary>
        BoykesitListesi _boykesitler;
        /// <summary>
        /// Created on first read of TipKesit; the setter may store null, and the next read then
        /// creates a new empty definition.
        /// </summary>
        TipKesitTanimi _tipKesit;

        /// <summary>
        /// May be null; Ciz then falls back to GuzergahStili.Varsayilan.
        /// </summary>
        [Browsable(false)]
        public GuzergahStili Stil { get; set; }

        /// <summary>Güzergah önekinin biçemi.</summary>
        [Browsable(false)]
        public GuzergahEtiketStili EtiketStili { get; set; }

        /// <summary>
        /// When null, KriterIhlalleri returns an empty list and no check runs.
        /// </summary>
        [Browsable(false)]
        public TasarimKriterleri Kriterler { get; set; }

        [DisplayName("Güzergah Stili"), TypeConverter(typeof(GuzergahStiliAdiConverter))]
        public string StilAdi
        {
            get { return Stil?.Ad ?? ""; }
            // The name is looked up in the list the current style belongs to, or in
            // CizimStili.EtkinListe when no style is set yet; whatever StilListesi.Bul returns for
            // an unknown name is stored as is.
            set { Stil = StilListesi.Bul<GuzergahStili>(Stil?.Liste ?? CizimStili.EtkinListe, value); }
        }

        [DisplayName("Etiket Stili"), TypeConverter(typeof(GuzergahEtiketStiliAdiConverter))]
        public string EtiketStiliAdi
        {
            get { return EtiketStili?.Ad ?? ""; }
            // Same name lookup as StilAdi, applied to the label style.
            set { EtiketStili = StilListesi.Bul<GuzergahEtiketStili>(EtiketStili?.Liste ?? CizimStili.EtkinListe, value); }
        }

        [DisplayName("Tasarım Kriterleri"), TypeConverter(typeof(TasarimKriterleriAdiConverter))]
        public string KriterlerAdi
        {
            get { return Kriterler?.Ad ?? ""; }
            set { Kriterler = StilListesi.Bul<TasarimKriterleri>(Kriterler?.Liste ?? CizimStili.EtkinListe, value); }
        }

        [Browsable(false)]
        public BoyKesitCizgiStili ProjeCizgiStili { get; set; }

        [DisplayName("Proje Hattı Çizgi Stili"), TypeConverter(typeof(BoyKesitCizgiStiliAdiConverter)),
         Description("Profil görünümlerinde proje hattının (düşey geometrinin) çizgi stili; boşsa profil şablonundaki.")]
        public string ProjeCizgiStiliAdi
        {
            get { return ProjeCizgiStili?.Ad ?? ""; }
            set { ProjeCizgiStili = StilListesi.Bul<BoyKesitCizgiStili>(ProjeCizgiStili?.Liste ?? CizimStili.EtkinListe, value); }
        }

        [DisplayName("Tasarım Hızı (km/sa)"), Description("Tasarım kriterleri bu hıza göre denetlenir (0: denetlenmez).")]
        public double TasarimHizi { get; set; }

        /// <summary>
        /// Each read goes through KriterIhlalleri, so it reuses the cached list while the signature
        /// is unchanged and re-runs the check otherwise.
        /// </summary>
        [DisplayName("Kriter İhlali"), Description("Tasarım kriterlerine uymayan yer sayısı.")]
        public int KriterIhlaliSayisi => KriterIhlalleri().Count;

        /// <summary>Stil başvurularını verilen eşlemeyle yeniden bağlar; yüzey boykesitlerinin çizgi stillerini de kapsar.</summary>
        public void StilleriBagla(Func<CizimStili, CizimStili> bagla)
        {
            // bagla receives each current reference, possibly null, and its result is cast back to
            // the property's type, so the mapping must return a style of the same kind or null; a
            // different kind throws InvalidCastException.
            Stil = (GuzergahStili)bagla(Stil);
            EtiketStili = (GuzergahEtiketStili)bagla(EtiketStili);
            Kriterler = (TasarimKriterleri)bagla(Kriterler);
            ProjeCizgiStili = (BoyKesitCizgiStili)bagla(ProjeCizgiStili);
            // Reading Boykesitler here creates an empty list if none exists yet; each element is
            // cast to YuzeyBoykesiti by the foreach.
            foreach (YuzeyBoykesiti b in Boykesitler) b.CizgiStili = (BoyKesitCizgiStili)bagla(b.CizgiStili);
        }

        /// <summary>Stil başvurularını ve tasarım hızını kaynaktan alır.</summary>
        void StilleriAl(GuzergahNesnesi kaynak)
        {
            // References are assigned, not copied, so this object and the source share the same
            // style and criteria objects afterwards.
            Stil = kaynak.Stil;
            EtiketStili = kaynak.EtiketStili;
            Kriterler = kaynak.Kriterler;
            ProjeCizgiStili = kaynak.ProjeCizgiStili;
            TasarimHizi = kaynak.TasarimHizi;
        }

        public List<KriterIhlali> KriterIhlalleri()
        {
            // Sonuç, geometri/kriter/hız/dever imzası değişmedikçe önbellekten döner.
            if (Kriterler == null || TasarimHizi <= 0) return new List<KriterIhlali>();
            // The key joins the main-chain geometry hash, the criteria version, the criteria
            // object's identity hash, the speed in invariant culture and the superelevation
            // signature, so editing the criteria (new Surum), swapping in another instance, or
            // changing speed or Dever all force a fresh check. Detached segments are not part of
            // GeometriImzasi.
            string imza = GeometriImzasi() + "|" + Kriterler.Surum + "|" + RuntimeHelpersKimlik(Kriterler) + "|" + TasarimHizi.ToString(CultureInfo.InvariantCulture) + "|" + Dever.Imza();
            if (_ihlaller == null || _ihlalImzasi != imza)
            {
                // The list from Denetle is stored and returned as is, so callers get the same list
                // instance until the key changes; the early return above builds a new empty list
                // each time and leaves the cache untouched.
                _ihlaller = Kriterler.Denetle(this, TasarimHizi);
                _ihlalImzasi = imza;
            }
            return _ihlaller;
        }

        /// <summary>
        /// RuntimeHelpers.GetHashCode ignores any GetHashCode override, so two distinct criteria
        /// objects with equal contents can still yield different keys.
        /// </summary>
        static int RuntimeHelpersKimlik(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);

        /// <summary>Akış yönü okları, önek yazısı ve (ayarlıysa) kriter ihlali uyarıları.</summary>
        void StilIsaretleriniCiz(Graphics grafik, CizimGorunum gorunum, int genislik, int yukseklik, GuzergahStili stil, Color renk)
        {
            if (Parcalar.Count == 0) return;
            PointF orj = gorunum.DunyadanEkrana(BaslangicX, BaslangicY, genislik, yukseklik);
            PointF bir = gorunum.DunyadanEkrana(BaslangicX + 1.0, BaslangicY, genislik, yukseklik);
            // Screen length of one world unit, measured along world X at the alignment start, used
            // as the pixels-per-metre scale for every marker size below.
            double pikselMetre = Math.Sqrt((bir.X - orj.X) * (bir.X - orj.X) + (bir.Y - orj.Y) * (bir.Y - orj.Y));
            // Example: if 1 m spans 0.5 px and the main chain is 30 m long, it covers 15 px, below
            // 20, so no arrows, label or warnings are drawn.
            if (pikselMetre <= 0 || ToplamUzunluk * pikselMetre < 20) return;   // okunmayacak kadar küçük

            // Gives the screen point at a km, the unit screen tangent t and the perpendicular n =
            // (t.Y, -t.X); returns false when the km is off the main chain, the projected tangent
            // has zero length, or the point lies more than 200 px outside the panel.
            bool KmAnchor(double km, out PointF p, out PointF t, out PointF n)
            {
                p = t = n = PointF.Empty;
                double x, y, alfa;
                if (!KonumAl(km, out x, out y, out alfa)) return false;
                p = gorunum.DunyadanEkrana(x, y, genislik, yukseklik);
                // Projecting a point one world unit ahead along the heading gives the tangent as
                // it appears on screen, so any rotation or flip applied by the view is carried
                // into the arrow direction.
                PointF q = gorunum.DunyadanEkrana(x + Math.Cos(alfa), y + Math.Sin(alfa), genislik, yukseklik);
                float len = (float)Math.Sqrt((q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y));
                if (len <= 0) return false;
                t = new PointF((q.X - p.X) / len, (q.Y - p.Y) / len);
                n = new PointF(t.Y, -t.X);
                return p.X > -200 && p.Y > -200 && p.X < genislik + 200 && p.Y < yukseklik + 200;
            }

            // Akış yönü okları: başlangıca yakın bir tane + yeterince uzun her parçanın ortası
            if (stil.YonOklari)
            {
                using (var firca = new SolidBrush(renk))
                {
                    // The first arrow sits 12 px of screen length past the start, but never past
                    // mid-length. Example: at 2 px/m that is 6 m; on a 10 m alignment min(5, 6)
                    // gives 5 m.
                    List<double> oklar = new List<double> { BaslangicKm + Math.Min(ToplamUzunluk / 2.0, 12.0 / pikselMetre) };
                    // Further arrows go at the middle of each main segment that spans more than 60
                    // px on screen.
                    oklar.AddRange(Parcalar.Where(p => p.Uzunluk * pikselMetre > 60).Select(p => (p.BaslangicKm + p.BitisKm) / 2.0));
                    foreach (double onek in oklar)
                    {
                        PointF p, t, n;
                        if (!KmAnchor(onek, out p, out t, out n)) continue;
                        // Triangle with its tip 7 px ahead along t and its base 7 px behind, 4 px
                        // to each side along n.
                        grafik.FillPolygon(firca, new[]
                        {
                            new PointF(p.X + t.X * 7, p.Y + t.Y * 7),
                            new PointF(p.X - t.X * 7 + n.X * 4, p.Y - t.Y * 7 + n.Y * 4),
                            new PointF(p.X - t.X * 7 - n.X * 4, p.Y - t.Y * 7 - n.Y * 4)
                        });
                    }
                }
            }

            // Önek yazısı: etiket stilinin ürettiği parçalar, imza değişmedikçe önbellekten
            {
                GuzergahEtiketStili etiketStili = EtiketStili;
                if (etiketStili != null)
                {
                    string imza = etiketStili.Imza(this);
                    // The cached part objects are reused across draws and their OzelRenk and
                    // Secili are overwritten below on every draw.
                    if (_etiketParcalari == null || _etiketImzasi != imza) { _etiketParcalari = etiketStili.Parcalar(this); _etiketImzasi = imza; }
                    // An empty label colour falls back to the alignment's drawing colour, which is
                    // DodgerBlue while selected.
                    Color metinRengi = etiketStili.Renk.IsEmpty ? renk : etiketStili.Renk;
                    foreach (CizimNesnesi p in _etiketParcalari)
                    {
                        p.OzelRenk = metinRengi;
                        p.Secili = Secili;
                        // Each part is culled against the whole panel rectangle before it is
                        // drawn.
                        if (p.EkranKutusundaOlabilir(gorunum, genislik, yukseklik, new RectangleF(0, 0, genislik, yukseklik))) p.Ciz(grafik, gorunum, genislik, yukseklik);
                    }
                }
            }

            // Kriter ihlalleri (bir parça birden fazla kuralı ihlal edebilir → ihlali olan parça başına bir tane)
            if (stil.KriterIhlalleri)
            {
                List<KriterIhlali> ihlaller = KriterIhlalleri();
                // This block is the last one in the method, so returning here only skips the
                // warnings.
                if (ihlaller.Count == 0) return;
                using (var firca = new SolidBrush(Color.Gold))
                using (var kalem = new Pen(Color.FromArgb(120, 80, 0), 1f))
                using (var yazi = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    HashSet<int> cizilen = new HashSet<int>();
                    foreach (KriterIhlali ihlal in ihlaller)
                    {
                        // A violation tied to a valid segment index is placed at that segment's
                        // mid km; one with an out-of-range or negative index uses its own Km.
                        double km = ihlal.Parca >= 0 && ihlal.Parca < Parcalar.Count ? (Parcalar[ihlal.Parca].BaslangicKm + Parcalar[ihlal.Parca].BitisKm) / 2.0 : ihlal.Km;
                        // HashSet.Add returns false for a repeated segment index, so only the
                        // first violation per segment gets a marker; violations with a negative
                        // index are never deduplicated.
                        if (ihlal.Parca >= 0 && !cizilen.Add(ihlal.Parca)) continue;
                        PointF p, t, n;
                        if (!KmAnchor(km, out p, out t, out n)) continue;
                        // Gold triangle 16 px wide around the anchor, outlined in brown, with a
                        // "!" drawn over it.
                        PointF[] ok = { new PointF(p.X, p.Y - 8), new PointF(p.X + 8, p.Y + 6), new PointF(p.X - 8, p.Y + 6) };
                        grafik.FillPolygon(firca, ok);
                        grafik.DrawPolygon(kalem, ok);
                        grafik.DrawString("!", yazi, Brushes.Black, p.X - 2.5f, p.Y - 5f);
                    }
                }
            }
        }

        [DisplayName("Tip"), ReadOnly(true)] public override string Tip => "Güzergah";

        /// <summary>
        /// Start chainage; ZinciriHesapla hands it to the first main segment and accumulates
        /// lengths from there.
        /// </summary>
        [DisplayName("Başlangıç Km"), TypeConverter(typeof(OndalikDegerConverter))] public double BaslangicKm { get; set; }
        /// <summary>
        /// Derived on each read from BaslangicKm and the summed main-chain lengths.
        /// </summary>
        [DisplayName("Bitiş Km"), TypeConverter(typeof(OndalikDegerConverter))] public double BitisKm => BaslangicKm + ToplamUzunluk;
        /// <summary>
        /// Sums only Parcalar; detached segments do not count toward the length or the end
        /// chainage.
        /// </summary>
        [DisplayName("Uzunluk"), TypeConverter(typeof(OndalikDegerConverter))] public double ToplamUzunluk => Parcalar.Sum(p => p.Uzunluk);
        [DisplayName("Parça Sayısı")] public int ParcaSayisi => Parcalar.Count;

        /// <summary>Ana zincirin başlangıç değerleri (XYKM'deki Guzergah.Bx/By/Ba).</summary>
        [Browsable(false)] public double BaslangicX { get; set; }
        [Browsable(false)] public double BaslangicY { get; set; }
        /// <summary>
        /// Radians measured as by Math.Atan2, that is from +X toward +Y; ZinciriHesapla passes it
        /// to Math.Cos and Math.Sin.
        /// </summary>
        [Browsable(false)] public double BaslangicAcisi { get; set; }

        /// <summary>Ana zincirdeki parçalar önce, kopuk parçalar sonra.</summary>
        [Browsable(false)] public IEnumerable<GuzergahParcasi> TumParcalar => Parcalar.Concat(KopukParcalar);

        /// <summary>
        /// Count of segments held outside the main chain.
        /// </summary>
        [DisplayName("Kopuk Parça Sayısı")] public int KopukParcaSayisi => KopukParcalar.Count;

        /// <summary>Ana zincirin bitimiyle kopuk grubun girişi arasındaki uzaklık (kopuk parça yoksa 0).</summary>
        [Browsable(false)] public double KopuklukAcikligi
        {
            get
            {
                if (KopukParcalar.Count == 0) return 0;
                GuzergahParcasi ilk = KopukParcalar[0];
                // With an empty main chain the gap is measured from the start point instead of a
                // last segment end.
                double sonX = Parcalar.Count > 0 ? Parcalar[Parcalar.Count - 1].BitisX : BaslangicX;
                double sonY = Parcalar.Count > 0 ? Parcalar[Parcalar.Count - 1].BitisY : BaslangicY;
                // Example: main end (100, 0) and detached start (100, 0.0005) give 0.0005, within
                // the 0.001 tolerance, so Hesapla joins the two.
                return Math.Sqrt((ilk.BaslangicX - sonX) * (ilk.BaslangicX - sonX) + (ilk.BaslangicY - sonY) * (ilk.BaslangicY - sonY));
            }
        }

        /// <summary>Seçili parçaları siler; ilk silinen aralıktan sonraki parçalar yerinde sabitlenip kopuk gruba taşınır.</summary>
        public void ParcaSilKopukBirak(IEnumerable<int> siralar)
        {
            // Indices outside the main chain are dropped and repeated indices collapse into the
            // set; nothing changes when none remain.
            HashSet<int> sil = new HashSet<int>(siralar.Where(i => i >= 0 && i < Parcalar.Count));
            if (sil.Count == 0) return;
            int bas;
            // bas becomes the first index not being deleted. Example: deleting {0, 1, 4} from six
            // segments gives bas = 2.
            for (bas = 0; bas < Parcalar.Count && sil.Contains(bas); bas++) ;
            // When leading segments are deleted, the start pose and km move to the first
            // survivor's current geometry, so the survivors stay where they were drawn.
            if (bas > 0 && bas < Parcalar.Count)
            {
                GuzergahParcasi yeniBas = Parcalar[bas];       // yeni ana zincir, silme öncesi geometriyle başlar
                BaslangicX = yeniBas.BaslangicX; BaslangicY = yeniBas.BaslangicY; BaslangicAcisi = yeniBas.BaslangicAcisi; BaslangicKm = yeniBas.BaslangicKm;
            }
            int son;
            // son becomes the next deleted index at or after bas; in the example son = 4.
            for (son = bas; son < Parcalar.Count && !sil.Contains(son); son++) ;
            List<GuzergahParcasi> yenitemiz = new List<GuzergahParcasi>();
            // Surviving segments past the first deleted gap are pinned where they lie, keeping
            // their kink; in the example only index 5 moves to the detached group.
            for (int i = son; i < Parcalar.Count; i++) if (!sil.Contains(i)) yenitemiz.Add(SabitKopya(Parcalar[i], true));
            // The run [bas, son) stays in the main chain; in the example indices 2 and 3.
            List<GuzergahParcasi> kalan = Parcalar.Skip(bas).Take(son - bas).ToList();
            // The new first main segment is pinned with its kink zeroed, since the segment it used
            // to bend away from is gone.
            if (kalan.Count > 0 && bas > 0) kalan[0] = SabitKopya(kalan[0], false);
            Parcalar.Clear();
            Parcalar.AddRange(kalan);
            // Newly detached segments go in front of any detached group already present, then
            // Hesapla may join them back if the gap is within tolerance. If every segment is
            // deleted, bas and son both equal the count, the main chain empties and the start pose
            // is left as it was.
            KopukParcalar.InsertRange(0, yenitemiz);
            Hesapla();
        }

        /// <summary>Parçanın yerinde sabitlenmiş kopyası; istenirse kırık açısı sıfırlanır.</summary>
        static GuzergahParcasi SabitKopya(GuzergahParcasi parca, bool kirikKoru)
        {
            // The pinned pose is taken from the source segment's computed start, so the copy stays
            // exactly where the original lay.
            GuzergahParcasi kopya = parca.Kopyala(false);
            // kirikKoru false zeroes the kink; ZinciriHesapla ignores the kink of a pinned segment
            // anyway, but it matters once the pin is released.
            if (!kirikKoru) kopya.KirikAcisi = 0;
            kopya.Sabit = true;
            kopya.SabitX = parca.BaslangicX; kopya.SabitY = parca.BaslangicY; kopya.SabitAci = parca.BaslangicAcisi;
            return kopya;
        }

        /// <summary>Kopuk grubun baştaki bitişik alt zincirini ana zincire ekler; aradaki boşluk tolerans içindeyse sabitlik kalkar,
        /// aksi halde geçiş parçası ara bağlantı olarak işaretlenir. Eklenen parça sayısını döndürür.</summary>
        public int KopuklariBagla()
        {
            if (KopukParcalar.Count == 0) return 0;
            // Counts the leading detached segments that chain end to start within the tolerance on
            // each axis; the count is at least 1. Example: A ends at (10, 0), B starts at (10,
            // 0.0005), C starts at (20, 5) gives 2.
            int tamZincir = 1;
            while (tamZincir < KopukParcalar.Count)
            {
                GuzergahParcasi a = KopukParcalar[tamZincir - 1], b = KopukParcalar[tamZincir];
                if (Math.Abs(a.BitisX - b.BaslangicX) > KopuklukToleransi || Math.Abs(a.BitisY - b.BaslangicY) > KopuklukToleransi) break;
                tamZincir++;
            }
            // Measured before the group is removed, as the gap between the main end and the first
            // detached start.
            bool sabit = KopuklukAcikligi <= KopuklukToleransi;
            List<GuzergahParcasi> grup = KopukParcalar.Take(tamZincir).ToList();
            KopukParcalar.RemoveRange(0, tamZincir);
            if (Parcalar.Count == 0)
            {
                // With an empty main chain the group becomes the chain, and the start pose is
                // taken from its first segment.
                BaslangicX = grup[0].BaslangicX; BaslangicY = grup[0].BaslangicY; BaslangicAcisi = grup[0].BaslangicAcisi;
                grup[0].KirikAcisi = 0;
            }
            else
            {
                // The kink is the heading jump from the main end to the group's first segment,
                // wrapped into (-π, π] by AciyiSar.
                grup[0].KirikAcisi = AciyiSar(grup[0].BaslangicAcisi - Parcalar[Parcalar.Count - 1].BitisAcisi);
                // Within tolerance the pins are released so layout continues from the main end
                // through the kink; otherwise the first segment keeps its pin and is flagged
                // AraBaglanti, which makes SomeModeliGecerli false.
                if (sabit) foreach (GuzergahParcasi p in grup) p.Sabit = false;
                else grup[0].AraBaglanti = true;
            }
            Parcalar.AddRange(grup);
            // Hesapla can call KopuklariBagla again if the next detached segment now lies within
            // tolerance; the return value counts only segments joined in this call.
            Hesapla();
            return tamZincir;
        }

        /// <summary>Tüm kopuk parçaları siler.</summary>
        public void KopuklariSil()
        {
            // No Hesapla follows; the main chain and some model are unaffected, and
            // KopuklukAcikligi reads 0 afterwards.
            KopukParcalar.Clear();
        }

        /// <summary>Seçili kopuk parçaları siler; silinen bir parçadan sonra gelen (ya da grubun başındaki) serbest parça yerinde sabitlenir.</summary>
        public void KopukParcalariSil(IEnumerable<int> siralar)
        {
            HashSet<int> sil = new HashSet<int>(siralar.Where(i => i >= 0 && i < KopukParcalar.Count));
            if (sil.Count == 0) return;
            for (int i = 0; i < KopukParcalar.Count; i++)
            {
                GuzergahParcasi parca = KopukParcalar[i];
                // A surviving segment is pinned only if it is first in the list or follows a
                // deleted one, and is not already pinned. Example: with five detached segments and
                // {2} deleted, index 0 and index 3 get pinned at their current start and heading
                // with a zero kink.
                if (sil.Contains(i) || parca.Sabit || (i > 0 && !sil.Contains(i - 1))) continue;
                parca.Sabit = true; parca.SabitX = parca.BaslangicX; parca.SabitY = parca.BaslangicY; parca.SabitAci = parca.BaslangicAcisi;
                parca.KirikAcisi = 0;
            }
            // Removing from the highest index down keeps the indices still to be removed valid.
            foreach (int i in sil.OrderByDescending(i => i)) KopukParcalar.RemoveAt(i);
            Hesapla();
        }

        [DisplayName("Düşey Some Sayısı")] public int DuseySomeSayisi => Dusey.Count;
        [DisplayName("Dever İstasyonu Sayısı")] public int DeverIstasyonuSayisi => Dever.Satirlar.Count;

        public GuzergahNesnesi Kopyala()
        {
            // Caches and highlight indices are not copied, so the copy starts with empty caches
            // and no highlight.
            GuzergahNesnesi kopya = new GuzergahNesnesi
            {
                Ad = Ad, BaslangicKm = BaslangicKm,
                BaslangicX = BaslangicX, BaslangicY = BaslangicY, BaslangicAcisi = BaslangicAcisi
            };
            // Every collection is filled with per-element copies, so the two alignments do not
            // share segments, vertical points, profiles or sections.
            kopya.Parcalar.AddRange(Parcalar.Select(p => p.Kopyala(true)));
            kopya.KopukParcalar.AddRange(KopukParcalar.Select(p => p.Kopyala(true)));
            kopya.Dusey.AddRange(Dusey.Select(n => n.Kopyala()));
            kopya.Dever = Dever.Kopyala();
            // The copy's Boykesitler getter creates its own list owned by the copy before the
            // profile copies are added.
            kopya.Boykesitler.AddRange(Boykesitler.Select(b => b.Kopyala()));
            kopya.TipKesit = TipKesit.Kopyala();
            // Styles and criteria are shared by reference through StilleriAl; Hesapla then
            // rebuilds sample points and the some model for the copy.
            kopya.StilleriAl(this);
            kopya.Hesapla();
            return kopya;
        }

        /// <summary>Kaynak güzergahın tüm durumunu (geometri, düşey, dever, boykesitler, tip kesit, stiller) bu nesneye kopyalar.</summary>
        public void DurumunuYukle(GuzergahNesnesi kaynak)
        {
            // Replaces this object's content in place, keeping its identity; Secili and the
            // highlight indices are not touched, and the caches refresh through their signatures.
            Ad = kaynak.Ad; BaslangicKm = kaynak.BaslangicKm;
            BaslangicX = kaynak.BaslangicX; BaslangicY = kaynak.BaslangicY; BaslangicAcisi = kaynak.BaslangicAcisi;
            Parcalar.Clear(); Parcalar.AddRange(kaynak.Parcalar.Select(p => p.Kopyala(true)));
            KopukParcalar.Clear(); KopukParcalar.AddRange(kaynak.KopukParcalar.Select(p => p.Kopyala(true)));
            Dusey.Clear(); Dusey.AddRange(kaynak.Dusey.Select(n => n.Kopyala()));
            Dever = kaynak.Dever.Kopyala();
            Boykesitler.Clear(); Boykesitler.AddRange(kaynak.Boykesitler.Select(b => b.Kopyala()));
            TipKesit = kaynak.TipKesit.Kopyala();
            StilleriAl(kaynak);   // stil başvuruları ve tasarım hızı
            Hesapla();
        }

        /// <summary>Verilen parçadan itibaren ara bağlantı olmayan parçaların sabitliğini kaldırır.</summary>
        public void SabitleriBirak(int ilkSira)
        {
            // A negative start index is clamped to 0; AraBaglanti segments keep their pin so a
            // deliberate junction stays where it is.
            for (int i = Math.Max(0, ilkSira); i < Parcalar.Count; i++)
                if (!Parcalar[i].AraBaglanti) Parcalar[i].Sabit = false;
        }

        /// <summary>Ana ve kopuk zincirleri yeniden hesaplar, some modelini günceller; kopukluk tolerans içindeyse grupları birleştirir.</summary>
        public void Hesapla()
        {
            // The main chain must be laid out before the some model and the gap check, since both
            // read computed end points.
            ZinciriHesapla(Parcalar, BaslangicX, BaslangicY, BaslangicAcisi, BaslangicKm);
            // The detached chain gets NaN chainage, so its BaslangicKm and BitisKm stay NaN and
            // KonumAl never resolves on it; unpinned detached segments continue from the previous
            // detached end, or from the alignment start for the first one.
            ZinciriHesapla(KopukParcalar, BaslangicX, BaslangicY, BaslangicAcisi, double.NaN);
            SomeleriGuncelle();
            // KopuklariBagla itself ends with Hesapla, so successive touching groups keep joining
            // until a gap exceeds the tolerance or the detached list is empty.
            if (KopukParcalar.Count > 0 && Parcalar.Count > 0 && KopuklukAcikligi <= KopuklukToleransi) KopuklariBagla();
        }

        static void ZinciriHesapla(List<GuzergahParcasi> parcalar, double x, double y, double aci, double km)
        {
            foreach (GuzergahParcasi parca in parcalar)
            {
                // A pinned segment restarts from its stored pose and ignores both the previous end
                // and its own kink; otherwise the kink is added to the running heading.
                if (parca.Sabit) { x = parca.SabitX; y = parca.SabitY; aci = parca.SabitAci; }
                else aci += parca.KirikAcisi;
                parca.BaslangicKm = km; parca.BaslangicX = x; parca.BaslangicY = y; parca.BaslangicAcisi = aci;
                // A negative length is laid out as zero length.
                double k0 = parca.BaslangicEgriligi, k1 = parca.BitisEgriligi, u = Math.Max(parca.Uzunluk, 0);

                // Curvature runs linearly from k0 to k1 over u, so heading is aci + k0·s + (k1 −
                // k0)·s²/(2u). Example: k0 = 0, k1 = 0.01, u = 100 turns by 0.5 rad at s = 100.
                double DogrultuAl(double s) => u <= 0 ? aci : aci + k0 * s + (k1 - k0) * s * s / (2 * u);
                double toplamDonus = Math.Abs(k0 + k1) / 2 * u;
                // Dogru gets one interval; others get one per 2° of turn, at least 16 for Spiral
                // and 4 for Kurp, at most 720. Example: a Kurp with k = 0.01 over 200 m turns 2
                // rad, ceil(57.3) = 58 intervals; the spiral above turns 0.5 rad, 15 is raised to
                // 16.
                int n = parca.Tip == GuzergahParcaTipi.Dogru ? 1 : Math.Max(parca.Tip == GuzergahParcaTipi.Spiral ? 16 : 4, Math.Min(720, (int)Math.Ceiling(toplamDonus / (Math.PI / 90))));   // en fazla 2°'lik dönüş başına bir örnek
                parca.OrnekX = new double[n + 1]; parca.OrnekY = new double[n + 1];
                parca.OrnekX[0] = x; parca.OrnekY[0] = y;
                for (int i = 1; i <= n; i++)
                {
                    // Each interval is split into eight equal steps and integrated with Simpson
                    // weights 1, 4, 2, …, 4, 1 over the nine headings; multiplying by adim / 3
                    // gives the displacement.
                    double s0 = u * (i - 1) / n, adim = (u * i / n - s0) / 8, dx = 0, dy = 0;
                    for (int j = 0; j <= 8; j++)   // Simpson kuralı
                    {
                        int agirlik = (j == 0 || j == 8) ? 1 : j % 2 == 1 ? 4 : 2;
                        double a = DogrultuAl(s0 + j * adim);
                        dx += agirlik * Math.Cos(a); dy += agirlik * Math.Sin(a);
                    }
                    x += dx * adim / 3; y += dy * adim / 3;
                    parca.OrnekX[i] = x; parca.OrnekY[i] = y;
                }
                // The end heading comes from the closed-form heading, not from the samples; a NaN
                // km stays NaN through the addition.
                aci = DogrultuAl(u);
                km += u;
                parca.BitisKm = km; parca.BitisX = x; parca.BitisY = y; parca.BitisAcisi = aci;
            }
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            GuzergahStili stil = Stil ?? GuzergahStili.Varsayilan;
            // Selection overrides every colour with DodgerBlue, including the type pens built
            // below.
            Color renk = Secili ? Color.DodgerBlue : CizimRengi(Color.Black);
            // Builds one pen per segment type: the style colour passed through
            // CizimBaglami.ZemineUydur, or the base colour when selected or the style colour is
            // empty, made 0.5 px wider when selected and given the style's line type.
            Pen TurKalemi(GuzergahParcaTipi tip)
            {
                Color tipRengi = stil.Renk(tip);
                Pen kalem = new Pen(Secili || tipRengi.IsEmpty ? renk : CizimBaglami.ZemineUydur(tipRengi), stil.Kalinlik(tip) + (Secili ? 0.5f : 0));
                CizgiTipiCizici.KalemeUygula(kalem, stil.CizgiTipiAl(tip), stil.CizgiTipiOlcegi);
                return kalem;
            }
            using (var dogruKalem = TurKalemi(GuzergahParcaTipi.Dogru))
            using (var kurpKalem = TurKalemi(GuzergahParcaTipi.Kurp))
            using (var spiralKalem = TurKalemi(GuzergahParcaTipi.Spiral))
            using (var altinKalem = new Pen(Color.OrangeRed, 3f))
            using (var firca = new SolidBrush(renk))
            {
                // Düğüm kutucukları: seçiliyken, bir parça vurguluyken ya da stil istiyorsa gösterilir
                for (int p = 0; p < Parcalar.Count; p++)
                {
                    GuzergahParcasi parca = Parcalar[p];
                    // Segments without at least two samples have nothing to draw and are skipped.
                    if (parca.OrnekX.Length < 2) continue;
                    PointF[] nokta = new PointF[parca.OrnekX.Length];
                    for (int k = 0; k < nokta.Length; k++) nokta[k] = gorunum.DunyadanEkrana(parca.OrnekX[k], parca.OrnekY[k], panelGenislik, panelYukseklik);
                    Pen kalem = parca.Tip == GuzergahParcaTipi.Kurp ? kurpKalem : parca.Tip == GuzergahParcaTipi.Spiral ? spiralKalem : dogruKalem;
                    // The highlighted main segment is drawn with the 3 px OrangeRed pen instead of
                    // its type pen.
                    CizgiTipiCizici.Ciz(grafik, p == VurguluParca ? altinKalem : kalem, nokta, panelGenislik, panelYukseklik);
                    // Node squares, 6 px, go at each segment start, plus the end of the last
                    // segment.
                    if (Secili || VurguluParca >= 0 || stil.GeometriNoktalari)
                    {
                        grafik.FillRectangle(firca, nokta[0].X - 3, nokta[0].Y - 3, 6, 6);
                        if (p == Parcalar.Count - 1) grafik.FillRectangle(firca, nokta[nokta.Length - 1].X - 3, nokta[nokta.Length - 1].Y - 3, 6, 6);
                    }
                }
            }
            // Kopuk grup soluk, kesikli çizilir; vurgulu kopuk parça turuncu
            if (KopukParcalar.Count > 0)
            {
                // Detached segments use a 150-alpha colour with plain DrawLines, so type colours
                // and line types are not applied to them.
                Color soluk = Color.FromArgb(150, Secili ? Color.DodgerBlue : CizimRengi(Color.Gray));
                using (var soludurGri = new Pen(soluk, 1.5f) { DashStyle = DashStyle.Dash })
                using (var soluDurAlt = new Pen(Color.OrangeRed, 3f) { DashStyle = DashStyle.Dash })
                using (var noktaFircasi = new SolidBrush(soluk))
                {
                    for (int p = 0; p < KopukParcalar.Count; p++)
                    {
                        GuzergahParcasi parca = KopukParcalar[p];
                        if (parca.OrnekX.Length < 2) continue;
                        PointF[] nokta = new PointF[parca.OrnekX.Length];
                        for (int k = 0; k < nokta.Length; k++) nokta[k] = gorunum.DunyadanEkrana(parca.OrnekX[k], parca.OrnekY[k], panelGenislik, panelYukseklik);
                        grafik.DrawLines(p == VurguluKopukParca ? soluDurAlt : soludurGri, nokta);
                        // Start squares for detached segments appear only while selected or while
                        // a main segment is highlighted, regardless of the style's
                        // GeometriNoktalari setting.
                        if (Secili || VurguluParca >= 0) grafik.FillRectangle(noktaFircasi, nokta[0].X - 3, nokta[0].Y - 3, 6, 6);
                    }
                }
            }
            // Markers and the some overlay are drawn after the chains so they sit on top.
            StilIsaretleriniCiz(grafik, gorunum, panelGenislik, panelYukseklik, stil, renk);
            if (TutamaclarEtkin) SomeleriCiz(grafik, gorunum, panelGenislik, panelYukseklik);
        }

        /// <summary>Ana zincir geometrisinin 64 bitlik imzası (kriter önbelleğinin anahtarı).</summary>
        public long GeometriImzasi()
        {
            long imza = 17;
            // Multiply-by-31 hash over raw double bit patterns, so values that compare equal but
            // differ in bits, such as 0.0 and -0.0, change the key.
            void Kat(double d) => imza = imza * 31 + BitConverter.DoubleToInt64Bits(d);
            Kat(BaslangicKm);
            // Uses each main segment's computed start pose and shape fields; kinks and pins enter
            // only through the computed positions they produce.
            foreach (GuzergahParcasi p in Parcalar) { Kat(p.BaslangicKm); Kat(p.BaslangicX); Kat(p.BaslangicY); Kat(p.BaslangicAcisi); Kat(p.Uzunluk); Kat(p.BaslangicEgriligi); Kat(p.BitisEgriligi); }
            return imza;
        }

        /// <summary>Parçanın başından s uzaklıktaki konum, doğrultu ve eğrilik (Simpson kuralıyla).</summary>
        public static void ParcaKonumu(GuzergahParcasi parca, double s, out double x, out double y, out double aci, out double egrilik)
        {
            double k0 = parca.BaslangicEgriligi, k1 = parca.BitisEgriligi, u = parca.Uzunluk, a0 = parca.BaslangicAcisi;
            // With zero length the curvature slope is taken as zero, so the segment behaves as
            // constant curvature k0.
            double egim = u > 0 ? (k1 - k0) / u : 0;
            double DogrultuAl(double t) => a0 + k0 * t + egim * t * t / 2;
            const int n = 64;
            // s is not clamped, so values beyond the length extrapolate the same curvature ramp; s
            // = 0 gives a zero step and returns the start point.
            double adim = s / n, dx = 0, dy = 0;
            for (int j = 0; j <= n; j++)
            {
                int agirlik = (j == 0 || j == n) ? 1 : j % 2 == 1 ? 4 : 2;      // Simpson kuralı
                double t = DogrultuAl(j * adim);
                dx += agirlik * Math.Cos(t); dy += agirlik * Math.Sin(t);
            }
            x = parca.BaslangicX + dx * adim / 3;
            y = parca.BaslangicY + dy * adim / 3;
            aci = DogrultuAl(s);
            // Curvature at s follows the same linear ramp as the heading.
            egrilik = k0 + egim * s;
        }

        /// <summary>İstasyon biçiminde km metni (ör. 1+430.529).</summary>
        public static string KmMetni(double km, int ondalikBasamak = 3)
        {
            // The sign is split off so negative chainages print as "-" followed by the absolute
            // value.
            string isaret = km < 0 ? "-" : "";
            // Rounding happens before the thousands split. Example: 999.9996 with three decimals
            // rounds to 1000.000 and prints "1+000.000" rather than "0+1000.000".
            km = Math.Round(Math.Abs(km), ondalikBasamak);
            double k = Math.Floor(km / 1000);
            string sagDeger = (ondalikBasamak > 0 ? "000." + new string('0', ondalikBasamak) : "000");
            // Example: 1430.5294 with three decimals gives k = 1 and remainder 430.529 formatted
            // "000.000", so "1+430.529"; with zero decimals the remainder format is "000".
            return isaret + k.ToString("0", CultureInfo.InvariantCulture) + "+" + (km - k * 1000).ToString(sagDeger, CultureInfo.InvariantCulture);
        }

        /// <summary>Km'deki konum ve doğrultu.</summary>
        public bool KonumAl(double km, out double x, out double y, out double aci)
        {
            x = y = aci = 0;
            foreach (GuzergahParcasi parca in Parcalar)
            {
                // Segments are scanned in order with 1e-6 slack, so at a shared boundary the
                // earlier segment answers with s equal to its length.
                if (km < parca.BaslangicKm - 1e-6 || km > parca.BitisKm + 1e-6) continue;
                // s boyunca Simpson integrali (64 aralık)
                double k0 = parca.BaslangicEgriligi, k1 = parca.BitisEgriligi, u = parca.Uzunluk, a0 = parca.BaslangicAcisi;
                // Same heading formula as ZinciriHesapla, evaluated from the segment's stored
                // start pose.
                double DogrultuAl(double t) => u <= 0 ? a0 : a0 + k0 * t + (k1 - k0) * t * t / (2 * u);
                const int n = 64;
                // s is clamped to [0, u], so a km in the slack just outside a segment returns its
                // nearest end. The method returns false with zero outputs when no main segment
                // covers the km, including an empty main chain.
                double s = Math.Max(0, Math.Min(u, km - parca.BaslangicKm)), adim = s / n, dx = 0, dy = 0;
                for (int j = 0; j <= n; j++)
                {
                    int agirlik = (j == 0 || j == n) ? 1 : j % 2 == 1 ? 4 : 2;
                    double a = DogrultuAl(j * adim);
                    dx += agirlik * Math.Cos(a); dy += agirlik * Math.Sin(a);
                }
                x = parca.BaslangicX + dx * adim / 3;
                y = parca.BaslangicY + dy * adim / 3;
                aci = DogrultuAl(s);
                return true;
            }
            return false;
        }

        /// <summary>Noktanın güzergah üzerindeki km'si ve ofseti (+ sağda); önce örnek poliçizgide aranır, sonra km yinelemeyle düzeltilir.</summary>
        public bool KmOfsetAl(double x, double y, out double km, out double ofset)
        {
            km = ofset = 0;
            double enKucuk = double.MaxValue;
            foreach (GuzergahParcasi p in Parcalar)
                for (int n = p.OrnekX.Length - 1, i = 0; i < n; i++)
                {
                    double ax = p.OrnekX[i], ay = p.OrnekY[i], bx = p.OrnekX[i + 1] - ax, by = p.OrnekY[i + 1] - ay;
                    double uzunKare = bx * bx + by * by;
                    // Clamped projection onto each sample chord; a chord shorter than 1e-6 is
                    // treated as its first point.
                    double oran = uzunKare < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((x - ax) * bx + (y - ay) * by) / uzunKare));
                    double u = ax + oran * bx - x, v = ay + oran * by - y;
                    double d = u * u + v * v;
                    // Samples are evenly spaced in arc length, so chord index i at fraction oran
                    // maps to start km + u·(i + oran)/n.
                    if (d < enKucuk) { enKucuk = d; km = p.BaslangicKm + p.Uzunluk * (i + oran) / n; }
                }
            // No samples at all, for example an empty main chain, means no result.
            if (enKucuk == double.MaxValue) return false;
            // km'yi doğrultu boyunca kalan farkla güncelleyerek dik ayağa yaklaştırır; ofset son km'de ölçülür.
            double bx2 = 0, by2 = 0, alfa = 0, bOfset = 0;
            // Each pass adds the along-tangent residual to km, clamped to the chain's km range,
            // for at most 8 passes or until the change falls below 1e-7.
            for (int iter = 0; iter < 8; iter++)
            {
                if (!KonumAl(km, out bx2, out by2, out alfa)) return false;
                double dOfset = (x - bx2) * Math.Cos(alfa) + (y - by2) * Math.Sin(alfa);
                double yeniKm = Math.Max(BaslangicKm, Math.Min(BitisKm, km + dOfset));
                if (Math.Abs(yeniKm - km) < 1e-7) break;
                km = yeniKm;
            }
            KonumAl(km, out bx2, out by2, out alfa);
            bOfset = (x - bx2) * Math.Cos(alfa) + (y - by2) * Math.Sin(alfa);
            // Positive means right of the direction of travel. Example: heading 0 and a point 5
            // units toward −Y from the foot gives ofset = 5.
            ofset = (x - bx2) * Math.Sin(alfa) - (y - by2) * Math.Cos(alfa);
            // Reports success only when the final along-tangent residual is under 1 mm, so points
            // lying beyond either end, where the km is clamped, usually return false with km at
            // that end.
            return Math.Abs(bOfset) < KopuklukToleransi;
        }

        /// <summary>
        /// Tolerance is in world units and covers both the main chain and the detached segments.
        /// </summary>
        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
            => ParcaBul(dunyaNoktasi.X, dunyaNoktasi.Y, toleransDunya) >= 0 || KopukParcaBul(dunyaNoktasi.X, dunyaNoktasi.Y, toleransDunya) >= 0;

        /// <summary>Noktanın en yakın kopuk parçasının dizini; tolerans içinde yoksa -1.</summary>
        public int KopukParcaBul(double x, double y, double tolerans) => EnYakinParca(KopukParcalar, x, y, tolerans, null);

        /// <summary>Noktanın en yakın (<paramref name="uygun"/> koşulunu sağlayan) parçasının dizini; tolerans içinde yoksa -1.</summary>
        public int ParcaBul(double x, double y, double tolerans, Func<GuzergahParcasi, bool> uygun = null) => EnYakinParca(Parcalar, x, y, tolerans, uygun);

        static int EnYakinParca(List<GuzergahParcasi> parcalar, double x, double y, double tolerans, Func<GuzergahParcasi, bool> uygun)
        {
            int dizin = -1;
            // Starting from the squared tolerance means only chords within tolerance can win, and
            // -1 is returned otherwise.
            double enKucuk = tolerans * tolerans;
            for (int p = 0; p < parcalar.Count; p++)
            {
                GuzergahParcasi parca = parcalar[p];
                if (uygun != null && !uygun(parca)) continue;
                for (int i = 0; i + 1 < parca.OrnekX.Length; i++)
                {
                    double ax = parca.OrnekX[i], ay = parca.OrnekY[i], bx = parca.OrnekX[i + 1] - ax, by = parca.OrnekY[i + 1] - ay;
                    double uzunKare = bx * bx + by * by;
                    double oran = uzunKare < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((x - ax) * bx + (y - ay) * by) / uzunKare));
                    double u = ax + oran * bx - x, v = ay + oran * by - y;
                    double d = u * u + v * v;
                    // The <= comparison lets a later segment win a tie at equal distance.
                    if (d <= enKucuk) { enKucuk = d; dizin = p; }
                }
            }
            return dizin;
        }

        public override IEnumerable<double[]> OrtaNoktalari()
        {
            foreach (GuzergahParcasi p in Parcalar)
            {
                double x, y, aci;
                // Main segments are located by km through KonumAl; one that KonumAl cannot resolve
                // yields no point.
                if (KonumAl(p.BaslangicKm + p.Uzunluk / 2, out x, out y, out aci)) yield return new[] { x, y };
            }
            // Detached segments carry NaN chainage, so their midpoints come from ParcaKonumu by
            // arc length instead.
            foreach (GuzergahParcasi p in KopukParcalar) { double x, y, aci, egrilik; ParcaKonumu(p, p.Uzunluk / 2, out x, out y, out aci, out egrilik); yield return new[] { x, y }; }
        }

        /// <summary>Yakalama noktası adayları: parçaların başlangıç/bitiş uçları.</summary>
        public IEnumerable<double[]> YakalamaUclari()
        {
            // Both ends of every main and detached segment are listed, so a shared joint appears
            // twice.
            foreach (GuzergahParcasi parca in TumParcalar)
            { yield return new[] { parca.BaslangicX, parca.BaslangicY }; yield return new[] { parca.BitisX, parca.BitisY }; }
        }

        public IEnumerable<double[]> KurpMerkezleri()
        {
            foreach (GuzergahParcasi p in TumParcalar)
                if (p.Tip == GuzergahParcaTipi.Kurp)
                {
                    // The centre lies one start radius off the start heading, +π/2 for Sol and
                    // −π/2 otherwise.
                    double sapma = p.BaslangicAcisi + (p.Yon == DonusYonu.Sol ? Math.PI / 2 : -Math.PI / 2);
                    yield return new[] { p.BaslangicX + p.YaricapBaslangic * Math.Cos(sapma), p.BaslangicY + p.YaricapBaslangic * Math.Sin(sapma) };
                }
        }

        /// <summary>Referans noktasına en yakın dik ayağı (<see cref="DikNoktaTam"/> ile aynı).</summary>
        public override PointF? DikNoktaAl(PointF referans)
        {
            double[] bulunan = DikNoktaTam(referans.X, referans.Y);
            // Double coordinates are narrowed to float for the PointF.
            return bulunan == null ? (PointF?)null : new PointF((float)bulunan[0], (float)bulunan[1]);
        }

        /// <summary>Verilen noktaya en yakın dik ayağı: doğruda dik izdüşüm, kurpta merkezden geçen ışının çemberle kesişimi, spiralde örnek poliçizgi.</summary>
        public double[] DikNoktaTam(double rx, double ry)
        {
            double[] enIyi = null;
            double enKucuk = double.MaxValue;
            // Keeps the nearest candidate by squared distance; the result stays null when no
            // segment offers a perpendicular foot.
            void Aday(double x, double y) { double d = (x - rx) * (x - rx) + (y - ry) * (y - ry); if (d < enKucuk) { enKucuk = d; enIyi = new[] { x, y }; } }
            foreach (GuzergahParcasi p in TumParcalar)
            {
                if (p.Tip == GuzergahParcaTipi.Dogru)
                {
                    double cos = Math.Cos(p.BaslangicAcisi), sin = Math.Sin(p.BaslangicAcisi);
                    double t = (rx - p.BaslangicX) * cos + (ry - p.BaslangicY) * sin;
                    // A foot is accepted only within [0, length] with 1e-9 slack, so a point
                    // beyond either end gives no candidate from that segment.
                    if (t >= -1e-9 && t <= p.Uzunluk + 1e-9) Aday(p.BaslangicX + t * cos, p.BaslangicY + t * sin);
                }
                else if (p.Tip == GuzergahParcaTipi.Kurp)
                {
                    bool sol = p.Yon == DonusYonu.Sol;
                    double yaricap = p.YaricapBaslangic;
                    double merkezAci = p.BaslangicAcisi + (sol ? Math.PI / 2 : -Math.PI / 2);
                    double cx = p.BaslangicX + yaricap * Math.Cos(merkezAci), cy = p.BaslangicY + yaricap * Math.Sin(merkezAci);
                    // Sweep from the start radius to the reference ray, mirrored for right turns
                    // and folded into [0, 2π).
                    double sapma = Math.Atan2(ry - cy, rx - cx) - Math.Atan2(p.BaslangicY - cy, p.BaslangicX - cx);
                    if (!sol) sapma = -sapma;
                    sapma = (sapma % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
                    // Example: a Sol curve with R = 100 and length 50; a ray 0.3 rad past the
                    // start gives 30 m, within 50, so the point on the circle along that ray is a
                    // candidate.
                    if (sapma * yaricap <= p.Uzunluk + 1e-9) { double m = Math.Atan2(ry - cy, rx - cx); Aday(cx + yaricap * Math.Cos(m), cy + yaricap * Math.Sin(m)); }
                }
                else
                    for (int i = 0; i + 1 < p.OrnekX.Length; i++)
                    {
                        double ax = p.OrnekX[i], ay = p.OrnekY[i], bx = p.OrnekX[i + 1] - ax, by = p.OrnekY[i + 1] - ay;
                        double uzunKare = bx * bx + by * by;
                        // Spirals and any other non-Dogru, non-Kurp type use the sample chords;
                        // degenerate chords are skipped.
                        if (uzunKare < 1e-12) continue;
                        double t = ((rx - ax) * bx + (ry - ay) * by) / uzunKare;
                        if (t >= 0 && t <= 1) Aday(ax + t * bx, ay + t * by);
                    }
            }
            return enIyi;
        }

        /// <summary>Parçaların uç ve orta noktaları.</summary>
        public override IEnumerable<PointF> UcNoktalariAl()
        {
            foreach (GuzergahParcasi p in KopukParcalar)
            {
                yield return new PointF((float)p.BaslangicX, (float)p.BaslangicY);
                // A middle sample is given only when there are more than two samples, so a Dogru,
                // with exactly two, yields no middle point.
                if (p.OrnekX.Length > 2) yield return new PointF((float)p.OrnekX[p.OrnekX.Length / 2], (float)p.OrnekY[p.OrnekY.Length / 2]);
                yield return new PointF((float)p.BitisX, (float)p.BitisY);
            }
            // Main segments yield start and middle here; only the last segment's end is added
            // after the loop.
            foreach (GuzergahParcasi p in Parcalar)
            {
                yield return new PointF((float)p.BaslangicX, (float)p.BaslangicY);
                if (p.OrnekX.Length > 2) yield return new PointF((float)p.OrnekX[p.OrnekX.Length / 2], (float)p.OrnekY[p.OrnekY.Length / 2]);
            }
            if (Parcalar.Count > 0) yield return new PointF((float)Parcalar[Parcalar.Count - 1].BitisX, (float)Parcalar[Parcalar.Count - 1].BitisY);
        }
        /// <summary>Ana zincirin some noktalarıyla temsil edilip edilemediği.</summary>
        [Browsable(false)] public bool SomeModeliGecerli { get; private set; }
        /// <summary>Tutamaçlar yalnız seçiliyken ya da bir parça vurguluyken gösterilir.</summary>
        [Browsable(false)] public bool TutamaclarEtkin => Secili || VurguluParca >= 0;

        internal static double AciyiSar(double aci)
        {
            while (aci > Math.PI) aci -= 2 * Math.PI;
            while (aci <= -Math.PI) aci += 2 * Math.PI;
            return aci;
        }

        static GuzergahParcasi KiriksizKopya(GuzergahParcasi parca)
        {
            // Group copies are stored without kinks because SomeModelindenKur assigns every kink
            // itself when it rebuilds the chain.
            GuzergahParcasi kopya = parca.Kopyala(false);
            kopya.KirikAcisi = 0;
            return kopya;
        }

        /// <summary>Grup tek kurp ve o kurbun yarıçapına bağlanan spirallerden oluşuyorsa (hepsi aynı yöne) kurbu döndürür, değilse null.</summary>
        static GuzergahParcasi BasitGrubunKurbu(List<GuzergahParcasi> grup)
        {
            var kurplar = grup.Where(p => p.Tip == GuzergahParcaTipi.Kurp).ToList();
            // A simple group has exactly one Kurp and a single Yon shared by all its segments.
            if (kurplar.Count != 1 || grup.Any(p => p.Yon != grup[0].Yon)) return null;
            double r = kurplar[0].YaricapBaslangic;
            foreach (GuzergahParcasi p in grup)
                if (p.Tip == GuzergahParcaTipi.Spiral)
                {
                    // Each spiral must have exactly one infinite radius end, and its finite end
                    // must match the curve radius within a relative 1e-6.
                    double pr = double.IsInfinity(p.YaricapBaslangic) ? p.YaricapBitis : p.YaricapBaslangic;
                    if (double.IsInfinity(p.YaricapBaslangic) == double.IsInfinity(p.YaricapBitis) || Math.Abs(pr - r) > 1e-6 * r) return null;
                }
            return kurplar[0];
        }

        static void GrupYaricapiniAyarla(List<GuzergahParcasi> grup, double yaricap)
        {
            // Kurp segments take the radius at both ends; spirals only at their finite ends, so
            // their infinite ends are kept.
            foreach (GuzergahParcasi p in grup)
                if (p.Tip == GuzergahParcaTipi.Kurp) p.YaricapBaslangic = p.YaricapBitis = yaricap;
                else if (p.Tip == GuzergahParcaTipi.Spiral)
                {
                    if (!double.IsInfinity(p.YaricapBaslangic)) p.YaricapBaslangic = yaricap;
                    if (!double.IsInfinity(p.YaricapBitis)) p.YaricapBitis = yaricap;
                }
        }

        /// <summary>
        /// Signed turning angle of a linearly varying curvature: mean curvature times length.
        /// Example: k0 = 0, k1 = 0.01, u = 100 gives 0.5 rad.
        /// </summary>
        static double Donus(GuzergahParcasi p) => (p.BaslangicEgriligi + p.BitisEgriligi) / 2 * p.Uzunluk;

        /// <summary>Ana zinciri some noktalarına ve kurp gruplarına ayırır; bir grup someye oturmuyorsa model geçersiz sayılır.</summary>
        void SomeleriGuncelle()
        {
            List<GuzergahSomesi> someler = new List<GuzergahSomesi>();
            bool gecerli = true;
            List<GuzergahParcasi> acikGrup = new List<GuzergahParcasi>();

            // Intersects the group's entry and exit tangents in a frame aligned with the entry
            // heading, where (boyuna, enine) is the end point relative to the start and donus the
            // total turn.
            GuzergahSomesi GrupSomesi(List<GuzergahParcasi> grup)
            {
                GuzergahParcasi ilk = grup[0], son = grup[grup.Count - 1];
                double donus = grup.Sum(p => Donus(p));
                double dx = son.BitisX - ilk.BaslangicX, dy = son.BitisY - ilk.BaslangicY;
                double cos = Math.Cos(ilk.BaslangicAcisi), sin = Math.Sin(ilk.BaslangicAcisi);
                double boyuna = dx * cos + dy * sin, enine = -dx * sin + dy * cos;
                double sinDonus = Math.Sin(donus);
                // Turns of magnitude at or above the 3.1405926535897932 limit, or with sin(donus)
                // below 1e-9, have no usable tangent intersection.
                if (Math.Abs(donus) >= 3.1405926535897932 || Math.Abs(sinDonus) < 1e-9) return null;
                // Example: a 90° turn on a single arc of radius 100 ends at (100, 100) in this
                // frame; sin = 1 and cos = 0 give both tangents 100, so the some point lies 100 m
                // ahead of the entry.
                double girisTeget = boyuna - enine * Math.Cos(donus) / sinDonus;
                double cikisTeget = enine / sinDonus;
                // A tangent shorter than −1e-6 means the group bends past its own intersection and
                // cannot be represented by a some point.
                if (girisTeget < -1e-6 || cikisTeget < -1e-6) return null;
                GuzergahSomesi some = new GuzergahSomesi
                {
                    X = ilk.BaslangicX + girisTeget * cos, Y = ilk.BaslangicY + girisTeget * sin,
                    Grup = grup.Select(KiriksizKopya).ToList(),
                    GirisX = ilk.BaslangicX, GirisY = ilk.BaslangicY, CikisX = son.BitisX, CikisY = son.BitisY,
                    ParcaSiralari = grup.Select(p => Parcalar.IndexOf(p)).ToList()
                };
                // Only a simple group gets a middle handle, placed at the mid km of its Kurp.
                GuzergahParcasi kurp = BasitGrubunKurbu(grup);
                double ortaX, ortaY, ortaAci;
                if (kurp != null && KonumAl(kurp.BaslangicKm + kurp.Uzunluk / 2, out ortaX, out ortaY, out ortaAci))
                {
                    some.OrtaTutamacVar = true;
                    some.OrtaX = ortaX;
                    some.OrtaY = ortaY;
                }
                return some;
            }

            // Tries the whole open group as one some; if that fails, each segment is tried alone,
            // and any single failure marks the whole model invalid.
            void GrubuKapat()
            {
                if (acikGrup.Count == 0) return;
                GuzergahSomesi some = GrupSomesi(acikGrup);
                if (some != null) someler.Add(some);
                else
                    foreach (GuzergahParcasi p in acikGrup)
                    {
                        GuzergahSomesi tek = GrupSomesi(new List<GuzergahParcasi> { p });
                        if (tek == null) gecerli = false;
                        else someler.Add(tek);
                    }
                acikGrup.Clear();
            }

            GuzergahParcasi onceki = null;
            foreach (GuzergahParcasi parca in Parcalar)
            {
                // A non-first, unpinned segment with a nonzero kink closes any open group and adds
                // a some with no group at the kink; a curved segment there also opens a new group.
                if (onceki != null && !parca.Sabit && Math.Abs(parca.KirikAcisi) > 1e-9)
                {
                    GrubuKapat();
                    // A some with no group has its entry, exit and point at the same place.
                    someler.Add(new GuzergahSomesi { X = parca.BaslangicX, Y = parca.BaslangicY, GirisX = parca.BaslangicX, GirisY = parca.BaslangicY, CikisX = parca.BaslangicX, CikisY = parca.BaslangicY });
                    if (parca.Tip != GuzergahParcaTipi.Dogru) acikGrup.Add(parca);
                }
                else if (parca.Tip == GuzergahParcaTipi.Dogru)
                {
                    // A Dogru closes an open group; between two Dogru segments, a heading jump
                    // without a kink, as after a pinned segment, also adds a bare some.
                    if (acikGrup.Count > 0) GrubuKapat();
                    else if (onceki != null && onceki.Tip == GuzergahParcaTipi.Dogru && Math.Abs(AciyiSar(parca.BaslangicAcisi - onceki.BitisAcisi)) > 1e-7)
                        someler.Add(new GuzergahSomesi { X = parca.BaslangicX, Y = parca.BaslangicY, GirisX = parca.BaslangicX, GirisY = parca.BaslangicY, CikisX = parca.BaslangicX, CikisY = parca.BaslangicY });
                }
                else
                {
                    // Two curved segments meeting where both curvatures are zero belong to
                    // different somes. Example: spiral-curve-spiral followed directly by another
                    // spiral-curve-spiral gives two groups.
                    if (acikGrup.Count > 0 && onceki.BitisEgriligi == 0 && parca.BaslangicEgriligi == 0) GrubuKapat();
                    acikGrup.Add(parca);
                }
                onceki = parca;
            }
            GrubuKapat();
            Someler = someler;
            // The model is usable only if every group fitted, the chain is not empty and no
            // segment is both AraBaglanti and pinned.
            SomeModeliGecerli = gecerli && Parcalar.Count > 0 && !Parcalar.Any(p => p.AraBaglanti && p.Sabit);
        }

        /// <summary>Some modelinin noktaları (başlangıç, someler, bitiş) ve her somenin kurp grubunun kopyası.</summary>
        public bool SomeModeliAl(out List<double[]> noktalar, out List<List<GuzergahParcasi>> gruplar)
        {
            noktalar = new List<double[]>();
            gruplar = new List<List<GuzergahParcasi>>();
            // Returns false with empty lists when the model is invalid or there are no main
            // segments.
            if (!SomeModeliGecerli || Parcalar.Count == 0) return false;
            noktalar.Add(new[] { Parcalar[0].BaslangicX, Parcalar[0].BaslangicY });
            foreach (GuzergahSomesi some in Someler)
            {
                noktalar.Add(new[] { some.X, some.Y });
                // Groups are handed out as copies, so callers may edit them without touching
                // Someler; the lists always hold two more points than groups.
                gruplar.Add(some.Grup.Select(p => p.Kopyala(false)).ToList());
            }
            noktalar.Add(new[] { Parcalar[Parcalar.Count - 1].BitisX, Parcalar[Parcalar.Count - 1].BitisY });
            return true;
        }

        /// <summary>Kurp grubunu verilen sapma açısına oturtur; giriş ve çıkış teğet boylarını verir.</summary>
        public static bool GrubuYerlestir(List<GuzergahParcasi> grup, double sapma, out double girisTeget, out double cikisTeget)
        {
            double ortaMesafe;
            // Wrapper that drops the middle-point distance and protects no segment.
            return GrubuYerlestir(grup, sapma, out girisTeget, out cikisTeget, out ortaMesafe, null);
        }

        static bool GrubuYerlestir(List<GuzergahParcasi> grup, double sapma, out double girisTeget, out double cikisTeget, out double ortaMesafe, GuzergahParcasi korunacak = null)
        {
            girisTeget = cikisTeget = ortaMesafe = 0;
            // An empty group fits any deflection with zero tangents.
            if (grup.Count == 0) return true;
            // Rejects a deflection under 1e-6 rad or over the same 3.1405926535897932 limit that
            // GrupSomesi uses.
            if (Math.Abs(sapma) < 1e-6 || Math.Abs(sapma) > 3.1405926535897932) return false;
            // Mutates the passed group: when all segments share one Yon, they are turned to Sol
            // for positive deflection and Sag otherwise.
            if (grup.All(p => p.Yon == grup[0].Yon))
                foreach (GuzergahParcasi p in grup) p.Yon = sapma > 0 ? DonusYonu.Sol : DonusYonu.Sag;
            // En uzun (korunmayan) kurbun boyu, grubun toplam dönüşü sapmaya eşit olacak biçimde ayarlanır
            GuzergahParcasi kurp = grup.Where(p => p.Tip == GuzergahParcaTipi.Kurp && p != korunacak).OrderByDescending(p => p.Uzunluk).FirstOrDefault();
            // The longest curve other than korunacak absorbs the difference. Example: deflection
            // 0.8 rad, two spirals turning 0.25 rad each, curvature 0.005 gives (0.8 − 0.5)/0.005
            // = 60 m.
            if (kurp != null)
            {
                double digerDonus = grup.Where(p => p != kurp).Sum(p => Donus(p));
                double boy = (sapma - digerDonus) / kurp.BaslangicEgriligi;
                // A zero curvature, giving NaN or infinity, or a length under 0.0001 m means the
                // group cannot reach this deflection.
                if (double.IsNaN(boy) || double.IsInfinity(boy) || boy < 0.0001) return false;
                kurp.Uzunluk = boy;
            }
            else if (Math.Abs(grup.Sum(p => Donus(p)) - sapma) > 1e-9) return false;
            // The copies are laid out from origin (0, 0) at heading 0, the new object's defaults,
            // so the end coordinates are already in the entry frame.
            GuzergahNesnesi gecici = new GuzergahNesnesi();
            gecici.Parcalar.AddRange(grup.Select(p => p.Kopyala(false)));
            gecici.Hesapla();
            GuzergahParcasi son = gecici.Parcalar[gecici.Parcalar.Count - 1];
            double sinSapma = Math.Sin(sapma);
            // Same tangent formulas as GrupSomesi, with the local end point and the requested
            // deflection.
            girisTeget = son.BitisX - son.BitisY * Math.Cos(sapma) / sinSapma;
            cikisTeget = son.BitisY / sinSapma;
            if (kurp != null)
            {
                // The distance measured is from the local some point (girisTeget, 0) to the middle
                // of the absorbing curve; KurpOrtasiniTasi drives it toward a target.
                GuzergahParcasi orta = gecici.Parcalar[grup.IndexOf(kurp)];
                double ox, oy, oa;
                if (gecici.KonumAl(orta.BaslangicKm + orta.Uzunluk / 2, out ox, out oy, out oa))
                    ortaMesafe = Math.Sqrt((ox - girisTeget) * (ox - girisTeget) + oy * oy);
            }
            // Succeeds only if both tangents are non-negative within 1e-9.
            return girisTeget >= -1e-9 && cikisTeget >= -1e-9;
        }

        /// <summary>Ana zinciri some noktalarından ve kurp gruplarından yeniden kurar.</summary>
        public bool SomeModelindenKur(List<double[]> noktalar, List<List<GuzergahParcasi>> gruplar, out string hata)
            => SomeModelindenKur(noktalar, gruplar, out hata, -1, -1);

        bool SomeModelindenKur(List<double[]> noktalar, List<List<GuzergahParcasi>> gruplar, out string hata, int korunanSome, int korunanParca)
        {
            hata = null;
            int someSayisi = noktalar.Count - 2;
            // Needs at least two points and one group per interior point; these counts are what
            // SomeModeliAl produces.
            if (someSayisi < 0 || gruplar.Count != someSayisi) { hata = "Güzergah için en az iki nokta gerekir."; return false; }
            double[] dogrultular = new double[noktalar.Count - 1];
            double[] boylar = new double[noktalar.Count - 1];
            for (int i = 0; i + 1 < noktalar.Count; i++)
            {
                double dx = noktalar[i + 1][0] - noktalar[i][0], dy = noktalar[i + 1][1] - noktalar[i][1];
                boylar[i] = Math.Sqrt(dx * dx + dy * dy);
                // Coincident consecutive points would make a zero-length leg with no direction.
                if (boylar[i] < 1e-6) { hata = "Art arda iki nokta üst üste gelemez."; return false; }
                dogrultular[i] = Math.Atan2(dy, dx);
            }
            // Work is done on kink-free copies, so GrubuYerlestir's changes to lengths and Yon do
            // not reach the caller's groups.
            List<List<GuzergahParcasi>> kopyalar = gruplar.Select(g => g.Select(KiriksizKopya).ToList()).ToList();
            double[] girisTegetleri = new double[someSayisi], cikisTegetleri = new double[someSayisi];
            for (int s = 0; s < someSayisi; s++)
            {
                // The protected segment applies only to the some being edited, as passed by
                // SomeParcasiniDegistir.
                GuzergahParcasi korunacak = s == korunanSome && korunanParca >= 0 && korunanParca < kopyalar[s].Count ? kopyalar[s][korunanParca] : null;
                double ortaMesafe;
                if (!GrubuYerlestir(kopyalar[s], AciyiSar(dogrultular[s + 1] - dogrultular[s]), out girisTegetleri[s], out cikisTegetleri[s], out ortaMesafe, korunacak))
                {
                    hata = (s + 1) + ". somedeki kurp grubu bu sapma açısına oturmuyor (kurpların toplam dönüşü sapmayı aşıyor ya da kurp boyu sıfırın altına düşüyor).";
                    return false;
                }
            }
            List<GuzergahParcasi> parcalar = new List<GuzergahParcasi>();
            double bekleyenKirik = 0;
            void ParcaEkle(GuzergahParcasi parca)
            {
                // The first segment gets no kink because the start heading is set to the first
                // leg's direction.
                parca.KirikAcisi = parcalar.Count == 0 ? 0 : bekleyenKirik;
                bekleyenKirik = 0;
                parcalar.Add(parca);
            }
            for (int i = 0; i < boylar.Length; i++)
            {
                // Straight between somes = leg length minus the previous exit tangent and the next
                // entry tangent. Example: 300 − 100 − 120 = 80 m.
                double dogruBoyu = boylar[i] - (i > 0 ? cikisTegetleri[i - 1] : 0) - (i < someSayisi ? girisTegetleri[i] : 0);
                if (dogruBoyu < -1e-6) { hata = "Kurplar noktalar arasına sığmıyor (teğet boyları doğrunun boyunu aşıyor)."; return false; }
                // Straights of 1e-6 or less are omitted; no segment is added for them.
                if (dogruBoyu > 1e-6) ParcaEkle(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = dogruBoyu });
                if (i < someSayisi)
                {
                    // A some with an empty group bends the alignment as a pure kink, carried to
                    // whichever segment is added next.
                    if (kopyalar[i].Count == 0) bekleyenKirik += AciyiSar(dogrultular[i + 1] - dogrultular[i]);
                    foreach (GuzergahParcasi parca in kopyalar[i]) ParcaEkle(parca);
                }
            }
            // All checks come before any state change, so a failure leaves Parcalar, the start
            // pose and km as they were; detached segments and BaslangicKm are never changed here.
            if (parcalar.Count == 0) { hata = "Güzergahta parça kalmıyor."; return false; }
            BaslangicX = noktalar[0][0];
            BaslangicY = noktalar[0][1];
            BaslangicAcisi = dogrultular[0];
            Parcalar.Clear();
            Parcalar.AddRange(parcalar);
            Hesapla();
            return true;
        }

        public System.Collections.Generic.IList<double[]> TutamaclariAl()
        {
            List<double[]> tutamaclar = new List<double[]>();
            // Handles are listed only while selected or while a segment is highlighted.
            if (!TutamaclarEtkin) return tutamaclar;

            List<double[]> someNoktalari;
            List<List<GuzergahParcasi>> someGruplari;
            if (SomeModeliAl(out someNoktalari, out someGruplari))
            {
                // Order is some points (start, somes, end), then middle handles, then segment end
                // handles; TutamacTasi decodes indices in this same order, so the two must change
                // together.
                tutamaclar.AddRange(someNoktalari);
                foreach (GuzergahSomesi some in Someler) if (some.OrtaTutamacVar) tutamaclar.Add(new[] { some.OrtaX, some.OrtaY });
            }
            foreach (int parca in UcTutamaciOlanParcalar()) tutamaclar.Add(new[] { Parcalar[parca].BitisX, Parcalar[parca].BitisY });
            return tutamaclar;
        }

        /// <summary>Bitiş ucunda tutamaç gösterilecek parçaların sıraları (yalnız bir parça vurguluyken; some modeli geçerliyse son parça hariç).</summary>
        List<int> UcTutamaciOlanParcalar()
        {
            List<int> sonuclar = new List<int>();
            if (VurguluParca < 0) return sonuclar;
            // Only while a segment is highlighted: every main segment's end, except the last one
            // when the some model is valid, since the model's last point already covers it.
            for (int p = SomeModeliGecerli ? Parcalar.Count - 1 : Parcalar.Count, i = 0; i < p; i++) sonuclar.Add(i);
            return sonuclar;
        }

        /// <summary>Tutamacı (some noktası, kurp ortası ya da parça ucu) verilen noktaya taşır.</summary>
        public bool TutamacTasi(int tutamac, double x, double y)
        {
            if (tutamac < 0) return false;
            List<double[]> someNoktalari;
            List<List<GuzergahParcasi>> someGruplari;
            // Number of handles that belong to the some model; 0 when the model is invalid, so
            // every index then falls to segment end handles.
            int someTutamacSayisi = SomeModeliAl(out someNoktalari, out someGruplari) ? someNoktalari.Count + Someler.Count(s => s.OrtaTutamacVar) : 0;
            if (tutamac >= someTutamacSayisi)
            {
                List<int> ucler = UcTutamaciOlanParcalar();
                int parca = tutamac - someTutamacSayisi;
                return parca < ucler.Count && ParcaUcunuTasi(ucler[parca], x, y);
            }
            // Son nokta doğru olmayan bir parçada bitiyorsa o parçanın boyu değiştirilir
            if (tutamac == someNoktalari.Count - 1 && Parcalar.Count > 0 && Parcalar[Parcalar.Count - 1].Tip != GuzergahParcaTipi.Dogru) return ParcaUcunuTasi(Parcalar.Count - 1, x, y);
            // Moving a some point replaces it in the exported list and rebuilds from the model; a
            // failed rebuild leaves the chain unchanged.
            if (tutamac < someNoktalari.Count)
            {
                someNoktalari[tutamac] = new[] { x, y };
                string hata;
                return SomeModelindenKur(someNoktalari, someGruplari, out hata);
            }
            int ortaDizini = tutamac - someNoktalari.Count;
            // The middle-handle index counts only somes that have a middle handle.
            for (int s = 0; s < Someler.Count; s++) if (Someler[s].OrtaTutamacVar && ortaDizini-- == 0) return KurpOrtasiniTasi(s, x, y, someNoktalari, someGruplari);
            return false;
        }

        /// <summary>Parçanın başından verilen boydaki noktası (Simpson geometrisiyle).</summary>
        static void ParcaSonu(GuzergahParcasi parca, double boy, out double x, out double y)
        {
            // Unlike ParcaKonumu, the curvature ramp is spread over boy itself, so a stretched
            // spiral still runs from k0 to k1 over its new length; boy of zero or less returns the
            // start point.
            double k0 = parca.BaslangicEgriligi, k1 = parca.BitisEgriligi, a0 = parca.BaslangicAcisi;
            const int n = 64;
            double adim = boy / n, dx = 0, dy = 0;
            for (int j = 0; j <= n; j++)
            {
                int agirlik = (j == 0 || j == n) ? 1 : j % 2 == 1 ? 4 : 2;
                double s = j * adim;
                double a = boy <= 0 ? a0 : a0 + k0 * s + (k1 - k0) * s * s / (2 * boy);
                dx += agirlik * Math.Cos(a); dy += agirlik * Math.Sin(a);
            }
            x = parca.BaslangicX + dx * adim / 3;
            y = parca.BaslangicY + dy * adim / 3;
        }

        /// <summary>Parçanın boyunu, bitiş ucu verilen noktaya en yakın gelecek biçimde değiştirir; sonraki parçaların sabitliği kalkar ve zincir yeniden hesaplanır.</summary>
        bool ParcaUcunuTasi(int sira, double x, double y)
        {
            GuzergahParcasi parca = Parcalar[sira];
            double Uzaklik(double boy) { double px, py; ParcaSonu(parca, boy, out px, out py); return (px - x) * (px - x) + (py - y) * (py - y); }
            double yeniBoy;
            // For a Dogru the new length is the projection of the target onto the start heading; a
            // negative value is rejected below.
            if (parca.Tip == GuzergahParcaTipi.Dogru)
                yeniBoy = (x - parca.BaslangicX) * Math.Cos(parca.BaslangicAcisi) + (y - parca.BaslangicY) * Math.Sin(parca.BaslangicAcisi);
            else if (parca.Tip == GuzergahParcaTipi.Kurp)
            {
                bool sol = parca.Yon == DonusYonu.Sol;
                double merkezAci = parca.BaslangicAcisi + (sol ? Math.PI / 2 : -Math.PI / 2);
                double cx = parca.BaslangicX + parca.YaricapBaslangic * Math.Cos(merkezAci), cy = parca.BaslangicY + parca.YaricapBaslangic * Math.Sin(merkezAci);
                double sapma = Math.Atan2(y - cy, x - cx) - Math.Atan2(parca.BaslangicY - cy, parca.BaslangicX - cx);
                if (!sol) sapma = -sapma;
                sapma = (sapma % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
                // The arc length to the target's ray, measured in the turn direction, lies in [0,
                // 2πR). Example: R = 200 and a ray 0.25 rad past the start give 50 m.
                yeniBoy = sapma * parca.YaricapBaslangic;
            }
            else
            {
                // Spiral: kaba tarama ile en yakın boy bulunur, altın oran aramasıyla inceltilir
                double ustSinir = 3 * (parca.Uzunluk + Math.Sqrt(Math.Pow(x - parca.BaslangicX, 2) + Math.Pow(y - parca.BaslangicY, 2)));
                // Coarse scan over 120 lengths up to three times the current length plus the
                // target distance. Example: length 80 and distance 40 give 360, in 3 m steps.
                double enIyi = 0, enIyiUzaklik = double.MaxValue;
                for (int i = 1; i <= 120; i++)
                {
                    double aday = ustSinir * i / 120;
                    double u = Uzaklik(aday);
                    if (u < enIyiUzaklik) { enIyiUzaklik = u; enIyi = aday; }
                }
                // The bracket spans one step on each side of the best sample, with its lower end
                // at least 1 mm.
                double kX = Math.Max(KopuklukToleransi, enIyi - ustSinir / 120), kY = enIyi + ustSinir / 120;
                double altinOran = (Math.Sqrt(5) - 1) / 2;
                for (int i = 0; i < 60; i++)
                {
                    // Golden-section step: the bracket shrinks by about 0.618 per iteration, so 60
                    // iterations leave about 3e-13 of its width.
                    double c = kY - altinOran * (kY - kX), d = kX + altinOran * (kY - kX);
                    if (Uzaklik(c) < Uzaklik(d)) kY = d; else kX = c;
                }
                yeniBoy = (kX + kY) / 2;
            }
            // Lengths under 1 mm or NaN are refused without changing the segment.
            if (double.IsNaN(yeniBoy) || yeniBoy < KopuklukToleransi) return false;
            parca.Uzunluk = yeniBoy;
            // Releasing pins after this segment lets the following segments move with the new end;
            // AraBaglanti segments keep theirs.
            SabitleriBirak(sira + 1);
            Hesapla();
            return true;
        }

        /// <summary>Kurp orta tutamacını taşır: grubun yarıçapı, kurp ortasının someden uzaklığı istenen ofsete ulaşacak biçimde ikili aramayla bulunur.</summary>
        bool KurpOrtasiniTasi(int someSirasi, double x, double y, List<double[]> noktalar, List<List<GuzergahParcasi>> gruplar)
        {
            GuzergahSomesi some = Someler[someSirasi];
            double vx = some.OrtaX - some.X, vy = some.OrtaY - some.Y, vUzunluk = Math.Sqrt(vx * vx + vy * vy);
            if (vUzunluk < 1e-9) return false;
            // The target offset is the dragged point projected onto the direction from the some
            // point to the current middle point; it must be positive.
            double hedefOfset = ((x - some.X) * vx + (y - some.Y) * vy) / vUzunluk;
            if (hedefOfset <= 1e-6) return false;
            // Point 0 is the chain start, so the some at index someSirasi sits at
            // noktalar[someSirasi + 1] between its neighbours.
            double[] a = noktalar[someSirasi], b = noktalar[someSirasi + 1], c = noktalar[someSirasi + 2];
            double sapma = AciyiSar(Math.Atan2(c[1] - b[1], c[0] - b[0]) - Math.Atan2(b[1] - a[1], b[0] - a[0]));
            double altSinir = 0.01, ustSinir = 1e7;
            double r = 0, ofset;
            for (int i = 0; i < 70; i++)
            {
                // Bisection on a log scale over [0.01, 1e7]; the first trial is sqrt(0.01·1e7) ≈
                // 316.2. A failed fit or a middle point still too close raises the lower bound.
                r = Math.Sqrt(altSinir * ustSinir);
                List<GuzergahParcasi> kopya = gruplar[someSirasi].Select(KiriksizKopya).ToList();
                GrupYaricapiniAyarla(kopya, r);
                double girisRotasyon, cikisRotasyon;
                if (!GrubuYerlestir(kopya, sapma, out girisRotasyon, out cikisRotasyon, out ofset) || ofset < hedefOfset) altSinir = r; else ustSinir = r;
            }
            // An upper bound still near 1e7 means no radius in range reaches the target offset.
            if (ustSinir >= 9e6) return false;
            // The radius is rounded to three decimals and written into the exported groups before
            // the chain is rebuilt from them.
            GrupYaricapiniAyarla(gruplar[someSirasi], Math.Round(ustSinir, 3));
            string hata;
            return SomeModelindenKur(noktalar, gruplar, out hata);
        }

        /// <summary>Bir somenin kurp grubundaki parçayı değiştirir; some noktaları sabit kalır ve zincir yeniden kurulur.</summary>
        public bool SomeParcasiniDegistir(int parcaSirasi, GuzergahParcasi yeni, bool uzunlukDegisti, out string hata)
        {
            hata = null;
            List<double[]> noktalar;
            List<List<GuzergahParcasi>> gruplar;
            if (!SomeModeliAl(out noktalar, out gruplar)) { hata = "Güzergah some noktalarıyla ifade edilemiyor."; return false; }
            // Finds the some whose curve group contains this main-chain index.
            int someSirasi = Someler.FindIndex(s => s.ParcaSiralari.Contains(parcaSirasi));
            if (someSirasi < 0) { hata = "Parça bir somenin kurp grubunda değil."; return false; }
            List<GuzergahParcasi> grup = gruplar[someSirasi];
            // The target is taken from the exported copy at the same position within its group.
            GuzergahParcasi hedef = grup[Someler[someSirasi].ParcaSiralari.IndexOf(parcaSirasi)];
            bool basitGrup = BasitGrubunKurbu(grup) != null;
            double[] giris = noktalar[someSirasi], kose = noktalar[someSirasi + 1], cikis = noktalar[someSirasi + 2];
            // Deflection at the some, wrapped into (-π, π], from the legs entering and leaving it.
            double sapma = AciyiSar(Math.Atan2(cikis[1] - kose[1], cikis[0] - kose[0]) - Math.Atan2(kose[1] - giris[1], kose[0] - giris[0]));
            int hedefGrupSirasi = grup.IndexOf(hedef);
            // In a group that is not simple, a curve whose length changes is protected and another
            // curve in the group absorbs the turn difference in GrubuYerlestir.
            if (hedef.Tip == GuzergahParcaTipi.Kurp && uzunlukDegisti && !basitGrup)
            {
                // Boy değişen kurp korunur, dönüş farkını gruptaki başka bir kurp karşılar
                if (!grup.Any(p => p.Tip == GuzergahParcaTipi.Kurp && p != hedef)) { hata = "Grupta boyu ayarlanabilecek başka kurp yok; giriş ve çıkış doğrultuları korunarak bu kurbun boyu değiştirilemez."; return false; }
                hedef.Uzunluk = yeni.Uzunluk;
                return SomeModelindenKur(noktalar, gruplar, out hata, someSirasi, hedefGrupSirasi);
            }
            if (hedef.Tip == GuzergahParcaTipi.Kurp && uzunlukDegisti)
            {
                // Tek kurplu grupta istenen kurp boyunu veren yarıçap ikili aramayla bulunur
                double altSinir = 0.01, ustSinir = 1e7, ulasilabilir = double.NaN;
                // In a simple group the curve length follows from the radius, so the radius is
                // bisected on a log scale; a failed fit or a curve still too short raises the
                // lower bound.
                for (int i = 0; i < 90; i++)
                {
                    double r = Math.Sqrt(altSinir * ustSinir);
                    List<GuzergahParcasi> kopya = grup.Select(KiriksizKopya).ToList();
                    GrupYaricapiniAyarla(kopya, r);
                    double a, b;
                    if (!GrubuYerlestir(kopya, sapma, out a, out b)) { altSinir = r; continue; }
                    double kurpBoyu = kopya.First(p => p.Tip == GuzergahParcaTipi.Kurp).Uzunluk;
                    if (kurpBoyu < yeni.Uzunluk) altSinir = r; else ustSinir = r;
                    ulasilabilir = kurpBoyu;
                }
                // Rejects when no fit was found, the bound stayed near 1e7 or the reached length
                // differs from the request by more than 1 mm.
                if (ustSinir >= 9e6 || double.IsNaN(ulasilabilir) || Math.Abs(ulasilabilir - yeni.Uzunluk) > KopuklukToleransi) { hata = "Bu kurp boyu, somedeki sapma açısı ve spiral boylarıyla elde edilemiyor."; return false; }
                GrupYaricapiniAyarla(grup, ustSinir);
            }
            else if (hedef.Tip == GuzergahParcaTipi.Kurp)
            {
                // Yarıçap değişimi: basit grupta tüm grup, değilse kurp ve ona bağlanan spiral uçları
                double yeniR = yeni.YaricapBaslangic;
                // A simple group takes the new radius throughout; otherwise only the curve and the
                // finite adjacent ends of its neighbouring spirals change.
                if (basitGrup) GrupYaricapiniAyarla(grup, yeniR);
                else
                {
                    if (hedefGrupSirasi > 0 && grup[hedefGrupSirasi - 1].Tip == GuzergahParcaTipi.Spiral && !double.IsInfinity(grup[hedefGrupSirasi - 1].YaricapBitis)) grup[hedefGrupSirasi - 1].YaricapBitis = yeniR;
                    if (hedefGrupSirasi + 1 < grup.Count && grup[hedefGrupSirasi + 1].Tip == GuzergahParcaTipi.Spiral && !double.IsInfinity(grup[hedefGrupSirasi + 1].YaricapBaslangic)) grup[hedefGrupSirasi + 1].YaricapBaslangic = yeniR;
                    hedef.YaricapBaslangic = hedef.YaricapBitis = yeniR;
                }
            }
            else
            {
                // Non-curve segments take the new length, and their radii are handled below.
                hedef.Uzunluk = yeni.Uzunluk;
                // True when the new radii keep the same infinite-end pattern as before and exactly
                // one end is infinite, as for a spiral joining a straight to a curve.
                bool yariCapTasir = double.IsInfinity(hedef.YaricapBaslangic) == double.IsInfinity(yeni.YaricapBaslangic) && double.IsInfinity(hedef.YaricapBitis) == double.IsInfinity(yeni.YaricapBitis) && !(double.IsInfinity(yeni.YaricapBaslangic) == double.IsInfinity(yeni.YaricapBitis));
                // In a simple group such a spiral's finite radius is carried to the whole group so
                // curve and spirals stay matched; otherwise both radii are copied as given.
                if (basitGrup && yariCapTasir) GrupYaricapiniAyarla(grup, double.IsInfinity(yeni.YaricapBaslangic) ? yeni.YaricapBitis : yeni.YaricapBaslangic);
                else { hedef.YaricapBaslangic = yeni.YaricapBaslangic; hedef.YaricapBitis = yeni.YaricapBitis; }
            }
            // The chain is rebuilt with the some points unchanged, so GrubuYerlestir re-fits each
            // group to its unchanged deflection.
            return SomeModelindenKur(noktalar, gruplar, out hata);
        }

        /// <summary>Some modeli önizlemesi: some noktalarında üçgen işaret, kurp grupları için kesik teğet çizgileri, kurp orta tutamaçları ve zincir uçları.</summary>
        void SomeleriCiz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            // Draws nothing unless the some model is valid.
            if (!SomeModeliGecerli || Parcalar.Count == 0) return;
            using (var kesikKalem = new Pen(Color.FromArgb(200, 120, 120, 120), 1) { DashStyle = DashStyle.Dash })
            using (var okKalemi = new Pen(Color.OrangeRed, 1.6f))
            using (var firca = new SolidBrush(Color.DodgerBlue))
            {
                foreach (GuzergahSomesi s in Someler)
                {
                    PointF e = gorunum.DunyadanEkrana(s.X, s.Y, panelGenislik, panelYukseklik);
                    // Somes with a curve group show dashed tangent lines entry → some → exit; bare
                    // somes get only the triangle.
                    if (s.Grup.Count > 0)
                    {
                        grafik.DrawLine(kesikKalem, gorunum.DunyadanEkrana(s.GirisX, s.GirisY, panelGenislik, panelYukseklik), e);
                        grafik.DrawLine(kesikKalem, e, gorunum.DunyadanEkrana(s.CikisX, s.CikisY, panelGenislik, panelYukseklik));
                    }
                    grafik.DrawPolygon(okKalemi, new[] { new PointF(e.X, e.Y - 7), new PointF(e.X - 6, e.Y + 5), new PointF(e.X + 6, e.Y + 5) });
                    if (s.OrtaTutamacVar)
                    {
                        PointF m = gorunum.DunyadanEkrana(s.OrtaX, s.OrtaY, panelGenislik, panelYukseklik);
                        grafik.FillEllipse(Brushes.OrangeRed, m.X - 5, m.Y - 5, 10, 10);
                        grafik.DrawEllipse(Pens.White, m.X - 5, m.Y - 5, 10, 10);
                    }
                }
                // Blue squares mark the chain start and end, the first and last points of the some
                // model.
                PointF besle = gorunum.DunyadanEkrana(Parcalar[0].BaslangicX, Parcalar[0].BaslangicY, panelGenislik, panelYukseklik);
                PointF son = gorunum.DunyadanEkrana(Parcalar[Parcalar.Count - 1].BitisX, Parcalar[Parcalar.Count - 1].BitisY, panelGenislik, panelYukseklik);
                grafik.FillRectangle(firca, besle.X - 4, besle.Y - 4, 8, 8);
                grafik.FillRectangle(firca, son.X - 4, son.Y - 4, 8, 8);
            }
        }

        /// <summary>
        /// The list is created on first access with this alignment as its owner.
        /// </summary>
        [Browsable(false)] public BoykesitListesi Boykesitler => _boykesitler ?? (_boykesitler = new BoykesitListesi(this));
        [DisplayName("Yüzey Boykesiti Sayısı")] public int BoykesitSayisi => Boykesitler.Count;

        [Browsable(false)]
        public TipKesitTanimi TipKesit
        {
            // Reading never returns null; a null stored by the setter is replaced with a new empty
            // definition.
            get { return _tipKesit ?? (_tipKesit = new TipKesitTanimi()); }
            set { _tipKesit = value; }
        }
        [DisplayName("Tip Kesit Aralığı Sayısı")] public int TipKesitAralikSayisi => TipKesit.Platformlar.Count;

        [DisplayName("Ad")] public string Ad { get; set; } = "";
        /// <summary>
        /// Get-only list filled and cleared in place; after editing it directly, Hesapla must run
        /// to refresh geometry, samples and the some model.
        /// </summary>
        [Browsable(false)] public List<GuzergahParcasi> Parcalar { get; } = new List<GuzergahParcasi>();
        /// <summary>
        /// Detached segments; their chainages stay NaN after layout.
        /// </summary>
        [Browsable(false)] public List<GuzergahParcasi> KopukParcalar { get; } = new List<GuzergahParcasi>();
        [Browsable(false)] public List<DuseyNokta> Dusey { get; } = new List<DuseyNokta>();
        [Browsable(false)] public DeverTablosu Dever { get; set; } = new DeverTablosu();
        /// <summary>
        /// -1 means no highlight; any value of 0 or more also turns on handles through
        /// TutamaclarEtkin.
        /// </summary>
        [Browsable(false)] public int VurguluParca { get; set; } = -1;
        [Browsable(false)] public int VurguluKopukParca { get; set; } = -1;

        /// <summary>Ana zincirin some noktaları ve kurp grupları.</summary>
        [Browsable(false)] public List<GuzergahSomesi> Someler { get; private set; } = new List<GuzergahSomesi>();
    }
}
