/*
 * Builds a Delaunay triangulation by Bowyer–Watson insertion and returns vertex indices three per
 * triangle. Ucgenle centers the points and adds three distant helper vertices. It then inserts the
 * points in x-then-y order. For each point it removes the triangles whose circumcircle holds it,
 * keeps the cavity's unshared edges and joins each of them to the point as a new triangle.
 * UcgenOlustur supplies each triangle's circumcenter and squared radius for those tests.
 */
using System;
using System.Collections.Generic;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Nokta bulutu için Delaunay üçgenlemesi (Bowyer–Watson). Dönüş: üçgen köşe indisleri
    /// üçer üçer; süper üçgen köşesine bağlı üçgenler atılır.
    /// </summary>
    public static class Delaunay
    {
        /// <summary>
        /// A triangle as indices into the shifted coordinate arrays, plus its circumcenter (Mx, My)
        /// and squared circumradius R2, so containment tests need no square root.
        /// </summary>
        private struct Ucgen
        {
            public int A, B, C;
            public double Mx, My, R2;
        }

        public static int[] Ucgenle(double[] x, double[] y)
        {
            int n = x.Length;
            if (n < 3)
                return new int[0];

            double xmn = double.MaxValue, ymn = double.MaxValue, xmx = double.MinValue, ymx = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                if (x[i] < xmn) xmn = x[i];
                if (x[i] > xmx) xmx = x[i];
                if (y[i] < ymn) ymn = y[i];
                if (y[i] > ymx) ymx = y[i];
            }
            double cx = (xmn + xmx) / 2, cy = (ymn + ymx) / 2;
            // The floor keeps the helper triangle non-degenerate when every point coincides: one
            // repeated point gives span 1e-9 instead of 0.
            double span = Math.Max(Math.Max(xmx - xmn, ymx - ymn), 1e-9);
            var px = new double[n + 3];
            var py = new double[n + 3];
            for (int i = 0; i < n; i++)
            {
                // Shifting to the box center keeps the squared terms in UcgenOlustur smaller than
                // raw coordinates would.
                px[i] = x[i] - cx;
                py[i] = y[i] - cy;
            }

            // Indices n, n+1 and n+2 form a helper triangle scaled by span around the centered
            // points. Any output triangle touching them is dropped at the end.
            px[n] = -20 * span; py[n] = -1 * span;
            px[n + 1] = 0; py[n + 1] = 20 * span;
            px[n + 2] = 20 * span; py[n + 2] = -1 * span;

            int[] sira = new int[n];
            for (int i = 0; i < n; i++) sira[i] = i;
            // Sorting by x then y lets the loop retire triangles by x alone and places exact
            // duplicates next to each other.
            Array.Sort(sira, (a, b) => px[a].CompareTo(px[b]) is int c && c != 0 ? c : py[a].CompareTo(py[b]));

            var ucgenler = new List<Ucgen> { UcgenOlustur(px, py, n, n + 1, n + 2) };
            var bitti = new List<Ucgen>();
            var deligi = new List<int>();
            double eps = span * 1e-12;
            int oncekiX = -1;
            foreach (int p in sira)
            {
                // Only the last inserted point is compared, so a point within eps of it in both
                // coordinates is skipped.
                if (oncekiX >= 0 && Math.Abs(px[p] - px[oncekiX]) <= eps && Math.Abs(py[p] - py[oncekiX]) <= eps)
                    continue;
                oncekiX = p;
                deligi.Clear();
                for (int u = ucgenler.Count - 1; u >= 0; u--)
                {
                    var t = ucgenler[u];
                    double dx = px[p] - t.Mx;
                    // Every later point has x at least px[p], so a circle lying wholly to the left
                    // can never contain one. The triangle is final and leaves the active list.
                    if (dx > 0 && dx * dx > t.R2)
                    {
                        bitti.Add(t);
                        // Swap-with-last removal while walking backward is safe because the moved
                        // element came from a higher index that was already examined.
                        ucgenler[u] = ucgenler[ucgenler.Count - 1];
                        ucgenler.RemoveAt(ucgenler.Count - 1);
                        continue;
                    }
                    double dy = py[p] - t.My;
                    if (dx * dx + dy * dy > t.R2)
                        continue;
                    // Each removed triangle contributes its three edges as index pairs. An edge
                    // shared by two removed triangles lies inside the cavity.
                    deligi.Add(t.A); deligi.Add(t.B);
                    deligi.Add(t.B); deligi.Add(t.C);
                    deligi.Add(t.C); deligi.Add(t.A);
                    ucgenler[u] = ucgenler[ucgenler.Count - 1];
                    ucgenler.RemoveAt(ucgenler.Count - 1);
                }
                for (int i = 0; i < deligi.Count; i += 2)
                {
                    if (deligi[i] < 0)
                        continue;
                    bool paylasilan = false;
                    for (int j = i + 2; j < deligi.Count; j += 2)
                    {
                        if (deligi[j] < 0)
                            continue;
                        if ((deligi[i] == deligi[j] && deligi[i + 1] == deligi[j + 1])
                            || (deligi[i] == deligi[j + 1] && deligi[i + 1] == deligi[j]))
                        {
                            // Only the later copy is marked. The current edge is skipped through
                            // paylasilan, so a shared edge yields no new triangle.
                            deligi[j] = -1;
                            paylasilan = true;
                        }
                    }
                    if (!paylasilan)
                        ucgenler.Add(UcgenOlustur(px, py, deligi[i], deligi[i + 1], p));
                }
            }
            bitti.AddRange(ucgenler);
            var cikis = new List<int>(bitti.Count * 3);
            foreach (var t in bitti)
            {
                if (t.A < n && t.B < n && t.C < n)
                {
                    cikis.Add(t.A); cikis.Add(t.B); cikis.Add(t.C);
                }
            }
            return cikis.ToArray();
        }

        private static Ucgen UcgenOlustur(double[] px, double[] py, int a, int b, int c)
        {
            var t = new Ucgen { A = a, B = b, C = c };
            double x0 = px[a], y0 = py[a], x1 = px[b], y1 = py[b], x2 = px[c], y2 = py[c];
            double d = 2 * (x0 * (y1 - y2) + x1 * (y2 - y0) + x2 * (y0 - y1));
            // For collinear points d is near zero. R2 = MaxValue then puts every later point
            // inside the circle, so the triangle is removed at the next insertion and never
            // retired early.
            if (Math.Abs(d) < 1e-300)
            {
                t.Mx = x0; t.My = y0; t.R2 = double.MaxValue;
                return t;
            }
            double a0 = x0 * x0 + y0 * y0, a1 = x1 * x1 + y1 * y1, a2 = x2 * x2 + y2 * y2;
            // Example: (0,0), (2,0), (0,2) give d = 8 and a0, a1, a2 = 0, 4, 4, so Mx = 8/8 = 1,
            // My = 8/8 = 1 and R2 = 2.
            t.Mx = (a0 * (y1 - y2) + a1 * (y2 - y0) + a2 * (y0 - y1)) / d;
            t.My = (a0 * (x2 - x1) + a1 * (x0 - x2) + a2 * (x1 - x0)) / d;
            double dx = x0 - t.Mx, dy = y0 - t.My;
            t.R2 = dx * dx + dy * dy;
            return t;
        }
    }
}
