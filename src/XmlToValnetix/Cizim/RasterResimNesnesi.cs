/*
 * Shows a georeferenced raster image whose pixels are read on demand from an opened source, never
 * stored with the drawing. Ciz opens the source lazily through Kaynak and, when pixel sizes are
 * positive, hands off to ResmiCiz. ResmiCiz crops the image to the visible world box, picks a
 * resolution level and caches one assembled bitmap under a key built from every setting that
 * changes its pixels. BolumuOku fills that bitmap from tiles fetched through Karo, which keeps up
 * to 64 tiles in a first-in first-out cache, then colours elevation data or hides edge pixels. The
 * source, the tile cache and the bitmap are per-instance runtime state; Kopyala clears the caches
 * in the copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Koordinatına göre yerleştirilmiş raster resim (GeoTIFF, ECW, JPEG2000 ortofoto ya da yükseklik
    /// modeli). Resim çizime gömülmez: dosya yolu saklanır, çizimde ekrana düşen bölüm ölçeğe uygun
    /// çözünürlük seviyesinden karo karo okunur. Sayısal (yükseklik) rasterler renk ve gölgeyle gösterilir.
    /// </summary>
    public class RasterResimNesnesi : CizimNesnesi
    {
        /// <summary>Bellekte tutulan en çok karo sayısı.</summary>
        private const int EnCokKaro = 64;

        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Raster Resim";

        [Category("Dosya"), DisplayName("Dosya Yolu"), ReadOnly(true)]
        public string DosyaYolu { get; set; }

        [Category("Dosya"), DisplayName("Genişlik (piksel)"), ReadOnly(true)]
        public int PikselGenislik { get; set; }

        [Category("Dosya"), DisplayName("Yükseklik (piksel)"), ReadOnly(true)]
        public int PikselYukseklik { get; set; }

        [Category("Konum"), DisplayName("Sol X"), TypeConverter(typeof(OndalikDegerConverter))]
        public double SolX { get; set; }

        [Category("Konum"), DisplayName("Üst Y"), TypeConverter(typeof(OndalikDegerConverter))]
        public double UstY { get; set; }

        [Category("Konum"), DisplayName("Piksel Boyu X"), TypeConverter(typeof(OndalikDegerConverter))]
        public double PikselX { get; set; } = 1;

        [Category("Konum"), DisplayName("Piksel Boyu Y"), TypeConverter(typeof(OndalikDegerConverter))]
        public double PikselY { get; set; } = 1;

        /// <summary>
        /// Derived from the top-left origin: with SolX 1000, 2000 pixels and PikselX 0.5, SagX is
        /// 1000 + 2000 × 0.5 = 2000.
        /// </summary>
        [Browsable(false)]
        public double SagX => SolX + PikselGenislik * PikselX;

        /// <summary>
        /// Y decreases downward through the image rows, so the bottom edge lies below UstY: with
        /// UstY 5000, 1000 rows and PikselY 0.5, AltY is 4500.
        /// </summary>
        [Browsable(false)]
        public double AltY => UstY - PikselYukseklik * PikselY;

        [Category("Görünüm"), DisplayName("Opaklık (%)")]
        public int Opaklik { get; set; } = 100;

        [Category("Görünüm"), DisplayName("Kenar Gizleme"), TypeConverter(typeof(TurkceEnumConverter)),
         Description("Resmin kenarındaki siyah ya da beyaz dolgu pikselleri saydam gösterilir.")]
        public RasterKenarGizleme KenarGizleme { get; set; }

        [Category("Görünüm"), DisplayName("Çerçeve")]
        public bool CerceveGoster { get; set; } = true;

        [Category("Yükseklik"), DisplayName("Gösterim"), TypeConverter(typeof(TurkceEnumConverter)),
         Description("Sayısal yükseklik modelinin renk ve gölge ile gösterimi.")]
        public RasterYukseklikGosterimi YukseklikGosterimi { get; set; }

        [Category("Yükseklik"), DisplayName("Düşey Abartma"),
         Description("Gölgelemede kotların kaç kat büyütüleceği.")]
        public double DuseyAbartma { get; set; } = 1;

        /// <summary>
        /// Runtime-only state, excluded from serialization; after loading a drawing these start
        /// empty and are rebuilt on the first draw.
        /// </summary>
        [NonSerialized] private RasterKaynagi _kaynak;
        /// <summary>
        /// Set after a failed open so Kaynak does not retry the file on every repaint.
        /// </summary>
        [NonSerialized] private bool _acilamadi;
        [NonSerialized] private Dictionary<long, RasterKaro> _karolar;
        [NonSerialized] private Queue<long> _karoSirasi;
        [NonSerialized] private Bitmap _resim;
        /// <summary>
        /// The key of the parameters _resim was built with; a different key forces a rebuild.
        /// </summary>
        [NonSerialized] private string _resimAnahtari;

        /// <summary>Kaynağın konumu ve boyutuyla yeni resim nesnesi.</summary>
        public static RasterResimNesnesi Olustur(RasterKaynagi kaynak)
        {
            // The already opened source is kept, so a new object can draw at once without
            // reopening DosyaYolu.
            return new RasterResimNesnesi
            {
                _kaynak = kaynak,
                DosyaYolu = kaynak.DosyaYolu,
                PikselGenislik = kaynak.Genislik,
                PikselYukseklik = kaynak.Yukseklik,
                SolX = kaynak.SolX,
                UstY = kaynak.UstY,
                PikselX = kaynak.PikselX,
                PikselY = kaynak.PikselY
            };
        }

        public RasterResimNesnesi Kopyala()
        {
            // MemberwiseClone copies references, so without the resets below the copy would share
            // the tile dictionary, the queue and the same Bitmap with the original; the source
            // object itself stays shared.
            var kopya = (RasterResimNesnesi)MemberwiseClone();
            kopya._karolar = null;
            kopya._karoSirasi = null;
            kopya._resim = null;
            kopya._resimAnahtari = null;
            kopya.Secili = false;
            return kopya;
        }

        /// <summary>Kaynak gerekirse dosya yolundan açılır (dosyadan okunan çizimde kaynak yoktur).</summary>
        private RasterKaynagi Kaynak()
        {
            // Opens at most once per instance; returns null when the path is empty or the open
            // threw, and callers treat null as an unopened image.
            if (_kaynak == null && !_acilamadi && !string.IsNullOrEmpty(DosyaYolu))
            {
                try { _kaynak = RasterKaynagi.Ac(DosyaYolu); }
                catch (Exception) { _acilamadi = true; }
            }
            return _kaynak;
        }

        private PointF[] EkranKoseleri(CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            // Corners go clockwise from top-left, so index i and (i + 1) % 4 always give one frame
            // edge.
            return new[]
            {
                gorunum.DunyadanEkrana(SolX, UstY, panelGenislik, panelYukseklik),
                gorunum.DunyadanEkrana(SagX, UstY, panelGenislik, panelYukseklik),
                gorunum.DunyadanEkrana(SagX, AltY, panelGenislik, panelYukseklik),
                gorunum.DunyadanEkrana(SolX, AltY, panelGenislik, panelYukseklik)
            };
        }

        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik,
                                                    int panelYukseklik, RectangleF kutu)
            => DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu, SolX, AltY, SagX, UstY);

        /// <summary>Çerçevenin bir kenarı ekran kutusunun içinden geçiyor mu? (Pencere seçimi resmi
        /// dolgusundan değil çerçevesinden yakalar.)</summary>
        public bool CerceveEkranKutusunda(CizimGorunum gorunum, int panelGenislik, int panelYukseklik, RectangleF kutu)
        {
            var k = EkranKoseleri(gorunum, panelGenislik, panelYukseklik);
            // Tests the four frame edges; a box lying wholly inside the image touches no edge and
            // gives false.
            for (int i = 0; i < 4; i++)
                if (GeometriIslemleri.KutuyuKesiyorMu(k[i].X, k[i].Y, k[(i + 1) % 4].X, k[(i + 1) % 4].Y, kutu.Left, kutu.Top, kutu.Right, kutu.Bottom)) return true;
            return false;
        }

        /// <summary>Resim çerçevesinden seçilir.</summary>
        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            // Only a band of width toleransDunya around the frame counts as a hit; a point in the
            // middle of the image, farther than the tolerance from every edge, returns false.
            double x = dunyaNoktasi.X, y = dunyaNoktasi.Y;
            bool yatayda = x >= SolX - toleransDunya && x <= SagX + toleransDunya;
            bool duseyde = y >= AltY - toleransDunya && y <= UstY + toleransDunya;
            return (yatayda && (Math.Abs(y - UstY) <= toleransDunya || Math.Abs(y - AltY) <= toleransDunya))
                || (duseyde && (Math.Abs(x - SolX) <= toleransDunya || Math.Abs(x - SagX) <= toleransDunya));
        }

        public override IEnumerable<PointF> UcNoktalariAl()
        {
            yield return new PointF((float)SolX, (float)UstY);
            yield return new PointF((float)SagX, (float)UstY);
            yield return new PointF((float)SagX, (float)AltY);
            yield return new PointF((float)SolX, (float)AltY);
        }

        public override IEnumerable<double[]> UcNoktalariTam()
        {
            yield return new[] { SolX, UstY };
            yield return new[] { SagX, UstY };
            yield return new[] { SagX, AltY };
            yield return new[] { SolX, AltY };
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            var kaynak = Kaynak();
            // Positive pixel sizes are required because ResmiCiz divides by PikselX and by the
            // derived cell sizes.
            if (kaynak != null && PikselX > 0 && PikselY > 0)
                ResmiCiz(grafik, kaynak, gorunum, panelGenislik, panelYukseklik);

            var k = EkranKoseleri(gorunum, panelGenislik, panelYukseklik);
            // The frame is always drawn when the source is missing, so an image that failed to
            // open stays visible; a selected image gets a 2-pixel blue frame.
            if (CerceveGoster || Secili || kaynak == null)
            {
                Color renk = Secili ? Color.DodgerBlue : CizimRengi(Color.Gray);
                using (var kalem = new Pen(renk, Secili ? 2f : KalemKalinligi(1f)))
                {
                    for (int i = 0; i < 4; i++)
                        EkranKirpma.CizgiCiz(grafik, kalem, k[i].X, k[i].Y, k[(i + 1) % 4].X, k[(i + 1) % 4].Y,
                            panelGenislik, panelYukseklik);
                }
            }
            // The file name with a note is written at the top-left corner, k[0].
            if (kaynak == null)
                CizimBaglami.EtiketYaz(grafik, gorunum, System.IO.Path.GetFileName(DosyaYolu ?? "") + " (açılamadı)",
                    k[0], CizimRengi(Color.Gray), 0.3f, 1f);
        }

        /// <summary>Ekrana düşen bölümü, ekran çözünürlüğüne en yakın seviyeden okuyup çizer.</summary>
        private void ResmiCiz(Graphics grafik, RasterKaynagi kaynak, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            // Ekranın dünya kutusu ile resmin kesişimi.
            gorunum.EkrandanDunyayaHassas(new PointF(0, 0), panelGenislik, panelYukseklik, out double ekranSol, out double ekranUst);
            // The panel's top-left and bottom-right are mapped to world coordinates; the top of
            // the screen gives the larger Y.
            gorunum.EkrandanDunyayaHassas(new PointF(panelGenislik, panelYukseklik), panelGenislik, panelYukseklik, out double ekranSag, out double ekranAlt);
            // Intersecting the image with the screen box limits reading to the visible part; an
            // empty intersection draws nothing.
            double sol = Math.Max(SolX, ekranSol), sag = Math.Min(SagX, ekranSag);
            double alt = Math.Max(AltY, ekranAlt), ust = Math.Min(UstY, ekranUst);
            if (sol >= sag || alt >= ust) return;

            // Bir seviye pikseli bir ekran pikselinden büyük olmayan en kaba seviye.
            int seviye = 0;
            // Source pixels per screen pixel. The loop keeps the level with the largest
            // downsampling ratio not above it: with level widths 8000, 4000, 2000 and 1000 the
            // ratios are 2, 4 and 8, so a value of 20 picks ratio 8 and a value below 2 keeps
            // level 0.
            double ekranPikseli = 1.0 / (PikselX * gorunum.Olcek);
            for (int s = 1; s < kaynak.Seviyeler.Count; s++)
            {
                double oran = (double)kaynak.Genislik / kaynak.Seviyeler[s].Genislik;
                if (oran <= ekranPikseli && oran > (double)kaynak.Genislik / kaynak.Seviyeler[seviye].Genislik)
                    seviye = s;
            }
            RasterSeviyesi sv = kaynak.Seviyeler[seviye];
            // World size of one pixel of the chosen level; at ratio 8 with PikselX 0.5 it is 4.
            double hucreX = PikselX * kaynak.Genislik / sv.Genislik;
            double hucreY = PikselY * kaynak.Yukseklik / sv.Yukseklik;

            // Fractional column and row range of the visible part, rounded outward and clamped to
            // the level so partly visible pixels are included.
            double fs0 = (sol - SolX) / hucreX, fs1 = (sag - SolX) / hucreX;
            double fr0 = (UstY - ust) / hucreY, fr1 = (UstY - alt) / hucreY;
            int s0 = Math.Max(0, (int)Math.Floor(fs0)), s1 = Math.Min(sv.Genislik, (int)Math.Ceiling(fs1));
            int r0 = Math.Max(0, (int)Math.Floor(fr0)), r1 = Math.Min(sv.Yukseklik, (int)Math.Ceiling(fr1));
            if (s1 <= s0 || r1 <= r0) return;

            // Opaklik is left out of the key because it is applied while drawing, not baked into
            // the bitmap.
            string anahtar = string.Join("|", seviye, s0, r0, s1, r1, (int)KenarGizleme, (int)YukseklikGosterimi,
                DuseyAbartma, PikselX, PikselY);
            if (_resim == null || _resimAnahtari != anahtar)
            {
                // The old bitmap is disposed before being replaced.
                _resim?.Dispose();
                _resim = BolumuOku(kaynak, seviye, s0, r0, s1 - s0, r1 - r0, hucreX, hucreY);
                _resimAnahtari = anahtar;
            }

            // DrawImage takes top-left, top-right and bottom-left points of the target
            // parallelogram.
            var hedef = new[]
            {
                gorunum.DunyadanEkrana(sol, ust, panelGenislik, panelYukseklik),
                gorunum.DunyadanEkrana(sag, ust, panelGenislik, panelYukseklik),
                gorunum.DunyadanEkrana(sol, alt, panelGenislik, panelYukseklik)
            };
            // The bitmap starts at whole pixel s0, r0, so the source rectangle is shifted by the
            // fractional remainder to line up exactly with the visible world box.
            var kaynakKutu = new RectangleF((float)(fs0 - s0), (float)(fr0 - r0), (float)(fs1 - fs0), (float)(fr1 - fr0));
            // Saving and restoring the state keeps the interpolation and offset modes from
            // affecting later drawing.
            GraphicsState durum = grafik.Save();
            try
            {
                // Seviye pikseli ekranda büyükse pikseller keskin kalsın.
                grafik.InterpolationMode = hucreX * gorunum.Olcek > 1.5
                    ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBilinear;
                grafik.PixelOffsetMode = PixelOffsetMode.Half;
                using (var ozellik = new ImageAttributes())
                {
                    // Mirrored wrapping makes interpolation at the bitmap border sample edge
                    // pixels instead of blending with an empty background.
                    ozellik.SetWrapMode(WrapMode.TileFlipXY);
                    // Opacity is clamped to 0–100 and applied as an alpha factor, for example 40
                    // gives 0.4; at 100 no matrix is set.
                    int opaklik = Math.Max(0, Math.Min(100, Opaklik));
                    if (opaklik < 100)
                        ozellik.SetColorMatrix(new ColorMatrix { Matrix33 = opaklik / 100f });
                    grafik.DrawImage(_resim, hedef, kaynakKutu, GraphicsUnit.Pixel, ozellik);
                }
            }
            finally
            {
                grafik.Restore(durum);
            }
        }

        /// <summary>Seviyenin bir dikdörtgen bölümünü karolardan birleştirip renklendirilmiş resim yapar.</summary>
        private Bitmap BolumuOku(RasterKaynagi kaynak, int seviye, int s0, int r0, int en, int boy, double hucreX, double hucreY)
        {
            RasterSeviyesi sv = kaynak.Seviyeler[seviye];
            bool sayisal = kaynak.SayisalVeri;
            var argb = new int[en * boy];
            // Elevations start as NaN so cells no tile supplies end up transparent; colour cells
            // stay 0, also transparent.
            var deger = sayisal ? new float[en * boy] : null;
            if (sayisal)
                for (int i = 0; i < deger.Length; i++) deger[i] = float.NaN;

            // Only tiles that overlap the requested rows and columns are visited: rows 300 to 899
            // with 256-row tiles give tile rows 1 to 3.
            for (int satir = r0 / sv.KaroYukseklik; satir <= (r0 + boy - 1) / sv.KaroYukseklik; satir++)
                for (int sutun = s0 / sv.KaroGenislik; sutun <= (s0 + en - 1) / sv.KaroGenislik; sutun++)
                {
                    RasterKaro karo = Karo(kaynak, seviye, sutun, satir);
                    // A missing tile leaves its cells at their initial transparent value.
                    if (karo == null) continue;
                    int kx = sutun * sv.KaroGenislik, ky = satir * sv.KaroYukseklik;
                    // Clamping also uses the tile's own size because edge tiles may be smaller
                    // than KaroGenislik or KaroYukseklik.
                    int x0 = Math.Max(s0, kx), x1 = Math.Min(Math.Min(s0 + en, kx + karo.Genislik), sv.Genislik);
                    int y0 = Math.Max(r0, ky), y1 = Math.Min(Math.Min(r0 + boy, ky + karo.Yukseklik), sv.Yukseklik);
                    for (int y = y0; y < y1; y++)
                    {
                        // Both row offsets already subtract the column origin, so adding x gives
                        // the index in the tile and in the output buffer.
                        int kaynakSira = (y - ky) * karo.Genislik - kx, hedefSira = (y - r0) * en - s0;
                        for (int x = x0; x < x1; x++)
                        {
                            if (sayisal) deger[hedefSira + x] = karo.Deger[kaynakSira + x];
                            else argb[hedefSira + x] = karo.Argb[kaynakSira + x];
                        }
                    }
                }

            if (sayisal)
                YukseklikRenkleri(kaynak, deger, argb, en, boy, hucreX, hucreY);
            else if (KenarGizleme != RasterKenarGizleme.Yok)
            {
                // Only the RGB bits are compared, ignoring alpha; matching pixels become fully
                // transparent 0.
                int gizli = KenarGizleme == RasterKenarGizleme.Siyah ? 0x000000 : 0xFFFFFF;
                for (int i = 0; i < argb.Length; i++)
                    if ((argb[i] & 0xFFFFFF) == gizli) argb[i] = 0;
            }

            // Rows are copied one by one because Stride can differ from en × 4; the int values
            // match the layout of Format32bppArgb.
            var resim = new Bitmap(en, boy, PixelFormat.Format32bppArgb);
            BitmapData veri = resim.LockBits(new Rectangle(0, 0, en, boy), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < boy; y++)
                    Marshal.Copy(argb, y * en, veri.Scan0 + y * veri.Stride, en);
            }
            finally
            {
                resim.UnlockBits(veri);
            }
            return resim;
        }

        /// <summary>Karoyu önbellekten ya da kaynaktan alır; önbellek dolunca en eski karo bırakılır.</summary>
        private RasterKaro Karo(RasterKaynagi kaynak, int seviye, int sutun, int satir)
        {
            if (_karolar == null)
            {
                _karolar = new Dictionary<long, RasterKaro>();
                _karoSirasi = new Queue<long>();
            }
            // Level, row and column share one long: level from bit 48, row from bit 24 and the
            // column in the low bits.
            long anahtar = ((long)seviye << 48) | ((long)satir << 24) | (uint)sutun;
            if (_karolar.TryGetValue(anahtar, out RasterKaro karo))
                return karo;
            karo = kaynak.KaroOku(seviye, sutun, satir);
            // A cache hit does not move its key, so eviction goes by load order, not by last use.
            if (_karoSirasi.Count >= EnCokKaro)
                _karolar.Remove(_karoSirasi.Dequeue());
            // A null tile is cached too, so repeated requests for it do not read the source again.
            _karolar[anahtar] = karo;
            _karoSirasi.Enqueue(anahtar);
            return karo;
        }

        /// <summary>
        /// Yükseklik değerlerini renge çevirir: kot aralığında yeşilden kahverengi ve beyaza renk
        /// skalası ve/veya kuzeybatıdan (azimut 315°, yükseklik 45°) aydınlatılmış gölge. Değeri olmayan
        /// hücreler saydamdır.
        /// </summary>
        private void YukseklikRenkleri(RasterKaynagi kaynak, float[] deger, int[] argb, int en, int boy,
            double hucreX, double hucreY)
        {
            // Without stored limits the range comes from the visible values alone, so colours can
            // change as the view moves.
            double enKucuk = kaynak.EnKucukDeger, enBuyuk = kaynak.EnBuyukDeger;
            if (double.IsNaN(enKucuk) || double.IsNaN(enBuyuk))
            {
                enKucuk = double.MaxValue; enBuyuk = double.MinValue;
                foreach (float d in deger)
                    if (!float.IsNaN(d)) { enKucuk = Math.Min(enKucuk, d); enBuyuk = Math.Max(enBuyuk, d); }
            }
            // A flat area or one with no values gets range 1, which keeps oran at 0 and avoids
            // dividing by zero.
            double aralik = enBuyuk > enKucuk ? enBuyuk - enKucuk : 1;
            // Non-positive exaggeration is treated as 1.
            double abartma = DuseyAbartma > 0 ? DuseyAbartma : 1;
            // Unit light vector: 0.25 + 0.25 + 0.5 gives length 1.
            const double isikX = -0.5, isikY = 0.5, isikZ = 0.70710678;

            // Neighbours are clamped to the buffer and a missing neighbour takes the centre value,
            // so edges and holes add no false slope.
            float Deger(int x, int y, float yedek)
            {
                x = Math.Max(0, Math.Min(en - 1, x));
                y = Math.Max(0, Math.Min(boy - 1, y));
                float d = deger[y * en + x];
                return float.IsNaN(d) ? yedek : d;
            }

            for (int y = 0; y < boy; y++)
                for (int x = 0; x < en; x++)
                {
                    float z = deger[y * en + x];
                    if (float.IsNaN(z)) { argb[y * en + x] = 0; continue; }
                    double oran = Math.Max(0, Math.Min(1, (z - enKucuk) / aralik));

                    // Doğuya ve kuzeye eğim (satırlar güneye doğru artar).
                    double egimX = (Deger(x + 1, y, z) - Deger(x - 1, y, z)) / (2 * hucreX) * abartma;
                    // Rows grow southward, so north minus south uses row y−1 minus row y+1.
                    double egimY = (Deger(x, y - 1, z) - Deger(x, y + 1, z)) / (2 * hucreY) * abartma;
                    // Dot product of the surface normal (−egimX, −egimY, 1), normalised, with the
                    // light; flat ground gives 0.707, that is grey 180, and slopes facing away
                    // clamp to 0.
                    double golge = Math.Max(0, (-egimX * isikX - egimY * isikY + isikZ) / Math.Sqrt(egimX * egimX + egimY * egimY + 1));

                    int r, g, b;
                    switch (YukseklikGosterimi)
                    {
                        case RasterYukseklikGosterimi.Gri:
                            r = g = b = (int)(oran * 255);
                            break;
                        case RasterYukseklikGosterimi.Golgeli:
                            r = g = b = (int)(golge * 255);
                            break;
                        default:
                            Skala(oran, out r, out g, out b);
                            if (YukseklikGosterimi == RasterYukseklikGosterimi.RenkliGolgeli)
                            {
                                // Shading darkens the colour to between 35% and 100%; flat ground
                                // keeps about 81%.
                                double k = 0.35 + 0.65 * golge;
                                r = (int)(r * k); g = (int)(g * k); b = (int)(b * k);
                            }
                            break;
                    }
                    // Every cell with a value is fully opaque.
                    argb[y * en + x] = unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
                }
        }

        /// <summary>Kot renk skalası: yeşil → sarı → kahverengi → beyaz.</summary>
        private static readonly int[][] SkalaRenkleri =
        {
            new[] { 56, 142, 60 }, new[] { 170, 200, 90 }, new[] { 240, 220, 120 },
            new[] { 160, 110, 60 }, new[] { 245, 245, 245 }
        };

        private static void Skala(double oran, out int r, out int g, out int b)
        {
            // Linear interpolation between neighbouring colours: oran 0.6 gives konum 2.4, i 2 and
            // t 0.4, so red is 240 + (160 − 240) × 0.4 = 208; oran 1 clamps i to 3 with t 1, the
            // last colour.
            double konum = oran * (SkalaRenkleri.Length - 1);
            int i = Math.Min(SkalaRenkleri.Length - 2, (int)konum);
            double t = konum - i;
            int[] a = SkalaRenkleri[i], c = SkalaRenkleri[i + 1];
            r = (int)(a[0] + (c[0] - a[0]) * t);
            g = (int)(a[1] + (c[1] - a[1]) * t);
            b = (int)(a[2] + (c[2] - a[2]) * t);
        }
    }
}
