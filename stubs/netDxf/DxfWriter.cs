// Stand-in for the netDxf library: the ASCII DXF writer (AutoCAD 2000 file layout).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Objects;
using netDxf.Tables;

namespace netDxf.IO
{
    /// <summary>
    /// Writes HEADER, CLASSES (when there are images), TABLES, BLOCKS, ENTITIES and OBJECTS. Layers, linetypes,
    /// dimension styles and blocks are gathered from the entities by name; dimensions without a block get an
    /// anonymous *D block that draws them. Text is in code page 1254 (Turkish); other characters are written as \U+XXXX.
    /// </summary>
    internal sealed class DxfWriter
    {
        private readonly DxfDocument doc;
        private StringBuilder text = new StringBuilder();
        private readonly Dictionary<object, string> handles = new Dictionary<object, string>();
        private int nextHandle = 1;
        private string tableHandle;
        private int dimensionBlockNumber;
        private readonly Dictionary<string, Layer> layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Linetype> linetypes = new Dictionary<string, Linetype>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DimensionStyle> styles = new Dictionary<string, DimensionStyle>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Block> blocks = new Dictionary<string, Block>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Layer> layerList = new List<Layer>();
        private readonly List<Linetype> linetypeList = new List<Linetype>();
        private readonly List<DimensionStyle> styleList = new List<DimensionStyle>();
        private readonly List<Block> blockList = new List<Block>();
        private readonly Dictionary<Dimension, Block> dimensionBlocks = new Dictionary<Dimension, Block>();
        private readonly List<Image> images = new List<Image>();

        private static readonly Encoding Ansi = Encoding.GetEncoding(1254);

        private DxfWriter(DxfDocument document) { doc = document; }

        internal static void Write(DxfDocument document, string file) => File.WriteAllText(file, new DxfWriter(document).Build(), Ansi);

        private string Build()
        {
            foreach (Layer layer in doc.Layers) AddLayer(layer);
            AddLinetype(Linetype.ByBlock);
            AddLinetype(Linetype.ByLayer);
            AddLinetype(Linetype.Continuous);
            AddStyle(doc.DimensionStyles["Standard"] ?? DimensionStyle.Standard);
            AddBlock(doc.ModelSpace);
            Block paper = doc.Blocks.TryGetValue("*Paper_Space", out Block b) ? b
                : new Block(new BlockRecord("*Paper_Space") { Layout = new Layout() }, new EntityObject[0]);
            AddBlock(paper);
            foreach (EntityObject e in doc.ModelSpace.Entities) Gather(e);

            if (images.Count > 0) Classes();
            Tables();
            Section("BLOCKS", () =>
            {
                foreach (Block block in blockList) WriteBlock(block, block == paper);
            });
            Section("ENTITIES", () =>
            {
                foreach (EntityObject e in doc.ModelSpace.Entities) Entity(e, H(doc.ModelSpace.Record));
            });
            Objects();
            P(0, "EOF");

            StringBuilder body = text;
            text = new StringBuilder();
            // Only four header variables are written here, while netDxf writes in the HEADER
            // section the whole set of drawing variables the document holds.
            Section("HEADER", () =>
            {
                P(9, "$ACADVER"); P(1, "AC1015");
                P(9, "$DWGCODEPAGE"); P(3, "ANSI_1254");
                P(9, "$INSUNITS"); P(70, (int)doc.DrawingVariables.InsUnits);
                P(9, "$HANDSEED"); P(5, nextHandle.ToString("X"));
            });
            return text.Append(body).ToString();
        }

        // ---- gathering of the named objects the entities use ----

        private void Gather(EntityObject e)
        {
            AddLayer(e.Layer);
            AddLinetype(e.Linetype);
            switch (e)
            {
                case Insert insert: AddBlock(insert.Block); break;
                case Dimension dimension: AddStyle(dimension.Style); AddBlock(BlockOf(dimension)); break;
                case Leader leader:
                    AddStyle(leader.Style);
                    if (leader.Annotation != null) Gather(leader.Annotation);
                    break;
                case Image image: images.Add(image); break;
            }
        }

