/*
 * Dialog for the point cloud's current coordinate system, an optional target system and the seven
 * ED50 datum parameters. The source list starts with a local entry followed by
 * KoordinatSistemi.Liste, while the target list holds only the systems. Any change to the checkbox
 * or either list re-evaluates which controls are enabled. OK runs Onayla, which validates the
 * choices, writes the parsed numbers into the DatumParametreleri object passed in, and sets Kaynak
 * and Hedef before the dialog closes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace XmlToValnetix.Las
{
    [DesignerCategory("Code")]
    public class KoordinatSistemiForm : OlcekliForm
    {
        /// <summary>
        /// This entry is a string, so SelectedItem as KoordinatSistemi turns it into null, which
        /// the code treats as local coordinates.
        /// </summary>
        private const string Tanimsiz = "(Tanımsız / yerel koordinat)";

        /// <summary>
        /// The caller's parameter object; Onayla overwrites its fields on a valid OK, so the caller
        /// sees the edits without reading them back.
        /// </summary>
        private readonly DatumParametreleri _datum;
        private readonly TextBox[] _datumKutulari = new TextBox[7];
        private readonly ComboBox _kaynakKutu;
        private readonly ComboBox _hedefKutu;
        private readonly CheckBox _donusturKutu;

        /// <summary>
        /// Kaynak and Hedef are set only by Onayla. Kaynak is null for local coordinates, and Hedef
        /// is null when no conversion was requested.
        /// </summary>
        public KoordinatSistemi Kaynak
        {
            get;
            private set;
        }

        public KoordinatSistemi Hedef
        {
            get;
            private set;
        }

        public KoordinatSistemiForm(KoordinatSistemi mevcut, string dosyadanOkunan, DatumParametreleri datum)
        {
            _datum = datum;
            Text = "Koordinat Sistemi";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(470, 372);

            Controls.Add(new Label
            {
                Text = "Dosyadan okunan: " + dosyadanOkunan,
                Location = new Point(12, 12),
                Size = new Size(446, 18),
                ForeColor = SystemColors.GrayText
            });
            Controls.Add(new Label { Text = "Bulutun mevcut sistemi:", Location = new Point(12, 41), AutoSize = true });
            _kaynakKutu = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(150, 38),
                Size = new Size(308, 21),
                DropDownHeight = 320
            };
            _kaynakKutu.Items.Add(Tanimsiz);
            foreach (KoordinatSistemi s in KoordinatSistemi.Liste)
            {
                _kaynakKutu.Items.Add(s);
            }
            // KoordinatSistemi does not override Equals, so mevcut is matched by reference and
            // must be one of the Liste instances, such as one returned by Bul.
            _kaynakKutu.SelectedItem = mevcut == null ? (object)Tanimsiz : mevcut;
            Controls.Add(_kaynakKutu);

            _donusturKutu = new CheckBox { Text = "Şu sisteme dönüştür:", Location = new Point(12, 72), AutoSize = true };
            _hedefKutu = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(150, 70),
                Size = new Size(308, 21),
                DropDownHeight = 320,
                Enabled = false
            };
            foreach (KoordinatSistemi s in KoordinatSistemi.Liste)
            {
                _hedefKutu.Items.Add(s);
            }
            // The target defaults to the first list entry and stays disabled until the checkbox is
            // ticked.
            _hedefKutu.SelectedIndex = 0;
            Controls.Add(_donusturKutu);
            Controls.Add(_hedefKutu);

            // Starts disabled; KoordinatSistemiFormuGuncelle enables it only when a conversion
            // crosses the ED50 boundary.
            GroupBox grup = new GroupBox
            {
                Text = "ED50 ↔ ITRF96 datum dönüşümü (7 parametre, ED50'den ITRF96'ya)",
                Location = new Point(12, 104),
                Size = new Size(446, 138),
                Enabled = false
            };
            string[] etiketler = { "dX (m):", "dY (m):", "dZ (m):", "rX (\"):", "rY (\"):", "rZ (\"):", "Ölçek (ppm):" };
            double[] degerler = { datum.Dx, datum.Dy, datum.Dz, datum.Rx, datum.Ry, datum.Rz, datum.Ppm };
            // Lays out six fields in two rows of three, 145 px apart, and puts the scale field
            // alone on a third row with a wider label. For example, i=4 gives column 1, row 1, so
            // its label sits at (157, 53).
            for (int i = 0; i < 7; i++)
            {
                int sutun = (i < 6) ? i % 3 : 0;
                int satir = (i < 6) ? i / 3 : 2;
                grup.Controls.Add(new Label
                {
                    Text = etiketler[i],
                    Location = new Point(12 + sutun * 145, 25 + satir * 28),
                    Size = new Size((i == 6) ? 76 : 46, 16)
                });
                _datumKutulari[i] = new TextBox
                {
                    Text = degerler[i].ToString("0.#####", CultureInfo.InvariantCulture),
                    Location = new Point(((i == 6) ? 90 : 58) + sutun * 145, 22 + satir * 28),
                    Size = new Size(70, 20)
                };
                grup.Controls.Add(_datumKutulari[i]);
            }
            grup.Controls.Add(new Label
            {
                Text = "Varsayılan: EPSG:1784 (Türkiye geneli, yaklaşık 2 m doğruluk).",
                Location = new Point(12, 112),
                Size = new Size(425, 16),
                ForeColor = SystemColors.GrayText
            });
            Controls.Add(grup);

            Controls.Add(new Label
            {
                Text =
                    "Yalnızca yatay koordinatlar dönüştürülür, kotlar değişmez. Dönüşüm bellekteki noktalara " +
                    "uygulanır; LAS dosyası değiştirilmez. ED50 ile ITRF96 arasındaki ülke geneli parametreler " +
                    "metre düzeyinde doğrudur; hassas iş için bölgeye ait parametreleri girin ve sonucu koordinatı " +
                    "bilinen bir noktayla denetleyin.",
                Location = new Point(12, 250),
                Size = new Size(446, 70)
            });

            // Tamam carries no DialogResult, so the dialog closes only through its Click handler
            // after Onayla succeeds; İptal closes directly.
            Button tamam = new Button { Text = "Tamam", Location = new Point(302, 334), Size = new Size(75, 26) };
            Button iptal = new Button
            {
                Text = "İptal",
                Location = new Point(383, 334),
                Size = new Size(75, 26),
                DialogResult = DialogResult.Cancel
            };
            Controls.Add(tamam);
            Controls.Add(iptal);
            AcceptButton = tamam;
            CancelButton = iptal;

            _donusturKutu.CheckedChanged += delegate
            {
                KoordinatSistemiFormuGuncelle(grup);
            };
            _kaynakKutu.SelectedIndexChanged += delegate
            {
                KoordinatSistemiFormuGuncelle(grup);
            };
            _hedefKutu.SelectedIndexChanged += delegate
            {
                KoordinatSistemiFormuGuncelle(grup);
            };
            tamam.Click += delegate
            {
                if (Onayla())
                {
                    DialogResult = DialogResult.OK;
                }
            };
        }

        /// <summary>
        /// Mirrors the converter's rule: the parameters matter only when exactly one of source and
        /// target is ED50, so the group is enabled only then.
        /// </summary>
        private void KoordinatSistemiFormuGuncelle(GroupBox grup)
        {
            _hedefKutu.Enabled = _donusturKutu.Checked;
            KoordinatSistemi k = _kaynakKutu.SelectedItem as KoordinatSistemi;
            KoordinatSistemi h = _hedefKutu.SelectedItem as KoordinatSistemi;
            grup.Enabled = _donusturKutu.Checked
                && k != null
                && h != null
                && ((k.Datum == KoordinatDatumu.Ed50) != (h.Datum == KoordinatDatumu.Ed50));
        }

        /// <summary>
        /// Conversion checks come before the numbers, and the first error stops all further checks.
        /// The seven fields are parsed and stored even without a conversion, so a bad number blocks
        /// OK in every case.
        /// </summary>
        private bool Onayla()
        {
            KoordinatSistemi kaynak = _kaynakKutu.SelectedItem as KoordinatSistemi;
            KoordinatSistemi hedef = null;
            string hata = null;
            double[] deger = new double[7];

            if (_donusturKutu.Checked)
            {
                hedef = _hedefKutu.SelectedItem as KoordinatSistemi;
                // Local coordinates cannot be converted, and a target with the same EPSG code as
                // the source is rejected.
                if (kaynak == null)
                {
                    hata = "Dönüşüm için önce bulutun mevcut koordinat sistemini seçin. Yerel (tanımsız) koordinatlar EPSG sistemleri arasında dönüştürülemez.";
                }
                else if (hedef == null || hedef.Epsg == kaynak.Epsg)
                {
                    hata = "Mevcut sistemden farklı bir hedef sistem seçin.";
                }
            }
            for (int i = 0; i < 7 && hata == null; i++)
            {
                if (!NcnDosyasi.SayiOku(_datumKutulari[i].Text, out deger[i]))
                {
                    hata = "Datum dönüşüm parametreleri sayı olmalıdır.";
                }
            }

            if (hata != null)
            {
                MessageBox.Show(hata, "Koordinat Sistemi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Reached only without an error, so the caller's parameters are never partly updated.
            _datum.Dx = deger[0];
            _datum.Dy = deger[1];
            _datum.Dz = deger[2];
            _datum.Rx = deger[3];
            _datum.Ry = deger[4];
            _datum.Rz = deger[5];
            _datum.Ppm = deger[6];
            Kaynak = kaynak;
            Hedef = hedef;
            return true;
        }
    }
}
