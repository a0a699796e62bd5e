/*
 * Builds a two-table text document from a LandXML alignment. The first table holds one row per
 * line, arc or spiral element, each written at a running station. The second table holds rows
 * computed from the vertical profile. The station starts at staStart, and each row helper returns
 * it advanced by the element's length, so rows depend on the items being visited in order. Curve
 * rows take their sign and second value from TcddteknikIcerigi.GetirDeverVeYon at the current
 * station. Both tables go into one StringBuilder.
 */
using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using ACadSharp.Tables;
using ACadSharp.XData;
using Common;
using Common.Packages;
using DXFLib;
using Microsoft.SqlServer.Server;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace XmlToValnetix
{
    public static class GeoCevir
    {
        public static string Duzenleyici(LandXML landXml)
        {
            var alignment = landXml.Alignments.Alignment;

            List<Array> arrListe = new List<Array>();

            // The first line is a fixed header literal; BeginOfTab and EndOfTab markers frame each
            // of the two tables that follow.
            StringBuilder sb = new StringBuilder("SollGeom             1.0Forward__            ======EndOfFile").AppendLine();

            sb.AppendLine("========= BeginOfTab =========");


            // Running station: for example, staStart 1000 and a line of length 250 give a row at
            // 1000, and the next element starts at 1250.
            var alignStart = alignment.staStart;


            // Items of any other geometry type write no row and do not advance the station.
            foreach (var gel in alignment.CoordGeom.Items)
            {
                if (gel is LandXMLAlignmentsAlignmentCoordGeomLine)                                                        //geometri satırı eğrimi değil mi?
                {
                    var line1 = (LandXMLAlignmentsAlignmentCoordGeomLine)gel;                                                      //geometri satırı eğri değil
                    alignStart = LineYazdirKmGuncelle(sb, line1, alignStart);                                                   //alinmen startını güncelliyor
                }

                else if (gel is LandXMLAlignmentsAlignmentCoordGeomCurve)
                {
                    var curve1 = (LandXMLAlignmentsAlignmentCoordGeomCurve)gel;
                    // The direction comes from this lookup at the current station, not from the
                    // curve's own rot attribute.
                    var dizi = TcddteknikIcerigi.GetirDeverVeYon(alignment, alignStart);

                    string allefenRotString = "";

                    // A last element of "cw" gives a "-" prefix, which CurveYazdirKmGuncelle puts
                    // before both the radius and the value; any other text leaves both unsigned.
                    if (Convert.ToString(dizi.GetValue(dizi.Length - 1)) == "cw") allefenRotString = "-";

                    // Element 0 is used for cw and element 1 otherwise, so a non-cw result needs
                    // at least two elements.
                    double rotation = Convert.ToDouble(dizi.GetValue(allefenRotString == "-" ? 0 : 1));

                    alignStart = CurveYazdirKmGuncelle(sb, curve1, alignStart, allefenRotString, rotation);

                }
                else if (gel is LandXMLAlignmentsAlignmentCoordGeomSpiral)
                {
                    var curve1 = (LandXMLAlignmentsAlignmentCoordGeomSpiral)gel;
                    alignStart = SpiralYazdirKmGuncelle(sb, curve1, alignStart);

                }
            }

            var last = alignment.CoordGeom.Items.Last();

            if (last is LandXMLAlignmentsAlignmentCoordGeomLine)                                                        //geometri satırı eğrimi değil mi?
            {
                var line1 = (LandXMLAlignmentsAlignmentCoordGeomLine)last;                                                      //geometri satırı eğri değil
                alignStart = LineYazdirKmGuncelle(sb, line1, alignStart);                                                   //alinmen startını güncelliyor
            }

            else if (last is LandXMLAlignmentsAlignmentCoordGeomCurve)
            {
                var curve1 = (LandXMLAlignmentsAlignmentCoordGeomCurve)last;
                var dizi = TcddteknikIcerigi.GetirDeverVeYon(alignment, alignStart);

                string allefenRotString = "";

                if (Convert.ToString(dizi.GetValue(dizi.Length - 1)) == "cw") allefenRotString = "-";

                double rotation = Convert.ToDouble(dizi.GetValue(allefenRotString == "-" ? 0 : 1));

                alignStart = CurveYazdirKmGuncelle(sb, curve1, alignStart, allefenRotString, rotation);

            }
            else if (last is LandXMLAlignmentsAlignmentCoordGeomSpiral)
            {
                var curve1 = (LandXMLAlignmentsAlignmentCoordGeomSpiral)last;
                alignStart = SpiralYazdirKmGuncelle(sb, curve1, alignStart);

            }
            sb.AppendLine("========== EndOfTab ==========");
            sb.AppendLine("========= BeginOfTab =========");

            // With no Profile nothing is written here, so the second table stays empty.
            prfDuzenleyici(alignment, sb);

            sb.Append("========== EndOfTab ==========");
            return sb.ToString();
        }
        /// <summary>
        /// Reads consecutive profile items through Yardimci.GetirProfilAlignDetaylar and appends
        /// rows to valnetix. Returns the builder's full text, including earlier rows, or null
        /// without writing when Profile is null.
        /// </summary>
        public static string prfDuzenleyici(LandXMLAlignmentsAlignment alignment, StringBuilder valnetix)
        {
            if (alignment.Profile is null)
            {
                return null;
            }

            var pOg = alignment.Profile.ProfAlign;
            // A list copy allows neighbour lookup by position; IndexOf finds the first equal
            // entry, so a repeated item is treated as sitting at its first position.
            var pOgMl = alignment.Profile.ProfAlign.Items.ToList();

            List<Array> arrListe = new List<Array>();

            #region Profil alignment noktalarını tek dolaşıp km ve eğimleri yazan
            foreach (var gel in pOg.Items)
            {
                object oncesi = null;
                object sonrasi = null;

                // The first item writes no row itself; it only serves as the previous neighbour of
                // the second item.
                if (pOgMl.IndexOf(gel) == 0)
                {
                    oncesi = null;
                }
                else
                {
                    if (pOgMl.IndexOf(gel) == pOgMl.Count - 1)
                    {
                        oncesi = pOgMl[pOgMl.IndexOf(gel) - 1];
                    }
                    else
                    {
                        oncesi = pOgMl[pOgMl.IndexOf(gel) - 1];
                        sonrasi = pOgMl[pOgMl.IndexOf(gel) + 1];
                    }

                    bool oncesiyokmu = oncesi == null;
                    bool sonrasiyokmu = sonrasi == null;

                    ProfilAlignPackage alignmentPackage = Yardimci.GetirProfilAlignDetaylar(gel);
                    ProfilAlignPackage alignmentOncesiPackage = oncesiyokmu ? new ProfilAlignPackage() : Yardimci.GetirProfilAlignDetaylar(oncesi);
                    ProfilAlignPackage alignmentSonrasiPackage = sonrasiyokmu ? new ProfilAlignPackage() : Yardimci.GetirProfilAlignDetaylar(sonrasi);

                    decimal cOncesiKm = alignmentOncesiPackage.KM;
                    decimal cOncesiKot = alignmentOncesiPackage.Kot;
                    decimal cOncesiBoyUz = alignmentOncesiPackage.Length;

                    decimal cSonrasiKm = alignmentSonrasiPackage.KM;
                    decimal cSonrasiKot = alignmentSonrasiPackage.Kot;
                    decimal cSonrasiBoyUz = alignmentSonrasiPackage.Length;


                    decimal cKm = alignmentPackage.KM;
                    decimal cKot = alignmentPackage.Kot;
                    decimal cBoyUz = alignmentPackage.Length;



                    // When the previous item's Length is zero, a start row is written at its
                    // station carrying the grade toward the current item. For example, KM 1000,
                    // Kot 100 followed by KM 1200, Kot 105 gives 5/200 = 0.025, written as
                    // 2.50000e-002.
                    if (cOncesiBoyUz == 0)
                    {
                        // Decimal division throws DivideByZeroException when two neighbours share
                        // a KM; the same holds for every grade below.
                        decimal cIlkEg = (cKot - cOncesiKot) / (cKm - cOncesiKm);
                        decimal cIkilikKonumBaslangic = cKm - cBoyUz / 2;
                        valnetix.AppendLine(Math.Round(cOncesiKm, 3) + " 0.00000e+000 0.00000e+000 " + cIlkEg.ToString("0.00000e+000") + " 480");
                    }
                    if (oncesiyokmu == true)
                    {
                        decimal cSonrakiEg = (cSonrasiKot - cKot) / (cSonrasiKm - cKm);
                        valnetix.AppendLine(Math.Round(cKm, 3) + " 0.00000e+000 " + (alignmentPackage.Length / 2).ToString("0.00000e+000") + " " + cSonrakiEg.ToString("0.00000e+000") + " 480");


                    }
                    else
                    {
                        // The last item closes the table with a 478 row carrying the incoming
                        // grade and ends the loop.
                        if (sonrasiyokmu == true)
                        {
                            decimal cIlkEgOncesi = (cKot - cOncesiKot) / (cKm - cOncesiKm);
                            valnetix.AppendLine(Math.Round(cKm, 3) + " 0.00000e+000 0.00000e+000 " + cIlkEgOncesi.ToString("0.00000e+000") + " 478");
                            break;
                        }
                        else
                        {
                            decimal cIlkEgOncesi = (cKot - cOncesiKot) / (cKm - cOncesiKm);
                            decimal cSonrakiEg = (cSonrasiKot - cKot) / (cSonrasiKm - cKm);
                            // Middle rows hold the station, half the Length and the grade toward
                            // the next item; for example, Length 300 is written as 1.50000e+002.
                            valnetix.AppendLine(Math.Round(cKm, 3) + " 0.00000e+000 " + (alignmentPackage.Length / 2).ToString("0.00000e+000") + " " + cSonrakiEg.ToString("0.00000e+000") + " 478");
                        }
                    }
                }
            }
            #endregion

            return valnetix.ToString();
        }
        /// <summary>
        /// Math.Round on a decimal rounds midpoints to even, so 1000.0005 prints as 1000.000; the
        /// same applies to every row writer.
        /// </summary>
        private static decimal LineYazdirKmGuncelle(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomLine line, decimal guncelKm)
        {
            valnetix.AppendLine(Math.Round(guncelKm, 3) + " 0.00000e+000 0.00000e+000 449 464");

            return guncelKm + line.length;
        }

        /// <summary>
        /// For example, radius 500 with yon "-" is written as -5.00000e+002; the return value is
        /// the station after the arc.
        /// </summary>
        private static decimal CurveYazdirKmGuncelle(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomCurve curve, decimal guncelKm, string yon, double dever)
        {
            valnetix.AppendLine(Math.Round(guncelKm, 3) + " " + yon + curve.radius.ToString("0.00000e+000") + " " + yon + dever.ToString("0.00000e+000") + " 450 464");

            return guncelKm + curve.length;
        }

        /// <summary>
        /// The spiral length fills both numeric fields, and the return value is the station after
        /// the spiral.
        /// </summary>
        private static decimal SpiralYazdirKmGuncelle(StringBuilder valnetix, LandXMLAlignmentsAlignmentCoordGeomSpiral spiral, decimal guncelKm)
        {
            valnetix.AppendLine(Math.Round(guncelKm, 3) + " " + spiral.length.ToString("0.00000e+000") + " " + spiral.length.ToString("0.00000e+000") + " 451 465");

            return guncelKm + spiral.length;
        }


    }
}