        private void AddLayer(Layer layer)
        {
            if (layers.ContainsKey(layer.Name)) return;
            layers[layer.Name] = layer;
            layerList.Add(layer);
            AddLinetype(layer.Linetype);
        }

        private void AddLinetype(Linetype linetype)
        {
            if (linetypes.ContainsKey(linetype.Name)) return;
            linetypes[linetype.Name] = linetype;
            linetypeList.Add(linetype);
        }

        private void AddStyle(DimensionStyle style)
        {
            if (styles.ContainsKey(style.Name)) return;
            styles[style.Name] = style;
            styleList.Add(style);
            if (style.DimArrow1 != null) AddBlock(style.DimArrow1);
            if (style.DimArrow2 != null) AddBlock(style.DimArrow2);
        }

        private void AddBlock(Block block)
        {
            if (blocks.ContainsKey(block.Name)) return;
            blocks[block.Name] = block;
            blockList.Add(block);
            if (block != doc.ModelSpace)
                foreach (EntityObject e in block.Entities) Gather(e);
        }

        private Block BlockOf(Dimension dimension)
        {
            if (dimension.Block != null) return dimension.Block;
            if (!dimensionBlocks.TryGetValue(dimension, out Block block))
            {
                string name;
                do name = "*D" + ++dimensionBlockNumber; while (blocks.ContainsKey(name) || doc.Blocks.ContainsKey(name));
                block = new Block(name, dimension.Geometry());
                dimensionBlocks[dimension] = block;
            }
            return block;
        }

        // ---- group code output ----

        private string H(object o)
        {
            if (!handles.TryGetValue(o, out string h)) handles[o] = h = NewHandle();
            return h;
        }

        private string NewHandle() => (nextHandle++).ToString("X");

        private void P(int code, string value) => Raw(code, Escape(value ?? ""));
        private void P(int code, int value) => Raw(code, value.ToString(CultureInfo.InvariantCulture));
        private void P(int code, double value) => Raw(code, value.ToString("R", CultureInfo.InvariantCulture));
        private void Raw(int code, string value) => text.Append(code.ToString().PadLeft(3)).Append("\r\n").Append(value).Append("\r\n");

        private void Pt(int code, Vector3 v) { P(code, v.X); P(code + 10, v.Y); P(code + 20, v.Z); }
        private void Pt(int code, Vector2 v) => Pt(code, new Vector3(v.X, v.Y, 0));

        private static string Escape(char c) =>
            c < 128 || Ansi.GetString(Ansi.GetBytes(new[] { c }))[0] == c ? c.ToString() : "\\U+" + ((int)c).ToString("X4");
        private static string Escape(string s) => s.All(c => c < 128) ? s : string.Concat(s.Select(Escape));

        private void Section(string name, Action content)
        {
            P(0, "SECTION"); P(2, name);
            content();
            P(0, "ENDSEC");
        }

        // ---- sections ----

        private void Classes() => Section("CLASSES", () =>
        {
            void Class(string name, string cpp, int flags, int entity)
            {
                P(0, "CLASS"); P(1, name); P(2, cpp); P(3, "ISM"); P(90, flags); P(280, 0); P(281, entity);
            }
            Class("IMAGE", "AcDbRasterImage", 127, 1);
            Class("IMAGEDEF", "AcDbRasterImageDef", 0, 0);
            Class("IMAGEDEF_REACTOR", "AcDbRasterImageDefReactor", 1, 0);
            Class("RASTERVARIABLES", "AcDbRasterVariables", 0, 0);
        });

        private void Table(string name, int count, Action entries)
        {
            tableHandle = NewHandle();
            P(0, "TABLE"); P(2, name); P(5, tableHandle); P(330, "0"); P(100, "AcDbSymbolTable"); P(70, count);
            if (name == "DIMSTYLE") P(100, "AcDbDimStyleTable");
            entries?.Invoke();
            P(0, "ENDTAB");
        }

