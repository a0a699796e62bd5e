using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// .dwg okuyucu: dosyayi ACadSharp ile okur, bellekte DXF olarak yazar ve
    /// netDxf belgesine aktarir.
    /// </summary>
    public static class DwgOkuyucu
    {
        /// <summary>
        /// Tam .dwg yolunu netDxf belgesi olarak doner.
        /// </summary>
        public static netDxf.DxfDocument Oku(string dosya)
        {
            ACadSharp.CadDocument cad = ACadSharp.IO.DwgReader.Read(dosya);

            // Kontrol noktasi olmayan spline'lar yazilmadan once tamamlanir.
            SplineleriTamamla(cad);
            KatmanTablosuSozlugunuAyir(cad);

            byte[] metin;
            using (var bellek = new MemoryStream())
            {
                using (var yazici = new ACadSharp.IO.DxfWriter(bellek, cad, false))
                {
                    yazici.Write();
                }

                metin = bellek.ToArray();
            }

            return DxfIceAktarici.Yukle(metin, cad);
        }

        /// <summary> Katman tablosunun XDictionary başvurusunu kaldırır. </summary>
        static void KatmanTablosuSozlugunuAyir(ACadSharp.CadDocument cad)
        {
            if (cad.Layers?.XDictionary == null)
                return;
            typeof(ACadSharp.CadObject)
                .GetField("_xdictionary", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.SetValue(cad.Layers, null);
        }

        /// <summary>
        /// Kontrol noktası olmayan spline'ları fit noktalarından hesaplar; hesaplanamazsa
        /// kırık çizgiye çevirir, ikiden az fit noktası olanları siler.
        /// </summary>
        static void SplineleriTamamla(ACadSharp.CadDocument cad)
        {
            foreach (ACadSharp.Tables.BlockRecord record in cad.BlockRecords)
            {
                foreach (ACadSharp.Entities.Spline spline in record.Entities.OfType<
                    ACadSharp.Entities.Spline>().Where(s => s.ControlPoints.Count == 0).ToList())
                {
                    if (spline.FitPoints.Count < 2)
                        record.Entities.Remove(spline);
                    else if (!FitNoktalarindanHesapla(spline))
                        FitNoktalarindanKirikCizgi(spline);
                }
            }
        }

        static bool FitNoktalarindanHesapla(ACadSharp.Entities.Spline spline)
        {
            try { return spline.UpdateFromFitPoints(255u) && spline.HasValidKnotCount; }
            catch (Exception) { return false; }
        }

        static void FitNoktalarindanKirikCizgi(ACadSharp.Entities.Spline spline)
        {
            int nokta = spline.FitPoints.Count;
            spline.Degree = 1;
            spline.ControlPoints.Clear();
            spline.ControlPoints.AddRange(spline.FitPoints);
            spline.Weights.Clear();
            spline.Weights.AddRange(System.Linq.Enumerable.Repeat(1d, nokta));
            spline.Knots.Clear();
            spline.Knots.Add(0d);
            for (int i = 0; i < nokta; i++)
                spline.Knots.Add(i);
            spline.Knots.Add(nokta - 1);
        }
    }
}
