/*
 * A modal dialog for editing a colour-to-pen table. Each grid row holds a drawing colour, a paper
 * colour chosen through a colour dialog, and a thickness chosen from a combo. The constructor
 * merges the drawing's colours with the colours already in the incoming table and fills two lists
 * that run parallel to the grid rows. Clicks, the buttons and the painting handler read or change
 * those lists. When OK is clicked, TabloyuOku rebuilds a fresh table from the lists and the
 * thickness column, and the result is exposed through Tablo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Çizim renklerini kalem çıkışlarına eşleyen tabloyu düzenletir. Kalem genişliği/kalınlığı açıkça
    /// düzenlenebilir: "Obje kalınlığı" yerinde objenin/tabakanın kalınlığı,
    /// o da yoksa varsayılan kalınlık kullanılır.
    /// </summary>
    public class KalemTablosuForm : OlcekliForm
    {
        /// <summary>
        /// These indexes must match the order in which the constructor adds the columns.
        /// </summary>
        private const int RenkSutunu = 0, KullananSutunu = 1, CikisSutunu = 2, KalinlikSutunu = 3;
        /// <summary>
        /// This text stands for thickness 0. TabloyuOku recognises it by exact string equality, so
        /// the combo item and this constant must stay identical.
        /// </summary>
        private const string ObjeKalinligi = "Obje kalınlığı";

        /// <summary>
        /// Stays null unless the OK handler runs, so callers should read it only after an OK
        /// result.
        /// </summary>
        public KalemTablosu Tablo { get; private set; }

        private readonly DataGridView _tablo = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None,
            BackgroundColor = SystemColors.Window,
            EditMode = DataGridViewEditMode.EditOnEnter
        };

        /// <summary>
        /// Row i of the grid corresponds to index i in both lists. Users cannot add or delete rows,
        /// which keeps the lists aligned with the grid.
        /// </summary>
        private readonly List<Color> _renkler = new List<Color>();
        /// <summary>
        /// A null entry means the object's own colour is used, and the cell is painted as "Obje
        /// rengi".
        /// </summary>
        private readonly List<Color?> _cikislar = new List<Color?>();

        public KalemTablosuForm(KalemTablosu tablo, List<KeyValuePair<Color, string>> cizimRenkleri)
        {
            Text = "Kalem Tablosu";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(620, 420);
            MinimumSize = new Size(500, 300);

            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Çizim Rengi", Width = 130, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Kullanan Tabakalar", Width = 210, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Kağıttaki Renk (tıklayın)", Width = 150, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            var kalinlikSutunu = new DataGridViewComboBoxColumn
            {
                HeaderText = "Kalınlık",
                Width = 110,
                FlatStyle = FlatStyle.Flat
            };
            kalinlikSutunu.Items.Add(ObjeKalinligi);
            // Zero or negative entries are skipped because the ObjeKalinligi item already stands
            // for "no explicit thickness".
            foreach (double k in KalemTablosu.StandartKalinliklar.Where(k => k > 0))
                kalinlikSutunu.Items.Add(KalinlikMetni(k));
            _tablo.Columns.Add(kalinlikSutunu);

            // Working on a copy keeps the appended rows out of the caller's list.
            var satirlar = cizimRenkleri.ToList();
            // Tabloda olup çizim renkleri arasında bulunmayan renkleri sonuna ekle.
            foreach (var satir in tablo.Satirlar)
            {
                Color renk = Color.FromArgb(satir.Renk);
                // Colours are compared by ARGB value, because Color equality also compares the
                // name, so a named colour would not match the same unnamed value.
                if (!satirlar.Any(r => r.Key.ToArgb() == renk.ToArgb()))
                    satirlar.Add(new KeyValuePair<Color, string>(renk, "(çizimde kullanılmıyor)"));
            }

            foreach (var renk in satirlar)
            {
                var girdi = tablo.Bul(renk.Key);
                _renkler.Add(renk.Key);
                _cikislar.Add(girdi?.Cikis);
                // A stored thickness is snapped to the nearest positive standard value so the
                // combo shows one of its own items. For example, with 0.25 and 0.35 available, a
                // stored 0.32 shows as 0.35.
                double mevcutKalinlik = girdi?.KalinlikMm ?? 0;
                double secili = mevcutKalinlik > 0
                    ? KalemTablosu.StandartKalinliklar.Where(k => k > 0)
                        .OrderBy(k => Math.Abs(k - mevcutKalinlik)).First()
                    : 0;
                // The paper-colour cell is left empty because HucreCiz paints it from _cikislar.
                _tablo.Rows.Add(RenkMetni(renk.Key), renk.Value, "", secili > 0 ? KalinlikMetni(secili) : ObjeKalinligi);
            }

            _tablo.CellPainting += HucreCiz;
            _tablo.CellClick += (s, e) =>
            {
                // Clicks on the header row or on any other column are ignored.
                if (e.RowIndex < 0 || e.ColumnIndex != CikisSutunu) return;
                // The dialog starts from the current output colour, or from the drawing colour
                // when no output has been chosen yet.
                using (var dialog = new ColorDialog
                {
                    FullOpen = true,
                    Color = _cikislar[e.RowIndex] ?? _renkler[e.RowIndex]
                })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        _cikislar[e.RowIndex] = dialog.Color;
                        // The chosen colour lives only in the list, so the row has to be repainted
                        // for the change to appear.
                        _tablo.InvalidateRow(e.RowIndex);
                    }
                }
            };

            var alt = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                AutoSize = true,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(6)
            };
            var tamam = new Button { Text = "Tamam", Size = new Size(85, 28) };
            var iptal = new Button { Text = "İptal", DialogResult = DialogResult.Cancel, Size = new Size(85, 28) };
            var objeyeEsitle = new Button { Text = "Seçililer: Obje Rengi", AutoSize = true };
            var siyaha = new Button { Text = "Seçililer: Siyah", AutoSize = true };
            var sifirla = new Button { Text = "Hepsini Sıfırla", AutoSize = true };

            tamam.Click += (s, e) =>
            {
                // Commits any open combo edit so that TabloyuOku sees the latest selection.
                _tablo.EndEdit();
                // The incoming table's mode is carried over unchanged.
                Tablo = TabloyuOku(tablo.Mod);
                DialogResult = DialogResult.OK;
            };
            // A null colour resets the selected rows to the object's colour.
            objeyeEsitle.Click += (s, e) => SecililereRenk(null);
            siyaha.Click += (s, e) => SecililereRenk(Color.Black);
            sifirla.Click += (s, e) =>
            {
                for (int i = 0; i < _tablo.Rows.Count; i++)
                {
                    _cikislar[i] = null;
                    _tablo.Rows[i].Cells[KalinlikSutunu].Value = ObjeKalinligi;
                }
                _tablo.Invalidate();
            };
            // With right-to-left flow, the first control added (iptal) ends up at the far right.
            alt.Controls.AddRange(new Control[] { iptal, tamam, sifirla, siyaha, objeyeEsitle });

            var aciklama = new Label
            {
                Dock = DockStyle.Top,
                AutoSize = false,
                Height = 36,
                Padding = new Padding(6, 6, 6, 0),
                ForeColor = Color.DimGray,
                Text = "Kalınlık \"Obje kalınlığı\" ise objenin/tabakanın kalınlığı (yoksa varsayılan kalınlık) " +
                       "kullanılır. Siyah-beyaz ve gri tonlama modu Yazdır penceresinden seçilir."
            };

            // The grid is added first so that it is laid out last and fills the space left by the
            // top label and the bottom panel.
            Controls.Add(_tablo);
            Controls.Add(aciklama);
            Controls.Add(alt);
            AcceptButton = tamam;
            CancelButton = iptal;
        }

        /// <summary>
        /// Uses invariant culture with two decimals, so 0.5 becomes "0.50 mm". TabloyuOku strips "
        /// mm" and parses this format back.
        /// </summary>
        private static string KalinlikMetni(double mm) =>
            mm.ToString("0.00", CultureInfo.InvariantCulture) + " mm";

        /// <summary>
        /// Named colours show their name. Any other colour shows its R, G and B values, and alpha
        /// is never shown.
        /// </summary>
        private static string RenkMetni(Color c) =>
            c.IsKnownColor || c.IsNamedColor ? c.Name : $"{c.R}, {c.G}, {c.B}";

        private void SecililereRenk(Color? renk)
        {
            // Because of FullRowSelect, SelectedRows contains every highlighted row.
            foreach (DataGridViewRow row in _tablo.SelectedRows)
                _cikislar[row.Index] = renk;
            _tablo.Invalidate();
        }

        private void HucreCiz(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only the two colour columns are custom-painted. All other cells fall through to
            // default painting.
            if (e.RowIndex < 0 || (e.ColumnIndex != RenkSutunu && e.ColumnIndex != CikisSutunu))
                return;
            e.PaintBackground(e.CellBounds, true);
            Color? renk = e.ColumnIndex == RenkSutunu ? _renkler[e.RowIndex] : _cikislar[e.RowIndex];
            // The swatch is a square inset 4 pixels from the cell's top and left edges, with its
            // side equal to the cell height minus 8.
            var kutu = new Rectangle(e.CellBounds.X + 4, e.CellBounds.Y + 4,
                e.CellBounds.Height - 8, e.CellBounds.Height - 8);
            string metin;
            if (renk.HasValue)
            {
                using (var fircasi = new SolidBrush(renk.Value))
                    e.Graphics.FillRectangle(fircasi, kutu);
                e.Graphics.DrawRectangle(Pens.Gray, kutu);
                metin = RenkMetni(renk.Value);
            }
            else
            {
                metin = "Obje rengi";
                // A zero-width swatch makes the text start 6 pixels from the left edge instead of
                // after a box.
                kutu.Width = 0;
            }
            bool secili = (e.State & DataGridViewElementStates.Selected) != 0;
            TextRenderer.DrawText(e.Graphics, metin, e.CellStyle.Font,
                new Rectangle(kutu.Right + 6, e.CellBounds.Y,
                    e.CellBounds.Width - kutu.Width - 10, e.CellBounds.Height),
                secili ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            // Setting Handled stops the grid from drawing the empty cell text over the swatch.
            e.Handled = true;
        }

        private KalemTablosu TabloyuOku(KalemRenkModu mod)
        {
            var tablo = new KalemTablosu { Mod = mod };
            for (int i = 0; i < _tablo.Rows.Count; i++)
            {
                // A null cell value is treated as the sentinel.
                string secim = _tablo.Rows[i].Cells[KalinlikSutunu].Value as string ?? ObjeKalinligi;
                double kalinlik = 0;
                if (secim != ObjeKalinligi)
                {
                    // If parsing fails, kalinlik stays 0 and the row is treated as using the
                    // object's thickness.
                    double.TryParse(secim.Replace(" mm", ""), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out kalinlik);
                }
                // Rows with neither an output colour nor a thickness are left out, so the new
                // table only holds overrides.
                if (_cikislar[i] == null && kalinlik <= 0)
                    continue;
                tablo.Satirlar.Add(new KalemTablosuSatiri
                {
                    Renk = Color.FromArgb(255, _renkler[i]).ToArgb(),
                    Cikis = _cikislar[i],
                    KalinlikMm = kalinlik
                });
            }
            return tablo;
        }
    }
}
