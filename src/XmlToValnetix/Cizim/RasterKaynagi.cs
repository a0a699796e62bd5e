/*
 * Reads georeferenced raster images one tile at a time rather than loading them whole. The static
 * Ac method chooses a TIFF or GDAL reader by file extension and shares one open source per full
 * path. Subclasses fill Seviyeler with resolution levels, where level 0 gives the full size, and
 * must do so before calling Hazirla. Hazirla can append an in-memory preview level built from the
 * last level, and for numeric data it scans that last level for the value range. KaroOku serves
 * the preview level from memory and passes every other level to the subclass reader.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace XmlToValnetix.Cizim
{
    /// <summary>Bir çözünürlük seviyesinin boyutlarını ve karo düzenini tutar.</summary>
    public class RasterSeviyesi
    {
        public int Genislik;
        public int Yukseklik;
        public int KaroGenislik;
        public int KaroYukseklik;
        /// <summary>
        /// Ceiling division counts a partial edge tile as a full column: a width of 1000 with
        /// 256-pixel tiles gives (1000 + 255) / 256 = 4 columns.
        /// </summary>
        public int KaroSutunu { get { return (Genislik + KaroGenislik - 1) / KaroGenislik; } }
        public int KaroSatiri { get { return (Yukseklik + KaroYukseklik - 1) / KaroYukseklik; } }
    }

    /// <summary>Bir seviyeden okunan tek karonun piksel verisi.</summary>
    public class RasterKaro
    {
        public int Genislik;
        public int Yukseklik;
        /// <summary>
        /// Only one of Argb and Deger is set, depending on whether the source is numeric.
        /// </summary>
        public int[] Argb;   // Sayısal olmayan rasterlerde piksel renkleri
        public float[] Deger; // Sayısal rasterlerde hücre değerleri
    }

    /// <summary>Raster dosyasını tamamen bellekte tutmaz,
    /// dosyadan yalnızca istenen karoyu okur.</summary>
    public abstract class RasterKaynagi : IDisposable
    {
        public string DosyaYolu { get; protected set; }
        public List<RasterSeviyesi> Seviyeler { get; } = new List<RasterSeviyesi>();
        /// <summary>
        /// Level 0 is treated as full resolution, so Genislik and Yukseklik throw if no level has
        /// been added yet.
        /// </summary>
        public int Genislik { get { return Seviyeler[0].Genislik; } }
        public int Yukseklik { get { return Seviyeler[0].Yukseklik; } }
        public bool SayisalVeri { get; protected set; }
        public bool KonumVar { get; protected set; }
        public double SolX { get; protected set; }
        public double UstY { get; protected set; }
        public double PikselX { get; protected set; } = 1;
        public double PikselY { get; protected set; } = 1;
        public string KoordinatSistemi { get; protected set; }
        public string Bicim { get; protected set; }

        /// <summary>
        /// These stay NaN until Hazirla finds at least one non-NaN value in numeric data.
        /// </summary>
        public double EnKucukDeger { get; protected set; } = double.NaN;
        public double EnBuyukDeger { get; protected set; } = double.NaN;

        /// <summary>
        /// A value of -1 means no preview level exists, so KaroOku sends every request to the file.
        /// </summary>
        private int _onizlemeSeviyesi = -1;

        /// <summary>Uzun kenarı 4096 pikseli aşan rasterlerde, son seviyenin küçültülmüş
        /// kopyası bellekte tutulan ek bir seviye olarak eklenir. Sayısal veride en küçük ve
        /// en büyük değer son seviyeden hesaplanır.</summary>
        protected void Hazirla()
        {
            // Seviyeler must already be non-empty; the last entry is the level that gets checked
            // against the 4096 limit.
            RasterSeviyesi alt = Seviyeler[Seviyeler.Count - 1];
            if (Math.Max(alt.Genislik, alt.Yukseklik) > 4096)
                OnizlemeUret(2048);

            if (SayisalVeri)
            {
                double enKucuk = double.MaxValue, enBuyuk = double.MinValue;
                // OnizlemeUret may have just appended a level, so this last index can point to the
                // in-memory preview. That preview is a single tile, so the loop then runs once.
                int dosyaSeviyesi = Seviyeler.Count - 1;
                RasterSeviyesi ds = Seviyeler[dosyaSeviyesi];
                for (int satir = 0; satir < ds.KaroSatiri; satir++)
                    for (int sutun = 0; sutun < ds.KaroSutunu; sutun++)
                    {
                        RasterKaro karo = KaroOku(dosyaSeviyesi, sutun, satir);
                        if (karo == null || karo.Deger == null) continue;
                        // Edge tiles may be larger than the part of the level they cover. Clipping
                        // to the level extent keeps padding cells out of the range.
                        int en = Math.Min(karo.Genislik, ds.Genislik - sutun * ds.KaroGenislik);
                        int boy = Math.Min(karo.Yukseklik, ds.Yukseklik - satir * ds.KaroYukseklik);
                        for (int y = 0; y < boy; y++)
                            for (int x = 0; x < en; x++)
                            {
                                float deger = karo.Deger[y * karo.Genislik + x];
                                if (float.IsNaN(deger)) continue;
                                if (deger < enKucuk) enKucuk = deger;
                                if (deger > enBuyuk) enBuyuk = deger;
                            }
                    }
                // If every value was NaN, enKucuk stays at MaxValue and is greater than enBuyuk,
                // so both properties keep NaN.
                if (enKucuk <= enBuyuk) { EnKucukDeger = enKucuk; EnBuyukDeger = enBuyuk; }
            }
        }

        private void OnizlemeUret(int boy)
        {
            int kaynakSeviye = Seviyeler.Count - 1;
            RasterSeviyesi ks = Seviyeler[kaynakSeviye];
            // The long side is scaled to boy pixels. For a 10000 x 6000 level and boy 2048, olcek
            // is 4.8828125, giving a 2048 x 1229 preview.
            double olcek = (double)Math.Max(ks.Genislik, ks.Yukseklik) / boy;
            int en = Math.Max(1, (int)Math.Ceiling(ks.Genislik / olcek));
            int yuk = Math.Max(1, (int)Math.Ceiling(ks.Yukseklik / olcek));
            RasterKaro onizleme = new RasterKaro { Genislik = en, Yukseklik = yuk };
            if (SayisalVeri)
            {
                onizleme.Deger = new float[en * yuk];
                // Numeric previews start as NaN so that cells whose source tile is missing read as
                // no data. ARGB cells stay 0.
                for (int i = 0; i < onizleme.Deger.Length; i++) onizleme.Deger[i] = float.NaN;
            }
            else
                onizleme.Argb = new int[en * yuk];

            for (int satir = 0; satir < ks.KaroSatiri; satir++)
                for (int sutun = 0; sutun < ks.KaroSutunu; sutun++)
                {
                    // This reads from the file directly and not through KaroOku, because the
                    // preview level does not exist yet.
                    RasterKaro karo = KaroyuDosyadanOku(kaynakSeviye, sutun, satir);
                    if (karo == null) continue;
                    int kBaslaX = sutun * ks.KaroGenislik;
                    int kBaslaY = satir * ks.KaroYukseklik;
                    int kBitisX = Math.Min(ks.Genislik, kBaslaX + ks.KaroGenislik);
                    int kBitisY = Math.Min(ks.Yukseklik, kBaslaY + ks.KaroYukseklik);
                    // Bu karo, küçültülmüş resmin hangi hücrelerini besliyor.
                    int ilkX = (int)Math.Ceiling(kBaslaX / olcek);
                    // Each preview cell samples the nearest lower source pixel at (int)(x *
                    // olcek). The ceiling gives the first preview row whose sample falls at or
                    // after this tile's top edge.
                    int ilkY = (int)Math.Ceiling(kBaslaY / olcek);
                    for (int y = ilkY; y < yuk && (int)(y * olcek) < kBitisY; y++)
                    {
                        int kaynakY = (int)(y * olcek) - kBaslaY;
                        // Floating rounding can put a sample just before the tile start; such
                        // cells are skipped here.
                        if (kaynakY < 0) continue;
                        for (int x = ilkX; x < en && (int)(x * olcek) < kBitisX; x++)
                        {
                            int kaynakX = (int)(x * olcek) - kBaslaX;
                            if (kaynakX < 0) continue;
                            // The tile's own width is the row stride, which can differ from the
                            // clipped extent at the edges.
                            int td = kaynakY * karo.Genislik + kaynakX;
                            if (onizleme.Deger != null)
                                onizleme.Deger[y * en + x] = karo.Deger[td];
                            else
                                onizleme.Argb[y * en + x] = karo.Argb[td];
                        }
                    }
                }
            _onizleme = onizleme;
            // The new level holds one tile that covers the whole preview, so its tile size equals
            // its pixel size.
            Seviyeler.Add(new RasterSeviyesi { Genislik = en, Yukseklik = yuk, KaroGenislik = en, KaroYukseklik = yuk });
            _onizlemeSeviyesi = Seviyeler.Count - 1;
        }

        private RasterKaro _onizleme;

        public RasterKaro KaroOku(int seviye, int sutun, int satir)
        {
            // The preview is returned for any column and row, because that level has only one
            // tile.
            if (seviye == _onizlemeSeviyesi) return _onizleme;
            return KaroyuDosyadanOku(seviye, sutun, satir);
        }

        /// <summary>
        /// Subclasses may return null for a missing tile; both loops above skip null tiles.
        /// </summary>
        protected abstract RasterKaro KaroyuDosyadanOku(int seviye, int sutun, int satir);

        /// <summary>Aynı raster birden çok kez açılınca her seferinde yeni bir kaynak
        /// açmak yerine tek bir kaynak paylaşılır.</summary>
        private static readonly Dictionary<string, RasterKaynagi> _acikKaynaklar =
            new Dictionary<string, RasterKaynagi>(StringComparer.OrdinalIgnoreCase);

        public static RasterKaynagi Ac(string dosyaYolu)
        {
            // The full path is the cache key, compared without case, so relative and absolute
            // forms of one file share a source.
            string anahtar = Path.GetFullPath(dosyaYolu);
            lock (_acikKaynaklar)
            {
                RasterKaynagi acik;
                if (_acikKaynaklar.TryGetValue(anahtar, out acik)) return acik;
            }

            // The file is opened outside the lock, so a slow open does not block lookups for other
            // paths.
            if (!File.Exists(anahtar))
                throw new FileNotFoundException("Dosya bulunamadı: " + anahtar);

            RasterKaynagi kaynak;
            string uzanti = Path.GetExtension(anahtar).ToLowerInvariant();
            if (uzanti == ".tif" || uzanti == ".tiff")
            {
                try
                {
                    kaynak = new TiffKaynagi(anahtar);
                }
                catch (NotSupportedException nse)
                {
                    // Özel okuyucunun kapsamadığı biçimlerde GDAL'a düşülür;
                    // o da açamıyorsa asıl sebep kaybedilmesin.
                    if (!GdalKaynagi.Kullanilabilir) throw;
                    // If the GDAL reader also fails, both messages go into a new
                    // NotSupportedException, and the TIFF reader's exception becomes the inner
                    // exception.
                    try { kaynak = new GdalKaynagi(anahtar); }
                    catch (Exception e) { throw new NotSupportedException(nse.Message + Environment.NewLine + "GDAL: " + e.Message, nse); }
                }
            }
            else
                kaynak = new GdalKaynagi(anahtar);

            lock (_acikKaynaklar)
            {
                RasterKaynagi acik;
                // Bu arada başka bir iş parçacığı aynı dosyayı açmış olabilir;
                // o durumda yeni açılan kaynak kapatılır ve mevcut olan verilir.
                if (_acikKaynaklar.TryGetValue(anahtar, out acik)) { kaynak.Dispose(); return acik; }
                _acikKaynaklar[anahtar] = kaynak;
            }
            return kaynak;
        }

        /// <summary>ESRI dünya dosyası (.wld, .tfw, ...) koordinat bilgisini verir.</summary>
        protected bool DunyaDosyasiOku()
        {
            string uzanti = Path.GetExtension(DosyaYolu);
            var adaylar = new List<string>();
            if (uzanti.Length >= 3)
            {
                // For ".tif" this builds ".tfw" from the first letter, last letter and "w", then
                // ".tifw". ".wld" is always tried last.
                adaylar.Add(uzanti.Substring(0, 2) + uzanti.Substring(uzanti.Length - 1) + "w");
                adaylar.Add(uzanti + "w");
            }
            adaylar.Add(".wld");

            foreach (string aday in adaylar)
            {
                string yol = Path.ChangeExtension(DosyaYolu, aday);
                if (!File.Exists(yol)) continue;

                string[] satirlar = File.ReadAllLines(yol);
                var sayilar = new List<double>();
                foreach (string s in satirlar)
                {
                    double v;
                    // Lines that do not parse with the invariant culture are skipped, so the six
                    // values are counted only among the numeric lines.
                    if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                        sayilar.Add(v);
                }
                // Dönme ve çarpıklık içeren dünya dosyaları kabul edilmez.
                if (sayilar.Count >= 6 && sayilar[0] != 0 && sayilar[3] != 0 && sayilar[1] == 0 && sayilar[2] == 0)
                {
                    // The first match with all six values and no rotation wins. A later candidate
                    // is tried only when an existing file fails the check.
                    PikselX = Math.Abs(sayilar[0]);
                    PikselY = Math.Abs(sayilar[3]);
                    // World files give the centre of the top-left pixel, and subtracting half a
                    // pixel moves it to the corner. With a pixel size of 0.5 and C at 100.25, SolX
                    // is 100. A negative E raises UstY by half a pixel instead.
                    SolX = sayilar[4] - sayilar[0] / 2;
                    UstY = sayilar[5] - sayilar[3] / 2;
                    KonumVar = true;
                    return true;
                }
            }
            return false;
        }

        public virtual void Dispose() { }
    }
}
