/*
 * Reads a binary NCZ drawing into a list of drawing objects in two passes. Oku first walks the
 * file as a chain of parts (one code byte, a four-byte length, then data) and collects each part's
 * start offset. It then revisits those offsets and dispatches on the code. The layer table part
 * fills a list that later object parts index by a byte, and object parts are decoded only after a
 * part with code 23 has been seen. ObjeOku decodes one record through the bounds-checked readers
 * D, F and Metin; their ArgumentException makes Oku count the record as skipped under its type
 * code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// NetCAD çizim dosyalarını (.NCZ) okur.
    ///   dosya = 0x01  +  [1 bayt parça kodu | 4 bayt uzunluk | veri] parçaları dizisi
    /// Parça 25 sürüm metnini, parça 6 tabaka tablosunu taşır; parça 23'ten sonra gelen 21/22 parçaları nesnelerdir.
    /// </summary>
    public static class NczOkuyucu
    {
        /// <summary>NetCAD renk numarası → renk.</summary>
        private static readonly Dictionary<int, Color> NetcadPaleti = new Dictionary<int, Color> {
            {0,Color.Black},{1,Color.FromArgb(0,0,255)},{2,Color.FromArgb(0,255,0)},{3,Color.FromArgb(0,255,255)},
            {4,Color.FromArgb(255,0,0)},{5,Color.FromArgb(255,127,0)},{6,Color.FromArgb(128,64,0)},{7,Color.FromArgb(255,191,0)},
            {8,Color.FromArgb(192,192,192)},{9,Color.FromArgb(0,127,255)},{10,Color.FromArgb(255,0,255)},{11,Color.FromArgb(127,255,255)},
            {12,Color.FromArgb(255,127,255)},{13,Color.FromArgb(255,127,127)},{14,Color.FromArgb(255,255,0)},{15,Color.Black},
            {19,Color.FromArgb(0,165,165)},{36,Color.FromArgb(165,0,0)},{78,Color.FromArgb(76,76,0)},{122,Color.FromArgb(165,0,82)},
            {128,Color.FromArgb(128,128,128)},{142,Color.FromArgb(255,255,127)},{147,Color.FromArgb(153,153,153)},
            {172,Color.FromArgb(204,204,204)},{179,Color.FromArgb(192,192,192)},{187,Color.FromArgb(192,192,192)},{251,Color.FromArgb(127,191,255)},
        };

        /// <summary>
        /// Result of one Oku call: decoded objects in file order, the version string, and per-type
        /// counts of records that could not be decoded.
        /// </summary>
        public sealed class Sonuc
        {
            public readonly List<CizimNesnesi> Nesneler = new List<CizimNesnesi>();
            /// <summary>Tanınmayan biçim kodu → nesne sayısı (tanılama için).</summary>
            public readonly SortedDictionary<int, int> Atlanan = new SortedDictionary<int, int>();
            /// <summary>
            /// Stays empty unless a part with code 25 and more than one data byte is present; a
            /// later such part overwrites an earlier one.
            /// </summary>
            public string Surum = "";

            /// <summary>
            /// Total of skipped records over all type codes; zero when every counted record
            /// decoded.
            /// </summary>
            public int AtlananToplam => Atlanan.Values.Sum();
        }

        /// <param name="tabakaBul">Dosyadaki tabaka adını ve rengini bir tabakaya çevirir; null ise nesnelere tabaka atanmaz.</param>
        public static Sonuc Oku(string dosya, Func<string, Color, Tabaka> tabakaBul)
        {
            // The whole file is loaded so every offset below indexes this one array.
            byte[] b = File.ReadAllBytes(dosya);
            if (b.Length < 5 || b[0] != 0x01)
                throw new InvalidDataException("Bu bir NetCAD çizim dosyası (NCZ) değil.");

            // Parça sınırlarını bul.
            var sinirlar = new List<int>();
            // Scanning starts at offset 0, so the leading 0x01 byte is itself read as the code of
            // the first part and the next four bytes as its length. The loop ends cleanly only
            // when the last part finishes exactly at the file end; e.g. a part at offset 0 with
            // length 10 puts the next header at 15.
            for (int i = 0; i < b.Length;)
            {
                // A header needs five bytes, so fewer remaining bytes mean a truncated trailing
                // part.
                if (i + 5 > b.Length) throw new InvalidDataException("NCZ biçimi tanınmadı (dosya sonu yarım parça).");
                int u = BitConverter.ToInt32(b, i + 1);
                // A negative or overrunning length rejects the whole file rather than one part,
                // because the following part boundaries cannot be located.
                if (u < 0 || i + 5 + u > b.Length)
                    throw new InvalidDataException($"NCZ biçimi tanınmadı (geçersiz parça uzunluğu, konum {i}). Dosya bu programın tanıdığı NetCAD sürümünden farklı olabilir.");
                sinirlar.Add(i);
                i += 5 + u;
            }

            var sonuc = new Sonuc();
            var tabakalar = new List<Tabaka>();
            // Object parts (21 and 22) met before a part with code 23 are ignored and are not
            // counted as skipped.
            bool varlikBaslakti = false;

            foreach (int o in sinirlar)
            {
                byte kod = b[o];
                // v is the part's first data byte and uz its data length.
                int v = o + 5, uz = BitConverter.ToInt32(b, o + 1);

                switch (kod)
                {
                    case 25 when uz > 1:
                        // The first data byte is the string length, clamped to the bytes the part
                        // really holds; e.g. uz 5 with a length byte of 9 reads only 4 characters.
                        sonuc.Surum = Kodlama.GetString(b, v + 1, Math.Min(b[v], uz - 1));
                        break;

                    case 6:
                        // A later layer table replaces the earlier one; objects already read keep
                        // the layers they were given.
                        tabakalar = TabakalariOku(b, v, uz, tabakaBul);
                        break;

                    case 23: varlikBaslakti = true; break;

                    case 21: case 22:
                        {
                            // Records shorter than 81 bytes cannot hold the fixed header and
                            // bounding box that ObjeOku reads, and are dropped without being
                            // counted in Atlanan.
                            if (!varlikBaslakti || uz < 81) break;
                            CizimNesnesi nesne = null;
                            // Code 22 selects the wide layout, which may carry an extra string
                            // before the type-specific data.
                            try { nesne = ObjeOku(b, v, uz, genis: kod == 22); }
                            catch (ArgumentException) { /* bozuk/bilinmeyen kayıt → atlanır */ }
                            if (nesne == null)
                            {
                                // Failed records, whether null or rejected by a bounds check, are
                                // tallied under the type byte at v+1.
                                byte bk = b[v + 1];
                                sonuc.Atlanan[bk] = sonuc.Atlanan.TryGetValue(bk, out int a) ? a + 1 : 1;
                                break;
                            }
                            // Layer index byte; an index beyond the current table leaves the
                            // object without a layer.
                            byte tno = b[v + 2];
                            if (tno < tabakalar.Count) nesne.Tabaka = tabakalar[tno];
                            sonuc.Nesneler.Add(nesne);
                            break;
                        }

                    // Code 24 parts, like any code without a case, are passed over.
                    case 24:
                        break;
                }
            }
            return sonuc;
        }

        // Tabaka tablosu (parça 0x06): o+11'de tabaka sayısı (short), o+13'ten itibaren tabaka başına 29 bayt.
        //   k+4 ad uzunluğu · k+5 ad (en çok 20 bayt) · k+25 NetCAD renk numarası (short).
        private static List<Tabaka> TabakalariOku(byte[] b, int o, int n, Func<string, Color, Tabaka> tabakaBul)
        {
            const int KAY = 29;
            var sonuc = new List<Tabaka>();
            // A part too short to hold the count field yields no layers.
            if (n < 13) return sonuc;

            // A zero or negative count yields an empty list.
            short sayi = BitConverter.ToInt16(b, o + 11);
            for (int t = 0; t < sayi; t++)
            {
                // e.g. the third layer (t = 2) starts at o + 13 + 58 = o + 71.
                int k = o + 13 + t * KAY;
                // Stops at the first record that would run past the part, so the list may be
                // shorter than the stored count.
                if (k + KAY > o + n) break;
                int size = Math.Min((int)b[k + 4], 20);
                string ad = Kodlama.GetString(b, k + 5, size).Trim();
                if (ad.Length == 0 || ad == "0") ad = "0";
                // An entry is added for each record even when tabakaBul is null, so list positions
                // keep matching the layer index bytes in object records.
                sonuc.Add(tabakaBul != null ? tabakaBul(ad, NetcadRengi(BitConverter.ToInt16(b, k + 25))) : null);
            }
            return sonuc;
        }

        /// <summary>
        /// Palette entries win; other numbers from 1 to 255 go through the ACI conversion and
        /// anything else gives black, e.g. 36 comes from the palette, 37 from the conversion, 300
        /// or -1 give black.
        /// </summary>
        internal static Color NetcadRengi(int numara) => NetcadPaleti.TryGetValue(numara, out Color r)
            ? r
            : (numara > 0 && numara < 256
                ? DxfIceAktarici.RenkCevir(new netDxf.AciColor((short)numara))
                : Color.Black);

        /// <summary>
        /// Read a double (8 bytes) or float (4 bytes) at i, throwing ArgumentException when the
        /// value would cross son, the end of the current record; Oku catches this and counts the
        /// record as skipped.
        /// </summary>
        private static double D(byte[] b, int i, int son) { if (i + 8 > son) throw new ArgumentException("kayıt dışı"); return BitConverter.ToDouble(b, i); }
        private static double F(byte[] b, int i, int son) { if (i + 4 > son) throw new ArgumentException("kayıt dışı"); return BitConverter.ToSingle(b, i); }

        /// <summary>
        /// Reads a string preceded by a single length byte (0 to 255) and returns through sonraki
        /// the offset just past it.
        /// </summary>
        private static string Metin(byte[] b, int i, int son, out int sonraki)
        {
            if (i >= son) throw new ArgumentException("kayıt dışı");
            byte uz = b[i];
            if (i + 1 + uz > son) throw new ArgumentException("kayıt dışı");
            sonraki = i + 1 + uz;
            return Kodlama.GetString(b, i + 1, uz);
        }

        /// <summary>
        /// o is the part's first data byte and n its length; the type code sits at o+1, and the
        /// common header stores the placement point as a double at o+3 used as Y, a double at o+11
        /// used as X and a float at o+19 for Z. Type-specific data starts at r = o+81. Returns null
        /// for unknown types or records failing a sanity check.
        /// </summary>
        private static CizimNesnesi ObjeOku(byte[] b, int o, int n, bool genis)
        {
            int son = o + n;
            byte kod = b[o + 1];
            double k0 = D(b, o + 3, son), d0 = D(b, o + 11, son), z0 = F(b, o + 19, son);
            int r = o + 81;

            // Geniş kayıtta 11 sıfır baytın ardından gelen ek metin atlanır.
            if (genis && r + 13 < son && Enumerable.All(Enumerable.Range(r, 11), i => b[i] == 0) && b[r + 11] > 0 && b[r + 12] == 0x40)
            {
                // The length byte at r+11 must be nonzero and the byte after it 0x40; after the
                // string, six more bytes are passed over before the type-specific data.
                Metin(b, r + 11, son, out int s); r = s + 6;
            }
            // o+45..o+76: nesnenin sınır kutusu.
            double minK = D(b, o + 45, son), minD = D(b, o + 53, son), maxK = D(b, o + 61, son), maxD = D(b, o + 69, son);
            // Accepts a point inside the bounding box widened by one unit on each side, rejecting
            // coordinates read from the wrong offsets.
            bool icde(double kz, double dg) => kz >= minK - 1 && kz <= maxK + 1 && dg >= minD - 1 && dg <= maxD + 1;

            switch (kod)
            {
                case 0x01: // nokta
                    {
                        // The record may end at r; then, or when the name is blank, the name
                        // becomes "0".
                        string ad = r < son ? Metin(b, r, son, out _).Trim() : "";
                        return new NoktaNesnesi { X = d0, Y = k0, Z = z0, NoktaAdi = ad.Length > 0 ? ad : "0" };
                    }
                case 0x06: return new NoktaNesnesi { X = d0, Y = k0, Z = z0, NoktaAdi = "0", Kod = "Sembol" };
                case 0x02:
                    {
                        // The end point uses the same Y-then-X order as the header, with its Z as
                        // a float at r+16.
                        double kz = D(b, r, son), dg = D(b, r + 8, son);
                        if (!icde(k0, d0) || !icde(kz, dg)) return null;
                        return new CizgiNesnesi { BaslangicX = d0, BaslangicY = k0, BaslangicZ = z0, BitisX = dg, BitisY = kz, BitisZ = F(b, r + 16, son) };
                    }
                case 0x03:
                    {
                        double yc = D(b, r, son);
                        // A radius that is not positive, including NaN, drops the circle and
                        // counts it as skipped.
                        return yc > 0 ? new DaireNesnesi { MerkezX = d0, MerkezY = k0, MerkezZ = z0, Yaricap = yc } : null;
                    }
                case 0x04:
                    {
                        double yc = D(b, r, son);
                        // Angles are turned into degrees below, e.g. π/2 radians becomes 90.
                        if (!(yc > 0)) return null;
                        // Yarıçap r+0, başlangıç açısı r+18, bitiş açısı r+26 (radyan).
                        return new YayNesnesi
                        {
                            MerkezX = d0, MerkezY = k0, MerkezZ = z0,
                            Yaricap = yc,
                            BaslangicAcisi = D(b, r + 18, son) * 180 / Math.PI,
                            BitisAcisi = D(b, r + 26, son) * 180 / Math.PI,
                        };
                    }
                case 0x05:
                    {
                        // r+0 yükseklik, r+4 dönüş açısı (radyan), r+11 metin.
                        double dugum = F(b, r, son), sh = F(b, r + 4, son);
                        string m = Metin(b, r + 11, son, out _).TrimEnd();
                        // Blank text yields null and is counted as skipped; a height of zero or
                        // less falls back to 1.5.
                        if (m.Trim().Length == 0) return null;
                        return new YaziNesnesi
                        {
                            KonumX = d0,
                            KonumY = k0,
                            KonumZ = z0, Metin = m,
                            Yukseklik = dugum > 0 ? dugum : 1.5,
                            Donus = sh * 180 / Math.PI,
                            HizaYatay = YatayHizalama.Sol,
                            HizaDikey = DikeyHizalama.Alt,
                        };
                    }
                // The start of the vertex list is searched for by CokluDogru3BOku rather than
                // taken at r.
                case 0x07:
                {
                    // 24 baytlık köşeler: Y, X, Z.
                    return CokluDogru3BOku(b, o, son, r);
                }
                case 0x09:
                    // Başlangıç köşesi + r+45'ten itibaren 9 baytlık göreli köşeler.
                    int l = r + 45;
                    // Data after l must split into whole 9-byte records; e.g. 27 remaining bytes
                    // give three relative vertices plus the start vertex, while 28 rejects the
                    // record.
                    if (l > son || (son - l) % 9 != 0) return null;
                    var kd = new CokluDogruNesnesi();
                    kd.Koseler.Add(new CokluDogruKosesi { X = d0, Y = k0, Z = z0 });
                    // Each record holds a float Y offset at i and X offset at i+4 added to the
                    // start point; its ninth byte is not read and every vertex gets the start Z.
                    for (int i = l; i + 9 <= son; i += 9)
                        kd.Koseler.Add(new CokluDogruKosesi { X = d0 + F(b, i + 4, son), Y = k0 + F(b, i, son), Z = z0 });
                    return KapaliyiAyarla(kd);
                case 0x0C:
                    {
                        // Both further vertices must lie in the widened bounding box before the
                        // closed three-vertex outline is built.
                        if (!icde(D(b, r, son), D(b, r + 8, son)) || !icde(D(b, r + 20, son), D(b, r + 28, son))) return null;
                        return new CokluDogruNesnesi { Kapali = true, Koseler = {
                            new CokluDogruKosesi { X = d0, Y = k0, Z = z0 },
                            new CokluDogruKosesi { X = D(b, r + 8, son), Y = D(b, r, son), Z = F(b, r + 16, son) },
                            new CokluDogruKosesi { X = D(b, r + 28, son), Y = D(b, r + 20, son), Z = F(b, r + 36, son) } } };
                    }
                default: return null; // Bilinmeyen tür — kayıp olarak sayılır.
            }
        }

        /// <summary>
        /// Finds where a run of 24-byte vertices (Y, X, Z doubles) begins by stepping from k one
        /// byte at a time and taking the first offset whose remaining length is a multiple of 24
        /// and whose first Y and X fall in the bounding box widened by one. The run thus ends
        /// exactly at the record end; e.g. with 100 bytes left at k the candidates are k+4, k+28,
        /// k+52 and k+76. Returns null when none fits.
        /// </summary>
        private static CizimNesnesi CokluDogru3BOku(byte[] b, int o, int son, int k)
        {
            double minK = D(b, o + 45, son), minD = D(b, o + 53, son), maxK = D(b, o + 61, son), maxD = D(b, o + 69, son);
            for (int i = k; i + 24 <= son; i++)
            {
                if ((son - i) % 24 != 0) continue;
                double kj = BitConverter.ToDouble(b, i), dj = BitConverter.ToDouble(b, i + 8);
                if (kj < minK - 1 || kj > maxK + 1 || dj < minD - 1 || dj > maxD + 1) continue;
                var cd = new CokluDogruNesnesi();
                for (int j = i; j + 24 <= son; j += 24)
                    cd.Koseler.Add(new CokluDogruKosesi { X = BitConverter.ToDouble(b, j + 8), Y = BitConverter.ToDouble(b, j), Z = BitConverter.ToDouble(b, j + 16) });
                return KapaliyiAyarla(cd);
            }
            return null;
        }

        private static CokluDogruNesnesi KapaliyiAyarla(CokluDogruNesnesi cd)
        {
            // No vertices gives null, which Oku counts as skipped; a single vertex is returned
            // unchanged, and two or three vertices are never closed.
            if (cd.Koseler.Count < 2) return cd.Koseler.Count == 1 ? cd : null;
            var ilk = cd.Koseler[0]; var son = cd.Koseler[cd.Koseler.Count - 1];
            // Dörtten az olmayan köşede son köşe ilk köşeyle çakışıyorsa son köşe atılır ve çokdoğru kapalı sayılır.
            if (cd.Koseler.Count > 3 && Math.Abs(ilk.X - son.X) < 1e-6 && Math.Abs(ilk.Y - son.Y) < 1e-6)
            {
                cd.Koseler.RemoveAt(cd.Koseler.Count - 1);
                cd.Kapali = true;
            }
            return cd;
        }

        /// <summary>
        /// Shared decoder for every string read from the file, including layer names and the
        /// version.
        /// </summary>
        internal static readonly System.Text.Encoding Kodlama = TurkceKodlama();

        /// <summary>
        /// Windows code page 1254 (Turkish); if the runtime cannot supply it, the system default
        /// encoding is used, and non-ASCII characters may then decode differently.
        /// </summary>
        private static System.Text.Encoding TurkceKodlama()
        {
            try { return System.Text.Encoding.GetEncoding(1254); }
            catch (Exception) { return System.Text.Encoding.Default; }
        }
    }
}