        private void Entry(string type, object o, string subclass, string name, int flags)
        {
            P(0, type); P(type == "DIMSTYLE" ? 105 : 5, H(o)); P(330, tableHandle);
            P(100, "AcDbSymbolTableRecord"); P(100, subclass); P(2, name); P(70, flags);
        }

        private void Tables() => Section("TABLES", () =>
        {
            // The VPORT table is written empty in this stub, while netDxf writes the document's
            // viewports, its *Active one included.
            Table("VPORT", 0, null);
            Table("LTYPE", linetypeList.Count, () =>
            {
                foreach (Linetype l in linetypeList)
                {
                    Entry("LTYPE", l, "AcDbLinetypeTableRecord", l.Name, 0);
                    P(3, l.Description); P(72, 65); P(73, l.Segments.Count); P(40, l.Segments.Sum(s => Math.Abs(s.Length)));
                    foreach (LinetypeSegment s in l.Segments) { P(49, s.Length); P(74, 0); }
                }
            });
            Table("LAYER", layerList.Count, () =>
            {
                foreach (Layer l in layerList)
                {
                    Entry("LAYER", l, "AcDbLayerTableRecord", l.Name, (l.IsFrozen ? 1 : 0) | (l.IsLocked ? 4 : 0));
                    int index = l.Color.Index > 0 && l.Color.Index < 256 ? l.Color.Index : 7;
                    P(62, l.IsVisible ? index : -index);
                    if (l.Color.TrueColor is int rgb) P(420, rgb);
                    P(6, l.Linetype.Name); P(370, (int)l.Lineweight);
                }
            });
            // A single Standard text style is written here, and every TEXT and MTEXT names it,
            // while netDxf writes each text style of the document and gives each text entity its
            // own style.
            Table("STYLE", 1, () =>
            {
                Entry("STYLE", "STYLE", "AcDbTextStyleTableRecord", "Standard", 0);
                P(40, 0.0); P(41, 1.0); P(50, 0.0); P(71, 0); P(42, 2.5); P(3, "txt"); P(4, "");
            });
            Table("VIEW", 0, null);
            Table("UCS", 0, null);
            // Only the ACAD application registry is written in this stub, while netDxf writes each
            // application registered in the document.
            Table("APPID", 1, () => Entry("APPID", "APPID", "AcDbRegAppTableRecord", "ACAD", 0));
            Table("DIMSTYLE", styleList.Count, () =>
            {
                foreach (DimensionStyle s in styleList)
                {
                    Entry("DIMSTYLE", s, "AcDbDimStyleTableRecord", s.Name, 0);
                    if (s.DimPrefix.Length + s.DimSuffix.Length > 0) P(3, s.DimPrefix + "<>" + s.DimSuffix);
                    P(40, s.DimScaleOverall); P(41, s.ArrowSize); P(42, s.ExtLineOffset); P(44, s.ExtLineExtend); P(46, s.DimLineExtend);
                    P(73, 0); P(74, 0); P(77, (int)s.TextVerticalPlacement);
                    P(140, s.TextHeight); P(144, s.DimScaleLinear); P(147, s.TextOffset);
                    P(173, s.DimArrow1 != null || s.DimArrow2 != null ? 1 : 0); P(179, (int)s.AngularPrecision);
                    P(271, (int)s.LengthPrecision); P(275, (int)s.DimAngularUnits); P(278, (int)s.DecimalSeparator);
                    P(340, H("STYLE"));
                    if (s.DimArrow1 != null) P(343, H(blocks[s.DimArrow1.Name].Record));
                    if (s.DimArrow2 != null) P(344, H(blocks[s.DimArrow2.Name].Record));
                }
            });
            Table("BLOCK_RECORD", blockList.Count, () =>
            {
                foreach (Block block in blockList)
                    Entry("BLOCK_RECORD", block.Record, "AcDbBlockTableRecord", block.Name, (int)block.Record.Units);
            });
        });

