/*
 * Projects surveyed points onto a LandXML alignment. For each point that falls beside an element,
 * it writes the station in kilometres, the offset and the elevation difference in thousandths, and
 * the point number. OfsetVeKotGetir walks the alignment's lines, circular curves and spirals in
 * order and carries a running start station that each element's length advances. Every point is
 * tested against every element, so a point can be reported once for each element whose window it
 * passes. Spiral positions come from inverting the series in Spiral_X_Hesapla and Spiral_Y_Hesapla
 * with the bisection in ofset_L_hesapla.
 */
using Common.Modeller;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace XmlToValnetix
{
    public static class OfsetVeKoticerigi
    {
        /// <summary>
        /// Each ncndata row must hold point number, X, Y and elevation at indices 0 to 3, and empty
        /// rows are skipped. Coordinate strings in the LandXML elements are split on whitespace,
        /// with the second token used as X and the first as Y.
        /// </summary>
        public static string OfsetVeKotGetir(LandXML landXml, List<Array> ncndata)
        {
            LandXMLAlignmentsAlignment align1 = landXml.Alignments.Alignment;
            // Running start station of the current element; it advances after every element,
            // including spirals that report no point.
            decimal align1start = align1.staStart;

            string noktaNo;
            double ong, agn, sol, sag, noktaX, noktaY;
            decimal line;
            StringBuilder sb = new StringBuilder();
            double xbil = 0;

            foreach (object item in ((object[])align1.CoordGeom.Items))
            {

                if (item is LandXMLAlignmentsAlignmentCoordGeomLine)
                {
                    LandXMLAlignmentsAlignmentCoordGeomLine item2 = (LandXMLAlignmentsAlignmentCoordGeomLine)item;
                    double swStartX = Convert.ToDouble(item2.Start.Split()[1]);
                    double swStartY = Convert.ToDouble(item2.Start.Split()[0]);
                    double swEndX = Convert.ToDouble(item2.End.Split()[1]);
                    double swEndY = Convert.ToDouble(item2.End.Split()[0]);
                    foreach (Array array in ncndata)
                    {
                        if (array.Length > 0)
                        {
                            noktaNo = Convert.ToString(array.GetValue(0));
                            noktaX = Convert.ToDouble(array.GetValue(1));
                            noktaY = Convert.ToDouble(array.GetValue(2));
                            agn = Convert.ToDouble(array.GetValue(3));
                            // sol is the point's distance along the line from its start (its
                            // projection onto the unit direction), and sag is its signed
                            // perpendicular offset; both use the same normalised direction vector.
                            sol = (swEndY - swStartY) / Math.Sqrt(Math.Pow(swEndY - swStartY, 2) + Math.Pow(swEndX - swStartX, 2)) * (noktaY - swStartY) + (swEndX - swStartX) / Math.Sqrt(Math.Pow(swEndY - swStartY, 2) + Math.Pow(swEndX - swStartX, 2)) * (noktaX - swStartX);
                            sag = -(swEndX - swStartX) / Math.Sqrt(Math.Pow(swEndY - swStartY, 2) + Math.Pow(swEndX - swStartX, 2)) * (noktaY - swStartY) + (swEndY - swStartY) / Math.Sqrt(Math.Pow(swEndY - swStartY, 2) + Math.Pow(swEndX - swStartX, 2)) * (noktaX - swStartX);
                            // Element length from the endpoints, used as the upper bound for sol.
                            ong = Math.Sqrt(Math.Pow(swStartX - swEndX, 2) + Math.Pow(swStartY - swEndY, 2));

                            // A point is reported only if its foot lies strictly between start and
                            // end and the point is within 50 units of the line.
                            if ((sol > 0) && ((sol - ong) < 0) && Math.Abs(sag) < 50)
                            {
                                xbil = sag;
                                line = align1start + Convert.ToDecimal(sol);

                                // The value Prfhesap.Duzenleyici returns for this alignment and
                                // station is subtracted from the point's elevation.
                                double h4 = Convert.ToDouble(Prfhesap.Duzenleyici(align1, line));
                                // Example: start 1000, sol 123.4 and sag 0.0234 give station
                                // 1.1234 and offset 23, followed by the elevation difference and
                                // the point number, separated by spaces.
                                sb.AppendLine(Math.Round(Convert.ToDouble(line) / 1000, 7) + " " + Math.Round(xbil * 1000, 0) + " " + Math.Round(((agn - h4) * 1000), 0) + " " + noktaNo);
                            }
                        }
                    }
                    // The station advances by the element's declared length, not by the endpoint
                    // distance computed above.
                    align1start = align1start + Convert.ToDecimal(((LandXMLAlignmentsAlignmentCoordGeomLine)item).length);

                }
                else if (item is LandXMLAlignmentsAlignmentCoordGeomCurve)
                {
                    LandXMLAlignmentsAlignmentCoordGeomCurve item2 = (LandXMLAlignmentsAlignmentCoordGeomCurve)item;
                    double cwStartX = Convert.ToDouble(item2.Start.Split()[1]);
                    double cwStartY = Convert.ToDouble(item2.Start.Split()[0]);
                    double cwEndX = Convert.ToDouble(item2.End.Split()[1]);
                    double cwEndY = Convert.ToDouble(item2.End.Split()[0]);
                    double cwCenterX = Convert.ToDouble(item2.Center.Split()[1]);
                    double cwCenterY = Convert.ToDouble(item2.Center.Split()[0]);
                    double cwRadius = Convert.ToDouble(item2.radius);

                    foreach (Array array in ncndata)
                    {
                        if (array.Length > 0)
                        {
                            noktaNo = Convert.ToString(array.GetValue(0));
                            noktaX = Convert.ToDouble(array.GetValue(1));
                            noktaY = Convert.ToDouble(array.GetValue(2));
                            agn = Convert.ToDouble(array.GetValue(3));

                            // Azimuths use Atan2(dX, dY), measured from the Y axis, and are
                            // wrapped into 0 to 2π so the arc angle difference below keeps one
                            // convention.
                            double ongorulenAci = Math.Atan2(cwStartX - cwCenterX, cwStartY - cwCenterY);
                            if (ongorulenAci < 0) ongorulenAci += 2 * Math.PI;

                            double noktaninAciAnlik = Math.Atan2((noktaX - cwCenterX), (noktaY - cwCenterY));
                            if (noktaninAciAnlik < 0) noktaninAciAnlik += 2 * Math.PI;

                            // Radial offset: radius minus the point's distance from the centre,
                            // positive for points inside the circle.
                            xbil = Convert.ToDouble(item2.radius) - Math.Sqrt(Math.Pow(cwCenterX - noktaX, 2) + Math.Pow(cwCenterY - noktaY, 2));
                            // The point's foot on the arc, along the same azimuth from the centre;
                            // it is projected onto the start-to-end chord to test whether the
                            // point lies within the curve.
                            double cwCenterXanlik = cwCenterX + Math.Sin(noktaninAciAnlik) * cwRadius;
                            double cwCenterYanlik = cwCenterY + Math.Cos(noktaninAciAnlik) * cwRadius;


                            sol = (cwEndY - cwStartY) / Math.Sqrt(Math.Pow(cwEndY - cwStartY, 2) + Math.Pow(cwEndX - cwStartX, 2)) * (cwCenterYanlik - cwStartY) + (cwEndX - cwStartX) / Math.Sqrt(Math.Pow(cwEndY - cwStartY, 2) + Math.Pow(cwEndX - cwStartX, 2)) * (cwCenterXanlik - cwStartX);
                            ong = Math.Sqrt(Math.Pow(cwEndX - cwStartX, 2) + Math.Pow(cwEndY - cwStartY, 2));

                            // Only cw and ccw rotations are handled, with the same window test as
                            // lines except that the offset is the radial one.
                            if ((item2.rot == "cw") && (sol > 0) && (sol < ong) && Math.Abs(xbil) < 50)
                            {
                                double yayAcisi = noktaninAciAnlik - ongorulenAci;
                                if (yayAcisi < 0) yayAcisi += 2 * Math.PI;

                                // Arc length past the curve start is angle times radius: with
                                // radius 200, start azimuth 0.10 and point azimuth 0.35, a cw
                                // curve gives 0.25 × 200 = 50.
                                line = align1start + Convert.ToDecimal(yayAcisi * cwRadius);
                                double h4 = Convert.ToDouble(Prfhesap.Duzenleyici(align1, line));

                                sb.AppendLine(Math.Round(Convert.ToDouble(line) / 1000, 6) + " " + Math.Round(xbil * 1000, 0) + " " + Math.Round(((agn - h4) * 1000), 0) + " " + noktaNo);
                            }
                            if ((item2.rot == "ccw") && (sol > 0) && (sol < ong) && Math.Abs(xbil) < 50)
                            {
                                // For ccw the angle is measured the other way round and the offset
                                // sign is reversed.
                                double yayAcisi = ongorulenAci - noktaninAciAnlik;
                                if (yayAcisi < 0) yayAcisi += 2 * Math.PI;
                                xbil = xbil * -1;
                                line = align1start + Convert.ToDecimal(yayAcisi * cwRadius);
                                double h4 = Convert.ToDouble(Prfhesap.Duzenleyici(align1, line));

                                sb.AppendLine(Math.Round(Convert.ToDouble(line) / 1000, 6) + " " + Math.Round(xbil * 1000, 0) + " " + Math.Round(((agn - h4) * 1000), 0) + " " + noktaNo);
                            }
                        }

                    }
                    align1start = align1start + Convert.ToDecimal(item2.length);
                }
                else if (item is LandXMLAlignmentsAlignmentCoordGeomSpiral)
                {

                    #region spiral

                    LandXMLAlignmentsAlignmentCoordGeomSpiral item2 = (LandXMLAlignmentsAlignmentCoordGeomSpiral)item;

                    double eX = Convert.ToDouble(item2.Start.Split()[1]);
                    double eY = Convert.ToDouble(item2.Start.Split()[0]);
                    double tsX = Convert.ToDouble(item2.End.Split()[1]);
                    double tsY = Convert.ToDouble(item2.End.Split()[0]);

                    double piX = Convert.ToDouble(item2.PI.Split()[1]);
                    double piY = Convert.ToDouble(item2.PI.Split()[0]);
                    String dir = (item2.rot);

                    double L = Convert.ToDouble(item2.length);
                    double r1;

                    // Spiral leaving a tangent: the point is measured from the spiral start along
                    // the start-to-PI tangent (sol) and across it (sag). sag2 is its projection
                    // from the spiral end toward the PI and must be positive.
                    if (item2.radiusStart.ToUpper() == "INF")
                    {
                        double ongAzimut = Math.Atan2(piX - eX, piY - eY);
                        if (ongAzimut < 0) ongAzimut += 2 * Math.PI;

                        foreach (Array array in ncndata)
                        {
                            if (array.Length > 0)
                            {
                                noktaNo = Convert.ToString(array.GetValue(0));
                                noktaX = Convert.ToDouble(array.GetValue(1));
                                noktaY = Convert.ToDouble(array.GetValue(2));
                                agn = Convert.ToDouble(array.GetValue(3));
                                sol = (piY - eY) / Math.Sqrt(Math.Pow(piY - eY, 2) + Math.Pow(piX - eX, 2)) * (noktaY - eY) + (piX - eX) / Math.Sqrt(Math.Pow(piY - eY, 2) + Math.Pow(piX - eX, 2)) * (noktaX - eX);
                                sag = -(piX - eX) / Math.Sqrt(Math.Pow(piY - eY, 2) + Math.Pow(piX - eX, 2)) * (noktaY - eY) + (piY - eY) / Math.Sqrt(Math.Pow(piY - eY, 2) + Math.Pow(piX - eX, 2)) * (noktaX - eX);
                                double sag2 = (piY - tsY) / Math.Sqrt(Math.Pow(piY - tsY, 2) + Math.Pow(piX - tsX, 2)) * (noktaY - tsY) + (piX - tsX) / Math.Sqrt(Math.Pow(piY - tsY, 2) + Math.Pow(piX - tsX, 2)) * (noktaX - tsX);
                                // R·L, the clothoid constant of this spiral, with R the end
                                // radius.
                                r1 = Convert.ToDouble(item2.radiusEnd) * L;

                                if (sol > 0 && sag2 > 0 && Math.Abs(sag) < 50)
                                {
                                    // Finds the arc length from the spiral start that matches the
                                    // point; for cw the offset is mirrored before the search.
                                    // Points whose arc length exceeds the spiral length are
                                    // skipped.
                                    double l_test = ofset_L_hesapla(Convert.ToDouble(item2.radiusEnd), L, sol, sag);

                                    if (dir == "cw") l_test = ofset_L_hesapla(Convert.ToDouble(item2.radiusEnd), L, sol, -sag);

                                    if (l_test > L) continue;

                                    // R·L / l is the spiral radius at arc length l, so this keeps
                                    // points where that radius is at least the end radius.
                                    if ((r1 / l_test) >= Convert.ToDouble(item2.radiusEnd))
                                    {
                                        if (dir == "cw")
                                        {
                                            // The spiral's lateral coordinate at l is removed from
                                            // (cw) or added to (ccw) the tangent offset. The
                                            // result is divided by the cosine of the tangent angle
                                            // l²/(2·R·L).
                                            xbil = (-1 * Spiral_X_Hesapla(l_test, Math.Sqrt(r1)) + sag) / Math.Cos((l_test * l_test) / (2) / r1);
                                        }

                                        if (dir == "ccw")
                                        {
                                            xbil = (Spiral_X_Hesapla(l_test, Math.Sqrt(r1)) + sag) / Math.Cos((l_test * l_test) / (2) / r1);
                                        }

                                        line = align1start + Convert.ToDecimal(l_test);
                                        double h5 = Convert.ToDouble(Prfhesap.Duzenleyici(align1, line));

                                        sb.AppendLine(Math.Round(Convert.ToDouble(line) / 1000, 6) + " " + Math.Round(xbil * 1000, 0) + " " + Math.Round(((agn - h5) * 1000), 0) + " " + noktaNo);
                                    }
                                }
                            }
                        }
                    }

                    // Spiral ending on a tangent: the same construction is mirrored from the
                    // spiral end. It uses the end-to-PI tangent, the start radius for R·L, ccw
                    // instead of cw for mirroring, and the tangent offset with its sign reversed.
                    if (item2.radiusEnd.ToUpper() == "INF")
                    {
                        foreach (Array array in ncndata)
                        {
                            if (array.Length > 0)
                            {
                                noktaNo = Convert.ToString(array.GetValue(0));
                                noktaX = Convert.ToDouble(array.GetValue(1));
                                noktaY = Convert.ToDouble(array.GetValue(2));
                                agn = Convert.ToDouble(array.GetValue(3));

                                double sol2 = (piY - tsY) / Math.Sqrt(Math.Pow(piY - tsY, 2) + Math.Pow(piX - tsX, 2)) * (noktaY - tsY) + (piX - tsX) / Math.Sqrt(Math.Pow(piY - tsY, 2) + Math.Pow(piX - tsX, 2)) * (noktaX - tsX);
                                double sag2 = -(piX - tsX) / Math.Sqrt(Math.Pow(piY - tsY, 2) + Math.Pow(piX - tsX, 2)) * (noktaY - tsY) + (piY - tsY) / Math.Sqrt(Math.Pow(piY - tsY, 2) + Math.Pow(piX - tsX, 2)) * (noktaX - tsX);
                                sag = (piY - eY) / Math.Sqrt(Math.Pow(piY - eY, 2) + Math.Pow(piX - eX, 2)) * (noktaY - eY) + (piX - eX) / Math.Sqrt(Math.Pow(piY - eY, 2) + Math.Pow(piX - eX, 2)) * (noktaX - eX);
                                r1 = Convert.ToDouble(item2.radiusStart) * L;

                                if (sol2 > 0 && sag > 0 && Math.Abs(sag2) < 50)
                                {

                                    double l_test = ofset_L_hesapla(Convert.ToDouble(item2.radiusStart), L, sol2, sag2);

                                    if (dir == "ccw") l_test = ofset_L_hesapla(Convert.ToDouble(item2.radiusStart), L, sol2, -sag2);

                                    if (l_test > L) continue;

                                    if ((r1 / l_test) >= Convert.ToDouble(item2.radiusStart))
                                    {
                                        if (dir == "cw")
                                        {
                                            xbil = (-1 * Spiral_X_Hesapla(l_test, Math.Sqrt(r1)) - sag2) / Math.Cos((l_test * l_test) / (2) / r1);
                                        }

                                        if (dir == "ccw")
                                        {
                                            xbil = (Spiral_X_Hesapla(l_test, Math.Sqrt(r1)) - sag2) / Math.Cos((l_test * l_test) / (2) / r1);
                                        }

                                        // l is measured back from the spiral end, so the station
                                        // is start plus L minus l.
                                        line = align1start + Convert.ToDecimal(L - l_test);

                                        double h5 = Convert.ToDouble(Prfhesap.Duzenleyici(align1, line));

                                        sb.AppendLine(Math.Round(Convert.ToDouble(line) / 1000, 6) + " " + Math.Round(xbil * 1000, 0) + " " + Math.Round(((agn - h5) * 1000), 0) + " " + noktaNo);
                                    }

                                }
                            }
                        }
                    }
                    // A spiral with neither radius marked INF reports no points but still advances
                    // the station.
                    align1start = align1start + Convert.ToDecimal(item2.length);

                    #endregion spiral
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Product 1 × 2 × … up to the argument; 0 gives 1, 5 gives 120, and a fractional argument
        /// stops at its integer part.
        /// </summary>
        static double Faktoryel(double faktor)
        {
            double carpim = 1;
            for (int i = 1; i <= faktor; i++)
            {
                carpim *= i;
            }
            if (faktor == 0) carpim = 1;
            return carpim;
        }

        /// <summary>
        /// Lateral coordinate of a clothoid at arc length L with parameter Sip_kat, from the first
        /// four series terms, the first being L³ / (6·Sip_kat²).
        /// </summary>
        static double Spiral_X_Hesapla(double L, double Sip_kat)
        {
            double x = 0;
            for (int i = 1; i <= 4; i++)
            {
                int _2n = 2 * i - 1;
                x += (Math.Pow(-1, i - 1) * Math.Pow(L, 4 * i - 1)) / ((4 * i - 1) * Faktoryel(_2n) * Math.Pow((Sip_kat), (4 * i - 2)) * Math.Pow(2, (2 * i - 1)));
            }
            return x;
        }

        /// <summary>
        /// Along-tangent coordinate of the same clothoid from five series terms, starting L − L⁵ /
        /// (40·Sip_kat⁴).
        /// </summary>
        static double Spiral_Y_Hesapla(double L, double Sip_kat)
        {
            double y = 0;
            for (int i = 1; i <= 5; i++)
            {
                int _2n = 2 * i - 2;
                y += (Math.Pow(-1, i - 1) * Math.Pow(L, 4 * i - 3)) / ((4 * i - 3) * Faktoryel(_2n) * Math.Pow((Sip_kat), (4 * i - 4)) * Math.Pow(2, (2 * i - 2)));
            }
            return y;
        }

        /// <summary>
        /// Bisection on the tangent angle a between 0 and π. Each midpoint gives arc length
        /// √(2·a·R·L), and Y(l) + tan(a)·(Xp + X(l)) is compared with Yp. The search stops on
        /// agreement within 1e-6 or after 1000 halvings and returns the arc length for the last a.
        /// </summary>
        static double ofset_L_hesapla(double R, double L, double Yp, double Xp)
        {
            double a = 0;
            double l11 = 0;
            double l22 = Math.PI;
            double l_test;
            double A = R * L;

            for (int i = 0; i < 1000; i++)
            {
                a = (l11 + l22) / 2;
                l_test = Math.Sqrt(a * 2 * A);

                double y_hesap = Spiral_Y_Hesapla(l_test, Math.Sqrt(A)) + Math.Tan(a) * (Xp + Spiral_X_Hesapla(l_test, Math.Sqrt(A)));
                if (((Yp - (y_hesap)) < 0.000001) && ((Yp - (y_hesap)) > -0.000001)) { break; } // hesaplanan ofset değeri ile gelen ofset değeri birbirine çok yakın olunca istenen a değerini buluyoruz.
                if (((y_hesap) > Yp) || (((Yp - (y_hesap)) < 0.0000001) && ((Yp - (y_hesap)) > -0.0000001))) { l22 = a; } // hesaplanan ofset değeri gelen ofset değerinden büyükse daralıyor ve küçük aralığı alıyoruz.
                if (((y_hesap) < Yp) || (((Yp - (y_hesap)) < 0.0000001) && ((Yp - (y_hesap)) > -0.0000001))) { l11 = a; } // hesaplanan ofset değeri gelen ofset değerinden küçükse büyük aralığı alıyoruz.
            }

            // Recomputes the arc length from the final a; this equals the last l_test.
            l_test = Math.Sqrt(2 * a * R * L);
            return l_test;
        }

        /// <summary>
        /// Writes a fixed header line, then the first four values of each row separated by two
        /// spaces; every row needs at least four values.
        /// </summary>
        static public string NoktalardanEnkesitOlustur(List<Array> kesitler)
        {
            StringBuilder stringBuilder1 = new StringBuilder("2  @=COLOR=SECTION=DISPLAY=-12796356").AppendLine();

            foreach (Array array in kesitler)
            {
                stringBuilder1.AppendLine(array.GetValue(0) + "  " + array.GetValue(1) + "  " + array.GetValue(2) + "  " + array.GetValue(3));
            }
            return stringBuilder1.ToString();
        }
    }
}
