/*
 * Holds a per-point record of survey and alignment values, and a WinForms control that plots cant
 * or crossfall against km along an alignment, with a curvature band underneath. The control keeps
 * a visible km window (_kmBas.._kmSon) that starts unset as NaN and is filled from the alignment's
 * full extent on the first paint or on a double-click. Wheel zoom and drag pan then move that
 * window, and the wheel, move, leave and double-click handlers invalidate so OnPaint redraws from
 * the current window, rows and cursor position. Conversion between pixels and km always goes
 * through X2Km and Km2X, which share the same plot rectangle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// A point with its number and Y/X coordinates; every numeric result starts as NaN, meaning not
    /// yet computed.
    /// </summary>
    public class VinAlcNokta
    {
        public string No; public double Y, X;

        public double Kot = double.NaN;        // zemin kotu
        public string KotKaynagi = "";
        public double Km = double.NaN;         // noktanın projeye düşen km'si
        public double Ofset = double.NaN;
        public double ProjeKotu = double.NaN;  // o km'deki proje kotu
        public double KaydirmaMm = double.NaN;
        public double KaldirmaMm = double.NaN;
        public double KotFarkiMm = double.NaN;
        public string Not = "";

        /// <summary>
        /// Validity depends only on KaydirmaMm, so a valid point may still have NaN in its other
        /// fields.
        /// </summary>
        public bool Gecerli { get { return !double.IsNaN(KaydirmaMm); } }

        /// <summary>
        /// A memberwise copy is enough here because every field is a string or a double.
        /// </summary>
        public VinAlcNokta Kopyala() { return (VinAlcNokta)MemberwiseClone(); }
    }

    /// <summary>Dever (karayolunda sol/sağ eğim) değerlerini km'ye göre ve altında eğrilik bandını
    /// bu denetim üzerinde çizer: Y = dever mm (sağ cw +, sol ccw −).
    /// Tekerlek yakınlaştırır, sürükleme kaydırır; çift tıklama tümünü gösterir.</summary>
    [DesignerCategory("Code")]
    public class DeverDiyagrami : Control
    {
        // Mono'nun WinForms'unda LogicalToDeviceUnits yoktur; pencereler sistem ölçeğinde kalır (OlcekliForm).
        private new int LogicalToDeviceUnits(int deger) => OlcekliForm.LogicalToDeviceUnits(deger);
        /// <summary>
        /// While this is null, or has no parts, painting draws nothing and Odakla returns without
        /// changing the window.
        /// </summary>
        public GuzergahNesnesi Guzergah;
        /// <summary>
        /// Rows are walked pairwise in list order by DegerAl and joined in order when drawn, so
        /// they need to be ascending by Km.
        /// </summary>
        public List<DeverSatiri> Satirlar = new List<DeverSatiri>();
        /// <summary>
        /// Selects between left/right percentage slopes and a single cant in mm whose sign comes
        /// from the row's direction.
        /// </summary>
        public bool Karayolu;

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Color SolRengi = Color.FromArgb(30, 140, 60), SagRengi = Color.FromArgb(200, 40, 40);

        /// <summary>
        /// NaN in _kmBas marks an uninitialised view; _kmSon has meaning only after _kmBas is set.
        /// </summary>
        private double _kmBas = double.NaN, _kmSon;
        /// <summary>
        /// Drag start pixel and the window start at that moment; panning is measured from these,
        /// not from the previous mouse event.
        /// </summary>
        private Point? _surukle; private double _surukleKm;
        /// <summary>
        /// (-1,-1) lies outside both rectangles, so the cursor readout is hidden.
        /// </summary>
        private Point _fare = new Point(-1, -1);

        public DeverDiyagrami() { DoubleBuffered = true; ResizeRedraw = true; BackColor = Color.White; }

        /// <summary>
        /// Does not invalidate by itself; callers repaint after it.
        /// </summary>
        private void TumunuGoster()
        {
            if (Guzergah == null || Guzergah.Parcalar.Count == 0) return;
            _kmBas = Guzergah.BaslangicKm; _kmSon = Guzergah.BitisKm;
        }

        /// <summary>Belli bir km'ye odaklan.</summary>
        public void Odakla(double km, double genislik)
        {
            if (Guzergah == null) return;
            // Enforces a minimum width of 20 km units; for example km 1000 with width 10 gives the
            // window 990..1010.
            genislik = Math.Max(genislik, 20);
            _kmBas = km - genislik / 2;
            _kmSon = km + genislik / 2;
            Invalidate();
        }

        // ---- geometri ----
        private Rectangle CizimAlani
        { get { return new Rectangle(LogicalToDeviceUnits(60), LogicalToDeviceUnits(14), Math.Max(10, Width - LogicalToDeviceUnits(76)), Math.Max(10, Height - LogicalToDeviceUnits(84))); } }
        /// <summary>
        /// Sits 30 device units below the plot, which leaves room for the km labels and the band
        /// title.
        /// </summary>
        private Rectangle BantAlani
        { get { return new Rectangle(CizimAlani.Left, CizimAlani.Bottom + LogicalToDeviceUnits(30), CizimAlani.Width, LogicalToDeviceUnits(36)); } }
        /// <summary>
        /// For example, with the plot left at 60, a width of 400 and a window of 0..1000, x = 260
        /// maps to km 500; Km2X is the exact inverse.
        /// </summary>
        private double X2Km(int x) { return _kmBas + (x - CizimAlani.Left) * (_kmSon - _kmBas) / CizimAlani.Width; }
        private float Km2X(double km) { return (float)(CizimAlani.Left + (km - _kmBas) / (_kmSon - _kmBas) * CizimAlani.Width); }

        // ---- çizim ----
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (Guzergah == null || Guzergah.Parcalar.Count == 0) return;
            if (double.IsNaN(_kmBas)) TumunuGoster();

            Rectangle alan = CizimAlani, bant = BantAlani;

            // dever ölçeği: simetrik, 20/50 mm adımlı
            double olcek; double yAdimi;
            if (Karayolu)
            {
                // Road scale: a maximum slope of 5 gives ceil(2.5)·2 = 6, times 1.15 = 6.9; a
                // floor of 4 keeps small slopes readable, giving ±4.6 with step 1.
                double maksEgim = Math.Max(4, Satirlar.Count > 0 ? Satirlar.Max(s => Math.Max(Math.Abs(s.SolEgim), Math.Abs(s.SagEgim))) : 0);
                olcek = Math.Ceiling(maksEgim / 2) * 2 * 1.15;     // ± ölçek
                yAdimi = olcek > 12 ? 2 : 1;
            }
            else
            {
                // Rail scale uses the unsigned cant: a maximum of 95 gives ceil(4.75)·20 = 100,
                // times 1.1 = ±110 with 20 mm steps.
                double maksDever = Math.Max(20, Satirlar.Count > 0 ? Satirlar.Max(s => s.Dever) : 0);
                olcek = Math.Ceiling(maksDever / 20) * 20 * 1.1;   // ± ölçek
                yAdimi = olcek > 120 ? 50 : 20;
            }
            // Zero sits at mid-height and +olcek at the top edge, so positive values plot upward.
            float Y(double d) { return (float)(alan.Top + alan.Height / 2.0 - d / olcek * alan.Height / 2.0); }

            using (Font f = new Font("Segoe UI", 8f))
            using (Pen izgara = new Pen(Color.FromArgb(232, 232, 232)))
            using (Pen eksen = new Pen(Color.FromArgb(160, 160, 160)))
            {
                // KURP/SPIRAL bölgelerinin azıcık rengi
                foreach (var par in Guzergah.Parcalar.Where(p => p.Tip != GuzergahParcaTipi.Dogru))
                {
                    // Curve and spiral spans are clipped horizontally to the plot; curves get a
                    // bluish tint and spirals a yellowish one.
                    float x0 = Math.Max(alan.Left, Km2X(par.BaslangicKm)), x1 = Math.Min(alan.Right, Km2X(par.BitisKm));
                    if (x1 > x0) using (SolidBrush b = new SolidBrush(par.Tip == GuzergahParcaTipi.Kurp ? Color.FromArgb(242, 246, 252) : Color.FromArgb(248, 248, 240)))
                            g.FillRectangle(b, x0, alan.Top, x1 - x0, alan.Height);
                }
                // dever (veya eğim) ızgarası + değerleri
                for (double v = -Math.Floor(olcek / yAdimi) * yAdimi; v <= olcek; v += yAdimi)
                {
                    // The zero line is drawn with the darker axis pen so the sign change stands
                    // out.
                    float y = Y(v); g.DrawLine(Math.Abs(v) < 1e-9 ? eksen : izgara, alan.Left, y, alan.Right, y);
                    string etiket = v.ToString("0", Inv);
                    SizeF s = g.MeasureString(etiket, f);
                    g.DrawString(etiket, f, Brushes.Gray, alan.Left - s.Width - 4, y - s.Height / 2f);
                }
                if (Karayolu)
                {
                    g.DrawString("Eğim (%, eksenden dışa, yükselen +):", f, Brushes.Gray, alan.Left + 4, alan.Top);
                    float xs = alan.Left + 4 + g.MeasureString("Eğim (%, eksenden dışa, yükselen +):  ", f).Width;
                    using (SolidBrush bSol2 = new SolidBrush(SolRengi)) g.DrawString("— Sol", f, bSol2, xs, alan.Top);
                    using (SolidBrush bSag2 = new SolidBrush(SagRengi)) g.DrawString("— Sağ", f, bSag2, xs + g.MeasureString("— Sol  ", f).Width, alan.Top);
                }
                else
                    g.DrawString("Sağ (cw) ↑  mm  ↓ Sol (ccw)", f, Brushes.Gray, alan.Left + 4, alan.Top);

                // km ekseni (alt sıra)
                double adim = KmAdimi((_kmSon - _kmBas) / Math.Max(1, alan.Width / LogicalToDeviceUnits(90)));
                // Starts at the first multiple of the step at or after the window start, so ticks
                // stay aligned while panning.
                for (double km = Math.Ceiling(_kmBas / adim) * adim; km <= _kmSon; km += adim)
                {
                    float x = Km2X(km); g.DrawLine(izgara, x, alan.Top, x, alan.Bottom);
                    // One decimal is shown only when the step is below 1 km unit.
                    string etiket = GuzergahNesnesi.KmMetni(km, adim < 1 ? 1 : 0);
                    SizeF s = g.MeasureString(etiket, f);
                    g.DrawString(etiket, f, Brushes.Gray, x - s.Width / 2, alan.Bottom + 2);
                }
                g.DrawRectangle(eksen, alan);

                // --- eğriler / tablo noktaları ---
                g.SetClip(alan);
                if (Karayolu)
                {
                    // Left and right slopes are drawn as two curves, and named rows other than
                    // "NB" are labelled near the bottom.
                    Cizgi(g, Satirlar.Select(s => new PointF(Km2X(s.Km), Y(s.SolEgim))).ToList(), SolRengi);
                    Cizgi(g, Satirlar.Select(s => new PointF(Km2X(s.Km), Y(s.SagEgim))).ToList(), SagRengi);
                    foreach (var s in Satirlar.Where(s => !string.IsNullOrEmpty(s.Nokta) && s.Nokta != "NB"))
                    {
                        float x = Km2X(s.Km); g.DrawString(s.Nokta, f, Brushes.DimGray, x + 2, alan.Bottom - LogicalToDeviceUnits(16));
                    }
                }
                else
                    Cizgi(g, Satirlar.Select(s => new PointF(Km2X(s.Km), Y(Isaretli(s)))).ToList(), SagRengi);
                g.ResetClip();

                // --- eğrilik bandı ---
                g.DrawString("Eğrilik (1/R)", f, Brushes.Gray, bant.Left, bant.Top - LogicalToDeviceUnits(14));
                float bandOrta = bant.Top + bant.Height / 2f;
                g.DrawLine(eksen, bant.Left, bandOrta, bant.Right, bandOrta);
                // The band's full height matches the largest curvature among curve and spiral
                // ends; NaN values are dropped, and with no curves the scale is 0 and the band is
                // not drawn.
                double bandOlcek = Guzergah.Parcalar.Where(p => p.Tip != GuzergahParcaTipi.Dogru)
                                                   .SelectMany(p => new[] { 1.0 / p.YaricapBaslangic, 1.0 / p.YaricapBitis })
                                                   .Where(v => !double.IsNaN(v)).DefaultIfEmpty(0).Max();
                if (bandOlcek > 0)
                {
                    g.SetClip(bant);
                    var nk = new List<PointF>();
                    foreach (var par in Guzergah.Parcalar)
                    {
                        // Right turns plot above the band axis and left turns below it.
                        int sa = par.Yon == DonusYonu.Sag ? 1 : -1;
                        double k0 = 0, k1 = 0;
                        if (par.Tip == GuzergahParcaTipi.Kurp) { k0 = k1 = 1.0 / par.YaricapBaslangic; }
                        else if (par.Tip == GuzergahParcaTipi.Spiral) { k0 = 1.0 / par.YaricapBaslangic; k1 = 1.0 / par.YaricapBitis; }
                        // Each part adds its start and end point, so straights lie on the axis,
                        // curves are flat at 1/R and spirals ramp linearly; with a scale of 1/500,
                        // an R = 1000 curve reaches half the band's half-height.
                        nk.Add(new PointF(Km2X(par.BaslangicKm), (float)(bandOrta - sa * k0 / bandOlcek * (bant.Height / 2 - 2))));
                        nk.Add(new PointF(Km2X(par.BitisKm), (float)(bandOrta - sa * k1 / bandOlcek * (bant.Height / 2 - 2))));
                    }
                    using (Pen cp = new Pen(Color.FromArgb(40, 90, 170), 1.5f)) g.DrawLines(cp, nk.ToArray());
                    g.ResetClip();
                }

                // --- imleç bilgisi ---
                if (alan.Contains(_fare) || bant.Contains(_fare))
                {
                    double km = X2Km(_fare.X);
                    using (Pen p = new Pen(Color.FromArgb(120, 0, 0, 0)) { DashStyle = DashStyle.Dash }) g.DrawLine(p, _fare.X, alan.Top, _fare.X, bant.Bottom);
                    double solE, sagE2;
                    // The return value is ignored, so outside the row range both values read as 0.
                    DegerAl(km, out solE, out sagE2);
                    // Parts are matched on a half-open [start, end) range, so a km on a shared
                    // boundary belongs to the later part.
                    GuzergahParcasi par = Guzergah.Parcalar.FirstOrDefault(p2 => km >= p2.BaslangicKm && km < p2.BitisKm);
                    string et = "Km " + GuzergahNesnesi.KmMetni(km, 2) + "   " +
                                (Karayolu ? "sol %" + solE.ToString("0.00", Inv) + "  sağ %" + sagE2.ToString("0.00", Inv)
                                          : "dever " + Math.Abs(solE).ToString("0.#", Inv) + " mm" + (solE > 0 ? " (cw)" : solE < 0 ? " (ccw)" : "")) +
                                (par == null ? "" : par.Tip == GuzergahParcaTipi.Kurp ? "   R " + par.YaricapBaslangic.ToString("0.##", Inv) :
                                                    par.Tip == GuzergahParcaTipi.Spiral ? "   spiral" : "   doğru");
                    SizeF s = g.MeasureString(et, f);
                    // Shifts the label left when it would run past the plot's right edge.
                    float x0 = Math.Min(_fare.X + 8, alan.Right - s.Width - 2);
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(230, 255, 255, 225))) g.FillRectangle(b, x0, alan.Top + 16, s.Width, s.Height);
                    g.DrawString(et, f, Brushes.Black, x0, alan.Top + 16);
                }
            }
        }

        /// <summary>
        /// A line is drawn only when there are at least two points, but every point still gets a
        /// dot.
        /// </summary>
        private static void Cizgi(Graphics g, List<PointF> noktalar, Color renk)
        {
            if (noktalar.Count > 1) using (Pen p = new Pen(renk, 2f)) g.DrawLines(p, noktalar.ToArray());
            using (SolidBrush b = new SolidBrush(renk))
                foreach (var nokta in noktalar) g.FillEllipse(b, nokta.X - 2.5f, nokta.Y - 2.5f, 5, 5);
        }

        /// <summary>
        /// Picks 1, 2, 5 or 10 times a power of ten that is at least ham; for ham = 37, the base is
        /// 10, and 10 and 20 are too small, so it returns 50. Max guards Log10 against zero or
        /// negative input.
        /// </summary>
        private static double KmAdimi(double ham)
        {
            double taban = Math.Pow(10, Math.Floor(Math.Log10(Math.Max(ham, 1e-6))));
            foreach (int c in new[] { 1, 2, 5, 10 }) if (c * taban >= ham) return c * taban;
            return 10 * taban;
        }

        /// <summary>
        /// Counter-clockwise cant is negative, matching the "Sol (ccw)" lower half of the plot.
        /// </summary>
        private static double Isaretli(DeverSatiri s) { return s.Yon == "ccw" ? -s.Dever : s.Dever; }

        /// <summary>
        /// Linearly interpolates between the pair that brackets km; for rows at km 100 (40 mm) and
        /// km 200 (80 mm), km 150 gives o = 0.5 and 60 mm, with the sign taken from the first row's
        /// direction. A km at or past the last row finds no pair and returns false.
        /// </summary>
        private bool DegerAl(double km, out double solE, out double sagE)
        {
            solE = sagE = 0;
            for (int i = 0; i < Satirlar.Count - 1; i++)
            {
                DeverSatiri a = Satirlar[i], b = Satirlar[i + 1];
                if (km < a.Km || km >= b.Km) continue;
                double o = b.Km > a.Km ? (km - a.Km) / (b.Km - a.Km) : 0;
                if (Karayolu)
                {
                    solE = a.SolEgim + (b.SolEgim - a.SolEgim) * o;
                    sagE = a.SagEgim + (b.SagEgim - a.SagEgim) * o;
                }
                else
                {
                    double d = a.Dever + (b.Dever - a.Dever) * o;
                    solE = a.Yon == "ccw" ? -d : d;
                }
                return true;
            }
            return false;
        }

        // ---- etkileşim ----
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (double.IsNaN(_kmBas)) return;
            // Zooms around the km under the cursor: with window 0..1000 and cursor at 500,
            // wheel-up scales both sides by 0.8, giving 100..900.
            double km = X2Km(e.X), oran = e.Delta > 0 ? 0.8 : 1.25;
            _kmBas = km - (km - _kmBas) * oran; _kmSon = km + (_kmSon - km) * oran;
            Invalidate();
        }
        /// <summary>
        /// Left or middle button starts a pan; Focus is taken so the control receives wheel events.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); Focus(); if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle) { _surukle = e.Location; _surukleKm = _kmBas; } }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e); _fare = e.Location;
            if (_surukle.HasValue && !double.IsNaN(_kmBas))
            {
                double genislik = _kmSon - _kmBas;
                // Moving one full plot width to the right shifts the window left by its own width,
                // so the content follows the cursor while the width stays fixed.
                _kmBas = _surukleKm - (e.X - _surukle.Value.X) * genislik / CizimAlani.Width;
                _kmSon = _kmBas + genislik;
            }
            Invalidate();
        }
        /// <summary>
        /// Releasing any button ends the pan.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); _surukle = null; }
        /// <summary>
        /// Resets to the off-control sentinel so the next paint hides the cursor line and label.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); _fare = new Point(-1, -1); Invalidate(); }
        /// <summary>
        /// Double-click restores the full alignment extent.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e) { base.OnDoubleClick(e); TumunuGoster(); Invalidate(); }
    }
}
