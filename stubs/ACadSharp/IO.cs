// Stand-in for the ACadSharp library: DWG reader (not supported), DXF ASCII reader and writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ACadSharp.Entities;
using ACadSharp.Objects;
using ACadSharp.Tables;
using CSMath;

namespace ACadSharp.IO
{
    /// <summary>
    /// Covers only a small part of what ACadSharp reads and writes, whereas the real library
    /// handles DWG and binary DXF and carries every table, block and entity type. DxfReader keeps
    /// layers, block record names, dictionary entry names and MULTILEADER entities. It links each
    /// multileader to its style and arrowhead only after the whole file has been read. DxfWriter
    /// emits a two-variable header, the block record and layer tables, the model-space entities as
    /// MULTILEADER or SPLINE records, and one dictionary of style names.
    /// </summary>
    public static class DwgReader
    {
        /// <summary>The DWG binary format is not rebuilt in this stand-in.</summary>
        public static CadDocument Read(string file)
        {
            // Every DWG file is refused here, whereas ACadSharp's DwgReader parses the binary DWG
            // format.
            throw new NotSupportedException("DWG dosyaları bu sürümde okunamıyor; dosyayı DXF olarak kaydedip açın.");
        }
    }

    /// <summary>
    /// Reads an ASCII DXF: layers (name, colour), block record names, dictionary entry names
    /// (for the MLeader style names) and the MULTILEADER entities of the ENTITIES section.
    /// </summary>
    public static class DxfReader
    {
        public static CadDocument Read(Stream stream)
        {
            var bellek = new MemoryStream();
            stream.CopyTo(bellek);
            string[] satirlar = Metin(bellek.ToArray()).Split('\n');
            var doc = new CadDocument();
            var bloklar = new Dictionary<string, BlockRecord>();
            var adlar = new Dictionary<string, string>();
            var stiller = new List<(MultiLeader Ml, string Stil, string Ok)>();
            string bolum = null, tablo = null, tur = null;
            var kayit = new List<(int Kod, string Deger)>();
            for (int i = 0; i + 1 < satirlar.Length; i += 2)
            {
                int kod = int.Parse(satirlar[i].Trim(), CultureInfo.InvariantCulture);
                string deger = satirlar[i + 1].Trim();
                if (kod != 0) { kayit.Add((kod, deger)); continue; }
                // A record ends at the next group 0.
                string ad = kayit.FirstOrDefault(g => g.Kod == 2).Deger;
                // Header variables, the BLOCKS section, other tables, other objects and every
                // entity type except MULTILEADER are skipped here, while ACadSharp's reader loads
                // them into the document.
                if (tur == "SECTION") bolum = ad;
                else if (tur == "TABLE") tablo = ad;
                else if (bolum == "TABLES" && tur == "LAYER" && tablo == "LAYER")
                {
                    Layer katman = doc.Layers.Getir(ad);
                    foreach (var (k, d) in kayit)
                        if (k == 62) katman.Color = new Color { Index = Math.Abs(short.Parse(d, CultureInfo.InvariantCulture)) };
                        else if (k == 420) katman.Color = new Color { Index = katman.Color.Index, TrueColor = int.Parse(d, CultureInfo.InvariantCulture) & 0xFFFFFF };
                }
                else if (bolum == "TABLES" && tur == "BLOCK_RECORD")
                {
                    BlockRecord blok = doc.BlockRecords.Find(b => string.Equals(b.Name, ad, StringComparison.OrdinalIgnoreCase));
                    if (blok == null) doc.BlockRecords.Add(blok = new BlockRecord { Name = ad });
                    string tutamak = Tutamak(kayit.FirstOrDefault(g => g.Kod == 5).Deger);
                    if (tutamak != null) bloklar[tutamak] = blok;
                }
                else if (bolum == "OBJECTS" && tur == "DICTIONARY")
                {
                    for (int j = 0; j + 1 < kayit.Count; j++)
                        if (kayit[j].Kod == 3 && (kayit[j + 1].Kod == 350 || kayit[j + 1].Kod == 360))
                            adlar[kayit[j + 1].Deger.ToUpperInvariant()] = kayit[j].Deger;
                }
                else if (bolum == "ENTITIES" && tur == "MULTILEADER")
                {
                    MultiLeader ml = MultiLeaderOku(kayit, out string stil, out string ok);
                    stiller.Add((ml, stil, ok));
                    Ekle(doc, ml, kayit);
                }
                tur = deger;
                kayit.Clear();
            }
            // Style and arrowhead handles point into OBJECTS and BLOCK_RECORD, which may come later.
            var stilNesneleri = new Dictionary<string, MultiLeaderStyle>();
            foreach (var (ml, stil, ok) in stiller)
            {
                if (stil != null && adlar.TryGetValue(stil, out string stilAdi))
                {
                    // Only the style's name is filled in, whereas ACadSharp reads the MLEADERSTYLE
                    // object with all its settings.
                    if (!stilNesneleri.TryGetValue(stil, out MultiLeaderStyle s)) stilNesneleri[stil] = s = new MultiLeaderStyle { Name = stilAdi };
                    ml.Style = s;
                }
                if (ok != null && bloklar.TryGetValue(ok, out BlockRecord blok)) ml.Arrowhead = blok;
            }
            return doc;
        }

