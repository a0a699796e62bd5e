// Stand-in for the netDxf library: the drawing document, its entity list, and the ASCII DXF reader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using netDxf.Blocks;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Objects;
using netDxf.Tables;
using netDxf.Units;

namespace netDxf
{
    public class DxfDocument
    {
        public DxfDocument()
        {
            // Only layer "0" and the model space block record are created here, whereas netDxf's
            // constructor also sets up default objects such as the ByLayer, ByBlock and Continuous
            // linetypes, the Standard text and dimension styles and the Model layout.
            Layers = new TableObjects<Layer>(this);
            Layers.Add(new Layer("0", false));
            Linetypes = new TableObjects<Linetype>(this);
            DimensionStyles = new TableObjects<DimensionStyle>(this);
            BlockRecords = new TableObjects<BlockRecord>(this);
            BlockRecord model = BlockRecords.Add(new BlockRecord("*Model_Space") { Layout = new Layout(), Owner = BlockRecords });
            ModelSpace = new Block(model, new EntityObject[0]);
            Entities = new DrawingEntities(ModelSpace);
        }

        public DrawingEntities Entities { get; }
        public TableObjects<Layer> Layers { get; }
        public HeaderVariables DrawingVariables { get; } = new HeaderVariables();
        internal TableObjects<Linetype> Linetypes { get; }
        internal TableObjects<DimensionStyle> DimensionStyles { get; }
        internal TableObjects<BlockRecord> BlockRecords { get; }
        /// <summary>Block definitions read from the BLOCKS section, by name.</summary>
        internal Dictionary<string, Block> Blocks { get; } = new Dictionary<string, Block>(StringComparer.OrdinalIgnoreCase);
        internal Block ModelSpace { get; }

        public static DxfDocument Load(string file)
        {
            using (FileStream stream = File.OpenRead(file))
                return Load(stream);
        }

        /// <summary>Reads an ASCII DXF; null when the content cannot be read (netDxf.IO.DxfReader.Read tells why).</summary>
        public static DxfDocument Load(Stream stream)
        {
            try { return new IO.DxfReader().Read(stream, new SupportFolders()); }
            catch (Exception) { return null; }
        }

        /// <summary>Writes an AutoCAD 2000 (AC1015) ASCII DXF.</summary>
        public void Save(string file) => IO.DxfWriter.Write(this, file);
    }
}

namespace netDxf.Collections
{
    /// <summary>Entities of model space.</summary>
    public class DrawingEntities
    {
        private readonly Block modelSpace;

        internal DrawingEntities(Block modelSpace) { this.modelSpace = modelSpace; }

        public IEnumerable<EntityObject> All => modelSpace.Entities;

        /// <summary>
        /// Here the entity only gets its owner set and is appended to model space, whereas netDxf's
        /// Add also gives the entity a handle and adds its layer, linetype and other table objects
        /// to the document.
        /// </summary>
        public void Add(EntityObject entity)
        {
            entity.Owner = modelSpace;
            modelSpace.Entities.Add(entity);
        }
    }
}

namespace netDxf.IO
{
    /// <summary>
    /// Reads ASCII DXF group code / value pairs: $INSUNITS from the header, the LTYPE, LAYER, DIMSTYLE and
    /// BLOCK_RECORD tables, block definitions, model space entities and IMAGEDEF objects.
    /// </summary>
    internal sealed class DxfReader
    {
        private sealed class Record
        {
            internal Record(string type) { Type = type; }
            internal readonly string Type;
            internal readonly List<KeyValuePair<int, string>> Pairs = new List<KeyValuePair<int, string>>();

            internal bool Has(int code) => Pairs.Exists(p => p.Key == code);
            internal string S(int code, string missing = null)
            {
                foreach (KeyValuePair<int, string> p in Pairs)
                    if (p.Key == code) return p.Value;
                return missing;
            }
            internal double D(int code, double missing = 0) { string s = S(code); return s == null ? missing : Dbl(s); }
            internal int I(int code, int missing = 0) { string s = S(code); return s == null ? missing : Int(s); }
            internal Vector3 P(int code) => new Vector3(D(code), D(code + 10), D(code + 20));
            internal Vector2 P2(int code) => new Vector2(D(code), D(code + 10));
        }

