/*
 * Computes material-area geometry from point positions and the segments drawn between them;
 * nothing is stored between calls. Positions are matched to point numbers through a rounded
 * coordinate key, and the drawn segments are turned into paths with a start number and an end
 * number. Cokgen, EnKisaYol and AlanBul all build on those paths. Cokgen turns a numbered outline
 * into vertex positions, Alan and Icinde measure and test the result, and Alanlar totals areas by
 * name. AlanBul splits the segments at their crossings, traces the cells this forms, and keeps the
 * smallest one holding the click only if Cokgen rebuilds it with the same area.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Malzeme alanlarının nokta numaralarından çokgen, alan, en kısa yol ve tıklanan alan hesapları.
    /// </summary>
    public static class MalzemeHesap
    {
        /// <summary>
        /// Grid step for coordinate keys and the minimum per-axis length an edge must have to count
        /// in AlanBul.
        /// </summary>
        private const double Tolerans = 1e-5;

        private static string Anahtar(PointD p)
        {
            // Snaps each coordinate to a 1e-5 grid, so nearby positions share a key; for example,
            // X = 12.345672 gives 1234567.2, which rounds to 1234567.
            return Math.Round(p.X / Tolerans).ToString("R") + ";" + Math.Round(p.Y / Tolerans).ToString("R");
        }

        /// <summary>Konum anahtarından nokta numarasına eşleme (aynı konumda ilk nokta geçerlidir).</summary>
        private static Dictionary<string, string> NoktaNolari(IEnumerable<NoktaKonumu> konumlar)
        {
            Dictionary<string, string> n = new Dictionary<string, string>();
            foreach (NoktaKonumu k in konumlar)
            {
                string key = Anahtar(k.Konum);
                // Key comparison is ordinal, but only the first number seen at a position is kept.
                if (!n.ContainsKey(key)) n[key] = k.Nokta.No;
            }
            return n;
        }

        /// <summary>Çizilen parçaların uç noktalarıyla tanımlı yolları (bas → bit, ara noktalar dahil).</summary>
        private static List<ParcaYolu> ParcaYollari(List<NoktaKonumu> konumlar)
        {
            Dictionary<string, string> nolar = NoktaNolari(konumlar);
            // Returns null when no point sits at the position, so a path start may have no number.
            Func<PointD, string> No = p => { string n; return nolar.TryGetValue(Anahtar(p), out n) ? n : null; };
            List<ParcaYolu> yollar = new List<ParcaYolu>();
            foreach (NoktaKonumu k in konumlar)
            {
                if (k.ParcaVar)
                {
                    List<PointD> n = k.ParcaNoktalari();
                    // The path ends at this point's own number, and its start is whatever number
                    // lies at the first drawn point. Paths with fewer than two points are dropped.
                    if (n.Count >= 2) yollar.Add(new ParcaYolu { Noktalar = n, Bas = No(n[0]), Bit = k.Nokta.No });
                }
                // The second segment is always a straight two-point path from IkinciOnceki to this
                // point.
                if (k.IkinciParcaVar)
                    yollar.Add(new ParcaYolu { Noktalar = new List<PointD> { k.IkinciOnceki.Value, k.Konum }, Bas = No(k.IkinciOnceki.Value), Bit = k.Nokta.No });
            }
            return yollar;
        }

        /// <summary>
        /// Bir malzeme alanının köşe konumları; numara sayısı üçten azsa ya da bir numara bulunamazsa null.
        /// İki numara arasında çizilmiş bir parça varsa parçanın ara noktaları da köşe olarak eklenir.
        /// </summary>
        public static List<PointD> Cokgen(MalzemeAlani m, List<NoktaKonumu> konumlar)
        {
            List<string> nolar = m?.NoktaNolari;
            // An outline needs at least three numbers; fewer, or a null area, gives null rather
            // than an empty list.
            if (nolar == null || nolar.Count < 3) return null;
            Dictionary<string, PointD> yerler = new Dictionary<string, PointD>(StringComparer.OrdinalIgnoreCase);
            foreach (NoktaKonumu k in konumlar)
                if (!yerler.ContainsKey(k.Nokta.No)) yerler[k.Nokta.No] = k.Konum;
            if (nolar.Any(n => !yerler.ContainsKey(n))) return null;

            List<ParcaYolu> yollar = ParcaYollari(konumlar);
            List<PointD> v = new List<PointD>();
            for (int i = 0; i < nolar.Count; i++)
            {
                // The modulo closes the ring, so the last number pairs with the first.
                string a = nolar[i], b = nolar[(i + 1) % nolar.Count];
                ParcaYolu ileri = yollar.FirstOrDefault(y => Esit(y.Bas, a) && Esit(y.Bit, b));
                ParcaYolu geri = ileri == null ? yollar.FirstOrDefault(y => Esit(y.Bas, b) && Esit(y.Bit, a)) : null;
                // Each step adds a path's points except its last one, which is b and is added by
                // the next step. For example, with numbers [A,B,C] and a path A→B through P and Q,
                // the result is A,P,Q,B,C.
                if (ileri != null)
                    v.AddRange(ileri.Noktalar.Take(ileri.Noktalar.Count - 1));
                else if (geri != null)
                    v.AddRange(geri.Noktalar.Reverse<PointD>().Take(geri.Noktalar.Count - 1));
                else
                    v.Add(yerler[a]);
            }
            return v;
        }

        private static bool Esit(string a, string b)
        {
            // Null never matches, so paths whose start number was not resolved are never used as
            // outline edges.
            return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Köşe konumlarından çokgen alanı (mutlak, shoelace).</summary>
        public static double Alan(List<PointD> c)
        {
            // Shoelace sum over the closed ring. For the square (0,0),(2,0),(2,2),(0,2), the terms
            // are 0, 4, 4 and 0, giving 8/2 = 4.
            if (c == null || c.Count < 3) return 0;
            double t = 0;
            for (int i = 0; i < c.Count; i++)
            {
                int j = (i + 1) % c.Count;
                t += c[i].X * c[j].Y - c[j].X * c[i].Y;
            }
            return Math.Abs(t) / 2;
        }

        /// <summary>
        /// Bir noktanın çokgen içinde olup olmadığı (ışın atma).
        /// </summary>
        public static bool Icinde(List<PointD> c, PointD p)
        {
            bool icinde = false;
            // Even-odd rule: each edge that straddles the horizontal line through p, with its
            // crossing to the right of p, flips the result. The Y test guarantees the two Y values
            // differ, so the division is never by zero.
            for (int i = 0, j = c.Count - 1; i < c.Count; j = i++)
                if (c[i].Y > p.Y != c[j].Y > p.Y
                    && p.X < (c[j].X - c[i].X) * (p.Y - c[i].Y) / (c[j].Y - c[i].Y) + c[i].X)
                    icinde = !icinde;
            return icinde;
        }

        /// <summary>
        /// Malzeme alanlarının adlarına göre toplam alan; aynı ada ait tüm tanımlar birleştirilir.
        /// Geçersiz alanlar sıfır sayılır.
        /// </summary>
        public static Dictionary<string, double> Alanlar(PlatformTanimi platform, List<NoktaKonumu> konumlar)
        {
            Dictionary<string, double> t = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            if (platform?.Malzemeler == null) return t;
            foreach (MalzemeAlani m in platform.Malzemeler)
            {
                // Unnamed areas are skipped, and names are trimmed and compared without case, so
                // "Kum " and "kum" add up together.
                if (string.IsNullOrWhiteSpace(m.Ad)) continue;
                // An invalid outline still creates its name's entry, with 0 added.
                double a = Alan(Cokgen(m, konumlar));
                t.TryGetValue(m.Ad.Trim(), out double onceki);
                t[m.Ad.Trim()] = onceki + a;
            }
            return t;
        }

        private sealed class ParcaYolu
        {
            public List<PointD> Noktalar;
            public string Bas, Bit;
        }

        /// <summary>
        /// Çizilmiş parçalarla kurulan çizgede iki nokta arasındaki en kısa yolun numaraları
        /// (Dijkstra, parça uzunluklarıyla). Yol yoksa yalnız iki uç döndürülür.
        /// </summary>
        public static List<string> EnKisaYol(List<NoktaKonumu> konumlar, string bas, string bit)
        {
            // Undirected graph: each usable path is added in both directions, with its full
            // polyline length as the weight.
            Dictionary<string, List<KeyValuePair<string, double>>> ag = new Dictionary<string, List<KeyValuePair<string, double>>>(StringComparer.OrdinalIgnoreCase);
            foreach (ParcaYolu y in ParcaYollari(konumlar))
            {
                // Paths with an unnumbered end, and loops back to the same number, cannot be
                // edges.
                if (y.Bas == null || y.Bit == null || Esit(y.Bas, y.Bit)) continue;
                double toplam = 0;
                for (int i = 1; i < y.Noktalar.Count; i++)
                    toplam += Math.Sqrt(Math.Pow(y.Noktalar[i].X - y.Noktalar[i - 1].X, 2) + Math.Pow(y.Noktalar[i].Y - y.Noktalar[i - 1].Y, 2));
                foreach (var ciftler in new[] { new[] { y.Bas, y.Bit }, new[] { y.Bit, y.Bas } })
                {
                    string a = ciftler[0], c = ciftler[1];
                    if (!ag.TryGetValue(a, out List<KeyValuePair<string, double>> liste)) ag[a] = liste = new List<KeyValuePair<string, double>>();
                    liste.Add(new KeyValuePair<string, double>(c, toplam));
                }
            }

            Dictionary<string, double> mesafe = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase) { [bas] = 0 };
            Dictionary<string, string> onceki = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> acik = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { bas };
            HashSet<string> kapali = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Each round picks the open node with the smallest known distance by a linear sort,
            // and stops as soon as the target is picked.
            while (acik.Count > 0)
            {
                string u = acik.OrderBy(n => mesafe[n]).First();
                acik.Remove(u);
                if (Esit(u, bit)) break;
                kapali.Add(u);
                if (ag.TryGetValue(u, out List<KeyValuePair<string, double>> komsular))
                    foreach (KeyValuePair<string, double> c in komsular)
                    {
                        if (kapali.Contains(c.Key)) continue;
                        double yeni = mesafe[u] + c.Value;
                        // If the known distance is already no larger, the edge is ignored; this
                        // also absorbs duplicate paths between the same two numbers.
                        if (mesafe.TryGetValue(c.Key, out double eski) && eski <= yeni) continue;
                        mesafe[c.Key] = yeni;
                        onceki[c.Key] = u;
                        acik.Add(c.Key);
                    }
            }
            // When the target is unreachable, or equals the start, the result is just the two
            // ends.
            if (!onceki.ContainsKey(bit)) return new List<string> { bas, bit };
            List<string> yol = new List<string> { bit };
            // Follows predecessors back from the target; the start never gets a predecessor, so
            // the walk ends there.
            for (string n = bit; onceki.TryGetValue(n, out string ant); n = ant) yol.Add(ant);
            yol.Reverse();
            return yol;
        }

        /// <summary>
        /// Bir tık konumunun bulunduğu alanı tespit eder: çizilmiş parçalar kesişim noktalarında bölünür,
        /// oluşan hücrelerden tıklanan noktayı kapsayan en küçük alanlı olan seçilir ve köşelerindeki
        /// nokta numaraları döndürülür; numaralarla kurulan çokgen hücreyle örtüşmezse null döner.
        /// </summary>
        public static List<string> AlanBul(List<NoktaKonumu> konumlar, PointD tik)
        {
            List<PointD[]> kenarlar = new List<PointD[]>();
            foreach (ParcaYolu py in ParcaYollari(konumlar))
            {
                for (int i = 1; i < py.Noktalar.Count; i++)
                {
                    PointD a = py.Noktalar[i - 1], b = py.Noktalar[i];
                    // Edges shorter than Tolerans on both axes are dropped, which keeps len2 above
                    // zero below.
                    if (Math.Abs(a.X - b.X) > Tolerans || Math.Abs(a.Y - b.Y) > Tolerans)
                        kenarlar.Add(new[] { a, b });
                }
            }
            // Fewer than three edges cannot enclose a cell.
            if (kenarlar.Count < 3) return null;

            // Kenarları tüm kesişim noktalarında böl.
            List<PointD[]> parcalar = new List<PointD[]>();
            for (int i = 0; i < kenarlar.Count; i++)
            {
                PointD a = kenarlar[i][0], b = kenarlar[i][1];
                double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
                List<double> ts = new List<double> { 0, 1 };
                for (int j = 0; j < kenarlar.Count; j++)
                {
                    if (i == j) continue;
                    PointD c = kenarlar[j][0], d = kenarlar[j][1];
                    // Diğer kenarın bu kenar üzerine düşen uçları.
                    foreach (PointD p in new[] { c, d })
                    {
                        // t is where endpoint p projects onto this edge. Points near the edge's
                        // own ends are ignored, and the point must lie within 1e-4 of the edge for
                        // a split to be added.
                        double t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2;
                        if (t <= 1e-9 || t >= 1 - 1e-9) continue;
                        double px = a.X + t * dx - p.X, py2 = a.Y + t * dy - p.Y;
                        if (px * px + py2 * py2 < 1e-4 * 1e-4) ts.Add(t);
                    }
                    // Gerçek kesişimler (T/X).
                    double ccx = d.X - c.X, ccy = d.Y - c.Y;
                    // The cross product of the directions is zero for parallel edges; collinear
                    // overlaps are covered only by the endpoint test above.
                    double den = dx * ccy - dy * ccx;
                    if (Math.Abs(den) < 1e-12) continue;
                    double t2 = ((c.X - a.X) * ccy - (c.Y - a.Y) * ccx) / den;
                    double u = ((c.X - a.X) * dy - (c.Y - a.Y) * dx) / den;
                    // t2 must be strictly inside this edge, while u may touch the other edge's
                    // ends, so T-junctions split this edge.
                    if (t2 > 1e-9 && t2 < 1 - 1e-9 && u >= -1e-9 && u <= 1 + 1e-9) ts.Add(t2);
                }
                ts.Sort();
                for (int k = 1; k < ts.Count; k++)
                {
                    // Near-equal parameters would produce zero-length pieces.
                    if (ts[k] - ts[k - 1] < 1e-9) continue;
                    parcalar.Add(new[] { new PointD(a.X + dx * ts[k - 1], a.Y + dy * ts[k - 1]), new PointD(a.X + dx * ts[k], a.Y + dy * ts[k]) });
                }
            }

            // Düğümler.
            Dictionary<string, int> dugumler = new Dictionary<string, int>();
            List<PointD> yerler = new List<PointD>();
            // Gives each distinct rounded position a sequential node index, so piece ends that
            // meet share a node.
            int DugumNo(PointD p)
            {
                string key = Anahtar(p);
                if (dugumler.TryGetValue(key, out int id)) return id;
                dugumler[key] = yerler.Count;
                yerler.Add(p);
                return yerler.Count - 1;
            }
            List<HashSet<int>> komsu = new List<HashSet<int>>();
            foreach (PointD[] pr in parcalar)
            {
                int a = DugumNo(pr[0]), b = DugumNo(pr[1]);
                while (komsu.Count < yerler.Count) komsu.Add(new HashSet<int>());
                if (a != b) { komsu[a].Add(b); komsu[b].Add(a); }
            }
            // Komşuları açıya göre sırala: her yarım kenardan izlenerek tüm yüzeyler bulunur.
            List<List<int>> sirali = komsu.Select((s, i) => s.OrderBy(j => Math.Atan2(yerler[j].Y - yerler[i].Y, yerler[j].X - yerler[i].X)).ToList()).ToList();
            HashSet<long> ziyaret = new HashSet<long>();
            List<int> enIyi = null;
            double alanEnIyi = double.MaxValue;
            for (int dugum = 0; dugum < sirali.Count; dugum++)
                foreach (int komu in sirali[dugum])
                {
                    // A half-edge is packed as a 64-bit key with the from-node in the high bits,
                    // so each directed edge is traced only once.
                    if (ziyaret.Contains(((long)dugum << 32) | (uint)komu)) continue;
                    List<int> yol = new List<int>();
                    int a = dugum, b = komu;
                    // The step limit stops a walk that never returns to its starting half-edge.
                    for (int sinir = 0; sinir < parcalar.Count * 2 + 4; sinir++)
                    {
                        ziyaret.Add(((long)a << 32) | (uint)b);
                        yol.Add(a);
                        List<int> lst = sirali[b];
                        // From b, the walk takes the neighbour just before a in angular order. a
                        // is always in b's list because adjacency is symmetric; at a dead end, the
                        // walk turns back.
                        int sonraki = lst[(lst.IndexOf(a) - 1 + lst.Count) % lst.Count];
                        a = b; b = sonraki;
                        if (a == dugum && b == komu) break;
                    }
                    List<PointD> poligon = yol.Select(i => yerler[i]).ToList();
                    double alan = 0;
                    for (int i = 0; i < poligon.Count; i++)
                    {
                        int j = (i + 1) % poligon.Count;
                        alan += poligon[i].X * poligon[j].Y - poligon[j].X * poligon[i].Y;
                    }
                    // alan is twice the signed area. Cells with non-positive area, or ones not
                    // smaller than the best so far, are skipped.
                    if (alan <= 1e-9 || alan / 2 >= alanEnIyi) continue; // dış yüzey (saat yönü) veya daha büyük
                    if (Icinde(poligon, tik)) { enIyi = yol; alanEnIyi = alan / 2; }
                }
            if (enIyi == null) return null;

            Dictionary<string, string> konumlarla = NoktaNolari(konumlar);
            // Hücre köşelerinden nokta numaraları toplanır; parçaların ara noktaları atlanır,
            // numarasız başka bir köşe varsa örtüşme toleransı genişletilir.
            HashSet<string> parcaAnahtarlari = new HashSet<string>(
                ParcaYollari(konumlar).SelectMany(y => y.Noktalar.Skip(1).Take(Math.Max(0, y.Noktalar.Count - 2))).Select(Anahtar));
            List<string> alanNolari = new List<string>();
            bool serbestKose = false;
            foreach (int dugum in enIyi)
            {
                string key = Anahtar(yerler[dugum]);
                if (konumlarla.TryGetValue(key, out string no))
                {
                    // Consecutive vertices carrying the same number collapse into one entry.
                    if (alanNolari.Count == 0 || !Esit(alanNolari[alanNolari.Count - 1], no)) alanNolari.Add(no);
                }
                else if (!parcaAnahtarlari.Contains(key)) serbestKose = true;
            }
            // Drops a closing repeat of the first number.
            if (alanNolari.Count > 1 && Esit(alanNolari[0], alanNolari[alanNolari.Count - 1])) alanNolari.RemoveAt(alanNolari.Count - 1);
            if (alanNolari.Count < 3) return null;
            // Numaralarla kurulan çokgen hücreyle örtüşmüyor ya da tık noktasını kapsamıyorsa alan reddedilir.
            List<PointD> konturTest = Cokgen(new MalzemeAlani { NoktaNolari = alanNolari }, konumlar);
            // The allowed area mismatch is 2% of the cell, or 5% when an unnumbered crossing
            // vertex is present, and never below 1e-4; a cell of area 50 allows 1 or 2.5.
            double konturKacakEsigi = Math.Max(1e-4, alanEnIyi * (serbestKose ? 0.05 : 0.02));
            // Cokgen reinserts the intermediate points of drawn paths, so a cell bounded by drawn
            // paths rebuilds with nearly the same area.
            if (konturTest == null || Math.Abs(Alan(konturTest) - alanEnIyi) > konturKacakEsigi
                || !Icinde(konturTest, tik)) return null;
            return alanNolari;
        }
    }
}
