// Stand-in for the ACadSharp library: the document model (document, layers, block records, MLeader context data, CSMath.XYZ).
using System;
using System.Collections;
using System.Collections.Generic;
using ACadSharp.Entities;
using ACadSharp.Objects;
using ACadSharp.Tables;
using ACadSharp.Tables.Collections;

namespace ACadSharp
{
    /// <summary>A drawing: its layers, its block records and the model-space entities.</summary>
    public class CadDocument
    {
        public LayersTable Layers { get; } = new LayersTable();

        public List<BlockRecord> BlockRecords { get; } = new List<BlockRecord> { new BlockRecord { Name = BlockRecord.ModelSpaceName } };

        /// <summary>The entities of the model space block record.</summary>
        public List<Entity> Entities => BlockRecords.Find(b => string.Equals(b.Name, BlockRecord.ModelSpaceName, StringComparison.OrdinalIgnoreCase)).Entities;
    }

    public abstract class CadObject
    {
        // Extension dictionary; DwgOkuyucu clears it by reflection under this name.
        private CadDictionary _xdictionary = null;

        public CadDictionary XDictionary => _xdictionary;
    }

    /// <summary>An AutoCAD colour: an ACI index (group 62) or a true colour (group 420).</summary>
    public struct Color
    {
        internal short Index;
        internal int? TrueColor;

        public byte R => (byte)(Rgb >> 16);
        public byte G => (byte)(Rgb >> 8);
        public byte B => (byte)Rgb;

        private int Rgb => TrueColor ?? AciRgb(Index);

        /// <summary>The standard AutoCAD palette: 1-9 fixed, 10-249 hue steps of 15 degrees, 250-255 greys.</summary>
        private static int AciRgb(int i)
        {
            if (i >= 1 && i <= 9) return new[] { 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 }[i - 1];
            if (i >= 250 && i <= 255) return new[] { 51, 80, 105, 130, 190, 255 }[i - 250] * 0x010101;
            if (i < 10 || i > 255) return 0xFFFFFF;
            double ust = 255 * new[] { 1, .65, .5, .3, .15 }[i % 10 / 2], alt = i % 2 == 0 ? 0 : ust / 2;
            double aci = (i / 10 - 1) * 15 / 60.0, f = aci - Math.Floor(aci), art = alt + (ust - alt) * f, azal = ust - (ust - alt) * f;
            double[] rgb;
            switch ((int)aci)
            {
                case 0: rgb = new[] { ust, art, alt }; break;
                case 1: rgb = new[] { azal, ust, alt }; break;
                case 2: rgb = new[] { alt, ust, art }; break;
                case 3: rgb = new[] { alt, azal, ust }; break;
                case 4: rgb = new[] { art, alt, ust }; break;
                default: rgb = new[] { ust, alt, azal }; break;
            }
            return ((int)rgb[0] << 16) | ((int)rgb[1] << 8) | (int)rgb[2];
        }
    }
}

namespace ACadSharp.Tables
{
    public class Layer : CadObject
    {
        public string Name { get; set; }
        public Color Color { get; set; } = new Color { Index = 7 };
    }

    public class BlockRecord : CadObject
    {
        internal const string ModelSpaceName = "*Model_Space";

        public string Name { get; set; }
        public List<Entity> Entities { get; } = new List<Entity>();
    }
}

namespace ACadSharp.Tables.Collections
{
    /// <summary>The LAYER table.</summary>
    public class LayersTable : CadObject, IEnumerable<Layer>
    {
        private readonly List<Layer> _katmanlar = new List<Layer>();

        /// <summary>The layer with this name; created and added when missing.</summary>
        internal Layer Getir(string ad)
        {
            Layer katman = _katmanlar.Find(k => string.Equals(k.Name, ad, StringComparison.OrdinalIgnoreCase));
            if (katman == null) _katmanlar.Add(katman = new Layer { Name = ad });
            return katman;
        }

        public IEnumerator<Layer> GetEnumerator() => _katmanlar.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace ACadSharp.Objects
{
    /// <summary>An extension dictionary (only referenced through CadObject.XDictionary).</summary>
    public class CadDictionary : CadObject
    {
    }

    public class MultiLeaderStyle : CadObject
    {
        public string Name { get; set; }
    }

    /// <summary>The CONTEXT_DATA{ part of a MULTILEADER: text and leader geometry.</summary>
    public class MultiLeaderObjectContextData : CadObject
    {
        public List<LeaderRoot> LeaderRoots { get; } = new List<LeaderRoot>();
        public double TextHeight { get; set; }
        public double ArrowheadSize { get; set; }
        public double LandingGap { get; set; }
        public bool HasTextContents { get; set; }
        public string TextLabel { get; set; }

        /// <summary>A LEADER{ block: the point where its lines meet the text (landing).</summary>
        public class LeaderRoot
        {
            public CSMath.XYZ ConnectionPoint { get; set; }
            public List<LeaderLine> Lines { get; } = new List<LeaderLine>();
        }

        /// <summary>A LEADER_LINE{ block: its vertices from the arrowhead on.</summary>
        public class LeaderLine
        {
            public List<CSMath.XYZ> Points { get; } = new List<CSMath.XYZ>();
        }
    }
}

namespace ACadSharp.XData
{
    /// <summary>Placeholder: the program names this namespace only in a using line.</summary>
    public static class Placeholder
    {
    }
}

namespace CSMath
{
    public struct XYZ
    {
        public double X, Y, Z;
    }
}
