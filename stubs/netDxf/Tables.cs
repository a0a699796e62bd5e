// Stand-in for the netDxf library: table entries (layers, linetypes, dimension styles), blocks and image definitions.
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf.Blocks;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Objects;
using netDxf.Units;

namespace netDxf.Tables
{
    public abstract class TableObject
    {
        /// <summary>Names given through the public constructors must be valid AutoCAD symbol names.</summary>
        protected TableObject(string name, bool check)
        {
            if (check && (string.IsNullOrWhiteSpace(name) || name.IndexOfAny("<>/\\\":;?*|=`".ToCharArray()) >= 0))
                throw new ArgumentException("Invalid table object name: " + name, nameof(name));
            Name = name;
        }

        public string Name { get; }
    }

    public class Layer : TableObject
    {
        public Layer(string name) : base(name, true) { }
        internal Layer(string name, bool check) : base(name, check) { }

        public AciColor Color { get; set; } = new AciColor(7);
        public Lineweight Lineweight { get; internal set; } = Lineweight.Default;
        public bool IsVisible { get; set; } = true;
        public bool IsFrozen { get; internal set; }
        public bool IsLocked { get; set; }
        internal Linetype Linetype { get; set; } = Linetype.Continuous;
    }

    public class Linetype : TableObject
    {
        public Linetype(string name, IEnumerable<LinetypeSegment> segments, string description) : this(name, segments, description, true) { }

        internal Linetype(string name, IEnumerable<LinetypeSegment> segments, string description, bool check) : base(name, check)
        {
            Segments = segments?.ToList() ?? new List<LinetypeSegment>();
            Description = description ?? "";
        }

        internal List<LinetypeSegment> Segments { get; }
        internal string Description { get; }

        public static Linetype Continuous { get; } = new Linetype("Continuous", null, "Solid line", false);
        internal static Linetype ByLayer { get; } = new Linetype("ByLayer", null, "", false);
        internal static Linetype ByBlock { get; } = new Linetype("ByBlock", null, "", false);
    }

    public abstract class LinetypeSegment
    {
        internal LinetypeSegment(double length) { Length = length; }
        /// <summary>Dash (positive), gap (negative) or dot (zero) length (group 49).</summary>
        internal double Length { get; }
    }

    public class LinetypeSimpleSegment : LinetypeSegment
    {
        public LinetypeSimpleSegment(double length) : base(length) { }
    }

    public enum DimensionStyleTextVerticalPlacement { Centered = 0, Above = 1 }

    /// <summary>Dimension style (DIMSTYLE table); defaults are AutoCAD's "Standard" values.</summary>
    public class DimensionStyle : TableObject
    {
        public DimensionStyle(string name) : base(name, true) { }
        internal DimensionStyle(string name, bool check) : base(name, check) { }

        public double DimScaleOverall { get; set; } = 1;                 // DIMSCALE 40
        public double TextHeight { get; set; } = 0.18;                   // DIMTXT 140
        public double TextOffset { get; set; } = 0.09;                   // DIMGAP 147
        public DimensionStyleTextVerticalPlacement TextVerticalPlacement { get; set; } // DIMTAD 77
        public short LengthPrecision { get; set; } = 4;                  // DIMDEC 271
        public short AngularPrecision { get; set; }                      // DIMADEC 179
        public double DimScaleLinear { get; set; } = 1;                  // DIMLFAC 144
        public string DimPrefix { get; set; } = "";                      // DIMPOST 3, before "<>"
        public string DimSuffix { get; set; } = "";                      // DIMPOST 3, after "<>"
        public char DecimalSeparator { get; set; } = '.';                // DIMDSEP 278
        public AngleUnitType DimAngularUnits { get; set; }               // DIMAUNIT 275
        public double ArrowSize { get; set; } = 0.18;                    // DIMASZ 41
        public double ExtLineOffset { get; set; } = 0.0625;              // DIMEXO 42
        public double ExtLineExtend { get; set; } = 0.18;                // DIMEXE 44
        public double DimLineExtend { get; set; }                        // DIMDLE 46
        /// <summary>Arrowhead blocks (DIMBLK1 343 / DIMBLK2 344); null is the closed filled arrow.</summary>
        public Block DimArrow1 { get; set; }
        public Block DimArrow2 { get; set; }

        internal static DimensionStyle Standard => new DimensionStyle("Standard");
    }

    /// <summary>AutoCAD's named arrowhead blocks, drawn one unit long with the tip at the origin pointing to +X.</summary>
    public static class DimensionArrowhead
    {
        public static Block ArchitecturalTick => new Block("_ArchTick", new EntityObject[] { new Line(new Vector3(-0.5, -0.5, 0), new Vector3(0.5, 0.5, 0)) });
        public static Block Dot => new Block("_Dot", new EntityObject[] { new Circle(new Vector3(0, 0, 0), 0.25) });
        public static Block Open => new Block("_Open", new EntityObject[]
        {
            new Line(new Vector3(0, 0, 0), new Vector3(-1, 1.0 / 6, 0)), new Line(new Vector3(0, 0, 0), new Vector3(-1, -1.0 / 6, 0))
        });
        public static Block None => new Block("_None", new EntityObject[0]);
    }
}

namespace netDxf.Blocks
{
    public class Block
    {
        internal Block(string name, IEnumerable<EntityObject> entities) : this(new BlockRecord(name), entities) { }

        internal Block(BlockRecord record, IEnumerable<EntityObject> entities)
        {
            Record = record;
            foreach (EntityObject e in entities)
            {
                e.Owner = this;
                Entities.Add(e);
            }
        }

        public string Name => Record.Name;
        public List<EntityObject> Entities { get; } = new List<EntityObject>();
        public BlockRecord Record { get; }
    }

    public class BlockRecord : Tables.TableObject
    {
        internal BlockRecord(string name) : base(name, false) { }

        /// <summary>Set for the model and paper space records only.</summary>
        public Layout Layout { get; internal set; }
        /// <summary>Insertion units of the block (BLOCK_RECORD group 70).</summary>
        public DrawingUnits Units { get; internal set; }
        public TableObjects<BlockRecord> Owner { get; internal set; }
    }
}

namespace netDxf.Objects
{
    public class Layout
    {
        internal Layout() { }
    }

    /// <summary>Raster image file referenced by IMAGE entities (IMAGEDEF object).</summary>
    public class ImageDefinition
    {
        /// <summary>The resolutions only matter with resolution units; the program writes unitless images.</summary>
        public ImageDefinition(string file, int width, double horizontalResolution, int height, double verticalResolution, ImageResolutionUnits units)
        {
            // The resolution and unit arguments are dropped by this stub, whereas netDxf's
            // ImageDefinition keeps them as HorizontalResolution, VerticalResolution and
            // ResolutionUnits.
            File = file;
            Width = width;
            Height = height;
        }

        internal string File { get; }
        internal int Width { get; }
        internal int Height { get; }
    }
}
