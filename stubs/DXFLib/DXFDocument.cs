// Stand-in for the DXFLib library: reads the entities of an ASCII DXF (LWPOLYLINE, POLYLINE/VERTEX, 3DFACE; others by type name).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DXFLib
{
    /// <summary>
    /// Reads only the ENTITIES section, and only the X/Y of LWPOLYLINE vertices, the X/Y/Z of
    /// VERTEX locations and the 3DFACE corners. Every other entity keeps just its type name,
    /// whereas DXFLib also loads the header, tables and blocks.
    /// </summary>
    public class DXFDocument
    {
        /// <summary>The entities of the ENTITIES section; VERTEX entities sit in their POLYLINE's Children.</summary>
        public List<DXFEntity> Entities { get; } = new List<DXFEntity>();

        public void Load(string file)
        {
            string[] satirlar = Metin(File.ReadAllBytes(file)).Split('\n');
            string bolum = null;
            bool bolumAdi = false;
            DXFEntity nesne = null;
            DXFPolyLine polyline = null;
            for (int i = 0; i + 1 < satirlar.Length; i += 2)
            {
                int kod = int.Parse(satirlar[i].Trim(), CultureInfo.InvariantCulture);
                string deger = satirlar[i + 1].Trim();
                if (kod == 0)
                {
                    bolumAdi = deger == "SECTION";
                    if (deger == "ENDSEC") bolum = null;
                    nesne = bolum != "ENTITIES" ? null : Yeni(deger);
                    if (deger == "SEQEND" || nesne is DXFPolyLine) polyline = nesne as DXFPolyLine;
                    if (nesne is DXFVertex && polyline != null) polyline.Children.Add(nesne);
                    else if (nesne != null && deger != "SEQEND") Entities.Add(nesne);
                    continue;
                }
                if (kod == 2 && bolumAdi) { bolum = deger; bolumAdi = false; continue; }
                if (nesne == null || kod < 10 || kod > 33) continue;
                double v = double.Parse(deger, NumberStyles.Float, CultureInfo.InvariantCulture);
                if (nesne is DXFLWPolyLine lw)
                {
                    if (kod == 10) lw.Elements.Add(new DXFLWPolyLine.Element { Vertex = new DXFPoint { X = v } });
                    else if (kod == 20 && lw.Elements.Count > 0) lw.Elements[lw.Elements.Count - 1].Vertex.Y = v;
                }
                else if (nesne is DXF3DFace yuz && kod % 10 <= 3)
                    Ata(yuz.Corners[kod % 10] ?? (yuz.Corners[kod % 10] = new DXFPoint()), kod, v);
                else if (nesne is DXFVertex kose && kod % 10 == 0)
                    Ata(kose.Location, kod, v);
            }
        }

        private static DXFEntity Yeni(string tur)
        {
            switch (tur)
            {
                case "LWPOLYLINE": return new DXFLWPolyLine { EntityType = tur };
                case "POLYLINE": return new DXFPolyLine { EntityType = tur };
                case "VERTEX": return new DXFVertex { EntityType = tur };
                case "3DFACE": return new DXF3DFace { EntityType = tur };
                default: return new DXFEntity { EntityType = tur };
            }
        }

        /// <summary>Sets X, Y or Z from a group code 1x, 2x or 3x.</summary>
        private static void Ata(DXFPoint p, int kod, double v)
        {
            if (kod / 10 == 1) p.X = v; else if (kod / 10 == 2) p.Y = v; else p.Z = v;
        }

        /// <summary>UTF-8 (AutoCAD 2007 and later); otherwise the code page named by $DWGCODEPAGE.</summary>
        private static string Metin(byte[] veri)
        {
            try { return new UTF8Encoding(false, true).GetString(veri); }
            catch (DecoderFallbackException)
            {
                Match m = Regex.Match(Encoding.GetEncoding(28591).GetString(veri), @"\$DWGCODEPAGE\s+3\s+ANSI_(\d+)");
                return Encoding.GetEncoding(m.Success ? int.Parse(m.Groups[1].Value) : 1252).GetString(veri);
            }
        }
    }

    public class DXFPoint
    {
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
    }

    public class DXFEntity
    {
        /// <summary>The DXF type name (group 0), e.g. "LWPOLYLINE".</summary>
        public string EntityType { get; set; }
    }

    public class DXFLWPolyLine : DXFEntity
    {
        public List<Element> Elements { get; } = new List<Element>();

        public class Element
        {
            public DXFPoint Vertex { get; set; }
        }
    }

    public class DXFPolyLine : DXFEntity
    {
        /// <summary>The VERTEX entities up to SEQEND.</summary>
        public List<DXFEntity> Children { get; } = new List<DXFEntity>();
    }

    public class DXFVertex : DXFEntity
    {
        public DXFPoint Location { get; } = new DXFPoint();
    }

    public class DXF3DFace : DXFEntity
    {
        /// <summary>The four corners (groups 10-13); a corner missing from the file stays null.</summary>
        public DXFPoint[] Corners { get; } = new DXFPoint[4];
    }
}
