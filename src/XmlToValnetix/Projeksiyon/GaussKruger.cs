/*
 * Converts between geographic coordinates and Gauss–Krüger (transverse Mercator) grid coordinates,
 * and shifts latitude and longitude between the ED50 and WGS84 datums. Ileri and Ters evaluate
 * truncated series on one ellipsoid; angles are in radians and grid values in metres. The datum
 * shift goes through earth-centred Cartesian coordinates, applies a Helmert step and converts back
 * on the other ellipsoid. DilimBilgisi bundles one zone's parameters with the central meridian in
 * degrees, so callers must convert it to radians before projecting.
 */
using System;

namespace XmlToValnetix.Projeksiyon
{
    /// <summary>
    /// Reference ellipsoid built from semi-major axis A in metres and flattening F. E2 = F(2 − F)
    /// is the first eccentricity squared and EIkinciUssu = E2 / (1 − E2) the second; for WGS84, F ≈
    /// 0.0033528 gives E2 ≈ 0.0066944 and EIkinciUssu ≈ 0.0067395.
    /// </summary>
    public struct Elipsoid
    {
        public Elipsoid(double a, double f)
        {
            A = a;
            F = f;
        }

        public double A { get; }
        public double F { get; }
        public double E2 => F * (2 - F);
        public double EIkinciUssu => E2 / (1 - E2);

        public static readonly Elipsoid Wgs84 = new Elipsoid(6378137.0, 1 / 298.257223563);
        /// <summary>
        /// The international ellipsoid of 1924, on which ED50 is defined.
        /// </summary>
        public static readonly Elipsoid Hayford1924 = new Elipsoid(6378388.0, 1 / 297.0);
    }

    public static class GaussKruger
    {
        // Enlem/boylam → sağa/yukarı. Sonuçlar metre cinsindendir.
        public static void Ileri(double enlemRad, double boylamRad, double merkeziMeridyenRad, Elipsoid elipsoid,
            double olcekFaktoru, double sagaKaydirma, double yukariKaydirma, out double saga, out double yukari)
        {
            // Series terms: asalYaricap is the prime-vertical radius of curvature, taninanEnlem is
            // tan²φ, ikinciUssuKatsayisi is e'²cos²φ, and farkBoylam is the longitude offset from
            // the central meridian scaled by cos φ.
            double elipsoidYaricap = elipsoid.A;
            double e2 = elipsoid.E2;
            double ikinciUssu = elipsoid.EIkinciUssu;

            double eglik = Math.Sin(enlemRad);
            double asalYaricap = elipsoidYaricap / Math.Sqrt(1 - e2 * Math.Pow(eglik, 2));
            double taninanEnlem = Math.Pow(Math.Tan(enlemRad), 2);
            double ikinciUssuKatsayisi = ikinciUssu * Math.Pow(Math.Cos(enlemRad), 2);

            double farkBoylam = (boylamRad - merkeziMeridyenRad) * Math.Cos(enlemRad);

            // Meridyen yayı uzunluğu
            double meridyenYayi = elipsoidYaricap * ((1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256) * enlemRad
                - (3 * e2 / 8 + 3 * e2 * e2 / 32 + 45 * e2 * e2 * e2 / 1024) * Math.Sin(2 * enlemRad)
                + (15 * e2 * e2 / 256 + 45 * e2 * e2 * e2 / 1024) * Math.Sin(4 * enlemRad)
                - (35 * e2 * e2 * e2 / 3072) * Math.Sin(6 * enlemRad));

            // Easting uses odd powers of farkBoylam; northing adds even powers to the meridian
            // arc. Both are multiplied by the scale factor before the offsets are added. Example:
            // on the central meridian farkBoylam is 0, so saga equals sagaKaydirma and yukari is
            // yukariKaydirma plus scale times the meridian arc, which is also 0 at the equator.
            saga = sagaKaydirma + olcekFaktoru * asalYaricap * (farkBoylam
                + (1 - taninanEnlem + ikinciUssuKatsayisi) * Math.Pow(farkBoylam, 3) / 6
                + (5 - 18 * taninanEnlem + taninanEnlem * taninanEnlem + 72 * ikinciUssuKatsayisi - 58 * ikinciUssu) * Math.Pow(farkBoylam, 5) / 120);
            yukari = yukariKaydirma + olcekFaktoru * (meridyenYayi + asalYaricap * Math.Tan(enlemRad)
                * (Math.Pow(farkBoylam, 2) / 2
                    + (5 - taninanEnlem + 9 * ikinciUssuKatsayisi + 4 * ikinciUssuKatsayisi * ikinciUssuKatsayisi) * Math.Pow(farkBoylam, 4) / 24
                    + (61 - 58 * taninanEnlem + taninanEnlem * taninanEnlem + 600 * ikinciUssuKatsayisi - 330 * ikinciUssu) * Math.Pow(farkBoylam, 6) / 720));
        }

