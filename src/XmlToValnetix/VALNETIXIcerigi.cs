/*
 * Converts one LandXML alignment into a text document of `$`-headed sections, each closed by
 * `$SON`. The sections are, in order: the start station, horizontal elements, the vertical
 * profile, three cant tables, axis-shift ranges and height offsets. Duzenleyici walks the
 * horizontal geometry once, keeping a running station. For each item it writes an LN, AR or SP
 * line and collects shift ranges in a list that is sorted and printed near the end. The profile,
 * cant and height sections read the alignment directly. Every writer appends to the one
 * StringBuilder in a fixed order, so the output order is the order of calls in Duzenleyici.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace XmlToValnetix
{
    public static class VALNETIXIcerigi
    {
        /// <summary>
        /// Builds the whole document for the alignment at landXml.Alignments.Alignment.
        /// Coordinate-geometry items that are not a line, curve or spiral write nothing and do not
        /// advance the station.
        /// </summary>
        public static string Duzenleyici(LandXML landXml)
        {
            var alignment = landXml.Alignments.Alignment;
            // Each entry is an object[4]: {start station, end station, shift at start, shift at
            // end}. Entries are added in the order they are computed, not by station, and
            // EksenKaymaBilgileriDoldur sorts them before printing.
            List<Array> eksenKaymaListesi = new();
            var valnetix = new StringBuilder("$KM0").AppendLine();
            Decimal guncelKm = alignment.staStart;
            // sapmaKm is the running station. Each element's start is the sum of staStart and the
            // lengths of all earlier elements, and the three YazdirKmGuncelle helpers return the
            // advanced value.
            decimal sapmaKm = guncelKm;
            valnetix.AppendLine(guncelKm.ToString(CultureInfo.InvariantCulture));
            valnetix.AppendLine("$SON");
            valnetix.AppendLine("$ELEMENTS");
            foreach (var item in alignment.CoordGeom.Items)
            {
                {
                    if (item is LandXMLAlignmentsAlignmentCoordGeomLine)
                    {
                        var line = (LandXMLAlignmentsAlignmentCoordGeomLine)item!;
                        // Straight lines carry no shift, so the range spans the line's length with
                        // 0 at both ends.
                        Array eksenKaymaNokta = new object[4] { sapmaKm, sapmaKm + line.length, 0, 0 };
                        eksenKaymaListesi.Add(eksenKaymaNokta);
                        sapmaKm = LineYazdirKmGuncelle(valnetix, (LandXMLAlignmentsAlignmentCoordGeomLine)item!, sapmaKm);
                    }
                    else if (item is LandXMLAlignmentsAlignmentCoordGeomCurve)
                    {
                        var curve = (LandXMLAlignmentsAlignmentCoordGeomCurve)item!;
                        // A curve has a constant shift taken from its radius, negated for ccw. For
                        // example, radius 750 gives 0.01875, or -0.01875 when ccw.
                        double sapmaDegeri = sapmaHesabi(Convert.ToDouble(curve.radius));
                        if (curve.rot == "ccw")
                        {
                            sapmaDegeri *= -1;
                        }
                        Array eksenKaymaNokta = new object[4] { sapmaKm, sapmaKm + curve.length, sapmaDegeri, sapmaDegeri };
                        eksenKaymaListesi.Add(eksenKaymaNokta);
                        sapmaKm = CurveYazdirKmGuncelle(valnetix, (LandXMLAlignmentsAlignmentCoordGeomCurve)item!, sapmaKm);
                    }
                    else if (item is LandXMLAlignmentsAlignmentCoordGeomSpiral)
                    {
                        int rotMultiplier = 1;
                        decimal bitisKm = 0;
                        var spiral = (LandXMLAlignmentsAlignmentCoordGeomSpiral)item!;
                        if (spiral.rot == "ccw")
                            rotMultiplier = -1;
                        // Entering spiral, from straight to radiusEnd. sapmaSabiti = radiusEnd ×
                        // length, so sapmaSabiti / R is the distance from the spiral start at
                        // which the radius reaches R. The shift ramps by 0.0375 per 100-unit
                        // radius band, from 800 down to 400.
                        if (spiral.radiusStart.ToUpper() == "INF")
                        {
                            decimal sapmaSabiti = Convert.ToDecimal(spiral.radiusEnd) * spiral.length;
                            if (Convert.ToDecimal(spiral.radiusEnd) > 800)
                            {
                                Array eksenKaymaNokta = new object[4] { sapmaKm, sapmaKm + spiral.length, 0, 0 };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                            }
                            else if (Convert.ToDecimal(spiral.radiusEnd) > 700)
                            {
                                // For radiusEnd between 700 and 800, the first range stays at 0
                                // until the radius reaches 800. The second rises to
                                // sapmaHesabi(radiusEnd) at the spiral end.
                                Array eksenKaymaNokta = new object[4] { sapmaKm, sapmaKm + sapmaSabiti / 800, 0, 0 };
                                eksenKaymaListesi.Add(eksenKaymaNokta);

                                eksenKaymaNokta = new object[4] { sapmaKm + sapmaSabiti / 800, sapmaKm + spiral.length, 0, sapmaHesabi(Convert.ToDouble(spiral.radiusEnd)) * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                            }
                            else if (Convert.ToDecimal(spiral.radiusEnd) <= 700)
                            {
                                Array eksenKaymaNokta = new object[4] { sapmaKm, sapmaKm + sapmaSabiti / 800, 0, 0 };
                                eksenKaymaListesi.Add(eksenKaymaNokta);

                                // Worked example: radiusEnd 450, length 100, start 1000 gives
                                // sapmaSabiti 45000. The ranges are 1000–1056.25 at 0,
                                // 1056.25–1064.29 from 0 to 0.0375, 1064.29–1075 from 0.0375 to
                                // 0.075, and 1075–1090 from 0.075 to 0.1125. bitisKm ends at 1090.
                                eksenKaymaNokta = new object[4] { sapmaKm + sapmaSabiti / 800, sapmaKm + sapmaSabiti / 700, 0, 0.0375 * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                                bitisKm = sapmaKm + sapmaSabiti / 700;
                            }
                            // These checks are separate ifs, not else-ifs, so a smaller radius
                            // adds every band above it in turn. Each band moves bitisKm to where
                            // it ends.
                            if (Convert.ToDecimal(spiral.radiusEnd) <= 600)
                            {
                                Array eksenKaymaNokta = new object[4] { sapmaKm + sapmaSabiti / 700, sapmaKm + sapmaSabiti / 600, 0.0375 * rotMultiplier, 0.075 * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                                bitisKm = sapmaKm + sapmaSabiti / 600;
                            }
                            if (Convert.ToDecimal(spiral.radiusEnd) <= 500)
                            {
                                Array eksenKaymaNokta = new object[4] { sapmaKm + sapmaSabiti / 600, sapmaKm + sapmaSabiti / 500, 0.075 * rotMultiplier, 0.1125 * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                                bitisKm = sapmaKm + sapmaSabiti / 500;
                            }
                            if (Convert.ToDecimal(spiral.radiusEnd) <= 400)
                            {
                                Array eksenKaymaNokta = new object[4] { sapmaKm + sapmaSabiti / 500, sapmaKm + sapmaSabiti / 400, 0.1125 * rotMultiplier, 0.15 * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                                bitisKm = sapmaKm + sapmaSabiti / 400;
                            }
                            if (Convert.ToDecimal(spiral.radiusEnd) < 400)
                            {
                                // Below 400, the shift stays at 0.15 from the last band end to
                                // sapmaSabiti / radiusEnd, which equals the spiral length. With
                                // radiusEnd 300, length 100 and start 1000, this range is
                                // 1075–1100.
                                Array eksenKaymaNokta = new object[4] { bitisKm, sapmaKm + sapmaSabiti / Convert.ToDecimal(spiral.radiusEnd), 0.15 * rotMultiplier, 0.15 * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                            }
                        }
                        // Leaving spiral, from radiusStart to straight. Bands are measured back
                        // from the spiral end bitisKmp, so the shift falls toward 0 as the station
                        // rises. Each entry is pushed end band first, which is why the list is
                        // sorted later.
                        if (spiral.radiusEnd.ToUpper() == "INF")
                        {
                            decimal sapmaSabiti = Convert.ToDecimal(spiral.radiusStart) * spiral.length;
                            decimal bitisKmp = sapmaKm + spiral.length;

                            if (Convert.ToDecimal(spiral.radiusStart) > 800)
                            {
                                Array eksenKaymaNokta = new object[4] { sapmaKm, sapmaKm + spiral.length, 0, 0 };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                            }
                            if (Convert.ToDecimal(spiral.radiusStart) > 700 && Convert.ToDecimal(spiral.radiusStart) <= 800)
                            {
                                Array eksenKaymaNokta = new object[4] { bitisKmp - sapmaSabiti / 800, bitisKmp, 0, 0 };
                                eksenKaymaListesi.Add(eksenKaymaNokta);

                                eksenKaymaNokta = new object[4] { sapmaKm, bitisKmp - sapmaSabiti / 800, sapmaHesabi(Convert.ToDouble(spiral.radiusStart)) * rotMultiplier, 0 };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                            }
                            if (Convert.ToDecimal(spiral.radiusStart) < 400)
                            {
                                // Worked example: radiusStart 300, length 100, start 2000 gives
                                // bitisKmp 2100 and sapmaSabiti 30000. The ranges are 2000–2025 at
                                // 0.15, 2025–2040, 2040–2050, 2050–2057.14, 2057.14–2062.5 and
                                // 2062.5–2100 at 0.
                                Array eksenKaymaNokta = new object[4] { sapmaKm, bitisKmp - sapmaSabiti / 400, 0.15 * rotMultiplier, 0.15 * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                            }
                            if (Convert.ToDecimal(spiral.radiusStart) <= 700)
                            {
                                Array eksenKaymaNokta = new object[4] { bitisKmp - sapmaSabiti / 800, bitisKmp, 0, 0 };
                                eksenKaymaListesi.Add(eksenKaymaNokta);

                                eksenKaymaNokta = new object[4] { bitisKmp - sapmaSabiti / 700, bitisKmp - sapmaSabiti / 800, 0.0375 * rotMultiplier, 0 };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                                bitisKm = bitisKmp - sapmaSabiti / 700;
                            }
                            if (Convert.ToDecimal(spiral.radiusStart) <= 600)
                            {
                                Array eksenKaymaNokta = new object[4] { bitisKmp - sapmaSabiti / 600, bitisKmp - sapmaSabiti / 700, 0.075 * rotMultiplier, 0.0375 * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                                bitisKm = bitisKmp - sapmaSabiti / 600;
                            }
                            if (Convert.ToDecimal(spiral.radiusStart) <= 500)
                            {
                                Array eksenKaymaNokta = new object[4] { bitisKmp - sapmaSabiti / 500, bitisKmp - sapmaSabiti / 600, 0.1125 * rotMultiplier, 0.075 * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                                bitisKm = bitisKmp - sapmaSabiti / 500;
                            }
                            if (Convert.ToDecimal(spiral.radiusStart) <= 400)
                            {
                                Array eksenKaymaNokta = new object[4] { bitisKmp - sapmaSabiti / 400, bitisKmp - sapmaSabiti / 500, 0.15 * rotMultiplier, 0.1125 * rotMultiplier };
                                eksenKaymaListesi.Add(eksenKaymaNokta);
                                bitisKm = bitisKmp - sapmaSabiti / 400;
                            }
                        }
                        // The spiral's SP or AR line is written only after its shift ranges. Both
                        // use the same sapmaKm, and the return moves it past the spiral's length.
                        sapmaKm = SpiralYazdirKmGuncelle(valnetix, (LandXMLAlignmentsAlignmentCoordGeomSpiral)item!, sapmaKm);
                    }
                }
            }
            valnetix.AppendLine("$SON");
            valnetix.AppendLine("$DUSEY");
            duseyBilgileriDoldur(alignment, valnetix);
            valnetix.AppendLine("$SON");
            valnetix.AppendLine("$DEVER");
            deverBilgileriDoldur(alignment, valnetix);
            valnetix.AppendLine("$SON");
            valnetix.AppendLine("$D 1");
            d1BilgileriDoldur(alignment, valnetix);
            valnetix.AppendLine("$SON");
            valnetix.AppendLine("$D 2");
            d2BilgileriDoldur(alignment, valnetix);
            valnetix.AppendLine("$SON");
            valnetix.AppendLine("$R 1");
            // Printed from the list built in the element loop above, so this section reflects the
            // horizontal geometry, not the Cant element.
            EksenKaymaBilgileriDoldur(eksenKaymaListesi, valnetix);
            valnetix.AppendLine("$SON");
            valnetix.AppendLine("$V 1");
            EksenDeltaZBilgileriDoldur(alignment, valnetix);
            valnetix.AppendLine("$SON");
            return valnetix.ToString();
        }

        /// <summary>
        /// Writes `LN station x y x y`. Each LandXML point string is split on whitespace and its
        /// second value is written before its first, both for the start and the end point.
        /// </summary>
        private static decimal LineYazdirKmGuncelle(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomLine line, decimal guncelKm)
        {
            valnetix.AppendLine("LN " + guncelKm.ToString() + " " + line.Start.Split()[1] + " " + line.Start.Split()[0] + " " + line.End.Split()[1] + " " + line.End.Split()[0]);
            return guncelKm + line.length;
        }

        /// <summary>
        /// Writes `AR station radius dir 0 0`, then center, start and end points, each with its two
        /// values swapped as in LN. dir is 1 for cw and -1 for ccw.
        /// </summary>
        private static decimal CurveYazdirKmGuncelle(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomCurve curve, decimal guncelKm)
        {
            string rotMult = "1";
            if (curve.rot == "ccw")
            {
                rotMult = "-1";
            }
            valnetix.AppendLine("AR " + guncelKm.ToString() + " " + curve.radius.ToString() + " " + rotMult + " 0 0 " + curve.Center.Split()[1] + " " + curve.Center.Split()[0] + " " + curve.Start.Split()[1] + " " + curve.Start.Split()[0] + " " + curve.End.Split()[1] + " " + curve.End.Split()[0]);
            return guncelKm + curve.length;
        }

        /// <summary>
        /// Picks the writer by shape. An INF start radius is an entering spiral, and an INF end
        /// radius is a leaving spiral. With two finite radii, a larger start radius goes to CurveIn
        /// and a smaller one to CurveOut. The station always advances by the spiral length.
        /// </summary>
        private static decimal SpiralYazdirKmGuncelle(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomSpiral spiral, decimal guncelKm)
        {

            if (spiral.radiusStart.ToUpper() == "INF")
            {
                SpiralIn(valnetix, spiral, guncelKm);
            }
            else if (spiral.radiusEnd.ToUpper() == "INF")
            {
                SpiralOut(valnetix, spiral, guncelKm);
            }
            else
            {
                // Equal finite radii also go to CurveIn. There, harc divides by zero in decimal
                // and throws.
                if (Convert.ToDecimal(spiral.radiusStart) >= Convert.ToDecimal(spiral.radiusEnd))
                {
                    CurveIn(valnetix, spiral, guncelKm);
                }
                else
                {
                    CurveOut(valnetix, spiral, guncelKm);
                }
            }
            return guncelKm + spiral.length;
        }
        private static void SpiralIn(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomSpiral spiral, decimal guncelKm)
        {

            string rotMult = "1";
            if (spiral.rot == "ccw")
            {
                rotMult = "-1";
            }
            // harc = radiusEnd × length, the square of the clothoid parameter. For example, radius
            // 400 and length 100 give 40000.
            var harc = Convert.ToDecimal(spiral.radiusEnd) * spiral.length;
            // The fifth field 1 marks an entering spiral. The points written are the spiral start
            // and PI, and the last two fields are 0.
            valnetix.AppendLine("SP " + guncelKm.ToString() + " " + spiral.length.ToString() + " " + harc.ToString() + " " + rotMult + " 1 "
                         + spiral.Start.Split()[1] + " " + spiral.Start.Split()[0] + " " + spiral.PI.Split()[1] + " " + spiral.PI.Split()[0] + " 0 0");
        }
        /// <summary>
        /// Same layout as SpiralIn but with -1 as the fifth field and the spiral end point in place
        /// of the start.
        /// </summary>
        private static void SpiralOut(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomSpiral spiral, decimal guncelKm)
        {

            // The direction here is 1 for ccw and -1 for cw, the reverse of SpiralIn and
            // CurveYazdirKmGuncelle.
            string rotMult = "1";
            if (spiral.rot == "ccw")
            {
                rotMult = "1";
            }
            else
                rotMult = "-1";
            var harc = Convert.ToDecimal(spiral.radiusStart) * spiral.length;
            valnetix.AppendLine("SP " + guncelKm.ToString() + " " + spiral.length.ToString() + " " + harc.ToString() + " " + rotMult + " -1 "
                         + spiral.End.Split()[1] + " " + spiral.End.Split()[0] + " " + spiral.PI.Split()[1] + " " + spiral.PI.Split()[0] + " 0 0");
        }
        /// <summary>
        /// Handles a spiral between two finite radii, with the radius shrinking or equal. It treats
        /// the spiral as a section of a full clothoid starting at infinite radius. It writes either
        /// an equivalent arc or an SP line whose coordinates are derived from that clothoid's
        /// origin.
        /// </summary>
        private static void CurveIn(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomSpiral spiral, decimal guncelKm)
        {

            string rotMult = "1";

            if (spiral.rot == "ccw")
            {
                rotMult = "-1";
            }

            // harc = |R1·R2 / (R1 − R2)| × length, the squared parameter of the containing
            // clothoid. For example, R1 600, R2 400 and length 50 give 1200 × 50 = 60000.
            double harc = Convert.ToDouble(Math.Abs(Convert.ToDecimal(spiral.radiusStart) * Convert.ToDecimal(spiral.radiusEnd) / (Convert.ToDecimal(spiral.radiusStart) - Convert.ToDecimal(spiral.radiusEnd))) * spiral.length);

            double xStart = Convert.ToDouble(spiral.Start.Split()[1]);
            double yStart = Convert.ToDouble(spiral.Start.Split()[0]);

            double xEnd = Convert.ToDouble(spiral.End.Split()[1]);
            double yEnd = Convert.ToDouble(spiral.End.Split()[0]);


            // Bearing of the chord from start to end, measured from the second coordinate axis
            // toward the first and normalised to 0..2π. This is why later offsets use Sin for x
            // and Cos for y.
            double rotAng = Math.Atan2(xEnd - xStart, yEnd - yStart);
            if (rotAng < 0)
            {
                rotAng += 2 * Math.PI;
            }

            // omega1 and omega2 are the distances along the full clothoid from its origin to the
            // start and end points. With harc 60000 they are 100 and 150, and their difference
            // equals the spiral length.
            double omega1 = harc / Convert.ToDouble(spiral.radiusStart);
            double omega2 = harc / Convert.ToDouble(spiral.radiusEnd);

            double d = Math.Sqrt(harc);

            double iksi1 = 0;
            double etha1 = 0;

            double iksi2 = 0;
            double etha2 = 0;
            // Truncated series for the clothoid offset coordinate at distance l: l³/(6A²) −
            // l⁷/(336A⁶) + … over four terms, with d as A. iksi1 is at omega1 and etha1 at omega2.
            // Faktoryel(7) = 5040 is the largest factorial used.
            for (int i = 1; i <= 4; i++)
            {
                int faktoryel = 2 * i - 1;
                iksi1 += Math.Pow(-1, i - 1) * Math.Pow(omega1, 4 * i - 1) / ((4 * i - 1) * Faktoryel(faktoryel) * Math.Pow(d, 4 * i - 2) * Math.Pow(2, 2 * i - 1));
                etha1 += Math.Pow(-1, i - 1) * Math.Pow(omega2, 4 * i - 1) / ((4 * i - 1) * Faktoryel(faktoryel) * Math.Pow(d, 4 * i - 2) * Math.Pow(2, 2 * i - 1));
            }
            // Five-term series for the coordinate along the clothoid's initial tangent: l −
            // l⁵/(40A⁴) + … iksi2 is at omega1 and etha2 at omega2.
            for (int i = 1; i <= 5; i++)
            {
                int faktoryel = 2 * i - 2;

                iksi2 += Math.Pow(-1, i - 1) * Math.Pow(omega1, 4 * i - 3) / ((4 * i - 3) * Faktoryel(faktoryel) * Math.Pow(d, 4 * i - 4) * Math.Pow(2, 2 * i - 2));
                etha2 += Math.Pow(-1, i - 1) * Math.Pow(omega2, 4 * i - 3) / ((4 * i - 3) * Faktoryel(faktoryel) * Math.Pow(d, 4 * i - 4) * Math.Pow(2, 2 * i - 2));

            }

            // Falls back to a circular arc when the radii differ by less than 15, or when the
            // series ordering condition holds. The arc uses the mean radius and passes through the
            // original start and end points.
            if ((omega2 > omega1 && iksi2 > etha2) || Math.Abs(Convert.ToDouble(spiral.radiusStart) - Convert.ToDouble(spiral.radiusEnd)) < 15)
            {
                //Mesafe hesaplıyoruz
                double c = Math.Sqrt(Math.Pow(xEnd - xStart, 2) + Math.Pow(yEnd - yStart, 2));
                double newRadius = (Convert.ToDouble(spiral.radiusStart) + Convert.ToDouble(spiral.radiusEnd)) / 2;

                // The chord subtends 2·asin(c / 2R) at the center, so the radius to the center
                // leaves the start point at (π − that angle) / 2 from the chord. The sign follows
                // rotMult. If the chord exceeds 2R, Asin returns NaN and NaN coordinates are
                // written.
                double newRotAng = rotAng + (Math.PI - (2 * Math.Asin(c / 2 / newRadius))) / 2 * Convert.ToInt32(rotMult);
                double cX = xStart + Math.Sin(newRotAng) * newRadius;
                double cY = yStart + Math.Cos(newRotAng) * newRadius;

                valnetix.AppendLine("AR " + guncelKm.ToString() + " " + newRadius.ToString() + " " + rotMult + " 0 0 " + cX.ToString() + " " + cY.ToString()
                             + " " + xStart.ToString() + " " + yStart.ToString() + " " + xEnd.ToString() + " " + yEnd.ToString());
                return;
            }

            // Bearing derived from the chord bearing, minus the local chord angle atan(Δoffset /
            // Δalong) and a quarter turn by rotMult. The end point is stepped back along it by
            // etha1 and then, a further quarter turn, by etha2.
            double etha = rotAng - Math.Atan(Math.Abs(etha1 - iksi1) / Math.Abs(etha2 - iksi2)) * Convert.ToInt32(rotMult) - Convert.ToInt32(rotMult) * Math.PI / 2;

            double xPI = Math.Sin(etha) * etha1 + xEnd;
            double yPI = Math.Cos(etha) * etha1 + yEnd;

            double alpha = etha - Convert.ToInt32(rotMult) * Math.PI / 2;

            double xC = Math.Sin(alpha) * etha2 + xPI;
            double yC = Math.Cos(alpha) * etha2 + yPI;

            // Field layout follows SpiralIn with 1 as the type. omega2 takes the length slot, the
            // computed clothoid origin and the point xPI/yPI take the two coordinate pairs, and
            // omega1 takes the slot where SpiralIn writes 0.
            valnetix.AppendLine("SP " + guncelKm.ToString() + " " + omega2.ToString() + " " + harc.ToString() + " " + rotMult + " 1 " + xC.ToString() + " " + yC.ToString()
                                + " " + xPI.ToString() + " " + yPI.ToString() + " " + omega1.ToString() + " 0");
        }
        /// <summary>
        /// Counterpart of CurveIn for a spiral whose radius grows toward its end. It uses the same
        /// harc, omega and series values, with direction and offsets mirrored.
        /// </summary>
        private static void CurveOut(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomSpiral spiral, decimal guncelKm)
        {

            // As in SpiralOut, the direction is 1 for ccw and -1 for cw.
            string rotMult = "1";
            if (spiral.rot == "ccw")
            {
                rotMult = "1";
            }
            else
                rotMult = "-1";


            double harc = Convert.ToDouble(Math.Abs(Convert.ToDecimal(spiral.radiusStart) * Convert.ToDecimal(spiral.radiusEnd) / (Convert.ToDecimal(spiral.radiusStart) - Convert.ToDecimal(spiral.radiusEnd))) * spiral.length);

            double xStart = Convert.ToDouble(spiral.Start.Split()[1]);
            double yStart = Convert.ToDouble(spiral.Start.Split()[0]);

            double xEnd = Convert.ToDouble(spiral.End.Split()[1]);
            double yEnd = Convert.ToDouble(spiral.End.Split()[0]);


            double rotAng = Math.Atan2(xEnd - xStart, yEnd - yStart);
            if (rotAng < 0)
            {
                rotAng += 2 * Math.PI;
            }

            double omega1 = harc / Convert.ToDouble(spiral.radiusStart);
            double omega2 = harc / Convert.ToDouble(spiral.radiusEnd);

            double d = Math.Sqrt(harc);

            double iksi1 = 0;
            double etha1 = 0;

            double iksi2 = 0;
            double etha2 = 0;
            for (int i = 1; i <= 4; i++)
            {
                int faktoryel = 2 * i - 1;
                iksi1 += Math.Pow(-1, i - 1) * Math.Pow(omega1, 4 * i - 1) / ((4 * i - 1) * Faktoryel(faktoryel) * Math.Pow(d, 4 * i - 2) * Math.Pow(2, 2 * i - 1));
                etha1 += Math.Pow(-1, i - 1) * Math.Pow(omega2, 4 * i - 1) / ((4 * i - 1) * Faktoryel(faktoryel) * Math.Pow(d, 4 * i - 2) * Math.Pow(2, 2 * i - 1));
            }
            for (int i = 1; i <= 5; i++)
            {
                int faktoryel = 2 * i - 2;

                iksi2 += Math.Pow(-1, i - 1) * Math.Pow(omega1, 4 * i - 3) / ((4 * i - 3) * Faktoryel(faktoryel) * Math.Pow(d, 4 * i - 4) * Math.Pow(2, 2 * i - 2));
                etha2 += Math.Pow(-1, i - 1) * Math.Pow(omega2, 4 * i - 3) / ((4 * i - 3) * Faktoryel(faktoryel) * Math.Pow(d, 4 * i - 4) * Math.Pow(2, 2 * i - 2));

            }

            if ((omega1 > omega2 && etha2 > iksi2) || Math.Abs(Convert.ToDouble(spiral.radiusStart) - Convert.ToDouble(spiral.radiusEnd)) < 15)
            {
                //Mesafe hesaplıyoruz
                double c = Math.Sqrt(Math.Pow(xEnd - xStart, 2) + Math.Pow(yEnd - yStart, 2));
                double newRadius = (Convert.ToDouble(spiral.radiusStart) + Convert.ToDouble(spiral.radiusEnd)) / 2;

                double newRotAng = rotAng - (Math.PI - (2 * Math.Asin(c / 2 / newRadius))) / 2 * Convert.ToInt32(rotMult);
                double cX = xStart + Math.Sin(newRotAng) * newRadius;
                double cY = yStart + Math.Cos(newRotAng) * newRadius;

                // The arc's direction is printed as rotMult × -1. This restores 1 for cw and -1
                // for ccw, matching the AR lines from CurveYazdirKmGuncelle.
                valnetix.AppendLine("AR " + guncelKm.ToString() + " " + newRadius.ToString() + " " + Convert.ToInt32(rotMult) * -1 + " 0 0 " + cX.ToString() + " " + cY.ToString()
                             + " " + xStart.ToString() + " " + yStart.ToString() + " " + xEnd.ToString() + " " + yEnd.ToString());
                return;
            }

            // Bearing turned by a quarter turn the other way than in CurveIn. The start point
            // offset by iksi1 along it gives (xC, yC). The end point offset by etha1, then by
            // etha2 a quarter turn further, gives (xPI, yPI).
            double etha = rotAng - Math.Atan(Math.Abs(etha1 - iksi1) / Math.Abs(etha2 - iksi2)) * Convert.ToInt32(rotMult) + Convert.ToInt32(rotMult) * Math.PI / 2;
            double xC = Math.Sin(etha) * iksi1 + xStart;
            double yC = Math.Cos(etha) * iksi1 + yStart;

            double xPI = Math.Sin(etha) * etha1 + xEnd + Math.Sin(etha - Convert.ToInt32(rotMult) * Math.PI / 2) * etha2;
            double yPI = Math.Cos(etha) * etha1 + yEnd + Math.Cos(etha - Convert.ToInt32(rotMult) * Math.PI / 2) * etha2;

            // Written with -1 as the type, like SpiralOut. omega1 takes the length slot and omega2
            // the slot after the points.
            valnetix.AppendLine("SP " + guncelKm.ToString() + " " + omega1.ToString() + " " + harc.ToString() + " " + rotMult + " -1 " + xPI.ToString() + " " + yPI.ToString()
                                + " " + xC.ToString() + " " + yC.ToString() + " " + omega2.ToString() + " 0");
        }
        /// <summary>
        /// Writes one `km1  km2 0 m1  m2` line for each pair of neighbouring cant stations, with m
        /// = appliedCant / 15, negated for ccw. For example, appliedCant 90 gives 6. The last
        /// station pairs with nothing and ends the method.
        /// </summary>
        private static void deverBilgileriDoldur(LandXMLAlignmentsAlignment alignment, StringBuilder sb)
        {
            if (alignment.Cant == null)
            {
                return;
            }
            var cant = alignment.Cant;
            List<LandXMLAlignmentsAlignmentCantCantStation> cantStations = new();
            // With gauge 0, cantStations stays empty. IndexOf then returns -1, which equals Count
            // − 1, so the first station hits the return and nothing is written.
            if (alignment.Cant.gauge != 0 && alignment.Cant.CantStation is not null)
            {
                cantStations = alignment.Cant.CantStation.ToList();
            }

            if (cant.CantStation is not null)
            {
                foreach (var station in cant.CantStation)
                {
                    // The index of the current station is needed to fetch the next one from the
                    // same array.
                    int index = cantStations.IndexOf(station);
                    var km1 = station.station;
                    var cant1 = station.appliedCant;
                    string rot1 = station.curvature;
                    double m1 = Convert.ToDouble(cant1) / 15;
                    if (rot1 == "ccw")
                    {
                        m1 *= -1;
                    }

                    if (index != (cantStations.Count - 1))
                    {

                        var nextSt = cant.CantStation[index + 1];
                        var km2 = nextSt.station;
                        var cant2 = nextSt.appliedCant;
                        var rot2 = nextSt.curvature;
                        double m2 = Convert.ToDouble(cant2) / 15;
                        if (rot2 == "ccw")
                        {
                            m2 *= -1;
                        }

                        sb.AppendLine(km1.ToString() + "  " + km2.ToString() + " 0 " + m1.ToString() + "  " + m2.ToString());
                    }

                    else
                        return;
                }
            }
        }

        /// <summary>
        /// Writes the profile items in their stored order. Each item's value is split into station
        /// and elevation and passed through Yardimci.Yuvarla. The trailing fields encode the item
        /// kind: a parabolic curve writes its length and 0, a circular curve writes its length, 1 0
        /// 0 and its radius, and the others write 0 0.
        /// </summary>
        private static void duseyBilgileriDoldur(LandXMLAlignmentsAlignment alignment, StringBuilder sb)
        {
            if (alignment.Profile?.ProfAlign?.Items is null)
            {
                return;
            }
            foreach (object item in alignment.Profile.ProfAlign.Items)
            {

                // Profile entries stored as plain strings are handled the same way as PVI entries,
                // with the same `0 0` tail.
                if (item is string)
                {
                    var startPoint = item.ToString()!.Split();
                    var start = Yardimci.Yuvarla(startPoint[0]);
                    var elevation = Yardimci.Yuvarla(startPoint[1]);
                    sb.AppendLine(start.ToString() + "  " + elevation.ToString() + "  0  0");
                }

                else if (item is LandXMLAlignmentsAlignmentProfileProfAlignParaCurve)
                {
                    var item1 = (LandXMLAlignmentsAlignmentProfileProfAlignParaCurve)item;
                    var start = (item1.Value.Split());
                    var save1 = Yardimci.Yuvarla(start[0]);
                    var save2 = Yardimci.Yuvarla(start[1]);
                    var save3 = Yardimci.Yuvarla(item1.length);
                    sb.AppendLine(save1.ToString() + "  " + save2.ToString() + "  " + save3.ToString() + "  0");
                }
                else if (item is LandXMLAlignmentsAlignmentProfileProfAlignCircCurve)
                {
                    var item1 = (LandXMLAlignmentsAlignmentProfileProfAlignCircCurve)item;
                    var start = item1.Value.Split();
                    var save1 = Yardimci.Yuvarla(start[0]);
                    var save2 = Yardimci.Yuvarla(start[1]);
                    var save3 = Yardimci.Yuvarla(item1.length);
                    var save4 = Yardimci.Yuvarla(item1.radius);
                    sb.AppendLine(save1.ToString() + "  " + save2.ToString() + "  " + save3.ToString() + "  1 0 0 " + save4.ToString());
                }

                else if (item is LandXMLAlignmentsAlignmentProfileProfAlignPVI item2)
                {
                    var start = item2.Value.Split();
                    var save1 = Yardimci.Yuvarla(start[0]);
                    var save2 = Yardimci.Yuvarla(start[1]);
                    sb.AppendLine(save1.ToString() + "  " + save2.ToString() + " 0  0");
                }
            }
        }
        /// <summary>
        /// Same pairing and /15 scaling as deverBilgileriDoldur, but the sign is flipped for cw
        /// instead of ccw. The two sections therefore print opposite signs for the same station.
        /// </summary>
        private static void d1BilgileriDoldur(LandXMLAlignmentsAlignment alignment, StringBuilder sb)
        {
            if (alignment.Cant == null)
            {
                return;
            }
            var cant = alignment.Cant;
            List<LandXMLAlignmentsAlignmentCantCantStation> cantStations = new();
            if (alignment.Cant.gauge != 0 && alignment.Cant.CantStation is not null)
            {
                cantStations = alignment.Cant.CantStation.ToList();
            }
            if (cant.CantStation is not null)
            {
                foreach (var station in cant.CantStation)
                {
                    int index = cantStations.IndexOf(station);
                    var km1 = station.station;
                    var cant1 = station.appliedCant;
                    string rot1 = station.curvature;
                    double m1 = Convert.ToDouble(cant1) / 15;
                    if (rot1 == "cw")
                    {
                        m1 *= -1;
                    }

                    if (index != (cantStations.Count - 1))
                    {
                        var nextSt = cant.CantStation[index + 1];
                        var km2 = nextSt.station;
                        var cant2 = nextSt.appliedCant;
                        var rot2 = nextSt.curvature;
                        double m2 = Convert.ToDouble(cant2) / 15;
                        if (rot2 == "cw")
                        {
                            m2 *= -1;
                        }

                        sb.AppendLine(km1.ToString() + "  " + km2.ToString() + " 0 " + m1.ToString() + "  " + m2.ToString());
                    }
                    else
                        return;
                }
            }
        }
        /// <summary>
        /// Same output as deverBilgileriDoldur: cant divided by 15, negated for ccw, one line per
        /// neighbouring pair.
        /// </summary>
        private static void d2BilgileriDoldur(LandXMLAlignmentsAlignment alignment, StringBuilder sb)
        {
            if (alignment.Cant == null)
            {
                return;
            }
            var cant = alignment.Cant;
            List<LandXMLAlignmentsAlignmentCantCantStation> cantStations = new();
            if (alignment.Cant.gauge != 0 && alignment.Cant.CantStation is not null)
            {
                cantStations = alignment.Cant.CantStation.ToList();
            }
            if (cant.CantStation is not null)
            {
                foreach (var station in cant.CantStation)
                {
                    int index = cantStations.IndexOf(station);
                    var km1 = station.station;
                    var cant1 = station.appliedCant;
                    string rot1 = station.curvature;
                    double m1 = Convert.ToDouble(cant1) / 15;
                    if (rot1 == "ccw")
                    {
                        m1 *= -1;
                    }
                    if (index != (cantStations.Count - 1))
                    {
                        var nextSt = cant.CantStation[index + 1];
                        var km2 = nextSt.station;
                        var cant2 = nextSt.appliedCant;
                        var rot2 = nextSt.curvature;
                        double m2 = Convert.ToDouble(cant2) / 15;
                        if (rot2 == "ccw")
                        {
                            m2 *= -1;
                        }

                        sb.AppendLine(km1.ToString() + "  " + km2.ToString() + " 0 " + m1.ToString() + "  " + m2.ToString());
                    }
                    else
                        return;
                }
            }
        }

        /// <summary>
        /// Writes height offsets for each neighbouring pair of cant stations as |appliedCant| /
        /// 2000, with no direction sign. For example, 90 gives 0.045. The gauge-0 and last-station
        /// rules are the same as in deverBilgileriDoldur.
        /// </summary>
        private static void EksenDeltaZBilgileriDoldur(LandXMLAlignmentsAlignment alignment, StringBuilder sb)
        {
            if (alignment.Cant == null)
            {
                return;
        }
            var cant = alignment.Cant;
            List<LandXMLAlignmentsAlignmentCantCantStation> cantStations = new();
            if (alignment.Cant.gauge != 0 && alignment.Cant.CantStation is not null)
            {
                cantStations = alignment.Cant.CantStation.ToList();
            }

            if (cant.CantStation is not null)
            {
                foreach (var station in cant.CantStation)
                {
                    int index = cantStations.IndexOf(station);
                    var km1 = station.station;
                    double delta = Math.Abs(Convert.ToDouble(station.appliedCant) / 2000);

                    if (index != (cantStations.Count - 1))
                    {
                        var nextSt = cant.CantStation[index + 1];
                        var km2 = nextSt.station;
                        var delta2 = Math.Abs(Convert.ToDouble(nextSt.appliedCant) / 2000);
                        sb.AppendLine(km1.ToString() + "  " + km2.ToString() + " 0 " + delta.ToString() + "  " + delta2.ToString());
                    }

                    else
                        return;
                }
            }
        }

        private static void EksenKaymaBilgileriDoldur(List<Array> liste, StringBuilder sb)
        {
            // The start stations are boxed decimals, so OrderBy compares them as decimals. The
            // sort puts the back-to-front ranges of leaving spirals in order, and entries with
            // equal starts keep their insertion order.
            liste = liste.OrderBy(x => x.GetValue(0)).ToList();
            for (int i = 0; i < liste.Count; i++)
            {
                // Each line reads `start  end 0 shiftStart  shiftEnd`. The values print with their
                // default ToString, so shifts show as int 0 or double.
                sb.AppendLine(liste[i].GetValue(0) + "  " + liste[i].GetValue(1) + " 0 " + liste[i].GetValue(2) + "  " + liste[i].GetValue(3));
            }
        }

        /// <summary>
        /// Returns faktor! as a double. A faktor of 0 or below gives 1, and Faktoryel(3) = 6. The
        /// series loops call it with values from 0 to 8.
        /// </summary>
        private static double Faktoryel(double faktor)
        {
            double result = 1;
            for (int i = 1; i <= faktor; i++)
            {
                result = result * i;
            }
            if (faktor == 0)
            {
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Piecewise-linear shift by radius. It is 0 from 800 up, rises 0.000375 per unit of radius
        /// below each hundred, and reaches 0.15 at 400, then stays at 0.15 below 400. For example,
        /// 750 gives 0.01875 and 450 gives 0.13125. The ranges do not overlap, so exactly one
        /// branch sets the value.
        /// </summary>
        private static double sapmaHesabi(double radius)
        {
            double sapmaDegeri = 0;
            if (radius >= 800)
            {
                sapmaDegeri = 0;
            }

            if (radius >= 700 && radius < 800)
            {
                sapmaDegeri = 0.000375 * (800 - Convert.ToDouble(radius));

            }
            if (radius >= 600 && radius < 700)
            {
                sapmaDegeri =  0.000375 * (700 - Convert.ToDouble(radius))+0.0375;
            }
            if (radius >= 500 && radius < 600)
            {
                sapmaDegeri =  0.000375 * (600 - Convert.ToDouble(radius)) +0.075;
            }
            if (radius >= 400 && radius < 500)
            {
                sapmaDegeri =  0.000375 * (500 - Convert.ToDouble(radius)) + 0.1125;
            }
            if (radius < 400)
            {
                sapmaDegeri = 0.15;
            }
            return sapmaDegeri;
        }
    }
}
