using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using XmlToValnetix.Cizim;

namespace XmlToValnetix.Las
{
    public static partial class LasModelYuzeyi
    {
        /// <summary>
        /// Seçili noktalardan (modele katkısı 0 olan sınıflar hariç) az noktalı üçgen model kurar. Noktalar
        /// <see cref="LasModelAyarlari.Hucre"/> ızgarasına oturtulur, her hücreden kotu ortanca olan nokta aday olur.
        /// Model önce sınırdaki adaylar ve kırık çizgilerle kurulur; sonra, iri bloklardan başlayıp küçülerek, her blokta modelden en çok
        /// sapan aday eklenir ve hiçbir aday toleranstan fazla sapmayana kadar sürer. Sınır bulutun tamamıdır
        /// (modele katkısı olan bütün sınıflar): kenardaki açıklık boyundan dar girintiler ve içerideki boşluklar
        /// kapatılır; ağırlık merkezi sınırın dışında kalan üçgenler atılır. <paramref name="sinir"/> verilirse
        /// model ayrıca bu kapalı çizginin içinde kalır. Kırık çizgiler ve sonuç mutlak koordinatlıdır.
        /// </summary>
        public static LasModelSonucu Olustur(LasBulutu b, bool[] secili, LasHalihazirCizgisi sinir,
            List<LasHalihazirCizgisi> kirikCizgiler, LasModelAyarlari a, Action<double> ilerleme)
        {
            var sonuc = new LasModelSonucu { Hucre = a.Hucre };
            double h = a.Hucre;
            double x0 = b.MinX - b.OrijinX, y0 = b.MinY - b.OrijinY;
            double genislik = b.MaxX - b.MinX, yukseklik = b.MaxY - b.MinY;
            int nx = (int)(genislik / h) + 1, ny = (int)(yukseklik / h) + 1;
            var izgara = new LasSiniflandirici.Izgara(x0, y0, h, nx, ny, null);

            var katki = new bool[256];
            for (int c = 0; c < 256; c++) katki[c] = LasModelSiniflari.ModelePlanKatkisi((byte)c) != 0;

            // Plan: katkısı olan bütün noktaların hücreleri; seçili noktalar hücrelerine dağıtılır
            var plan = new bool[nx * ny];
            var noktaHucresi = new int[b.Sayi];
            var bas = new int[nx * ny + 1];
            for (int i = 0; i < b.Sayi; i++)
            {
                noktaHucresi[i] = -1;
                if (!katki[b.Sinif[i]]) continue;
                int c = izgara.HucreNo(b.X[i], b.Y[i]);
                plan[c] = true;
                if (!secili[i]) continue;
                noktaHucresi[i] = c;
                bas[c + 1]++;
                sonuc.KaynakNokta++;
            }
            for (int c = 0; c < nx * ny; c++) bas[c + 1] += bas[c];
            var sirali = new int[sonuc.KaynakNokta];
            var dolan = (int[])bas.Clone();
            for (int i = 0; i < b.Sayi; i++)
                if (noktaHucresi[i] >= 0) sirali[dolan[noktaHucresi[i]]++] = i;
            ilerleme?.Invoke(0.1);

            // Her hücreden kotu ortanca olan nokta
            var ax = new List<double>(); var ay = new List<double>(); var az = new List<double>();
            var aHucre = new List<int>();
            var kotlar = new float[16]; var dizin = new int[16];
            for (int c = 0; c < nx * ny; c++)
            {
                int k = bas[c + 1] - bas[c];
                if (k == 0) continue;
                if (kotlar.Length < k) { kotlar = new float[k]; dizin = new int[k]; }
                for (int j = 0; j < k; j++) { dizin[j] = sirali[bas[c] + j]; kotlar[j] = b.Z[dizin[j]]; }
                Array.Sort(kotlar, dizin, 0, k);
                int o = dizin[(k - 1) / 2];
                ax.Add(b.X[o]); ay.Add(b.Y[o]); az.Add(b.Z[o]); aHucre.Add(c);
            }
            int n = ax.Count;
            sonuc.AdayNokta = n;

            // Sınır: kenar açıklığının yarısı kadar genişletip daraltarak dar girintiler, ardından dışa bağlı
            // olmayan iç boşluklar kapatılır
            int r = (int)Math.Ceiling(a.KenarAciklik / 2 / h);
            bool[] ic = r > 0
                ? LasSiniflandirici.Yay(LasSiniflandirici.Yay(plan, nx, ny, r, true), nx, ny, r, false)
                : plan;
            var disarisi = new bool[nx * ny];
            var kuyruk = new Queue<int>();
            for (int c = 0; c < nx * ny; c++)
            {
                int cx = c % nx, cy = c / nx;
                if (!ic[c] && (cx == 0 || cy == 0 || cx == nx - 1 || cy == ny - 1)) { disarisi[c] = true; kuyruk.Enqueue(c); }
            }
            while (kuyruk.Count > 0)
            {
                int c = kuyruk.Dequeue(), cx = c % nx, cy = c / nx;
                foreach (int d in new[] { cx > 0 ? c - 1 : -1, cx < nx - 1 ? c + 1 : -1, cy > 0 ? c - nx : -1, cy < ny - 1 ? c + nx : -1 })
                    if (d >= 0 && !ic[d] && !disarisi[d]) { disarisi[d] = true; kuyruk.Enqueue(d); }
            }
            bool Icinde(double x, double y)
            {
                if (x < x0 || y < y0 || x > x0 + nx * h || y > y0 + ny * h || disarisi[izgara.HucreNo(x, y)]) return false;
                return sinir == null || CokgenIcinde(sinir.Noktalar, x + b.OrijinX, y + b.OrijinY);
            }
            ilerleme?.Invoke(0.2);

            var tin = new Tin(new float[0], new float[0], new float[0], (x, y) => !Icinde(x, y), x0, y0, genislik, yukseklik, h / 10);

            // Sınırı çizen adaylar (dışarıya ya da ızgara kenarına değen hücrelerdekiler) önce girer
            var eklendi = new bool[n];
            for (int k = 0; k < n; k++)
            {
                int c = aHucre[k], cx = c % nx, cy = c / nx;
                if (cx == 0 || cy == 0 || cx == nx - 1 || cy == ny - 1
                    || disarisi[c - 1] || disarisi[c + 1] || disarisi[c - nx] || disarisi[c + nx])
                {
                    tin.NoktaEkle(ax[k], ay[k], az[k]);
                    eklendi[k] = true;
                }
            }

            // Kırık çizgiler: köşeler kotlarıyla girer, ardışık köşeler kısıt kenarı olur
            int disarida = 0;
            foreach (LasHalihazirCizgisi cizgi in kirikCizgiler ?? new List<LasHalihazirCizgisi>())
            {
                var tepeler = cizgi.Noktalar.Select(p => tin.NoktaEkle(p[0] - b.OrijinX, p[1] - b.OrijinY, p[2])).ToList();
                if (cizgi.Kapali && tepeler.Count > 2) tepeler.Add(tepeler[0]);
                bool girdi = false;
                for (int j = 1; j < tepeler.Count; j++)
                {
                    if (tepeler[j - 1] < 4 || tepeler[j] < 4 || tepeler[j - 1] == tepeler[j]) continue;
                    tin.KisitEkle(tepeler[j - 1], tepeler[j]);
                    girdi = true;
                }
                if (girdi) sonuc.KirikCizgiler.Add(cizgi);
                else disarida++;
            }

            // Adaylar, modelden toleranstan çok sapan kalmayana kadar eklenir
            for (int blok = 64; ; blok = Math.Max(1, blok / 2))
            {
                int bx = (nx + blok - 1) / blok, by = (ny + blok - 1) / blok, iyi = 0;
                var secilen = new int[bx * by];
                var enBuyuk = new double[bx * by];
                for (int k = 0; k < secilen.Length; k++) secilen[k] = -1;
                for (int k = 0; k < n; k++)
                {
                    if (eklendi[k]) { iyi++; continue; }
                    double z = tin.KotAl(ax[k], ay[k]);
                    double sapma = double.IsNaN(z) ? double.PositiveInfinity : Math.Abs(z - az[k]);
                    if (sapma <= a.Tolerans) { iyi++; continue; }
                    int bn = aHucre[k] / nx / blok * bx + aHucre[k] % nx / blok;
                    if (secilen[bn] < 0 || sapma > enBuyuk[bn]) { secilen[bn] = k; enBuyuk[bn] = sapma; }
                }
                ilerleme?.Invoke(0.2 + 0.75 * iyi / Math.Max(1, n));
                int eklenen = 0;
                foreach (int k in secilen)
                {
                    if (k < 0) continue;
                    tin.NoktaEkle(ax[k], ay[k], az[k]);
                    eklendi[k] = true;
                    eklenen++;
                }
                if (eklenen == 0) break;
            }
            for (int k = 0; k < n; k++)
            {
                double z = tin.KotAl(ax[k], ay[k]);
                if (!double.IsNaN(z)) sonuc.EnBuyukSapma = Math.Max(sonuc.EnBuyukSapma, Math.Abs(z - az[k]));
            }

            // Sınır içindeki üçgenler ve kullandıkları tepeler
            var yeni = Enumerable.Repeat(-1, tin.NV).ToArray();
            var ucgenler = new List<int>();
            var xs = new List<double>(); var ys = new List<double>(); var zs = new List<double>();
            for (int t = 0; t < tin.NT; t++)
            {
                int p = tin.V[3 * t], q = tin.V[3 * t + 1], w = tin.V[3 * t + 2];
                if (p < 4 || q < 4 || w < 4 || Math.Abs(tin.Yon(p, q, w)) < 1e-12) continue;
                if (!Icinde((tin.VX[p] + tin.VX[q] + tin.VX[w]) / 3, (tin.VY[p] + tin.VY[q] + tin.VY[w]) / 3)) continue;
                foreach (int v in new[] { p, q, w })
                {
                    if (yeni[v] < 0)
                    {
                        yeni[v] = xs.Count;
                        xs.Add(tin.VX[v] + b.OrijinX); ys.Add(tin.VY[v] + b.OrijinY); zs.Add(tin.VZ[v]);
                    }
                    ucgenler.Add(yeni[v]);
                }
            }
            sonuc.X = xs.ToArray(); sonuc.Y = ys.ToArray(); sonuc.Z = zs.ToArray();
            sonuc.Ucgenler = ucgenler.ToArray();
            if (disarida > 0)
                sonuc.Notlar.Add(disarida + " kırık çizgi model sınırının dışında kaldığı için alınmadı.");
            if (tin.KisitHatasi > 0)
                sonuc.Notlar.Add(tin.KisitHatasi + " kırık çizgi parçası başka bir kırık çizgiyi kestiği için üçgen kenarı yapılamadı.");
            ilerleme?.Invoke(1);
            return sonuc;
        }

