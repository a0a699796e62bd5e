// Stand-in for the netDxf library: dimensions and leaders, and the lines, arrows and text of a dimension's block.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using netDxf.Blocks;
using netDxf.Tables;
using netDxf.Units;

namespace netDxf.Entities
{
    /// <summary>
    /// Draws block geometry only for linear, aligned, three-point angular, radial and diametric
    /// dimensions. Each of these passes its points to a new DimensionDrawing, which collects the
    /// lines, arc, arrows and text and stores the text middle in TextPosition. Unlike netDxf, an
    /// Angular2LineDimension gets no drawn geometry, since it keeps the empty base list, and it has
    /// no public constructor.
    /// </summary>
    public abstract class Dimension : EntityObject
    {
        internal Dimension(DimensionStyle style) { Style = style ?? DimensionStyle.Standard; }

        /// <summary>Anonymous block (*D...) that draws the dimension; Load reads it, Save makes one when it is missing.</summary>
        public Block Block { get; internal set; }
        /// <summary>Text in place of the measurement; "&lt;&gt;" inside it stands for the measurement.</summary>
        public string UserText { get; set; }
        public DimensionStyle Style { get; internal set; }

        /// <summary>Dimension type (group 70).</summary>
        internal abstract int TypeCode { get; }
        /// <summary>Middle point of the text (group 11); set by Load or while the block is drawn.</summary>
        internal Vector2 TextPosition { get; set; }
        /// <summary>Entities of the dimension block in world coordinates.</summary>
        internal virtual List<EntityObject> Geometry() => new List<EntityObject>();
    }

    public class LinearDimension : Dimension
    {
        public LinearDimension(Vector2 firstPoint, Vector2 secondPoint, double offset, double rotation, DimensionStyle style) : base(style)
        {
            FirstReferencePoint = firstPoint; SecondReferencePoint = secondPoint; Rotation = rotation;
            SetDimensionLinePosition(Vec.Add(Vec.Mid(firstPoint, secondPoint), Vec.Mul(Vec.Perp(Vec.Dir(rotation)), offset)));
        }

        internal LinearDimension(Vector2 firstPoint, Vector2 secondPoint, double rotation, Vector2 dimLinePosition, DimensionStyle style) : base(style)
        {
            FirstReferencePoint = firstPoint; SecondReferencePoint = secondPoint; Rotation = rotation; DimLinePosition = dimLinePosition;
        }

        /// <summary>
        /// The reference points and the rotation are fixed once built, whereas netDxf lets them be
        /// set after construction.
        /// </summary>
        public Vector2 FirstReferencePoint { get; }
        public Vector2 SecondReferencePoint { get; }
        /// <summary>Angle of the dimension line in degrees.</summary>
        public double Rotation { get; }
        /// <summary>Point of the dimension line across from the second reference point (group 10).</summary>
        public Vector2 DimLinePosition { get; private set; }

        /// <summary>Moves the dimension line so that it passes through <paramref name="point"/>.</summary>
        public void SetDimensionLinePosition(Vector2 point) => DimLinePosition = Vec.Foot(SecondReferencePoint, point, Vec.Dir(Rotation));

        internal override int TypeCode => 0;
        internal override List<EntityObject> Geometry() =>
            new DimensionDrawing(this).Linear(FirstReferencePoint, SecondReferencePoint, Vec.Dir(Rotation), DimLinePosition);
    }

    public class AlignedDimension : Dimension
    {
        public AlignedDimension(Vector2 firstPoint, Vector2 secondPoint, double offset, DimensionStyle style) : base(style)
        {
            if (Vector2.Distance(firstPoint, secondPoint) < 1e-12) throw new ArgumentException("The reference points of an aligned dimension must differ.");
            FirstReferencePoint = firstPoint; SecondReferencePoint = secondPoint;
            SetDimensionLinePosition(Vec.Add(Vec.Mid(firstPoint, secondPoint), Vec.Mul(Vec.Perp(Direction), offset)));
        }

        internal AlignedDimension(Vector2 firstPoint, Vector2 secondPoint, Vector2 dimLinePosition, DimensionStyle style) : base(style)
        {
            FirstReferencePoint = firstPoint; SecondReferencePoint = secondPoint; DimLinePosition = dimLinePosition;
        }

        public Vector2 FirstReferencePoint { get; }
        public Vector2 SecondReferencePoint { get; }
        public Vector2 DimLinePosition { get; private set; }
        private Vector2 Direction => Vec.Unit(Vec.Sub(SecondReferencePoint, FirstReferencePoint));

        public void SetDimensionLinePosition(Vector2 point) => DimLinePosition = Vec.Foot(SecondReferencePoint, point, Direction);

