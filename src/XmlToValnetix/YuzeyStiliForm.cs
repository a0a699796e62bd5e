/*
 * A Windows Forms dialog that edits a copy of a surface style and writes that copy back into the
 * original style only when the user applies it. Category-filtered PropertyGrid tabs, a
 * visibility/colour/thickness table and an 8-row elevation range table all read from and write to
 * the copy (_stil). Tazele reloads every control from the copy, and the _dolduruluyor flag makes
 * the change handlers ignore values that code writes into controls. Uygula checks the name and the
 * user-defined ranges, adds the target to the list if it is not there, copies the edits into it
 * with Ata and calls the callback. Tamam closes the dialog only after a successful Uygula, while
 * İptal throws away any edits not yet applied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>Yüzey stilini (renk şeması) düzenleme penceresi. Ayarlar sekmelere ayrılır;
    /// Uygula ya da Tamam'a basınca stile yazılır.</summary>
    [DesignerCategory("Code")]
    public class YuzeyStiliForm : OlcekliForm
    {
        /// <summary>
        /// Receives the edited values through Ata in Uygula. The duplicate-name check compares
        /// against it by reference, so the style may keep its own name.
        /// </summary>
        private readonly YuzeyStili _hedef;      // listedeki stil (Uygula'da ona ata)
        /// <summary>
        /// Every control binds to this copy, so the target stays unchanged until Uygula. The copy
        /// takes its name from the original through Kopyala(stil.Ad).
        /// </summary>
        private readonly YuzeyStili _stil;       // düzenlenen kopya
        private readonly List<YuzeyStili> _liste;
        /// <summary>
        /// Called with the target after each successful apply. It may be null, because Uygula calls
        /// it with ?.Invoke.
        /// </summary>
        private readonly Action<YuzeyStili> _uygulandi;

        private readonly TabControl _sekmeler = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Holds every PropertyGrid, including the summary and analysis grids. Tazele refreshes
        /// them all because each shows _stil, which other tabs can change.
        /// </summary>
        private readonly List<PropertyGrid> _izgaralar = new List<PropertyGrid>();
        /// <summary>
        /// Has one row per Bilesen, in the same order, so a row index is also an index into
        /// _bilesenler.
        /// </summary>
        private readonly DataGridView _gorunum = new DataGridView
        {
            AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
            RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.CellSelect,
            MultiSelect = false, BackgroundColor = SystemColors.Window, Dock = DockStyle.Fill
        };
        private readonly TextBox _ad = new TextBox();
        private readonly TextBox _aciklama = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
        /// <summary>
        /// These display-only boxes are filled only by Tazele and are never written back to the
        /// style.
        /// </summary>
        private readonly TextBox _olusturan = Salt();
        private readonly TextBox _olusturmaTarihi = Salt();
        private readonly TextBox _degistiren = Salt();
        private readonly TextBox _degistirmeTarihi = Salt();
        /// <summary>
        /// Stays null until GorunumSekmesi runs; GorunumuDoldur returns early while it is null.
        /// </summary>
        private List<Bilesen> _bilesenler;
        /// <summary>
        /// Is true while code is filling controls, so TextChanged and CellValueChanged handlers
        /// skip writing those values back into _stil.
        /// </summary>
        private bool _dolduruluyor;
        /// <summary>
        /// May be null. In that case the default ranges span 0 to 100 and "Yüzeyden Doldur" is
        /// disabled.
        /// </summary>
        private readonly YuzeyNesnesi _ornekYuzey;   // kot aralıklarını yüzeyden doldurmak için
        private TabPage _analizSekmesi;
        /// <summary>
        /// Has fixed rows 0 to 7, each mapping to the same index in _stil.AnalizKotAraliklari.
        /// </summary>
        private DataGridView _araliklar;              // kullanıcı tanımlı kot aralıkları
        private Control _aralikDugmeleri;

        /// <summary>
        /// Used for both formatting and parsing numbers, so the decimal separator is always '.'
        /// whatever the user's locale is.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        public YuzeyStiliForm(YuzeyStili stil, List<YuzeyStili> liste, Action<YuzeyStili> uygulandi,
            YuzeyNesnesi ornekYuzey = null)
        {
            _hedef = stil;
            _stil = stil.Kopyala(stil.Ad);
            _liste = liste;
            _uygulandi = uygulandi;
            _ornekYuzey = ornekYuzey;
            // The range grid has exactly 8 fixed rows and indexes the list by row number. Any
            // other count is replaced by defaults spanning the sample surface's lowest and highest
            // elevation, or 0 to 100 when there is no sample surface.
            if (_stil.AnalizKotAraliklari.Count != 8)
            {
                _stil.AnalizKotAraliklari = YuzeyStili.VarsayilanKotAraliklari(
                    ornekYuzey?.EnDusukKot ?? 0, ornekYuzey?.EnYuksekKot ?? 100, _stil);
            }

            Text = "Yüzey Stili - " + stil.Ad;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(780, 560);
            MinimumSize = new Size(640, 460);
            MinimizeBox = false;
            ShowInTaskbar = false;

            // Leaves 46 pixels at the bottom for the button panel.
            _sekmeler.Size = new Size(ClientSize.Width, ClientSize.Height - 46);
            // Each helper appends a page, so the tab order follows these calls. Bilgi becomes
            // index 0, which Uygula selects when the name is invalid.
            BilgiSekmesi();
            OzellikSekmesi("Sınırlar", "Sınırlar",
                "Sınır: yalnızca bir üçgene ait kenarlardan oluşan halkalar. Dış sınır yüzeyin çevresi, iç sınır yüzeydeki boşlukların kenarıdır.");
            OzellikSekmesi("Eş Yükseklik Eğrileri", "Eğriler",
                "Ana eğriye denk gelen ara eğri çizilmez. Kalınlığı 1.5 pikselden büyük eğriler uzaktan bakışta daha yavaş çizilir.");
            YakindaSekmesi("Izgara", "Izgara (grid) gösterimi henüz eklenmedi.");
            OzellikSekmesi("Noktalar", "Noktalar",
                "Noktalar kapalıyken de yüzey seçiliyken ya da hiç üçgeni olmayan yüzeyde noktalar işaretlenir.");
            OzellikSekmesi("Üçgenler", "Üçgenler", "Seçili yüzeyin üçgenleri, düzenlenebilsin diye bu ayardan bağımsız olarak çizilir.");
            YakindaSekmesi("Su Toplama", "Su toplama havzası (watershed) analizi henüz eklenmedi.");
            AnalizSekmesi();
            GorunumSekmesi();
            OzetSekmesi();

            var dugmeler = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = 46, FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false, Padding = new Padding(8, 9, 8, 0)
            };
            // The variable uygula is the Tamam button and dugme is the Uygula button. Tamam sets
            // DialogResult.OK only when Uygula returns true, so a validation failure keeps the
            // dialog open.
            Button uygula = new Button { Text = "Tamam", Size = new Size(90, 27) };
            Button iptal = new Button { Text = "İptal", Size = new Size(90, 27), DialogResult = DialogResult.Cancel };
            Button dugme = new Button { Text = "Uygula", Size = new Size(90, 27) };
            uygula.Click += (s, e) => { if (Uygula()) DialogResult = DialogResult.OK; };
            dugme.Click += (s, e) => Uygula();
            // With RightToLeft flow the first control added appears rightmost. Read from left to
            // right, the buttons are Tamam, İptal, Uygula.
            dugmeler.Controls.AddRange(new Control[] { dugme, iptal, uygula });
            // İptal closes the form through its DialogResult without calling Uygula, so edits made
            // since the last apply are discarded with the copy.
            CancelButton = iptal;
            Controls.Add(_sekmeler);
            Controls.Add(dugmeler);

            // Each tab switch reloads all controls from _stil, so a change made on one tab appears
            // on the others.
            _sekmeler.SelectedIndexChanged += (s, e) => Tazele();
            Tazele();
        }

        /// <summary>
        /// Builds a read-only box with the control background colour, used for the creator and date
        /// fields.
        /// </summary>
        private static TextBox Salt()
        {
            return new TextBox { ReadOnly = true, BackColor = SystemColors.Control };
        }

        /// <summary>
        /// Creates a padded page, appends it to the tab control and returns it for the caller to
        /// fill.
        /// </summary>
        private TabPage Sekme(string ad)
        {
            var sekme = new TabPage(ad) { Padding = new Padding(10), UseVisualStyleBackColor = true };
            _sekmeler.TabPages.Add(sekme);
            return sekme;
        }

        private static void Etiket(Control ust, string metin, int x, int y)
        {
            ust.Controls.Add(new Label { Text = metin, AutoSize = true, Location = new Point(x, y) });
        }

        /// <summary>
        /// Builds a gray note docked to the bottom. Callers add it after their fill control, so the
        /// note takes the bottom strip and the fill control gets the rest.
        /// </summary>
        private static System.Windows.Forms.Label Aciklama(string metin)
        {
            return new System.Windows.Forms.Label
            {
                Text = metin, Dock = DockStyle.Bottom, Height = 40, ForeColor = SystemColors.GrayText,
                Padding = new Padding(0, 6, 0, 0)
            };
        }

        /// <summary>
        /// Writes every control from _stil with the population flag set. The finally block clears
        /// the flag even if a step throws. Unlike the two fill methods, this resets the flag to
        /// false instead of restoring the earlier value.
        /// </summary>
        private void Tazele()
        {
            _dolduruluyor = true;
            try
            {
                _ad.Text = _stil.Ad;
                _aciklama.Text = _stil.Aciklama;
                _olusturan.Text = _stil.Olusturan;
                // The "g" format with the current culture gives the short date plus the short
                // time.
                _olusturmaTarihi.Text = _stil.OlusturmaTarihi.ToString("g", System.Globalization.CultureInfo.CurrentCulture);
                _degistiren.Text = _stil.Degistiren;
                _degistirmeTarihi.Text = _stil.DegistirmeTarihi.ToString("g", System.Globalization.CultureInfo.CurrentCulture);
                foreach (PropertyGrid g in _izgaralar) g.Refresh();
                GorunumuDoldur();
                AraliklariDoldur();
            }
            finally { _dolduruluyor = false; }
        }

        /// <summary>
        /// Lays out the information tab with fixed coordinates. The name and description write into
        /// _stil on every keystroke, and the name is only trimmed and checked later in Uygula.
        /// </summary>
        private void BilgiSekmesi()
        {
            TabPage s = Sekme("Bilgi");
            Etiket(s, "Ad:", 12, 12);
            _ad.SetBounds(12, 30, 350, 23);
            Etiket(s, "Açıklama:", 12, 64);
            _aciklama.SetBounds(12, 82, 350, 76);
            Etiket(s, "Oluşturan:", 384, 12);
            _olusturan.SetBounds(384, 30, 170, 23);
            Etiket(s, "Oluşturma tarihi:", 566, 12);
            _olusturmaTarihi.SetBounds(566, 30, 170, 23);
            Etiket(s, "Son değiştiren:", 384, 64);
            _degistiren.SetBounds(384, 82, 170, 23);
            Etiket(s, "Değiştirme tarihi:", 566, 64);
            _degistirmeTarihi.SetBounds(566, 82, 170, 23);
            s.Controls.AddRange(new Control[] { _ad, _aciklama, _olusturan, _olusturmaTarihi, _degistiren, _degistirmeTarihi });

            _ad.TextChanged += (o, e) => { if (!_dolduruluyor) _stil.Ad = _ad.Text; };
            _aciklama.TextChanged += (o, e) => { if (!_dolduruluyor) _stil.Aciklama = _aciklama.Text; };
        }

        /// <summary>
        /// Adds a tab whose PropertyGrid shows only the properties of _stil with the given
        /// CategoryAttribute, for example category "Eş Yükseklik Eğrileri" on the "Eğriler" tab. An
        /// edit refills the Görünüm table because the same visibility, colour and thickness values
        /// appear there.
        /// </summary>
        private void OzellikSekmesi(string kategori, string sekmeAdi, string aciklama)
        {
            TabPage sekme = Sekme(sekmeAdi);
            var izgara = new PropertyGrid
            {
                Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.NoSort,
                BrowsableAttributes = new AttributeCollection(new CategoryAttribute(kategori)),
                SelectedObject = _stil
            };
            izgara.PropertyValueChanged += (o, e) => GorunumuDoldur();
            _izgaralar.Add(izgara);
            sekme.Controls.Add(izgara);
            sekme.Controls.Add(Aciklama(aciklama));
        }

        /// <summary>
        /// Adds a tab containing only a gray explanatory label.
        /// </summary>
        private void YakindaSekmesi(string ad, string metin)
        {
            Sekme(ad).Controls.Add(new Label
            {
                Text = metin, Dock = DockStyle.Fill, ForeColor = SystemColors.GrayText,
                TextAlign = ContentAlignment.TopLeft, Padding = new Padding(4)
            });
        }

        /// <summary>
        /// Shows every property of _stil, grouped by category with no filter. Analysis settings can
        /// change here too, so an edit refreshes both tables.
        /// </summary>
        private void OzetSekmesi()
        {
            TabPage s = Sekme("Özet");
            var izgara = new PropertyGrid
            {
                Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.Categorized,
                SelectedObject = _stil
            };
            izgara.PropertyValueChanged += (o, e) => { GorunumuDoldur(); AraliklariDoldur(); };
            _izgaralar.Add(izgara);
            s.Controls.Add(izgara);
        }

        /// <summary>
        /// Builds the analysis tab, which has an "Analiz"-category grid on top and the user-defined
        /// range table below it. Changing the analysis method in the grid refills the table, which
        /// enables or disables it for that method.
        /// </summary>
        private void AnalizSekmesi()
        {
            TabPage s = _analizSekmesi = Sekme("Analiz");
            var izgara = new PropertyGrid
            {
                Dock = DockStyle.Top, Height = 150, ToolbarVisible = false, HelpVisible = false,
                PropertySort = PropertySort.NoSort,
                BrowsableAttributes = new AttributeCollection(new CategoryAttribute("Analiz")),
                SelectedObject = _stil
            };
            izgara.PropertyValueChanged += (o, e) => { GorunumuDoldur(); AraliklariDoldur(); };
            _izgaralar.Add(izgara);

            var grup = new GroupBox
            {
                Text = "Kullanıcı Tanımlı Kot Aralıkları", Dock = DockStyle.Fill, Padding = new Padding(6)
            };
            _araliklar = new DataGridView
            {
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.CellSelect,
                MultiSelect = false, BackgroundColor = SystemColors.Window, Dock = DockStyle.Fill
            };
            // Column 2 (Alt Kot) and column 3 (Üst Kot) are the only editable, right-aligned
            // columns, and the handlers below rely on those indices.
            _araliklar.Columns.Add(Sutun("No", 40, true));
            _araliklar.Columns.Add(Sutun("Renk", 120, true));
            _araliklar.Columns.Add(Sutun("Alt Kot", 110, false, true));
            _araliklar.Columns.Add(Sutun("Üst Kot", 110, false, true));
            _araliklar.Columns.Add(Sutun("Boyanan Kotlar", 230, true));
            // Adds 8 rows, the same count the constructor enforces on the range list. Cell values
            // are left empty for AraliklariDoldur to fill.
            for (int i = 0; i < 8; i++)
                _araliklar.Rows.Add((i + 1).ToString(Inv), "", "", "", "");
            // Parses an edited lower or upper elevation after replacing ',' with '.', so "12,5"
            // and "12.5" both give 12.5. Unparsable text leaves the stored value unchanged. The
            // refill is posted with BeginInvoke to run after the event, and it rewrites the cell
            // as stored, so "12.5" shows as "12.500" and bad text is reverted.
            _araliklar.CellValueChanged += (o, e) =>
            {
                if (_dolduruluyor || e.RowIndex < 0 || (e.ColumnIndex != 2 && e.ColumnIndex != 3)) return;
                if (double.TryParse(Convert.ToString(_araliklar.Rows[e.RowIndex].Cells[e.ColumnIndex].Value, Inv)
                    ?.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float, Inv, out double kot))
                {
                    KotAnalizAraligi a = _stil.AnalizKotAraliklari[e.RowIndex];
                    if (e.ColumnIndex == 2) a.Alt = kot; else a.Ust = kot;
                }
                BeginInvoke((Action)AraliklariDoldur);
            };
            // Clicking the colour column opens a colour dialog only while the table is enabled,
            // which is only for the user-defined method. A chosen colour goes straight into that
            // range and the table is repainted.
            _araliklar.CellClick += (o, e) =>
            {
                if (e.RowIndex < 0 || e.ColumnIndex != 1 || !_araliklar.Enabled) return;
                KotAnalizAraligi aralik = _stil.AnalizKotAraliklari[e.RowIndex];
                using (var d = new ColorDialog { Color = aralik.Renk, FullOpen = true })
                {
                    if (d.ShowDialog(this) == DialogResult.OK)
                    {
                        aralik.Renk = d.Color;
                        AraliklariDoldur();
                    }
                }
            };

            // The buttons panel is kept in a field so AraliklariDoldur can enable or disable all
            // its buttons together.
            var dugmeler = _aralikDugmeleri = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = 34, WrapContents = false, Padding = new Padding(0, 4, 0, 0)
            };
            // Each button first commits any cell still being edited, so a typed value reaches
            // _stil before the action runs, and then refreshes the table.
            Button Dugme(string metin, string ipucu, Action eylem)
            {
                var b = new Button { Text = metin, AutoSize = true, Height = 26 };
                new ToolTip().SetToolTip(b, ipucu);
                b.Click += (o, e) => { _araliklar.EndEdit(); eylem(); AraliklariDoldur(); };
                dugmeler.Controls.Add(b);
                return b;
            }
            Dugme("Arayı Eşit Böl", "1. satırın üst kotu ile 8. satırın alt kotu arasını 6 eşit aralığa böler.", AraligiEsitBol);
            // Replaces all ranges with defaults between the sample surface's lowest and highest
            // elevation, copying the old colours by index so each row keeps its colour.
            Dugme("Yüzeyden Doldur", "Kotları yüzeyin en düşük ve en yüksek kotu arasında eşit dağıtır (renkler korunur).", () =>
            {
                List<KotAnalizAraligi> yeni = YuzeyStili.VarsayilanKotAraliklari(_ornekYuzey.EnDusukKot, _ornekYuzey.EnYuksekKot, _stil);
                for (int i = 0; i < yeni.Count; i++) yeni[i].Renk = _stil.AnalizKotAraliklari[i].Renk;
                _stil.AnalizKotAraliklari = yeni;
            }).Enabled = _ornekYuzey != null;
            // Recomputes each range's colour from the selected scheme using its index and the
            // total range count.
            Dugme("Renkleri Şemadan Al", "Renkleri seçili renk şemasından yeniden verir.", () =>
            {
                for (int i = 0; i < _stil.AnalizKotAraliklari.Count; i++)
                    _stil.AnalizKotAraliklari[i].Renk = _stil.AnalizRengi(i, _stil.AnalizKotAraliklari.Count);
            });
            grup.Controls.Add(_araliklar);
            grup.Controls.Add(_aralikDugmeleri);

            // The fill group is added first so the top grid and the bottom note are laid out
            // before it takes the remaining space.
            s.Controls.Add(grup);
            s.Controls.Add(izgara);
            s.Controls.Add(Aciklama("Kullanıcı tanımlıda üçgen, ortalama kotunun düştüğü ilk satırın rengini alır: 1. satır üst kotun altı, 8. satır alt kotun üstü, aradakiler alt–üst arası. Hiçbir aralığa düşmeyen üçgen boyanmaz. Renge tıklayarak değiştirin."));
        }

        /// <summary>
        /// Splits the span between row 1's upper elevation and the last row's lower elevation into
        /// equal slices for the inner rows, rounded to 3 decimals. The first row has only an upper
        /// bound and the last row only a lower bound. For example, with 10 and 70 and 6 inner rows,
        /// row 2 gets 10–20, row 3 gets 20–30, and so on up to row 7 with 60–70.
        /// </summary>
        private void AraligiEsitBol()
        {
            List<KotAnalizAraligi> a = _stil.AnalizKotAraliklari;
            double alt = a[0].Ust, ust = a[a.Count - 1].Alt;
            // Written as !(ust > alt) so that equal values and NaN are also rejected.
            if (!(ust > alt))
            {
                MessageBox.Show(this, "8. satırın alt kotu 1. satırın üst kotundan büyük olmalı.",
                    "Yüzey Stili", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            int orta = a.Count - 2; // iç aralık sayısı
            for (int i = 1; i <= orta; i++)
            {
                a[i].Alt = Math.Round(alt + (ust - alt) * (i - 1) / orta, 3);
                a[i].Ust = Math.Round(alt + (ust - alt) * i / orta, 3);
            }
        }

        /// <summary>
        /// Formats with three decimals in the invariant culture, for example 12.5 becomes "12.500".
        /// </summary>
        private static string Kot(double kot)
        {
            return kot.ToString("0.000", Inv);
        }

        /// <summary>
        /// Fills the range table from _stil and does nothing before the analysis tab exists. It
        /// saves and restores the population flag, so it can run inside Tazele or a handler without
        /// clearing the flag early. The loop is bounded by both the list count and the row count.
        /// </summary>
        private void AraliklariDoldur()
        {
            if (_araliklar == null) return;
            bool eski = _dolduruluyor;
            _dolduruluyor = true;
            try
            {
                // Editing is enabled only for the user-defined method. For other methods the table
                // stays visible but gray.
                bool kullanici = _stil.AnalizYontemi == YuzeyAnalizYontemi.KullaniciTanimli;
                _araliklar.Enabled = kullanici;
                _aralikDugmeleri.Enabled = kullanici;
                _araliklar.DefaultCellStyle.ForeColor = kullanici ? SystemColors.ControlText : SystemColors.GrayText;
                List<KotAnalizAraligi> liste = _stil.AnalizKotAraliklari;
                int son = liste.Count - 1;
                for (int i = 0; i <= son && i < _araliklar.Rows.Count; i++)
                {
                    KotAnalizAraligi a = liste[i];
                    DataGridViewRow satir = _araliklar.Rows[i];
                    DataGridViewCell hucre = satir.Cells[1];
                    // The colour cell shows the RGB values on the colour itself. Text is white
                    // when brightness is below 0.45 and black otherwise, including while the cell
                    // is selected.
                    hucre.Value = $"{a.Renk.R}, {a.Renk.G}, {a.Renk.B}";
                    hucre.Style.BackColor = hucre.Style.SelectionBackColor = a.Renk;
                    hucre.Style.ForeColor = hucre.Style.SelectionForeColor = a.Renk.GetBrightness() < 0.45f ? Color.White : Color.Black;
                    // The first row has no lower bound and the last row has no upper bound, so
                    // those cells are read-only and show a dash. The summary column reads "X altı"
                    // for the first row, "X ve üstü" for the last, and "alt – üst" for the rows
                    // between.
                    bool dip = i == 0, tepe = i == son;
                    satir.Cells[2].ReadOnly = dip;
                    satir.Cells[2].Value = dip ? "—" : Kot(a.Alt);
                    satir.Cells[3].ReadOnly = tepe;
                    satir.Cells[3].Value = tepe ? "—" : Kot(a.Ust);
                    // Only inner rows whose upper value is not greater than their lower value are
                    // marked in red, the same condition that blocks Uygula.
                    bool hatali = !dip && !tepe && !(a.Ust > a.Alt);
                    satir.Cells[4].Value = dip ? Kot(a.Ust) + " altı"
                        : tepe ? Kot(a.Alt) + " ve üstü"
                        : Kot(a.Alt) + " – " + Kot(a.Ust) + (hatali ? "  (alt kot üstten küçük olmalı)" : "");
                    satir.Cells[4].Style.ForeColor = hatali ? Color.Firebrick : Color.Empty;
                }
            }
            finally { _dolduruluyor = eski; }
        }

        /// <summary>
        /// Builds an unsortable text column. The salt argument makes it read-only and sag
        /// right-aligns it.
        /// </summary>
        private static DataGridViewTextBoxColumn Sutun(string baslik, int genislik, bool salt, bool sag = false)
        {
            return new DataGridViewTextBoxColumn
            {
                HeaderText = baslik, Width = genislik, ReadOnly = salt, SortMode = DataGridViewColumnSortMode.NotSortable,
                DefaultCellStyle = { Alignment = sag ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft }
            };
        }

        private void GorunumSekmesi()
        {
            TabPage sekme = Sekme("Görünüm");
            // Each Bilesen ties one row to _stil through getter and setter delegates, and a null
            // delegate marks a missing feature. Without KalinlikAyarla the thickness cell is blank
            // and read-only, and without RenkAyarla colour clicks are ignored. The Kot Analizi row
            // uses RenkMetni, which shows the range count for the user-defined method and
            // otherwise the scheme name from TurkceEnumConverter.
            _bilesenler = new List<Bilesen>
            {
                new Bilesen
                {
                    // When ObjeRengiOlur is true, the colour may be set to Color.Empty, which the
                    // table shows as "Obje rengi". This applies to points, triangles and
                    // boundaries.
                    Ad = "Noktalar", Gorunur = () => _stil.NoktaGoster, GorunurAyarla = v => _stil.NoktaGoster = v,
                    Renk = () => _stil.NoktaRenk, RenkAyarla = r => _stil.NoktaRenk = r, ObjeRengiOlur = true
                },
                new Bilesen
                {
                    Ad = "Üçgenler", Gorunur = () => _stil.UcgenGoster, GorunurAyarla = v => _stil.UcgenGoster = v,
                    Renk = () => _stil.UcgenRenk, RenkAyarla = r => _stil.UcgenRenk = r, ObjeRengiOlur = true,
                    Kalinlik = () => _stil.UcgenKalinlik, KalinlikAyarla = k => _stil.UcgenKalinlik = k
                },
                new Bilesen
                {
                    Ad = "Sınırlar", Gorunur = () => _stil.SinirGoster, GorunurAyarla = v => _stil.SinirGoster = v,
                    Renk = () => _stil.SinirRenk, RenkAyarla = r => _stil.SinirRenk = r, ObjeRengiOlur = true,
                    Kalinlik = () => _stil.SinirKalinlik, KalinlikAyarla = k => _stil.SinirKalinlik = k
                },
                new Bilesen
                {
                    Ad = "Ana Eğriler", Gorunur = () => _stil.MajorGoster, GorunurAyarla = v => _stil.MajorGoster = v,
                    Renk = () => _stil.MajorRenk, RenkAyarla = r => _stil.MajorRenk = r,
                    Kalinlik = () => _stil.MajorKalinlik, KalinlikAyarla = k => _stil.MajorKalinlik = k
                },
                new Bilesen
                {
                    Ad = "Ara Eğriler", Gorunur = () => _stil.MinorGoster, GorunurAyarla = v => _stil.MinorGoster = v,
                    Renk = () => _stil.MinorRenk, RenkAyarla = r => _stil.MinorRenk = r,
                    Kalinlik = () => _stil.MinorKalinlik, KalinlikAyarla = k => _stil.MinorKalinlik = k
                },
                new Bilesen
                {
                    Ad = "Kot Analizi", Gorunur = () => _stil.AnalizGoster, GorunurAyarla = v => _stil.AnalizGoster = v,
                    RenkMetni = () => _stil.AnalizYontemi == YuzeyAnalizYontemi.KullaniciTanimli
                        ? "Kullanıcı tanımlı (" + _stil.AnalizKotAraliklari.Count + " aralık)"
                        : new TurkceEnumConverter(typeof(YuzeyAnalizSemasi)).ConvertToString(_stil.AnalizSemasi)
                }
            };
            // Column indices are fixed: 0 name, 1 visibility checkbox, 2 colour, 3 thickness. The
            // handlers below depend on these.
            _gorunum.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Bileşen", ReadOnly = true, Width = 180, SortMode = DataGridViewColumnSortMode.NotSortable });
            _gorunum.Columns.Add(new DataGridViewCheckBoxColumn
            { HeaderText = "Görünür", Width = 70, SortMode = DataGridViewColumnSortMode.NotSortable });
            _gorunum.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Renk", ReadOnly = true, Width = 170, SortMode = DataGridViewColumnSortMode.NotSortable });
            _gorunum.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = "Kalınlık (piksel)", Width = 110, SortMode = DataGridViewColumnSortMode.NotSortable,
                DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleRight }
            });
            // Rows are added in _bilesenler order with placeholder values that GorunumuDoldur
            // replaces.
            foreach (Bilesen b in _bilesenler) _gorunum.Rows.Add(b.Ad, false, "", "");

            // Onay kutusu değişince hemen uygula.
            _gorunum.CurrentCellDirtyStateChanged += (o, e) =>
            {
                // A checkbox change otherwise stays pending until the cell loses focus. Committing
                // it here raises CellValueChanged right away.
                if (_gorunum.IsCurrentCellDirty && _gorunum.CurrentCell is DataGridViewCheckBoxCell)
                    _gorunum.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _gorunum.CellValueChanged += (s, e) =>
            {
                // Ignores values written during population and header events, and maps the row to
                // its Bilesen by index.
                if (_dolduruluyor || e.RowIndex < 0) return;
                Bilesen b = _bilesenler[e.RowIndex];
                DataGridViewCell hucre = _gorunum.Rows[e.RowIndex].Cells[e.ColumnIndex];
                if (e.ColumnIndex == 1)
                {
                    // A null or non-bool value counts as hidden.
                    b.GorunurAyarla(hucre.Value is bool v && v);
                }
                else if (e.ColumnIndex == 3 && b.KalinlikAyarla != null)
                {
                    // Thickness is parsed with ',' treated as '.', must be greater than 0, and is
                    // capped at 20. So "25" is stored as 20, while "0" or "abc" changes nothing.
                    // The posted refill then shows the stored value.
                    if (float.TryParse(Convert.ToString(hucre.Value, Inv)?.Trim().Replace(',', '.'),
                        System.Globalization.NumberStyles.Float, Inv, out float k) && k > 0)
                        b.KalinlikAyarla(Math.Min(20, k));
                    BeginInvoke((Action)GorunumuDoldur);
                }
            };
            _gorunum.CellClick += (o, e) =>
            {
                // Only clicks on the colour column of a data row are handled.
                if (e.RowIndex < 0 || e.ColumnIndex != 2) return;
                Bilesen b = _bilesenler[e.RowIndex];
                if (b.RenkAyarla == null) return; // renk seçilemiyorsa açılır menü de gereksiz
                // The cell's on-screen rectangle places the popup menu just below the clicked
                // cell.
                Rectangle hucre = _gorunum.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                RenkSec(b, hucre);
            };
            sekme.Controls.Add(_gorunum);
            sekme.Controls.Add(Aciklama("Renk hücresine tıklayarak rengi değiştirin. \"Obje rengi\" yüzeyin kendi rengidir (yüzeyler ayrı renklerde çizilir)."));
        }

        /// <summary>
        /// Components that cannot use the object colour go straight to the colour dialog. The
        /// others get a menu with "Obje rengi", which sets Color.Empty, and "Renk seç...", which
        /// posts the dialog to run after the menu's click handling returns.
        /// </summary>
        private void RenkSec(Bilesen b, Rectangle hucre)
        {
            if (!b.ObjeRengiOlur)
            {
                RenkIletisimi(b);
                return;
            }
            var menu = new ContextMenuStrip();
            menu.Items.Add("Obje rengi", null, (o, e) => { b.RenkAyarla(Color.Empty); Tazele(); });
            menu.Items.Add("Renk seç...", null, (o, e) => BeginInvoke((Action)(() => RenkIletisimi(b))));
            menu.Show(_gorunum, new Point(hucre.Left, hucre.Bottom));
        }

        /// <summary>
        /// When the current colour is empty (object colour), the dialog opens on SaddleBrown.
        /// Cancelling changes nothing, and OK stores the colour and reloads all controls.
        /// </summary>
        private void RenkIletisimi(Bilesen b)
        {
            Color eski = b.Renk();
            using (var d = new ColorDialog { Color = eski.IsEmpty ? Color.SaddleBrown : eski, FullOpen = true })
            {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                b.RenkAyarla(d.Color);
                Tazele();
            }
        }

        /// <summary>
        /// Refreshes each visibility, colour and thickness row from its delegates, saving and
        /// restoring the population flag like AraliklariDoldur does.
        /// </summary>
        private void GorunumuDoldur()
        {
            if (_bilesenler == null) return;
            bool eski = _dolduruluyor;
            _dolduruluyor = true;
            try
            {
                for (int i = 0; i < _bilesenler.Count; i++)
                {
                    Bilesen b = _bilesenler[i];
                    DataGridViewRow r = _gorunum.Rows[i];
                    r.Cells[1].Value = b.Gorunur();
                    DataGridViewCell c = r.Cells[2];
                    if (b.RenkMetni != null)
                    {
                        c.Value = b.RenkMetni();
                        c.Style.BackColor = SystemColors.Window;
                        c.Style.ForeColor = SystemColors.GrayText;
                    }
                    else
                    {
                        Color renk = b.Renk();
                        // The text is "Obje rengi" for an empty colour, the name for a named
                        // colour, and otherwise the RGB values, for example "12, 34, 56".
                        c.Value = renk.IsEmpty ? "Obje rengi" : (renk.IsNamedColor ? renk.Name : $"{renk.R}, {renk.G}, {renk.B}");
                        c.Style.BackColor = renk.IsEmpty ? SystemColors.Window : renk;
                        c.Style.SelectionBackColor = c.Style.BackColor;
                        // An empty colour shows on the window background with normal text. A
                        // colour darker than 0.45 brightness gets white text.
                        bool koyu = !renk.IsEmpty && renk.GetBrightness() < 0.45f;
                        c.Style.ForeColor = koyu ? Color.White : SystemColors.ControlText;
                        c.Style.SelectionForeColor = c.Style.ForeColor;
                    }
                    DataGridViewCell k = r.Cells[3];
                    // The thickness uses the "0.##" format, so 1.5 shows as "1.5" and 2 as "2".
                    // Rows without a thickness stay blank and read-only.
                    k.ReadOnly = b.Kalinlik == null;
                    k.Value = b.Kalinlik == null ? "" : b.Kalinlik().ToString("0.##", Inv);
                }
            }
            finally { _dolduruluyor = eski; }
        }

        private bool Uygula()
        {
            // Commits a pending edit in the visibility table so its value is in _stil before
            // validation.
            _gorunum.EndEdit();
            string ad = (_stil.Ad ?? "").Trim();
            if (ad.Length == 0)
            {
                MessageBox.Show(this, "Stilin bir adı olmalı.", "Yüzey Stili",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                _sekmeler.SelectedIndex = 0;
                return false;
            }
            // The name check ignores case, so "Kot" clashes with "kot". The target itself is
            // skipped by reference, so keeping the current name is allowed.
            if (_liste.Any(s => !ReferenceEquals(s, _hedef) && string.Equals(s.Ad, ad, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(this, "\"" + ad + "\" adında başka bir yüzey stili var.",
                    "Yüzey Stili", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                _sekmeler.SelectedIndex = 0;
                return false;
            }
            _stil.Ad = ad;
            // Commits a pending range edit before the ranges are checked.
            _araliklar?.EndEdit();
            if (_stil.AnalizYontemi == YuzeyAnalizYontemi.KullaniciTanimli)
            {
                List<KotAnalizAraligi> liste = _stil.AnalizKotAraliklari;
                // Checks inner indices 1 to Count-2, which is 1 to 6 for 8 ranges. FirstOrDefault
                // returns 0 when all are valid, and 0 is never an inner index, so a positive
                // result means a bad row. The message shows hata+1 as the row number, so index 3
                // is reported as "4.".
                int hata = Enumerable.Range(1, Math.Max(0, liste.Count - 2)).FirstOrDefault(i => !(liste[i].Ust > liste[i].Alt));
                if (hata > 0)
                {
                    MessageBox.Show(this, (hata + 1) + ". kot aralığının üst kotu alt kotundan büyük olmalı.",
                        "Yüzey Stili", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    _sekmeler.SelectedTab = _analizSekmesi;
                    return false;
                }
            }
            // A style not yet in the list gets its Liste set and is then appended.
            if (!_liste.Contains(_hedef))
            {
                _hedef.Liste = _liste;
                _liste.Add(_hedef);
            }
            // Copies the edited values into the target. The copy then takes the target's modifier
            // and date, so the reloaded Bilgi tab shows the target's values.
            _hedef.Ata(_stil);
            _stil.Degistiren = _hedef.Degistiren;
            _stil.DegistirmeTarihi = _hedef.DegistirmeTarihi;
            Text = "Yüzey Stili - " + _hedef.Ad;
            Tazele();
            _uygulandi?.Invoke(_hedef);
            return true;
        }

        /// <summary>
        /// Describes one row of the Görünüm table as delegates over _stil. A null member means the
        /// row has no such setting.
        /// </summary>
        private class Bilesen
        {
            public string Ad;
            public Func<bool> Gorunur;
            public Action<bool> GorunurAyarla;
            public Func<Color> Renk;
            public Action<Color> RenkAyarla;
            public bool ObjeRengiOlur;
            public Func<string> RenkMetni;
            public Func<float> Kalinlik;
            public Action<float> KalinlikAyarla;
        }
    }
}
