/*
 * Builds a modal dialog that gathers the settings for one corridor TIN surface: a name, whether it
 * follows the top or bottom envelope of the parts, and optionally which part codes to use. The
 * constructor places the controls at fixed coordinates and fills the code list from the caller's
 * sequence. It wires the radio and list events to AdiOner, which keeps the suggested name and the
 * enabled state of the code controls in step with the choice. Callers read YuzeyAdi, Ust and
 * Kodlar once the dialog closes with OK, and a FormClosing check blocks OK until the input is
 * usable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix
{
    /// <summary>
    /// Koridor istasyonları boyunca parçaların zarfından tek TIN yüzey için seçenekler:
    /// bütün parçaların üstü, altı ya da seçilen parça kodlarının zarfı.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class KoridorYuzeyForm : OlcekliForm
    {
        private readonly TextBox _adKutu = new TextBox { Width = 300 };
        private readonly RadioButton _ust = new RadioButton { Text = "Üst yüzey (Top): bütün parçaların üstü", AutoSize = true, Checked = true };
        private readonly RadioButton _taban = new RadioButton { Text = "Taban yüzeyi (Datum): bütün parçaların altı", AutoSize = true };
        private readonly RadioButton _kodlar = new RadioButton { Text = "Seçilen parça kodlarından:", AutoSize = true };
        /// <summary>
        /// Read only while _kodlar is checked: ticked means the lower envelope (Ust false),
        /// unticked the upper.
        /// </summary>
        private readonly CheckBox _kodlarAlt = new CheckBox { Text = "Alt zarf (işaretsiz: üst zarf)", AutoSize = true };
        private readonly CheckedListBox _kodListesi = new CheckedListBox
        {
            CheckOnClick = true,
            IntegralHeight = false,
            Size = new Size(300, 150),
        };
        private readonly string _koridorAdi;

        public string YuzeyAdi => _adKutu.Text.Trim();
        /// <summary>Zarfın tavanı mı (üst = parçaların tepesi).</summary>
        public bool Ust => _ust.Checked || (_kodlar.Checked && !_kodlarAlt.Checked);
        /// <summary>Yalnızca bu parça kodlarının yüzeyi; null = bütün parçalar.</summary>
        public List<string> Kodlar => _kodlar.Checked
            ? _kodListesi.CheckedItems.Cast<string>().ToList()
            : null;

        public KoridorYuzeyForm(string koridorAdi, IEnumerable<string> parcaKodlari)
        {
            // A null, empty or whitespace corridor name falls back to "Koridor", so the suggested
            // names still read as "Koridor - Üst" and so on.
            _koridorAdi = string.IsNullOrWhiteSpace(koridorAdi) ? "Koridor" : koridorAdi;
            Text = "Koridor Yüzeyi Oluştur";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(440, 390);
            Controls.Add(new Label { Text = "Yüzey adı:", Location = new Point(12, 17), AutoSize = true });
            _adKutu.Location = new Point(110, 14);
            Controls.Add(_adKutu);
            _ust.Location = new Point(14, 52);
            _taban.Location = new Point(14, 76);
            _kodlar.Location = new Point(14, 100);
            _kodListesi.Location = new Point(34, 124);
            _kodlarAlt.Location = new Point(34, 280);
            Controls.AddRange(new Control[] { _ust, _taban, _kodlar, _kodListesi, _kodlarAlt });
            // Every code starts unchecked, and repeated codes become separate entries.
            foreach (string kod in parcaKodlari)
                _kodListesi.Items.Add(kod, false);

            Controls.Add(new Label
            {
                Text = "Her kesitte seçilen parçaların zarfı alınır, ardışık kesitler şerit olarak üçgenlenir. " +
                    "Oluşmayan kesitlerde yüzey kesilir.",
                Location = new Point(12, 308),
                Size = new Size(416, 34),
                ForeColor = SystemColors.GrayText,
            });
            var tamam = new Button { Text = "Oluştur", DialogResult = DialogResult.OK, Location = new Point(246, 352), Size = new Size(90, 26) };
            var iptal = new Button { Text = "İptal", DialogResult = DialogResult.Cancel, Location = new Point(342, 352), Size = new Size(86, 26) };
            Controls.Add(tamam);
            Controls.Add(iptal);
            AcceptButton = tamam;
            CancelButton = iptal;
            // AdiOner recomputes everything from the current state, so the second call when one
            // radio loses its check and another gains it gives the same result.
            _ust.CheckedChanged += (s, e) => AdiOner();
            _taban.CheckedChanged += (s, e) => AdiOner();
            _kodlar.CheckedChanged += (s, e) => AdiOner();
            // ItemCheck fires before the check state changes, so CheckedItems still holds the old
            // set; BeginInvoke defers AdiOner until the change is applied, otherwise ticking the
            // first code would still see a count of 0.
            _kodListesi.ItemCheck += (s, e) => BeginInvoke(new Action(AdiOner));
            // Sets the first suggested name and disables the code controls, since _ust starts
            // checked.
            AdiOner();
            FormClosing += (s, e) =>
            {
                // Cancel, the close box and Escape skip validation entirely.
                if (DialogResult != DialogResult.OK) return;
                if (YuzeyAdi.Length == 0)
                {
                    MessageBox.Show(this, "Yüzeye bir ad verin.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Cancelling the close keeps the dialog open with the user's entries so they
                    // can be corrected.
                    e.Cancel = true;
                }
                else if (_kodlar.Checked && _kodListesi.CheckedItems.Count == 0)
                {
                    MessageBox.Show(this, "En az bir parça kodu seçin.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                }
            };
        }

        private void AdiOner()
        {
            _kodListesi.Enabled = _kodlarAlt.Enabled = _kodlar.Checked;
            // Overwrites whatever name was typed each time the choice changes. For corridor "K1"
            // in code mode with only code "A" ticked the name is "K1 - A"; with zero or two or
            // more codes ticked it is "K1 - Parçalar".
            _adKutu.Text = _koridorAdi + (_ust.Checked ? " - Üst" :
                _taban.Checked ? " - Taban" :
                " - " + (_kodListesi.CheckedItems.Count == 1 ? _kodListesi.CheckedItems[0] : "Parçalar"));
        }
    }
}
