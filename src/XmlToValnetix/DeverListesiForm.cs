/*
 * Shows the rows of a DeverTablosu in an editable grid and, on confirmation, reads them back as
 * DeverSatiri objects. The constructor picks the column layout from the table's Karayolu flag and
 * adds one grid row per input row. TamamButton_Click parses every filled row with SayiOku and
 * stops at the first invalid one. Otherwise it stores the rows sorted by Km in Satirlar and closes
 * with OK. Satirlar is assigned only on that path, so it stays null after İptal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix
{
    /// <summary>
    /// "Dever Listesine Göre Kurp Oluştur" ve "Karayolu Eğimlerine Göre Kurp Oluştur" komutları için liste formu.
    /// Tablo verilen dever tablosuyla dolar (Km, Dever, Yön); gerekirse elle satır eklenip düzenlenebilir. Tamam ile satırlar Km'ye göre sıralanıp döner.
    /// Dever formunda sütunlar: Kilometre, Dever (mm), Yön (cw/ccw); karayolunda: Kilometre, Sol Eğim (%), Sağ Eğim (%), Yön, Nokta.
    /// </summary>
    [DesignerCategory("Code")]
    public class DeverListesiForm : OlcekliForm
    {
        /// <summary>
        /// Kept so the click handler knows which cell indexes to read: road mode uses five columns
        /// (Km, left, right, direction, point) and cant mode uses three (Km, cant, direction).
        /// </summary>
        private readonly bool _karayolu;

        public List<DeverSatiri> Satirlar { get; private set; }

        /// <summary>
        /// Because users can add rows, the grid always ends with an empty new row, which the click
        /// handler skips through IsNewRow.
        /// </summary>
        private readonly DataGridView _tablo = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = true,
            AllowUserToDeleteRows = true,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            RowHeadersWidth = 30,
            SelectionMode = DataGridViewSelectionMode.CellSelect
        };

        public DeverListesiForm(DeverTablosu deverTablosu, string baslik = "Dever Listesi")
        {
            Text = baslik;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 480);
            MinimumSize = new Size(360, 300);
            MinimizeBox = false;
            ShowInTaskbar = false;

            var karayolu = deverTablosu.Karayolu;
            _karayolu = karayolu;
            var inv = CultureInfo.InvariantCulture;
            // The order of these Add calls fixes the cell indexes that TamamButton_Click reads, so
            // a new column must be added after the existing ones or the handler's indexes must
            // change with it.
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Kilometre", SortMode = DataGridViewColumnSortMode.NotSortable });
            if (karayolu)
            {
                _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Sol Eğim (%)", SortMode = DataGridViewColumnSortMode.NotSortable });
                _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Sağ Eğim (%)", SortMode = DataGridViewColumnSortMode.NotSortable });
            }
            else
            {
                _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Dever (mm)", SortMode = DataGridViewColumnSortMode.NotSortable });
            }

            // The combo column limits entered directions to the two items.
            var yonColumn = new DataGridViewComboBoxColumn { HeaderText = "Yön", SortMode = DataGridViewColumnSortMode.NotSortable };
            yonColumn.Items.AddRange("cw", "ccw");
            _tablo.Columns.Add(yonColumn);
            if (karayolu)
            {
                _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Nokta", SortMode = DataGridViewColumnSortMode.NotSortable });
            }

            foreach (var satir in deverTablosu.Satirlar)
            {
                if (karayolu)
                {
                    // Invariant formatting keeps a dot as the separator, which SayiOku parses
                    // back. Km keeps up to six decimals and the other values three, so 95.12345
                    // shows as "95.123" and returns at that precision.
                    _tablo.Rows.Add(satir.Km.ToString("0.######", inv),
                        satir.SolEgim.ToString("0.###", inv), satir.SagEgim.ToString("0.###", inv),
                        satir.Yon, satir.Nokta);
                }
                else
                {
                    _tablo.Rows.Add(satir.Km.ToString("0.######", inv), satir.Dever.ToString("0.###", inv), satir.Yon);
                }
            }

            var bilgi = new Label
            {
                Dock = DockStyle.Top,
                Height = 34,
                Padding = new Padding(6, 4, 6, 0),
                Text = deverTablosu.Satirlar.Count == 0
                    ? "Güzergahta dever tanımlı değil (ya da güzergah seçilmedi). Satırları elle girebilirsiniz."
                    : (karayolu
                        ? "Karayolu: eğimler eksenden dışa doğru % (yükselen +; normal bombe −2,5). Satırlar arasında doğrusal değişir."
                        : "Satırlar arasında dever doğrusal değişir. Yön: cw = sağa, ccw = sola dönen kurp.")
            };

            var tamamButton = new Button { Text = "Tamam", Size = new Size(80, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            var iptalButton = new Button { Text = "İptal", Size = new Size(80, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            var dugmePanel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            // Positions are computed from the panel's width before docking sizes it. Right
            // anchoring then keeps the same gap from the right edge as the panel widens.
            tamamButton.Location = new Point(dugmePanel.Width - 176, 7);
            iptalButton.Location = new Point(dugmePanel.Width - 90, 7);
            dugmePanel.Controls.Add(tamamButton);
            dugmePanel.Controls.Add(iptalButton);

            // Tamam has no DialogResult of its own, so the form stays open until the handler has
            // validated every row.
            tamamButton.Click += TamamButton_Click;
            CancelButton = iptalButton;

            // The Fill grid is added first so that docking gives the top label and the bottom
            // panel their space before the grid.
            Controls.Add(_tablo);
            Controls.Add(bilgi);
            Controls.Add(dugmePanel);
        }

        /// <summary>
        /// Blank cells fail to parse because a null value becomes an empty string. A decimal comma
        /// is accepted: " 12,5 " becomes "12.5" and then 12.5. Thousands grouping fails: "1.234,5"
        /// becomes "1.234.5".
        /// </summary>
        private static bool SayiOku(object hucreDegeri, out double sayi)
        {
            var metin = Convert.ToString(hucreDegeri)?.Trim().Replace(',', '.');
            return double.TryParse(metin, NumberStyles.Float, CultureInfo.InvariantCulture, out sayi);
        }

        private void TamamButton_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited so that its text is in Value before the rows are read.
            _tablo.EndEdit();
            var satirlar = new List<DeverSatiri>();
            foreach (DataGridViewRow dgvSatir in _tablo.Rows)
            {
                if (dgvSatir.IsNewRow) continue;
                var km = Convert.ToString(dgvSatir.Cells[0].Value);
                var deger = Convert.ToString(dgvSatir.Cells[1].Value);
                // A row counts as blank when its first two cells are empty, even if a direction is
                // chosen.
                if (string.IsNullOrWhiteSpace(km) && string.IsNullOrWhiteSpace(deger)) continue; // boş satır

                if (_karayolu)
                {
                    // The first failing row gets focus and a 1-based row number in the message.
                    // The return leaves the form open and Satirlar unchanged. Negative slopes are
                    // allowed here.
                    if (!SayiOku(dgvSatir.Cells[0].Value, out var kmSayi) || !SayiOku(dgvSatir.Cells[1].Value, out var solSayi) || !SayiOku(dgvSatir.Cells[2].Value, out var sagSayi))
                    {
                        _tablo.CurrentCell = dgvSatir.Cells[0];
                        MessageBox.Show((dgvSatir.Index + 1) + ". satırda kilometre ya da eğimler geçerli bir sayı değil.",
                            "Dever Listesi", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    // Any direction other than "ccw", including an empty one, becomes "cw".
                    satirlar.Add(new DeverSatiri
                    {
                        Km = kmSayi,
                        SolEgim = solSayi,
                        SagEgim = sagSayi,
                        Yon = Convert.ToString(dgvSatir.Cells[3].Value) == "ccw" ? "ccw" : "cw",
                        Nokta = Convert.ToString(dgvSatir.Cells[4].Value)?.Trim()
                    });
                    continue;
                }

                // In cant mode the cant must not be negative; the direction carries the sign.
                if (!SayiOku(dgvSatir.Cells[0].Value, out var km0) || !SayiOku(dgvSatir.Cells[1].Value, out var deger0) || deger0 < 0)
                {
                    _tablo.CurrentCell = dgvSatir.Cells[0];
                    MessageBox.Show((dgvSatir.Index + 1) + ". satırda kilometre ya da dever geçerli bir sayı değil. Dever negatif olamaz; yönü \"Yön\" sütunundan seçin.",
                        "Dever Listesi", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                satirlar.Add(new DeverSatiri
                {
                    Km = km0,
                    Dever = deger0,
                    Yon = Convert.ToString(dgvSatir.Cells[2].Value) == "ccw" ? "ccw" : "cw"
                });
            }

            // OrderBy is stable, so rows with equal Km keep their grid order, and duplicates are
            // kept.
            Satirlar = satirlar.OrderBy(s => s.Km).ToList();
            // Setting DialogResult closes the modal form and returns OK to the caller.
            DialogResult = DialogResult.OK;
        }
    }
}
