/*
 * Converts a single point between systems in three steps: inverse Gauss–Krüger, or degrees to
 * radians for geographic sources, giving latitude and longitude in radians; an optional
 * ED-50/WGS84 datum shift; then forward Gauss–Krüger or radians back to degrees. It returns false
 * without converting when either system is Tanimsiz or a zoned system has no zone, leaving both
 * outputs at 0.
 */
using System;

namespace XmlToValnetix.Projeksiyon
{
    /// <summary>
    /// Projeksiyon sistemleri arasında koordinat dönüşümü: kaynak coğrafi
    /// koordinata çevrilir, gerekirse datum dönüştürülür, sonra hedefe projekte edilir.
    /// </summary>
    public static class KoordinatDonusturucu
    {
        public static bool Donustur(
            ProjeksiyonSistemi kaynakSistem,
            DilimBilgisi? kaynakDilim,
            double kaynakSaga,
            double kaynakYukari,
            ProjeksiyonSistemi hedefSistem,
            DilimBilgisi? hedefDilim,
            out double hedefSaga,
            out double hedefYukari)
        {
            // Outputs are set first so every false return leaves them at 0.
            hedefSaga = 0.0;
            hedefYukari = 0.0;

            if (kaynakSistem == ProjeksiyonSistemi.Tanimsiz ||
                hedefSistem == ProjeksiyonSistemi.Tanimsiz)
            {
                return false;
            }
            // These checks make the later kaynakDilim.Value and hedefDilim.Value reads succeed for
            // zoned systems.
            if (ProjeksiyonBilgisi.DilimGereklidir(kaynakSistem) && kaynakDilim == null) return false;
            if (ProjeksiyonBilgisi.DilimGereklidir(hedefSistem) && hedefDilim == null) return false;

            // Kaynağı önce (enlem, boylam) — radyan; coğrafi sistemlerde boylam Sağa'da, enlem Yukarı'da
            double enlem, boylam;
            if (ProjeksiyonBilgisi.CografiMi(kaynakSistem))
            {
                // For geographic systems, Sağa carries longitude and Yukarı latitude, both in
                // degrees.
                boylam = Radyana(kaynakSaga);
                enlem = Radyana(kaynakYukari);
            }
            else
            {
                var kaynakElipsoid = ProjeksiyonBilgisi.ElipsoidGetir(kaynakSistem);
                // False northing is passed as 0.0; the zone supplies only central meridian, scale
                // factor and false easting.
                GaussKruger.Ters(
                    kaynakSaga,
                    kaynakYukari,
                    Radyana(kaynakDilim.Value.MerkeziMeridyenDerece),
                    kaynakElipsoid,
                    kaynakDilim.Value.OlcekFaktoru,
                    kaynakDilim.Value.SagaKaydirma,
                    0.0,
                    out enlem,
                    out boylam);
            }

            // Datum dönüşümü yalnız ED-50 ile WGS84 arasında gerekli
            var kaynakEd50 = ProjeksiyonBilgisi.Ed50DatumuMu(kaynakSistem);
            var hedefEd50 = ProjeksiyonBilgisi.Ed50DatumuMu(hedefSistem);
            // No shift when both or neither side is ED-50, so ITRF96, UTM WGS84 and geographic
            // WGS84 share one datum here.
            if (kaynakEd50 && !hedefEd50)
            {
                DatumDonusumu.Ed50DenWgs84e(enlem, boylam, out enlem, out boylam);
            }
            else if (!kaynakEd50 && hedefEd50)
            {
                DatumDonusumu.Wgs84DenEd50e(enlem, boylam, out enlem, out boylam);
            }

            // Hedefi (Sağa, Yukarı) — coğrafi sistemlerde derece, diğerlerinde metre
            if (ProjeksiyonBilgisi.CografiMi(hedefSistem))
            {
                hedefSaga = Derece(boylam);
                hedefYukari = Derece(enlem);
            }
            else
            {
                var hedefElipsoid = ProjeksiyonBilgisi.ElipsoidGetir(hedefSistem);
                // The target ellipsoid follows the target system, matching the datum after any
                // shift.
                GaussKruger.Ileri(
                    enlem,
                    boylam,
                    Radyana(hedefDilim.Value.MerkeziMeridyenDerece),
                    hedefElipsoid,
                    hedefDilim.Value.OlcekFaktoru,
                    hedefDilim.Value.SagaKaydirma,
                    0.0,
                    out hedefSaga,
                    out hedefYukari);
            }
            return true;
        }

        private static double Radyana(double derece)
        {
            return derece * Math.PI / 180.0;
        }

        private static double Derece(double radyan)
        {
            return radyan * 180.0 / Math.PI;
        }
    }
}
