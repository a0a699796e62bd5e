/*
 * Holds one named, coloured layer of a cross-section drawing as a list of two-point line segments,
 * and reports their smallest and largest X, giving 0 when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>Bir kesit katmanı ve onun çizgi parçaları.</summary>
    public class DxfKesitKatmani
    {
        public string Ad;
        public Color Renk;
        public DxfKatmanRolu Rol;

        public double MinX => Parcalar.Count == 0 ? 0 : Parcalar.Min(p => Math.Min(p[0].X, p[1].X));

        public double MaxX => Parcalar.Count == 0 ? 0 : Parcalar.Max(p => Math.Max(p[0].X, p[1].X));

        public readonly List<PointD[]> Parcalar = new List<PointD[]>();
    }
}
