/*
 * Builds a station-sorted table of survey points against a LandXML alignment. GzgGetir walks the
 * horizontal geometry in order and keeps a running station that starts at staStart. For each line,
 * arc or spiral it projects every point row (name, Y, X, Z) onto the element. When the point falls
 * inside the element and within 50 of it, a row is recorded with the station, the name, the signed
 * offset, the height difference to the Prfhesap.Duzenleyici profile times 1000, and the cant from
 * GetirDeverVeYon. Marker rows for arc ends, spiral tangent ends and profile items (TO, KOT, TF)
 * are mixed in, everything is sorted by station, and NoktalardanTabloOlustur turns the rows into
 * comma-separated lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace XmlToValnetix
{

    public static class GzgIcerigi
    {
        /// <summary>
        /// Each returned row has seven cells: station, point name, a blank, a type tag, offset,
        /// height difference and cant. Marker rows leave the point cells blank. Each ncndata row
        /// must hold name, Y, X and Z at indexes 0 to 3 in a form Convert accepts. A point that
        /// passes the tests of more than one element yields one row per element.
        /// </summary>
        public static List<Array>GzgGetir (LandXML landXml,List<Array> ncndata)
        {
            LandXMLAlignmentsAlignment alignment = landXml.Alignments.Alignment;
            // Km is the station at the start of the current element. Each branch adds the
            // element's length only after its points are processed, so Items must be in alignment
            // order.
            decimal Km = alignment.staStart;
            List<Array> kesitler = new List<Array>();
            // Declared once outside the loop and reassigned in the branches before a point row is
            // built.
            double Offset = 0;
            foreach (var item in alignment.CoordGeom.Items)
            {
                if (item is LandXMLAlignmentsAlignmentCoordGeomLine)
                {
                    LandXMLAlignmentsAlignmentCoordGeomLine line = (LandXMLAlignmentsAlignmentCoordGeomLine)item;
                    // Coordinate strings are split on whitespace. The first token is used as X and
                    // the second as Y, here and in the other branches.
                    double StartY = Convert.ToDouble(line.Start.Split()[1]);
                    double StartX = Convert.ToDouble(line.Start.Split()[0]);
                    double EndY = Convert.ToDouble(line.End.Split()[1]);
                    double EndX = Convert.ToDouble(line.End.Split()[0]);

                    foreach (var nokta in ncndata)
                    {
                        string Nokta = Convert.ToString(nokta.GetValue(0));
                        double yData = Convert.ToDouble(nokta.GetValue(1));
                        double xData = Convert.ToDouble(nokta.GetValue(2));
                        double zData = Convert.ToDouble(nokta.GetValue(3));


                        // XKes is the distance along the line from Start to the point's foot, the
                        // dot product with the unit direction. Example: Start (0,0) and End
                        // (100,0) as (X,Y), with the point at X=30, Y=4, gives XKes 30.
                        double XKes = ((EndX - StartX) / Math.Sqrt(Math.Pow(EndX - StartX, 2) + Math.Pow(EndY - StartY, 2))) * (xData - StartX) +
                                       ((EndY - StartY) / Math.Sqrt(Math.Pow(EndX - StartX, 2) + Math.Pow(EndY - StartY, 2))) * (yData - StartY);

                        // Signed perpendicular distance, the dot product with the direction turned
                        // a quarter turn. The example point gives 4; a point on the other side
                        // would give a negative value.
                        double Ofset = ((-1) * (EndY - StartY) / Math.Sqrt(Math.Pow(EndX - StartX, 2) + Math.Pow(EndY - StartY, 2))) * (xData - StartX) +
                                       ((EndX - StartX) / Math.Sqrt(Math.Pow(EndX - StartX, 2) + Math.Pow(EndY - StartY, 2))) * (yData - StartY);

                        double Range = Math.Sqrt(Math.Pow(StartY - EndY, 2) + Math.Pow(StartX - EndX, 2));
                        // Keeps points whose foot lies strictly between the ends and that lie less
                        // than 50 from the line. In the example Range is 100, so the row gets
                        // station Km + 30.
                        if (XKes > 0 && XKes - Range < 0 && Math.Abs(Ofset) < 50)
                        {
                            Offset = Ofset;
                            decimal IstasyonKm = Km + Convert.ToDecimal(XKes);
                            double prfZ = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, IstasyonKm));
                            // The height cell is Z minus the profile elevation at that station,
                            // times 1000 and rounded to a whole number. Only the first cell of the
                            // cant result, the cant value, is stored.
                            object[] kesit = { Math.Round(IstasyonKm, 3), Nokta, " ", "NOKTA", Math.Round(Offset, 3),
                                           Math.Round((zData - prfZ) * 1000, 0),GetirDeverVeYon(alignment, (decimal)IstasyonKm).GetValue(0) };
                            kesitler.Add(kesit);
                        }
                    }

                    Km += line.length;

                }
                else if (item is LandXMLAlignmentsAlignmentCoordGeomCurve)
                {
                    LandXMLAlignmentsAlignmentCoordGeomCurve curve = (LandXMLAlignmentsAlignmentCoordGeomCurve)item;

                    double StartY = Convert.ToDouble(curve.Start.Split()[1]);
                    double StartX = Convert.ToDouble(curve.Start.Split()[0]);
                    double EndY = Convert.ToDouble(curve.End.Split()[1]);
                    double EndX = Convert.ToDouble(curve.End.Split()[0]);
                    double CenterY = Convert.ToDouble(curve.Center.Split()[1]);
                    double CenterX = Convert.ToDouble(curve.Center.Split()[0]);
                    double Radius = Convert.ToDouble(curve.radius);
                    double prfZ = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, Km));
                    // Marker row at the arc's start station, with blank point cells.
                    object[] kesitPF = { Math.Round(Km, 3), " ", "PF/DF", " ", " ", " ",GetirDeverVeYon(alignment, Km).GetValue(0) };
                    kesitler.Add(kesitPF);

                    foreach (var nokta in ncndata)
                    {
                        string Nokta = Convert.ToString(nokta.GetValue(0));
                        double yData = Convert.ToDouble(nokta.GetValue(1));
                        double xData = Convert.ToDouble(nokta.GetValue(2));
                        double zData = Convert.ToDouble(nokta.GetValue(3));

                        // Angle of the arc start seen from the center, moved into 0 to 2π so it
                        // can be subtracted from the point's angle below.
                        double startangle = Math.Atan2((StartY - CenterY), (StartX - CenterX));
                        {
                            if (startangle < 0)
                            {
                                startangle += 2 * Math.PI;
                            }

                        }
                        // This is the angle of the survey point from the center, normalized the
                        // same way.
                        double endAngle = Math.Atan2((yData - CenterY), (xData - CenterX));
                        {
                            if (endAngle < 0)
                            {
                                endAngle += 2 * Math.PI;
                            }
                        }

                        // Radius minus the point's distance from the center: positive inside the
                        // circle, negative outside. Example: radius 100 and a point 98 from the
                        // center give 2.
                        Offset = Convert.ToDouble(curve.radius) - Math.Sqrt(Math.Pow(CenterY - yData, 2) + Math.Pow(CenterX - xData, 2));
                        // Foot of the point on the arc: the circle point at the same angle.
                        double YProjection = CenterY + Math.Sin(endAngle) * Radius;
                        double XProjection = CenterX + Math.Cos(endAngle) * Radius;

                        // Position of that foot along the chord from Start to End. Together with
                        // the chord length, it tests whether the foot lies between the arc ends.
                        double Xone = ((EndX - StartX) / Math.Sqrt(Math.Pow(EndX - StartX, 2) + Math.Pow(EndY - StartY, 2))) * (XProjection - StartX) +
                                      ((EndY - StartY) / Math.Sqrt(Math.Pow(EndX - StartX, 2) + Math.Pow(EndY - StartY, 2))) * (YProjection - StartY);

                        double Range = Math.Sqrt(Math.Pow(EndY - StartY, 2) + Math.Pow(EndX - StartX, 2));

                        // Only arcs whose rot is exactly cw or ccw produce point rows.
                        if (curve.rot == "cw" && Xone > 0 && Xone < Range && Math.Abs(Offset) < 50)
                        {
                            // Swept angle from the arc start to the point, wrapped into 0 to 2π.
                            // Multiplied by the radius, it is the arc length added to Km. Example:
                            // start angle 0, point angle π/6 and radius 100 give about 52.36.
                            double aci = endAngle - startangle;
                            if (aci < 0)
                            {
                                aci += 2 * Math.PI;
                            }
                            decimal IstasyonKm = Km + Convert.ToDecimal(aci * Radius);
                            prfZ = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, (decimal)IstasyonKm));
                            object[] kesit = { Math.Round(IstasyonKm, 3), Nokta, " ", "NOKTA", Math.Round(Offset, 3),
                                                          Math.Round((zData - prfZ) * 1000, 0),GetirDeverVeYon(alignment, (decimal)IstasyonKm).GetValue(0) };
                            kesitler.Add(kesit);
                        }
                        if (curve.rot == "ccw" && Xone > 0 && Xone < Range && Math.Abs(Offset) < 50)
                        {
                            // For ccw the angle difference is taken the other way round, and the
                            // offset sign is flipped before the row is built.
                            double aci = startangle - endAngle;
                            if (aci < 0)
                            {
                                aci += 2 * Math.PI;
                            }
                            Offset = (-1) * Offset;
                            decimal IstasyonKm = Km + Convert.ToDecimal(aci * Radius);
                            prfZ = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, (decimal)IstasyonKm));
                            object[] kesit = { Math.Round(IstasyonKm, 3), Nokta, " ", "NOKTA", Math.Round(Offset, 3),
                                                          Math.Round((zData - prfZ) * 1000, 0),GetirDeverVeYon(alignment, (decimal)IstasyonKm).GetValue(0) };
                            kesitler.Add(kesit);
                        }
                    }
                    // Km advances by the arc length given in the file, not by a computed swept
                    // angle, and a second marker row is written at the arc's end.
                    Km += curve.length;
                    object[] kesitPF2 = { Math.Round(Km, 3), " ", "PF/DF", " ", " ", " ", GetirDeverVeYon(alignment, Km).GetValue(0) };
                    kesitler.Add(kesitPF2);
                }
                else if (item is LandXMLAlignmentsAlignmentCoordGeomSpiral)
                {
                    LandXMLAlignmentsAlignmentCoordGeomSpiral spiral = (LandXMLAlignmentsAlignmentCoordGeomSpiral)item;
                    double StartY = Convert.ToDouble(spiral.Start.Split()[1]);
                    double StartX = Convert.ToDouble(spiral.Start.Split()[0]);
                    double EndY = Convert.ToDouble(spiral.End.Split()[1]);
                    double EndX = Convert.ToDouble(spiral.End.Split()[0]);
                    double IPY = Convert.ToDouble(spiral.PI.Split()[1]);
                    double IPX = Convert.ToDouble(spiral.PI.Split()[0]);
                    string rot = spiral.rot;
                    // The squared clothoid parameter, A² = R·L, is built below from the finite
                    // radius and this length.
                    double L = Convert.ToDouble(spiral.length);


                    // Entry spiral: it starts at infinite radius, so local coordinates are taken
                    // on the tangent from Start towards PI. A spiral with both radii finite
                    // produces no rows and only advances Km.
                    if (spiral.radiusStart.ToUpper() == "INF")
                    {

                        object[] kesitPO = { Math.Round(Km, 3), " ", "PO/DO", " ", " ", " ", GetirDeverVeYon(alignment, Km).GetValue(0) };
                        kesitler.Add(kesitPO);

                        double angleIP = Math.Atan2((IPY - StartY), (IPX - StartX));
                        {
                            if (angleIP < 0)
                            {
                                angleIP += 2 * Math.PI;
                            }

                        }

                        foreach (var nokta in ncndata)
                        {
                            string Nokta = Convert.ToString(nokta.GetValue(0));
                            double yData = Convert.ToDouble(nokta.GetValue(1));
                            double xData = Convert.ToDouble(nokta.GetValue(2));
                            double zData = Convert.ToDouble(nokta.GetValue(3));

                            // Along-tangent distance from Start towards PI. The next value is the
                            // signed offset from that same tangent.
                            double XKes = ((IPX - StartX) / Math.Sqrt(Math.Pow(IPX - StartX, 2) + Math.Pow(IPY - StartY, 2))) * (xData - StartX) +
                                          ((IPY - StartY) / Math.Sqrt(Math.Pow(IPX - StartX, 2) + Math.Pow(IPY - StartY, 2))) * (yData - StartY);
                            double Ofset = ((-1) * (IPY - StartY) / Math.Sqrt(Math.Pow(IPX - StartX, 2) + Math.Pow(IPY - StartY, 2))) * (xData - StartX) +
                                           ((IPX - StartX) / Math.Sqrt(Math.Pow(IPX - StartX, 2) + Math.Pow(IPY - StartY, 2))) * (yData - StartY);
                            // Position along the direction from End towards PI. A positive value
                            // means the point lies on the PI side of End's normal, which bounds
                            // the spiral at its far end.
                            double XKesEndPoint = ((IPX - EndX) / Math.Sqrt(Math.Pow(IPX - EndX, 2) + Math.Pow(IPY - EndY, 2))) * (xData - EndX) +
                                            ((IPY - EndY) / Math.Sqrt(Math.Pow(IPX - EndX, 2) + Math.Pow(IPY - EndY, 2))) * (yData - EndY);

                            // A² for the clothoid, with the end radius as the finite one. Example:
                            // R 500 and L 100 give 50000.
                            double LocalL = Convert.ToDouble(spiral.radiusEnd) * L;

                            if (XKes > 0 && XKesEndPoint > 0 && Math.Abs(Ofset) < 50)
                            {
                                // Spiral length whose normal passes through the point, found by
                                // bisection. For cw the offset is passed with its sign flipped.
                                double LOffset = ofset_L_hesapla(Convert.ToDouble(spiral.radiusEnd), L, XKes, Ofset);
                                if (rot == "cw")
                                {
                                    LOffset = ofset_L_hesapla(Convert.ToDouble(spiral.radiusEnd), L, XKes, (-1) * Ofset);
                                }
                                // Points whose foot would lie past the spiral's length are
                                // skipped.
                                if (LOffset > L)
                                {
                                    continue;
                                }
                                // The spiral's radius at that length, A²/l, must not fall below
                                // the end radius. With A² = R·L this holds whenever LOffset ≤ L.
                                if (LocalL / LOffset >= Convert.ToDouble(spiral.radiusEnd))
                                {
                                    if (rot == "cw")
                                    {
                                        // The offset from the tangent is corrected by the spiral's
                                        // own perpendicular coordinate X(l), with the sign chosen
                                        // by turning direction. It is then divided by the cosine
                                        // of the tangent angle l²/(2A²) at that point.
                                        Offset = (-Spiral_X_Hesapla(LOffset, Math.Sqrt(LocalL)) + Ofset) / Math.Cos((LOffset * LOffset) / 2 / LocalL);
                                    }
                                    if (rot == "ccw")
                                    {
                                        Offset = (Spiral_X_Hesapla(LOffset, Math.Sqrt(LocalL)) + Ofset) / Math.Cos((LOffset * LOffset) / 2 / LocalL);
                                    }
                                    // On an entry spiral the found length counts from Start, so it
                                    // is added to Km.
                                    decimal IstasyonKm = Km + Convert.ToDecimal(LOffset);
                                    double inz = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, (decimal)IstasyonKm));
                                    object[] kesit = { Math.Round(IstasyonKm, 3), Nokta, " ", "NOKTA", Math.Round(Offset, 3),
                                                          Math.Round((zData - inz) * 1000, 0),GetirDeverVeYon(alignment, IstasyonKm).GetValue(0) };

                                    kesitler.Add(kesit);
                                }
                            }
                        }

                    }
                    // Exit spiral: it ends at infinite radius, so the same method is applied
                    // mirrored from End, with the local tangent running from End towards PI.
                    if (spiral.radiusEnd.ToUpper() == "INF")
                    {
                        foreach (var nokta in ncndata)
                        {
                            string Nokta = Convert.ToString(nokta.GetValue(0));
                            double yData = Convert.ToDouble(nokta.GetValue(1));
                            double xData = Convert.ToDouble(nokta.GetValue(2));
                            double zData = Convert.ToDouble(nokta.GetValue(3));
                            double XKesEndPoint = ((IPX - EndX) / Math.Sqrt(Math.Pow(IPX - EndX, 2) + Math.Pow(IPY - EndY, 2))) * (xData - EndX) +
                                            ((IPY  - EndY) / Math.Sqrt(Math.Pow(IPX - EndX, 2) + Math.Pow(IPY - EndY, 2))) * (yData - EndY);
                            double Ofset = ((-1) * (IPY - EndY) / Math.Sqrt(Math.Pow(IPX - EndX, 2) + Math.Pow(IPY - EndY, 2))) * (xData - EndX) +
                                           ((IPX - EndX) / Math.Sqrt(Math.Pow(IPX - EndX, 2) + Math.Pow(IPY - EndY, 2))) * (yData - EndY);
                            double XKes = ((IPX - StartX) / Math.Sqrt(Math.Pow(IPX - StartX, 2) + Math.Pow(IPY - StartY, 2))) * (xData - StartX) +
                                          ((IPY - StartY) / Math.Sqrt(Math.Pow(IPX - StartX, 2) + Math.Pow(IPY - StartY, 2))) * (yData - StartY);

                            // A² built from the start radius, the finite one on an exit spiral.
                            double LocalL = Convert.ToDouble(spiral.radiusStart) *L;

                            if (XKesEndPoint > 0 && XKes > 0 && Math.Abs(Ofset) < 50)
                            {
                                double LOffset = ofset_L_hesapla(Convert.ToDouble(spiral.radiusStart), L, XKesEndPoint, Ofset);
                                // Here ccw gets the flipped offset, the reverse of the entry
                                // spiral, since the local tangent points back from End towards PI.
                                if (rot == "ccw")
                                {
                                    LOffset = ofset_L_hesapla(Convert.ToDouble(spiral.radiusStart), L, XKesEndPoint, (-1) * Ofset);
                                }
                                if (LOffset > L)
                                {
                                    continue;
                                }
                                if (LocalL / LOffset >= Convert.ToDouble(spiral.radiusStart))
                                {
                                    if(rot=="cw")
                                        Offset = (-Spiral_X_Hesapla(LOffset, Math.Sqrt(LocalL)) - Ofset) / Math.Cos((LOffset * LOffset) / 2 / LocalL); 
                                    if (rot == "ccw")
                                        Offset = (Spiral_X_Hesapla(LOffset, Math.Sqrt(LocalL)) - Ofset) / Math.Cos((LOffset * LOffset) / 2 / LocalL); 

                                    // The length is measured back from End, so the station is Km +
                                    // L − LOffset. Example: L 100 and LOffset 30 give Km + 70.
                                    decimal IstasyonKm = Km + Convert.ToDecimal(L - LOffset);
                                    double outz = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, (decimal)IstasyonKm));
                                    object[] kesit = { Math.Round(IstasyonKm, 3), Nokta, " ", "NOKTA", Math.Round(Offset, 3),
                                                          Math.Round((zData - outz) * 1000, 0),GetirDeverVeYon(alignment, IstasyonKm).GetValue(0) };
                                    kesitler.Add(kesit);
                                }
                            }
                        }

                        // Marker at the spiral's end station. Km itself is advanced after this
                        // block.
                        object[] kesitPO = { Math.Round(Km + spiral.length, 3), " ", "PO/DO", " ", " ", " ",GetirDeverVeYon(alignment,Km+spiral.length).GetValue(0) };
                        kesitler.Add(kesitPO);

                    }
                    Km += spiral.length;
                }
            }


            // Adds three marker rows per profile item: TO at half the length before its station,
            // KOT at the station, and TF half the length after. Example: KM 1200 and Length 100
            // give 1150, 1200 and 1250.
            foreach (var item in alignment.Profile.ProfAlign.Items)
            {
                decimal km = Common.Yardimci.GetirProfilAlignDetaylar(item).KM;
                double kot = (double)Common.Yardimci.GetirProfilAlignDetaylar(item).Kot;
                decimal length = Common.Yardimci.GetirProfilAlignDetaylar(item).Length;
                string type="";
                decimal enstasyon = new decimal ();

                for(int i = 0; i < 3; i++)
                {
                    if (i == 0)
                    {
                        type= "TO";
                        enstasyon = km-length/2; 
                    }
                    if (i == 1)
                    {
                        type= "KOT";
                        enstasyon = km;
                    }
                    if (i == 2)
                    {
                        type= "TF";
                        enstasyon= km+length/2;
                    }

                    object[] kesit = { Math.Round(enstasyon, 3), " ", type, " ", " ", " ",GetirDeverVeYon(alignment,enstasyon).GetValue(0) };
                    kesitler.Add(kesit);
                }

            }

            // Every station cell here is a decimal, so the boxed values compare directly. OrderBy
            // is stable, so rows with equal stations keep their insertion order.
            kesitler = kesitler.OrderBy(x => x.GetValue(0)).ToList();
            return kesitler;
        }

        /// <summary>
        /// Multiplies 1·2·…·n for loop counters up to faktor, and 0 gives 1. Both spiral series
        /// call it with small whole numbers.
        /// </summary>
        private static double Faktoryel(double faktor)
        {
            double fak = 1;
            for (int i = 1; i <= faktor; i++)
            {
                fak *= i;
            }
            if (faktor == 0)
            {
                fak = 1;
            }

            return fak;
        }
        /// <summary>
        /// Perpendicular offset from its tangent of a clothoid point at arc length L, with Sip_kat
        /// as the parameter A. It sums four terms of L³/(6A²) − L⁷/(336A⁶) + …. In these helpers X
        /// means across the tangent and Y along it.
        /// </summary>
        private static double Spiral_X_Hesapla(double L, double Sip_kat)
        {
            double ss;
            ss = 0;
            for (int i = 1; i <= 4; i++)
            {
                int e = 2 * i - 1;
                ss += Math.Pow(-1, i - 1) * Math.Pow(L, 4 * i - 1) / ((4 * i - 1) * Faktoryel(e) * Math.Pow(Sip_kat, 4 * i - 2) * Math.Pow(2, 2 * i - 1));
            }

            return ss;

        }

        /// <summary>
        /// Distance along the tangent of the same clothoid point, summing five terms of L −
        /// L⁵/(40A⁴) + ….
        /// </summary>
        private static double Spiral_Y_Hesapla(double L, double Sip_kat)
        {

            double ss;
            ss = 0;
            for (int i = 1; i <= 5; i++)
            {
                int e = 2 * i - 2;
                ss += Math.Pow(-1, i - 1) * Math.Pow(L, 4 * i - 3) / ((4 * i - 3) * Faktoryel(e) * Math.Pow(Sip_kat, 4 * i - 4) * Math.Pow(2, 2 * i - 2));
            }

            return ss;
        }

        /// <summary>
        /// Bisects the tangent angle a over [0, π] to find the clothoid length whose normal passes
        /// through a point. The point is given by its along-tangent coordinate Yp and its offset
        /// Xp. For each a, the length is √(2aA²) with A² = R·L. The search stops when the normal's
        /// crossing matches Yp within 1e-6, or after 1000 halvings.
        /// </summary>
        private static double ofset_L_hesapla(double R, double L, double Yp, double Xp)
        {
            double a = 0, a1 = 0, a2 = Math.PI;
            double LOffset, returndeg, sipkat, deg1, xcoord, ycoord;

            sipkat = R * L;

            for (int i = 0; i < 1000; i++)
            {

                a = (a1 + a2) / 2;

                returndeg = a;


                LOffset = Math.Sqrt((returndeg) * 2 * sipkat);

                deg1 = Math.Tan(returndeg);

                xcoord = Spiral_X_Hesapla(LOffset, Math.Sqrt(sipkat));

                ycoord = Spiral_Y_Hesapla(LOffset, Math.Sqrt(sipkat));

                // Along-tangent coordinate where the normal through the spiral point at angle a
                // meets the point's offset line. It equals Yp when the point lies on that normal.
                double yCoordPre = deg1 * (Xp + xcoord) + ycoord;

                if (Yp - yCoordPre < 0.000001 && Yp - yCoordPre > (-0.000001))
                {
                    break;
                }
                // An overshoot lowers the upper bound, and an undershoot raises the lower one.
                if (yCoordPre > Yp || Yp - yCoordPre < 0.0000001 && Yp - yCoordPre > -0.0000001)
                {
                    a2 = a;
                }
                if (yCoordPre < Yp || Yp - yCoordPre < 0.0000001 && Yp - yCoordPre > -0.0000001)
                {

                    a1 = a;
                }

            }

            // Gives the same value as the last loop pass, computed from its midpoint.
            LOffset = Math.Sqrt(2 * a * R * L);
            return LOffset;
        }

        /// <summary>
        /// Returns the cant and direction at a station by linear interpolation between consecutive
        /// CantStation entries, in list order. Example: stations at 100 with cant 0 and at 200 with
        /// cant 120 give 60 at 150. Before the first station, at or past the last, or without cant
        /// data, it returns 0 and cw; an empty list leaves the direction null. The value is rounded
        /// with Math.Round's default banker's rounding and returned as an invariant-culture string,
        /// except in the no-data case, which returns the number 0.
        /// </summary>
        private static Array GetirDeverVeYon(LandXMLAlignmentsAlignment alignment,decimal kilometre)
        {
            if (alignment.Cant == null || alignment.Cant.CantStation == null)
            {             
                return new object[] { 0, "cw" };
            }
            var cant = alignment.Cant;
            List<LandXMLAlignmentsAlignmentCantCantStation> cantListesi = alignment.Cant.CantStation.ToList();
            decimal value;
            string yon = null;
            value = new decimal();
            foreach (var item in cant.CantStation)
            {
                // The item's position is needed so the next entry can be read as the interval's
                // end.
                var index = cantListesi.IndexOf(item);

                decimal firstKm = Common.Yardimci.GetirCantDetaylar(item).KM;
                if (index == 0 && kilometre < firstKm)
                {
                    value = 0;
                    yon = "cw";
                    break;
                }
                decimal firstCant = Common.Yardimci.GetirCantDetaylar(item).Cant;
                string firstYon = Common.Yardimci.GetirCantDetaylar(item).Yon;

                // The last entry opens no interval. Reaching it means the station lay in none of
                // the earlier intervals, so the cant is 0.
                if (index == cantListesi.Count - 1)
                {
                    value = 0;
                    yon = "cw";
                    break;
                }

                decimal secondKm = Common.Yardimci.GetirCantDetaylar(cantListesi[index + 1]).KM;
                decimal secondCant = Common.Yardimci.GetirCantDetaylar(cantListesi[index + 1]).Cant;

                if (kilometre >= firstKm && kilometre < secondKm)
                {
                    value = ((secondCant - firstCant) / (secondKm - firstKm)) * (kilometre - firstKm) + firstCant;
                    yon = firstYon;
                    break;
                }            
            }
            value = Math.Round(value, 0);
            return new object[] { Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), yon };
        }


        /// <summary>
        /// Writes each row's seven cells joined by commas, one row per line, in list order. Every
        /// row needs at least seven elements, and each value uses its default ToString formatting.
        /// </summary>
        public static string NoktalardanTabloOlustur(List<Array> kesitler)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var kesit in kesitler)
            {
                stringBuilder.AppendLine(
                    kesit.GetValue(0) + "," +
                    kesit.GetValue(1) + "," +
                    kesit.GetValue(2) + "," +
                    kesit.GetValue(3) + "," +
                    kesit.GetValue(4) + "," +
                    kesit.GetValue(5) + "," +
                    kesit.GetValue(6));
            }
            return stringBuilder.ToString();

        }

    }
}