        private void WriteBlock(Block block, bool paper)
        {
            string record = H(block.Record);
            P(0, "BLOCK"); P(5, NewHandle()); P(330, record); P(100, "AcDbEntity");
            if (paper) P(67, 1);
            P(8, "0"); P(100, "AcDbBlockBegin"); P(2, block.Name);
            P(70, block.Name.StartsWith("*") && block.Record.Layout == null ? 1 : 0);
            Pt(10, new Vector3(0, 0, 0)); P(3, block.Name); P(1, "");
            if (block != doc.ModelSpace)
                foreach (EntityObject e in block.Entities) Entity(e, record);
            P(0, "ENDBLK"); P(5, NewHandle()); P(330, record); P(100, "AcDbEntity");
            if (paper) P(67, 1);
            P(8, "0"); P(100, "AcDbBlockEnd");
        }

        /// <summary>
        /// Only the root, group and image dictionaries and the image objects are written here,
        /// while netDxf also writes the layouts and the other named objects of the document in
        /// OBJECTS.
        /// </summary>
        private void Objects() => Section("OBJECTS", () =>
        {
            string root = NewHandle(), groups = NewHandle(), imageDictionary = images.Count > 0 ? NewHandle() : null;
            P(0, "DICTIONARY"); P(5, root); P(330, "0"); P(100, "AcDbDictionary"); P(281, 1);
            P(3, "ACAD_GROUP"); P(350, groups);
            if (imageDictionary != null) { P(3, "ACAD_IMAGE_DICT"); P(350, imageDictionary); }
            P(0, "DICTIONARY"); P(5, groups); P(330, root); P(100, "AcDbDictionary"); P(281, 1);
            if (imageDictionary == null) return;
            List<ImageDefinition> definitions = images.Select(i => i.Definition).Distinct().ToList();
            P(0, "DICTIONARY"); P(5, imageDictionary); P(330, root); P(100, "AcDbDictionary"); P(281, 1);
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ImageDefinition d in definitions)
            {
                string name = Path.GetFileNameWithoutExtension(d.File), unique = name;
                for (int n = 2; !names.Add(unique); n++) unique = name + "_" + n;
                P(3, unique); P(350, H(d));
            }
            foreach (ImageDefinition d in definitions)
            {
                P(0, "IMAGEDEF"); P(5, H(d));
                P(102, "{ACAD_REACTORS");
                foreach (Image image in images.Where(i => i.Definition == d)) P(330, H((image, "reactor")));
                P(102, "}");
                P(330, imageDictionary); P(100, "AcDbRasterImageDef"); P(90, 0); P(1, d.File);
                P(10, (double)d.Width); P(20, (double)d.Height); P(11, 1.0); P(21, 1.0); P(280, 1); P(281, 0);
            }
            foreach (Image image in images)
            {
                P(0, "IMAGEDEF_REACTOR"); P(5, H((image, "reactor"))); P(330, H(image));
                P(100, "AcDbRasterImageDefReactor"); P(90, 2); P(330, H(image));
            }
        });

        // ---- entities ----

        /// <summary>Entity start and the AcDbEntity group; <paramref name="look"/> lends layer, color and line style.</summary>
        private void Head(EntityObject e, string type, string owner, EntityObject look = null)
        {
            EntityObject s = look ?? e;
            e.Handle = H(e);
            P(0, type); P(5, e.Handle); P(330, owner); P(100, "AcDbEntity"); P(8, s.Layer.Name);
            if (!s.Linetype.Name.Equals("ByLayer", StringComparison.OrdinalIgnoreCase)) P(6, s.Linetype.Name);
            if (!s.Color.IsByLayer)
            {
                P(62, (int)s.Color.Index);
                if (s.Color.TrueColor is int rgb) P(420, rgb);
            }
            if (s.Lineweight != Lineweight.ByLayer) P(370, (int)s.Lineweight);
            if (s.LinetypeScale != 1) P(48, s.LinetypeScale);
            if (s.Transparency != null) P(440, 0x02000000 | (int)Math.Round(255 * (100 - s.Transparency.Value) / 100.0));
        }

