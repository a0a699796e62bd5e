/*
 * Tests coordinate conversion in three areas. These are: a geographic → ITRF96 TM33 → geographic
 * round trip, with false returns for a missing zone or undefined system; the LAS viewer's ED50 ↔
 * ITRF96 datum shift and its reverse; and reading an ISG-format geoid grid with interpolation
 * inside it and NaN outside.
 */
using System;
using XmlToValnetix.Projeksiyon;
using Xunit;
using LasKoordinat = XmlToValnetix.Las;

namespace XmlToValnetix.Tests
{
    public class KoordinatTestleri
    {
        // Coğrafi → ITRF96 TM33 (Gauss-Krüger) → coğrafi: Ankara civarı bir nokta milimetre içinde geri gelir.
        [Fact]
        public void CografiGaussKrugerCografiGidisDonusuMilimetreIcinde()
        {
            // Index 2 is expected to be the 33° zone, so a reordered zone list fails here first.
            DilimBilgisi tm33 = ProjeksiyonBilgisi.Itrf96Dilimleri[2];
            Assert.Equal(33, tm33.MerkeziMeridyenDerece);

            // The geographic input is given as longitude then latitude, and the outputs come back
            // as easting then northing.
            Assert.True(KoordinatDonusturucu.Donustur(ProjeksiyonSistemi.Cografi, null, 32.85, 39.92,
                ProjeksiyonSistemi.Itrf96, tm33, out double saga, out double yukari));
            // 0.15° west of 33° at latitude 39.92° is about 0.15 × 111 km × cos 39.92° ≈ 12.8 km,
            // so with a 500000 m false easting the result is near 487 km.
            Assert.InRange(saga, 480000, 500000);         // merkezi meridyenin biraz batısı
            Assert.InRange(yukari, 4410000, 4430000);

            Assert.True(KoordinatDonusturucu.Donustur(ProjeksiyonSistemi.Itrf96, tm33, saga, yukari,
                ProjeksiyonSistemi.Cografi, null, out double boylam, out double enlem));
            // Degree errors are turned into metres at 111000 m per degree. Longitude is also
            // scaled by cos(latitude), and both must stay under 1 mm.
            Assert.InRange(Math.Abs(enlem - 39.92) * 111000, 0, 0.001);
            Assert.InRange(Math.Abs(boylam - 32.85) * 111000 * Math.Cos(39.92 * Math.PI / 180), 0, 0.001);

            // Dilimi eksik ya da tanımsız sistem dönüştürülmez.
            Assert.False(KoordinatDonusturucu.Donustur(ProjeksiyonSistemi.Itrf96, null, saga, yukari,
                ProjeksiyonSistemi.Cografi, null, out _, out _));
            Assert.False(KoordinatDonusturucu.Donustur(ProjeksiyonSistemi.Tanimsiz, null, 32.85, 39.92,
                ProjeksiyonSistemi.Cografi, null, out _, out _));
        }

        // LAS görüntüleyicinin datum dönüşümü: ED50 → ITRF96 noktayı onlarca metre kaydırır, ters yönü geri getirir.
        [Fact]
        public void LasDatumDonusumuEd50denItrf96yaVeGeri()
        {
            // Bul looks up each system by the numeric code passed here.
            var ed50 = LasKoordinat.KoordinatSistemi.Bul(2321);
            var itrf = LasKoordinat.KoordinatSistemi.Bul(5255);
            var parametreler = new LasKoordinat.DatumParametreleri();
            double dogu = 487000, kuzey = 4420000;

            // Donustur overwrites the easting and northing in place through ref.
            new LasKoordinat.KoordinatDonusturucu(ed50, itrf, parametreler).Donustur(ref dogu, ref kuzey);
            double kayma = Math.Sqrt(Math.Pow(dogu - 487000, 2) + Math.Pow(kuzey - 4420000, 2));
            Assert.InRange(kayma, 30, 300);

            // The reverse converter, using the same parameters, starts from the shifted values and
            // must return within 1 cm.
            new LasKoordinat.KoordinatDonusturucu(itrf, ed50, parametreler).Donustur(ref dogu, ref kuzey);
            Assert.InRange(Math.Abs(dogu - 487000), 0, 0.01);
            Assert.InRange(Math.Abs(kuzey - 4420000), 0, 0.01);
        }

        // ISG jeoit ızgarası: başlık ve değerler okunur, ızgara içinde çift doğrusal enterpolasyon, dışında NaN.
        [Fact]
        public void IsgJeoitIzgarasiOkunurVeEnterpoleEdilir()
        {
            string yol = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(yol, string.Join("\n",
                "begin_of_head",
                "model name : DENEME",
                "data format : grid",
                "coord type : geodetic",
                "coord units : deg",
                "lat min : 39.0", "lat max : 40.0", "lon min : 32.0", "lon max : 33.0",
                "delta lat : 1.0", "delta lon : 1.0", "nrows : 2", "ncols : 2", "nodata : -9999",
                "end_of_head",
                "30.0 32.0",
                "34.0 36.0"));
            try
            {
                // The rows run north to south: lat 40 has 30 at lon 32 and 32 at lon 33, and lat
                // 39 has 34 and 36. The centre value is their mean (30+32+34+36)/4 = 33, and lat
                // 41 lies above lat max.
                JeoitModeli model = JeoitModeli.DosyadanOku(yol);
                Assert.Equal("DENEME", model.Ad);
                Assert.Equal(34.0, model.Ondulasyon(39.0, 32.0), 6);   // güney batı: veri kuzeyden güneye sıralı
                Assert.Equal(32.0, model.Ondulasyon(40.0, 33.0), 6);
                Assert.Equal(33.0, model.Ondulasyon(39.5, 32.5), 6);
                Assert.True(double.IsNaN(model.Ondulasyon(41.0, 32.5)));
            }
            finally { System.IO.File.Delete(yol); }
        }
    }
}
