/*
 * Static catalogue of zone tables and per-system facts: datum, ellipsoid, display names and
 * whether a zone is required. The zone arrays are built once at type initialization from fixed
 * meridian sequences, and the converter uses DilimGereklidir, CografiMi, Ed50DatumuMu and
 * ElipsoidGetir to choose its steps.
 */
using System;
using System.Collections.Generic;

namespace XmlToValnetix.Projeksiyon
{
    /// <summary>
    /// Projeksiyon sistemlerinin dilimleri, elipsoidleri ve görünen adları.
    /// </summary>
    public static class ProjeksiyonBilgisi
    {
        /// <summary>
        /// 3° TM dilimleri (önce yalın, sonra sağa değeri dilim önekli)
        /// ve ardından 6° UTM dilimleri.
        /// </summary>
        private static DilimBilgisi[] DilimleriOlustur(int tmIlkEpsg, int dilimNoluIlkEpsg, int utmIlkEpsg)
        {
            var liste = new List<DilimBilgisi>();

            // Seven 3° zones with central meridians 27 to 45; e.g. i = 0 gives meridian 27 and
            // EPSG tmIlkEpsg, i = 6 gives meridian 45 and tmIlkEpsg + 6.
            for (var i = 0; i < 7; i++)
            {
                var meridyen = 27 + 3 * i;
                liste.Add(new DilimBilgisi(
                    "TM" + meridyen + " - 3° (EPSG:" + (tmIlkEpsg + i) + ")",
                    meridyen, 500000.0, 1.0, tmIlkEpsg + i));
            }
            for (var i = 0; i < 7; i++)
            {
                var meridyen = 27 + 3 * i;
                // Same meridians with a prefixed false easting: i = 0 gives 9 × 1,000,000 +
                // 500,000 = 9,500,000 and i = 6 gives 15,500,000.
                var sagOnek = 9 + i;
                liste.Add(new DilimBilgisi(
                    "TM" + meridyen + " - 3°, sağa değeri " + sagOnek + " önekli (EPSG:" + (dilimNoluIlkEpsg + i) + ")",
                    meridyen, sagOnek * 1000000.0 + 500000.0, 1.0, dilimNoluIlkEpsg + i));
            }
            liste.AddRange(UtmDilimleriniOlustur(utmIlkEpsg));
            return liste.ToArray();
        }

        private static List<DilimBilgisi> UtmDilimleriniOlustur(int ilkEpsg)
        {
            // UTM: 6°, merkez meridyen 27+6B, k₀=0,9996
            var liste = new List<DilimBilgisi>();
            // Four zones with central meridians 27, 33, 39 and 45, labelled UTM 35N to 38N.
            for (var i = 0; i < 4; i++)
            {
                var baz = 27 + 6 * i;
                // An ilkEpsg of 0 gives every entry code 0 and drops the EPSG suffix from its
                // label, as for the ITRF96 table.
                var epsg = ilkEpsg == 0 ? 0 : ilkEpsg + i;
                liste.Add(new DilimBilgisi(
                    "UTM " + (35 + i) + "N - 6°, DOM " + baz + (epsg != 0 ? " (EPSG:" + epsg + ")" : ""),
                    baz, 500000.0, 0.9996, epsg));
            }
            return liste;
        }

        /// <summary>
        /// The ITRF96 and ED-50 tables each hold 18 entries (7 + 7 + 4); the UTM WGS84 table holds
        /// 4.
        /// </summary>
        public static readonly DilimBilgisi[] Itrf96Dilimleri = DilimleriOlustur(5253, 5269, 0);
        public static readonly DilimBilgisi[] Ed50Dilimleri = DilimleriOlustur(2319, 2206, 23035);
        public static readonly DilimBilgisi[] Utm6DereceDilimleri = UtmDilimleriniOlustur(32635).ToArray();

        public static IReadOnlyList<DilimBilgisi> DilimleriGetir(ProjeksiyonSistemi sistem)
        {
            switch (sistem)
            {
                case ProjeksiyonSistemi.Itrf96:
                    return Itrf96Dilimleri;
                case ProjeksiyonSistemi.Ed50:
                    return Ed50Dilimleri;
                case ProjeksiyonSistemi.UtmWgs84:
                    return Utm6DereceDilimleri;
                default:
                    // Geographic systems and Tanimsiz get an empty list, matching DilimGereklidir.
                    return Array.Empty<DilimBilgisi>();
            }
        }

        /// <summary>ED-50 datumlu sistemlerin hepsi (dilimli ya da coğrafi).</summary>
        public static bool Ed50DatumuMu(ProjeksiyonSistemi sistem)
        {
            return sistem == ProjeksiyonSistemi.Ed50 || sistem == ProjeksiyonSistemi.CografiEd50;
        }

        /// <summary>Sütunları enlem/boylam olan sistemler.</summary>
        public static bool CografiMi(ProjeksiyonSistemi sistem)
        {
            return sistem == ProjeksiyonSistemi.Cografi || sistem == ProjeksiyonSistemi.CografiEd50;
        }

        public static Elipsoid ElipsoidGetir(ProjeksiyonSistemi sistem)
        {
            // Any system outside ED-50, Tanimsiz included, gets WGS84.
            return Ed50DatumuMu(sistem) ? Elipsoid.Hayford1924 : Elipsoid.Wgs84;
        }

        /// <summary>Arayüzde görünen ad.</summary>
        public static string GoruntuAdiGetir(ProjeksiyonSistemi sistem)
        {
            switch (sistem)
            {
                case ProjeksiyonSistemi.Ed50: return "ED-50";
                case ProjeksiyonSistemi.Itrf96: return "ITRF96 (TUREF)";
                case ProjeksiyonSistemi.UtmWgs84: return "UTM WGS84";
                case ProjeksiyonSistemi.Cografi: return "Coğrafi WGS84 (Enlem/Boylam)";
                case ProjeksiyonSistemi.CografiEd50: return "Coğrafi ED-50 (Enlem/Boylam)";
                default: return "Tanımsız";
            }
        }

        /// <summary>Sistem adı ve varsa dilim etiketi.</summary>
        public static string TamAdGetir(ProjeksiyonSistemi sistem, DilimBilgisi? dilim)
        {
            var ad = GoruntuAdiGetir(sistem);
            // Geographic systems ignore the dilim argument and append a fixed EPSG code.
            if (sistem == ProjeksiyonSistemi.Cografi) return ad + " (EPSG:4326)";
            if (sistem == ProjeksiyonSistemi.CografiEd50) return ad + " (EPSG:4230)";
            return dilim == null ? ad : ad + " / " + dilim.Value.Etiket;
        }

        public static bool DilimGereklidir(ProjeksiyonSistemi sistem)
        {
            // Exactly the three systems that get a non-empty list from DilimleriGetir.
            return sistem == ProjeksiyonSistemi.Ed50 ||
                   sistem == ProjeksiyonSistemi.Itrf96 ||
                   sistem == ProjeksiyonSistemi.UtmWgs84;
        }
    }
}