        private DxfDocument doc;
        private List<Record> records;
        private int index;
        private readonly Dictionary<string, EntityObject> byHandle = new Dictionary<string, EntityObject>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> recordNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ImageDefinition> imageDefinitions = new Dictionary<string, ImageDefinition>(StringComparer.OrdinalIgnoreCase);
        private readonly List<(Insert, string)> inserts = new List<(Insert, string)>();
        private readonly List<(Dimension, string)> dimensionBlocks = new List<(Dimension, string)>();
        private readonly List<(Leader, string)> annotations = new List<(Leader, string)>();
        private readonly List<(Image, string)> images = new List<(Image, string)>();
        private readonly List<(DimensionStyle, string, string)> arrows = new List<(DimensionStyle, string, string)>();

        private static double Dbl(string s) => double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        private static int Int(string s) =>
            int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : (int)Dbl(s);

        public DxfDocument Read(Stream stream, SupportFolders supportFolders)
        {
            doc = new DxfDocument();
            records = Tokenize(stream);
            for (index = 0; index < records.Count; index++)
            {
                Record r = records[index];
                if (r.Type != "SECTION") continue;
                switch (r.S(2)?.Trim())
                {
                    case "HEADER": ReadHeader(r); break;
                    case "TABLES": ReadTables(); break;
                    case "BLOCKS": ReadBlocks(); break;
                    case "ENTITIES": ReadEntities(doc.ModelSpace, "ENDSEC"); break;
                    case "OBJECTS": ReadObjects(); break;
                }
            }
            Resolve();
            return doc;
        }

        /// <summary>
        /// Splits the data into records that start at group code 0. Files before AutoCAD 2007 are in the
        /// code page of $DWGCODEPAGE with \U+XXXX for other characters, later ones in UTF-8.
        /// </summary>
        private static List<Record> Tokenize(Stream stream)
        {
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                data = ms.ToArray();
            }
            // A binary DXF is rejected here, so Load returns null for it, whereas netDxf can also
            // read binary DXF files.
            if (data.Length >= 18 && Encoding.ASCII.GetString(data, 0, 18) == "AutoCAD Binary DXF")
                throw new NotSupportedException("Binary DXF is not supported.");
            Encoding latin1 = Encoding.GetEncoding(28591);
            string[] lines = latin1.GetString(data).Split('\n');
            string version = HeaderValue(lines, "$ACADVER") ?? "";
            Encoding encoding = string.CompareOrdinal(version, "AC1021") >= 0 ? new UTF8Encoding(false) : CodePage(HeaderValue(lines, "$DWGCODEPAGE"));
            if (encoding.CodePage != latin1.CodePage) lines = encoding.GetString(data).TrimStart('\uFEFF').Split('\n');

