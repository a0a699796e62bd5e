using System;
using System.Globalization;
using Common.Enum;
using Common.Packages;

namespace Common
{
    /// <summary>
    /// LandXML dönüştürücülerinin ortak yardımcıları: yuvarlama, GSI-16 sözcük dolgusu,
    /// düşey kurp ve dever istasyonu ayrıntıları.
    /// </summary>
    public static class Yardimci
    {
        /// <summary>LandXML metnindeki sayıyı (nokta ondalıklı) milimetreye yuvarlar.</summary>
        public static decimal Yuvarla(string deger)
        {
            return Yuvarla(decimal.Parse(deger, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        /// <summary>Milimetreye (3 ondalık) yuvarlar.</summary>
        public static decimal Yuvarla(decimal deger)
        {
            return Math.Round(deger, 3, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// GSI-16 veri sözcüğü: metre cinsinden değer milimetreye çevrilip işaretsiz, 16 haneye
        /// sıfırla doldurulur (işareti çağıran yazar). Metin geçerli kültürle yazılmış sayıdır.
        /// </summary>
        public static string SifirDolgusu(string deger)
        {
            return Convert.ToDecimal(deger).SifirDolgusu();
        }

        public static string SifirDolgusu(this decimal deger)
        {
            decimal milimetre = Math.Abs(Math.Round(deger * 1000m, 0, MidpointRounding.AwayFromZero));
            return milimetre.ToString("0", CultureInfo.InvariantCulture).PadLeft(16, '0');
        }

        public static string SifirDolgusu(this double deger)
        {
            return Convert.ToDecimal(deger).SifirDolgusu();
        }

        /// <summary>
        /// Düşey geometri öğesinin (PVI, ParaCurve, CircCurve) km, kot, kurp boyu, yarıçap ve tipini getirir.
        /// </summary>
        public static ProfilAlignPackage GetirProfilAlignDetaylar(object item)
        {
            var paket = new ProfilAlignPackage();
            string deger;
            switch (item)
            {
                case LandXMLAlignmentsAlignmentProfileProfAlignPVI pvi:
                    deger = pvi.Value;
                    paket.ProfilAlignTip = ProfileAlignTip.Line;
                    break;
                case LandXMLAlignmentsAlignmentProfileProfAlignParaCurve parabol:
                    deger = parabol.Value;
                    paket.Length = parabol.length;
                    paket.ProfilAlignTip = ProfileAlignTip.Simple_Curve;
                    break;
                case LandXMLAlignmentsAlignmentProfileProfAlignCircCurve daire:
                    deger = daire.Value;
                    paket.Length = daire.length;
                    paket.Radius = daire.radius;
                    paket.ProfilAlignTip = ProfileAlignTip.Circle;
                    break;
                default:
                    throw new ArgumentException("Düşey geometri öğesi değil: " + item, nameof(item));
            }

            string[] kmKot = deger.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            paket.KM = decimal.Parse(kmKot[0], NumberStyles.Float, CultureInfo.InvariantCulture);
            paket.Kot = decimal.Parse(kmKot[1], NumberStyles.Float, CultureInfo.InvariantCulture);
            return paket;
        }

        /// <summary>Dever istasyonunun km, dever (mm) ve dönüş yönünü getirir.</summary>
        public static CantPackage GetirCantDetaylar(LandXMLAlignmentsAlignmentCantCantStation istasyon)
        {
            return new CantPackage
            {
                KM = istasyon.station,
                Cant = istasyon.appliedCant,
                Yon = istasyon.curvature
            };
        }
    }
}
