/*
 * Turns drawing objects into straight and arc primitives (Primitif), then uses those primitives
 * for intersection math, fence and box hit tests, extending, corner joining, offsetting, exploding
 * and joining polylines. Primitifler is the shared converter: the fence, box and vertex-list code
 * calls it, and DogruKesisimleri and PrimitifKesisimleri work on the primitives it produces. Uzat,
 * KoseBirlestir, CokluDogruyuGuzergahaCevir and CokluDogruyuTersCevir change the objects passed to
 * them in place, while Patlat, Paralel, the route-to-polyline converter and CokluDogruyaBirlestir
 * build new objects. Primitive angles are in radians and YayNesnesi angles are in degrees, so
 * conversions happen at each boundary between them. Small fixed tolerances (mostly 1e-9) decide
 * straightness, parallelism and range checks throughout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Nesne/primitif geometri yardımcıları: nesneyi primitiflere çevirme, kesişim, çit/kutu ile kesişme testleri,
    /// uzatma, köşe birleştirme, paralel, patlatma ve çokludoğru birleştirme.
    /// </summary>
    public static class GeometriIslemleri
    {
        /// <summary>Nesneyi algoritmaların kullandığı çizgi/yay primitiflerine çevirir.</summary>
        public static List<Primitif> Primitifler(CizimNesnesi nesne)
        {
            // Types that no case matches fall through the switch, so the caller gets an empty list
            // and not null.
            List<Primitif> liste = new List<Primitif>();
            switch (nesne)
            {
                case CizgiNesnesi c:
                    liste.Add(Primitif.Dogru(c.BaslangicX, c.BaslangicY, c.BaslangicZ, c.BitisX, c.BitisY, c.BitisZ));
                    break;

                case YayNesnesi yy:
                    {
                        // The arc is read as running counterclockwise from the start angle to the
                        // end angle. C# % keeps the sign of the dividend, so a negative result is
                        // lifted by 360. For example, start 350 and end 10 give -340 % 360 = -340,
                        // which becomes 20 degrees. Equal angles give 0, which becomes 360, so
                        // they mean a full circle.
                        double sup = (yy.BitisAcisi - yy.BaslangicAcisi) % 360.0;
                        if (sup <= 0) sup += 360.0;
                        // Degrees are converted to radians here because Primitif.Yay takes the
                        // start angle and the sweep in radians.
                        liste.Add(Primitif.Yay(yy.MerkezX, yy.MerkezY, yy.Yaricap,
                            yy.BaslangicAcisi * Math.PI / 180.0, sup * Math.PI / 180.0, yy.MerkezZ));
                        break;
                    }

                case DaireNesnesi dd:
                    // A circle is a full-sweep arc that starts at angle 0, so the arc code paths
                    // handle circles as well.
                    liste.Add(Primitif.Yay(dd.MerkezX, dd.MerkezY, dd.Yaricap, 0, 2 * Math.PI, dd.MerkezZ));
                    break;

                case CokluDogruNesnesi cd:
                    for (int i = 0; i < cd.ParcaSayisi; i++)
                    {
                        // The bulge stored on the segment's start vertex decides whether the
                        // segment is straight or an arc.
                        cd.ParcaUclari(i, out var a, out var b);
                        if (Math.Abs(a.Bulge) < 1e-9)
                            liste.Add(Primitif.Dogru(a.X, a.Y, a.Z, b.X, b.Y, b.Z));
                        else
                        {
                            CokluDogruNesnesi.YayBilgisi(a, b, out double mx, out double my, out double r, out double baslangicAcisi, out double supurme);
                            Primitif pr = Primitif.Yay(mx, my, r, baslangicAcisi, supurme, a.Z);
                            // The endpoints are overwritten with the vertex coordinates, so
                            // X1/Y1/X2/Y2 match the polyline's own vertices and Z2 carries the end
                            // vertex's elevation.
                            pr.X1 = a.X; pr.Y1 = a.Y; pr.X2 = b.X; pr.Y2 = b.Y; pr.Z2 = b.Z;
                            liste.Add(pr);
                        }
                    }
                    break;

                case SpiralNesnesi sp:
                    {
                        // The spiral is sampled with the argument 20 and replaced by chords at z =
                        // 0, so later tests see an approximation of the curve.
                        List<PointF> ps = sp.OrnekNoktalariGetir(20);
                        for (int i = 0; i + 1 < ps.Count; i++)
                            liste.Add(Primitif.Dogru(ps[i].X, ps[i].Y, 0, ps[i + 1].X, ps[i + 1].Y, 0));
                        break;
                    }

                case SplineNesnesi sl:
                    {
                        // Each spline point is an [x, y, z] array, and consecutive points become
                        // straight chords.
                        List<double[]> ps = sl.Noktalar();
                        for (int i = 0; i + 1 < ps.Count; i++)
                            liste.Add(Primitif.Dogru(ps[i][0], ps[i][1], ps[i][2], ps[i + 1][0], ps[i + 1][1], ps[i + 1][2]));
                        break;
                    }

                case GuzergahNesnesi gz:
                    foreach (GuzergahParcasi pr in gz.TumParcalar)
                    {
                        if (pr.Tip == GuzergahParcaTipi.Dogru)
                        {
                            liste.Add(Primitif.Dogru(pr.BaslangicX, pr.BaslangicY, 0, pr.BitisX, pr.BitisY, 0));
                        }
                        else if (pr.Tip == GuzergahParcaTipi.Kurp)
                        {
                            // The sweep is the arc length divided by the radius. It is positive
                            // (counterclockwise) for a left turn and negative for a right turn.
                            // For example, length 50 and radius 100 give ±0.5 rad.
                            KurpMerkezi(pr, out double mx, out double my);
                            double baslangicAcisi = Math.Atan2(pr.BaslangicY - my, pr.BaslangicX - mx);
                            double sup = (pr.Yon == DonusYonu.Sol ? 1 : -1) * pr.Uzunluk / pr.YaricapBaslangic;
                            Primitif yayPrim = Primitif.Yay(mx, my, pr.YaricapBaslangic, baslangicAcisi, sup, 0);
                            yayPrim.X1 = pr.BaslangicX; yayPrim.Y1 = pr.BaslangicY; yayPrim.X2 = pr.BitisX; yayPrim.Y2 = pr.BitisY;
                            liste.Add(yayPrim);
                        }
                        else // spiral
                        {
                            // Spiral route parts use their precomputed sample arrays
                            // OrnekX/OrnekY, joined as chords at z = 0.
                            for (int i = 0; i + 1 < pr.OrnekX.Length; i++)
                                liste.Add(Primitif.Dogru(pr.OrnekX[i], pr.OrnekY[i], 0, pr.OrnekX[i + 1], pr.OrnekY[i + 1], 0));
                        }
                    }
                    break;

                case BlokNesnesi b:
                    // Block items are converted recursively, so nested blocks flatten into a
                    // single primitive list.
                    foreach (CizimNesnesi o in b.Ogeler)
                        liste.AddRange(Primitifler(o));
                    break;

                case OlcuNesnesi o:
                    // Each dimension line array is read as x1, y1, x2, y2 and placed at z = 0.
                    foreach (double[] c in o.GeometriOlustur().Cizgiler)
                        liste.Add(Primitif.Dogru(c[0], c[1], 0, c[2], c[3], 0));
                    break;

                case KilavuzNesnesi k:
                    foreach (double[] c in k.GeometriOlustur().Cizgiler)
                        liste.Add(Primitif.Dogru(c[0], c[1], 0, c[2], c[3], 0));
                    break;
            }
            return liste;
        }

        /// <summary>
        /// The curve center lies one start radius away from the start point, perpendicular to the
        /// start heading: +90° for a left turn and -90° for a right turn. For example, start (0,0),
        /// heading 0, left turn and radius 100 give center (0,100).
        /// </summary>
        private static void KurpMerkezi(GuzergahParcasi parca, out double mx, out double my)
        {
            double dikAcisi = parca.BaslangicAcisi + (parca.Yon == DonusYonu.Sol ? Math.PI / 2 : -Math.PI / 2);
            mx = parca.BaslangicX + parca.YaricapBaslangic * Math.Cos(dikAcisi);
            my = parca.BaslangicY + parca.YaricapBaslangic * Math.Sin(dikAcisi);
        }

        /// <summary>
        /// A(ax,ay)→B(bx,by) doğrusunun P primitifi ile kesiştiği noktaların parametreleri
        /// (A'da 0, B'de 1; A'nın gerisinde negatif) döner.
        /// </summary>
        public static List<double> DogruKesisimleri(double ax, double ay, double bx, double by, Primitif p)
        {
            // The A→B line is treated as unbounded, so t may lie outside 0..1. Only the primitive
            // is bounded, and callers clamp t themselves where they need a segment.
            List<double> sonuc = new List<double>();
            double dx = bx - ax, dy = by - ay;

            if (!p.YayMi)
            {
                double sx = p.X2 - p.X1, sy = p.Y2 - p.Y1;
                // The cross product of the two directions is zero for parallel lines, so collinear
                // overlaps also yield no result.
                double payda = dx * sy - dy * sx;
                if (Math.Abs(payda) < 1e-15) return sonuc;
                // Cramer's rule solves A + t·d = P1 + u·s, where t is the parameter on A→B and u
                // is the parameter on the primitive segment.
                double t = ((p.X1 - ax) * sy - (p.Y1 - ay) * sx) / payda;
                double u = ((p.X1 - ax) * dy - (p.Y1 - ay) * dx) / payda;
                // Kesişim primitif parçasının üzerinde olmalı (tolerans dahil).
                if (u >= -1e-9 && u <= 1 + 1e-9) sonuc.Add(t);
                return sonuc;
            }

            // Doğru–çember kesişimi.
            double fx = ax - p.Mx, fy = ay - p.My;
            // These are the coefficients of |A + t·d − M|² = R², the quadratic a·t² + b·t + c = 0
            // in t.
            double a = dx * dx + dy * dy;
            double b = 2 * (fx * dx + fy * dy);
            double c = fx * fx + fy * fy - p.R * p.R;
            double delta = b * b - 4 * a * c;
            // A zero-length A→B (a ≈ 0) or a negative discriminant means there is no usable
            // intersection. A tangent line gives delta 0, so the same t is tested twice.
            if (a < 1e-18 || delta < 0) return sonuc;
            double kok = Math.Sqrt(delta);
            foreach (double t in new[] { (-b - kok) / (2 * a), (-b + kok) / (2 * a) })
            {
                double x = ax + t * dx, y = ay + t * dy;
                // Points on the full circle are kept only if their polar angle falls inside the
                // arc's angular range, as checked by AciIcindeMi.
                if (p.AciIcindeMi(Math.Atan2(y - p.My, x - p.Mx))) sonuc.Add(t);
            }
            return sonuc;
        }

        /// <summary>Primitif kesişimleri: her biri [birinci, ikinci] koordinat.</summary>
        public static List<double[]> PrimitifKesisimleri(Primitif a, Primitif b)
        {
            // Each result is an [x, y] point that lies on both primitives.
            List<double[]> sonuc = new List<double[]>();

            if (!a.YayMi)
            {
                // When a is straight, t is restricted to 0..1 with tolerance so that a acts as a
                // segment, while DogruKesisimleri already bounds b.
                foreach (double t in DogruKesisimleri(a.X1, a.Y1, a.X2, a.Y2, b))
                    if (t >= -1e-9 && t <= 1 + 1e-9)
                        sonuc.Add(new double[] { a.X1 + t * (a.X2 - a.X1), a.Y1 + t * (a.Y2 - a.Y1) });
                return sonuc;
            }

            // Swapping the arguments sends a line–arc pair through the line branch above, so only
            // arc–arc pairs continue past this point.
            if (!b.YayMi) return PrimitifKesisimleri(b, a);

            // Çember–çember kesişimi.
            double dx = b.Mx - a.Mx, dy = b.My - a.My;
            // Concentric centers (including identical circles), circles too far apart and circles
            // where one lies inside the other all return no points.
            double d = Math.Sqrt(dx * dx + dy * dy);
            if (d < 1e-12 || d > a.R + b.R + 1e-9 || d < Math.Abs(a.R - b.R) - 1e-9) return sonuc;
            // x is the distance from a's center along the center line to the chord midpoint, and h
            // is half the chord length. For example, R1 = R2 = 5 and d = 6 give x = 3 and h = 4,
            // so the points are (3, ±4) relative to a's center along that axis.
            double x = (a.R * a.R - b.R * b.R + d * d) / (2 * d);
            double h = Math.Sqrt(Math.Max(0, a.R * a.R - x * x));
            double px = a.Mx + x * dx / d, py = a.My + x * dy / d;
            // When h is close to zero the circles touch at one point, so only that point is
            // produced instead of a duplicate pair.
            foreach (double isaret in h < 1e-12 ? new[] { 0.0 } : new[] { 1.0, -1.0 })
            {
                double kx = px - isaret * h * dy / d, ky = py + isaret * h * dx / d;
                if (a.AciIcindeMi(Math.Atan2(ky - a.My, kx - a.Mx)) && b.AciIcindeMi(Math.Atan2(ky - b.My, kx - b.Mx)))
                    sonuc.Add(new[] { kx, ky });
            }
            return sonuc;
        }

        /// <summary>İki doğru parçasının kesişip kesişmediği (uç noktalar dahil).</summary>
        public static bool ParcalarKesisir(double ax, double ay, double bx, double by,
                                           double cx, double cy, double dx, double dy)
        {
            // Parallel or collinear segments return false even if they overlap. Touching at an end
            // counts as crossing because of the tolerance on t and u.
            double rx = bx - ax, ry = by - ay;
            double sx = dx - cx, sy = dy - cy;
            double payda = rx * sy - ry * sx;
            if (Math.Abs(payda) < 1e-15) return false;
            double t = ((cx - ax) * sy - (cy - ay) * sx) / payda;
            double u = ((cx - ax) * ry - (cy - ay) * rx) / payda;
            return t >= -1e-9 && t <= 1 + 1e-9 && u >= -1e-9 && u <= 1 + 1e-9;
        }

        /// <summary>Nesnenin herhangi bir yeri çit parçalarından biriyle (tolerans dahil) kesişiyor mu?</summary>
        public static bool CitiKesiyorMu(CizimNesnesi nesne, List<double[]> cit, double tolerans)
        {
            // Point and text objects are handled by their single position, not by their geometry.
            double? nx = null, ny = null;
            if (nesne is NoktaNesnesi np) { nx = np.X; ny = np.Y; }
            else if (nesne is YaziNesnesi yz) { nx = yz.KonumX; ny = yz.KonumY; }

            if (nx.HasValue)
            {
                // Tek noktalı nesnelerde kesişim yerine mesafeyle değerlendir.
                double px = nx.Value, py = ny.Value;
                // The fence is a polyline made of consecutive points, so a fence with fewer than
                // two points never matches.
                for (int i = 0; i + 1 < cit.Count; i++)
                    if (NoktaParcaUzakligi(px, py, cit[i][0], cit[i][1], cit[i + 1][0], cit[i + 1][1]) <= tolerans)
                        return true;
                return false;
            }

            // Every other object is sampled into chords through Noktalar(96) and tested segment
            // against segment. An object with no primitives never matches.
            foreach (Primitif p in Primitifler(nesne))
            {
                List<double[]> noktalar = p.Noktalar(96);
                for (int i = 0; i + 1 < noktalar.Count; i++)
                    for (int k = 0; k + 1 < cit.Count; k++)
                        if (ParcalarKesisir(noktalar[i][0], noktalar[i][1], noktalar[i + 1][0], noktalar[i + 1][1],
                                            cit[k][0], cit[k][1], cit[k + 1][0], cit[k + 1][1]))
                            return true;
            }
            return false;
        }

        /// <summary>Nesnenin herhangi bir yeri verilen dikdörtgenin içinde mi ya da kenarlarından biriyle kesişiyor mu?</summary>
        public static bool KutuyuKesiyorMu(CizimNesnesi nesne, double minX, double minY, double maxX, double maxY)
        {
            // The test is inclusive, so points exactly on an edge count as inside.
            bool Icinde(double x, double y) => x >= minX && x <= maxX && y >= minY && y <= maxY;

            foreach (Primitif p in Primitifler(nesne))
            {
                List<double[]> noktalar = p.Noktalar(96);
                for (int i = 0; i + 1 < noktalar.Count; i++)
                {
                    double ax = noktalar[i][0], ay = noktalar[i][1], bx = noktalar[i + 1][0], by = noktalar[i + 1][1];
                    // Either endpoint inside catches segments that lie fully inside the box, and
                    // the four edge tests catch segments that cross it without an endpoint inside.
                    if (Icinde(ax, ay) || Icinde(bx, by) ||
                        ParcalarKesisir(ax, ay, bx, by, minX, minY, maxX, minY) ||
                        ParcalarKesisir(ax, ay, bx, by, maxX, minY, maxX, maxY) ||
                        ParcalarKesisir(ax, ay, bx, by, maxX, maxY, minX, maxY) ||
                        ParcalarKesisir(ax, ay, bx, by, minX, maxY, minX, minY))
                        return true;
                }
            }
            return false;
        }

        /// <summary>Doğru parçası dikdörtgene değiyor mu (Liang-Barsky kırpması)?</summary>
        public static bool KutuyuKesiyorMu(double x1, double y1, double x2, double y2, double minX, double minY, double maxX, double maxY)
        {
            // This is Liang–Barsky clipping. The interval [t0, t1] starts as the whole segment and
            // each box side can only narrow it. The segment touches the box when the interval
            // stays non-empty.
            double t0 = 0, t1 = 1, dx = x2 - x1, dy = y2 - y1;
            // p is the direction component toward the side and q is the signed distance to it.
            // When p ≈ 0 the segment runs parallel to that side and is accepted only if it starts
            // inside that slab. For example, (−5,5)→(5,5) against a 0..10 box: the left side gives
            // r = 0.5, which raises t0 to 0.5, and the right side gives r = 1.5, which does not
            // lower t1, so the result is true.
            bool Sinirla(double p, double q)
            {
                if (Math.Abs(p) < 1e-15) return q >= 0;
                double r = q / p;
                if (p < 0) { if (r > t1) return false; if (r > t0) t0 = r; }
                else { if (r < t0) return false; if (r < t1) t1 = r; }
                return true;
            }
            return Sinirla(-dx, x1 - minX) && Sinirla(dx, maxX - x1) && Sinirla(-dy, y1 - minY) && Sinirla(dy, maxY - y1);
        }

        /// <summary>Nokta ile doğru parçası arasındaki en kısa mesafe.</summary>
        public static double NoktaParcaUzakligi(double x, double y, double ax, double ay, double bx, double by)
        {
            // The projection of the point onto the segment is clamped to 0..1. A zero-length
            // segment falls back to the distance from A.
            double dx = bx - ax, dy = by - ay;
            double uzun = dx * dx + dy * dy;
            double t = uzun < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((x - ax) * dx + (y - ay) * dy) / uzun));
            double ex = ax + t * dx - x, ey = ay + t * dy - y;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        /// <summary>
        /// Nesneyi sade nesnelere ayırır (patlat benzeri): doğru(lar), yay(lar), spiral(ler).
        /// Çokludoğrularda istenirse köşe noktaları da eklenir. Desteklenmeyen nesnelerde null.
        /// </summary>
        public static List<CizimNesnesi> Patlat(CizimNesnesi nesne, bool koseNoktalari)
        {
            // The returned list is a set of new objects that receive inherited properties below.
            // Unsupported types return null before that step.
            List<CizimNesnesi> liste;

            switch (nesne)
            {
                case CokluDogruNesnesi cd:
                    liste = new List<CizimNesnesi>();
                    for (int i = 0; i < cd.ParcaSayisi; i++)
                    {
                        // Straight polyline segments become lines that keep both vertex
                        // elevations.
                        cd.ParcaUclari(i, out var a, out var b);
                        if (Math.Abs(a.Bulge) < 1e-9)
                            liste.Add(new CizgiNesnesi
                            {
                                BaslangicX = a.X, BaslangicY = a.Y, BaslangicZ = a.Z,
                                BitisX = b.X, BitisY = b.Y, BitisZ = b.Z
                            });
                        else
                        {
                            CokluDogruNesnesi.YayBilgisi(a, b, out double mx, out double my, out double r, out double baslangicAcisi, out double supurme);
                            // YayNesnesi angles are read as a counterclockwise sweep from start to
                            // end (see Primitifler). For that reason a clockwise bulge arc
                            // (negative sweep) swaps the two angles so it still describes the same
                            // arc.
                            double derecedenBas = baslangicAcisi * 180.0 / Math.PI;
                            double derecedenBit = (baslangicAcisi + supurme) * 180.0 / Math.PI;
                            liste.Add(new YayNesnesi
                            {
                                MerkezX = mx, MerkezY = my, MerkezZ = a.Z, Yaricap = r,
                                BaslangicAcisi = supurme > 0 ? derecedenBas : derecedenBit,
                                BitisAcisi = supurme > 0 ? derecedenBit : derecedenBas
                            });
                        }
                    }
                    if (koseNoktalari)
                    {
                        // Vertex points are named with consecutive numbers starting at "1", in
                        // polyline order.
                        int n = 1;
                        foreach (CokluDogruKosesi k in cd.Koseler)
                            liste.Add(new NoktaNesnesi { X = k.X, Y = k.Y, Z = k.Z, NoktaAdi = (n++).ToString() });
                    }
                    break;

                case SplineNesnesi sp:
                    // A spline is not split into pieces; it is replaced by the single polyline
                    // from CokluDogruyaCevir.
                    liste = new List<CizimNesnesi> { sp.CokluDogruyaCevir() };
                    break;

                case BlokNesnesi blok:
                    // Block items go through NesneDonusumleri.Klonla before they are returned, the
                    // same treatment the other composite objects below receive.
                    liste = blok.Ogeler.Select(NesneDonusumleri.Klonla).ToList();
                    break;

                case OlcuNesnesi olcu:
                    liste = olcu.Parcala();
                    break;

                case KilavuzNesnesi kilavuz:
                    liste = kilavuz.Parcala();
                    break;

                case GuzergahNesnesi guzergah:
                    liste = new List<CizimNesnesi>();
                    foreach (GuzergahParcasi pr in guzergah.TumParcalar)
                    {
                        switch (pr.Tip)
                        {
                            case GuzergahParcaTipi.Dogru:
                                // Straight route parts become lines in the plane; Z is left unset.
                                liste.Add(new CizgiNesnesi
                                {
                                    BaslangicX = pr.BaslangicX, BaslangicY = pr.BaslangicY,
                                    BitisX = pr.BitisX, BitisY = pr.BitisY
                                });
                                break;
                            case GuzergahParcaTipi.Kurp:
                                {
                                    // The angles from the computed center to the start and end
                                    // points are converted to degrees. A left (counterclockwise)
                                    // curve keeps their order, and a right curve swaps them so the
                                    // YayNesnesi still runs counterclockwise.
                                    KurpMerkezi(pr, out double mx, out double my);
                                    double baslangic = Math.Atan2(pr.BaslangicY - my, pr.BaslangicX - mx) * 180.0 / Math.PI;
                                    double bitis = Math.Atan2(pr.BitisY - my, pr.BitisX - mx) * 180.0 / Math.PI;
                                    bool solsa = pr.Yon == DonusYonu.Sol;
                                    liste.Add(new YayNesnesi
                                    {
                                        MerkezX = mx, MerkezY = my, Yaricap = pr.YaricapBaslangic,
                                        BaslangicAcisi = solsa ? baslangic : bitis,
                                        BitisAcisi = solsa ? bitis : baslangic
                                    });
                                    break;
                                }
                            default: // spiral
                                {
                                    // Parçanın başlangıç/bitiş teğetlerinin kesiştiği PI noktasını bul.
                                    double dBas = Math.Cos(pr.BaslangicAcisi), aBas = Math.Sin(pr.BaslangicAcisi);
                                    // The PI point is where the start tangent (start point,
                                    // heading BaslangicAcisi) meets the end tangent. t is the
                                    // distance along the unit start direction and is found by
                                    // Cramer's rule. Parallel tangents fall back to half the
                                    // part's length.
                                    double dBit = Math.Cos(pr.BitisAcisi), aBit = Math.Sin(pr.BitisAcisi);
                                    double pay = dBas * aBit - aBas * dBit;
                                    double t = Math.Abs(pay) < 1e-12 ? pr.Uzunluk / 2 :
                                        ((pr.BitisX - pr.BaslangicX) * aBit - (pr.BitisY - pr.BaslangicY) * dBit) / pay;
                                    liste.Add(new SpiralNesnesi
                                    {
                                        BaslangicX = pr.BaslangicX, BaslangicY = pr.BaslangicY,
                                        BitisX = pr.BitisX, BitisY = pr.BitisY,
                                        PiX = pr.BaslangicX + t * dBas, PiY = pr.BaslangicY + t * aBas,
                                        YaricapBaslangic = pr.YaricapBaslangic, YaricapBitis = pr.YaricapBitis,
                                        Uzunluk = pr.Uzunluk, Yon = pr.Yon
                                    });
                                    break;
                                }
                        }
                    }
                    break;

                case BoykesitGorunumNesnesi bg:
                    liste = bg.Parcalar().Select(NesneDonusumleri.Klonla).ToList();
                    break;

                case IYerlesikParcaliNesne yp:
                    liste = yp.Parcalar().Select(NesneDonusumleri.Klonla).ToList();
                    break;

                case KoridorNesnesi kor:
                    liste = kor.Parcalar().Select(NesneDonusumleri.Klonla).ToList();
                    break;

                case GuzergahEtiketNesnesi ge:
                    liste = ge.Parcalar().Select(NesneDonusumleri.Klonla).ToList();
                    break;

                case YuzeyNesnesi yz:
                    liste = yz.Patlat(true);
                    break;

                default:
                    // Unsupported objects return null directly and skip the property inheritance.
                    return null;
            }

            // Parçalara özellikleri (tabaka/renk/çizgi tipi) kalıt olarak ver.
            foreach (CizimNesnesi p in liste)
            {
                // Parts inherit the parent's values only where their own are unset: a null layer
                // or color, a non-positive line weight, or a solid line type. A part that is solid
                // on purpose therefore also takes the parent's line type and scale.
                if (p.Tabaka == null) p.Tabaka = nesne.Tabaka;
                if (p.OzelRenk == null) p.OzelRenk = nesne.OzelRenk;
                if (p.CizgiKalinligi <= 0) p.CizgiKalinligi = nesne.CizgiKalinligi;
                if (p.CizgiTipi == CizgiTipi.Surekli)
                {
                    p.CizgiTipi = nesne.CizgiTipi;
                    p.CizgiTipiOlcegi = nesne.CizgiTipiOlcegi;
                }
            }
            return liste;
        }

        /// <summary>
        /// Doğruyu ya da açık çokludoğruyu sınır primitiflerine kadar, daha kısa uzatma gereken ucundan uzatır.
        /// </summary>
        public static bool Uzat(CizimNesnesi nesne, List<Primitif> sinir)
        {
            // UzatmaBul picks which end to move and the parameter t of the new end on the infinite
            // line.
            if (nesne is CizgiNesnesi dogru)
            {
                if (!UzatmaBul(dogru.BaslangicX, dogru.BaslangicY, dogru.BitisX, dogru.BitisY, sinir, out bool basaUzat, out double t))
                    return false;
                // The new point lies on the line through the current endpoints at parameter t, so
                // the direction of the line is kept.
                double ypx = dogru.BaslangicX + t * (dogru.BitisX - dogru.BaslangicX);
                double ypy = dogru.BaslangicY + t * (dogru.BitisY - dogru.BaslangicY);
                if (basaUzat)
                {
                    // Z is interpolated with the same t, so the extended end stays on the 3D line.
                    dogru.BaslangicZ += t * (dogru.BitisZ - dogru.BaslangicZ);
                    dogru.BaslangicX = ypx; dogru.BaslangicY = ypy;
                }
                else
                {
                    dogru.BitisZ = dogru.BaslangicZ + t * (dogru.BitisZ - dogru.BaslangicZ);
                    dogru.BitisX = ypx; dogru.BitisY = ypy;
                }
                return true;
            }

            // Only open polylines with at least two vertices can be extended. Closed polylines and
            // all other types return false.
            if (nesne is CokluDogruNesnesi cd && !cd.Kapali && cd.Koseler.Count >= 2)
            {
                // Açık çokludoğru için: başa veya sona düz parça varsa ucu uzat.
                CokluDogruKosesi bas = cd.Koseler[0], basSiradaki = cd.Koseler[1];
                CokluDogruKosesi son = cd.Koseler[cd.Koseler.Count - 1], sonOnceki = cd.Koseler[cd.Koseler.Count - 2];
                double basT = 0, sonT = 0;
                double basMesafe = double.MaxValue, sonMesafe = double.MaxValue;

                // The first segment is built from the second vertex toward the first. A candidate
                // t > 1 then lies beyond the first vertex, and UcAdaylari's tSon returns the
                // nearest one. An arc first segment is not extended.
                bool basDuz = Math.Abs(bas.Bulge) < 1e-9;
                double? t1 = null;
                if (basDuz) UcAdaylari(basSiradaki.X, basSiradaki.Y, bas.X, bas.Y, sinir, out _, out t1);
                if (t1.HasValue)
                {
                    // The parameter of the first end is kept so the new vertex can be computed
                    // after both ends have been compared.
                    basT = t1.Value;
                    // Uzatma mesafesi: kenar uzunluğu × (t - 1)
                    basMesafe = (t1.Value - 1) * Math.Sqrt(Math.Pow(bas.X - basSiradaki.X, 2) + Math.Pow(bas.Y - basSiradaki.Y, 2));
                }
                // The last segment's bulge is stored on the second-to-last vertex, so that is the
                // vertex that decides whether the segment is straight.
                bool sonDuz = Math.Abs(sonOnceki.Bulge) < 1e-9;
                double? t2 = null;
                if (sonDuz) UcAdaylari(sonOnceki.X, sonOnceki.Y, son.X, son.Y, sinir, out _, out t2);
                if (t2.HasValue)
                {
                    sonT = t2.Value;
                    sonMesafe = (t2.Value - 1) * Math.Sqrt(Math.Pow(son.X - sonOnceki.X, 2) + Math.Pow(son.Y - sonOnceki.Y, 2));
                }

                // Neither end found a boundary beyond it, so nothing changes.
                if (basMesafe == double.MaxValue && sonMesafe == double.MaxValue) return false;

                // The shorter extension wins, and a tie goes to the start. For example, a start
                // edge of length 10 with t = 1.5 needs 5 units, and an end edge of length 20 with
                // t = 1.2 needs 4, so the end is moved.
                if (basMesafe <= sonMesafe)
                {
                    double ypx = basSiradaki.X + basT * (bas.X - basSiradaki.X), ypy = basSiradaki.Y + basT * (bas.Y - basSiradaki.Y);
                    // The vertex objects in cd.Koseler are changed in place; only X and Y move,
                    // and Z stays unchanged.
                    bas.X = ypx; bas.Y = ypy;
                }
                else
                {
                    double ypx = sonOnceki.X + sonT * (son.X - sonOnceki.X), ypy = sonOnceki.Y + sonT * (son.Y - sonOnceki.Y);
                    son.X = ypx; son.Y = ypy;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Doğru parçasını belirli bir "tık" (seçim anındaki mouse) noktasına en yakın olan ucuna göre uzatıp sınırla kesiştirir.
        /// </summary>
        public static bool Uzat(CizimNesnesi nesne, List<Primitif> sinir, double tikX, double tikY)
        {
            // The squared distance is enough here because it is only used to compare the two ends.
            double Uzaklik(double x, double y) => (x - tikX) * (x - tikX) + (y - tikY) * (y - tikY);

            if (nesne is CizgiNesnesi dogru)
            {
                // tBasAday is the nearest boundary hit behind the start (largest t < 0) and
                // tSonAday is the nearest one past the end (smallest t > 1).
                UcAdaylari(dogru.BaslangicX, dogru.BaslangicY, dogru.BitisX, dogru.BitisY, sinir, out var tBasAday, out var tSonAday);

                // The end closer to the click is preferred. If that end has no candidate, the
                // other end is used.
                bool basaUzakYakin = Uzaklik(dogru.BaslangicX, dogru.BaslangicY) <= Uzaklik(dogru.BitisX, dogru.BitisY);
                bool basaUzat;
                if (tBasAday.HasValue && (basaUzakYakin || !tSonAday.HasValue))
                    basaUzat = true;
                else if (tSonAday.HasValue)
                    basaUzat = false;
                else
                    return false;

                double t = basaUzat ? tBasAday.Value : tSonAday.Value;
                double ypx = dogru.BaslangicX + t * (dogru.BitisX - dogru.BaslangicX);
                double ypy = dogru.BaslangicY + t * (dogru.BitisY - dogru.BaslangicY);
                // Z is interpolated along the 3D line so the moved end keeps the line's slope.
                double ypz = dogru.BaslangicZ + t * (dogru.BitisZ - dogru.BaslangicZ);

                if (basaUzat)
                {
                    dogru.BaslangicX = ypx; dogru.BaslangicY = ypy; dogru.BaslangicZ = ypz;
                }
                else
                {
                    dogru.BitisX = ypx; dogru.BitisY = ypy; dogru.BitisZ = ypz;
                }
                return true;
            }

            if (nesne is CokluDogruNesnesi cd && !cd.Kapali && cd.Koseler.Count >= 2)
            {
                CokluDogruKosesi bas = cd.Koseler[0], basSiradaki = cd.Koseler[1];
                CokluDogruKosesi son = cd.Koseler[cd.Koseler.Count - 1], sonOnceki = cd.Koseler[cd.Koseler.Count - 2];

                double? basT = null, sonT = null;
                // As in the other overload, each end segment is oriented toward its outer vertex,
                // so t > 1 lies beyond it, and arc end segments are skipped.
                if (Math.Abs(bas.Bulge) < 1e-9) UcAdaylari(basSiradaki.X, basSiradaki.Y, bas.X, bas.Y, sinir, out _, out basT);
                if (Math.Abs(sonOnceki.Bulge) < 1e-9) UcAdaylari(sonOnceki.X, sonOnceki.Y, son.X, son.Y, sinir, out _, out sonT);

                // The click selects which end to try first. The end vertex is moved in place only
                // in X and Y.
                bool basaUzakYakin = Uzaklik(bas.X, bas.Y) <= Uzaklik(son.X, son.Y);
                if (basT.HasValue && (basaUzakYakin || !sonT.HasValue))
                {
                    double ypx = basSiradaki.X + basT.Value * (bas.X - basSiradaki.X);
                    double ypy = basSiradaki.Y + basT.Value * (bas.Y - basSiradaki.Y);
                    bas.X = ypx; bas.Y = ypy;
                    return true;
                }
                if (sonT.HasValue)
                {
                    double ypx = sonOnceki.X + sonT.Value * (son.X - sonOnceki.X);
                    double ypy = sonOnceki.Y + sonT.Value * (son.Y - sonOnceki.Y);
                    son.X = ypx; son.Y = ypy;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Across all boundary primitives this keeps the nearest hit behind A (largest negative t)
        /// and the nearest hit past B (smallest t &gt; 1). Hits between A and B are ignored.
        /// </summary>
        private static void UcAdaylari(double ax, double ay, double bx, double by, List<Primitif> sinir, out double? tBas, out double? tSon)
        {
            tBas = null; tSon = null;
            foreach (Primitif p in sinir)
            {
                foreach (double t in DogruKesisimleri(ax, ay, bx, by, p))
                {
                    if (t < -1e-9 && (tBas == null || t > tBas)) tBas = t;
                    if (t > 1 + 1e-9 && (tSon == null || t < tSon)) tSon = t;
                }
            }
        }

        /// <summary>
        /// The candidates are gathered as in UcAdaylari, and then the ends are compared by how far
        /// each extension reaches in parameter units.
        /// </summary>
        private static bool UzatmaBul(double ax, double ay, double bx, double by, List<Primitif> sinir,
                                      out bool basaUzat, out double t)
        {
            basaUzat = false;
            t = 0;
            double? enKisaBas = null, enKisaSon = null;
            foreach (Primitif p in sinir)
            {
                foreach (double k in DogruKesisimleri(ax, ay, bx, by, p))
                {
                    if (k < -1e-9 && (enKisaBas == null || k > enKisaBas)) enKisaBas = k;
                    if (k > 1 + 1e-9 && (enKisaSon == null || k < enKisaSon)) enKisaSon = k;
                }
            }
            if (enKisaBas == null && enKisaSon == null) return false;
            // -enKisaBas is the distance before A and enKisaSon − 1 is the distance past B, both
            // in units of the segment length. For example, −0.3 against 1.5 compares 0.3 with 0.5,
            // so the start is extended. A tie goes to the end.
            if (enKisaSon == null || (enKisaBas != null && -enKisaBas.Value < enKisaSon.Value - 1))
            {
                basaUzat = true;
                t = enKisaBas.Value;
            }
            else t = enKisaSon.Value;
            return true;
        }

        /// <summary>Açık doğru/çokludoğrularda uçları bir noktada birleştirir. Başarılıysa true.</summary>
        public static bool KoseBirlestir(CizimNesnesi nesne1, double x1, double y1, CizimNesnesi nesne2, double x2, double y2)
        {
            // Both picks must be different, non-null objects, because joining an object to itself
            // is rejected.
            if (nesne1 == null || nesne2 == null || nesne1 == nesne2) return false;

            KoseDogrusu a = KoseDogrusu.Bul(nesne1, x1, y1);
            KoseDogrusu b = KoseDogrusu.Bul(nesne2, x2, y2);
            if (a == null || b == null) return false;

            // Each picked segment is treated as an infinite line A + t·(B − A), and the pair of
            // lines is solved for ta and tb.
            double dxa = a.Bx - a.Ax, dya = a.By - a.Ay;
            double dxb = b.Bx - b.Ax, dyb = b.By - b.Ay;
            double dx = b.Ax - a.Ax, dy = b.Ay - a.Ay;
            double payda = dxa * dyb - dya * dxb;
            // The parallel threshold is scaled by the product of the segment lengths, so the test
            // does not depend on drawing units.
            if (Math.Abs(payda) < 1e-12 * Math.Sqrt((dxa * dxa + dya * dya) * (dxb * dxb + dyb * dyb)))
                return false; // paralel/aynı doğru

            double ta = (dx * dyb - dy * dxb) / payda;
            double tb = (dx * dya - dy * dxa) / payda;
            // Both sides must accept their parameter before either object is written, so a
            // rejected join leaves both objects unchanged.
            if (!a.Uygulanabilir(ta) || !b.Uygulanabilir(tb)) return false;

            a.Uygula(ta);
            b.Uygula(tb);
            return true;
        }

        /// <summary>Köşe birleştirmede nesnenin uzatılacak doğru parçası ve uçlarını yazan işlemler.</summary>
        private sealed class KoseDogrusu
        {
            /// <summary>
            /// A and B are the endpoints of the chosen segment, and Tiklanan is the click position
            /// projected onto it as a parameter. BasaYaz and SonaYaz write a new A or B back into
            /// the source object; a null writer means that end cannot move.
            /// </summary>
            public double Ax, Ay, Az, Bx, By, Bz, Tiklanan;
            public Action<double, double, double> BasaYaz, SonaYaz;

            public static KoseDogrusu Bul(CizimNesnesi nesne, double tikX, double tikY)
            {
                KoseDogrusu d;
                if (nesne is CizgiNesnesi c)
                {
                    d = new KoseDogrusu
                    {
                        Ax = c.BaslangicX, Ay = c.BaslangicY, Az = c.BaslangicZ,
                        Bx = c.BitisX, By = c.BitisY, Bz = c.BitisZ,
                        BasaYaz = (x, y, z) => { c.BaslangicX = x; c.BaslangicY = y; c.BaslangicZ = z; },
                        SonaYaz = (x, y, z) => { c.BitisX = x; c.BitisY = y; c.BitisZ = z; }
                    };
                }
                else if (nesne is CokluDogruNesnesi cd && !cd.Kapali && cd.Koseler.Count >= 2)
                {
                    List<CokluDogruKosesi> k = cd.Koseler;
                    // A two-vertex polyline behaves like a line, with both vertices writable, but
                    // only if its single segment is straight.
                    if (k.Count == 2)
                    {
                        if (Math.Abs(k[0].Bulge) > 1e-9) return null;
                        d = Kose(k[0], k[1]);
                        d.BasaYaz = Yazici(k[0]);
                        d.SonaYaz = Yazici(k[1]);
                    }
                    else
                    {
                        // Üç veya daha çok köşe: tıklanan noktaya yakın uçtaki düz parça aday; yalnız uç köşe taşınır.
                        CokluDogruKosesi bas = k[0], basKonum = k[1];
                        CokluDogruKosesi son = k[k.Count - 1], sonKonum = k[k.Count - 2];
                        // The end segment nearer the click is chosen by squared distance to each
                        // end segment.
                        bool basa = ParcayaUzaklik(tikX, tikY, basKonum, bas) <= ParcayaUzaklik(tikX, tikY, sonKonum, son);
                        bool duz = basa ? Math.Abs(bas.Bulge) < 1e-9 : Math.Abs(sonKonum.Bulge) < 1e-9;
                        if (!duz) return null;
                        // The segment is oriented so that the outer vertex is B and only SonaYaz
                        // is set. With BasaYaz null, every join moves that outer vertex.
                        d = basa ? Kose(basKonum, bas) : Kose(sonKonum, son);
                        d.SonaYaz = Yazici(basa ? bas : son);
                    }
                }
                else return null;

                double dx = d.Bx - d.Ax, dy = d.By - d.Ay;
                double uzun = dx * dx + dy * dy;
                // A zero-length segment has no direction to intersect with, so it is rejected.
                if (uzun < 1e-18) return null;

                // Tıklanan noktanın doğru üzerindeki parametresi; hangi ucun taşınacağını belirler.
                d.Tiklanan = ((tikX - d.Ax) * dx + (tikY - d.Ay) * dy) / uzun;
                return d;
            }

            private static KoseDogrusu Kose(CokluDogruKosesi a, CokluDogruKosesi b) => new KoseDogrusu
            {
                Ax = a.X, Ay = a.Y, Az = a.Z, Bx = b.X, By = b.Y, Bz = b.Z
            };

            private static Action<double, double, double> Yazici(CokluDogruKosesi k) =>
                (x, y, z) => { k.X = x; k.Y = y; k.Z = z; };

            /// <summary>
            /// This returns the squared distance, which is enough because it is used only for the
            /// comparison above.
            /// </summary>
            private static double ParcayaUzaklik(double x, double y, CokluDogruKosesi a, CokluDogruKosesi b)
            {
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double uzun = dx * dx + dy * dy;
                double t = uzun < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((x - a.X) * dx + (y - a.Y) * dy) / uzun));
                double ex = a.X + t * dx - x, ey = a.Y + t * dy - y;
                return ex * ex + ey * ey;
            }

            /// <summary>
            /// B moves when the join point lies beyond the click along A→B; otherwise A moves. For
            /// example, with the click at 0.8, a join at 1.4 moves B, while a join at 0.3 moves A
            /// and drops the part on the other side of the click.
            /// </summary>
            private bool SonaTasinir(double t) => BasaYaz == null || t > Tiklanan;

            /// <summary>
            /// Moving B needs a writer and t &gt; 0, so B cannot land on or behind A. Moving A
            /// needs t &lt; 1, so A cannot reach or pass B.
            /// </summary>
            public bool Uygulanabilir(double t) => SonaTasinir(t) ? SonaYaz != null && t > 1e-9 : t < 1 - 1e-9;

            public void Uygula(double t)
            {
                // The join point is interpolated in 3D with the same t, so Z follows the segment.
                double x = Ax + t * (Bx - Ax), y = Ay + t * (By - Ay), z = Az + t * (Bz - Az);
                if (SonaTasinir(t)) SonaYaz(x, y, z);
                else BasaYaz(x, y, z);
            }
        }
        /// <summary>Nesneyi ofsetle paralel bir kopyasına çevirir. Desteklenmeyen nesnelerde null.</summary>
        public static CizimNesnesi Paralel(CizimNesnesi nesne, double mesafe, double tarafX, double tarafY)
        {
            // The result is a new object. Unsupported types, a zero offset side or collapsed
            // geometry return null.
            CizimNesnesi yeni = null;
            switch (nesne)
            {
                case CizgiNesnesi c:
                    {
                        double dx = c.BitisX - c.BaslangicX, dy = c.BitisY - c.BaslangicY;
                        double uzun = Math.Sqrt(dx * dx + dy * dy);
                        if (uzun < 1e-12) return null;
                        // Taraf: tanımlanan noktanın doğrunun hangi yanına denk geldiği.
                        int taraf = Math.Sign(dx * (tarafY - c.BaslangicY) - dy * (tarafX - c.BaslangicX));
                        if (taraf == 0) return null;
                        // (−dy, dx)/length is the left unit normal, so the side sign flips it when
                        // needed. For example, for (0,0)–(10,0) with side point (5,3), taraf = 1
                        // and the offset is (0, mesafe).
                        double nx = -dy / uzun * mesafe * taraf, ny = dx / uzun * mesafe * taraf;
                        yeni = new CizgiNesnesi
                        {
                            BaslangicX = c.BaslangicX + nx, BaslangicY = c.BaslangicY + ny, BaslangicZ = c.BaslangicZ,
                            BitisX = c.BitisX + nx, BitisY = c.BitisY + ny, BitisZ = c.BitisZ
                        };
                        break;
                    }

                case DaireNesnesi dd:
                    {
                        // A side point outside the circle grows the radius and one inside shrinks
                        // it. A radius that becomes zero or negative returns null.
                        bool disarida = Math.Sqrt(Math.Pow(tarafX - dd.MerkezX, 2) + Math.Pow(tarafY - dd.MerkezY, 2)) > dd.Yaricap;
                        double r = dd.Yaricap + (disarida ? mesafe : -mesafe);
                        if (r <= 1e-9) return null;
                        yeni = new DaireNesnesi { MerkezX = dd.MerkezX, MerkezY = dd.MerkezY, MerkezZ = dd.MerkezZ, Yaricap = r };
                        break;
                    }

                case YayNesnesi yx:
                    {
                        // An arc keeps its center and angles, and only its radius changes, chosen
                        // by the side point as for circles.
                        bool disarida = Math.Sqrt(Math.Pow(tarafX - yx.MerkezX, 2) + Math.Pow(tarafY - yx.MerkezY, 2)) > yx.Yaricap;
                        double r = yx.Yaricap + (disarida ? mesafe : -mesafe);
                        if (r <= 1e-9) return null;
                        yeni = new YayNesnesi
                        {
                            MerkezX = yx.MerkezX, MerkezY = yx.MerkezY, MerkezZ = yx.MerkezZ, Yaricap = r,
                            BaslangicAcisi = yx.BaslangicAcisi, BitisAcisi = yx.BitisAcisi
                        };
                        break;
                    }

                case CokluDogruNesnesi cdg:
                    yeni = CokluDogruParaleli(cdg, mesafe, tarafX, tarafY);
                    break;

                case SplineNesnesi sp:
                    yeni = CokluDogruParaleli(sp.CokluDogruyaCevir(), mesafe, tarafX, tarafY);
                    break;

                case GuzergahNesnesi gz:
                    // A route is offset through its polyline form, so the result is a polyline and
                    // not a route.
                    CokluDogruNesnesi cgd = GuzergahiCokluDogruyaCevir(gz);
                    yeni = cgd == null ? null : CokluDogruParaleli(cgd, mesafe, tarafX, tarafY);
                    break;
            }

            if (yeni != null)
            {
                // Only layer, color and line weight are copied to the offset object.
                yeni.Tabaka = nesne.Tabaka;
                yeni.OzelRenk = nesne.OzelRenk;
                yeni.CizgiKalinligi = nesne.CizgiKalinligi;
            }
            return yeni;
        }

        /// <summary>Güzergahı (doğru, kurp, spiral) aynı yolu izleyen bir çokludoğruya çevirir. Parçası yoksa null.</summary>
        public static CokluDogruNesnesi GuzergahiCokluDogruyaCevir(GuzergahNesnesi g)
        {
            // Each part adds its start vertex, and the final end point is appended after the loop.
            if (g.Parcalar.Count == 0) return null;
            CokluDogruNesnesi cd = new CokluDogruNesnesi();
            foreach (GuzergahParcasi pr in g.Parcalar)
            {
                if (pr.Tip == GuzergahParcaTipi.Spiral)
                {
                    // Spiral parçalar örnek noktalarıyla düz köşeler olarak eklenir.
                    for (int i = 0; i + 1 < pr.OrnekX.Length; i++)
                        cd.Koseler.Add(new CokluDogruKosesi { X = pr.OrnekX[i], Y = pr.OrnekY[i] });
                    continue;
                }
                // Kurp parçaları bulge ile, doğrular düz köşe olarak temsil edilir.
                double bulge = pr.Tip == GuzergahParcaTipi.Kurp
                    ? (pr.Yon == DonusYonu.Sol ? 1 : -1) * Math.Tan(pr.Uzunluk / pr.YaricapBaslangic / 4)
                    : 0;
                cd.Koseler.Add(new CokluDogruKosesi { X = pr.BaslangicX, Y = pr.BaslangicY, Bulge = bulge });
            }
            // The last part's end point closes the vertex chain with a bulge of 0.
            GuzergahParcasi son = g.Parcalar[g.Parcalar.Count - 1];
            cd.Koseler.Add(new CokluDogruKosesi { X = son.BitisX, Y = son.BitisY });
            return cd;
        }

        /// <summary>Çokludoğru köşelerini (bulge'leriyle) güzergah parçalarına aktarır.</summary>
        public static void CokluDogruyuGuzergahaCevir(CokluDogruNesnesi cd, GuzergahNesnesi g)
        {
            // A copy of the vertex list is used so a closed polyline can get its closing vertex
            // without changing cd.
            List<CokluDogruKosesi> koseler = cd.Koseler.ToList();
            if (cd.Kapali && koseler.Count > 1)
                koseler.Add(new CokluDogruKosesi { X = koseler[0].X, Y = koseler[0].Y, Z = koseler[0].Z });

            List<GuzergahParcasi> parcalar = new List<GuzergahParcasi>();
            double? oncekiAcisi = null;
            for (int i = 0; i + 1 < koseler.Count; i++)
            {
                CokluDogruKosesi a = koseler[i], b = koseler[i + 1];
                double uzunluk = Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2));
                // Zero-length segments are skipped, so repeated vertices produce no parts.
                if (uzunluk < 1e-9) continue;
                double akimAcisi = Math.Atan2(b.Y - a.Y, b.X - a.X);
                GuzergahParcasi parca;
                double baslangicAcisi, bitisAcisi;
                if (Math.Abs(a.Bulge) < 1e-9)
                {
                    parca = new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = uzunluk };
                    baslangicAcisi = bitisAcisi = akimAcisi;
                }
                else
                {
                    // These formulas invert bulge = tan(sweep/4). For example, a bulge of 1 on a
                    // chord of 10 gives a sweep of π, a radius of 10·2/4 = 5, and a curve length
                    // of 5π.
                    double supurme = 4 * Math.Atan(a.Bulge);
                    double yaricap = uzunluk * (1 + a.Bulge * a.Bulge) / (4 * Math.Abs(a.Bulge));
                    parca = new GuzergahParcasi
                    {
                        Tip = GuzergahParcaTipi.Kurp,
                        Uzunluk = yaricap * Math.Abs(supurme),
                        YaricapBaslangic = yaricap, YaricapBitis = yaricap,
                        Yon = supurme > 0 ? DonusYonu.Sol : DonusYonu.Sag
                    };
                    // The tangent headings at the arc ends differ from the chord direction by half
                    // the sweep, one on each side.
                    baslangicAcisi = akimAcisi - supurme / 2;
                    bitisAcisi = akimAcisi + supurme / 2;
                }
                if (oncekiAcisi == null)
                {
                    // The first kept segment sets the route's start point and initial heading
                    // instead of a kink angle.
                    g.BaslangicX = a.X; g.BaslangicY = a.Y;
                    g.BaslangicAcisi = baslangicAcisi;
                }
                else
                {
                    // The kink angle is the change from the previous part's end heading to this
                    // part's start heading, wrapped into (−π, π]. Values below 1e-9 are snapped to
                    // 0.
                    double kirik = baslangicAcisi - oncekiAcisi.Value;
                    while (kirik > Math.PI) kirik -= 2 * Math.PI;
                    while (kirik <= -Math.PI) kirik += 2 * Math.PI;
                    parca.KirikAcisi = Math.Abs(kirik) < 1e-9 ? 0 : kirik;
                }
                oncekiAcisi = bitisAcisi;
                parcalar.Add(parca);
            }

            // The parts are replaced first, and Hesapla is called only after they are all in
            // place.
            g.Parcalar.Clear();
            g.Parcalar.AddRange(parcalar);
            g.Hesapla();
        }

        /// <summary>Nesneyi doğru/yay/açık çokludoğru köşe listesine çevirir (birleştirme için). Desteklenmezse null.</summary>
        private static List<CokluDogruKosesi> KoseListesi(CizimNesnesi nesne)
        {
            // Vertex lists feed CokluDogruyaBirlestir. Null marks objects that cannot be joined.
            switch (nesne)
            {
                case CizgiNesnesi c:
                    return new List<CokluDogruKosesi>
                    {
                        new CokluDogruKosesi { X = c.BaslangicX, Y = c.BaslangicY, Z = c.BaslangicZ },
                        new CokluDogruKosesi { X = c.BitisX, Y = c.BitisY, Z = c.BitisZ }
                    };

                case YayNesnesi yy:
                    {
                        // The arc's endpoints come from its primitive. tan(sweep/4) turns the
                        // sweep back into a bulge on the start vertex.
                        Primitif yay = Primitifler(yy)[0];
                        return new List<CokluDogruKosesi>
                        {
                            new CokluDogruKosesi { X = yay.X1, Y = yay.Y1, Z = yy.MerkezZ, Bulge = Math.Tan(yay.Supurme / 4) },
                            new CokluDogruKosesi { X = yay.X2, Y = yay.Y2, Z = yy.MerkezZ }
                        };
                    }

                // Closed polylines have no free ends, so they are excluded from joining.
                case CokluDogruNesnesi cd when cd.Kapali:
                    return null;
                case CokluDogruNesnesi cd:
                    // The vertices are copied with Kopyala so that chaining does not change the
                    // source polyline.
                    return cd.Koseler.Select(k => k.Kopyala()).ToList();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Çokludoğrunun, tıklanan noktanın bulunduğu tarafta verilen mesafedeki paralelini üretir.
        /// Doğru parçaları kaydırılır, yayların yarıçapı değiştirilir. Oluşturulamazsa null döner.
        /// </summary>
        private static CokluDogruNesnesi CokluDogruParaleli(CokluDogruNesnesi cd, double mesafe,
                                                            double tarafX, double tarafY)
        {
            // A polyline with no segments cannot be offset.
            int parcaSayisi = cd.ParcaSayisi;
            if (parcaSayisi == 0) return null;

            // The segment nearest the side point is found by sampling every segment into 64 points
            // and measuring the distance to each chord.
            int tikParcasi = 0;
            double enYakinMesafe = double.MaxValue;
            for (int i = 0; i < parcaSayisi; i++)
            {
                cd.ParcaUclari(i, out var a, out var b);
                List<double[]> noktalar = cd.ParcaNoktalari(i, 64);
                for (int k = 0; k + 1 < noktalar.Count; k++)
                {
                    double u = NoktaParcaUzakligi(tarafX, tarafY, noktalar[k][0], noktalar[k][1], noktalar[k + 1][0], noktalar[k + 1][1]);
                    if (u < enYakinMesafe)
                    {
                        enYakinMesafe = u;
                        tikParcasi = i;
                    }
                }
            }
            // Within that segment, the nearest sampled step gives the local tangent direction used
            // to decide the side.
            List<double[]> tikParca = cd.ParcaNoktalari(tikParcasi, 64);
            int tikAdimi = 0;
            double enYakinAdim = double.MaxValue;
            for (int k = 0; k + 1 < tikParca.Count; k++)
            {
                double u = NoktaParcaUzakligi(tarafX, tarafY, tikParca[k][0], tikParca[k][1], tikParca[k + 1][0], tikParca[k + 1][1]);
                if (u < enYakinAdim) { enYakinAdim = u; tikAdimi = k; }
            }

            // Taraf: tıklanan noktanın, en yakın parçanın sol mu sağ tarafında olduğu.
            double teg2x = tikParca[tikAdimi + 1][0] - tikParca[tikAdimi][0];
            double teg2y = tikParca[tikAdimi + 1][1] - tikParca[tikAdimi][1];
            // The same left/right cross-product test as for lines: +1 means left of the travel
            // direction, and a point on the path returns null.
            double taraf = Math.Sign(teg2x * (tarafY - tikParca[tikAdimi][1]) - teg2y * (tarafX - tikParca[tikAdimi][0]));
            if (taraf == 0) return null;
            // mesafe2 is the signed offset. Positive values shift to the left of the travel
            // direction.
            double mesafe2 = mesafe * taraf;

            double[][] baslar = new double[parcaSayisi][];
            double[][] bitisler = new double[parcaSayisi][];
            double[] bulgeler = new double[parcaSayisi];
            for (int i = 0; i < parcaSayisi; i++)
            {
                cd.ParcaUclari(i, out var a, out var b);
                bulgeler[i] = a.Bulge;
                // Straight segments are shifted along their left unit normal, and each vertex
                // keeps its own Z.
                if (Math.Abs(a.Bulge) < 1e-9)
                {
                    double dx = b.X - a.X, dy = b.Y - a.Y, u = Math.Sqrt(dx * dx + dy * dy);
                    if (u < 1e-12) return null;
                    double nx = -dy / u * mesafe2, ny = dx / u * mesafe2;
                    baslar[i] = new[] { a.X + nx, a.Y + ny, a.Z };
                    bitisler[i] = new[] { b.X + nx, b.Y + ny, b.Z };
                }
                else
                {
                    CokluDogruNesnesi.YayBilgisi(a, b, out double mx, out double my, out double r,
                        out double baslangicAcisi, out double supurme);
                    // A counterclockwise arc (positive sweep) has its center on the left, so a
                    // positive left offset shrinks the radius. For example, r = 10 with mesafe2 =
                    // +2 gives 8, and a clockwise arc gives 12.
                    double pr = r - mesafe2 * Math.Sign(supurme);
                    // An offset that collapses the arc returns null for the whole polyline.
                    if (pr <= 1e-9) return null;
                    baslar[i] = new[] { mx + pr * Math.Cos(baslangicAcisi), my + pr * Math.Sin(baslangicAcisi), a.Z };
                    bitisler[i] = new[] { mx + pr * Math.Cos(baslangicAcisi + supurme), my + pr * Math.Sin(baslangicAcisi + supurme), b.Z };
                }
            }

            // The offset segments are joined back into vertices. Each joined vertex takes the
            // bulge of the segment that leaves it.
            CokluDogruNesnesi sonuc = new CokluDogruNesnesi { Kapali = cd.Kapali };
            if (cd.Kapali)
            {
                // For a closed polyline each vertex joins the previous segment, wrapping around
                // with the modulo, to the current one.
                for (int i = 0; i < parcaSayisi; i++)
                {
                    double[] ara;
                    double[] baslangic = KoseBirlesimi((i - 1 + parcaSayisi) % parcaSayisi, i, out ara);
                    if (ara != null) { KoseEkle(baslangic, 0); KoseEkle(ara, bulgeler[i]); }
                    else KoseEkle(baslangic, bulgeler[i]);
                }
            }
            else
            {
                // For an open polyline the first start and last end are kept as they are, and only
                // the inner corners are joined.
                KoseEkle(baslar[0], bulgeler[0]);
                for (int ix = 0; ix < parcaSayisi - 1; ix++)
                {
                    double[] ara;
                    double[] baslangic = KoseBirlesimi(ix, ix + 1, out ara);
                    if (ara != null) { KoseEkle(baslangic, 0); KoseEkle(ara, bulgeler[ix + 1]); }
                    else KoseEkle(baslangic, bulgeler[ix + 1]);
                }
                KoseEkle(bitisler[parcaSayisi - 1], 0);
            }
            return sonuc;

            void KoseEkle(double[] nokta, double bulge)
            {
                sonuc.Koseler.Add(new CokluDogruKosesi { X = nokta[0], Y = nokta[1], Z = nokta[2], Bulge = bulge });
            }

            // Two straight neighbours meet where their offset lines cross, and parallel neighbours
            // use the previous end. When an arc is involved, coinciding ends merge. Otherwise both
            // ends are kept, and the first gets bulge 0 so a straight gap segment bridges them.
            double[] KoseBirlesimi(int onceki, int sonraki, out double[] ara)
            {
                ara = null;
                if (Math.Abs(bulgeler[onceki]) < 1e-9 && Math.Abs(bulgeler[sonraki]) < 1e-9)
                {
                    // İki düz parça: köşe, kaydırılmış iki doğrunun kesişim noktasıdır.
                    double ax = baslar[onceki][0], ay = baslar[onceki][1], bx = bitisler[onceki][0], by = bitisler[onceki][1];
                    double cx = baslar[sonraki][0], cy = baslar[sonraki][1], dx = bitisler[sonraki][0], dy = bitisler[sonraki][1];
                    double dxa = bx - ax, dya = by - ay, dxb = dx - cx, dyb = dy - cy;
                    double payda = dxa * dyb - dya * dxb;
                    if (Math.Abs(payda) > 1e-12)
                    {
                        double t = ((cx - ax) * dyb - (cy - ay) * dxb) / payda;
                        return new[] { ax + t * dxa, ay + t * dya, bitisler[onceki][2] };
                    }
                    return bitisler[onceki];
                }
                // Uçlar çakışıyorsa doğrudan birleştirilir.
                if (Math.Abs(bitisler[onceki][0] - baslar[sonraki][0]) < 1e-6 &&
                    Math.Abs(bitisler[onceki][1] - baslar[sonraki][1]) < 1e-6) return bitisler[onceki];
                // Aksi halde iki uç ayrı köşe olarak eklenir; aralarında düz bir parça kalır.
                ara = baslar[sonraki];
                return bitisler[onceki];
            }
        }

        /// <summary>Uçları çakışan doğru/yay/açık çokludoğru nesnelerini (kapalı olabilen) çokludoğrularda birleştirir.</summary>
        public static List<CokluDogruNesnesi> CokluDogruyaBirlestir(List<CizimNesnesi> nesneler,
                                                                    out List<CizimNesnesi> kullanilanlar)
        {
            // Ends match within 1e-3 in X and Y only; Z is ignored.
            bool Ayni(CokluDogruKosesi s, CokluDogruKosesi t) =>
                Math.Abs(s.X - t.X) <= 1e-3 && Math.Abs(s.Y - t.Y) <= 1e-3;

            kullanilanlar = new List<CizimNesnesi>();
            var adaylar = new List<KeyValuePair<CizimNesnesi, List<CokluDogruKosesi>>>();
            foreach (CizimNesnesi nesne in nesneler)
            {
                // Only supported objects with at least two vertices become candidates.
                List<CokluDogruKosesi> k = KoseListesi(nesne);
                if (k != null && k.Count >= 2) adaylar.Add(new KeyValuePair<CizimNesnesi, List<CokluDogruKosesi>>(nesne, k));
            }

            bool[] tuketildi = new bool[adaylar.Count];
            var sonuclar = new List<CokluDogruNesnesi>();
            // Each unconsumed candidate starts a chain. Passes over all candidates repeat until
            // one adds nothing, so every candidate ends up in exactly one result, even a lone
            // line.
            for (int i = 0; i < adaylar.Count; i++)
            {
                if (tuketildi[i]) continue;
                tuketildi[i] = true;
                List<CokluDogruKosesi> zincir = adaylar[i].Value.Select(k => k.Kopyala()).ToList();
                CizimNesnesi ilk = adaylar[i].Key;
                kullanilanlar.Add(ilk);

                bool ekendi = true;
                while (ekendi)
                {
                    ekendi = false;
                    for (int j = 0; j < adaylar.Count; j++)
                    {
                        if (tuketildi[j]) continue;
                        List<CokluDogruKosesi> k = adaylar[j].Value;
                        List<CokluDogruKosesi> ekle = null;
                        bool sona = true;
                        // There are four ways to attach: chain end to the piece's start, chain end
                        // to its end (piece reversed), chain start to its end, and chain start to
                        // its start (piece reversed).
                        if (Ayni(zincir[zincir.Count - 1], k[0])) ekle = k;
                        else if (Ayni(zincir[zincir.Count - 1], k[k.Count - 1])) ekle = TersCevir(k);
                        else if (Ayni(zincir[0], k[k.Count - 1])) { ekle = k; sona = false; }
                        else if (Ayni(zincir[0], k[0])) { ekle = TersCevir(k); sona = false; }
                        if (ekle == null) continue;
                        List<CokluDogruKosesi> e = ekle.Select(km => km.Kopyala()).ToList();
                        if (sona)
                        {
                            // When appending, the shared vertex takes the bulge of the piece's
                            // first segment, and the piece's duplicate first vertex is dropped.
                            zincir[zincir.Count - 1].Bulge = e[0].Bulge;
                            zincir.AddRange(e.Skip(1));
                        }
                        else
                        {
                            // When prepending, the piece's last vertex duplicates the chain start
                            // and is dropped. The vertex before it already carries the bulge of
                            // the segment into the chain.
                            e.RemoveAt(e.Count - 1);
                            zincir.InsertRange(0, e);
                        }
                        tuketildi[j] = true;
                        kullanilanlar.Add(adaylar[j].Key);
                        ekendi = true;
                    }
                }

                // The result takes layer and color from the object that started the chain.
                CokluDogruNesnesi sonuc = new CokluDogruNesnesi { Tabaka = ilk.Tabaka, OzelRenk = ilk.OzelRenk };
                // A chain with at least three vertices whose ends meet is closed. The duplicate
                // last vertex is removed, and the new last vertex's bulge describes the closing
                // segment.
                if (zincir.Count >= 3 && Ayni(zincir[0], zincir[zincir.Count - 1]))
                {
                    zincir.RemoveAt(zincir.Count - 1);
                    sonuc.Kapali = true;
                }
                // An open chain's last vertex has no outgoing segment, so its bulge is cleared; a
                // closed chain keeps it.
                zincir[zincir.Count - 1].Bulge = sonuc.Kapali ? zincir[zincir.Count - 1].Bulge : 0;
                sonuc.Koseler.AddRange(zincir);
                sonuclar.Add(sonuc);
            }
            return sonuclar;
        }

        /// <summary>Bir çokludoğru nesnesini ters çevirir.</summary>
        public static void CokluDogruyuTersCevir(CokluDogruNesnesi cd)
        {
            // For a closed polyline, a copy of the first vertex is appended so the closing
            // segment's bulge moves with the reversal, and the duplicate is removed afterwards.
            // For example, [A,B,C] becomes [A,C,B] with A carrying −bulge(C).
            List<CokluDogruKosesi> liste = cd.Koseler.ToList();
            if (cd.Kapali && liste.Count > 1)
            {
                liste.Add(liste[0].Kopyala());
                List<CokluDogruKosesi> ters = TersCevir(liste);
                ters.RemoveAt(ters.Count - 1);
                cd.Koseler.Clear();
                cd.Koseler.AddRange(ters);
            }
            else
            {
                cd.Koseler.Clear();
                cd.Koseler.AddRange(TersCevir(liste));
            }
        }

        /// <summary>
        /// Each new vertex takes the negated bulge of the original vertex before it, because that
        /// segment now runs the other way. The original first vertex ends up last with bulge 0. For
        /// example, [A(0.5), B(0)] becomes [B(−0.5), A(0)].
        /// </summary>
        private static List<CokluDogruKosesi> TersCevir(List<CokluDogruKosesi> koseler)
        {
            List<CokluDogruKosesi> liste = new List<CokluDogruKosesi>();
            for (int i = koseler.Count - 1; i >= 0; i--)
            {
                CokluDogruKosesi k = koseler[i].Kopyala();
                k.Bulge = i > 0 ? -koseler[i - 1].Bulge : 0;
                liste.Add(k);
            }
            return liste;
        }
    }
}
