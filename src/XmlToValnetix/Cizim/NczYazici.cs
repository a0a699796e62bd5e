/*
 * Writes a list of drawing objects to a binary NCZ file in two passes over the same input. The
 * first pass flattens every object into primitive records (Ilkel) through an Ayristirici, fills
 * the shared layer table, accumulates the overall bounding box and keeps a sample of primitives
 * for a preview image. The second pass runs the same flattening again, and ObjeKaydi serialises
 * each primitive into a reused Kayit buffer that is written as a 0x15 record. Sections are written
 * as type byte, int length and payload, and their stream offsets are remembered. At the end, the
 * 120-byte header placeholder written first is overwritten with those offsets, the extents and the
 * object count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace XmlToValnetix.Cizim
{
    public static class NczYazici
    {
        /// <summary>
        /// Summary returned by Kaydet: how many object records were written, how many layers were
        /// mapped to layer 0 because the table was full, a count per type name of objects that
        /// produced nothing (first pass only), and each layer name that was stored under a shorter
        /// name.
        /// </summary>
        public sealed class Sonuc
        {
            public int ObjeSayisi;
            public int SigmayanTabaka;
            public readonly Dictionary<string, int> Yazilamayanlar = new Dictionary<string, int>();
            public readonly Dictionary<string, string> KisaltilanTabakalar = new Dictionary<string, string>();
        }

        /// <summary>
        /// Limits counted in characters, before encoding, by Kisalt: layer names, point names and
        /// text contents.
        /// </summary>
        private const int EnUzunTabakaAdi = 20, EnUzunNoktaAdi = 17, EnUzunYazi = 255;
        /// <summary>
        /// Preview bitmap size in pixels, and how many primitives are kept for drawing it.
        /// </summary>
        private const int OnizlemeGenislik = 125, OnizlemeYukseklik = 90, OnizlemeObjeSayisi = 200000;
        /// <summary>
        /// Text is measured at this font size and then scaled by height / 100. For example, a text
        /// height of 2.5 gives a scale of 0.025 per measured pixel.
        /// </summary>
        private const float OlcumPikseli = 100;

        /// <summary>
        /// One measuring Graphics per thread, created lazily in YaziOlcusu, so Kaydet calls running
        /// on different threads do not share a GDI+ Graphics object.
        /// </summary>
        [ThreadStatic]
        private static Graphics _olcumGrafigi;

        public static Sonuc Kaydet(IList<CizimNesnesi> nesneler, string dosyaYolu)
        {
            Sonuc sonuc = new Sonuc();
            // The layer table is shared by both passes. Because the first pass assigns every
            // index, the 0x06 section, written before the object records, already lists every
            // layer those records refer to.
            TabakaTablosu tabakalar = new TabakaTablosu(sonuc);

            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            List<Ilkel> onizleme = new List<Ilkel>();
            // First-pass sink. A primitive whose box was never extended is skipped; that happens
            // when every coordinate is NaN, because NaN comparisons in Kutuya are all false.
            void Ic(Ilkel i)
            {
                if (i.MinX > i.MaxX) return;
                minX = Math.Min(minX, i.MinX);
                maxX = Math.Max(maxX, i.MaxX);
                minY = Math.Min(minY, i.MinY);
                maxY = Math.Max(maxY, i.MaxY);
                // Only the first 200000 primitives are drawn in the preview, but later ones still
                // widen the extents.
                if (onizleme.Count < OnizlemeObjeSayisi) onizleme.Add(i);
            }
            // Only this pass receives the Yazilamayanlar dictionary, so unsupported objects are
            // counted once and not once per pass.
            Ayristirici olcumAyristirici = new Ayristirici(tabakalar, sonuc.Yazilamayanlar, Ic);
            foreach (CizimNesnesi nesne in nesneler) olcumAyristirici.Ekle(nesne, null);
            // With no usable primitive, the extents stay at MaxValue/MinValue. They are reset to
            // zero so that the view padding and preview scale work with finite numbers.
            if (minX > maxX) minX = minY = maxX = maxY = 0;

            // The stream must be seekable and writable because the header is rewritten in place at
            // offset 5 after every object record has been written.
            using (FileStream akis = new FileStream(dosyaYolu, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 1 << 16))
            using (BinaryWriter w = new BinaryWriter(akis, NczOkuyucu.Kodlama))
            {
                // Maps each section type byte to the stream offset of that type byte; these
                // offsets are copied into the header afterwards.
                Dictionary<byte, int> konum = new Dictionary<byte, int>();
                void ParcaYaz(byte tur, byte[] icerik)
                {
                    // Flushing first makes the stream position include everything the writer has
                    // produced, so the recorded offset is exact.
                    w.Flush();
                    konum[tur] = (int)akis.Position;
                    w.Write(tur);
                    w.Write(icerik.Length);
                    w.Write(icerik);
                }
                // Zero-filled header placeholder. The file starts empty, so its type byte is at 0,
                // its length is at 1–4 and its payload starts at 5.
                ParcaYaz(0x01, new byte[120]);
                ParcaYaz(0x02, KullaniciParcasi());
                ParcaYaz(0x03, BitConverter.GetBytes(1.0));
                ParcaYaz(0x04, GorunumParcasi(minX, minY, maxX, maxY));
                ParcaYaz(0x19, KisaMetin("8.5.0.1654"));
                // The preview is built from the first-pass sample. The list reference is then
                // dropped so the sampled primitives can be collected during the second pass.
                ParcaYaz(0x0E, Onizleme(onizleme, minX, minY, maxX, maxY));
                onizleme = null;
                ParcaYaz(0x08, AyarParcasi());
                ParcaYaz(0x06, tabakalar.Parca());
                ParcaYaz(0x0B, DosyaListesi("ARIAL.NCF"));
                ParcaYaz(0x0C, DosyaListesi("F2.NCS"));
                // Empty sections are still written so that their offsets exist in konum for the
                // header.
                ParcaYaz(0x0D, Array.Empty<byte>());
                ParcaYaz(0x17, Array.Empty<byte>());
                // A single record buffer is reused for every object; Hazirla grows and clears it
                // per record.
                Kayit kayit = new Kayit();
                // Second-pass sink. Primitives that ObjeKaydi rejects (empty text, polylines with
                // fewer than two points) are neither written nor counted. Written records follow
                // the sections directly as type 0x15, an int length and the first N buffer bytes.
                Ayristirici yazici = new Ayristirici(tabakalar, null, i =>
                {
                    if (!ObjeKaydi(i, kayit)) return;
                    w.Write((byte)0x15);
                    w.Write(kayit.N);
                    w.Write(kayit.B, 0, kayit.N);
                    sonuc.ObjeSayisi++;
                });
                foreach (CizimNesnesi nesne in nesneler) yazici.Ekle(nesne, null);
                w.Flush();
                // End of all written data. Header fields are 32-bit ints, so a larger file is
                // rejected with an IOException.
                long saklamaSonu = akis.Position;
                if (saklamaSonu > int.MaxValue)
                    throw new IOException("Çizim NCZ dosyasına sığmıyor (2 GB'tan büyük).");
                // Header layout: section offsets at 4–40 (bytes 16–23 stay zero), extents as
                // doubles in Y-before-X order at 44–75, and the object count at 76.
                byte[] baslik = new byte[120];
                void Tam(int i, int deger) => BitConverter.GetBytes(deger).CopyTo(baslik, i);
                void Ct(int i, double deger) => BitConverter.GetBytes(deger).CopyTo(baslik, i);
                Tam(0, (int)saklamaSonu);
                Tam(4, konum[0x02]);            // kullanıcı alanı
                Tam(8, konum[0x06]);            // tabaka alanı
                Tam(12, konum[0x08]);           // ayar alanı
                Tam(24, konum[0x0B]);           // yazıtipi alanı
                Tam(28, konum[0x0C]);           // çizgi alanı
                Tam(32, konum[0x0E]);           // önizleme alanı
                Tam(36, konum[0x0D]);           // olay alanı
                Tam(40, konum[0x17]);           // blok alanı
                Ct(44, minY); Ct(52, minX); Ct(60, maxY); Ct(68, maxX);
                Tam(76, sonuc.ObjeSayisi);
                // Offset 5 is the payload of the 0x01 section: type byte at 0, int length at 1–4.
                akis.Position = 5;
                w.Write(baslik);
                w.Flush();
            }
            return sonuc;
        }

        /// <summary>
        /// Fills k with the fixed-layout record for one primitive and returns false when nothing
        /// should be written. Byte 0 stays zero, Baslik writes the shared fields in bytes 1–76, and
        /// type-specific data starts at 81 (text also sets 41). Coordinates are stored Y first,
        /// then X.
        /// </summary>
        private static bool ObjeKaydi(Ilkel ilkel, Kayit k)
        {
            switch (ilkel)
            {
                case INokta i:
                    k.Hazirla(104);
                    k.Baslik(ilkel, 0x01, i.X, i.Y, i.Z);
                    // A missing name is written as empty: a length byte at 81 and the name bytes
                    // from 82, followed by Z again as a float at 99.
                    byte[] ad = NczOkuyucu.Kodlama.GetBytes(Kisalt(i.Ad ?? "", EnUzunNoktaAdi));
                    k.B[81] = (byte)ad.Length;
                    Array.Copy(ad, 0, k.B, 82, ad.Length);
                    k.Flt(99, i.Z);
                    return true;
                // The start point goes in the shared header; the end point is stored as Y2 and X2
                // doubles at 81 and 89 and Z2 as a float at 97.
                case ICizgi g:
                    k.Hazirla(101);
                    k.Baslik(ilkel, 0x02, g.X1, g.Y1, g.Z1);
                    k.Dbl(81, g.Y2);
                    k.Dbl(89, g.X2);
                    k.Flt(97, g.Z2);
                    return true;
                case IDaire d:
                    k.Hazirla(89);
                    k.Baslik(ilkel, 0x03, d.X, d.Y, d.Z);
                    k.Dbl(81, d.R);
                    return true;
                // Both angles are stored twice, as floats at 89/93 and as doubles at 99/107.
                // BitRad was normalised in Yay, so it is smaller than BasRad when the arc crosses
                // 0 radians.
                case IYay y:
                    k.Hazirla(115);
                    k.Baslik(ilkel, 0x04, y.X, y.Y, y.Z);
                    k.Dbl(81, y.R);
                    k.Flt(89, y.BasRad);
                    k.Flt(93, y.BitRad);
                    k.Dbl(99, y.BasRad);
                    k.Dbl(107, y.BitRad);
                    return true;
                // The record is 93 fixed bytes plus the text bytes, with the text length byte at
                // 92. Text that encodes to nothing is rejected.
                case IYazi yazi:
                    byte[] metin = NczOkuyucu.Kodlama.GetBytes(Kisalt(yazi.Metin, EnUzunYazi));
                    if (metin.Length == 0) return false;
                    k.Hazirla(93 + metin.Length);
                    k.Baslik(ilkel, 0x05, yazi.X, yazi.Y, yazi.Z);
                    k.Flt(41, 1);
                    k.Flt(81, yazi.Yukseklik);
                    k.Flt(85, yazi.AciRad);
                    k.B[89] = 0x4C;
                    k.B[92] = (byte)metin.Length;
                    Array.Copy(metin, 0, k.B, 93, metin.Length);
                    return true;
                // The record is 108 fixed bytes plus 24 per vertex (Y, X, Z doubles); for example,
                // 3 vertices need 108 + 72 = 180 bytes. The shared position fields are zero, and a
                // vertex without Z gets 0.
                case IHat h:
                    if (h.Noktalar.Count < 2) return false;
                    k.Hazirla(108 + 24 * h.Noktalar.Count);
                    k.Baslik(ilkel, 0x07, 0, 0, 0);
                    k.Int(96, 16);
                    int at = 108;
                    foreach (double[] p in h.Noktalar)
                    {
                        k.Dbl(at, p[1]);
                        k.Dbl(at + 8, p[0]);
                        k.Dbl(at + 16, p.Length > 2 ? p[2] : 0);
                        at += 24;
                    }
                    return true;
                // Vertex A goes in the shared header. B and C are stored as Y and X doubles with a
                // float Z, followed by the lowest and highest of the three Z values at 121 and
                // 125.
                case IUcgen u:
                    k.Hazirla(129);
                    k.Baslik(ilkel, 0x0C, u.A[0], u.A[1], u.A[2]);
                    k.Dbl(81, u.B[1]); k.Dbl(89, u.B[0]); k.Flt(97, u.B[2]);
                    k.Dbl(101, u.C[1]); k.Dbl(109, u.C[0]); k.Flt(117, u.C[2]);
                    k.Flt(121, Math.Min(u.A[2], Math.Min(u.B[2], u.C[2])));
                    k.Flt(125, Math.Max(u.A[2], Math.Max(u.B[2], u.C[2])));
                    return true;
            }
            return false;
        }

        // ---- ortak ----

        private static string Kisalt(string s, int enCok)
            => s.Length <= enCok ? s : s.Substring(0, enCok);

        /// <summary>
        /// Measures text with GDI+ at a 100-pixel font. The 1×1 bitmap only backs the per-thread
        /// Graphics and lives as long as it does.
        /// </summary>
        private static SizeF YaziOlcusu(string metin)
        {
            if (_olcumGrafigi == null)
                _olcumGrafigi = Graphics.FromImage(new Bitmap(1, 1));
            return _olcumGrafigi.MeasureString(metin, CizimBaglami.YaziFontu(OlcumPikseli));
        }

        /// <summary>
        /// Picks the palette index whose RGB is nearest by squared distance. For example, candidate
        /// (250,10,0) against (255,0,0) scores 25 + 100 + 0 = 125. Strict &lt; keeps the lowest
        /// index on ties, and an exact match ends the search early.
        /// </summary>
        internal static int RenkNumarasi(Color renk)
        {
            int en = 7, enKk = int.MaxValue;
            for (int n = 0; n < 256; n++)
            {
                Color aday = NczOkuyucu.NetcadRengi(n);
                int kk = (aday.R - renk.R) * (aday.R - renk.R) + (aday.G - renk.G) * (aday.G - renk.G)
                       + (aday.B - renk.B) * (aday.B - renk.B);
                if (kk < enKk)
                {
                    enKk = kk;
                    en = n;
                    if (kk == 0) break;
                }
            }
            return en;
        }

        /// <summary>
        /// Length-prefixed string: one length byte, then the encoded bytes.
        /// </summary>
        private static byte[] KisaMetin(string s)
        {
            byte[] b = NczOkuyucu.Kodlama.GetBytes(s);
            byte[] cikti = new byte[1 + b.Length];
            cikti[0] = (byte)b.Length;
            b.CopyTo(cikti, 1);
            return cikti;
        }

        /// <summary>
        /// 366-byte user section; only the length-prefixed "User" at its start is non-zero.
        /// </summary>
        private static byte[] KullaniciParcasi()
        {
            byte[] kullanici = new byte[366];
            KisaMetin("User").CopyTo(kullanici, 0);
            return kullanici;
        }

        /// <summary>
        /// Pads the extents by 5% of the larger side, with a minimum of 1, and stores them Y before
        /// X. For example, X 0..200 and Y 0..50 give pay 10, so the view is X −10..210 and Y
        /// −10..60.
        /// </summary>
        private static byte[] GorunumParcasi(double minX, double minY, double maxX, double maxY)
        {
            double pay = Math.Max(Math.Max(maxX - minX, maxY - minY) * 0.05, 1);
            byte[] v = new byte[32];
            BitConverter.GetBytes(minY - pay).CopyTo(v, 0);
            BitConverter.GetBytes(minX - pay).CopyTo(v, 8);
            BitConverter.GetBytes(maxY + pay).CopyTo(v, 16);
            BitConverter.GetBytes(maxX + pay).CopyTo(v, 24);
            return v;
        }

        /// <summary>
        /// Fixed settings block; every byte not set here stays zero.
        /// </summary>
        private static byte[] AyarParcasi()
        {
            byte[] a = new byte[219];
            a[82] = 0x03;
            a[83] = (byte)'D';
            a[84] = (byte)'U';
            a[85] = 0x5A;
            a[93] = 0x01;
            BitConverter.GetBytes(500f).CopyTo(a, 94);
            BitConverter.GetBytes(500f).CopyTo(a, 104);
            return a;
        }

        /// <summary>
        /// 84-byte file list: an int count of 1, then one length-prefixed name.
        /// </summary>
        private static byte[] DosyaListesi(string ad)
        {
            byte[] b = new byte[84];
            BitConverter.GetBytes(1).CopyTo(b, 0);
            KisaMetin(ad).CopyTo(b, 4);
            return b;
        }

        /// <summary>
        /// Uses one uniform scale that fits the extents into 121×86 pixels inside a 2-pixel margin,
        /// and flips Y because bitmap rows grow downward. For example, X 0..1000 and Y 0..500 give
        /// scale min(0.121, 0.172) = 0.121, so (1000,500) maps to (123, 27.5). The 1e-9 floor keeps
        /// a zero-width extent from dividing by zero.
        /// </summary>
        private static byte[] Onizleme(List<Ilkel> ilkeller, double minX, double minY, double maxX, double maxY)
        {
            double olcek = Math.Min((OnizlemeGenislik - 4) / Math.Max(maxX - minX, 1e-9),
                                    (OnizlemeYukseklik - 4) / Math.Max(maxY - minY, 1e-9));
            PointF Pix(double x, double y) => new PointF(
                (float)(2 + (x - minX) * olcek),
                (float)((OnizlemeYukseklik - 2) - (y - minY) * olcek));
            using (Bitmap bmp = new Bitmap(OnizlemeGenislik, OnizlemeYukseklik, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                // Lines, polylines and triangles are drawn as shapes; points, circles, arcs and
                // texts become one pixel at the centre of their box. Polyline points are read as X
                // = p[0], Y = p[1].
                foreach (Ilkel i in ilkeller)
                {
                    switch (i)
                    {
                        case ICizgi c:
                            g.DrawLine(Pens.Black, Pix(c.X1, c.Y1), Pix(c.X2, c.Y2));
                            break;
                        case IHat h:
                            g.DrawLines(Pens.Black, h.Noktalar.Select(p => Pix(p[0], p[1])).ToArray());
                            break;
                        case IUcgen u:
                            g.DrawPolygon(Pens.Gray, new[]
                            {
                                Pix(u.A[0], u.A[1]), Pix(u.B[0], u.B[1]), Pix(u.C[0], u.C[1])
                            });
                            break;
                        default:
                            PointF m = Pix((i.MinX + i.MaxX) / 2, (i.MinY + i.MaxY) / 2);
                            g.FillRectangle(Brushes.Black, m.X, m.Y, 1, 1);
                            break;
                    }
                }
                using (MemoryStream ms = new MemoryStream())
                {
                    bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Flattened primitive: a layer index from TabakaTablosu plus a 2D box that starts inverted
        /// (Min &gt; Max) until Kutuya widens it.
        /// </summary>
        private abstract class Ilkel
        {
            public int Tabaka;
            public double MinX = double.MaxValue, MinY = double.MaxValue;
            public double MaxX = double.MinValue, MaxY = double.MinValue;
            public void Kutuya(double x, double y)
            {
                if (x < MinX) MinX = x;
                if (x > MaxX) MaxX = x;
                if (y < MinY) MinY = y;
                if (y > MaxY) MaxY = y;
            }
        }

        private sealed class INokta : Ilkel
        {
            public double X, Y, Z;
            public string Ad;
        }

        private sealed class ICizgi : Ilkel
        {
            public double X1, Y1, Z1, X2, Y2, Z2;
        }

        private sealed class IDaire : Ilkel
        {
            public double X, Y, Z, R;
        }

        private sealed class IYay : Ilkel
        {
            public double X, Y, Z, R, BasRad, BitRad;
        }

        private sealed class IYazi : Ilkel
        {
            public double X, Y, Z, Yukseklik, AciRad;
            public string Metin;
        }

        private sealed class IHat : Ilkel
        {
            public List<double[]> Noktalar;
        }

        private sealed class IUcgen : Ilkel
        {
            public double[] A, B, C;
        }

        /// <summary>
        /// Reusable record buffer. Only the first N bytes of B are the current record, and
        /// multi-byte values are written little-endian by shifting, independent of platform byte
        /// order.
        /// </summary>
        private sealed class Kayit
        {
            public int N;
            public void Hazirla(int boy)
            {
                // Grows to whichever is larger, the need or double the current size; for example,
                // 256 bytes with a need of 348 becomes 512. Only the first boy bytes are cleared,
                // because bytes past N are never written out.
                if (B.Length < boy) B = new byte[Math.Max(boy, B.Length * 2)];
                Array.Clear(B, 0, boy);
                N = boy;
            }
            public void Int(int i, int d)
            {
                for (int n = 0; n < 4; n++) B[i + n] = (byte)(d >> (8 * n));
            }
            public void Dbl(int i, double d)
            {
                long l = BitConverter.DoubleToInt64Bits(d);
                for (int n = 0; n < 8; n++) B[i + n] = (byte)(l >> (8 * n));
            }
            /// <summary>
            /// Narrows to float, then takes the raw float bits through the overlapped struct and
            /// writes them like an int.
            /// </summary>
            public void Flt(int i, double d)
            {
                FloatBitleri bit = new FloatBitleri();
                bit.F = (float)d;
                Int(i, bit.I);
            }
            /// <summary>
            /// Shared record fields: type at 1, the layer's low byte at 2 and its 16-bit value at
            /// 30–31, position as Y and X doubles plus a float Z, and the box in Y-before-X order
            /// at 45–76.
            /// </summary>
            public void Baslik(Ilkel ilkel, byte tip, double x, double y, double z)
            {
                B[1] = tip;
                B[2] = (byte)ilkel.Tabaka;
                Dbl(3, y);
                Dbl(11, x);
                Flt(19, z);
                B[30] = (byte)ilkel.Tabaka;
                B[31] = (byte)(ilkel.Tabaka >> 8);
                Dbl(45, ilkel.MinY);
                Dbl(53, ilkel.MinX);
                Dbl(61, ilkel.MaxY);
                Dbl(69, ilkel.MaxX);
            }
            public byte[] B = new byte[256];
        }

        /// <summary>
        /// Turns drawing objects into primitives and recurses into composite objects. The parent's
        /// layer is passed down as ust, used when a child has no layer of its own. Every primitive
        /// goes through Koy to the sink given at construction.
        /// </summary>
        private sealed class Ayristirici
        {
            private readonly TabakaTablosu _tabakalar;
            private readonly Dictionary<string, int> _yazilamayanlar;
            private readonly Action<Ilkel> _hedef;

            public Ayristirici(TabakaTablosu tabakalar, Dictionary<string, int> yazilamayanlar, Action<Ilkel> hedef)
            {
                _tabakalar = tabakalar; _yazilamayanlar = yazilamayanlar; _hedef = hedef;
            }

            private void Koy(Ilkel i, CizimNesnesi nesne, Tabaka ust)
            {
                // The object's own layer wins over the inherited one; null in both maps to layer
                // 0.
                i.Tabaka = _tabakalar.Sira(nesne.Tabaka ?? ust);
                _hedef(i);
            }

            /// <summary>
            /// A closed path is copied with its first point appended, so the caller's list is never
            /// modified. Paths with fewer than two points produce nothing.
            /// </summary>
            private void Hat(List<double[]> noktalar, bool kapali, CizimNesnesi nesne, Tabaka ust)
            {
                if (noktalar.Count < 2) return;
                if (kapali) noktalar = new List<double[]>(noktalar) { noktalar[0] };
                IHat h = new IHat { Noktalar = noktalar };
                foreach (double[] p in noktalar) h.Kutuya(p[0], p[1]);
                Koy(h, nesne, ust);
            }

            private void Cizgi(double x1, double y1, double z1, double x2, double y2, double z2, CizimNesnesi nesne, Tabaka ust)
            {
                ICizgi c = new ICizgi { X1 = x1, Y1 = y1, Z1 = z1, X2 = x2, Y2 = y2, Z2 = z2 };
                c.Kutuya(x1, y1);
                c.Kutuya(x2, y2);
                Koy(c, nesne, ust);
            }

            /// <summary>
            /// Converts degrees to radians in 0..2π; the sweep is (end − start) mod 2π, and a zero
            /// sweep becomes a full circle. For example, start 350° and end 10° give sweep 20° and
            /// BitRad ≈ 0. The 0° axis point is added to the box because Normal(0 − 350°) = 10° ≤
            /// 20°.
            /// </summary>
            private void Yay(double mx, double my, double mz, double r, double basDerece, double bitDerece, CizimNesnesi nesne, Tabaka ust)
            {
                // The negated test also rejects a NaN radius, not only zero or negative ones.
                if (!(r > 0)) return;
                double bas = Normal(basDerece * Math.PI / 180);
                double sure = Normal((bitDerece - basDerece) * Math.PI / 180);
                if (sure <= 0) sure = 2 * Math.PI;
                double bit = bas + sure;
                IYay y = new IYay { X = mx, Y = my, Z = mz, R = r, BasRad = bas, BitRad = Normal(bit) };
                y.Kutuya(mx + r * Math.Cos(bas), my + r * Math.Sin(bas));
                y.Kutuya(mx + r * Math.Cos(bit), my + r * Math.Sin(bit));
                // İki uç arasındaki eksen uçları (0, 90, 180, 270°) da kutuya girer.
                for (int k = 0; k < 4; k++)
                {
                    double ad = k * Math.PI / 2;
                    if (Normal(ad - bas) <= sure) y.Kutuya(mx + r * Math.Cos(ad), my + r * Math.Sin(ad));
                }
                Koy(y, nesne, ust);
            }

            // 0..2π aralığına indirilmiş radyan
            private static double Normal(double rad)
            {
                // C# % keeps the sign of the dividend, so negative remainders are shifted up; for
                // example, −π/2 becomes 3π/2.
                double d = rad % (2 * Math.PI);
                return d < 0 ? d + 2 * Math.PI : d;
            }

            // Çok satırlı metinlerde her satır ayrı yazı nesnesi olur.
            private void Yazi(YaziNesnesi y, Tabaka ust)
            {
                // The whole text is measured once and scaled to the requested height. Line spacing
                // is the block height divided by the line count, and alignment offsets come from
                // the whole block. Line k sits (k+1) spacings below the top along the rotated
                // axis. For example, with no rotation, top alignment, height 3.75 and two lines,
                // the lines sit at Y − 1.875 and Y − 3.75.
                if (string.IsNullOrEmpty(y.Metin) || !(y.Yukseklik > 0)) return;
                string[] satirlar = y.Metin.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
                double donus = y.Donus * Math.PI / 180;
                double c = Math.Cos(donus), s = Math.Sin(donus);
                SizeF tam = YaziOlcusu(y.Metin);
                double olcek = y.Yukseklik / OlcumPikseli;
                double genislik = tam.Width * olcek, yukseklik = tam.Height * olcek;
                double satirAralik = yukseklik / satirlar.Length;
                double soldan = -(y.HizaYatay == YatayHizalama.Orta ? genislik / 2
                                : y.HizaYatay == YatayHizalama.Sag ? genislik : 0);
                double uzaklik = -(y.HizaDikey == DikeyHizalama.Orta ? yukseklik / 2
                                : y.HizaDikey == DikeyHizalama.Alt ? yukseklik : 0);
                for (int k = 0; k < satirlar.Length; k++)
                {
                    // Blank lines are skipped but keep their slot, so later lines do not move up.
                    if (satirlar[k].Trim().Length == 0) continue;
                    double satirGenislik = YaziOlcusu(satirlar[k]).Width * olcek;
                    double u = uzaklik + (k + 1) * satirAralik;
                    double px = y.KonumX + soldan * c + u * s;
                    double py = y.KonumY + soldan * s - u * c;
                    IYazi i = new IYazi
                    {
                        X = px, Y = py, Z = y.KonumZ,
                        Yukseklik = y.Yukseklik, AciRad = Normal(donus), Metin = satirlar[k]
                    };
                    // The box covers the four corners of the rotated line rectangle: the line's
                    // width along the text direction and one line spacing upward from the
                    // insertion point.
                    foreach ((double ksi, double eta) in new[] { (0d, 0d), (satirGenislik, 0d), (0d, -satirAralik), (satirGenislik, -satirAralik) })
                        i.Kutuya(px + ksi * c + eta * s, py + ksi * s - eta * c);
                    Koy(i, y, ust);
                }
            }

            /// <summary>
            /// Counts unhandled objects by runtime type name; this does nothing in the second pass,
            /// whose dictionary is null.
            /// </summary>
            private void Say(CizimNesnesi nesne)
            {
                if (_yazilamayanlar == null) return;
                string ad = nesne.GetType().Name;
                _yazilamayanlar.TryGetValue(ad, out int dahaOnce);
                _yazilamayanlar[ad] = dahaOnce + 1;
            }

            public void Ekle(CizimNesnesi nesne, Tabaka ust)
            {
                switch (nesne)
                {
                    case NoktaNesnesi n:
                        INokta inokta = new INokta { X = n.X, Y = n.Y, Z = n.Z, Ad = n.NoktaAdi };
                        inokta.Kutuya(n.X, n.Y);
                        Koy(inokta, nesne, ust);
                        break;
                    case CizgiNesnesi c:
                        Cizgi(c.BaslangicX, c.BaslangicY, c.BaslangicZ, c.BitisX, c.BitisY, c.BitisZ, nesne, ust);
                        break;
                    case DaireNesnesi d:
                        // A NaN or non-positive radius is dropped; otherwise the box is the full
                        // enclosing square.
                        if (!(d.Yaricap > 0)) break;
                        IDaire idaire = new IDaire { X = d.MerkezX, Y = d.MerkezY, Z = d.MerkezZ, R = d.Yaricap };
                        idaire.Kutuya(d.MerkezX - d.Yaricap, d.MerkezY - d.Yaricap);
                        idaire.Kutuya(d.MerkezX + d.Yaricap, d.MerkezY + d.Yaricap);
                        Koy(idaire, nesne, ust);
                        break;
                    case YayNesnesi yay:
                        Yay(yay.MerkezX, yay.MerkezY, yay.MerkezZ, yay.Yaricap, yay.BaslangicAcisi, yay.BitisAcisi, nesne, ust);
                        break;
                    case YaziNesnesi y:
                        Yazi(y, ust);
                        break;
                    case CokluDogruNesnesi cd:
                        // A single vertex becomes an unnamed point. A closed, three-vertex
                        // polyline with no bulges becomes a triangle. Anything else becomes a path
                        // from cd.Noktalar(72).
                        if (cd.Koseler.Count == 1)
                        {
                            CokluDogruKosesi k = cd.Koseler[0];
                            INokta n1 = new INokta { X = k.X, Y = k.Y, Z = k.Z, Ad = "" };
                            n1.Kutuya(k.X, k.Y);
                            Koy(n1, nesne, ust);
                        }
                        else if (cd.Kapali && cd.Koseler.Count == 3 && cd.Koseler.All(k => Math.Abs(k.Bulge) < 1e-9))
                        {
                            List<CokluDogruKosesi> k = cd.Koseler;
                            IUcgen u = new IUcgen { A = new[] { k[0].X, k[0].Y, k[0].Z }, B = new[] { k[1].X, k[1].Y, k[1].Z }, C = new[] { k[2].X, k[2].Y, k[2].Z } };
                            foreach (CokluDogruKosesi p in k) u.Kutuya(p.X, p.Y);
                            Koy(u, nesne, ust);
                        }
                        else Hat(cd.Noktalar(72), cd.Kapali, nesne, ust);
                        break;
                    case SplineNesnesi s:
                        Hat(s.Noktalar(), false, nesne, ust);
                        break;
                    case SpiralNesnesi sp:
                        Hat(sp.OrnekNoktalariVeZGetir(20).Select(p => new double[] { p.Item1.X, p.Item1.Y, p.Item2 }).ToList(), false, nesne, ust);
                        break;
                    case TaramaParcasi t:
                        Hat(t.Koseler.Select(k => new[] { k[0], k[1], 0.0 }).ToList(), true, nesne, ust);
                        break;
                    case BlokNesnesi bl:
                        foreach (CizimNesnesi og in bl.Ogeler) Ekle(og, bl.Tabaka ?? ust);
                        break;
                    case YuzeyNesnesi z:
                        List<int> t3 = z.Ucgenler;
                        // Triangles are read in index triples; a negative first index skips the
                        // triple, and an incomplete trailing triple is ignored. The items from
                        // Patlat(false) are added after the triangles.
                        for (int i = 0; t3 != null && i + 2 < t3.Count; i += 3)
                            if (t3[i] >= 0)
                            {
                                int ia = t3[i], ib = t3[i + 1], ic = t3[i + 2];
                                IUcgen iu = new IUcgen
                                {
                                    A = new[] { z.X[ia], z.Y[ia], z.Z[ia] },
                                    B = new[] { z.X[ib], z.Y[ib], z.Z[ib] },
                                    C = new[] { z.X[ic], z.Y[ic], z.Z[ic] }
                                };
                                iu.Kutuya(iu.A[0], iu.A[1]); iu.Kutuya(iu.B[0], iu.B[1]); iu.Kutuya(iu.C[0], iu.C[1]);
                                Koy(iu, nesne, ust);
                            }
                        foreach (CizimNesnesi og in z.Patlat(false)) Ekle(og, z.Tabaka ?? ust);
                        break;
                    case GuzergahNesnesi g:
                        Guzergah(g, ust);
                        break;
                    case KoridorNesnesi ko:
                        foreach (CizimNesnesi og in ko.Parcalar()) Ekle(og, ko.Tabaka ?? ust);
                        break;
                    case OlcuNesnesi o:
                        foreach (CizimNesnesi og in o.Parcala()) Ekle(og, o.Tabaka ?? ust);
                        break;
                    case KilavuzNesnesi kl:
                        foreach (CizimNesnesi og in kl.Parcala()) Ekle(og, kl.Tabaka ?? ust);
                        break;
                    case BoykesitGorunumNesnesi b:
                        Parcalar(b.Parcalar(), b.Tabaka ?? ust);
                        break;
                    case GuzergahEtiketNesnesi e:
                        Parcalar(e.Parcalar(), e.Tabaka ?? ust);
                        break;
                    // Matched only after every specific case above, with the object's own layer as
                    // the fallback for its parts.
                    case IYerlesikParcaliNesne yp:
                        Parcalar(yp.Parcalar(), nesne.Tabaka ?? ust);
                        break;
                    default:
                        Say(nesne);
                        break;
                }
            }

            /// <summary>
            /// Pieces whose layer is hidden are skipped; pieces without a layer are kept and
            /// inherit ust.
            /// </summary>
            private void Parcalar(IEnumerable<CizimNesnesi> parcalar, Tabaka ust)
            {
                foreach (CizimNesnesi a in parcalar)
                    if (a.Tabaka == null || a.Tabaka.Gorunur) Ekle(a, ust);
            }

            /// <summary>
            /// Straight parts become lines and curves become arcs, all at Z 0. Any other part type
            /// becomes a polyline through its sample points. Label pieces from the style are added
            /// last with the route's layer.
            /// </summary>
            private void Guzergah(GuzergahNesnesi g, Tabaka ust)
            {
                Tabaka tab = g.Tabaka ?? ust;
                foreach (GuzergahParcasi p in g.Parcalar)
                {
                    if (p.Tip == GuzergahParcaTipi.Dogru)
                        Cizgi(p.BaslangicX, p.BaslangicY, 0, p.BitisX, p.BitisY, 0, g, tab);
                    else if (p.Tip == GuzergahParcaTipi.Kurp)
                    {
                        // Kurbun merkezi, başlangıç noktasından dönüş yönünde R uzaklıktadır.
                        bool sol = p.Yon == DonusYonu.Sol;
                        // The centre lies R from the start point, perpendicular to the start
                        // direction: +90° for left turns and −90° for right turns. Arc angles are
                        // swapped for right turns so Yay always runs counterclockwise. For
                        // example, a left turn from (0,0) heading 0 with R 10 has its centre at
                        // (0,10); an end point of (10,10) makes it a 90° arc from −90° to 0°.
                        double merkezAcisi = p.BaslangicAcisi + (sol ? Math.PI / 2 : -Math.PI / 2);
                        double mx = p.BaslangicX + p.YaricapBaslangic * Math.Cos(merkezAcisi);
                        double my = p.BaslangicY + p.YaricapBaslangic * Math.Sin(merkezAcisi);
                        double acB = Math.Atan2(p.BaslangicY - my, p.BaslangicX - mx) * 180 / Math.PI;
                        double acC = Math.Atan2(p.BitisY - my, p.BitisX - mx) * 180 / Math.PI;
                        Yay(mx, my, 0, p.YaricapBaslangic, sol ? acB : acC, sol ? acC : acB, g, tab);
                    }
                    else
                    {
                        var noktalar = new List<double[]>();
                        for (int i = 0; i < p.OrnekX.Length; i++) noktalar.Add(new[] { p.OrnekX[i], p.OrnekY[i], 0.0 });
                        Hat(noktalar, false, g, tab);
                    }
                }
                GuzergahEtiketStili stil = g.EtiketStili;
                if (stil != null) Parcalar(stil.Parcalar(g), tab);
            }
        }

        /// <summary>
        /// Layer list where entry 0 is always the layer named "0" with colour 1. Indices are cached
        /// per Tabaka object and shared by trimmed name, case-insensitively. The list holds at most
        /// 256 entries, so indices fit the record's layer byte.
        /// </summary>
        private sealed class TabakaTablosu
        {
            private readonly Sonuc _sonuc;
            private readonly List<(string Ad, int Renk)> _liste = new List<(string, int)>();
            private readonly Dictionary<Tabaka, int> _sira = new Dictionary<Tabaka, int>();
            private readonly Dictionary<string, int> _tamAdlar = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, int> _nczAdlar = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            public TabakaTablosu(Sonuc sonuc)
            {
                _sonuc = sonuc;
                _liste.Add(("0", 1));
                _tamAdlar["0"] = 0;
                _nczAdlar["0"] = 0;
            }

            public int Sira(Tabaka tabaka)
            {
                if (tabaka == null) return 0;
                if (_sira.TryGetValue(tabaka, out int s)) return s;
                // A blank name resolves to layer "0", which is already index 0.
                string ad = string.IsNullOrWhiteSpace(tabaka.Ad) ? "0" : tabaka.Ad.Trim();
                if (!_tamAdlar.TryGetValue(ad, out s))
                {
                    // Once the table is full, each new name maps to layer 0 and increments
                    // SigmayanTabaka.
                    if (_liste.Count >= 256)
                    {
                        _sonuc.SigmayanTabaka++;
                        s = 0;
                    }
                    else
                    {
                        // Kısaltılan adlar çakışırsa "~n" soneki eklenir.
                        string nczAd = Kisalt(ad, EnUzunTabakaAdi);
                        // For example, a second 25-character name whose first 20 characters match
                        // an existing entry becomes its first 18 characters plus "~2", or "~3" if
                        // that is taken too.
                        for (int n = 2; _nczAdlar.ContainsKey(nczAd); n++)
                        {
                            string sonek = "~" + n;
                            nczAd = Kisalt(ad, EnUzunTabakaAdi - sonek.Length) + sonek;
                        }
                        if (nczAd != ad) _sonuc.KisaltilanTabakalar[ad] = nczAd;
                        s = _liste.Count;
                        _liste.Add((nczAd, RenkNumarasi(tabaka.Renk)));
                        _nczAdlar[nczAd] = s;
                    }
                    _tamAdlar[ad] = s;
                }
                _sira[tabaka] = s;
                return s;
            }

            /// <summary>
            /// 13-byte prefix (11 fixed bytes and a short count) followed by 29 bytes per layer: a
            /// name length at +4, the name at +5 and a short colour at +25. For example, three
            /// layers give 13 + 87 = 100 bytes.
            /// </summary>
            public byte[] Parca()
            {
                byte[] v = new byte[13 + 29 * _liste.Count];
                new byte[] { 1, 0, 0, 1, 0, 0, 0, 1, 0, 1, 1 }.CopyTo(v, 0);
                BitConverter.GetBytes((short)_liste.Count).CopyTo(v, 11);
                for (int n = 0; n < _liste.Count; n++)
                {
                    int i = 13 + 29 * n;
                    v[i] = 0xFD;
                    v[i + 2] = 2;
                    byte[] ad = NczOkuyucu.Kodlama.GetBytes(_liste[n].Ad);
                    // The name is clipped to 20 bytes so it cannot run into the colour field at
                    // +25.
                    int boy = Math.Min(ad.Length, EnUzunTabakaAdi);
                    v[i + 4] = (byte)boy;
                    Array.Copy(ad, 0, v, i + 5, boy);
                    BitConverter.GetBytes((short)_liste[n].Renk).CopyTo(v, i + 25);
                    v[i + 27] = 1;
                }
                return v;
            }
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct FloatBitleri
        {
            [FieldOffset(0)] public float F;
            [FieldOffset(0)] public int I;
        }
    }
}