        private void Normal(EntityObject e)
        {
            if (!Ocs.IsUnitZ(e.Normal)) Pt(210, e.Normal);
        }

        private void Entity(EntityObject e, string owner, EntityObject look = null)
        {
            switch (e)
            {
                case Line l:
                    Head(e, "LINE", owner); P(100, "AcDbLine"); Pt(10, l.StartPoint); Pt(11, l.EndPoint);
                    break;
                case Point p:
                    Head(e, "POINT", owner); P(100, "AcDbPoint"); Pt(10, p.Position);
                    break;
                case Circle c:
                    Head(e, "CIRCLE", owner); P(100, "AcDbCircle"); Pt(10, Ocs.ToOcs(c.Center, e.Normal)); P(40, c.Radius); Normal(e);
                    break;
                case Arc a:
                    Head(e, "ARC", owner); P(100, "AcDbCircle"); Pt(10, Ocs.ToOcs(a.Center, e.Normal)); P(40, a.Radius); Normal(e);
                    P(100, "AcDbArc"); P(50, a.StartAngle); P(51, a.EndAngle);
                    break;
                case Text t:
                {
                    int horizontal = (int)t.Alignment % 3, vertical = 3 - (int)t.Alignment / 3;
                    Vector3 position = Ocs.ToOcs(t.Position, e.Normal);
                    Head(e, "TEXT", owner); P(100, "AcDbText"); Pt(10, position); P(40, t.Height); P(1, t.Value);
                    if (t.Rotation != 0) P(50, t.Rotation);
                    P(7, "Standard");
                    if (horizontal != 0) P(72, horizontal);
                    if (horizontal != 0 || vertical != 0) Pt(11, position);
                    Normal(e);
                    P(100, "AcDbText");
                    if (vertical != 0) P(73, vertical);
                    break;
                }
                case MText m:
                {
                    Head(e, "MTEXT", owner, look); P(100, "AcDbMText"); Pt(10, m.Position); P(40, m.Height); P(41, 0.0);
                    P(71, (int)m.AttachmentPoint); P(72, 1);
                    // The value goes in pieces of at most 250 characters: 3 for all but the last, 1 for the last.
                    StringBuilder piece = new StringBuilder();
                    foreach (string c in (m.Value ?? "").Select(Escape))
                    {
                        if (piece.Length + c.Length > 250) { Raw(3, piece.ToString()); piece.Clear(); }
                        piece.Append(c);
                    }
                    Raw(1, piece.ToString());
                    P(7, "Standard");
                    if (m.Rotation != 0) P(50, m.Rotation);
                    break;
                }
                case Polyline2D p:
                    Head(e, "LWPOLYLINE", owner); P(100, "AcDbPolyline"); P(90, p.Vertexes.Count); P(70, p.IsClosed ? 1 : 0);
                    if (p.Elevation != 0) P(38, p.Elevation);
                    foreach (Polyline2DVertex v in p.Vertexes)
                    {
                        P(10, v.Position.X); P(20, v.Position.Y);
                        if (v.Bulge != 0) P(42, v.Bulge);
                    }
                    Normal(e);
                    break;
                case Polyline3D p:
                    Head(e, "POLYLINE", owner); P(100, "AcDb3dPolyline"); P(66, 1); Pt(10, new Vector3(0, 0, 0)); P(70, 8 | (p.IsClosed ? 1 : 0));
                    foreach (Vector3 v in p.Vertexes)
                    {
                        P(0, "VERTEX"); P(5, NewHandle()); P(330, e.Handle); P(100, "AcDbEntity"); P(8, e.Layer.Name);
                        P(100, "AcDbVertex"); P(100, "AcDb3dPolylineVertex"); Pt(10, v); P(70, 32);
                    }
                    P(0, "SEQEND"); P(5, NewHandle()); P(330, e.Handle); P(100, "AcDbEntity"); P(8, e.Layer.Name);
                    break;
                case Face3D f:
                    Head(e, "3DFACE", owner); P(100, "AcDbFace");
                    Pt(10, f.FirstVertex); Pt(11, f.SecondVertex); Pt(12, f.ThirdVertex); Pt(13, f.FourthVertex);
                    break;
                case Solid s:
                    Head(e, "SOLID", owner); P(100, "AcDbTrace");
                    Pt(10, new Vector3(s.FirstVertex.X, s.FirstVertex.Y, s.Elevation));
                    Pt(11, new Vector3(s.SecondVertex.X, s.SecondVertex.Y, s.Elevation));
                    Pt(12, new Vector3(s.ThirdVertex.X, s.ThirdVertex.Y, s.Elevation));
                    Pt(13, new Vector3(s.FourthVertex.X, s.FourthVertex.Y, s.Elevation));
                    Normal(e);
                    break;
                case Spline s:
                {
                    bool rational = s.Weights.Any(w => w != 1);
                    Head(e, "SPLINE", owner); P(100, "AcDbSpline");
                    P(70, (s.IsClosedPeriodic ? 3 : 0) | (rational ? 4 : 0)); P(71, (int)s.Degree);
                    P(72, s.Knots.Length); P(73, s.ControlPoints.Length); P(74, 0); P(42, 1e-10); P(43, 1e-10);
                    foreach (double k in s.Knots) P(40, k);
                    for (int i = 0; i < s.ControlPoints.Length; i++)
                    {
                        Pt(10, s.ControlPoints[i]);
                        if (rational) P(41, s.Weights[i]);
                    }
                    break;
                }
                case Hatch h:
                    WriteHatch(h, owner);
                    break;
                case Insert i:
                    Head(e, "INSERT", owner); P(100, "AcDbBlockReference"); P(2, i.Block.Name); Pt(10, Ocs.ToOcs(i.Position, e.Normal));
                    if (i.Scale.X != 1 || i.Scale.Y != 1 || i.Scale.Z != 1) { P(41, i.Scale.X); P(42, i.Scale.Y); P(43, i.Scale.Z); }
                    if (i.Rotation != 0) P(50, i.Rotation);
                    Normal(e);
                    break;
                case Image image:
                {
                    double w = image.Definition.Width, h = image.Definition.Height;
                    Head(e, "IMAGE", owner); P(100, "AcDbRasterImage"); P(90, 0); Pt(10, image.Position);
                    Pt(11, new Vector3(image.Width / w, 0, 0)); Pt(12, new Vector3(0, image.Height / h, 0)); P(13, w); P(23, h);
                    P(340, H(image.Definition)); P(70, 7); P(280, 0); P(281, 50); P(282, 50); P(283, 0); P(360, H((image, "reactor")));
                    P(71, 1); P(91, 2); P(14, -0.5); P(24, -0.5); P(14, w - 0.5); P(24, h - 0.5);
                    break;
                }
                case Dimension d:
                    WriteDimension(d, owner);
                    break;
                case Leader l:
                    Head(e, "LEADER", owner); P(100, "AcDbLeader"); P(3, l.Style.Name);
                    P(71, 1); P(72, 0); P(73, l.Annotation is MText ? 0 : 3); P(74, 0); P(75, l.HasHookline ? 1 : 0);
                    if (l.Annotation is MText annotation) { P(40, annotation.Height); P(41, 0.0); }
                    P(76, l.Vertexes.Count);
                    foreach (Vector2 v in l.Vertexes) Pt(10, v);
                    if (l.Annotation != null) P(340, H(l.Annotation));
                    Normal(e);
                    if (l.Annotation != null) Entity(l.Annotation, owner, l.OwnsAnnotation ? l : null);
                    break;
            }
        }

