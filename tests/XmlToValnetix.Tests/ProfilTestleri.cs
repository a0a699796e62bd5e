using System.Linq;
using System.Collections.Generic;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class ProfilTestleri
    {
        // PVI'ler (0; 100), (100; 102) L = 40 parabol, (200; 101): g1 = +0.02, g2 = -0.01, kurp 80-120 arası.
        private static List<DuseyNokta> Dusey() => new List<DuseyNokta>
        {
            new DuseyNokta { Km = 0, Kot = 100 },
            new DuseyNokta { Km = 100, Kot = 102, Tip = DuseyKurpTipi.Parabol, Uzunluk = 40 },
            new DuseyNokta { Km = 200, Kot = 101 },
        };

        [Fact]
        public void DuseyAraligiDisindaKotYoktur()
        {
            var d = Dusey();
            Assert.Null(DuseyGeometri.KotAl(d, 250));
            Assert.Null(DuseyGeometri.KotAl(d, -1));
            Assert.Null(DuseyGeometri.KotAl(d.GetRange(0, 1), 0));
        }

        // (1000; 2000)'den doğuya 100 m doğru, sonra sola dönen spiral L = 50, R ∞ → 200 (A² = R·L = 10000).
        private static GuzergahNesnesi SpiralliGuzergah()
        {
            var g = new GuzergahNesnesi { BaslangicKm = 0, BaslangicX = 1000, BaslangicY = 2000, BaslangicAcisi = 0 };
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = 100 });
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = 50, YaricapBitis = 200, Yon = DonusYonu.Sol });
            g.Hesapla();
            return g;
        }

        // Klotoid serisi, spiral başından l = 25: x = l - l⁵/(40A⁴) = 24.997559, y = l³/(6A²) - l⁷/(336A⁶) = 0.260398;
        // spiral sonunda l = 50: x = 49.921932, y = 2.081008, doğrultu L/(2R) = 0.125 rad.
        [Fact]
        public void SpiralUzerindeKmdenKoordinatBulunur()
        {
            var g = SpiralliGuzergah();
            Assert.True(g.KonumAl(125, out double x, out double y, out double aci));
            Assert.Equal(1124.997559, x, 3);
            Assert.Equal(2000.260398, y, 3);
            Assert.True(g.KonumAl(150, out x, out y, out aci));
            Assert.Equal(1149.921932, x, 3);
            Assert.Equal(2002.081008, y, 3);
            Assert.Equal(0.125, aci, 6);
        }

        // Km 125'te doğrultu l²/(2A²) = 0.03125 rad; 3 m solundaki nokta
        // (1124.997559 - 3·sin 0.03125; 2000.260398 + 3·cos 0.03125) = (1124.903824; 2003.258933): km 125, ofset -3 (sağ artı).
        [Fact]
        public void SpiralYanindakiNoktaninKmVeOfsetiBulunur()
        {
            var g = SpiralliGuzergah();
            Assert.True(g.KmOfsetAl(1124.903824, 2003.258933, out double km, out double ofset));
            Assert.Equal(125.0, km, 3);
            Assert.Equal(-3.0, ofset, 3);
        }

        // Çizimdeki spiral objesi: (0; 0)'dan doğuya, sola dönen L = 50, R ∞ → 200. Bitiş seriden (49.921932; 2.081008),
        // PI başlangıç teğetiyle bitiş teğetinin (doğrultu 0.125 rad) kesişimi: x = 49.921932 - 2.081008 / tan 0.125 = 33.360665.
        // Ortadaki örnek l = 25'teki seri noktası (24.997559; 0.260398).
        [Fact]
        public void SpiralObjesiKlotoidUzerindeOrneklenir()
        {
            var s = new SpiralNesnesi
            {
                BaslangicX = 0, BaslangicY = 0, BitisX = 49.921932, BitisY = 2.081008, PiX = 33.360665, PiY = 0,
                YaricapBitis = 200, Uzunluk = 50, Yon = DonusYonu.Sol
            };
            var noktalar = s.OrnekNoktalariGetir(2);
            Assert.Equal(3, noktalar.Count);
            Assert.Equal(24.997559, noktalar[1].X, 3);
            Assert.Equal(0.260398, noktalar[1].Y, 3);
            Assert.Equal(49.921932, noktalar[2].X, 3);
            Assert.Equal(2.081008, noktalar[2].Y, 3);
        }

        // Düzlem z = 100 + 0.01x + 0.02y, 0 ≤ x ≤ 100, -20 ≤ y ≤ 20 (iki üçgen). Güzergah (-10; 0)'dan doğuya 120 m,
        // boykesit 5 m sağda (y = -5): km 10'da x = 0 → 99.9, km 60'ta x = 50 → 100.4, km 110'da x = 100 → 100.9.
        private static YuzeyNesnesi Duzlem() => KesitTestleri.Dikdortgen("Düzlem", 0, -20, 100, 20, (x, y) => 100 + 0.01 * x + 0.02 * y);

        private static GuzergahNesnesi DogruGuzergah() => KesitTestleri.DogruGuzergah("", -10, 0, 120);

        [Fact]
        public void YuzeyBoykesitiGuzergahBoyuncaHesaplanir()
        {
            var b = new YuzeyBoykesiti { YuzeyAdi = "Düzlem", Ofset = 5, TumGuzergah = true };
            b.Hesapla(DogruGuzergah(), Duzlem());
            Assert.Equal(10.0, b.Noktalar[0][0], 6);
            Assert.Equal(110.0, b.Noktalar[b.Noktalar.Count - 1][0], 6);
            Assert.Equal(99.9, b.EnDusukKot, 6);
            Assert.Equal(100.9, b.EnYuksekKot, 6);
            Assert.Equal(100.4, b.KotAl(60), 6);
            Assert.True(double.IsNaN(b.KotAl(5)));   // yüzeyin dışı
        }

        // Güzergaha eklenen boykesit, güzergah 60 m'ye kısalınca okunurken yeniden hesaplanır: son nokta km 60, x = 50 → 100.4.
        [Fact]
        public void BoykesitGuzergahDegisinceKendiligindenGuncellenir()
        {
            var g = DogruGuzergah();
            var b = new YuzeyBoykesiti { YuzeyAdi = "Düzlem", Ofset = 5, TumGuzergah = true };
            b.Hesapla(g, Duzlem());
            g.Boykesitler.Add(b);
            g.Parcalar[0].Uzunluk = 60;
            g.Hesapla();
            double[] son = b.Noktalar[b.Noktalar.Count - 1];
            Assert.Equal(60.0, son[0], 6);
            Assert.Equal(100.4, son[1], 6);
            Assert.Equal(60.0, b.BitisKm, 6);
        }

        // Yerleştirme formunda boykesitlerin hepsinin işareti kaldırılınca görünüm hiçbirini çizmez, biri işaretliyse yalnız onu.
        [Fact]
        public void ProfilGorunumuYalnizIsaretliBoykesitleriCizer()
        {
            Arayuz.Calistir(() =>
            {
                var g = DogruGuzergah();
                g.Boykesitler.Add(new YuzeyBoykesiti { Ad = "Mevcut" });
                g.Boykesitler.Add(new YuzeyBoykesiti { Ad = "Kazı" });
                using (var form = new ProfilGorunumuForm(new List<CizimNesnesi> { g }, g, null))
                {
                    var liste = form.Controls.OfType<System.Windows.Forms.CheckedListBox>().Single();
                    liste.SetItemChecked(0, false);
                    liste.SetItemChecked(1, false);
                    Assert.Empty(new BoykesitGorunumNesnesi(form.Guzergah) { Boykesitler = form.Boykesitler }.CizilenBoykesitler());
                    liste.SetItemChecked(1, true);
                    Assert.Equal("Kazı", new BoykesitGorunumNesnesi(form.Guzergah) { Boykesitler = form.Boykesitler }.CizilenBoykesitler().Single().Ad);
                }
            });
        }

        // Profil görünümünün "Proje Kotu" bandı (10 m aralık, 4 ondalık) kotları çizicinin proje hattından okur.
        // Kurp başı kotu 102 - 0.02·20 = 101.6. Km 90'da x = 10: 101.6 + 0.02·10 - 0.03·10²/(2·40) = 101.7625;
        // PVI'de orta ordinat A·L/8 = 0.03·40/8 = 0.15 → 101.85. Kurbun dışında eğim doğrusu: km 150'de
        // 102 - 0.01·50 = 101.5; km 50'de 100 + 0.02·50 = 101.
        [Fact]
        public void ProfilGorunumuProjeKotuBandiKurpKotunuYazar()
        {
            var g = new GuzergahNesnesi { BaslangicKm = 0 };
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = 200 });
            g.Hesapla();
            g.Dusey.AddRange(Dusey());
            var gorunum = new BoykesitGorunumNesnesi(g)
            {
                KonumX = 1000, KonumY = 500,
                BantSeti = new List<BantTanimi> { new BantTanimi(BantTuru.ProjeKotu, "Proje Kotu", 15, 4) { Aralik = 10 } }
            };
            var yazilar = gorunum.Parcalar().OfType<YaziNesnesi>().Where(y => y.Donus == 90).ToList();
            string Kot(double km) => yazilar.Single(y => System.Math.Abs(y.KonumX - (1000 + km)) < 1e-9).Metin;
            Assert.Equal("101.7625", Kot(90));
            Assert.Equal("101.8500", Kot(100));
            Assert.Equal("101.5000", Kot(150));
            Assert.Equal("101.0000", Kot(50));
        }
    }
}
