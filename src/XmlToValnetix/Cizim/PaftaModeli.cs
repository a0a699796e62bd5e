/*
 * Collects one sheet's drawing as fills, polylines and text in mm, with helpers for lines, closed
 * rectangles and labels; fills have no helper and are added directly to Dolgular.
 */
using System.Collections.Generic;
using System.Drawing;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Bir sayfanın çizimi: dolgular, çizgiler ve yazılar. Birim: mm.
    /// </summary>
    public class Pafta
    {
        public double Genislik;
        public double Yukseklik;
        public int No;
        public int Toplam;
        /// <summary>Sayfaya ait km değerleri.</summary>
        public List<double> Kilometreler = new List<double>();
        /// <summary>
        /// The list references cannot be replaced, but their contents can be changed freely.
        /// </summary>
        public readonly List<PaftaDolgu> Dolgular = new List<PaftaDolgu>();
        public readonly List<PaftaCizgi> Cizgiler = new List<PaftaCizgi>();
        public readonly List<PaftaYazi> Yazilar = new List<PaftaYazi>();

        public void Cizgi(Color renk, double kalinlik, params PointD[] noktalar)
        {
            // The points are copied into a new list, so later changes to the caller's array do not
            // affect the line.
            Cizgiler.Add(new PaftaCizgi { Renk = renk, KalinlikMm = kalinlik, Noktalar = new List<PointD>(noktalar) });
        }

        public void Dikdortgen(double x0, double y0, double x1, double y1, Color renk, double kalinlik)
        {
            // Corners go in order around the rectangle, and Kapali marks the outline as closed.
            Cizgiler.Add(new PaftaCizgi
            {
                Renk = renk,
                KalinlikMm = kalinlik,
                Kapali = true,
                Noktalar = new List<PointD> { new PointD(x0, y0), new PointD(x1, y0), new PointD(x1, y1), new PointD(x0, y1) }
            });
        }

        public void Yazi(string metin, double x, double y, double mm,
            YatayHizalama yatay = YatayHizalama.Sol, DikeyHizalama dikey = DikeyHizalama.Alt, double aci = 0, bool kalin = false, Color? renk = null)
        {
            // Null or empty text adds nothing.
            if (string.IsNullOrEmpty(metin)) return;
            // A missing colour falls back to black.
            Yazilar.Add(new PaftaYazi { Metin = metin, X = x, Y = y, YukseklikMm = mm, Yatay = yatay, Dikey = dikey, Aci = aci, Kalin = kalin, Renk = renk ?? Color.Black });
        }
    }

    public class PaftaDolgu
    {
        public Color Renk;
        public List<PointD> Noktalar = new List<PointD>();
    }

    public class PaftaCizgi
    {
        public List<PointD> Noktalar = new List<PointD>();
        public bool Kesikli;
        public bool Kapali;
        public Color Renk = Color.Black;
        /// <summary>
        /// Lines default to 0.18 mm thickness and black unless set.
        /// </summary>
        public double KalinlikMm = 0.18;
    }

    public class PaftaYazi
    {
        public string Metin;
        public double X;
        public double Y;
        public double YukseklikMm;
        public YatayHizalama Yatay;
        public DikeyHizalama Dikey = DikeyHizalama.Alt;
        public double Aci;
        public bool Kalin;
        public Color Renk = Color.Black;
    }
}
