/*
 * Checks the point editor on two points placed on one panel layer. The grid shows one row per
 * point, with the coordinates as strings with three decimals and a dot. An elevation typed with a
 * comma is reformatted when it is entered. OK then writes back only the edited value.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Nokta editörü: çizimdeki noktalar tabloda (Y doğu, X kuzey; üç ondalık) gösterilir, tabloda düzeltilen
    // değer Tamam'la noktaya yazılır.
    public class NoktaEditoruTestleri
    {
        [Fact]
        public void NoktalarTablodaGosterilirDuzeltilenKotNoktayaYazilir()
        {
            Arayuz.Calistir(() =>
            {
                var panel = new CizimPaneli();
                Tabaka tabaka = panel.TabakaBulVeyaEkle("NOKTA", Color.Blue, true, false);
                var p1 = new NoktaNesnesi { NoktaAdi = "P1", X = 500100.5, Y = 4400200.25, Z = 812.4, Kod = "KY", Tabaka = tabaka };
                var p2 = new NoktaNesnesi { NoktaAdi = "P2", X = 500110, Y = 4400190, Z = 811, Tabaka = tabaka };
                panel.Nesneler.AddRange(new[] { p1, p2 });

                using (var form = new NoktaEditoruForm(panel, new[] { p1, p2 }))
                {
                    form.Show();
                    DataGridView tablo = form.Controls.OfType<DataGridView>().Single();
                    Assert.Equal(2, tablo.RowCount);
                    // The eight cells of the first row in order are row number, name, the three
                    // coordinates as formatted strings, code, an empty seventh cell, and the layer
                    // name.
                    Assert.Equal(new object[] { 1, "P1", "500100.500", "4400200.250", "812.400", "KY", "", "NOKTA" },
                        Enumerable.Range(0, 8).Select(k => tablo.Rows[0].Cells[k].Value));

                    // Setting "815,25" reads back as "815.250", so the grid turns the comma entry
                    // into three decimals with a dot before any button is pressed.
                    tablo.Rows[1].Cells[4].Value = "815,25";
                    Assert.Equal("815.250", tablo.Rows[1].Cells[4].Value);
                    form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.Text == "Tamam").PerformClick();

                    Assert.Equal(DialogResult.OK, form.DialogResult);
                    // P2 gets the typed 815.25 while P1 keeps its 812.4, which shows that the
                    // untouched row is not changed.
                    Assert.Equal(815.25, p2.Z);
                    Assert.Equal(812.4, p1.Z);
                }
            });
        }
    }
}
