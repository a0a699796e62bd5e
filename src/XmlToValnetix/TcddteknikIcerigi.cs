/*
 * Projects surveyed points onto a LandXML horizontal alignment and builds a single list of 13-slot
 * rows ordered by chainage. Besides the points, the list holds the alignment's geometry change
 * points and its vertical profile breakpoints, each with cant. GzgGetir walks the CoordGeom items
 * while carrying a running chainage. For each line, arc or spiral it finds the points lying beside
 * it and turns each into a chainage, a design elevation (from Prfhesap.Duzenleyici), a cant pair
 * (from GetirDeverVeYon), a height difference and a signed lateral offset, then adds the change
 * and vertical rows and sorts everything. NoktalardanTabloOlustur renders those rows as
 * comma-separated text, deverprofil writes them back into the LandXML object, and ucle is the
 * shared three-decimal formatter.
 */
using Common;
using Common.Enum;
using Common.Packages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace XmlToValnetix
{
    public static class TcddteknikIcerigi
    {
        /// <summary>
        /// Row layout used throughout: slot 0 chainage (decimal), 1 label or point name, 2
        /// elevation, 3 easting, 4 northing, 5 point height or a single space, 6 and 7 text, 8 and
        /// 9 the cant pair, 10 text, 11 point height minus design elevation, 12 lateral offset.
        /// Each ncndata row must hold name, easting, northing and height in slots 0 to 3. A point
        /// is emitted once for every element whose range and 50-unit band it falls in, so it can
        /// appear more than once.
        /// </summary>
        public static List<Array> GzgGetir(LandXML landXml, List<Array> ncndata)
        {
            #region HORİZONTAL GZG
            var alignment = landXml.Alignments.Alignment;

            // kilometre stays the alignment start chainage; guncelKm is advanced by each element's
            // length so that it holds the chainage at the start of the element being processed.
            decimal kilometre = alignment.staStart;
            decimal guncelKm = kilometre;

            // GzgKesitler collects the result rows; PlansurfKesitler collects only geometry change
            // rows, which are sorted and copied into GzgKesitler after the walk so that TS rows
            // can measure back to the preceding change row.
            List<Array> GzgKesitler = new List<Array>();
            List<Array> PlansurfKesitler = new List<Array>();

            // Lateral offset written into slot 12; for lines, arcs and spirals alike it comes out
            // positive when the point lies to the right of the direction of travel.
            double sapma = 0;

            foreach (var geom in alignment.CoordGeom.Items)
            {
                if (geom is LandXMLAlignmentsAlignmentCoordGeomLine)
                {
                    #region TANIMLAMALAR

                    var line = (LandXMLAlignmentsAlignmentCoordGeomLine)geom;

                    var baslangicX = Convert.ToDouble(line.Start.Split()[1]);
                    var baslangicY = Convert.ToDouble(line.Start.Split()[0]);
                    var bitisX = Convert.ToDouble(line.End.Split()[1]);
                    var bitisY = Convert.ToDouble(line.End.Split()[0]);

                    #endregion

                    // A start row is written only while the running chainage still equals the
                    // alignment start, for example when a line is the first element.
                    if (guncelKm == kilometre)
                    {
                        var yatayKot = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, guncelKm));
                        var deverData = GetirDeverVeYon(alignment, guncelKm);
                        PlansurfKesitler.Add(new object[] { Math.Round(kilometre, 3), "PB", yatayKot, baslangicX, baslangicY, " ", " ", " ", deverData.GetValue(0), deverData.GetValue(1), " ", " ", " " });
                    }

                    foreach (var item in ncndata)
                    {
                        #region TALON TANIMLAMALARI

                        var nokTadi = Convert.ToString(item.GetValue(0));
                        var east = Convert.ToDouble(item.GetValue(1));
                        var nort = Convert.ToDouble(item.GetValue(2));
                        var baslangictenkot = Convert.ToDouble(item.GetValue(3));

                        //Kutupsal dönüşüm matrisi
                        var X = ((bitisY - baslangicY) / Math.Sqrt(Math.Pow(bitisY - baslangicY, 2) + Math.Pow(bitisX - baslangicX, 2))) * (nort - baslangicY) + ((bitisX - baslangicX) / Math.Sqrt(Math.Pow(bitisY - baslangicY, 2) + Math.Pow(bitisX - baslangicX, 2))) * (east - baslangicX);
                        // X and Y rotate the point into a frame with its origin at the line start
                        // and its first axis along the unit direction to the line end: X is
                        // distance along the line, Y the signed perpendicular distance, positive
                        // to the right. Example: a line from (E 0, N 0) to (E 0, N 100) and a
                        // point at (E 5, N 30) give X = 30, Y = 5.
                        var Y = -((bitisX - baslangicX) / Math.Sqrt(Math.Pow(bitisY - baslangicY, 2) + Math.Pow(bitisX - baslangicX, 2))) * (nort - baslangicY) + ((bitisY - baslangicY) / Math.Sqrt(Math.Pow(bitisY - baslangicY, 2) + Math.Pow(bitisX - baslangicX, 2))) * (east - baslangicX);

                        //Hipotenüs değeri
                        var L = Math.Sqrt(Math.Pow(baslangicX - bitisX, 2) + Math.Pow(baslangicY - bitisY, 2));
                        #endregion

                        // Only points whose projection falls strictly inside the line (0 < X < L,
                        // L being the line length) and whose perpendicular distance is under 50
                        // are kept. The chainage is the line's start plus X, so in the example
                        // above a line starting at 1200 places the point at 1230.
                        if (X > 0 && (X - L) < 0 && Math.Abs(Y) < 50)
                        {
                            sapma = Y;
                            decimal komkm = guncelKm + Convert.ToDecimal(X);

                            var dever = GetirDeverVeYon(alignment, komkm);

                            double yatayKot = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, komkm));

                            // Slot 11 is the surveyed height minus the design elevation at the
                            // point's chainage, slot 12 the signed offset, both rounded to three
                            // decimals; slots 8 and 9 carry the cant pair.
                            GzgKesitler.Add(new object[] { Math.Round(komkm, 3), nokTadi, yatayKot, east, nort, baslangictenkot, " ", " ", dever.GetValue(0), dever.GetValue(1), " ", Math.Round(baslangictenkot - yatayKot, 3), Math.Round(sapma, 3) });
                        }
                    }

                    #region DOSYA OLUŞTURMA

                    // Moves the running chainage to the end of this line, which is the start of
                    // the next element.
                    guncelKm += line.length;

                    #endregion
                }
                else if (geom is LandXMLAlignmentsAlignmentCoordGeomCurve)
                {
                    #region TANIMLAMALAR

                    LandXMLAlignmentsAlignmentCoordGeomCurve curve = (LandXMLAlignmentsAlignmentCoordGeomCurve)geom;

                    var GirisX = Convert.ToDouble(curve.Start.Split()[1]);
                    var GirisY = Convert.ToDouble(curve.Start.Split()[0]);
                    var CikisX = Convert.ToDouble(curve.End.Split()[1]);
                    var CikisY = Convert.ToDouble(curve.End.Split()[0]);

                    // The centre uses the same northing-easting token order as start and end; the
                    // radius is parsed separately because the point's distance from the centre is
                    // compared against it.
                    var MerkezX = Convert.ToDouble(curve.Center.Split()[1]);
                    var MerkezY = Convert.ToDouble(curve.Center.Split()[0]);

                    var Ryaricapi = Convert.ToDouble(curve.radius);

                    double yatayKot = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, guncelKm));
                    var deverData = GetirDeverVeYon(alignment, guncelKm);
                    // The arc start row carries "R=radius L=arc length" in slot 6, both formatted
                    // by ucle.
                    PlansurfKesitler.Add(new object[] { Math.Round(guncelKm, 3), "SC", yatayKot, GirisX, GirisY, " ", "R=" + ucle(Ryaricapi) + " L=" + ucle(Convert.ToDouble(curve.length)), " ", deverData.GetValue(0), deverData.GetValue(1), " ", " ", " " });
                    #endregion

                    foreach (var item in ncndata)
                    {
                        #region TALON TANIMLAMALARI

                        var Nok_adi = Convert.ToString(item.GetValue(0));
                        var east = Convert.ToDouble(item.GetValue(1));
                        var nort = Convert.ToDouble(item.GetValue(2));
                        var baslangictenkot = Convert.ToDouble(item.GetValue(3));

                        // Azimuths are measured clockwise from north, since Atan2 takes the
                        // easting difference first, and are shifted into 0 to 2π so the angle
                        // differences below can wrap. Example: a point due west of the centre
                        // gives -π/2, stored as 3π/2.
                        double GX_GM = Math.Atan2(GirisX - MerkezX, GirisY - MerkezY);
                        if (GX_GM < 0) GX_GM += 2 * Math.PI;

                        double NOK_GM = Math.Atan2(east - MerkezX, nort - MerkezY);
                        if (NOK_GM < 0) NOK_GM += 2 * Math.PI;

                        // Offset is radius minus the point's distance from the centre, so it is
                        // positive for points between the arc and its centre; a point 495 from the
                        // centre of a 500 arc gets 5.
                        sapma = Convert.ToDouble(curve.radius) - Math.Sqrt(Math.Pow(MerkezX - east, 2) + Math.Pow(MerkezY - nort, 2));


                        // CX, CY is the point pushed radially onto the arc; its projection x1X
                        // onto the start-to-end chord must lie strictly between 0 and the chord
                        // length L for the point to be kept.
                        double CX = MerkezX + Math.Sin(NOK_GM) * Ryaricapi;
                        double CY = MerkezY + Math.Cos(NOK_GM) * Ryaricapi;

                        var x1X = ((CikisY - GirisY) / Math.Sqrt(Math.Pow(CikisY - GirisY, 2) + Math.Pow(CikisX - GirisX, 2))) * (CY - GirisY) + ((CikisX - GirisX) / Math.Sqrt(Math.Pow(CikisY - GirisY, 2) + Math.Pow(CikisX - GirisX, 2))) * (CX - GirisX);
                        var L = Math.Sqrt(Math.Pow(CikisX - GirisX, 2) + Math.Pow(CikisY - GirisY, 2));

                        //Sağa dönüş
                        if (curve.rot == "cw" && x1X > 0 && x1X < L && Math.Abs(sapma) < 50)
                        {
                            // On a clockwise arc the azimuth grows from start to point, so the
                            // swept angle is NOK_GM minus GX_GM, wrapped into 0 to 2π; times the
                            // radius it is the arc length from the arc start. Example: radius 500
                            // and 0.1 rad put the point 50 past guncelKm.
                            var merkezeGoreAci = NOK_GM - GX_GM;
                            if (merkezeGoreAci < 0) merkezeGoreAci += 2 * Math.PI;

                            decimal komkm = guncelKm + Convert.ToDecimal(merkezeGoreAci * Ryaricapi);

                            double yatayKot1 = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, komkm));

                            var dever = GetirDeverVeYon(alignment, komkm);

                            GzgKesitler.Add(new object[] { Math.Round(komkm, 3), Nok_adi, yatayKot1, east, nort, baslangictenkot, " ", " ", dever.GetValue(0), dever.GetValue(1), " ", Math.Round(baslangictenkot - yatayKot1, 3), Math.Round(sapma, 3) });
                        }

                        //Sola dönüş
                        if (curve.rot == "ccw" && x1X > 0 && x1X < L && Math.Abs(sapma) < 50)
                        {
                            // On a counter-clockwise arc the azimuth falls along the arc, so the
                            // difference is taken the other way; negating the offset keeps it
                            // positive on the right of travel, since the centre now lies to the
                            // left.
                            var merkezeGoreAci = GX_GM - NOK_GM;
                            if (merkezeGoreAci < 0) merkezeGoreAci += 2 * Math.PI;

                            sapma = sapma * -1;

                            decimal komkm = guncelKm + Convert.ToDecimal(merkezeGoreAci * Ryaricapi);

                            double yatayKot1 = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, komkm));

                            var dever = GetirDeverVeYon(alignment, komkm);

                            GzgKesitler.Add(new object[] { Math.Round(komkm, 3), Nok_adi, yatayKot1, east, nort, baslangictenkot, " ", " ", dever.GetValue(0), dever.GetValue(1), " ", Math.Round(baslangictenkot - yatayKot1, 3), Math.Round(sapma, 3) });
                        }
                        #endregion
                    }
                    #region DOSYA OLUŞTURMA
                    // The end-of-arc row is written after the points, at the chainage reached by
                    // adding the arc length.
                    guncelKm += curve.length;
                    var yatayKot2 = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, guncelKm));
                    var dever2 = GetirDeverVeYon(alignment, guncelKm);
                    PlansurfKesitler.Add(new object[] { Math.Round(guncelKm, 3), "CS", yatayKot2, CikisX, CikisY, " ", " ", " ", dever2.GetValue(0), dever2.GetValue(1), " ", " ", " " });

                    #endregion
                }
                else if (geom is LandXMLAlignmentsAlignmentCoordGeomSpiral)
                {
                    #region TANIMLAMALAR

                    LandXMLAlignmentsAlignmentCoordGeomSpiral spiral = (LandXMLAlignmentsAlignmentCoordGeomSpiral)geom;

                    var GirisX = Convert.ToDouble(spiral.Start.Split()[1]);
                    var GirisY = Convert.ToDouble(spiral.Start.Split()[0]);
                    var CikisX = Convert.ToDouble(spiral.End.Split()[1]);
                    var CikisY = Convert.ToDouble(spiral.End.Split()[0]);
                    // The PI token pair is the common target of both local frames used below, one
                    // set at the spiral start and one at its end.
                    var PIX = Convert.ToDouble(spiral.PI.Split()[1]);
                    var PIY = Convert.ToDouble(spiral.PI.Split()[0]);

                    string Donus_yonu = spiral.rot;
                    double spilength = Convert.ToDouble(spiral.length);
                    double yatayKot = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, guncelKm));
                    var deverData = GetirDeverVeYon(alignment, guncelKm);
                    #endregion

                    //Giriş Noktasından Çizebilir mi?
                    if (spiral.radiusStart.ToUpper() == "INF")
                    {
                        // End radius times length is the clothoid constant A², since radius times
                        // arc length is constant along a clothoid; its square root is the A
                        // printed in the start row. Example: radius 300 over 60 gives A² = 18000
                        // and A = 134.164.
                        double TSMerkezR = Convert.ToDouble(spiral.radiusEnd) * spilength;

                        PlansurfKesitler.Add(new object[] { Math.Round(guncelKm, 3), "TS", yatayKot, GirisX, GirisY, " ", "L=" + ucle(spilength) + " A=" + ucle(Math.Sqrt(TSMerkezR)), " ", deverData.GetValue(0), deverData.GetValue(1), " ", " ", " " });

                        var GiPIAci = Math.Atan2(PIX - GirisX, PIY - GirisY);
                        if (GiPIAci < 0) GiPIAci += 2 * Math.PI;

                        foreach (var item in ncndata)
                        {
                            #region TALON TANIMLAMALARI

                            var Nok_adi = Convert.ToString(item.GetValue(0));
                            var NOKX = Convert.ToDouble(item.GetValue(1));
                            var NOKY = Convert.ToDouble(item.GetValue(2));
                            var baslangictenkot = Convert.ToDouble(item.GetValue(3));

                            // X1 and Y_1 place the point in a frame at the spiral start whose
                            // first axis points to the PI; X2 projects it in the frame at the
                            // spiral end pointing to the PI. X1 > 0 and X2 > 0 keep points ahead
                            // of both ends toward the PI, and |Y_1| < 50 limits the lateral band.
                            var X1 = ((PIY - GirisY) / Math.Sqrt(Math.Pow(PIY - GirisY, 2) + Math.Pow(PIX - GirisX, 2))) * (NOKY - GirisY) + ((PIX - GirisX) / Math.Sqrt(Math.Pow(PIY - GirisY, 2) + Math.Pow(PIX - GirisX, 2))) * (NOKX - GirisX);
                            var Y_1 = -((PIX - GirisX) / Math.Sqrt(Math.Pow(PIY - GirisY, 2) + Math.Pow(PIX - GirisX, 2))) * (NOKY - GirisY) + ((PIY - GirisY) / Math.Sqrt(Math.Pow(PIY - GirisY, 2) + Math.Pow(PIX - GirisX, 2))) * (NOKX - GirisX);

                            var X2 = ((PIY - CikisY) / Math.Sqrt(Math.Pow(PIY - CikisY, 2) + Math.Pow(PIX - CikisX, 2))) * (NOKY - CikisY) + ((PIX - CikisX) / Math.Sqrt(Math.Pow(PIY - CikisY, 2) + Math.Pow(PIX - CikisX, 2))) * (NOKX - CikisX);
                            #endregion

                            if (X1 > 0 && X2 > 0 && Math.Abs(Y_1) < 50)
                            {
                                #region OFSET KILOMETRESİ HESAPLAMA

                                // ofset_L_hesapla takes the along-tangent distance third and the
                                // lateral distance fourth. For a clockwise spiral the lateral sign
                                // is flipped so that the point and the spiral's own series offset
                                // share a side convention. The result is the arc length, from the
                                // zero-curvature end, at which the spiral's normal passes through
                                // the point.
                                double OFSET_L = ofset_L_hesapla(Convert.ToDouble(spiral.radiusEnd), spilength, X1, Y_1);

                                if (Donus_yonu == "cw") OFSET_L = ofset_L_hesapla(Convert.ToDouble(spiral.radiusEnd), spilength, X1, -Y_1);
                                // A foot beyond the spiral's length belongs to the next element,
                                // so the point is skipped here; degisimR is the radius at that arc
                                // length (A² / S), which falls below the end radius only in that
                                // same case.
                                if (OFSET_L > spilength) continue;

                                double degisimR = TSMerkezR / OFSET_L;
                                if (degisimR < Convert.ToDouble(spiral.radiusEnd)) continue;
                                #endregion

                                #region sapma hesaplama
                                // The offset is the lateral gap between the point and the spiral
                                // at that arc length, Y_1 against the series offset X(S), divided
                                // by cos τ with τ = S² / (2A²) to turn it into a distance along
                                // the normal. The two rotations use opposite signs for the series
                                // term so the result stays positive to the right. Example: S = 60,
                                // A² = 18000 gives τ = 0.1 rad.
                                if (Donus_yonu == "cw") sapma = ((-Spiral_X_Hesapla(OFSET_L, Math.Sqrt(TSMerkezR)) + Y_1) / Math.Cos((OFSET_L * OFSET_L) / (2 * TSMerkezR)));
                                if (Donus_yonu == "ccw") sapma = ((Spiral_X_Hesapla(OFSET_L, Math.Sqrt(TSMerkezR)) + Y_1) / Math.Cos(((OFSET_L * OFSET_L) / (2 * TSMerkezR))));
                                #endregion

                                #region dosya yaz
                                // Measured from the spiral start, the arc length adds straight
                                // onto the start chainage.
                                decimal komkm = guncelKm + Convert.ToDecimal(OFSET_L);
                                var yatayKotSP = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, komkm));

                                var dever = GetirDeverVeYon(alignment, komkm);

                                GzgKesitler.Add(new object[] { Math.Round(komkm, 3), Nok_adi, yatayKotSP, NOKX, NOKY, baslangictenkot, " ", " ", dever.GetValue(0), dever.GetValue(1), " ", Math.Round(baslangictenkot - yatayKotSP, 3), Math.Round(sapma, 3) });

                                #endregion
                            }
                        }
                    }

                    //Çıkış noktasından Çizebilir mi?
                    if (spiral.radiusEnd.ToUpper() == "INF")
                    {
                        double STMerkezR = Convert.ToDouble(spiral.radiusStart) * spilength;

                        foreach (var item in ncndata)
                        {
                            #region TALON TANIMLAMALARI
                            string Nok_adi = Convert.ToString(item.GetValue(0));
                            var NOKX = Convert.ToDouble(item.GetValue(1));
                            var NOKY = Convert.ToDouble(item.GetValue(2));
                            var baslangictenkot = Convert.ToDouble(item.GetValue(3));


                            // Mirror of the first case: the frame sits at the spiral end and
                            // points back to the PI, so the spiral turns the opposite way as seen
                            // in it, which is why the counter-clockwise case flips the lateral
                            // sign here.
                            var X1 = ((PIY - CikisY) / Math.Sqrt(Math.Pow(PIY - CikisY, 2) + Math.Pow(PIX - CikisX, 2))) * (NOKY - CikisY) + ((PIX - CikisX) / Math.Sqrt(Math.Pow(PIY - CikisY, 2) + Math.Pow(PIX - CikisX, 2))) * (NOKX - CikisX);

                            var Y_1 = -((PIX - CikisX) / Math.Sqrt(Math.Pow(PIY - CikisY, 2) + Math.Pow(PIX - CikisX, 2))) * (NOKY - CikisY) + ((PIY - CikisY) / Math.Sqrt(Math.Pow(PIY - CikisY, 2) + Math.Pow(PIX - CikisX, 2))) * (NOKX - CikisX);

                            var X2 = ((PIY - GirisY) / Math.Sqrt(Math.Pow(PIY - GirisY, 2) + Math.Pow(PIX - GirisX, 2))) * (NOKY - GirisY) + ((PIX - GirisX) / Math.Sqrt(Math.Pow(PIY - GirisY, 2) + Math.Pow(PIX - GirisX, 2))) * (NOKX - GirisX);
                            #endregion

                            if (X1 > 0 && X2 > 0 && Math.Abs(Y_1) < 50)
                            {
                                #region OFSET KILOMETRESİ HESAPLAMA
                                double OFSET_L = ofset_L_hesapla(Convert.ToDouble(spiral.radiusStart), spilength, X1, Y_1);

                                if (Donus_yonu == "ccw") OFSET_L = ofset_L_hesapla(Convert.ToDouble(spiral.radiusStart), spilength, X1, -Y_1);
                                // Same skips as the start case, with the finite start radius in
                                // place of the end radius.
                                if (OFSET_L > spilength) continue;

                                double degisimR = STMerkezR / OFSET_L;

                                if (degisimR < Convert.ToDouble(spiral.radiusStart)) continue;
                                #endregion

                                #region Birinci bölge için sapma miktalırı hesaplanıyor
                                // Because this frame looks against the direction of travel, Y_1 is
                                // subtracted rather than added, keeping the offset positive to the
                                // right of travel as in every other branch.
                                if (Donus_yonu == "cw") sapma = ((-Spiral_X_Hesapla(OFSET_L, Math.Sqrt(STMerkezR)) - Y_1) / Math.Cos((OFSET_L * OFSET_L) / (2 * STMerkezR)));
                                if (Donus_yonu == "ccw") sapma = ((Spiral_X_Hesapla(OFSET_L, Math.Sqrt(STMerkezR)) - Y_1) / Math.Cos(((OFSET_L * OFSET_L) / (2 * STMerkezR))));
                                #endregion

                                #region dosya yaz
                                // OFSET_L is measured back from the spiral end, so the chainage is
                                // the element start plus the spiral length minus it. Example:
                                // start 2000, length 60, OFSET_L 15 give 2045.
                                decimal komkm = guncelKm + Convert.ToDecimal(spilength - OFSET_L);
                                var yatayKotSP = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, komkm));

                                var dever = GetirDeverVeYon(alignment, komkm);

                                GzgKesitler.Add(new object[] { Math.Round(komkm, 3), Nok_adi, yatayKotSP, NOKX, NOKY, baslangictenkot, " ", " ", dever.GetValue(0), dever.GetValue(1), " ", Math.Round(baslangictenkot - yatayKotSP, 3), Math.Round(sapma, 3) });

                                #endregion
                            }
                        }

                        // The end row is placed at the spiral's end chainage, after the points.
                        double yatayKot2 = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, guncelKm + Convert.ToDecimal(spilength)));
                        var dever2 = GetirDeverVeYon(alignment, guncelKm + Convert.ToDecimal(spilength));
                        PlansurfKesitler.Add(new object[] { Math.Round(guncelKm + Convert.ToDecimal(spilength), 3), "ST", yatayKot2, CikisX, CikisY, " ", "L=" + ucle(spilength) + " A=" + ucle(Math.Sqrt(STMerkezR)), " ", dever2.GetValue(0), dever2.GetValue(1), " ", " ", " " });
                    }

                    // The spiral length is added here even when neither block ran.
                    guncelKm += spiral.length;
                }

            }

            // Change rows are sorted by chainage before copying; LINQ OrderBy is stable, so rows
            // with equal chainage keep their insertion order. Every slot 0 here holds a boxed
            // decimal, so the default comparer can compare them.
            PlansurfKesitler = PlansurfKesitler.OrderBy(x => x.GetValue(0)).ToList();

            for (int i = 0; i < PlansurfKesitler.Count; i++)
            {
                decimal Km = Convert.ToDecimal(PlansurfKesitler[i].GetValue(0));
                string Etap = Convert.ToString(PlansurfKesitler[i].GetValue(1));
                decimal komKot = Convert.ToDecimal(PlansurfKesitler[i].GetValue(2));
                decimal PIX = Convert.ToDecimal(PlansurfKesitler[i].GetValue(3));
                decimal PIY = Convert.ToDecimal(PlansurfKesitler[i].GetValue(4));
                string PlanStateData = Convert.ToString(PlansurfKesitler[i].GetValue(6));

                // A TS row after the first change row gets "L=" in slot 10 with the distance back
                // to the preceding change row. Example: a previous row at 1450.000 and a TS at
                // 1530.250 give "L=80.250".
                if (Etap == "TS" && i != 0)
                {
                    double lengt = Convert.ToDouble(Math.Round(Km - Convert.ToDecimal((PlansurfKesitler[i - 1].GetValue(0))), 2));
                    // Slot 6 of the change row moves into slot 7 and slot 6 is left blank;
                    // NoktalardanTabloOlustur writes slot 7 before slot 6, so the text lands in
                    // the same output column as point annotations.
                    GzgKesitler.Add(new object[] { Math.Round(Km, 3), Etap, Math.Round(komKot, 3), PIX, PIY, " ", " ", PlanStateData, PlansurfKesitler[i].GetValue(8), PlansurfKesitler[i].GetValue(9), "L=" + ucle(lengt), " ", " " });
                }
                else
                {
                    GzgKesitler.Add(new object[] { Math.Round(Km, 3), Etap, Math.Round(komKot, 3), PIX, PIY, " ", " ", PlanStateData, PlansurfKesitler[i].GetValue(8), PlansurfKesitler[i].GetValue(9), " ", " ", " " });
                }
            }
            #endregion

            #region DEVER VE YON

            var profileAlignment = landXml.Alignments.Alignment.Profile.ProfAlign;

            // Neighbouring vertical elements are found by their position in this list through
            // IndexOf.
            var List = ((object[])landXml.Alignments.Alignment.Profile.ProfAlign.Items).ToList();

            var first = Common.Yardimci.GetirProfilAlignDetaylar(List[0]).KM;



            // TalonData rows: 0 chainage, 1 elevation, 2 kind ("Line", "parabola", "curve",
            // "PVI"), 3 incoming grade E, 4 outgoing grade K, 5 length, 6 radius, 7 label; the
            // loop after this one turns them into result rows.
            List<Array> TalonData = new List<Array>();
            foreach (var item in ((object[])profileAlignment.Items))
            {
                object prevItem;
                object nextItem = null;

                // The first item produces no rows of its own; its values are still read as
                // prevInfo for the second item.
                if (List.IndexOf(item) == 0)
                {
                    prevItem = null;
                    continue;
                }
                else if (List.IndexOf(item) == List.Count - 1)
                {
                    prevItem = List[List.IndexOf(item) - 1];
                }
                else
                {
                    prevItem = List[List.IndexOf(item) - 1];
                    nextItem = List[List.IndexOf(item) + 1];
                }

                bool isFirst = prevItem == null;
                bool isLast = nextItem == null;

                ProfilAlignPackage info = Yardimci.GetirProfilAlignDetaylar(item);

                ProfilAlignPackage prevInfo = isFirst ? new ProfilAlignPackage() : Yardimci.GetirProfilAlignDetaylar(prevItem);
                ProfilAlignPackage nextInfo = isLast ? new ProfilAlignPackage() : Yardimci.GetirProfilAlignDetaylar(nextItem);


                ProfilAlignPackage pviInfo = new ProfilAlignPackage();

                decimal beforKM = prevInfo.KM;
                decimal beforKot = prevInfo.Kot;
                decimal beforeLenth = prevInfo.Length;

                decimal currentKM = info.KM;
                decimal currentKot = info.Kot;
                decimal currentLength = info.Length;

                decimal nextKM = nextInfo.KM;
                decimal nextKot = nextInfo.Kot;
                decimal nextLength = nextInfo.Length;

                // A predecessor with zero length is a plain point; a "Line" row labelled PVI is
                // written at it with the grade from it to the current item.
                if (beforeLenth == 0)
                {
                    var egim = (currentKot - beforKot) / (currentKM - beforKM);
                    var pviKM = currentKM - currentLength / 2;
                    TalonData.Add(new object[] { beforKM, beforKot, "Line", egim, 0, pviKM, 0, "PVI" });
                }

                if (isFirst)
                {

                    var egim = (nextKot - currentKot) / (nextKM - currentKM);
                    var pviKM = nextKM - nextLength / 2;
                    TalonData.Add(new object[] { currentKM, currentKot, "Line", 0, egim, pviKM, 0, "M1" });
                }
                else
                {
                    decimal pvcE, pviKot;
                    object[] pvcData;

                    // The last item closes the profile with an S1 row carrying the incoming grade,
                    // and the loop stops there.
                    if (isLast)
                    {
                        pvcE = (currentKot - beforKot) / (currentKM - beforKM);
                        pviKot = currentKM - beforKM - beforeLenth / 2;
                        pvcData = new object[] { currentKM, currentKot, "Line", pvcE, 0, pviKot, 0, "S1" };
                        TalonData.Add(pvcData);
                        break;
                    }
                    else
                    {
                        pvcE = (currentKot - beforKot) / (currentKM - beforKM);
                        var pvcK = (nextKot - currentKot) / (nextKM - currentKM);

                        // EkstraNoktaMi is true when this item sits within 0.1 of where the
                        // previous element's half-length ends or the next one's begins; such items
                        // add no rows.
                        bool kesisim = EkstraNoktaMi(beforKM, nextKM, currentKM, beforeLenth, nextLength);

                        if (!kesisim)
                        {
                            // From here currentKM is the start of the vertical curve, half its
                            // length before the item's chainage. pvcKot and pvtKot extend the
                            // incoming and outgoing grades from the item's elevation by half a
                            // length. Example: elevation 100, E = 0.01, K = -0.02 and length 200
                            // give 99 at the start and 98 at the end.
                            currentKM = currentKM - currentLength / 2;
                            var pvcKot = currentKot - pvcE * currentLength / 2;
                            var pvtKot = currentKot + pvcK * currentLength / 2;

                            // pviKm is the design elevation at the item's own chainage; it fills
                            // the elevation slot of the PVI rows.
                            double pviKm = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, (currentKM + currentLength / 2)));

                            // A line item yields one row; parabola and curve items yield start,
                            // middle and end rows, the curve kind carrying info.Radius in slot 6.
                            if (info.ProfilAlignTip == ProfileAlignTip.Line)
                            {
                                //pvc data hesaplaarı
                                pvcData = new object[] { currentKM, currentKot, "Line", pvcK, 0, nextKM - nextLength / 2 - currentKM, 0, "PVI" };
                                TalonData.Add(pvcData);
                            }
                            else if (info.ProfilAlignTip == ProfileAlignTip.Parabol)
                            {
                                //pvc data hesaplaarı
                                pvcData = new object[] { currentKM, pvcKot, "parabola", pvcE, pvcK, currentLength, 0, "PVC" };
                                TalonData.Add(pvcData);

                                //PVI data hesaplaarı
                                var pviData = new object[] { currentKM + currentLength / 2, pviKm, "PVI", pvcE, pvcK, currentLength, 0, "PVI" };
                                TalonData.Add(pviData);

                                //pvt data hesaplaarı
                                var pvtData = new object[] { currentKM + currentLength, pvtKot, "Line", pvcK, 0, nextLength, 0, "PVT" };
                                TalonData.Add(pvtData);
                            }
                            else if (info.ProfilAlignTip == ProfileAlignTip.Curve)
                            {
                                //pvc data hesaplaarı
                                var pvcData1 = new object[] { currentKM, pvcKot, "curve", pvcE, pvcK, currentLength, info.Radius, "PVC" };
                                TalonData.Add(pvcData1);

                                //PVI data hesaplaarı
                                var pviData1 = new object[] { currentKM + currentLength / 2, pviKm, "PVI", pvcE, pvcK, currentLength, 0, "PVI" };
                                TalonData.Add(pviData1);

                                //pvt data hesaplaarı
                                var pvtData = new object[] { currentKM + currentLength, pvtKot, "Line", pvcK, 0, nextLength, 0, "PVT" };
                                TalonData.Add(pvtData);
                            }
                        }
                    }
                }
            }

            // Turns each vertical row into a result row with blank coordinates and the cant at its
            // chainage, with the annotation in slot 6.
            for (int i = 0; i < TalonData.Count; i++)
            {
                var km = Convert.ToDecimal(TalonData[i].GetValue(0));
                var kot = Convert.ToDecimal(TalonData[i].GetValue(1));
                var talon = Convert.ToString(TalonData[i].GetValue(2));
                var E = Convert.ToDecimal(TalonData[i].GetValue(3));
                var K = Convert.ToDecimal(TalonData[i].GetValue(4));
                var length = Convert.ToDecimal(TalonData[i].GetValue(5));
                var radius = Convert.ToDecimal(TalonData[i].GetValue(6));
                var etap = Convert.ToString(TalonData[i].GetValue(7));

                var dever = GetirDeverVeYon(alignment, km);

                string add = "";
                // The first vertical row is labelled M1 with no annotation, whatever label it
                // carried.
                if (i != 0)
                {
                    if (etap == "PVC")
                    {
                        // Grades are shown per mille: E = 0.0125 becomes "12.500‰".
                        add = ucle(Convert.ToDouble(E * 1000)) + "‰";
                    }
                    else if (etap == "PVI")
                    {
                        if (talon == "curve")
                        {
                            add = "R=" + ucle(Convert.ToDouble(radius));
                        }
                        else
                        {
                            // Without a stored radius, the radius is length divided by the grade
                            // change; length 200 and K − E = −0.03 give "R=-6666.667". Equal
                            // grades give a blank instead of a division by zero.
                            add = (K - E) == 0 ? " " : "R=" + ucle(Convert.ToDouble(length / (K - E)));
                        }
                    }
                    else if (etap == "S1")
                    {
                        add = ucle(Convert.ToDouble(E * 1000)) + "‰";
                    }
                }
                else
                {
                    add = " ";
                    etap = "M1";
                }

                GzgKesitler.Add(new object[] { Math.Round(km, 3), etap, Math.Round(kot, 3), " ", " ", " ", add, " ", dever.GetValue(0), dever.GetValue(1), " ", " ", " " });
            }
            #endregion

            // A final stable sort by chainage merges point rows, change rows and vertical rows.
            GzgKesitler = GzgKesitler.OrderBy(x => x.GetValue(0)).ToList();

            return GzgKesitler;
        }
        /// <summary>
        /// True when guncelKm is within 0.1 of the previous element's km plus half its length, or
        /// of the next element's km minus half its length. Example: a previous element at 1000 with
        /// length 200 ends at 1100, so 1100.05 counts.
        /// </summary>
        private static bool EkstraNoktaMi(decimal oncekiKm, decimal sonrakiKm, decimal guncelKm, decimal oncekiLength, decimal sonrakiLength)
        {
            var eleft = Math.Abs((oncekiKm + oncekiLength / 2) - guncelKm) < (decimal)0.1;
            var eright = Math.Abs((sonrakiKm - sonrakiLength / 2) - guncelKm) < (decimal)0.1;
            return eleft || eright;
        }

        /// <summary>
        /// Multiplies 1 through the integer part of faktor; for 0 the loop does not run and 1 is
        /// returned. Example: 5 gives 120. The series below call it with 0 to 8.
        /// </summary>
        static double Faktoryel(double faktor)
        {
            double n = 1;
            for (int i = 1; i <= faktor; i++) { n = n * i; }
            if (faktor == 0) n = 1;
            return n;
        }
        /// <summary>
        /// Sums the first four terms of the clothoid's lateral offset series at arc length L with
        /// Sip_kat = A, the first term being L³/(6A²). Example: L = 60 and A² = 18000 give a first
        /// term of 2.0.
        /// </summary>
        static double Spiral_X_Hesapla(double L, double Sip_kat)
        {
            double x = 0;
            for (int i = 1; i <= 4; i++)
            {
                int k = 2 * i - 1;
                x += (Math.Pow(-1, i - 1) * Math.Pow(L, (4 * i - 1))) / ((4 * i - 1) * Faktoryel(k) * Math.Pow(Sip_kat, (4 * i - 2)) * Math.Pow(2, (2 * i - 1)));
            }
            return x;
        }
        /// <summary>
        /// Sums five terms of the series for the clothoid's distance along its starting tangent,
        /// beginning L − L⁵/(40A⁴) for arc length L and parameter Sip_kat = A.
        /// </summary>
        static double Spiral_Y_Hesapla(double L, double Sip_kat)
        {
            double y = 0;
            for (int i = 1; i <= 5; i++)
            {
                int k = 2 * i - 2;
                y += (Math.Pow(-1, i - 1) * Math.Pow(L, (4 * i - 3))) / ((4 * i - 3) * Faktoryel(k) * Math.Pow(Sip_kat, (4 * i - 4)) * Math.Pow(2, (2 * i - 2)));
            }
            return y;
        }
        /// <summary>
        /// Bisects the tangent angle hs between 0 and π, with SS = R·L = A² and the matching arc
        /// length S = √(2·hs·A²) from τ = S²/(2A²). Q is the along-tangent position where the
        /// spiral's normal at S meets the lateral level −Xp, which is why callers choose the sign
        /// of the lateral value by rotation. The search stops when Q matches Yp within 1e-6 or
        /// after 1000 halvings, and the arc length is recomputed from the last hs.
        /// </summary>
        static double ofset_L_hesapla(double R, double L, double Yp, double Xp)
        {
            double hs = 0;
            double hs2 = 0;
            double hs3 = Math.PI;
            double S;
            double SS = L * R;
            for (int k = 0; k < 1000; k++)
            {
                hs = (hs2 + hs3) / 2;

                S = Math.Sqrt(hs * 2 * SS);

                var Q = Spiral_Y_Hesapla(S, Math.Sqrt(SS)) + Math.Tan(hs) * (Xp + Spiral_X_Hesapla(S, Math.Sqrt(SS)));
                if ((Yp - Q) < 0.000001 && (Yp - Q) > -0.000001) { break; }
                // An overshooting Q lowers the upper bound and a short one raises the lower bound,
                // which relies on Q growing with hs over the interval.
                if (Q > Yp || ((Yp - Q) < 0.0000001 && (Yp - Q) > -0.0000001)) hs3 = hs;
                if (Q < Yp || ((Yp - Q) < 0.0000001 && (Yp - Q) > -0.0000001)) hs2 = hs;
            }
            S = Math.Sqrt(2 * hs * R * L);
            return S;
        }

        /// <summary>
        /// Returns {cant, cant, direction}: the interpolated value goes in slot 0 when the
        /// direction is "cw" and in slot 1 otherwise, as an invariant-culture string, while the
        /// other slot holds integer 0.
        /// </summary>
        public static Array GetirDeverVeYon(LandXMLAlignmentsAlignment alignment, decimal kilometre)
        {
            // Without cant stations both slots are integer 0 and the direction is "cw".
            if (alignment.Cant?.CantStation == null)
            {
                return new object[] { 0, 0, "cw" };
            }
            else
            {
                var cansta = alignment.Cant;

                List<LandXMLAlignmentsAlignmentCantCantStation> list = alignment.Cant.CantStation.ToList();
                decimal angle = default;
                string angleCW = null;

                // Stations are read in array order: before the first station, or from the last one
                // on, cant is 0 "cw". Between two stations it is interpolated linearly and takes
                // the first station's direction. Example: 0 at 1000 and 150 at 1100 give 60 at
                // 1040. An empty station array leaves angleCW null, which takes the second return
                // branch.
                foreach (var item in cansta.CantStation)
                {
                    var currentIndex = list.IndexOf(item);

                    var bKM = Yardimci.GetirCantDetaylar(item).KM;

                    //baslangicta dever varmı
                    if (currentIndex == 0 && kilometre < bKM)
                    {
                        angle = 0;
                        angleCW = "cw";
                        break;
                    }

                    decimal bLevel = Yardimci.GetirCantDetaylar(item).Cant;
                    string bCW = Yardimci.GetirCantDetaylar(item).Yon;

                    if (currentIndex == list.Count - 1)
                    {
                        angle = 0;
                        angleCW = "cw";
                        break;
                    }

                    decimal eKM = Yardimci.GetirCantDetaylar(list[currentIndex + 1]).KM;
                    decimal eLevel = Yardimci.GetirCantDetaylar(list[currentIndex + 1]).Cant;

                    if (kilometre >= bKM && kilometre < eKM)
                    {
                        angle = ((eLevel - bLevel) / (eKM - bKM)) * (kilometre - bKM) + bLevel;
                        angleCW = bCW;
                        break;
                    }
                }

                // Math.Round on a decimal with no mode rounds halves to even, so 60.5 becomes 60
                // and 61.5 becomes 62.
                angle = Math.Round(angle, 0);

                if (angleCW == "cw")
                {
                    return new object[] { Convert.ToString(angle, System.Globalization.CultureInfo.InvariantCulture), 0, angleCW };
                }
                else
                {
                    return new object[] { 0, Convert.ToString(angle, System.Globalization.CultureInfo.InvariantCulture), angleCW };
                }
            }
        }

        /// <summary>
        /// kesitlerdeki noktaları tablo halinde oluşturuyor 
        /// </summary>
        public static string NoktalardanTabloOlustur(List<Array> kesitler)
        {
            // Writes one line per row with 13 comma-separated fields, slots 6 and 7 in swapped
            // order; null slots become empty text.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var item in kesitler)
            {
                stringBuilder.AppendLine(item.GetValue(0) + "," + item.GetValue(1) + "," + item.GetValue(2) + "," + item.GetValue(3) + "," + item.GetValue(4) + "," + item.GetValue(5) + "," + item.GetValue(7) + "," + item.GetValue(6) + "," + item.GetValue(8) + "," + item.GetValue(9) + "," + item.GetValue(10) + "," + item.GetValue(11) + "," + item.GetValue(12));
            }
            string NoktalarTablosu = stringBuilder.ToString();

            return NoktalarTablosu;
        }

        /// <summary>
        /// nok deyerlerını LandXml nesnesine yazma işlemini gerçekleştirir.
        /// </summary>
        public static LandXML deverprofil(LandXML landXml, List<Array> kesitler)
        {
            // Each builder collects space-separated "chainage value" pairs for one of the three
            // ProfSurf lists.
            StringBuilder yataydeverlistesi = new StringBuilder();
            StringBuilder nokoffsetyazısı = new StringBuilder();
            StringBuilder deverfarkı = new StringBuilder();

            List<LandXMLCgPoint> cgpoints = new List<LandXMLCgPoint>();

            foreach (var item in kesitler)
            {
                var name = item.GetValue(0);

                // Only point rows hold something other than a single space in slot 5, so only they
                // become CgPoints and offset or height-difference entries; change and vertical
                // rows feed only the cant list.
                if (Convert.ToString(item.GetValue(5)) != " ")
                {
                    // The value uses northing, easting, height order, the same token order the
                    // coordinate strings were read in; the code field holds the height difference.
                    LandXMLCgPoint nokBilgi = new LandXMLCgPoint()
                    {
                        name = Convert.ToString(item.GetValue(1)),
                        code = Convert.ToString(item.GetValue(11)),
                        value = Convert.ToString(item.GetValue(4)) + " " + Convert.ToString(item.GetValue(3)) + " " + Convert.ToString(item.GetValue(5))
                    };
                    cgpoints.Add(nokBilgi);

                    var sapma = Convert.ToDecimal(item.GetValue(12));
                    var ner = Convert.ToDecimal(item.GetValue(11));
                    nokoffsetyazısı.Append(name + " " + sapma + " ");
                    deverfarkı.Append(name + " " + ner + " ");
                }

                // The larger cant slot is written; with the other slot at 0 this picks the filled
                // one unless it is negative. Example: {0, "60", "ccw"} gives 60.
                var komKot = Convert.ToDecimal(item.GetValue(8));
                if (komKot < Convert.ToDecimal(item.GetValue(9)))
                {
                    komKot = Convert.ToDecimal(item.GetValue(9));
                }


                yataydeverlistesi.Append(name + " " + komKot + " ");



            }

            // Replaces any existing CgPoints with the points from these rows.
            landXml.CgPoints = new LandXMLCgPoints() { CgPoint = cgpoints.ToArray() };



            LandXMLAlignmentsAlignmentProfileProfSurf surfase0 = new LandXMLAlignmentsAlignmentProfileProfSurf()
            {
                name = "deverlistesi",
                PntList2D = yataydeverlistesi.ToString(),
                state = "existing"
            };
            LandXMLAlignmentsAlignmentProfileProfSurf surfase1 = new LandXMLAlignmentsAlignmentProfileProfSurf()
            {
                name = "nok_ofset",
                PntList2D = nokoffsetyazısı.ToString(),
                state = "existing"
            };
            LandXMLAlignmentsAlignmentProfileProfSurf surfase2 = new LandXMLAlignmentsAlignmentProfileProfSurf()
            {
                name = "nok_kotfarki",
                PntList2D = deverfarkı.ToString(),
                state = "existing"
            };
            // Replaces the profile's ProfSurf array with exactly these three lists; the LandXML
            // instance passed in is changed and returned.
            landXml.Alignments.Alignment.Profile.ProfSurf = new LandXMLAlignmentsAlignmentProfileProfSurf[] { surfase0, surfase1, surfase2 };

            return landXml;
        }



        /// <summary>
        /// Rounds to three decimals and pads with zeros, using the current culture's decimal
        /// separator: 12.3456 gives "12.346" and 5 gives "5.000".
        /// </summary>
        public static string ucle(double sayi)
        {
            return string.Format("{0:0.000}", (Math.Round(sayi, 3)));
        }
    }
}