            List<Record> result = new List<Record>();
            Record current = null;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                string codeText = lines[i].Trim();
                if (!int.TryParse(codeText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                    throw new InvalidDataException("Line " + (i + 1) + ": '" + codeText + "' is not a group code.");
                string value = lines[i + 1].TrimEnd('\r');
                if (value.Contains("\\U+"))
                    value = Regex.Replace(value, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                if (code == 0)
                {
                    current = new Record(value.Trim());
                    result.Add(current);
                }
                else current?.Pairs.Add(new KeyValuePair<int, string>(code, value));
            }
            return result;
        }

        private static string HeaderValue(string[] lines, string name)
        {
            for (int i = 0; i + 2 < lines.Length && lines[i].Trim() != "ENDSEC"; i++)
                if (lines[i].Trim() == name) return lines[i + 2].Trim();
            return null;
        }

        private static Encoding CodePage(string name)
        {
            string digits = new string((name ?? "").Where(char.IsDigit).ToArray());
            foreach (int page in new[] { digits.Length > 0 ? int.Parse(digits) : 1252, 1252 })
                try { return Encoding.GetEncoding(page); }
                catch (Exception) { }
            return Encoding.GetEncoding(28591);
        }

        private void ReadHeader(Record r)
        {
            for (int i = 0; i + 1 < r.Pairs.Count; i++)
                if (r.Pairs[i].Key == 9 && r.Pairs[i].Value.Trim() == "$INSUNITS")
                    doc.DrawingVariables.InsUnits = (DrawingUnits)Int(r.Pairs[i + 1].Value);
        }

        private void ReadTables()
        {
            List<Record> layers = new List<Record>(), styles = new List<Record>();
            for (index++; index < records.Count && records[index].Type != "ENDSEC"; index++)
            {
                Record r = records[index];
                string name = r.S(2);
                if (name == null) continue;
                switch (r.Type)
                {
                    case "LTYPE":
                        if (!name.Equals("ByLayer", StringComparison.OrdinalIgnoreCase) && !name.Equals("ByBlock", StringComparison.OrdinalIgnoreCase))
                            doc.Linetypes.Add(new Linetype(name, r.Pairs.Where(p => p.Key == 49).Select(p => new LinetypeSimpleSegment(Dbl(p.Value))), r.S(3, ""), false));
                        break;
                    case "BLOCK_RECORD":
                        BlockRecord record = doc.BlockRecords.Add(new BlockRecord(name));
                        record.Owner = doc.BlockRecords;
                        record.Units = (DrawingUnits)r.I(70);
                        if (name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase)) record.Layout = new Layout();
                        if (r.S(5) != null) recordNames[r.S(5).Trim()] = name;
                        break;
                    case "LAYER": layers.Add(r); break;
                    case "DIMSTYLE": styles.Add(r); break;
                }
            }
            foreach (Record r in layers)
            {
                Layer layer = LayerNamed(r.S(2));
                int color = r.I(62, 7);
                layer.Color = new AciColor((short)(color == 0 ? 7 : Math.Abs(color)), TrueColor(r));
                layer.IsVisible = color >= 0;
                layer.IsFrozen = (r.I(70) & 1) != 0;
                layer.IsLocked = (r.I(70) & 4) != 0;
                layer.Lineweight = (Lineweight)r.I(370, (int)Lineweight.Default);
                layer.Linetype = LinetypeNamed(r.S(6)) ?? Linetype.Continuous;
            }
            foreach (Record r in styles) ReadDimensionStyle(r);
        }

        private void ReadDimensionStyle(Record r)
        {
            DimensionStyle s = doc.DimensionStyles.Add(new DimensionStyle(r.S(2), false));
            s.DimScaleOverall = r.D(40, 1);
            s.ArrowSize = r.D(41, 0.18);
            s.ExtLineOffset = r.D(42, 0.0625);
            s.ExtLineExtend = r.D(44, 0.18);
            s.DimLineExtend = r.D(46);
            s.TextVerticalPlacement = (DimensionStyleTextVerticalPlacement)r.I(77);
            s.TextHeight = r.D(140, 0.18);
            s.DimScaleLinear = r.D(144, 1);
            s.TextOffset = r.D(147, 0.09);
            s.AngularPrecision = (short)r.I(179);
            s.LengthPrecision = (short)r.I(271, 4);
            s.DimAngularUnits = (AngleUnitType)r.I(275);
            s.DecimalSeparator = (char)r.I(278, '.');
            string post = r.S(3, "");
            int at = post.IndexOf("<>", StringComparison.Ordinal);
            s.DimPrefix = at >= 0 ? post.Substring(0, at) : "";
            s.DimSuffix = at >= 0 ? post.Substring(at + 2) : post;
            // Arrow blocks: handles of block records (2000 and later) or names (R12); DIMSAH picks separate arrows.
            string Arrow(int handleCode, int nameCode) =>
                r.Has(handleCode) ? (recordNames.TryGetValue(r.S(handleCode).Trim(), out string n) ? n : null) : r.S(nameCode);
            bool separate = r.I(173) != 0;
            arrows.Add((s, separate ? Arrow(343, 6) : Arrow(342, 5), separate ? Arrow(344, 7) : Arrow(342, 5)));
        }

