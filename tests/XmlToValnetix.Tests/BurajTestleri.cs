using System;
using System.IO;
using System.Linq;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Buraj Hesapları (Vinç Alçalt): ölçüm NCN'i ve nivelman MDT'si proje güzergahına yatırılır, Buraj penceresinin
    // yaptığı sırayla (NCN oku, nivelman kotlarını şenaj no ile birleştir, hesapla).
    public class BurajTestleri
    {
        // Güzergah (1000, 2000)'den doğuya 100 m, km 0; düşey (0; 100) → (100; 101), eğim %1.
        // P1 (Y 1050, X 2000.012): km 50, eksenin 12 mm solu → kaydırma +12 mm; kotu nivelmandan 100.520,
        //   proje 100.500 → kaldırma −20 mm (indirme).
        // P2 (Y 1080, X 1999.990, Z 100.795): km 80, 10 mm sağ → kaydırma −10 mm; proje 100.800 → kaldırma +5 mm.
        [Fact]
        public void OlcumVeNivelmandanKaydirmaVeKaldirmaSatirlariHesaplanir()
        {
            var g = KesitTestleri.DogruGuzergah("", 1000, 2000);
            g.Dusey.Add(new DuseyNokta { Km = 0, Kot = 100 });
            g.Dusey.Add(new DuseyNokta { Km = 100, Kot = 101 });
            // The levelling file gets the .mdt extension; the NCN file keeps the name
            // GetTempFileName made.
            string ncn = Path.GetTempFileName(), mdt = Path.GetTempFileName() + ".mdt";
            try
            {
                File.WriteAllText(ncn, "P1 1050.000 2000.012\nP2 1080.000 1999.990 100.795\n");
                File.WriteAllText(mdt, "Nokta No Bilgi Okuma Mesafe Kot Not\nA1 Geri 1.5000 20.00 100.000 -\nP1 ileri 1.2000 25.00 100.520 -\n");

                var noktalar = VinAlc.NcnOku(ncn);
                // Only P1 appears in the levelling file; A1 is a backsight that matches no
                // measured point, so one elevation is merged.
                Assert.Equal(1, VinAlc.KotlariBirlestir(noktalar, VinAlc.NivelmanOku(mdt)));
                VinAlc.Hesapla(g, noktalar, 0, 2);

                // P1's source is "Nivelman" because its elevation came from levelling; P2 keeps
                // its NCN Z and shows "NCN".
                Assert.Equal(new[] { "P1", "1050.000", "2000.012", "100.520", "Nivelman", "0+050.000", "-12.0", "20.0", "12.0", "100.500", "-20.0", "" },
                    VinAlc.Degerler(noktalar[0]));
                Assert.Equal(new[] { "P2", "1080.000", "1999.990", "100.795", "NCN", "0+080.000", "10.0", "-5.0", "-10.0", "100.800", "5.0", "" },
                    VinAlc.Degerler(noktalar[1]));
            }
            finally { File.Delete(ncn); File.Delete(mdt); }
        }
    }
}
