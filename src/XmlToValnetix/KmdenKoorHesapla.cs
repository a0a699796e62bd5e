/*
 * Converts named stations into plan coordinates. For each station it walks the alignment's
 * horizontal geometry from staStart, finds the line, arc or clothoid spiral whose range holds the
 * station, and evaluates a point on it. Spiral points use truncated clothoid series from
 * Spiral_X_Hesapla and Spiral_Y_Hesapla, which call Faktoryel. Each row holds the name, the two
 * coordinates, the Prfhesap.Duzenleyici value for the station and the station itself. Stations
 * outside every element produce no row.
 */
using Common;
using Common.Packages;
using System;
using System.Collections.Generic;
using System.Text;

namespace XmlToValnetix
{
    public static class KmdenKoorHesapla
    {
        /// <summary>
        /// Each kmList entry is an array with the station or a marker at index 0 and the name at
        /// index 1. "$ENKLIST" entries are skipped, and "$SON" ends processing, so entries after it
        /// are ignored.
        /// </summary>
        public static string KoordinatHesabi(List<Array> kmList, LandXML landXml)
        {
            StringBuilder sb = new StringBuilder();


            var alignment = landXml.Alignments.Alignment;

            //KM değerlerini tek dolaşıyorum burası önemli
            foreach (var gelen in kmList)
            {
                string ilk = gelen.GetValue(0).ToString();
                if (ilk == "$ENKLIST") continue;
                if (ilk == "$SON") break;

                double Km = Convert.ToDouble(gelen.GetValue(0));
                string Adi = Convert.ToString(gelen.GetValue(1));
                double Eg = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, Convert.ToDecimal(Km)));

                if (Convert.ToString(Km) == null) continue;


                // The counter restarts for every entry. Since items are visited in station order,
                // the loop can stop once an element starts beyond the station.
                decimal alignStart = alignment.staStart;