        private void ReadBlocks()
        {
            for (index++; index < records.Count && records[index].Type != "ENDSEC"; index++)
            {
                Record r = records[index];
                if (r.Type != "BLOCK") continue;
                string name = r.S(2, "");
                BlockRecord record = doc.BlockRecords.Add(new BlockRecord(name));
                record.Owner = doc.BlockRecords;
                Block block = record == doc.ModelSpace.Record ? doc.ModelSpace : new Block(record, new EntityObject[0]);
                ReadEntities(block, "ENDBLK");
                if (block != doc.ModelSpace) doc.Blocks[name] = block;
            }
        }

        /// <summary>Reads entities up to the record <paramref name="end"/>; paper space entities of the ENTITIES section are left out.</summary>
        private void ReadEntities(Block owner, string end)
        {
            for (index++; index < records.Count && records[index].Type != end && records[index].Type != "ENDSEC"; index++)
            {
                Record r = records[index];
                EntityObject e = ReadEntity(r);
                // Paper space entities are dropped here, whereas netDxf keeps them in their
                // layouts.
                if (e == null || (owner == doc.ModelSpace && r.I(67) == 1)) continue;
                e.Owner = owner;
                owner.Entities.Add(e);
            }
        }

        private void ReadObjects()
        {
            for (index++; index < records.Count && records[index].Type != "ENDSEC"; index++)
            {
                Record r = records[index];
                if (r.Type == "IMAGEDEF" && r.S(5) != null)
                    imageDefinitions[r.S(5).Trim()] = new ImageDefinition(r.S(1, ""), (int)r.D(10), 0, (int)r.D(20), 0, ImageResolutionUnits.Unitless);
            }
        }

        private void Resolve()
        {
            foreach ((Insert insert, string name) in inserts) insert.Block = BlockNamed(name) ?? new Block(name ?? "", new EntityObject[0]);
            foreach ((Dimension dimension, string name) in dimensionBlocks) dimension.Block = BlockNamed(name);
            foreach ((Image image, string handle) in images)
                image.Definition = handle != null && imageDefinitions.TryGetValue(handle.Trim(), out ImageDefinition d) ? d : null;
            foreach ((DimensionStyle style, string first, string second) in arrows)
            {
                style.DimArrow1 = string.IsNullOrEmpty(first) ? null : BlockNamed(first) ?? new Block(first, new EntityObject[0]);
                style.DimArrow2 = string.IsNullOrEmpty(second) ? null : BlockNamed(second) ?? new Block(second, new EntityObject[0]);
            }
            // The annotation belongs to its leader, not to the entity list.
            foreach ((Leader leader, string handle) in annotations)
                if (byHandle.TryGetValue(handle.Trim(), out EntityObject annotation))
                {
                    leader.Annotation = annotation;
                    annotation.Owner?.Entities.Remove(annotation);
                }
        }

        private Block BlockNamed(string name) => name != null && doc.Blocks.TryGetValue(name, out Block b) ? b : null;

        private Layer LayerNamed(string name) => doc.Layers[name] ?? doc.Layers.Add(new Layer(name, false));

        private Linetype LinetypeNamed(string name)
        {
            if (name == null) return null;
            if (name.Equals("ByLayer", StringComparison.OrdinalIgnoreCase)) return Linetype.ByLayer;
            if (name.Equals("ByBlock", StringComparison.OrdinalIgnoreCase)) return Linetype.ByBlock;
            return doc.Linetypes[name] ?? doc.Linetypes.Add(new Linetype(name, null, "", false));
        }

        private DimensionStyle StyleNamed(string name) =>
            doc.DimensionStyles[name] ?? doc.DimensionStyles["Standard"] ?? doc.DimensionStyles.Add(DimensionStyle.Standard);

        private static int? TrueColor(Record r) => r.Has(420) ? r.I(420) & 0xFFFFFF : (int?)null;