        /// <summary>UTF-8 (AutoCAD 2007 and later); otherwise the code page named by $DWGCODEPAGE.</summary>
        internal static string Metin(byte[] veri)
        {
            try { return new UTF8Encoding(false, true).GetString(veri); }
            catch (DecoderFallbackException)
            {
                Match m = Regex.Match(Encoding.GetEncoding(28591).GetString(veri), @"\$DWGCODEPAGE\s+3\s+ANSI_(\d+)");
                return Encoding.GetEncoding(m.Success ? int.Parse(m.Groups[1].Value) : 1252).GetString(veri);
            }
        }

        private static string Tutamak(string d)
        {
            return string.IsNullOrEmpty(d) || d == "0" ? null : d.ToUpperInvariant();
        }

        /// <summary>
        /// Of the common entity groups only the layer is read, whereas ACadSharp also reads colour,
        /// linetype, lineweight and the handle.
        /// </summary>
        private static void Ekle(CadDocument doc, Entity e, List<(int Kod, string Deger)> kayit)
        {
            e.Layer = doc.Layers.Getir(kayit.FirstOrDefault(g => g.Kod == 8).Deger ?? "0");
            doc.Entities.Add(e);
        }

        private static double Sayi(string d) => double.Parse(d, NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>Sets X, Y or Z of a point from a group code ending in 10, 20 or 30 (11/21/31 ...).</summary>
        private static XYZ Koordinat(XYZ p, int kod, double v)
        {
            int eksen = kod / 10 % 10;
            if (eksen == 1) p.X = v; else if (eksen == 2) p.Y = v; else p.Z = v;
            return p;
        }

        /// <summary>Adds a point at group 1x and fills in its Y/Z at groups 2x/3x.</summary>
        private static void Nokta(List<XYZ> liste, int kod, double v)
        {
            if (kod / 10 % 10 == 1) liste.Add(new XYZ { X = v });
            else if (liste.Count > 0) liste[liste.Count - 1] = Koordinat(liste[liste.Count - 1], kod, v);
        }

        /// <param name="stil">Handle of the MLEADERSTYLE (entity-level group 340).</param>
        /// <param name="ok">Handle of the arrowhead block record (group 342).</param>
        private static MultiLeader MultiLeaderOku(List<(int Kod, string Deger)> kayit, out string stil, out string ok)
        {
            stil = ok = null;
            var ml = new MultiLeader();
            MultiLeaderObjectContextData c = ml.ContextData;
            MultiLeaderObjectContextData.LeaderRoot kok = null;
            MultiLeaderObjectContextData.LeaderLine cizgi = null;
            int seviye = 0; // 0 entity, 1 CONTEXT_DATA{, 2 LEADER{, 3 LEADER_LINE{
            foreach (var (k, d) in kayit)
            {
                if (k == 300 && d == "CONTEXT_DATA{") seviye = 1;
                else if (seviye == 1 && k == 302 && d == "LEADER{") { seviye = 2; c.LeaderRoots.Add(kok = new MultiLeaderObjectContextData.LeaderRoot()); }
                else if (seviye == 2 && k == 304 && d == "LEADER_LINE{") { seviye = 3; kok.Lines.Add(cizgi = new MultiLeaderObjectContextData.LeaderLine()); }
                else if (d == "}" && (k == 305 || k == 303 || k == 301)) seviye = k == 305 ? 2 : k == 303 ? 1 : 0;
                else if (seviye == 0)
                {
                    if (k == 42) ml.ArrowheadSize = Sayi(d);
                    else if (k == 290) ml.EnableLanding = d == "1";
                    else if (k == 340) stil = Tutamak(d);
                    else if (k == 342) ok = Tutamak(d);
                }
                else if (seviye == 1)
                {
                    if (k == 41) c.TextHeight = Sayi(d);
                    else if (k == 140) c.ArrowheadSize = Sayi(d);
                    else if (k == 145) c.LandingGap = Sayi(d);
                    else if (k == 290) c.HasTextContents = d == "1";
                    else if (k == 304) c.TextLabel = d;
                }
                else if (seviye == 2 && (k == 10 || k == 20 || k == 30)) kok.ConnectionPoint = Koordinat(kok.ConnectionPoint, k, Sayi(d));
                else if (seviye == 3 && (k == 10 || k == 20 || k == 30)) Nokta(cizgi.Points, k, Sayi(d));
            }
            return ml;
        }
    }

