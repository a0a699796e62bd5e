/*
 * Reads an uncompressed LAS point cloud into parallel arrays, editing its per-point classes and
 * writing them back. Oku parses the header and records for the coordinate system, then streams
 * points in 65536-record chunks, keeping every Adim-th point. X and Y are stored relative to a
 * rounded origin. Point classes start as a copy of the file's classes; SinifiDegistir keeps
 * SinifSayilari in step with edits. SiniflariKaydet rereads the source file through the saved data
 * offset and record length, patches classes (optionally converting records to formats 6/7), writes
 * through a temporary file, then points the object at the result. Saving is allowed only when Adim
 * is 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace XmlToValnetix.Las
{
    /// <summary>
    /// LAS 1.0-1.4 nokta bulutu (nokta biçimleri 0-10). X ve Y orijine göre yerel float, Z mutlak float tutulur;
    /// nokta sınırını aşan dosyadan her <see cref="Adim"/>'ıncı nokta alınır.
    /// </summary>
    public sealed class LasBulutu
    {
        // Nokta biçimlerinin standart kayıt boyları ve RGB alanının yeri (-1: renk yok)
        private static readonly int[] StandartBoy = { 20, 28, 26, 34, 57, 63, 30, 36, 38, 59, 67 };
        /// <summary>
        /// Byte offset of the red value inside a record; green and blue follow at +2 and +4 as
        /// 16-bit values.
        /// </summary>
        private static readonly int[] RgbYeri = { -1, -1, 20, 28, -1, 28, -1, 30, 30, -1, 30 };
        /// <summary>
        /// Records per read chunk; the buffers hold this many records of the file's record length.
        /// </summary>
        private const int Parca = 65536;

        public string DosyaYolu, Surum, UretenYazilim, KoordinatSistemiAdi;
        /// <summary>
        /// Adim is the sampling step: 1 keeps every point. Sayi is how many points are held in the
        /// arrays.
        /// </summary>
        public int NoktaBicimi, Sayi, Adim = 1, Epsg;
        public long ToplamNokta;
        public double OrijinX, OrijinY, MinX, MinY, MinZ, MaxX, MaxY, MaxZ;
        public ushort MinYogunluk, MaxYogunluk;
        /// <summary>
        /// X and Y are offsets from OrijinX/OrijinY; Z is absolute.
        /// </summary>
        public float[] X, Y, Z;
        /// <summary>
        /// Sinif is the editable class per point; DosyaSinifi keeps the class as read from the
        /// file.
        /// </summary>
        public byte[] Sinif, DosyaSinifi;
        public ushort[] Yogunluk;
        public int[] Rgb;                                  // 0xRRGGBB; biçimde renk yoksa null
        /// <summary>
        /// Point count per class code, indexed by the byte class value.
        /// </summary>
        public readonly int[] SinifSayilari = new int[256];

        /// <summary>
        /// File offset where point records start; SiniflariKaydet copies everything before it as
        /// the header block.
        /// </summary>
        private long _veriBasi;
        private int _kayitBoyu;

        /// <summary>ASPRS sınıf adları; 64-66 bu programın tünel, kablo tavası ve duvar sınıfları.</summary>
        public static string SinifAdi(int sinif)
        {
            // Codes without a name here fall back to the word plus the number, e.g. 40 gives
            // "Sınıf 40".
            switch (sinif)
            {
                case 0: return "Oluşturulmamış";
                case 1: return "Sınıflandırılmamış";
                case 2: return "Zemin";
                case 3: return "Alçak bitki";
                case 4: return "Orta bitki";
                case 5: return "Yüksek bitki";
                case 6: return "Bina";
                case 7: return "Alçak gürültü";
                case 8: return "Model anahtar noktası";
                case 9: return "Su";
                case 10: return "Ray";
                case 11: return "Yol yüzeyi";
                case 12: return "Örtüşme";
                case 13: return "Tel koruyucu";
                case 14: return "Tel";
                case 15: return "Direk";
                case 16: return "Tel bağlantısı";
                case 17: return "Köprü";
                case 18: return "Yüksek gürültü";
                case 19: return "Havai yapı";
                case 20: return "Yok sayılan zemin";
                case 21: return "Kar";
                case 22: return "Geçici nesne";
                case 64: return "Tünel kaplaması";
                case 65: return "Kablo tavası";
                case 66: return "Duvar";
                default: return "Sınıf " + sinif;
            }
        }

        /// <summary>LAS dosyasını okur; nokta sayısı sınırı aşarsa her Adim'inci nokta alınır.</summary>
        public static LasBulutu Oku(string yol, int noktaSiniri, Action<double> ilerleme)
        {
            var b = new LasBulutu { DosyaYolu = yol };
            using (var fs = new FileStream(yol, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16))
            using (var r = new BinaryReader(fs))
            {
                // The first four bytes must be the LAS signature.
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "LASF") throw new InvalidDataException("LAS dosyası değil.");
                // Offset 24 holds the major then minor version bytes.
                fs.Position = 24;
                int ana = r.ReadByte(), alt = r.ReadByte();
                b.Surum = ana + "." + alt;
                // Offset 58 holds the 32-byte generating software text, padded with zeros or
                // spaces.
                fs.Position = 58;
                b.UretenYazilim = Encoding.ASCII.GetString(r.ReadBytes(32)).TrimEnd('\0', ' ');
                // From offset 94: header size, offset to point data, record count, point format,
                // record length and legacy 32-bit point count, read in file order.
                fs.Position = 94;
                int baslikBoyu = r.ReadUInt16();
                b._veriBasi = r.ReadUInt32();
                uint kayitSayisi = r.ReadUInt32();
                b.NoktaBicimi = r.ReadByte();
                b._kayitBoyu = r.ReadUInt16();
                b.ToplamNokta = r.ReadUInt32();
                // Higher format numbers, such as those of compressed files, have no layout here.
                if (b.NoktaBicimi > 10) throw new NotSupportedException("Nokta biçimi " + b.NoktaBicimi + " okunamıyor (sıkıştırılmış LAZ olabilir).");
                // Offset 131: X/Y/Z scale factors, X/Y/Z offsets, then max X, min X, max Y, min Y
                // in that order.
                fs.Position = 131;
                double sx = r.ReadDouble(), sy = r.ReadDouble(), sz = r.ReadDouble();
                double ox = r.ReadDouble(), oy = r.ReadDouble(), oz = r.ReadDouble();
                double bMaxX = r.ReadDouble(), bMinX = r.ReadDouble(), bMaxY = r.ReadDouble(), bMinY = r.ReadDouble();
                long ekBasi = 0;
                uint ekSayisi = 0;
                // Minor version 4 adds the extended record start and count at 235, then a 64-bit
                // point count. The larger of the two counts wins.
                if (alt >= 4)
                {
                    fs.Position = 235;
                    ekBasi = r.ReadInt64();
                    ekSayisi = r.ReadUInt32();
                    b.ToplamNokta = Math.Max(b.ToplamNokta, r.ReadInt64());
                }

                // Değişken uzunluklu kayıtlar (VLR) başlıktan sonra, 1.4'teki genişletilmişler (EVLR) noktalardan sonra
                fs.Position = baslikBoyu;
                // Each record header is 54 bytes: 2 reserved, 16 user id, 2 record id, 2 length,
                // 32 description. After it, the body is read.
                for (uint k = 0; k < kayitSayisi; k++)
                {
                    fs.Position += 2;
                    string kullanici = Encoding.ASCII.GetString(r.ReadBytes(16)).TrimEnd('\0');
                    int no = r.ReadUInt16(), boy = r.ReadUInt16();
                    fs.Position += 32;
                    b.KayitOku(kullanici, no, r.ReadBytes(boy));
                }
                // Extended records use an 8-byte length. Only WKT bodies (2112) are read; the
                // others are skipped by seeking past them.
                if (ekBasi > 0)
                {
                    fs.Position = ekBasi;
                    for (uint k = 0; k < ekSayisi; k++)
                    {
                        fs.Position += 2;
                        string kullanici = Encoding.ASCII.GetString(r.ReadBytes(16)).TrimEnd('\0');
                        int no = r.ReadUInt16();
                        long boy = r.ReadInt64();
                        fs.Position += 32;
                        // Extended records come after the ordinary ones, so an extended WKT record
                        // replaces the name and code set earlier.
                        if (no == 2112) b.KayitOku(kullanici, no, r.ReadBytes((int)boy));
                        else fs.Position += boy;
                    }
                }

                // Noktalar
                if (b.ToplamNokta > noktaSiniri) b.Adim = (int)((b.ToplamNokta + noktaSiniri - 1) / noktaSiniri);
                // Example: 2,500,000 points with a limit of 1,000,000 gives Adim = ceil(2.5) = 3
                // and Sayi = ceil(2,500,000 / 3) = 833,334.
                b.Sayi = (int)((b.ToplamNokta + b.Adim - 1) / b.Adim);
                int n = b.Sayi;
                b.X = new float[n]; b.Y = new float[n]; b.Z = new float[n];
                b.DosyaSinifi = new byte[n];
                b.Yogunluk = new ushort[n];
                int rgbYeri = RgbYeri[b.NoktaBicimi];
                if (rgbYeri >= 0) b.Rgb = new int[n];
                bool yeniBicim = b.NoktaBicimi >= 6;
                // The origin is the rounded centre of the header bounds. A float keeps about seven
                // significant digits, so local offsets hold fine resolution that large absolute
                // values would lose.
                b.OrijinX = Math.Round((bMinX + bMaxX) / 2);
                b.OrijinY = Math.Round((bMinY + bMaxY) / 2);
                double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
                double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
                // Intensity limits start reversed; kaydir = -1 means colour depth is not yet
                // known.
                int minI = ushort.MaxValue, maxI = 0, kaydir = -1;
                fs.Position = b._veriBasi;
                var tampon = new byte[Parca * b._kayitBoyu];
                int j = 0;
                // Each pass reads a whole chunk even when sampling, because records are contiguous
                // and skipping happens inside the buffer.
                for (long bas = 0; bas < b.ToplamNokta && j < n; bas += Parca)
                {
                    int adet = (int)Math.Min(Parca, b.ToplamNokta - bas);
                    Oku(fs, tampon, adet * b._kayitBoyu);
                    // Colour depth is decided once, from the first chunk only. If any channel
                    // there exceeds 255, values are 16-bit and the high byte is kept (kaydir 8).
                    // Otherwise the low byte is kept (kaydir 0).
                    if (rgbYeri >= 0 && kaydir < 0)
                    {
                        // Standart 16 bit renk; bütün değerleri 255'i aşmayan dosyalar 8 bit yazılmıştır
                        int enBuyuk = 0;
                        for (int k = 0; k < adet; k++)
                            for (int c = 0; c < 3; c++) enBuyuk = Math.Max(enBuyuk, BitConverter.ToUInt16(tampon, k * b._kayitBoyu + rgbYeri + 2 * c));
                        kaydir = enBuyuk > 255 ? 8 : 0;
                    }
                    // Starts at the first record in this chunk whose global index is a multiple of
                    // Adim. With Adim 3 and bas 65536, 65536 % 3 = 1, so k = 2 (global 65538 = 3 ×
                    // 21846).
                    for (int k = (int)((b.Adim - bas % b.Adim) % b.Adim); k < adet && j < n; k += b.Adim, j++)
                    {
                        int p = k * b._kayitBoyu;
                        // Integer coordinates become real ones as value × scale + offset.
                        double x = BitConverter.ToInt32(tampon, p) * sx + ox;
                        double y = BitConverter.ToInt32(tampon, p + 4) * sy + oy;
                        double z = BitConverter.ToInt32(tampon, p + 8) * sz + oz;
                        b.X[j] = (float)(x - b.OrijinX);
                        b.Y[j] = (float)(y - b.OrijinY);
                        b.Z[j] = (float)z;
                        ushort yog = BitConverter.ToUInt16(tampon, p + 12);
                        b.Yogunluk[j] = yog;
                        // Formats 6 and above keep the class as a full byte at 16. Older formats
                        // keep it in the low five bits of byte 15.
                        b.DosyaSinifi[j] = yeniBicim ? tampon[p + 16] : (byte)(tampon[p + 15] & 0x1F);
                        if (rgbYeri >= 0)
                        {
                            int q = p + rgbYeri;
                            // Packs the three channels as 0xRRGGBB: 16-bit 65535 >> 8 gives 255,
                            // while 8-bit 200 >> 0 stays 200.
                            b.Rgb[j] = ((BitConverter.ToUInt16(tampon, q) >> kaydir & 255) << 16)
                                | ((BitConverter.ToUInt16(tampon, q + 2) >> kaydir & 255) << 8)
                                | (BitConverter.ToUInt16(tampon, q + 4) >> kaydir & 255);
                        }
                        if (x < minX) minX = x;
                        if (x > maxX) maxX = x;
                        if (y < minY) minY = y;
                        if (y > maxY) maxY = y;
                        if (z < minZ) minZ = z;
                        if (z > maxZ) maxZ = z;
                        if (yog < minI) minI = yog;
                        if (yog > maxI) maxI = yog;
                    }
                    // Progress is the fraction of file records read, not of points kept.
                    ilerleme?.Invoke((double)Math.Min(b.ToplamNokta, bas + adet) / b.ToplamNokta);
                }
                b.MinX = minX; b.MinY = minY; b.MinZ = minZ;
                b.MaxX = maxX; b.MaxY = maxY; b.MaxZ = maxZ;
                // With no points, minI stays 65535 and maxI 0, so both limits become 0.
                b.MinYogunluk = (ushort)Math.Min(minI, maxI);
                b.MaxYogunluk = (ushort)maxI;
            }
            // The class copy is what edits change; DosyaSinifi stays as read and is used by
            // CikinceSinifi.
            b.Sinif = (byte[])b.DosyaSinifi.Clone();
            foreach (byte s in b.Sinif) b.SinifSayilari[s]++;
            return b;
        }

        /// <summary>Koordinat sistemi kayıtları: GeoKey dizini (34735), ASCII parametreleri (34737), WKT (2112).</summary>
        private void KayitOku(string kullanici, int no, byte[] veri)
        {
            // Only records under this user id are read; everything else is ignored.
            if (kullanici != "LASF_Projection") return;
            if (no == 34735)
            {
                // Anahtar başına 4 ushort: kimlik, yer, sayı, değer; 3072 izdüşümlü, 2048 coğrafi sistem
                for (int k = 1; k <= BitConverter.ToUInt16(veri, 6) && (k + 1) * 8 <= veri.Length; k++)
                {
                    int anahtar = BitConverter.ToUInt16(veri, k * 8), yer = BitConverter.ToUInt16(veri, k * 8 + 2);
                    int deger = BitConverter.ToUInt16(veri, k * 8 + 6);
                    // A location of 0 means the value is stored inline. A projected code always
                    // wins; a geographic code is taken only while none is set.
                    if (yer == 0 && deger > 0 && deger < 32767 && (anahtar == 3072 || (anahtar == 2048 && Epsg == 0))) Epsg = deger;
                }
            }
            else if (no == 34737 && string.IsNullOrWhiteSpace(KoordinatSistemiAdi))
                KoordinatSistemiAdi = Encoding.ASCII.GetString(veri).Split('|')[0].Trim('\0', ' ');
            else if (no == 2112)
            {
                string wkt = Encoding.UTF8.GetString(veri).TrimEnd('\0');
                // The name is the first quoted string after the root keyword: a body beginning
                // PROJCS["Grid A" yields Grid A.
                Match ad = Regex.Match(wkt, "^\\s*\\w+\\[\\s*\"([^\"]*)\"");
                if (ad.Success) KoordinatSistemiAdi = ad.Groups[1].Value;
                // Bileşik sistemde yatay sistemin kodu düşey sistemden öncedir; yatay kısmın son EPSG kodu alınır
                int dusey = Math.Max(wkt.IndexOf("VERT_CS", StringComparison.Ordinal), wkt.IndexOf("VERTCRS", StringComparison.Ordinal));
                // In a compound system such as COMPD_CS[... AUTHORITY["EPSG","1111"]], VERT_CS[...
                // AUTHORITY["EPSG","2222"]]], only text before VERT_CS is searched, giving 1111.
                MatchCollection kodlar = Regex.Matches(dusey > 0 ? wkt.Substring(0, dusey) : wkt, "(?:AUTHORITY|ID)\\[\\s*\"EPSG\"\\s*,\\s*\"?(\\d+)");
                if (kodlar.Count > 0) Epsg = int.Parse(kodlar[kodlar.Count - 1].Groups[1].Value);
            }
        }

        /// <summary>Noktanın sınıfını değiştirir, sınıf sayılarını günceller.</summary>
        public void SinifiDegistir(int i, byte sinif)
        {
            // The old class count is decremented before the array is overwritten, so the counts
            // always sum to Sayi.
            SinifSayilari[Sinif[i]]--;
            SinifSayilari[sinif]++;
            Sinif[i] = sinif;
        }

        /// <summary>Nokta verilen sınıftan çıkınca döneceği sınıf: dosyadaki sınıfı; dosyada da o sınıftaysa
        /// <paramref name="dosyadakiKalir"/> ile dosya sınıfında kalır, yoksa sınıflandırılmamışa (1) iner.</summary>
        public byte CikinceSinifi(int i, byte cikilanSinif, bool dosyadakiKalir)
        {
            // File class 2 leaving class 6 returns 2. File class 6 leaving class 6 returns 6 when
            // dosyadakiKalir is true, else 1.
            return DosyaSinifi[i] != cikilanSinif || dosyadakiKalir ? DosyaSinifi[i] : (byte)1;
        }

        /// <summary>Dosyanın nokta biçimi 0-5 ise 31'den büyük (5 bite sığmayan) kullanılan sınıflar.</summary>
        public List<int> EskiBicimdeSaklanamayanSiniflar()
        {
            var liste = new List<int>();
            // Older formats store the class in five bits, so codes 32 and up that have points
            // cannot be written without upgrading. Newer formats return an empty list.
            if (NoktaBicimi < 6)
                for (int s = 32; s < 256; s++)
                    if (SinifSayilari[s] > 0) liste.Add(s);
            return liste;
        }

        /// <summary>Dosyanın kopyasını sınıflar değiştirilmiş olarak yazar; <paramref name="yukselt"/> ile biçim 0/1 → 6,
        /// 2/3 → 7 (LAS 1.4) olur, diğer alanlar korunur. Yalnızca bütün noktalar yüklendiyse yazılabilir.</summary>
        public void SiniflariKaydet(string hedef, Action<double> ilerleme, bool yukselt)
        {
            // Records are matched to Sinif by position, which holds only when every record was
            // loaded.
            if (Adim != 1) throw new InvalidOperationException("Dosya örneklenerek yüklendi; sınıflar yazılamaz.");
            // Upgrading applies only to formats below 6; for newer files the flag is ignored.
            yukselt = yukselt && NoktaBicimi < 6;
            if (yukselt && NoktaBicimi > 3) throw new NotSupportedException("Dalga biçimli nokta biçimi " + NoktaBicimi + " LAS 1.4'e yükseltilemez.");
            // Formats 0/1 become 6 and formats 2/3 become 7; without upgrading the format stays.
            int yeniBicim = !yukselt ? NoktaBicimi : NoktaBicimi <= 1 ? 6 : 7;
            // Extra bytes beyond the standard record are kept. A format 1 record with 4 extra
            // bytes becomes a format 6 record with the same 4 extra bytes.
            int yeniBoy = _kayitBoyu - StandartBoy[NoktaBicimi] + StandartBoy[yeniBicim];
            long yeniVeriBasi;
            // Output goes to a temporary file first, so the target is replaced only after every
            // byte has been written.
            string gecici = hedef + ".yaziliyor";
            using (var giris = new FileStream(DosyaYolu, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16))
            using (var cikis = new FileStream(gecici, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16))
            {
                // Everything before the points is copied: header, variable-length records and any
                // bytes up to the data offset.
                var bas = new byte[_veriBasi];
                Oku(giris, bas, bas.Length);
                if (yukselt)
                {
                    // Başlık 375 bayta büyür: 1.3'ün dalga verisi başı, 1.4'ün EVLR ve 64 bitlik nokta sayıları eklenir
                    int eskiBaslik = BitConverter.ToUInt16(bas, 94);
                    var yeni = new byte[bas.Length - eskiBaslik + 375];
                    // Header fields up to offset 227 are kept; the new fields from 227 to 375 stay
                    // zero except those set below. The records that followed the old header are
                    // moved to 375.
                    Array.Copy(bas, yeni, Math.Min(eskiBaslik, 227));
                    Array.Copy(bas, eskiBaslik, yeni, 375, bas.Length - eskiBaslik);
                    // Offset 25 is the minor version, so the file becomes 1.4.
                    yeni[25] = 4;
                    BitConverter.GetBytes((ushort)375).CopyTo(yeni, 94);
                    // The new point data offset equals the new block length, because the block
                    // ends where points begin.
                    BitConverter.GetBytes((uint)yeni.Length).CopyTo(yeni, 96);
                    BitConverter.GetBytes(ToplamNokta).CopyTo(yeni, 247);
                    // Five 32-bit counts by return at 111 become 64-bit counts at 255.
                    for (int k = 0; k < 5; k++) BitConverter.GetBytes((long)BitConverter.ToUInt32(bas, 111 + 4 * k)).CopyTo(yeni, 255 + 8 * k);
                    // Clears the legacy point count and the five legacy counts by return, offsets
                    // 107 to 130.
                    Array.Clear(yeni, 107, 24);     // eski 32 bitlik sayılar 6-10 biçimlerinde sıfırdır
                    bas = yeni;
                }
                // Offset 104 holds the format and 105 the record length, patched in either case.
                bas[104] = (byte)yeniBicim;
                BitConverter.GetBytes((ushort)yeniBoy).CopyTo(bas, 105);
                cikis.Write(bas, 0, bas.Length);
                yeniVeriBasi = bas.Length;

                var tampon = new byte[Parca * _kayitBoyu];
                var yeniTampon = new byte[Parca * yeniBoy];
                // Since Adim is 1, positions in Sinif match records in file order.
                for (int ilk = 0; ilk < Sayi; ilk += Parca)
                {
                    int adet = Math.Min(Parca, Sayi - ilk);
                    Oku(giris, tampon, adet * _kayitBoyu);
                    for (int k = 0; k < adet; k++)
                    {
                        int p = k * _kayitBoyu, q = k * yeniBoy;
                        byte s = Sinif[ilk + k];
                        if (!yukselt)
                        {
                            // Without upgrading, only the class bits change in place. In older
                            // formats the top three flag bits are kept and the class is cut to
                            // five bits.
                            if (NoktaBicimi >= 6) tampon[p + 16] = s;
                            else tampon[p + 15] = (byte)((tampon[p + 15] & 0xE0) | (s & 0x1F));
                            continue;
                        }
                        // Eski kayıt (0-3) → 6/7: dönüş bitleri, bayraklar, tarama açısı 0,006° birimine, GPS zamanı, renk, ek baytlar
                        Array.Copy(tampon, p, yeniTampon, q, 14);
                        byte donus = tampon[p + 14], bayrak = tampon[p + 15];
                        // Return number stays in the low bits and return count moves from bits 3-5
                        // to 4-6: return 1 of 2 (17) becomes 33.
                        yeniTampon[q + 14] = (byte)((donus & 7) | ((donus >> 3 & 7) << 4));
                        // The three class flags move from the top of the old class byte to bits
                        // 0-2. The scan direction and edge bits keep bits 6-7.
                        yeniTampon[q + 15] = (byte)((bayrak >> 5 & 7) | (donus & 0xC0));
                        yeniTampon[q + 16] = s;
                        yeniTampon[q + 17] = tampon[p + 17];
                        // The signed whole-degree angle becomes 0.006° units: -15 becomes -2500.
                        BitConverter.GetBytes((short)Math.Round((sbyte)tampon[p + 16] / 0.006)).CopyTo(yeniTampon, q + 18);
                        // Point source id moves from 18-19 to 20-21.
                        yeniTampon[q + 20] = tampon[p + 18];
                        yeniTampon[q + 21] = tampon[p + 19];
                        // GPS time is copied from formats 1 and 3 and zeroed for formats 0 and 2,
                        // which have none.
                        if (NoktaBicimi == 1 || NoktaBicimi == 3) Array.Copy(tampon, p + 20, yeniTampon, q + 22, 8);
                        else Array.Clear(yeniTampon, q + 22, 8);
                        if (NoktaBicimi >= 2) Array.Copy(tampon, p + RgbYeri[NoktaBicimi], yeniTampon, q + 30, 6);
                        Array.Copy(tampon, p + StandartBoy[NoktaBicimi], yeniTampon, q + StandartBoy[yeniBicim], _kayitBoyu - StandartBoy[NoktaBicimi]);
                    }
                    if (yukselt) cikis.Write(yeniTampon, 0, adet * yeniBoy);
                    else cikis.Write(tampon, 0, adet * _kayitBoyu);
                    ilerleme?.Invoke((double)(ilk + adet) / Sayi);
                }
                // Whatever follows the points is copied unchanged.
                giris.CopyTo(cikis);       // noktalardan sonrası (1.4'te EVLR'ler) aynen
            }
            // The source stream is closed by now, so saving over DosyaYolu itself works: the old
            // file is deleted and the temporary one renamed.
            if (File.Exists(hedef)) File.Delete(hedef);
            File.Move(gecici, hedef);
            // Bulut artık yazılan dosyayı anlatır (aynı dosyanın üzerine yazıldıysa sonraki kayıt da doğru okur)
            DosyaYolu = hedef;
            NoktaBicimi = yeniBicim;
            _kayitBoyu = yeniBoy;
            _veriBasi = yeniVeriBasi;
            if (yukselt) Surum = "1.4";
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so it loops until the full length
        /// arrives. A zero read means the file ended early and throws.
        /// </summary>
        private static void Oku(Stream s, byte[] tampon, int boy)
        {
            for (int okunan = 0; okunan < boy;)
            {
                int o = s.Read(tampon, okunan, boy - okunan);
                if (o == 0) throw new EndOfStreamException("Dosya beklenenden kısa.");
                okunan += o;
            }
        }

        /// <summary>Noktaları başka koordinat sistemine dönüştürür; orijin ve sınırlar yeniden hesaplanır.</summary>
        public void KoordinatlariDonustur(KoordinatDonusturucu donusturucu)
        {
            // The new origin is the transformed old origin, rounded, so local offsets stay small
            // after the move.
            double ox = OrijinX, oy = OrijinY;
            donusturucu.Donustur(ref ox, ref oy);
            ox = Math.Round(ox);
            oy = Math.Round(oy);
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < Sayi; i++)
            {
                // Absolute coordinates are rebuilt from origin plus offset before transforming. Z
                // and its limits are left unchanged.
                double x = OrijinX + X[i], y = OrijinY + Y[i];
                donusturucu.Donustur(ref x, ref y);
                X[i] = (float)(x - ox);
                Y[i] = (float)(y - oy);
                minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
            }
            OrijinX = ox; OrijinY = oy;
            MinX = minX; MaxX = maxX; MinY = minY; MaxY = maxY;
        }
    }
}
