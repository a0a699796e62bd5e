/*
 * Reads the structure of TIFF and BigTIFF files straight from disk without loading the whole file.
 * The constructor reads the header to detect byte order and format, and finds the offset of the
 * first IFD. IfdOku walks one IFD into TiffEtiketi entries and gives the offset of the next one.
 * The value readers then fetch each entry's data from its DegerYeri. Every read goes through Oku,
 * which shares one stream and its position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// TIFF/BigTIFF dosyasındaki bir IFD kaydı (etiket).
    /// </summary>
    internal class TiffEtiketi
    {
        public int Kod;
        public int Tip;
        /// <summary>
        /// Number of values of the entry's type, not a byte count; the byte size is Sayi times the
        /// type size.
        /// </summary>
        public long Sayi;
        /// <summary>Değerin dosyadaki ofseti (kayda sığan değerlerde kaydın kendi içi).</summary>
        public long DegerYeri;
    }

    internal class TiffDosyasi : IDisposable
    {
        /// <summary>
        /// True for "MM" (big-endian) files and false for "II" (little-endian); U16, U32 and U64
        /// all depend on it.
        /// </summary>
        public bool BuyukSonlu { get; }
        /// <summary>
        /// True only for version 43 (BigTIFF), which widens counts and offsets to 8 bytes.
        /// </summary>
        public bool Buyuk { get; }
        public long IlkIfd { get; }
        private readonly FileStream _akis;

        public TiffDosyasi(string yol)
        {
            // FileShare.ReadWrite lets the file stay open while other handles write to it.
            _akis = new FileStream(yol, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, FileOptions.RandomAccess);
            try
            {
                byte[] b = Oku(0, 16);
                if (b[0] == 0x49 && b[1] == 0x49) BuyukSonlu = false;
                else if (b[0] == 0x4D && b[1] == 0x4D) BuyukSonlu = true;
                else throw new NotSupportedException("Dosya TIFF değil.");
                ushort surum = U16(b, 2);
                if (surum == 42) IlkIfd = U32(b, 4);
                else if (surum == 43) { Buyuk = true; IlkIfd = (long)U64(b, 8); }
                else throw new NotSupportedException("Dosya TIFF değil.");
            }
            catch { _akis.Dispose(); throw; }
        }

        public void Dispose() { _akis.Dispose(); }

        /// <summary>
        /// Each read sets the shared stream position and then reads, so the lock keeps concurrent
        /// callers from moving each other's position. If the file ends early, the remaining bytes
        /// stay zero.
        /// </summary>
        public byte[] Oku(long ofset, int boy)
        {
            byte[] t = new byte[boy];
            lock (this)
            {
                _akis.Position = ofset;
                int okunan = 0;
                while (okunan < boy)
                {
                    int n = _akis.Read(t, okunan, boy - okunan);
                    if (n <= 0) break;
                    okunan += n;
                }
            }
            return t;
        }

        /// <summary>
        /// Assembles values in the file's byte order, so the result does not depend on the
        /// machine's endianness.
        /// </summary>
        public ushort U16(byte[] b, int i) { return BuyukSonlu ? (ushort)((b[i] << 8) | b[i + 1]) : (ushort)(b[i] | (b[i + 1] << 8)); }
        public uint U32(byte[] b, int i) { return BuyukSonlu ? (uint)((b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]) : (uint)(b[i] | (b[i + 1] << 8) | (b[i + 2] << 16) | (b[i + 3] << 24)); }
        public ulong U64(byte[] b, int i) { return BuyukSonlu ? ((ulong)U32(b, i) << 32) | U32(b, i + 4) : U32(b, i) | ((ulong)U32(b, i + 4) << 32); }

        /// <summary>
        /// In a classic TIFF an IFD holds a 2-byte count, 12-byte entries and a 4-byte next offset.
        /// BigTIFF uses 8, 20 and 8 bytes.
        /// </summary>
        public List<TiffEtiketi> IfdOku(long ofset, out long sonraki)
        {
            List<TiffEtiketi> liste = new List<TiffEtiketi>();
            int dugumBoyu = Buyuk ? 8 : 2;
            int kayitBoyu = Buyuk ? 20 : 12;
            byte[] bas = Oku(ofset, dugumBoyu);
            long sayi = Buyuk ? (long)U64(bas, 0) : U16(bas, 0);
            // A count of zero or one above 10000 yields an empty list and sonraki 0, which stops
            // the chain.
            if (sayi <= 0 || sayi > 10000) { sonraki = 0; return liste; }
            // One read covers all the entries plus the trailing next-IFD offset.
            byte[] kayitlar = Oku(ofset + dugumBoyu, (int)(sayi * kayitBoyu + (Buyuk ? 8 : 4)));
            for (long i = 0; i < sayi; i++)
            {
                int o = (int)(i * kayitBoyu);
                TiffEtiketi e = new TiffEtiketi();
                e.Kod = U16(kayitlar, o);
                e.Tip = U16(kayitlar, o + 2);
                e.Sayi = (long)(Buyuk ? U64(kayitlar, o + 4) : U32(kayitlar, o + 4));
                int degerOfseti = o + (Buyuk ? 12 : 8);
                long boy = e.Sayi * TipBoyu(e.Tip);
                // A value that fits in the entry's value field is stored inline. For example, a
                // classic entry with 2 values of type 3 takes 4 bytes, so its position is ofset +
                // 2 + o + 8. Larger values give an offset read from that field.
                e.DegerYeri = boy <= (Buyuk ? 8 : 4) ? ofset + dugumBoyu + degerOfseti
                    : (Buyuk ? (long)U64(kayitlar, degerOfseti) : U32(kayitlar, degerOfseti));
                liste.Add(e);
            }
            int sondakiOfset = (int)(sayi * kayitBoyu);
            sonraki = Buyuk ? (long)U64(kayitlar, sondakiOfset) : U32(kayitlar, sondakiOfset);
            return liste;
        }

        private static int TipBoyu(int tip)
        {
            switch (tip)
            {
                case 1: case 2: case 6: case 7: return 1;
                case 3: case 8: return 2;
                case 4: case 9: case 11: case 13: return 4;
                case 5: case 10: case 12: case 16: case 17: case 18: return 8;
                // Unknown types count as 1 byte each.
                default: return 1;
            }
        }

        public long[] Tamsayilar(TiffEtiketi e)
        {
            int tb = TipBoyu(e.Tip);
            byte[] b = Oku(e.DegerYeri, (int)(e.Sayi * tb));
            long[] d = new long[e.Sayi];
            for (int i = 0; i < e.Sayi; i++)
                switch (e.Tip)
                {
                    case 1: case 7: d[i] = b[i]; break;
                    case 6: d[i] = (sbyte)b[i]; break;
                    case 3: d[i] = U16(b, i * 2); break;
                    case 8: d[i] = (short)U16(b, i * 2); break;
                    case 4: case 13: d[i] = U32(b, i * 4); break;
                    case 9: d[i] = (int)U32(b, i * 4); break;
                    case 16: case 17: case 18: d[i] = (long)U64(b, i * 8); break;
                    // Floating and rational types yield 0 here, so callers use Ondaliklar for
                    // them.
                    default: d[i] = 0; break;
                }
            return d;
        }

        public long Tamsayi(TiffEtiketi e)
        {
            if (e.Sayi <= 0) return 0;
            // A copy with Sayi 1 reads only the first value from the same position.
            return Tamsayilar(new TiffEtiketi { Kod = e.Kod, Tip = e.Tip, Sayi = 1, DegerYeri = e.DegerYeri })[0];
        }

        public double[] Ondaliklar(TiffEtiketi e)
        {
            double[] d = new double[e.Sayi];
            if (e.Tip == 12)
            {
                byte[] b = Oku(e.DegerYeri, (int)(e.Sayi * 8));
                for (int i = 0; i < e.Sayi; i++) d[i] = BitConverter.Int64BitsToDouble((long)U64(b, i * 8));
            }
            else if (e.Tip == 11)
            {
                byte[] b = Oku(e.DegerYeri, (int)(e.Sayi * 4));
                // The 4 bytes are assembled in file order and then reinterpreted as a float.
                for (int i = 0; i < e.Sayi; i++) d[i] = BitConverter.ToSingle(BitConverter.GetBytes((int)U32(b, i * 4)), 0);
            }
            else if (e.Tip == 5 || e.Tip == 10)
            {
                byte[] b = Oku(e.DegerYeri, (int)(e.Sayi * 8));
                for (int i = 0; i < e.Sayi; i++)
                {
                    // Type 10 is read as signed numerator and denominator pairs, and type 5 as
                    // unsigned. A zero denominator gives 0.
                    double pay = e.Tip == 10 ? (int)U32(b, i * 8) : U32(b, i * 8);
                    double payda = e.Tip == 10 ? (int)U32(b, i * 8 + 4) : U32(b, i * 8 + 4);
                    d[i] = payda == 0 ? 0 : pay / payda;
                }
            }
            else
            {
                long[] t = Tamsayilar(e);
                for (int i = 0; i < t.Length; i++) d[i] = t[i];
            }
            return d;
        }

        public byte[] Baytlar(TiffEtiketi e)
        {
            // Caps the byte count at int.MaxValue, because Oku takes an int length.
            return Oku(e.DegerYeri, (int)Math.Min(e.Sayi * TipBoyu(e.Tip), int.MaxValue));
        }

        public string Metin(TiffEtiketi e)
        {
            // Trailing NUL terminators are trimmed from the text.
            return Encoding.ASCII.GetString(Baytlar(e)).TrimEnd('\0');
        }
    }
}
