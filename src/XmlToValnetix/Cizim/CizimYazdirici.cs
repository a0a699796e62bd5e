/*
 * Prints a world-coordinate area of the drawing onto one page. BelgeOlustur sets up a
 * PrintDocument whose page handler computes the printable area in millimetres and calls SayfaCiz.
 * SayfaCiz asks YazdirmaYerlesimi.Hesapla where the area lands on paper and maps that rectangle to
 * a virtual pixel grid at the configured DPI. It then runs the supplied draw callback inside a
 * YazdirmaBaglami scope, optionally after drawing the satellite underlay. The graphics state is
 * saved before all of this and restored afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>Yazdırılacak alanın kağıttaki yeri (mm, kağıdın sol üst köşesinden) ve kullanılan ölçek.</summary>
    public struct YazdirmaYerlesimi
    {
        public RectangleF Alan;
        public double OlcekPaydasi;
        /// <summary>
        /// False in the default value returned for degenerate input, in which case SayfaCiz draws
        /// nothing.
        /// </summary>
        public bool Gecerli;

        /// <summary>
        /// Çizim alanının (m) basılabilir alana (mm) yerleşimi. Sığdırılırsa ölçek alanın basılabilir alana sığdığı
        /// ölçektir ve alan ortalanır; aksi halde 1:OlcekPaydasi ile 1 m = 1000 / payda mm olur ve alan ya ortalanır
        /// ya da basılabilir alanın sol üst köşesinden ofset kadar içeri konur.
        /// </summary>
        public static YazdirmaYerlesimi Hesapla(YazdirmaAyari ayar, RectangleF basilabilir, double minX, double minY, double maxX, double maxY)
        {
            double genislik = maxX - minX, yukseklik = maxY - minY;
            // Written as !(x > 0) so that NaN extents are rejected along with zero or negative
            // ones.
            if (!(genislik > 0) || !(yukseklik > 0) || basilabilir.Width <= 0 || basilabilir.Height <= 0)
                return default(YazdirmaYerlesimi);
            // Fit example: a 200 x 100 m area on a 277 x 190 mm printable area gives max(722.0,
            // 526.3) = 722.0, about 1:722. The width then fills 277 mm and the height is 138.5 mm.
            double payda = ayar.Sigdir
                ? Math.Max(genislik * 1000.0 / basilabilir.Width, yukseklik * 1000.0 / basilabilir.Height)
                : ayar.OlcekPaydasi;
            if (!(payda > 0)) return default(YazdirmaYerlesimi);
            float w = (float)(genislik * 1000.0 / payda), h = (float)(yukseklik * 1000.0 / payda);
            bool ortala = ayar.Sigdir || ayar.Ortala;
            // Continuing the example, centring places the area (190 - 138.5) / 2 = 25.75 mm below
            // the printable top. A fitted area is always centred and ignores the offsets.
            float x = ortala ? basilabilir.X + (basilabilir.Width - w) / 2 : basilabilir.X + (float)ayar.OfsetXMm;
            float y = ortala ? basilabilir.Y + (basilabilir.Height - h) / 2 : basilabilir.Y + (float)ayar.OfsetYMm;
            return new YazdirmaYerlesimi { Alan = new RectangleF(x, y, w, h), OlcekPaydasi = payda, Gecerli = true };
        }
    }

    /// <summary>
    /// Çizimin bir alanını (dünya koordinatı) ayarlara göre kağıda basan belge üretir. Nesneler kalem tablosuyla
    /// (YazdirmaBaglami) ayarın çözünürlüğündeki sanal piksellere vektör olarak çizilir.
    /// </summary>
    public class CizimYazdirici
    {
        private readonly YazdirmaAyari _ayar;
        private readonly Action<Graphics, CizimGorunum, int, int> _ciz;
        private readonly UyduAltligi _uydu;
        private readonly double _minX, _minY, _maxX, _maxY;

        /// <summary>Önizlemede sayfanın başı kağıdın köşesidir; yazıcıda basılabilir alanın köşesi.</summary>
        public bool Onizleme { get; set; }

        public CizimYazdirici(YazdirmaAyari ayar, Action<Graphics, CizimGorunum, int, int> ciz, UyduAltligi uydu,
            double minX, double minY, double maxX, double maxY)
        {
            _ayar = ayar; _ciz = ciz; _uydu = uydu;
            _minX = minX; _minY = minY; _maxX = maxX; _maxY = maxY;
        }

        /// <summary>Sayfanın basılabilir alanı (mm, kağıdın sol üst köşesinden); bilinmiyorsa bütün sayfa.</summary>
        public static RectangleF BasilabilirAlan(PageSettings sayfa, Rectangle sinirlar)
        {
            RectangleF alan = sayfa.PrintableArea;
            // PrintableArea can come in the opposite orientation to the page bounds. Swapping X
            // with Y and width with height aligns it with the page before the intersection.
            if ((alan.Width > alan.Height) != (sinirlar.Width > sinirlar.Height))
                alan = new RectangleF(alan.Y, alan.X, alan.Height, alan.Width);
            alan.Intersect(sinirlar);
            if (alan.Width <= 0 || alan.Height <= 0) alan = sinirlar;
            // Both rectangles are in hundredths of an inch; multiplying by 0.254 converts them to
            // millimetres.
            return new RectangleF(alan.X * 0.254f, alan.Y * 0.254f, alan.Width * 0.254f, alan.Height * 0.254f);
        }

        public PrintDocument BelgeOlustur(string belgeAdi)
        {
            var belge = new PrintDocument { DocumentName = belgeAdi };
            belge.PrinterSettings.PrinterName = _ayar.Yazici;
            belge.DefaultPageSettings.Landscape = _ayar.Yatay;
            // The paper is chosen by name only when the printer is valid; if no name matches, the
            // printer's default paper stays.
            PaperSize kagit = belge.PrinterSettings.IsValid
                ? belge.PrinterSettings.PaperSizes.Cast<PaperSize>().FirstOrDefault(p => p.PaperName == _ayar.Kagit) : null;
            if (kagit != null) belge.DefaultPageSettings.PaperSize = kagit;
            belge.PrintPage += (s, e) =>
            {
                SayfaCiz(e.Graphics, BasilabilirAlan(e.PageSettings, e.PageBounds),
                    Onizleme ? PointF.Empty : new PointF(e.PageSettings.HardMarginX, e.PageSettings.HardMarginY));
                // The whole area is placed on a single page, so printing ends after it.
                e.HasMorePages = false;
            };
            return belge;
        }

        /// <summary>Alanı sayfaya çizer. Grafik 1/100 inç birimindedir; başlangıç noktası kağıt köşesinden
        /// <paramref name="baslangic"/> (1/100 inç) kadar içeridedir.</summary>
        internal void SayfaCiz(Graphics g, RectangleF basilabilir, PointF baslangic)
        {
            YazdirmaYerlesimi yer = YazdirmaYerlesimi.Hesapla(_ayar, basilabilir, _minX, _minY, _maxX, _maxY);
            if (!yer.Gecerli) return;
            // Virtual pixels per millimetre. At 300 DPI this is 11.81, so a 277 mm-wide area
            // becomes 3272 pixels.
            double pikselMm = _ayar.Dpi / 25.4;
            int genislik = Math.Max(1, (int)Math.Round(yer.Alan.Width * pikselMm));
            int yukseklik = Math.Max(1, (int)Math.Round(yer.Alan.Height * pikselMm));
            // Olcek is pixels per world metre and the offset is the area's centre, so the callback
            // sees the whole area filling the pixel grid.
            var gorunum = new CizimGorunum
            {
                Olcek = genislik / (_maxX - _minX),
                OfsetX = (_minX + _maxX) / 2,
                OfsetY = (_minY + _maxY) / 2
            };

            GraphicsState durum = g.Save();
            try
            {
                g.PageUnit = GraphicsUnit.Display;
                // Converts the paper position from millimetres to hundredths of an inch and
                // subtracts the origin shift. On a printer the graphics origin is the printable
                // corner, not the paper corner.
                g.TranslateTransform(yer.Alan.X / 0.254f - baslangic.X, yer.Alan.Y / 0.254f - baslangic.Y);
                // After this step, one drawing unit is one virtual pixel of 1/Dpi inch.
                g.ScaleTransform(100f / _ayar.Dpi, 100f / _ayar.Dpi);
                g.IntersectClip(new Rectangle(0, 0, genislik, yukseklik));
                if (_ayar.UyduYazdir && _uydu != null)
                {
                    // Printing forces the underlay on; the finally block restores its previous
                    // state even if drawing throws.
                    bool acik = _uydu.Acik;
                    _uydu.Acik = true;
                    try { _uydu.Ciz(g, gorunum, genislik, yukseklik); }
                    finally { _uydu.Acik = acik; }
                }
                var baglam = new YazdirmaBaglami(_ayar.Tablo, _ayar.NesneKalinliklari, _ayar.VarsayilanKalinlikMm, pikselMm);
                // Disposing the returned scope ends print mode once the callback finishes.
                using (CizimBaglami.YazdirmaKur(baglam))
                    _ciz(g, gorunum, genislik, yukseklik);
            }
            finally
            {
                g.Restore(durum);
            }
        }
    }
}
