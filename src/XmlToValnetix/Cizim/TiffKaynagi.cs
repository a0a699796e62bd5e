/*
 * Opens a GeoTIFF and, if present, a sibling ".ovr" file, then picks the full-resolution image
 * directory and any same-format reduced images as pyramid levels, sorted widest first. Position
 * comes from the pixel scale and tie point tags, otherwise from a model transformation, otherwise
 * from DunyaDosyasiOku. For each tile requested through KaroyuDosyadanOku, the code loads the
 * offset tables once and reads the raw bytes. It then decompresses them with LZW, Deflate,
 * PackBits or JPEG through System.Drawing and undoes the predictor. Finally it turns the samples
 * into float values with no-data as NaN, or into packed ARGB pixels. Every TiffDosyasi opened
 * stays open until Dispose, because each Ifd keeps a reference to its file for later reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// GeoTIFF raster kaynağı. Asıl resmin yanında dosyanın içindeki ve yanındaki ".ovr" dosyasındaki
    /// küçültülmüş önizleme katmanları da seviye olarak okunur; konum bilgisi GeoTIFF etiketlerinden
    /// ya da dünya dosyasından alınır.
    /// </summary>
    public class TiffKaynagi : RasterKaynagi
    {
        /// <summary>
        /// Kept in the same order as Seviyeler after the width sort, so a level number given to
        /// KaroyuDosyadanOku selects the directory describing that level.
        /// </summary>
        private readonly List<Ifd> _katmanlar = new List<Ifd>();
        /// <summary>
        /// Every file opened during construction, main and overview; Dispose closes all of them.
        /// </summary>
        private readonly List<TiffDosyasi> _dosyalar = new List<TiffDosyasi>();
        /// <summary>
        /// Stays NaN unless GDAL_NODATA parses; since NaN equals nothing, the no-data comparisons
        /// in OrnekleriDonustur then match no value.
        /// </summary>
        private readonly float _veriYok = float.NaN;

        public TiffKaynagi(string dosyaYolu)
        {
            DosyaYolu = dosyaYolu;

            // Added to _dosyalar before any parsing so the catch block's Dispose closes it if a
            // later step throws.
            TiffDosyasi ana = new TiffDosyasi(dosyaYolu);
            _dosyalar.Add(ana);
            try
            {
                List<Ifd> ifdler = IfdleriOku(ana);
                // Takes the first directory whose NewSubfileType has neither bit 0 (reduced
                // resolution) nor bit 2 (transparency mask) set; a directory without that tag
                // keeps AltDosyaTipi 0 and qualifies.
                Ifd asil = ifdler.Find(i => (i.AltDosyaTipi & 0x5) == 0) ??
                    throw new NotSupportedException("TIFF dosyasında resim bulunamadı.");
                // Throws NotSupportedException with the reason from Desteklenir; the catch below
                // closes the files and rethrows it.
                Denetle(asil);
                _katmanlar.Add(asil);
                // Internal overviews need the reduced-resolution bit without the mask bit and must
                // match the main image format; for example AltDosyaTipi 1 is taken while 5 is
                // skipped.
                foreach (Ifd i in ifdler)
                    if (i != asil && (i.AltDosyaTipi & 0x1) != 0 && (i.AltDosyaTipi & 0x4) == 0 &&
                        AyniBicim(asil, i)) _katmanlar.Add(i);

                // Yanındaki ".ovr" dosyasında bulunan önizleme katmanları da eklenir.
                string ovr = dosyaYolu + ".ovr";
                // Directories in the .ovr file need no reduced-resolution bit but must be narrower
                // than the main image; any failure there is swallowed, and an opened overview file
                // is already in _dosyalar so Dispose still closes it.
                if (File.Exists(ovr))
                    try
                    {
                        TiffDosyasi o = new TiffDosyasi(ovr);
                        _dosyalar.Add(o);
                        foreach (Ifd i in IfdleriOku(o))
                            if ((i.AltDosyaTipi & 0x4) == 0 && AyniBicim(asil, i) &&
                                i.Genislik < asil.Genislik) _katmanlar.Add(i);
                    }
                    catch (Exception) { /* önizleme dosyası okunamıyorsa atlanır */ }

                // Büyükten küçüğe sıralanır.
                _katmanlar.Sort((a, b) => b.Genislik.CompareTo(a.Genislik));
                // Seviyeler[i] describes _katmanlar[i], which KaroyuDosyadanOku relies on when it
                // indexes _katmanlar by level.
                foreach (Ifd i in _katmanlar)
                    Seviyeler.Add(new RasterSeviyesi
                        { Genislik = i.Genislik, Yukseklik = i.Yukseklik, KaroGenislik = i.KaroGenislik, KaroYukseklik = i.KaroYukseklik });

                // Only single-band grey data of 16 bits or more, or floating point, is treated as
                // values; a 16-bit elevation grid qualifies, while 8-bit grey is rendered as ARGB.
                SayisalVeri = asil.BantSayisi == 1 && (asil.BitSayisi >= 16 || asil.OrnekBicimi == 3) &&
                    asil.Fotometrik <= 1;
                // The GDAL_NODATA text is parsed with the invariant culture, so "-9999" gives
                // -9999f; blank or unparseable text leaves _veriYok as NaN.
                if (!string.IsNullOrWhiteSpace(asil.VeriYok) &&
                    float.TryParse(asil.VeriYok.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float yok))
                    _veriYok = yok;

                KonumuOku(asil);
                // Produces text such as "GeoTIFF (BigTIFF, LZW, 1 bant, 32 bit kayan nokta, 3
                // katman)".
                Bicim = "GeoTIFF (" + (ana.Buyuk ? "BigTIFF, " : "") + SikistirmaAdi(asil.Sikistirma) + ", " +
                    asil.BantSayisi + " bant, " + asil.BitSayisi + " bit" +
                    (asil.OrnekBicimi == 3 ? " kayan nokta" : "") + ", " + _katmanlar.Count + " katman)";
                // Runs last, after levels, SayisalVeri, the no-data value, position and Bicim are
                // all set.
                Hazirla();
            }
            catch
            {
                // The caller never receives this object when the constructor throws, so the open
                // files are closed here before the exception continues.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Clearing the list makes a second call do nothing.
        /// </summary>
        public override void Dispose()
        {
            foreach (TiffDosyasi d in _dosyalar) d.Dispose();
            _dosyalar.Clear();
        }

        /// <summary>
        /// Codes 8 and 32946 both map to Deflate; an unlisted code yields text such as "sıkıştırma
        /// 99".
        /// </summary>
        private static string SikistirmaAdi(int sikistirma)
        {
            switch (sikistirma)
            {
                case 1: return "sıkıştırmasız";
                case 5: return "LZW";
                case 7: return "JPEG";
                case 8: case 32946: return "Deflate";
                case 32773: return "PackBits";
            }
            return "sıkıştırma " + sikistirma;
        }

        /// <summary>
        /// Only b is checked for size and support; a is expected to have passed Denetle already.
        /// </summary>
        private static bool AyniBicim(Ifd a, Ifd b)
        {
            return b.BantSayisi == a.BantSayisi && b.BitSayisi == a.BitSayisi && b.OrnekBicimi == a.OrnekBicimi &&
                b.Fotometrik == a.Fotometrik && b.Genislik > 0 && b.Yukseklik > 0 && Desteklenir(b) == null;
        }

        private static void Denetle(Ifd ifd)
        {
            string neden = Desteklenir(ifd);
            if (neden != null) throw new NotSupportedException(neden);
        }

        /// <summary>
        /// Returns null when the directory can be decoded, otherwise a message; AyniBicim uses it
        /// as a filter and Denetle as a reason to throw.
        /// </summary>
        private static string Desteklenir(Ifd ifd)
        {
            if (ifd.Genislik <= 0 || ifd.Yukseklik <= 0) return "TIFF resminin boyutu okunamadı.";
            if (ifd.Ofsetler == null || ifd.Boylar == null) return "TIFF resminde veri ofsetleri yok.";
            switch (ifd.Sikistirma)
            {
                case 1: case 5: case 7: case 8: case 32773: case 32946: break;
                default: return "Bu TIFF sıkıştırması desteklenmiyor (" + SikistirmaAdi(ifd.Sikistirma) + ").";
            }
            // JPEG returns before the photometric checks, so any photometric value passes as long
            // as the data is 8-bit with 1 or 3 interleaved bands.
            if (ifd.Sikistirma == 7)
            {
                if (ifd.BitSayisi != 8 || (ifd.BantSayisi != 1 && ifd.BantSayisi != 3))
                    return "Bu JPEG sıkıştırmalı TIFF desteklenmiyor (" + ifd.BantSayisi + " bant, " + ifd.BitSayisi + " bit).";
                if (ifd.Duzlem == 2) return "Bantları ayrı saklanan JPEG TIFF desteklenmiyor.";
                return null;
            }
            switch (ifd.Fotometrik)
            {
                // Values 0 and 1 are white-is-zero and black-is-zero grey; single-band floats must
                // be 32 or 64 bits, and integers 1, 2, 4, 8, 16 or 32 bits, while multi-band grey
                // needs 8 or 16 bits.
                case 0: case 1:
                    if (ifd.BantSayisi == 1)
                    {
                        if (ifd.OrnekBicimi == 3 && ifd.BitSayisi != 32 && ifd.BitSayisi != 64)
                            return "Bu kayan nokta biçimi desteklenmiyor (" + ifd.BitSayisi + " bit).";
                        if (ifd.OrnekBicimi != 3 && ifd.BitSayisi != 1 && ifd.BitSayisi != 2 && ifd.BitSayisi != 4 &&
                            ifd.BitSayisi != 8 && ifd.BitSayisi != 16 && ifd.BitSayisi != 32)
                            return "Bu gri resim biçimi desteklenmiyor (" + ifd.BitSayisi + " bit).";
                        return null;
                    }
                    if (ifd.BitSayisi != 8 && ifd.BitSayisi != 16)
                        return "Bu çok bantlı TIFF desteklenmiyor.";
                    return null;
                case 2:
                    // RGB needs at least three bands, so extra bands such as alpha are allowed.
                    if (ifd.BantSayisi < 3 || (ifd.BitSayisi != 8 && ifd.BitSayisi != 16))
                        return "Bu RGB TIFF desteklenmiyor (" + ifd.BantSayisi + " bant, " + ifd.BitSayisi + " bit).";
                    return null;
                case 3:
                    // A palette image needs a ColorMap, one band and at most 8 bits so the index
                    // fits the map.
                    if (ifd.Palet == null || ifd.BitSayisi > 8 || ifd.BantSayisi != 1)
                        return "Bu paletli TIFF desteklenmiyor.";
                    return null;
            }
            return "Bu renk biçimi desteklenmiyor (fotometrik " + ifd.Fotometrik + ").";
        }

        /// <summary>
        /// Sets SolX and UstY to the outer top-left corner of the top-left pixel, with PikselX and
        /// PikselY as positive pixel sizes.
        /// </summary>
        private void KonumuOku(Ifd ifd)
        {
            // Keeps the part of GeoAsciiParams before the first '|', trimmed; empty text becomes
            // null.
            KoordinatSistemi = ifd.GeoMetin?.Split('|')[0].Trim();
            if (string.IsNullOrEmpty(KoordinatSistemi)) KoordinatSistemi = null;

            // Bağlantı noktası pikselin sol üst köşesini ya da merkezini gösterebilir; bu
            // GTRasterTypeGeoKey ile belirlenir. Hesaplanan konum sol üst köşedir.
            bool merkezde = false;
            // The GeoKey directory starts with a four-value header followed by entries of key,
            // location, count and value; location 0 means the value is inline, and value 2 marks
            // the tie point as a pixel centre, so d becomes 0.5. A later matching entry overrides
            // an earlier one.
            if (ifd.GeoAnahtarlari != null && ifd.GeoAnahtarlari.Length >= 4)
                for (int i = 4; i + 3 < ifd.GeoAnahtarlari.Length; i += 4)
                    if (ifd.GeoAnahtarlari[i] == 1025 && ifd.GeoAnahtarlari[i + 1] == 0)
                        merkezde = ifd.GeoAnahtarlari[i + 3] == 2;
            double d = merkezde ? 0.5 : 0;

            // The tie point maps raster position (bn[0], bn[1]) to model position (bn[3], bn[4]).
            // For example, with tie point (0,0,0,500000,4200000,0) and scale (10,10), SolX is
            // 500000 and UstY is 4200000; with pixel-is-point they become 499995 and 4200005.
            if (ifd.PikselOlcegi != null && ifd.PikselOlcegi.Length >= 2 &&
                ifd.BaglantiNoktasi != null && ifd.BaglantiNoktasi.Length >= 6 &&
                ifd.PikselOlcegi[0] > 0 && ifd.PikselOlcegi[1] != 0)
            {
                PikselX = ifd.PikselOlcegi[0];
                // The Y scale is stored positive by convention, but Abs also tolerates a negative
                // value.
                PikselY = Math.Abs(ifd.PikselOlcegi[1]);
                double[] bn = ifd.BaglantiNoktasi;
                SolX = bn[3] - (bn[0] + d) * PikselX;
                UstY = bn[4] + (bn[1] + d) * PikselY;
                KonumVar = true;
            }
            else if (ifd.Donusum != null && ifd.Donusum.Length >= 16 &&
                ifd.Donusum[1] == 0 && ifd.Donusum[4] == 0 && ifd.Donusum[0] > 0 && ifd.Donusum[5] < 0)
            {
                PikselX = ifd.Donusum[0];
                PikselY = -ifd.Donusum[5];
                SolX = ifd.Donusum[3] - d * PikselX;
                UstY = ifd.Donusum[7] + d * PikselY;
                KonumVar = true;
            }
            else DunyaDosyasiOku();
        }

        /// <summary>
        /// Walks the chain of next-directory offsets from IlkIfd. It stops at offset 0, at an
        /// offset already visited, or after 64 directories. Tags not listed below are ignored, and
        /// Ifd field defaults stand in for absent ones.
        /// </summary>
        private static List<Ifd> IfdleriOku(TiffDosyasi dosya)
        {
            List<Ifd> ifdler = new List<Ifd>();
            long okunan = dosya.IlkIfd;
            HashSet<long> gorulen = new HashSet<long>();
            while (okunan != 0 && gorulen.Add(okunan) && ifdler.Count < 64)
            {
                List<TiffEtiketi> etiketler = dosya.IfdOku(okunan, out long sonraki);
                Ifd ifd = new Ifd { Dosya = dosya };
                foreach (TiffEtiketi e in etiketler)
                {
                    switch (e.Kod)
                    {
                        // NewSubfileType
                        case 254: ifd.AltDosyaTipi = (int)dosya.Tamsayi(e); break;
                        // ImageWidth
                        case 256: ifd.Genislik = (int)dosya.Tamsayi(e); break;
                        // ImageLength
                        case 257: ifd.Yukseklik = (int)dosya.Tamsayi(e); break;
                        // BitsPerSample
                        case 258: ifd.BitSayisi = (int)dosya.Tamsayi(e); break;
                        // Compression
                        case 259: ifd.Sikistirma = (int)dosya.Tamsayi(e); break;
                        // PhotometricInterpretation
                        case 262: ifd.Fotometrik = (int)dosya.Tamsayi(e); break;
                        // StripOffsets
                        case 273: ifd.Ofsetler = e; break;
                        // SamplesPerPixel
                        case 277: ifd.BantSayisi = (int)dosya.Tamsayi(e); break;
                        // RowsPerStrip
                        case 278: ifd.KaroYukseklik = (int)Math.Min(int.MaxValue, dosya.Tamsayi(e)); break;
                        // StripByteCounts
                        case 279: ifd.Boylar = e; break;
                        // PlanarConfiguration
                        case 284: ifd.Duzlem = (int)dosya.Tamsayi(e); break;
                        // Predictor
                        case 317: ifd.Tahmin = (int)dosya.Tamsayi(e); break;
                        // ColorMap
                        case 320: ifd.Palet = Array.ConvertAll(dosya.Tamsayilar(e), v => (ushort)v); break;
                        // TileWidth
                        case 322: ifd.KaroGenislik = (int)dosya.Tamsayi(e); ifd.Karolu = true; break;
                        // TileLength
                        case 323: ifd.KaroYukseklik = (int)dosya.Tamsayi(e); ifd.Karolu = true; break;
                        // TileOffsets
                        case 324: ifd.Ofsetler = e; ifd.Karolu = true; break;
                        // TileByteCounts
                        case 325: ifd.Boylar = e; ifd.Karolu = true; break;
                        // ExtraSamples
                        case 338:
                            // Values 1 and 2 are associated and unassociated alpha, and the last
                            // such position wins; for RGBA with 4 bands and one extra sample,
                            // index 0 later becomes band 3.
                            long[] ek = dosya.Tamsayilar(e);
                            for (int i = 0; i < ek.Length; i++)
                                if (ek[i] == 1 || ek[i] == 2) ifd.AlfaBandi = i;
                            break;
                        // SampleFormat
                        case 339: ifd.OrnekBicimi = (int)dosya.Tamsayi(e); break;
                        // JPEGTables
                        case 347: ifd.JpegTablolari = dosya.Baytlar(e); break;
                        // ModelPixelScaleTag
                        case 33550: ifd.PikselOlcegi = dosya.Ondaliklar(e); break;
                        // ModelTiepointTag
                        case 33922: ifd.BaglantiNoktasi = dosya.Ondaliklar(e); break;
                        // ModelTransformationTag
                        case 34264: ifd.Donusum = dosya.Ondaliklar(e); break;
                        // GeoKeyDirectoryTag
                        case 34735: ifd.GeoAnahtarlari = Array.ConvertAll(dosya.Tamsayilar(e), v => (ushort)v); break;
                        // GeoAsciiParamsTag
                        case 34737: ifd.GeoMetin = dosya.Metin(e); break;
                        // GDAL_NODATA
                        case 42113: ifd.VeriYok = dosya.Metin(e); break;
                    }
                }
                // ExtraSamples indeksi ek bantlar içindedir; tüm bantlar içindeki sıraya çevrilir.
                if (ifd.AlfaBandi >= 0) ifd.AlfaBandi += ifd.BantSayisi - EkBantSayisi(etiketler, dosya);
                // Strips are handled as tiles of full image width; a missing or oversized
                // RowsPerStrip makes one strip of the whole image. For example, with a 1000x700
                // image and RowsPerStrip 256, tiles are 1000x256 and the third strip holds 188
                // rows.
                if (!ifd.Karolu)
                {
                    ifd.KaroGenislik = ifd.Genislik;
                    if (ifd.KaroYukseklik <= 0 || ifd.KaroYukseklik > ifd.Yukseklik) ifd.KaroYukseklik = ifd.Yukseklik;
                }
                ifdler.Add(ifd);
                okunan = sonraki;
            }
            return ifdler;
        }

        /// <summary>
        /// Returns the number of ExtraSamples values, or 0 without the tag, so the alpha index can
        /// be shifted past the colour bands.
        /// </summary>
        private static int EkBantSayisi(List<TiffEtiketi> etiketler, TiffDosyasi dosya)
        {
            TiffEtiketi e = etiketler.Find(t => t.Kod == 338);
            return e == null ? 0 : (int)e.Sayi;
        }

        /// <summary>
        /// Decodes one tile or strip of a level, returning values or ARGB pixels. The lock on the
        /// file object makes the first offset load happen once even if several threads read tiles.
        /// </summary>
        protected override RasterKaro KaroyuDosyadanOku(int seviye, int sutun, int satir)
        {
            Ifd ifd = _katmanlar[seviye];
            TiffDosyasi d = ifd.Dosya;
            // Ofset ve boy dizileri ilk karo okunurken bir kez okunur.
            lock (d)
                if (ifd.OfsetDizisi == null)
                {
                    ifd.OfsetDizisi = d.Tamsayilar(ifd.Ofsetler);
                    ifd.BoyDizisi = d.Tamsayilar(ifd.Boylar);
                }
            // karoSatirlari is the number of tiles across and karoYkleri the number down, both
            // rounded up; with width 1000 and tile width 256 there are 4 across, so column 2 of
            // tile row 1 is index 6.
            int karoSatirlari = (ifd.Genislik + ifd.KaroGenislik - 1) / ifd.KaroGenislik;
            int karoYkleri = (ifd.Yukseklik + ifd.KaroYukseklik - 1) / ifd.KaroYukseklik;
            int indeks = satir * karoSatirlari + sutun;
            // The tile always has full tile dimensions even at the image edge; rows past
            // satirSayisi stay NaN or zero.
            RasterKaro karo = new RasterKaro { Genislik = ifd.KaroGenislik, Yukseklik = ifd.KaroYukseklik };
            // Son strip diğerlerinden kısa olabilir.
            int satirSayisi = ifd.Karolu ? ifd.KaroYukseklik : Math.Min(ifd.KaroYukseklik, ifd.Yukseklik - satir * ifd.KaroYukseklik);
            // For strips, the last one is cut to the remaining rows. JPEG tiles skip Coz and
            // OrnekleriDonustur and go straight to ARGB, so they never fill Deger.
            if (ifd.Sikistirma == 7)
            {
                karo.Argb = JpegCoz(ifd, HamVeriOku(ifd, indeks), karo.Genislik, karo.Yukseklik);
                return karo;
            }
            // With separate planes, each band has its own run of blocks, and band b starts at b
            // times tiles-per-band; with 4x3 tiles, green block 6 is entry 18.
            if (ifd.Duzlem == 2 && ifd.BantSayisi > 1)
            {
                byte[][] bantlar = new byte[ifd.BantSayisi][];
                int ayrisikSayi = karoSatirlari * karoYkleri;
                for (int b = 0; b < ifd.BantSayisi; b++)
                    bantlar[b] = Coz(ifd, HamVeriOku(ifd, b * ayrisikSayi + indeks), 1, satirSayisi);
                OrnekleriDonustur(ifd, bantlar, karo, satirSayisi);
            }
            else
            {
                // Interleaved storage keeps all bands of a pixel together in one block.
                byte[] veri = Coz(ifd, HamVeriOku(ifd, indeks), ifd.BantSayisi, satirSayisi);
                OrnekleriDonustur(ifd, new[] { veri }, karo, satirSayisi);
            }
            return karo;
        }

        /// <summary>
        /// An index past the tables, or a zero size or offset, yields an empty array; Coz then pads
        /// it to zeros and JpegCoz returns a zero tile.
        /// </summary>
        private static byte[] HamVeriOku(Ifd ifd, int indeks)
        {
            if (indeks >= ifd.OfsetDizisi.Length || indeks >= ifd.BoyDizisi.Length) return new byte[0];
            long boy = ifd.BoyDizisi[indeks];
            if (boy <= 0 || ifd.OfsetDizisi[indeks] <= 0) return new byte[0];
            return ifd.Dosya.Oku(ifd.OfsetDizisi[indeks], (int)Math.Min(boy, int.MaxValue));
        }

        /// <summary>Karo verisinin sıkıştırmasını açar ve tahminciyi geri alır; her satır tam bayt
        /// sınırında biter.</summary>
        private static byte[] Coz(Ifd ifd, byte[] ham, int bantSayisi, int satirSayisi)
        {
            // Each row is padded to a whole byte: 256 one-bit samples take 32 bytes, and 256
            // three-band 16-bit pixels take 1536.
            int satirBaytı = ((ifd.KaroGenislik * bantSayisi * ifd.BitSayisi) + 7) / 8;
            int beklenen = satirBaytı * satirSayisi;
            byte[] cikti;
            switch (ifd.Sikistirma)
            {
                case 1:
                    // Raw bytes are used as read; short data is padded at the resize below.
                    cikti = ham;
                    break;
                case 5:
                    cikti = new byte[beklenen];
                    LzwCoz(ham, cikti);
                    break;
                case 8: case 32946:
                    cikti = DeflateCoz(ham, beklenen);
                    break;
                case 32773:
                    cikti = PackBitsCoz(ham, beklenen);
                    break;
                default:
                    throw new NotSupportedException("Sıkıştırma desteklenmiyor: " + ifd.Sikistirma);
            }
            // Zero padding keeps later indexing within beklenen, so truncated data shows as zero
            // samples instead of an exception.
            if (cikti.Length < beklenen) Array.Resize(ref cikti, beklenen);
            // Tahminci her satırda ayrı ayrı geri alınır.
            if (ifd.Tahmin == 2) YatayTahminiAc(cikti, satirBaytı, satirSayisi, bantSayisi, ifd.BitSayisi, ifd.Dosya.BuyukSonlu);
            else if (ifd.Tahmin == 3) KayanNoktaTahminiAc(cikti, satirBaytı, satirSayisi, bantSayisi, ifd.BitSayisi / 8, ifd.Dosya.BuyukSonlu);
            return cikti;
        }

        /// <summary>Karonun ham örneklerini sayısal değere veya ARGB'ye çevirir. Bantlar ayrı
        /// saklanmışsa her bant ayrı dizide gelir.</summary>
        private void OrnekleriDonustur(Ifd ifd, byte[][] bantlar, RasterKaro karo, int satirSayisi)
        {
            int genislik = karo.Genislik, yukseklik = karo.Yukseklik;
            bool ayri = bantlar.Length > 1;
            // Separate planes hold one band per array, so the sample stride drops to 1.
            int bantAdim = ayri ? 1 : ifd.BantSayisi, bit = ifd.BitSayisi;
            bool buyukSonlu = ifd.Dosya.BuyukSonlu;
            // Matches Coz's row size because karo.Genislik equals KaroGenislik.
            int satirBaytı = (genislik * bantAdim * bit + 7) / 8;
            // Returns the sample of band ad at column al and row an as a double; format 2
            // reinterprets the bits as signed, and format 3 yields float only at 32 and 64 bits.
            Func<int, int, int, double> ornek = (ad, al, an) =>
            {
                byte[] v = ayri ? bantlar[ad] : bantlar[0];
                int astar = ayri ? 0 : ad, satir = an * satirBaytı;
                switch (bit)
                {
                    case 8:
                    {
                        byte h = v[satir + al * bantAdim + astar];
                        return ifd.OrnekBicimi == 2 ? (sbyte)h : (double)h;
                    }
                    case 16:
                    {
                        int o = satir + (al * bantAdim + astar) * 2;
                        ushort h = buyukSonlu ? (ushort)((v[o] << 8) | v[o + 1]) : (ushort)(v[o] | (v[o + 1] << 8));
                        return ifd.OrnekBicimi == 2 ? (short)h : (double)h;
                    }
                    case 32:
                    {
                        int o = satir + (al * bantAdim + astar) * 4;
                        uint h = buyukSonlu
                            ? ((uint)v[o] << 24) | ((uint)v[o + 1] << 16) | ((uint)v[o + 2] << 8) | v[o + 3]
                            : BitConverter.ToUInt32(v, o);
                        if (ifd.OrnekBicimi == 3) return BitConverter.ToSingle(BitConverter.GetBytes(h), 0);
                        return ifd.OrnekBicimi == 2 ? (int)h : (double)h;
                    }
                    case 64:
                    {
                        int o = satir + (al * bantAdim + astar) * 8;
                        if (buyukSonlu)
                        {
                            byte[] geri = new byte[8];
                            for (int k = 0; k < 8; k++) geri[k] = v[o + 7 - k];
                            return BitConverter.ToDouble(geri, 0);
                        }
                        return BitConverter.ToDouble(v, o);
                    }
                    default:
                    {
                        // Sub-byte samples are packed from the high bit; with 4 bits and x 3, bo
                        // is 12, so the code reads byte 1 with shift 0, giving its low nibble.
                        int bo = (al * bantAdim + astar) * bit;
                        byte vo = v[satir + bo / 8];
                        int k = 8 - bit - bo % 8;
                        return (vo >> k) & ((1 << bit) - 1);
                    }
                }
            };
            if (SayisalVeri)
            {
                float[] dizi = new float[genislik * yukseklik];
                // For little-endian 32-bit floats in one band, the bytes are block-copied
                // directly. Cells past the decoded rows, no-data, infinities and values below
                // -1e30 are then set to NaN.
                if (bit == 32 && ifd.OrnekBicimi == 3 && !buyukSonlu && bantAdim == 1)
                {
                    // Kayan noktalı verinin baytları zaten doğru sırada; hepsi bir kerede kopyalanır.
                    Buffer.BlockCopy(bantlar[0], 0, dizi, 0, Math.Min(bantlar[0].Length, genislik * satirSayisi * 4));
                    for (int i = 0; i < dizi.Length; i++)
                    {
                        float d = dizi[i];
                        if (i >= genislik * satirSayisi || d == _veriYok || float.IsInfinity(d) || d < -1e30f) dizi[i] = float.NaN;
                    }
                    karo.Deger = dizi;
                    return;
                }
                // Pre-filled with NaN so rows beyond satirSayisi read as missing.
                for (int i = 0; i < dizi.Length; i++) dizi[i] = float.NaN;
                for (int y = 0; y < satirSayisi; y++)
                    for (int x = 0; x < genislik; x++)
                    {
                        float d = (float)ornek(0, x, y);
                        dizi[y * genislik + x] = d == _veriYok || float.IsInfinity(d) || d < -1e30f ? float.NaN : d;
                    }
                karo.Deger = dizi;
                return;
            }
            int[] piksel = new int[genislik * yukseklik];
            // Bantları bitişik 8 bit RGB için hızlı yol.
            if (bit == 8 && !ayri && ifd.Fotometrik == 2)
            {
                byte[] v = bantlar[0];
                int alphaBasi = ifd.AlfaBandi >= 3 && ifd.AlfaBandi < bantAdim ? ifd.AlfaBandi : -1;
                for (int y = 0; y < satirSayisi; y++)
                {
                    int satir = y * satirBaytı;
                    for (int x = 0, bo = satir; x < genislik; x++, bo += bantAdim)
                        piksel[y * genislik + x] = ((alphaBasi < 0 ? 255 : v[bo + alphaBasi]) << 24) |
                            (v[bo] << 16) | (v[bo + 1] << 8) | v[bo + 2];
                }
                karo.Argb = piksel;
                return;
            }
            // Depths of 16 bits and more scale from 65535, so 16-bit 32768 maps to 128 while
            // larger 32-bit integers clamp to 255; 4-bit data scales from 15.
            double enbuyuk = bit >= 16 ? 65535d : (1 << bit) - 1;
            for (int y = 0; y < satirSayisi; y++)
                for (int x = 0; x < genislik; x++)
                {
                    int r, g, b, a = 255;
                    if (ifd.Fotometrik == 2)
                    {
                        r = Bayta(ornek(0, x, y), enbuyuk);
                        g = Bayta(ornek(1, x, y), enbuyuk);
                        b = Bayta(ornek(2, x, y), enbuyuk);
                        if (ifd.AlfaBandi >= 3 && ifd.AlfaBandi < ifd.BantSayisi)
                            a = Bayta(ornek(ifd.AlfaBandi, x, y), enbuyuk);
                    }
                    else if (ifd.Fotometrik == 3)
                    {
                        // ColorMap holds all reds, then all greens, then all blues as 16-bit
                        // values, and >> 8 keeps the high byte; indexes past the map use its last
                        // entry.
                        int i = (int)ornek(0, x, y);
                        int katman = ifd.Palet.Length / 3;
                        if (i >= katman) i = katman - 1;
                        r = ifd.Palet[i] >> 8;
                        g = ifd.Palet[katman + i] >> 8;
                        b = ifd.Palet[2 * katman + i] >> 8;
                    }
                    else
                    {
                        int p = Bayta(ornek(0, x, y), enbuyuk);
                        // White-is-zero grey is inverted so that 0 shows as white.
                        if (ifd.Fotometrik == 0) p = 255 - p;
                        r = g = b = p;
                    }
                    piksel[y * genislik + x] = (a << 24) | (r << 16) | (g << 8) | b;
                }
            karo.Argb = piksel;
        }

        /// <summary>
        /// Scales to 0..255 and clamps: 200 out of 65535 rounds to 1, and negative values become 0.
        /// </summary>
        private static int Bayta(double deger, double enBuyuk)
        {
            int b = (int)Math.Round(deger * 255.0 / enBuyuk);
            return b < 0 ? 0 : b > 255 ? 255 : b;
        }

        /// <summary>
        /// Returns g*h ARGB pixels; data shorter than 4 bytes gives all zeros, and rows or columns
        /// the bitmap lacks also stay zero.
        /// </summary>
        private static int[] JpegCoz(Ifd ifd, byte[] ham, int g, int h)
        {
            int[] cikti = new int[g * h];
            if (ham.Length < 4) return cikti;
            byte[] jpeg;
            if (ifd.JpegTablolari != null && ifd.JpegTablolari.Length > 4)
            {
                // Ortak tabloların sonundaki EOI ile karo verisinin başındaki SOI atılıp ikisi
                // tek bir JPEG olarak birleştirilir.
                int t = ifd.JpegTablolari.Length - 2;
                jpeg = new byte[t + ham.Length - 2];
                Buffer.BlockCopy(ifd.JpegTablolari, 0, jpeg, 0, t);
                Buffer.BlockCopy(ham, 2, jpeg, t, ham.Length - 2);
            }
            else jpeg = ham;
            using (MemoryStream m = new MemoryStream(jpeg))
            using (Bitmap bmp = new Bitmap(m))
            {
                int en = Math.Min(g, bmp.Width), boy = Math.Min(h, bmp.Height);
                // LockBits converts whatever GDI+ decoded into 32bpp ARGB, so each row can be
                // copied as ints.
                BitmapData kilit = bmp.LockBits(new Rectangle(0, 0, en, boy), ImageLockMode.ReadOnly,
                    PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < boy; y++)
                        Marshal.Copy(kilit.Scan0 + y * kilit.Stride, cikti, y * g, en);
                }
                finally { bmp.UnlockBits(kilit); }
            }
            return cikti;
        }

        /// <summary>
        /// Decodes TIFF LZW with codes read high bit first, from 9 to 12 bits wide. A dictionary
        /// entry stores only a start and length in the output already written. This works because a
        /// new entry is the previous expansion plus the first byte of the current one, and those
        /// bytes sit next to each other in the output. Decoding stops at code 257, at the end of
        /// input, when the output is full, or at an unusable code.
        /// </summary>
        internal static void LzwCoz(byte[] girdi, byte[] cikti)
        {
            int[] baslangic = new int[4096], boy = new int[4096];
            int sonraki = 258, bitGenisligi = 9, cikAdet = 0, onceki = -1, oncekiBas = 0, oncekiBoy = 0;
            long kumele = 0;
            int gidenBit = 0, konum = 0;
            while (cikAdet < cikti.Length)
            {
                while (gidenBit < bitGenisligi)
                {
                    if (konum >= girdi.Length) return;
                    kumele = (kumele << 8) | girdi[konum++];
                    gidenBit += 8;
                }
                // The code is taken from the top of the bits still pending; older bits shifted
                // above them are masked away.
                int kod = (int)((kumele >> (gidenBit - bitGenisligi)) & ((1 << bitGenisligi) - 1));
                gidenBit -= bitGenisligi;
                if (kod == 257) return;
                if (kod == 256)
                {
                    // Temizleme kodu sözlüğü ve kod genişliğini sıfırlar.
                    sonraki = 258;
                    bitGenisligi = 9;
                    onceki = -1;
                    continue;
                }
                int acilanBas = cikAdet;
                if (kod < 256)
                    cikti[cikAdet++] = (byte)kod;
                else if (kod < sonraki)
                {
                    int bas = baslangic[kod], uzun = boy[kod];
                    for (int i = 0; i < uzun && cikAdet < cikti.Length; i++) cikti[cikAdet++] = cikti[bas + i];
                }
                else if (kod == sonraki && onceki >= 0)
                {
                    // Henüz tanımlanmamış kod: önceki kodun açılımı ve onun ilk baytı.
                    for (int i = 0; i <= oncekiBoy && cikAdet < cikti.Length; i++)
                        cikti[cikAdet++] = cikti[onceki + i];
                }
                else return;
                // The first code after a clear adds no entry; at 4096 entries the table stops
                // growing until the next clear.
                if (onceki >= 0 && sonraki < 4096)
                {
                    baslangic[sonraki] = onceki;
                    boy[sonraki] = oncekiBoy + 1;
                    sonraki++;
                }
                onceki = acilanBas;
                oncekiBoy = cikAdet - acilanBas;
                // TIFF LZW'de kod genişliği bir kod erken artar.
                if (sonraki + 1 >= (1 << bitGenisligi) && bitGenisligi < 12) bitGenisligi++;
            }
        }

        /// <summary>
        /// Returns exactly beklenen bytes, zero past whatever decoded. Read can return fewer bytes
        /// than asked, so the loop repeats until the buffer is full, the stream ends, or the data
        /// proves invalid.
        /// </summary>
        private static byte[] DeflateCoz(byte[] girdi, int beklenen)
        {
            byte[] cikti = new byte[beklenen];
            if (girdi.Length <= 2) return cikti;
            // İki baytlık zlib başlığı atlanır; veri bozuksa o ana kadar açılan kısım kullanılır.
            using (MemoryStream akim = new MemoryStream(girdi, 2, girdi.Length - 2))
            using (DeflateStream sikistirilmis = new DeflateStream(akim, CompressionMode.Decompress))
            {
                int okunan = 0;
                while (okunan < beklenen)
                {
                    int n;
                    try { n = sikistirilmis.Read(cikti, okunan, beklenen - okunan); }
                    catch (InvalidDataException) { break; }
                    if (n <= 0) break;
                    okunan += n;
                }
            }
            return cikti;
        }

        /// <summary>
        /// A header n from 0 to 127 copies n+1 literal bytes, a header from -1 to -127 repeats the
        /// next byte 1-n times, and -128 is skipped; for example, -3 followed by one byte writes
        /// that byte four times.
        /// </summary>
        private static byte[] PackBitsCoz(byte[] girdi, int beklenen)
        {
            byte[] cikti = new byte[beklenen];
            int okunan = 0, yazilan = 0;
            while (okunan < girdi.Length && yazilan < beklenen)
            {
                sbyte n = (sbyte)girdi[okunan++];
                if (n >= 0)
                {
                    for (int i = 0; i <= n && okunan < girdi.Length && yazilan < beklenen; i++)
                        cikti[yazilan++] = girdi[okunan++];
                    continue;
                }
                if (n == -128 || okunan >= girdi.Length) continue;
                byte b = girdi[okunan++];
                for (int i = 0; i < 1 - n && yazilan < beklenen; i++) cikti[yazilan++] = b;
            }
            return cikti;
        }

        /// <summary>
        /// Each sample is stored as its difference from the same band in the previous pixel, so a
        /// running sum per row restores it; 8-bit 10,1,1 becomes 10,11,12. Sums wrap at the sample
        /// width, 16 and 32 bits keep file byte order, and other depths are left as they are.
        /// </summary>
        private static void YatayTahminiAc(byte[] veri, int satirBaytı, int satirSayisi, int bantSayisi, int bit, bool buyukSonlu)
        {
            for (int y = 0; y < satirSayisi; y++)
            {
                int baslangic = y * satirBaytı;
                switch (bit)
                {
                    case 8:
                        for (int i = baslangic + bantSayisi; i < baslangic + satirBaytı; i++)
                            veri[i] = (byte)(veri[i] + veri[i - bantSayisi]);
                        break;
                    case 16:
                    {
                        int adim = bantSayisi * 2;
                        for (int i = baslangic + adim; i + 1 < baslangic + satirBaytı; i += 2)
                        {
                            int soldaki = buyukSonlu ? (veri[i - adim] << 8) | veri[i - adim + 1] : veri[i - adim] | (veri[i - adim + 1] << 8);
                            int bu = buyukSonlu ? (veri[i] << 8) | veri[i + 1] : veri[i] | (veri[i + 1] << 8);
                            ushort sonuc = (ushort)(soldaki + bu);
                            if (buyukSonlu) { veri[i] = (byte)(sonuc >> 8); veri[i + 1] = (byte)sonuc; }
                            else { veri[i] = (byte)sonuc; veri[i + 1] = (byte)(sonuc >> 8); }
                        }
                        break;
                    }
                    case 32:
                    {
                        int adim = bantSayisi * 4;
                        for (int i = baslangic + adim; i + 3 < baslangic + satirBaytı; i += 4)
                        {
                            uint soldaki = Oku32(veri, i - adim, buyukSonlu), bu = Oku32(veri, i, buyukSonlu);
                            Yaz32(veri, i, soldaki + bu, buyukSonlu);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads four bytes in file byte order, so the 32-bit predictor sums work on the real
        /// values.
        /// </summary>
        private static uint Oku32(byte[] v, int i, bool buyukSonlu)
        {
            return buyukSonlu
                ? ((uint)v[i] << 24) | ((uint)v[i + 1] << 16) | ((uint)v[i + 2] << 8) | v[i + 3]
                : v[i] | ((uint)v[i + 1] << 8) | ((uint)v[i + 2] << 16) | ((uint)v[i + 3] << 24);
        }

        private static void Yaz32(byte[] v, int i, uint d, bool buyukSonlu)
        {
            if (buyukSonlu)
            {
                v[i] = (byte)(d >> 24); v[i + 1] = (byte)(d >> 16); v[i + 2] = (byte)(d >> 8); v[i + 3] = (byte)d;
            }
            else
            {
                v[i] = (byte)d; v[i + 1] = (byte)(d >> 8); v[i + 2] = (byte)(d >> 16); v[i + 3] = (byte)(d >> 24);
            }
        }

        /// <summary>
        /// First undoes a byte-wise horizontal difference with stride bantSayisi over the whole
        /// row. The row then holds bytes grouped by significance, most significant group first, so
        /// they are scattered back into samples. With two 4-byte samples, gecici[0] and gecici[1]
        /// are the top bytes of samples 0 and 1, placed last in each sample for little-endian
        /// files.
        /// </summary>
        private static void KayanNoktaTahminiAc(byte[] veri, int satirBaytı, int satirSayisi,
            int bantSayisi, int baytSayisi, bool buyukSonlu)
        {
            byte[] gecici = new byte[satirBaytı];
            int ornekSayisi = satirBaytı / baytSayisi;
            for (int y = 0; y < satirSayisi; y++)
            {
                int baslangic = y * satirBaytı;
                for (int i = baslangic + bantSayisi; i < baslangic + satirBaytı; i++)
                    veri[i] = (byte)(veri[i] + veri[i - bantSayisi]);
                Buffer.BlockCopy(veri, baslangic, gecici, 0, satirBaytı);
                for (int o = 0; o < ornekSayisi; o++)
                    for (int b = 0; b < baytSayisi; b++)
                    {
                        int hedef = buyukSonlu ? b : baytSayisi - b - 1;
                        veri[baslangic + baytSayisi * o + hedef] = gecici[b * ornekSayisi + o];
                    }
            }
        }

        /// <summary>
        /// Parsed tags of one image directory; the field initialisers are the values used when a
        /// tag is absent.
        /// </summary>
        private class Ifd
        {
            public TiffDosyasi Dosya;
            public int Genislik, Yukseklik, KaroGenislik, KaroYukseklik;
            public int BitSayisi = 1, BantSayisi = 1, OrnekBicimi = 1, Sikistirma = 1, Fotometrik = 1;
            public int Duzlem = 1, Tahmin = 1;
            /// <summary>
            /// AlfaBandi -1 means no alpha; after parsing it is an index among all bands.
            /// </summary>
            public int AlfaBandi = -1, AltDosyaTipi;
            public bool Karolu;
            public byte[] JpegTablolari;
            public ushort[] Palet;
            /// <summary>
            /// Tag entries kept for lazy reading; KaroyuDosyadanOku fills OfsetDizisi and BoyDizisi
            /// from them on the first tile.
            /// </summary>
            public TiffEtiketi Ofsetler, Boylar;
            public long[] OfsetDizisi, BoyDizisi;
            public double[] PikselOlcegi, BaglantiNoktasi, Donusum;
            public ushort[] GeoAnahtarlari;
            public string GeoMetin, VeriYok;
        }
    }
}
