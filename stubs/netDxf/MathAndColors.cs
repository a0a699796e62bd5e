// Stand-in for the netDxf library: vectors, colors, lineweights, units, header variables and table collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using netDxf.Tables;
using netDxf.Units;

namespace netDxf
{
    public readonly struct Vector2
    {
        public Vector2(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static Vector2 Zero => new Vector2(0, 0);
        public static double Distance(Vector2 u, Vector2 v) => Math.Sqrt((u.X - v.X) * (u.X - v.X) + (u.Y - v.Y) * (u.Y - v.Y));
    }

    public readonly struct Vector3
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3 operator *(Vector3 v, double s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
    }

    /// <summary>Object coordinate system of an extrusion direction (DXF arbitrary axis algorithm).</summary>
    internal static class Ocs
    {
        internal static readonly Vector3 UnitZ = new Vector3(0, 0, 1);

        internal static bool IsUnitZ(Vector3 n) => Math.Abs(n.X) < 1e-12 && Math.Abs(n.Y) < 1e-12 && n.Z > 0;

        private static void Axes(Vector3 normal, out Vector3 ax, out Vector3 ay, out Vector3 n)
        {
            double l = Math.Sqrt(normal.X * normal.X + normal.Y * normal.Y + normal.Z * normal.Z);
            n = new Vector3(normal.X / l, normal.Y / l, normal.Z / l);
            ax = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? new Vector3(n.Z, 0, -n.X) : new Vector3(-n.Y, n.X, 0);
            double al = Math.Sqrt(ax.X * ax.X + ax.Y * ax.Y + ax.Z * ax.Z);
            ax = new Vector3(ax.X / al, ax.Y / al, ax.Z / al);
            ay = new Vector3(n.Y * ax.Z - n.Z * ax.Y, n.Z * ax.X - n.X * ax.Z, n.X * ax.Y - n.Y * ax.X);
        }

        internal static Vector3 ToWcs(Vector3 p, Vector3 normal)
        {
            if (IsUnitZ(normal)) return p;
            Axes(normal, out Vector3 ax, out Vector3 ay, out Vector3 n);
            return new Vector3(p.X * ax.X + p.Y * ay.X + p.Z * n.X, p.X * ax.Y + p.Y * ay.Y + p.Z * n.Y, p.X * ax.Z + p.Y * ay.Z + p.Z * n.Z);
        }

        internal static Vector3 ToOcs(Vector3 p, Vector3 normal)
        {
            if (IsUnitZ(normal)) return p;
            Axes(normal, out Vector3 ax, out Vector3 ay, out Vector3 n);
            return new Vector3(p.X * ax.X + p.Y * ax.Y + p.Z * ax.Z, p.X * ay.X + p.Y * ay.Y + p.Z * ay.Z, p.X * n.X + p.Y * n.Y + p.Z * n.Z);
        }
    }

    /// <summary>AutoCAD color index (group 62), with an optional true color (group 420).</summary>
    public class AciColor
    {
        public AciColor(short index) { Index = index; }

        /// <summary>Keeps the exact color as true color and the nearest index for readers that use only 62.</summary>
        public AciColor(Color color)
        {
            TrueColor = color.ToArgb() & 0xFFFFFF;
            double best = double.MaxValue;
            for (short i = 1; i < 256; i++)
            {
                double d = Distance(Palette[i], color);
                if (i == 7) d = Math.Min(d, Distance(0, color)); // 7 is drawn black on a white background
                if (d < best) { best = d; Index = i; }
            }
        }

        internal AciColor(short index, int? trueColor) { Index = index; TrueColor = trueColor; }

        internal short Index { get; }
        internal int? TrueColor { get; }

        public bool IsByLayer => Index == 256 && TrueColor == null;
        public bool IsByBlock => Index == 0 && TrueColor == null;
        public static AciColor Red => new AciColor(1);
        public static AciColor Green => new AciColor(3);
        public static AciColor Blue => new AciColor(5);
        internal static AciColor ByLayer => new AciColor(256);
        internal static AciColor ByBlock => new AciColor(0);

        public Color ToColor() => Color.FromArgb(255, Color.FromArgb(TrueColor ?? Palette[Index > 0 && Index < 256 ? Index : 7]));

        private static double Distance(int rgb, Color c)
        {
            int r = ((rgb >> 16) & 255) - c.R, g = ((rgb >> 8) & 255) - c.G, b = (rgb & 255) - c.B;
            return r * r + g * g + b * b;
        }

        /// <summary>The standard AutoCAD palette: 1-9 fixed, 10-249 24 hues x 5 values x 2 saturations, 250-255 grays.</summary>
        private static readonly int[] Palette = BuildPalette();

        private static int[] BuildPalette()
        {
            int[] p = new int[256];
            int[] fixedColors = { 0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };
            Array.Copy(fixedColors, p, 10);
            double[] values = { 1, 0.8, 0.6, 0.5, 0.3 };
            for (int i = 10; i < 250; i++)
            {
                double h = (i - 10) / 10 * 15.0 / 60.0, v = values[i % 10 / 2] * 255, s = i % 2 == 0 ? 1 : 0.5;
                double c = v * s, x = c * (1 - Math.Abs(h % 2 - 1)), m = v - c;
                double[] rgb;
                switch ((int)h)
                {
                    case 0: rgb = new[] { c, x, 0 }; break;
                    case 1: rgb = new[] { x, c, 0 }; break;
                    case 2: rgb = new[] { 0, c, x }; break;
                    case 3: rgb = new[] { 0, x, c }; break;
                    case 4: rgb = new[] { x, 0, c }; break;
                    default: rgb = new[] { c, 0, x }; break;
                }
                p[i] = ((int)(rgb[0] + m) << 16) | ((int)(rgb[1] + m) << 8) | (int)(rgb[2] + m);
            }
            int[] grays = { 51, 80, 105, 130, 190, 255 };
            for (int i = 0; i < 6; i++) p[250 + i] = grays[i] * 0x010101;
            return p;
        }
    }

    /// <summary>Line weights in hundredths of a millimetre (group 370).</summary>
    public enum Lineweight : short
    {
        Default = -3, ByBlock = -2, ByLayer = -1,
        W0 = 0, W5 = 5, W9 = 9, W13 = 13, W15 = 15, W18 = 18, W20 = 20, W25 = 25, W30 = 30, W35 = 35, W40 = 40,
        W50 = 50, W53 = 53, W60 = 60, W70 = 70, W80 = 80, W90 = 90, W100 = 100, W106 = 106, W120 = 120,
        W140 = 140, W158 = 158, W200 = 200, W211 = 211
    }

    /// <summary>Transparency in percent, 0 = opaque ... 90 (group 440).</summary>
    public class Transparency
    {
        /// <summary>
        /// The value is kept without a range check, while netDxf throws an
        /// ArgumentOutOfRangeException for values outside 0 to 90.
        /// </summary>
        public Transparency(short value) { Value = value; }
        internal short Value { get; }
    }
}

namespace netDxf.Header
{
    public class HeaderVariables
    {
        public DrawingUnits InsUnits { get; internal set; }
    }
}

namespace netDxf.Units
{
    public enum DrawingUnits
    {
        Unitless, Inches, Feet, Miles, Millimeters, Centimeters, Meters, Kilometers, Microinches, Mils, Yards,
        Angstroms, Nanometers, Microns, Decimeters, Decameters, Hectometers, Gigameters, AstronomicalUnits, LightYears, Parsecs
    }

