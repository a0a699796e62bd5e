/*
 * Computes a value for a given station by walking the alignment elements with a running station
 * that starts at staStart and grows by each element length. When the station lies strictly inside
 * an element, the value comes from that element's radius through sapmaHesabi, negated for "ccw"
 * rotation; lines set it to zero. Otherwise the value stays 0 unless another element set it.
 */
using Common;
using System;

namespace XmlToValnetix
{
    public static class EKSENkaydir
    {
        public static double eksenkaydirGetir(LandXML landXml, decimal kilometre)
        {
            var alignment = landXml.Alignments.Alignment;

            decimal guncelKm = alignment.staStart;
            decimal kmdegeri;

            kmdegeri = 0;
            double deger = 0;
            kmdegeri = kilometre;
            foreach (var geom in alignment.CoordGeom.Items)
            {
                switch (geom)
                {
                    case LandXMLAlignmentsAlignmentCoordGeomLine line:
                        double length = System.Convert.ToDouble(line.length);
                        // The test is strict at both ends, so a station exactly at an element's
                        // start or end matches no element.
                        if ((kmdegeri - guncelKm) > 0 && (kmdegeri - guncelKm) < System.Convert.ToDecimal(length))
                        {
                            deger = 0;
                        }

                        guncelKm += line.length;
                        break;
                    case LandXMLAlignmentsAlignmentCoordGeomCurve curve:
                        double length1 = System.Convert.ToDouble(curve.length);
                        double radius = System.Convert.ToDouble(curve.radius);
                        if ((kmdegeri - guncelKm) > 0 && (kmdegeri - guncelKm) < System.Convert.ToDecimal(length1))
                        {
                            // Only "cw" and "ccw" set a value; any other rot leaves deger as it
                            // was.
                            if (curve.rot == "cw")
                            {
                                deger = sapmaHesabi(radius);
                            }
                            if (curve.rot == "ccw")
                            {
                                deger = sapmaHesabi(radius) * -1;
                            }
                        }

                        guncelKm += curve.length;
                        break;
                    case LandXMLAlignmentsAlignmentCoordGeomSpiral spiral:
                        var tekilts = spiral.rot;
                        double length2 = System.Convert.ToDouble(spiral.length);
                        // A spiral with two finite radii sets no value.
                        if (spiral.radiusStart.ToUpper() == "INF")
                        {
                            // This product divided by the distance s from the infinite end gives
                            // the radius at s.
                            double type2Radius = System.Convert.ToDouble(spiral.radiusEnd) * length2;
                            if ((kmdegeri - guncelKm) > 0 && (kmdegeri - guncelKm) < System.Convert.ToDecimal(length2))
                            {
                                double kmkontrol = System.Convert.ToDouble(kmdegeri - guncelKm);
                                // For example, with radiusEnd 400 and length 100: at s = 50 the
                                // radius is 40000 / 50 = 800, giving 0; at s = 80 it is 500,
                                // giving 0.1125.
                                deger = sapmaHesabi(type2Radius / kmkontrol);
                                if (tekilts == "ccw")
                                {
                                    deger *= -1;
                                }
                            }
                        }
                        if (spiral.radiusEnd.ToUpper() == "INF")
                        {
                            double type1Radius = System.Convert.ToDouble(spiral.radiusStart) * length2;
                            if ((kmdegeri - guncelKm) > 0 && (kmdegeri - guncelKm) < System.Convert.ToDecimal(length2))
                            {
                                // Here the infinite end is the spiral's end, so the distance is
                                // measured back from it: length − s.
                                double bak = length2 - System.Convert.ToDouble(kmdegeri - guncelKm);
                                deger = sapmaHesabi(type1Radius / bak);
                                if (tekilts == "ccw")
                                {
                                    deger *= -1;
                                }
                            }
                        }

                        guncelKm += spiral.length;
                        break;
                    default:
                        break;
                }
            }
            return deger;
        }

        /// <summary>
        /// The result is piecewise linear: 0 at 800 or more, rising by 0.0375 per 100 below 800,
        /// and 0.15 below 400. The bands meet at 700, 600, 500 and 400; e.g. 650 gives 0.000375 ×
        /// 50 + 0.0375 = 0.05625.
        /// </summary>
        private static double sapmaHesabi(double radius)
        {
            double deger = 0;
            if (radius >= 800)
            { deger = (0.0); }
            if (radius >= 700 && radius < 800)
            { deger = ((0.000375) * (800 - System.Convert.ToDouble(radius))); }
            if (radius >= 600 && radius < 700)
            { deger = ((0.000375) * (700 - System.Convert.ToDouble(radius)) + 0.0375); }
            if (radius >= 500 && radius < 600)
            { deger = ((0.000375) * (600 - System.Convert.ToDouble(radius)) + (0.075)); }
            if (radius >= 400 && radius < 500)
            { deger = ((0.000375) * (500 - System.Convert.ToDouble(radius)) + (0.1125)); }
            // NaN matches no band and returns 0; negative radii land here.
            if (radius < 400) { deger = (0.15); }

            return deger;
        }
    }
}
