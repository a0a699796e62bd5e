/*
 * Turns the lines and arcs of a DXF typical-section drawing into a PlatformTanimi. Katmanlar
 * groups the geometry into two-point segments per layer, and RolleriTahminEt marks each layer as
 * main, secondary or unused. EksenTahminEt then picks an axis x. Olustur reduces each used layer
 * to an upper-envelope polyline with CizgiCikar, splits it at the axis with EksendeBol and emits a
 * chain of linked section points. The geometry helpers work on plain point lists and share no
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// DXF'teki tipik kesit çizimini katmanlarına ayırır, katman rollerini ve ekseni tahmin eder
    /// ve çizgileri bir platform tanımına dönüştürür.
    /// </summary>
    public static class TipKesitDxfDonusturucu
    {
        /// <summary>Bütün çizimi, çizgilerin katmanına göre ayırır</summary>
        public static List<DxfKesitKatmani> Katmanlar(IEnumerable<CizimNesnesi> nesneler)
        {
            // Layer names are matched ignoring case, and a layer's colour comes from the first
            // object seen on it.
            var katmanlar = new Dictionary<string, DxfKesitKatmani>(StringComparer.OrdinalIgnoreCase);
            DxfKesitKatmani Katman(CizimNesnesi n)
            {
                // Objects with no layer fall into layer "0".
                string ad = n.Tabaka?.Ad ?? "0";
                if (!katmanlar.TryGetValue(ad, out var k))
                {
                    var renk = n.Tabaka?.Renk ?? System.Drawing.Color.Black;
                    // Near-white colours are replaced with black.
                    if (renk.GetBrightness() > 0.92f) renk = System.Drawing.Color.Black;
                    katmanlar[ad] = k = new DxfKesitKatmani { Ad = ad, Renk = renk };
                }
                return k;
            }

            // Only lines and arcs add segments; every other object type is skipped.
            foreach (CizimNesnesi n in nesneler)
            {
                if (n is CizgiNesnesi cz)
                {
                    Katman(n).Parcalar.Add(new[] { new PointD(cz.BaslangicX, cz.BaslangicY), new PointD(cz.BitisX, cz.BitisY) });
                    continue;
                }
                if (n is YayNesnesi y)
                {
                    // Sweep is normalised into (0, 360]: start 350 and end 20 give 30, and equal
                    // angles give a full 360-degree circle rather than nothing.
                    double sup = ((y.BitisAcisi - y.BaslangicAcisi) % 360 + 360) % 360;
                    if (sup <= 0) sup += 360;
                    // The arc is cut into chords of at most 10 degrees, with at least two: 30
                    // degrees gives 3 chords and 5 degrees gives 2.
                    int adim = Math.Max(2, (int)Math.Ceiling(sup / 10.0));
                    Func<int, PointD> Nokta = i =>
                    {
                        double a = (y.BaslangicAcisi + sup * i / adim) * Math.PI / 180.0;
                        return new PointD(y.MerkezX + y.Yaricap * Math.Cos(a), y.MerkezY + y.Yaricap * Math.Sin(a));
                    };
                    for (int i = 0; i < adim; i++)
                        Katman(n).Parcalar.Add(new[] { Nokta(i), Nokta(i + 1) });
                }
            }
            // The result is sorted by layer name, ignoring case.
            return katmanlar.Values.Where(k => k.Parcalar.Count > 0).OrderBy(k => k.Ad, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>Katmanların rollerini geometrilerine göre kabaca tahmin eder; en geniş kesit katmanı ana tanım sayılır.</summary>
        public static void RolleriTahminEt(List<DxfKesitKatmani> katmanlar)
        {
            // Every layer is reset first, so roles set by an earlier call are overwritten.
            foreach (DxfKesitKatmani k in katmanlar)
                k.Rol = KesitCizgisiMi(k) ? DxfKatmanRolu.AltTanim : DxfKatmanRolu.Kullanma;

            // The widest candidate by MaxX - MinX becomes the main definition. If no layer passed
            // KesitCizgisiMi, the widest layer overall is used, so a non-empty list always ends
            // with exactly one AnaTanim.
            var tanim = katmanlar.Where(k => k.Rol != DxfKatmanRolu.Kullanma).OrderByDescending(k => k.MaxX - k.MinX).FirstOrDefault()
                        ?? katmanlar.OrderByDescending(k => k.MaxX - k.MinX).FirstOrDefault();
            if (tanim != null) tanim.Rol = DxfKatmanRolu.AnaTanim;
        }

        /// <summary>
        /// Ortalama parça boyu çok kısa olan ya da bütün uçları tam iki parçada birleşen
        /// (kapalı şekillerden oluşan) katmanları kesit çizgisi saymaz.
        /// </summary>
        private static bool KesitCizgisiMi(DxfKesitKatmani k)
        {
            // Layers whose segments average under 0.15 drawing units in length are rejected.
            if (k.Parcalar.Average(p => Uzaklik(p[0], p[1])) < 0.15) return false;

            var derece = new Dictionary<long, int>();
            foreach (var p in k.Parcalar)
                foreach (var n in p)
                {
                    // Endpoints are rounded to thousandths and folded into one long key, so points
                    // that round alike count as the same vertex.
                    long anahtar = (long)Math.Round(n.X * 1000) * 73856093L ^ (long)Math.Round(n.Y * 1000);
                    derece.TryGetValue(anahtar, out int d);
                    derece[anahtar] = d + 1;
                }
            // Occurrences are counted per vertex: a closed rectangle has every corner exactly
            // twice and is rejected, while an open polyline has ends seen once and is kept.
            return !derece.Values.All(d => d == 2);
        }

        private static double Uzaklik(PointD a, PointD b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>
        /// Bir katmandaki parçaları her x aralığı için en üstteki parçaya indirger.
        /// Dikey parçalar hiçbir x aralığını kaplamadığından atlanır; sonuç sadeleştirilir.
        /// </summary>
        public static List<PointD> CizgiCikar(DxfKesitKatmani katman, double hassasiyet)
        {
            // Segments are turned to run left to right, and those with almost no x extent are
            // dropped because they cannot be evaluated at an x.
            var parcalar = katman.Parcalar.Select(p => p[0].X <= p[1].X ? p : new[] { p[1], p[0] })
                                          .Where(p => p[1].X - p[0].X > 1e-6).ToList();

            Func<PointD[], double, double> YAl = (p, x) => p[0].Y + (p[1].Y - p[0].Y) * (x - p[0].X) / (p[1].X - p[0].X);

            var x0 = new List<double>();
            // Breakpoints come from every endpoint, vertical segments included, sorted with values
            // closer than 0.0001 merged.
            foreach (double x in katman.Parcalar.SelectMany(p => p).Select(p => p.X).OrderBy(x => x))
                if (x0.Count == 0 || x - x0[x0.Count - 1] > 0.0001) x0.Add(x);

            var noktalar = new List<PointD>();
            Action<double, double> Ekle = (x, y) =>
            {
                // A point equal to the last one added is skipped, so adjacent intervals on the
                // same segment share their joint.
                if (noktalar.Count > 0 && Math.Abs(noktalar[noktalar.Count - 1].X - x) < 1e-6 && Math.Abs(noktalar[noktalar.Count - 1].Y - y) < 1e-6) return;
                noktalar.Add(new PointD(x, y));
            };

            // In each interval, the segment highest at its midpoint wins and contributes its y at
            // both ends. Example: (0,0)-(10,0) and (4,1)-(6,1) give breakpoints 0, 4, 6, 10 and
            // points (0,0),(4,0),(4,1),(6,1),(6,0),(10,0), so overlaps become vertical steps.
            // Intervals no segment covers add nothing.
            for (int i = 0; i + 1 < x0.Count; i++)
            {
                double a = x0[i], b = x0[i + 1];
                double orta = (a + b) / 2;

                PointD[] en = null;
                double enUst = double.MinValue;
                foreach (PointD[] p in parcalar)
                {
                    if (orta < p[0].X || orta > p[1].X) continue;
                    double y = YAl(p, orta);
                    if (y > enUst) { enUst = y; en = p; }
                }
                if (en != null) { Ekle(a, YAl(en, a)); Ekle(b, YAl(en, b)); }
            }

            return Sadelestir(noktalar, hassasiyet);
        }

        /// <summary>Ramer-Douglas-Peucker — çizgideki nokta sayısını düşürür</summary>
        public static List<PointD> Sadelestir(List<PointD> noktalar, double hassasiyet)
        {
            // With fewer than three points or a non-positive tolerance, the same list instance is
            // returned unchanged.
            if (noktalar.Count < 3 || hassasiyet <= 0) return noktalar;
            var tut = new bool[noktalar.Count];
            tut[0] = tut[noktalar.Count - 1] = true;
            // An explicit stack of index ranges replaces recursion, and both ends of every range
            // stay kept.
            var yigin = new Stack<Tuple<int, int>>();
            yigin.Push(Tuple.Create(0, noktalar.Count - 1));
            while (yigin.Count > 0)
            {
                Tuple<int, int> t = yigin.Pop();
                PointD s = noktalar[t.Item1], e = noktalar[t.Item2];
                double dx = e.X - s.X, dy = e.Y - s.Y;
                double uz = Math.Sqrt(dx * dx + dy * dy);
                double enCok = -1;
                int maxI = -1;
                for (int i = t.Item1 + 1; i < t.Item2; i++)
                {
                    // Perpendicular distance from the chord comes from the cross product; a
                    // zero-length chord uses plain distance to its start.
                    double m = uz < 1e-12 ? Uzaklik(s, noktalar[i]) : Math.Abs(dx * (s.Y - noktalar[i].Y) - dy * (s.X - noktalar[i].X)) / uz;
                    if (m > enCok) { enCok = m; maxI = i; }
                }
                // A range whose farthest point is within tolerance keeps only its ends; otherwise
                // that point is kept and both halves are processed.
                if (maxI < 0 || enCok <= hassasiyet) continue;
                tut[maxI] = true;
                yigin.Push(Tuple.Create(t.Item1, maxI));
                yigin.Push(Tuple.Create(maxI, t.Item2));
            }
            // Kept points are returned in their original order.
            return noktalar.Where((_, i) => tut[i]).ToList();
        }

        /// <summary>Çizginin verilen x'teki en üst kotu; dışarıdaysa null</summary>
        public static double? Yukseklik(List<PointD> cizgi, double x)
        {
            double? enUst = null;
            for (int i = 0; i + 1 < cizgi.Count; i++)
            {
                PointD a = cizgi[i], b = cizgi[i + 1];
                // Segments are matched in either direction with a 1e-9 margin, so an x on a shared
                // vertex takes the higher neighbour, and a vertical segment gives its higher end.
                if (x < Math.Min(a.X, b.X) - 1e-9 || x > Math.Max(a.X, b.X) + 1e-9) continue;
                double y = Math.Abs(b.X - a.X) < 1e-9 ? Math.Max(a.Y, b.Y) : a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
                enUst = enUst.HasValue ? Math.Max(enUst.Value, y) : y;
            }
            return enUst;
        }

        /// <summary>
        /// Ekseni, kesit katmanlarının en çoğunun ara noktasının düştüğü x'ten tahmin eder; eşitlikte
        /// ana tanımın ortasına en yakın olan seçilir. Böyle bir nokta yoksa ana tanımın ortası alınır.
        /// </summary>
        public static double EksenTahminEt(List<DxfKesitKatmani> katmanlar, double hassasiyet)
        {
            // Only layers not marked Kullanma count, and with none the axis falls back to 0.
            List<DxfKesitKatmani> yapi = katmanlar.Where(k => k.Rol != DxfKatmanRolu.Kullanma).ToList();
            DxfKesitKatmani tanim = yapi.FirstOrDefault(k => k.Rol == DxfKatmanRolu.AnaTanim) ?? yapi.FirstOrDefault();
            if (tanim == null) return 0.0;

            // The reference width runs from the main layer's MinX to MaxX, and its midpoint is the
            // default axis.
            double solUc = tanim.MinX, sagUc = tanim.MaxX;
            double ortaGenislik = (solUc + sagUc) / 2.0;

            // Çizgiler bir kez çıkarılır; uç noktaları aday sayılmaz.
            var cizgiler = yapi.Select(k => CizgiCikar(k, hassasiyet)).ToList();
            double bulunan = ortaGenislik;
            int enIyiSayac = 1;

            // Candidates are interior vertices of each extracted line, strictly inside the
            // reference width.
            foreach (double p in cizgiler.SelectMany(c => c.Skip(1).Take(Math.Max(0, c.Count - 2))).Select(p => p.X))
            {
                if (p <= solUc || p >= sagUc) continue;
                // A candidate's count is the number of lines, its own included, that have an
                // interior vertex within 0.005 of it.
                int sayac = cizgiler.Count(c => c.Skip(1).Take(Math.Max(0, c.Count - 2)).Any(q => Math.Abs(q.X - p) < 0.005));
                // The default starts at count 1 and a tie needs a count above 1, so a break found
                // in only one line never wins. Breaks at 12.000, 12.003 and 12.004 on three layers
                // give count 3 and move the axis there. Between equal counts, the one nearer the
                // midpoint is kept.
                if (sayac > enIyiSayac || (sayac == enIyiSayac && sayac > 1 && Math.Abs(p - ortaGenislik) < Math.Abs(bulunan - ortaGenislik)))
                { bulunan = p; enIyiSayac = sayac; }
            }
            return bulunan;
        }

        /// <summary>Çizgiyi eksende ikiye böler; iki parça da eksendeki noktadan başlar</summary>
        public static void EksendeBol(List<PointD> cizgi, double eksenX, out PointD baslangic, out List<PointD> sol, out List<PointD> sag)
        {
            // Expects a non-empty line sorted by x, as CizgiCikar produces. A line starting at or
            // right of the axis goes wholly to the right, with its first point as the split.
            if (cizgi[0].X >= eksenX)
            {
                baslangic = cizgi[0];
                sol = new List<PointD> { baslangic };
                sag = cizgi.ToList();
                return;
            }
            // A line ending at or left of the axis goes wholly to the left, reversed so it runs
            // outward from its last point.
            if (cizgi[cizgi.Count - 1].X <= eksenX)
            {
                baslangic = cizgi[cizgi.Count - 1];
                sol = cizgi.AsEnumerable().Reverse().ToList();
                sag = new List<PointD> { baslangic };
                return;
            }

            // Otherwise i stops at the first segment whose right end reaches the axis, and the
            // split y is interpolated there, or taken from b on a vertical segment. Example:
            // (0,0),(10,2) at axis 5 gives (5,1), left [(5,1),(0,0)] and right [(5,1),(10,2)].
            int i = 0;
            while (i + 1 < cizgi.Count && cizgi[i + 1].X < eksenX) i++;
            PointD a = cizgi[i], b = cizgi[i + 1];
            baslangic = Math.Abs(b.X - a.X) < 1e-9 ? b
                : new PointD(eksenX, a.Y + (b.Y - a.Y) * (eksenX - a.X) / (b.X - a.X));

            sol = new List<PointD> { baslangic };
            // Both halves start at the split point and run away from it. Points within 1e-6 of the
            // split or of the previous point are skipped, so no zero-length steps appear.
            for (int j = i; j >= 0; j--)
                if (Uzaklik(cizgi[j], baslangic) > 1e-6) sol.Add(cizgi[j]);
            sag = new List<PointD> { baslangic };
            for (int j = i + 1; j < cizgi.Count; j++)
                if (Uzaklik(cizgi[j], sag[sag.Count - 1]) > 1e-6) sag.Add(cizgi[j]);
        }

        /// <summary>
        /// Appends a point with a fresh number from YeniNo, linked to the previous point's number
        /// (empty when there is none). A part is attached only when a non-empty part code is given.
        /// </summary>
        private static KesitNoktasi NoktaEkle(PlatformTanimi p, KesitNoktasi onceki, NoktaGeometriTipi tip, string kod, string parcaKodu)
        {
            var n = new KesitNoktasi
            {
                No = p.YeniNo(), Kod = kod ?? "", OncekiNo = onceki?.No ?? "",
                Tip = tip,
                ParcaEkle = !string.IsNullOrEmpty(parcaKodu), ParcaKodu = parcaKodu ?? ""
            };
            p.Noktalar.Add(n);
            return n;
        }

        /// <summary>
        /// Emits one point per consecutive pair in order, each linked to the one before, and
        /// returns the last point, or bas when fewer than two points are given.
        /// </summary>
        private static KesitNoktasi Zincir(PlatformTanimi p, KesitNoktasi bas, List<PointD> noktalar, double dusayOlcek, string kodOnEki, string parcaKodu)
        {
            KesitNoktasi onceki = bas;
            for (int i = 0; i + 1 < noktalar.Count; i++)
            {
                double dx = Math.Round(noktalar[i + 1].X - noktalar[i].X, 3);
                // Heights are divided by the vertical exaggeration to get back to true scale.
                // Codes are the prefix plus a 1-based index, or empty without a prefix.
                double dy = (noktalar[i + 1].Y - noktalar[i].Y) / dusayOlcek;
                string kod = kodOnEki != null ? kodOnEki + (i + 1) : "";
                // Yataya yakın parçalar dx ve eğimle, dik ya da çok kısa olanlar dx ve dy ile tanımlanır.
                if (Math.Abs(dx) >= 0.001 && Math.Abs(dy) <= 0.25 * Math.Abs(dx))
                {
                    // Example: dx 3.5 and dy -0.07 stay within a quarter of dx, giving slope -2%.
                    // Because the slope divides by |dx|, a left-side step with dx -3.5 and the
                    // same dy also gives -2%.
                    onceki = NoktaEkle(p, onceki, NoktaGeometriTipi.EgimDx, kod, parcaKodu);
                    onceki.Dx = dx;
                    onceki.Egim = Math.Round(dy / Math.Abs(dx) * 100, 2);
                }
                else
                {
                    onceki = NoktaEkle(p, onceki, NoktaGeometriTipi.DxDy, kod, parcaKodu);
                    onceki.Dx = dx;
                    onceki.Dy = Math.Round(dy, 3);
                }
            }
            return onceki;
        }

        private static double SonEgim(List<PointD> noktalar, double dusayOlcek)
        {
            // Slope in percent of the last segment; fewer than two points return -2.0 and a
            // near-vertical last segment returns -100.
            if (noktalar.Count < 2) return -2.0;
            PointD a = noktalar[noktalar.Count - 2], b = noktalar[noktalar.Count - 1];
            double dx = Math.Abs(b.X - a.X);
            if (dx < 1e-6) return -100.0;
            return Math.Round((b.Y - a.Y) / dusayOlcek / dx * 100, 2);
        }

        private static double CizgiyeUzaklik(List<PointD> cizgi, PointD p)
        {
            // Smallest distance from p to any segment, projecting onto each with t clamped to
            // [0,1]; a line with under two points leaves double.MaxValue.
            double enK = double.MaxValue;
            for (int i = 0; i + 1 < cizgi.Count; i++)
            {
                PointD a = cizgi[i], b = cizgi[i + 1];
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double len2 = dx * dx + dy * dy;
                double t = len2 < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
                enK = Math.Min(enK, Uzaklik(p, new PointD(a.X + t * dx, a.Y + t * dy)));
            }
            return enK;
        }

        /// <summary>
        /// Ana tanım katmanından, eksen noktasından iki yana ilerleyen bir nokta zinciri kurar
        /// (istenirse uçlarına şev eklenir). Alt tanım katmanları eksen noktasına bağlanır; ucu
        /// ana çizgiye değmeyen alt zincirler ana çizgiye doğru eğimle uzatılır.
        /// </summary>
        public static PlatformTanimi Olustur(string ad, List<DxfKesitKatmani> katmanlar, double eksenX, double projeKotu,
                                             double hassasiyet, double dusayOlcek, bool anaUctaSev)
        {
            DxfKesitKatmani ana = katmanlar.FirstOrDefault(k => k.Rol == DxfKatmanRolu.AnaTanim);
            if (ana == null) return null;
            // A non-positive exaggeration is treated as 1, so the divisions below stay defined.
            if (dusayOlcek <= 0) dusayOlcek = 1;

            var p = new PlatformTanimi { Ad = ad, Kategori = "DXF", Aciklama = "DXF'ten yaklaşık olarak oluşturuldu." };
            List<PointD> seviye = CizgiCikar(ana, hassasiyet);
            // A main line of fewer than two points gives no platform, just like a missing main
            // layer.
            if (seviye.Count < 2) return null;
            EksendeBol(seviye, eksenX, out PointD eksN, out List<PointD> solSeviye, out List<PointD> sagSeviye);

            KesitNoktasi eks = NoktaEkle(p, null, NoktaGeometriTipi.DxDy, "EKS", null);
            // The axis point is placed relative to the axis and the project elevation. Its Dx is
            // non-zero only when the main line does not cross the axis.
            eks.Dx = Math.Round(eksN.X - eksenX, 3);
            eks.Dy = Math.Round((eksN.Y - projeKotu) / dusayOlcek, 3);

            // Eksen noktasından her iki yana ilerleyen ana zincir.
            foreach (bool sag in new[] { true, false })
            {
                // The right side is built first, then the left. Codes become RA1, RA2… and RO1,
                // RO2…, and each point carries the main layer name as part code.
                string onEk = sag ? "RA" : "RO";
                KesitNoktasi bitis = Zincir(p, eks, sag ? sagSeviye : solSeviye, dusayOlcek, onEk, ana.Ad);
                if (anaUctaSev)
                {
                    // An optional slope point goes at the chain end, with Sola marking the left
                    // side.
                    KesitNoktasi sev = NoktaEkle(p, bitis, NoktaGeometriTipi.SevUygula, onEk + "_ŞEV", "Şev");
                    sev.Sola = !sag;
                }
            }

            // Her alt tanım çizgisi eksen noktasına bağlanır; ucu ana çizgiye değmiyorsa ona uzatılır.
            foreach (DxfKesitKatmani alt in katmanlar.Where(k => k.Rol == DxfKatmanRolu.AltTanim))
            {
                List<PointD> cizgi = CizgiCikar(alt, hassasiyet);
                if (cizgi.Count < 2) continue;
                EksendeBol(cizgi, eksenX, out PointD altN, out List<PointD> solAlt, out List<PointD> sagAlt);

                // Each secondary line starts from an unnamed point, offset from the axis point by
                // the gap between the two split points.
                KesitNoktasi bas = NoktaEkle(p, eks, NoktaGeometriTipi.DxDy, "", null);
                bas.Dx = Math.Round(altN.X - eksN.X, 3);
                bas.Dy = Math.Round((altN.Y - eksN.Y) / dusayOlcek, 3);

                foreach (bool sag in new[] { true, false })
                {
                    var parca = sag ? sagAlt : solAlt;
                    KesitNoktasi son = Zincir(p, bas, parca, dusayOlcek, null, alt.Ad);
                    // A side with a single point, or whose end lies within max(0.02, twice the
                    // tolerance) of the whole main line, needs no extension; tolerance 0.05 gives
                    // a 0.1 limit.
                    if (parca.Count < 2 || CizgiyeUzaklik(seviye, parca[parca.Count - 1]) < Math.Max(0.02, hassasiyet * 2)) continue;

                    KesitNoktasi up = NoktaEkle(p, son, NoktaGeometriTipi.ParcayaUzat, "", alt.Ad);
                    // The extension keeps the last segment's slope and targets the main layer's
                    // part code.
                    up.Egim = SonEgim(parca, dusayOlcek);
                    up.Sola = !sag;
                    up.HedefParcaKodu = ana.Ad;
                    up.Alternatif = UzatmaAlternatifi.EgimleAraziye;
                }
            }
            return p;
        }
    }
}
