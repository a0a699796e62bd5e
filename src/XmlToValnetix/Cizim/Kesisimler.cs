/*
 * Finds where drawing entities intersect and uses those points to trim a target entity at a
 * clicked location. Kirp gathers cutters through Kesiciler, which breaks polylines, splines and
 * blocks into primitive pieces with GeometriIslemleri.Patlat and drops pieces whose boxes miss the
 * target. It then calls the routine for the target's type. Each routine gets the crossing points
 * from Temel and converts them to a position on the target: a line fraction, an arc angle offset,
 * a circle angle or a polyline path length. It then brackets the clicked position between the
 * nearest cuts and rebuilds the remainder as new entities. Intersections are computed in the XY
 * plane only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Çizim nesneleri arasındaki kesişim noktaları ve KIRP komutunun hesabı.
    /// </summary>
    public static class Kesisimler
    {
        /// <summary>
        /// Composite entities are exploded with GeometriIslemleri.Patlat and the call recurses on
        /// each piece, so only pairs of primitives reach Temel. The first argument is split before
        /// the second, and the point lists of all pieces are concatenated without removing
        /// duplicates.
        /// </summary>
        public static List<PointD> Bul(CizimNesnesi a, CizimNesnesi b)
        {
            if (a is CokluDogruNesnesi || a is SplineNesnesi || a is BlokNesnesi)
                return GeometriIslemleri.Patlat(a, false).SelectMany(p => Bul(p, b)).ToList();
            if (b is CokluDogruNesnesi || b is SplineNesnesi || b is BlokNesnesi)
                return GeometriIslemleri.Patlat(b, false).SelectMany(p => Bul(a, p)).ToList();
            return Temel(a, b);
        }

        /// <summary>
        /// Dispatches on the runtime types of both arguments and swaps them where needed, so each
        /// primitive routine receives its types in a fixed order. Any pair not listed, including
        /// anything that is not a line, arc or circle, yields an empty list rather than an error.
        /// </summary>
        private static List<PointD> Temel(CizimNesnesi a, CizimNesnesi b)
        {
            if (a is CizgiNesnesi c1 && b is CizgiNesnesi c2) return DogruDogru(c1, c2);
            if (a is CizgiNesnesi c && b is YayNesnesi y) return DogruYay(c, y);
            if (a is YayNesnesi y2 && b is CizgiNesnesi c2b) return DogruYay(c2b, y2);
            if (a is YayNesnesi ya && b is YayNesnesi yb) return YayYay(ya, yb);
            if (a is CizgiNesnesi c3 && b is DaireNesnesi d1) return DogruDaire(c3, d1);
            if (a is DaireNesnesi d2 && b is CizgiNesnesi c3b) return DogruDaire(c3b, d2);
            if (a is DaireNesnesi da && b is DaireNesnesi db) return DaireDaire(da, db);
            if (a is DaireNesnesi d && b is YayNesnesi y3) return DaireYay(d, y3);
            if (a is YayNesnesi y4 && b is DaireNesnesi d3) return DaireYay(d3, y4);
            return new List<PointD>();
        }

        // ---------- KIRP ----------

        /// <param name="hedef">Düzenlenecek nesne (çizgi, yay, daire veya çok-çizgi).</param>
        /// <returns>null: kesen bulunamadığı için değiştirilmedi; aksi halde hedeften kalan parçalar.</returns>
        public static List<CizimNesnesi> Kirp(CizimNesnesi hedef, double tiklamaX, double tiklamaY,
            IEnumerable<CizimNesnesi> tumNesneler)
        {
            // Cutters are gathered once before dispatch and passed to whichever trim routine
            // matches. Each of those routines returns null when the cutters give no usable cut.
            var kesiciler = Kesiciler(hedef, tumNesneler);
            switch (hedef)
            {
                case CokluDogruNesnesi cd:
                    return KirpCokluDogru(cd, tiklamaX, tiklamaY, kesiciler);
                case CizgiNesnesi cz:
                    return KirpCizgi(cz, tiklamaX, tiklamaY, kesiciler);
                case YayNesnesi yay:
                    return KirpYay(yay, tiklamaX, tiklamaY, kesiciler);
                case DaireNesnesi dh:
                    return KirpDaire(dh, tiklamaX, tiklamaY, kesiciler);
            }
            // Targets of any other type are not trimmed.
            return null;
        }

        /// <summary>
        /// Axis-aligned bounding box with X0/Y0 as minima and X1/Y1 as maxima, used only as a cheap
        /// pre-test before exact intersection.
        /// </summary>
        private struct Kutu
        {
            public double X0, Y0, X1, Y1;
            /// <summary>
            /// Overlap test on both axes with each box grown by pay. For example, X ranges [0,1]
            /// and [1.0000005,2] overlap with pay 1e-6 but not with pay 0, so entities that just
            /// touch are not lost to rounding.
            /// </summary>
            public bool Kesisir(Kutu b, double pay) =>
                X0 - pay <= b.X1 && b.X0 - pay <= X1 && Y0 - pay <= b.Y1 && b.Y0 - pay <= Y1;
        }

        /// <summary>
        /// Arcs get the box of their full circle, which can be larger than the arc but never
        /// smaller. Types other than line, arc and circle return null, and such entities are
        /// dropped wherever a box is required.
        /// </summary>
        private static Kutu? KutuAl(CizimNesnesi n)
        {
            switch (n)
            {
                case CizgiNesnesi c:
                    return new Kutu
                    {
                        X0 = Math.Min(c.BaslangicX, c.BitisX), X1 = Math.Max(c.BaslangicX, c.BitisX),
                        Y0 = Math.Min(c.BaslangicY, c.BitisY), Y1 = Math.Max(c.BaslangicY, c.BitisY)
                    };
                case YayNesnesi y:
                    return new Kutu
                    {
                        X0 = y.MerkezX - y.Yaricap, X1 = y.MerkezX + y.Yaricap,
                        Y0 = y.MerkezY - y.Yaricap, Y1 = y.MerkezY + y.Yaricap
                    };
                case DaireNesnesi d:
                    return new Kutu
                    {
                        X0 = d.MerkezX - d.Yaricap, X1 = d.MerkezX + d.Yaricap,
                        Y0 = d.MerkezY - d.Yaricap, Y1 = d.MerkezY + d.Yaricap
                    };
                default: return null;
            }
        }

        /// <summary>
        /// Holds one primitive cutter together with its box, so the polyline trim can repeat the
        /// box test per segment without recomputing it.
        /// </summary>
        private class Kesici
        {
            public CizimNesnesi Parca;
            public Kutu Kutu;
        }

        /// <summary>Hedefe kesebilecek nesnelerin düz (çok-çizgi/eğri patlatılmış) listesi + kutu filtresi.</summary>
        private static List<Kesici> Kesiciler(CizimNesnesi hedef, IEnumerable<CizimNesnesi> tumNesneler)
        {
            // A polyline target contributes one box per exploded piece, and their union becomes
            // the target box; other targets use their own box.
            var parcalar = hedef is CokluDogruNesnesi
                ? GeometriIslemleri.Patlat(hedef, false)
                : new List<CizimNesnesi> { hedef };
            var kutular = parcalar.Select(KutuAl).Where(k => k.HasValue).Select(k => k.Value).ToList();
            // With no boxable piece there is nothing to test against, so no cutters are returned
            // and the trim routines will return null.
            if (kutular.Count == 0) return new List<Kesisimler.Kesici>();
            var hedefKutusu = new Kutu
            {
                X0 = kutular.Min(k => k.X0), Y0 = kutular.Min(k => k.Y0),
                X1 = kutular.Max(k => k.X1), Y1 = kutular.Max(k => k.Y1)
            };
            // The tolerance scales with the target's larger extent but never falls below 1e-6; for
            // example, a target 500 units wide gives pay = 5e-4.
            double pay = 1e-6 * Math.Max(1, Math.Max(hedefKutusu.X1 - hedefKutusu.X0, hedefKutusu.Y1 - hedefKutusu.Y0));

            var sonuc = new List<Kesisimler.Kesici>();
            void Ekle(CizimNesnesi parca)
            {
                var kutu = KutuAl(parca);
                if (kutu.HasValue && kutu.Value.Kesisir(hedefKutusu, pay))
                    sonuc.Add(new Kesisimler.Kesici { Parca = parca, Kutu = kutu.Value });
            }

            foreach (var n in tumNesneler)
            {
                // Compared by reference so the target never cuts itself; a separate entity with
                // identical geometry is still used.
                if (ReferenceEquals(n, hedef)) continue;
                // Yalnız düz kenarlı çok-çizgilerde köşelerin kutusuyla ön eleme yapılır.
                if (n is CokluDogruNesnesi cdn)
                {
                    if (cdn.Koseler.Count == 0) continue;
                    // Vertices bound the outline only when every bulge is zero, since an arc
                    // segment can bow outside its endpoints.
                    if (cdn.Koseler.All(k => Math.Abs(k.Bulge) < 1e-12))
                    {
                        var kk = new Kutu
                        {
                            X0 = cdn.Koseler.Min(k => k.X), X1 = cdn.Koseler.Max(k => k.X),
                            Y0 = cdn.Koseler.Min(k => k.Y), Y1 = cdn.Koseler.Max(k => k.Y)
                        };
                        if (!kk.Kesisir(hedefKutusu, pay)) continue;
                    }
                }
                // Composites are exploded up to two levels. A piece that is still composite after
                // the second explosion reaches Ekle, where KutuAl returns null and the piece is
                // discarded.
                if (n is CokluDogruNesnesi || n is SplineNesnesi || n is BlokNesnesi)
                {
                    foreach (var p in GeometriIslemleri.Patlat(n, false))
                    {
                        if (p is CokluDogruNesnesi || p is SplineNesnesi || p is BlokNesnesi)
                        {
                            foreach (var py in GeometriIslemleri.Patlat(p, false)) Ekle(py);
                        }
                        else Ekle(p);
                    }
                }
                else Ekle(n);
            }
            return sonuc;
        }

        /// <summary>Çizgiden tıklanan noktayı çevreleyen iki kesim arasındaki parçayı çıkarır; kalan parçaları verir.</summary>
        private static List<CizimNesnesi> KirpCizgi(CizgiNesnesi hedef, double tx, double ty,
            List<Kesici> kesiciler)
        {
            // The line is treated as P(s) = start + s·(end − start), so s = 0 at the start and s =
            // 1 at the end.
            double x0 = hedef.BaslangicX, y0 = hedef.BaslangicY;
            double dx = hedef.BitisX - x0, dy = hedef.BitisY - y0;
            double bk = dx * dx + dy * dy;
            // A zero-length line has no direction to project onto and is left unchanged.
            if (bk < 1e-12) return null;

            var sListesi = new List<double>();
            foreach (var k in kesiciler)
                foreach (var p in Temel(hedef, k.Parca))
                {
                    // Projects each intersection point onto the line to get its fraction s.
                    // Positions at or next to either end are excluded, so a cutter that only
                    // touches an end does not count as a cut.
                    double s = ((p.X - x0) * dx + (p.Y - y0) * dy) / bk;
                    if (s > 1e-9 && s < 0.999999999) sListesi.Add(s);
                }
            if (sListesi.Count == 0) return null;

            // The click is projected and clamped to [0,1]; alt becomes the largest cut at or
            // before it and ust the smallest cut at or after it, defaulting to the line ends.
            // Example: for line (0,0)-(10,0) with cuts at x=3 and x=7, a click at x=5 gives alt
            // 0.3 and ust 0.7 and keeps (0,0)-(3,0) and (7,0)-(10,0). A click at x=1 gives alt 0,
            // so only (3,0)-(10,0) remains.
            double ts = Math.Max(0, Math.Min(1, ((tx - x0) * dx + (ty - y0) * dy) / bk));
            double alt = 0, ust = 1;
            foreach (double s in sListesi)
            {
                if (s <= ts && s > alt) alt = s;
                if (s >= ts && s < ust) ust = s;
            }

            // Z is interpolated with the same fraction, since intersections are found only in XY.
            double z0 = hedef.BaslangicZ, dz = hedef.BitisZ - z0;
            var sonuc = new List<CizimNesnesi>();
            if (alt > 1e-9)
                sonuc.Add(new CizgiNesnesi
                {
                    BaslangicX = x0, BaslangicY = y0, BaslangicZ = z0,
                    BitisX = x0 + alt * dx, BitisY = y0 + alt * dy, BitisZ = z0 + alt * dz
                });
            if (ust < 0.999999999)
                sonuc.Add(new CizgiNesnesi
                {
                    BaslangicX = x0 + ust * dx, BaslangicY = y0 + ust * dy, BaslangicZ = z0 + ust * dz,
                    BitisX = hedef.BitisX, BitisY = hedef.BitisY, BitisZ = hedef.BitisZ
                });
            return sonuc;
        }

        /// <summary>
        /// Returns how far, in degrees counterclockwise, the point lies past the arc's start angle,
        /// in [0,360); the arc's angles are taken as degrees.
        /// </summary>
        private static double AciParametresi(YayNesnesi y, double x, double yy)
        {
            double acik = Math.Atan2(yy - y.MerkezY, x - y.MerkezX) * 180.0 / Math.PI;
            return NormalizeAci(NormalizeAci(acik) - y.BaslangicAcisi);
        }

        private static double NormalizeAci(double aciDerece)
        {
            // C# % keeps the sign of the dividend, so −30 % 360 is −30 and must be shifted to 330.
            double a = aciDerece % 360.0;
            if (a < 0) a += 360.0;
            return a;
        }

        private static double NormalizeSupurme(double s)
        {
            double t = NormalizeAci(s);
            // Maps a sweep to (0,360] so a zero difference means a full turn. For example, start
            // 350 and end 10 give 20, while equal start and end give 360.
            return t <= 0 ? t + 360 : t;
        }

        /// <summary>Yaydan tıklanan noktayı çevreleyen iki kesim arasındaki parçayı çıkarır; kalan yayları verir.</summary>
        private static List<CizimNesnesi> KirpYay(YayNesnesi hedef, double tx, double ty,
            List<Kesici> kesiciler)
        {
            // b is the arc's counterclockwise span; cuts must lie strictly inside it with a 1e-7
            // degree margin.
            double b = NormalizeSupurme(hedef.BitisAcisi - hedef.BaslangicAcisi);
            var sListesi = new List<double>();
            foreach (var k in kesiciler)
                foreach (var p in Temel(hedef, k.Parca))
                {
                    double acik = AciParametresi(hedef, p.X, p.Y);
                    if (acik > 1e-7 && acik < b - 1e-7) sListesi.Add(acik);
                }
            if (sListesi.Count == 0) return null;

            double tAci = AciParametresi(hedef, tx, ty);
            // A click in the gap outside the arc snaps to the nearer arc end. With b = 90, a click
            // at 100 gives 100 − 90 = 10 < 260, so ts = 90 and the last portion up to the arc end
            // is removed. A click at 350 gives 260, which is not below 10, so ts = 0.
            double ts = tAci <= b ? tAci : (tAci - b < 360.0 - tAci ? b : 0);
            double alt = 0, ust = b;
            foreach (double s in sListesi)
            {
                if (s <= ts && s > alt) alt = s;
                if (s >= ts && s < ust) ust = s;
            }

            var sonuc = new List<CizimNesnesi>();
            // New arcs are built as the start angle plus offsets without renormalizing, so an end
            // angle such as 300 + 80 = 380 can exceed 360.
            if (alt > 1e-7)
                sonuc.Add(new YayNesnesi
                {
                    MerkezX = hedef.MerkezX, MerkezY = hedef.MerkezY, MerkezZ = hedef.MerkezZ,
                    Yaricap = hedef.Yaricap, BaslangicAcisi = hedef.BaslangicAcisi,
                    BitisAcisi = hedef.BaslangicAcisi + alt
                });
            if (ust < b - 1e-7)
                sonuc.Add(new YayNesnesi
                {
                    MerkezX = hedef.MerkezX, MerkezY = hedef.MerkezY, MerkezZ = hedef.MerkezZ,
                    Yaricap = hedef.Yaricap, BaslangicAcisi = hedef.BaslangicAcisi + ust,
                    BitisAcisi = hedef.BitisAcisi
                });
            return sonuc;
        }

        /// <summary>Daireyi kesim açılarında yaylara böler; tıklanan noktanın düştüğü yay atılır, kalanlar verilir.</summary>
        private static List<CizimNesnesi> KirpDaire(DaireNesnesi hedef, double tx, double ty,
            List<Kesici> kesiciler)
        {
            // Absolute angle of a point about the circle centre in [0,360), unlike AciParametresi,
            // which is relative to an arc start.
            double AciHesapla(double x, double y) =>
                NormalizeAci(Math.Atan2(y - hedef.MerkezY, x - hedef.MerkezX) * 180.0 / Math.PI);

            var sAcisi = new List<double>();
            foreach (var k in kesiciler)
                foreach (var p in Temel(hedef, k.Parca))
                {
                    double acik = AciHesapla(p.X, p.Y);
                    // Near-equal angles, including ones on either side of 0/360, are kept once; a
                    // tangent point or a point found by two cutters would otherwise yield a span
                    // of zero length.
                    if (!sAcisi.Exists(mevcut => AcisalFarkKucukMu(mevcut, acik))) sAcisi.Add(acik);
                }
            // One cut cannot split a closed circle into separate pieces, so at least two distinct
            // angles are required.
            if (sAcisi.Count < 2) return null;

            sAcisi.Sort();
            double hedefAci = AciHesapla(tx, ty);
            int n = sAcisi.Count;
            int atla = 0;
            // Finds the span from sAcisi[i] to the next angle (wrapping to the first) that
            // contains the click; atla stays 0 only if no span matches. Example: with cuts 0, 90
            // and 180 and a click at 135, span 0→90 fails (135 > 90) and span 90→180 holds (45 ≤
            // 90). So atla = 1, and the arcs 0→90 and 180→0 remain.
            for (int i = 0; i < n; i++)
            {
                double a = sAcisi[i], s = NormalizeSupurme(sAcisi[(i + 1) % n] - a);
                if (NormalizeAci(hedefAci - a) <= s + 1e-6)
                {
                    atla = i;
                    break;
                }
            }

            var sonuc = new List<CizimNesnesi>();
            // Every span except the skipped one becomes an arc from one cut angle to the next. The
            // last span's end angle may be smaller than its start, which the normalized sweep
            // reads as wrapping through 0.
            for (int i = 0; i < n; i++)
            {
                if (i == atla) continue;
                double as0 = sAcisi[i];
                double as1 = sAcisi[(i + 1) % n];
                sonuc.Add(new YayNesnesi
                {
                    MerkezX = hedef.MerkezX, MerkezY = hedef.MerkezY, MerkezZ = hedef.MerkezZ,
                    Yaricap = hedef.Yaricap, BaslangicAcisi = as0, BitisAcisi = as1
                });
            }
            return sonuc;
        }

        /// <summary>
        /// True when the two angles are within 1e-6 degrees on the circle, for example 359.9999995
        /// and 0.
        /// </summary>
        private static bool AcisalFarkKucukMu(double aci1, double aci2)
        {
            double f = NormalizeAci(aci1 - aci2);
            return f < 1e-6 || f > 360 - 1e-6;
        }

        /// <summary>
        /// One non-degenerate polyline segment. A and B are its end vertices, Bas is the path
        /// length from the polyline start to A, and Boy is the segment length, so Bas + t·Boy
        /// converts a segment parameter t to a path position. For arc segments, Mx, My and R give
        /// the circle, and BasAci and Supurme give the start angle and signed sweep in radians.
        /// Nesne is the equivalent line or arc used for intersection, and Kutu is its box.
        /// </summary>
        private class CdParca
        {
            public CokluDogruKosesi A, B;
            public bool Yay;
            public double Mx, My, R, BasAci, Supurme; // yay parçası
            public double Boy, Bas;
            public CizimNesnesi Nesne;
            public Kutu Kutu;

            /// <summary>
            /// t runs from 0 at A to 1 at B. For arcs the angle moves linearly with t, and Z is
            /// always interpolated linearly between A.Z and B.Z.
            /// </summary>
            public void Nokta(double t, out double x, out double y, out double z)
            {
                if (Yay)
                {
                    double th = BasAci + Supurme * t;
                    x = Mx + R * Math.Cos(th);
                    y = My + R * Math.Sin(th);
                }
                else { x = A.X + (B.X - A.X) * t; y = A.Y + (B.Y - A.Y) * t; }
                z = A.Z + (B.Z - A.Z) * t;
            }

            /// <summary>(x, y) noktasını parçaya izdüşür; parametreyi (0..1) ve uzaklık^2'yi verir.</summary>
            public double Izdusum(double x, double y, out double uzaklikKare)
            {
                double t;
                if (Yay)
                {
                    // The angle is measured from the start in the sweep's direction and reduced to
                    // [0, 2π), so t = angle / |sweep| lies in [0,1] for points within the arc.
                    double açı = Math.Atan2(y - My, x - Mx) - BasAci;
                    double pozitif = Supurme >= 0 ? açı : -açı;
                    pozitif %= 2.0 * Math.PI;
                    if (pozitif < 0) pozitif += 2.0 * Math.PI;
                    t = pozitif / Math.Abs(Supurme);
                    if (t > 1) // yayın dışında: en yakın uç seçilir
                    {
                        Nokta(0, out double x0, out double y0, out _);
                        Nokta(1, out double x1, out double y1, out _);
                        t = (x - x0) * (x - x0) + (y - y0) * (y - y0) <= (x - x1) * (x - x1) + (y - y1) * (y - y1) ? 0 : 1;
                    }
                }
                else
                {
                    double ex = B.X - A.X, ey = B.Y - A.Y;
                    double bk = ex * ex + ey * ey;
                    // Straight segments clamp the projection to the segment; a segment of almost
                    // zero length maps every point to t = 0.
                    t = bk < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((x - A.X) * ex + (y - A.Y) * ey) / bk));
                }
                Nokta(t, out double px, out double py, out _);
                uzaklikKare = (px - x) * (px - x) + (py - y) * (py - y);
                return t;
            }
        }

        /// <summary>
        /// Returns segments in path order with their cumulative start lengths; toplam receives the
        /// total path length.
        /// </summary>
        private static List<CdParca> CdParcalari(CokluDogruNesnesi cd, out double toplam)
        {
            var sonuc = new List<CdParca>();
            toplam = 0;
            for (int i = 0; i < cd.ParcaSayisi; i++)
            {
                cd.ParcaUclari(i, out var a, out var b);
                double e1 = b.X - a.X, e2 = b.Y - a.Y;
                // Skipped segments add nothing to toplam and are absent from the list, so indices
                // in the result need not match segment numbers.
                if (Math.Sqrt(e1 * e1 + e2 * e2) < 1e-9) continue; // sıfır uzunluk

                var p = new CdParca { A = a, B = b, Bas = toplam };
                if (Math.Abs(a.Bulge) < 1e-9) // düz
                {
                    p.Boy = Math.Sqrt(e1 * e1 + e2 * e2);
                    p.Nesne = new CizgiNesnesi { BaslangicX = a.X, BaslangicY = a.Y, BitisX = b.X, BitisY = b.Y };
                }
                else // yay
                {
                    // YayBilgisi supplies the centre, radius, start angle and signed sweep; Nokta
                    // and the bulge formula later use the angles as radians.
                    CokluDogruNesnesi.YayBilgisi(a, b, out double mx, out double my, out double r,
                        out double basAci, out double s);
                    p.Yay = true;
                    p.Mx = mx; p.My = my; p.R = r; p.BasAci = basAci; p.Supurme = s;
                    p.Boy = r * Math.Abs(s);
                    double derecedeAlt = basAci, derecedeUst = basAci + s;
                    // A clockwise segment (negative sweep) is stored as an arc from the lower to
                    // the higher angle, so Nesne covers the same points while running
                    // counterclockwise like other arcs. For example, start 90° with sweep −90°
                    // gives an arc from 0° to 90°.
                    if (s < 0) { double d0 = derecedeAlt; derecedeAlt = derecedeUst; derecedeUst = d0; }
                    p.Nesne = new YayNesnesi
                    {
                        MerkezX = mx, MerkezY = my, Yaricap = r,
                        BaslangicAcisi = derecedeAlt * 180.0 / Math.PI,
                        BitisAcisi = derecedeUst * 180.0 / Math.PI
                    };
                }
                // Nesne is always a line or arc here, so KutuAl returns a box and the default is
                // not reached.
                p.Kutu = KutuAl(p.Nesne) ?? default;
                toplam += p.Boy;
                sonuc.Add(p);
            }
            return sonuc;
        }

        /// <summary>Çok-çizgiyi yol uzunluğu boyunca kesim noktalarına göre böler ve tıklanan noktanın düştüğü
        /// bölümü atar. Kapalı çok-çizgiden kalan kısım tek bir AÇIK çok-çizgi olarak verilir.</summary>
        private static List<CizimNesnesi> KirpCokluDogru(CokluDogruNesnesi hedef, double tx, double ty,
            List<Kesici> kesiciler)
        {
            var parcalar = CdParcalari(hedef, out double toplam);
            // There is nothing to trim when every segment was degenerate.
            if (parcalar.Count == 0 || toplam < 1e-9) return null;

            // A closed flag with two or fewer vertices is handled as open.
            bool kapali = hedef.Kapali && hedef.Koseler.Count > 2;
            // Tolerance for comparing path positions, scaled by total length with a floor of 1e-9.
            double esik = 1e-9 * Math.Max(1, toplam);

            var sListesi = new List<double>();
            void Ekle(CdParca parca, PointD nokta)
            {
                // Each intersection becomes a path position by re-projecting the point onto its
                // segment, which works the same for straight and arc segments.
                sListesi.Add(parca.Bas + parca.Izdusum(nokta.X, nokta.Y, out double _) * parca.Boy);
            }

            foreach (var p in parcalar)
                foreach (var k in kesiciler)
                    if (p.Kutu.Kesisir(k.Kutu, 1e-6))
                        foreach (var r in Temel(p.Nesne, k.Parca)) Ekle(p, r);

            // Çok-çizginin kendi üzerindeki kesişimler (O(n^2) olduğu için parça sayısı sınırlı)
            if (parcalar.Count <= 3000)
                for (int i = 0; i < parcalar.Count; i++)
                for (int j = i + 2; j < parcalar.Count; j++)
                {
                    // Segments i and i+1 share a vertex, hence j starts at i + 2. In a closed
                    // polyline the first and last segments are treated as adjacent across the
                    // closing vertex and skipped too. Each self-intersection is recorded on both
                    // segments, giving two path positions.
                    if (kapali && i == 0 && j == parcalar.Count - 1) continue;
                    if (!parcalar[i].Kutu.Kesisir(parcalar[j].Kutu, 1e-6)) continue;
                    foreach (var p in Temel(parcalar[i].Nesne, parcalar[j].Nesne)) { Ekle(parcalar[i], p); Ekle(parcalar[j], p); }
                }

            // Tıklanan noktaya en yakın parça üzerindeki yol konumu
            double uzaklikKareMin = double.MaxValue, s = 0;
            foreach (var p in parcalar)
            {
                // The click is placed on whichever segment it is closest to, by squared distance;
                // ties keep the earlier segment.
                double u = p.Izdusum(tx, ty, out double d);
                if (d < uzaklikKareMin) { uzaklikKareMin = d; s = p.Bas + u * p.Boy; }
            }

            // Open polylines drop positions at either end, since a cut there removes nothing;
            // closed ones keep them because the start is an ordinary point on the loop. Sorted
            // positions closer than esik to the previously kept one are then merged.
            var s1 = sListesi.Where(ss => kapali || (ss > esik && ss < toplam - esik)).OrderBy(ss => ss).ToList();
            var s2 = new List<double>();
            foreach (double v in s1)
                if (s2.Count == 0 || v - s2[s2.Count - 1] > esik) s2.Add(v);
            // On a loop the last and first positions can be neighbours across the seam, for
            // example 39.9999999999 and 0 on a path of length 40; the later one is dropped.
            if (kapali && s2.Count > 1 && s2[0] + toplam - s2[s2.Count - 1] <= esik)
                s2.RemoveAt(s2.Count - 1);

            var sonuc = new List<CizimNesnesi>();

            if (!kapali)
            {
                if (s2.Count == 0) return null;
                // Same bracketing as for a single line, but on path length. For example, with
                // total 30, cuts at 10 and 20 and a click at 15, [0,10] and [20,30] are kept as
                // two open polylines.
                double alt = 0, ust = toplam;
                foreach (double ss in s2) { if (ss <= s && ss > alt) alt = ss; if (ss >= s && ss < ust) ust = ss; }
                if (alt > esik) sonuc.Add(TakilmisCd(hedef, AltParca(parcalar, toplam, 0, alt)));
                if (ust < toplam - esik) sonuc.Add(TakilmisCd(hedef, AltParca(parcalar, toplam, ust, toplam)));
                return sonuc;
            }

            if (s2.Count < 2) return null;
            // atla is the last cut at or before the click, so the removed span runs from s2[atla]
            // to the next cut, wrapping to s2[0] + toplam after the last one. The loop is rebuilt
            // from the far cut around to the near one as one open polyline. For example, with
            // length 40 and cuts 5, 15 and 25, a click at 20 removes 15→25 and keeps 25→55, that
            // is, 25 through the seam to 15. A click at 2 removes −15→5 and keeps 5→25.
            int n = s2.Count, atla = n - 1;
            for (int i = 0; i < n; i++)
                if (s2[i] <= s) atla = i;
            double basla = s2[atla], bit = atla + 1 < n ? s2[atla + 1] : s2[0] + toplam;
            if (s < s2[0]) { basla = s2[n - 1] - toplam; bit = s2[0]; }
            sonuc.Add(TakilmisCd(hedef, AltParca(parcalar, toplam, bit, basla + toplam)));
            return sonuc;
        }

        /// <summary>Yol uzunluğu s0 ile s1 arasındaki kısmın köşelerini (yay parçalarında bulge ile) üretir;
        /// kapalı çok-çizgide toplam uzunluğu aşan değerler başa sarar.</summary>
        private static List<CokluDogruKosesi> AltParca(List<CdParca> parcalar, double toplam, double s0, double s1)
        {
            var koseler = new List<CokluDogruKosesi>();
            double esik = 1e-9 * Math.Max(1, toplam);
            // Negative starts are moved forward by whole laps. d is the lap containing s0, and
            // sayi counts segments across laps, so segment sayi % Count in lap sayi / Count starts
            // at p.Bas + lap·toplam.
            while (s0 < 0) { s0 += toplam; s1 += toplam; }
            int d = (int)Math.Floor(s0 / toplam);
            int sayi = d * parcalar.Count;
            while (true)
            {
                var p = parcalar[sayi % parcalar.Count];
                CokluDogruKosesi Kose(double t)
                {
                    // Ends within 1e-12 of a vertex reuse that vertex's exact coordinates, so
                    // consecutive pieces join without rounding drift.
                    if (t <= 1e-12) return new CokluDogruKosesi { X = p.A.X, Y = p.A.Y, Z = p.A.Z };
                    if (t >= 1 - 1e-12) return new CokluDogruKosesi { X = p.B.X, Y = p.B.Y, Z = p.B.Z };
                    p.Nokta(t, out double x, out double y, out double z);
                    return new CokluDogruKosesi { X = x, Y = y, Z = z };
                }
                double s_bas = p.Bas + sayi / parcalar.Count * toplam;
                double s_son = s_bas + p.Boy;
                // Stops at the first segment that begins at or after s1; segments ending before s0
                // are passed over, and overlaps shorter than esik add nothing.
                if (s_bas >= s1 - esik) break;
                if (!(s_son <= s0 + esik))
                {
                    double g0 = Math.Max(s0, s_bas), g1 = Math.Min(s1, s_son);
                    if (!(g1 - g0 <= esik))
                    {
                        double t0 = (g0 - s_bas) / p.Boy, t1 = (g1 - s_bas) / p.Boy;
                        if (koseler.Count == 0) koseler.Add(Kose(t0));
                        // The bulge of the vertex starting this piece is tan(θ/4) for the covered
                        // signed sweep θ = Supurme·(t1 − t0). For example, a covered quarter turn
                        // of π/2 gives tan(π/8) ≈ 0.414, and straight pieces get 0. Each piece's
                        // first vertex is the previous piece's last, so only the very first vertex
                        // is added separately.
                        koseler[koseler.Count - 1].Bulge = p.Yay ? Math.Tan(p.Supurme * (t1 - t0) / 4.0) : 0;
                        koseler.Add(Kose(t1));
                        // Ends the walk once the counter passes three laps beyond lap d; this is
                        // checked only after a piece has been added.
                        if (sayi > (d + 3) * parcalar.Count) break;
                    }
                }
                sayi += 1;
            }
            return koseler;
        }

        /// <summary>
        /// Builds the result from the object Klonla returns for the target, replacing its vertices
        /// and making it open, so properties other than geometry come from that object.
        /// </summary>
        private static CizimNesnesi TakilmisCd(CokluDogruNesnesi hedef, List<CokluDogruKosesi> koseler)
        {
            var cd = (CokluDogruNesnesi)NesneDonusumleri.Klonla(hedef);
            cd.Koseler.Clear();
            cd.Koseler.AddRange(koseler);
            cd.Kapali = false;
            return cd;
        }

        // ---------- TEMEL KESİŞİMLER ----------

        private static List<PointD> DogruDogru(CizgiNesnesi a, CizgiNesnesi b)
        {
            double x1 = a.BaslangicX, y1 = a.BaslangicY, x2 = a.BitisX, y2 = a.BitisY;
            double x3 = b.BaslangicX, y3 = b.BaslangicY, x4 = b.BitisX, y4 = b.BitisY;

            // Cross-product denominator of the two direction vectors; near zero means parallel or
            // collinear, so overlapping collinear segments yield no point.
            double pay = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            if (Math.Abs(pay) < 1e-12) return new List<PointD>(); // paralel

            // t is the fraction along a and u the fraction along b; both must lie in [0,1] within
            // 1e-9, so segments meeting exactly at an endpoint still count. Example: (0,0)-(2,2)
            // against (0,2)-(2,0) gives pay = −8 and t = u = 0.5, so the point is (1,1).
            double t = ((x1 - x3) * (y3 - y4) - (y1 - y3) * (x3 - x4)) / pay;
            double u = ((x1 - x3) * (y1 - y2) - (y1 - y3) * (x1 - x2)) / pay;

            if (t < -1e-9 || t > 1 + 1e-9 || u < -1e-9 || u > 1 + 1e-9)
                return new List<PointD>(); // kesişim parçanın DIŞINDA

            return new List<PointD> { new PointD(x1 + t * (x2 - x1), y1 + t * (y2 - y1)) };
        }

        private static List<PointD> DogruYay(CizgiNesnesi dogru, YayNesnesi yay)
        {
            // Arcs reuse the full-circle solution and keep only points within the arc's angle
            // range.
            return DogruDaireGenel(dogru, yay.MerkezX, yay.MerkezY, yay.Yaricap,
                (px, py) => AciAraligindaMi(yay, px, py));
        }

        private static List<PointD> DogruDaire(CizgiNesnesi dogru, DaireNesnesi daire)
        {
            return DogruDaireGenel(dogru, daire.MerkezX, daire.MerkezY, daire.Yaricap, null);
        }

        private static List<PointD> YayYay(YayNesnesi a, YayNesnesi b)
        {
            return DaireDaireGenel(a.MerkezX, a.MerkezY, a.Yaricap, (px, py) => AciAraligindaMi(a, px, py),
                b.MerkezX, b.MerkezY, b.Yaricap, (px, py) => AciAraligindaMi(b, px, py));
        }

        private static List<PointD> DaireDaire(DaireNesnesi a, DaireNesnesi b)
        {
            return DaireDaireGenel(a.MerkezX, a.MerkezY, a.Yaricap, null,
                b.MerkezX, b.MerkezY, b.Yaricap, null);
        }

        private static List<PointD> DaireYay(DaireNesnesi daire, YayNesnesi yay)
        {
            return DaireDaireGenel(daire.MerkezX, daire.MerkezY, daire.Yaricap, null,
                yay.MerkezX, yay.MerkezY, yay.Yaricap,
                (px, py) => AciAraligindaMi(yay, px, py));
        }

        /// <summary>Doğru parçası ile daire kesişimi (XY düzleminde); isteğe bağlı açı filtresiyle.</summary>
        private static List<PointD> DogruDaireGenel(CizgiNesnesi dogru, double merkezX, double merkezY, double yaricap,
            Func<double, double, bool> aciFiltre)
        {
            var sonuc = new List<PointD>();
            double x1 = dogru.BaslangicX, y1 = dogru.BaslangicY;
            double dx = dogru.BitisX - x1, dy = dogru.BitisY - y1;
            double fx = x1 - merkezX, fy = y1 - merkezY;

            // Solves |start − centre + t·d|² = r² as a·t² + b·t + c = 0. Example: line
            // (−5,0)-(5,0) and a circle at the origin with r = 3 give a = 100, b = −100 and c =
            // 16. The discriminant is 3600, so t = 0.2 and 0.8, and the points are (−3,0) and
            // (3,0).
            double a = dx * dx + dy * dy;
            double b = 2 * (fx * dx + fy * dy);
            double c = fx * fx + fy * fy - yaricap * yaricap;
            double diskriminant = b * b - 4 * a * c;
            // A near zero-length segment also returns nothing.
            if (diskriminant < 0 || a < 1e-12) return sonuc;

            double kok = Math.Sqrt(diskriminant);
            double t1 = (-b - kok) / (2 * a);
            double t2 = (-b + kok) / (2 * a);

            // Both roots are tried, so a tangent line (discriminant 0) adds the same point twice.
            foreach (double t in new[] { t1, t2 })
            {
                if (t < -1e-9 || t > 1 + 1e-9) continue;
                double nx = x1 + t * dx, ny = y1 + t * dy;
                if (aciFiltre != null && !aciFiltre(nx, ny)) continue;
                sonuc.Add(new PointD(nx, ny));
            }
            return sonuc;
        }

        /// <summary>İki dairenin kesişimi (XY düzleminde); her daire için isteğe bağlı açı filtresiyle.</summary>
        private static List<PointD> DaireDaireGenel(double cx1, double cy1, double r1, Func<double, double, bool> filtre1,
            double cx2, double cy2, double r2, Func<double, double, bool> filtre2)
        {
            var sonuc = new List<PointD>();
            double d = cx2 - cx1, d2 = cy2 - cy1;
            double uzaklik = Math.Sqrt(d * d + d2 * d2);
            // Concentric circles, including identical ones, give no points, as do circles too far
            // apart or nested.
            if (uzaklik < 1e-9 || uzaklik > r1 + r2 + 1e-9 || uzaklik < Math.Abs(r1 - r2) - 1e-9)
                return sonuc; // eş merkezli, birbirinden uzak ya da biri diğerinin içinde

            // a is the distance from the first centre along the centre line to the common chord,
            // and h is half the chord. Rounding can make h² slightly negative near tangency, so it
            // is clamped to 0. Example: centres (0,0) and (6,0), both with r = 5, give a = 3 and h
            // = 4, so the points are (3,−4) and (3,4).
            double a = (r1 * r1 - r2 * r2 + uzaklik * uzaklik) / (2 * uzaklik);
            double hKare = r1 * r1 - a * a;
            double h = hKare > 0 ? Math.Sqrt(hKare) : 0;

            double orta1 = cx1 + a * d / uzaklik, orta2 = cy1 + a * d2 / uzaklik;
            double px1 = orta1 + h * d2 / uzaklik, py1 = orta2 - h * d / uzaklik;
            double px2 = orta1 - h * d2 / uzaklik, py2 = orta2 + h * d / uzaklik;

            if (filtre1 == null || filtre1(px1, py1))
                if (filtre2 == null || filtre2(px1, py1))
                    sonuc.Add(new PointD(px1, py1));

            // The second point is added only when h is non-zero, so a tangency yields a single
            // point; each point must pass both filters.
            if (h > 1e-9 && (filtre1 == null || filtre1(px2, py2)) &&
                (filtre2 == null || filtre2(px2, py2)))
                sonuc.Add(new PointD(px2, py2));

            return sonuc;
        }

        /// <summary>
        /// Tests whether the point's direction lies within the arc running counterclockwise from
        /// BaslangicAcisi by the normalized sweep, with 1e-6 degrees of slack past the end angle.
        /// </summary>
        private static bool AciAraligindaMi(YayNesnesi yay, double x, double y)
        {
            double acik = Math.Atan2(y - yay.MerkezY, x - yay.MerkezX) * 180.0 / Math.PI;
            double aci = NormalizeAci(acik);
            double supurme = NormalizeSupurme(yay.BitisAcisi - yay.BaslangicAcisi);
            return NormalizeAci(aci - yay.BaslangicAcisi) <= supurme + 1e-6;
        }
    }
}
