/*
 * Turns the vertical profile of one LandXML alignment into fixed-width text records. Each profile
 * item is read along with its neighbours through Yardimci.GetirProfilAlignDetaylar. It becomes one
 * or more tuples of element type, start chainage and elevation, with a sign and a parameter added
 * for curves, collected in order in a list. A second pass writes the tuples as lines after the
 * header and closes with an end record built from the last tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Enum;
using Common.Packages;
using System.Text;

namespace XmlToValnetix
{
    public static class PrfIcerigi
    {
        public static string Duzenleyici(LandXMLAlignmentsAlignment alignment, string dosyaAdi)
        {
            // The file name is left-padded with '0' to 16 characters, so "abc" becomes thirteen
            // zeros followed by "abc"; longer names are kept unchanged.
            string prfAdi = dosyaAdi.PadLeft(16, '0');
            StringBuilder sb = new("*41....+" + prfAdi + " 42....+000000000VALIGNM 43....+00000000STACOORD ");
            sb.AppendLine();
            // With no profile items only the header line is returned.
            if (alignment.Profile?.ProfAlign?.Items == null) return sb.ToString();

            List<Array> ltst1 = [];
            var profAlign = alignment.Profile.ProfAlign;
            var pL = alignment.Profile.ProfAlign.Items.ToList();
            foreach (var i in profAlign.Items)
            {
                #region <<< _PreNextExtrap_ >>>
                object previous = null;
                object next = null;
                // Neighbours are found by position through IndexOf: the first item gets no
                // previous and the last gets no next. The missing side is filled with a new empty
                // package, so the KM, Kot and Length reads below still work.
                if (pL.IndexOf(i) == 0)
                    previous = null;
                else if (pL.IndexOf(i) == pL.Count - 1)
                    previous = pL[pL.IndexOf(i) - 1];
                else
                {
                    previous = pL[pL.IndexOf(i) - 1];//Noktadan önceki Obje
                    next = pL[pL.IndexOf(i) + 1];//Noktadan sonraki Obje
                }

                bool isFirst = previous == null;
                bool isLast = next == null;

                var detay = Yardimci.GetirProfilAlignDetaylar(i);//Noktanın kendi detayları
                var previousDetay = isFirst ? new ProfilAlignPackage() : Yardimci.GetirProfilAlignDetaylar(previous);//Noktandan Önceki Nokatanın Detayları
                var lastDetay = isLast ? new ProfilAlignPackage() : Yardimci.GetirProfilAlignDetaylar(next);//Noktandan Sonraki Noktanın Detayları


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

                // The first item starts a straight grade and the last marks the end of profile, so
                // no slopes are computed for either of them.
                if (isFirst)
                {
                    Array arr1 = new object[] { "STRAIGHT", guncelKM, guncelKot };
                    ltst1.Add(arr1);
                }
                else if (isLast)
                {
                    Array arr1 = new object[] { "EOP", guncelKM, guncelKot };
                    ltst1.Add(arr1);
                }
                else
                {
                    // a is the incoming grade and b the outgoing grade, each as rise over
                    // chainage.
                    decimal a = (guncelKot - onceKot) / (guncelKM - onceKM); //Eğim
                    decimal b = (sonKot - guncelKot) / (sonKM - guncelKM); //Eğim

                    if (!EkstraNoktaMi(onceKM, sonKM, guncelKM, onceLength, sonLength))
                    {
                        // a - b below zero means the grade rises through the point, giving "+";
                        // otherwise the sign is "-".
                        string eGIsaret = a - b < 0 ? "+" : "-"; //Dükey daima bu sekilde "-" veya "+" şeklindedir.
                        if (detay.ProfilAlignTip == ProfileAlignTip.Line)
                        {
                            Array arr1 = new object[] { "STRAIGHT", guncelKM, guncelKot };
                            ltst1.Add(arr1);
                        }
                        else if (detay.ProfilAlignTip == ProfileAlignTip.Simple_Curve) //Parabol
                        {
                            // The parabola starts half its length before the point, on the
                            // incoming grade, and the straight after it starts half a length past
                            // the point, on the outgoing grade. For KM 100, Kot 10, length 40, a
                            // 0.02 and b -0.01, this gives a start at KM 80 with elevation 9.6, a
                            // parameter of 40/0.03 ≈ 1333.33 and the sign "-". The straight then
                            // begins at KM 120 with elevation 9.8.
                            decimal startNoktaOnceki = guncelLength / Math.Abs(a - b); //Başlangıç noktasındaki önceki KM
                            guncelKM -= guncelLength / 2; //Başlangıç Kilometresi
                            decimal onceki = guncelKot - a * guncelLength / 2;
                            decimal sonraki = guncelKot + b * guncelLength / 2;
                            Array arr1 = new object[] { "PARABOLA", guncelKM, eGIsaret, startNoktaOnceki, onceki };
                            ltst1.Add(arr1);
                            Array arr2 = new object[] { "STRAIGHT", guncelKM + guncelLength, sonraki };
                            ltst1.Add(arr2);
                        }
                        else if (detay.ProfilAlignTip == ProfileAlignTip.Circle)
                        {
                            // R is the tangent length Radius·tan(L/2R), with the angle in radians.
                            // Its chainage projection on each grade, R·cos(atan|grade|), places
                            // the curve start on the incoming grade and the curve end on the
                            // outgoing grade.
                            decimal R = detay.Radius * (decimal)Math.Tan(Convert.ToDouble(guncelLength / detay.Radius / 2)); //Tan(alfa) = R*Tan(Uzunluk/R/2) //Alfa=Derece cinsi
                            decimal RonceKM = R * (decimal)Math.Cos(Math.Atan(Math.Abs((double)a))); //Nokta öncesi KM uzunluğu R cos(tetaminus)
                            decimal RsonraKM = R * (decimal)Math.Cos(Math.Atan(Math.Abs((double)b))); //Nokta ileri KM uzunluğu R cos(tetaplus)
                            decimal onceKMYeni = guncelKM - RonceKM; //Onceki KM yeni
                            decimal sonKMYeni = guncelKM + RsonraKM; //Sonraki KM yeni
                            decimal onceKotYeni = guncelKot - a * RonceKM;//Onceki Kot yeni
                            decimal sonKotYeni = guncelKot + b * RsonraKM;//Sonraki Kot yeni
                            Array arr1 = new object[] { "CURVE", onceKMYeni, eGIsaret, detay.Radius, onceKotYeni };
                            ltst1.Add(arr1);
                            // The straight after the curve is left out when its start lies within
                            // 0.005 of the next point's chainage.
                            if (Math.Abs(sonKMYeni - lastDetay.KM) > 0.005m)
                            {
                                Array arr2 = new object[] { "STRAIGHT", sonKMYeni, sonKotYeni };
                                ltst1.Add(arr2);
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < ltst1.Count - 1; i++)
            {
                var aa = Convert.ToDouble(ltst1[i].GetValue(1));//KM
                var bb = Convert.ToDouble(ltst1[i + 1].GetValue(1));//KM
                // A tuple whose chainage is within 0.002 of the following one writes nothing, so
                // of two coincident starts only the later one is written. EOP tuples match none of
                // the three types and produce no record here.
                if (Math.Abs(aa - bb) > 0.002)
                {
                    // Field 1 is the start chainage and the last field is the elevation. For
                    // PARABOLA and CURVE, the sign from a - b is written before the parameter or
                    // radius, in the place where straight records write a '+'.
                    if (Convert.ToString(ltst1[i].GetValue(0)) == "STRAIGHT") sb.AppendLine("*11....+" + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i].GetValue(1))) + " 71....+00000000STRAIGHT 72....+0000000000000NON 83..10+" + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i].GetValue(2))) + " ");
                    if (Convert.ToString(ltst1[i].GetValue(0)) == "PARABOLA") sb.AppendLine("*11....+" + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i].GetValue(1))) + " 71....+00000000PARABOLA 72...." + Convert.ToString(ltst1[i].GetValue(2)) + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i].GetValue(3))) + " 83..10+" + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i].GetValue(4))) + " ");
                    if (Convert.ToString(ltst1[i].GetValue(0)) == "CURVE") sb.AppendLine("*11....+" + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i].GetValue(1))) + " 71....+00000000000CURVE 72...." + Convert.ToString(ltst1[i].GetValue(2)) + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i].GetValue(3))) + " 83..10+" + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i].GetValue(4))) + " ");
                }
                // On the last pass the EOP record takes the final tuple's chainage and elevation,
                // whatever its type. With fewer than two tuples this loop does not run.
                if (i == ltst1.Count - 2) { sb.AppendLine("*11....+" + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i + 1].GetValue(1))) + " 71....+0000000000000EOP 72....+0000000000000NON 83..10+" + Yardimci.SifirDolgusu(Convert.ToString(ltst1[i + 1].GetValue(2))) + " "); }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns true when the current chainage is within 0.1 of the previous element's end (its
        /// KM plus half its length) or of the next element's start (its KM minus half its length).
        /// For example, a previous curve at KM 200 with length 60 ends at 230, so a point at 230.05
        /// counts.
        /// </summary>
        private static bool EkstraNoktaMi(decimal oncekiKm, decimal sonrakiKm, decimal guncelKm, decimal oncekiLength, decimal sonrakiLength)
        {
            #region <<< _Ekstra_PreNextPointCheck_ >>>
            //Noktanın profil boyunca ek nokta olup olmadığı kontrol ediliyor.
            bool enSonNoktami = Math.Abs(oncekiKm + oncekiLength / 2 - guncelKm) < 0.1m;
            bool enBasNoktami = Math.Abs(sonrakiKm - sonrakiLength / 2 - guncelKm) < 0.1m;

            return enSonNoktami || enBasNoktami;
            #endregion
        }
    }
}
