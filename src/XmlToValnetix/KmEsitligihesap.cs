/*
 * Maps an internal station to a displayed station using the alignment's station equations, taken
 * in stored order.
 */
using Common;
using Common.Packages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlToValnetix
{
    public static class KmEsitligihesap
    {
        public static decimal Duzenleyici(LandXMLAlignmentsAlignment alignment, decimal kilometre)
        {
            List<Array> arrKayit = new List<Array>();

            foreach (var staEquation in alignment.StaEquation ?? [])
            {
                object[] arr = { staEquation.staInternal, staEquation.staBack, staEquation.staAhead };
                arrKayit.Add(arr);
            }
            if (arrKayit == null)
            {
                return 0;
            }

            var pOg = alignment.Profile?.ProfAlign;
            var pOgMl = pOg?.Items?.ToList();


            decimal kilometreDonen = kilometre;
            List<Array> arrProfileList = new List<Array>();

            // Each equation covers the range strictly between its staInternal and the next one's,
            // and the last range is open-ended. A station inside a range becomes station −
            // staInternal + staAhead; for example, internal 1000, ahead 1200 and input 1500 give
            // 1700. A station on a boundary or before every range comes back unchanged.
            for (int i = 0; i < arrKayit.Count; i++)
            {

                decimal startKayit = Convert.ToDecimal(arrKayit[i].GetValue(0));
                decimal backKayit = Convert.ToDecimal(arrKayit[i].GetValue(1));
                decimal aheadKayit = Convert.ToDecimal(arrKayit[i].GetValue(2));
                decimal endKayit = i + 1 < arrKayit.Count ? Convert.ToDecimal(arrKayit[i + 1].GetValue(0)) : decimal.MaxValue;

                if (kilometre > startKayit && kilometre < endKayit)
                {
                    kilometreDonen = kilometre - startKayit + aheadKayit;
                }

            }


            return kilometreDonen;

        }
    }
}
