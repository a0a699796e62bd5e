/*
 * Cuts cross-sections from a LAS point cloud at regular kilometres along a route and collects them
 * into a KSE file. Olustur first buckets the points of visible classes into a uniform horizontal
 * grid held in flat arrays. For each kilometre it asks the route for a position and angle, then
 * gathers the points in a thin slab across the axis by probing only the grid cells along the
 * section line. The lateral offsets, elevations and classes of those points go to one of three
 * reducers. Each reducer thins them to at most a few points per bucket or angular slice and builds
 * rounded, class-coded section points through Nokta.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix.Las
{
    public static class LasEnkesit
    {
        /// <summary>
        /// Kilometre aralığında her adımda, eksene dik bir düzlemle LAS'tan enkesit alır.
        ///
        /// Algoritma: Görünür sınıftaki noktalar önce yatay ızgaraya ayrılır. Her kesit için
        /// yalnız kesit çizgisi boyunca yakın hücrelerdeki noktalara bakılır — tüm bulutu
        /// kesit başına taramak yerine.
        /// </summary>
        public static KseDosyasi Olustur(LasBulutu bulut, GuzergahNesnesi guzergah, LasEnkesitAyarlari ayar,
            bool[] sinifGorunur, Action<double> ilerleme, out int bosKesit)
        {
            bosKesit = 0;
            KseDosyasi kse = new KseDosyasi();
            // Cloud bounds are shifted by the origin because point coordinates are stored relative
            // to it; the route position is shifted the same way before use.
            double minX = bulut.MinX - bulut.OrijinX;
            double minY = bulut.MinY - bulut.OrijinY;
            double genislikBulut = bulut.MaxX - bulut.MinX;
            double yukseklikBulut = bulut.MaxY - bulut.MinY;
            // Hücre en az dilim kalınlığı (en az 0.5 m) olur; bulut büyükse yatayda en fazla
            // ~4 milyon hücre olacak şekilde büyür.
            double kalinlik = Math.Max(Math.Max(0.5, ayar.DilimKalinligi),
                Math.Sqrt(genislikBulut * yukseklikBulut / 4e6));
            // Example: a 4000 × 2000 m cloud with a 1 m slice gives cells of sqrt(8e6 / 4e6) ≈
            // 1.414 m, so a 2829 × 1415 grid; the +1 leaves room for points on the maximum edge.
            int izgaraGenislik = (int)(genislikBulut / kalinlik) + 1;
            int izgaraYukseklik = (int)(yukseklikBulut / kalinlik) + 1;
            // Compressed cell index: each point is first counted in the slot after its cell, then
            // a prefix sum turns slot c into the start of cell c's run in hucreNoktaleri, so cell
            // c owns entries [hucreBaslangic[c], hucreBaslangic[c+1]) and the extra last slot ends
            // up holding the total.
            int[] hucreBaslangic = new int[izgaraGenislik * izgaraYukseklik + 1];
            int[] hucreIndis = new int[bulut.Sayi];
            for (int i = 0; i < bulut.Sayi; i++)
            {
                // Points of hidden classes get -1 and are placed in no cell, so they never reach a
                // section; visible points are clamped into the grid.
                if (!sinifGorunur[bulut.Sinif[i]]) { hucreIndis[i] = -1; continue; }
                int hx = Math.Min(izgaraGenislik - 1, Math.Max(0, (int)((bulut.X[i] - minX) / kalinlik)));
                int hy = Math.Min(izgaraYukseklik - 1, Math.Max(0, (int)((bulut.Y[i] - minY) / kalinlik)));
                hucreIndis[i] = hy * izgaraGenislik + hx;
                hucreBaslangic[hucreIndis[i] + 1]++;
            }
            for (int i = 0; i < izgaraGenislik * izgaraYukseklik; i++)
                hucreBaslangic[i + 1] += hucreBaslangic[i];
            int[] hucreNoktaleri = new int[hucreBaslangic[izgaraGenislik * izgaraYukseklik]];
            // The copy is advanced as a per-cell write cursor, so the start offsets stay intact
            // for the lookups below.
            int[] doldurma = (int[])hucreBaslangic.Clone();
            for (int i = 0; i < bulut.Sayi; i++)
                if (hucreIndis[i] >= 0) hucreNoktaleri[doldurma[hucreIndis[i]]++] = i;

            // Each cell is stamped with the current section number tur, so the overlapping 3×3
            // probes read a cell at most once per section without clearing the array between
            // sections.
            int[] yinelenme = new int[izgaraGenislik * izgaraYukseklik];
            int tur = 0;
            double yarim = ayar.DilimKalinligi / 2.0;
            var mesafeler = new List<double>();
            var kotlar = new List<double>();
            var ileriler = new List<double>();
            var siniflarListesi = new List<byte>();

            // Both ends are included, and the 1e-9 keeps a quotient such as 2.9999999 from
            // dropping the last section; example: 0 to 100 at a step of 20 gives 6 sections.
            int kilometreSayisi = (int)Math.Floor((ayar.BitisKm - ayar.BaslangicKm) / ayar.Aralik + 1e-9) + 1;
            for (int i = 0; i < kilometreSayisi; i++)
            {
                double km = ayar.BaslangicKm + i * ayar.Aralik;
                if (ilerleme != null) ilerleme.Invoke((double)i / kilometreSayisi);
                double bx, by, aci;
                // Kilometres the route cannot place are counted as empty and get no section
                // number.
                if (!guzergah.KonumAl(km, out bx, out by, out aci)) { bosKesit++; continue; }
                bx -= bulut.OrijinX;
                by -= bulut.OrijinY;
                // Eksene dik yön (sağ) ve eksen yönü
                double sagCos = Math.Cos(aci), sagSin = Math.Sin(aci);
                // Below, a point's offset along (sagCos, sagSin) is kept as ileri and must stay
                // within half the slice, while its offset along (ileriCos, ileriSin), that
                // direction turned 90° clockwise, is the lateral distance yanlik.
                double ileriCos = sagSin, ileriSin = -sagCos;

                mesafeler.Clear(); kotlar.Clear(); ileriler.Clear(); siniflarListesi.Clear();
                tur++;
                // Walks the section line in half-cell steps and probes the 3×3 cells around each
                // sample; because a cell is never thinner than the slice, points inside the slab
                // fall in a probed cell. The limit runs half a step past Genislik so the far end
                // is sampled.
                for (double yanMesafe = -ayar.Genislik; yanMesafe <= ayar.Genislik + kalinlik / 2.0; yanMesafe += kalinlik / 2.0)
                {
                    int hx = (int)Math.Floor((bx + ileriCos * yanMesafe - minX) / kalinlik);
                    int hy = (int)Math.Floor((by + ileriSin * yanMesafe - minY) / kalinlik);
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int yy = hy + dy;
                        if (yy < 0 || yy >= izgaraYukseklik) continue;
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int xx = hx + dx;
                            if (xx < 0 || xx >= izgaraGenislik) continue;
                            int hucre = yy * izgaraGenislik + xx;
                            if (yinelenme[hucre] == tur) continue;
                            yinelenme[hucre] = tur;
                            for (int s = hucreBaslangic[hucre]; s < hucreBaslangic[hucre + 1]; s++)
                            {
                                int i2 = hucreNoktaleri[s];
                                double dX = bulut.X[i2] - bx, dY = bulut.Y[i2] - by;
                                double ileri = dX * sagCos + dY * sagSin;
                                // The cell probe only narrows the search; these two tests do the
                                // actual slab cut.
                                if (Math.Abs(ileri) > yarim) continue;
                                double yanlik = dX * ileriCos + dY * ileriSin;
                                if (Math.Abs(yanlik) > ayar.Genislik) continue;
                                mesafeler.Add(yanlik);
                                kotlar.Add(bulut.Z[i2]);
                                ileriler.Add(ileri);
                                siniflarListesi.Add(bulut.Sinif[i2]);
                            }
                        }
                    }
                }

                List<KseNokta> noktalar;
                // Any type other than Tunel or Zemin falls through to the nearest-point reducer.
                if (ayar.Tip == LasKesitTipi.Tunel) noktalar = TunelKesiti(mesafeler, kotlar, siniflarListesi, ayar.NoktaAraligi);
                else if (ayar.Tip == LasKesitTipi.Zemin) noktalar = ZeminKesiti(mesafeler, kotlar, siniflarListesi, ayar.Genislik, ayar.NoktaAraligi);
                else noktalar = YakinNoktaKesiti(mesafeler, kotlar, siniflarListesi, ileriler, ayar.Genislik, ayar.NoktaAraligi);
                // Sections with fewer than two points are counted empty, and numbering uses the
                // count of sections already kept, so numbers stay consecutive across gaps.
                if (noktalar.Count < 2) { bosKesit++; continue; }
                int sira = kse.Kesitler.Count + 1;
                string noStr = sira.ToString(CultureInfo.InvariantCulture);
                // Example: the third kept section at km 1250 gets the title "3  1250.000".
                string kmStr = km.ToString("0.000", CultureInfo.InvariantCulture);
                kse.Kesitler.Add(new KseKesit
                {
                    No = noStr,
                    Kilometre = kmStr,
                    Km = km,
                    Aciklama = "",
                    Baslik = noStr + "  " + kmStr,
                    Noktalar = noktalar
                });
            }
            if (ilerleme != null) ilerleme.Invoke(1.0);
            return kse;
        }

        /// <summary>
        /// Rounds offset and elevation to three decimals and tags the point with its class name,
        /// with spaces turned into underscores by SinifKodu.
        /// </summary>
        private static KseNokta Nokta(double mesafe, double kot, byte sinif)
        {
            return new KseNokta
            {
                Mesafe = Math.Round(mesafe, 3),
                Kot = Math.Round(kot, 3),
                Kod = SinifKodu(sinif)
            };
        }

        private static string SinifKodu(byte sinif)
        {
            return LasBulutu.SinifAdi(sinif).Replace(' ', '_');
        }

        /// <summary>
        /// Eksene en yakın noktalar: yan eksen nokta aralığı genişliğinde kovalara ayrılır;
        /// her kovada eksenin önünde ve arkasında ileri-geri yönde eksene en yakın nokta alınır.
        /// Noktalar yan mesafeye göre sıralanır, aynı mesafedekiler bir kez yazılır.
        /// </summary>
        private static List<KseNokta> YakinNoktaKesiti(List<double> mesafeler, List<double> kotlar,
            List<byte> siniflar, List<double> ilerilikler, double genislik, double aralik)
        {
            // Buckets span [−genislik, genislik] in steps of aralik; example: genislik 10 and
            // aralik 0.5 give 41 buckets, with offset −10 in bucket 0 and +10 in bucket 40.
            int kova = (int)Math.Ceiling(2.0 * genislik / aralik) + 1;
            int[] enYakin = new int[kova], enYakinArka = new int[kova];
            for (int i = 0; i < kova; i++) { enYakin[i] = -1; enYakinArka[i] = -1; }
            for (int i = 0; i < mesafeler.Count; i++)
            {
                int kovaNo = Math.Min(kova - 1, Math.Max(0, (int)((mesafeler[i] + genislik) / aralik)));
                // Points ahead (ileri ≥ 0) and behind compete separately, each side keeping its
                // smallest |ileri|, so a bucket yields up to two points.
                int[] taraf = ilerilikler[i] >= 0 ? enYakin : enYakinArka;
                if (taraf[kovaNo] < 0 || Math.Abs(ilerilikler[i]) < Math.Abs(ilerilikler[taraf[kovaNo]])) taraf[kovaNo] = i;
            }
            var adaylar = new List<int>();
            for (int i = 0; i < kova; i++)
            {
                if (enYakinArka[i] >= 0) adaylar.Add(enYakinArka[i]);
                if (enYakin[i] >= 0) adaylar.Add(enYakin[i]);
            }
            // After sorting by lateral offset, a point whose rounded offset matches the last
            // written one within 0.0005 is skipped, so only one point is kept per millimetre of
            // offset.
            adaylar.Sort((a, b) => mesafeler[a].CompareTo(mesafeler[b]));
            var noktalar = new List<KseNokta>();
            foreach (int a in adaylar)
                if (noktalar.Count == 0 || Math.Abs(noktalar[noktalar.Count - 1].Mesafe - Math.Round(mesafeler[a], 3)) >= 0.0005)
                    noktalar.Add(Nokta(mesafeler[a], kotlar[a], siniflar[a]));
            return noktalar;
        }

        /// <summary>
        /// Zemin kesiti: her yan eksen aralığında (ör. 0.1 m) en alçak nokta.
        /// </summary>
        private static List<KseNokta> ZeminKesiti(List<double> mesafeler, List<double> kotlar,
            List<byte> siniflar, double genislik, double aralik)
        {
            // Each bucket keeps its lowest elevation; the output follows bucket order from left to
            // right, and empty buckets simply leave gaps.
            int kova = (int)Math.Ceiling(2.0 * genislik / aralik) + 1;
            int[] enAlcak = new int[kova];
            for (int i = 0; i < kova; i++) enAlcak[i] = -1;
            for (int i = 0; i < mesafeler.Count; i++)
            {
                int kovaNo = Math.Min(kova - 1, Math.Max(0, (int)((mesafeler[i] + genislik) / aralik)));
                if (enAlcak[kovaNo] < 0 || kotlar[i] < kotlar[enAlcak[kovaNo]]) enAlcak[kovaNo] = i;
            }
            var noktalar = new List<KseNokta>();
            foreach (int a in enAlcak) if (a >= 0) noktalar.Add(Nokta(mesafeler[a], kotlar[a], siniflar[a]));
            return noktalar;
        }

        /// <summary>
        /// Tünel enkesiti: merkez yan eksende, kotu alt ve üst %2'lik kotların ortası alınır.
        /// Noktalar bu merkeze göre açısal dilimlere ayrılır (dilim sayısı ortanca yarıçapa ve
        /// nokta aralığına göre, 72 ile 2880 arası); her dilimden yarıçapı ortanca olan nokta alınır.
        /// </summary>
        private static List<KseNokta> TunelKesiti(List<double> mesafeler, List<double> kotlar, List<byte> siniflar, double aralik)
        {
            var noktalar = new List<KseNokta>();
            int n = mesafeler.Count;
            // Fewer than 8 points give an empty list, which Olustur counts as an empty section.
            if (n < 8) return noktalar;
            double[] gd = kotlar.ToArray();
            Array.Sort(gd);
            // Uses the 2nd and 98th percentiles so stray extremes do not move the centre; example:
            // with n = 100 it averages gd[2] and gd[98]. The centre lies at lateral offset 0.
            double merkezKot = (gd[(int)(n * 0.02)] + gd[Math.Min(n - 1, (int)(n * 0.98))]) / 2.0;
            var yaricaplar = new double[n];
            var acilar = new double[n];
            for (int i = 0; i < n; i++)
            {
                double dxc = mesafeler[i], dzc = kotlar[i] - merkezKot;
                yaricaplar[i] = Math.Sqrt(dxc * dxc + dzc * dzc);
                // A point on the negative-offset side at centre height gets π/2 and one on the
                // positive side 3π/2; negative results are wrapped into [0, 2π).
                double aci = Math.Atan2(-dxc, -dzc); // taban 0, tepe pi
                acilar[i] = aci < 0 ? aci + 2 * Math.PI : aci;
            }

            double[] kirpilmisYaricap = (double[])yaricaplar.Clone();
            Array.Sort(kirpilmisYaricap);
            double yariCap = kirpilmisYaricap[n / 2];
            // Example: a median radius of 5 m and aralik 0.1 give about 314 slices, roughly one
            // slice per aralik of circumference.
            int dilimSayisi = Math.Max(72, Math.Min(2880, (int)(2 * Math.PI * yariCap / aralik)));
            var sirali = new int[n]; var dilimler = new int[n];
            for (int i = 0; i < n; i++)
            {
                // The Min guards against an angle that rounds up to a full turn.
                dilimler[i] = Math.Min(dilimSayisi - 1, (int)(acilar[i] / (2 * Math.PI) * dilimSayisi));
                sirali[i] = i;
            }
            // Sorting by slice and then by radius puts each slice's points in one run ordered by
            // radius. The loop takes the middle of each run, its median radius, so the output
            // follows angle order starting from the bottom.
            Array.Sort(sirali, (a, b) =>
            {
                if (dilimler[a] != dilimler[b]) return dilimler[a].CompareTo(dilimler[b]);
                return yaricaplar[a].CompareTo(yaricaplar[b]);
            });
            int k = 0;
            while (k < n)
            {
                int bitis = k;
                while (bitis + 1 < n && dilimler[sirali[bitis + 1]] == dilimler[sirali[k]]) bitis++;
                int ortanca = sirali[(k + bitis) / 2];
                noktalar.Add(Nokta(mesafeler[ortanca], kotlar[ortanca], siniflar[ortanca]));
                k = bitis + 1;
            }
            return noktalar;
        }
    }
}
