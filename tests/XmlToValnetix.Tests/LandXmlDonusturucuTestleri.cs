using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Giriş Ekranı ve LandXML dönüştürücüleri. Güzergah (km 1+000, başlangıç N=1000 E=1000, kuzeye):
    //   doğru 100 m → km 1100, sola (ccw) spiral L=50 (A²=500·50=25000) → km 1150,
    //   sola daire R=500 L=100 → km 1250, spiral L=50 → km 1300, doğru 100 m → km 1400.
    // Düşey: PVI 1000/100, parabol 1200/104 L=100 (1150'de 103.000, 1250'de 103.500), PVI 1400/102;
    //   eğimler +%2 ve −%1, km 1200'de kot 104 − 0.03·100/8 = 103.625.
    // Dever (sola): 1100'de 0, 1150–1250 arası 90 mm, 1300'de 0; ray açıklığı 1.435.
    // Noktalar: A1 km 1050 eksenin 2 m sağı (kot 101.5, proje 101.0); A2 km 1200 dairenin 1.5 m dışı
    //   (kot 104); A3 km 1350 son doğrunun 3 m solu (kot 102.9, proje 102.5).
    public class LandXmlDonusturucuTestleri
    {
        /// <summary>
        /// Coordinates are written "northing easting", so the first straight runs north. The last
        /// CantStation has no speed on purpose (speedSpecified is false). Changing any value here
        /// shifts the expected numbers in most tests below.
        /// </summary>
        internal const string Hat = @"<?xml version=""1.0"" encoding=""utf-8""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2"">
  <Units><Metric linearUnit=""meter"" areaUnit=""squareMeter"" volumeUnit=""cubicMeter""/></Units>
  <Alignments>
    <Alignment name=""HAT1"" length=""400"" staStart=""1000"">
      <CoordGeom>
        <Line length=""100""><Start>1000 1000</Start><End>1100 1000</End></Line>
        <Spiral length=""50"" radiusStart=""INF"" radiusEnd=""500"" rot=""ccw"" spiType=""clothoid""><Start>1100 1000</Start><PI>1133.3377 1000</PI><End>1149.9875 999.1668</End></Spiral>
        <Curve rot=""ccw"" radius=""500"" length=""100""><Start>1149.9875 999.1668</Start><Center>1124.9979 499.7917</Center><End>1248.6999 984.2479</End></Curve>
        <Spiral length=""50"" radiusStart=""500"" radiusEnd=""INF"" rot=""ccw"" spiType=""clothoid""><Start>1248.6999 984.2479</Start><PI>1264.8523 980.1235</PI><End>1296.7010 970.2716</End></Spiral>
        <Line length=""100""><Start>1296.7010 970.2716</Start><End>1392.2347 940.7195</End></Line>
      </CoordGeom>
      <Profile name=""HAT1"">
        <ProfAlign name=""P1"">
          <PVI>1000 100</PVI>
          <ParaCurve length=""100"">1200 104</ParaCurve>
          <PVI>1400 102</PVI>
        </ProfAlign>
      </Profile>
      <Cant name=""HAT1"" gauge=""1.435"" rotationPoint=""insideRail"">
        <CantStation station=""1100"" appliedCant=""0"" curvature=""ccw"" speed=""100""/>
        <CantStation station=""1150"" appliedCant=""90"" curvature=""ccw"" speed=""100""/>
        <CantStation station=""1250"" appliedCant=""90"" curvature=""ccw"" speed=""100""/>
        <CantStation station=""1300"" appliedCant=""0"" curvature=""ccw""/>
      </Cant>
    </Alignment>
  </Alignments>
</LandXML>";

        /// <summary>
        /// Each line is name, easting, northing, elevation: A1 is 2 m east of the northbound axis
        /// at km 1050.
        /// </summary>
        private const string Noktalar = "A1 1002.0000 1050.0000 101.500\nA2 995.6604 1199.9411 104.000\nA3 952.6295 1343.5813 102.900\n";
        /// <summary>
        /// Only kms 1050 and 1200 are listed; the written enkesit list adds 1350 for A3.
        /// </summary>
        private const string KmListesi = "$ENKLIST\n1050  50  50 0.000\n1200  50  50 0.000\n$SON\n";
        // Tip kesit: kırmızı kottan 0.5 m aşağıda ±3 m genişlikte üçgen çatı.
        private const string TipKesit = "0\nSECTION\n2\nENTITIES\n0\nLWPOLYLINE\n8\n0\n90\n3\n10\n-3\n20\n-0.5\n10\n0\n20\n0\n10\n3\n20\n-0.5\n0\nENDSEC\n0\nEOF\n";

        private static string[][] Uret(params string[] ciktilar) => HattanUret(Hat, Noktalar, ciktilar);

        /// <summary>Giriş Ekranı girdileri yükleyip adı verilen çıktıyı (birkaçını) yazar; satırlar döner.</summary>
        private static string[][] HattanUret(string hat, string noktalar, params string[] ciktilar)
        {
            // The folder name is unique per call and is deleted recursively even if an output
            // fails.
            string klasor = Path.Combine(Path.GetTempPath(), "giris_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(klasor);
            try
            {
                File.WriteAllText(Path.Combine(klasor, "hat.xml"), hat);
                File.WriteAllText(Path.Combine(klasor, "noktalar.ncn"), noktalar);
                File.WriteAllText(Path.Combine(klasor, "enk.txt"), KmListesi);
                File.WriteAllText(Path.Combine(klasor, "tip.dxf"), TipKesit);
                var sonuc = new string[ciktilar.Length][];
                Arayuz.Calistir(() =>
                {
                    using (var form = new XmlToValnetixUI())
                    {
                        form.LandXmlYukle(Path.Combine(klasor, "hat.xml"));
                        form.NoktaDosyasiYukle(Path.Combine(klasor, "noktalar.ncn"));
                        form.KmListesiYukle(Path.Combine(klasor, "enk.txt"));
                        form.TipKesitYukle(Path.Combine(klasor, "tip.dxf"));
                        for (int i = 0; i < ciktilar.Length; i++)
                        {
                            // Output i goes to "cikti" + i, so file names follow the order of
                            // ciktilar. The Leica header test expects "cikti0" because of this.
                            string yol = Path.Combine(klasor, "cikti" + i);
                            form.CiktiyiYaz(ciktilar[i], yol);
                            sonuc[i] = File.ReadAllLines(yol);
                        }
                    }
                });
                return sonuc;
            }
            finally { Directory.Delete(klasor, true); }
        }

        private static LandXML Oku()
        {
            string yol = Path.GetTempFileName();
            try
            {
                File.WriteAllText(yol, Hat);
                // DosyaDeserializer is given a path here, so the text is written to a temporary
                // file first.
                return new DosyaDeserializer().XmlDeserializer<LandXML>(yol);
            }
            finally { File.Delete(yol); }
        }

        // Pencerenin yaptığı gibi DosyaDeserializer ile okunan model; bozuk XML'in hatası ProjeKesitiForm'un
        // onarıp yeniden denemesi için InvalidOperationException(XmlException) olarak geçer.
        [Fact]
        public void LandXmlDosyaDeserializerIleOkunur()
        {
            var alignment = Oku().Alignments.Alignment;
            Assert.Equal("HAT1", alignment.name);
            Assert.Equal(1000m, alignment.staStart);
            var egri = Assert.IsType<LandXMLAlignmentsAlignmentCoordGeomCurve>(alignment.CoordGeom.Items[2]);
            Assert.Equal(500m, egri.radius);
            Assert.Equal("ccw", egri.rot);
            Assert.Equal("INF", ((LandXMLAlignmentsAlignmentCoordGeomSpiral)alignment.CoordGeom.Items[1]).radiusStart);
            var parabol = Yardimci.GetirProfilAlignDetaylar(alignment.Profile.ProfAlign.Items[1]);
            Assert.Equal(new[] { 1200m, 104m, 100m }, new[] { parabol.KM, parabol.Kot, parabol.Length });
            Assert.Equal(Common.Enum.ProfileAlignTip.Parabol, parabol.ProfilAlignTip);
            Assert.Equal(1.435m, alignment.Cant.gauge);
            Assert.True(alignment.Cant.CantStation[0].speedSpecified);
            Assert.False(alignment.Cant.CantStation[3].speedSpecified);

            var hata = Assert.Throws<InvalidOperationException>(() =>
                new DosyaDeserializer().XmlDeserializer<LandXML>(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Hat.Substring(0, 400)))));
            Assert.IsType<System.Xml.XmlException>(hata.InnerException);
        }

        // Giriş Ekranı açılır; çıktı düğmeleri güzergah okununca etkinleşir (her biçim aşağıda kendi testinde yazılır).
        [Fact]
        public void GirisEkraniLandXmlOkununcaCiktiDugmeleriEtkinlesir()
        {
            string klasor = Path.Combine(Path.GetTempPath(), "giris_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(klasor);
            try
            {
                File.WriteAllText(Path.Combine(klasor, "hat.xml"), Hat);
                Arayuz.Calistir(() =>
                {
                    using (var form = new XmlToValnetixUI())
                    {
                        form.Show();
                        Button valnetix = Arayuz.Hepsi(form).OfType<Button>().First(d => d.Text == "VALNETIX");
                        Assert.False(valnetix.Enabled);
                        form.LandXmlYukle(Path.Combine(klasor, "hat.xml"));
                        Assert.True(valnetix.Enabled);
                        // GZG stays disabled when only the route is loaded.
                        Assert.False(Arayuz.Hepsi(form).OfType<Button>().First(d => d.Text == "GZG").Enabled);
                    }
                });
            }
            finally { Directory.Delete(klasor, true); }
        }

        // VALNETIX: sola kurp −1 yönlü, düşey ve dever blokları; dever sola negatif (90/15 = 6); eksen kaydırması
        // spiralde R=800'ün geldiği km 1100 + 25000/800 = 1131.25'ten başlar, her yarıçap bandında 0.0375 artarak R=500'e
        // (km 1150) −0.1125 ile varır; R=500 dairede de −0.1125.
        [Fact]
        public void ValnetixBloklari()
        {
            string[] satirlar = Uret("VALNETIX")[0];
            // The first straight's record: km 1000, the coordinates 1000 1000 1000 1000, and end
            // km 1100.
            Assert.Contains("LN 1000 1000 1000 1000 1100", satirlar);
            // The centre appears as easting then northing, the reverse of LandXML's "1124.9979
            // 499.7917".
            Assert.Contains(satirlar, s => s.StartsWith("AR 1150 500 -1 0 0 499.7917 1124.9979 "));
            Assert.Contains("1200  104  100  0", satirlar);
            // 90 / 15 = 6, negative because the cant is to the left.
            Assert.Contains("1150  1250 0 -6  -6", satirlar);
            Assert.Contains("1100  1131.25 0 0  0", satirlar);
            // The km is 1100 + 25000 / 600. Its long digits are the decimal division left
            // unrounded, so the string must match exactly.
            Assert.Contains("1141.6666666666666666666666667  1150 0 -0.075  -0.1125", satirlar);
            Assert.Contains("1150  1250 0 -0.1125  -0.1125", satirlar);
            Assert.Contains("1150  1250 0 0.045  0.045", satirlar);
            Assert.Contains("1300  1400 0 0  0", satirlar);
        }

        // LIS: daire kaydı başlangıç km/Y/X, yarıçap, SOL yön ve bitiş km/Y/X.
        [Fact]
        public void LisKurpKaydi()
        {
            string[] satirlar = Uret("LIS")[0];
            Assert.Equal("HAT1", satirlar[0]);
            // Y is easting and X is northing, the reverse of LandXML order: Start "1149.9875
            // 999.1668" is written as 999.1668 1149.9875.
            Assert.Contains(satirlar, s => s.Contains("1150 999.1668 1149.9875 500 SOL  1250 984.2479 1248.6999"));
        }

        // Leica GSI-16 (milimetre, 16 hane): ALN'de sola daire R=500 ve spiral A=√25000=158.114 eksi işaretli;
        // PRF'de parabol 1150'de 103.000 kotta, parametresi L/Δg = 100/0.03 = 3333.333, tepe (−).
        [Fact]
        public void LeicaAlnVePrf()
        {
            string[][] cikti = Uret("ALN (Leica)", "PRF (Leica)");
            Assert.StartsWith("*41....+0000000000cikti0 42....+00000000HZALIGNM", cikti[0][0]);
            // Values are millimetres in 16 digits: km 1100 gives 1100000 and A = 158.114 gives
            // 158114, with minus for a left turn.
            Assert.Contains(cikti[0], s => s.StartsWith("*11....+0000000001100000 71....+0000000000SPIRIN 72....-0000000000158114"));
            Assert.Contains(cikti[0], s => s.StartsWith("*11....+0000000001150000 71....+00000000000CURVE 72....-0000000000500000"));
            Assert.StartsWith("*11....+0000000001400000 71....+0000000000000EOP", cikti[0].Last());
            // 3333.333 m gives 3333333, negative because this is a crest; 103.000 m gives 103000.
            Assert.Contains("*11....+0000000001150000 71....+00000000PARABOLA 72....-0000000003333333 83..10+0000000000103000 ", cikti[1]);
            Assert.Contains("*11....+0000000001250000 71....+00000000STRAIGHT 72....+0000000000000NON 83..10+0000000000103500 ", cikti[1]);
        }

        // GEO (SollGeom): sola kurpta yarıçap ve dever (90 mm, ccw sütunundan) işaretsiz; düşey tablo km 1000'de +%2 ile başlar.
        [Fact]
        public void GeoKurpDeveriVeDuseyTablo()
        {
            string[] satirlar = Uret("GEO (SollGeom)")[0];
            Assert.Contains("1150 5.00000e+002 9.00000e+001 450 464", satirlar);
            Assert.Contains("1000 0.00000e+000 0.00000e+000 2.00000e-002 480", satirlar);
            Assert.Contains("1200 0.00000e+000 5.00000e+001 -1.00000e-002 478", satirlar);
        }

        // GZG: noktanın km'si, ofseti, proje kotuna göre farkı (mm) ve deveri; kurp başı PF/DF.
        [Fact]
        public void GzgTablosu()
        {
            string[] satirlar = Uret("GZG")[0];
            // A1: 2 m offset, 101.5 − 101.0 = 500 mm, cant 0 on the straight. A2: 104 − 103.625 =
            // 375 mm, cant 90 on the arc.
            Assert.Contains("1050,A1, ,NOKTA,2,500,0", satirlar);
            Assert.Contains("1200.000,A2, ,NOKTA,1.5,375,90", satirlar);
            Assert.Contains("1150, ,PF/DF, , , ,90", satirlar);

            // Dever öğesi olmayan güzergahta dever 0.
            string deversiz = System.Text.RegularExpressions.Regex.Replace(Hat, "<Cant[\\s\\S]*</Cant>", "");
            Assert.Contains("1200.000,A2, ,NOKTA,1.5,375,0", HattanUret(deversiz, Noktalar, "GZG")[0]);
        }

        // TCDD: A2 satırında proje kotu, sola deverin ccw sütunu (9.), kot farkı ve ofset; PB kotu 100;
        // dever profili LandXML'e noktalar ve km-dever listesi olarak yazılır.
        [Fact]
        public void TcddTablosuVeDeverProfili()
        {
            string[][] cikti = Uret("TCDD GZG Tablosu", "TCDD Dever Profili");
            Assert.Contains("1000,PB,100,1000,1000, , , ,0,0, , , ", cikti[0]);
            string[] a2 = cikti[0].First(s => s.Contains(",A2,")).Split(',');
            // Field 2 is the design elevation at km 1200, 103.625.
            Assert.Equal(103.625, double.Parse(a2[2], CultureInfo.InvariantCulture), 3);
            Assert.Equal(new[] { "0", "90", "0.375", "1.5" }, new[] { a2[8], a2[9], a2[11], a2[12] });
            Assert.Contains(cikti[0], s => s.StartsWith("1200,PVI,103.625,") && s.Contains("R=-3333.333"));

            var landXml = new DosyaDeserializer().XmlDeserializer<LandXML>(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(string.Join("\n", cikti[1]))));
            Assert.Equal(new[] { "A1", "A2", "A3" }, landXml.CgPoints.CgPoint.Select(p => p.name));
            // Input A2 is E N Z; the CgPoint value is written N E Z.
            Assert.Equal("1199.9411 995.6604 104", landXml.CgPoints.CgPoint[1].value);
            var deverler = landXml.Alignments.Alignment.Profile.ProfSurf.First(p => p.name == "deverlistesi").PntList2D;
            Assert.Contains("1200.000 90", deverler);

            // Kurpsuz PVI'den sonra eğimi sıfır olan düşey doğru (1200–1400) ve istasyonsuz dever öğesi: tablo ve
            // dever profili yine yazılır.
            string duz = System.Text.RegularExpressions.Regex.Replace(Hat.Replace("<ParaCurve length=\"100\">1200 104</ParaCurve>", "<PVI>1200 104</PVI>")
                .Replace("<PVI>1400 102</PVI>", "<PVI>1400 104</PVI>"), "<CantStation[^>]*>", "");
            cikti = HattanUret(duz, Noktalar, "TCDD GZG Tablosu", "TCDD Dever Profili");
            Assert.Equal(new[] { "0", "0" }, cikti[0].First(s => s.Contains(",A2,")).Split(',').Skip(8).Take(2));
            Assert.Contains(cikti[1], s => s.Contains("deverlistesi"));
        }

        // Ofset ve kot: km/1000, ofset (mm, sağ +) ve proje kotundan fark (mm).
        [Fact]
        public void OfsetVeKot()
        {
            string[] satirlar = Uret("Ofset ve Kot")[0];
            // 1050 / 1000 = 1.05; 2 m right is +2000 mm; 101.5 − 101.0 = 500 mm. A3 is 3 m left
            // (−3000) and 102.9 − 102.5 = 400 mm.
            Assert.Equal("1.05 2000 500 A1", satirlar[0]);
            Assert.Equal("1.2 1500 375 A2", satirlar[1]);
            Assert.EndsWith(" -3000 400 A3", satirlar[2]);
        }

        // KSE: noktalardan enkesit (km 1050'deki kesit, kendi proje kotu 101 ve A1 noktası), son nokta A3'ün kesidi de,
        // enkesit listesi; tip kesit kırmızı kota
        // oturur (km 1200: 103.625 − 0.5); gabari kesidi sola deverde eksende +90/2000, sol ray alçak.
        [Fact]
        public void KseEnkesitleri()
        {
            string[][] cikti = Uret("KSE", "Enkesit Listesi", "Tip Kesitten KSE", "Gabari Kesitleri (KSE)");
            Assert.Equal("2  @=COLOR=SECTION=DISPLAY=-12796356", cikti[0][0]);
            Assert.Equal("1  0  1050  101", cikti[0][1]);
            Assert.Equal("0  2  101.5  NOK", cikti[0][2]);
            Assert.Equal(new[] { "$ENKLIST", "1050  50  50 0.000", "1200  50  50 0.000", "1350  50  50 0.000", "$SON" }, cikti[1]);
            // The template sits on each design elevation: 101 − 0.5 = 100.5 at km 1050, and
            // 103.625 − 0.5 = 103.125 at km 1200.
            Assert.Equal(new[] { "1 1 1050", "0 -3 100.5 0", "0 0 101 1", "0 3 100.5 2", "1 2 1200", "0 -3 103.125 0" }, cikti[2].Take(6));
            Assert.Contains("1 1 1200 MOD", cikti[3]);
            // 103.625 + 90 / 2000 = 103.67 on the axis.
            Assert.Contains("0 0 103.67 EKS", cikti[3]);
            Assert.Contains("0 -1.354 103.589 1", cikti[3]);

            // Tek km eşitliği (1020 → 2020) kendisinden sonraki kesitlere uygulanır.
            string esitlikli = Hat.Replace("</CoordGeom>", "</CoordGeom><StaEquation staInternal=\"1020\" staBack=\"1020\" staAhead=\"2020\"/>");
            // The equation at km 1020 adds 1000 to later stations, so km 1050 is written as 2050.
            Assert.Equal("1  0  2050  101", HattanUret(esitlikli, Noktalar, "KSE")[0][1]);
        }

        // Km'den koordinat: km 1050 doğruda (E 1000, N 1050), km 1200 dairede merkezden 500 m (E 994.1772, N 1199.7170).
        [Fact]
        public void KmdenKoordinat()
        {
            string[] satirlar = Uret("Km'den Koordinat")[0];
            // A1's station on the straight: easting 1000, northing 1050, design elevation 101.
            Assert.Equal("50 1000 1050 101 1050", satirlar[0]);
            double[] p = satirlar[1].Split(' ').Skip(1).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(994.1772, p[0], 3);
            Assert.Equal(1199.7170, p[1], 3);
            // The elevation at km 1200 is the parabola value 103.625.
            Assert.Equal(103.625, p[2], 3);
        }

        // Eksen kaydırma: doğruda 0, R=500 sola dairede −0.1125 m; dever tablosu Cant'tan yön ve hız aralığıyla okunur.
        [Fact]
        public void EksenKaydirmaVeDeverTablosu()
        {
            var landXml = Oku();
            Assert.Equal(0.0, EKSENkaydir.eksenkaydirGetir(landXml, 1050m));
            Assert.Equal(-0.1125, EKSENkaydir.eksenkaydirGetir(landXml, 1200m), 6);

            var tablo = DeverTablosu.GuzergahtanOku(landXml.Alignments.Alignment);
            Assert.Equal(1.435, tablo.Ekartman, 6);
            tablo.DeverGetir(1200, out double dever, out string yon);
            Assert.Equal(90, dever, 6);
            Assert.Equal("ccw", yon);
            // The station at 1300 has no speed and closes the only speed range, 1100–1300 at 100.
            Assert.Equal(new[] { 1100.0, 1300.0, 100.0 }, new[] { tablo.LivreHizlari.Single().BaslangicKm, tablo.LivreHizlari[0].BitisKm, tablo.LivreHizlari[0].Hiz });
        }

        // Nivelman sekmesi: MDT kaydı (başlık satırından sonra 6 alanlı satırlar) nivelman listesine (CSV) döner;
        // ileri okumanın satırında bir sonraki geri okuma ve mesafesi yer alır.
        [Fact]
        public void NivelmanListesiMdttenYazilir()
        {
            string mdt = Path.GetTempFileName() + ".mdt", csv = Path.GetTempFileName();
            // The first line is a header. Every later line has six space-separated fields, and the
            // point name repeats for the foresight and backsight at B2.
            File.WriteAllText(mdt, "Nokta No Bilgi Okuma Mesafe Kot Not\nA1 Geri 1.5000 20.00 100.000 -\nB2 ileri 1.2000 25.00 100.300 -\n"
                + "B2 Geri 1.4000 22.00 100.300 -\nC3 ileri 1.1000 18.00 100.600 -\n");
            try
            {
                string[] satirlar = null;
                Arayuz.Calistir(() =>
                {
                    using (var form = new XmlToValnetixUI())
                    {
                        form.NivelmanYukle(mdt);
                        form.CiktiyiYaz("Nivelman Listesi", csv);
                        satirlar = File.ReadAllLines(csv);
                    }
                });
                // B2's row holds its next backsight (1.4000, 22.00) together with the foresight
                // (1.2000, 25.00). The first point has no foresight and the last has no backsight.
                Assert.Equal(new[] { "A1, ,1.5000,,,20.00,,", "B2, ,1.4000, ,1.2000,22.00,25.00", "C3, , , ,1.1000, ,18.00" }, satirlar);
            }
            finally { File.Delete(mdt); File.Delete(csv); }
        }
    }
}