        private void WriteHatch(Hatch h, string owner)
        {
            bool solid = h.Pattern.Name.Equals("SOLID", StringComparison.OrdinalIgnoreCase);
            Head(h, "HATCH", owner); P(100, "AcDbHatch"); Pt(10, new Vector3(0, 0, h.Elevation)); Pt(210, h.Normal);
            P(2, h.Pattern.Name); P(70, solid ? 1 : 0); P(71, 0); P(91, h.BoundaryPaths.Count);
            foreach (HatchBoundaryPath path in h.BoundaryPaths)
            {
                if (path.Edges.Count == 1 && path.Edges[0] is HatchBoundaryPath.Polyline polyline)
                {
                    bool bulges = polyline.Vertexes.Any(v => v.Z != 0);
                    P(92, 3); P(72, bulges ? 1 : 0); P(73, polyline.IsClosed ? 1 : 0); P(93, polyline.Vertexes.Length);
                    foreach (Vector3 v in polyline.Vertexes)
                    {
                        P(10, v.X); P(20, v.Y);
                        if (bulges) P(42, v.Z);
                    }
                }
                else
                {
                    P(92, 1); P(93, path.Edges.Count);
                    foreach (HatchBoundaryPath.Edge edge in path.Edges)
                        switch (edge)
                        {
                            case HatchBoundaryPath.Line l:
                                P(72, 1); P(10, l.Start.X); P(20, l.Start.Y); P(11, l.End.X); P(21, l.End.Y);
                                break;
                            case HatchBoundaryPath.Arc a:
                                P(72, 2); P(10, a.Center.X); P(20, a.Center.Y); P(40, a.Radius); P(50, a.StartAngle); P(51, a.EndAngle);
                                P(73, a.IsCounterclockwise ? 1 : 0);
                                break;
                        }
                }
                P(97, 0);
            }
            P(75, 0); P(76, 1);
            if (!solid) { P(52, 0.0); P(41, 1.0); P(77, 0); P(78, 0); }
            P(98, 0);
        }