        /// <summary>
        /// Inverts Ileri: the northing gives the parameter esik, a series in nk turns it into the
        /// footpoint latitude nkk, and corrections in powers of pay bring in the easting. Example:
        /// with saga equal to sagaKaydirma, pay is 0, so the longitude is the central meridian and
        /// the latitude is the footpoint latitude.
        /// </summary>
        public static void Ters(double saga, double yukari, double merkeziMeridyenRad, Elipsoid elipsoid,
            double olcekFaktoru, double sagaKaydirma, double yukariKaydirma, out double enlemRad, out double boylamRad)
        {
            double elipsoidYaricap = elipsoid.A;
            double e2 = elipsoid.E2;
            double ikinciUssu = elipsoid.EIkinciUssu;

            // nk depends only on E2; for WGS84 it is about 0.00168.
            double nk = (1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2));
            // Removes offset and scale from the northing and divides by the leading coefficient of
            // the meridian-arc series used in Ileri.
            double esik = (yukari - yukariKaydirma) / olcekFaktoru
                / (elipsoidYaricap * (1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256));
            double nkk = esik + (3 * nk / 2 - 27 * Math.Pow(nk, 3) / 32) * Math.Sin(2 * esik)
                + (21 * nk * nk / 16 - 55 * Math.Pow(nk, 4) / 32) * Math.Sin(4 * esik)
                + (151 * Math.Pow(nk, 3) / 96) * Math.Sin(6 * esik)
                + (1097 * Math.Pow(nk, 4) / 512) * Math.Sin(8 * esik);

            double eglik = Math.Sin(nkk);
            double asalYaricap = elipsoidYaricap / Math.Sqrt(1 - e2 * Math.Pow(eglik, 2));
            double taninanEnlem = Math.Pow(Math.Tan(nkk), 2);
            double ikinciUssuKatsayisi = ikinciUssu * Math.Pow(Math.Cos(nkk), 2);
            // Meridian radius of curvature at the footpoint, paired with the prime-vertical radius
            // in the latitude correction.
            double meridyenYaricapi = elipsoidYaricap * (1 - e2) / Math.Pow(1 - e2 * Math.Pow(Math.Sin(nkk), 2), 1.5);

            double pay = (saga - sagaKaydirma) / (asalYaricap * olcekFaktoru);

