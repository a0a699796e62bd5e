/*
 * Dialog that edits a LasEnkesitAyarlari in place: the constructor adds one labelled text box per
 * numeric setting plus a section-type list. The save button closes with OK only after AyarlariAl
 * has validated every field and copied the values into the settings object; Cancel leaves the
 * object unchanged.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix.Las
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class LasEnkesitForm : OlcekliForm
    {
        private readonly LasEnkesitAyarlari _ayarlar;
        /// <summary>
        /// Route start and end kilometres, shown as a hint and used to reject a requested range
        /// that misses the route entirely.
        /// </summary>
        private readonly double _guzergahBasKm, _guzergahBitKm;
        private readonly TextBox _basKutu, _bitKutu, _aralikKutu, _genislikKutu, _dilimKutu, _noktaKutu;
        private readonly ComboBox _tipKutu;

        public LasEnkesitForm(LasEnkesitAyarlari ayarlar, double guzergahBasKm, double guzergahBitKm)
        {
            _ayarlar = ayarlar;
            _guzergahBasKm = guzergahBasKm;
            _guzergahBitKm = guzergahBitKm;
            Text = "Enkesit Al";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            ClientSize = new Size(380, 290);
            int y = 14;
            _basKutu = Satir("Başlangıç kilometresi (m):", ayarlar.BaslangicKm, ref y);
            _bitKutu = Satir("Bitiş kilometresi (m):", ayarlar.BitisKm, ref y);
            _aralikKutu = Satir("Kilometre aralığı (m):", ayarlar.Aralik, ref y);
            _genislikKutu = Satir("Eksenin sağına/soluna genişlik (m):", ayarlar.Genislik, ref y);
            _dilimKutu = Satir("Arama dilimi (ileri+geri toplam, m):", ayarlar.DilimKalinligi, ref y);
            _noktaKutu = Satir("Kesitteki nokta aralığı (m):", ayarlar.NoktaAraligi, ref y);
            Controls.Add(new Label { Text = "Kesit tipi:", Location = new Point(12, y + 3), AutoSize = true });
            _tipKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, y), Size = new Size(236, 21) };
            // Item order must match the numeric values of LasKesitTipi, since the selected index
            // is cast to and from the enum.
            _tipKutu.Items.AddRange(new object[] { "En yakın noktalar (NetCAD gibi)", "Zemin (en düşük kotlar, soldan sağa)", "Tünel (çevre profili)" });
            // Compares the raw text with "1" and "0.1", which is how Satir formats those values,
            // so any other value the user typed is left alone.
            _tipKutu.SelectedIndexChanged += (s, e) =>
            {
                // Tünel seçilince varsayılan dilim 1'den 0.1'e iner, başka tipe dönünce 1'e geri gelir.
                if (_tipKutu.SelectedIndex == (int)LasKesitTipi.Tunel && _dilimKutu.Text == "1") _dilimKutu.Text = "0.1";
                else if (_tipKutu.SelectedIndex != (int)LasKesitTipi.Tunel && _dilimKutu.Text == "0.1") _dilimKutu.Text = "1";
            };
            // Set after the handler is attached, so the handler also runs for the initial type and
            // may adjust the loaded slice value.
            _tipKutu.SelectedIndex = (int)ayarlar.Tip;
            Controls.Add(_tipKutu);
            y += 32;
            Controls.Add(new Label
            {
                Text = "Güzergah: " + GuzergahNesnesi.KmMetni(guzergahBasKm, 3) + " - " + GuzergahNesnesi.KmMetni(guzergahBitKm, 3),
                Location = new Point(12, y), AutoSize = true, ForeColor = SystemColors.GrayText
            });
            // Save carries no DialogResult of its own; it sets one only when validation passes, so
            // an invalid form stays open. Enter and Escape map to the two buttons.
            Button tamam = new Button { Text = "Kaydet (KSE)...", Location = new Point(176, 252), Size = new Size(110, 26) };
            Button iptal = new Button { Text = "İptal", Location = new Point(292, 252), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            tamam.Click += (s, e) => { if (AyarlariAl()) DialogResult = DialogResult.OK; };
            Controls.Add(tamam);
            Controls.Add(iptal);
            AcceptButton = tamam;
            CancelButton = iptal;
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure with a single warning.
        /// _ayarlar is written only after every check passes, so a failed attempt leaves it
        /// untouched. Example for the count limit: 10 km at a 0.05 m step gives exactly 200000
        /// sections and passes, while any smaller step is refused.
        /// </summary>
        private bool AyarlariAl()
        {
            double sayi, genislik;
            string hata = null;
            double basKm, bitKm;
            // A range that only partly overlaps the route is accepted; Olustur counts kilometres
            // the route cannot place as empty.
            if (!NcnDosyasi.SayiOku(_basKutu.Text, out basKm) || !NcnDosyasi.SayiOku(_bitKutu.Text, out bitKm) || bitKm < basKm)
                hata = "Başlangıç ve bitiş kilometresi sayı olmalı, bitiş başlangıçtan küçük olmamalıdır.";
            else if (bitKm < _guzergahBasKm || basKm > _guzergahBitKm)
                hata = "Verilen kilometre aralığı güzergahın dışında.";
            else if (!NcnDosyasi.SayiOku(_aralikKutu.Text, out sayi) || sayi <= 0)
                hata = "Kilometre aralığı sıfırdan büyük olmalıdır.";
            else if ((bitKm - basKm) / sayi > 200000)
                hata = "Bu aralıkla çok fazla kesit oluşuyor; aralığı büyütün.";
            else if (!NcnDosyasi.SayiOku(_genislikKutu.Text, out genislik) || genislik <= 0)
                hata = "Genişlik sıfırdan büyük olmalıdır.";
            else
            {
                double dilimKalinlik;
                if (!NcnDosyasi.SayiOku(_dilimKutu.Text, out dilimKalinlik) || dilimKalinlik <= 0)
                    hata = "Dilim kalınlığı sıfırdan büyük olmalıdır.";
                else
                {
                    double noktaAralik;
                    if (!NcnDosyasi.SayiOku(_noktaKutu.Text, out noktaAralik) || noktaAralik < 0.001)
                        hata = "Nokta aralığı en az 0.001 m olmalıdır.";
                    else
                    {
                        _ayarlar.BaslangicKm = basKm;
                        _ayarlar.BitisKm = bitKm;
                        _ayarlar.Aralik = sayi;
                        _ayarlar.Genislik = genislik;
                        _ayarlar.DilimKalinligi = dilimKalinlik;
                        _ayarlar.NoktaAraligi = noktaAralik;
                        _ayarlar.Tip = (LasKesitTipi)_tipKutu.SelectedIndex;
                        return true;
                    }
                }
            }
            MessageBox.Show(hata, "Enkesit Al", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        private TextBox Satir(string etiket, double deger, ref int y)
        {
            Controls.Add(new Label { Text = etiket, Location = new Point(12, y + 3), AutoSize = true });
            // Formats with up to three decimals in invariant culture, for example 1 → "1", 0.25 →
            // "0.25" and 0.1234 → "0.123"; each call moves y down 28 pixels for the next row.
            TextBox kutu = new TextBox { Text = deger.ToString("0.###", CultureInfo.InvariantCulture), Location = new Point(230, y), Size = new Size(136, 20) };
            Controls.Add(kutu);
            y += 28;
            return kutu;
        }
    }
}