        /// <summary>Nokta, köşeleri verilen çokgenin içinde mi (çift-tek kuralı)?</summary>
        private static bool CokgenIcinde(List<double[]> k, double x, double y)
        {
            bool icinde = false;
            for (int i = 0, j = k.Count - 1; i < k.Count; j = i++)
                if ((k[i][1] > y) != (k[j][1] > y) && x < k[j][0] + (y - k[j][1]) * (k[i][0] - k[j][0]) / (k[i][1] - k[j][1]))
                    icinde = !icinde;
            return icinde;
        }

        /// <summary>Model noktalarını NCN dosyasına yazar (ad sıra numarası; Y doğu, X kuzey).</summary>
        public static void NcnKaydet(LasModelSonucu s, string yol)
        {
            NcnDosyasi.Yaz(Enumerable.Range(0, s.X.Length).Select(i => new NoktaKaydi
            {
                Ad = (i + 1).ToString(CultureInfo.InvariantCulture),
                Y = s.X[i],
                X = s.Y[i],
                Z = s.Z[i]
            }), yol);
        }

        /// <summary>Modeli noktaları ve üçgenleriyle LandXML yüzeyi olarak yazar.</summary>
        public static void LandXmlKaydet(LasModelSonucu s, string yol, string ad)
        {
            var yuzey = new YuzeyNesnesi(ad, Enumerable.Repeat("", s.X.Length).ToList(), s.X.ToList(), s.Y.ToList(),
                s.Z.ToList(), s.Ucgenler.ToList());
            YuzeyLandXml.Kaydet(yol, new List<YuzeyNesnesi> { yuzey });
        }

