/*
 * A dialog that picks the number of decimal places (0–15) used for numbers in the property window,
 * with a live sample. The caller reads `OndalikBasamakSayisi` after the dialog returns.
 */
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace XmlToValnetix
{
    /// <summary>Ayarlar > Görünüm Hassasiyeti: özellik penceresindeki sayıların ondalık basamak sayısı.</summary>
    [DesignerCategory("Code")]
    public class GorunumAyarlariForm : OlcekliForm
    {
        private readonly NumericUpDown _basamak = new NumericUpDown { Minimum = 0, Maximum = 15, Location = new Point(200, 12), Size = new Size(60, 20) };
        private readonly Label _ornek = new Label { Location = new Point(12, 44), Size = new Size(296, 20), ForeColor = SystemColors.GrayText };

        public int OndalikBasamakSayisi => (int)_basamak.Value;

        public GorunumAyarlariForm(int ondalikBasamakSayisi)
        {
            Text = "Görünüm Hassasiyeti";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 108);
            // The value is clamped because `NumericUpDown` throws for values outside
            // Minimum..Maximum. For example, 20 becomes 15 and -1 becomes 0.
            _basamak.Value = System.Math.Max(0, System.Math.Min(15, ondalikBasamakSayisi));
            _basamak.ValueChanged += (s, e) => OrnekYaz();
            Button tamam = new Button { Text = "Tamam", Location = new Point(152, 72), Size = new Size(75, 26), DialogResult = DialogResult.OK };
            Button iptal = new Button { Text = "İptal", Location = new Point(233, 72), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = "Ondalık basamak sayısı:", Location = new Point(12, 15), AutoSize = true }, _basamak, _ornek, tamam, iptal });
            AcceptButton = tamam;
            CancelButton = iptal;
            OrnekYaz();
        }

        private void OrnekYaz()
        {
            // Format "F" plus the count gives fixed decimals with no grouping. For example, 2
            // gives "1234.57", using the current culture's decimal separator.
            _ornek.Text = "Örnek: " + 1234.56789012345.ToString("F" + OndalikBasamakSayisi, CultureInfo.CurrentCulture);
        }
    }
}
