/*
 * Declares two plain data classes with no behaviour: LasModelAyarlari holds settings fields with
 * default values, and LasModelSonucu holds coordinate arrays, a triangle index array, counts and
 * two lists.
 */
using System.Collections.Generic;

namespace XmlToValnetix.Las
{
    public class LasModelAyarlari
    {
        public double Tolerans = 0.1;
        public double Hucre = 0.25;
        public bool KirikCizgiler = true;
        public double KenarAciklik = 20;
    }

    public class LasModelSonucu
    {
        /// <summary>
        /// These arrays start null, and nothing here keeps their lengths equal.
        /// </summary>
        public double[] X, Y, Z;
        public int[] Ucgenler;        // 3'erli tepe indeksi
        /// <summary>
        /// readonly fixes only the list reference, so callers add items rather than assign a new
        /// list.
        /// </summary>
        public readonly List<LasHalihazirCizgisi> KirikCizgiler =
            new List<LasHalihazirCizgisi>();
        public readonly List<string> Notlar = new List<string>();
        public int KaynakNokta, AdayNokta;
        public double Hucre, EnBuyukSapma;
    }
}
