using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Bir yüzeyin güzergah boyunca (eksenden ofset kadar yanda) boykesiti: {km, kot} noktaları.
    /// Noktalar, güzergah kiriş kiriş yüzey üçgenlerinin kenarlarıyla kesilerek bulunur; yüzeyin dışında
    /// kalan aralık {km, NaN} kesinti noktasıyla işaretlenir. Güzergah ya da yüzey değişince noktalar
    /// okunurken kendiliğinden yeniden hesaplanır.
    /// </summary>
    public class YuzeyBoykesiti
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Yüzeyi adından bulan işlev (çizim ekranı atar); bağlı yüzeyi olmayan boykesit yüzeyini bununla arar.</summary>
        public static Func<string, YuzeyNesnesi> YuzeyBulucu { get; set; }

        private List<double[]> _noktalar = new List<double[]>();
        /// <summary>Noktaların hesaplandığı güzergah + yüzey + aralık imzası.</summary>
        private string _hesapImzasi;

        /// <summary>Boykesitin bağlı olduğu güzergah (<see cref="BoykesitListesi"/> atar).</summary>
        internal GuzergahNesnesi Sahip;

        public string Ad { get; set; } = "";
        public string YuzeyAdi { get; set; } = "";
        /// <summary>Eksenden yatay uzaklık (m); artı gidiş yönünün sağı.</summary>
        public double Ofset { get; set; }
        public double BaslangicKm { get; set; }
        public double BitisKm { get; set; }
        /// <summary>Açıksa aralık güzergahın başından sonuna kadardır ve güzergahla birlikte değişir.</summary>
        public bool TumGuzergah { get; set; } = true;
        public BoyKesitCizgiStili CizgiStili { get; set; }

        /// <summary>Hesaplanan yüzey; dosyaya yazılmaz, yüzey adıyla yeniden bağlanır.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public YuzeyNesnesi Yuzey { get; set; }

        /// <summary>Noktalar her yeniden hesaplandığında artar (görünüm önbellekleri için).</summary>
        public int Surum { get; private set; }

        /// <summary>{km, kot} noktaları, km sırasıyla; kot NaN ise orada yüzey yoktur (kesinti).</summary>
        public List<double[]> Noktalar
        {
            get { Guncelle(); return _noktalar; }
        }

        /// <summary>Kotu olan nokta sayısı.</summary>
        public int NoktaSayisi => Noktalar.Count(p => !double.IsNaN(p[1]));

        public double EnDusukKot => Kotlar().DefaultIfEmpty(double.NaN).Min();
        public double EnYuksekKot => Kotlar().DefaultIfEmpty(double.NaN).Max();

        private IEnumerable<double> Kotlar() => Noktalar.Select(p => p[1]).Where(z => !double.IsNaN(z));

        /// <summary>Km'deki yüzey kotu (komşu noktalar arasında doğrusal); boykesitin dışında ya da kesintide NaN.</summary>
        public double KotAl(double km)
        {
            List<double[]> n = Noktalar;
            if (n.Count == 0 || km < n[0][0] - 1e-9 || km > n[n.Count - 1][0] + 1e-9) return double.NaN;
            int alt = 0, ust = n.Count - 1;
            while (ust - alt > 1)
            {
                int orta = (alt + ust) / 2;
                if (n[orta][0] <= km) alt = orta; else ust = orta;
            }
            double[] a = n[alt], b = n[ust];
            if (Math.Abs(km - a[0]) < 1e-9) return a[1];
            if (Math.Abs(km - b[0]) < 1e-9) return b[1];
            double boy = b[0] - a[0];
            return boy < 1e-12 ? a[1] : a[1] + (b[1] - a[1]) * (km - a[0]) / boy;
        }

        /// <summary>Boykesiti güzergah ve yüzeyden hesaplar.</summary>
        public void Hesapla(GuzergahNesnesi guzergah, YuzeyNesnesi yuzey)
        {
            Sahip = guzergah;
            Yuzey = yuzey;
            if (TumGuzergah)
            {
                BaslangicKm = guzergah.BaslangicKm;
                BitisKm = guzergah.BitisKm;
            }
            var noktalar = new List<double[]>();
            double bas = Math.Max(BaslangicKm, guzergah.BaslangicKm), bit = Math.Min(BitisKm, guzergah.BitisKm);
            if (yuzey != null && bit > bas)
            {
                var indeks = BoykesitHesaplayici.Indeks(yuzey);
                // Kiriş uçları: parça başları; kurp ve spirallerde en çok 2 m'de bir ara nokta.
                var kmler = new List<double> { bas, bit };
                foreach (GuzergahParcasi p in guzergah.Parcalar)
                {
                    int n = p.Tip == GuzergahParcaTipi.Dogru ? 1 : Math.Max(1, (int)Math.Ceiling(p.Uzunluk / 2));
                    for (int i = 0; i < n; i++)
                    {
                        double k = p.BaslangicKm + p.Uzunluk * i / n;
                        if (k > bas && k < bit) kmler.Add(k);
                    }
                }
                kmler.Sort();
                var ham = new List<double[]>();
                double[] onceki = null;
                foreach (double k in kmler)
                {
                    double[] konum = Konum(guzergah, k);
                    if (konum == null) continue;
                    if (onceki != null && k - onceki[2] > 1e-9)
                        foreach (double[] p in indeks.ParcaKes(onceki[0], onceki[1], konum[0], konum[1]))
                            ham.Add(new[] { onceki[2] + p[0] * (k - onceki[2]), p[1] });
                    onceki = new[] { konum[0], konum[1], k };
                }
                foreach (double[] p in ham.OrderBy(p => p[0]))
                {
                    if (noktalar.Count > 0 && p[0] - noktalar[noktalar.Count - 1][0] < 1e-6) continue;
                    if (noktalar.Count > 0)
                    {
                        // Ardışık iki nokta arası yüzeyin dışından geçiyorsa kesinti.
                        double ortaKm = (noktalar[noktalar.Count - 1][0] + p[0]) / 2;
                        double[] orta = Konum(guzergah, ortaKm);
                        if (orta != null && double.IsNaN(indeks.KotAl(orta[0], orta[1]))) noktalar.Add(new[] { ortaKm, double.NaN });
                    }
                    noktalar.Add(p);
                }
            }
            _noktalar = noktalar;
            _hesapImzasi = Imza();
            Surum++;
        }

        /// <summary>Km'deki eksen noktasından ofset kadar yandaki nokta {x, y}; güzergah dışında null.</summary>
        private double[] Konum(GuzergahNesnesi guzergah, double km)
        {
            if (!guzergah.KonumAl(km, out double x, out double y, out double aci)) return null;
            return new[] { x + Math.Sin(aci) * Ofset, y - Math.Cos(aci) * Ofset };
        }

        private string Imza()
        {
            return Sahip.GeometriImzasi() + "|" + RuntimeHelpers.GetHashCode(Yuzey) + "," + Yuzey?.Surum + "|"
                + Ofset.ToString("R", Inv) + "|" + TumGuzergah + BaslangicKm.ToString("R", Inv) + "," + BitisKm.ToString("R", Inv);
        }

        /// <summary>Yüzey bağını koparır: sonraki güncellemede yüzey yeniden (atanan ya da adıyla bulunan) alınır ve noktalar yeniden hesaplanır.</summary>
        public void YenidenBagla()
        {
            Yuzey = null;
            _hesapImzasi = null;
        }

        /// <summary>Güzergah, yüzey ya da aralık son hesaptan beri değiştiyse noktaları yeniden hesaplar.</summary>
        public void Guncelle()
        {
            if (Yuzey == null && YuzeyBulucu != null) Yuzey = YuzeyBulucu(YuzeyAdi);
            if (Sahip == null || Yuzey == null || Imza() == _hesapImzasi) return;
            Hesapla(Sahip, Yuzey);
        }

        /// <summary>Güzergaha bağlanmamış kopya (noktalarıyla).</summary>
        public YuzeyBoykesiti Kopyala()
        {
            var kopya = (YuzeyBoykesiti)MemberwiseClone();
            kopya.Sahip = null;
            kopya._noktalar = _noktalar.Select(p => (double[])p.Clone()).ToList();
            return kopya;
        }

        /// <summary>Yüzeyin listelerde ve boykesitlerde kullanılan adı.</summary>
        public static string YuzeyAdiAl(YuzeyNesnesi yuzey)
        {
            return string.IsNullOrWhiteSpace(yuzey.Ad) ? "(adsız yüzey)" : yuzey.Ad;
        }

        /// <summary>Yeni boykesitin adı: eksende yüzeyin adı, ofsetliyse yanında ofset.</summary>
        public static string VarsayilanAd(string yuzeyAdi, double ofset)
        {
            return Math.Abs(ofset) < 1e-6 ? yuzeyAdi : yuzeyAdi + " (" + OfsetMetni(ofset) + ")";
        }

        /// <summary>Ofsetin okunur metni: "eksen", "sağ 5.00 m", "sol 2.50 m".</summary>
        public static string OfsetMetni(double ofset)
        {
            if (Math.Abs(ofset) < 1e-6) return "eksen";
            return (ofset > 0 ? "sağ " : "sol ") + Math.Abs(ofset).ToString("0.00", Inv) + " m";
        }
    }

    /// <summary>Güzergahın yüzey boykesitleri; eklenen boykesit güzergaha bağlanır.</summary>
    public class BoykesitListesi : List<YuzeyBoykesiti>
    {
        private readonly GuzergahNesnesi _sahip;

        public BoykesitListesi(GuzergahNesnesi sahip)
        {
            _sahip = sahip;
        }

        public new YuzeyBoykesiti this[int sira]
        {
            get { return base[sira]; }
            set { value.Sahip = _sahip; base[sira] = value; }
        }

        public new void Add(YuzeyBoykesiti boykesit)
        {
            boykesit.Sahip = _sahip;
            base.Add(boykesit);
        }

        public new void AddRange(IEnumerable<YuzeyBoykesiti> boykesitler)
        {
            foreach (YuzeyBoykesiti b in boykesitler) Add(b);
        }
    }
}