    /// <summary>
    /// Writes a CadDocument as ASCII DXF (AC1027): block records and layers in TABLES, the model-space
    /// MULTILEADER and SPLINE entities, and the MLeader style names in an OBJECTS dictionary.
    /// </summary>
    public class DxfWriter : IDisposable
    {
        private readonly StreamWriter _yazici;
        private readonly CadDocument _doc;
        private int _tutamak = 0x10;

        /// <param name="binary">Only ASCII DXF (false) is written by this stand-in.</param>
        public DxfWriter(Stream stream, CadDocument document, bool binary)
        {
            // Binary DXF is refused here, whereas ACadSharp's DxfWriter writes it when binary is
            // true.
            if (binary) throw new NotSupportedException("İkili DXF yazılamıyor.");
            _yazici = new StreamWriter(stream, new UTF8Encoding(false), 4096, true);
            _doc = document;
        }

        public void Write()
        {
            var stiller = _doc.Entities.OfType<MultiLeader>().Select(m => m.Style).Where(s => s != null).Distinct().ToDictionary(s => s, s => Yeni());
            var bloklar = _doc.BlockRecords.Concat(_doc.Entities.OfType<MultiLeader>().Select(m => m.Arrowhead).Where(b => b != null))
                .Distinct().ToDictionary(b => b, b => Yeni());

            // The header gets only these two variables, whereas ACadSharp writes the full set of
            // header variables.
            G(0, "SECTION"); G(2, "HEADER");
            G(9, "$ACADVER"); G(1, "AC1027");
            G(9, "$HANDSEED"); G(5, "FFFFF");
            G(0, "ENDSEC");

            G(0, "SECTION"); G(2, "TABLES");
            G(0, "TABLE"); G(2, "BLOCK_RECORD"); G(5, Yeni()); G(100, "AcDbSymbolTable"); G(70, bloklar.Count);
            foreach (var b in bloklar)
            {
                G(0, "BLOCK_RECORD"); G(5, b.Value); G(100, "AcDbSymbolTableRecord"); G(100, "AcDbBlockTableRecord"); G(2, b.Key.Name);
            }
            G(0, "ENDTAB");
            G(0, "TABLE"); G(2, "LAYER"); G(5, Yeni()); G(100, "AcDbSymbolTable"); G(70, _doc.Layers.Count());
            foreach (Layer l in _doc.Layers)
            {
                G(0, "LAYER"); G(5, Yeni()); G(100, "AcDbSymbolTableRecord"); G(100, "AcDbLayerTableRecord");
                G(2, l.Name); G(70, 0); G(62, l.Color.Index);
                if (l.Color.TrueColor.HasValue) G(420, l.Color.TrueColor.Value);
                G(6, "Continuous");
            }
            G(0, "ENDTAB");
            G(0, "ENDSEC");

            G(0, "SECTION"); G(2, "ENTITIES");
            foreach (Entity e in _doc.Entities)
            {
                G(0, e is MultiLeader ? "MULTILEADER" : "SPLINE"); G(5, Yeni()); G(100, "AcDbEntity"); G(8, e.Layer?.Name ?? "0");
                if (e is MultiLeader ml) MultiLeaderYaz(ml, ml.Style == null ? null : stiller[ml.Style], ml.Arrowhead == null ? null : bloklar[ml.Arrowhead]);
                else if (e is Spline s) SplineYaz(s);
            }
            G(0, "ENDSEC");

            G(0, "SECTION"); G(2, "OBJECTS");
            G(0, "DICTIONARY"); G(5, Yeni()); G(100, "AcDbDictionary");
            foreach (var s in stiller) { G(3, s.Key.Name); G(350, s.Value); }
            // Each style is written as an MLEADERSTYLE holding only its handle and subclass
            // marker, whereas ACadSharp writes the style's settings too.
            foreach (var s in stiller) { G(0, "MLEADERSTYLE"); G(5, s.Value); G(100, "AcDbMLeaderStyle"); }
            G(0, "ENDSEC");
            G(0, "EOF");
            _yazici.Flush();
        }