    /// <summary>DIMAUNIT values (group 275) the program uses.</summary>
    public enum AngleUnitType { DecimalDegrees = 0, Gradians = 2 }

    /// <summary>IMAGEDEF resolution units (group 281); the program writes unitless images.</summary>
    public enum ImageResolutionUnits { Unitless = 0 }

    public static class UnitHelper
    {
        private static readonly double[] Metres =
        {
            1, 0.0254, 0.3048, 1609.344, 0.001, 0.01, 1, 1000, 2.54e-8, 2.54e-5, 0.9144,
            1e-10, 1e-9, 1e-6, 0.1, 10, 100, 1e9, 1.495978707e11, 9.4607304725808e15, 3.0856775814913673e16
        };

        /// <summary>Factor that turns a length in <paramref name="from"/> units into <paramref name="to"/> units; 1 when either is unitless.</summary>
        public static double ConversionFactor(DrawingUnits from, DrawingUnits to)
        {
            int f = (int)from, t = (int)to;
            if (f <= 0 || t <= 0 || f >= Metres.Length || t >= Metres.Length) return 1;
            return Metres[f] / Metres[t];
        }
    }
}

namespace netDxf.Collections
{
    /// <summary>Named table entries of a document (layers, linetypes, ...), looked up without regard to case.</summary>
    public class TableObjects<T> : IEnumerable<T> where T : TableObject
    {
        private readonly List<T> list = new List<T>();
        private readonly Dictionary<string, T> names = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        internal TableObjects(DxfDocument owner) { Owner = owner; }

        public DxfDocument Owner { get; }
        public bool Contains(string name) => name != null && names.ContainsKey(name);
        public T this[string name] => name != null && names.TryGetValue(name, out T item) ? item : null;

        /// <summary>Adds the entry unless one with the same name is there; returns the entry kept.</summary>
        internal T Add(T item)
        {
            if (names.TryGetValue(item.Name, out T old)) return old;
            names[item.Name] = item;
            list.Add(item);
            return item;
        }

        public IEnumerator<T> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>Folders searched for support files; the reader of this stand-in needs none.</summary>
    public class SupportFolders
    {
    }
}
