using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace XmlToValnetix.Cizim
{
    /// <summary>Enkesitin bir noktası: eksenden mesafe (solda eksi), kot ve nokta kodu.</summary>
    public class KseNokta
    {
        public double Mesafe { get; set; }
        public double Kot { get; set; }
        public string Kod { get; set; }
    }

    /// <summary>
    /// KSE dosyasındaki tek enkesit. Noktalar dosyadaki sırasıyla tutulur; Cizgiler ardışık
    /// noktaları birleştiren çizgilerdir (X = mesafe, Y = kot) ve kesit editöründe düzenlenir.
    /// </summary>
    public class KseKesit
    {
        /// <summary>Uçları bu kadar yakın iki çizgi birbirine bağlı sayılır (m).</summary>
        private const double UcToleransi = 0.001;

        public string No { get; set; } = "";
        /// <summary>Dosyada yazdığı hâliyle kilometre.</summary>
        public string Kilometre { get; set; } = "";
        /// <summary>Kilometrenin sayı değeri (m); okunamadıysa NaN.</summary>
        public double Km { get; set; } = double.NaN;
        public string Aciklama { get; set; } = "";
        /// <summary>Kesit satırında tür kodundan sonra gelen metin (no, km, açıklama).</summary>
        public string Baslik { get; set; } = "";
        public List<KseNokta> Noktalar { get; set; } = new List<KseNokta>();
        public List<CizgiNesnesi> Cizgiler { get; } = new List<CizgiNesnesi>();

        /// <summary>Çizgileri noktalardan yeniden üretir.</summary>
        public void CizgileriOlustur()
        {
            Cizgiler.Clear();
            for (int i = 1; i < Noktalar.Count; i++)
            {
                Cizgiler.Add(new CizgiNesnesi
                {
                    BaslangicX = Noktalar[i - 1].Mesafe, BaslangicY = Noktalar[i - 1].Kot,
                    BitisX = Noktalar[i].Mesafe, BitisY = Noktalar[i].Kot
                });
            }
        }

        /// <summary>
        /// Verilen nesnelerdeki çizgiler uç uca tek bir zincir oluşturuyorsa noktaları soldan sağa bu
        /// zincirden yeniden kurar ve çizgileri zincir sırasıyla alır; noktaların kodu aynı yerdeki eski
        /// noktadan gelir. Zincir kopuk, dallanan ya da kapalıysa kesit değişmez ve false döner.
        /// </summary>
        public bool CizimdenGuncelle(IEnumerable<CizimNesnesi> nesneler)
        {
            if (!TekParcaOlarakSirala(nesneler.OfType<CizgiNesnesi>().ToList(), out List<CizgiNesnesi> dizi))
                return false;

            var yeni = new List<KseNokta>();
            void Ekle(double mesafe, double kot)
            {
                int i = yeni.Count;
                var eski = i < Noktalar.Count && Ayni(Noktalar[i].Mesafe, Noktalar[i].Kot, mesafe, kot)
                    ? Noktalar[i]
                    : Noktalar.FirstOrDefault(n => Ayni(n.Mesafe, n.Kot, mesafe, kot));
                yeni.Add(new KseNokta { Mesafe = mesafe, Kot = kot, Kod = eski?.Kod });
            }
            if (dizi.Count > 0) Ekle(dizi[0].BaslangicX, dizi[0].BaslangicY);
            foreach (var c in dizi) Ekle(c.BitisX, c.BitisY);

            Noktalar = yeni;
            Cizgiler.Clear();
            Cizgiler.AddRange(dizi);
            return true;
        }

        private static bool Ayni(double x1, double y1, double x2, double y2)
            => Math.Abs(x1 - x2) <= UcToleransi && Math.Abs(y1 - y2) <= UcToleransi;

        /// <summary>
        /// Çizgileri uç uca bağlı tek bir zincir olarak soldaki uçtan başlayıp sıralar; ters duran
        /// çizgilerin başlangıç ve bitişi zincir yönüne çevrilir. Boy sıfır olan çizgiler atlanır.
        /// Çizgiler kopuk, dallanan ya da kapalıysa false döner.
        /// </summary>
        public static bool TekParcaOlarakSirala(List<CizgiNesnesi> cizgiler, out List<CizgiNesnesi> sirali)
        {
            sirali = new List<CizgiNesnesi>();
            var dugumler = new List<double[]>();
            var baglar = new List<List<int>>();
            int Dugum(double x, double y)
            {
                for (int i = 0; i < dugumler.Count; i++)
                    if (Ayni(dugumler[i][0], dugumler[i][1], x, y)) return i;
                dugumler.Add(new[] { x, y });
                baglar.Add(new List<int>());
                return dugumler.Count - 1;
            }

            var bas = new int[cizgiler.Count];
            var son = new int[cizgiler.Count];
            int gecerli = 0;
            for (int i = 0; i < cizgiler.Count; i++)
            {
                bas[i] = Dugum(cizgiler[i].BaslangicX, cizgiler[i].BaslangicY);
                son[i] = Dugum(cizgiler[i].BitisX, cizgiler[i].BitisY);
                if (bas[i] == son[i]) continue;
                baglar[bas[i]].Add(i);
                baglar[son[i]].Add(i);
                gecerli++;
            }
            if (gecerli == 0) return true;

            if (baglar.Any(b => b.Count > 2)) return false;            // dallanma
            var uclar = Enumerable.Range(0, dugumler.Count).Where(d => baglar[d].Count == 1).ToList();
            if (uclar.Count != 2) return false;                         // kapalı ya da kopuk

            int dugum = dugumler[uclar[0]][0] <= dugumler[uclar[1]][0] ? uclar[0] : uclar[1];
            var kullanildi = new bool[cizgiler.Count];
            while (true)
            {
                int cizgi = -1;
                foreach (int c in baglar[dugum])
                    if (!kullanildi[c]) { cizgi = c; break; }
                if (cizgi < 0) break;
                kullanildi[cizgi] = true;
                var c0 = cizgiler[cizgi];
                if (bas[cizgi] != dugum)
                {
                    (c0.BaslangicX, c0.BitisX) = (c0.BitisX, c0.BaslangicX);
                    (c0.BaslangicY, c0.BitisY) = (c0.BitisY, c0.BaslangicY);
                    (c0.BaslangicZ, c0.BitisZ) = (c0.BitisZ, c0.BaslangicZ);
                    (bas[cizgi], son[cizgi]) = (son[cizgi], bas[cizgi]);
                }
                sirali.Add(c0);
                dugum = son[cizgi];
            }
            return sirali.Count == gecerli;                             // ayrı bir halka kalmışsa kopuk
        }
    }

    /// <summary>
    /// NetCAD enkesit dosyası (.kse, proje kesiti .ksp). Satırın ilk alanı türüdür:
    /// "1 no km [açıklama]" yeni kesit, "0 mesafe kot [kod]" o kesitin noktası, "2 ..." görünüm ayarı.
    /// </summary>
    public class KseDosyasi
    {
        /// <summary>Dosyanın başındaki görünüm satırı (kesit rengi).</summary>
        private const string GorunumSatiri = "2  @=COLOR=SECTION=DISPLAY=-12796356";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public List<KseKesit> Kesitler { get; } = new List<KseKesit>();

        public static KseDosyasi Oku(string yol)
        {
            var dosya = new KseDosyasi();
            KseKesit kesit = null;
            foreach (string satir in File.ReadAllLines(yol, Encoding.Default))
            {
                string[] alan = satir.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (alan.Length == 0) continue;
                if (alan[0] == "1")
                {
                    kesit = new KseKesit
                    {
                        No = alan.Length > 1 ? alan[1] : "",
                        Kilometre = alan.Length > 2 ? alan[2] : "",
                        Aciklama = string.Join(" ", alan.Skip(3)),
                        Baslik = satir.Trim().Substring(1).Trim()
                    };
                    kesit.Km = EnkesitOlusturForm.KmOku(kesit.Kilometre, out double km) ? km : double.NaN;
                    dosya.Kesitler.Add(kesit);
                }
                else if (alan[0] == "0" && kesit != null && alan.Length >= 3
                         && NcnDosyasi.SayiOku(alan[1], out double mesafe) && NcnDosyasi.SayiOku(alan[2], out double kot))
                {
                    kesit.Noktalar.Add(new KseNokta { Mesafe = mesafe, Kot = kot, Kod = string.Join(" ", alan.Skip(3)) });
                }
            }
            foreach (var k in dosya.Kesitler) k.CizgileriOlustur();
            return dosya;
        }

        /// <summary>Dosyanın metni.</summary>
        public string Yaz()
        {
            var metin = new StringBuilder(GorunumSatiri).AppendLine();
            foreach (var kesit in Kesitler)
            {
                metin.Append("1  ").AppendLine(kesit.Baslik);
                foreach (var n in kesit.Noktalar)
                {
                    metin.Append("0  ").Append(n.Mesafe.ToString("0.000", Inv)).Append("  ").Append(n.Kot.ToString("0.000", Inv));
                    if (!string.IsNullOrEmpty(n.Kod)) metin.Append("  ").Append(n.Kod);
                    metin.AppendLine();
                }
            }
            return metin.ToString();
        }

        /// <summary>Kilometresi verilen kilometreyle (yarım mm içinde) aynı olan ilk kesit; yoksa null.</summary>
        public KseKesit KmdenBul(double km) => Kesitler.FirstOrDefault(k => Math.Abs(k.Km - km) <= 0.0005);
    }
}
