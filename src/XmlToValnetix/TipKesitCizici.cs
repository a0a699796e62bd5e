/*
 * Draws a road cross-section template with GDI+ and hosts it in a pannable, zoomable WinForms
 * preview control. The static drawer takes a list of computed point positions and a
 * world-to-screen function. It paints in a fixed order: axis lines, optional terrain, primary part
 * polylines, second-part segments, then point markers with labels. The preview control stores a
 * view centre and a pixel-per-metre scale. On every paint it recomputes the positions through
 * TipKesitHesap.Hesapla. When a refit is pending it sizes the view from Kapsam before calling Ciz
 * with its own Ekran mapping.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>Tip kesit şablonunu (cross-section) ekranda (veya yazıya aktarılacak bir yüzeye) çizen yardımcılar.</summary>
    public static class TipKesitCizici
    {
        /// <summary>
        /// Şablonu <paramref name="ekran"/> dönüşümüyle <paramref name="g"/> yüzeyine çizer.
        /// </summary>
        public static void Ciz(Graphics g, Rectangle alan, List<NoktaKonumu> konumlar,
            Func<PointD, PointF> ekran, TipKesitCizimAyari ayar)
        {
            // The caller's smoothing mode is stored here and put back on the last line, so the
            // switch to anti-aliasing does not carry over to drawing done after this call.
            var eskiAdim = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Eksen çizgileri
            var eks = ekran(new PointD(0, 0));
            using (var pen = new Pen(Color.LimeGreen, 1f) { DashStyle = DashStyle.DashDot })
            {
                g.DrawLine(pen, eks.X, alan.Top, eks.X, alan.Bottom);
                g.DrawLine(pen, alan.Left, eks.Y, alan.Right, eks.Y);
            }

            // The three fonts are disposed together when this block ends, after every drawing step
            // that uses them.
            using (var font = new Font("Segoe UI", 8f))
            using (var fontKucuk = new Font("Segoe UI", 7f))
            using (var fontKod = new Font("Segoe UI", 8f, FontStyle.Bold))
            {
                // 0) Arazi çizgisi — sanal arazi ayarlanmışsa üzerini gösterip (sürüklenebilir) çizer
                if (ayar.AraziKotu.HasValue)
                    AraziCiz(g, alan, ekran, ayar.AraziKotu.Value, ayar.AraziSurukleniyor, font);

                // 1) Noktaların parçalarının çizdiği ana hatlar
                foreach (var b in konumlar)
                {
                    if (!b.ParcaVar) continue;
                    // Selection and pending state are matched by reference, so only the exact
                    // point instance held in the settings is highlighted, not a different but
                    // equal object.
                    bool bekleyen = ReferenceEquals(b.Nokta, ayar.Bekleyen);
                    bool secili = ReferenceEquals(b.Nokta, ayar.Secili);
                    // The pending state overrides the part colour. A selected point keeps its part
                    // colour and is marked instead by the gold band and the thicker pen.
                    Color renk = bekleyen
                        ? Color.OrangeRed
                        : KesitNoktasi.ParcaRengi(b.ParcaKodu);

                    // Arazi uzatma şev uyguluyorsa ana hat yerine şev geometrisini çiz
                    if (b.Arazi && SevUygulaMi(b.Geometri))
                    {
                        // In this branch the slope geometry replaces the polyline, so no part-code
                        // label is written for it.
                        SevCiz(g, fontKucuk, b, ekran, ayar.Sev);
                    }
                    else
                    {
                        var pts = b.ParcaNoktalari().Select(ekran).ToArray();
                        // DrawLines needs at least two points, so a part that maps to fewer is
                        // skipped entirely.
                        if (pts.Length < 2) continue;

                        // Seçili parçayı altın renkli geniş bir bant gösterir (ne seçildiği net görünsün)
                        if (secili)
                        {
                            // The translucent gold band is drawn before the coloured line so the
                            // actual line stays visible on top of it.
                            using (var sec = new Pen(Color.FromArgb(110, Color.Gold), 9f)
                            { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
                                g.DrawLines(sec, pts);
                        }
                        using (var pen = new Pen(renk, (secili || bekleyen) ? 2.6f : 2f)
                        { LineJoin = LineJoin.Round })
                        {
                            // A terrain extension is dashed and ends in an arrowhead. A pending,
                            // non-terrain part is only dashed.
                            if (b.Arazi)
                            {
                                pen.DashStyle = DashStyle.Dash;
                                pen.CustomEndCap = new AdjustableArrowCap(4f, 5f, true);
                            }
                            else if (bekleyen) pen.DashStyle = DashStyle.Dash;

                            g.DrawLines(pen, pts);
                        }

                        // Parça kodunu ortaya en uzun segmente, yola paralel olarak.
                        if (ayar.ParcaKodu && !string.IsNullOrWhiteSpace(b.ParcaKodu))
                        {
                            // Picks the longest screen segment, keeping the first one on ties
                            // because the comparison is strict: for segment lengths 10, 30, 30 the
                            // result is index 1.
                            int basla = 0;
                            for (int s = 1; s + 1 < pts.Length; s++)
                            {
                                if (Uzunluk(pts[s], pts[s + 1]) > Uzunluk(pts[basla], pts[basla + 1]))
                                    basla = s;
                            }
                            // For example, code "A" on a point with a condition and Yarma set,
                            // which is also terrain, becomes "A [yarma] (arazi)".
                            string metin = b.ParcaKodu
                                + (b.Nokta.KosulVar ? (b.Yarma ? " [yarma]" : " [dolgu]") : "")
                                + (b.Arazi ? " (arazi)" : "");
                            ParcaKoduYaz(g, fontKucuk, metin,
                                pts[basla], pts[basla + 1], renk);
                        }
                    }
                }

                // 2) Noktaların ikinci parçaları
                foreach (var b in konumlar)
                {
                    // Second parts are drawn in their own pass after every primary part, so these
                    // segments lie over the primary lines.
                    if (!b.IkinciParcaVar) continue;
                    bool secili = ReferenceEquals(b.Nokta, ayar.Secili);
                    bool bekleyen = ReferenceEquals(b.Nokta, ayar.Bekleyen);
                    Color renk = bekleyen
                        ? Color.OrangeRed
                        : KesitNoktasi.ParcaRengi(b.IkinciParcaKodu);

                    // A second part is one straight segment from IkinciOnceki to the point's own
                    // position.
                    var o = ekran(b.IkinciOnceki.Value);
                    var hedef = ekran(b.Konum);

                    if (secili)
                    {
                        using (var sec = new Pen(Color.FromArgb(110, Color.Gold), 9f)
                        { StartCap = LineCap.Round, EndCap = LineCap.Round })
                            g.DrawLine(sec, o, hedef);
                    }
                    using (var pen = new Pen(renk, (secili || bekleyen) ? 2.6f : 2f))
                    {
                        pen.DashStyle = bekleyen ? DashStyle.Dash : DashStyle.Solid;
                        g.DrawLine(pen, o, hedef);
                    }

                    if (ayar.ParcaKodu && !string.IsNullOrWhiteSpace(b.IkinciParcaKodu))
                        ParcaKoduYaz(g, fontKucuk, b.IkinciParcaKodu, o, hedef, renk);
                }

                // 3) Noktaların kendisi ve etiketleri
                var kutular = new List<RectangleF>();
                foreach (var b in konumlar)
                {
                    // Empty positions get neither a marker nor a label.
                    if (b.Bos) continue;

                    var p = ekran(b.Konum);
                    bool secili = ReferenceEquals(b.Nokta, ayar.Secili);
                    bool bekleyen = ReferenceEquals(b.Nokta, ayar.Bekleyen);

                    // The marker radius is 3 px normally and 4.5 px when selected or pending,
                    // centred on the point.
                    float r = (secili || bekleyen) ? 4.5f : 3f;
                    using (var dolgu = new SolidBrush(bekleyen ? Color.OrangeRed
                        : (secili ? Color.Red : Color.White)))
                        g.FillEllipse(dolgu, p.X - r, p.Y - r, 2 * r, 2 * r);
                    g.DrawEllipse(secili ? Pens.DarkRed : Pens.Black,
                        p.X - r, p.Y - r, 2 * r, 2 * r);

                    var satirlar = new List<Tuple<string, Font, Brush>>();
                    if (ayar.NoktaKodu && !string.IsNullOrWhiteSpace(b.Nokta.Kod))
                        satirlar.Add(Tuple.Create(b.Nokta.Kod, fontKod,
                            secili ? Brushes.Red : Brushes.Black));
                    // The number line is forced on for selected and pending points, even when
                    // numbering is turned off.
                    if (ayar.NoktaNo || secili || bekleyen)
                        satirlar.Add(Tuple.Create(b.Nokta.No, fontKucuk,
                            bekleyen ? Brushes.OrangeRed : Brushes.Gray));
                    if (satirlar.Count == 0) continue;

                    var olculer = satirlar.Select(s => g.MeasureString(s.Item1, s.Item2)).ToList();
                    // The box starts 4 px right of the point, and its bottom sits 4 px above it.
                    // It is as wide as the widest line and as tall as all lines together: two 14
                    // px lines give a top at p.Y - 32.
                    var kutu = new RectangleF(p.X + 4f,
                        p.Y - 4f - olculer.Sum(s => s.Height),
                        olculer.Max(s => s.Width),
                        olculer.Sum(s => s.Height));
                    int deneme = 0;
                    // An overlapping box moves up by 80% of its height per try, for example 24 px
                    // for a 30 px box. After 8 tries it is kept where it is, even if it still
                    // overlaps.
                    while (deneme < 8 && kutular.Any(y => y.IntersectsWith(kutu)))
                    {
                        kutu.Offset(0, -kutu.Height * 0.8f);
                        deneme++;
                    }
                    kutular.Add(kutu);

                    // Lines are stacked top-down using the heights measured above, so drawing
                    // matches the box used for collision.
                    float sy = kutu.Y;
                    for (int s = 0; s < satirlar.Count; s++)
                    {
                        g.DrawString(satirlar[s].Item1, satirlar[s].Item2, satirlar[s].Item3,
                            kutu.X, sy);
                        sy += olculer[s].Height;
                    }
                }

                g.DrawString("EKS", font, Brushes.DarkGreen, eks.X + 3f, eks.Y + 2f);
            }

            g.SmoothingMode = eskiAdim;
        }

        /// <summary>
        /// Plain Euclidean distance in screen pixels; only used to choose the longest segment for
        /// the part label.
        /// </summary>
        private static float Uzunluk(PointF a, PointF b)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        private static void AraziCiz(Graphics g, Rectangle alan,
            Func<PointD, PointF> ekran, double kot, bool surukleniyor, Font font)
        {
            // Only the Y of world point (0, kot) is used, because the terrain is a horizontal line
            // across the whole area.
            float y = ekran(new PointD(0, kot)).Y;
            Color renk = surukleniyor ? Color.OrangeRed : Color.Peru;

            // Sanal arazi taralı arazi çizgisiyle gösterilir.
            using (var tara = new Pen(Color.FromArgb(120, Color.Peru), 1f))
            {
                // Hatching places short diagonal ticks every 14 px just below the line, each
                // running 8 px left and 8 px down. The first tick is shifted left by the integer y
                // modulo 14.
                for (int x = alan.Left - (int)y % 14; x < alan.Right; x += 14)
                    g.DrawLine(tara, x, y + 1f, x - 8, y + 9f);
            }
            // While dragging, the line turns orange-red and gets thicker.
            using (var pen = new Pen(renk, surukleniyor ? 2.2f : 1.6f) { DashStyle = DashStyle.Dash })
                g.DrawLine(pen, alan.Left, y, alan.Right, y);

            // Non-negative levels get an explicit plus, and invariant culture keeps a dot
            // separator: 1.5 gives "+1.50", 0 gives "+0.00", and -0.25 gives "-0.25".
            string metin = "Sanal arazi: "
                + (kot >= 0 ? "+" : "") + kot.ToString("0.00", CultureInfo.InvariantCulture)
                + " m  (sürükleyin: yukarı yarma, aşağı dolgu)";
            using (var forsa = new SolidBrush(renk))
                g.DrawString(metin, font, forsa, alan.Left + 6, y - 16f);
        }

        /// <summary>Nokta şev uyguluyor mu: doğrudan "Şev Uygula" ya da parçaya uzatmanın "Şev Uygula" alternatifi.</summary>
        private static bool SevUygulaMi(KesitNoktasi n)
        {
            // Other type and alternative combinations make Ciz fall back to the ordinary polyline.
            return n.Tip == NoktaGeometriTipi.SevUygula
                || (n.Tip == NoktaGeometriTipi.ParcayaUzat
                    && n.Alternatif == UzatmaAlternatifi.SevUygula);
        }

        /// <summary>Parça kodunu ilgili parçanın üzerine, baş aşağı olmayacak şekilde yazar.</summary>
        private static void ParcaKoduYaz(Graphics g, Font font, string metin,
            PointF a, PointF b, Color renk)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double uzunluk = Math.Sqrt(dx * dx + dy * dy);
            // Text size is measured before drawing so a label that would overflow a short segment
            // can be dropped.
            var olcu = g.MeasureString(metin, font);
            // Parçaya sığmıyorsa (uç şev parçaları gibi kısa parçalar) hiç yazma —
            // yoksa yazı şevin üstünden taşıp yanlış parçayı gösterir.
            if (uzunluk < olcu.Width * 0.6) return;

            // The angle is folded into -90..90 so text never reads upside down. A right-to-left
            // horizontal segment gives 180, which becomes 0, and -135 becomes 45.
            float aci = (float)(Math.Atan2(dy, dx) * 180 / Math.PI);
            if (aci > 90) aci -= 180;
            if (aci < -90) aci += 180;

            // The graphics state is saved and restored around the translate and rotate, so later
            // drawing is not rotated.
            var eski = g.Save();
            g.TranslateTransform((a.X + b.X) / 2, (a.Y + b.Y) / 2);
            g.RotateTransform(aci);
            using (var brush = new SolidBrush(Color.FromArgb(200, renk)))
                g.DrawString(metin, font, brush, -olcu.Width / 2, 1f);
            g.Restore(eski);
        }

        /// <summary>
        /// Şev Uygula'nın ürettiği şev geometrisini çizer: şev tanımı varsa kazı ve
        /// dolgu kademelerini, yoksa yön oklarıyla bir "Şev Uygula" simgesini.
        /// </summary>
        private static void SevCiz(Graphics g, Font font, NoktaKonumu k,
            Func<PointD, PointF> ekran, SevTanimi sev)
        {
            // A positive Yon puts the slope arms on the right; zero or negative puts them on the
            // left.
            bool sagda = k.Geometri.Yon > 0;
            var aks = ekran(k.Onceki);

            if (sev != null)
            {
                // Şev tip dosyası seçiliyse onun kazı/dolgu kademelerini çiz.
                double enBuyuk = Math.Max(3, (sev.Kazi.Concat(sev.Dolgu)
                    .Where(x => x.Yukseklik > 0).Select(x => x.Yukseklik + 2))
                    .DefaultIfEmpty(0).Max());
                // Kazı ve dolgu kolları.
                foreach (bool kazi in new[] { true, false })
                {
                    var pts = TipKesitHesap.SevNoktalari(sev, kazi, k.Onceki, sagda,
                            Math.Min(enBuyuk, 15)).Select(ekran).ToArray();
                    if (pts.Length < 2) continue;
                    using (var pen = new Pen(kazi ? Color.SaddleBrown : Color.ForestGreen, 1.5f)
                    { DashStyle = DashStyle.Dash })
                        g.DrawLines(pen, pts);
                    // The Kazı/Dolgu label is placed at the arm's last point, 3 px to its right or
                    // 28 px to its left.
                    var son = pts[pts.Length - 1];
                    using (var fork = new SolidBrush(kazi ? Color.SaddleBrown : Color.ForestGreen))
                        g.DrawString(kazi ? "Kazı" : "Dolgu", font, fork, son.X + (sagda ? 3 : -28), son.Y - 6);
                }
                // Returning here keeps the fallback arrow icon from being drawn over the real
                // slope geometry.
                return;
            }

            // Şev tipi yoksa: kazı/dolgu yön okları + "Şev Uygula" etiketi.
            int yon = sagda ? 1 : -1;

            // Without a slope definition, two arrowed dashes leave the anchor. The cut arrow goes
            // 40 px sideways and 36 px up, the fill arrow 24 px sideways and 44 px down, and yon
            // mirrors both.
            using (var pen = new Pen(Color.Sienna, 1.8f)
            { DashStyle = DashStyle.Dash, CustomEndCap = new AdjustableArrowCap(4f, 5f, true) })
            {
                // Kazı tarafı şev simgesi
                g.DrawLine(pen, aks, new PointF(aks.X + yon * 40, aks.Y - 36));

                // Dolgu tarafı şev simgesi
                g.DrawLine(pen, aks, new PointF(aks.X + yon * 24, aks.Y + 44));
            }

            string etiket = "Şev Uygula\n(Arazi)";
            // The two-line label is measured so that on the left side it ends 28 px before the
            // anchor, mirroring the right-side offset.
            var olcu = g.MeasureString(etiket, font);
            g.DrawString(etiket, font, Brushes.Sienna,
                sagda ? aks.X + 28 : aks.X - 28 - olcu.Width, aks.Y - olcu.Height / 2 + 4);
        }

        /// <summary>Ölçeği/ortası sığdırmak için şablonun kapsadığı yerel alan.</summary>
        public static RectangleF Kapsam(List<NoktaKonumu> konumlar)
        {
            // The extent covers every point of non-empty positions, each second-part start and the
            // origin, so the axis always falls inside a fitted view.
            var noktalar = konumlar.Where(k => !k.Bos)
                .SelectMany(k => k.ParcaNoktalari())
                .Concat(konumlar.Where(k => k.IkinciParcaVar).Select(k => k.IkinciOnceki.Value))
                .Concat(new[] { new PointD(0, 0) })
                .ToList();
            double minS = noktalar.Min(p => p.X), maxS = noktalar.Max(p => p.X);
            double minY = noktalar.Min(p => p.Y), maxY = noktalar.Max(p => p.Y);
            // Width is at least 1 and height at least 0.5, so a flat template with every Y at 0
            // still gives OnPaint a non-zero divisor when fitting.
            return new RectangleF((float)minS, (float)minY,
                (float)Math.Max(maxS - minS, 1), (float)Math.Max(maxY - minY, 0.5));
        }
    }

    /// <summary>
    /// Tip kesit şablonunu gösteren, sürükleyerek kaydırılıp fare tekerleğiyle
    /// yakınlaştırılabilen önizleme denetimi.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class TipKesitOnizleme : Control
    {
        /// <summary>
        /// Shown centred when no platform is set.
        /// </summary>
        public string BosMetin { get; set; } = "Tanım seçilmedi.";

        private PlatformTanimi _platform;
        private SevTanimi _sev;
        /// <summary>
        /// World coordinates mapped to the control's centre; together with _olcek they define the
        /// whole mapping in Ekran.
        /// </summary>
        private double _merkezX, _merkezY;        // ekranın tam ortasındaki nokta [m]
        private Point _surukleBasi;
        private bool _surukleniyor;
        /// <summary>
        /// Requests a refit on the next paint. It starts true and is set again by the Platform and
        /// Sev setters and by Sigdir.
        /// </summary>
        private bool _sigdir = true;
        private double _olcek = 40;               // piksel / metre

        public TipKesitOnizleme()
        {
            // Double buffering avoids flicker while dragging, and ResizeRedraw repaints the whole
            // control on every resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
        }

        public PlatformTanimi Platform
        {
            get { return _platform; }
            // A new platform requests a refit and a repaint.
            set { _platform = value; _sigdir = true; Invalidate(); }
        }

        /// <summary>Şev tanımı; verilirse şev uygulayan parçalarda kazı/dolgu kademeleri çizilir.</summary>
        public SevTanimi Sev
        {
            get { return _sev; }
            set { _sev = value; _sigdir = true; Invalidate(); }
        }

        /// <summary>Noktaların yanında sıra numaralarını da göster.</summary>
        public bool NoktaNumaralari { get; set; }

        /// <summary>Görünümü şablona yeniden sığdırır.</summary>
        public void Sigdir() { _sigdir = true; Invalidate(); }

        /// <summary>
        /// Screen Y grows downward, so world Y is subtracted. With a 400×300 control, centre (0,0)
        /// and scale 40, world (1,2) maps to (240,70).
        /// </summary>
        private PointF Ekran(PointD p)
        {
            return new PointF(
                (float)(Width / 2.0 + (p.X - _merkezX) * _olcek),
                (float)(Height / 2.0 - (p.Y - _merkezY) * _olcek));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Fare imlecinin altındaki dünya noktası sabit kalsın.
            double dunyaX = _merkezX + (e.X - Width / 2.0) / _olcek;
            double dunyaY = _merkezY - (e.Y - Height / 2.0) / _olcek;
            // Each wheel notch multiplies the scale by 1.25 or 0.8 (40 becomes 50 or 32), clamped
            // to 0.5..5000 pixels per metre.
            _olcek = Math.Max(0.5, Math.Min(5000, _olcek * (e.Delta > 0 ? 1.25 : 0.8)));
            _merkezX = dunyaX - (e.X - Width / 2.0) / _olcek;
            _merkezY = dunyaY + (e.Y - Height / 2.0) / _olcek;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();     // fare tekerleğiyle yakınlaştırma/uzaklaştırmanın çalışması için
            // Only the left or middle button starts a pan; the focus call above still runs for any
            // button.
            if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Middle) return;
            _surukleniyor = true;
            _surukleBasi = e.Location;
            Cursor = Cursors.SizeAll;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_surukleniyor) return;
            // A 20 px move to the right at scale 40 shifts the centre 0.5 m left, so the drawing
            // follows the cursor. Y uses the opposite sign because screen Y points down.
            _merkezX -= (e.X - _surukleBasi.X) / _olcek;
            _merkezY += (e.Y - _surukleBasi.Y) / _olcek;
            // The start point is reset after each move so every event applies only the delta since
            // the previous one.
            _surukleBasi = e.Location;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any button release ends the pan, including one that did not start it.
            _surukleniyor = false;
            Cursor = Cursors.Default;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Sigdir();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;

            // A missing platform shows BosMetin, and a platform without points shows a fixed
            // message; neither case draws the axis.
            if (_platform == null || _platform.Noktalar.Count == 0)
            {
                TextRenderer.DrawText(g, _platform == null ? BosMetin : "Tanımda nokta yok.",
                    Font, ClientRectangle, SystemColors.GrayText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.WordBreak);
                return;
            }

            // Positions are recomputed from the current platform and slope definition on every
            // paint.
            var konumlar = TipKesitHesap.Hesapla(_platform, _sev, default(DeverEgimi?), null, null);

            // The refit waits until the control is larger than 20 px each way; until then the flag
            // stays set.
            if (_sigdir && Width > 20 && Height > 20)
            {
                _sigdir = false;
                var k = TipKesitCizici.Kapsam(konumlar);
                // The fit leaves 160 px of horizontal and 80 px of vertical margin and takes the
                // tighter ratio. A 560×380 control with a 10×3 m extent gives min(40, 100) = 40.
                _olcek = Math.Max(0.5, Math.Min((Width - 160) / k.Width, (Height - 80) / k.Height));
                _merkezX = k.X + k.Width / 2.0;
                _merkezY = k.Y + k.Height / 2.0;
            }

            // Passing the Ekran method means Ciz maps points with the centre and scale fixed just
            // above. Part codes are turned off in this preview.
            TipKesitCizici.Ciz(g, ClientRectangle, konumlar, Ekran, new TipKesitCizimAyari
            {
                NoktaNo = NoktaNumaralari,
                ParcaKodu = false,
                Sev = _sev,
            });
            // The scale bar is painted last so it stays above the template.
            OlcekCubugu(g);
        }

        /// <summary>Alt-sol köşede ekran üzerinde kaç metre olduğunu gösteren çubuk.</summary>
        private void OlcekCubugu(Graphics g)
        {
            // At scale 40, hedef is 2.5 m and us is 1. Candidates 1, 2, 5, 10 are compared against
            // 3.75, so birim is 2 and the bar is 80 px long.
            double hedef = 100.0 / _olcek;             // 100 piksel gerçekte kaç metre
            double us = Math.Pow(10, Math.Floor(Math.Log10(hedef)));
            double birim = new[] { 1, 2, 5, 10 }.Select(c => c * us).Last(u => u <= hedef * 1.5);
            float genis = (float)(birim * _olcek);
            // The bar sits 14 px from the left and 18 px above the bottom edge, with 5 px end
            // ticks.
            float x0 = 14, y0 = Height - 18;
            using (var pen = new Pen(Color.RoyalBlue, 1.5f))
            {
                g.DrawLine(pen, x0, y0, x0 + genis, y0);
                g.DrawLine(pen, x0, y0 - 5, x0, y0 + 5);
                g.DrawLine(pen, x0 + genis, y0 - 5, x0 + genis, y0 + 5);
            }
            // Values under 1 keep up to two decimals, so 0.5 shows as "0.5 m" and 20 as "20 m".
            string yazi = birim.ToString(birim < 1 ? "0.##" : "0",
                CultureInfo.InvariantCulture) + " m";
            using (var font = new Font("Segoe UI", 8f))
            {
                var olcu = g.MeasureString(yazi, font);
                // The label is centred horizontally over the bar and placed just above it.
                g.DrawString(yazi, font, Brushes.RoyalBlue,
                    x0 + (genis - olcu.Width) / 2, y0 - olcu.Height - 1);
            }
        }
    }
}
