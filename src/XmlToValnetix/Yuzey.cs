/*
 * Loads triangulated surfaces from an XML surface file, a DXF drawing or a plain point list into
 * Yuzey objects, and writes them out as fixed-width text or a minimal Excel workbook. In each
 * Yuzey, Ucgenler holds zero-based index triples into Noktalar. Each reader maps its own column or
 * axis order onto the X (northing) and Y (easting) fields. Conversion to and from
 * Cizim.YuzeyNesnesi passes the same data as parallel lists. YuzeyNoktaForm is a modal dialog that
 * edits one point's number and coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using netDxf;
using netDxf.Entities;

namespace XmlToValnetix
{
    /// <summary>
    /// Yüzeyin bir noktası (Surfaces/Pnts/P). Koordinatlar XML’deki gibi AutoCAD N,E,Z düzeninde tutulur
    /// (X = Northing, Y = Easting, Z = kot).
    /// </summary>
    public class YuzeyNoktasi
    {
        public string No;            // nokta no (P name)
        public double Y;             // Easting
        public double X;             // Northing
        public double Z;             // kot
    }

    /// <summary>
    /// Üçgen ağıyla tanımlı bir yüzey.
    /// </summary>
    public class Yuzey
    {
        public string Ad;
        /// <summary>
        /// Order matters: triangle entries refer to positions in this list, so removing or
        /// reordering points shifts every later index.
        /// </summary>
        public readonly List<YuzeyNoktasi> Noktalar = new List<YuzeyNoktasi>();
        /// <summary>Üçgenler: Noktalar listesi üzerinde her 3 kullanım bir üçgen oluşturur (0 tabanlı).</summary>
        public readonly List<int> Ucgenler = new List<int>();

        public override string ToString()
        {
            // Integer division gives the triangle count, e.g. 9 indices give 3 triangles.
            return Ad + "  (" + Noktalar.Count + " nokta, " + (Ucgenler.Count / 3) + " üçgen)";
        }
    }

    public static class YuzeyNoktalari
    {
        /// <summary>Yüzey noktalarını içeren XML dosyasını okur (Surfaces/Definition: Pnts/P, Faces/F).</summary>
        public static List<Yuzey> Oku(string dosyaYolu)
        {
            var sonuc = new List<Yuzey>();
            Yuzey aktif = null;
            bool noktaBlogu = false, yuzBlogu = false;
            // Maps each point's source id to its index in the current surface's Noktalar. It is
            // cleared for each Surface, so faces resolve only against points of their own surface.
            var aktifKUpayi = new Dictionary<string, int>();

            var ayirici = new[] { ' ', '\t', '\r', '\n' };
            // Reads the file as a stream, so large files are never loaded whole. DTDs are ignored
            // rather than processed.
            using (XmlReader okuyucu = XmlReader.Create(dosyaYolu, new XmlReaderSettings { IgnoreComments = true, DtdProcessing = DtdProcessing.Ignore }))
            {
                while (!okuyucu.EOF)
                {
                    if (okuyucu.NodeType == XmlNodeType.Element)
                    {
                        // Each Surface element starts a new target. Points and faces that appear
                        // before any Surface are dropped because aktif is null.
                        if (okuyucu.LocalName == "Surface")
                        {
                            string ad = okuyucu.GetAttribute("name");
                            // A blank or missing name falls back to a running number, e.g. the
                            // third surface without a name becomes "Yüzey 3".
                            aktif = new Yuzey { Ad = !string.IsNullOrWhiteSpace(ad) ? ad : "Yüzey " + (sonuc.Count + 1) };
                            sonuc.Add(aktif);
                            aktifKUpayi.Clear();
                        }
                        else if (okuyucu.LocalName == "Faces")
                        {
                            // An empty <Faces/> reports no EndElement, so the flag is set false
                            // here; otherwise it would stay true.
                            yuzBlogu = !okuyucu.IsEmptyElement;
                        }
                        else if (okuyucu.LocalName == "F" && yuzBlogu && aktif != null)
                        {
                            // Gizlenmiş üçgenler (i="1") atlanır.
                            bool gizli = okuyucu.GetAttribute("i") == "1";
                            // ReadElementContentAsString already moves the reader past the
                            // element. The continue below skips okuyucu.Read() so the next node is
                            // not skipped.
                            var parcalar = okuyucu.ReadElementContentAsString().Split(ayirici, StringSplitOptions.RemoveEmptyEntries);
                            // The first three tokens are source point ids. Lookups only find
                            // points already read, so a face is dropped when any of its ids is
                            // unknown or listed after the face.
                            if (!gizli && parcalar.Length >= 3
                                && aktifKUpayi.TryGetValue(parcalar[0], out int a) && aktifKUpayi.TryGetValue(parcalar[1], out int b) && aktifKUpayi.TryGetValue(parcalar[2], out int c))
                            {
                                aktif.Ucgenler.Add(a);
                                aktif.Ucgenler.Add(b);
                                aktif.Ucgenler.Add(c);
                            }
                            continue;
                        }
                        else if (okuyucu.LocalName == "Pnts")
                        {
                            // As with Faces, an empty <Pnts/> must leave the flag false because no
                            // EndElement follows it.
                            noktaBlogu = !okuyucu.IsEmptyElement;
                        }
                        else if (okuyucu.LocalName == "P" && noktaBlogu && aktif != null)
                        {
                            // P öğesinde id yoksa sıra numarası kullanılır.
                            string kaynakNo = okuyucu.GetAttribute("id") ?? (aktif.Noktalar.Count + 1).ToString();
                            string ad = okuyucu.GetAttribute("name");
                            // The displayed number prefers the name attribute, while face
                            // references still use kaynakNo.
                            string no = string.IsNullOrEmpty(ad) ? kaynakNo : ad;
                            var parcalar = okuyucu.ReadElementContentAsString().Split(ayirici, StringSplitOptions.RemoveEmptyEntries);
                            // The first token is the northing and the second is the easting.
                            // Points that fail to parse are neither stored nor mapped, so faces
                            // that reference them are dropped.
                            if (parcalar.Length >= 2 && SayiOku(parcalar[0], out double n) && SayiOku(parcalar[1], out double e))
                            {
                                double kot = 0;
                                // A missing or unparsable elevation leaves 0.
                                if (parcalar.Length >= 3) SayiOku(parcalar[2], out kot);
                                // A repeated id overwrites the mapping, so later faces use the
                                // newest point with that id.
                                aktifKUpayi[kaynakNo] = aktif.Noktalar.Count;
                                aktif.Noktalar.Add(new YuzeyNoktasi { No = no, X = n, Y = e, Z = kot });
                            }
                            continue;
                        }
                    }
                    else if (okuyucu.NodeType == XmlNodeType.EndElement)
                    {
                        if (okuyucu.LocalName == "Pnts") noktaBlogu = false;
                        else if (okuyucu.LocalName == "Faces") yuzBlogu = false;
                    }
                    // Reached only for nodes not consumed by ReadElementContentAsString.
                    okuyucu.Read();
                }
            }
            return sonuc;
        }

        /// <summary>
        /// AutoCAD tasarım dosyasından (DXF) yüzey çıkarır: 3D diyafram yüzeyleri (Face3D) ile
        /// ağ kafesleri (Polyline3D / PolyfaceMesh) okunur; köşe tekrarları kaynaşır, üçgenlenir.
        /// Koordinatlar AutoCAD N,E,Z düzenine (X = Northing, Y = Easting) göre alınır.
        /// </summary>
        public static Yuzey DxftenOku(string dosyaYolu)
        {
            var yuzey = new Yuzey { Ad = Path.GetFileNameWithoutExtension(dosyaYolu) };
            // Maps a rounded coordinate key to its point index, so corners shared by adjacent
            // faces become one point.
            var noktaIndeksi = new Dictionary<string, int>();

            int KoseAl(double dxfX, double dxfY, double dxfZ)
            {
                // The key rounds to 4 decimals, e.g. 10.00001 and 10.00004 both give 10 and merge.
                // The point keeps the unrounded coordinates of the first corner seen.
                string anahtar = Math.Round(dxfX, 4).ToString("R", CultureInfo.InvariantCulture) + "|"
                               + Math.Round(dxfY, 4).ToString("R", CultureInfo.InvariantCulture) + "|"
                               + Math.Round(dxfZ, 4).ToString("R", CultureInfo.InvariantCulture);
                if (noktaIndeksi.TryGetValue(anahtar, out int kayitliIndeks)) return kayitliIndeks;
                int yeniIndeks = yuzey.Noktalar.Count;
                noktaIndeksi[anahtar] = yeniIndeks;
                // The DXF X axis is stored as Y (easting) and the DXF Y axis as X (northing).
                // Points are numbered 1, 2, 3… in order of first appearance.
                yuzey.Noktalar.Add(new YuzeyNoktasi { No = (yeniIndeks + 1).ToString(), Y = dxfX, X = dxfY, Z = dxfZ });
                return yeniIndeks;
            }
            // Köşeleri üçgenle: (A,B,C) ve (A,C,D)
            void ParcaEkle(IList<int> koseler)
            {
                // Duplicates are dropped while the first-seen order is kept. A Face3D whose fourth
                // corner repeats the third therefore gives a single triangle.
                var benzersiz = new List<int>();
                foreach (int k in koseler) if (!benzersiz.Contains(k)) benzersiz.Add(k);
                // Fewer than three distinct corners is a degenerate face and adds nothing. Corners
                // beyond the fourth are ignored.
                if (benzersiz.Count < 3) return;
                yuzey.Ucgenler.AddRange(new[] { benzersiz[0], benzersiz[1], benzersiz[2] });
                if (benzersiz.Count >= 4) yuzey.Ucgenler.AddRange(new[] { benzersiz[0], benzersiz[2], benzersiz[3] });
            }

            // netDxf okuyamazsa dosya DXFLib ile okunur.
            DxfDocument net = null;
            // Any load exception falls through to the DXFLib path below.
            try { net = DxfDocument.Load(dosyaYolu); } catch { /* DXFLib'e düş */ }
            if (net != null)
            {
                // When any 3D face exists, 3D polylines are treated as wireframe and skipped, so
                // they add no extra triangles.
                bool diyaframVar = net.Entities.All.Any(v => v is Face3D);
                foreach (EntityObject nesne in net.Entities.All)
                {
                    if (nesne is Face3D f3)
                    {
                        ParcaEkle(new[] {
                            KoseAl(f3.FirstVertex.X, f3.FirstVertex.Y, f3.FirstVertex.Z),
                            KoseAl(f3.SecondVertex.X, f3.SecondVertex.Y, f3.SecondVertex.Z),
                            KoseAl(f3.ThirdVertex.X, f3.ThirdVertex.Y, f3.ThirdVertex.Z),
                            KoseAl(f3.FourthVertex.X, f3.FourthVertex.Y, f3.FourthVertex.Z) });
                        continue;
                    }
                    if (nesne is Polyline3D p3)
                    {
                        if (diyaframVar) continue; // diyafram yüzeyleri varsa kafes çizgileri alınmaz
                        List<int> kosel = p3.Vertexes.Select(v => KoseAl(v.X, v.Y, v.Z)).ToList();
                        // Accepts only polylines with at most four distinct corners. For example,
                        // a closed quad listed as five vertices with the start repeated has four
                        // distinct corners and becomes two triangles.
                        if (kosel.Count >= 3 && kosel.Distinct().Count() <= 4) ParcaEkle(kosel);
                        continue;
                    }
                    if (nesne is PolyfaceMesh pfm)
                    {
                        // Mesh vertices go through KoseAl too, so they merge with identical
                        // corners from other entities.
                        List<int> agNoktalari = pfm.Vertexes.Select(v => KoseAl(v.X, v.Y, v.Z)).ToList();
                        foreach (PolyfaceMeshFace yuzFace in pfm.Faces)
                            ParcaEkle(yuzFace.VertexIndexes
                                .Select(i => Math.Abs((int)i)).Where(i => i >= 1 && i <= agNoktalari.Count)
                                .Select(i => agNoktalari[i - 1]).ToList());
                    }
                }
                return yuzey;
            }

            // Yedek okuyucu (DXFLib)
            var eskiKultur = Thread.CurrentThread.CurrentCulture;
            // DXFLib loads under the invariant culture. The finally block restores the caller's
            // culture even when loading throws.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var belge = new DXFLib.DXFDocument();
                belge.Load(dosyaYolu);
                bool diyaframVar = belge.Entities.Any(v => v is DXFLib.DXF3DFace);
                foreach (DXFLib.DXFEntity nesne in belge.Entities)
                {
                    if (nesne is DXFLib.DXF3DFace f3)
                    {
                        // Corners missing X or Y are skipped, and a missing Z becomes 0.
                        ParcaEkle(f3.Corners.Where(k => k != null && k.X.HasValue && k.Y.HasValue)
                                            .Select(k => KoseAl(k.X.Value, k.Y.Value, k.Z ?? 0)).ToList());
                        continue;
                    }
                    // In this path a polyline with faces present is not taken, and the loop then
                    // moves on to the next entity. Polyface meshes are not read here.
                    if (nesne is DXFLib.DXFPolyLine p3 && !diyaframVar)
                    {
                        List<int> kosel = p3.Children.OfType<DXFLib.DXFVertex>().Where(v => v.Location.X.HasValue && v.Location.Y.HasValue)
                                            .Select(v => KoseAl(v.Location.X.Value, v.Location.Y.Value, v.Location.Z ?? 0)).ToList();
                        if (kosel.Count >= 3 && kosel.Distinct().Count() <= 4) ParcaEkle(kosel);
                    }
                }
                return yuzey;
            }
            finally { Thread.CurrentThread.CurrentCulture = eskiKultur; }
        }

        /// <summary>Nokta dosyasını (nokta no, Y, X, Z) okur ve noktaları koordinatlarına göre Delaunay ile üçgenler.</summary>
        public static Yuzey NoktaDosyasindanOlustur(string dosyaYolu)
        {
            Yuzey yuzey = NoktaDosyasiOku(dosyaYolu);
            // Passes easting as the first array and northing as the second. The returned indices
            // are appended as triangles over Noktalar in the same order.
            yuzey.Ucgenler.AddRange(Cizim.Delaunay.Ucgenle(
                yuzey.Noktalar.Select(n => n.Y).ToArray(), yuzey.Noktalar.Select(n => n.X).ToArray()));
            return yuzey;
        }
        public static Yuzey NoktaDosyasiOku(string dosyaYolu)
        {
            var yuzey = new Yuzey { Ad = Path.GetFileNameWithoutExtension(dosyaYolu) };
            var ayraclar = new[] { ' ', '\t', ';' };
            // Lines are split on spaces, tabs or semicolons. Lines with fewer than three fields,
            // or whose second and third fields are not numbers, such as a header row, are skipped.
            foreach (string satir in File.ReadLines(dosyaYolu, Encoding.Default))
            {
                var parcalar = satir.Split(ayraclar, StringSplitOptions.RemoveEmptyEntries);
                if (parcalar.Length < 3) continue;
                if (!SayiOku(parcalar[1], out double n) || !SayiOku(parcalar[2], out double e)) continue;
                double kot = 0;
                if (parcalar.Length >= 4) SayiOku(parcalar[3], out kot);
                // The second column is stored in Y and the third in X, matching the no, Y, X, Z
                // column order.
                yuzey.Noktalar.Add(new YuzeyNoktasi { No = parcalar[0], Y = n, X = e, Z = kot });
            }
            return yuzey;
        }

        /// <summary>Ondalık ayırıcısı virgül ya da nokta olan sayıyı okur.</summary>
        static bool SayiOku(string metin, out double sayi)
        {
            // A comma becomes a dot, so "12,5" reads as 12.5. A value with both separators, such
            // as "1,234.5", becomes "1.234.5" and fails.
            return double.TryParse(metin.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out sayi);
        }

        /// <summary>Yüzeyi çizim nesnesine çevirir.</summary>
        public static Cizim.YuzeyNesnesi NesneyeCevir(Yuzey yuzey)
        {
            // Passes parallel lists in point order (No, Y, X, Z) plus a copy of the triangle
            // indices. NesnedenAl reads them back in the same order.
            return new Cizim.YuzeyNesnesi(yuzey.Ad,
                yuzey.Noktalar.Select(n => n.No).ToList(),
                yuzey.Noktalar.Select(n => n.Y).ToList(),
                yuzey.Noktalar.Select(n => n.X).ToList(),
                yuzey.Noktalar.Select(n => n.Z).ToList(),
                yuzey.Ucgenler.ToList());
        }
        public static Yuzey NesnedenAl(Cizim.YuzeyNesnesi nesne)
        {
            var no = new List<string>(); var y = new List<double>(); var x = new List<double>(); var z = new List<double>();
            var kutuklar = new List<int>();
            // CanliVeriAl fills the five empty lists. The loop below indexes y, x and z by the
            // length of no, so they are expected to be parallel.
            nesne.CanliVeriAl(no, y, x, z, kutuklar);
            var yuzey = new Yuzey { Ad = nesne.Ad };
            for (int i = 0; i < no.Count; i++)
                yuzey.Noktalar.Add(new YuzeyNoktasi { No = no[i], Y = y[i], X = x[i], Z = z[i] });
            yuzey.Ucgenler.AddRange(kutuklar);
            return yuzey;
        }

        /// <summary>
        /// Always three decimals with a dot, e.g. 5 gives "5.000", independent of the user's
        /// culture.
        /// </summary>
        static string Sayi(double deger) { return deger.ToString("0.000", CultureInfo.InvariantCulture); }

        public static void NcnKaydet(Yuzey yuzey, string dosyaYolu)
        {
            // Overwrites the file in the system default encoding.
            using (var yazar = new StreamWriter(dosyaYolu, false, Encoding.Default))
            {
                foreach (YuzeyNoktasi n in yuzey.Noktalar)
                    yazar.WriteLine(n.No.PadLeft(10) + Sayi(n.Y).PadLeft(13) + Sayi(n.X).PadLeft(14) + Sayi(n.Z).PadLeft(13)
                        + " 0 \"          \" \"  \" \"      \"");
            }
        }

        /// <summary>Noktaları dört sütunlu (Nokta No, Y, X, Z) Excel dosyasına yazar.</summary>
        public static void ExcelKaydet(Yuzey yuzey, string dosyaYolu)
        {
            // FileMode.Create overwrites an existing file. The archive is written in full when
            // both usings close.
            using (var dosya = new FileStream(dosyaYolu, FileMode.Create))
            using (var arsiv = new System.IO.Compression.ZipArchive(dosya, System.IO.Compression.ZipArchiveMode.Create))
            {
                // These four fixed parts declare a workbook with one sheet named Noktalar that
                // points to xl/worksheets/sheet1.xml.
                MetinGirdisiYaz(arsiv, "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                MetinGirdisiYaz(arsiv, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                MetinGirdisiYaz(arsiv, "xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Noktalar\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                MetinGirdisiYaz(arsiv, "xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                using (var yazar = new StreamWriter(arsiv.CreateEntry("xl/worksheets/sheet1.xml").Open(), new UTF8Encoding(false)))
                {
                    yazar.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
                    yazar.Write("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><cols><col min=\"1\" max=\"4\" width=\"16\" customWidth=\"1\"/></cols><sheetData>");
                    // Row 1 is the header, so point rows start at 2.
                    yazar.Write("<row r=\"1\">" + MetinHucresi("A1", "Nokta No") + MetinHucresi("B1", "Y") + MetinHucresi("C1", "X") + MetinHucresi("D1", "Z") + "</row>");
                    int satir = 1;
                    foreach (YuzeyNoktasi n in yuzey.Noktalar)
                    {
                        satir++;
                        // A purely digit number becomes a numeric cell, e.g. "007" is stored as 7.
                        // Anything else, such as "12A", stays text.
                        string noHucre = long.TryParse(n.No, NumberStyles.None, CultureInfo.InvariantCulture, out long noSayi)
                            ? SayiHucresi("A" + satir, noSayi.ToString(CultureInfo.InvariantCulture))
                            : MetinHucresi("A" + satir, n.No);
                        yazar.Write("<row r=\"" + satir + "\">" + noHucre + SayiHucresi("B" + satir, Sayi(n.Y)) + SayiHucresi("C" + satir, Sayi(n.X)) + SayiHucresi("D" + satir, Sayi(n.Z)) + "</row>");
                    }
                    yazar.Write("</sheetData></worksheet>");
                }
            }
        }

        static void MetinGirdisiYaz(System.IO.Compression.ZipArchive arsiv, string ad, string icerik)
        {
            using (var yazar = new StreamWriter(arsiv.CreateEntry(ad).Open(), new UTF8Encoding(false)))
                yazar.Write(icerik);
        }
        static string MetinHucresi(string adres, string metin)
        {
            // SecurityElement.Escape encodes XML special characters, so point numbers containing &
            // or < still produce valid XML.
            return "<c r=\"" + adres + "\" t=\"inlineStr\"><is><t>" + System.Security.SecurityElement.Escape(metin) + "</t></is></c>";
        }
        static string SayiHucresi(string adres, string sayi)
        {
            // The value is written unescaped; callers pass only invariant-culture numeric strings.
            return "<c r=\"" + adres + "\"><v>" + sayi + "</v></c>";
        }
    }

    /// <summary>Yüzey noktası düzenleme formu.</summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class YuzeyNoktaForm : OlcekliForm
    {
        /// <summary>
        /// Properties below are set only when OK passes validation. On Cancel they keep their
        /// defaults.
        /// </summary>
        readonly TextBox _noTextBox, _yTextBox, _xTextBox, _zTextBox;
        public string No { get; private set; }
        public double Y { get; private set; }
        public double X { get; private set; }
        public double Z { get; private set; }

        public YuzeyNoktaForm(string baslik, string no, double y, double x, double z)
        {
            Text = baslik;
            FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false; ShowInTaskbar = false;
            ClientSize = new Size(280, 170);
            _noTextBox = SatirEkle("Nokta No:", no, 12);
            // Values show at most three decimals, e.g. 12.34567 shows as "12.346". Pressing OK
            // unchanged stores the rounded value.
            _yTextBox = SatirEkle("Y (sağa):", y.ToString("0.###", CultureInfo.InvariantCulture), 42);
            _xTextBox = SatirEkle("X (yukarı):", x.ToString("0.###", CultureInfo.InvariantCulture), 72);
            _zTextBox = SatirEkle("Z (kot):", z.ToString("0.###", CultureInfo.InvariantCulture), 102);
            Button tamam = new Button { Text = "Tamam", Location = new System.Drawing.Point(112, 136), Size = new Size(75, 26) };
            // Setting DialogResult closes the dialog without going through validation.
            Button iptal = new Button { Text = "İptal", Location = new System.Drawing.Point(193, 136), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            tamam.Click += TamamButton_Click;
            Controls.Add(tamam); Controls.Add(iptal);
            AcceptButton = tamam; CancelButton = iptal;
            // Focus starts in the Z box with its text selected, so a new elevation can be typed at
            // once.
            Shown += delegate { _zTextBox.Focus(); _zTextBox.SelectAll(); };
        }
        TextBox SatirEkle(string etiket, string deger, int ust)
        {
            // The label sits 3 pixels lower than its box to line up the text baselines.
            Controls.Add(new Label { Text = etiket, Location = new System.Drawing.Point(12, ust + 3), AutoSize = true });
            TextBox kutu = new TextBox { Text = deger, Location = new System.Drawing.Point(100, ust), Size = new Size(168, 20) };
            Controls.Add(kutu);
            return kutu;
        }
        static bool SayiOku(string metin, out double sayi)
        {
            // Unlike the file reader, this trims spaces before converting a comma to a dot.
            return double.TryParse(metin.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out sayi);
        }
        void TamamButton_Click(object sender, EventArgs e)
        {
            // Any failed check shows a warning and returns, which leaves the dialog open with the
            // input unchanged.
            if (string.IsNullOrWhiteSpace(_noTextBox.Text) || !SayiOku(_yTextBox.Text, out double yd) || !SayiOku(_xTextBox.Text, out double xd) || !SayiOku(_zTextBox.Text, out double zd))
            {
                MessageBox.Show("Nokta numarası boş olamaz; Y, X ve Z geçerli birer sayı olmalıdır.", "Geçersiz Değer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            No = _noTextBox.Text.Trim(); Y = yd; X = xd; Z = zd;
            // Setting DialogResult closes the modal form with OK, after the properties are filled.
            DialogResult = DialogResult.OK;
        }
    }
}
