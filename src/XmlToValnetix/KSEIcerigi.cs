/*
 * Builds cross-section text from a LandXML alignment and surveyed points. KseGetir projects each
 * point onto the alignment's lines, arcs and spirals to get a station and a signed offset. It then
 * groups points whose stations lie within 0.2 of each other into sections and fills the gaps in
 * each ring of points with arcs of radius 2.62. EnkesitListesiOlustur writes the section header
 * rows as a station list framed by "$ENKLIST" and "$SON". TipkesittenEnkesitOlustur and
 * GabariKesitleriOlustur walk lists framed by the same markers and write, for every station,
 * either DXF polyline vertices or a fixed 32-point outline tilted by the interpolated cant.
 * NoktalardanEnkesitOlustur prints rows in the same line format.
 */
using Common;
using DXFLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace XmlToValnetix
{
    /// <summary>
    /// Every member is static and no field is kept, so calls can come in any order; the only data
    /// shared between methods are the lists passed in and returned.
    /// </summary>
    public static class KSEIcerigi
    {

        /// <summary>
        /// Reads each ncndata row as name, two plan coordinates and elevation, and skips empty
        /// rows. The second value is paired with token 1 of the alignment coordinate strings and
        /// the third value with token 0. Every point is tested against every geometry element, so a
        /// point near two elements can give two rows. What is returned depends on aranokta, as
        /// described at the end of the method.
        /// </summary>
        public static List<Array> KseGetir(LandXML landXml, List<Array> ncndata, bool aranokta)
        {
            var alignment = landXml.Alignments.Alignment;
            // Running station at the start of the current element. It is advanced only after all
            // points have been tested against the element, so a station inside the element is this
            // value plus the distance along it.
            decimal kilometre = alignment.staStart;
            var ncnkesit = new List<Array>();
            // Shared by all element types. Each accepted point overwrites it before it is stored,
            // so no value carries over from an earlier element.
            double sapma = 0;
            foreach (object item in alignment.CoordGeom.Items)
            {
                if (item is LandXMLAlignmentsAlignmentCoordGeomLine cizgiItem)
                {
                    double cs = Convert.ToDouble(cizgiItem.Start.Split()[1]);
                    double cn = Convert.ToDouble(cizgiItem.Start.Split()[0]);
                    double ces = Convert.ToDouble(cizgiItem.End.Split()[1]);
                    double cen = Convert.ToDouble(cizgiItem.End.Split()[0]);

                    foreach (Array enksatir in ncndata)
                    {
                        if (enksatir.Length == 0) continue;
                        string isim = Convert.ToString(enksatir.GetValue(0));
                        double dogu = Convert.ToDouble(enksatir.GetValue(1));
                        double kuzey = Convert.ToDouble(enksatir.GetValue(2));
                        double kot = Convert.ToDouble(enksatir.GetValue(3));

                        // Sapma is the distance along the line from its start and x is the signed
                        // distance across it, both taken with the unit direction start→end. xf is
                        // the line length. Example: start (token0, token1) = (0, 0), end (100, 0),
                        // and a point with third value 30 and second value 4 give Sapma 30, x 4
                        // and xf 100.
                        var Sapma = ((cen - cn) / Math.Sqrt(Math.Pow(cen - cn, 2) + Math.Pow(ces - cs, 2))) * (kuzey - cn) + ((ces - cs) / Math.Sqrt(Math.Pow(cen - cn, 2) + Math.Pow(ces - cs, 2))) * (dogu - cs);
                        var x = -((ces - cs) / Math.Sqrt(Math.Pow(cen - cn, 2) + Math.Pow(ces - cs, 2))) * (kuzey - cn) + ((cen - cn) / Math.Sqrt(Math.Pow(cen - cn, 2) + Math.Pow(ces - cs, 2))) * (dogu - cs);
                        var xf = Math.Sqrt((Math.Pow((cs - ces), 2) + Math.Pow((cn - cen), 2)));

                        // Only points that project strictly inside the line and lie less than 50
                        // from it are kept. A zero-length line gives NaN, so every comparison
                        // fails and no point is kept.
                        if (Sapma > 0 && ((Sapma - xf) < 0) && Math.Abs(x) < 50)
                        {

                            double sapmadeger = x;
                            sapma = sapmadeger;
                            decimal noktaKm = kilometre + Convert.ToDecimal(Sapma);
                            // Prfhesap.Duzenleyici is called with the raw running station before
                            // KmEsitligihesap.Duzenleyici replaces it. The fifth field is
                            // therefore keyed to the unreplaced station, while the first field
                            // holds the replaced one.
                            var yv = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, noktaKm));
                            noktaKm = Convert.ToDecimal(KmEsitligihesap.Duzenleyici(alignment, noktaKm));
                            // Row layout: station, offset, elevation, name, Prfhesap value, and
                            // the sapmaHesabi value (always 0 on lines). The sorting and grouping
                            // below read fields by these positions.
                            var ncnelement = new object[] { noktaKm, sapma, kot, isim, yv, 0 };
                            ncnkesit.Add(ncnelement);
                        }
                    }
                    // The station is advanced after the inner loop, so every point on this element
                    // shares the same start station.
                    kilometre += cizgiItem.length;

                }
                if (item is LandXMLAlignmentsAlignmentCoordGeomCurve egriItem)
                {
                    double cs = Convert.ToDouble(egriItem.Start.Split()[1]);
                    double cn = Convert.ToDouble(egriItem.Start.Split()[0]);
                    double ces = Convert.ToDouble(egriItem.End.Split()[1]);
                    double cen = Convert.ToDouble(egriItem.End.Split()[0]);
                    // Center gives the arc centre, with the same token order as Start and End.
                    double merkezx = Convert.ToDouble(egriItem.Center.Split()[1]);
                    double merkezy = Convert.ToDouble(egriItem.Center.Split()[0]);
                    //dz=sqrt((sn-mn)^2+(se-me)^2)-r 

                    double yaricap = Convert.ToDouble(egriItem.radius);
                    foreach (Array enksatir in ncndata)
                    {
                        if (enksatir.Length == 0)
                            continue;

                        string isim = Convert.ToString(enksatir.GetValue(0));
                        var dogu = Convert.ToDouble(enksatir.GetValue(1));
                        var kuzey = Convert.ToDouble(enksatir.GetValue(2));
                        var kot = Convert.ToDouble(enksatir.GetValue(3));

                        //__hesaplama
                        var aci = Math.Atan2(cs - merkezx, cn - merkezy);

                        if (aci < 0)
                            aci += 2 * Math.PI;

                        var aci2 = Math.Atan2(dogu - merkezx, kuzey - merkezy);

                        if (aci2 < 0)
                            aci2 += 2 * Math.PI;

                        // Radius minus the distance from the centre: positive inside the circle,
                        // negative outside. Example: radius 500 and a point 497 from the centre
                        // give 3.
                        sapma = Convert.ToDouble(egriItem.radius) - Math.Sqrt((Math.Pow((merkezx - dogu), 2)) + (Math.Pow((merkezy - kuzey), 2)));

                        // Foot point on the circle, taken along the point's own direction from the
                        // centre.
                        double kaziminx = merkezx + (Math.Sin(aci2) * yaricap);
                        double kaziminy = merkezy + (Math.Cos(aci2) * yaricap);

                        double rPi = (Math.Pow((cs - ces), 2) + Math.Pow((cn - cen), 2));
                        // rPix projects that foot point onto the chord start→end, and daire is the
                        // chord length. A point is accepted only when its foot falls strictly
                        // between the chord ends along the chord and it lies less than 50 from the
                        // arc.
                        double rPix = (cen - cn) / ((Math.Sqrt(rPi))) * (kaziminy - cn) + (ces - cs) / ((Math.Sqrt(rPi))) * (kaziminx - cs);
                        double daire = (Math.Sqrt(Math.Pow((cs - ces), 2) + Math.Pow((cn - cen), 2)));

                        // For cw the swept angle from the arc start to the point is aci2 − aci,
                        // wrapped. Example: aci 350° and aci2 10° give −340°, which wraps to 20° =
                        // 0.349 rad; with radius 500 the point is 174.5 past the arc start.
                        if (egriItem.rot == "cw" && rPix > 0 && rPix < daire && Math.Abs(sapma) < 50)
                        {
                            var birim = aci2 - aci;
                            if (birim < 0)
                                birim += 2 * Math.PI;
                            decimal noktaKm = kilometre + Convert.ToDecimal(birim * yaricap);
                            var ycant = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, noktaKm));
                            noktaKm = Convert.ToDecimal(KmEsitligihesap.Duzenleyici(alignment, noktaKm));
                            var ncnelement = new object[] { noktaKm, sapma, kot, isim, ycant, sapmaHesabi(yaricap) };
                            ncnkesit.Add(ncnelement);
                        }
                        // For ccw the sweep is measured the other way, and both the offset and the
                        // sixth field are negated, so cw arcs keep inside-positive offsets and ccw
                        // arcs store the opposite sign.
                        if (egriItem.rot == "ccw" && rPix > 0 && rPix < daire && Math.Abs(sapma) < 50)
                        {
                            var birim = aci - aci2;
                            if (birim < 0)
                                birim += 2 * Math.PI;
                            sapma = sapma * -1;
                            decimal noktaKm = kilometre + Convert.ToDecimal(birim * yaricap);
                            var ycant = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, noktaKm));
                            noktaKm = Convert.ToDecimal(KmEsitligihesap.Duzenleyici(alignment, noktaKm));
                            var ncnelement = new object[] { noktaKm, sapma, kot, isim, ycant, sapmaHesabi(yaricap) * -1 };
                            ncnkesit.Add(ncnelement);
                        }

                    }
                    // Advance by the arc length, whether or not any point matched.
                    kilometre += egriItem.length;
                }

                // Points are handled only when radiusStart or radiusEnd is "INF"
                // (case-insensitive). If both radii are finite, no row is produced, but the
                // station still advances by the spiral length.
                if (item is LandXMLAlignmentsAlignmentCoordGeomSpiral spralItem)
                {
                    double sstart = Convert.ToDouble(spralItem.Start.Split()[1]);
                    double nstart = Convert.ToDouble(spralItem.Start.Split()[0]);
                    double send = Convert.ToDouble(spralItem.End.Split()[1]);
                    double nend = Convert.ToDouble(spralItem.End.Split()[0]);
                    // The PI coordinates give the direction of the tangent that the spiral leaves
                    // or joins.
                    double spirxstart = Convert.ToDouble(spralItem.PI.Split()[1]);
                    double spiryend = Convert.ToDouble(spralItem.PI.Split()[0]);
                    var spiraldirection = spralItem.rot;
                    var length = Convert.ToDouble(spralItem.length);
                    // Spiral from tangent to curve. The local frame has its origin at the spiral
                    // start and its axis pointing toward PI.
                    if (spralItem.radiusStart.ToUpper() == "INF")
                    {
                        var amS = Math.Atan2(spirxstart - sstart, spiryend - nstart);
                        if (amS < 0)
                            amS += 2 * Math.PI;

                        foreach (Array enksatir in ncndata)
                        {
                            if (enksatir.Length == 0)
                                continue;
                            string isim = Convert.ToString(enksatir.GetValue(0));
                            var dogu = Convert.ToDouble(enksatir.GetValue(1));
                            var kuzey = Convert.ToDouble(enksatir.GetValue(2));
                            var kot = Convert.ToDouble(enksatir.GetValue(3));

                            // Dx is the distance along start→PI and Dy the signed distance across
                            // it. Dxend projects the point, taken from the spiral end, onto
                            // end→PI, so it is positive only while the point lies before the end's
                            // normal.
                            var Dx = (spiryend - nstart) / (Math.Sqrt(Math.Pow(spiryend - nstart, 2) + Math.Pow(spirxstart - sstart, 2))) * (kuzey - nstart) + (spirxstart - sstart) / (Math.Sqrt(Math.Pow(spiryend - nstart, 2) + Math.Pow(spirxstart - sstart, 2))) * (dogu - sstart);
                            var Dy = -(spirxstart - sstart) / (Math.Sqrt(Math.Pow(spiryend - nstart, 2) + Math.Pow(spirxstart - sstart, 2))) * (kuzey - nstart) + (spiryend - nstart) / (Math.Sqrt(Math.Pow(spiryend - nstart, 2) + Math.Pow(spirxstart - sstart, 2))) * (dogu - sstart);
                            var Dxend = (spiryend - nend) / (Math.Sqrt(Math.Pow(spiryend - nend, 2) + Math.Pow(spirxstart - send, 2))) * (kuzey - nend) + (spirxstart - send) / (Math.Sqrt(Math.Pow(spiryend - nend, 2) + Math.Pow(spirxstart - send, 2))) * (dogu - send);
                            // R·L, the square of the spiral parameter used by Spiral_X_Hesapla and
                            // Spiral_Y_Hesapla, whose second argument is its square root.
                            var spiralen = Convert.ToDouble(spralItem.radiusEnd) * length;

                            if (Dx > 0 && Dxend > 0 && Math.Abs(Dy) < 50)
                            {
                                // Length along the spiral, from its start, whose normal passes
                                // through the point. For cw the lateral value is negated before
                                // solving.
                                var LSPIRAL1 = ofset_L_hesapla(Convert.ToDouble(spralItem.radiusEnd), length, Dx, Dy);
                                if (spiraldirection == "cw")
                                {
                                    LSPIRAL1 = ofset_L_hesapla(Convert.ToDouble(spralItem.radiusEnd), length, Dx, Dy * -1);
                                }
                                // A solution beyond the spiral length means the point belongs to
                                // the next element, so it is skipped.
                                if (LSPIRAL1 > length)
                                    continue;
                                // R·L / l is the spiral radius at length l. Example: R 500 and L
                                // 100 give 50000; at l = 40 this is 1250. With l no greater than L
                                // it is at least R, so the check below passes.
                                var spiralend = spiralen / LSPIRAL1;
                                if (spiralend >= Convert.ToDouble(spralItem.radiusEnd))
                                {
                                    if (spiraldirection == "cw")
                                    {
                                        // Offset is the lateral distance minus the spiral's own
                                        // lateral coordinate at l, divided by the cosine of the
                                        // tangent angle l²/(2·R·L), so it is measured along the
                                        // normal. The sign of that coordinate follows rot.
                                        sapma = (-(Spiral_X_Hesapla(LSPIRAL1, Math.Sqrt(spiralen))) + Dy) / (Math.Cos((Math.Pow(LSPIRAL1, 2) / 2 / (spiralen))));
                                    }
                                    if (spiraldirection == "ccw")
                                    {
                                        sapma = ((Spiral_X_Hesapla(LSPIRAL1, Math.Sqrt(spiralen))) + Dy) / (Math.Cos((Math.Pow(LSPIRAL1, 2) / 2 / (spiralen))));

                                    }

                                    // The station counts forward from the spiral start by the
                                    // solved length.
                                    decimal noktaKm = kilometre + Convert.ToDecimal(LSPIRAL1);
                                    // The sixth field is driven by the local radius at the point,
                                    // not by the element's end radius, and is negated for ccw.
                                    var offspiral = sapmaHesabi(spiralend);
                                    if (spiraldirection == "ccw")
                                        offspiral *= -1;
                                    var ycant = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, noktaKm));
                                    noktaKm = Convert.ToDecimal(KmEsitligihesap.Duzenleyici(alignment, noktaKm));
                                    var ncnelement = new object[] { noktaKm, sapma, kot, isim, ycant, offspiral };
                                    ncnkesit.Add(ncnelement);
                                }
                            }
                        }

                    }
                    // Spiral from curve to tangent. The frame is mirrored: its origin is the
                    // spiral end, its axis points toward PI, and lengths are counted back from the
                    // end.
                    if (spralItem.radiusEnd.ToUpper() == "INF")
                    {
                        foreach (Array enksatir in ncndata)
                        {
                            if (enksatir.Length == 0)
                                continue;
                            string isim = Convert.ToString(enksatir.GetValue(0));
                            var dogu = Convert.ToDouble(enksatir.GetValue(1));
                            var kuzey = Convert.ToDouble(enksatir.GetValue(2));
                            var kot = Convert.ToDouble(enksatir.GetValue(3));

                            // dend and dendy are the along and across distances in the end frame.
                            // dstart requires the point to lie past the start's normal as well.
                            var dend = (spiryend - nend) / (Math.Sqrt(Math.Pow(spiryend - nend, 2) + Math.Pow(spirxstart - send, 2))) * (kuzey - nend) + (spirxstart - send) / (Math.Sqrt(Math.Pow(spiryend - nend, 2) + Math.Pow(spirxstart - send, 2))) * (dogu - send);
                            var dendy = -(spirxstart - send) / (Math.Sqrt(Math.Pow(spiryend - nend, 2) + Math.Pow(spirxstart - send, 2))) * (kuzey - nend) + (spiryend - nend) / (Math.Sqrt(Math.Pow(spiryend - nend, 2) + Math.Pow(spirxstart - send, 2))) * (dogu - send);
                            var dstart = (spiryend - nstart) / (Math.Sqrt(Math.Pow(spiryend - nstart, 2) + Math.Pow(spirxstart - sstart, 2))) * (kuzey - nstart) + (spirxstart - sstart) / (Math.Sqrt(Math.Pow(spiryend - nstart, 2) + Math.Pow(spirxstart - sstart, 2))) * (dogu - sstart);
                            // radiusStart · length gives the same R·L product as in the other
                            // branch.
                            var spiralstart = Convert.ToDouble(spralItem.radiusStart) * length;
                            if (dend > 0 && dstart > 0 && Math.Abs(dendy) < 50)
                            {
                                var LSPIRAL0 = ofset_L_hesapla(Convert.ToDouble(spralItem.radiusStart), length, dend, dendy);
                                // Here it is ccw whose lateral value is negated, the opposite of
                                // the start branch, because running the frame from the end
                                // reverses the turning side.
                                if (spiraldirection == "ccw")
                                {
                                    LSPIRAL0 = ofset_L_hesapla(Convert.ToDouble(spralItem.radiusStart), length, dend, dendy * -1);
                                }
                                if (LSPIRAL0 > length)
                                    continue;
                                var spiralstartr = spiralstart / LSPIRAL0;
                                if (spiralstartr >= Convert.ToDouble(spralItem.radiusStart))
                                {
                                    if (spiraldirection == "cw")
                                    {
                                        sapma = (-Spiral_X_Hesapla(LSPIRAL0, Math.Sqrt(spiralstart)) - dendy) / (Math.Cos((Math.Pow(LSPIRAL0, 2) / 2 / (spiralstart))));

                                    }
                                    if (spiraldirection == "ccw")
                                    {
                                        sapma = (Spiral_X_Hesapla(LSPIRAL0, Math.Sqrt(spiralstart)) - dendy) / (Math.Cos((Math.Pow(LSPIRAL0, 2) / 2 / (spiralstart))));

                                    }
                                    // The solved length is measured from the end, so the station
                                    // is the spiral start plus length − l. Example: length 100 and
                                    // l 30 place the point 70 past the spiral start.
                                    decimal noktaKm = kilometre + Convert.ToDecimal(length - LSPIRAL0);
                                    var ycant = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, noktaKm));
                                    noktaKm = Convert.ToDecimal(KmEsitligihesap.Duzenleyici(alignment, noktaKm));
                                    var offspiral = sapmaHesabi(spiralstartr);
                                    if (spiraldirection == "ccw")
                                        offspiral *= -1;
                                    var ncnelement = new object[] { noktaKm, sapma, kot, isim, ycant, offspiral };
                                    ncnkesit.Add(ncnelement);
                                }
                            }

                        }

                    }
                    // Advance by the spiral length after both branches.
                    kilometre = kilometre + Convert.ToDecimal(spralItem.length);
                }

            }
            // Orders rows by their decimal station, so the grouping below sees stations in
            // increasing order.
            ncnkesit = ncnkesit.OrderBy(x => x.GetValue(0)).ToList();
            // araknt counts the points in the current group, araknttotal counts the rows written
            // to ncnaranokta for it (header included), arat1 sums its stations, and ncnson holds
            // the previous point's station.
            int araknt = 0;
            int araknttotal = 0;
            decimal arat1 = 0;
            decimal ncnson = 0;
            var ncnaranokta = new List<Array>();
            var araNoktaListe = new List<Array>();
            for (int i = 0; i < ncnkesit.Count; i++)
            {
                var ad3 = Convert.ToString(ncnkesit[i].GetValue(3));
                var addkm = Convert.ToDecimal(ncnkesit[i].GetValue(0));
                var addsapma = (ncnkesit[i].GetValue(1));
                var addkot = Convert.ToDecimal(ncnkesit[i].GetValue(2));
                var adddever = Convert.ToDecimal(ncnkesit[i].GetValue(4));
                var ofsetspiral = Convert.ToDouble(ncnkesit[i].GetValue(5));
                // The first point opens the first group with a header row {1, name, station, fifth
                // field, sixth field}. This header is rewritten when the group closes.
                if (i == 0)
                {
                    var ncnara = new object[] { 1, ad3, addkm, adddever, ofsetspiral };
                    ncnaranokta.Add(ncnara);
                    araknttotal++;
                    ncnson = addkm;
                }
                // A jump of more than 0.2 from the previous point, not from the group's first
                // point, closes the group. Example: stations 100.00, 100.10 and 100.25 form one
                // group (gaps 0.10 and 0.15), and 105.00 starts a new one.
                if ((Math.Abs(addkm - ncnson) > new Decimal(0.2)))
                {
                    // The group is sorted by angle and then filled. GetirEkNokta rewrites the same
                    // list in place, so the loop below copies the filled rows.
                    GetirEkNokta(shortdizi(araNoktaListe));
                    foreach (Array ncnsatir in araNoktaListe)
                    {
                        var araelement1 = new object[] { 0, ncnsatir.GetValue(1), ncnsatir.GetValue(2), ncnsatir.GetValue(3), ncnsatir.GetValue(4) };
                        ncnaranokta.Add(araelement1);
                        araknttotal++;
                    }
                    // Average station of the closed group. Example: (100.00 + 100.10 + 100.25) / 3
                    // = 100.1167, which rounds to 100.117. dbnum − araknttotal is the index of the
                    // group's header, and that header is replaced with its own index, the averaged
                    // station and the previous point's fifth and sixth fields.
                    var gxgx = arat1 / araknt;
                    var dbnum = ncnaranokta.Count;
                    var ncnara0 = new object[] { 1, dbnum - araknttotal, Math.Round(gxgx, 3), Math.Round(Convert.ToDecimal(ncnkesit[i - 1].GetValue(4)), 3), Convert.ToDouble(ncnkesit[i - 1].GetValue(5)) };
                    ncnaranokta[dbnum - araknttotal] = ncnara0;

                    // The new header is written and the counters are reset before the current
                    // point is counted below, so that point becomes the first member of the new
                    // group.
                    var ncnara = new object[] { 1, ad3, Math.Round(addkm, 3), Math.Round(adddever, 3), ofsetspiral };
                    ncnaranokta.Add(ncnara);
                    araknttotal = 1;
                    arat1 = 0;
                    araknt = 0;
                    araNoktaListe.Clear();

                }

                araknt++;
                // Angle of the point around a centre at offset 0 and height equal to the fifth
                // field + 1.72, with the sine on offset and the cosine on height. Sorting by it
                // orders a group's points around that centre.
                var aciaraelemnt = Math.Atan2(Convert.ToDouble(addsapma) - 0, Convert.ToDouble(Convert.ToDouble(ncnkesit[i].GetValue(2)) - (Convert.ToDouble(ncnkesit[i].GetValue(4)) + 1.72)));
                if (aciaraelemnt < 0)
                    aciaraelemnt += 2 * Math.PI;

                // Row layout {angle, offset, elevation, position in group, fifth field}, which is
                // what shortdizi and GetirEkNokta read.
                var araelement = new object[] { aciaraelemnt, addsapma, addkot, araknt, adddever };
                araNoktaListe.Add(araelement);
                ncnson = addkm;
                // The last point flushes the final group. Its header is not rewritten, so it keeps
                // the name and station of that group's first point.
                if ((ncnkesit.Count - 1) == i)
                {
                    GetirEkNokta(shortdizi(araNoktaListe));
                    foreach (Array ncnsatir in araNoktaListe)
                    {
                        var araelement2 = new object[] { 0, ncnsatir.GetValue(1), ncnsatir.GetValue(2), ncnsatir.GetValue(3), ncnsatir.GetValue(4) };
                        ncnaranokta.Add(araelement2);
                    }
                }
                // Added after the possible reset, so the current station counts toward the group
                // it now belongs to.
                arat1 = (addkm) + arat1;
            }
            // When aranokta is true the result includes the inserted arc rows.
            if (aranokta)
                return ncnaranokta;
            else
            {
                // Otherwise only header rows (first field 1) and input points marked "NOK" are
                // kept. Inserted arc rows carry an integer in the fourth field and are dropped.
                var yenincndizi = new System.Collections.Generic.List<Array>();

                for (int i = 0; i < ncnaranokta.Count - 1; i++)
                {
                    if (Convert.ToString(ncnaranokta[i].GetValue(3)) == "NOK" || Convert.ToInt32(ncnaranokta[i].GetValue(0)) == 1)
                    {
                        var yenincnelement = new object[] { ncnaranokta[i].GetValue(0), ncnaranokta[i].GetValue(1), ncnaranokta[i].GetValue(2), ncnaranokta[i].GetValue(3), ncnaranokta[i].GetValue(4) };
                        yenincndizi.Add(yenincnelement);
                    }
                }

                return yenincndizi;
            }

        }
        /// <summary>
        /// Needs a non-empty list sorted by its first field; KseGetir only calls it after at least
        /// one point has been added. The rows are treated as a closed ring in the (offset,
        /// elevation) plane. Output starts with a copy of the last point, and each consecutive pair
        /// (last→first, first→second, …) is joined by points on a radius-2.62 arc through both.
        /// Input points are marked "NOK", and every output row takes its fifth field from the first
        /// row.
        /// </summary>
        private static void GetirEkNokta(List<Array> araNoktaListe)
        {
            var YeniliListe = new List<Array>();
            var araNoktaSonKordinat = Convert.ToDouble(araNoktaListe[0].GetValue(4));
            var sonkuzey = Convert.ToDouble(araNoktaListe[araNoktaListe.Count - 1].GetValue(1));
            var sonsapma = Convert.ToDouble(araNoktaListe[araNoktaListe.Count - 1].GetValue(2));
            var ekle1 = Convert.ToDouble(araNoktaListe[araNoktaListe.Count - 1].GetValue(0));
            var yeninciYeni = new object[] { ekle1, Math.Round(sonkuzey, 3), Math.Round(sonsapma, 3), "NOK", Math.Round(araNoktaSonKordinat, 3) };
            YeniliListe.Add(yeninciYeni);
            double onceki = 0;
            double sapma = 0;
            for (int i = 0; i < araNoktaListe.Count; i++)
            {
                // On the first pass the previous point becomes the last row, which closes the
                // ring.
                if (i == 0)
                {
                    onceki = sonkuzey;
                    sapma = sonsapma;
                    sonkuzey = Convert.ToDouble(araNoktaListe[i].GetValue(1));
                    sonsapma = Convert.ToDouble(araNoktaListe[i].GetValue(2));
                }

                var kuzey = Convert.ToDouble(araNoktaListe[i].GetValue(1));
                var dogu = Convert.ToDouble(araNoktaListe[i].GetValue(2));
                var ncnara = Convert.ToDouble(araNoktaListe[i].GetValue(0));
                // g1 is the chord between the previous and the current point, and aciGetir is the
                // chord's direction.
                var g1 = Math.Sqrt(Math.Pow(kuzey - onceki, 2) + Math.Pow(dogu - sapma, 2));
                var aciGetir = Math.Atan2(kuzey - onceki, dogu - sapma);
                if (aciGetir < 0)
                    aciGetir += 2 * Math.PI;

                // Distance from the chord midpoint to the centre of a radius-2.62 circle through
                // both ends. Example: a chord of 2.62 gives √(6.8644 − 1.7161) ≈ 2.269. Abs keeps
                // the root real when the chord exceeds 5.24, but the centre then no longer sits at
                // radius 2.62 from the ends.
                var altpiym = Math.Sqrt(Math.Abs(Math.Pow(2.62, 2) - Math.Pow(g1 / 2, 2)));

                var aratutx = (onceki + kuzey) / 2;
                var aratuty = (sapma + dogu) / 2;

                // The centre lies on the perpendicular at +π/2 from the chord direction, which
                // fixes the side on which the arc bulges.
                var merX = aratutx + Math.Sin(aciGetir + (Math.PI / 2)) * (altpiym);
                var merY = aratuty + Math.Cos(aciGetir + (Math.PI / 2)) * (altpiym);

                var acionceki = Math.Atan2(onceki - merX, sapma - merY);
                if (acionceki < 0)
                    acionceki += 2 * Math.PI;

                var acikucuk = Math.Atan2(kuzey - merX, dogu - merY);

                if (acikucuk < 0)
                    acikucuk += 2 * Math.PI;

                // Sweep from the previous point to the current one around the centre, wrapped to
                // [0, 2π).
                var pozAci = acikucuk - acionceki;
                if (pozAci < 0)
                    pozAci += 2 * Math.PI;

                // Number of segments, ceil(sweep / 0.1908396947). Example: a sweep of 0.5 gives
                // 2.62, which rounds up to 3, so two points are inserted at one and two thirds of
                // the sweep. A sweep no larger than one step inserts nothing.
                var nokarali = Convert.ToInt32(Math.Ceiling(pozAci / 0.1908396947));
                if (nokarali > 1)
                {
                    for (int k = 1; k < nokarali; k++)
                    {
                        var yeninciara1 = new object[] { acionceki + k * (pozAci / (nokarali + 1)), Math.Round(merX + (Math.Sin(acionceki + ((pozAci / nokarali) * k))) * 2.62, 3), Math.Round(merY + (Math.Cos(acionceki + ((pozAci / nokarali) * k))) * 2.62, 3), k, Math.Round(araNoktaSonKordinat, 3) };
                        YeniliListe.Add(yeninciara1);
                    }
                }

                // The current input point follows its inserted points and is marked "NOK".
                var yeninciYenii = new object[] { ncnara, Math.Round(kuzey, 3), Math.Round(dogu, 3), "NOK", Math.Round(araNoktaSonKordinat, 3) };
                YeniliListe.Add(yeninciYenii);


                onceki = kuzey;
                sapma = dogu;

            }

            // Clears the list and refills it with copies, so the caller's list object now holds
            // the filled ring.
            araNoktaListe.Clear();
            foreach (Array cinc in YeniliListe)
            {
                var yeninciItem = new object[] { cinc.GetValue(0), cinc.GetValue(1), cinc.GetValue(2), cinc.GetValue(3), cinc.GetValue(4) };
                araNoktaListe.Add(yeninciItem);
            }

        }
        /// <summary>
        /// In-place exchange sort, ascending by the first field converted to decimal. It is
        /// quadratic in the row count, leaves equal keys unswapped, and returns the same list
        /// object it was given.
        /// </summary>
        private static List<Array> shortdizi(List<Array> dizi)
        {
            Array gecicidizi;
            for (int i = 0; i < (dizi.Count - 1); i++)
            {
                for (int j = i; j < dizi.Count; j++)
                {
                    if ((Convert.ToDecimal(dizi[i].GetValue(0)) > Convert.ToDecimal(dizi[j].GetValue(0))))
                    {
                        gecicidizi = dizi[j];
                        dizi[j] = dizi[i];
                        dizi[i] = gecicidizi;
                    }
                }
            }
            return dizi;
        }
        /// <summary>
        /// Product of 1 up to the largest integer not above faktor; 0 and negative values give 1.
        /// </summary>
        private static double Faktoryel(double faktor)
        {
            double fak = 1;
            for (int i = 1; i <= faktor; i++)
            { fak = fak * i; }
            if (faktor == 0) fak = 1;
            return fak;
        }

        /// <summary>
        /// 
        /// L : spiralin giriş boyu , Tanjant cinsinde
        /// 
        /// Sip_kat : spiral de R.L = Sipkat2 hesaplama kolyalığı için yazıldı.
        /// 
        /// x.Orjin noktasından ortanjanı metre cinsinden döndürür.
        /// </summary>
        private static double Spiral_X_Hesapla
                             (double L, double Sip_kat)
        {
            // Four terms of Σ (−1)^(i−1) · L^(4i−1) / ((4i−1)(2i−1)! · Sip_kat^(4i−2) · 2^(2i−1)).
            // The first two terms are L³/(6·Sip_kat²) and −L⁷/(336·Sip_kat⁶). Callers pass Sip_kat
            // as √(R·L), and the result is used as the lateral coordinate.
            double Spiral_X = 0;
            for (int i = 1; i <= 4; i++)
            {
                int KatEleman = 2 * i - 1;
                Spiral_X = Spiral_X + (Math.Pow(-1, (i - 1)) * Math.Pow(L, (4 * i - 1)) / ((4 * i - 1) * Faktoryel(KatEleman) * Math.Pow(Sip_kat, (4 * i - 2)) * Math.Pow(2, (2 * i - 1))));
            }
            return Spiral_X;
        }

        /// <summary>
        /// 
        /// L : spiralin giriş boyu , Tanjant cinsinde
        /// 
        /// Sip_kat : spiral de R.L = Sipkat2 hesaplama kolyalığı için yazıldı.
        /// 
        /// Y. Orjin noktasından ortanjanı metre cinsinden döndürür.
        /// </summary>
        private static double Spiral_Y_Hesapla
                             (double L, double Sip_kat)
        {
            // Five terms starting with L − L⁵/(40·Sip_kat⁴). The result is used as the coordinate
            // along the start tangent.
            double Spiral_Y = 0;
            for (int i = 1; i <= 5; i++)
            {
                int KatEleman = (2 * i) - 2;
                Spiral_Y = Spiral_Y + (Math.Pow(-1, (i - 1)) * Math.Pow(L, (4 * i - 3)) / ((4 * i - 3) * Faktoryel(KatEleman) * Math.Pow(Sip_kat, (4 * i - 4)) * Math.Pow(2, (2 * i - 2))));
            }
            return Spiral_Y;
        }
        /// <summary>
        /// R: Spiral Başlangıçdaki performans eğrisi yarınçapı
        /// 
        /// L: SPİRALİN GİRİŞ BOYU , TANJANT CİNSİNDEN
        /// 
        /// Yp: PERFORMANS EĞRİSİ MERKEZİ ,His_X veya His_Y
        /// </summary>
        private static double ofset_L_hesapla(double R, double L, double Yp, double Xp)
        {

            // Bisection on the tangent angle α in [0, π], with l = √(2αRL) at each step. It stops
            // when |Yp − cs| < 1e-6 or after 1000 halvings and returns l for the last α. It relies
            // on cs rising with α over the bracket; when Yp cannot be reached, α settles near 0 or
            // π.
            double alfa = 0;
            var alfa1 = 0.000; var alfa2 = Math.PI;

            double l;
            double R_L = R * L;
            for (int i = 1; i <= 1000; i++)
            {
                alfa = (alfa1 + alfa2) / 2;
                l = Math.Sqrt(alfa * 2 * R_L);
                // Where the normal at the spiral point of length l reaches lateral position −Xp,
                // its along coordinate is Y(l) + tan α · (Xp + X(l)). The loop drives this value
                // to Yp.
                var cs = Spiral_Y_Hesapla(l, Math.Sqrt(R_L)) + Math.Tan(alfa) * (Xp + Spiral_X_Hesapla(l, Math.Sqrt(R_L)));

                if ((Yp - cs < 1e-6) && (Yp - cs > -1e-6)) break;
                // cs too large moves the upper bound down to α, and cs too small moves the lower
                // bound up to α.
                if (cs > Yp || (Yp - cs < 1e-7 && Yp - cs > -1e-7)) { alfa2 = alfa; }
                if (cs < Yp || (Yp - cs < 1e-7 && Yp - cs > -1e-7)) { alfa1 = alfa; }

            }
            l = Math.Sqrt(2 * alfa * R * L);
            return l;
        }

        /// <summary>
        /// Piecewise linear in radius: 0 from 800 up, rising by 0.000375 per unit (0.0375 per 100)
        /// as the radius falls, and fixed at 0.15 below 400. The pieces meet at every breakpoint.
        /// Example: 650 gives 0.000375 · 50 + 0.0375 = 0.05625. NaN gives 0.
        /// </summary>
        private static double sapmaHesabi(double radius)
        {
            double ofsetspiral = 0;
            if (radius >= 800)
            {ofsetspiral = 0 * 1000;}
            if (radius >= 700 && radius < 800)
            { ofsetspiral = 0.000375 * (800 - Convert.ToDouble(radius)); }
            if (radius >= 600 && radius < 700)
            { ofsetspiral = 0.000375 * (700 - Convert.ToDouble(radius)) + 0.0375;}
            if (radius >= 500 && radius < 600)
            { ofsetspiral = 0.000375 * (600 - Convert.ToDouble(radius)) + (0.0375 * 2); }
            if (radius >= 400 && radius < 500)
            { ofsetspiral = 0.000375 * (500 - Convert.ToDouble(radius)) + (0.0375 * 3);}
            if (radius < 400)
            { ofsetspiral = (0.0375 * 4);}
            return ofsetspiral;
        }
        /// <summary>
        /// Cant at a station, linearly interpolated between consecutive cant stations, with the
        /// direction taken from the earlier station. Returns {cant, direction}.
        /// </summary>
        private static Array GetirDeverVeYon(LandXMLAlignmentsAlignment alignment, decimal kilometre)
        {
            if (alignment.Cant?.CantStation == null)
            {
                return new object[] { 0, "cw" };
            }

            //liste halinde cant station
            List<LandXMLAlignmentsAlignmentCantCantStation> listCantStation = alignment.Cant.CantStation.ToList();

            decimal cant1 = default(decimal);
            string yon1 = null;
            var cantgroup = alignment.Cant;
            foreach (LandXMLAlignmentsAlignmentCantCantStation itemCantStation in cantgroup.CantStation as LandXMLAlignmentsAlignmentCantCantStation[])
            {
                // The position is found with IndexOf on a list copy, so it relies on Equals of the
                // station objects.
                int itemIndis = listCantStation.IndexOf(itemCantStation);
                decimal converCantKm1 = Common.Yardimci.GetirCantDetaylar(itemCantStation).KM;
                if (itemIndis == 0) //dongu turlerinde bu ilk ve son deger ayarlanır
                {
                    // A station before the first cant station gets cant 0 and "cw".
                    if (kilometre < converCantKm1)
                    {
                        cant1 = default(decimal);
                        yon1 = "cw";
                        break;
                    }
                }
                decimal converCant1 = Common.Yardimci.GetirCantDetaylar(itemCantStation).Cant;
                string converYon1 = Common.Yardimci.GetirCantDetaylar(itemCantStation).Yon;

                // Reaching the last cant station without a match means the station is at or past
                // it, which gives 0 and "cw".
                if (itemIndis == listCantStation.Count - 1)
                {
                    cant1 = default(decimal);
                    yon1 = "cw";
                    break;
                }
                decimal converCantKm2 = Common.Yardimci.GetirCantDetaylar(listCantStation[itemIndis + 1]).KM;
                decimal converCant2 = Common.Yardimci.GetirCantDetaylar(listCantStation[itemIndis + 1]).Cant;

                // Half-open interval [km1, km2). Example: cant 0 at km 100 and 150 at km 200 give
                // 75 at km 150.
                if (kilometre >= converCantKm1 && kilometre < converCantKm2)
                {
                    cant1 = ((converCant2 - converCant1) / (converCantKm2 - converCantKm1) * (kilometre - converCantKm1)) + converCant1;
                    yon1 = converYon1;
                    break;
                }

            }

            // Cant is formatted with the invariant culture. An empty CantStation array skips the
            // loop and returns "0" with a null direction.
            return new object[] { Convert.ToString(cant1, CultureInfo.InvariantCulture), yon1 };
        }
        /// <summary>
        /// One line per row: the first four fields separated by two spaces, under a fixed first
        /// line.
        /// </summary>
        public static string NoktalardanEnkesitOlustur(List<Array> kesitler)
        {
            StringBuilder stringEnkesitler = new StringBuilder("2  @=COLOR=SECTION=DISPLAY=-12796356").AppendLine();

            foreach (var eklecek in kesitler)
            {
                stringEnkesitler.AppendLine(eklecek.GetValue(0) + "  " + eklecek.GetValue(1) + "  " + eklecek.GetValue(2) + "  " + eklecek.GetValue(3));
            }

            return stringEnkesitler.ToString();
        }
        /// <summary>
        /// For each station between the "$ENKLIST" and "$SON" markers, writes a header "1 n
        /// station" followed by the vertices of every LWPOLYLINE in the DXF, with each vertex's Y
        /// shifted by the station's Prfhesap value.
        /// </summary>
        public static string TipkesittenEnkesitOlustur(DXFDocument dxfdata, List<Array> kmList, LandXML guzergahXml)
        {

            LandXMLAlignmentsAlignment alignment = guzergahXml.Alignments.Alignment;
            StringBuilder stringEnkesitler = new StringBuilder();
            int NCNarasay = 1;
            foreach (Array item_dizi in kmList)
            {
                //dongu turlerinde bu ilk ve son deger ayarlanır
                if (item_dizi.GetValue(0).ToString() == "$ENKLIST")
                    continue;
                if (item_dizi.GetValue(0).ToString() == "$SON")
                    break;
                var enkesitKm = Convert.ToDecimal(item_dizi.GetValue(0));
                // Added to every vertex Y; the vertex X is written unchanged. Numbers use ToString
                // with the current culture.
                var duzeltmeKm = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, enkesitKm));
                stringEnkesitler.AppendLine("1 " + NCNarasay.ToString() + " " + Math.Round(enkesitKm, 3));

                foreach (DXFEntity item_dxf in dxfdata.Entities)
                {
                    string enttype = item_dxf.EntityType;

                    // Other entity types are ignored. The vertex index j restarts at 0 for each
                    // polyline, so several polylines in one section repeat indices.
                    if (enttype == "LWPOLYLINE")
                    {
                        DXFLWPolyLine polyLineNokta = (DXFLWPolyLine)item_dxf;
                        for (int j = 0; j < polyLineNokta.Elements.Count; j++)
                        {
                            double kesititemy = duzeltmeKm + (double)polyLineNokta.Elements[j].Vertex.Y.Value;
                            stringEnkesitler.AppendLine("0 " + polyLineNokta.Elements[j].Vertex.X.ToString() + " " + kesititemy.ToString() + " " + j.ToString());
                        }
                    }
                }
                // Section counter written in each header, starting at 1.
                NCNarasay++;
            }
            return stringEnkesitler.ToString();

        }
        /// <summary>
        /// For each listed station, writes a GabariCiz outline at the Prfhesap elevation, tilted by
        /// the interpolated cant.
        /// </summary>
        public static string GabariKesitleriOlustur(List<Array> kmList, LandXML landXml)
        {
            StringBuilder stringEnkesitler = new StringBuilder();
            LandXMLAlignmentsAlignment alignment = landXml.Alignments.Alignment;
            // A modal message is shown once, before the loop, and execution continues with cant 0
            // for every station.
            if (landXml.Alignments.Alignment.Cant?.CantStation == null)
                MessageBox.Show("Güzergah Dosyasında Dever Tanımlı Değil !!! \n Dever Değeri '0' Olarak Çizilecek", "Devam", MessageBoxButtons.OK, MessageBoxIcon.Hand);

            foreach (Array item_dizi in kmList)
            {
                //dongu turlerinde bu ilk ve son deger ayarlanır
                if (item_dizi.GetValue(0).ToString() == "$ENKLIST")
                    continue;
                if (item_dizi.GetValue(0).ToString() == "$SON")
                    break;


                var kilometre = Convert.ToDouble(item_dizi.GetValue(0));
                var kmkot = Convert.ToDouble(Prfhesap.Duzenleyici(alignment, Convert.ToDecimal(kilometre)));

                // Cant comes back as an invariant-culture string or the int 0, and the direction
                // as "cw", "ccw", another stored value, or null.
                Array deverVeYon = GetirDeverVeYon(alignment, Convert.ToDecimal(kilometre));
                var dever = Convert.ToDouble(deverVeYon.GetValue(0));
                var yon = Convert.ToString(deverVeYon.GetValue(1));

                stringEnkesitler.AppendLine(GabariCiz(kilometre, kmkot, dever, yon));
            }
            return stringEnkesitler.ToString();
        }
        private static string GabariCiz(double kilometre, double kirmizikot, double dever, string yon)
        {
            // Tilt angle from cant over a 1.5 base; ccw tilts the other way. Example: cant 150
            // gives atan(0.1) ≈ 0.0997 rad.
            double derece = Math.Atan((dever / 1000) / 1.5); //dever yüksekliği 1,5 metre aralık
            if (yon == "ccw")
                derece *= -1;

            StringBuilder stringEnkesitler = new StringBuilder();
            stringEnkesitler.AppendLine("1 1 " + Convert.ToString(kilometre) + " MOD");
            // The base point sits at the elevation raised by half the cant divided by 1000; cant
            // 150 raises it by 0.075.
            stringEnkesitler.AppendLine("0 " + 0.ToString() + " " + (Math.Round(kirmizikot + (Math.Abs(dever) / 2000), 3)).ToString() + " EKS");

            // Bearings are in radians measured from +y, with the sine on x and the cosine on y: 0
            // is up, π/2 right, π down and 3π/2 left. Adding derece to every bearing rotates the
            // whole outline rigidly about the base point.
            var angle = 270 * (Math.PI / 180);
            var angle2 = 90 * (Math.PI / 180);
            double kmx, kmy;
            // With no cant the first point is (−1.356, base) and the second (−1.356, base +
            // 0.031).
            kmx = 0 + (Math.Sin(angle + derece) * 1.356);

            kmy = kirmizikot + (Math.Abs(dever) / 2000) + (Math.Cos(angle + derece) * 1.356); //dever  2000 mm

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 1");

            kmx = kmx + (Math.Sin(0 + derece) * 0.031);
            kmy = kmy + (Math.Cos(0 + derece) * 0.031);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 2");

            kmx = kmx + (Math.Sin(angle + derece) * 0.202);
            kmy = kmy + (Math.Cos(angle + derece) * 0.202);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 3");

            kmx = kmx + (Math.Sin(0 + derece) * 0.171);
            kmy = kmy + (Math.Cos(0 + derece) * 0.171);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 4");

            kmx = kmx + (Math.Sin(angle + derece) * 0.222);
            kmy = kmy + (Math.Cos(angle + derece) * 0.222);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 5");

            // Each step uses a fixed bearing and length. The step lengths of the second half
            // repeat those of the first half in reverse.
            kmx = kmx + (Math.Sin(6.2221 + derece) * 2.358);
            kmy = kmy + (Math.Cos(6.2221 + derece) * 2.358);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 6");

            kmx = kmx + (Math.Sin(5.0679 + derece) * 0.063);
            kmy = kmy + (Math.Cos(5.0679 + derece) * 0.063);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 7");

            kmx = kmx + (Math.Sin(5.9744 + derece) * 0.063);
            kmy = kmy + (Math.Cos(5.9744 + derece) * 0.063);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 8");

            kmx = kmx + (Math.Sin(0.1116 + derece) * 0.336);
            kmy = kmy + (Math.Cos(0.1116 + derece) * 0.336);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 9");

            kmx = kmx + (Math.Sin(angle2 + derece) * 0.017);
            kmy = kmy + (Math.Cos(angle2 + derece) * 0.017);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 10");

            kmx = kmx + (Math.Sin(0 + derece) * 0.17);
            kmy = kmy + (Math.Cos(0 + derece) * 0.17);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 11");

            kmx = kmx + (Math.Sin(0.7163 + derece) * 0.301);
            kmy = kmy + (Math.Cos(0.7163 + derece) * 0.301);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 12");

            kmx = kmx + (Math.Sin(0.9259 + derece) * 0.301);
            kmy = kmy + (Math.Cos(0.9259 + derece) * 0.301);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 13");

            kmx = kmx + (Math.Sin(1.136 + derece) * 0.301);
            kmy = kmy + (Math.Cos(1.136 + derece) * 0.301);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 14");

            kmx = kmx + (Math.Sin(1.3451 + derece) * 0.301);
            kmy = kmy + (Math.Cos(1.3451 + derece) * 0.301);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 15");

            kmx = kmx + (Math.Sin(angle2 + derece) * 0.942);
            kmy = kmy + (Math.Cos(angle2 + derece) * 0.942);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 16");

            kmx = kmx + (Math.Sin(angle2 + derece) * 0.942);
            kmy = kmy + (Math.Cos(angle2 + derece) * 0.942);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 17");

            kmx = kmx + (Math.Sin(1.7965 + derece) * 0.301);
            kmy = kmy + (Math.Cos(1.7965 + derece) * 0.301);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 18");

            kmx = kmx + (Math.Sin(2.0055 + derece) * 0.301);
            kmy = kmy + (Math.Cos(2.0055 + derece) * 0.301);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 19");

            kmx = kmx + (Math.Sin(2.2157 + derece) * 0.301);
            kmy = kmy + (Math.Cos(2.2157 + derece) * 0.301);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 20");

            kmx = kmx + (Math.Sin(2.4253 + derece) * 0.301);
            kmy = kmy + (Math.Cos(2.4253 + derece) * 0.301);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 21");

            kmx = kmx + (Math.Sin(Math.PI + derece) * 0.17);
            kmy = kmy + (Math.Cos(Math.PI + derece) * 0.17);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 22");

            kmx = kmx + (Math.Sin(angle2 + derece) * 0.017);
            kmy = kmy + (Math.Cos(angle2 + derece) * 0.017);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 23");

            kmx = kmx + (Math.Sin(3.03 + derece) * 0.336);
            kmy = kmy + (Math.Cos(3.03 + derece) * 0.336);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 24");

            kmx = kmx + (Math.Sin(3.4504 + derece) * 0.063);
            kmy = kmy + (Math.Cos(3.4504 + derece) * 0.063);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 25");

            kmx = kmx + (Math.Sin(4.3569 + derece) * 0.063);
            kmy = kmy + (Math.Cos(4.3569 + derece) * 0.063);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 26");

            kmx = kmx + (Math.Sin(3.2027 + derece) * 2.358);
            kmy = kmy + (Math.Cos(3.2027 + derece) * 2.358);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 27");

            kmx = kmx + (Math.Sin(angle + derece) * 0.222);
            kmy = kmy + (Math.Cos(angle + derece) * 0.222);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 28");

            kmx = kmx + (Math.Sin(Math.PI + derece) * 0.171);
            kmy = kmy + (Math.Cos(Math.PI + derece) * 0.171);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 29");

            kmx = kmx + (Math.Sin(angle + derece) * 0.202);
            kmy = kmy + (Math.Cos(angle + derece) * 0.202);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 30");

            kmx = kmx + (Math.Sin(Math.PI + derece) * 0.031);
            kmy = kmy + (Math.Cos(Math.PI + derece) * 0.031);

            stringEnkesitler.AppendLine("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 31");

            kmx = kmx + (Math.Sin(angle + derece) * 1.356);
            kmy = kmy + (Math.Cos(angle + derece) * 1.356);

            // Append, not AppendLine, because GabariKesitleriOlustur ends each outline with
            // AppendLine.
            stringEnkesitler.Append("0 " + Math.Round(kmx, 3).ToString() + " " + Math.Round(kmy, 3).ToString() + " 32");

            return stringEnkesitler.ToString();
        }
        /// <summary>
        /// Turns KseGetir result rows into a station list between "$ENKLIST" and "$SON", one line
        /// per header row.
        /// </summary>
        public static string EnkesitListesiOlustur(List<Array> kseliste)
        {
            StringBuilder stringEnkesitler = new StringBuilder("$ENKLIST").AppendLine();
            foreach (Array item_dizi in kseliste)
            {
                // Only header rows (first field 1) are listed; point rows have 0 in that field.
                if (Convert.ToInt32(item_dizi.GetValue(0)) == 1)
                {
                    double enkkm = Math.Round(Convert.ToDouble(item_dizi.GetValue(2)), 3);
                    // The station is the third field rounded to 3 places, followed by the fixed
                    // text "  50  50 0.000".
                    stringEnkesitler.AppendLine(enkkm.ToString() + "  50  50 0.000");
                }
            }
            // "$SON" closes the list; TipkesittenEnkesitOlustur and GabariKesitleriOlustur stop
            // reading when they reach it.
            stringEnkesitler.AppendLine("$SON");
            return stringEnkesitler.ToString();
        }
    }
}
