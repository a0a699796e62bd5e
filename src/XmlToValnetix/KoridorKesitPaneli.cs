/*
 * Draws one corridor cross-section in a WinForms control and lets the user pan and zoom it.
 * Setting Kesit rebuilds the lower envelope from the section's parts and the cut/fill polygons
 * against the terrain, then asks for a repaint. OnPaint fits the view when flagged, then draws the
 * grid, fill areas, envelope, extra surface lines, terrain, typical section and text block in that
 * order. World X is offset from the axis and world Y is height above the project elevation. Ekran
 * and Dunya map between world and pixels through the shared scale and centre fields that the mouse
 * handlers change.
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
    /// <summary>Bir kazı-dolgu kesitini çizen kontrol: platform, şev, taban, arazi, alan dolgusu.</summary>
    [DesignerCategory("Code")]
    public class KoridorKesitPaneli : Control
    {
        /// <summary>
        /// Invariant culture keeps dot decimals in every label whatever the system locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private KoridorKesiti _kesit;
        /// <summary>
        /// World points of the lower envelope; the list is replaced rather than cleared and stays
        /// empty for an invalid section.
        /// </summary>
        private List<PointD> _taban = new List<PointD>();
        private readonly List<AlanParcasi> _alanlar = new List<AlanParcasi>();
        /// <summary>
        /// When true, the next paint recomputes scale and centre; it starts true so the first
        /// section is fitted.
        /// </summary>
        private bool _sigdir = true;
        /// <summary>
        /// _olcek is pixels per world unit; _merkezX/_merkezY is the world point shown at the
        /// control's centre.
        /// </summary>
        private double _olcek = 20, _merkezX, _merkezY;
        /// <summary>
        /// Drag anchor, moved on every mouse move so each pan step uses only the latest delta.
        /// </summary>
        private Point _surukleBasi;
        private bool _surukleniyor;

        public bool ParcaKodlari { get; set; } = true;
        public bool NoktaKodlari { get; set; } = true;
        public bool TipKesitGoster { get; set; } = true;
        public bool AraziGoster { get; set; } = true;
        public bool TabanGoster { get; set; } = true;
        public bool KaziDolgu { get; set; } = true;
        /// <summary>Kesit üzerine kesikli çizilen ek yüzey hatları.</summary>
        public List<KesitYuzeyHatti> YuzeyHatlari { get; set; } = new List<KesitYuzeyHatti>();

        public KoridorNesnesi Koridor { get; set; }
        /// <summary>
        /// When false, only the first assigned section is fitted, so zoom and pan survive stepping
        /// between sections.
        /// </summary>
        public bool HerKesitteSigdir { get; set; }

        /// <summary>Farenin bulunduğu noktanın (eksenden uzaklık, kot) bilgisi.</summary>
        public event Action<double, double> FareKonumu;

        public KoridorKesiti Kesit
        {
            get { return _kesit; }
            set
            {
                // Captured before the overwrite, so a change from null to a section always
                // triggers a fit.
                bool ilk = _kesit == null;
                _kesit = value;
                _alanlar.Clear();
                _taban = new List<PointD>();
                if (_kesit != null && _kesit.Gecerli)
                {
                    _taban = KoridorHesap.Zarf(_kesit.Parcalar().Select(p => p.Noktalar), false);
                    // Fills _alanlar with the cut and fill polygons; the two totals are discarded
                    // because the text block reads the section's own area values.
                    KoridorHesap.AlanHesapla(_kesit.Arazi, _taban, out _, out _, _alanlar);
                }
                if (ilk || HerKesitteSigdir) _sigdir = true;
                Invalidate();
            }
        }

        public KoridorKesitPaneli()
        {
            // Double buffering with full painting in WM_PAINT avoids flicker, and ResizeRedraw
            // repaints the whole control on resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
        }

        public void Sigdir() { _sigdir = true; Invalidate(); }

        private PointF Ekran(PointD p)
        {
            // Y is subtracted because screen Y grows downward; with scale 20, centre (0,0) and a
            // 400×300 control, world (1,2) maps to (220,110).
            return new PointF((float)(Width / 2.0 + (p.X - _merkezX) * _olcek), (float)(Height / 2.0 - (p.Y - _merkezY) * _olcek));
        }

        private PointD Dunya(Point p)
        {
            // Exact inverse of Ekran for the same scale, centre and size.
            return new PointD(_merkezX + (p.X - Width / 2.0) / _olcek, _merkezY - (p.Y - Height / 2.0) / _olcek);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            PointD m = Dunya(e.Location);
            // Each wheel notch scales by 1.25 or 0.8, clamped to 0.2–5000 pixels per unit.
            _olcek = Math.Max(0.2, Math.Min(5000, _olcek * (e.Delta > 0 ? 1.25 : 0.8)));
            // The centre is recomputed so the world point under the cursor stays under the cursor
            // after the zoom.
            _merkezX = m.X - (e.X - Width / 2.0) / _olcek;
            _merkezY = m.Y + (e.Y - Height / 2.0) / _olcek;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus lets the control receive later wheel messages.
            Focus();
            // Only left or middle button starts a pan; the right button does nothing here.
            if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Middle) return;
            _surukleniyor = true;
            _surukleBasi = e.Location;
            Cursor = Cursors.SizeAll;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_surukleniyor)
            {
                // X is subtracted and Y added so the drawing follows the cursor despite the
                // flipped Y axis.
                _merkezX -= (e.X - _surukleBasi.X) / _olcek;
                _merkezY += (e.Y - _surukleBasi.Y) / _olcek;
                _surukleBasi = e.Location;
                Invalidate();
            }
            if (_kesit == null || !_kesit.Gecerli) return;
            PointD d = Dunya(e.Location);
            // Adding ProjeKotu turns the relative world Y into an absolute elevation.
            FareKonumu?.Invoke(d.X, _kesit.ProjeKotu + d.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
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
            Graphics g = e.Graphics;

            if (_kesit == null || !_kesit.Gecerli)
            {
                TextRenderer.DrawText(g, _kesit == null ? "Kesit yok." : "Bu kilometrede kesit oluşmadı: " + _kesit.Hata,
                    Font, ClientRectangle, SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                return;
            }
            // Fitting waits until the control exceeds 40 pixels each way; until then the flag
            // stays set for a later paint.
            if (_sigdir && Width > 40 && Height > 40)
            {
                _sigdir = false;
                RectangleF c = TipKesitCizici.Kapsam(_kesit.Konumlar);
                if (_kesit.Arazi != null)
                {
                    // Terrain points more than 5 units beyond the typical section's widest side
                    // are ignored, so a long terrain line cannot shrink the section.
                    float yari = (float)Math.Max(Math.Abs(c.Left), Math.Abs(c.Right)) + 5;
                    foreach (PointD p in _kesit.Arazi.Where(p => Math.Abs(p.X) <= yari))
                        c = RectangleF.Union(c, new RectangleF((float)p.X, (float)p.Y, 0.01f, 0.01f));
                }
                // Leaves 120 and 90 pixels of margin; the floors of 1 and 0.5 prevent division by
                // zero. Example: 800×500 with a 20×5 extent gives min(34, 82) = 34.
                _olcek = Math.Max(0.2, Math.Min((Width - 120) / Math.Max(1f, c.Width), (Height - 90) / Math.Max(0.5, c.Height)));
                _merkezX = c.X + c.Width / 2.0;
                _merkezY = c.Y + c.Height / 2.0;
            }

            Izgara(g);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (KaziDolgu)
            {
                using (SolidBrush kazi = new SolidBrush(Color.FromArgb(70, Color.Red)))
                using (SolidBrush dolgu = new SolidBrush(Color.FromArgb(70, Color.LimeGreen)))
                    foreach (AlanParcasi p in _alanlar)
                        g.FillPolygon(p.Kazi ? kazi : dolgu, p.Koseler.Select(Ekran).ToArray());
            }

            if (TabanGoster && _taban.Count >= 2)
                using (Pen pen = new Pen(Color.MediumPurple, 1.2f) { DashStyle = DashStyle.Dash })
                    g.DrawLines(pen, _taban.Select(Ekran).ToArray());

            using (Font ince = new Font("Segoe UI", 7.5f))
                foreach (KesitYuzeyHatti h in YuzeyHatlari)
                {
                    using (Pen pen = new Pen(h.Renk, 1.6f) { DashStyle = DashStyle.DashDot })
                    using (SolidBrush br = new SolidBrush(h.Renk))
                    {
                        foreach (List<PointD> par in h.Parcalar)
                            g.DrawLines(pen, par.Select(Ekran).ToArray());
                        // The name label goes at the end of the part whose last point lies
                        // furthest right; with no parts nothing is written.
                        List<PointD> uc = h.Parcalar.OrderBy(p => p[p.Count - 1].X).LastOrDefault();
                        if (uc != null)
                        {
                            PointF u = Ekran(uc[uc.Count - 1]);
                            g.DrawString(h.Ad, ince, br, u.X + 3, u.Y - 7);
                        }
                    }
                }

            if (AraziGoster && _kesit.Arazi != null)
                using (Pen pen = new Pen(Color.SaddleBrown, 1.8f))
                    g.DrawLines(pen, _kesit.Arazi.Select(Ekran).ToArray());

            // The object returned by Kur is disposed right after the typical-section drawing, so
            // it only covers that call.
            if (TipKesitGoster)
                using (KodSetiStili.Kur(Koridor?.KodSeti))
                    TipKesitCizici.Ciz(g, ClientRectangle, _kesit.Konumlar, Ekran, new TipKesitCizimAyari
                    {
                        NoktaNo = false,
                        NoktaKodu = NoktaKodlari,
                        ParcaKodu = ParcaKodlari,
                        Sev = _kesit.Sev
                    });
            g.SmoothingMode = SmoothingMode.None;

            Bilgi(g);
        }

        private void Izgara(Graphics g)
        {
            // Picks the smallest of 1, 2, 5 or 10 times a power of ten that is at least the
            // target; a target of 3 gives 5.
            Func<double, double> adim = hedef =>
            {
                double us = Math.Pow(10, Math.Floor(Math.Log10(hedef)));
                return new[] { 1, 2, 5, 10 }.Select(l => l * us).First(m => m >= hedef);
            };
            // Aims for grid lines roughly 60 pixels apart at the current scale.
            double a = adim(60 / _olcek);
            // World coordinates of the bottom-left and top-right corners bound both loops.
            PointD sol = Dunya(new Point(0, Height)), sag = Dunya(new Point(Width, 0));
            using (Pen ince = new Pen(Color.FromArgb(232, 232, 232)))
            using (Font f = new Font("Segoe UI", 7.5f))
            {
                // Starts at the first multiple of the step at or right of the left edge.
                for (double x = Math.Ceiling(sol.X / a) * a; x <= sag.X; x += a)
                {
                    PointF p = Ekran(new PointD(x, 0));
                    g.DrawLine(ince, p.X, 0, p.X, Height);
                    g.DrawString(x.ToString("0.##", Inv), f, Brushes.Gray, p.X + 2, Height - 14);
                }
                double taban = _kesit.ProjeKotu;
                // Horizontal lines are placed at multiples of the step in absolute elevation, then
                // shifted back by ProjeKotu for drawing.
                for (double y = Math.Ceiling((taban + sol.Y) / a) * a; y <= taban + sag.Y; y += a)
                {
                    PointF p = Ekran(new PointD(0, y - taban));
                    g.DrawLine(ince, 0, p.Y, Width, p.Y);
                    g.DrawString(y.ToString("0.##", Inv), f, Brushes.Gray, 2, p.Y - 12);
                }
            }
        }

        private void Bilgi(Graphics g)
        {
            KoridorKesiti k = _kesit;
            List<string> satirlar = new List<string>
            {
                "Km " + GuzergahNesnesi.KmMetni(k.Km, 3) + "    Proje kotu " + k.ProjeKotu.ToString("0.000", Inv) +
                (double.IsNaN(k.EksenAraziKotu) ? "" : "    Arazi " + k.EksenAraziKotu.ToString("0.000", Inv)),
                "Platform: " + (k.Platform?.Ad ?? "-") + "    Şev: " + (k.Sev?.Ad ?? "(varsayılan)") +
                (k.DeverEgimi == null ? "" : "    Dever sol %" + k.DeverEgimi.Value.Sol.ToString("0.00", Inv) + " / sağ %" + k.DeverEgimi.Value.Sag.ToString("0.00", Inv)) +
                (Math.Abs(k.EksenKotFarki) > 1e-6 ? "    Eksen +" + k.EksenKotFarki.ToString("0.000", Inv) + " m" : "")
            };
            // Area values come from the section itself, not from the polygons in _alanlar.
            if (k.Arazi != null) satirlar.Add("Kazı " + k.KaziAlani.ToString("0.00", Inv) + " m²    Dolgu " + k.DolguAlani.ToString("0.00", Inv) + " m²");
            else satirlar.Add("Arazi yok: araziye bağlı noktalar yaklaşık.");
            if (k.Yaklasik && k.Arazi != null) satirlar.Add("Uyarı: kesikli oklu parçalar araziye ya da hedef parçaya ulaşamadı; yüzeye ve hacme katılmadı.");
            using (Font f = new Font("Segoe UI", 9))
            {
                float y = 6;
                foreach (string s in satirlar)
                {
                    // Lines starting with "Uyarı" are drawn in red so the warning stands out.
                    g.DrawString(s, f, s.StartsWith("Uyarı") ? Brushes.Firebrick : Brushes.Black, 8, y);
                    y += 17;
                }
            }
        }
    }
}
