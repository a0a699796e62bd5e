/*
 * Builds the text of an alignment listing from a parsed LandXML alignment. Duzenleyici writes a
 * header line, then walks the coordinate geometry items in order. It passes each line, curve or
 * spiral to its writer with a running station that starts at staStart. Each writer appends one
 * record at that station and returns the station advanced by the element length. A closing record
 * places the final station at the end point of the last item.
 */
using Common;
using System.Linq;
using System.Text;

namespace XmlToValnetix
{
    public static class ALNIcerigi
    {
        public static string Duzenleyici(LandXML landXml, string dosyaAdi)
        {
            // PadLeft pads with '0' to at least 16 characters and never truncates, so a longer
            // file name widens the header field.
            string valnetixAd = dosyaAdi.PadLeft(16, '0');

            var alignment = landXml.Alignments.Alignment;

            StringBuilder aln = new StringBuilder("*41....+" + valnetixAd + " 42....+00000000HZALIGNM 43....+00000000STACOORD ").AppendLine();
            decimal guncelKm = alignment.staStart;

            // Items of any other type write nothing and do not advance the station.
            foreach (var geom in alignment.CoordGeom.Items)
            {
                switch (geom)
                {
                    case LandXMLAlignmentsAlignmentCoordGeomLine line:
                        guncelKm = LineYazdirALN(aln, line, guncelKm);
                        break;
                    case LandXMLAlignmentsAlignmentCoordGeomCurve curve:
                        guncelKm = CurveYazdirALN(aln, curve, guncelKm);
                        break;
                    case LandXMLAlignmentsAlignmentCoordGeomSpiral spiral:
                        guncelKm = SpiralYazdirALN(aln, spiral, guncelKm);
                        break;
                    default:
                        break;
                }
            }

            // Last throws on an empty item list. If the last item is none of the three known
            // types, sonY and sonX stay empty and the Convert.ToDecimal calls below throw.
            object son = alignment.CoordGeom.Items.Last();
            var sonY = string.Empty;
            var sonX = string.Empty;

            switch (son)
            {
                case LandXMLAlignmentsAlignmentCoordGeomLine _line:
                    // Split with no arguments breaks the End text on whitespace. The second token
                    // goes to field 81 and the first to field 82, the same order the element
                    // records use for Start.
                    sonY = _line.End.Split()[1];
                    sonX = _line.End.Split()[0];
                    break;

                case LandXMLAlignmentsAlignmentCoordGeomCurve _curve:
                    sonY = _curve.End.Split()[1];
                    sonX = _curve.End.Split()[0];
                    break;

                case LandXMLAlignmentsAlignmentCoordGeomSpiral _spiral:
                    sonY = _spiral.End.Split()[1];
                    sonX = _spiral.End.Split()[0];
                    break;

                default:
                    break;
            }

            // Only this closing record takes its sign from the station value; the element records
            // always write '+'.
            var xi = "+";
            if (guncelKm < 0)
                xi = "-";

            // The closing station is staStart plus every element length, e.g. 1000 plus lengths
            // 150 and 200 gives 1350.
            aln.AppendLine("*11...." + xi + guncelKm.SifirDolgusu()
                + " 71....+0000000000000EOP 72....+0000000000000NON 73....+0000000000000000 81..10+"
                + System.Convert.ToDecimal(sonY).SifirDolgusu() + " 82..10+"
                + System.Convert.ToDecimal(sonX).SifirDolgusu() + " ");

            return aln.ToString();
        }

        private static decimal LineYazdirALN(StringBuilder aln, LandXMLAlignmentsAlignmentCoordGeomLine line, decimal guncelKm)
        {
            aln.AppendLine("*11....+" + guncelKm.SifirDolgusu()
                + " 71....+00000000STRAIGHT 72....+0000000000000NON 73....+0000000000000000 81..10+"
                + System.Convert.ToDecimal(line.Start.Split()[1]).SifirDolgusu() + " 82..10+"
                + System.Convert.ToDecimal(line.Start.Split()[0]).SifirDolgusu() + " ");

            return guncelKm + line.length;
        }

