/*
 * A print dialog that edits a YazdirmaAyari object in place and previews where the chosen drawing
 * area lands on the selected paper. The constructor builds a column of grouped settings, a preview
 * column and a button row, then fills the controls from the settings with Doldur. After that,
 * every control change goes through one handler: Oku writes the values back, Durumlar updates
 * enabled states and the scale label, and the preview panel is repainted. Both the label and the
 * preview use Yerlesim, which combines the printer's page geometry with the extent returned by the
 * alanBul callback. The dialog ends with OK after a validated Oku, with Retry from the "Pencere <"
 * button, or with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;
namespace XmlToValnetix
{
    /// <summary>Yazıcı / kağıt / kalem tablosu / ölçek ayarları + yerleşim önizlemesi.</summary>
    public class YazdirForm : OlcekliForm
    {
        /// <summary>
        /// The settings object passed in is changed directly. Every Oku call writes the current
        /// control values into it, including calls made before the dialog is cancelled.
        /// </summary>
        private readonly YazdirmaAyari _ayar;
        /// <summary>
        /// Returns the extent for an area choice as four numbers, which are passed in order to
        /// YazdirmaYerlesimi.Hesapla. A null result is treated as having nothing to print: no
        /// objects, or no window chosen yet.
        /// </summary>
        private readonly Func<YazdirmaAlani, double[]> _alanBul;
        /// <summary>
        /// Used only by the preview button, to build a printer from the settings as they stand at
        /// that moment.
        /// </summary>
        private readonly Func<YazdirmaAyari, CizimYazdirici> _yazdiriciOlustur;
        private readonly List<KeyValuePair<Color, string>> _cizimRenkleri;
        private readonly string _belgeAdi;
        /// <summary>
        /// The change handlers return at once while this is true. It is cleared only at the end of
        /// the constructor, after the controls are filled and wired.
        /// </summary>
        private bool _yukleniyor = true;
        /// <summary>
        /// All of these are drop-down lists, so the user can only pick listed items. Their indexes
        /// are mapped onto enums and fixed arrays in Doldur and Oku.
        /// </summary>
        private readonly ComboBox _yazici = Liste(280), _kagit = Liste(280), _alan = Liste(170), _renkModu = Liste(170),
            _varsayilanKalinlik = Liste(110), _dpi = Liste(110);
        private readonly RadioButton _dikey = new RadioButton { Text = "Dikey", AutoSize = true }, _yatay = new RadioButton { Text = "Yatay", AutoSize = true };
        private readonly CheckBox _sigdir = Kutu("Kağıda sığdır"), _ortala = Kutu("Basılabilir alanda ortala"),
            _nesneKalinliklari = Kutu("Obje / tabaka çizgi kalınlıklarıyla yazdır"), _uydu = Kutu("Uydu görüntüsünü yazdır");
        private readonly TextBox _olcek = Metin(110), _ofsetX = Metin(110), _ofsetY = Metin(110);
        private readonly Label _olcekBilgisi = new Label { AutoSize = true, ForeColor = Color.DimGray, Margin = new Padding(3, 2, 3, 6) };
        private readonly Panel _onizleme = new Panel { Size = new Size(260, 300), BorderStyle = BorderStyle.FixedSingle, BackColor = Color.FromArgb(235, 235, 235) };

        public YazdirForm(YazdirmaAyari ayar, Func<YazdirmaAlani, double[]> alanBul,
            Func<YazdirmaAyari, CizimYazdirici> yazdiriciOlustur, bool uyduKullanilabilir,
            List<KeyValuePair<Color, string>> cizimRenkleri, string belgeAdi)
        {
            _ayar = ayar; _alanBul = alanBul; _yazdiriciOlustur = yazdiriciOlustur;
            _cizimRenkleri = cizimRenkleri; _belgeAdi = belgeAdi;
            Text = "Yazdır"; FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false; ShowInTaskbar = false; AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(8);

            // ---- sol: ayarlar ----
            FlowLayoutPanel sol = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Dock = DockStyle.Fill };
            TableLayoutPanel g = Grup(sol, "Yazıcı"); Satir(g, "Ad:", _yazici);
            g = Grup(sol, "Kağıt"); Satir(g, "Boyut:", _kagit); FlowLayoutPanel yonler = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
            yonler.Controls.AddRange(new Control[] { _dikey, _yatay }); Satir(g, "Yön:", yonler);
            // Saves the current values without validation, sets the area to Pencere and closes the
            // dialog with DialogResult.Retry rather than OK.
            g = Grup(sol, "Yazdırılacak Alan"); Button pencere = new Button { Text = "Pencere <", AutoSize = true }; pencere.Click += (s, e) => { Oku(false); _ayar.Alan = YazdirmaAlani.Pencere; DialogResult = DialogResult.Retry; };
            FlowLayoutPanel alanSatir = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty }; alanSatir.Controls.AddRange(new Control[] { _alan, pencere });
            // Doldur and Oku cast between SelectedIndex and YazdirmaAlani, so the item order must
            // follow the enum's numeric values.
            Satir(g, "Alan:", alanSatir); _alan.Items.AddRange(new object[] { "Ekran Görünümü", "Kapsam (bütün objeler)", "Pencere" });
            g = Grup(sol, "Ölçek"); Tek(g, _sigdir); Satir(g, "Ölçek  1 :", _olcek); Tek(g, _olcekBilgisi);
            g = Grup(sol, "Konum (mm)"); Tek(g, _ortala); Satir(g, "X ofseti:", _ofsetX); Satir(g, "Y ofseti:", _ofsetY);
            g = Grup(sol, "Kalem Tablosu"); Button tablo = new Button { Text = "Kalem Tablosu...", AutoSize = true }; tablo.Click += (s, e) => KalemTablosunuDuzenle();
            FlowLayoutPanel tabloSatir = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty }; tabloSatir.Controls.AddRange(new Control[] { _renkModu, tablo });
            // The item order must follow KalemRenkModu's values, for the same index-to-enum casts.
            Satir(g, "Renk:", tabloSatir); _renkModu.Items.AddRange(new object[] { "Renkli", "Siyah-Beyaz", "Gri Tonlama" });
            Tek(g, _nesneKalinliklari);
            Satir(g, "Varsayılan kalınlık:", _varsayilanKalinlik);
            // Only positive standard thicknesses are listed. Doldur and Oku rebuild the same
            // filtered list, so a combo index refers to the same thickness in both.
            foreach (double k in KalemTablosu.StandartKalinliklar.Where(k => k > 0)) _varsayilanKalinlik.Items.Add(k.ToString("0.00", CultureInfo.InvariantCulture) + " mm");
            // The order here must match the dpi arrays in Doldur and Oku, which look values up by
            // index.
            g = Grup(sol, "Seçenekler"); Tek(g, _uydu); Satir(g, "Çözünürlük:", _dpi); _dpi.Items.AddRange(new object[] { "150 dpi", "200 dpi", "300 dpi", "400 dpi", "600 dpi" });
            _uydu.Enabled = uyduKullanilabilir;
            // When satellite output is unavailable, the checkbox stays disabled and Doldur leaves
            // it unchecked.
            if (!uyduKullanilabilir) Tek(g, new Label { Text = "Uydu görüntüsü için çizimin koordinat sistemi tanımlanmalı.", AutoSize = true, ForeColor = Color.DimGray });

            // ---- sağ: önizleme ----
            FlowLayoutPanel sag = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Margin = new Padding(8, 8, 0, 0) };
            sag.Controls.Add(new Label { Text = "Kağıttaki yerleşim:", AutoSize = true }); sag.Controls.Add(_onizleme);
            sag.Controls.Add(new Label { Text = "Kesikli çizgi: basılabilir alan\nMavi: yazdırılacak alan", AutoSize = true, ForeColor = Color.DimGray });
            _onizleme.Paint += OnizlemeCiz;

            // ---- butonlar ----
            FlowLayoutPanel alt = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill, Margin = new Padding(0, 8, 0, 0) };
            Button iptal = new Button { Text = "İptal", DialogResult = DialogResult.Cancel, Size = new Size(85, 28) };
            Button tamam = new Button { Text = "Yazdır", Size = new Size(85, 28) };
            Button onizlemeBtn = new Button { Text = "Önizleme...", Size = new Size(95, 28) };
            // The button has no DialogResult of its own. A failed validation therefore keeps the
            // dialog open, and OK is set only after Oku(denetle: true) succeeds.
            tamam.Click += (s, e) => { if (Oku(denetle: true)) DialogResult = DialogResult.OK; };
            onizlemeBtn.Click += (s, e) => Onizle();
            alt.Controls.AddRange(new Control[] { iptal, tamam, onizlemeBtn });
            AcceptButton = tamam; CancelButton = iptal;

            TableLayoutPanel ana = new TableLayoutPanel { ColumnCount = 2, RowCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            ana.Controls.Add(sol, 0, 0); ana.Controls.Add(sag, 1, 0); ana.Controls.Add(alt, 0, 1); ana.SetColumnSpan(alt, 2);
            Controls.Add(ana);
            // Runs before any change handler is attached, so filling the controls does not trigger
            // Oku or repainting.
            Doldur();

            // Shared by every control: it writes all values back, refreshes enabled states and the
            // scale label, then repaints the preview.
            EventHandler degisti = (s, e) => { if (_yukleniyor) return; Oku(); Durumlar(); _onizleme.Invalidate(); };
            // Paper names depend on the printer, so the paper list is rebuilt before the shared
            // handler reads the paper selection.
            _yazici.SelectedIndexChanged += (s, e) => { if (_yukleniyor) return; KagitlariDoldur(); degisti(s, e); };
            foreach (Control c in new Control[] { _kagit, _alan, _renkModu, _varsayilanKalinlik, _dpi }) ((ComboBox)c).SelectedIndexChanged += degisti;
            foreach (RadioButton r in new RadioButton[] { _dikey, _yatay }) r.CheckedChanged += degisti;
            foreach (CheckBox k in new CheckBox[] { _sigdir, _ortala, _nesneKalinliklari, _uydu }) k.CheckedChanged += degisti;
            foreach (TextBox t in new TextBox[] { _olcek, _ofsetX, _ofsetY }) t.TextChanged += degisti;
            // Sets the initial enabled states and scale label once loading is finished.
            _yukleniyor = false; Durumlar();
        }

        private static ComboBox Liste(int genislik) { return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = genislik }; }
        private static CheckBox Kutu(string metin) { return new CheckBox { Text = metin, AutoSize = true }; }
        private static TextBox Metin(int genislik) { return new TextBox { Width = genislik }; }
        /// <summary>
        /// Each group box holds a two-column table that grows with its content. The returned table
        /// is where Satir and Tek append rows.
        /// </summary>
        private static TableLayoutPanel Grup(Control ust, string baslik)
        {
            GroupBox gb = new GroupBox { Text = baslik, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(6, 4, 6, 4), MinimumSize = new Size(400, 0) };
            TableLayoutPanel t = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = new Point(6, 18) };
            t.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); t.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            gb.Controls.Add(t); ust.Controls.Add(gb); return t;
        }
        private static void Satir(TableLayoutPanel tablo, string etiket, Control kontrol)
        {
            // RowCount++ yields the old count, so each call adds a row below the previous one.
            int r = tablo.RowCount++;
            tablo.Controls.Add(new Label { Text = etiket, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 7, 6, 3) }, 0, r);
            tablo.Controls.Add(kontrol, 1, r);
        }
        private static void Tek(TableLayoutPanel tablo, Control kontrol)
        {
            int r = tablo.RowCount++;
            tablo.Controls.Add(kontrol, 0, r); tablo.SetColumnSpan(kontrol, 2);
        }

        /// <summary>
        /// Loads the controls from the settings. Saved values that cannot be shown exactly fall
        /// back to the nearest or default choice.
        /// </summary>
        private void Doldur()
        {
            List<string> yazicilar = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            _yazici.Items.AddRange(yazicilar.Cast<object>().ToArray());
            string varsayilan = new PrinterSettings().PrinterName;
            // Uses the saved printer if it is still installed, then the system default, then the
            // first installed printer. With no printers at all, nothing is selected.
            string secili = yazicilar.Contains(_ayar.Yazici) ? _ayar.Yazici : varsayilan;
            _yazici.SelectedItem = yazicilar.Contains(secili) ? secili : yazicilar.FirstOrDefault();
            KagitlariDoldur();
            _dikey.Checked = !_ayar.Yatay; _yatay.Checked = _ayar.Yatay;
            _alan.SelectedIndex = (int)_ayar.Alan;
            _sigdir.Checked = _ayar.Sigdir; _olcek.Text = _ayar.OlcekPaydasi.ToString("0.###", CultureInfo.InvariantCulture);
            _ortala.Checked = _ayar.Ortala;
            _ofsetX.Text = _ayar.OfsetXMm.ToString("0.##", CultureInfo.InvariantCulture); _ofsetY.Text = _ayar.OfsetYMm.ToString("0.##", CultureInfo.InvariantCulture);
            _renkModu.SelectedIndex = (int)_ayar.Tablo.Mod;
            _nesneKalinliklari.Checked = _ayar.NesneKalinliklari;
            List<double> kalinliklar = KalemTablosu.StandartKalinliklar.Where(k => k > 0).ToList();
            // Picks the listed thickness closest to the saved value. OrderBy is stable, so on a
            // tie the one earlier in the list wins.
            double hedef = kalinliklar.OrderBy(k => Math.Abs(k - _ayar.VarsayilanKalinlikMm)).First();
            _varsayilanKalinlik.SelectedIndex = kalinliklar.IndexOf(hedef);
            int[] dpiler = { 150, 200, 300, 400, 600 };
            // Nearest dpi in list order, e.g. saved 250 gives distances 100, 50, 50, 150, 350, so
            // 200 wins the tie and index 1 is selected.
            _dpi.SelectedIndex = Math.Max(0, Array.IndexOf(dpiler, dpiler.OrderBy(d => Math.Abs(d - _ayar.Dpi)).First()));
            // A satellite setting saved as true is not restored when the option is disabled.
            _uydu.Checked = _ayar.UyduYazdir && _uydu.Enabled;
        }

        private void KagitlariDoldur()
        {
            // Keeps the current paper across a printer change. On the first fill there is no
            // selection yet, so the saved paper name is used.
            string onceki = _kagit.SelectedItem as string ?? _ayar.Kagit;
            _kagit.Items.Clear();
            try
            {
                PrinterSettings ps = new PrinterSettings { PrinterName = _yazici.SelectedItem as string ?? "" };
                foreach (PaperSize p in ps.PaperSizes) _kagit.Items.Add(p.PaperName);
                // Tries the same paper name, then any name starting with "A4", then the printer's
                // default paper. If that still matches no item, the first paper in the list is
                // selected.
                string secim = _kagit.Items.Cast<string>().FirstOrDefault(k => k == onceki)
                    ?? _kagit.Items.Cast<string>().FirstOrDefault(k => k.StartsWith("A4", StringComparison.OrdinalIgnoreCase))
                    ?? ps.DefaultPageSettings.PaperSize?.PaperName;
                _kagit.SelectedItem = secim;
                if (_kagit.SelectedIndex < 0 && _kagit.Items.Count > 0) _kagit.SelectedIndex = 0;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Commas are turned into dots so that both "1,5" and "1.5" parse as 1.5 under the
        /// invariant culture.
        /// </summary>
        private static bool Sayi(TextBox kutu, out double deger) { return double.TryParse(kutu.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out deger); }

        /// <summary>Denetimdeki değerleri ayara yazar; denetle=true ise yazdırılamaz durumda hata verir, false ise hata göstermeden true döner.</summary>
        private bool Oku(bool denetle = false)
        {
            // Control values are written back first and unconditionally, before any validation.
            _ayar.Yazici = _yazici.SelectedItem as string ?? "";
            _ayar.Kagit = _kagit.SelectedItem as string ?? "";
            _ayar.Yatay = _yatay.Checked;
            // No selection (-1) is mapped to the enum's first value instead of an undefined one.
            _ayar.Alan = (YazdirmaAlani)Math.Max(0, _alan.SelectedIndex);
            _ayar.Sigdir = _sigdir.Checked;
            _ayar.Ortala = _ortala.Checked;
            _ayar.Tablo.Mod = (KalemRenkModu)Math.Max(0, _renkModu.SelectedIndex);
            _ayar.NesneKalinliklari = _nesneKalinliklari.Checked;
            List<double> kalinliklar = KalemTablosu.StandartKalinliklar.Where(k => k > 0).ToList();
            // Indexes into the same filtered list that filled the combo box in the constructor.
            if (_varsayilanKalinlik.SelectedIndex >= 0) _ayar.VarsayilanKalinlikMm = kalinliklar[_varsayilanKalinlik.SelectedIndex];
            _ayar.Dpi = new[] { 150, 200, 300, 400, 600 }[Math.Max(0, _dpi.SelectedIndex)];
            _ayar.UyduYazdir = _uydu.Checked;

            string hata = "";
            double sayi;
            // A bad number leaves the previous setting unchanged. It is an error only when the
            // field matters: scale when fitting is off, offsets when centering is off. A later
            // error message overwrites an earlier one.
            if (Sayi(_olcek, out sayi) && sayi > 0) _ayar.OlcekPaydasi = sayi; else if (!_ayar.Sigdir) hata = "Ölçek paydası sıfırdan büyük bir sayı olmalı.";
            if (Sayi(_ofsetX, out sayi)) _ayar.OfsetXMm = sayi; else if (!_ayar.Ortala) hata = "X ofseti geçerli bir sayı olmalı.";
            if (Sayi(_ofsetY, out sayi)) _ayar.OfsetYMm = sayi; else if (!_ayar.Ortala) hata = "Y ofseti geçerli bir sayı olmalı.";
            // Without validation the method reports success, after the values have already been
            // stored.
            if (!denetle) return true;
            // A missing printer or empty area replaces any number error, so only one message is
            // shown.
            if (string.IsNullOrEmpty(_ayar.Yazici)) hata = "Yüklü yazıcı bulunamadı.";
            else if (_alanBul(_ayar.Alan) == null)
                hata = _ayar.Alan == YazdirmaAlani.Pencere ? "Önce \"Pencere <\" ile yazdırılacak pencereyi gösterin." : "Yazdırılacak obje yok.";
            if (hata.Length == 0) return true;
            MessageBox.Show(this, hata, "Yazdır", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// Fitting to the page disables the scale and centering controls. Offsets are editable only
        /// when neither fitting nor centering is on.
        /// </summary>
        private void Durumlar()
        {
            _olcek.Enabled = !_sigdir.Checked;
            _ortala.Enabled = !_sigdir.Checked;
            _ofsetX.Enabled = _ofsetY.Enabled = !_sigdir.Checked && !_ortala.Checked;
            YazdirmaYerlesimi yer = Yerlesim(out SizeF kagit, out RectangleF basilabilir);
            // Denominators of 100 or more are shown as whole numbers (2500.4 → "2500"), smaller
            // ones with up to two decimals (12.345 → "12.35"). With no valid layout, the label
            // explains why, or is left empty.
            _olcekBilgisi.Text = yer.Gecerli
                ? "Kullanılacak ölçek 1 : " + yer.OlcekPaydasi.ToString(yer.OlcekPaydasi >= 100 ? "0" : "0.##", CultureInfo.InvariantCulture)
                  + "   (alan " + yer.Alan.Width.ToString("0", CultureInfo.InvariantCulture) + " × " + yer.Alan.Height.ToString("0", CultureInfo.InvariantCulture) + " mm)"
                : _alanBul(_ayar.Alan) == null ? (_ayar.Alan == YazdirmaAlani.Pencere ? "Pencere seçilmedi." : "Yazdırılacak obje yok.") : "";
        }

        /// <summary>Seçili yazıcı/kağıt/alan/ayar ile yerleşim. Alan yoksa varsayılan.</summary>
        private YazdirmaYerlesimi Yerlesim(out SizeF kagit, out RectangleF basilabilir)
        {
            // Reset first, so that a printer error leaves an empty paper size, which OnizlemeCiz
            // takes as nothing to draw.
            kagit = SizeF.Empty; basilabilir = RectangleF.Empty;
            try
            {
                PrinterSettings ps = new PrinterSettings { PrinterName = _ayar.Yazici };
                // Orientation is set before Bounds is read, so width and height already reflect
                // landscape or portrait.
                PageSettings sayfa = new PageSettings(ps) { Landscape = _ayar.Yatay };
                PaperSize p = ps.PaperSizes.Cast<PaperSize>().FirstOrDefault(k => k.PaperName == _ayar.Kagit);
                if (p != null) sayfa.PaperSize = p;
                Rectangle sinirlar = sayfa.Bounds;
                // Bounds are in hundredths of an inch, and ×0.254 converts them to mm: 827 × 0.254
                // ≈ 210.06 mm.
                kagit = new SizeF(sinirlar.Width * 0.254f, sinirlar.Height * 0.254f);
                basilabilir = CizimYazdirici.BasilabilirAlan(sayfa, sinirlar);
            }
            catch (Exception) { return default(YazdirmaYerlesimi); }
            double[] alan = _alanBul(_ayar.Alan);
            // Without an area, the default layout value is returned while paper and printable
            // sizes are still filled in, so the preview can show an empty page.
            return alan == null ? default(YazdirmaYerlesimi) : YazdirmaYerlesimi.Hesapla(_ayar, basilabilir, alan[0], alan[1], alan[2], alan[3]);
        }

        private void OnizlemeCiz(object sender, PaintEventArgs e)
        {
            YazdirmaYerlesimi yer = Yerlesim(out SizeF kagit, out RectangleF basilabilir);
            if (kagit.Width <= 0 || kagit.Height <= 0) return;
            Graphics g = e.Graphics; g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Fits the paper inside a 12 px frame on each side. For a 260×300 client area and A4
            // paper (210×297 mm), the factors are 236/210 ≈ 1.124 and 276/297 ≈ 0.929, so 0.929 px
            // per mm is used.
            float cerceve = 12, oran = Math.Min((_onizleme.ClientSize.Width - 2 * cerceve) / kagit.Width, (_onizleme.ClientSize.Height - 2 * cerceve) / kagit.Height);
            // Centres the scaled paper in the panel along both axes.
            float ox = (_onizleme.ClientSize.Width - kagit.Width * oran) / 2, oy = (_onizleme.ClientSize.Height - kagit.Height * oran) / 2;
            // Maps a rectangle in paper millimetres to panel pixels, using the scale and offsets
            // above.
            RectangleF Ekran(RectangleF mm) { return new RectangleF(ox + mm.X * oran, oy + mm.Y * oran, mm.Width * oran, mm.Height * oran); }
            RectangleF kagitEkran = Ekran(new RectangleF(PointF.Empty, kagit));
            // The shadow is drawn 3 px down and right first, so the white sheet painted next
            // covers all of it except the offset edge.
            using (SolidBrush golge = new SolidBrush(Color.FromArgb(60, 0, 0, 0))) g.FillRectangle(golge, kagitEkran.X + 3, kagitEkran.Y + 3, kagitEkran.Width, kagitEkran.Height);
            g.FillRectangle(Brushes.White, kagitEkran); g.DrawRectangle(Pens.Gray, kagitEkran.X, kagitEkran.Y, kagitEkran.Width, kagitEkran.Height);
            RectangleF basilEkran = Ekran(basilabilir);
            using (Pen kesikli = new Pen(Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash }) g.DrawRectangle(kesikli, basilEkran.X, basilEkran.Y, basilEkran.Width, basilEkran.Height);
            // Without a valid layout, only the paper and the printable outline are shown.
            if (!yer.Gecerli) return;
            RectangleF alanEkran = Ekran(yer.Alan);
            System.Drawing.Drawing2D.GraphicsState durum = g.Save();
            // Clipping to the printable rectangle hides the parts of the blue area that fall in
            // the unprintable margins. Save and Restore remove the clip again afterwards.
            g.SetClip(basilEkran);
            using (SolidBrush dolgu = new SolidBrush(Color.FromArgb(80, 70, 130, 220))) g.FillRectangle(dolgu, alanEkran);
            using (Pen cerevce2 = new Pen(Color.FromArgb(40, 90, 200), 1.5f)) g.DrawRectangle(cerevce2, alanEkran.X, alanEkran.Y, alanEkran.Width, alanEkran.Height);
            g.Restore(durum);
        }

        private void Onizle()
        {
            // The preview uses the same validation as printing, so an invalid setting shows its
            // message instead of opening the preview.
            if (!Oku(denetle: true)) return;
            try
            {
                // Each preview builds a new printer from the current settings, flagged as a
                // preview. Any error during building or display is shown as a message rather than
                // closing the dialog.
                CizimYazdirici yazdirici = _yazdiriciOlustur(_ayar); yazdirici.Onizleme = true;
                using (System.Drawing.Printing.PrintDocument belge = yazdirici.BelgeOlustur(_belgeAdi))
                using (PrintPreviewDialog ozet = new PrintPreviewDialog { Document = belge, Width = 1000, Height = 760, UseAntiAlias = true, ShowIcon = false }) ozet.ShowDialog(this);
            }
            catch (Exception hata) { MessageBox.Show(this, "Önizleme hazırlanamadı: " + hata.Message, "Yazdır", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void KalemTablosunuDuzenle()
        {
            // Stores the current colour mode in _ayar.Tablo before the table is handed to the
            // editor.
            Oku(false);
            using (KalemTablosuForm form = new KalemTablosuForm(_ayar.Tablo, _cizimRenkleri))
                if (form.ShowDialog(this) == DialogResult.OK) _ayar.Tablo.Satirlar = form.Tablo.Satirlar;
        }
    }
}
