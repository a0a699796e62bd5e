/*
 * Draws and hit-tests a filled polygon whose corners are world {x, y} pairs. Visibility uses the
 * corners' bounding box. Drawing maps each corner to the screen and fills the shape with an
 * opacity derived from Saydamlik. Picking accepts a point that is inside by ray crossing or within
 * tolerance of any edge, including the closing edge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>Dolu çokgen (tarama) parçası: profil görünümünde kazı/dolgu alanı, kesit paftalarında malzeme dolgusu.</summary>
    public class TaramaParcasi : CizimNesnesi
    {
        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Tarama";

        /// <summary>Çokgenin köşeleri {x, y}; son köşe ilkine kapanır.</summary>
        [Browsable(false)]
        public List<double[]> Koseler { get; } = new List<double[]>();

        /// <summary>Saydamlık yüzdesi: 0 opak, 100 görünmez.</summary>
        [DisplayName("Saydamlık (%)")]
        public int Saydamlik { get; set; }

        public override bool EkranKutusundaOlabilir(CizimGorunum gorunum, int panelGenislik, int panelYukseklik, RectangleF kutu)
        {
            // With no corners the Min/Max calls below would throw on an empty sequence, so an
            // empty polygon counts as off screen.
            if (Koseler.Count == 0) return false;
            return DunyaKutusuDegiyor(gorunum, panelGenislik, panelYukseklik, kutu,
                Koseler.Min(k => k[0]), Koseler.Min(k => k[1]), Koseler.Max(k => k[0]), Koseler.Max(k => k[1]));
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            // Fewer than three corners enclose no area, so nothing is drawn, not even the
            // selection outline.
            if (Koseler.Count < 3) return;
            PointF[] ekran = Koseler.Select(k => gorunum.DunyadanEkrana(k[0], k[1], panelGenislik, panelYukseklik)).ToArray();
            Color renk = Secili ? Color.DodgerBlue : CizimRengi(Color.Gray);
            // Saydamlik is clamped to 0..100 and inverted into alpha: 30 gives round(255 * 70 /
            // 100) = 179, and 100 gives 0, which skips the fill.
            int opaklik = (int)Math.Round(255 * (100 - Math.Max(0, Math.Min(100, Saydamlik))) / 100.0);
            if (opaklik > 0)
                using (var firca = new SolidBrush(Color.FromArgb(opaklik, renk)))
                    grafik.FillPolygon(firca, ekran);
            if (Secili)
                using (var kalem = new Pen(renk, 1.5f))
                    grafik.DrawPolygon(kalem, ekran);
        }

        /// <summary>Nokta çokgenin içinde mi (ışın yöntemi).</summary>
        public bool IcindeMi(PointF nokta)
        {
            bool icinde = false;
            // j trails i by one and starts at the last corner, so every edge is tested, including
            // last-to-first. Each edge that straddles the point's Y with its crossing to the right
            // of the point toggles the result, so an odd count means inside. The straddle test
            // also keeps b[1] - a[1] non-zero in the division.
            for (int i = 0, j = Koseler.Count - 1; i < Koseler.Count; j = i++)
            {
                double[] a = Koseler[i], b = Koseler[j];
                if ((a[1] > nokta.Y) != (b[1] > nokta.Y) &&
                    nokta.X < (b[0] - a[0]) * (nokta.Y - a[1]) / (b[1] - a[1]) + a[0])
                    icinde = !icinde;
            }
            return icinde;
        }

        /// <summary>İçindeki ya da kenarına tolerans kadar yakın nokta isabettir.</summary>
        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            if (IcindeMi(dunyaNoktasi)) return true;
            for (int i = 0, j = Koseler.Count - 1; i < Koseler.Count; j = i++)
            {
                double[] a = Koseler[j], b = Koseler[i];
                if (GeometriIslemleri.NoktaParcaUzakligi(dunyaNoktasi.X, dunyaNoktasi.Y, a[0], a[1], b[0], b[1]) <= toleransDunya) return true;
            }
            return false;
        }
    }
}