        internal override int TypeCode => 1;
        internal override List<EntityObject> Geometry() =>
            new DimensionDrawing(this).Linear(FirstReferencePoint, SecondReferencePoint, Direction, DimLinePosition);
    }

    /// <summary>Angle at CenterPoint from StartPoint to EndPoint; the arc passes through ArcDefinitionPoint.</summary>
    public class Angular3PointDimension : Dimension
    {
        public Angular3PointDimension(Vector2 centerPoint, Vector2 startPoint, Vector2 endPoint, double offset, DimensionStyle style) : base(style)
        {
            CenterPoint = centerPoint; StartPoint = startPoint; EndPoint = endPoint;
            double a1 = Vec.Angle(Vec.Sub(startPoint, centerPoint)), sweep = Vec.Norm360(Vec.Angle(Vec.Sub(endPoint, centerPoint)) - a1);
            ArcDefinitionPoint = Vec.Add(centerPoint, Vec.Mul(Vec.Dir(a1 + sweep / 2), offset));
        }

        internal Angular3PointDimension(Vector2 centerPoint, Vector2 startPoint, Vector2 endPoint, Vector2 arcPoint, DimensionStyle style) : base(style)
        {
            CenterPoint = centerPoint; StartPoint = startPoint; EndPoint = endPoint; ArcDefinitionPoint = arcPoint;
        }

        public Vector2 CenterPoint { get; }
        public Vector2 StartPoint { get; }
        public Vector2 EndPoint { get; }
        public Vector2 ArcDefinitionPoint { get; private set; }

        public void SetDimensionLinePosition(Vector2 point) => ArcDefinitionPoint = point;

        internal override int TypeCode => 5;
        internal override List<EntityObject> Geometry() => new DimensionDrawing(this).Angular(CenterPoint, StartPoint, EndPoint, ArcDefinitionPoint);
    }

    /// <summary>Angle between two lines; only read from files.</summary>
    public class Angular2LineDimension : Dimension
    {
        internal Angular2LineDimension(Vector2 startFirstLine, Vector2 endFirstLine, Vector2 startSecondLine, Vector2 endSecondLine,
                                       Vector2 arcPoint, DimensionStyle style) : base(style)
        {
            StartFirstLine = startFirstLine; EndFirstLine = endFirstLine; StartSecondLine = startSecondLine; EndSecondLine = endSecondLine;
            ArcDefinitionPoint = arcPoint;
        }

        public Vector2 StartFirstLine { get; }
        public Vector2 EndFirstLine { get; }
        public Vector2 StartSecondLine { get; }
        public Vector2 EndSecondLine { get; }
        public Vector2 ArcDefinitionPoint { get; }
        internal override int TypeCode => 2;
    }

    public class RadialDimension : Dimension
    {
        public RadialDimension(Vector2 centerPoint, Vector2 referencePoint, DimensionStyle style) : base(style)
        {
            CenterPoint = centerPoint; ReferencePoint = referencePoint;
        }

        public Vector2 CenterPoint { get; }
        /// <summary>Point on the circle.</summary>
        public Vector2 ReferencePoint { get; }
        internal override int TypeCode => 4;
        internal override List<EntityObject> Geometry() => new DimensionDrawing(this).Radial(CenterPoint, ReferencePoint, false);
    }

    public class DiametricDimension : Dimension
    {
        public DiametricDimension(Vector2 centerPoint, Vector2 referencePoint, DimensionStyle style) : base(style)
        {
            CenterPoint = centerPoint; ReferencePoint = referencePoint;
        }

        public Vector2 CenterPoint { get; }
        /// <summary>Point on the circle; the diameter runs through the center to the opposite point.</summary>
        public Vector2 ReferencePoint { get; }
        internal override int TypeCode => 3;
        internal override List<EntityObject> Geometry() => new DimensionDrawing(this).Radial(CenterPoint, ReferencePoint, true);
    }

    /// <summary>Leader line with an optional MText annotation at its last vertex.</summary>
    public class Leader : EntityObject
    {
        public Leader(IEnumerable<Vector2> vertexes, DimensionStyle style)
        {
            Vertexes = vertexes.ToList();
            if (Vertexes.Count < 2) throw new ArgumentException("A leader needs at least two vertexes.", nameof(vertexes));
            Style = style ?? DimensionStyle.Standard;
        }

