/*
 * Builds the display options dialog entirely in code, placing controls down the form with a
 * running `y`. Every control writes straight into a private copy of the options. The caller
 * receives anything only when Uygula or Tamam pass a new copy and the chosen background colour to
 * the callback. Changes passed on by Uygula stay with the caller even if İptal is pressed
 * afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Görünüm > Görünüm Seçenekleri: etiketler, noktalar, imleç, seçim davranışı ve arka plan rengi.
    /// Değişiklikler bir kopyada yapılır; Uygula ve Tamam kopyayı ve rengi çağırana verir.
    /// </summary>
    [DesignerCategory("Code")]
    public class GorunumSecenekleriForm : OlcekliForm
    {
        private readonly GorunumSecenekleri _secenekler;
        private readonly Action<GorunumSecenekleri, Color> _uygula;
        private readonly Button _arkaPlan = new Button { Size = new Size(80, 23), FlatStyle = FlatStyle.Flat };

        public GorunumSecenekleriForm(GorunumSecenekleri secenekler, Color arkaPlan, Action<GorunumSecenekleri, Color> uygula)
        {
            // Edits go to a copy, so the caller's object is untouched until the callback runs.
            _secenekler = secenekler.Kopyala();
            _uygula = uygula;
            Text = "Görünüm Seçenekleri";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            GorunumSecenekleri o = _secenekler;
            int y = 12;

            void Baslik(string metin)
            {
                Controls.Add(new Label { Text = metin, Location = new Point(12, y), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                y += 22;
            }
            // A check box advances `y` only in the right column (x > 200). A left-column box at x
            // 24 therefore shares its row with the next right-column control.
            void Onay(string metin, bool deger, Action<bool> yaz, int x)
            {
                CheckBox kutu = new CheckBox { Text = metin, Checked = deger, Location = new Point(x, y), AutoSize = true };
                kutu.CheckedChanged += (s, e) => yaz(kutu.Checked);
                Controls.Add(kutu);
                if (x > 200) y += 22;
            }
            // The value is clamped into range because `NumericUpDown` throws for values outside
            // it. The step is 0.5 when decimals are shown and 1 otherwise.
            void Sayi(string metin, decimal deger, decimal enAz, decimal enCok, int ondalik, Action<decimal> yaz, int x)
            {
                Controls.Add(new Label { Text = metin, Location = new Point(x, y + 3), AutoSize = true });
                NumericUpDown kutu = new NumericUpDown
                {
                    Minimum = enAz, Maximum = enCok, DecimalPlaces = ondalik, Increment = ondalik > 0 ? 0.5m : 1m,
                    Value = Math.Max(enAz, Math.Min(enCok, deger)), Location = new Point(x + 170, y), Size = new Size(70, 20)
                };
                kutu.ValueChanged += (s, e) => yaz(kutu.Value);
                Controls.Add(kutu);
                if (x > 200) y += 26;
            }

            Baslik("Etiketler");
            Onay("Nokta adları", o.NoktaAdlari, v => o.NoktaAdlari = v, 24);
            Onay("Nokta kotları", o.NoktaKotlari, v => o.NoktaKotlari = v, 230);
            Onay("Nokta kodları", o.NoktaKodlari, v => o.NoktaKodlari = v, 24);
            Onay("Alan adları", o.AlanAdlari, v => o.AlanAdlari = v, 230);
            Onay("Çizgi kotları", o.CizgiKotlari, v => o.CizgiKotlari = v, 24);
            Onay("Kalın obje çizimleri", o.KalinCizim, v => o.KalinCizim = v, 230);
            Sayi("Etiket yazı boyu (pt):", (decimal)o.EtiketBoyu, 4, 600, 0, v => o.EtiketBoyu = (float)v, 24);
            // This box at x 260 advances `y` and closes the row opened by the label size field at
            // x 24.
            Onay("Yüzey kotu ipucu", o.YuzeyKotIpucu, v => o.YuzeyKotIpucu = v, 260);
            y += 6;
            Baslik("Noktalar");
            // Left-column controls standing alone on a row do not move `y`, so each is followed by
            // a manual advance.
            Onay("Noktalar ölçekli (kağıt mm)", o.OlcekliNoktalar, v => o.OlcekliNoktalar = v, 24);
            y += 22;
            Sayi("Nokta yazı yüksekliği (mm):", (decimal)o.NoktaYaziMm, 0.5m, 100, 1, v => o.NoktaYaziMm = (float)v, 24);
            y += 26;
            Sayi("Nokta simge boyu (mm):", (decimal)o.NoktaSimgeMm, 0.5m, 100, 1, v => o.NoktaSimgeMm = (float)v, 24);
            y += 32;
            Baslik("İmleç ve Seçim");
            Controls.Add(new Label { Text = "İmleç:", Location = new Point(24, y + 3), AutoSize = true });
            ComboBox imlec = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(194, y), Size = new Size(130, 21) };
            imlec.Items.AddRange(new object[] { "Ok", "Kare", "Kare ve artı" });
            // The combo index and `ImlecStili` are converted by number, so the item order has to
            // match the order of the enum values.
            imlec.SelectedIndex = (int)o.ImlecStili;
            imlec.SelectedIndexChanged += (s, e) => o.ImlecStili = (ImlecStili)imlec.SelectedIndex;
            Controls.Add(imlec);
            y += 28;
            Sayi("Seçim kutusu (piksel):", o.SecimKutusuBoyu, 3, 50, 0, v => o.SecimKutusuBoyu = (int)v, 24);
            y += 26;
            Sayi("Artı boy çarpanı:", o.ArtiCarpani, 1, 20, 0, v => o.ArtiCarpani = (int)v, 24);
            y += 26;
            Onay("Seçime Shift ile ekle", o.ShiftIleEkle, v => o.ShiftIleEkle = v, 24);
            Onay("Seçili objeye tıklayınca özellikler", o.TiklaTiklaPencere, v => o.TiklaTiklaPencere = v, 230);
            y += 6;
            Controls.Add(new Label { Text = "Arka plan rengi:", Location = new Point(12, y + 4), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            _arkaPlan.BackColor = arkaPlan;
            _arkaPlan.Location = new Point(194, y);
            // The chosen colour reaches the caller only through `Uygula`.
            _arkaPlan.Click += (s, e) =>
            {
                using (ColorDialog renk = new ColorDialog { Color = _arkaPlan.BackColor, FullOpen = true })
                    if (renk.ShowDialog(this) == DialogResult.OK) _arkaPlan.BackColor = renk.Color;
            };
            Controls.Add(_arkaPlan);
            y += 40;
            // The client height leaves 38 pixels below the final `y` for the button row.
            ClientSize = new Size(460, y + 38);

            Button tamam = new Button { Text = "Tamam", Location = new Point(212, y), Size = new Size(75, 26), DialogResult = DialogResult.OK };
            Button uygulaDugmesi = new Button { Text = "Uygula", Location = new Point(293, y), Size = new Size(75, 26) };
            Button iptal = new Button { Text = "İptal", Location = new Point(374, y), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            // Tamam applies and then closes through its `DialogResult`; Uygula applies and keeps
            // the dialog open.
            tamam.Click += (s, e) => Uygula();
            uygulaDugmesi.Click += (s, e) => Uygula();
            Controls.AddRange(new Control[] { tamam, uygulaDugmesi, iptal });
            AcceptButton = tamam;
            CancelButton = iptal;
        }

        private void Uygula()
        {
            // Each call passes a fresh copy, so later edits in the dialog do not change what the
            // caller already received.
            _uygula(_secenekler.Kopyala(), _arkaPlan.BackColor);
        }
    }
}
