/*
 * Edits a working copy of a saved profile-view template (ProfilSablonu) through a tabbed dialog
 * and saves it by name. Doldur copies the copy's values into the controls, and Topla reads them
 * back. The band grid is synced in both directions through BantlariTopla and BantlariDoldur. The
 * component grid writes straight into the style objects on each cell change. The Özet tab shows
 * the working copy itself in a PropertyGrid, so tab switches collect fields before it is shown and
 * refill them after it is left. Uygula validates, may drop the old user template on a rename,
 * saves, and reports the name through the callback; _degisti tracks unsaved edits for the close
 * prompt.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Makes Visual Studio open the class in the code editor instead of the Windows Forms designer,
    /// since every control is created in code.
    /// </summary>
    [DesignerCategory("Code")]
    public class ProfilGorunumuStiliForm : OlcekliForm
    {
        // Yatay ölçeklerin ortak kısayol değerleri; serbest yazı da girilebilir.
        private static readonly string[] Olcekler = { "100", "200", "250", "500", "1000", "2000", "2500", "5000", "10000" };
        /// <summary>
        /// Enum values in declaration order; the band type combo is filled from this array, and a
        /// chosen display name is matched back to its value by position in the same array.
        /// </summary>
        private static readonly BantTuru[] BantTurleri = (BantTuru[])Enum.GetValues(typeof(BantTuru));
        /// <summary>
        /// The same converter turns CizgiTipi values into combo text and parses that text back in
        /// Bilesen_CellValueChanged, so both directions must go through it for the text to
        /// round-trip.
        /// </summary>
        private static readonly TypeConverter CizgiTipiCevirici =
            new TurkceEnumConverter(typeof(CizgiTipi));

        /// <summary>
        /// Band grid column positions; they follow the order of Columns.Add in BantlarSekmesi and
        /// the argument order of Rows.Add in BantlariDoldur.
        /// </summary>
        private const int BantTurKolon = 0;
        private const int BantBaslikKolon = 1;
        private const int BantYukseklikKolon = 2;
        private const int BantProfil1Kolon = 3;
        private const int BantProfil2Kolon = 4;
        private const int BantAralikKolon = 5;
        private const int BantOndalikKolon = 6;
        private const int BantYaziKolon = 7;
        /// <summary>
        /// Component grid column positions, matching the Columns.Add order in GorunumSekmesi and
        /// the Rows.Add order in BilesenleriDoldur.
        /// </summary>
        private const int BilesenKolon = 0;
        private const int GorunurKolon = 1;
        private const int TabakaKolon = 2;
        private const int RenkKolon = 3;
        private const int TabakaRengiKolon = 4;
        private const int KalinlikKolon = 5;
        private const int CizgiTipiKolon = 6;
        private const int CizgiOlcegiKolon = 7;
        /// <summary>
        /// Pixel width of the line-pattern sample drawn in line type cells and dropdown items, with
        /// text starting just to its right; also reused as the Ondalık column width.
        /// </summary>
        private const int CizgiOrnegiGenisligi = 60;

        /// <summary>
        /// All edits land here; the stored template changes only when Uygula saves this object.
        /// </summary>
        private readonly ProfilSablonu _calisma;
        /// <summary>
        /// Name the template was last saved under; Uygula compares it with the edited name to
        /// detect a rename.
        /// </summary>
        private string _kayitliAd;
        /// <summary>
        /// Called with the saved name after every successful save.
        /// </summary>
        private readonly Action<string> _kaydedildi;
        /// <summary>
        /// Set by every tracked control, grid edit and band operation; cleared by Doldur and by a
        /// successful Uygula; checked when the form closes.
        /// </summary>
        private bool _degisti;
        /// <summary>
        /// Kept so tab events and Uygula can tell whether the summary tab is the one involved.
        /// </summary>
        private TabPage _ozetSekmesi;

        private readonly TabControl _sekmeler = new TabControl { Dock = DockStyle.Fill };
        private readonly Label _durum = new Label { AutoSize = true, ForeColor = Color.DarkBlue, Location = new Point(12, 14) };
        /// <summary>
        /// Edits _calisma directly, bypassing the field controls on the other tabs.
        /// </summary>
        private readonly PropertyGrid _ozet = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.Categorized };
        private readonly TextBox _ad = new TextBox { Width = 360 };
        private readonly TextBox _aciklama = new TextBox { Width = 360, Height = 60, Multiline = true, ScrollBars = ScrollBars.Vertical };
        /// <summary>
        /// Editable text, so scales outside the preset list can be typed.
        /// </summary>
        private readonly ComboBox _yatayOlcek = OlcekKutusu();
        private readonly ComboBox _duseyOlcek = OlcekKutusu();
        private readonly Label _abartma = new Label { AutoSize = true, ForeColor = SystemColors.GrayText };
        /// <summary>
        /// These ranges bound what Doldur can show; D clamps stored values into them before
        /// assignment, because NumericUpDown.Value rejects values outside Minimum..Maximum.
        /// </summary>
        private readonly NumericUpDown _kotPayi = Sayi(0m, 1000m, 2);
        /// <summary>
        /// A minimum of 0.1 keeps the axis text height above zero.
        /// </summary>
        private readonly NumericUpDown _yaziMm = Sayi(0.1m, 100m, 2);
        private readonly NumericUpDown _kmAra = Sayi(0m, 100000m, 2);
        private readonly NumericUpDown _kmAna = Sayi(0m, 100000m, 2);
        private readonly NumericUpDown _kotAra = Sayi(0m, 10000m, 3);
        private readonly NumericUpDown _kotAna = Sayi(0m, 10000m, 3);
        private readonly TextBox _baslik = new TextBox { Width = 460 };
        private readonly NumericUpDown _baslikMm = Sayi(0m, 100m, 2);
        private readonly CheckBox _lejant = Kutu("Lejant (ızgaranın sol üstünde profillerin adları ve renkleri)");
        private readonly CheckBox _mukayese = Kutu("Mukayese kotu (ızgaranın sol altında \"M.K.= ...\")");
        private readonly CheckBox _kmYazilari = Kutu("Ana ızgara çizgilerinde kilometre yazıları (ızgaranın altında)");
        private readonly CheckBox _kotSolda = Kutu("Kot yazıları solda");
        private readonly CheckBox _kotSagda = Kutu("Kot yazıları sağda");
        /// <summary>
        /// 0 to 6 decimals, the same range BantlariTopla accepts for a band's Ondalık cell.
        /// </summary>
        private readonly NumericUpDown _kotOndalik = Sayi(0m, 6m, 0);
        private readonly DataGridView _bantlar = Tablo();
        private readonly NumericUpDown _bantAraligi = Sayi(0m, 100000m, 2);
        private readonly NumericUpDown _bantBaslikMm = Sayi(0m, 1000m, 1);
        private readonly NumericUpDown _bantYaziMm = Sayi(0.1m, 100m, 2);
        private readonly CheckBox _bantGeometri = Kutu("Bantlara yatay geometri birleşimleri ve PVI'ler de eklensin");
        private readonly DataGridView _bilesenler = Tablo();
        private readonly TextBox _araziRenkleri = new TextBox { Width = 460 };

        public ProfilGorunumuStiliForm(string sablonAdi, Action<string> kaydedildi)
        {
            // The copy is what gets edited, so closing without applying leaves the found template
            // as it was.
            var kayitli = ProfilSablonlari.Bul(sablonAdi);
            _calisma = kayitli.Kopyala();
            _kayitliAd = kayitli.Ad;
            _kaydedildi = kaydedildi;

            Text = "Profil Görünümü Stili - " + kayitli.Ad;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(860, 560);
            MinimumSize = new Size(640, 460);
            MinimizeBox = false;
            ShowInTaskbar = false;

            // Leaves room for the 46-pixel button bar docked below the tabs.
            _sekmeler.Size = new Size(ClientSize.Width, ClientSize.Height - 46);
            // Tabs and grid columns must exist before Doldur writes into them.
            SekmeleriKur();

            var dugmeler = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 46,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                Padding = new Padding(8, 9, 8, 0)
            };
            var tamam = new Button { Text = "Tamam", Size = new Size(90, 27) };
            var iptal = new Button { Text = "İptal", Size = new Size(90, 27), DialogResult = DialogResult.Cancel };
            var uygula = new Button { Text = "Uygula", Size = new Size(90, 27) };
            // Closes with OK only when Uygula succeeds; a validation or save error keeps the
            // dialog open.
            tamam.Click += delegate { if (Uygula()) DialogResult = DialogResult.OK; };
            uygula.Click += delegate { Uygula(); };
            _durum.Margin = new Padding(3, 7, 12, 3);
            // With RightToLeft flow the first control added is rightmost, so from left to right
            // the bar reads status text, Tamam, İptal, Uygula.
            dugmeler.Controls.AddRange(new Control[] { uygula, iptal, tamam, _durum });

            CancelButton = iptal;
            // The fill-docked tabs are added before the bottom bar so they take only the space the
            // bar leaves.
            Controls.Add(_sekmeler);
            Controls.Add(dugmeler);

            // Filling last clears _degisti after the change events that setting each control
            // raises.
            Doldur();
            _durum.Text = ProfilSablonlari.KullaniciSablonuMu(kayitli.Ad)
                ? "Kullanıcı şablonu"
                : "Hazır şablon: değiştirip uygularsanız sizin şablonunuz olarak saklanır.";
            FormClosing += delegate(object s, FormClosingEventArgs e)
            {
                // Asks only when the dialog is not ending with OK, something was changed, and the
                // close came from the user rather than, for example, application shutdown.
                if (DialogResult != DialogResult.OK && _degisti && e.CloseReason == CloseReason.UserClosing)
                {
                    DialogResult secim = MessageBox.Show(this,
                        "\"" + _calisma.Ad + "\" stilindeki değişiklikler uygulanmadı. Uygulansın mı?",
                        Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    // Cancel keeps the form open, Yes applies and keeps it open if applying fails,
                    // and No lets it close with the edits discarded.
                    if (secim == DialogResult.Cancel || (secim == DialogResult.Yes && !Uygula()))
                        e.Cancel = true;
                }
            };
        }

        /// <summary>
        /// Each call builds a new combo, because one control instance can sit in only one place;
        /// both scale fields get the same preset list.
        /// </summary>
        private static ComboBox OlcekKutusu()
        {
            var k = new ComboBox { Width = 120, DropDownStyle = ComboBoxStyle.DropDown };
            k.Items.AddRange(Olcekler);
            return k;
        }

        private static NumericUpDown Sayi(decimal min, decimal max, int ondalik)
        {
            var n = new NumericUpDown
            {
                Minimum = min,
                Maximum = max,
                DecimalPlaces = ondalik,
                Width = 120,
                TextAlign = HorizontalAlignment.Right
            };
            // Whole-number fields step by 1, fields with decimals by 0.5.
            n.Increment = ondalik == 0 ? 1 : 0.5m;
            return n;
        }

        private static CheckBox Kutu(string metin)
        {
            return new CheckBox { Text = metin, AutoSize = true };
        }

        /// <summary>
        /// Rows cannot be added or deleted by the user, so grid rows stay one-to-one with the band
        /// list or the component list; rows change only through the band buttons or a refill.
        /// </summary>
        private static DataGridView Tablo()
        {
            return new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                MultiSelect = false,
                BackgroundColor = SystemColors.Window,
                Dock = DockStyle.Fill
            };
        }

        private static decimal D(double d, NumericUpDown n)
        {
            // Clamps a stored double into the control's range; for example, a KotPayi of 1500 is
            // shown as 1000 in _kotPayi.
            return Math.Max(n.Minimum, Math.Min(n.Maximum, (decimal)d));
        }

        // ------------- alanların kurulması ve okunması -------------

        private TableLayoutPanel Sayfa(string ad)
        {
            var sayfa = new TabPage(ad) { Padding = new Padding(10), UseVisualStyleBackColor = true };
            // Two columns: labels size to their text, and the input column takes the rest of the
            // width.
            var tablo = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            tablo.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tablo.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            sayfa.Controls.Add(tablo);
            _sekmeler.TabPages.Add(sayfa);
            return tablo;
        }

        private void Satir(TableLayoutPanel tablo, string etiket, Control kontrol, string aciklama = null)
        {
            // The post-increment returns the old row count, which is the index of the new row.
            int satir = tablo.RowCount++;
            tablo.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            if (etiket != null)
                tablo.Controls.Add(new Label { Text = etiket, AutoSize = true, Margin = new Padding(3, 7, 12, 3) }, 0, satir);
            if (aciklama != null)
            {
                // A hint puts the control and a grey explanatory label side by side in one cell.
                var yan = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
                kontrol.Margin = new Padding(3);
                yan.Controls.Add(kontrol);
                yan.Controls.Add(new Label { Text = aciklama, AutoSize = true, ForeColor = SystemColors.GrayText, Margin = new Padding(8, 7, 3, 3) });
                kontrol = yan;
            }
            else
                kontrol.Margin = new Padding(3);

            tablo.Controls.Add(kontrol, etiket == null ? 0 : 1, satir);
            if (etiket == null) tablo.SetColumnSpan(kontrol, 2);
            // Watches the cell's control and its direct children, so the input inside a hint
            // wrapper is tracked; panels and labels are ignored by DegisiklikIzle.
            foreach (Control c in new[] { kontrol }.Concat(kontrol.Controls.Cast<Control>()))
                DegisiklikIzle(c);
        }

        /// <summary>
        /// Hooks the change event that fits each input type to set _degisti; any other control type
        /// is left alone. Combos use TextChanged, so typed scale text also counts as an edit.
        /// </summary>
        private void DegisiklikIzle(Control c)
        {
            TextBox tb = c as TextBox;
            if (tb != null) { tb.TextChanged += delegate { _degisti = true; }; return; }
            NumericUpDown n = c as NumericUpDown;
            if (n != null) { n.ValueChanged += delegate { _degisti = true; }; return; }
            CheckBox k = c as CheckBox;
            if (k != null) { k.CheckedChanged += delegate { _degisti = true; }; return; }
            ComboBox cb = c as ComboBox;
            if (cb != null) { cb.TextChanged += delegate { _degisti = true; }; return; }
        }

        private static Label Not(string metin)
        {
            // Grey note text that wraps at 700 pixels wide.
            return new Label { Text = metin, AutoSize = true, MaximumSize = new Size(700, 0), ForeColor = SystemColors.GrayText };
        }

        private void SekmeleriKur()
        {
            var bilgi = Sayfa("Bilgi");
            Satir(bilgi, "Ad:", _ad);
            Satir(bilgi, "Açıklama:", _aciklama);
            Satir(bilgi, null, Not("Profil görünümleri şablonu adıyla kullanır. Ad değiştirilirse bu pencerenin açıldığı profil görünümü yeni ada geçer; eski adı kullanan diğer görünümler varsayılan şablonla çizilir."));

            var grafik = Sayfa("Grafik");
            Satir(grafik, "Yatay ölçek  1/", _yatayOlcek);
            Satir(grafik, "Düşey ölçek  1/", _duseyOlcek);
            Satir(grafik, "Düşey abartma:", _abartma);
            Satir(grafik, "Kot payı (m):", _kotPayi, "otomatik kot aralığında en düşük/en yüksek kotun altına/üstüne");
            Satir(grafik, "Eksen yazısı (mm):", _yaziMm, "kot/km eksen yazıları, lejant ve mukayese kotu");
            // Recomputes the exaggeration label as either scale is typed or picked.
            _yatayOlcek.TextChanged += delegate { AbartmayiYaz(); };
            _duseyOlcek.TextChanged += delegate { AbartmayiYaz(); };

            var izgara = Sayfa("Izgara");
            Satir(izgara, "Km ara çizgi aralığı (m):", _kmAra, "0: çizilmez");
            Satir(izgara, "Km ana çizgi aralığı (m):", _kmAna);
            Satir(izgara, "Kot ara çizgi aralığı (m):", _kotAra, "0: çizilmez");
            Satir(izgara, "Kot ana çizgi aralığı (m):", _kotAna);
            Satir(izgara, null, Not("Izgara, çerçeve ve ordinat çizgilerinin görünürlüğü, tabakası ve rengi Görünüm sekmesindedir."));

            var baslik = Sayfa("Başlık");
            Satir(baslik, "Başlık metni:", _baslik);
            Satir(baslik, null, Not("Yer tutucular: {GUZERGAH} {YATAY} {DUSEY} {BASKM} {BITKM}. Boş: başlık yazılmaz."));
            Satir(baslik, "Başlık yazısı (mm):", _baslikMm);
            Satir(baslik, null, _lejant);
            Satir(baslik, null, _mukayese);

            var yatay = Sayfa("Yatay Eksenler");
            Satir(yatay, null, _kmYazilari);
            Satir(yatay, null, Not("Kilometre bandı kullanılıyorsa genellikle kapatılır. Yazı yüksekliği Grafik sekmesindeki eksen yazısıdır; bant istasyonları ve bant yazıları Bantlar sekmesindedir."));

            var dusey = Sayfa("Düşey Eksenler");
            Satir(dusey, null, _kotSolda);
            Satir(dusey, null, _kotSagda);
            Satir(dusey, "Kot ondalık:", _kotOndalik);
            Satir(dusey, null, Not("Kot yazıları ana kot ızgara çizgilerinde (ana aralık 0 ise her ara çizgide) yazılır."));

            BantlarSekmesi();
            GorunumSekmesi();

            _ozetSekmesi = new TabPage("Özet") { Padding = new Padding(6) };
            _ozetSekmesi.Controls.Add(_ozet);
            _ozet.PropertyValueChanged += delegate { _degisti = true; };
            _sekmeler.TabPages.Add(_ozetSekmesi);
            // Before leaving any normal tab, fields are copied into _calisma so the summary (or a
            // later tab) sees current values; the error text from Topla is dropped here, and an
            // unreadable scale keeps its previous value.
            _sekmeler.Deselecting += delegate(object s, TabControlCancelEventArgs e)
            {
                if (e.TabPage != _ozetSekmesi)
                    Topla();
            };
            _sekmeler.Selected += delegate(object s, TabControlEventArgs e)
            {
                if (e.TabPage == _ozetSekmesi)
                {
                    // Reassigned on every visit so the grid reflects what Topla just wrote.
                    _ozet.SelectedObject = _calisma;
                    _ozet.Refresh();
                }
            };
            _sekmeler.Deselected += delegate(object s, TabControlEventArgs e)
            {
                // Leaving the summary refills every field from _calisma to show PropertyGrid
                // edits; Doldur clears _degisti, so the earlier flag is restored afterwards.
                if (e.TabPage == _ozetSekmesi)
                {
                    var degisti = _degisti;
                    Doldur();
                    _degisti = degisti;
                }
            };
        }

        private void AbartmayiYaz()
        {
            double yatay, dusey;
            // Horizontal over vertical scale, for example 1000 and 100 giving "10 kat"; if either
            // scale cannot be read, "-" is shown.
            _abartma.Text = OlcekOku(_yatayOlcek, out yatay) && OlcekOku(_duseyOlcek, out dusey)
                ? (yatay / dusey).ToString("0.###", CultureInfo.InvariantCulture) + " kat"
                : "-";
        }

        private static bool OlcekOku(ComboBox k, out double olcek)
        {
            // Accepts "1000" or "1/1000"; the "1/" prefix is stripped before parsing, and zero or
            // negative scales are rejected.
            string yazi = (k.Text ?? "").Trim();
            if (yazi.StartsWith("1/")) yazi = yazi.Substring(2);
            return NcnDosyasi.SayiOku(yazi, out olcek) && olcek > 0;
        }

        // Tür bu satırın profil sayısını belirler; kullanılmayan profil hücreleri girilemez yapılır.
        private static void ProfilHucreleriniAyarla(DataGridViewRow satir, BantTuru tur)
        {
            int sayi = BantTanimi.ProfilSayisi(tur);
            // Columns 3 and 4 are Profil1 and Profil2; Profil1 is open when the type uses at least
            // one profile, Profil2 only when it uses two. For example, a type with one profile
            // greys out and locks only Profil2. Color.Empty restores the default cell colors.
            foreach (int c in new[] { 3, 4 })
            {
                bool var = c == 3 ? sayi >= 1 : sayi >= 2;
                satir.Cells[c].ReadOnly = !var;
                satir.Cells[c].Style.BackColor = var ? Color.Empty : Color.FromArgb(240, 240, 240);
                satir.Cells[c].Style.ForeColor = var ? Color.Empty : SystemColors.GrayText;
            }
        }

        private static string BantTurAdi(BantTuru t)
        {
            // Uses the enum member's Description attribute, or its name when it has none; this
            // text is both what the grid shows and the key used to find the value again, and
            // FindIndex returns the first match.
            FieldInfo alan = typeof(BantTuru).GetField(t.ToString());
            return (alan?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault()
                as DescriptionAttribute)?.Description ?? t.ToString();
        }

        private void BantlarSekmesi()
        {
            var sayfa = new TabPage("Bantlar") { Padding = new Padding(10), UseVisualStyleBackColor = true };

            // Four columns hold two label/control pairs per row above the band grid.
            var ust = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 4, AutoSize = true };
            Action<string, Control, int, int> etiketliEkle = (etiket, c, sutun, satir) =>
            {
                ust.Controls.Add(new Label { Text = etiket, AutoSize = true, Margin = new Padding(3, 7, 6, 3) }, sutun, satir);
                ust.Controls.Add(c, sutun + 1, satir);
                DegisiklikIzle(c);
            };
            etiketliEkle("İstasyon aralığı (m):", _bantAraligi, 0, 0);
            etiketliEkle("Başlık sütunu (mm):", _bantBaslikMm, 2, 0);
            etiketliEkle("Bant yazısı (mm):", _bantYaziMm, 0, 1);
            // The geometry check box fills the second row's right half (columns 2 and 3).
            ust.Controls.Add(_bantGeometri, 2, 1);
            ust.SetColumnSpan(_bantGeometri, 2);
            DegisiklikIzle(_bantGeometri);

            var dugmeler = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, Padding = new Padding(0, 4, 0, 0) };
            // Adds a button that runs the given action on click.
            Func<string, Action, Button> dugmeEkle = (metin, eylem) =>
            {
                var b = new Button { Text = metin, AutoSize = true };
                b.Click += delegate { eylem(); };
                dugmeler.Controls.Add(b);
                return b;
            };

            dugmeEkle("Bant Ekle", () => BantIslemi(delegate(System.Collections.Generic.List<BantTanimi> l)
            {
                // A new band is appended with fixed defaults; int.MaxValue is clamped in
                // BantIslemi to the last row, so the new band ends up selected.
                l.Add(new BantTanimi(BantTuru.Kilometre, "KİLOMETRE", 15, 2));
            }, int.MaxValue));
            // An offset of 0 keeps the selection on the same index, clamped to the new last row
            // when the deleted band was last.
            dugmeEkle("Sil", () => BantIslemi(delegate(System.Collections.Generic.List<BantTanimi> l, int i) { l.RemoveAt(i); }, 0));
            // Yer swaps with the neighbour and the selection follows the moved band. For example,
            // moving row 2 up swaps rows 2 and 1 and selects row 1; at row 0 nothing swaps and the
            // selection stays at Max(0, -1) = 0.
            dugmeEkle("▲ Yukarı", () => BantIslemi(delegate(System.Collections.Generic.List<BantTanimi> l, int i) { Yer(l, i, i - 1); }, -1));
            dugmeEkle("▼ Aşağı", () => BantIslemi(delegate(System.Collections.Generic.List<BantTanimi> l, int i) { Yer(l, i, i + 1); }, 1));

            var tur = new DataGridViewComboBoxColumn
            {
                HeaderText = "Tür",
                Width = 190,
                DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton,
                FlatStyle = FlatStyle.Flat
            };
            // Combo items are display names, so type cell values are strings that must be mapped
            // back through BantTurAdi.
            tur.Items.AddRange(BantTurleri.Select(BantTurAdi).Cast<object>().ToArray());
            _bantlar.Columns.Add(tur);
            _bantlar.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Başlık", Width = 190 });
            _bantlar.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Yükseklik (mm)", Width = 90 });
            _bantlar.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Profil1", Width = 120, ToolTipText = "Kotu yazılan profil (kot farkında Profil1 - Profil2): yüzey boykesitinin adı ya da \"Kırmızı kot (proje)\". Boş: arazi kotunda ilk yüzey boykesiti, proje kotunda proje hattı" });
            _bantlar.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Profil2", Width = 120, ToolTipText = "Yalnız kot farkı bandında: Profil1'den çıkarılan profil. Boş: proje hattı" });
            _bantlar.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Aralık (m)", Width = 70, ToolTipText = "Bandın istasyon aralığı; 0: istasyon aralığı" });
            _bantlar.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Ondalık", Width = CizgiOrnegiGenisligi });
            _bantlar.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Yazı (mm)", Width = 70, ToolTipText = "0: bant yazısı yüksekliği" });
            // Sorting is disabled so grid row i always stays list index i, which BantlariTopla and
            // the row buttons rely on.
            foreach (DataGridViewColumn c in _bantlar.Columns) c.SortMode = DataGridViewColumnSortMode.NotSortable;
            _bantlar.CurrentCellDirtyStateChanged += delegate
            {
                // Commits a combo pick at once, so CellValueChanged fires on selection instead of
                // only when the cell is left.
                if (_bantlar.IsCurrentCellDirty && _bantlar.CurrentCell is DataGridViewComboBoxCell)
                    _bantlar.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _bantlar.CellValueChanged += delegate(object s, DataGridViewCellEventArgs e)
            {
                _degisti = true;
                // A type change immediately locks or unlocks the Profil cells for the new type.
                if (e.RowIndex >= 0 && e.ColumnIndex == 0)
                {
                    string turAdi = Convert.ToString(_bantlar.Rows[e.RowIndex].Cells[0].Value);
                    int i = Array.FindIndex(BantTurleri, t => BantTurAdi(t) == turAdi);
                    if (i >= 0)
                        ProfilHucreleriniAyarla(_bantlar.Rows[e.RowIndex], BantTurleri[i]);
                }
            };
            // Suppresses the grid's default exception dialog for cell values it cannot format or
            // parse, such as a combo value not in its item list.
            _bantlar.DataError += delegate(object s, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };

            // The top padding separates the grid from the settings panel above it.
            var bantlarPaneli = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 6, 0, 0) };
            bantlarPaneli.Controls.Add(_bantlar);

            // The fill panel is added before the bottom and top strips so it gets only the space
            // they leave.
            sayfa.Controls.Add(bantlarPaneli);
            sayfa.Controls.Add(dugmeler);
            sayfa.Controls.Add(ust);
            _sekmeler.TabPages.Add(sayfa);
        }

        private static void Yer(System.Collections.Generic.List<BantTanimi> l, int i, int j)
        {
            // An index moved past either end is ignored, so the list is unchanged.
            if (j < 0 || j >= l.Count) return;
            var g = l[i]; l[i] = l[j]; l[j] = g;
        }

        private void BantIslemi(Action<System.Collections.Generic.List<BantTanimi>> islem, int secilecek)
        {
            // Pending grid edits are written back first, because the refill after the operation
            // rebuilds every row from the list.
            BantlariTopla();
            islem(_calisma.Bantlar);
            // Selection is clamped to the last index; with an empty list that is -1, and
            // BantlariDoldur then selects nothing.
            BantlariDoldur(Math.Min(secilecek, _calisma.Bantlar.Count - 1));
            _degisti = true;
        }

        private void BantIslemi(Action<System.Collections.Generic.List<BantTanimi>, int> islem, int kayma)
        {
            BantlariTopla();
            // Needs a current row; with none, or one outside the list, nothing changes and
            // _degisti is left as it was.
            int i = _bantlar.CurrentCell?.RowIndex ?? -1;
            if (i < 0 || i >= _calisma.Bantlar.Count) return;
            islem(_calisma.Bantlar, i);
            // The new selection is the old row plus the offset, kept within 0 and the last index.
            BantlariDoldur(Math.Max(0, Math.Min(i + kayma, _calisma.Bantlar.Count - 1)));
            _degisti = true;
        }

        private void BantlariDoldur(int secilecek)
        {
            // Rows are rebuilt from scratch; a null band list is treated as empty.
            _bantlar.Rows.Clear();
            foreach (var b in _calisma.Bantlar ?? new System.Collections.Generic.List<BantTanimi>())
            {
                _bantlar.Rows.Add(
                    BantTurAdi(b.Tur),
                    b.Baslik,
                    b.YukseklikMm.ToString("0.##", CultureInfo.InvariantCulture),
                    string.IsNullOrWhiteSpace(b.Profil1) ? b.Boykesit : b.Profil1,
                    b.Profil2,
                    b.Aralik.ToString("0.###", CultureInfo.InvariantCulture),
                    b.Ondalik.ToString(CultureInfo.InvariantCulture),
                    b.YaziMm.ToString("0.##", CultureInfo.InvariantCulture));
                // Each new row gets its Profil cells locked or unlocked for its type.
                ProfilHucreleriniAyarla(_bantlar.Rows[_bantlar.Rows.Count - 1], b.Tur);
            }
            // The current cell can only be set once the grid has a handle; the selection goes to
            // the Başlık column rather than the type combo.
            if (_bantlar.IsHandleCreated && _bantlar.Rows.Count > 0 && secilecek >= 0)
                _bantlar.CurrentCell = _bantlar.Rows[Math.Min(secilecek, _bantlar.Rows.Count - 1)].Cells[1];
        }

        private void BantlariTopla()
        {
            // Commits a cell still being edited so its text is included.
            _bantlar.EndEdit();
            // Creates the band list when it is null, so the rest of the form can rely on it
            // existing.
            var l = _calisma.Bantlar ?? (_calisma.Bantlar = new System.Collections.Generic.List<BantTanimi>());
            // Copies rows back by position up to the shorter of the two counts; rows and list stay
            // the same length because only the band buttons change them.
            for (int s = 0; s < _bantlar.Rows.Count && s < l.Count; s++)
            {
                DataGridViewRow r = _bantlar.Rows[s];
                BantTanimi b = l[s];
                string turAdi = Convert.ToString(r.Cells[0].Value);
                int ti = Array.FindIndex(BantTurleri, t => BantTurAdi(t) == turAdi);
                // An unknown type name leaves the band's type as it was.
                if (ti >= 0) b.Tur = BantTurleri[ti];
                b.Baslik = Convert.ToString(r.Cells[1].Value) ?? "";
                double v;
                // Numeric cells are only taken when they parse and are in range: height above 0,
                // interval and text size 0 or more, decimals 0 to 6. Otherwise the old value
                // stays, and the next refill shows it again; for example, "abc" typed as a height
                // is discarded.
                if (NcnDosyasi.SayiOku(Convert.ToString(r.Cells[2].Value), out v) && v > 0) b.YukseklikMm = v;
                b.Profil1 = (Convert.ToString(r.Cells[3].Value) ?? "").Trim();
                b.Profil2 = (Convert.ToString(r.Cells[4].Value) ?? "").Trim();
                // The legacy field is emptied because its text now lives in Profil1.
                b.Boykesit = "";
                if (NcnDosyasi.SayiOku(Convert.ToString(r.Cells[5].Value), out v) && v >= 0) b.Aralik = v;
                int ondalik;
                if (int.TryParse(Convert.ToString(r.Cells[6].Value), out ondalik) && ondalik >= 0 && ondalik <= 6) b.Ondalik = ondalik;
                if (NcnDosyasi.SayiOku(Convert.ToString(r.Cells[7].Value), out v) && v >= 0) b.YaziMm = v;
            }
        }

        private void GorunumSekmesi()
        {
            var sayfa = new TabPage("Görünüm") { Padding = new Padding(10), UseVisualStyleBackColor = true };
            var not = new Label
            {
                Dock = DockStyle.Top,
                Height = 34,
                ForeColor = SystemColors.GrayText,
                Text = "Bileşen görünümü. Tabaka çizimde yoksa \"Tabaka Rengi\" ile oluşturulur. Renk boşsa (Tabakadan) tabakanın rengi; kalınlık 0 ise tabakanın kalınlığı kullanılır. Renk hücresine tıklayarak değiştirin."
            };
            // Component names are fixed; only the style columns can be edited.
            _bilesenler.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Bileşen", ReadOnly = true, Width = 120 });
            _bilesenler.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Görünür", Width = 52 });
            _bilesenler.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Tabaka", Width = 150 });
            // Both color columns are read-only; colors change only through the menu opened by
            // clicking the cell.
            _bilesenler.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Renk", ReadOnly = true, Width = 92 });
            _bilesenler.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Tabaka Rengi", ReadOnly = true, Width = 100 });
            _bilesenler.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Kalınlık (mm)", Width = 75 });
            var cizgiTipi = new DataGridViewComboBoxColumn
            {
                HeaderText = "Çizgi Tipi",
                Width = 145,
                FlatStyle = FlatStyle.Flat,
                DisplayStyleForCurrentCellOnly = true
            };
            // Items follow CizgiTipiCizici.Sirali, and CizgiTipiListesi_DrawItem uses the item
            // index to look up that same array, so the order must match.
            foreach (var t in CizgiTipiCizici.Sirali)
                cizgiTipi.Items.Add(CizgiTipiCevirici.ConvertToString(t));
            _bilesenler.Columns.Add(cizgiTipi);
            _bilesenler.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = "Çizgi Ölçeği",
                Width = 72,
                ToolTipText = "Büyüdükçe desen seyrekleşir, küçüldükçe sıklaşır. 1: normal."
            });
            foreach (DataGridViewColumn c in _bilesenler.Columns) c.SortMode = DataGridViewColumnSortMode.NotSortable;
            _bilesenler.Columns[0].DefaultCellStyle.BackColor = Color.FromArgb(244, 244, 244);

            _bilesenler.CurrentCellDirtyStateChanged += delegate
            {
                // Check box and combo edits commit at once, so each click or pick reaches
                // Bilesen_CellValueChanged without leaving the cell.
                if (_bilesenler.IsCurrentCellDirty &&
                    (_bilesenler.CurrentCell is DataGridViewCheckBoxCell || _bilesenler.CurrentCell is DataGridViewComboBoxCell))
                    _bilesenler.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            _bilesenler.EditingControlShowing += delegate(object s, DataGridViewEditingControlShowingEventArgs e)
            {
                ComboBox k = e.Control as ComboBox;
                if (k == null) return;
                // The removal first means the draw handler is attached at most once each time the
                // editing combo is shown again.
                k.DrawItem -= CizgiTipiListesi_DrawItem;
                // Only the line type column (6) is owner-drawn; any other combo draws normally.
                k.DrawMode = _bilesenler.CurrentCell?.ColumnIndex == 6 ? DrawMode.OwnerDrawFixed : DrawMode.Normal;
                if (k.DrawMode == DrawMode.OwnerDrawFixed)
                {
                    k.DrawItem += CizgiTipiListesi_DrawItem;
                    // A wider dropdown leaves room for the pattern sample, name and description on
                    // each row.
                    k.DropDownWidth = 402;
                    k.MaxDropDownItems = 18;
                }
            };
            _bilesenler.CellValueChanged += Bilesen_CellValueChanged;
            _bilesenler.CellPainting += Bilesen_CellPainting;
            _bilesenler.CellClick += delegate(object s, DataGridViewCellEventArgs e)
            {
                // A click on either color column opens the color menu; column 4 edits the layer
                // color, column 3 the component color.
                if (e.RowIndex >= 0 && (e.ColumnIndex == 3 || e.ColumnIndex == 4))
                    RenkMenusu(e.RowIndex, e.ColumnIndex == 4);
            };
            _bilesenler.DataError += delegate(object s, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };

            var alt = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, Padding = new Padding(0, 6, 0, 0), WrapContents = false };
            // Free-text field for the ground profile colors; it is written back by Topla like the
            // other fields.
            alt.Controls.Add(new Label { Text = "Yüzey profili renkleri:", AutoSize = true, Margin = new Padding(3, 6, 6, 3) });
            alt.Controls.Add(_araziRenkleri);
            alt.Controls.Add(new Label { Text = "#RRGGBB; ile ayrılır, profillere sırayla", AutoSize = true, ForeColor = SystemColors.GrayText, Margin = new Padding(6, 6, 3, 3) });
            DegisiklikIzle(_araziRenkleri);
            var tabloPaneli = new Panel { Dock = DockStyle.Fill };
            tabloPaneli.Controls.Add(_bilesenler);
            sayfa.Controls.Add(tabloPaneli);
            sayfa.Controls.Add(alt);
            sayfa.Controls.Add(not);
            _sekmeler.TabPages.Add(sayfa);
        }

        private static string RenkAdi(Color renk, string bos)
        {
            // An empty color shows the placeholder text; named colors show their name; other
            // colors show as #RRGGBB with alpha dropped, for example RGB 255,128,0 as "#FF8000".
            if (renk.IsEmpty) return bos;
            return renk.IsNamedColor ? renk.Name : ColorTranslator.ToHtml(Color.FromArgb(renk.R, renk.G, renk.B));
        }

        private void BilesenleriDoldur()
        {
            // Null styles are skipped, so grid row i is always list entry i, which the change,
            // paint and menu handlers index by.
            _bilesenListesi = _calisma.Bilesenler().Where(b => b.Value != null).ToList();
            _bilesenler.CellValueChanged -= Bilesen_CellValueChanged;   // Mono'nun tablosu satır eklerken de bu olayı verir
            _bilesenler.Rows.Clear();
            foreach (var b in _bilesenListesi)
            {
                // Rows.Add returns the index of the row just added.
                int i = _bilesenler.Rows.Add(
                    b.Key,
                    b.Value.Gorunur,
                    b.Value.Tabaka,
                    RenkAdi(b.Value.Renk, "Tabakadan"),
                    RenkAdi(b.Value.TabakaRengi, "Bileşen rengi"),
                    b.Value.Kalinlik > 0 ? b.Value.Kalinlik.ToString("0.##", CultureInfo.InvariantCulture) : "Tabakadan",
                    CizgiTipiCevirici.ConvertToString(b.Value.CizgiTipi),
                    b.Value.CizgiTipiOlcegi.ToString("0.###", CultureInfo.InvariantCulture));
                // For these three components the line type and pattern scale are locked;
                // Bilesen_CellPainting then leaves their line type cell to default painting.
                if (ReferenceEquals(b.Value, _calisma.Baslik) || ReferenceEquals(b.Value, _calisma.Yazi) || ReferenceEquals(b.Value, _calisma.BantYazisi))
                    _bilesenler.Rows[i].Cells[6].ReadOnly = _bilesenler.Rows[i].Cells[7].ReadOnly = true;
            }
            // Re-attached only after all rows exist, so filling does not count as an edit.
            _bilesenler.CellValueChanged += Bilesen_CellValueChanged;
        }

        private void Bilesen_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores events for rows outside the list, such as header rows or events raised while
            // the list is being rebuilt.
            if (_bilesenListesi == null || e.RowIndex < 0 || e.RowIndex >= _bilesenListesi.Count) return;
            var stil = _bilesenListesi[e.RowIndex].Value;
            var deger = _bilesenler.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            switch (e.ColumnIndex)
            {
                // An unchecked or null check box value means hidden.
                case 1: stil.Gorunur = deger as bool? ?? false; break;
                case 2: stil.Tabaka = (Convert.ToString(deger) ?? "").Trim(); break;
                // Blank text or "Tabakadan" sets the thickness to 0 (take it from the layer);
                // unreadable or negative text keeps the old value.
                case 5:
                    string kalinlik = Convert.ToString(deger) ?? "";
                    if (kalinlik.Trim().Length == 0 || kalinlik == "Tabakadan")
                        stil.Kalinlik = 0;
                    else
                    {
                        double sayi;
                        if (NcnDosyasi.SayiOku(kalinlik, out sayi) && sayi >= 0)
                            stil.Kalinlik = sayi;
                    }
                    int satirK = e.RowIndex;
                    // The cell text is rewritten after the event returns, so it always shows the
                    // stored value, either formatted or restored. Writing it again raises this
                    // handler once more, and that text parses back to the same value.
                    BeginInvoke(new Action(delegate { _bilesenler.Rows[satirK].Cells[5].Value = stil.Kalinlik > 0 ? stil.Kalinlik.ToString("0.##", CultureInfo.InvariantCulture) : "Tabakadan"; }));
                    break;
                // Display text is turned back into the enum value through the same converter that
                // produced it.
                case 6: stil.CizgiTipi = (CizgiTipi)CizgiTipiCevirici.ConvertFromString(Convert.ToString(deger)); break;
                case 7:
                    double olcek;
                    // Only a positive pattern scale is taken; otherwise the cell is reset to the
                    // previous one below.
                    if (NcnDosyasi.SayiOku(Convert.ToString(deger) ?? "", out olcek) && olcek > 0)
                        stil.CizgiTipiOlcegi = olcek;
                    int satirO = e.RowIndex;
                    BeginInvoke(new Action(delegate { _bilesenler.Rows[satirO].Cells[7].Value = stil.CizgiTipiOlcegi.ToString("0.###", CultureInfo.InvariantCulture); }));
                    break;
                // Columns 0, 3 and 4 change nothing here; colors are stored by RenkAta, which sets
                // _degisti itself.
                default: return;
            }
            _degisti = true;
        }

        private void CizgiTipiListesi_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            // Index -1 is passed when there is no item to draw; only the background is painted
            // then.
            if (e.Index < 0)
                return;
            var tip = CizgiTipiCizici.Sirali[e.Index];
            // The closed combo's own box gets a compact sample and name; open dropdown rows are
            // drawn by SatirCiz with a description as well.
            if ((e.State & DrawItemState.ComboBoxEdit) != 0)
            {
                CizgiTipiCizici.OrnekCiz(e.Graphics, new Rectangle(e.Bounds.Left + 4, e.Bounds.Top, CizgiOrnegiGenisligi, e.Bounds.Height), tip, e.ForeColor, 1.5f, 1f);
                TextRenderer.DrawText(e.Graphics, CizgiTipiCizici.Ad(tip), e.Font,
                    new Rectangle(e.Bounds.Left + CizgiOrnegiGenisligi + 10, e.Bounds.Top, e.Bounds.Width - CizgiOrnegiGenisligi - 10, e.Bounds.Height),
                    e.ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
                return;
            }
            CizgiTipiCizici.SatirCiz(e.Graphics, e.Bounds, tip, CizgiTipiCizici.Ad(tip), CizgiTipiCizici.Aciklama(tip), e.Font, e.ForeColor);
        }

        private void CizgiTipiHucresiCiz(DataGridViewCellPaintingEventArgs e, CizgiTipi tip)
        {
            // Paints the background, then a pattern sample and the converter's name for the line
            // type; setting Handled stops the grid from drawing the plain text over it.
            e.PaintBackground(e.CellBounds, true);
            // Uses the selection text color on selected cells so the sample stays visible against
            // the highlight.
            Color ink = (e.State & DataGridViewElementStates.Selected) != 0 ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;
            CizgiTipiCizici.OrnekCiz(
                e.Graphics, new Rectangle(e.CellBounds.X + 4, e.CellBounds.Y, CizgiOrnegiGenisligi, e.CellBounds.Height - 1), tip, ink, 1.5f, 1f);
            TextRenderer.DrawText(e.Graphics, CizgiTipiCevirici.ConvertToString(tip), e.CellStyle.Font,
                new Rectangle(e.CellBounds.X + CizgiOrnegiGenisligi + 10, e.CellBounds.Y, e.CellBounds.Width - CizgiOrnegiGenisligi - 12, e.CellBounds.Height),
                ink, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            e.Handled = true;
        }

        private void Bilesen_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Paints only rows that have a matching list entry; any other cell gets default
            // painting.
            if (e.RowIndex < 0 || _bilesenListesi == null || e.RowIndex >= _bilesenListesi.Count)
                return;
            // Editable line type cells show the pattern sample; locked ones fall through to
            // default painting.
            if (e.ColumnIndex == 6 && !_bilesenler.Rows[e.RowIndex].Cells[6].ReadOnly)
            {
                CizgiTipiHucresiCiz(e, _bilesenListesi[e.RowIndex].Value.CizgiTipi);
                return;
            }
            if (e.ColumnIndex != 3 && e.ColumnIndex != 4)
                return;
            var stil = _bilesenListesi[e.RowIndex].Value;
            Color renk = e.ColumnIndex == 3 ? stil.Renk : stil.TabakaRengi;
            // Color cells get a 12-pixel swatch, centred vertically, followed by the color name.
            e.PaintBackground(e.CellBounds, true);
            var kare = new Rectangle(e.CellBounds.X + 4, e.CellBounds.Y + (e.CellBounds.Height - 12) / 2, 12, 12);
            // An empty color gets only the swatch outline, next to its placeholder text.
            if (!renk.IsEmpty)
                using (var fircaRenk = new SolidBrush(Color.FromArgb(renk.R, renk.G, renk.B))) e.Graphics.FillRectangle(fircaRenk, kare);
            e.Graphics.DrawRectangle(Pens.DimGray, kare);
            string metin = Convert.ToString(e.FormattedValue);
            TextRenderer.DrawText(e.Graphics, metin, e.CellStyle.Font,
                new Rectangle(kare.Right + 4, e.CellBounds.Y, e.CellBounds.Width - kare.Width - 10, e.CellBounds.Height),
                (e.State & DataGridViewElementStates.Selected) != 0 ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor,
                TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            e.Handled = true;
        }

        private void RenkMenusu(int satir, bool tabakaRengi)
        {
            // Style and row are captured for the menu actions, which run later when an item is
            // clicked.
            var stil = _bilesenListesi[satir].Value;
            var menu = new ContextMenuStrip();
            // The first item clears the color; its wording shows what an empty value means for
            // each column.
            menu.Items.Add(tabakaRengi ? "Bileşen rengi (boş)" : "Tabakadan (ByLayer)", null,
                delegate { RenkAta(Color.Empty); });
            menu.Items.Add("Renk Seç...", null, delegate
            {
                var mevcut = tabakaRengi ? stil.TabakaRengi : stil.Renk;
                // The dialog starts on white when no color is set, and the chosen color is stored
                // without alpha.
                using (var dialog = new ColorDialog { FullOpen = true, Color = mevcut.IsEmpty ? Color.White : mevcut })
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        RenkAta(Color.FromArgb(dialog.Color.R, dialog.Color.G, dialog.Color.B));
            });
            menu.Items.Add(new ToolStripSeparator());
            foreach (Color renk in new[] { Color.Red, Color.Yellow, Color.Lime, Color.Cyan, Color.Blue, Color.Magenta, Color.White, Color.Gray })
            {
                Color o = renk;
                // Each preset gets a 12x12 swatch image with a grey border as its menu icon.
                var resim = new Bitmap(12, 12);
                using (var g = Graphics.FromImage(resim)) { g.Clear(o); g.DrawRectangle(Pens.DimGray, 0, 0, 11, 11); }
                menu.Items.Add(o.Name, resim, delegate { RenkAta(o); });
            }
            // The menu opens just below the clicked cell.
            Rectangle hucre = _bilesenler.GetCellDisplayRectangle(tabakaRengi ? 4 : 3, satir, false);
            menu.Show(_bilesenler, new Point(hucre.Left, hucre.Bottom));

            // Stores the color in the style, updates the cell text and marks the form as changed;
            // the cell's own change event is ignored by Bilesen_CellValueChanged for these
            // columns.
            void RenkAta(Color renk)
            {
                if (tabakaRengi) stil.TabakaRengi = renk; else stil.Renk = renk;
                _bilesenler.Rows[satir].Cells[tabakaRengi ? 4 : 3].Value = RenkAdi(renk, tabakaRengi ? "Bileşen rengi" : "Tabakadan");
                _degisti = true;
            }
        }

        private void Doldur()
        {
            var s = _calisma;
            _ad.Text = s.Ad;
            _aciklama.Text = s.Aciklama;
            // Scales are shown with up to three decimals in invariant format, which OlcekOku
            // parses back.
            _yatayOlcek.Text = s.YatayOlcek.ToString("0.###", CultureInfo.InvariantCulture);
            _duseyOlcek.Text = s.DuseyOlcek.ToString("0.###", CultureInfo.InvariantCulture);
            // Called directly because TextChanged does not fire when the scale text is unchanged.
            AbartmayiYaz();
            _kotPayi.Value = D(s.KotPayi, _kotPayi);
            _yaziMm.Value = D(s.YaziMm, _yaziMm);
            _kmAra.Value = D(s.KmAraAralik, _kmAra);
            _kmAna.Value = D(s.KmAnaAralik, _kmAna);
            _kotAra.Value = D(s.KotAraAralik, _kotAra);
            _kotAna.Value = D(s.KotAnaAralik, _kotAna);
            _baslik.Text = s.BaslikMetni;
            _baslikMm.Value = D(s.BaslikMm, _baslikMm);
            _lejant.Checked = s.Lejant;
            _mukayese.Checked = s.MukayeseKotu;
            _kmYazilari.Checked = s.KmYazilari;
            _kotSolda.Checked = s.KotSolda;
            _kotSagda.Checked = s.KotSagda;
            _kotOndalik.Value = D(s.KotOndalik, _kotOndalik);
            _bantAraligi.Value = D(s.BantAraligi, _bantAraligi);
            _bantBaslikMm.Value = D(s.BantBaslikGenisligiMm, _bantBaslikMm);
            _bantYaziMm.Value = D(s.BantYaziMm, _bantYaziMm);
            _bantGeometri.Checked = s.BantGeometriNoktalari;
            // Refills the band grid with the first band selected.
            BantlariDoldur(0);
            BilesenleriDoldur();
            _araziRenkleri.Text = s.AraziRenkleri;
            // Setting the controls above raised their change events, so the flag is cleared last.
            _degisti = false;
        }

        // null dönerse tüm alanlar kaydedilmiş demektir
        private string Topla()
        {
            // Writes every field into _calisma even when a scale is invalid; that scale keeps its
            // previous value. Only the first error message is kept, so with both scales bad the
            // horizontal one is reported, and a blank name is reported only when the scales were
            // fine. Returns null when everything was read.
            var s = _calisma;
            string hata = null;
            s.Ad = _ad.Text.Trim();
            s.Aciklama = _aciklama.Text;
            double olcek;
            if (OlcekOku(_yatayOlcek, out olcek)) s.YatayOlcek = olcek; else hata = "Yatay ölçek sıfırdan büyük bir sayı olmalıdır (ör. 1000).";
            double dusey;
            if (OlcekOku(_duseyOlcek, out dusey)) s.DuseyOlcek = dusey; else hata = hata ?? "Düşey ölçek sıfırdan büyük bir sayı olmalıdır (ör. 100).";
            s.KotPayi = (double)_kotPayi.Value;
            s.YaziMm = (double)_yaziMm.Value;
            s.KmAraAralik = (double)_kmAra.Value;
            s.KmAnaAralik = (double)_kmAna.Value;
            s.KotAraAralik = (double)_kotAra.Value;
            s.KotAnaAralik = (double)_kotAna.Value;
            s.BaslikMetni = _baslik.Text;
            s.BaslikMm = (double)_baslikMm.Value;
            s.Lejant = _lejant.Checked;
            s.MukayeseKotu = _mukayese.Checked;
            s.KmYazilari = _kmYazilari.Checked;
            s.KotSolda = _kotSolda.Checked;
            s.KotSagda = _kotSagda.Checked;
            s.KotOndalik = (int)_kotOndalik.Value;
            s.BantAraligi = (double)_bantAraligi.Value;
            s.BantBaslikGenisligiMm = (double)_bantBaslikMm.Value;
            s.BantYaziMm = (double)_bantYaziMm.Value;
            s.BantGeometriNoktalari = _bantGeometri.Checked;
            // Band rows are read back by position.
            BantlariTopla();
            // Stil bileşenleri zaten _calisma.Bilesenler() referanslarıdır; tekrar atamaya
            // gerek yok, ama düzenleme hücresi hâlâ açıksa son değerini almak gerek.
            _bilesenler.EndEdit();
            // The ground color text is stored as typed.
            s.AraziRenkleri = _araziRenkleri.Text;
            if (string.IsNullOrWhiteSpace(s.Ad)) hata = hata ?? "Şablon adı boş olamaz.";
            return hata;
        }

        private bool Uygula()
        {
            // On the summary tab the fields may lag behind PropertyGrid edits, so Topla is skipped
            // (it would overwrite them with older field values) and only the name is checked.
            string hata = _sekmeler.SelectedTab == _ozetSekmesi
                ? (string.IsNullOrWhiteSpace(_calisma.Ad) ? "Şablon adı boş olamaz." : null)
                : Topla();
            if (hata != null)
            {
                MessageBox.Show(this, hata, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            try
            {
                // Ad değiştirildiyse eski ad, hazır şablonlardan biri değil de kullanıcı
                // şablonuysa silinir.
                if (!string.Equals(_kayitliAd, _calisma.Ad, StringComparison.OrdinalIgnoreCase)
                    && ProfilSablonlari.KullaniciSablonuMu(_kayitliAd)
                    && ProfilSablonlari.HazirSablonlar().All(h => h.Ad != _kayitliAd))
                    ProfilSablonlari.Sil(_kayitliAd);
                // The rename check is case-insensitive, so a change of letter case alone keeps the
                // old entry; the old name is removed before the template is saved under its
                // current name.
                ProfilSablonlari.Kaydet(_calisma);
            }
            catch (Exception ex)
            {
                // A failed save keeps the form open and leaves _kayitliAd unchanged, so the rename
                // is detected again on the next try.
                MessageBox.Show(this, "Şablon kaydedilemedi: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The saved name becomes the baseline for detecting the next rename.
            _kayitliAd = _calisma.Ad;
            Text = "Profil Görünümü Stili - " + _calisma.Ad;
            _durum.Text = "\"" + _calisma.Ad + "\" kaydedildi; bu şablonu kullanan profil görünümleri yenilendi.";
            _degisti = false;
            // The callback runs only after a successful save, with the name the template now has.
            _kaydedildi?.Invoke(_calisma.Ad);
            return true;
        }

        /// <summary>
        /// Parallel to the component grid rows: entry i holds the name and style shown in row i. It
        /// is null until BilesenleriDoldur first runs, which the handlers check.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, BilesenStili>> _bilesenListesi;
    }
}