            enlemRad = nkk - ((asalYaricap * Math.Tan(nkk)) / meridyenYaricapi)
                * (Math.Pow(pay, 2) / 2
                    - (5 + 3 * taninanEnlem + 10 * ikinciUssuKatsayisi - 4 * ikinciUssuKatsayisi * ikinciUssuKatsayisi - 9 * ikinciUssu) * Math.Pow(pay, 4) / 24
                    + (61 + 90 * taninanEnlem + 298 * ikinciUssuKatsayisi + 45 * taninanEnlem * taninanEnlem
                        - 252 * ikinciUssu - 3 * ikinciUssuKatsayisi * ikinciUssuKatsayisi) * Math.Pow(pay, 6) / 720);
            // The series is divided by the cosine of the footpoint latitude, which turns a
            // distance along the parallel into a longitude difference.
            boylamRad = merkeziMeridyenRad + (pay - (1 + 2 * taninanEnlem + ikinciUssuKatsayisi) * Math.Pow(pay, 3) / 6
                + (5 - 2 * ikinciUssuKatsayisi + 28 * taninanEnlem - 3 * ikinciUssuKatsayisi * ikinciUssuKatsayisi
                    + 8 * ikinciUssu + 24 * taninanEnlem * taninanEnlem) * Math.Pow(pay, 5) / 120) / Math.Cos(nkk);
        }
    }

    // ED50 ↔ WGS84 dönüşümü: öteleme, Z ekseni etrafında dönme ve ölçek içeren Helmert dönüşümü.
    public static class DatumDonusumu
    {
        /// <summary>
        /// Translations are added to Cartesian coordinates in metres.
        /// </summary>
        private const double DX_Ed50ToWgs84 = -84.1;
        private const double DY_Ed50ToWgs84 = -101.8;
        private const double DZ_Ed50ToWgs84 = -129.7;
        /// <summary>
        /// Rotation about Z, used as a small-angle factor multiplied directly with coordinates, so
        /// it is in radians.
        /// </summary>
        private const double RZ_Ed50ToWgs84 = 2.2689280275926284E-06;
        private const double Olcek_Ed50ToWgs84 = 1.00000105;   // 1 + 1.05E-06

        public static void GeodetikTenEcefe(double enlemRad, double boylamRad, double yukseklik, Elipsoid elipsoid,
            out double x, out double y, out double z)
        {
            // elipsoidYaricap here is the prime-vertical radius at this latitude; Z uses it times
            // (1 − E2) because the polar axis is shorter.
            double elipsoidYaricap = elipsoid.A / Math.Sqrt(1 - elipsoid.E2 * Math.Pow(Math.Sin(enlemRad), 2));
            x = (elipsoidYaricap + yukseklik) * Math.Cos(enlemRad) * Math.Cos(boylamRad);
            y = (elipsoidYaricap + yukseklik) * Math.Cos(enlemRad) * Math.Sin(boylamRad);
            z = (elipsoidYaricap * (1 - elipsoid.E2) + yukseklik) * Math.Sin(enlemRad);
        }

        public static void EcefdenGeodetige(double x, double y, double z, Elipsoid elipsoid,
            out double enlemRad, out double boylamRad, out double yukseklik)
        {
            double r = Math.Sqrt(x * x + y * y);
            // Longitude comes directly from atan2. Latitude starts from a zero-height guess and is
            // refined five times, each pass recomputing height and latitude from the previous
            // latitude; height is then recomputed once from the final latitude.
            boylamRad = Math.Atan2(y, x);
            double enlem = Math.Atan2(z, r * (1 - elipsoid.E2));
            for (int i = 0; i < 5; i++)
            {
                double eglik = Math.Sin(enlem);
                double asalYaricap = elipsoid.A / Math.Sqrt(1 - elipsoid.E2 * Math.Pow(eglik, 2));
                yukseklik = r / Math.Cos(enlem) - asalYaricap;
                enlem = Math.Atan2(z, r * (1 - elipsoid.E2 * asalYaricap / (asalYaricap + yukseklik)));
            }
            double asalYaricapKesin = elipsoid.A / Math.Sqrt(1 - elipsoid.E2 * Math.Pow(Math.Sin(enlem), 2));
            yukseklik = r / Math.Cos(enlem) - asalYaricapKesin;
            enlemRad = enlem;
        }

        public static void Ed50DenWgs84e(double enlemRad, double boylamRad, out double hedefEnlemRad, out double hedefBoylamRad)
        {
            // The ED50 point is taken at zero height. The Z rotation, the scale and the
            // translation are applied in that order, the result is read back on WGS84, and the
            // height is discarded.
            GeodetikTenEcefe(enlemRad, boylamRad, 0, Elipsoid.Hayford1924, out double x, out double y, out double z);
            double hedefX = DX_Ed50ToWgs84 + Olcek_Ed50ToWgs84 * (x - RZ_Ed50ToWgs84 * y);
            double hedefY = DY_Ed50ToWgs84 + Olcek_Ed50ToWgs84 * (RZ_Ed50ToWgs84 * x + y);
            double hedefZ = DZ_Ed50ToWgs84 + Olcek_Ed50ToWgs84 * z;
            EcefdenGeodetige(hedefX, hedefY, hedefZ, Elipsoid.Wgs84,
                out hedefEnlemRad, out hedefBoylamRad, out _);
        }

        public static void Wgs84DenEd50e(double enlemRad, double boylamRad, out double hedefEnlemRad, out double hedefBoylamRad)
        {
            GeodetikTenEcefe(enlemRad, boylamRad, 0, Elipsoid.Wgs84, out double x, out double y, out double z);
            // Undoes the forward steps in reverse order: removes the translation, divides out the
            // scale, then rotates by the negated angle. With the small-angle rotation, this
            // reverses the forward rotation only to first order in RZ.
            double hedefX = (x - DX_Ed50ToWgs84) / Olcek_Ed50ToWgs84;
            double hedefY = (y - DY_Ed50ToWgs84) / Olcek_Ed50ToWgs84;
            double hedefZ = (z - DZ_Ed50ToWgs84) / Olcek_Ed50ToWgs84;
            double tmpHedefX = hedefX + RZ_Ed50ToWgs84 * hedefY;
            double tmpHedefY = -RZ_Ed50ToWgs84 * hedefX + hedefY;
            EcefdenGeodetige(tmpHedefX, tmpHedefY, hedefZ, Elipsoid.Hayford1924,
                out hedefEnlemRad, out hedefBoylamRad, out _);
        }
    }

    /// <summary>
    /// Parameters of one projection zone: display label, central meridian in degrees, false
    /// easting, scale factor and EPSG code. ToString returns the label, so the value can be shown
    /// directly as text.
    /// </summary>
    public struct DilimBilgisi
    {
        public DilimBilgisi(string etiket, double merkeziMeridyenDerece, double sagaKaydirma,
            double olcekFaktoru, int epsg)
        {
            Etiket = etiket;
            MerkeziMeridyenDerece = merkeziMeridyenDerece;
            SagaKaydirma = sagaKaydirma;
            OlcekFaktoru = olcekFaktoru;
            Epsg = epsg;
        }

        public string Etiket { get; }
        public double MerkeziMeridyenDerece { get; }
        public double SagaKaydirma { get; }
        public double OlcekFaktoru { get; }
        public int Epsg { get; }

        public override string ToString() => Etiket;
    }
}