        private EntityObject ReadEntity(Record r)
        {
            Vector3 normal = r.Has(210) ? r.P(210) : Ocs.UnitZ;
            EntityObject e;
            switch (r.Type)
            {
                case "LINE": e = new Line(r.P(10), r.P(11)); break;
                case "POINT": e = new Point(r.P(10)); break;
                case "CIRCLE": e = new Circle(Ocs.ToWcs(r.P(10), normal), r.D(40)); break;
                case "ARC": e = new Arc(Ocs.ToWcs(r.P(10), normal), r.D(40), r.D(50), r.D(51)); break;
                case "TEXT": e = ReadText(r, normal); break;
                case "MTEXT": e = ReadMText(r); break;
                case "LWPOLYLINE": e = ReadLwPolyline(r); break;
                case "POLYLINE": e = ReadPolyline(r); break;
                case "3DFACE": e = new Face3D(r.P(10), r.P(11), r.P(12), r.Has(13) ? r.P(13) : r.P(12)); break;
                case "SOLID":
                case "TRACE": e = new Solid(r.P2(10), r.P2(11), r.P2(12), r.Has(13) ? r.P2(13) : r.P2(12), r.D(30)); break;
                case "SPLINE": e = ReadSpline(r); break;
                case "HATCH": e = ReadHatch(r); break;
                case "INSERT":
                    Insert insert = new Insert(null)
                    {
                        Position = Ocs.ToWcs(r.P(10), normal), Scale = new Vector3(r.D(41, 1), r.D(42, 1), r.D(43, 1)), Rotation = r.D(50)
                    };
                    inserts.Add((insert, r.S(2)));
                    e = insert;
                    break;
                case "DIMENSION": e = ReadDimension(r); break;
                case "LEADER": e = ReadLeader(r); break;
                case "IMAGE":
                    Vector3 u = r.P(11), v = r.P(12);
                    Image image = new Image(null, r.P2(10), Math.Sqrt(u.X * u.X + u.Y * u.Y + u.Z * u.Z) * r.D(13),
                                            Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z) * r.D(23));
                    images.Add((image, r.S(340)));
                    e = image;
                    break;
                // Entity types not listed above, such as ELLIPSE, RAY, XLINE and MLINE, come out
                // as null here and are not read, whereas netDxf reads them as entities.
                default: return null;
            }
            if (e == null) return null;
            e.Layer = LayerNamed(r.S(8, "0"));
            e.Color = new AciColor((short)r.I(62, 256), TrueColor(r));
            e.Lineweight = (Lineweight)r.I(370, (int)Lineweight.ByLayer);
            e.Linetype = LinetypeNamed(r.S(6)) ?? Linetype.ByLayer;
            e.LinetypeScale = r.D(48, 1);
            int transparency = r.I(440);
            if ((transparency & 0x02000000) != 0) e.Transparency = new Transparency((short)Math.Round((255 - (transparency & 255)) / 2.55));
            e.Normal = normal;
            e.Handle = r.S(5)?.Trim();
            if (e.Handle != null) byHandle[e.Handle] = e;
            return e;
        }

        private static Text ReadText(Record r, Vector3 normal)
        {
            int h = r.I(72), v = Math.Max(0, Math.Min(3, r.I(73)));
            bool firstPoint = (h == 0 && v == 0) || h == 3 || h == 5; // aligned and fit texts run from point 10
            TextAlignment alignment = h == 3 || h == 5 ? TextAlignment.BaselineLeft
                : h == 4 ? TextAlignment.MiddleCenter
                : (TextAlignment)((3 - v) * 3 + Math.Min(h, 2));
            return new Text(r.S(1, ""), Ocs.ToWcs(firstPoint ? r.P(10) : r.P(11), normal), r.D(40))
            {
                Rotation = r.D(50), Alignment = alignment
            };
        }

        private static MText ReadMText(Record r)
        {
            string text = string.Concat(r.Pairs.Where(p => p.Key == 3).Select(p => p.Value)) + r.S(1, "");
            double rotation = r.Has(11) ? Math.Atan2(r.D(21), r.D(11)) * 180 / Math.PI : r.D(50);
            return new MText(text, r.P(10), r.D(40)) { Rotation = rotation, AttachmentPoint = (MTextAttachmentPoint)r.I(71, 1) };
        }

