// Stand-in for the netDxf library: drawing entities (lines, texts, polylines, faces, splines, hatches, inserts, images).
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf.Blocks;
using netDxf.Objects;
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        public Layer Layer { get; set; } = new Layer("0", false);
        public AciColor Color { get; set; } = AciColor.ByLayer;
        public Lineweight Lineweight { get; set; } = Lineweight.ByLayer;
        public Linetype Linetype { get; set; } = Linetype.ByLayer;
        public double LinetypeScale { get; set; } = 1;
        public Transparency Transparency { get; set; }
        /// <summary>Extrusion direction (group 210); points of planar entities are in its object coordinate system.</summary>
        public Vector3 Normal { get; internal set; } = Ocs.UnitZ;
        /// <summary>Hexadecimal handle (group 5), given by Load and Save.</summary>
        public string Handle { get; internal set; }
        /// <summary>The block (model space or a block definition) that holds the entity.</summary>
        public Block Owner { get; internal set; }
    }

    public class Line : EntityObject
    {
        public Line(Vector3 startPoint, Vector3 endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public Vector3 StartPoint { get; }
        public Vector3 EndPoint { get; }
    }

    public class Point : EntityObject
    {
        public Point(Vector3 position) { Position = position; }
        public Vector3 Position { get; }
    }

    public class Circle : EntityObject
    {
        /// <summary>
        /// The radius is stored without a check, while netDxf rejects a radius of zero or less with
        /// an ArgumentOutOfRangeException, so a circle built here can fail with the library.
        /// </summary>
        public Circle(Vector3 center, double radius) { Center = center; Radius = radius; }
        public Vector3 Center { get; }
        public double Radius { get; }
    }

    /// <summary>Arc; the center is in world coordinates, the angles (degrees) in the object coordinate system.</summary>
    public class Arc : EntityObject
    {
        /// <summary>
        /// As with Circle, the radius is not checked here, while netDxf throws for a radius of zero
        /// or less.
        /// </summary>
        public Arc(Vector3 center, double radius, double startAngle, double endAngle)
        {
            Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle;
        }
        public Vector3 Center { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
    }

    public enum TextAlignment
    {
        TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight,
        BottomLeft, BottomCenter, BottomRight, BaselineLeft, BaselineCenter, BaselineRight
    }

    /// <summary>Single line text; Position is the alignment point.</summary>
    public class Text : EntityObject
    {
        public Text(string value, Vector3 position, double height) { Value = value; Position = position; Height = height; }
        public string Value { get; }
        public Vector3 Position { get; }
        public double Height { get; }
        public double Rotation { get; set; }
        public TextAlignment Alignment { get; set; } = TextAlignment.BaselineLeft;
    }

    /// <summary>Values are the DXF attachment point codes (group 71).</summary>
    public enum MTextAttachmentPoint
    {
        TopLeft = 1, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight
    }

    public class MText : EntityObject
    {
        internal MText(string value, Vector3 position, double height) { Value = value; Position = position; Height = height; }
        public string Value { get; }
        public Vector3 Position { get; }
        public double Height { get; }
        public double Rotation { get; internal set; }
        public MTextAttachmentPoint AttachmentPoint { get; internal set; } = MTextAttachmentPoint.TopLeft;
    }

    public class Polyline2DVertex
    {
        public Polyline2DVertex(double x, double y) : this(new Vector2(x, y), 0) { }
        public Polyline2DVertex(Vector2 position, double bulge) { Position = position; Bulge = bulge; }
        public Vector2 Position { get; }
        public double Bulge { get; }
    }

    /// <summary>Lightweight polyline (LWPOLYLINE); vertexes are in the object coordinate system at Elevation.</summary>
    public class Polyline2D : EntityObject
    {
        public Polyline2D(IEnumerable<Polyline2DVertex> vertexes, bool isClosed) { Vertexes = vertexes.ToList(); IsClosed = isClosed; }
        public List<Polyline2DVertex> Vertexes { get; }
        public bool IsClosed { get; }
        public double Elevation { get; set; }
    }

    /// <summary>3D polyline (POLYLINE with the 3D flag), vertexes in world coordinates.</summary>
    public class Polyline3D : EntityObject
    {
        public Polyline3D(IEnumerable<Vector3> vertexes, bool isClosed = false) { Vertexes = vertexes.ToList(); IsClosed = isClosed; }
        public List<Vector3> Vertexes { get; }
        public bool IsClosed { get; }
    }

    public class Face3D : EntityObject
    {
        public Face3D(Vector3 firstVertex, Vector3 secondVertex, Vector3 thirdVertex, Vector3 fourthVertex)
        {
            FirstVertex = firstVertex; SecondVertex = secondVertex; ThirdVertex = thirdVertex; FourthVertex = fourthVertex;
        }
        public Vector3 FirstVertex { get; }
        public Vector3 SecondVertex { get; }
        public Vector3 ThirdVertex { get; }
        public Vector3 FourthVertex { get; }
    }

    /// <summary>SOLID (filled triangle/quadrilateral) in the object coordinate system; vertexes in file order.</summary>
    public class Solid : EntityObject
    {
        internal Solid(Vector2 firstVertex, Vector2 secondVertex, Vector2 thirdVertex, Vector2 fourthVertex, double elevation)
        {
            FirstVertex = firstVertex; SecondVertex = secondVertex; ThirdVertex = thirdVertex; FourthVertex = fourthVertex; Elevation = elevation;
        }
        public Vector2 FirstVertex { get; }
        public Vector2 SecondVertex { get; }
        public Vector2 ThirdVertex { get; }
        public Vector2 FourthVertex { get; }
        public double Elevation { get; }
    }

    public class PolyfaceMeshFace
    {
        internal PolyfaceMeshFace(short[] vertexIndexes) { VertexIndexes = vertexIndexes; }
        /// <summary>1-based vertex numbers; negative for an invisible edge.</summary>
        public short[] VertexIndexes { get; }
    }

    public class PolyfaceMesh : EntityObject
    {
        internal PolyfaceMesh(Vector3[] vertexes, List<PolyfaceMeshFace> faces) { Vertexes = vertexes; Faces = faces; }
        public Vector3[] Vertexes { get; }
        public List<PolyfaceMeshFace> Faces { get; }
    }

    public class Spline : EntityObject
    {
        /// <summary>
        /// The arguments are stored as given, while netDxf checks the degree and the counts of
        /// control points, weights and knots against each other and throws when they do not fit.
        /// </summary>
        public Spline(IEnumerable<Vector3> controlPoints, IEnumerable<double> weights, IEnumerable<double> knots, short degree, bool closedPeriodic)
        {
            ControlPoints = controlPoints.ToArray();
            Weights = weights.ToArray();
            Knots = knots.ToArray();
            Degree = degree;
            IsClosedPeriodic = closedPeriodic;
        }
        public Vector3[] ControlPoints { get; }
        public double[] Weights { get; }
        public double[] Knots { get; }
        public short Degree { get; }
        public bool IsClosedPeriodic { get; }
    }

    public class HatchPattern
    {
        internal HatchPattern(string name) { Name = name; }
        internal string Name { get; }
        public static HatchPattern Solid => new HatchPattern("SOLID");
    }

    /// <summary>One loop of a hatch boundary, as edges in the object coordinate system of the hatch.</summary>
    public class HatchBoundaryPath
    {
        internal HatchBoundaryPath() { }

        /// <summary>The program builds loops from closed 2D polylines.</summary>
        public HatchBoundaryPath(IEnumerable<EntityObject> contour)
        {
            // Any entity other than Polyline2D throws here, while netDxf also turns lines, arcs,
            // circles, ellipses and splines of the contour into boundary edges.
            foreach (EntityObject e in contour)
            {
                if (!(e is Polyline2D p)) throw new ArgumentException("Only Polyline2D contours are supported.", nameof(contour));
                Edges.Add(new Polyline(p.Vertexes.Select(v => new Vector3(v.Position.X, v.Position.Y, v.Bulge)).ToArray(), p.IsClosed));
            }
        }

        public List<Edge> Edges { get; } = new List<Edge>();

        public abstract class Edge
        {
        }

        /// <summary>Polyline loop; Z of each vertex holds its bulge.</summary>
        public class Polyline : Edge
        {
            internal Polyline(Vector3[] vertexes, bool isClosed) { Vertexes = vertexes; IsClosed = isClosed; }
            public Vector3[] Vertexes { get; }
            public bool IsClosed { get; }
        }

        public class Line : Edge
        {
            internal Line(Vector2 start, Vector2 end) { Start = start; End = end; }
            public Vector2 Start { get; }
            public Vector2 End { get; }
        }

        public class Arc : Edge
        {
            internal Arc(Vector2 center, double radius, double startAngle, double endAngle, bool isCounterclockwise)
            {
                Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; IsCounterclockwise = isCounterclockwise;
            }
            public Vector2 Center { get; }
            public double Radius { get; }
            public double StartAngle { get; }
            public double EndAngle { get; }
            public bool IsCounterclockwise { get; }
        }
    }

    public class Hatch : EntityObject
    {
        /// <summary>The boundary is kept as edges only; associativity (links to the source entities) is not written.</summary>
        public Hatch(HatchPattern pattern, IEnumerable<HatchBoundaryPath> paths, bool associative)
        {
            Pattern = pattern;
            BoundaryPaths = paths.ToList();
        }
        internal HatchPattern Pattern { get; }
        public List<HatchBoundaryPath> BoundaryPaths { get; }
        public double Elevation { get; internal set; }
    }

    public class Insert : EntityObject
    {
        internal Insert(Block block) { Block = block; }
        public Block Block { get; internal set; }
        /// <summary>Insertion point in world coordinates.</summary>
        public Vector3 Position { get; internal set; }
        public Vector3 Scale { get; internal set; } = new Vector3(1, 1, 1);
        public double Rotation { get; internal set; }
    }

    public class Image : EntityObject
    {
        /// <summary>Image placed unrotated with its lower left corner at <paramref name="position"/>.</summary>
        public Image(ImageDefinition imageDefinition, Vector2 position, double width, double height)
        {
            Definition = imageDefinition; Position = position; Width = width; Height = height;
        }
        internal ImageDefinition Definition { get; set; }
        internal Vector2 Position { get; }
        internal double Width { get; }
        internal double Height { get; }
    }
}
