// Stand-in for the ACadSharp library: the entities the program reads (MULTILEADER, SPLINE).
using System;
using System.Collections.Generic;
using System.Linq;
using ACadSharp.Objects;
using ACadSharp.Tables;
using CSMath;

namespace ACadSharp.Entities
{
    public abstract class Entity : CadObject
    {
        public Layer Layer { get; set; }
    }

    public class MultiLeader : Entity
    {
        public MultiLeaderObjectContextData ContextData { get; set; } = new MultiLeaderObjectContextData();
        public MultiLeaderStyle Style { get; set; }
        public double ArrowheadSize { get; set; }
        /// <summary>The arrowhead block; null for the default closed filled arrow.</summary>
        public BlockRecord Arrowhead { get; set; }
        public bool EnableLanding { get; set; }
    }

    public class Spline : Entity
    {
        public List<XYZ> ControlPoints { get; } = new List<XYZ>();
        public List<XYZ> FitPoints { get; } = new List<XYZ>();
        public List<double> Weights { get; } = new List<double>();
        public List<double> Knots { get; } = new List<double>();
        public int Degree { get; set; }

        /// <summary>True when there are as many knots as control points + degree + 1.</summary>
        public bool HasValidKnotCount => Knots.Count == ControlPoints.Count + Degree + 1;

        /// <summary>
        /// Replaces the control points with those of the B-spline (degree 3, or lower when there are few
        /// points) that passes through the fit points: chord-length parameters, clamped averaged knots.
        /// The precision argument is not used by this stand-in. False when the fit points give no curve.
        /// </summary>
        public bool UpdateFromFitPoints(uint precision)
        {
            int n = FitPoints.Count, p = Math.Min(Degree > 0 ? Degree : 3, n - 1);
            if (p < 1) return false;
            double[] u = new double[n];
            for (int i = 1; i < n; i++)
                u[i] = u[i - 1] + Math.Sqrt(Math.Pow(FitPoints[i].X - FitPoints[i - 1].X, 2) + Math.Pow(FitPoints[i].Y - FitPoints[i - 1].Y, 2) + Math.Pow(FitPoints[i].Z - FitPoints[i - 1].Z, 2));
            if (u[n - 1] <= 0) return false;
            for (int i = 1; i < n; i++) u[i] /= u[n - 1];
            double[] t = new double[n + p + 1];
            for (int j = 0; j <= p; j++) t[n + j] = 1;
            for (int j = 1; j < n - p; j++) t[j + p] = u.Skip(j).Take(p).Average();

            // Banded system N(u_i) * P = Q_i (bandwidth p), solved without pivoting (the matrix is totally positive).
            double[,] a = new double[n, 2 * p + 1];
            double[][] q = new double[n][];
            for (int i = 0; i < n; i++)
            {
                int span = Math.Min(Math.Max(Array.FindLastIndex(t, k => k <= u[i]), p), n - 1);
                double[] nb = Bazlar(t, span, u[i], p);
                for (int k = 0; k <= p; k++) a[i, span - p + k - i + p] = nb[k];
                q[i] = new[] { FitPoints[i].X, FitPoints[i].Y, FitPoints[i].Z };
            }
            for (int k = 0; k < n; k++)
                for (int i = k + 1; i <= Math.Min(n - 1, k + p); i++)
                {
                    if (a[k, p] == 0) return false;
                    double f = a[i, k - i + p] / a[k, p];
                    for (int j = k; j <= Math.Min(n - 1, k + p); j++) a[i, j - i + p] -= f * a[k, j - k + p];
                    for (int e = 0; e < 3; e++) q[i][e] -= f * q[k][e];
                }
            for (int i = n - 1; i >= 0; i--)
                for (int e = 0; e < 3; e++)
                {
                    for (int j = i + 1; j <= Math.Min(n - 1, i + p); j++) q[i][e] -= a[i, j - i + p] * q[j][e];
                    q[i][e] /= a[i, p];
                }

            Degree = p;
            ControlPoints.Clear();
            ControlPoints.AddRange(q.Select(v => new XYZ { X = v[0], Y = v[1], Z = v[2] }));
            Knots.Clear();
            Knots.AddRange(t);
            Weights.Clear();
            Weights.AddRange(Enumerable.Repeat(1d, n));
            return true;
        }

        /// <summary>The p+1 non-zero basis functions at u in the given knot span (Cox-de Boor).</summary>
        private static double[] Bazlar(double[] t, int span, double u, int p)
        {
            double[] n = new double[p + 1], sol = new double[p + 1], sag = new double[p + 1];
            n[0] = 1;
            for (int j = 1; j <= p; j++)
            {
                sol[j] = u - t[span + 1 - j];
                sag[j] = t[span + j] - u;
                double kalan = 0;
                for (int r = 0; r < j; r++)
                {
                    double temp = n[r] / (sag[r + 1] + sol[j - r]);
                    n[r] = kalan + sag[r + 1] * temp;
                    kalan = sol[j - r] * temp;
                }
                n[j] = kalan;
            }
            return n;
        }
    }
}