        private static Polyline2D ReadLwPolyline(Record r)
        {
            List<Polyline2DVertex> vertexes = new List<Polyline2DVertex>();
            double x = 0, y = 0, bulge = 0;
            bool started = false;
            foreach (KeyValuePair<int, string> p in r.Pairs)
            {
                if (p.Key == 10)
                {
                    if (started) vertexes.Add(new Polyline2DVertex(new Vector2(x, y), bulge));
                    x = Dbl(p.Value); y = 0; bulge = 0; started = true;
                }
                else if (p.Key == 20 && started) y = Dbl(p.Value);
                else if (p.Key == 42 && started) bulge = Dbl(p.Value);
            }
            if (started) vertexes.Add(new Polyline2DVertex(new Vector2(x, y), bulge));
            return new Polyline2D(vertexes, (r.I(70) & 1) != 0) { Elevation = r.D(38) };
        }

        /// <summary>POLYLINE with its VERTEX records: polyface mesh (flag 64), 3D polyline (flag 8) or old style 2D polyline.</summary>
        private EntityObject ReadPolyline(Record r)
        {
            List<Record> vertexes = new List<Record>();
            while (index + 1 < records.Count && records[index + 1].Type == "VERTEX") vertexes.Add(records[++index]);
            if (index + 1 < records.Count && records[index + 1].Type == "SEQEND") index++;
            int flags = r.I(70);
            bool closed = (flags & 1) != 0;
            if ((flags & 64) != 0)
                return new PolyfaceMesh(
                    vertexes.Where(v => (v.I(70) & 64) != 0).Select(v => v.P(10)).ToArray(),
                    vertexes.Where(v => (v.I(70) & 192) == 128)
                        .Select(v => new PolyfaceMeshFace(new[] { 71, 72, 73, 74 }.Select(c => (short)v.I(c)).Where(i => i != 0).ToArray()))
                        .ToList());
            if ((flags & 16) != 0) return null; // polygon mesh
            IEnumerable<Record> points = vertexes.Where(v => (v.I(70) & 16) == 0); // not spline frame points
            if ((flags & 8) != 0) return new Polyline3D(points.Select(v => v.P(10)), closed);
            return new Polyline2D(points.Select(v => new Polyline2DVertex(v.P2(10), v.D(42))), closed) { Elevation = r.D(30) };
        }

        private static Spline ReadSpline(Record r)
        {
            List<double> knots = new List<double>(), weights = new List<double>();
            List<double[]> points = new List<double[]>();
            foreach (KeyValuePair<int, string> p in r.Pairs)
                switch (p.Key)
                {
                    case 40: knots.Add(Dbl(p.Value)); break;
                    case 41: weights.Add(Dbl(p.Value)); break;
                    case 10: points.Add(new[] { Dbl(p.Value), 0, 0 }); break;
                    case 20: if (points.Count > 0) points[points.Count - 1][1] = Dbl(p.Value); break;
                    case 30: if (points.Count > 0) points[points.Count - 1][2] = Dbl(p.Value); break;
                }
            if (weights.Count != points.Count) weights = points.Select(p => 1.0).ToList();
            return new Spline(points.Select(p => new Vector3(p[0], p[1], p[2])), weights, knots, (short)r.I(71, 3), (r.I(70) & 3) != 0);
        }