        /// <summary>
        /// Artımlı, kısıtlı Delaunay üçgen ağı. İlk dört tepe, verilen dikdörtgeni geniş bir payla saran
        /// kutunun köşeleridir; noktalar tek tek eklenir ve ağ Lawson çevirmeleriyle Delaunay tutulur.
        /// Kısıt kenarları (kırıklı hat, sınır) kestikleri kenarlar çevrilerek ağa sokulur (Sloan); kısıt
        /// kenarı bir daha çevrilmez. Üçgenler saat yönünün tersine, üçer tepe dizini olarak V'dedir.
        /// </summary>
        public sealed class Tin
        {
            /// <summary>Tepe koordinatları; 0-3 kutu köşeleri.</summary>
            public readonly List<double> VX = new List<double>(), VY = new List<double>(), VZ = new List<double>();

            /// <summary>Üçgenler: her üçlü bir üçgenin tepe dizinleri (saat yönü tersine).</summary>
            public readonly List<int> V = new List<int>();

            public int NV => VX.Count;
            public int NT => V.Count / 3;

            /// <summary>Kenar yapılamayan kısıt sayısı (başka bir kısıtı kesen ya da çözülemeyen hatlar).</summary>
            public int KisitHatasi { get; private set; }

            // yönlü kenar (a, b) -> onu taşıyan üçgen
            private readonly Dictionary<long, int> _kenar = new Dictionary<long, int>(YuzeyNesnesi.KenarKarsilastirici);
            // yönsüz kısıt kenarları
            private readonly HashSet<long> _kisit = new HashSet<long>(YuzeyNesnesi.KenarKarsilastirici);
            // tepe -> ona değen bir üçgen
            private readonly List<int> _tepeUcgeni = new List<int>();
            private readonly Func<double, double, bool> _haric;
            private readonly double _birlesme, _eps;
            private readonly double _kutuX0, _kutuY0, _kutuX1, _kutuY1;
            private int _son;
            private uint _rastgele = 2463534242;

