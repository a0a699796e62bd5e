/*
 * Holds a triangulated surface as parallel point lists (number, X, Y, Z) plus a flat list of
 * triangle indices. Deletions are marked in place rather than removed. Counts, bounds, unique
 * edges, boundary rings and contours are cached and rebuilt when Surum changes; every data change
 * takes a new Surum from a shared counter. Editing commands wrap their changes between Baslat and
 * Bitir, which save the prior point and triangle values so GeriAl can restore them. The
 * directed-edge neighbour map is patched during edits and discarded otherwise. Gaps left by
 * removed triangles are refilled by a constrained Delaunay helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace XmlToValnetix.Cizim
{
    /// <summary>Yüzeyde elle yapılan, geri alınabilir bir düzenleme (Yüzey Düzenle komutları).
    /// Geri almak için düzenlemeden önceki değerleri tutar.</summary>
    public class YuzeyDuzenlemesi
    {
        /// <summary>
        /// Sira is one above the highest existing edit number; Tarih is the local time at which the
        /// edit started.
        /// </summary>
        public int Sira;
        public string Tanim;
        public DateTime Tarih;

        /// <summary>
        /// List lengths before and after the edit. Undo compares the after-lengths with the current
        /// lengths to decide whether appended items can be cut off or must only be marked deleted.
        /// </summary>
        internal int NoktaOnce, UcgenOnce, NoktaSonra, UcgenSonra;
        /// <summary>Değişen noktaların önceki ve sonraki değerleri.</summary>
        internal readonly Dictionary<int, YuzeyNoktaDegeri> EskiNoktalar = new Dictionary<int, YuzeyNoktaDegeri>();
        /// <summary>
        /// Filled by Bitir or Vazgec for each key of EskiNoktalar, so undo can tell whether a point
        /// still holds the value this edit gave it.
        /// </summary>
        internal readonly Dictionary<int, YuzeyNoktaDegeri> YeniNoktalar = new Dictionary<int, YuzeyNoktaDegeri>();
        /// <summary>Değişen üçgen kayıtlarının (Ucgenler dizini) önceki değerleri.</summary>
        internal readonly Dictionary<int, int> EskiUcgenler = new Dictionary<int, int>();
    }

    /// <summary>
    /// Snapshot of one point's number and coordinates; a null No records a deleted point.
    /// </summary>
    internal struct YuzeyNoktaDegeri
    {
        public string No;
        public double X, Y, Z;
    }

    /// <summary>
    /// Üçgen ağıyla (TIN) tanımlı yüzey. X doğuya (sağa), Y kuzeye (yukarı) çizim koordinatıdır.
    /// Silinen noktanın numarası null, silinen üçgenin dizinleri negatiftir (~dizin); listeler yerinde
    /// düzenlenebilir, koordinatlar dışarıdan değişince KoordinatlarDegisti çağrılır.
    /// </summary>
    public class YuzeyNesnesi : CizimNesnesi, IStilliNesne
    {
        /// <summary>Kenar anahtarları ((long)a &lt;&lt; 32 | b) için dağılımı iyi karşılaştırıcı.</summary>
        public static readonly IEqualityComparer<long> KenarKarsilastirici = new KenarAnahtariKarsilastirici();

        /// <summary>
        /// Contouring is skipped when the Z range divided by the interval exceeds this many levels;
        /// a 100 m range at a 0.01 m interval gives 10000 levels and no contours.
        /// </summary>
        private const int EnFazlaEgriSeviyesi = 5000;
        /// <summary>
        /// Shared by all surfaces through Interlocked.Increment, so version numbers are unique
        /// across instances and a cache keyed on one surface's version cannot match another's.
        /// </summary>
        private static int _surumSayaci;

        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Yüzey";

        [DisplayName("Ad")]
        public string Ad { get; set; }

        [DisplayName("Açıklama")]
        public string Aciklama { get; set; } = "";

        [DisplayName("Renk"), Description("Stilde rengi boş bırakılan kısımlar bu renkle çizilir.")]
        public Color Renk { get; set; } = Color.SaddleBrown;

        [Browsable(false)]
        public YuzeyStili Stil { get; set; }

        [DisplayName("Stil"), TypeConverter(typeof(YuzeyStiliAdiConverter))]
        public string StilAdi
        {
            get { return Stil != null ? Stil.Ad : ""; }
            set
            {
                // Only a style from the current style's own list is accepted, compared
                // case-insensitively; with no current style or no match, the setter does nothing.
                var bulunan = Stil?.Liste?.Find(s => string.Equals(s.Ad, value, StringComparison.OrdinalIgnoreCase));
                if (bulunan != null) Stil = bulunan;
            }
        }

        [Browsable(false)]
        public YuzeyEtiketStili EtiketStili { get; set; }

        [DisplayName("Etiket Stili"), TypeConverter(typeof(YuzeyEtiketStiliAdiConverter))]
        public string EtiketStiliAdi
        {
            get { return EtiketStili != null ? EtiketStili.Ad : ""; }
            // Searches the current label style's list, or the active list when no label style is
            // set.
            set { EtiketStili = StilListesi.Bul<YuzeyEtiketStili>(EtiketStili != null ? EtiketStili.Liste : CizimStili.EtkinListe, value); }
        }

        /// <summary>
        /// These counts and levels come from Ozet, which is recomputed only after Surum changes.
        /// </summary>
        [DisplayName("Nokta Sayısı"), ReadOnly(true)]
        public int NoktaSayisi => Ozet().Nokta;

        [DisplayName("Üçgen Sayısı"), ReadOnly(true)]
        public int UcgenSayisi => Ozet().Ucgen;

        [DisplayName("En Düşük Kot"), ReadOnly(true), TypeConverter(typeof(OndalikDegerConverter))]
        public double EnDusukKot => Ozet().MinZ;

        [DisplayName("En Yüksek Kot"), ReadOnly(true), TypeConverter(typeof(OndalikDegerConverter))]
        public double EnYuksekKot => Ozet().MaxZ;

        // ---- Veri ----
        [Browsable(false)] public List<string> Nolar { get; private set; }
        /// <summary>
        /// Nolar[i] == null marks point i as deleted, while its coordinates stay so that indices
        /// remain valid. Ucgenler holds three point indices per triangle; a deleted triangle stores
        /// the bitwise complement (~) of each index, which makes them negative and can be reversed
        /// with ~ again.
        /// </summary>
        [Browsable(false)] public List<double> X { get; private set; }
        [Browsable(false)] public List<double> Y { get; private set; }
        [Browsable(false)] public List<double> Z { get; private set; }
        [Browsable(false)] public List<int> Ucgenler { get; private set; }

        // ---- Bağlar ----
        [Browsable(false)] public YuzeyTanimi Tanim { get; set; }
        [Browsable(false)] public HacimYuzeyKaynagi HacimKaynagi { get; set; }
        [Browsable(false)] public KoridorYuzeyKaynagi KoridorKaynagi { get; set; }

        /// <summary>Veri (nokta, üçgen, koordinat) her değiştiğinde yeni bir değer alır.</summary>
        [Browsable(false)] public int Surum { get; private set; }
        /// <summary>Koordinatların sürümü; geri alma kayıtları koordinat kopyasını bununla eşler.</summary>
        [Browsable(false)] public int KoordinatSurumu { get; private set; }

        /// <summary>Panel, yüzey düzenleme aracı bu yüzeydeyken true yapar: üçgenler ve noktalar gösterilir.</summary>
        [Browsable(false)] public bool DuzenlemeGorunumu { get; set; }

        /// <summary>
        /// Edits in the order they were applied; GeriAl takes from the end.
        /// </summary>
        [Browsable(false)] public List<YuzeyDuzenlemesi> Duzenlemeler { get; } = new List<YuzeyDuzenlemesi>();
        [Browsable(false)] public bool GeriAlinabilir => Duzenlemeler.Count > 0;

        public YuzeyNesnesi(string ad, List<string> nolar, List<double> x, List<double> y, List<double> z, List<int> ucgenler)
        {
            Ad = ad;
            // The input lists are copied, not shared with the caller. Triangles are then turned
            // counter-clockwise before the first version is assigned.
            Nolar = new List<string>(nolar);
            X = new List<double>(x);
            Y = new List<double>(y);
            Z = new List<double>(z);
            Ucgenler = new List<int>(ucgenler);
            YonleriDuzelt();
            Surum = KoordinatSurumu = YeniSurum();
        }

        private static int YeniSurum() => Interlocked.Increment(ref _surumSayaci);

        public void StilleriBagla(Func<CizimStili, CizimStili> bagla)
        {
            EtiketStili = (YuzeyEtiketStili)bagla(EtiketStili);
        }

        // ------------------------------------------------------------------ kopya, veri değişimi

        public YuzeyNesnesi Kopyala()
        {
            // The new instance is built from copies of the lists, so it gets its own version. The
            // edit history, neighbour map, HacimKaynagi and KoridorKaynagi are not carried over,
            // while Tanim goes through its own Kopyala.
            return new YuzeyNesnesi(Ad, Nolar, X, Y, Z, Ucgenler)
            {
                Aciklama = Aciklama, Renk = Renk, Stil = Stil, EtiketStili = EtiketStili,
                Tanim = Tanim?.Kopyala(),
                Tabaka = Tabaka, OzelRenk = OzelRenk, Kilitli = Kilitli,
                CizgiKalinligi = CizgiKalinligi, CizgiTipi = CizgiTipi, CizgiTipiOlcegi = CizgiTipiOlcegi,
            };
        }

        /// <summary>Yüzeyin verisini (noktalar ve üçgenler) yenisininkiyle değiştirir; ad, stil ve bağlar kalır,
        /// elle yapılan düzenlemeler silinir.</summary>
        public void VeriyiDegistir(YuzeyNesnesi yeni)
        {
            // The new surface's lists are taken by reference, so both objects use the same lists
            // afterwards.
            Nolar = yeni.Nolar;
            X = yeni.X;
            Y = yeni.Y;
            Z = yeni.Z;
            Ucgenler = yeni.Ucgenler;
            // The history is cleared because its recorded indices refer to the previous lists.
            Duzenlemeler.Clear();
            _komsuluk = null;
            Surum = KoordinatSurumu = YeniSurum();
        }

        /// <summary>Silinmemiş noktaları ve üçgenleri, üçgen dizinleri yeni sıraya göre, listelere ekler
        /// (ikinci liste X = doğu, üçüncü Y = kuzey).</summary>
        public void CanliVeriAl(List<string> nolar, List<double> x, List<double> y, List<double> z, List<int> ucgenler)
        {
            // Maps each old point index to its position in the output lists, or to -1 for a
            // deleted point. Positions start at the current length of x, so data can be appended
            // to lists that are not empty.
            var yeniDizin = new int[X.Count];
            for (int i = 0; i < X.Count; i++)
            {
                if (Nolar[i] == null) { yeniDizin[i] = -1; continue; }
                yeniDizin[i] = x.Count;
                nolar.Add(Nolar[i]); x.Add(X[i]); y.Add(Y[i]); z.Add(Z[i]);
            }
            for (int k = 0; k + 2 < Ucgenler.Count; k += 3)
            {
                if (Ucgenler[k] < 0) continue;
                int a = yeniDizin[Ucgenler[k]], b = yeniDizin[Ucgenler[k + 1]], c = yeniDizin[Ucgenler[k + 2]];
                // A live triangle that references a deleted point is dropped rather than emitted
                // with an index of -1.
                if (a < 0 || b < 0 || c < 0) continue;
                ucgenler.Add(a); ucgenler.Add(b); ucgenler.Add(c);
            }
        }

        /// <summary>X/Y/Z dışarıdan (taşıma, döndürme, dönüşüm) değiştirildikten sonra çağrılır.</summary>
        public void KoordinatlarDegisti()
        {
            // Coordinate changes such as mirroring can flip triangles, so orientation is restored.
            // The neighbour map, whose directed edges depend on that orientation, is discarded.
            YonleriDuzelt();
            _komsuluk = null;
            Surum = KoordinatSurumu = YeniSurum();
        }

        /// <summary>Geri alınan koordinat kopyasını yükler; koordinat sürümü kopyanınki olur.</summary>
        public void KoordinatlariYukle(List<double> x, List<double> y, List<double> z, int surum)
        {
            // The lists are refilled in place, so references held elsewhere to X, Y and Z keep
            // seeing the data.
            X.Clear(); X.AddRange(x);
            Y.Clear(); Y.AddRange(y);
            Z.Clear(); Z.AddRange(z);
            YonleriDuzelt();
            _komsuluk = null;
            Surum = YeniSurum();
            // Surum still gets a fresh value so caches rebuild, while KoordinatSurumu takes the
            // copy's value so undo records tied to that copy are recognised.
            KoordinatSurumu = surum;
        }

        /// <summary>Üçgenler saat yönünün tersine dizilir (aynalama sonrası da).</summary>
        private void YonleriDuzelt()
        {
            // The signed area from Yon decides each triangle: a negative (clockwise) result swaps
            // the second and third indices, so afterwards no live triangle has negative area.
            // Deleted triangles are skipped because their indices are negative.
            for (int k = 0; k + 2 < Ucgenler.Count; k += 3)
            {
                if (Ucgenler[k] < 0) continue;
                if (Yon(Ucgenler[k], Ucgenler[k + 1], Ucgenler[k + 2]) < 0)
                {
                    int b = Ucgenler[k + 1];
                    Ucgenler[k + 1] = Ucgenler[k + 2];
                    Ucgenler[k + 2] = b;
                }
            }
        }

        // ------------------------------------------------------------------ özet, komşuluk, sınırlar

        private sealed class OzetBilgisi
        {
            public int Surum, Nokta, Ucgen;
            public double MinX = double.NaN, MinY = double.NaN, MaxX = double.NaN, MaxY = double.NaN;
            public double MinZ = double.NaN, MaxZ = double.NaN;
        }

        private OzetBilgisi _ozet;

        private OzetBilgisi Ozet()
        {
            var o = _ozet;
            // The cached summary is reused while its version equals Surum; otherwise it is rebuilt
            // from scratch.
            if (o != null && o.Surum == Surum) return o;
            o = new OzetBilgisi { Surum = Surum };
            for (int i = 0; i < X.Count; i++)
            {
                if (Nolar[i] == null) continue;
                // The first live point seeds all six bounds, because they start as NaN and
                // Math.Min with NaN stays NaN. With no live points the bounds remain NaN and Nokta
                // is 0.
                if (o.Nokta++ == 0)
                {
                    o.MinX = o.MaxX = X[i]; o.MinY = o.MaxY = Y[i]; o.MinZ = o.MaxZ = Z[i];
                    continue;
                }
                o.MinX = Math.Min(o.MinX, X[i]); o.MaxX = Math.Max(o.MaxX, X[i]);
                o.MinY = Math.Min(o.MinY, Y[i]); o.MaxY = Math.Max(o.MaxY, Y[i]);
                o.MinZ = Math.Min(o.MinZ, Z[i]); o.MaxZ = Math.Max(o.MaxZ, Z[i]);
            }
            for (int k = 0; k + 2 < Ucgenler.Count; k += 3)
                if (Ucgenler[k] >= 0) o.Ucgen++;
            _ozet = o;
            return o;
        }

        private double Yon(int a, int b, int c)
        {
            // Twice the signed area of triangle a-b-c: positive when counter-clockwise (X east, Y
            // north), negative when clockwise, zero when collinear. For a=(0,0), b=(1,0), c=(0,1)
            // it is 1*1 - 0*0 = 1.
            return (X[b] - X[a]) * (Y[c] - Y[a]) - (Y[b] - Y[a]) * (X[c] - X[a]);
        }

        /// <summary>
        /// Packs a directed edge into a long, with the start index in the high 32 bits and the end
        /// index in the low 32. The cast through uint keeps a sign from spilling into the high
        /// half. Kenar(2, 5) = 2*2^32 + 5 differs from Kenar(5, 2); KenarY orders the pair so both
        /// directions give the same undirected key.
        /// </summary>
        private static long Kenar(int a, int b) => (long)a << 32 | (uint)b;
        private static long KenarY(int a, int b) => a < b ? Kenar(a, b) : Kenar(b, a);
        /// <summary>
        /// Bas and Son unpack the two halves of a key built by Kenar.
        /// </summary>
        private static int Bas(long kenar) => (int)(kenar >> 32);
        private static int Son(long kenar) => (int)(uint)kenar;

        // yönlü kenar -> onu taşıyan üçgen (Ucgenler'deki sırası); düzenlemelerde güncel tutulur
        private Dictionary<long, int> _komsuluk;

        private Dictionary<long, int> Komsuluk()
        {
            // Built lazily from live triangles. Each directed edge maps to the triangle that has
            // it in counter-clockwise order, so the reverse edge, when present, gives the
            // neighbour across that edge.
            if (_komsuluk != null) return _komsuluk;
            var k = new Dictionary<long, int>(KenarKarsilastirici);
            for (int t = 0; 3 * t + 2 < Ucgenler.Count; t++)
            {
                if (Ucgenler[3 * t] < 0) continue;
                int a = Ucgenler[3 * t], b = Ucgenler[3 * t + 1], c = Ucgenler[3 * t + 2];
                k[Kenar(a, b)] = t; k[Kenar(b, c)] = t; k[Kenar(c, a)] = t;
            }
            return _komsuluk = k;
        }

        private int Ucuncu(int t, int a, int b)
        {
            // Returns the vertex of triangle t that is neither a nor b, or -1 if there is none.
            for (int k = 0; k < 3; k++)
            {
                int v = Ucgenler[3 * t + k];
                if (v != a && v != b) return v;
            }
            return -1;
        }

        /// <summary>Yüzeyin bir sınır halkası: dış sınırda noktalar saat yönü tersine, boşlukta saat yönünde.</summary>
        public sealed class SinirHalkasi
        {
            /// <summary>
            /// Point indices in ring order; Dis is true for rings with positive signed area.
            /// </summary>
            public readonly List<int> Noktalar = new List<int>();
            public bool Dis;
        }

        private List<SinirHalkasi> _halkalar;
        private int _halkaSurumu;

        /// <summary>Üçgen ağının dış sınırları ve boşluk (iç) sınırları.</summary>
        public List<SinirHalkasi> SinirHalkalari()
        {
            // The cached rings are reused while their version equals Surum.
            if (_halkalar != null && _halkaSurumu == Surum) return _halkalar;
            var kom = Komsuluk();
            var cikan = new Dictionary<int, List<int>>();
            foreach (long e in kom.Keys)
            {
                int a = Bas(e), b = Son(e);
                // A directed edge without its reverse belongs to only one triangle, so it lies on
                // a boundary. Such edges are collected as outgoing lists per start vertex.
                if (kom.ContainsKey(Kenar(b, a))) continue;
                if (!cikan.TryGetValue(a, out var liste)) cikan[a] = liste = new List<int>(1);
                liste.Add(b);
            }
            var sonuc = new List<SinirHalkasi>();
            foreach (int bas in cikan.Keys.ToList())
            {
                // A start vertex is revisited until its outgoing boundary edges are used up,
                // because a vertex where two rings touch has more than one.
                while (cikan.TryGetValue(bas, out var ilk) && ilk.Count > 0)
                {
                    var h = new SinirHalkasi();
                    int v = bas;
                    // Walks from vertex to vertex, removing one outgoing edge per step, and stops
                    // on returning to the start or at a vertex with no unused outgoing edge.
                    while (cikan.TryGetValue(v, out var sonraki) && sonraki.Count > 0)
                    {
                        h.Noktalar.Add(v);
                        int w = sonraki[sonraki.Count - 1];
                        sonraki.RemoveAt(sonraki.Count - 1);
                        v = w;
                        if (v == bas) break;
                    }
                    // Shoelace sum over the ring. Because triangles are counter-clockwise,
                    // boundary edges run counter-clockwise round the outer edge (positive) and
                    // clockwise round holes (negative). The square (0,0),(1,0),(1,1),(0,1) sums to
                    // 2.
                    double alan = 0;
                    for (int i = 0, j = h.Noktalar.Count - 1; i < h.Noktalar.Count; j = i++)
                        alan += X[h.Noktalar[j]] * Y[h.Noktalar[i]] - X[h.Noktalar[i]] * Y[h.Noktalar[j]];
                    h.Dis = alan > 0;
                    // Walks with fewer than three points enclose no area and are dropped.
                    if (h.Noktalar.Count >= 3) sonuc.Add(h);
                }
            }
            _halkaSurumu = Surum;
            return _halkalar = sonuc;
        }

        private int[] _kenarlar;
        private int _kenarSurumu;

        /// <summary>Canlı üçgenlerin tekil kenarları, ikişer nokta dizini.</summary>
        private int[] Kenarlar()
        {
            if (_kenarlar != null && _kenarSurumu == Surum) return _kenarlar;
            // Each undirected edge is emitted once, in the direction of the first triangle that
            // reaches it, so shared edges are neither drawn nor hit-tested twice.
            var gorulen = new HashSet<long>(KenarKarsilastirici);
            var liste = new List<int>();
            for (int k = 0; k + 2 < Ucgenler.Count; k += 3)
            {
                if (Ucgenler[k] < 0) continue;
                for (int i = 0; i < 3; i++)
                {
                    int a = Ucgenler[k + i], b = Ucgenler[k + (i + 1) % 3];
                    if (gorulen.Add(KenarY(a, b))) { liste.Add(a); liste.Add(b); }
                }
            }
            _kenarSurumu = Surum;
            return _kenarlar = liste.ToArray();
        }

        // ------------------------------------------------------------------ sorgular

        /// <summary>Noktanın üçgen ağından okunan kotu; hiçbir üçgenin içinde değilse NaN.</summary>
        public double UcgenKotu(double x, double y)
        {
            return BoykesitHesaplayici.Indeks(this).KotAl(x, y);
        }

        /// <summary>Toleransın içindeki en yakın (silinmemiş) noktanın dizini; yoksa -1.</summary>
        public int EnYakinNokta(double x, double y, double tolerans)
        {
            int enYakin = -1;
            // Distances are compared squared, and the per-axis check skips far points before
            // squaring. Because of <=, a tie in distance goes to the later index.
            double enKucuk = tolerans * tolerans;
            for (int i = 0; i < X.Count; i++)
            {
                double dx = X[i] - x, dy = Y[i] - y;
                if (Math.Abs(dx) > tolerans || Math.Abs(dy) > tolerans || Nolar[i] == null) continue;
                double d = dx * dx + dy * dy;
                if (d <= enKucuk) { enKucuk = d; enYakin = i; }
            }
            return enYakin;
        }

        /// <summary>Toleransın içindeki en yakın üçgen kenarı.</summary>
        public bool EnYakinKenar(double x, double y, double tolerans, out int a, out int b)
        {
            a = b = -1;
            // The best distance starts at the tolerance, so only edges within it qualify; the
            // nearest edge's ends are returned in their stored direction.
            double enKucuk = tolerans;
            var k = Kenarlar();
            for (int i = 0; i + 1 < k.Length; i += 2)
            {
                double d = GeometriIslemleri.NoktaParcaUzakligi(x, y, X[k[i]], Y[k[i]], X[k[i + 1]], Y[k[i + 1]]);
                if (d <= enKucuk) { enKucuk = d; a = k[i]; b = k[i + 1]; }
            }
            return a >= 0;
        }

        /// <summary>Yüzeydeki en büyük sayısal nokta numarasının bir fazlası.</summary>
        public string SonrakiNoktaNo()
        {
            // Only numbers made solely of digits count, because NumberStyles.None rejects signs,
            // spaces and decimals; with none the result is "1". Numbers 7, 12A and 40 give 41.
            long enBuyuk = 0;
            foreach (string no in Nolar)
                if (no != null && long.TryParse(no, NumberStyles.None, CultureInfo.InvariantCulture, out long n) && n > enBuyuk)
                    enBuyuk = n;
            return (enBuyuk + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>t üçgeni (x, y) noktasını içeriyor mu (kenarlar dahil, kenar boyuna göre küçük payla)?</summary>
        private bool UcgendeMi(int t, double x, double y)
        {
            for (int i = 0; i < 3; i++)
            {
                int a = Ucgenler[3 * t + i], b = Ucgenler[3 * t + (i + 1) % 3];
                double dx = X[b] - X[a], dy = Y[b] - Y[a];
                // The point must lie to the left of each counter-clockwise edge. The cross product
                // may be slightly negative, scaled by the edge's squared length, so points on an
                // edge count as inside.
                if (dx * (y - Y[a]) - dy * (x - X[a]) < -1e-9 * (dx * dx + dy * dy)) return false;
            }
            return true;
        }

        private int UcgenBul(double x, double y)
        {
            // Linear scan over the live triangles; the first containing triangle wins, so a point
            // on a shared edge goes to whichever triangle comes first.
            for (int t = 0; 3 * t + 2 < Ucgenler.Count; t++)
                if (Ucgenler[3 * t] >= 0 && UcgendeMi(t, x, y)) return t;
            return -1;
        }

        // ------------------------------------------------------------------ düzenleme kaydı, geri alma

        private YuzeyDuzenlemesi _kayit;

        private void Baslat(string tanim)
        {
            // Records the list lengths at the start; items at or beyond these indices are new and
            // need no saved old value.
            _kayit = new YuzeyDuzenlemesi { Tanim = tanim, Tarih = DateTime.Now, NoktaOnce = X.Count, UcgenOnce = Ucgenler.Count };
        }

        private void UcgenSil(int t)
        {
            // A triangle that is already deleted is left alone.
            if (Ucgenler[3 * t] < 0) return;
            int a = Ucgenler[3 * t], b = Ucgenler[3 * t + 1], c = Ucgenler[3 * t + 2];
            for (int k = 0; k < 3; k++)
            {
                int i = 3 * t + k;
                // Only the first change to an index that existed before the edit is saved, so undo
                // restores the pre-edit value even if the edit touches it twice. Each index is
                // then complemented, which marks the deletion and can be reversed.
                if (i < _kayit.UcgenOnce && !_kayit.EskiUcgenler.ContainsKey(i)) _kayit.EskiUcgenler[i] = Ucgenler[i];
                Ucgenler[i] = ~Ucgenler[i];
            }
            // The neighbour map is patched rather than dropped, so later steps of the same edit
            // can still query it.
            if (_komsuluk != null)
            {
                _komsuluk.Remove(Kenar(a, b)); _komsuluk.Remove(Kenar(b, c)); _komsuluk.Remove(Kenar(c, a));
            }
        }

        private void UcgenEkle(int a, int b, int c)
        {
            // Swaps to counter-clockwise order before storing, keeping the orientation rule that
            // Komsuluk and the boundary rings depend on.
            if (Yon(a, b, c) < 0) { int d = b; b = c; c = d; }
            // The new triangle's number is the current triangle count, including deleted
            // triangles.
            int t = Ucgenler.Count / 3;
            Ucgenler.Add(a); Ucgenler.Add(b); Ucgenler.Add(c);
            if (_komsuluk != null)
            {
                _komsuluk[Kenar(a, b)] = t; _komsuluk[Kenar(b, c)] = t; _komsuluk[Kenar(c, a)] = t;
            }
        }

        private int YeniNokta(string no, double x, double y, double z)
        {
            // Appended points need no undo snapshot, because undo removes or nulls everything from
            // NoktaOnce onward.
            Nolar.Add(no); X.Add(x); Y.Add(y); Z.Add(z);
            return X.Count - 1;
        }

        private void NoktaYaz(int i, string no, double x, double y, double z)
        {
            // As in UcgenSil, only the first pre-edit value of a point that existed before the
            // edit is saved.
            if (i < _kayit.NoktaOnce && !_kayit.EskiNoktalar.ContainsKey(i))
                _kayit.EskiNoktalar[i] = new YuzeyNoktaDegeri { No = Nolar[i], X = X[i], Y = Y[i], Z = Z[i] };
            Nolar[i] = no; X[i] = x; Y[i] = y; Z[i] = z;
        }

        /// <summary>Düzenlemeyi kapatır; bir şey değiştiyse listeye ekler ve sürümü ilerletir.</summary>
        private bool Bitir()
        {
            var k = _kayit;
            // The record is detached first, so a later Baslat cannot write into it.
            _kayit = null;
            k.NoktaSonra = X.Count;
            k.UcgenSonra = Ucgenler.Count;
            // An edit that changed no list length and saved no old values leaves no history entry
            // and no version change.
            if (k.NoktaSonra == k.NoktaOnce && k.UcgenSonra == k.UcgenOnce && k.EskiNoktalar.Count == 0 && k.EskiUcgenler.Count == 0)
                return false;
            bool koordinat = false;
            foreach (var e in k.EskiNoktalar)
            {
                int i = e.Key;
                k.YeniNoktalar[i] = new YuzeyNoktaDegeri { No = Nolar[i], X = X[i], Y = Y[i], Z = Z[i] };
                // The coordinate version moves only when some saved point's X, Y or Z actually
                // differs; a renumbering or deletion alone changes only Surum.
                koordinat |= e.Value.X != X[i] || e.Value.Y != Y[i] || e.Value.Z != Z[i];
            }
            // Numbers follow the highest existing Sira: after entries 1, 2 and 3, with 3 undone,
            // the next entry is 3 again.
            k.Sira = (Duzenlemeler.Count > 0 ? Duzenlemeler.Max(d => d.Sira) : 0) + 1;
            Duzenlemeler.Add(k);
            Surum = YeniSurum();
            if (koordinat) KoordinatSurumu = Surum;
            return true;
        }

        /// <summary>Açık düzenlemeyi geri alıp kapatır.</summary>
        private void Vazgec()
        {
            // Used when a command fails midway. The after-values are captured as in Bitir so
            // KaydiGeriAl can apply them, but the record is not added to the history and the
            // versions are not changed.
            var k = _kayit;
            _kayit = null;
            k.NoktaSonra = X.Count;
            k.UcgenSonra = Ucgenler.Count;
            foreach (var e in k.EskiNoktalar)
                k.YeniNoktalar[e.Key] = new YuzeyNoktaDegeri { No = Nolar[e.Key], X = X[e.Key], Y = Y[e.Key], Z = Z[e.Key] };
            KaydiGeriAl(k);
        }

        /// <summary>Son düzenlemeyi geri alır.</summary>
        public void GeriAl()
        {
            if (Duzenlemeler.Count == 0) return;
            var k = Duzenlemeler[Duzenlemeler.Count - 1];
            Duzenlemeler.RemoveAt(Duzenlemeler.Count - 1);
            // The record's changes are reversed and a fresh version is taken; KoordinatSurumu
            // moves only if some coordinate was put back.
            bool koordinat = KaydiGeriAl(k);
            Surum = YeniSurum();
            if (koordinat) KoordinatSurumu = Surum;
        }

        /// <summary>Kaydın önceki değerlerini yazar. Sonraki kayıtlar listeden silinmişse eklenen noktalar
        /// ve üçgenler kesilmez, silinmiş sayılır; arada taşınmış noktanın koordinatına dokunulmaz.</summary>
        private bool KaydiGeriAl(YuzeyDuzenlemesi k)
        {
            bool koordinat = false;
            foreach (var e in k.EskiNoktalar)
            {
                int i = e.Key;
                // Points beyond the current list length are ignored.
                if (i >= X.Count) continue;
                var eski = e.Value;
                var yeni = k.YeniNoktalar[i];
                Nolar[i] = eski.No;
                // A point's number is restored whenever its index is still within the lists. Its
                // coordinates are restored only if they still equal what this edit left and differ
                // from the old values, so a point moved again by a later edit keeps its position.
                if (X[i] == yeni.X && Y[i] == yeni.Y && Z[i] == yeni.Z && (X[i] != eski.X || Y[i] != eski.Y || Z[i] != eski.Z))
                {
                    X[i] = eski.X; Y[i] = eski.Y; Z[i] = eski.Z;
                    koordinat = true;
                }
            }
            foreach (var e in k.EskiUcgenler)
                if (e.Key < Ucgenler.Count) Ucgenler[e.Key] = e.Value;
            // If nothing was appended or removed since the edit, the items it added are cut off
            // from NoktaOnce and UcgenOnce. Otherwise later data may sit beyond them, so they are
            // only marked deleted. An edit that grew X from 10 to 12, with no later changes,
            // removes indices 10 and 11.
            if (X.Count == k.NoktaSonra && Ucgenler.Count == k.UcgenSonra)
            {
                Nolar.RemoveRange(k.NoktaOnce, X.Count - k.NoktaOnce);
                X.RemoveRange(k.NoktaOnce, X.Count - k.NoktaOnce);
                Y.RemoveRange(k.NoktaOnce, Y.Count - k.NoktaOnce);
                Z.RemoveRange(k.NoktaOnce, Z.Count - k.NoktaOnce);
                Ucgenler.RemoveRange(k.UcgenOnce, Ucgenler.Count - k.UcgenOnce);
            }
            else
            {
                for (int i = k.NoktaOnce; i < Math.Min(k.NoktaSonra, X.Count); i++) Nolar[i] = null;
                for (int i = k.UcgenOnce; i < Math.Min(k.UcgenSonra, Ucgenler.Count); i++)
                    if (Ucgenler[i] >= 0) Ucgenler[i] = ~Ucgenler[i];
            }
            // The map is dropped because triangle indices were rewritten wholesale.
            _komsuluk = null;
            return koordinat;
        }

        // ------------------------------------------------------------------ düzenleme komutları

        /// <summary>a-b arasına üçgen kenarı koyar: kestiği üçgenler kaldırılıp boşluk kenarla yeniden üçgenlenir.</summary>
        public bool CizgiEkle(int a, int b, out string hata)
        {
            hata = null;
            // The two points must be distinct and live.
            if (a == b || Nolar[a] == null || Nolar[b] == null)
            {
                hata = "Çizgi için iki farklı yüzey noktası seçin.";
                return false;
            }
            var kom = Komsuluk();
            // An edge between a and b already exists in one direction or the other.
            if (kom.ContainsKey(Kenar(a, b)) || kom.ContainsKey(Kenar(b, a)))
            {
                hata = Nolar[a] + " ile " + Nolar[b] + " arasında zaten üçgen kenarı var.";
                return false;
            }
            double ax = X[a], ay = Y[a], bx = X[b], by = Y[b];
            double boy = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
            var k = Kenarlar();
            // Rejects the line when another used vertex lies on it. The tolerance is 1e-6 times
            // the segment length, but at least 1e-6, so a 500 m line tolerates 0.0005.
            var kullanilan = new HashSet<int>(k);
            foreach (int v in kullanilan)
            {
                if (v == a || v == b) continue;
                if (GeometriIslemleri.NoktaParcaUzakligi(X[v], Y[v], ax, ay, bx, by) < 1e-6 * Math.Max(1, boy))
                {
                    hata = "Çizgi " + Nolar[v] + " noktasının üzerinden geçiyor; iki parça hâlinde ekleyin.";
                    return false;
                }
            }
            var kesilen = new List<int>();
            var araliklar = new List<double[]>();
            // Each live triangle that the segment passes through contributes its parameter range
            // along a-b, where 0 is a and 1 is b.
            for (int t = 0; 3 * t + 2 < Ucgenler.Count; t++)
            {
                if (Ucgenler[3 * t] < 0) continue;
                if (ParcaAraligi(t, ax, ay, bx, by, out double t0, out double t1) && t1 - t0 > 1e-9)
                {
                    kesilen.Add(t);
                    araliklar.Add(new[] { t0, t1 });
                }
            }
            double ortulen = 0;
            // Sweeps the ranges in start order to check that they cover 0..1 with no gap over
            // 1e-7. [0,0.4], [0.4,0.9], [0.9,1] reach 1, while a gap between 0.4 and 0.5 stops the
            // sweep at 0.4 and rejects the line.
            foreach (var r in araliklar.OrderBy(r => r[0]))
            {
                if (r[0] > ortulen + 1e-7) break;
                ortulen = Math.Max(ortulen, r[1]);
            }
            if (kesilen.Count == 0 || ortulen < 1 - 1e-7)
            {
                hata = "Çizgi yüzeyin dışından (sınırdan ya da boşluktan) geçiyor.";
                return false;
            }
            Baslat("Çizgi Ekle (" + Nolar[a] + " - " + Nolar[b] + ")");
            // The vertex triples are copied before deletion, because UcgenSil complements the
            // stored indices.
            var eski = kesilen.Select(t => new[] { Ucgenler[3 * t], Ucgenler[3 * t + 1], Ucgenler[3 * t + 2] }).ToList();
            // The hole's outline plus a-b become constraints, so the refill keeps the outline and
            // has to include the new edge.
            var kisitlar = BoslukKenarlari(eski);
            kisitlar.Add(new[] { a, b });
            foreach (int t in kesilen) UcgenSil(t);
            // The refill must produce as many triangles as were removed, and a-b must end up as an
            // edge; otherwise the whole edit is rolled back through Vazgec.
            if (BoslukDoldur(eski, kisitlar, null, null, out _) != eski.Count
                || (!Komsuluk().ContainsKey(Kenar(a, b)) && !Komsuluk().ContainsKey(Kenar(b, a))))
            {
                Vazgec();
                hata = "Çizgi üçgen kenarı yapılamadı.";
                return false;
            }
            return Bitir();
        }

        /// <summary>a-b parçasının t üçgeninin içinde kalan parametre aralığı [t0, t1].</summary>
        private bool ParcaAraligi(int t, double ax, double ay, double bx, double by, out double t0, out double t1)
        {
            // Starts from the full range [0, 1] and narrows it against each edge's inner
            // half-plane. pay shrinks the triangle slightly, scaled by edge length, so a segment
            // running along an edge or merely touching a vertex gets no range.
            t0 = 0; t1 = 1;
            for (int i = 0; i < 3; i++)
            {
                int p = Ucgenler[3 * t + i], q = Ucgenler[3 * t + (i + 1) % 3];
                double ex = X[q] - X[p], ey = Y[q] - Y[p];
                double f0 = ex * (ay - Y[p]) - ey * (ax - X[p]);
                double f1 = ex * (by - Y[p]) - ey * (bx - X[p]);
                double pay = 1e-12 * (ex * ex + ey * ey);
                // Both ends lie outside the same edge, so the segment misses the triangle.
                if (f0 < pay && f1 < pay) return false;
                // The entering side raises t0 and the leaving side lowers t1 to where the signed
                // value crosses pay; f0 = -1 and f1 = 3, with pay near 0, give t0 = 0.25.
                if (f0 < pay) t0 = Math.Max(t0, (pay - f0) / (f1 - f0));
                else if (f1 < pay) t1 = Math.Min(t1, (f0 - pay) / (f0 - f1));
            }
            return t1 > t0;
        }

        /// <summary>Üçgen kümesinin dış kenarları (kümenin içindeki ortak kenarlar hariç).</summary>
        private static List<int[]> BoslukKenarlari(List<int[]> ucgenler)
        {
            // A directed edge is internal to the set when its reverse also appears. Only edges
            // without a reverse are returned, in the triangles' own direction.
            var kenarlar = new HashSet<long>(KenarKarsilastirici);
            foreach (var u in ucgenler)
                for (int i = 0; i < 3; i++) kenarlar.Add(Kenar(u[i], u[(i + 1) % 3]));
            var sonuc = new List<int[]>();
            foreach (var u in ucgenler)
                for (int i = 0; i < 3; i++)
                {
                    int p = u[i], q = u[(i + 1) % 3];
                    if (!kenarlar.Contains(Kenar(q, p))) sonuc.Add(new[] { p, q });
                }
            return sonuc;
        }

        /// <summary>Kaldırılan üçgenlerin bıraktığı boşluğu, kenarları kısıt alarak kısıtlı Delaunay ile doldurur.
        /// Ağırlık merkezi eski üçgenlerden birinin içinde olan (ve istenirse dışarıda kalması gereken bölgeye
        /// düşmeyen) üçgenler eklenir; eklenen üçgen sayısı döner.</summary>
        private int BoslukDoldur(List<int[]> eski, List<int[]> kisitlar, Func<double, double, bool> disarida, List<int> ekNoktalar,
                                 out int kisitHatasi)
        {
            kisitHatasi = 0;
            var tepeler = new List<int>();
            var gorulen = new HashSet<int>();
            foreach (var u in eski)
                foreach (int v in u)
                    if (Nolar[v] != null && gorulen.Add(v)) tepeler.Add(v);
            if (ekNoktalar != null)
                foreach (int v in ekNoktalar)
                    if (Nolar[v] != null && gorulen.Add(v)) tepeler.Add(v);
            // At least three vertices are needed to form any triangle.
            if (tepeler.Count < 3) return 0;
            double ox = tepeler.Min(v => X[v]), oy = tepeler.Min(v => Y[v]);
            double gen = tepeler.Max(v => X[v]) - ox, yuk = tepeler.Max(v => Y[v]) - oy;
            // Coordinates are shifted by the vertices' minimum corner, so the helper works in a
            // box from 0 to gen by 0 to yuk.
            var tin = new Las.LasModelYuzeyi.Tin(new float[0], new float[0], new float[0], (qx, qy) => false, 0, 0, gen, yuk, 0);
            var tinDizini = new Dictionary<int, int>();
            var yuzeyDizini = new Dictionary<int, int>();
            foreach (int v in tepeler)
            {
                int k = tin.NoktaEkle(X[v] - ox, Y[v] - oy, Z[v]);
                tinDizini[v] = k;
                // When two vertices get the same helper index, the first surface point is the one
                // the resulting triangles use.
                if (!yuzeyDizini.ContainsKey(k)) yuzeyDizini[k] = v;
            }
            foreach (var e in kisitlar)
                if (tinDizini.TryGetValue(e[0], out int p) && tinDizini.TryGetValue(e[1], out int q) && p != q)
                    tin.KisitEkle(p, q);
            kisitHatasi = tin.KisitHatasi;
            int eklenen = 0;
            for (int u = 0; u < tin.NT; u++)
            {
                int a = tin.V[3 * u], b = tin.V[3 * u + 1], c = tin.V[3 * u + 2];
                // Result triangles with a helper vertex below index 4, or with near-zero area, are
                // skipped.
                if (a < 4 || b < 4 || c < 4 || Math.Abs(tin.Yon(a, b, c)) < 1e-12) continue;
                double mx = (tin.VX[a] + tin.VX[b] + tin.VX[c]) / 3 + ox, my = (tin.VY[a] + tin.VY[b] + tin.VY[c]) / 3 + oy;
                // A result triangle is kept only when its centroid lies inside one of the removed
                // triangles, so the refill stays within the original hole. The optional disarida
                // test can exclude further centroids.
                if (!eski.Any(e => NoktaUcgende(mx, my, e)) || (disarida != null && disarida(mx, my))) continue;
                UcgenEkle(yuzeyDizini[a], yuzeyDizini[b], yuzeyDizini[c]);
                eklenen++;
            }
            return eklenen;
        }

        private bool NoktaUcgende(double x, double y, int[] u)
        {
            double d1 = (X[u[1]] - X[u[0]]) * (y - Y[u[0]]) - (Y[u[1]] - Y[u[0]]) * (x - X[u[0]]);
            double d2 = (X[u[2]] - X[u[1]]) * (y - Y[u[1]]) - (Y[u[2]] - Y[u[1]]) * (x - X[u[1]]);
            double d3 = (X[u[0]] - X[u[2]]) * (y - Y[u[2]]) - (Y[u[0]] - Y[u[2]]) * (x - X[u[2]]);
            // Accepts either orientation and includes points on edges, since the three cross
            // products only need to share a sign or be zero.
            return (d1 >= 0 && d2 >= 0 && d3 >= 0) || (d1 <= 0 && d2 <= 0 && d3 <= 0);
        }

        /// <summary>a-b kenarını taşıyan üçgenleri siler (yüzeyde boşluk ya da girinti açılır).</summary>
        public bool CizgiSil(int a, int b)
        {
            var kom = Komsuluk();
            // A boundary edge has one triangle and an interior edge two; every triangle carrying
            // the edge is removed in one recorded edit.
            bool t1Var = kom.TryGetValue(Kenar(a, b), out int t1), t2Var = kom.TryGetValue(Kenar(b, a), out int t2);
            if (!t1Var && !t2Var) return false;
            Baslat("Çizgi Sil (" + Nolar[a] + " - " + Nolar[b] + ")");
            if (t1Var) UcgenSil(t1);
            if (t2Var) UcgenSil(t2);
            return Bitir();
        }

        /// <summary>Pencere içindeki (geçişte pencereye değen) üçgen kenarlarını siler; silinen kenar sayısı döner.</summary>
        public int CizgileriSil(double minX, double minY, double maxX, double maxY, bool gecis)
        {
            // In window mode both ends must be inside the box; in crossing mode an edge counts if
            // either end is inside or the edge crosses the box.
            bool Icinde(int v) => X[v] >= minX && X[v] <= maxX && Y[v] >= minY && Y[v] <= maxY;
            var secilen = new HashSet<long>(KenarKarsilastirici);
            var k = Kenarlar();
            for (int i = 0; i + 1 < k.Length; i += 2)
            {
                int a = k[i], b = k[i + 1];
                bool al = gecis ? Icinde(a) || Icinde(b) || GeometriIslemleri.KutuyuKesiyorMu(X[a], Y[a], X[b], Y[b], minX, minY, maxX, maxY)
                                : Icinde(a) && Icinde(b);
                if (al) secilen.Add(KenarY(a, b));
            }
            if (secilen.Count == 0) return 0;
            Baslat("Çizgileri Sil (" + secilen.Count + ")");
            // Every triangle with a selected edge is removed; the returned count is of edges, not
            // triangles.
            for (int t = 0; 3 * t + 2 < Ucgenler.Count; t++)
            {
                if (Ucgenler[3 * t] < 0) continue;
                for (int i = 0; i < 3; i++)
                    if (secilen.Contains(KenarY(Ucgenler[3 * t + i], Ucgenler[3 * t + (i + 1) % 3]))) { UcgenSil(t); break; }
            }
            Bitir();
            return secilen.Count;
        }

        /// <summary>a-b kenarını paylaşan iki üçgenin ortak kenarını dörtgenin öbür köşegenine çevirir.</summary>
        public bool UcgenDondur(int a, int b, out string hata)
        {
            hata = null;
            var kom = Komsuluk();
            if (!kom.TryGetValue(Kenar(a, b), out int t1) || !kom.TryGetValue(Kenar(b, a), out int t2))
            {
                hata = "Kenar iki üçgenin ortak kenarı değil (yüzey sınırında); döndürülemez.";
                return false;
            }
            // c is the apex opposite a-b in t1, and d is the apex across it in t2.
            int c = Ucuncu(t1, a, b), d = Ucuncu(t2, b, a);
            // Flipping needs c-d not to be an edge already, and a and b on opposite sides of line
            // c-d (negative product of signed areas). This holds only for a strictly convex
            // quadrilateral.
            if (kom.ContainsKey(Kenar(c, d)) || kom.ContainsKey(Kenar(d, c)) || !(Yon(c, d, a) * Yon(c, d, b) < 0))
            {
                hata = "İki üçgenin oluşturduğu dörtgen dışbükey değil; kenar döndürülemez.";
                return false;
            }
            Baslat("Üçgen Döndür (" + Nolar[a] + " - " + Nolar[b] + ")");
            UcgenSil(t1);
            UcgenSil(t2);
            // The new triangles a-d-c and d-b-c share the diagonal d-c; UcgenEkle reorders their
            // vertices if needed.
            UcgenEkle(a, d, c);
            UcgenEkle(d, b, c);
            return Bitir();
        }

        /// <summary>Nokta ekler: içine düştüğü üçgen (kenardaysa iki üçgen) bölünür; yüzey dışındaysa
        /// noktadan görünen sınır kenarlarına bağlanır.</summary>
        public void NoktaEkle(string no, double x, double y, double z)
        {
            Baslat("Nokta Ekle (" + no + ")");
            int i = YeniNokta(no, x, y, z);
            NoktayiBagla(i);
            Bitir();
        }

        public void NoktaSil(int i)
        {
            Baslat("Nokta Sil (" + Nolar[i] + ")");
            NoktayiCikar(i);
            // The triangles are removed and the hole refilled before the number is nulled; the
            // coordinates stay for undo.
            NoktaYaz(i, null, X[i], Y[i], Z[i]);
            Bitir();
        }

        public void NoktaTasi(int i, double x, double y)
        {
            Baslat("Nokta Taşı (" + Nolar[i] + ")");
            // The point is unlinked at its old position, moved, then linked at the new one, all
            // within one undo record.
            NoktayiCikar(i);
            NoktaYaz(i, Nolar[i], x, y, Z[i]);
            NoktayiBagla(i);
            Bitir();
        }

        public void NoktaDuzelt(int i, string no, double x, double y, double z)
        {
            Baslat("Nokta Düzelt (" + no + ")");
            // Formda üç ondalıkla gösterilen koordinat, yuvarlamadan öte değişmediyse ağa dokunulmaz
            if (Math.Abs(X[i] - x) > 0.001 || Math.Abs(Y[i] - y) > 0.001)
            {
                NoktayiCikar(i);
                NoktaYaz(i, no, x, y, z);
                NoktayiBagla(i);
            }
            else NoktaYaz(i, no, x, y, z);
            Bitir();
        }

        /// <summary>Noktaya değen üçgenleri kaldırır, kalan boşluğu komşu noktalarla yeniden üçgenler.</summary>
        private void NoktayiCikar(int i)
        {
            var eski = new List<int[]>();
            for (int t = 0; 3 * t + 2 < Ucgenler.Count; t++)
            {
                if (Ucgenler[3 * t] < 0) continue;
                if (Ucgenler[3 * t] != i && Ucgenler[3 * t + 1] != i && Ucgenler[3 * t + 2] != i) continue;
                eski.Add(new[] { Ucgenler[3 * t], Ucgenler[3 * t + 1], Ucgenler[3 * t + 2] });
                UcgenSil(t);
            }
            if (eski.Count == 0) return;
            // Hole edges that touch i are dropped from the constraints, because i is left out of
            // the refill.
            var kisitlar = BoslukKenarlari(eski).Where(e => e[0] != i && e[1] != i).ToList();
            string no = Nolar[i];
            Nolar[i] = null;   // boşluk doldurulurken tepe sayılmasın
            BoslukDoldur(eski, kisitlar, null, null, out _);
            // The number is restored because the callers decide afterwards whether the point stays
            // (move, correct) or is nulled (delete).
            Nolar[i] = no;
        }

        /// <summary>Ağa bağlı olmayan i noktasını ağa katar.</summary>
        private void NoktayiBagla(int i)
        {
            double x = X[i], y = Y[i];
            // Inside the mesh the containing triangle is split; otherwise the point is connected
            // from outside further below.
            int t = UcgenBul(x, y);
            if (t >= 0)
            {
                int a = Ucgenler[3 * t], b = Ucgenler[3 * t + 1], c = Ucgenler[3 * t + 2];
                foreach (int v in new[] { a, b, c })
                    if (Math.Abs(X[v] - x) < 1e-6 && Math.Abs(Y[v] - y) < 1e-6) return;   // var olan noktanın üstünde
                for (int k = 0; k < 3; k++)
                {
                    int p = Ucgenler[3 * t + k], q = Ucgenler[3 * t + (k + 1) % 3], r = Ucgenler[3 * t + (k + 2) % 3];
                    double dx = X[q] - X[p], dy = Y[q] - Y[p];
                    // A point within a tiny distance of edge p-q, relative to its squared length,
                    // is treated as lying on that edge.
                    if (Math.Abs(dx * (y - Y[p]) - dy * (x - X[p])) > 1e-9 * (dx * dx + dy * dy)) continue;
                    // kenarın üstünde: kenarı paylaşan iki üçgen ikiye bölünür
                    bool komsu = Komsuluk().TryGetValue(Kenar(q, p), out int t2);
                    int s = komsu ? Ucuncu(t2, q, p) : -1;
                    UcgenSil(t);
                    // Each half keeps p-q's direction with i in between: p-i-r and i-q-r replace
                    // t, and q-i-s and i-p-s replace the neighbour.
                    UcgenEkle(p, i, r);
                    UcgenEkle(i, q, r);
                    if (komsu)
                    {
                        UcgenSil(t2);
                        UcgenEkle(q, i, s);
                        UcgenEkle(i, p, s);
                    }
                    return;
                }
                // A point strictly inside gets three triangles, fanned from i to each edge of the
                // old triangle.
                UcgenSil(t);
                UcgenEkle(a, b, i);
                UcgenEkle(b, c, i);
                UcgenEkle(c, a, i);
                return;
            }
            // Yüzey dışında: sınır kenarlarından, noktayla arasında başka sınır kalmayanlara bağlanır
            var kom = Komsuluk();
            // Boundary edges are directed edges whose reverse is absent.
            var sinirlar = kom.Keys.Where(e => !kom.ContainsKey(Kenar(Son(e), Bas(e)))).ToList();
            var eklenecek = new List<long>();
            foreach (long e in sinirlar)
            {
                int p = Bas(e), q = Son(e);
                double dx = X[q] - X[p], dy = Y[q] - Y[p];
                // The point must lie strictly to the right of the edge, which is outside the mesh,
                // with a small length-scaled margin.
                if (!(dx * (y - Y[p]) - dy * (x - X[p]) < -1e-9 * (dx * dx + dy * dy))) continue;
                bool gorunur = true;
                foreach (long f in sinirlar)
                {
                    int r = Bas(f), s = Son(f);
                    if (f == e) continue;
                    // An edge is visible when neither sight line from the point to its ends
                    // properly crosses another boundary edge. Edges sharing that end are skipped,
                    // so meeting at the end does not count.
                    if ((r != p && s != p && ParcalarKesisir(x, y, X[p], Y[p], X[r], Y[r], X[s], Y[s]))
                        || (r != q && s != q && ParcalarKesisir(x, y, X[q], Y[q], X[r], Y[r], X[s], Y[s])))
                    { gorunur = false; break; }
                }
                if (gorunur) eklenecek.Add(e);
            }
            // Each visible edge gets a triangle p-i-q, which UcgenEkle turns counter-clockwise if
            // needed.
            foreach (long e in eklenecek) UcgenEkle(Bas(e), i, Son(e));
        }

        /// <summary>İki parça uçları dışında kesişiyor mu?</summary>
        private static bool ParcalarKesisir(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy)
        {
            double d1 = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
            double d2 = (bx - ax) * (dy - ay) - (by - ay) * (dx - ax);
            double d3 = (dx - cx) * (ay - cy) - (dy - cy) * (ax - cx);
            double d4 = (dx - cx) * (by - cy) - (dy - cy) * (bx - cx);
            // Strict sign tests, so touching at an end or collinear overlap does not count as an
            // intersection.
            return d1 * d2 < 0 && d3 * d4 < 0;
        }

        /// <summary>
        /// Üst yüzeyi bu yüzeye yapıştırır: üst yüzeyin kapladığı yere değen üçgenler ve yalnız onlara ait
        /// noktalar silinir, üst yüzeyin noktaları ve üçgenleri eklenir, aradaki şerit dikiş üçgenleriyle
        /// (sınırlar kısıt alınarak) doldurulur. Aynı konumdaki (1 mm) noktalar birleşir, çakışan numaralar yenilenir.
        /// </summary>
        public YuzeyYapistirmaSonucu YuzeyYapistir(YuzeyNesnesi ust)
        {
            var s = new YuzeyYapistirmaSonucu();
            var un = new List<string>(); var ux = new List<double>(); var uy = new List<double>(); var uz = new List<double>();
            var uu = new List<int>();
            // The pasted surface's live data is compacted first, and its triangles refer to the
            // compact indices.
            ust.CanliVeriAl(un, ux, uy, uz, uu);
            var uo = ust.Ozet();
            var indeks = BoykesitHesaplayici.Indeks(ust);
            var halkalar = ust.SinirHalkalari();
            // halka dizinleri üst yüzeyin kendi listesinde: CanliVeriAl sırasına çevrilir
            var canliSira = new int[ust.X.Count];
            // Converts the pasted surface's own point indices to compact positions: n counts live
            // points, and deleted ones map to -1.
            for (int i = 0, n = 0; i < ust.X.Count; i++) canliSira[i] = ust.Nolar[i] != null ? n++ : -1;

            Baslat("Yüzey Yapıştır (" + ust.Ad + ")");

            // üst yüzeye değen üçgenler
            var silinen = new List<int[]>();
            for (int t = 0; 3 * t + 2 < Ucgenler.Count; t++)
            {
                if (Ucgenler[3 * t] < 0) continue;
                int a = Ucgenler[3 * t], b = Ucgenler[3 * t + 1], c = Ucgenler[3 * t + 2];
                // A quick bounding-box rejection runs before the exact tests.
                if (Math.Max(X[a], Math.Max(X[b], X[c])) < uo.MinX || Math.Min(X[a], Math.Min(X[b], X[c])) > uo.MaxX
                    || Math.Max(Y[a], Math.Max(Y[b], Y[c])) < uo.MinY || Math.Min(Y[a], Math.Min(Y[b], Y[c])) > uo.MaxY) continue;
                var u = new[] { a, b, c };
                // A base triangle touches the pasted surface when ParcaKes reports a crossing for
                // any of its edges, or when the first point of any pasted boundary ring lies
                // inside it. The second test catches contact that no edge crossing shows.
                bool degiyor = indeks.ParcaKes(X[a], Y[a], X[b], Y[b]).Count > 0 || indeks.ParcaKes(X[b], Y[b], X[c], Y[c]).Count > 0
                    || indeks.ParcaKes(X[c], Y[c], X[a], Y[a]).Count > 0
                    || halkalar.Any(h => NoktaUcgende(ust.X[h.Noktalar[0]], ust.Y[h.Noktalar[0]], u));
                if (!degiyor) continue;
                silinen.Add(u);
                UcgenSil(t);
            }
            s.SilinenUcgen = silinen.Count;
            // When no triangle was touched the surfaces do not overlap; the paste still adds
            // points and triangles but skips stitching.
            s.Ortusmedi = silinen.Count == 0;

            // yalnız silinen üçgenlere ait noktalar silinir
            var bagli = new HashSet<int>();
            // Points still used by a surviving triangle stay; points used only by removed
            // triangles are deleted.
            for (int k = 0; k < Ucgenler.Count; k++) if (Ucgenler[k] >= 0) bagli.Add(Ucgenler[k]);
            var bosta = new HashSet<int>(silinen.SelectMany(u => u).Where(v => !bagli.Contains(v) && Nolar[v] != null));
            foreach (int v in bosta) NoktaYaz(v, null, X[v], Y[v], Z[v]);
            s.SilinenNokta = bosta.Count;

            // üst yüzeyin noktaları: aynı yerdeki nokta birleşir, numarası kullanılan nokta yeni numara alır
            var konumlar = new Dictionary<(long, long), int>();
            var numaralar = new HashSet<string>();
            for (int i = 0; i < X.Count; i++)
            {
                if (Nolar[i] == null) continue;
                numaralar.Add(Nolar[i]);
                // A later point at the same millimetre position replaces an earlier one in the
                // map.
                konumlar[(Yuvarla(X[i]), Yuvarla(Y[i]))] = i;
            }
            // Renumbering starts above the highest numeric number left after the deletions.
            long sonrakiNo = long.Parse(SonrakiNoktaNo(), CultureInfo.InvariantCulture);
            var eslesme = new int[ux.Count];
            for (int i = 0; i < ux.Count; i++)
            {
                if (konumlar.TryGetValue((Yuvarla(ux[i]), Yuvarla(uy[i])), out int mevcut))
                {
                    // A merged point keeps its number and plan position and takes the pasted Z.
                    NoktaYaz(mevcut, Nolar[mevcut], X[mevcut], Y[mevcut], uz[i]);
                    eslesme[i] = mevcut;
                    s.BirlesenNokta++;
                    continue;
                }
                string no = un[i];
                // An empty or already used number is replaced by the next unused numeric value;
                // the loop skips values that are taken.
                if (string.IsNullOrEmpty(no) || numaralar.Contains(no))
                {
                    do { no = (sonrakiNo++).ToString(CultureInfo.InvariantCulture); } while (numaralar.Contains(no));
                    s.YeniNumaraliNokta++;
                }
                numaralar.Add(no);
                eslesme[i] = YeniNokta(no, ux[i], uy[i], uz[i]);
                s.EklenenNokta++;
            }
            for (int k = 0; k + 2 < uu.Count; k += 3)
            {
                int a = eslesme[uu[k]], b = eslesme[uu[k + 1]], c = eslesme[uu[k + 2]];
                // Triangles collapsed by merging two of their points are skipped.
                if (a == b || b == c || a == c) continue;
                UcgenEkle(a, b, c);
                s.EklenenUcgen++;
            }

            // dikiş: silinen üçgenlerin alanında, üst yüzeyin dışında kalan şerit
            if (!s.Ortusmedi)
            {
                var kisitlar = new List<int[]>();
                var ustSinirNoktalari = new List<int>();
                foreach (var h in halkalar)
                    for (int j = 0; j < h.Noktalar.Count; j++)
                    {
                        // Ring vertices go through canliSira to compact positions, then through
                        // eslesme to this surface's indices. Each ring edge becomes a constraint,
                        // and its points join the refill.
                        int p = eslesme[canliSira[h.Noktalar[j]]], q = eslesme[canliSira[h.Noktalar[(j + 1) % h.Noktalar.Count]]];
                        ustSinirNoktalari.Add(p);
                        kisitlar.Add(new[] { p, q });
                    }
                // boşluğun kenarları; yüzeyin dış sınırında kalıp üst yüzeye değenler dikişe engel olmasın diye alınmaz
                foreach (var e in BoslukKenarlari(silinen))
                    if (Nolar[e[0]] != null && Nolar[e[1]] != null && indeks.ParcaKes(X[e[0]], Y[e[0]], X[e[1]], Y[e[1]]).Count == 0)
                        kisitlar.Add(e);
                // The stitch fills the area of the removed triangles, except where the pasted
                // surface has a height, using the pasted boundary points as extra vertices. The
                // helper's constraint failure count goes into the result.
                s.DikisUcgeni = BoslukDoldur(silinen, kisitlar, (x, y) => !double.IsNaN(ust.UcgenKotu(x, y)), ustSinirNoktalari,
                    out s.KisitHatasi);
            }
            // One record covers the whole paste, and Bitir runs even when nothing overlapped.
            Bitir();
            return s;
        }

        /// <summary>
        /// Millimetre grid key: d * 1000 rounded, so 12.3456 gives 12346.
        /// </summary>
        private static long Yuvarla(double d) => (long)Math.Round(d * 1000);

        // ------------------------------------------------------------------ çizim

        /// <summary>Stilde üçgenler görünüyorsa çizildikleri renk, görünmüyorsa null.</summary>
        [Browsable(false)]
        public Color? GorunenUcgenRengi
        {
            get
            {
                var stil = Stil ?? YuzeyStili.Varsayilan;
                if (!stil.UcgenGoster) return null;
                // An empty style colour falls back to the object's override colour, then to Renk.
                return stil.UcgenRenk.IsEmpty ? OzelRenk ?? Renk : stil.UcgenRenk;
            }
        }

        /// <summary>Patlatılınca oluşacak üçgen kenarı çizgisi sayısı (üçgenler görünmüyorsa 0).</summary>
        [Browsable(false)]
        public long PatlatilinceUcgenKenari => GorunenUcgenRengi != null ? Kenarlar().Length / 2 : 0;

        private static Color Ekranda(Color renk)
        {
            var yazdirma = CizimBaglami.Yazdirma;
            // While printing, colours go through the print mapping; on screen they are adapted to
            // the background.
            return yazdirma == null ? CizimBaglami.ZemineUydur(renk) : yazdirma.Renk(renk);
        }

        private sealed class Egri
        {
            public double[] Xy;
            public double Kot;
            public bool Kapali;
            public double MinX, MinY, MaxX, MaxY;
        }

        private List<Egri> _anaEgriler, _araEgriler;
        private string _egriImzasi;

        /// <summary>Stile göre ana ve ara eş yükseklik eğrileri; sürüm ve aralıklar değişmedikçe önbellekten.</summary>
        private void EgrileriHazirla(YuzeyStili stil, out List<Egri> ana, out List<Egri> ara)
        {
            // The cache key combines Surum, both intervals in round-trip form and both show flags,
            // so any data or style change recomputes both lists.
            string imza = Surum + "|" + stil.MajorAralik.ToString("R", CultureInfo.InvariantCulture) + "|"
                + stil.MinorAralik.ToString("R", CultureInfo.InvariantCulture) + "|" + stil.MajorGoster + stil.MinorGoster;
            if (imza != _egriImzasi)
            {
                _anaEgriler = stil.MajorGoster ? EgrileriHesapla(stil.MajorAralik, 0) : new List<Egri>();
                // When major contours are shown, minor levels that land on a major multiple are
                // skipped, so no level is drawn twice.
                _araEgriler = stil.MinorGoster ? EgrileriHesapla(stil.MinorAralik, stil.MajorGoster ? stil.MajorAralik : 0) : new List<Egri>();
                _egriImzasi = imza;
            }
            ana = _anaEgriler;
            ara = _araEgriler;
        }

        /// <summary>Bir üçgenin içinden geçen eğri parçası; uçlar üzerinde bulundukları kenarla anılır.</summary>
        private sealed class EgriParcasi
        {
            public long K0, K1;
            public double X0, Y0, X1, Y1;
        }

        /// <summary>Aralığın katlarındaki eğriler; atla &gt; 0 ise onun katına denk gelen seviyeler alınmaz.
        /// Kotu seviyeye eşit tepe üstte sayılır; parçalar ortak kenar üzerinden birleştirilir.</summary>
        private List<Egri> EgrileriHesapla(double aralik, double atla)
        {
            var sonuc = new List<Egri>();
            var oz = Ozet();
            // No contours for a non-positive or NaN interval, a surface with no live points, or
            // too many levels.
            if (!(aralik > 0) || double.IsNaN(oz.MinZ) || (oz.MaxZ - oz.MinZ) / aralik > EnFazlaEgriSeviyesi) return sonuc;
            var seviyeler = new Dictionary<long, List<EgriParcasi>>();
            var kenar = new long[2];
            var nokta = new double[4];
            for (int k = 0; k + 2 < Ucgenler.Count; k += 3)
            {
                if (Ucgenler[k] < 0) continue;
                int a = Ucgenler[k], b = Ucgenler[k + 1], c = Ucgenler[k + 2];
                double zMin = Math.Min(Z[a], Math.Min(Z[b], Z[c])), zMax = Math.Max(Z[a], Math.Max(Z[b], Z[c]));
                // Only levels between the triangle's lowest and highest Z are tried: Z from 10.2
                // to 12.7 at interval 1 tries 10, 11 and 12, and 10 is then rejected.
                for (long s = (long)Math.Floor(zMin / aralik); s <= (long)Math.Floor(zMax / aralik); s++)
                {
                    double kot = s * aralik;
                    // A level equal to the minimum is skipped while one equal to the maximum is
                    // kept, matching the rule that a vertex at the level counts as above it.
                    if (!(kot > zMin && kot <= zMax)) continue;
                    // Skips kot when kot / atla is within 1e-6 of a whole number; with atla 5,
                    // level 10 is skipped and 11 kept.
                    if (atla > 0 && Math.Abs(kot / atla - Math.Round(kot / atla)) < 1e-6) continue;
                    int n = 0;
                    for (int i = 0; i < 3 && n < 2; i++)
                    {
                        int p = Ucgenler[k + i], q = Ucgenler[k + (i + 1) % 3];
                        // An edge is crossed when its ends fall on opposite sides, with >=
                        // counting as above; each triangle yields either zero or two crossings.
                        if ((Z[p] >= kot) == (Z[q] >= kot)) continue;
                        if (p > q) { int d = p; p = q; q = d; }   // komşu üçgende de aynı nokta çıksın
                        // f is the fraction along p-q at which Z reaches kot; Z going from 10 to
                        // 14 at level 11 gives 0.25.
                        double f = (kot - Z[p]) / (Z[q] - Z[p]);
                        kenar[n] = Kenar(p, q);
                        nokta[2 * n] = X[p] + (X[q] - X[p]) * f;
                        nokta[2 * n + 1] = Y[p] + (Y[q] - Y[p]) * f;
                        n++;
                    }
                    if (n < 2) continue;
                    if (!seviyeler.TryGetValue(s, out var parcalar)) seviyeler[s] = parcalar = new List<EgriParcasi>();
                    parcalar.Add(new EgriParcasi { K0 = kenar[0], X0 = nokta[0], Y0 = nokta[1], K1 = kenar[1], X1 = nokta[2], Y1 = nokta[3] });
                }
            }
            foreach (var sv in seviyeler)
                EgrileriBirlestir(sv.Value, sv.Key * aralik, sonuc);
            return sonuc;
        }

        /// <summary>Aynı seviyedeki parçaları ortak üçgen kenarlarından zincirleyip eğri yapar.</summary>
        private static void EgrileriBirlestir(List<EgriParcasi> parcalar, double kot, List<Egri> sonuc)
        {
            // Each edge key lists the segments that have an end on that edge.
            var uclar = new Dictionary<long, List<int>>(KenarKarsilastirici);
            for (int i = 0; i < parcalar.Count; i++)
                foreach (long e in new[] { parcalar[i].K0, parcalar[i].K1 })
                {
                    if (!uclar.TryGetValue(e, out var l)) uclar[e] = l = new List<int>(2);
                    l.Add(i);
                }
            var kullanildi = new bool[parcalar.Count];
            for (int i = 0; i < parcalar.Count; i++)
            {
                if (kullanildi[i]) continue;
                kullanildi[i] = true;
                var ileri = new List<double>();
                var geri = new List<double>();
                // i'nin iki ucundan ayrı ayrı yürünür
                for (int yon = 0; yon < 2; yon++)
                {
                    var hedef = yon == 0 ? ileri : geri;
                    int simdiki = i;
                    bool birinciUc = yon == 0;
                    while (true)
                    {
                        var pr = parcalar[simdiki];
                        // birinciUc chooses which end to leave from. The point at that end is
                        // appended, then an unused segment sharing that edge continues the chain.
                        long e = birinciUc ? pr.K1 : pr.K0;
                        hedef.Add(birinciUc ? pr.X1 : pr.X0); hedef.Add(birinciUc ? pr.Y1 : pr.Y0);
                        int sonraki = -1;
                        foreach (int j in uclar[e]) if (!kullanildi[j]) { sonraki = j; break; }
                        if (sonraki < 0) break;
                        kullanildi[sonraki] = true;
                        // The next segment is entered through edge e, so the walk continues from
                        // its other end.
                        birinciUc = parcalar[sonraki].K0 == e;   // öbür uçtan devam
                        simdiki = sonraki;
                    }
                }
                var xy = new List<double>(geri.Count + ileri.Count);
                // The backward chain is reversed pair by pair and placed before the forward chain,
                // giving one polyline through segment i.
                for (int j = geri.Count - 2; j >= 0; j -= 2) { xy.Add(geri[j]); xy.Add(geri[j + 1]); }
                xy.AddRange(ileri);
                var egri = new Egri { Xy = xy.ToArray(), Kot = kot, MinX = double.MaxValue, MinY = double.MaxValue, MaxX = double.MinValue, MaxY = double.MinValue };
                // Closed when the first and last points are exactly equal, which happens when the
                // chain returns to the edge it started from.
                egri.Kapali = xy.Count > 4 && xy[0] == xy[xy.Count - 2] && xy[1] == xy[xy.Count - 1];
                for (int j = 0; j + 1 < xy.Count; j += 2)
                {
                    egri.MinX = Math.Min(egri.MinX, xy[j]); egri.MaxX = Math.Max(egri.MaxX, xy[j]);
                    egri.MinY = Math.Min(egri.MinY, xy[j + 1]); egri.MaxY = Math.Max(egri.MaxY, xy[j + 1]);
                }
                sonuc.Add(egri);
            }
        }

        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik, int panelYukseklik, RectangleF kutu)
        {
            var oz = Ozet();
            // A surface with no live points has NaN bounds, so it counts as off screen.
            if (oz.Nokta == 0) return false;
            // The margin is larger when labels are drawn.
            return DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu, oz.MinX, oz.MinY, oz.MaxX, oz.MaxY,
                EtiketStili != null ? EtiketPayi : CizimPayi);
        }

        public override IEnumerable<PointF> UcNoktalariAl()
        {
            for (int i = 0; i < X.Count; i++)
                if (Nolar[i] != null) yield return new PointF((float)X[i], (float)Y[i]);
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            var oz = Ozet();
            if (oz.Nokta == 0) return;
            var stil = Stil ?? YuzeyStili.Varsayilan;
            Color ana = OzelRenk ?? Renk;
            double olcek = gorunum.Olcek, ox = gorunum.OfsetX, oy = gorunum.OfsetY;
            double mx = panelGenislik / 2.0, my = panelYukseklik / 2.0;
            // ekranın dünya kutusu (biraz payla)
            double gMinX = ox - (mx + 20) / olcek, gMaxX = ox + (mx + 20) / olcek;
            double gMinY = oy - (my + 20) / olcek, gMaxY = oy + (my + 20) / olcek;
            double Ex(double x) => mx + (x - ox) * olcek;
            // Screen Y grows downward, so world Y is subtracted.
            double Ey(double y) => my - (y - oy) * olcek;
            bool Gorunur(double x1, double y1, double x2, double y2) => x2 >= gMinX && x1 <= gMaxX && y2 >= gMinY && y1 <= gMaxY;
            bool UcgenGorunur(int a, int b, int c) => Gorunur(Math.Min(X[a], Math.Min(X[b], X[c])), Math.Min(Y[a], Math.Min(Y[b], Y[c])),
                                                              Math.Max(X[a], Math.Max(X[b], X[c])), Math.Max(Y[a], Math.Max(Y[b], Y[c])));

            // kot analizi: üçgenler ortalama kotlarının aralığının rengiyle doldurulur
            if (stil.AnalizGoster && oz.Ucgen > 0)
            {
                int n = Math.Max(1, stil.AnalizAralikSayisi);
                int saydamlik = Math.Max(0, Math.Min(100, stil.AnalizSaydamlik));
                // Integer alpha from the transparency percentage; 25% gives 255 * 75 / 100 = 191.
                int alfa = 255 * (100 - saydamlik) / 100;
                bool kullanici = stil.KullaniciAraligiVar;
                var fircalar = new Dictionary<int, SolidBrush>();
                var koseler = new PointF[3];
                try
                {
                    for (int k = 0; k + 2 < Ucgenler.Count; k += 3)
                    {
                        int a = Ucgenler[k], b = Ucgenler[k + 1], c = Ucgenler[k + 2];
                        if (a < 0 || !UcgenGorunur(a, b, c)) continue;
                        double z = (Z[a] + Z[b] + Z[c]) / 3;
                        int dilim;
                        Color renk;
                        if (kullanici)
                        {
                            // A mean Z outside every user range leaves the triangle unfilled.
                            dilim = stil.KotAraligiIndeksi(z);
                            if (dilim < 0) continue;
                            renk = stil.AnalizKotAraliklari[dilim].Renk;
                        }
                        else
                        {
                            double aralik = oz.MaxZ - oz.MinZ;
                            // Automatic bands split MinZ..MaxZ into n equal slices: range
                            // 100..200, n 5 and mean 157 gives slice 2. The top value is clamped
                            // into the last slice.
                            dilim = aralik > 0 ? Math.Max(0, Math.Min(n - 1, (int)((z - oz.MinZ) / aralik * n))) : 0;
                            renk = Color.Empty;
                        }
                        // One brush per slice, created on first use and disposed of in the finally
                        // block.
                        if (!fircalar.TryGetValue(dilim, out var firca))
                        {
                            if (!kullanici) renk = stil.AnalizRengi(dilim, n);
                            fircalar[dilim] = firca = new SolidBrush(Color.FromArgb(alfa, Ekranda(renk)));
                        }
                        koseler[0] = new PointF((float)Ex(X[a]), (float)Ey(Y[a]));
                        koseler[1] = new PointF((float)Ex(X[b]), (float)Ey(Y[b]));
                        koseler[2] = new PointF((float)Ex(X[c]), (float)Ey(Y[c]));
                        // Triangles with any corner beyond the clipping limits are skipped rather
                        // than filled.
                        if (koseler.Any(p => EkranKirpma.SinirDisinda(p.X, p.Y))) continue;
                        grafik.FillPolygon(firca, koseler);
                    }
                }
                finally
                {
                    foreach (var f in fircalar.Values) f.Dispose();
                }
            }

            // üçgenler
            if (stil.UcgenGoster || DuzenlemeGorunumu)
            {
                // Triangles are drawn as unique edges, and they are also shown while editing even
                // when the style hides them.
                using (var kalem = new Pen(Ekranda(stil.UcgenRenk.IsEmpty ? ana : stil.UcgenRenk), stil.UcgenKalinlik))
                {
                    var k = Kenarlar();
                    for (int i = 0; i + 1 < k.Length; i += 2)
                    {
                        int a = k[i], b = k[i + 1];
                        if (!Gorunur(Math.Min(X[a], X[b]), Math.Min(Y[a], Y[b]), Math.Max(X[a], X[b]), Math.Max(Y[a], Y[b]))) continue;
                        EkranKirpma.CizgiCiz(grafik, kalem, Ex(X[a]), Ey(Y[a]), Ex(X[b]), Ey(Y[b]), panelGenislik, panelYukseklik);
                    }
                }
            }

            // eş yükseklik eğrileri
            EgrileriHazirla(stil, out var anaEgriler, out var araEgriler);
            var gorunenEgriler = new List<Tuple<Egri, double[], Color>>();
            // Draws each visible contour and, when labels are wanted, keeps its screen points for
            // EtiketleriCiz.
            void EgriCiz(List<Egri> egriler, Color renk, float kalinlik, bool etiketlenir)
            {
                using (var kalem = new Pen(Ekranda(renk), kalinlik))
                {
                    foreach (var e in egriler)
                    {
                        if (!Gorunur(e.MinX, e.MinY, e.MaxX, e.MaxY)) continue;
                        var ekran = new double[e.Xy.Length];
                        for (int j = 0; j + 1 < e.Xy.Length; j += 2) { ekran[j] = Ex(e.Xy[j]); ekran[j + 1] = Ey(e.Xy[j + 1]); }
                        EkranKirpma.KirikCizgiCiz(grafik, kalem, ekran, ekran.Length / 2, false, panelGenislik, panelYukseklik);
                        if (etiketlenir) gorunenEgriler.Add(Tuple.Create(e, ekran, renk));
                    }
                }
            }
            var etiket = EtiketStili;
            // Minor contours are drawn before major ones, so major contours end up on top.
            if (stil.MinorGoster) EgriCiz(araEgriler, stil.MinorRenk, stil.MinorKalinlik, etiket != null && etiket.AraEgriKotlari);
            if (stil.MajorGoster) EgriCiz(anaEgriler, stil.MajorRenk, stil.MajorKalinlik, etiket != null && etiket.AnaEgriKotlari);

            // sınırlar
            bool disSinir = stil.SinirGoster && stil.DisSinirlar, icSinir = stil.SinirGoster && stil.IcSinirlar;
            if (disSinir || icSinir || Secili)
            {
                using (var kalem = new Pen(Ekranda(stil.SinirRenk.IsEmpty ? ana : stil.SinirRenk), stil.SinirKalinlik))
                using (var secim = new Pen(Color.DodgerBlue, Math.Max(2f, stil.SinirKalinlik)))
                {
                    foreach (var h in SinirHalkalari())
                    {
                        // When the surface is selected every ring is drawn with the selection pen;
                        // otherwise only the outer or inner rings the style enables are drawn.
                        if (!Secili && !(h.Dis ? disSinir : icSinir)) continue;
                        var ekran = new double[2 * h.Noktalar.Count];
                        for (int j = 0; j < h.Noktalar.Count; j++) { ekran[2 * j] = Ex(X[h.Noktalar[j]]); ekran[2 * j + 1] = Ey(Y[h.Noktalar[j]]); }
                        EkranKirpma.KirikCizgiCiz(grafik, Secili ? secim : kalem, ekran, h.Noktalar.Count, true, panelGenislik, panelYukseklik);
                    }
                }
            }

            // noktalar: stilde açıkken, seçiliyken, düzenlenirken ya da yüzeyin hiç üçgeni yokken
            bool noktalar = stil.NoktaGoster || Secili || DuzenlemeGorunumu || oz.Ucgen == 0;
            // Visible points are collected even when they are not drawn, because point labels use
            // them.
            var gorunenNoktalar = new List<int>();
            for (int i = 0; i < X.Count; i++)
                if (Nolar[i] != null && X[i] >= gMinX && X[i] <= gMaxX && Y[i] >= gMinY && Y[i] <= gMaxY) gorunenNoktalar.Add(i);
            if (noktalar)
            {
                Color renk = Secili ? Color.DodgerBlue : Ekranda(stil.NoktaRenk.IsEmpty ? ana : stil.NoktaRenk);
                // NoktaBoyutu is the symbol's full size, at least 1, halved to a radius.
                float r = Math.Max(1, stil.NoktaBoyutu) / 2f;
                using (var kalem = new Pen(renk, 1f))
                {
                    foreach (int i in gorunenNoktalar)
                    {
                        float x = (float)Ex(X[i]), y = (float)Ey(Y[i]);
                        switch (stil.NoktaSimgesi)
                        {
                            case YuzeyNoktaSimgesi.Daire: grafik.DrawEllipse(kalem, x - r, y - r, 2 * r, 2 * r); break;
                            case YuzeyNoktaSimgesi.Arti: grafik.DrawLine(kalem, x - r, y, x + r, y); grafik.DrawLine(kalem, x, y - r, x, y + r); break;
                            case YuzeyNoktaSimgesi.Carpi: grafik.DrawLine(kalem, x - r, y - r, x + r, y + r); grafik.DrawLine(kalem, x - r, y + r, x + r, y - r); break;
                            default: grafik.DrawRectangle(kalem, x - r, y - r, 2 * r, 2 * r); break;
                        }
                    }
                }
            }

            if (etiket != null) EtiketleriCiz(grafik, etiket, gorunenEgriler, gorunenNoktalar, ana, stil, Ex, Ey, panelGenislik, panelYukseklik);
        }

        /// <summary>Eğri kotları eğri boyunca okunur yönde, nokta numarası/kotları noktanın sağına yazılır.</summary>
        private void EtiketleriCiz(Graphics grafik, YuzeyEtiketStili etiket, List<Tuple<Egri, double[], Color>> egriler,
            List<int> noktalar, Color ana, YuzeyStili stil, Func<double, double> ex, Func<double, double> ey, int genislik, int yukseklik)
        {
            var secenek = CizimBaglami.Secenekler;
            // The label size comes from the label style, else from the shared options; when
            // neither is positive, nothing is labelled.
            float punto = etiket.YaziBoyu > 0 ? etiket.YaziBoyu : secenek != null ? secenek.EtiketBoyu : 0f;
            if (punto <= 0) return;
            // Points are converted to pixels with the drawing surface's vertical DPI.
            Font font = CizimBaglami.YaziFontu(punto * grafik.DpiY / 72f);
            // Decimals are clamped to 0..6, so 8 gives the format F6.
            string bicim = "F" + Math.Max(0, Math.Min(6, etiket.Ondalik));
            // The mask colour is white when printing or on a light background, and black on a dark
            // one.
            Color zemin = CizimBaglami.Yazdirma != null || !CizimBaglami.KoyuArkaPlan ? Color.White : Color.Black;
            float aralik = Math.Max(40, etiket.EtiketAraligi);
            using (var maske = new SolidBrush(zemin))
            {
                foreach (var eg in egriler)
                {
                    var e = eg.Item1;
                    var p = eg.Item2;
                    Color renk = Ekranda(!etiket.Renk.IsEmpty ? etiket.Renk : eg.Item3);
                    string metin = e.Kot.ToString(bicim, CultureInfo.InvariantCulture);
                    SizeF olcu = grafik.MeasureString(metin, font);
                    // Labels are placed every aralik pixels along the screen polyline, the first
                    // at half an interval; aralik 100 puts labels at 50, 150 and 250 pixels of
                    // length.
                    double hedef = aralik / 2, yol = 0;
                    using (var firca = new SolidBrush(renk))
                        for (int j = 0; j + 3 < p.Length; j += 2)
                        {
                            double dx = p[j + 2] - p[j], dy = p[j + 3] - p[j + 1], boy = Math.Sqrt(dx * dx + dy * dy);
                            // The while loop can place several labels on one long segment. hedef
                            // advances before the off-screen check, so a skipped position is not
                            // retried.
                            while (boy > 0 && yol + boy >= hedef)
                            {
                                double f = (hedef - yol) / boy;
                                float x = (float)(p[j] + dx * f), y = (float)(p[j + 1] + dy * f);
                                hedef += aralik;
                                if (x < -olcu.Width || y < -olcu.Height || x > genislik + olcu.Width || y > yukseklik + olcu.Height) continue;
                                float aci = CizimBaglami.OkunurAci(new PointF((float)p[j], (float)p[j + 1]), new PointF((float)p[j + 2], (float)p[j + 3]));
                                // Text is rotated to the angle given by OkunurAci for the segment
                                // and centred on the point, with the optional mask painted
                                // underneath.
                                GraphicsState durum = grafik.Save();
                                grafik.TranslateTransform(x, y);
                                grafik.RotateTransform(-aci);
                                if (etiket.Maske) grafik.FillRectangle(maske, -olcu.Width / 2, -olcu.Height / 2, olcu.Width, olcu.Height);
                                grafik.DrawString(metin, font, firca, -olcu.Width / 2, -olcu.Height / 2);
                                grafik.Restore(durum);
                            }
                            yol += boy;
                        }
                }
            }
            // Point labels are skipped entirely when more points are visible than EnFazlaNokta.
            if ((etiket.NoktaNumaralari || etiket.NoktaKotlari) && noktalar.Count <= etiket.EnFazlaNokta)
            {
                Color renk = Ekranda(!etiket.Renk.IsEmpty ? etiket.Renk : ana);
                using (var firca = new SolidBrush(renk))
                    foreach (int i in noktalar)
                    {
                        string metin = etiket.NoktaNumaralari && etiket.NoktaKotlari ? Nolar[i] + "\n" + CizimBaglami.KotMetni(Z[i])
                            : etiket.NoktaNumaralari ? Nolar[i] : CizimBaglami.KotMetni(Z[i]);
                        // The text starts three pixels to the right of the point symbol's edge and
                        // is centred vertically on the point.
                        grafik.DrawString(metin, font, firca, (float)ex(X[i]) + 3 + stil.NoktaBoyutu / 2f, (float)ey(Y[i]) - font.Height / 2f);
                    }
            }
        }

        /// <summary>Sınıra, görünen üçgen kenarına, eğriye ya da (gösteriliyorsa) noktaya tolerans içinde tıklandı mı?</summary>
        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            var oz = Ozet();
            double x = dunyaNoktasi.X, y = dunyaNoktasi.Y, tol = toleransDunya;
            // A point outside the summary box grown by the tolerance is rejected before any edge
            // test.
            if (oz.Nokta == 0 || x < oz.MinX - tol || x > oz.MaxX + tol || y < oz.MinY - tol || y > oz.MaxY + tol) return false;
            var stil = Stil ?? YuzeyStili.Varsayilan;
            // Boundaries can be hit even when the style hides them.
            foreach (var h in SinirHalkalari())
                for (int j = 0, i = h.Noktalar.Count - 1; j < h.Noktalar.Count; i = j++)
                    if (GeometriIslemleri.NoktaParcaUzakligi(x, y, X[h.Noktalar[i]], Y[h.Noktalar[i]], X[h.Noktalar[j]], Y[h.Noktalar[j]]) <= tol) return true;
            if (stil.UcgenGoster || DuzenlemeGorunumu)
            {
                var k = Kenarlar();
                for (int i = 0; i + 1 < k.Length; i += 2)
                    if (GeometriIslemleri.NoktaParcaUzakligi(x, y, X[k[i]], Y[k[i]], X[k[i + 1]], Y[k[i + 1]]) <= tol) return true;
            }
            EgrileriHazirla(stil, out var anaEgriler, out var araEgriler);
            foreach (var e in anaEgriler.Concat(araEgriler))
            {
                if (x < e.MinX - tol || x > e.MaxX + tol || y < e.MinY - tol || y > e.MaxY + tol) continue;
                for (int j = 0; j + 3 < e.Xy.Length; j += 2)
                    if (GeometriIslemleri.NoktaParcaUzakligi(x, y, e.Xy[j], e.Xy[j + 1], e.Xy[j + 2], e.Xy[j + 3]) <= tol) return true;
            }
            // Points count only when the style shows them or the surface has no triangles.
            return (stil.NoktaGoster || oz.Ucgen == 0) && EnYakinNokta(x, y, tol) >= 0;
        }

        /// <summary>Yüzeyi stilinde görünen çizim nesnelerine ayırır: sınırlar ve eğriler çoklu doğru, noktalar
        /// nokta; ucgenKenarlari true ise görünen üçgen kenarları da 3B çizgi olur (false: dışa aktarıcı üçgenleri
        /// kendisi yazar).</summary>
        public List<CizimNesnesi> Patlat(bool ucgenKenarlari)
        {
            var liste = new List<CizimNesnesi>();
            var stil = Stil ?? YuzeyStili.Varsayilan;
            Color ana = OzelRenk ?? Renk;
            // Triangle edges become 3D lines only when requested and when the style shows
            // triangles.
            if (ucgenKenarlari && GorunenUcgenRengi is Color ucgenRengi)
            {
                var k = Kenarlar();
                for (int i = 0; i + 1 < k.Length; i += 2)
                    liste.Add(new CizgiNesnesi
                    {
                        BaslangicX = X[k[i]], BaslangicY = Y[k[i]], BaslangicZ = Z[k[i]],
                        BitisX = X[k[i + 1]], BitisY = Y[k[i + 1]], BitisZ = Z[k[i + 1]],
                        Renk = ucgenRengi, OzelRenk = ucgenRengi,
                    });
            }
            if (stil.SinirGoster)
                foreach (var h in SinirHalkalari())
                {
                    if (!(h.Dis ? stil.DisSinirlar : stil.IcSinirlar)) continue;
                    var cd = new CokluDogruNesnesi { Kapali = true, OzelRenk = stil.SinirRenk.IsEmpty ? ana : stil.SinirRenk };
                    foreach (int v in h.Noktalar) cd.Koseler.Add(new CokluDogruKosesi { X = X[v], Y = Y[v], Z = Z[v] });
                    liste.Add(cd);
                }
            EgrileriHazirla(stil, out var anaEgriler, out var araEgriler);
            foreach (var e in araEgriler.Select(e => new { e, renk = stil.MinorRenk }).Concat(anaEgriler.Select(e => new { e, renk = stil.MajorRenk })))
            {
                var cd = new CokluDogruNesnesi { Kapali = e.e.Kapali, OzelRenk = e.renk };
                // For a closed contour the repeated last point is dropped, since the polyline is
                // marked closed.
                int son = e.e.Kapali ? e.e.Xy.Length - 2 : e.e.Xy.Length;
                for (int j = 0; j + 1 < son; j += 2) cd.Koseler.Add(new CokluDogruKosesi { X = e.e.Xy[j], Y = e.e.Xy[j + 1], Z = e.e.Kot });
                liste.Add(cd);
            }
            // Points are exported only when the style shows them, whereas drawing also shows them
            // when the surface is selected, being edited or has no triangles.
            if (stil.NoktaGoster)
                for (int i = 0; i < X.Count; i++)
                    if (Nolar[i] != null)
                        liste.Add(new NoktaNesnesi { X = X[i], Y = Y[i], Z = Z[i], NoktaAdi = Nolar[i], OzelRenk = stil.NoktaRenk.IsEmpty ? ana : stil.NoktaRenk });
            return liste;
        }

        private sealed class KenarAnahtariKarsilastirici : IEqualityComparer<long>
        {
            public bool Equals(long a, long b) => a == b;
            /// <summary>
            /// Multiplies the key by a fixed 64-bit constant and keeps the high 32 bits, so both
            /// the start and end indices affect the hash.
            /// </summary>
            public int GetHashCode(long k) => (int)(unchecked((ulong)(k * unchecked((long)0x9E3779B97F4A7C15))) >> 32);
        }
    }
}
