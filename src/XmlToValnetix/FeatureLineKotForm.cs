/*
 * Asks for the elevation of one feature line point by one of four methods, previews the result as
 * the user types, and exposes the chosen method, entered value, elevation and surface name once
 * the dialog closes. The constructor builds the radio buttons and one shared input row, then picks
 * a starting method. Checking a radio calls YontemiGoster, which swaps between the number box and
 * the surface list, fills in a default value and refreshes the preview. Every text or surface
 * change runs SonucuGoster, which calls Oku; Oku parses the input, passes it with the previous
 * elevation, horizontal distance and point coordinates to FeatureLineNesnesi.KotHesapla, and
 * stores the outcome. Closing with OK runs Oku again and keeps the dialog open while the input is
 * invalid.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Bir feature line noktasının kotunu soran küçük dialog: Eğim / Kot / Kot Farkı / Yüzey.
    /// Seçeneğe tıklayınca girdi kutusu ve önizleme o yönteme geçer; Tamam ile seçilen yöntem,
    /// girilen değer ve hesaplanan kot özelliklerden okunur.
    /// </summary>
    public class FeatureLineKotForm : OlcekliForm
    {
        /// <summary>
        /// Invariant culture keeps the dot as the decimal separator in the displayed elevation,
        /// distance and default values, whatever the system locale is.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly List<YuzeyNesnesi> _yuzeyler;
        private readonly Dictionary<KotYontemi, double> _degerler;

        private readonly double _oncekiKot;
        private readonly double _yatayMesafe;
        private readonly double _x;
        private readonly double _y;

        /// <summary>
        /// The method whose input row is currently shown; Oku reads this field, not the radio
        /// buttons, so it must be set before any preview is computed.
        /// </summary>
        private KotYontemi _gosterilen;

        /// <summary>
        /// Yontem, Deger and Kot are rewritten by every successful Oku, including preview runs, so
        /// they hold the latest valid entry.
        /// </summary>
        public KotYontemi Yontem { get; private set; }

        public double Deger { get; private set; }

        public double Kot { get; private set; }

        /// <summary>
        /// Null when the surface list has no selection, which is the case when no surfaces were
        /// passed in.
        /// </summary>
        public string YuzeyAdi => (_yuzeyKutusu.SelectedItem as YuzeyNesnesi)?.Ad;

        private readonly Dictionary<KotYontemi, RadioButton> _secenekler = new Dictionary<KotYontemi, RadioButton>();
        private readonly TextBox _degerKutusu = new TextBox { Width = 120 };
        private readonly ComboBox _yuzeyKutusu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly Label _degerEtiketi = new Label { AutoSize = true };
        private readonly Label _sonucEtiketi = new Label { AutoSize = true, ForeColor = Color.DarkBlue };

        public FeatureLineKotForm(bool ilkNokta, int noktaNo, double oncekiKot, double yatayMesafe, double x, double y,
            List<YuzeyNesnesi> yuzeyler, KotYontemi yontem, Dictionary<KotYontemi, double> degerler, string yuzeyAdi)
        {
            _yuzeyler = yuzeyler;
            _degerler = degerler;
            _oncekiKot = oncekiKot;
            _yatayMesafe = yatayMesafe;
            _x = x;
            _y = y;

            Text = "Feature Line - " + noktaNo + ". Nokta Kotu";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            // The extra 60 pixels for later points make room for the hint label added near the end
            // of the constructor.
            ClientSize = new Size(380, ilkNokta ? 190 : 250);
            Font = new Font("Segoe UI", 9f);

            // y0 is a running top coordinate that each row advances by a fixed step.
            int y0 = 10;
            Controls.Add(new Label
            {
                AutoSize = true,
                Location = new Point(12, y0),
                ForeColor = SystemColors.GrayText,
                Text = ilkNokta
                    ? "Feature line'ın ilk noktasının kotunu verin."
                    : "Önceki nokta kotu: " + oncekiKot.ToString("0.000", Inv) + "    Yatay mesafe: " + yatayMesafe.ToString("0.000", Inv) + " m",
            });
            y0 += 26;

            // İlk noktada yalnızca Kot ve Yüzey seçilebilir.
            (KotYontemi tur, string metin)[] secenekler = ilkNokta
                ? new[] { (KotYontemi.Kot, "Kot"), (KotYontemi.Yuzey, "Yüzey") }
                : new[] { (KotYontemi.Egim, "Eğim (%)"), (KotYontemi.Kot, "Kot"), (KotYontemi.KotFarki, "Kot Farkı"), (KotYontemi.Yuzey, "Yüzey") };
            int x0 = 12;
            foreach ((KotYontemi tur, string metin) in secenekler)
            {
                RadioButton rb = new RadioButton
                {
                    Text = metin,
                    AutoSize = true,
                    Location = new Point(x0, y0),
                    Enabled = tur != KotYontemi.Yuzey || yuzeyler.Count > 0,
                };
                rb.CheckedChanged += (s, e) =>
                {
                    // CheckedChanged also fires on the radio being unchecked, so only the newly
                    // checked one switches the input row.
                    if (rb.Checked)
                        YontemiGoster(tur);
                };
                _secenekler[tur] = rb;
                Controls.Add(rb);
                // Rough width per label: for "Kot", 3 × 7 + 36 = 57, so the next option starts 57
                // pixels further right.
                x0 += metin.Length * 7 + 36;
            }
            y0 += 34;

            _degerEtiketi.Location = new Point(12, y0 + 3);
            _degerKutusu.Location = new Point(110, y0);
            _yuzeyKutusu.Location = new Point(110, y0);
            _yuzeyKutusu.DisplayMember = "Ad";
            foreach (YuzeyNesnesi s in yuzeyler)
                _yuzeyKutusu.Items.Add(s);
            // The previously used surface is preselected by name; if it is not found, the first
            // surface is used.
            YuzeyNesnesi kayitli = yuzeyler.FirstOrDefault(s => s.Ad == yuzeyAdi);
            if (_yuzeyKutusu.Items.Count > 0)
                _yuzeyKutusu.SelectedItem = kayitli ?? yuzeyler[0];
            Controls.AddRange(new Control[] { _degerEtiketi, _degerKutusu, _yuzeyKutusu });
            y0 += 36;

            _sonucEtiketi.Location = new Point(12, y0);
            Controls.Add(_sonucEtiketi);
            y0 += 26;

            if (!ilkNokta)
            {
                Controls.Add(new Label
                {
                    AutoSize = false,
                    Size = new Size(356, 34),
                    Location = new Point(12, y0),
                    ForeColor = SystemColors.GrayText,
                    Text = "Tamam: nokta eklenir, sonraki noktayı tıklayın.  İptal: nokta eklenmez, feature line bu haliyle bitirilir.",
                });
            }

            // Button positions come from ClientSize, so they depend on the height having been set
            // above.
            Button tamam = new Button { Text = "Tamam", Size = new Size(80, 27), Location = new Point(ClientSize.Width - 176, ClientSize.Height - 38), DialogResult = DialogResult.OK };
            Button iptal = new Button { Text = "İptal", Size = new Size(80, 27), Location = new Point(ClientSize.Width - 90, ClientSize.Height - 38), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { tamam, iptal });
            AcceptButton = tamam;
            CancelButton = iptal;

            _degerKutusu.TextChanged += (s, e) => SonucuGoster();
            _yuzeyKutusu.SelectedIndexChanged += (s, e) => SonucuGoster();
            FormClosing += (s, e) =>
            {
                // Oku is run again on OK so that a blank or unparsable entry, or a missing
                // surface, cancels the close and shows a warning.
                if (DialogResult == DialogResult.OK && !Oku(out _))
                {
                    MessageBox.Show(this, _gosterilen == KotYontemi.Yuzey ? "Bir yüzey seçin." : "Lütfen geçerli bir sayı girin.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                }
            };

            // The requested method falls back when it is not offered (slope, elevation difference
            // on the first point) or is disabled (surface with no surfaces); the fallback options
            // are never disabled, so the lookup below always succeeds.
            if (!_secenekler.ContainsKey(yontem) || !_secenekler[yontem].Enabled)
                yontem = ilkNokta ? KotYontemi.Kot : KotYontemi.Egim;
            _secenekler[yontem].Checked = true;
            // Called directly as well, so the input row and preview are set regardless of whether
            // the checked-change event ran.
            YontemiGoster(yontem);
        }

        private void YontemiGoster(KotYontemi yontem)
        {
            _gosterilen = yontem;
            _degerEtiketi.Text =
                yontem == KotYontemi.Egim ? "Eğim (%):" :
                yontem == KotYontemi.Kot ? "Kot:" :
                yontem == KotYontemi.KotFarki ? "Kot farkı:" :
                "Yüzey:";
            _degerKutusu.Visible = yontem != KotYontemi.Yuzey;
            _yuzeyKutusu.Visible = yontem == KotYontemi.Yuzey;

            if (yontem != KotYontemi.Yuzey)
            {
                // Default comes from the saved value for this method; otherwise the elevation
                // method starts at the previous elevation and the others at 0.
                double varsayilan = _degerler.TryGetValue(yontem, out double kayitli) ? kayitli : (yontem == KotYontemi.Kot ? _oncekiKot : 0d);
                // Format "0.###" drops trailing zeros, so 12.5 shows as "12.5" and 3 as "3".
                _degerKutusu.Text = varsayilan.ToString("0.###", Inv);
                // Selecting the text lets a typed value replace the default.
                _degerKutusu.SelectAll();
                _degerKutusu.Focus();
            }

            SonucuGoster();
        }

        private bool Oku(out double kot)
        {
            kot = 0d;
            // For the surface method deger stays 0 and is stored as the value; for the other
            // methods yuzey stays null.
            double deger = 0d;
            YuzeyNesnesi yuzey = null;
            if (_gosterilen == KotYontemi.Yuzey)
            {
                yuzey = _yuzeyKutusu.SelectedItem as YuzeyNesnesi;
                if (yuzey == null)
                    return false;
            }
            else if (!NcnDosyasi.SayiOku(_degerKutusu.Text, out deger))
            {
                return false;
            }

            kot = FeatureLineNesnesi.KotHesapla(_gosterilen, _oncekiKot, _yatayMesafe, deger, yuzey, _x, _y);
            Yontem = _gosterilen;
            Deger = deger;
            Kot = kot;
            return true;
        }

        private void SonucuGoster()
        {
            // An invalid entry clears the preview instead of showing a stale elevation.
            _sonucEtiketi.Text = Oku(out double kot) ? "Noktanın kotu: " + kot.ToString("0.000", Inv) : "";
        }
    }
}