            /// <summary>
            /// x, y, z dizilerindeki noktalar sırayla eklenir; <paramref name="haric"/> true dönen konumlar
            /// (ör. sınır dışı) ağa alınmaz. (x0, y0, genislik, yukseklik) noktaların düştüğü dikdörtgendir.
            /// Birbirine <paramref name="birlesmeMesafesi"/>'nden yakın noktalar tek tepe olur.
            /// </summary>
            public Tin(float[] x, float[] y, float[] z, Func<double, double, bool> haric,
                       double x0, double y0, double genislik, double yukseklik, double birlesmeMesafesi)
            {
                _haric = haric;
                double boy = Math.Max(1, Math.Max(genislik, yukseklik));
                _eps = boy * 1e-9;
                _birlesme = Math.Max(birlesmeMesafesi, _eps);
                double pay = boy * 10;
                _kutuX0 = x0 - pay; _kutuY0 = y0 - pay;
                _kutuX1 = x0 + genislik + pay; _kutuY1 = y0 + yukseklik + pay;
                TepeEkle(_kutuX0, _kutuY0, 0);
                TepeEkle(_kutuX1, _kutuY0, 0);
                TepeEkle(_kutuX1, _kutuY1, 0);
                TepeEkle(_kutuX0, _kutuY1, 0);
                Yaz(0, 0, 1, 2);
                Yaz(1, 0, 2, 3);
                for (int i = 0; i < x.Length; i++)
                    NoktaEkle(x[i], y[i], z[i]);
            }

            /// <summary>(a, b, c) üçlüsünün yönü: iki kat işaretli alan; saat yönü tersine pozitif.</summary>
            public double Yon(int a, int b, int c)
            {
                return (VX[b] - VX[a]) * (VY[c] - VY[a]) - (VY[b] - VY[a]) * (VX[c] - VX[a]);
            }

            private double Yon(int a, int b, double x, double y)
            {
                return (VX[b] - VX[a]) * (y - VY[a]) - (VY[b] - VY[a]) * (x - VX[a]);
            }

            /// <summary>d, saat yönü tersine (a, b, c) üçgeninin çevrel çemberinin içindeyse pozitif.</summary>
            private double CemberIcinde(int a, int b, int c, int d)
            {
                double adx = VX[a] - VX[d], ady = VY[a] - VY[d];
                double bdx = VX[b] - VX[d], bdy = VY[b] - VY[d];
                double cdx = VX[c] - VX[d], cdy = VY[c] - VY[d];
                return (adx * adx + ady * ady) * (bdx * cdy - cdx * bdy)
                     + (bdx * bdx + bdy * bdy) * (cdx * ady - adx * cdy)
                     + (cdx * cdx + cdy * cdy) * (adx * bdy - bdx * ady);
            }