        private static decimal CurveYazdirALN(StringBuilder aln, LandXMLAlignmentsAlignmentCoordGeomCurve curve, decimal guncelKm)
        {
            var tekilIs = "+";
            // Only rot exactly "ccw" makes the radius negative; "cw" or any other value keeps '+'.
            if (curve.rot == "ccw")
                tekilIs = "-";

            aln.AppendLine("*11...." + "+" + guncelKm.SifirDolgusu()
                + " 71....+00000000000CURVE 72...." + tekilIs + System.Convert.ToDecimal(curve.radius).SifirDolgusu()
                + " 73....+0000000000000000 81..10+" + System.Convert.ToDecimal(curve.Start.Split()[1]).SifirDolgusu()
                + " 82..10+" + System.Convert.ToDecimal(curve.Start.Split()[0]).SifirDolgusu() + " ");

            return guncelKm + curve.length;
        }

        private static decimal SpiralYazdirALN(StringBuilder aln, LandXMLAlignmentsAlignmentCoordGeomSpiral spiral, decimal guncelKm)
        {
            var tekilIs = "+";
            if (spiral.rot == "ccw")
                tekilIs = "-";

            // The "INF" test ignores case. A spiral leaving an infinite radius is written as
            // SPIRIN, with sqrt(radiusEnd × length) in place of a radius, e.g. radiusEnd 400 and
            // length 100 give sqrt(40000) = 200.
            if (spiral.radiusStart.ToUpper() == "INF")
            {
                double type2Radius = System.Math.Sqrt(System.Convert.ToDouble(System.Convert.ToDecimal(spiral.radiusEnd) * spiral.length));

                aln.AppendLine("*11...." + "+" + guncelKm.SifirDolgusu()
                + " 71....+0000000000SPIRIN 72...." + tekilIs + type2Radius.SifirDolgusu()
                + " 73....+0000000000000000 81..10+" + System.Convert.ToDecimal(spiral.Start.Split()[1]).SifirDolgusu()
                + " 82..10+" + System.Convert.ToDecimal(spiral.Start.Split()[0]).SifirDolgusu() + " ");
            }
            else if (spiral.radiusEnd.ToUpper() == "INF")
            {
                // Mirror case ending at an infinite radius: SPIROUT with sqrt(radiusStart ×
                // length).
                double type1Radius = System.Math.Sqrt(System.Convert.ToDouble(System.Convert.ToDecimal(spiral.radiusStart) * spiral.length));

                aln.AppendLine("*11...." + "+" + guncelKm.SifirDolgusu()
                + " 71....+000000000SPIROUT 72...." + tekilIs + type1Radius.SifirDolgusu()
                + " 73....+0000000000000000 81..10+" + System.Convert.ToDecimal(spiral.Start.Split()[1]).SifirDolgusu()
                + " 82..10+" + System.Convert.ToDecimal(spiral.Start.Split()[0]).SifirDolgusu() + " ");
            }
            else if (System.Convert.ToDecimal(spiral.radiusStart) >= System.Convert.ToDecimal(spiral.radiusEnd))
            {
                // Both radii are finite and the start radius is at least the end radius, e.g. 800
                // down to 400. This is written as CURVEIN, with the end radius in an extra field
                // 74.
                aln.AppendLine("*11...." + "+" + guncelKm.SifirDolgusu()
                + " 71....+000000000CURVEIN 72...." + tekilIs + System.Convert.ToDecimal(spiral.radiusStart).SifirDolgusu()
                + " 73....+0000000000000000 74...." + tekilIs + System.Convert.ToDecimal(spiral.radiusEnd).SifirDolgusu()
                + " 81..10+" + System.Convert.ToDecimal(spiral.Start.Split()[1]).SifirDolgusu()
                + " 82..10+" + System.Convert.ToDecimal(spiral.Start.Split()[0]).SifirDolgusu() + " ");
            }
            else
            {
                // Start radius smaller than end radius, e.g. 400 up to 800, is written as
                // CURVEOUT.
                aln.AppendLine("*11...." + "+" + guncelKm.SifirDolgusu()
                + " 71....+00000000CURVEOUT 72...." + tekilIs + System.Convert.ToDecimal(spiral.radiusStart).SifirDolgusu()
                + " 73....+0000000000000000 74...." + tekilIs + System.Convert.ToDecimal(spiral.radiusEnd).SifirDolgusu()
                + " 81..10+" + System.Convert.ToDecimal(spiral.Start.Split()[1]).SifirDolgusu()
                + " 82..10+" + System.Convert.ToDecimal(spiral.Start.Split()[0]).SifirDolgusu() + " ");
            }

            return guncelKm + spiral.length;
        }

    }
}
