/*
 * Tests for reading a LandXML route and for writing it back out. The shared route is the
 * input-screen test route with a ground profile spliced into its profile element. GeciciDosya
 * writes content to a uniquely named temporary file, and LandXmlOku reads that file back.
 * LandXmlOku requires no read errors and exactly one route, and deletes the file even when an
 * assertion fails. One test checks the horizontal, vertical, superelevation and ground data after
 * reading, one checks a line that does not start where the previous element ended, and one writes
 * the route in three formats and reads it back.
 */
using System;
using System.IO;
using System.Linq;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Güzergah (km 1+000, başlangıç N=1000 E=1000, kuzeye): doğru 100 m, sola spiral L=50 (A²=25000),
    // sola daire R=500 L=100, spiral L=50, doğru 100 m → km 1400. Spiral sonu yerel x = 50 − 50⁵/(40·A⁴) = 49.9875,
    // y = 50³/(6·A²) − 50⁷/(336·A⁶) = 0.8332 → (E 999.1668, N 1149.9875); son doğrunun sonu dosyadaki End.
    // Düşey: PVI 1000/100, parabol 1200/104 L=100, PVI 1400/102 → km 1200'de 104 − 0.03·100/8 = 103.625.
    public class GuzergahTestleri
    {
        // Giriş Ekranı testlerinin güzergahı, zemin boykesitiyle.
        private static readonly string Hat = LandXmlDonusturucuTestleri.Hat.Replace(@"<Profile name=""HAT1"">", @"<Profile name=""HAT1"">
        <ProfSurf name=""Zemin""><PntList2D>1000 99 1200 103 1400 101</PntList2D></ProfSurf>");

        private static string GeciciDosya(string icerik)
        {
            // A GUID in "N" format keeps file names unique, so concurrently running tests do not
            // overwrite each other's files.
            string yol = Path.Combine(Path.GetTempPath(), "hat_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(yol, icerik);
            return yol;
        }

        private static GuzergahNesnesi LandXmlOku(string icerik)
        {
            string yol = GeciciDosya(icerik);
            try
            {
                // The callback creates a new layer object for each layer name the reader asks for.
                var okunan = LandXmlIceAktarici.Oku(yol, ad => new Tabaka { Ad = ad });
                Assert.Empty(okunan.Hatalar);
                return okunan.Guzergahlar.Single();
            }
            finally { File.Delete(yol); }
        }

        [Fact]
        public void LandXmlGuzergahiYatayDuseyDeverVeZeminProfiliyleOkunur()
        {
            GuzergahNesnesi g = LandXmlOku(Hat);

            Assert.Equal("HAT1", g.Ad);
            Assert.Equal(new[] { GuzergahParcaTipi.Dogru, GuzergahParcaTipi.Spiral, GuzergahParcaTipi.Kurp, GuzergahParcaTipi.Spiral, GuzergahParcaTipi.Dogru },
                g.Parcalar.Select(p => p.Tip).ToArray());
            // A zero break angle on every piece means each element joins the previous one
            // tangentially.
            Assert.All(g.Parcalar, p => Assert.Equal(0, p.KirikAcisi));
            Assert.All(g.Parcalar.Skip(1).Take(3), p => Assert.Equal(DonusYonu.Sol, p.Yon));
            Assert.Equal(1000, g.BaslangicKm, 9);
            Assert.Equal(1400, g.BitisKm, 6);
            // This is the spiral end worked out in the class comment: E 999.1668, N 1149.9875.
            Assert.Equal(999.1668, g.Parcalar[1].BitisX, 3);
            Assert.Equal(1149.9875, g.Parcalar[1].BitisY, 3);
            // The last straight ends at the End coordinates given in the file, checked to two
            // decimals.
            Assert.Equal(940.7195, g.Parcalar[4].BitisX, 2);
            Assert.Equal(1392.2347, g.Parcalar[4].BitisY, 2);

            // KotAl returns a nullable value. At km 1200 the grade changes from +0.02 to −0.01, a
            // difference of 0.03, so the curve lies 0.03·100/8 = 0.375 below the PVI elevation of
            // 104.
            Assert.Equal(103.625, DuseyGeometri.KotAl(g.Dusey, 1200).Value, 9);
            Assert.Equal(1.435, g.Dever.Ekartman, 9);
            Assert.Equal(new[] { 0.0, 90, 90, 0 }, g.Dever.Satirlar.Select(s => s.Dever));
            // The ground profile interpolates linearly between 99 at km 1000 and 103 at km 1200,
            // giving 101 at km 1100.
            Assert.Equal(101, g.Boykesitler.Single().KotAl(1100), 9);
        }

        // İkinci doğru birincinin bittiği yerden 5 m doğuda başlıyor: parça dosyadaki yerinde sabitlenir.
        [Fact]
        public void KopukLandXmlOgesiDosyadakiYerindeBaslar()
        {
            // Only the second coordinate of Start and End is raised by 5. It is read as X, as the
            // assertions below show, so the last line no longer starts where the previous element
            // ended.
            GuzergahNesnesi g = LandXmlOku(Hat.Replace(
                @"<Line length=""100""><Start>1296.7010 970.2716</Start><End>1392.2347 940.7195</End></Line>",
                @"<Line length=""100""><Start>1296.7010 975.2716</Start><End>1392.2347 945.7195</End></Line>"));

            GuzergahParcasi son = g.Parcalar[4];
            // The reader marks the shifted piece both as fixed and as an intermediate connection
            // instead of moving it onto the chain.
            Assert.True(son.Sabit && son.AraBaglanti);
            Assert.Equal(975.2716, son.BaslangicX, 6);
            Assert.Equal(945.7195, son.BitisX, 2);
        }

        // Dosyadan okunan güzergah üç biçimde yazılıp geri okunur: yatay elemanlar, uçları ve düşey PVI'ler aynı kalır
        // (ALN ve PRF milimetreye yuvarlar; klotoid yarıçapı A'dan geri hesaplanır).
        [Theory]
        [InlineData(GuzergahDosyaTuru.Xml, "hat.xml")]
        [InlineData(GuzergahDosyaTuru.Valnetix, "hat.valnetix")]
        [InlineData(GuzergahDosyaTuru.AlnPrf, "ALNhat.gsi")]
        public void GuzergahYazilipGeriOkununcaElemanlariAyniKalir(GuzergahDosyaTuru tur, string dosyaAdi)
        {
            // Each run uses its own folder, which is deleted recursively in finally.
            string klasor = Path.Combine(Path.GetTempPath(), "gzd_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(klasor);
            try
            {
                string kaynak = Path.Combine(klasor, "kaynak.xml"), hedef = Path.Combine(klasor, dosyaAdi);
                File.WriteAllText(kaynak, Hat);
                GuzergahNesnesi ilk = GuzergahDosyasi.Oku(kaynak);
                GuzergahDosyasi.Yaz(ilk, hedef, tur);
                // The ALN/PRF format writes a second file whose name has PRF in place of ALN, in
                // the same folder.
                if (tur == GuzergahDosyaTuru.AlnPrf) Assert.True(File.Exists(Path.Combine(klasor, "PRFhat.gsi")));
                GuzergahNesnesi okunan = GuzergahDosyasi.Oku(hedef);

                Assert.Equal(ilk.Parcalar.Count, okunan.Parcalar.Count);
                Assert.Equal(ilk.BaslangicKm, okunan.BaslangicKm, 3);
                for (int i = 0; i < ilk.Parcalar.Count; i++)
                {
                    GuzergahParcasi a = ilk.Parcalar[i], b = okunan.Parcalar[i];
                    Assert.Equal(a.Tip, b.Tip);
                    Assert.Equal(a.Uzunluk, b.Uzunluk, 3);
                    if (a.Tip != GuzergahParcaTipi.Dogru) Assert.Equal(a.Yon, b.Yon);
                    // Curvatures (1/R) are compared instead of radii, so infinite radii on
                    // straights and spiral ends compare as zero.
                    Assert.Equal(1 / a.YaricapBaslangic, 1 / b.YaricapBaslangic, 7);
                    Assert.Equal(1 / a.YaricapBitis, 1 / b.YaricapBitis, 7);
                    Assert.Equal(0, b.KirikAcisi);
                    Assert.Equal(a.BitisX, b.BitisX, 2);
                    Assert.Equal(a.BitisY, b.BitisY, 2);
                }
                Assert.Equal(ilk.Dusey.Count, okunan.Dusey.Count);
                for (int i = 0; i < ilk.Dusey.Count; i++)
                {
                    Assert.Equal(ilk.Dusey[i].Km, okunan.Dusey[i].Km, 3);
                    Assert.Equal(ilk.Dusey[i].Kot, okunan.Dusey[i].Kot, 3);
                    Assert.Equal(ilk.Dusey[i].Tip, okunan.Dusey[i].Tip);
                    Assert.Equal(ilk.Dusey[i].Uzunluk, okunan.Dusey[i].Uzunluk, 3);
                }
                // Superelevation rows are compared only for the XML and Valnetix formats, by
                // matching "km/value" strings in order.
                if (tur != GuzergahDosyaTuru.AlnPrf)
                    Assert.Equal(ilk.Dever.Satirlar.Select(s => s.Km + "/" + s.Dever), okunan.Dever.Satirlar.Select(s => s.Km + "/" + s.Dever));
            }
            finally { Directory.Delete(klasor, true); }
        }
    }
}