            private static long K(int a, int b) => (long)a << 32 | (uint)b;
            private static long KY(int a, int b) => a < b ? K(a, b) : K(b, a);

            private int TepeEkle(double x, double y, double z)
            {
                VX.Add(x); VY.Add(y); VZ.Add(z);
                _tepeUcgeni.Add(-1);
                return VX.Count - 1;
            }

            /// <summary>t üçgenini (a, b, c) olarak yazar; t = NT ise yeni üçgen eklenir.</summary>
            private void Yaz(int t, int a, int b, int c)
            {
                if (t == NT) { V.Add(a); V.Add(b); V.Add(c); }
                else { V[3 * t] = a; V[3 * t + 1] = b; V[3 * t + 2] = c; }
                _kenar[K(a, b)] = t; _kenar[K(b, c)] = t; _kenar[K(c, a)] = t;
                _tepeUcgeni[a] = t; _tepeUcgeni[b] = t; _tepeUcgeni[c] = t;
            }

            private void Sil(int t)
            {
                int a = V[3 * t], b = V[3 * t + 1], c = V[3 * t + 2];
                _kenar.Remove(K(a, b)); _kenar.Remove(K(b, c)); _kenar.Remove(K(c, a));
            }

            /// <summary>t üçgeninin a-b kenarının karşısındaki tepe.</summary>
            private int Ucuncu(int t, int a, int b)
            {
                for (int k = 0; k < 3; k++)
                {
                    int v = V[3 * t + k];
                    if (v != a && v != b) return v;
                }
                return -1;
            }

            /// <summary>Noktayı içeren üçgen: son bulunan üçgenden yürünür; kutu dışındaysa -1.</summary>
            private int Bul(double x, double y)
            {
                int t = _son < NT ? _son : 0;
                int sinir = 4 * NT + 16;
                for (int adim = 0; adim < sinir; adim++)
                {
                    _rastgele ^= _rastgele << 13; _rastgele ^= _rastgele >> 17; _rastgele ^= _rastgele << 5;
                    int bas = (int)(_rastgele % 3), sonraki = -1;
                    for (int k = 0; k < 3; k++)
                    {
                        int i = (bas + k) % 3;
                        int a = V[3 * t + i], b = V[3 * t + (i + 1) % 3];
                        if (Yon(a, b, x, y) < 0)
                        {
                            if (!_kenar.TryGetValue(K(b, a), out sonraki)) return -1;
                            break;
                        }
                    }
                    if (sonraki < 0) { _son = t; return t; }
                    t = sonraki;
                }
                // yürüyüş dönerse bütün üçgenler denenir
                for (t = 0; t < NT; t++)
                {
                    bool icinde = true;
                    for (int i = 0; i < 3 && icinde; i++)
                        icinde = Yon(V[3 * t + i], V[3 * t + (i + 1) % 3], x, y) >= -_eps * _eps;
                    if (icinde) { _son = t; return t; }
                }
                return -1;
            }