        private void WriteDimension(Dimension d, string owner)
        {
            void Start(Vector2 definitionPoint)
            {
                Head(d, "DIMENSION", owner); P(100, "AcDbDimension"); P(2, BlockOf(d).Name);
                Pt(10, definitionPoint); Pt(11, d.TextPosition); P(70, d.TypeCode | 32);
                if (!string.IsNullOrEmpty(d.UserText)) P(1, d.UserText);
                P(3, d.Style.Name);
            }
            switch (d)
            {
                case LinearDimension l:
                    Start(l.DimLinePosition);
                    P(100, "AcDbAlignedDimension"); Pt(13, l.FirstReferencePoint); Pt(14, l.SecondReferencePoint); P(50, l.Rotation);
                    P(100, "AcDbRotatedDimension");
                    break;
                case AlignedDimension a:
                    Start(a.DimLinePosition);
                    P(100, "AcDbAlignedDimension"); Pt(13, a.FirstReferencePoint); Pt(14, a.SecondReferencePoint);
                    break;
                case Angular3PointDimension a:
                    Start(a.ArcDefinitionPoint);
                    P(100, "AcDb3PointAngularDimension"); Pt(13, a.StartPoint); Pt(14, a.EndPoint); Pt(15, a.CenterPoint);
                    break;
                case Angular2LineDimension a:
                    Start(a.EndSecondLine);
                    P(100, "AcDb2LineAngularDimension"); Pt(13, a.StartFirstLine); Pt(14, a.EndFirstLine); Pt(15, a.StartSecondLine);
                    Pt(16, a.ArcDefinitionPoint);
                    break;
                case RadialDimension r:
                    Start(r.CenterPoint);
                    P(100, "AcDbRadialDimension"); Pt(15, r.ReferencePoint); P(40, 0.0);
                    break;
                case DiametricDimension r:
                    Start(Vec.Sub(Vec.Mul(r.CenterPoint, 2), r.ReferencePoint));
                    P(100, "AcDbDiametricDimension"); Pt(15, r.ReferencePoint); P(40, 0.0);
                    break;
            }
        }
    }
}
