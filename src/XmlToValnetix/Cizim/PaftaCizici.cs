/*
 * Scales a sheet (Pafta) to fit inside a target rectangle on a GDI+ Graphics, keeping its aspect
 * ratio and centring it. It then paints a white background, filled polygons, strokes and rotated
 * text in that order, so later layers cover earlier ones. Every point passes through the local Wy
 * mapping, which flips Y because sheet coordinates grow upward while GDI+ grows downward.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>Enkesit paftası geometrisini WinForms grafiğine çizer.</summary>
    public static class PaftaCizici
    {
        public static void Ciz(Graphics g, Pafta p, RectangleF hedef)
        {
            // The scale follows the tighter axis: a 400x200 sheet in an 800x600 target gives
            // min(2, 3) = 2, so it draws at 800x400 and ox/oy leave 100 px above and below.
            float olcek = (float)Math.Min(hedef.Width / p.Genislik, hedef.Height / p.Yukseklik);
            float ox = hedef.X + (hedef.Width - (float)p.Genislik * olcek) / 2f;
            float oy = hedef.Y + (hedef.Height - (float)p.Yukseklik * olcek) / 2f;
            PointF Wy(PointD q) => new PointF(ox + (float)q.X * olcek, oy + (float)(p.Yukseklik - q.Y) * olcek);

            g.FillRectangle(Brushes.White, ox, oy, (float)p.Genislik * olcek, (float)p.Yukseklik * olcek);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            foreach (var d in p.Dolgular.Where(d => d.Noktalar.Count >= 3))
                using (var f = new SolidBrush(d.Renk))
                    g.FillPolygon(f, d.Noktalar.Select(Wy).ToArray());

            foreach (var c in p.Cizgiler.Where(c => c.Noktalar.Count >= 2))
                using (var kalem = new Pen(c.Renk, Math.Max(0.5f, (float)c.KalinlikMm * olcek)))
                {
                    if (c.Kesikli) kalem.DashStyle = DashStyle.DashDot;
                    var pts = c.Noktalar.Select(Wy).ToArray();
                    if (c.Kapali) g.DrawPolygon(kalem, pts);
                    else g.DrawLines(kalem, pts);
                }

            foreach (var y in p.Yazilar)
            {
                float fs = (float)y.YukseklikMm * olcek;
                // Text whose scaled height is under 2.5 px is not drawn.
                if (fs < 2.5f) continue;
                using (var font = new Font("Arial", fs, y.Kalin ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
                using (var br = new SolidBrush(y.Renk))
                {
                    var boyut = g.MeasureString(y.Metin, font, PointF.Empty, StringFormat.GenericTypographic);
                    float sol = y.Yatay == Cizim.YatayHizalama.Orta ? -boyut.Width / 2f
                                : y.Yatay == Cizim.YatayHizalama.Sag ? -boyut.Width : 0f;
                    // Offsets are fractions of the pixel size fs; at fs = 20 they are -3.6, -11 or
                    // -18.4 px.
                    float ust = y.Dikey == Cizim.DikeyHizalama.Ust ? -fs * 0.18f
                                : y.Dikey == Cizim.DikeyHizalama.Orta ? -fs * 0.55f : -fs * 0.92f;
                    var sonu = Wy(new PointD(y.X, y.Y));
                    // Save/Restore keeps this text's translate and rotate from carrying over to
                    // the next text; the angle is negated because GDI+ rotates clockwise on a
                    // Y-down surface.
                    var onceki = g.Save();
                    g.TranslateTransform(sonu.X, sonu.Y);
                    g.RotateTransform((float)-y.Aci);
                    g.DrawString(y.Metin, font, br, sol, ust, StringFormat.GenericTypographic);
                    g.Restore(onceki);
                }
            }
        }
    }
}