            /// <summary>Noktayı ekler ve tepe dizinini döndürür; birleşme mesafesindeki bir tepe varsa onun dizini,
            /// nokta hariç tutulduysa ya da kutunun dışındaysa -1.</summary>
            public int NoktaEkle(double x, double y, double z)
            {
                if (_haric(x, y) || !(x > _kutuX0 && x < _kutuX1 && y > _kutuY0 && y < _kutuY1)) return -1;
                int t = Bul(x, y);
                if (t < 0) return -1;
                double b2 = _birlesme * _birlesme;
                for (int k = 0; k < 3; k++)
                {
                    int v = V[3 * t + k];
                    double dx = VX[v] - x, dy = VY[v] - y;
                    if (dx * dx + dy * dy <= b2) return v;
                }
                int p = TepeEkle(x, y, z);
                var yigin = new Stack<long>();
                for (int i = 0; i < 3; i++)
                {
                    int a = V[3 * t + i], b = V[3 * t + (i + 1) % 3];
                    double dx = VX[b] - VX[a], dy = VY[b] - VY[a];
                    if (Math.Abs(Yon(a, b, p)) > _eps * Math.Sqrt(dx * dx + dy * dy)) continue;
                    // kenar üzerinde: kenarın iki yanındaki üçgen ikiye bölünür
                    int c = V[3 * t + (i + 2) % 3];
                    bool komsu = _kenar.TryGetValue(K(b, a), out int t2);
                    int d = komsu ? Ucuncu(t2, b, a) : -1;
                    Sil(t);
                    Yaz(t, a, p, c);
                    Yaz(NT, p, b, c);
                    yigin.Push(K(c, a)); yigin.Push(K(b, c));
                    if (komsu)
                    {
                        Sil(t2);
                        Yaz(t2, b, p, d);
                        Yaz(NT, p, a, d);
                        yigin.Push(K(d, b)); yigin.Push(K(a, d));
                    }
                    if (_kisit.Remove(KY(a, b))) { _kisit.Add(KY(a, p)); _kisit.Add(KY(p, b)); }
                    Mesrulastir(yigin, p);
                    return p;
                }
                int ua = V[3 * t], ub = V[3 * t + 1], uc = V[3 * t + 2];
                Sil(t);
                Yaz(t, ua, ub, p);
                Yaz(NT, ub, uc, p);
                Yaz(NT, uc, ua, p);
                yigin.Push(K(ua, ub)); yigin.Push(K(ub, uc)); yigin.Push(K(uc, ua));
                Mesrulastir(yigin, p);
                return p;
            }

            /// <summary>Yeni tepenin karşısındaki kenarlar Delaunay koşulunu sağlayana kadar çevrilir.</summary>
            private void Mesrulastir(Stack<long> yigin, int p)
            {
                while (yigin.Count > 0)
                {
                    long e = yigin.Pop();
                    int a = (int)(e >> 32), b = (int)(uint)e;
                    if (!_kenar.TryGetValue(K(a, b), out int t) || _kisit.Contains(KY(a, b))) continue;
                    if (!_kenar.TryGetValue(K(b, a), out int t2)) continue;
                    int q = Ucuncu(t2, b, a);
                    if (Ucuncu(t, a, b) != p || CemberIcinde(a, b, p, q) <= 0) continue;
                    Cevir(t, t2, a, b, p, q);
                    yigin.Push(K(a, q)); yigin.Push(K(q, b));
                }
            }

            /// <summary>t = (a, b, p) ile t2 = (b, a, q) üçgenlerinin ortak a-b kenarını p-q yapar.</summary>
            private void Cevir(int t, int t2, int a, int b, int p, int q)
            {
                Sil(t); Sil(t2);
                Yaz(t, a, q, p);
                Yaz(t2, q, b, p);
            }

