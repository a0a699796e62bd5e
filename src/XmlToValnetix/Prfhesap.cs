/*
 * Finds the elevation of an alignment's vertical profile at a given chainage. Profile items are
 * first turned into an ordered list of segments, each an array of start chainage, start elevation,
 * type, incoming slope, outgoing slope, length and radius. The second pass takes the first segment
 * that starts at or before the chainage and whose successor starts after it. It then applies the
 * straight, parabolic or circular formula from that segment's start. Zero is returned when there
 * is no profile or no segment covers the chainage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Enum;
using Common.Packages;

namespace XmlToValnetix
{
    public static class Prfhesap
    {
        public static decimal Duzenleyici(LandXMLAlignmentsAlignment alignment, decimal kilometre)
        {
            if (alignment.Profile == null) return 0;
            var profAlign = alignment.Profile.ProfAlign;
            var pL = alignment.Profile.ProfAlign.Items.ToList();
            decimal kot = 0;
            List<Array> ltst1 = [];
            foreach (var i in profAlign.Items)
            {
                #region Max Min Kot ve Km Tespiti
                object previous = null;
                object next = null;
                // The first item is skipped here; it only takes part as the previous point of the
                // second item.
                if (pL.IndexOf(i) == 0)
                    continue;
                else if (pL.IndexOf(i) == pL.Count - 1)
                    previous = pL[pL.IndexOf(i) - 1];
                else
                {
                    previous = pL[pL.IndexOf(i) - 1]; //Noktadan önceki Obje
                    next = pL[pL.IndexOf(i) + 1];     //Noktadan sonraki Obje
                }

                bool isFirst = previous == null;
                bool isLast = next == null;

                var detay = Yardimci.GetirProfilAlignDetaylar(i); //Noktanın kendi detayları
                var previousDetay = isFirst ? new ProfilAlignPackage() : Yardimci.GetirProfilAlignDetaylar(previous); //Noktandan Önceki Nokatanın Detayları
                var lastDetay = isLast ? new ProfilAlignPackage() : Yardimci.GetirProfilAlignDetaylar(next); //Noktandan Sonraki Noktanın Detayları

                decimal onceKM = previousDetay.KM;
                decimal onceKot = previousDetay.Kot;
                decimal onceLength = previousDetay.Length;

                decimal sonKM = lastDetay.KM;
                decimal sonKot = lastDetay.Kot;
                decimal sonLength = lastDetay.Length;

                decimal guncelKM = detay.KM;
                decimal guncelKot = detay.Kot;
                decimal guncelLength = detay.Length;
                #endregion

                // When the previous point has zero length, a straight segment is added that starts
                // at that point and follows the incoming grade.
                if (onceLength == 0)
                {
                    var a1 = (guncelKot - onceKot) / (guncelKM - onceKM);
                    var b1 = guncelKM - guncelLength / 2;
                    Array arr1 = new object[] { onceKM, onceKot, "Line", a1, 0, b1, 0 };
                    ltst1.Add(arr1);
                }

                if (isFirst)
                {
                    var a2 = (sonKot - guncelKot) / (sonKM - guncelKM);
                    var b2 = sonKM - sonLength / 2;
                    Array arr2 = new object[] { guncelKM, guncelKot, "Line", 0, a2, b2, 0 };
                    ltst1.Add(arr2);
                }
                else if (isLast)
                {
                    // The last item adds one straight entry and ends the loop; that entry only
                    // supplies the end chainage for the segment before it.
                    var a3 = (guncelKot - onceKot) / (guncelKM - onceKM);
                    var b3 = guncelKM - onceKM - onceLength / 2;
                    Array arr3 = new object[] { guncelKM, guncelKot, "Line", a3, 0, b3, 0 };
                    ltst1.Add(arr3);
                    break;
                }
                else
                {
                    var a = (guncelKot - onceKot) / (guncelKM - onceKM); //Eğim
                    var b = (sonKot - guncelKot) / (sonKM - guncelKM); //Eğim

                    if (!EkstraNoktaMi(onceKM, sonKM, guncelKM, onceLength, sonLength))
                    {
                        // Curves are entered at their start, half a length before the point, with
                        // the start elevation taken on the incoming grade. The straight after a
                        // curve starts half a length past the point, on the outgoing grade.
                        guncelKM -= guncelLength / 2; //Başlangıç Kilometresi
                        decimal onceki = guncelKot - a * guncelLength / 2;
                        decimal sonraki = guncelKot + b * guncelLength / 2;

                        if (detay.ProfilAlignTip == ProfileAlignTip.Line)
                        {
                            var bb = sonKM - sonLength / 2 - guncelKM;
                            Array arr = new object[] { guncelKM, guncelKot, "Line", b, 0, bb, 0 };
                            ltst1.Add(arr);
                        }
                        else if (detay.ProfilAlignTip == ProfileAlignTip.Simple_Curve) //Parabol
                        {
                            Array arr1 = new object[] { guncelKM, onceki, "parabola", a, b, guncelLength, 0 };
                            ltst1.Add(arr1);
                            Array arr2 = new object[] { guncelKM + guncelLength, sonraki, "Line", b, 0, sonLength, 0 };
                            ltst1.Add(arr2);
                        }
                        else if (detay.ProfilAlignTip == ProfileAlignTip.Circle)
                        {
                            Array arr1 = new object[] { guncelKM, onceki, "curve", a, b, guncelLength, detay.Radius };
                            ltst1.Add(arr1);
                            Array arr2 = new object[] { guncelKM + guncelLength, sonraki, "Line", b, 0, sonLength, 0 };
                            ltst1.Add(arr2);
                        }
                    }
                }
            }
            for (int i = 0; i < ltst1.Count - 1; i++)
            {
                var m = Convert.ToDecimal(ltst1[i].GetValue(0));//KM
                var n = Convert.ToDecimal(ltst1[i].GetValue(1));//NKot
                var type = Convert.ToString(ltst1[i].GetValue(2));//Profil Align Tip
                var c = Convert.ToDecimal(ltst1[i].GetValue(3));//Eğim
                var d = Convert.ToDecimal(ltst1[i].GetValue(4));//X
                var b = Convert.ToDecimal(ltst1[i].GetValue(5));//(Y)
                var r = Convert.ToDecimal(ltst1[i].GetValue(6));//Y
                var ii = Convert.ToDecimal(ltst1[i + 1].GetValue(0));//Sonraki KM
                // On the last pair a chainage equal to the end is also accepted, so the final
                // point itself is covered.
                if (kilometre >= m && (kilometre < ii || kilometre == ii && i == ltst1.Count - 2))
                {
                    var metre = kilometre - m;
                    var a = c * metre;
                    if (type == "Line")
                    {
                        kot = a + n;
                        break;
                    }
                    else if (type == "parabola")
                    {
                        // Parabola elevation is n + c·x − (c − d)·x²/(2L). With n 9.6, c 0.02, d
                        // -0.01, L 40 and x 20, y1 is 0.15 and the elevation is 9.85.
                        var y1 = (c - d) / 2 / b * metre * metre;
                        kot = n + a - y1;
                        break;
                    }
                    else if (type == "curve")
                    {
                        // Without a radius the curve is evaluated with the parabola formula.
                        if (r == 0)
                        {
                            var y1 = (c - d) / 2 / b * metre * metre;
                            kot = n + a - y1;
                            break;
                        }
                        else if (r != 0)
                        {
                            // With a radius, the offset x²/2r is subtracted on a crest and added
                            // when the outgoing slope exceeds the incoming one; for example, x 10
                            // and r 1000 give 0.05.
                            var y1 = metre * metre / 2 / r;
                            kot = n + a - y1;
                            if (d - c > 0) { kot = n + a + y1; };
                            break;
                        }
                    }
                }
            }
            return kot;
        }
        /// <summary>
        /// Uses the same boundary test as PrfIcerigi: points within 0.1 of a neighbouring curve's
        /// end or start add no segment.
        /// </summary>
        private static bool EkstraNoktaMi(decimal oncekiKm, decimal sonrakiKm, decimal guncelKm, decimal oncekiLength, decimal sonrakiLength)
        {
            bool enSonNoktami = Math.Abs(oncekiKm + oncekiLength / 2 - guncelKm) < 0.1m;
            bool enBasNoktami = Math.Abs(sonrakiKm - sonrakiLength / 2 - guncelKm) < 0.1m;

            return enSonNoktami || enBasNoktami;

        }
    }
}