        private void MultiLeaderYaz(MultiLeader ml, string stil, string ok)
        {
            MultiLeaderObjectContextData c = ml.ContextData;
            G(100, "AcDbMLeader"); G(270, 2);
            G(300, "CONTEXT_DATA{"); G(40, 1.0); G(41, c.TextHeight); G(140, c.ArrowheadSize); G(145, c.LandingGap);
            G(290, c.HasTextContents ? 1 : 0);
            if (c.HasTextContents) G(304, c.TextLabel ?? "");
            foreach (var kok in c.LeaderRoots)
            {
                G(302, "LEADER{"); G(290, 1); Nokta(10, kok.ConnectionPoint);
                foreach (var cizgi in kok.Lines)
                {
                    G(304, "LEADER_LINE{");
                    foreach (XYZ p in cizgi.Points) Nokta(10, p);
                    G(305, "}");
                }
                G(303, "}");
            }
            G(301, "}");
            if (stil != null) G(340, stil);
            G(290, ml.EnableLanding ? 1 : 0);
            if (ok != null) G(342, ok);
            G(42, ml.ArrowheadSize);
        }

        private void SplineYaz(Spline s)
        {
            bool agirlikli = s.Weights.Count == s.ControlPoints.Count && s.Weights.Any(w => w != 1);
            G(100, "AcDbSpline"); G(70, agirlikli ? 4 : 0); G(71, s.Degree);
            G(72, s.Knots.Count); G(73, s.ControlPoints.Count); G(74, s.FitPoints.Count);
            foreach (double k in s.Knots) G(40, k);
            if (agirlikli) foreach (double w in s.Weights) G(41, w);
            foreach (XYZ p in s.ControlPoints) Nokta(10, p);
            foreach (XYZ p in s.FitPoints) Nokta(11, p);
        }

        private string Yeni() => (_tutamak++).ToString("X");

        private void Nokta(int kod, XYZ p) { G(kod, p.X); G(kod + 10, p.Y); G(kod + 20, p.Z); }

        private void G(int kod, object deger)
        {
            _yazici.Write(kod.ToString().PadLeft(3));
            _yazici.Write("\r\n");
            _yazici.Write(deger is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(deger, CultureInfo.InvariantCulture));
            _yazici.Write("\r\n");
        }

        public void Dispose() => _yazici.Dispose();
    }
}