            /// <summary>a-b kenarını ağa kısıt olarak sokar. Başka bir kısıtı keserse KisitHatasi artar.</summary>
            public void KisitEkle(int a, int b)
            {
                if (a < 4 || b < 4 || a == b) return;
                if (_kenar.ContainsKey(K(a, b)) || _kenar.ContainsKey(K(b, a))) { _kisit.Add(KY(a, b)); return; }
                double bx = VX[b] - VX[a], by = VY[b] - VY[a];
                double boy = Math.Sqrt(bx * bx + by * by), tol = _eps * boy;

                // a'nın çevresinde dönülerek a-b doğrultusunun girdiği üçgen bulunur
                int t = _tepeUcgeni[a], bas = t, u = -1, w = -1;
                for (int sayac = 0; sayac <= NT; sayac++)
                {
                    int i = V[3 * t] == a ? 0 : V[3 * t + 1] == a ? 1 : 2;
                    u = V[3 * t + (i + 1) % 3]; w = V[3 * t + (i + 2) % 3];
                    if (UzerindeMi(a, b, u, tol)) { KisitEkle(a, u); KisitEkle(u, b); return; }
                    if (UzerindeMi(a, b, w, tol)) { KisitEkle(a, w); KisitEkle(w, b); return; }
                    if (Yon(a, b, u) < 0 && Yon(a, b, w) > 0) break;
                    if (!_kenar.TryGetValue(K(a, w), out t) || t == bas) { KisitHatasi++; return; }
                }

                // kesilen kenarlar sırayla toplanır: u doğrunun sağında, w solunda
                var kesilen = new List<long>();
                while (true)
                {
                    if (_kisit.Contains(KY(u, w))) { KisitHatasi++; return; }
                    kesilen.Add(K(u, w));
                    if (!_kenar.TryGetValue(K(w, u), out int t2)) { KisitHatasi++; return; }
                    int x = Ucuncu(t2, w, u);
                    if (x == b) break;
                    if (UzerindeMi(a, b, x, tol)) { KisitEkle(a, x); KisitEkle(x, b); return; }
                    if (Yon(a, b, x) > 0) w = x; else u = x;
                }

                // kesilen kenarlar, dörtgen dışbükey oldukça çevrilir (Sloan)
                var kuyruk = new Queue<long>(kesilen);
                var yeniler = new List<long>();
                int deneme = 0, enFazla = 100 * kesilen.Count + 1000;
                while (kuyruk.Count > 0)
                {
                    if (++deneme > enFazla) { KisitHatasi++; return; }
                    long e = kuyruk.Dequeue();
                    int p1 = (int)(e >> 32), p2 = (int)(uint)e;
                    if (!_kenar.TryGetValue(K(p1, p2), out int ta) || !_kenar.TryGetValue(K(p2, p1), out int tb)) continue;
                    int p = Ucuncu(ta, p1, p2), q = Ucuncu(tb, p2, p1);
                    if (!(Yon(p, q, p1) * Yon(p, q, p2) < 0)) { kuyruk.Enqueue(e); continue; }
                    Cevir(ta, tb, p1, p2, p, q);
                    if (p != a && p != b && q != a && q != b && Yon(a, b, p) * Yon(a, b, q) < 0) kuyruk.Enqueue(K(p, q));
                    else yeniler.Add(K(p, q));
                }
                _kisit.Add(KY(a, b));

                // yeni kenarlarda Delaunay koşulu yeniden kurulur
                long ab = KY(a, b);
                for (bool degisti = true; degisti;)
                {
                    degisti = false;
                    for (int i = 0; i < yeniler.Count; i++)
                    {
                        int p1 = (int)(yeniler[i] >> 32), p2 = (int)(uint)yeniler[i];
                        if (KY(p1, p2) == ab || _kisit.Contains(KY(p1, p2))) continue;
                        if (!_kenar.TryGetValue(K(p1, p2), out int ta) || !_kenar.TryGetValue(K(p2, p1), out int tb)) continue;
                        int p = Ucuncu(ta, p1, p2), q = Ucuncu(tb, p2, p1);
                        if (CemberIcinde(p1, p2, p, q) <= 0) continue;
                        Cevir(ta, tb, p1, p2, p, q);
                        yeniler[i] = K(p, q);
                        degisti = true;
                    }
                }
            }

            /// <summary>v, a-b parçasının üzerinde (uçlar hariç) mi?</summary>
            private bool UzerindeMi(int a, int b, int v, double tol)
            {
                // tol = _eps · |ab|: v, doğruya _eps'ten yakınsa üzerinde sayılır
                if (v == a || v == b || Math.Abs(Yon(a, b, v)) > tol)
                    return false;
                double bx = VX[b] - VX[a], by = VY[b] - VY[a];
                double s = ((VX[v] - VX[a]) * bx + (VY[v] - VY[a]) * by) / (bx * bx + by * by);
                return s > 0 && s < 1;
            }

            /// <summary>Noktanın ağdaki kotu; gerçek noktalarla kurulu bir üçgende değilse (kutu köşesine değen
            /// üçgende ya da kutu dışında) NaN.</summary>
            public double KotAl(double x, double y)
            {
                if (!(x > _kutuX0 && x < _kutuX1 && y > _kutuY0 && y < _kutuY1)) return double.NaN;
                int t = Bul(x, y);
                if (t < 0) return double.NaN;
                int a = V[3 * t], b = V[3 * t + 1], c = V[3 * t + 2];
                if (a < 4 || b < 4 || c < 4) return double.NaN;
                double d = Yon(a, b, c);
                if (Math.Abs(d) < 1e-300) return double.NaN;
                double la = Yon(b, c, x, y) / d, lb = Yon(c, a, x, y) / d;
                return la * VZ[a] + lb * VZ[b] + (1 - la - lb) * VZ[c];
            }
        }
    }
}