        /// <summary>The annotation takes the text height and gap of the style and sits beside the last vertex.</summary>
        public Leader(string text, IEnumerable<Vector2> vertexes, DimensionStyle style) : this(vertexes, style)
        {
            Vector2 last = Vertexes[Vertexes.Count - 1], prev = Vertexes[Vertexes.Count - 2];
            bool right = last.X >= prev.X;
            double scale = Style.DimScaleOverall > 0 ? Style.DimScaleOverall : 1, gap = Style.TextOffset * scale;
            Annotation = new MText(text, new Vector3(last.X + (right ? gap : -gap), last.Y, 0), Style.TextHeight * scale)
            {
                AttachmentPoint = right ? MTextAttachmentPoint.MiddleLeft : MTextAttachmentPoint.MiddleRight
            };
            OwnsAnnotation = true;
        }

        public List<Vector2> Vertexes { get; }
        /// <summary>MText (or other entity) referenced by the leader (group 340).</summary>
        public EntityObject Annotation { get; internal set; }
        public DimensionStyle Style { get; internal set; }
        public bool HasHookline { get; set; }
        /// <summary>The annotation was made here, so it is saved with the leader's layer and color.</summary>
        internal bool OwnsAnnotation { get; }
    }

    internal static class Vec
    {
        internal static Vector2 Add(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        internal static Vector2 Sub(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        internal static Vector2 Mul(Vector2 a, double s) => new Vector2(a.X * s, a.Y * s);
        internal static Vector2 Mid(Vector2 a, Vector2 b) => new Vector2((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        internal static double Dot(Vector2 a, Vector2 b) => a.X * b.X + a.Y * b.Y;
        internal static double Length(Vector2 a) => Math.Sqrt(Dot(a, a));
        internal static Vector2 Unit(Vector2 a) => Mul(a, 1 / Length(a));
        internal static Vector2 Perp(Vector2 a) => new Vector2(-a.Y, a.X);
        internal static double Angle(Vector2 a) => Math.Atan2(a.Y, a.X) * 180 / Math.PI;
        internal static Vector2 Dir(double degrees) => new Vector2(Math.Cos(degrees * Math.PI / 180), Math.Sin(degrees * Math.PI / 180));
        internal static double Norm360(double degrees) => ((degrees % 360) + 360) % 360;
        /// <summary>Foot of <paramref name="p"/> on the line through <paramref name="through"/> with direction <paramref name="u"/>.</summary>
        internal static Vector2 Foot(Vector2 p, Vector2 through, Vector2 u)
        {
            Vector2 n = Perp(u);
            return Add(p, Mul(n, Dot(Sub(through, p), n)));
        }
        internal static Vector3 To3(Vector2 a) => new Vector3(a.X, a.Y, 0);
    }

    /// <summary>Draws a dimension the way its style says: extension lines, dimension line or arc, arrows and text.</summary>
    internal sealed class DimensionDrawing
    {
        private readonly Dimension dim;
        private readonly DimensionStyle style;
        private readonly double scale;
        private readonly List<EntityObject> items = new List<EntityObject>();

        internal DimensionDrawing(Dimension dimension)
        {
            dim = dimension;
            style = dimension.Style;
            scale = style.DimScaleOverall > 0 ? style.DimScaleOverall : 1;
        }

        internal List<EntityObject> Linear(Vector2 p1, Vector2 p2, Vector2 u, Vector2 dimLine)
        {
            Vector2 d1 = Vec.Foot(p1, dimLine, u), d2 = Vec.Foot(p2, dimLine, u);
            ExtensionLine(p1, d1);
            ExtensionLine(p2, d2);
            Line(d1, d2);
            Arrows(d1, d2);
            Text(Vec.Mid(d1, d2), Vec.Angle(u), Format(Math.Abs(Vec.Dot(Vec.Sub(p2, p1), u)), false, ""));
            return items;
        }

        internal List<EntityObject> Angular(Vector2 c, Vector2 start, Vector2 end, Vector2 arcPoint)
        {
            double a1 = Vec.Angle(Vec.Sub(start, c)), a2 = Vec.Angle(Vec.Sub(end, c)), r = Vector2.Distance(arcPoint, c);
            double sweep = Vec.Norm360(a2 - a1);
            if (Vec.Norm360(Vec.Angle(Vec.Sub(arcPoint, c)) - a1) > sweep)
            {
                // The arc point is on the other side: the angle runs from the end point to the start point.
                (a1, a2, start, end) = (a2, a1, end, start);
                sweep = 360 - sweep;
            }
            Vector2 e1 = Vec.Add(c, Vec.Mul(Vec.Dir(a1), r)), e2 = Vec.Add(c, Vec.Mul(Vec.Dir(a2), r));
            ExtensionLine(start, e1);
            ExtensionLine(end, e2);
            items.Add(new Arc(Vec.To3(c), r, a1, a2) { Color = AciColor.ByBlock });
            Arrow(e1, Vec.Dir(a1 - 90), style.DimArrow1);
            Arrow(e2, Vec.Dir(a2 + 90), style.DimArrow2);
            double am = a1 + sweep / 2;
            Text(Vec.Add(c, Vec.Mul(Vec.Dir(am), r)), am - 90, Format(sweep, true, ""));
            return items;
        }

        internal List<EntityObject> Radial(Vector2 c, Vector2 point, bool diameter)
        {
            Vector2 far = diameter ? Vec.Sub(Vec.Mul(c, 2), point) : c;
            Line(far, point);
            if (diameter) Arrows(far, point);
            else if (Vector2.Distance(c, point) > 0) Arrow(point, Vec.Unit(Vec.Sub(point, c)), style.DimArrow2);
            double r = Vector2.Distance(c, point);
            Text(Vec.Mid(far, point), Vec.Angle(Vec.Sub(point, c)), Format(diameter ? 2 * r : r, false, diameter ? "Ø" : "R"));
            return items;
        }

        private void Line(Vector2 a, Vector2 b) => items.Add(new Line(Vec.To3(a), Vec.To3(b)) { Color = AciColor.ByBlock });

        /// <summary>From the measured point, after the DIMEXO gap, to DIMEXE past the dimension line.</summary>
        private void ExtensionLine(Vector2 from, Vector2 to)
        {
            double length = Vector2.Distance(from, to);
            if (length < 1e-9) return;
            Vector2 u = Vec.Mul(Vec.Sub(to, from), 1 / length);
            Line(Vec.Add(from, Vec.Mul(u, style.ExtLineOffset * scale)), Vec.Add(to, Vec.Mul(u, style.ExtLineExtend * scale)));
        }

        private void Arrows(Vector2 a, Vector2 b)
        {
            if (Vector2.Distance(a, b) < 1e-9) return;
            Vector2 u = Vec.Unit(Vec.Sub(a, b));
            Arrow(a, u, style.DimArrow1);
            Arrow(b, Vec.Mul(u, -1), style.DimArrow2);
        }

        /// <summary>Arrow with its tip at <paramref name="tip"/> pointing along <paramref name="outward"/>.</summary>
        private void Arrow(Vector2 tip, Vector2 outward, Block arrow)
        {
            double size = style.ArrowSize * scale;
            if (size <= 0) return;
            if (arrow == null)
            {
                Vector2 back = Vec.Sub(tip, Vec.Mul(outward, size)), side = Vec.Mul(Vec.Perp(outward), size / 6);
                Vector2 left = Vec.Add(back, side), right = Vec.Sub(back, side);
                items.Add(new Solid(tip, left, right, right, 0) { Color = AciColor.ByBlock });
            }
            else if (arrow.Entities.Count > 0)
                items.Add(new Insert(arrow)
                {
                    Position = Vec.To3(tip), Scale = new Vector3(size, size, size), Rotation = Vec.Angle(outward), Color = AciColor.ByBlock
                });
        }

        /// <summary>Text along the given direction, turned to read from left or below, above or on the line.</summary>
        private void Text(Vector2 middle, double angle, string value)
        {
            angle = Vec.Norm360(angle);
            if (angle > 90 && angle <= 270) angle -= 180;
            double height = style.TextHeight * scale;
            if (style.TextVerticalPlacement == DimensionStyleTextVerticalPlacement.Above)
                middle = Vec.Add(middle, Vec.Mul(Vec.Dir(angle + 90), style.TextOffset * scale + height / 2));
            dim.TextPosition = middle;
            items.Add(new Text(value, Vec.To3(middle), height) { Rotation = angle, Alignment = TextAlignment.MiddleCenter, Color = AciColor.ByBlock });
        }

        /// <summary>
        /// Lengths always come out as plain decimals with LengthPrecision places, and angles as
        /// decimal degrees unless the style asks for gradians. netDxf also honours its other unit
        /// types, such as architectural, fractional, degrees-minutes-seconds and radians.
        /// </summary>
        private string Format(double value, bool angular, string lead)
        {
            string text;
            if (angular)
            {
                bool grad = style.DimAngularUnits == AngleUnitType.Gradians;
                text = Round(grad ? value / 0.9 : value, style.AngularPrecision) + (grad ? "g" : "°");
            }
            else text = lead + style.DimPrefix + Round(value * style.DimScaleLinear, style.LengthPrecision) + style.DimSuffix;
            return string.IsNullOrEmpty(dim.UserText) ? text : dim.UserText.Replace("<>", text);
        }

        private string Round(double value, int decimals) =>
            value.ToString("F" + Math.Max(0, decimals), CultureInfo.InvariantCulture).Replace('.', style.DecimalSeparator);
    }
}