                //Alt hat geometrilerini geziyor
                foreach (var gel in alignment.CoordGeom.Items)
                {
                    if (Km < Convert.ToDouble(alignStart)) break;

                    // LINE alt hattı
                    if (gel is LandXMLAlignmentsAlignmentCoordGeomLine)
                    {
                        var line1 = (LandXMLAlignmentsAlignmentCoordGeomLine)gel;

                        // Point strings split on whitespace: the first token feeds the d values
                        // and the second the s values, and rows print s before d.
                        double s1 = Convert.ToDouble(line1.Start.Split()[1]);
                        double d1 = Convert.ToDouble(line1.Start.Split()[0]);
                        double s2 = Convert.ToDouble(line1.End.Split()[1]);
                        double d2 = Convert.ToDouble(line1.End.Split()[0]);
                        // Bearing is measured from the d axis toward the s axis, within 0..2π. For
                        // example, start (d 0, s 0) and end (d 0, s 10) give π/2, so a station 4
                        // past the start lands at s 4, d 0.
                        double dikKat = Math.Atan2(s2 - s1, d2 - d1); //dik konum atama (kuzeye göre)
                        if (dikKat < 0) dikKat = 2 * Math.PI + dikKat;


                        // Lines and arcs include their start station and exclude their end, so a
                        // station exactly at the end of the last element gets no row.
                        if (Km >= Convert.ToDouble(alignStart) && Km < Convert.ToDouble(alignStart + line1.length))
                        {
                            double kad2 = Km - Convert.ToDouble(alignStart);
                            double sonucL = s1 + kad2 * Math.Sin(dikKat);
                            double sonucD = d1 + kad2 * Math.Cos(dikKat);
                            sb.AppendLine(Convert.ToString(Adi) + " " + Convert.ToString(sonucL) + " " + Convert.ToString(sonucD) + " " + Convert.ToString(Eg) + " " + Convert.ToString(Km));
                        }

                        // The counter advances by the element length whether or not the station
                        // fell inside it.
                        alignStart += line1.length;

                    }
                    // CURVE alt hattı
                    else if (gel is LandXMLAlignmentsAlignmentCoordGeomCurve)
                    {
                        var curve1 = (LandXMLAlignmentsAlignmentCoordGeomCurve)gel;

                        double s3 = Convert.ToDouble(curve1.Start.Split()[1]);
                        double d3 = Convert.ToDouble(curve1.Start.Split()[0]);
                        double s4 = Convert.ToDouble(curve1.End.Split()[1]);
                        double d4 = Convert.ToDouble(curve1.End.Split()[0]);
                        double s5 = Convert.ToDouble(curve1.Center.Split()[1]);
                        double d5 = Convert.ToDouble(curve1.Center.Split()[0]);
                        double yaricap1 = Convert.ToDouble(curve1.radius);

                        if (Km >= Convert.ToDouble(alignStart) && Km < Convert.ToDouble(alignStart + curve1.length))
                        {
                            // Swept angle in radians is arc length over radius; for example,
                            // 31.4159 along a radius-100 arc gives 0.314.
                            double curveAci = (Km - Convert.ToDouble(alignStart)) / yaricap1;
                            double curveAciAc = 0;
                            // This is the start point's angle seen from the centre, using the line
                            // bearing convention. The point sits at this angle plus the swept
                            // angle for cw, or minus it for ccw; any other rot value leaves the
                            // angle at zero.
                            double curveBasKat = Math.Atan2(s3 - s5, d3 - d5);
                            if (curveBasKat < 0) curveBasKat = 2 * Math.PI + curveBasKat;

                            //içeri dışarı konum yönü
                            if (curve1.rot == "cw")
                            {
                                curveAciAc = curveBasKat + curveAci;
                            }
                            if (curve1.rot == "ccw")
                            {
                                curveAciAc = curveBasKat - curveAci;
                            }

                            double sonucL = s5 + yaricap1 * Math.Sin(curveAciAc);
                            double sonucD = d5 + yaricap1 * Math.Cos(curveAciAc);
                            sb.AppendLine(Convert.ToString(Adi) + " " + Convert.ToString(sonucL) + " " + Convert.ToString(sonucD) + " " + Convert.ToString(Eg) + " " + Convert.ToString(Km));

                        }

                        alignStart += curve1.length;
                    }
                    // SPIRAL alt hattı
                    else if (gel is LandXMLAlignmentsAlignmentCoordGeomSpiral)
                    {
                        var spiral1 = (LandXMLAlignmentsAlignmentCoordGeomSpiral)gel;
                        double spiralUz = Convert.ToDouble(spiral1.length);

                        // Unlike lines and arcs, spirals exclude both their start and end
                        // stations.
                        if (Km > Convert.ToDouble(alignStart) && Km < (Convert.ToDouble(alignStart) + spiralUz))
                        {
                            double sa = Convert.ToDouble(spiral1.Start.Split()[1]);
                            double da = Convert.ToDouble(spiral1.Start.Split()[0]);
                            double se = Convert.ToDouble(spiral1.End.Split()[1]);
                            double db = Convert.ToDouble(spiral1.End.Split()[0]);
                            double pis = Convert.ToDouble(spiral1.PI.Split()[1]);
                            double pid = Convert.ToDouble(spiral1.PI.Split()[0]);

                            // x y konum dikey sapma
                            double pizel_x = 0;
                            double pizel_y = 0;
                            // git teğet açı
                            double teget = 0;

                            int i = 1;
                            if (spiral1.rot == "ccw") i = -1;

                            // yarıçap infinity değer alıyorsa konumlama
                            if (spiral1.radiusStart.ToUpper() == "INF")
                            {
                                double kad3 = Km - Convert.ToDouble(alignStart);
                                double US3 = Math.Sqrt(Convert.ToDouble(spiral1.radiusEnd) * spiralUz);
                                double Spiral_y = Spiral_Y_Hesapla(kad3, US3);
                                double Spiral_x = Spiral_X_Hesapla(kad3, US3);
                                double spiralAci3 = Math.Atan(Spiral_x / Spiral_y);
                                double spiralMesafe3 = Math.Sqrt(Spiral_y * Spiral_y + Spiral_x * Spiral_x);

                                double dikKatAS = Math.Atan2(pis - sa, pid - da);
                                if (dikKatAS < 0) dikKatAS = 2 * Math.PI + dikKatAS;
                                teget = dikKatAS + spiralAci3 * i;
                                pizel_x = sa + spiralMesafe3 * Math.Sin(teget);
                                pizel_y = da + spiralMesafe3 * Math.Cos(teget);
                            }

                            // For a spiral ending on a straight, the same construction runs
                            // backwards from the end point and the end-to-PI bearing. If both
                            // radii are INF, both blocks run and this result is kept.
                            if (spiral1.radiusEnd.ToUpper() == "INF")
                            {
                                double kad3 = spiralUz - (Km - Convert.ToDouble(alignStart));
                                double US3 = Math.Sqrt(Convert.ToDouble(spiral1.radiusStart) * spiralUz);
                                double Spiral_y = Spiral_Y_Hesapla(kad3, US3);
                                double Spiral_x = Spiral_X_Hesapla(kad3, US3);
                                double spiralAci3 = Math.Atan(Spiral_x / Spiral_y);
                                double spiralMesafe3 = Math.Sqrt(Spiral_y * Spiral_y + Spiral_x * Spiral_x);

                                double dikKatAS = Math.Atan2(pis - se, pid - db);
                                if (dikKatAS < 0) dikKatAS = 2 * Math.PI + dikKatAS;

                                teget = dikKatAS - spiralAci3 * i;
                                pizel_x = se + spiralMesafe3 * Math.Sin(teget);
                                pizel_y = db + spiralMesafe3 * Math.Cos(teget);
                            }


                            // Between two finite radii, the spiral is treated as part of a longer
                            // clothoid whose origin has infinite radius and lies beyond the
                            // larger-radius end.
                            if (spiral1.radiusStart.ToUpper() != "INF" && spiral1.radiusEnd.ToUpper() != "INF")
                            {

                                // L1 is the origin's distance to the smaller-radius end, and US is
                                // the clothoid parameter. When the radius grows, the first L1 is
                                // negative and both values are recomputed from the start radius.
                                // For example, radiusStart 1000, radiusEnd 500 and length 100 give
                                // L1 200 and US √100000 ≈ 316.23.
                                double L1 = spiralUz * Convert.ToDouble(spiral1.radiusStart) / (Convert.ToDouble(spiral1.radiusStart) - Convert.ToDouble(spiral1.radiusEnd));
                                double L2 = spiralUz * Convert.ToDouble(spiral1.radiusEnd) / (Convert.ToDouble(spiral1.radiusEnd) - Convert.ToDouble(spiral1.radiusStart));

                                double US = Math.Sqrt(Convert.ToDouble(spiral1.radiusEnd) * L1);

                                if (L1 < 0)
                                {
                                    L1 = spiralUz * Convert.ToDouble(spiral1.radiusEnd) / (Convert.ToDouble(spiral1.radiusEnd) - Convert.ToDouble(spiral1.radiusStart));
                                    US = Math.Sqrt(Convert.ToDouble(spiral1.radiusStart) * L1);
                                }

                                double kml = Km - Convert.ToDouble(alignStart);
                                // These are distances from the origin: L to the larger-radius end,
                                // L2b to the smaller-radius end and L7 to the station. The example
                                // gives 100, 200 and, 40 past the start, 140. A growing radius
                                // measures the station back from the end.
                                double L = US * US / Convert.ToDouble(spiral1.radiusStart);
                                double L2b = US * US / Convert.ToDouble(spiral1.radiusEnd);
                                double L7 = kml + L;

                                if (Convert.ToDouble(spiral1.radiusEnd) > Convert.ToDouble(spiral1.radiusStart))
                                {
                                    double kad = spiralUz - (Km - Convert.ToDouble(alignStart));
                                    L = US * US / Convert.ToDouble(spiral1.radiusEnd);
                                    L2b = US * US / Convert.ToDouble(spiral1.radiusStart);

                                    L7 = kad + L;
                                }

                                double Sy = Spiral_Y_Hesapla(L, US);
                                double Sx = Spiral_X_Hesapla(L, US);
                                double Sy2 = Spiral_Y_Hesapla(L2b, US);
                                double Sx2 = Spiral_X_Hesapla(L2b, US);
                                double Sy7 = Spiral_Y_Hesapla(L7, US);
                                double Sx7 = Spiral_X_Hesapla(L7, US);

                                // y and l give the chord from the larger-radius end to the station
                                // in clothoid coordinates, and y2 gives the chord across the whole
                                // spiral. Their difference turns the real bearing yu onto the
                                // station chord.
                                double y = Math.Atan((Sx7 - Sx) / (Sy7 - Sy));
                                double l = Math.Sqrt((Sy7 - Sy) * (Sy7 - Sy) + (Sx7 - Sx) * (Sx7 - Sx));
                                double yu = Math.Atan2(se - sa, db - da);
                                if (yu < 0) yu = 2 * Math.PI + yu;
                                // With a growing radius, the point is built from the end point
                                // instead, so yu runs end to start and the turn sign flips.
                                if (Convert.ToDouble(spiral1.radiusEnd) > Convert.ToDouble(spiral1.radiusStart))
                                {
                                    yu = Math.Atan2(sa - se, da - db);
                                    if (yu < 0) yu = 2 * Math.PI + yu;
                                }

                                double y2 = Math.Atan((Sx2 - Sx) / (Sy2 - Sy));
                                double teget1 = yu - (y2 - y) * i;
                                pizel_x = sa + l * Math.Sin(teget1);
                                pizel_y = da + l * Math.Cos(teget1);

                                if (Convert.ToDouble(spiral1.radiusEnd) > Convert.ToDouble(spiral1.radiusStart))
                                {
                                    teget1 = yu + (y2 - y) * i;
                                    pizel_x = se + l * Math.Sin(teget1);
                                    pizel_y = db + l * Math.Cos(teget1);
                                }

                            }

                            sb.AppendLine(Convert.ToString(Adi) + " " + Convert.ToString(pizel_x) + " " + Convert.ToString(pizel_y) + " " + Convert.ToString(Eg) + " " + Convert.ToString(Km));
                        }

                        alignStart += spiral1.length;
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Computes 1·2·…·n; a non-whole value stops at its integer part. The series call it with 0
        /// to 8; for example, 5 gives 120.
        /// </summary>
        static double Faktoryel(double faktor)
        {
            double deger = 1;
            for (int i = 1; i <= faktor; i++)
            {
                deger *= i;
            }
            if (faktor == 0)
            {
                deger = 1;
            }
            return deger;
        }
        /// <summary>
        /// Gives the offset across the start tangent at distance L for clothoid parameter Sip_kat,
        /// from four series terms. The first term is L³/(6A²), so L 100 with A² 100000 gives about
        /// 1.667.
        /// </summary>
        static double Spiral_X_Hesapla(double L, double Sip_kat)
        {
            double deger = 0;
            for (int i = 1; i <= 4; i++)
            {
                int a = 2 * i - 1;
                deger += (Math.Pow(-1, (i - 1))) * (Math.Pow(L, ((4 * i) - 1))) / ((4 * i - 1) * (Faktoryel(a)) * (Math.Pow(Sip_kat, ((4 * i) - 2))) * (Math.Pow(2, ((2 * i) - 1))));

            }
            return deger;
        }
        /// <summary>
        /// Gives the distance along the start tangent from five terms, beginning L − L⁵/(40A⁴); the
        /// same example gives about 99.975.
        /// </summary>
        static double Spiral_Y_Hesapla(double L, double Sip_kat)
        {
            double deger = 0;
            for (int i = 1; i <= 5; i++)
            {
                int a = 2 * i - 2;
                deger += (Math.Pow(-1, (i - 1))) * (Math.Pow(L, ((4 * i) - 3))) / ((4 * i - 3) * (Faktoryel(a)) * (Math.Pow(Sip_kat, ((4 * i) - 4))) * (Math.Pow(2, ((2 * i) - 2))));
            }
            return deger;

        }

    }
}
