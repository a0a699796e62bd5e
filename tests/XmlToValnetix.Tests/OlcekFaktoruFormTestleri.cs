/*
 * Checks the numeric dialog with three typed texts. DegerDegisti fires only for texts that parse
 * as numbers, with comma and dot both accepted. The accept button follows the current text, and
 * Deger holds the last valid entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Sayı soran dialog: geçerli her yazım canlı önizleme için bildirilir, Tamam yalnız pozitif sayıda etkindir.
    public class OlcekFaktoruFormTestleri
    {
        [Fact]
        public void YazilanDegerBildirilirVeDegerOlarakDoner()
        {
            Arayuz.Calistir(() =>
            {
                using (var form = new OlcekFaktoruForm())
                {
                    var bildirilen = new List<double>();
                    form.DegerDegisti += bildirilen.Add;
                    form.Show();
                    TextBox kutu = form.Controls.OfType<TextBox>().Single();
                    var tamam = (Button)form.AcceptButton;

                    kutu.Text = "2,5";     // virgül de ondalık ayırıcı
                    kutu.Text = "abc";
                    // The button is disabled after "abc" even though "2,5" just before was valid,
                    // because its state tracks only the current text.
                    Assert.False(tamam.Enabled);
                    kutu.Text = "0.5";

                    Assert.True(tamam.Enabled);
                    // "abc" adds nothing, so the list holds just 2.5 and 0.5 in typing order.
                    Assert.Equal(new[] { 2.5, 0.5 }, bildirilen);
                    Assert.Equal(0.5, form.Deger);
                }
            });
        }
    }
}
