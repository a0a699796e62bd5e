/*
 * Checks the Delaunay triangulation of a small point set in three ways: it counts the triangles,
 * sums their areas and tests each triangle's circumcircle against every other point with a local
 * in-circle predicate.
 */
using System;
using System.Linq;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class DelaunayTestleri
    {
        // Kare ve merkezi: dört üçgen, alanlar kareyi örter, hiçbir nokta bir üçgenin çevrel çemberinin içinde değil.
        [Fact]
        public void KucukNoktaKumesiDelaunayUcgenlerineBolunur()
        {
            double[] x = { 0, 10, 10, 0, 5, 2 };
            double[] y = { 0, 0, 10, 10, 5, 7 };
            int[] u = Delaunay.Ucgenle(x, y);

            Assert.Equal(0, u.Length % 3);
            // Six points with four on the convex hull give 2·6 − 2 − 4 = 6 triangles.
            Assert.Equal(2 * x.Length - 2 - 4, u.Length / 3);   // 2n - 2 - (zarf köşe sayısı)
            double alan = 0;
            for (int t = 0; t < u.Length; t += 3)
            {
                int a = u[t], b = u[t + 1], c = u[t + 2];
                alan += Math.Abs((x[b] - x[a]) * (y[c] - y[a]) - (x[c] - x[a]) * (y[b] - y[a])) / 2;
                for (int p = 0; p < x.Length; p++)
                {
                    if (p == a || p == b || p == c) continue;
                    Assert.False(CemberIcinde(x, y, a, b, c, p), $"{p} noktası {a}-{b}-{c} üçgeninin çevrel çemberinde");
                }
            }
            Assert.Equal(100.0, alan, 6);
            // Two points cannot form a triangle, so an empty index array is expected.
            Assert.Empty(Delaunay.Ucgenle(new double[] { 0, 1 }, new double[] { 0, 1 }));
        }

        private static bool CemberIcinde(double[] x, double[] y, int a, int b, int c, int p)
        {
            double ax = x[a] - x[p], ay = y[a] - y[p], bx = x[b] - x[p], by = y[b] - y[p], cx = x[c] - x[p], cy = y[c] - y[p];
            double d = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
            double yon = (x[b] - x[a]) * (y[c] - y[a]) - (x[c] - x[a]) * (y[b] - y[a]);
            // With all points shifted by p, the determinant is positive for p inside when a-b-c is
            // counter-clockwise. Multiplying by the orientation sign makes the test hold for
            // either winding, and the 1e-9 margin lets a point lying exactly on a circumcircle
            // pass.
            return d * Math.Sign(yon) > 1e-9;
        }
    }
}
