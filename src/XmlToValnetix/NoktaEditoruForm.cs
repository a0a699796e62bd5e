/*
 * Shows a set of drawing point objects in a virtual-mode grid, lets the user edit, sort, renumber,
 * shift, delete, import/export NCN files and sample elevations from a surface, and writes the
 * results back to the drawing only when OK is pressed. The constructor copies each point into a
 * NoktaKaydi record in _noktalar, which is the grid's only data source: CellValueNeeded reads from
 * it and CellValuePushed writes into it. Every list-changing command first calls EndEdit so a
 * pending cell edit is committed, then calls TabloyuYenile or Invalidate to redraw. Deleted source
 * objects are collected in _silinenler, and TamamButton_Click applies deletions, updates and new
 * objects to the panel in one pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// CAD çizimindeki nokta nesnelerini Excel'e benzer bir tabloda gösterip düzenletir; sıralama,
    /// NCN içe/dışa aktarma, sıralı numara verme ve yüzeyden kot alma sağlar.
    /// </summary>
    [DesignerCategory("Code")]
    public partial class NoktaEditoruForm : OlcekliForm
    {
        /// <summary>
        /// Column indexes used by the cell handlers and the sort; they must match the order in
        /// which the constructor adds the columns.
        /// </summary>
        private const int SiraKolon = 0;
        private const int AdKolon = 1;
        private const int YKolon = 2;
        private const int XKolon = 3;
        private const int ZKolon = 4;
        private const int KodKolon = 5;
        private const int PaftaKolon = 6;
        private const int TabakaKolon = 7;
        private const int YuzeyKotuKolon = 8;
        private const int FarkKolon = 9;

        private readonly CizimPaneli _panel;
        /// <summary>
        /// Working copies of the points; row i of the grid is always _noktalar[i], so reordering
        /// this list reorders the grid.
        /// </summary>
        private readonly List<NoktaKaydi> _noktalar = new List<NoktaKaydi>();
        /// <summary>
        /// Drawing objects behind rows deleted in the editor; they are removed from the panel only
        /// when OK is pressed.
        /// </summary>
        private readonly List<NoktaNesnesi> _silinenler = new List<NoktaNesnesi>();
        /// <summary>
        /// Per-record results of the last surface sampling: index 0 is the surface elevation and
        /// index 1 is Z minus that elevation. Both can be NaN when the point lies outside the
        /// surface.
        /// </summary>
        private readonly Dictionary<NoktaKaydi, double[]> _yuzeyKotlari = new Dictionary<NoktaKaydi, double[]>();
        private readonly Label _durumLabel = new Label { AutoSize = true, Location = new Point(10, 13) };
        private readonly DataGridView _tablo = new DataGridView
        {
            Dock = DockStyle.Fill,
            VirtualMode = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersWidth = 28,
            SelectionMode = DataGridViewSelectionMode.RowHeaderSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };

        private readonly DataGridViewComboBoxColumn _tabakaKolonu;
        /// <summary>
        /// Column and direction of the last sort, -1 meaning none yet; the header click handler
        /// uses them to toggle the direction.
        /// </summary>
        private int _siraliKolon = -1;
        private bool _artanSirali;

        /// <summary>Editörde yeni bir nokta satırı eklendiyse true olur.</summary>
        public bool YeniNoktaEklendi { get; private set; }

        public NoktaEditoruForm(CizimPaneli panel, IEnumerable<NoktaNesnesi> duzenlenecekNoktalar)
        {
            _panel = panel;

            Text = "Nokta Editörü";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(860, 560);
            MinimumSize = new Size(640, 320);
            MinimizeBox = false;
            ShowInTaskbar = false;

            foreach (NoktaNesnesi nokta in duzenlenecekNoktalar)
            {
                // The record's Y takes the object's X and the record's X takes the object's Y;
                // TamamButton_Click swaps them back the same way, so untouched coordinates return
                // unchanged. Null code and sheet become empty strings so the string comparisons
                // and the editor never see null.
                _noktalar.Add(new NoktaKaydi
                {
                    Ad = nokta.NoktaAdi,
                    Y = nokta.X,
                    X = nokta.Y,
                    Z = nokta.Z,
                    Kod = nokta.Kod ?? "",
                    Pafta = nokta.Pafta ?? "",
                    Tabaka = nokta.TabakaAdi,
                    Kaynak = nokta
                });
            }

            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Sıra", ReadOnly = true, FillWeight = 8 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Nokta Adı", FillWeight = 14 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Y", FillWeight = 15 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "X", FillWeight = 15 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Z", FillWeight = 12 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Kod", FillWeight = 12 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Pafta", FillWeight = 10 });
            _tabakaKolonu = new DataGridViewComboBoxColumn
            {
                HeaderText = "Tabaka",
                FillWeight = 14,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton
            };
            _tablo.Columns.Add(_tabakaKolonu);
            _tablo.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = "Yüzey Kotu",
                ReadOnly = true,
                FillWeight = 12,
                Visible = false
            });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = "Fark (Z − Yüzey)",
                ReadOnly = true,
                FillWeight = 12,
                Visible = false
            });
            // Programmatic mode stops the grid from sorting by itself, which it cannot do in
            // virtual mode; clicks are routed to KolonaGoreSirala instead. The row-number column
            // stays unsortable.
            foreach (DataGridViewColumn kolon in _tablo.Columns)
                kolon.SortMode = kolon.Index == SiraKolon ? DataGridViewColumnSortMode.NotSortable : DataGridViewColumnSortMode.Programmatic;

            // A new column starts ascending, and clicking the same column again flips the
            // direction. For example, clicking Y three times gives ascending, then descending,
            // then ascending.
            _tablo.ColumnHeaderMouseClick += (s, e) =>
            {
                if (e.Button == MouseButtons.Left && e.ColumnIndex != SiraKolon)
                    KolonaGoreSirala(e.ColumnIndex, e.ColumnIndex != _siraliKolon || !_artanSirali);
            };
            foreach (int sayiKolonu in new[] { SiraKolon, YKolon, XKolon, ZKolon, YuzeyKotuKolon, FarkKolon })
                _tablo.Columns[sayiKolonu].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

            _tablo.CellValueNeeded += Tablo_CellValueNeeded;
            _tablo.CellValuePushed += Tablo_CellValuePushed;
            // Grid data errors, such as a layer value missing from the combo list, are swallowed
            // instead of raising an exception.
            _tablo.DataError += (s, e) => e.ThrowException = false;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem dosyaMenusu = new ToolStripMenuItem("Dosya");
            dosyaMenusu.DropDownItems.Add("Aç (NCN)...", null, DosyaAc_Click);
            dosyaMenusu.DropDownItems.Add("Kaydet (NCN)...", null, DosyaKaydet_Click);
            ToolStripMenuItem duzenleMenusu = new ToolStripMenuItem("Düzenle");
            duzenleMenusu.DropDownItems.Add("Sırala", null, Sirala_Click);
            duzenleMenusu.DropDownItems.Add("Çift Noktaları Ayıkla", null, CiftNoktalariAyikla_Click);
            duzenleMenusu.DropDownItems.Add("Sıralı Numara Ver...", null, SiraliNumaraVer_Click);
            duzenleMenusu.DropDownItems.Add("Kolon İşlemleri...", null, KolonIslemleri_Click);
            duzenleMenusu.DropDownItems.Add("Sil", null, Sil_Click);
            menu.Items.Add(dosyaMenusu);
            menu.Items.Add(duzenleMenusu);
            menu.Items.Add(new ToolStripMenuItem("Yüzeyden Kot Al...", null, YuzeydenKotAl_Click));

            Button tamamButton = new Button { Text = "Tamam", Size = new Size(90, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            Button iptalButton = new Button { Text = "İptal", Size = new Size(90, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            Panel altPanel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            tamamButton.Location = new Point(altPanel.Width - 196, 7);
            iptalButton.Location = new Point(altPanel.Width - 100, 7);
            altPanel.Controls.Add(_durumLabel);
            altPanel.Controls.Add(tamamButton);
            altPanel.Controls.Add(iptalButton);
            tamamButton.Click += TamamButton_Click;
            CancelButton = iptalButton;

            // WinForms docks controls in reverse order of addition, so the menu takes the top, the
            // button panel takes the bottom, and the grid fills the space left between them.
            Controls.Add(_tablo);
            Controls.Add(altPanel);
            Controls.Add(menu);
            MainMenuStrip = menu;

            TabloyuYenile();
        }

        /// <summary>
        /// Formats with three decimals and a dot separator, independent of the user's culture;
        /// 12.3456 becomes "12.346".
        /// </summary>
        private static string Sayi(double deger) => deger.ToString("0.000", CultureInfo.InvariantCulture);

        /// <summary>Tabaka açılır listesini ve grid satır sayısını günceller.</summary>
        private void TabloyuYenile()
        {
            // The combo list is the panel's layers (or only the active layer if there are none),
            // plus any layer names used by records but not yet on the panel, so every cell value
            // has a matching item.
            List<string> tabakaAdlari = new List<string>(_panel.Tabakalar.Select(t => t.Ad));
            if (tabakaAdlari.Count == 0)
                tabakaAdlari.Add(_panel.AktifTabaka.Ad);
            foreach (string ad in _noktalar.Select(n => n.Tabaka).Distinct())
            {
                if (!string.IsNullOrEmpty(ad) && !tabakaAdlari.Contains(ad))
                    tabakaAdlari.Add(ad);
            }
            _tabakaKolonu.Items.Clear();
            _tabakaKolonu.Items.AddRange(tabakaAdlari.Cast<object>().ToArray());
            // Records with no layer are assigned the active layer so the layer cell is never
            // empty.
            foreach (NoktaKaydi nokta in _noktalar)
            {
                if (string.IsNullOrEmpty(nokta.Tabaka))
                    nokta.Tabaka = _panel.AktifTabaka.Ad;
            }
            // In virtual mode the row count is the only link between the grid and the list;
            // Invalidate makes visible cells ask for their values again.
            _tablo.RowCount = _noktalar.Count;
            _tablo.Invalidate();
            _durumLabel.Text = _noktalar.Count + " nokta";
        }

        private void Tablo_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _noktalar.Count)
                return;
            NoktaKaydi nokta = _noktalar[e.RowIndex];
            switch (e.ColumnIndex)
            {
                // The row number is derived from the position, so it follows whatever order the
                // last sort left.
                case SiraKolon: e.Value = e.RowIndex + 1; break;
                case AdKolon: e.Value = nokta.Ad; break;
                case YKolon: e.Value = Sayi(nokta.Y); break;
                case XKolon: e.Value = Sayi(nokta.X); break;
                case ZKolon: e.Value = Sayi(nokta.Z); break;
                case KodKolon: e.Value = nokta.Kod; break;
                case PaftaKolon: e.Value = nokta.Pafta; break;
                case TabakaKolon: e.Value = nokta.Tabaka; break;
                case YuzeyKotuKolon:
                case FarkKolon:
                    // Yüzeyin dışında kalan noktanın kotu (NaN) boş gösterilir.
                    if (_yuzeyKotlari.TryGetValue(nokta, out double[] kotlar) && !double.IsNaN(kotlar[e.ColumnIndex == YuzeyKotuKolon ? 0 : 1]))
                        e.Value = Sayi(kotlar[e.ColumnIndex == YuzeyKotuKolon ? 0 : 1]);
                    else
                        e.Value = "";
                    break;
            }
        }

        private void Tablo_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _noktalar.Count)
                return;
            NoktaKaydi nokta = _noktalar[e.RowIndex];
            // Read-only columns never push values, so only editable columns are handled below.
            string deger = Convert.ToString(e.Value)?.Trim() ?? "";
            switch (e.ColumnIndex)
            {
                case AdKolon:
                    // An empty name is ignored and the old name kept; the layer column below
                    // follows the same rule.
                    if (deger != "")
                        nokta.Ad = deger;
                    break;
                case YKolon:
                    // Text that NcnDosyasi.SayiOku cannot parse leaves the coordinate unchanged
                    // instead of raising an error.
                    if (NcnDosyasi.SayiOku(deger, out double y)) nokta.Y = y;
                    break;
                case XKolon:
                    if (NcnDosyasi.SayiOku(deger, out double x)) nokta.X = x;
                    break;
                case ZKolon:
                    if (NcnDosyasi.SayiOku(deger, out double z)) nokta.Z = z;
                    break;
                case KodKolon:
                    // Code and sheet accept empty text, unlike name and layer.
                    nokta.Kod = deger;
                    break;
                case PaftaKolon:
                    nokta.Pafta = deger;
                    break;
                case TabakaKolon:
                    if (deger != "")
                        nokta.Tabaka = deger;
                    break;
            }
        }

        private void DosyaAc_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Title = "NCN Dosyası Seçin", Filter = "NCN (*.ncn)|*.ncn|Tüm dosyalar (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                List<NoktaKaydi> okunan;
                try
                {
                    okunan = NcnDosyasi.Oku(dialog.FileName);
                }
                catch (Exception hata)
                {
                    MessageBox.Show("NCN dosyası okunamadı: " + hata.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (okunan.Count == 0)
                {
                    MessageBox.Show("Dosyada nokta bulunamadı.", "Nokta Editörü", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // Imported points are appended after the existing rows rather than replacing them.
                _tablo.EndEdit();
                _noktalar.AddRange(okunan);
                TabloyuYenile();
            }
        }

        private void DosyaKaydet_Click(object sender, EventArgs e)
        {
            _tablo.EndEdit();
            using (SaveFileDialog dialog = new SaveFileDialog { Title = "NCN Olarak Kaydet", Filter = "NCN (*.ncn)|*.ncn", FileName = "noktalar.ncn" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    NcnDosyasi.Yaz(_noktalar, dialog.FileName);
                }
                catch (Exception hata)
                {
                    MessageBox.Show("NCN dosyası kaydedilemedi: " + hata.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private static int AdKarsilastir(string a, string b)
        {
            // NumberStyles.None accepts only plain digits, so "-5", " 5" and digit strings too
            // large for a long are treated as text.
            bool sayi1 = long.TryParse(a, NumberStyles.None, CultureInfo.InvariantCulture, out long s1);
            bool sayi2 = long.TryParse(b, NumberStyles.None, CultureInfo.InvariantCulture, out long s2);
            // Two numeric names compare by value, so "2" sorts before "10". A numeric name sorts
            // before a non-numeric one, so "10" comes before "A1". Otherwise names compare as
            // ordinal text, ignoring case.
            if (sayi1 && sayi2)
                return s1.CompareTo(s2);
            if (sayi1 != sayi2)
                return sayi1 ? -1 : 1;
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private void Sirala_Click(object sender, EventArgs e) => KolonaGoreSirala(AdKolon, true);

        private void KolonaGoreSirala(int kolon, bool artan)
        {
            _tablo.EndEdit();
            Comparison<NoktaKaydi> karsilastir;
            switch (kolon)
            {
                case AdKolon:
                    karsilastir = (a, b) => AdKarsilastir(a.Ad, b.Ad);
                    break;
                case YKolon:
                    karsilastir = (a, b) => a.Y.CompareTo(b.Y);
                    break;
                case XKolon:
                    karsilastir = (a, b) => a.X.CompareTo(b.X);
                    break;
                case ZKolon:
                    karsilastir = (a, b) => a.Z.CompareTo(b.Z);
                    break;
                case KodKolon:
                    karsilastir = (a, b) => string.Compare(a.Kod, b.Kod, StringComparison.OrdinalIgnoreCase);
                    break;
                case PaftaKolon:
                    karsilastir = (a, b) => string.Compare(a.Pafta, b.Pafta, StringComparison.OrdinalIgnoreCase);
                    break;
                case TabakaKolon:
                    karsilastir = (a, b) => string.Compare(a.Tabaka, b.Tabaka, StringComparison.OrdinalIgnoreCase);
                    break;
                case YuzeyKotuKolon:
                case FarkKolon:
                    int i = kolon == YuzeyKotuKolon ? 0 : 1;
                    int nanYonu = artan ? 1 : -1;
                    // A record that has never been sampled counts as NaN, like a point outside the
                    // surface.
                    double Deger(NoktaKaydi n) => _yuzeyKotlari.TryGetValue(n, out double[] kotlar) ? kotlar[i] : double.NaN;
                    karsilastir = (a, b) =>
                    {
                        double da = Deger(a);
                        double db = Deger(b);
                        bool nanA = double.IsNaN(da), nanB = double.IsNaN(db);
                        // nanYonu is multiplied again by yon below, so the two signs cancel and
                        // NaN rows end up last in both directions. For a descending sort with only
                        // a NaN: (1 × -1) × -1 = 1, so the NaN row goes after b.
                        if (nanA || nanB)
                            return nanA == nanB ? 0 : (nanA ? 1 : -1) * nanYonu;
                        return da.CompareTo(db);
                    };
                    break;
                default:
                    return;
            }
            int yon = artan ? 1 : -1;

            // Each record is paired with its current position, and ties fall back to that
            // position. This makes the sort stable even though List.Sort is not, so equal keys
            // keep their previous relative order.
            List<KeyValuePair<NoktaKaydi, int>> sirali = _noktalar.Select((nokta, sira) => new KeyValuePair<NoktaKaydi, int>(nokta, sira)).ToList();
            sirali.Sort((a, b) =>
            {
                int sonuc = yon * karsilastir(a.Key, b.Key);
                return sonuc != 0 ? sonuc : a.Value.CompareTo(b.Value);
            });
            _noktalar.Clear();
            _noktalar.AddRange(sirali.Select(k => k.Key));

            _siraliKolon = kolon;
            _artanSirali = artan;
            // Only the clicked column shows a sort arrow; the arrows on all other sortable columns
            // are cleared.
            foreach (DataGridViewColumn sutun in _tablo.Columns)
            {
                if (sutun.SortMode != DataGridViewColumnSortMode.NotSortable)
                    sutun.HeaderCell.SortGlyphDirection = sutun.Index != kolon ? SortOrder.None : (artan ? SortOrder.Ascending : SortOrder.Descending);
            }
            _tablo.ClearSelection();
            TabloyuYenile();
        }

        private void CiftNoktalariAyikla_Click(object sender, EventArgs e)
        {
            _tablo.EndEdit();
            HashSet<string> gorulenler = new HashSet<string>();
            int sayac = 0;
            foreach (NoktaKaydi nokta in _noktalar)
            {
                // The key is Y and X rounded to three decimals, so points closer than about a
                // millimetre in both axes are treated as duplicates. Z is ignored.
                string anahtar = Math.Round(nokta.Y, 3).ToString("R", CultureInfo.InvariantCulture) + "|"
                    + Math.Round(nokta.X, 3).ToString("R", CultureInfo.InvariantCulture);
                // The first occurrence in the current row order keeps its name, so sorting
                // beforehand decides which copy stays unmarked.
                if (gorulenler.Add(anahtar))
                    continue;
                // Names that already start with Z are not prefixed again, but they are still
                // counted as duplicates.
                if (!nokta.Ad.StartsWith("Z", StringComparison.Ordinal))
                    nokta.Ad = "Z" + nokta.Ad;
                sayac++;
            }
            _tablo.Invalidate();
            MessageBox.Show(sayac == 0 ? "Koordinatı aynı olan nokta bulunamadı." : sayac + " çift noktanın adının başına Z eklendi.",
                "Çift Noktaları Ayıkla", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void SiraliNumaraVer_Click(object sender, EventArgs e)
        {
            _tablo.EndEdit();
            double[] degerler = SayilariSor("Sıralı Numara Ver", new[] { "Başlangıç numarası:" }, new[] { 1d });
            if (degerler == null)
                return;
            // The start is rounded to a whole number and names are assigned in the current row
            // order; a start of 100 gives 100, 101, 102 and so on.
            long sonraki = (long)Math.Round(degerler[0]);
            foreach (NoktaKaydi nokta in _noktalar)
                nokta.Ad = (sonraki++).ToString(CultureInfo.InvariantCulture);
            _tablo.Invalidate();
        }

        private void KolonIslemleri_Click(object sender, EventArgs e)
        {
            _tablo.EndEdit();
            // The defaults are three zeros, so confirming without typing leaves the coordinates
            // unchanged.
            double[] degerler = SayilariSor("Kolon İşlemleri - Öteleme", new[] { "Y'ye eklenecek:", "X'e eklenecek:", "Z'ye eklenecek:" }, new double[3]);
            if (degerler == null)
                return;
            foreach (NoktaKaydi nokta in _noktalar)
            {
                nokta.Y += degerler[0];
                nokta.X += degerler[1];
                nokta.Z += degerler[2];
            }
            _tablo.Invalidate();
        }

        private void Sil_Click(object sender, EventArgs e)
        {
            _tablo.EndEdit();
            // Selected rows are used first; if no row is selected, the row of the current cell is
            // deleted. Only deletions of more than one row ask for confirmation.
            List<int> silinecekler = _tablo.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).ToList();
            if (silinecekler.Count == 0 && _tablo.CurrentCell != null)
                silinecekler.Add(_tablo.CurrentCell.RowIndex);
            if (silinecekler.Count == 0)
                return;
            if (silinecekler.Count > 1 && MessageBox.Show(silinecekler.Count + " nokta silinsin mi?", "Sil",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // Rows are removed from the highest index down so each removal does not shift the
            // indexes still waiting to be removed.
            foreach (int sira in silinecekler.OrderByDescending(s => s))
            {
                // Only rows that came from the drawing have an object to delete later; new rows
                // are simply dropped.
                if (_noktalar[sira].Kaynak != null)
                    _silinenler.Add(_noktalar[sira].Kaynak);
                _noktalar.RemoveAt(sira);
            }
            _tablo.ClearSelection();
            TabloyuYenile();
        }

        private void YuzeydenKotAl_Click(object sender, EventArgs e)
        {
            _tablo.EndEdit();
            // Only surfaces with no HacimKaynagi and at least three triangles are offered.
            List<YuzeyNesnesi> yuzeyler = _panel.Nesneler.OfType<YuzeyNesnesi>().Where(y => y.HacimKaynagi == null && y.Ucgenler.Count >= 3).ToList();
            if (yuzeyler.Count == 0)
            {
                MessageBox.Show("Çizimde üçgenli yüzey yok.", "Yüzeyden Kot Al", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (_noktalar.Count == 0)
                return;

            YuzeyNesnesi kullanilacak;
            bool zYazilsin;
            using (OlcekliForm dlg = new OlcekliForm
            {
                Text = "Yüzeyden Kot Al",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(340, 124)
            })
            {
                dlg.Controls.Add(new Label { Text = "Yüzey:", Location = new Point(12, 17), AutoSize = true });
                ComboBox yuzeyListesi = new ComboBox
                {
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Location = new Point(70, 14),
                    Size = new Size(258, 21)
                };
                foreach (YuzeyNesnesi yuzey in yuzeyler)
                    yuzeyListesi.Items.Add(string.IsNullOrEmpty(yuzey.Ad) ? "(adsız yüzey)" : yuzey.Ad);
                yuzeyListesi.SelectedIndex = 0;
                CheckBox zYaz = new CheckBox { Text = "Hesaplanan kotları Z kolonuna yaz", Location = new Point(12, 48), AutoSize = true };
                Button tamam = new Button { Text = "Tamam", Location = new Point(172, 86), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(253, 86), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                dlg.Controls.AddRange(new Control[] { yuzeyListesi, zYaz, tamam, iptal });
                dlg.AcceptButton = tamam;
                dlg.CancelButton = iptal;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                // The combo lists the surfaces in the same order as yuzeyler, so its selected
                // index picks the surface directly.
                kullanilacak = yuzeyler[yuzeyListesi.SelectedIndex];
                zYazilsin = zYaz.Checked;
            }

            // Results from an earlier sampling are discarded before the new surface is applied.
            _yuzeyKotlari.Clear();
            int yuzeyDisinda = 0;
            Cursor.Current = Cursors.WaitCursor;
            foreach (NoktaKaydi nokta in _noktalar)
            {
                // The record's Y and X are passed in the same order as the record holds them; NaN
                // means the point lies outside the surface.
                double kot = kullanilacak.UcgenKotu(nokta.Y, nokta.X);
                // The difference is computed before Z is overwritten, which is why the header says
                // "Eski Z" when writing is on. For example, with Z 105.2 and a surface elevation
                // of 104.9, the difference is 0.300 and Z becomes 104.9. Points outside the
                // surface keep their Z.
                _yuzeyKotlari[nokta] = new[] { kot, nokta.Z - kot };
                if (double.IsNaN(kot))
                    yuzeyDisinda++;
                else if (zYazilsin)
                    nokta.Z = kot;
            }
            Cursor.Current = Cursors.Default;

            string yuzeyAdi = string.IsNullOrEmpty(kullanilacak.Ad) ? "yüzey" : kullanilacak.Ad;
            _tablo.Columns[YuzeyKotuKolon].HeaderText = "Yüzey Kotu (" + yuzeyAdi + ")";
            _tablo.Columns[FarkKolon].HeaderText = zYazilsin ? "Fark (Eski Z − Yüzey)" : "Fark (Z − Yüzey)";
            _tablo.Columns[YuzeyKotuKolon].Visible = true;
            _tablo.Columns[FarkKolon].Visible = true;
            TabloyuYenile();
            // This is set after TabloyuYenile, because TabloyuYenile resets the label to the plain
            // point count.
            _durumLabel.Text = _noktalar.Count + " nokta; " + (_noktalar.Count - yuzeyDisinda) + " noktanın kotu \"" + yuzeyAdi + "\" yüzeyinden alındı"
                + (yuzeyDisinda > 0 ? ", " + yuzeyDisinda + " nokta yüzeyin dışında" : "") + (zYazilsin ? " (Z'ye yazıldı)." : ".");
        }

        /// <summary>Birden çok sayısal girdi için küçük bir diyalog; iptalde null döner.</summary>
        private double[] SayilariSor(string baslik, string[] etiketler, double[] varsayilanlar)
        {
            // varsayilanlar must have at least as many entries as etiketler, since each text box
            // takes its default from the same index.
            using (OlcekliForm dlg = new OlcekliForm
            {
                Text = baslik,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(300, 20 + etiketler.Length * 30 + 44)
            })
            {
                List<TextBox> kutular = new List<TextBox>();
                for (int i = 0; i < etiketler.Length; i++)
                {
                    dlg.Controls.Add(new Label { Text = etiketler[i], Location = new Point(12, 17 + i * 30), AutoSize = true });
                    TextBox kutu = new TextBox { Text = varsayilanlar[i].ToString("0.###", CultureInfo.InvariantCulture), Location = new Point(150, 14 + i * 30), Size = new Size(138, 20) };
                    dlg.Controls.Add(kutu);
                    kutular.Add(kutu);
                }
                int dugmeY = 24 + etiketler.Length * 30;
                // The OK button has no DialogResult of its own, so the dialog closes only after
                // every box parses. If one fails, a warning is shown, focus moves to that box and
                // the dialog stays open.
                Button tamam = new Button { Text = "Tamam", Location = new Point(132, dugmeY), Size = new Size(75, 26) };
                Button iptal = new Button { Text = "İptal", Location = new Point(213, dugmeY), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                double[] sonuc = null;
                tamam.Click += (s, e) =>
                {
                    double[] degerler = new double[kutular.Count];
                    for (int i = 0; i < kutular.Count; i++)
                    {
                        if (!NcnDosyasi.SayiOku(kutular[i].Text, out degerler[i]))
                        {
                            MessageBox.Show("Lütfen geçerli bir sayı girin.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            kutular[i].Focus();
                            return;
                        }
                    }
                    sonuc = degerler;
                    dlg.DialogResult = DialogResult.OK;
                };
                dlg.Controls.Add(tamam);
                dlg.Controls.Add(iptal);
                dlg.AcceptButton = tamam;
                dlg.CancelButton = iptal;
                // Cancel or closing the window returns null; sonuc is set only in the same click
                // that sets OK.
                return dlg.ShowDialog(this) == DialogResult.OK ? sonuc : null;
            }
        }

        private void TamamButton_Click(object sender, EventArgs e)
        {
            _tablo.EndEdit();
            // Deletions are applied first, then every remaining record is written back to its own
            // object, or to a new object added to the panel if it has none.
            foreach (NoktaNesnesi silinen in _silinenler)
                _panel.Nesneler.Remove(silinen);
            foreach (NoktaKaydi nokta in _noktalar)
            {
                NoktaNesnesi hedef = nokta.Kaynak;
                if (hedef == null)
                {
                    hedef = new NoktaNesnesi();
                    _panel.Nesneler.Add(hedef);
                    YeniNoktaEklendi = true;
                }
                hedef.NoktaAdi = nokta.Ad;
                // This reverses the X/Y swap done in the constructor.
                hedef.X = nokta.Y;
                hedef.Y = nokta.X;
                hedef.Z = nokta.Z;
                hedef.Kod = nokta.Kod;
                hedef.Pafta = nokta.Pafta;
                // The layer is looked up by name and added to the panel if it does not exist yet.
                hedef.Tabaka = _panel.TabakaBulVeyaEkle(nokta.Tabaka, System.Drawing.Color.Black, true, false);
            }
            // TabakalarDegisti is called once after all points are written, and setting
            // DialogResult closes the editor with OK.
            _panel.TabakalarDegisti();
            DialogResult = DialogResult.OK;
        }
    }
}
