/*
 * Produces a text listing of the alignment's horizontal geometry. It starts with the alignment
 * name, then begins a new line with the name at each line element and appends to it the data of
 * the arcs and spirals that follow. A running station starting at staStart is passed through the
 * three helpers, each of which returns the station after its element, so items are handled in
 * order.
 */
using System;
using System.Linq;
using System.Text;

namespace XmlToValnetix
{
    public static class LISIcerigi
    {
        public static string Duzenleyici(LandXML landXml, string dosyaAdi)
        {
            LandXMLAlignmentsAlignment alignment = landXml.Alignments.Alignment;

            StringBuilder aln = new StringBuilder(alignment.name).AppendLine();
            decimal guncelKm = alignment.staStart;
            foreach (var item in alignment.CoordGeom.Items)
            {
                if (item is LandXMLAlignmentsAlignmentCoordGeomLine)
                {
                    LandXMLAlignmentsAlignmentCoordGeomLine line = (LandXMLAlignmentsAlignmentCoordGeomLine)item;
                    aln.Append("\n" + alignment.name + " ");
                    guncelKm = LineYazdirALN(aln, line, guncelKm);

                }

                if (item is LandXMLAlignmentsAlignmentCoordGeomCurve)
                {
                    LandXMLAlignmentsAlignmentCoordGeomCurve curve = (LandXMLAlignmentsAlignmentCoordGeomCurve)item;
                    guncelKm = CurveYazdirALN(aln, curve, guncelKm);
                }

                if (item is LandXMLAlignmentsAlignmentCoordGeomSpiral)
                {
                    LandXMLAlignmentsAlignmentCoordGeomSpiral spiral = (LandXMLAlignmentsAlignmentCoordGeomSpiral)item;

                    guncelKm = SpiralYazdirALN(aln, spiral, guncelKm);
                }
            }

            return aln.ToString();
        }



        /// <summary>
        /// Line elements write nothing themselves, because the caller has already started the new
        /// output line; only the station advances.
        /// </summary>
        private static decimal LineYazdirALN(StringBuilder aln, LandXMLAlignmentsAlignmentCoordGeomLine line, decimal guncelKm)
        {

            return guncelKm + line.length;
        }

        private static decimal CurveYazdirALN(StringBuilder aln, LandXMLAlignmentsAlignmentCoordGeomCurve curve, decimal guncelKm)
        {
            // Any rot other than ccw is written as SAĞ.
            string yon = curve.rot == "ccw" ? "SOL" : "SAĞ";

            // Fields: start station, start coordinates with the second token first, radius,
            // direction, end station and end coordinates, each followed by a space.
            aln.Append(Convert.ToString(guncelKm) + " " + Convert.ToString(curve.Start.Split()[1]) + " " + Convert.ToString(curve.Start.Split()[0]) + " "
             + Convert.ToString(curve.radius) + " " + yon + "  " + Convert.ToString(guncelKm + curve.length) + " " + Convert.ToString(curve.End.Split()[1]) + " " +
                         Convert.ToString(curve.End.Split()[0]) + " ");
            return guncelKm + curve.length;
        }

        /// <summary>
        /// Writes one point per spiral: the end on the tangent side (the INF radius), or, when both
        /// radii are finite, the end with the larger radius. Each point is written with its
        /// station, its coordinates in swapped order, and the spiral length. Example: radiusStart
        /// 800 and radiusEnd 400 write the start point.
        /// </summary>
        private static decimal SpiralYazdirALN(StringBuilder aln, LandXMLAlignmentsAlignmentCoordGeomSpiral spiral, decimal guncelKm)
        {
            if (spiral.radiusStart.ToUpper() == "INF")
            {
                aln.Append(Convert.ToString(guncelKm) + " " + Convert.ToString(spiral.Start.Split()[1]) + " " + Convert.ToString(spiral.Start.Split()[0]) + " " +
                    Convert.ToString(spiral.length) + " ");
            }
            else if (spiral.radiusEnd.ToUpper() == "INF")
            {
                aln.Append(Convert.ToString(guncelKm + spiral.length) + " " + Convert.ToString(spiral.End.Split()[1]) + " " +
                     Convert.ToString(spiral.End.Split()[0]) + " " + Convert.ToString(spiral.length) + " ");
            }
            else if (Convert.ToDecimal(spiral.radiusStart) >= Convert.ToDecimal(spiral.radiusEnd))
            {
                aln.Append(Convert.ToString(guncelKm) + " " + Convert.ToString(spiral.Start.Split()[1]) + " " +
                    Convert.ToString(spiral.Start.Split()[0]) + " " + Convert.ToString(spiral.length) + " ");
            }
            else
            {
                aln.Append(Convert.ToString(guncelKm + spiral.length) + " " + Convert.ToString(spiral.End.Split()[1]) + " " +
                    Convert.ToString(spiral.End.Split()[0]) + " " + Convert.ToString(spiral.length) + " ");
            }

            return guncelKm + spiral.length;

        }

    }
}
