/*
 * Holds the output of one automatic alignment run: point arrays, piece groups, the curves found
 * with their values, warning texts, sample points and the method used, which defaults to Iz.
 */
using System.Collections.Generic;

namespace XmlToValnetix.Cizim
{
    public class OtomatikKurp
    {
        public int Some;
        public double Sapma;
        public double Yaricap;
        public double Spiral;
        public double Spiral2;
    }

    public class OtomatikGuzergahSonucu
    {
        public List<double[]> Noktalar = new List<double[]>();
        public List<List<GuzergahParcasi>> Gruplar = new List<List<GuzergahParcasi>>();
        public List<OtomatikKurp> Kurplar = new List<OtomatikKurp>();
        public List<string> Uyarilar = new List<string>();
        public List<double[]> Ornekler = new List<double[]>();
        public OtomatikYontem Yontem = OtomatikYontem.Iz;
    }
}
