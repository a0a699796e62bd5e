/*
 * Three dialogs built on OlcekliForm. OtomatikGuzergahForm picks a design-criteria set and a
 * speed, and lets a property grid edit the OtomatikGuzergahAyari passed in; that object can be
 * pre-filled from the set's row for the speed. BenzerSecimAyarlariForm edits a copy of the current
 * similar-selection settings and writes it back and saves it only on OK. TabakaAyarlariForm edits
 * the drawing panel's layers in place through a grid. After each change it rebuilds the grid from
 * the panel and notifies the panel through TabakalarDegisti.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Otomatik güzergah uydurma penceresi: tasarım kriter seti ve hız seçilir,
    /// "Kriterlerden Al" ile ayar ızgarası seçilen hız satırından doldurulur.
    /// </summary>
    [DesignerCategory("Code")]
    public class OtomatikGuzergahForm : OlcekliForm
    {
        /// <summary>
        /// Combo box indexes equal list indexes, because the items are added in list order.
        /// </summary>
        private readonly List<TasarimKriterleri> _setler;
        /// <summary>
        /// The caller's object, edited in place by the grid and by KriterleriAl; grid edits are not
        /// rolled back when the dialog is cancelled.
        /// </summary>
        private readonly OtomatikGuzergahAyari _ayar;
        private readonly ComboBox _setKutusu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly TextBox _hizKutusu = new TextBox { Width = 60, TextAlign = HorizontalAlignment.Right };
        private readonly Label _bilgi = new Label { AutoSize = true, ForeColor = SystemColors.GrayText, Margin = new Padding(6, 6, 0, 0) };
        private readonly PropertyGrid _izgara = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.Categorized };

        public OtomatikGuzergahForm(IEnumerable<CizimStili> stiller, GuzergahNesnesi guzergah, OtomatikGuzergahAyari ayar)
        {
            _ayar = ayar;
            // Only TasarimKriterleri styles are kept; if none are given, the ready-made sets from
            // HazirStiller are used instead.
            _setler = (stiller ?? Enumerable.Empty<CizimStili>()).OfType<TasarimKriterleri>().ToList();
            if (_setler.Count == 0)
                _setler = new TasarimKriterleri().HazirStiller().OfType<TasarimKriterleri>().ToList();

            Text = "Otomatik Güzergah";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 520);
            MinimumSize = new Size(420, 400);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            var aciklama = new Label
            {
                Dock = DockStyle.Top, Height = 48, Padding = new Padding(8, 8, 8, 0),
                Text = "Patlatılmış güzergahta (uzun doğrular, kısa kirişli kurp/spiraller) someler doğrulardan, R ve spiraller kirişlerden bulunur. Sık noktalı izde yarıçap ve spiraller ize en iyi oturacak şekilde kriterler içinde aranır."
            };
            var ustSatir = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 62, Padding = new Padding(6, 4, 0, 0) };
            ustSatir.Controls.Add(new Label { Text = "Tasarım kriterleri:", AutoSize = true, Margin = new Padding(3, 6, 2, 0) });
            ustSatir.Controls.Add(_setKutusu);
            ustSatir.Controls.Add(new Label { Text = "Hız (km/sa):", AutoSize = true, Margin = new Padding(8, 6, 2, 0) });
            ustSatir.Controls.Add(_hizKutusu);
            var kriterBtn = new Button { Text = "Kriterlerden Al", AutoSize = true, Margin = new Padding(8, 2, 0, 0) };
            kriterBtn.Click += (s, e) => KriterleriAl(true);
            ustSatir.Controls.Add(kriterBtn);
            ustSatir.SetFlowBreak(kriterBtn, true);
            ustSatir.Controls.Add(_bilgi);

            _setKutusu.Items.AddRange(_setler.Select(k => (object)k.Ad).ToArray());
            // The route's set is matched by name, ignoring case; FindIndex gives -1 when there is
            // no match, and the Math.Max below turns that into the first set.
            var onSecili = guzergah?.Kriterler != null
                ? _setler.FindIndex(k => string.Equals(k.Ad, guzergah.Kriterler.Ad, StringComparison.OrdinalIgnoreCase))
                : -1;
            _setKutusu.SelectedIndex = _setler.Count == 0 ? -1 : Math.Max(0, onSecili);
            // With no route, or a speed of 0 or less, 100 km/h is proposed; "0.##" shows 80.5 as
            // "80.5" and 100 as "100".
            var hiz = guzergah != null && guzergah.TasarimHizi > 0 ? guzergah.TasarimHizi : 100;
            _hizKutusu.Text = hiz.ToString("0.##", CultureInfo.InvariantCulture);
            _izgara.SelectedObject = _ayar;

            var alt = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(0, 6, 6, 0)
            };
            var iptal = new Button { Text = "İptal", Size = new Size(80, 26), DialogResult = DialogResult.Cancel };
            var tamam = new Button { Text = "Uydur", Size = new Size(80, 26), DialogResult = DialogResult.OK };
            alt.Controls.Add(iptal);
            alt.Controls.Add(tamam);
            AcceptButton = tamam;
            CancelButton = iptal;

            // Docked controls are laid out from the last added backwards: alt takes the bottom,
            // aciklama the top and ustSatir the strip under it, and the grid, added first, fills
            // what is left.
            Controls.Add(_izgara);
            Controls.Add(ustSatir);
            Controls.Add(aciklama);
            Controls.Add(alt);
            // Shows the speed row in the info line when the form opens, without overwriting the
            // grid values.
            KriterleriAl(false);
        }

        /// <summary>
        /// Seçili kriter setinin hız satırını bilgi satırına yazar; istenirse
        /// ayar ızgarasını da bu satırdan doldurur.
        /// </summary>
        private void KriterleriAl(bool doldur)
        {
            string S(double d) => d.ToString("0.##", CultureInfo.InvariantCulture);
            // Called only from the constructor and the button, so changing the combo or speed text
            // does not update the info line until the button is pressed.
            var set = _setKutusu.SelectedIndex >= 0 ? _setler[_setKutusu.SelectedIndex] : null;
            // The speed goes through SayiOku, so "80,5" is accepted. No selection, unparsable text
            // or a speed of 0 or less clears the info line, and only a button press shows the
            // message.
            if (set == null || !NcnDosyasi.SayiOku(_hizKutusu.Text, out var hiz) || hiz <= 0)
            {
                _bilgi.Text = "";
                if (doldur) MessageBox.Show("Bir kriter seti seçip geçerli bir hız girin.", Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            var satir = set.Satir(hiz);
            // A null row from Satir is shown as a message in the info line and leaves the grid
            // untouched.
            if (satir == null) { _bilgi.Text = "Sette satır yok."; return; }
            _bilgi.Text = S(satir.Hiz) + " km/sa satırı: R ≥ " + S(satir.EnKucukYaricap) + " m, spiral ≥ "
                + S(satir.EnKucukSpiral) + " m, ara doğru ≥ " + S(satir.EnKucukDogru) + " m, spiral gereken R < "
                + S(satir.SpiralsizYaricap) + " m";
            if (!doldur) return;
            _ayar.KriterdenAl(satir);
            // The grid does not notice changes made to _ayar outside it, so it must be refreshed
            // after KriterdenAl.
            _izgara.Refresh();
        }
    }

    /// <summary>
    /// "Benzerlerini Seç" için seçilen objelerle aynı olması gereken
    /// özellikleri (tabaka, renk, çizgi tipi, kalınlık, stil, blok adı) ayarlar.
    /// </summary>
    [DesignerCategory("Code")]
    public class BenzerSecimAyarlariForm : OlcekliForm
    {
        public BenzerSecimAyarlariForm()
        {
            Text = "Benzerlerini Seç Ayarları";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 268);

            Controls.Add(new Label { Text = "Seçilen objelerle aynı olması gerekenler:", AutoSize = true, Location = new Point(12, 12) });
            // Works on a copy, so closing with İptal leaves Gecerli as it was.
            var ayar = XmlToValnetix.Cizim.BenzerSecimAyari.Gecerli.Kopyala();
            int y = 38;
            // Stacks each checkbox 26 px below the previous one, starting at y 38; the seven boxes
            // end at y 194, above the buttons at y 230.
            CheckBox Ekle(string metin, bool deger, bool etkin = true)
            {
                var kutu = new CheckBox { Text = metin, Checked = deger, Enabled = etkin, AutoSize = true, Location = new Point(20, y) };
                Controls.Add(kutu);
                y += 26;
                return kutu;
            }
            // A disabled, always-checked box showing that the object type is always compared; its
            // state is never read.
            Ekle("Obje tipi (her zaman)", true, false);
            var tabaka = Ekle("Tabaka", ayar.Tabaka);
            var renk = Ekle("Renk", ayar.Renk);
            var cizgiTipi = Ekle("Çizgi tipi", ayar.CizgiTipi);
            var kalinlik = Ekle("Çizgi kalınlığı", ayar.CizgiKalinligi);
            var stil = Ekle("Obje stili (nokta, güzergah, etiket stili...)", ayar.Stil);
            var ad = Ekle("Blok adı", ayar.Ad);

            var tamam = new Button { Text = "Tamam", Size = new Size(80, 26), Location = new Point(124, ClientSize.Height - 38), DialogResult = DialogResult.OK };
            var iptal = new Button { Text = "İptal", Size = new Size(80, 26), Location = new Point(210, ClientSize.Height - 38), DialogResult = DialogResult.Cancel };
            Controls.Add(tamam);
            Controls.Add(iptal);
            AcceptButton = tamam;
            CancelButton = iptal;
            // Only the OK click copies every box into the copy and calls Kaydet on it; İptal and
            // closing the window skip this.
            tamam.Click += (s, e) =>
            {
                ayar.Tabaka = tabaka.Checked;
                ayar.Renk = renk.Checked;
                ayar.CizgiTipi = cizgiTipi.Checked;
                ayar.CizgiKalinligi = kalinlik.Checked;
                ayar.Stil = stil.Checked;
                ayar.Ad = ad.Checked;
                ayar.Kaydet();
            };
        }
    }

    /// <summary>
    /// Tabaka listesini aktif/ad/görünür/kilitli/renk/obje adedi kolonlarıyla
    /// gösterir ve düzenler: aktif tabaka seçimi, renk değiştirme, yeni/sil
    /// tabaka, tümünü açma/kapatma.
    /// </summary>
    [DesignerCategory("Code")]
    public class TabakaAyarlariForm : OlcekliForm
    {
        /// <summary>
        /// Column indexes; they must follow the order in which the columns are added in the
        /// constructor.
        /// </summary>
        private const int AktifKolon = 0, AdKolon = 1, GorunurKolon = 2, KilitliKolon = 3, RenkKolon = 4, ObjeKolon = 5;

        private readonly CizimPaneli _panel;
        /// <summary>
        /// True while Doldur rebuilds the rows, so Tablo_CellValueChanged ignores values set by the
        /// rebuild instead of the user.
        /// </summary>
        private bool _dolduruluyor;
        private readonly DataGridView _tablo = new DataGridView
        {
            Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false, RowHeadersVisible = false, MultiSelect = false,
            SelectionMode = DataGridViewSelectionMode.CellSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };

        public TabakaAyarlariForm(CizimPaneli panel)
        {
            _panel = panel;
            Text = "Tabaka Ayarları";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 420);
            MinimumSize = new Size(460, 260);
            MinimizeBox = false;
            ShowInTaskbar = false;

            _tablo.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Aktif", FillWeight = 12 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Tabaka", FillWeight = 40 });
            _tablo.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Görünür", FillWeight = 14 });
            _tablo.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Kilitli", FillWeight = 12 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Renk", ReadOnly = true, FillWeight = 12 });
            _tablo.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Obje", ReadOnly = true, FillWeight = 10 });
            foreach (DataGridViewColumn sutun in _tablo.Columns)
                sutun.SortMode = DataGridViewColumnSortMode.NotSortable;
            _tablo.Columns[ObjeKolon].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

            // Onay kutusu kolonları tıklanır tıklanmaz işlensin.
            _tablo.CurrentCellDirtyStateChanged += (s, e) =>
            {
                // Without this commit a checkbox change stays pending, and CellValueChanged fires
                // only when the cell loses focus.
                if (_tablo.IsCurrentCellDirty && _tablo.CurrentCell is DataGridViewCheckBoxCell)
                    _tablo.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _tablo.CellValueChanged += Tablo_CellValueChanged;
            _tablo.CellClick += Tablo_CellClick;

            var altPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(6, 6, 6, 0) };
            Button DugmeEkle(string metin, EventHandler tiklama)
            {
                var dugme = new Button { Text = metin, Size = new Size(96, 26) };
                dugme.Click += tiklama;
                altPanel.Controls.Add(dugme);
                return dugme;
            }
            DugmeEkle("Yeni Tabaka", YeniTabaka_Click);
            DugmeEkle("Sil", Sil_Click);
            DugmeEkle("Tümünü Aç", (s, e) => TumununGorunurlugunuAyarla(true));
            DugmeEkle("Tümünü Kapat", (s, e) => TumununGorunurlugunuAyarla(false));
            var kapat = DugmeEkle("Kapat", (s, e) => Close());
            CancelButton = kapat;

            Controls.Add(_tablo);
            Controls.Add(altPanel);
            Doldur();
        }

        /// <summary>
        /// Each row's Tag holds its Tabaka, set in Doldur, so handlers act on that reference rather
        /// than on the row's position.
        /// </summary>
        private Tabaka SatirTabakasi(int satir) => (Tabaka)_tablo.Rows[satir].Tag;

        private void Doldur()
        {
            _dolduruluyor = true;
            // Restores the current row after the rebuild, clamped to the new count: with the
            // fourth of four rows current and one layer deleted, index min(3, 2) = 2 is chosen;
            // with no current cell, row 0 is used.
            int seciliSatir = _tablo.CurrentCell?.RowIndex ?? 0;
            _tablo.Rows.Clear();
            foreach (var tabaka in _panel.Tabakalar)
            {
                // Counts objects for each layer by scanning every object in the panel.
                int objeAdet = _panel.Nesneler.Count(n => n.Tabaka == tabaka);
                var satir = _tablo.Rows[_tablo.Rows.Add(tabaka == _panel.AktifTabaka, tabaka.Ad, tabaka.Gorunur, tabaka.Kilitli, "", objeAdet)];
                satir.Tag = tabaka;
                // The colour cell holds empty text and shows the layer colour as its background,
                // also while selected.
                satir.Cells[RenkKolon].Style.BackColor = tabaka.Renk;
                satir.Cells[RenkKolon].Style.SelectionBackColor = tabaka.Renk;
            }
            if (_tablo.Rows.Count > 0)
                _tablo.CurrentCell = _tablo.Rows[Math.Min(seciliSatir, _tablo.Rows.Count - 1)].Cells[AdKolon];
            _dolduruluyor = false;
        }

        private void Uygula() => _panel.TabakalarDegisti();

        private void Tablo_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Events for the header row (RowIndex -1) and changes made during a rebuild are
            // ignored.
            if (_dolduruluyor || e.RowIndex < 0) return;
            var tabaka = SatirTabakasi(e.RowIndex);
            var deger = _tablo.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;

            switch (e.ColumnIndex)
            {
                // Any change to an Aktif box makes that row's layer active, even unticking it:
                // unticking the active layer keeps it active, and the rebuild ticks it again.
                case AktifKolon:
                    _panel.AktifTabaka = tabaka;
                    // Deferred with BeginInvoke so the rows are not cleared inside the grid's own
                    // value-changed event.
                    BeginInvoke((Action)Doldur); // diğer satırların aktif kutucuklarını güncelle
                    break;
                case AdKolon:
                    string yeniAd = Convert.ToString(deger)?.Trim();
                    // Names that are empty after trimming, or that match another layer ignoring
                    // case ("Yol" against "YOL"), are rejected. Changing only the case of the same
                    // layer's name is allowed.
                    if (string.IsNullOrEmpty(yeniAd) || _panel.Tabakalar.Any(t => t != tabaka && string.Equals(t.Ad, yeniAd, StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBox.Show("Tabaka adı boş olamaz ve başka bir tabakayla aynı olamaz.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // The deferred rebuild puts the old name back in the cell, and the return
                        // skips Uygula.
                        BeginInvoke((Action)Doldur);
                        return;
                    }
                    tabaka.Ad = yeniAd;
                    break;
                case GorunurKolon: tabaka.Gorunur = Convert.ToBoolean(deger); break;
                case KilitliKolon: tabaka.Kilitli = Convert.ToBoolean(deger); break;
            }
            // Also reached for the read-only Renk and Obje columns, with no layer field changed.
            Uygula();
        }

        private void Tablo_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // The colour column is read-only, so the colour is changed here through a click
            // instead of by cell editing.
            if (e.RowIndex < 0 || e.ColumnIndex != RenkKolon) return;
            var tabaka = SatirTabakasi(e.RowIndex);
            using (var dialog = new ColorDialog { Color = tabaka.Renk, FullOpen = true })
            {
                // Cancelling the colour dialog leaves the layer and the grid unchanged and does
                // not notify the panel.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                tabaka.Renk = dialog.Color;
            }
            BeginInvoke((Action)Doldur);
            Uygula();
        }

        private void YeniTabaka_Click(object sender, EventArgs e)
        {
            int sira = 1;
            while (_panel.Tabakalar.Any(t => t.Ad == "Tabaka" + sira)) sira++;
            _panel.TabakaBulVeyaEkle("Tabaka" + sira, Color.Black, true, false);
            Doldur();
            // Yeni satıra gidip adını düzenlemeye başla.
            _tablo.CurrentCell = _tablo.Rows[_tablo.Rows.Count - 1].Cells[AdKolon];
            _tablo.BeginEdit(true);
        }

        private void Sil_Click(object sender, EventArgs e)
        {
            // There is no current cell when the grid has no rows.
            if (_tablo.CurrentCell == null) return;
            var tabaka = SatirTabakasi(_tablo.CurrentCell.RowIndex);
            string neden = null;
            // The active layer and layers that still hold objects are refused with a message; only
            // empty, non-active layers are removed from _panel.Tabakalar.
            if (tabaka == _panel.AktifTabaka)
                neden = "Aktif tabaka silinemez. Önce başka bir tabakayı aktif yapın.";
            else if (_panel.Nesneler.Any(n => n.Tabaka == tabaka))
                neden = "Üzerinde obje olan tabaka silinemez. Önce objeleri silin ya da başka tabakaya alın.";
            if (neden != null)
            {
                MessageBox.Show(neden, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            _panel.Tabakalar.Remove(tabaka);
            Doldur();
            Uygula();
        }

        private void TumununGorunurlugunuAyarla(bool gorunur)
        {
            foreach (var tabaka in _panel.Tabakalar) tabaka.Gorunur = gorunur;
            // Rebuilds the grid to show the new checkbox values, and Uygula notifies the panel
            // once for all layers.
            Doldur();
            Uygula();
        }
    }
}
