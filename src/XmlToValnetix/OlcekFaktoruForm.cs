using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace XmlToValnetix
{
    /// <summary>
    /// Tek sayı soran küçük dialog (ölçek faktörü, yarıçap, yazı büyüklüğü, proje ölçeği). Yazıldıkça
    /// geçerli her değer DegerDegisti ile bildirilir; çağıran bunu çizimde canlı önizleme için kullanır.
    /// Nokta da virgül de ondalık ayırıcı olabilir; Tamam yalnız sıfırdan büyük bir sayıda etkindir.
    /// </summary>
    public class OlcekFaktoruForm : OlcekliForm
    {
        /// <summary>
        /// Every parse and format here uses the invariant culture, so a dot is always the decimal
        /// separator whatever the system language is.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly TextBox _degerKutusu = new TextBox { Location = new Point(12, 32), Width = 236 };
        private readonly Button _tamam = new Button
        {
            Text = "Tamam", Location = new Point(92, 66), Size = new Size(75, 26), DialogResult = DialogResult.OK
        };

        public event Action<double> DegerDegisti;

        public double Deger { get; private set; }

        public OlcekFaktoruForm() : this("Ölçekle", "Ölçek faktörü:", 1d)
        {
        }

        public OlcekFaktoruForm(string baslik, string etiket, double deger)
        {
            Text = baslik;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(260, 104);

            var iptal = new Button
            {
                Text = "İptal", Location = new Point(173, 66), Size = new Size(75, 26), DialogResult = DialogResult.Cancel
            };
            Controls.Add(new Label { Text = etiket, AutoSize = true, Location = new Point(12, 12) });
            Controls.AddRange(new Control[] { _degerKutusu, _tamam, iptal });
            AcceptButton = _tamam;
            CancelButton = iptal;

            _degerKutusu.TextChanged += (s, e) =>
            {
                // The comma is turned into a dot before parsing, so "1,5" and "1.5" both give 1.5.
                // Zero, negative values, NaN (which fails the > 0 test) and infinity disable Tamam
                // and leave Deger at the last valid value.
                bool gecerli = double.TryParse(_degerKutusu.Text.Trim().Replace(',', '.'), NumberStyles.Float, Inv, out double yeni)
                    && yeni > 0 && !double.IsInfinity(yeni);
                _tamam.Enabled = gecerli;
                if (!gecerli) return;
                Deger = yeni;
                // Fires on every valid keystroke, not only on Tamam. A listener that previews the
                // value must undo it itself if the dialog is cancelled.
                DegerDegisti?.Invoke(yeni);
            };
            // Setting the text runs the TextChanged handler above, which also sets Deger to the
            // starting value. "0.######" keeps at most six decimals, so 1.23456789 starts as
            // 1.234568 and Deger takes that rounded value.
            _degerKutusu.Text = deger.ToString("0.######", Inv);
            // All text is selected when the dialog appears, so typing replaces the starting value
            // instead of being added to it.
            Shown += (s, e) => { _degerKutusu.Focus(); _degerKutusu.SelectAll(); };
        }
    }
}
