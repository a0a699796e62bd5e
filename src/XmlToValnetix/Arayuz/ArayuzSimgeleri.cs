/*
 * Supplies 16×16 icons drawn in code, plus plain data types for a tree of nodes with columns, rows
 * and commands. Klasor and Cizim draw their bitmap on first access and return the same instance
 * afterwards. Uyarili overlays a warning mark on any image and keeps one result per source image.
 * Nodes carry delegates for double-clicks, menus and row lists; menus are built from
 * AracAlaniKomutu items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace XmlToValnetix.Arayuz
{
    public static class AracAlaniSimgeleri
    {
        private static Bitmap _klasor;
        private static Bitmap _cizim;

        /// <summary>
        /// The `??` assignment draws on the first read only, so every caller shares one bitmap.
        /// </summary>
        public static Bitmap Klasor { get { return _klasor ?? (_klasor = KlasorCiz()); } }
        public static Bitmap Cizim { get { return _cizim ?? (_cizim = CizimCiz()); } }

        /// <summary>
        /// Keys are Image instances, so two equal-looking images each get their own overlay.
        /// </summary>
        private static readonly Dictionary<Image, Bitmap> UyariliSimgeler = new Dictionary<Image, Bitmap>();
        /// <summary>
        /// Returns a cached 16×16 copy of simge with a yellow triangle in the lower right. Repeat
        /// calls with the same image return the same bitmap.
        /// </summary>
        public static Bitmap Uyarili(Image simge)
        {
            Bitmap sonuc;
            if (UyariliSimgeler.TryGetValue(simge, out sonuc)) return sonuc;
            sonuc = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(sonuc))
            {
                // The source is scaled into the full 16×16 area before the mark is drawn over it.
                g.DrawImage(simge, 0, 0, 16, 16);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The triangle runs from (11.5, 6.5) to the bottom edge at y 15.5, spanning x 7 to
                // 16. Its right corner sits on the bitmap's edge.
                PointF[] ust = { new PointF(11.5f, 6.5f), new PointF(16, 15.5f), new PointF(7, 15.5f) };
                using (SolidBrush dolgu = new SolidBrush(Color.FromArgb(255, 205, 0)))
                using (Pen kenar = new Pen(Color.FromArgb(150, 100, 0)))
                {
                    g.FillPolygon(dolgu, ust);
                    g.DrawPolygon(kenar, ust);
                }
                // Anti-aliasing is switched off so the 1-pixel marks below stay sharp instead of
                // blurred.
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                // The bar covers pixels y 9 to 11 and the dot covers y 13, with a one-pixel gap at
                // y 12.
                g.FillRectangle(Brushes.Black, 11, 9, 1, 3);
                g.FillRectangle(Brushes.Black, 11, 13, 1, 1);
            }
            UyariliSimgeler[simge] = sonuc;
            return sonuc;
        }

        private static Bitmap KlasorCiz()
        {
            Bitmap b = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(b))
            using (SolidBrush koyu = new SolidBrush(Color.FromArgb(224, 170, 50)))
            using (SolidBrush acik = new SolidBrush(Color.FromArgb(250, 205, 90)))
            using (Pen kenar = new Pen(Color.FromArgb(180, 125, 20)))
            {
                // The 6×2 tab at y 3 sticks out above the body, which starts at y 4.
                g.FillRectangle(koyu, 1, 3, 6, 2);
                g.FillRectangle(koyu, 1, 4, 14, 10);
                // The lighter fill starts at y 6, so a two-pixel darker strip shows at the top of
                // the body.
                g.FillRectangle(acik, 1, 6, 14, 8);
                g.DrawRectangle(kenar, 1, 4, 14, 10);
            }
            return b;
        }

        private static Bitmap CizimCiz()
        {
            Bitmap b = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(b))
            using (Pen kalem = new Pen(Color.FromArgb(32, 64, 112)))
            using (Pen ibre = new Pen(Color.FromArgb(205, 55, 40), 1.4f))
            {
                g.FillRectangle(Brushes.White, 2, 1, 12, 14);
                // The outline is one pixel narrower and shorter than the fill because
                // DrawRectangle covers width + 1 pixels.
                g.DrawRectangle(kalem, 2, 1, 11, 13);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                PointF[] p = { new PointF(4, 12), new PointF(7, 7), new PointF(9, 9), new PointF(12, 4) };
                g.DrawLines(ibre, p);
            }
            return b;
        }
    }

    public sealed class AracAlaniSutunu
    {
        public string Baslik;
        public int Genislik;
        public bool SagaYasli;
        /// <summary>
        /// Turns one row object into the text shown in this column.
        /// </summary>
        public Func<object, string> Deger;

        public AracAlaniSutunu(string baslik, int genislik, Func<object, string> deger, bool sagaYasli = false)
        {
            Baslik = baslik;
            Genislik = genislik;
            Deger = deger;
            SagaYasli = sagaYasli;
        }
    }

    public class AracAlaniKomutu
    {
        public string Metin;
        public string Grup;
        public Action Eylem;
        public bool? Isaretli;
        public bool Kalin;
        public bool Etkin = true;
        /// <summary>
        /// Builds a new instance on each read, with no text or action and Etkin left true.
        /// </summary>
        public static AracAlaniKomutu Ayrac { get { return new AracAlaniKomutu(); } }

        public AracAlaniKomutu() { }
        public AracAlaniKomutu(string metin, Action eylem, bool etkin = true)
        {
            Metin = metin;
            Eylem = eylem;
            // A command without an action is always disabled, even when etkin is true.
            Etkin = etkin && eylem != null;
        }
    }

    public sealed class AracAlaniDugumu
    {
        public readonly List<AracAlaniDugumu> Altlar = new List<AracAlaniDugumu>();
        public string Anahtar;
        public string Metin;
        public Image Simge;
        public string Aciklama;
        public bool Kalin;
        public bool Acik;
        public bool Hazir = true;
        public object Nesne;
        public string Uyari;
        public Action CiftTik;
        public Func<IEnumerable<AracAlaniKomutu>> Menu;
        public List<AracAlaniSutunu> Sutunlar;
        public Func<System.Collections.IList> Satirlar;
        public Action<IList<object>> SatirCiftTik;
        public Func<IList<object>, IEnumerable<AracAlaniKomutu>> SatirMenusu;

        public AracAlaniDugumu(string metin, Image simge = null)
        {
            Metin = metin;
            Simge = simge;
        }

        /// <summary>
        /// Returns the child rather than this node, so calls can be chained onto the new child.
        /// </summary>
        public AracAlaniDugumu Ekle(AracAlaniDugumu alt)
        {
            Altlar.Add(alt);
            return alt;
        }

        /// <summary>
        /// Adds a child with Hazir false and the given description, then returns that child.
        /// </summary>
        public AracAlaniDugumu Yakinda(string metin, Image simge = null, string aciklama = null)
        {
            return Ekle(new AracAlaniDugumu(metin, simge) { Hazir = false, Aciklama = aciklama });
        }
    }
}