        /// <summary>Boundary loops of a hatch; ellipse and spline edges are skipped.</summary>
        private static Hatch ReadHatch(Record r)
        {
            List<KeyValuePair<int, string>> p = r.Pairs;
            int i = 0;
            double Take(int code, double missing = 0) => i < p.Count && p[i].Key == code ? Dbl(p[i++].Value) : missing;
            double elevation = 0;
            string pattern = "SOLID";
            for (; i < p.Count && p[i].Key != 91; i++)
                if (p[i].Key == 30) elevation = Dbl(p[i].Value);
                else if (p[i].Key == 2) pattern = p[i].Value.Trim();
            int pathCount = (int)Take(91);
            List<HatchBoundaryPath> paths = new List<HatchBoundaryPath>();
            for (int k = 0; k < pathCount; k++)
            {
                while (i < p.Count && p[i].Key != 92) i++;
                HatchBoundaryPath path = new HatchBoundaryPath();
                if (((int)Take(92) & 2) != 0)
                {
                    Take(72);
                    bool closed = Take(73) != 0;
                    List<double[]> vertexes = new List<double[]>();
                    for (int n = (int)Take(93); n > 0; n--) vertexes.Add(new[] { Take(10), Take(20), Take(42) });
                    path.Edges.Add(new HatchBoundaryPath.Polyline(vertexes.Select(v => new Vector3(v[0], v[1], v[2])).ToArray(), closed));
                }
                else
                    for (int n = (int)Take(93); n > 0; n--)
                        switch ((int)Take(72))
                        {
                            case 1:
                                path.Edges.Add(new HatchBoundaryPath.Line(new Vector2(Take(10), Take(20)), new Vector2(Take(11), Take(21))));
                                break;
                            case 2:
                                path.Edges.Add(new HatchBoundaryPath.Arc(new Vector2(Take(10), Take(20)), Take(40), Take(50), Take(51), Take(73) != 0));
                                break;
                            // Ellipse edges are read past and discarded here, as are the spline
                            // edges below, whereas netDxf keeps both kinds of edge in a hatch
                            // boundary path.
                            case 3:
                                Take(10); Take(20); Take(11); Take(21); Take(40); Take(50); Take(51); Take(73);
                                break;
                            case 4:
                                Take(94);
                                bool rational = Take(73) != 0;
                                Take(74);
                                int knots = (int)Take(95), controls = (int)Take(96);
                                for (int j = 0; j < knots; j++) Take(40);
                                for (int j = 0; j < controls; j++) { Take(10); Take(20); if (rational) Take(42); }
                                // Fit data (2010 and later): 97 count, 11/21 points, 12/22 and 13/23 tangents. The 97 that
                                // ends a loop is followed by 330, 92 or the pattern codes, never by 11-13, 72 or 97.
                                int after = i + 1 < p.Count ? p[i + 1].Key : 0;
                                if (i < p.Count && p[i].Key == 97 && (after >= 11 && after <= 13 || after == 72 || after == 97))
                                {
                                    for (int j = (int)Take(97); j > 0; j--) { Take(11); Take(21); }
                                    Take(12); Take(22); Take(13); Take(23);
                                }
                                break;
                        }
                paths.Add(path);
            }
            return new Hatch(new HatchPattern(pattern), paths, false) { Elevation = elevation };
        }

        private EntityObject ReadDimension(Record r)
        {
            DimensionStyle style = StyleNamed(r.S(3));
            Dimension d;
            switch (r.I(70) & 7)
            {
                case 0: d = new LinearDimension(r.P2(13), r.P2(14), r.D(50), r.P2(10), style); break;
                case 1: d = new AlignedDimension(r.P2(13), r.P2(14), r.P2(10), style); break;
                case 2: d = new Angular2LineDimension(r.P2(13), r.P2(14), r.P2(15), r.P2(10), r.P2(16), style); break;
                case 3: d = new DiametricDimension(Vec.Mid(r.P2(10), r.P2(15)), r.P2(15), style); break;
                case 4: d = new RadialDimension(r.P2(10), r.P2(15), style); break;
                case 5: d = new Angular3PointDimension(r.P2(15), r.P2(13), r.P2(14), r.P2(10), style); break;
                // Ordinate dimensions come out as null here and are dropped, whereas netDxf reads
                // them as OrdinateDimension entities.
                default: return null; // ordinate dimensions
            }
            d.UserText = r.S(1);
            d.TextPosition = r.P2(11);
            dimensionBlocks.Add((d, r.S(2)));
            return d;
        }

        private EntityObject ReadLeader(Record r)
        {
            List<Vector2> vertexes = new List<Vector2>();
            foreach (KeyValuePair<int, string> p in r.Pairs)
                if (p.Key == 10) vertexes.Add(new Vector2(Dbl(p.Value), 0));
                else if (p.Key == 20 && vertexes.Count > 0) vertexes[vertexes.Count - 1] = new Vector2(vertexes[vertexes.Count - 1].X, Dbl(p.Value));
            if (vertexes.Count < 2) return null;
            Leader leader = new Leader(vertexes, StyleNamed(r.S(3))) { HasHookline = r.I(75) != 0 };
            if (r.S(340) != null) annotations.Add((leader, r.S(340)));
            return leader;
        }
    }
}
