/*
 * Converts horizontal coordinates between the fixed list of Turkish EPSG systems held in
 * KoordinatSistemi.Liste. A KoordinatDonusturucu is built once for a source system, a target
 * system and datum parameters, and Donustur is then called per point. Projected input is first
 * inverted to latitude and longitude on the source ellipsoid. A seven-parameter shift through
 * geocentric XYZ is applied only when exactly one side is ED50, and the result is projected onto
 * the target ellipsoid or returned in degrees. Heights are neither read nor changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlToValnetix.Las
{
    /// <summary>
    /// Projected systems use OrtaMeridyen in degrees and the Olcek scale factor. Geographic
    /// (Cografi) systems hold coordinates in degrees with longitude first.
    /// </summary>
    public class KoordinatSistemi
    {
        public int Epsg;
        public string Ad;
        public KoordinatDatumu Datum;
        public bool Cografi;
        public double OrtaMeridyen;
        public double Olcek = 1.0;

        public override string ToString()
        {
            return "EPSG:" + Epsg + " - " + Ad;
        }

        /// <summary>
        /// Built on first access and then reused, so Bul and the dialogs always see the same
        /// instances and reference comparisons against list entries hold.
        /// </summary>
        private static List<KoordinatSistemi> _liste;

        public static List<KoordinatSistemi> Liste
        {
            get
            {
                if (_liste != null)
                {
                    return _liste;
                }
                var liste = new List<KoordinatSistemi>();
                // Seven ITRF96 3° zones with central meridians 27, 30, ... 45; for example, i=2
                // gives meridian 33 and EPSG 5255.
                for (int i = 0; i < 7; i++)
                {
                    int meridyen = 27 + 3 * i;
                    liste.Add(new KoordinatSistemi
                    {
                        Epsg = 5253 + i,
                        Ad = "ITRF96 (TUREF) / TM" + meridyen + " (3°)",
                        Datum = KoordinatDatumu.Itrf96,
                        OrtaMeridyen = meridyen
                    });
                }
                // Four WGS84 UTM zones, 35N to 38N, with meridians 27, 33, 39 and 45 and scale
                // 0.9996; for example, i=1 gives UTM 36N, meridian 33, EPSG 32636.
                for (int i = 0; i < 4; i++)
                {
                    int meridyen = 27 + 6 * i;
                    liste.Add(new KoordinatSistemi
                    {
                        Epsg = 32635 + i,
                        Ad = "WGS84 (ITRF) / UTM " + (35 + i) + "N (6°, DOM " + meridyen + ")",
                        Datum = KoordinatDatumu.Wgs84,
                        OrtaMeridyen = meridyen,
                        Olcek = 0.9996
                    });
                }
                // The same seven 3° meridians on ED50, EPSG 2319 to 2325, all with scale 1.0.
                for (int i = 0; i < 7; i++)
                {
                    int meridyen = 27 + 3 * i;
                    liste.Add(new KoordinatSistemi
                    {
                        Epsg = 2319 + i,
                        Ad = "ED50 / TM" + meridyen + " (3°)",
                        Datum = KoordinatDatumu.Ed50,
                        OrtaMeridyen = meridyen
                    });
                }
                // ED50 UTM zones 35N to 38N, EPSG 23035 to 23038, sharing the 6° meridians and
                // 0.9996 scale of the WGS84 block.
                for (int i = 0; i < 4; i++)
                {
                    int meridyen = 27 + 6 * i;
                    liste.Add(new KoordinatSistemi
                    {
                        Epsg = 23035 + i,
                        Ad = "ED50 / UTM " + (35 + i) + "N (6°, DOM " + meridyen + ")",
                        Datum = KoordinatDatumu.Ed50,
                        OrtaMeridyen = meridyen,
                        Olcek = 0.9996
                    });
                }
                // Three geographic systems close the list, for 25 entries in total; they leave
                // OrtaMeridyen at 0 and Olcek at 1.
                liste.Add(new KoordinatSistemi
                {
                    Epsg = 5252,
                    Ad = "ITRF96 (TUREF) coğrafi (enlem/boylam)",
                    Datum = KoordinatDatumu.Itrf96,
                    Cografi = true
                });
                liste.Add(new KoordinatSistemi
                {
                    Epsg = 4326,
                    Ad = "WGS84 coğrafi (enlem/boylam)",
                    Datum = KoordinatDatumu.Wgs84,
                    Cografi = true
                });
                liste.Add(new KoordinatSistemi
                {
                    Epsg = 4230,
                    Ad = "ED50 coğrafi (enlem/boylam)",
                    Datum = KoordinatDatumu.Ed50,
                    Cografi = true
                });
                return _liste = liste;
            }
        }

        public static KoordinatSistemi Bul(int epsg)
        {
            // Linear search over the cached list; returns null when the code is not one of the 25
            // entries.
            return Liste.FirstOrDefault(delegate(KoordinatSistemi s) { return s.Epsg == epsg; });
        }

        /// <summary>
        /// A rough inclusive bounding box. Geographic systems test longitude 25–45.5 and latitude
        /// 35–43 in degrees; projected ones test easting 100000–900000 and northing 3850000–4750000
        /// in metres.
        /// </summary>
        public bool TurkiyeIcindeMi(double dogu, double kuzey)
        {
            if (Cografi)
            {
                return dogu >= 25.0 && dogu <= 45.5 && kuzey >= 35.0 && kuzey <= 43.0;
            }
            return dogu >= 100000.0 && dogu <= 900000.0 && kuzey >= 3850000.0 && kuzey <= 4750000.0;
        }
    }

    /// <summary>
    /// Seven datum parameters for the step from ED50 toward the other datum: translations in
    /// metres, rotations in arc-seconds and scale in parts per million. The KoordinatDonusturucu
    /// constructor converts each to working units.
    /// </summary>
    public class DatumParametreleri
    {
        public double Dx = -84.1;
        public double Dy = -101.8;
        public double Dz = -129.7;
        public double Rx;
        public double Ry;
        public double Rz = 0.468;
        public double Ppm = 1.05;
    }

    public sealed class KoordinatDonusturucu
    {
        private const double DereceRadyan = 0.017453292519943295;

        private readonly KoordinatSistemi _kaynak;
        private readonly KoordinatSistemi _hedef;
        private readonly Elipsoid _kaynakElipsoid;
        private readonly Elipsoid _hedefElipsoid;
        /// <summary>
        /// +1 when only the source is ED50, -1 when only the target is, and 0 when both or neither
        /// are; 0 skips the datum shift entirely.
        /// </summary>
        private readonly int _datumYonu;
        private readonly double _dx;
        private readonly double _dy;
        private readonly double _dz;
        private readonly double _rx;
        private readonly double _ry;
        private readonly double _rz;
        private readonly double _olcek;

        /// <summary>
        /// Ellipsoid constants plus third-order Krüger series coefficients in the third flattening
        /// n. _alfa serves the forward projection, _beta and _delta the inverse, and _yayA is the
        /// rectifying radius both directions scale by.
        /// </summary>
        private sealed class Elipsoid
        {
            public readonly double A;
            public readonly double E2;
            public readonly double IkinciE2;
            public readonly double B;

            private readonly double _yayA;
            private readonly double _n;
            private readonly double[] _alfa = new double[3];
            private readonly double[] _beta = new double[3];
            private readonly double[] _delta = new double[3];

            public Elipsoid(double a, double tersBasiklik)
            {
                A = a;
                double f = 1.0 / tersBasiklik;
                E2 = f * (2.0 - f);
                B = a * (1.0 - f);
                IkinciE2 = E2 / (1.0 - E2);
                // n is the third flattening, and every series coefficient below is a polynomial in
                // it up to n³.
                _n = f / (2.0 - f);
                double n2 = _n * _n;
                double n3 = n2 * _n;
                _yayA = a / (1.0 + _n) * (1.0 + n2 / 4.0 + n2 * n2 / 64.0);
                _alfa[0] = _n / 2.0 - 2.0 * n2 / 3.0 + 5.0 * n3 / 16.0;
                _alfa[1] = 13.0 * n2 / 48.0 - 3.0 * n3 / 5.0;
                _alfa[2] = 61.0 * n3 / 240.0;
                _beta[0] = _n / 2.0 - 2.0 * n2 / 3.0 + 37.0 * n3 / 96.0;
                _beta[1] = n2 / 48.0 + n3 / 15.0;
                _beta[2] = 17.0 * n3 / 480.0;
                _delta[0] = 2.0 * _n - 2.0 * n2 / 3.0 - 2.0 * n3;
                _delta[1] = 7.0 * n2 / 3.0 - 8.0 * n3 / 5.0;
                _delta[2] = 56.0 * n3 / 15.0;
            }

            private static double Atanh(double x)
            {
                return 0.5 * Math.Log((1.0 + x) / (1.0 - x));
            }

            public void Projeksiyon(double enlem, double boylam, KoordinatSistemi sistem, out double dogu, out double kuzey)
            {
                // The first eccentricity written through n, since 4n/(1+n)² equals f(2-f) = E2.
                double e = 2.0 * Math.Sqrt(_n) / (1.0 + _n);
                double s = Math.Sin(enlem);
                // Latitude and longitude arrive in radians, with longitude still absolute. q is
                // the tangent of the conformal latitude.
                double q = Math.Sinh(Atanh(s) - e * Atanh(e * s));
                double l = boylam - sistem.OrtaMeridyen * DereceRadyan;
                // fi and lambda are transverse Mercator coordinates on the sphere; the loop adds
                // the three _alfa series terms to carry them to the ellipsoid.
                double fi = Math.Atan2(q, Math.Cos(l));
                double lambda = Atanh(Math.Sin(l) / Math.Sqrt(1.0 + q * q));
                double xi = fi;
                double eta = lambda;
                for (int j = 1; j <= 3; j++)
                {
                    xi += _alfa[j - 1] * Math.Sin(2 * j * fi) * Math.Cosh(2 * j * lambda);
                    eta += _alfa[j - 1] * Math.Cos(2 * j * fi) * Math.Sinh(2 * j * lambda);
                }
                // Scaled by the zone's Olcek with a false easting of 500000 and no false northing,
                // so northing counts from the equator.
                dogu = 500000.0 + sistem.Olcek * _yayA * eta;
                kuzey = sistem.Olcek * _yayA * xi;
            }

            public void TersProjeksiyon(double dogu, double kuzey, KoordinatSistemi sistem, out double enlem, out double boylam)
            {
                // Undoes the scaling and false easting, then subtracts the _beta terms and turns
                // the result into the conformal latitude chi. The _delta series then corrects chi
                // to geodetic latitude, and longitude gets the central meridian back, in radians.
                double xi = kuzey / (sistem.Olcek * _yayA);
                double eta = (dogu - 500000.0) / (sistem.Olcek * _yayA);
                double fi = xi;
                double lambda = eta;
                for (int j = 1; j <= 3; j++)
                {
                    fi -= _beta[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
                    lambda -= _beta[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
                }
                double chi = Math.Asin(Math.Sin(fi) / Math.Cosh(lambda));
                enlem = chi;
                for (int j = 1; j <= 3; j++)
                {
                    enlem += _delta[j - 1] * Math.Sin(2 * j * chi);
                }
                boylam = sistem.OrtaMeridyen * DereceRadyan + Math.Atan2(Math.Sinh(lambda), Math.Cos(fi));
            }
        }

        /// <summary>
        /// Hayford (International 1924) serves ED50, GRS80 serves ITRF96, and WGS84 serves every
        /// other datum through ElipsoidAl's default branch.
        /// </summary>
        private static readonly Elipsoid Hayford = new Elipsoid(6378388.0, 297.0);
        private static readonly Elipsoid Grs80 = new Elipsoid(6378137.0, 298.257222101);
        private static readonly Elipsoid Wgs84 = new Elipsoid(6378137.0, 298.257223563);

        private static Elipsoid ElipsoidAl(KoordinatDatumu datum)
        {
            switch (datum)
            {
                case KoordinatDatumu.Itrf96:
                    return Grs80;
                case KoordinatDatumu.Ed50:
                    return Hayford;
                default:
                    return Wgs84;
            }
        }

        public KoordinatDonusturucu(KoordinatSistemi kaynak, KoordinatSistemi hedef, DatumParametreleri parametreler)
        {
            _kaynak = kaynak;
            _hedef = hedef;
            _kaynakElipsoid = ElipsoidAl(kaynak.Datum);
            _hedefElipsoid = ElipsoidAl(hedef.Datum);
            bool kaynakEd50 = kaynak.Datum == KoordinatDatumu.Ed50;
            bool hedefEd50 = hedef.Datum == KoordinatDatumu.Ed50;
            _datumYonu = kaynakEd50 == hedefEd50 ? 0 : (kaynakEd50 ? 1 : -1);
            _dx = parametreler.Dx;
            _dy = parametreler.Dy;
            _dz = parametreler.Dz;
            // Arc-seconds to radians, so 0.468" becomes about 2.27e-6 rad; 1.05 ppm becomes a
            // scale of 1.00000105.
            _rx = parametreler.Rx * (Math.PI / 180.0) / 3600.0;
            _ry = parametreler.Ry * (Math.PI / 180.0) / 3600.0;
            _rz = parametreler.Rz * (Math.PI / 180.0) / 3600.0;
            _olcek = 1.0 + parametreler.Ppm * 0.000001;
        }

        /// <summary>
        /// Converts one point in place. For geographic systems dogu is longitude and kuzey is
        /// latitude in degrees; otherwise they are easting and northing in metres.
        /// </summary>
        public void Donustur(ref double dogu, ref double kuzey)
        {
            double enlem;
            double boylam;
            if (_kaynak.Cografi)
            {
                boylam = dogu * DereceRadyan;
                enlem = kuzey * DereceRadyan;
            }
            else
            {
                _kaynakElipsoid.TersProjeksiyon(dogu, kuzey, _kaynak, out enlem, out boylam);
            }

            // With no shift (for example ITRF96 to WGS84), the latitude and longitude go straight
            // to the target ellipsoid unchanged.
            if (_datumYonu != 0)
            {
                double a = _kaynakElipsoid.A;
                // Geocentric XYZ on the source ellipsoid with height taken as zero; n is the
                // prime-vertical radius of curvature.
                double n = a / Math.Sqrt(1.0 - _kaynakElipsoid.E2 * Math.Sin(enlem) * Math.Sin(enlem));
                double x = n * Math.Cos(enlem) * Math.Cos(boylam);
                double y = n * Math.Cos(enlem) * Math.Sin(boylam);
                double z = n * (1.0 - _kaynakElipsoid.E2) * Math.Sin(enlem);
                double xh;
                double yh;
                double zh;
                if (_datumYonu > 0)
                {
                    // Forward direction applies a small-angle rotation, the scale and the
                    // translation to ED50 XYZ.
                    xh = _dx + _olcek * (x - _rz * y + _ry * z);
                    yh = _dy + _olcek * (_rz * x + y - _rx * z);
                    zh = _dz + _olcek * (-_ry * x + _rx * y + z);
                }
                else
                {
                    // Reverse direction removes the translation and scale, then applies the
                    // transposed rotation, which undoes the forward step to first order in the
                    // small angles.
                    double xc = (x - _dx) / _olcek;
                    double yc = (y - _dy) / _olcek;
                    double zc = (z - _dz) / _olcek;
                    xh = xc + _rz * yc - _ry * zc;
                    yh = -_rz * xc + yc + _rx * zc;
                    zh = _ry * xc - _rx * yc + zc;
                }

                Elipsoid h = _hedefElipsoid;
                double p = Math.Sqrt(xh * xh + yh * yh);
                // A single Bowring-style step back to geodetic latitude on the target ellipsoid,
                // with no iteration; tetaIlk is the parametric-latitude estimate.
                double tetaIlk = Math.Atan2(zh * h.A, p * h.B);
                double sinTheta = Math.Sin(tetaIlk);
                double cosTheta = Math.Cos(tetaIlk);
                enlem = Math.Atan2(zh + h.IkinciE2 * h.B * sinTheta * sinTheta * sinTheta, p - h.E2 * h.A * cosTheta * cosTheta * cosTheta);
                boylam = Math.Atan2(yh, xh);
            }

            if (_hedef.Cografi)
            {
                dogu = boylam / DereceRadyan;
                kuzey = enlem / DereceRadyan;
            }
            else
            {
                // Longitude is still absolute here, and Projeksiyon subtracts the target zone's
                // central meridian itself.
                _hedefElipsoid.Projeksiyon(enlem, boylam, _hedef, out dogu, out kuzey);
            }
        }
    }
}
