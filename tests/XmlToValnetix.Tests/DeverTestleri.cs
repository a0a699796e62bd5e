/*
 * Builds a left-hand curve alignment with spirals and computes it. It then runs the cant dialog by
 * pressing its accept button as soon as the dialog is shown, and checks the resulting table's
 * chainages, cant values, rotation direction and rail slopes.
 */
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    public class DeverTestleri
    {
        // Doğru 100 + spiral 60 + sola kurp R = 600, L = 200 + spiral 60 + doğru 100; tasarım hızı 100 km/sa,
        // TCDD normal hat kriterleri. Denge deveri 11,8·100²/600 = 196,67 mm; en az 196,67 − 100 = 96,67; en çok 150;
        // yöntem denge deverinin 0,65'i = 127,83 → 5 mm'ye yukarı 130 mm. Dever spirallerde 0 ↔ 130 değişir.
        [Fact]
        public void DeverHesabiKurpYaricapiVeHizdanTabloVerir()
        {
            var g = new GuzergahNesnesi { TasarimHizi = 100 };
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = 100 });
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = 60, YaricapBitis = 600, Yon = DonusYonu.Sol });
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Kurp, Uzunluk = 200, YaricapBaslangic = 600, YaricapBitis = 600, Yon = DonusYonu.Sol });
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Spiral, Uzunluk = 60, YaricapBaslangic = 600, Yon = DonusYonu.Sol });
            g.Parcalar.Add(new GuzergahParcasi { Tip = GuzergahParcaTipi.Dogru, Uzunluk = 100 });
            // Hesapla runs before the form is created, so the alignment handed to the form is
            // already computed.
            g.Hesapla();

            DeverTablosu tablo = null;
            double hiz = 0;
            Arayuz.Calistir(() =>
            {
                using (var form = new DeverHesapForm(g, new TasarimKriterleri().HazirStiller().ToList()))
                {
                    // Clicking the accept button on Shown closes the modal dialog without user
                    // input. If it returns anything but OK, tablo stays null and the assertions
                    // below fail on it.
                    form.Shown += (s, e) => ((Button)form.AcceptButton).PerformClick();
                    if (form.ShowDialog() != DialogResult.OK) return;
                    tablo = form.Tablo;
                    hiz = form.Hiz;
                }
            });

            Assert.Equal(100, hiz);
            Assert.False(tablo.Karayolu);
            // Rows fall at the start and at each element boundary: 100, 100 + 60 = 160, 160 + 200
            // = 360, 360 + 60 = 420 and 420 + 100 = 520.
            Assert.Equal(new[] { 0.0, 100, 160, 360, 420, 520 }, tablo.Satirlar.Select(s => s.Km).ToArray());
            Assert.Equal(new[] { 0.0, 0, 130, 130, 0, 0 }, tablo.Satirlar.Select(s => s.Dever).ToArray());
            // Sola kurpta dever yönü saat yönünün tersi; dış ray (sağ) yükselir.
            Assert.All(tablo.Satirlar.Where(s => s.Dever > 0), s => Assert.Equal("ccw", s.Yon));
            // Km 260 lies inside the circular curve (160..360), where the full 130 mm applies; the
            // right rail's slope is expected positive and the left rail's negative.
            Assert.True(tablo.EgimGetir(260, out DeverEgimi egim, out _));
            Assert.True(egim.Sag > 0 && egim.Sol < 0);
        }
    }
}
