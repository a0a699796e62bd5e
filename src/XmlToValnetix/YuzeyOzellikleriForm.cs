/*
 * A modal WinForms dialog that edits one surface object: its name, description, default style,
 * lock flag and construction definition. It also shows elevation or slope analysis bands and a
 * table of statistics. The constructor builds the tabs in a fixed order, and the Analysis tab
 * reads the style combo that the Info tab fills. The definition is edited as a working copy, and
 * any edit sets a dirty flag. Uygula writes the simple properties straight to the surface, but
 * passes the copy to the rebuild callback only when that flag is set. A population flag stops list
 * and option events from counting programmatic refills as user edits.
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
    /// Yüzey Özellikleri: ad/açıklama, varsayılan stil, tanım (ağdaki işlemler), kot/eğim
    /// analizlerinin gösterimi ve yüzeyin genel istatistikleri.
    /// </summary>
    [DesignerCategory("Code")]
    public class YuzeyOzellikleriForm : OlcekliForm
    {
        /// <summary>
        /// Every number and date shown here is formatted with the invariant culture, so the decimal
        /// separator is always a dot whatever the user's locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// The surface being edited. Its properties are written only in Uygula, never while the
        /// user is still editing.
        /// </summary>
        private readonly YuzeyNesnesi _y;
        /// <summary>
        /// The shared style list. The style dialogs receive it and may add to it, so the combo is
        /// rebuilt from it after each dialog closes.
        /// </summary>
        private readonly List<YuzeyStili> _stiller;
        /// <summary>
        /// Invoked after every successful or failed apply, and whenever a style dialog reports a
        /// change.
        /// </summary>
        private readonly Action _uygulandi;
        /// <summary>
        /// Rebuilds the surface from a definition and returns whether it succeeded. When it is
        /// null, the Definition tab is read-only because its edits could never be applied.
        /// </summary>
        private readonly Func<YuzeyTanimi, bool> _tanimiUygula;
        /// <summary>
        /// Working copy of the surface definition. Cancelling the dialog discards it, because the
        /// surface keeps its own definition until Uygula hands this copy over.
        /// </summary>
        private YuzeyTanimi _tanim;
        /// <summary>
        /// Set by any option change, reorder, delete or check toggle. The rebuild callback runs
        /// only when this flag is true.
        /// </summary>
        private bool _tanimDegisti;
        /// <summary>
        /// True while IslemleriDoldur refills the list, so ItemChecked and SecenekleriAl ignore the
        /// programmatic changes.
        /// </summary>
        private bool _tanimDolduruluyor;

        /// <summary>
        /// Write-only. It selects the tab whose caption matches exactly, and an unknown name leaves
        /// the current tab. It can only be used after construction, since the tabs are created in
        /// the constructor.
        /// </summary>
        public string AcilisSekmesi
        {
            set
            {
                var t = _sekmeler.TabPages.Cast<TabPage>().FirstOrDefault(x => x.Text == value);
                if (t != null) _sekmeler.SelectedTab = t;
            }
        }

        private readonly TabControl _sekmeler = new TabControl { Dock = DockStyle.Fill };
        private readonly TextBox _ad = new TextBox();
        private readonly TextBox _aciklama = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly ComboBox _stil = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox _kilitli = new CheckBox { Text = "Obje kilitli", AutoSize = true };
        private readonly ComboBox _analizTipi = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// The 1–64 range matches the clamp applied when the value is taken from the style.
        /// </summary>
        private readonly NumericUpDown _aralikSayisi = new NumericUpDown { Minimum = 1, Maximum = 64, Value = 8 };
        private readonly ComboBox _sema = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ListView _analizListesi = Liste();
        private readonly ListView _islemler = Liste();
        private readonly CheckBox _enUzunKullan = new CheckBox { Text = "En uzun üçgen kenarı (m):", AutoSize = true };
        private readonly CheckBox _kotKullan = new CheckBox { Text = "Yalnızca şu kot aralığındaki veriler:", AutoSize = true };
        /// <summary>
        /// These limits also bound the stored definition values, because Sinirla clamps each value
        /// into its box's range before assigning it.
        /// </summary>
        private readonly NumericUpDown _enUzun = SayiKutusu(0.01m, 1000000, 100);
        private readonly NumericUpDown _enDusuk = SayiKutusu(-100000, 100000, -500);
        private readonly NumericUpDown _enYuksek = SayiKutusu(-100000, 100000, 9000);
        private readonly Label _tanimBilgi = new Label { Dock = DockStyle.Bottom, Height = 54,
            ForeColor = SystemColors.GrayText, Padding = new Padding(0, 6, 0, 0) };

        /// <summary>
        /// The tabs must be built in this order. Uygula selects index 0 as the Info tab, and
        /// AnalizSekmesi runs an analysis that reads the style combo filled by BilgiSekmesi.
        /// </summary>
        public YuzeyOzellikleriForm(YuzeyNesnesi yuzey, List<YuzeyStili> stiller, Action uygulandi,
                                    Func<YuzeyTanimi, bool> tanimiUygula = null)
        {
            _y = yuzey;
            _stiller = stiller;
            _uygulandi = uygulandi;
            _tanimiUygula = tanimiUygula;
            Text = "Yüzey Özellikleri - " + yuzey.Ad;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(780, 560);
            MinimumSize = new Size(640, 460);
            MinimizeBox = false;
            ShowInTaskbar = false;

            _sekmeler.Size = new Size(ClientSize.Width, ClientSize.Height - 46);
            BilgiSekmesi();
            TanimSekmesi();
            AnalizSekmesi();
            IstatistikSekmesi();

            // With right-to-left flow, the first control added sits rightmost. The buttons
            // therefore read Tamam, İptal, Uygula from left to right.
            var butonlar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 46, FlowDirection = FlowDirection.RightToLeft, WrapContents = false, Padding = new Padding(8, 9, 8, 0) };
            var tamam = new Button { Text = "Tamam", Size = new Size(90, 27) };
            var iptal = new Button { Text = "İptal", Size = new Size(90, 27), DialogResult = DialogResult.Cancel };
            var uygula = new Button { Text = "Uygula", Size = new Size(90, 27) };
            // OK closes the dialog only if applying succeeded. Setting DialogResult is what ends
            // the modal loop, and a failed apply leaves the form open.
            tamam.Click += (s, e) => { if (Uygula()) DialogResult = DialogResult.OK; };
            uygula.Click += (s, e) => Uygula();
            butonlar.Controls.AddRange(new Control[] { uygula, iptal, tamam });
            CancelButton = iptal;

            // The button strip is added last, so WinForms docks it to the bottom first and the
            // filled tab control takes the remaining space.
            Controls.Add(_sekmeler);
            Controls.Add(butonlar);
        }

        /// <summary>
        /// Shared factory for the details-view lists used on the Definition, Analysis and
        /// Statistics tabs.
        /// </summary>
        private static ListView Liste()
        {
            return new ListView { View = View.Details, FullRowSelect = true, GridLines = true,
                HeaderStyle = ColumnHeaderStyle.Nonclickable, Dock = DockStyle.Fill };
        }

        /// <summary>
        /// Appends a new tab, so the order of calls sets the tab order.
        /// </summary>
        private TabPage Sekme(string ad)
        {
            var t = new TabPage(ad) { Padding = new Padding(10), UseVisualStyleBackColor = true };
            _sekmeler.TabPages.Add(t);
            return t;
        }

        private static void Etiket(Control ust, string metin, int x, int y)
        {
            ust.Controls.Add(new Label { Text = metin, AutoSize = true, Location = new Point(x, y) });
        }

        /// <summary>
        /// NaN becomes "-", and any other value uses the given format. For example, 12.3456 with
        /// the default format gives "12.346".
        /// </summary>
        private static string Sayi(double d, string bicim = "0.000")
        {
            return double.IsNaN(d) ? "-" : d.ToString(bicim, Inv);
        }

        /// <summary>Stil satırındaki simge düğmeleri: simge fontu varsa onu, yoksa metni gösterir.</summary>
        private static Button SimgeDugmesi(char glif, string yedek, string ipucu, ToolTip ipuclari)
        {
            // Simge returns null when no glyph is available. The button then shows the fallback
            // text instead of an image.
            var gorsel = PanelKomutMenusu.Simge(glif);
            var d = new Button { Size = new Size(30, 25), Image = gorsel, Text = gorsel == null ? yedek : "" };
            ipuclari.SetToolTip(d, ipucu);
            return d;
        }

        // --- Bilgi + varsayılan stiller ---------------------------------------------
        private void BilgiSekmesi()
        {
            var s = Sekme("Bilgi");
            var ipuclari = new ToolTip();
            Etiket(s, "Ad:", 12, 12);
            _ad.SetBounds(12, 30, 360, 23);
            _ad.Text = _y.Ad;
            Etiket(s, "Açıklama:", 12, 64);
            _aciklama.SetBounds(12, 82, 360, 76);
            _aciklama.Text = _y.Aciklama ?? "";
            s.Controls.AddRange(new Control[] { _ad, _aciklama });

            var grup = new GroupBox { Text = "Varsayılan stiller", Location = new Point(12, 172), Size = new Size(360, 82) };
            Etiket(grup, "Yüzey stili:", 12, 22);
            _stil.SetBounds(12, 42, 250, 23);
            // Preselects the surface's current style, or the first style if the surface has none
            // in the list.
            StilleriDoldur(_y.Stil);
            var stilKalemi = SimgeDugmesi('\uE70F', "✎", "Stil oluştur ya da düzenle", ipuclari);
            // In text mode the pencil button gets a dropdown arrow and is widened from 30 to 40
            // pixels so the extra character fits.
            stilKalemi.Text = stilKalemi.Image == null ? "✎ ▾" : "";
            stilKalemi.Width = stilKalemi.Image == null ? 40 : 30;
            stilKalemi.Location = new Point(268, 41);
            var stilMenusu = new ContextMenuStrip();
            stilMenusu.Items.Add("Yeni...", null, (o, e) => YeniStil(null));
            // Copying with nothing selected passes null, which YeniStil treats the same as
            // "Yeni...".
            stilMenusu.Items.Add("Mevcut Seçimin Kopyasını Oluştur...", null, (o, e) => YeniStil(SeciliStil));
            stilMenusu.Items.Add(new ToolStripSeparator());
            stilMenusu.Items.Add("Mevcut Seçimi Düzenle...", null, (o, e) => StiliDuzenle());
            // Opens the menu just below the button's bottom edge.
            stilKalemi.Click += (o, e) => stilMenusu.Show(stilKalemi, new Point(0, stilKalemi.Height));
            var dugme = SimgeDugmesi('\uE71E', "…", "Mevcut seçimi düzenle", ipuclari);
            dugme.Location = new Point(stilKalemi.Right + 4, 41);
            dugme.Click += (s2, e) => StiliDuzenle();
            grup.Controls.AddRange(new Control[] { _stil, stilKalemi, dugme });
            s.Controls.Add(grup);

            _kilitli.Location = new Point(12, 270);
            _kilitli.Checked = _y.Kilitli;
            ipuclari.SetToolTip(_kilitli, "Kilitli yüzey ekrandan seçilemez (kilitli tabakadaki objeler gibi).\nKilidi buradan, Araç Alanı > Yüzeyler üzerinden açabilirsiniz.");
            s.Controls.Add(_kilitli);
        }

        private YuzeyStili SeciliStil
        {
            // Null when the combo is empty or the selected item is not a style.
            get { return _stil.SelectedItem as YuzeyStili; }
        }

        private void StilleriDoldur(YuzeyStili secilecek)
        {
            // Rebuilds the combo from the shared list. The requested style is kept only if it is
            // still in the list; otherwise the first style is used, and an empty list leaves
            // nothing selected.
            _stil.Items.Clear();
            _stil.Items.AddRange(_stiller.Cast<object>().ToArray());
            _stil.SelectedItem = secilecek != null && _stiller.Contains(secilecek)
                ? (object)secilecek : _stiller.FirstOrDefault();
        }

        private void YeniStil(YuzeyStili kaynak)
        {
            // Finds a name that no existing style uses, ignoring case. For example, if "Yeni Yüzey
            // Stili" and "Yeni Yüzey Stili (2)" both exist, the loop reaches n=3 and picks "Yeni
            // Yüzey Stili (3)".
            string taban = kaynak == null ? "Yeni Yüzey Stili" : kaynak.Ad + " [Kopya]", ad = taban;
            for (int n = 2; _stiller.Any(s => string.Equals(s.Ad, ad, StringComparison.OrdinalIgnoreCase)); n++)
                ad = taban + " (" + n + ")";
            var yeni = kaynak != null ? kaynak.Kopyala(ad) : new YuzeyStili { Ad = ad };
            yeni.Liste = null;
            yeni.Olusturan = yeni.Degistiren = Environment.UserName;
            yeni.OlusturmaTarihi = yeni.DegistirmeTarihi = DateTime.Now;
            // The style dialog receives the shared list. Whether it adds the new style decides the
            // selection afterwards: the new style if it was added, otherwise the previous
            // selection.
            using (var f = new YuzeyStiliForm(yeni, _stiller, s => _uygulandi?.Invoke(), _y)) f.ShowDialog(this);
            StilleriDoldur(_stiller.Contains(yeni) ? yeni : SeciliStil);
        }

        private void StiliDuzenle()
        {
            var s = SeciliStil;
            if (s == null) return;
            // Edits the selected style in place. The analysis is rerun afterwards, because kot
            // analysis uses the selected style's user ranges.
            using (var f = new YuzeyStiliForm(s, _stiller, _ => _uygulandi?.Invoke(), _y)) f.ShowDialog(this);
            StilleriDoldur(s);
            AnaliziCalistir();
        }

        // --- Tanım -----------------------------------------------------------------
        private static NumericUpDown SayiKutusu(decimal en, decimal enCok, decimal deger)
        {
            // Two decimal places with a step of 1, used for the edge-length and elevation limits.
            return new NumericUpDown { Minimum = en, Maximum = enCok, Value = deger, DecimalPlaces = 2,
                Width = 90, Increment = 1 };
        }

        private static decimal Sinirla(NumericUpDown kutu, double deger)
        {
            // NaN becomes 0 before the value is clamped to the box's limits. For example, an edge
            // length of 2,000,000 becomes 1,000,000 and NaN becomes 0.01, while an elevation of
            // NaN becomes 0.
            return Math.Max(kutu.Minimum, Math.Min(kutu.Maximum, (decimal)(double.IsNaN(deger) ? 0 : deger)));
        }

        private void TanimSekmesi()
        {
            var s = Sekme("Tanım");
            // Edits go to a copy, so nothing reaches the surface before Uygula. A surface without
            // a definition starts from an empty one.
            _tanim = _y.Tanim?.Kopyala() ?? new YuzeyTanimi();
            // Surfaces generated from a corridor or volume source are updated from that source, so
            // their definition controls are disabled below.
            bool koridorYuzeyi = _y.KoridorKaynagi != null || _y.HacimKaynagi != null;

            // Oluşturma seçenekleri: üçgen uzunluğu ve kot aralığı sınırları yüzey tanımında saklanır.
            var gr = new GroupBox { Text = "Oluşturma seçenekleri", Dock = DockStyle.Top, Height = 84 };
            _enUzunKullan.Location = new Point(12, 24);
            _enUzun.Location = new Point(250, 22);
            _kotKullan.Location = new Point(12, 54);
            Etiket(gr, "en düşük", 250, 56);
            _enDusuk.Location = new Point(310, 52);
            Etiket(gr, "en yüksek", 410, 56);
            _enYuksek.Location = new Point(475, 52);
            gr.Controls.AddRange(new Control[] { _enUzunKullan, _enUzun, _kotKullan, _enDusuk, _enYuksek });
            // The stored values are loaded before the change handlers are attached, so the initial
            // assignments do not mark the definition as changed.
            _enUzunKullan.Checked = _tanim.EnUzunKenarKullan;
            _enUzun.Value = Sinirla(_enUzun, _tanim.EnUzunKenar);
            _kotKullan.Checked = _tanim.KotSiniriKullan;
            _enDusuk.Value = Sinirla(_enDusuk, _tanim.EnDusukKot);
            _enYuksek.Value = Sinirla(_enYuksek, _tanim.EnYuksekKot);
            Control[] onay = { _enUzunKullan, _kotKullan };
            // Any change to a checkbox or number re-reads all five option controls into the
            // working copy.
            foreach (Control c in onay) ((CheckBox)c).CheckedChanged += (o, e) => SecenekleriAl();
            foreach (NumericUpDown n in new[] { _enUzun, _enDusuk, _enYuksek }) n.ValueChanged += (o, e) => SecenekleriAl();

            _islemler.CheckBoxes = true;
            _islemler.Columns.Add("İşlem", 160);
            _islemler.Columns.Add("Açıklama", 150);
            _islemler.Columns.Add("Veri", 190);
            _islemler.Columns.Add("Kaynak", 150);
            _islemler.Columns.Add("Tarih", 110);
            _islemler.ItemChecked += (o, e) =>
            {
                // Liste doldurulurken ya da onay durumu değişmemişse tanım değişmiş sayılmaz.
                if (_tanimDolduruluyor || !(e.Item.Tag is YuzeyTanimOgesi oge) || oge.Etkin == e.Item.Checked) return;
                // The list row's Tag is the definition item itself, so toggling the checkbox
                // writes straight into the working copy.
                oge.Etkin = e.Item.Checked;
                _tanimDegisti = true;
            };

            var sag = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 112, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8, 0, 0, 0) };
            var yukari = new Button { Text = "Yukarı", Size = new Size(96, 26) };
            var asagi = new Button { Text = "Aşağı", Size = new Size(96, 26) };
            var sil = new Button { Text = "Sil", Size = new Size(96, 26) };
            yukari.Click += (o, e) => Tasi(-1);
            asagi.Click += (o, e) => Tasi(1);
            sil.Click += (o, e) => IslemiSil();
            sag.Controls.AddRange(new Control[] { yukari, asagi, sil });

            s.Controls.Add(_islemler);
            s.Controls.Add(sag);
            s.Controls.Add(gr);
            s.Controls.Add(_tanimBilgi);
            // Fills the list and selects the first operation, if there is one.
            IslemleriDoldur(0);

            // The definition tab is also locked when no rebuild callback was supplied, since edits
            // could not be applied.
            if (koridorYuzeyi || _tanimiUygula == null)
            {
                gr.Enabled = false;
                sag.Enabled = false;
                _islemler.Enabled = false;
            }
        }

        /// <summary>Üçgen uzunluk / kot aralığı onay kutularının yeni değerini yüzey tanımına yazar.</summary>
        private void SecenekleriAl()
        {
            // Ignores changes that happen while the list is being refilled programmatically.
            if (_tanimDolduruluyor) return;
            _tanim.EnUzunKenarKullan = _enUzunKullan.Checked;
            _tanim.EnUzunKenar = (double)_enUzun.Value;
            _tanim.KotSiniriKullan = _kotKullan.Checked;
            _tanim.EnDusukKot = (double)_enDusuk.Value;
            _tanim.EnYuksekKot = (double)_enYuksek.Value;
            _tanimDegisti = true;
        }

        private void IslemleriDoldur(int secilecek)
        {
            // The flag is cleared in finally, so a failure while filling cannot leave later user
            // edits ignored.
            _tanimDolduruluyor = true;
            try
            {
                _islemler.Items.Clear();
                for (int i = 0; i < _tanim.Ogeler.Count; i++)
                {
                    var o = _tanim.Ogeler[i];
                    // Rows are numbered from 1, as in "3. " plus the type name. The date column
                    // stays empty when no date was recorded.
                    var satir = new ListViewItem(new[] { (i + 1) + ". " + o.TurAdi, o.Aciklama ?? "", o.Ozet,
                        o.Kaynak ?? "", o.Tarih == default(DateTime) ? "" : o.Tarih.ToString("dd.MM.yyyy HH:mm", Inv) })
                    { Tag = o, Checked = o.Etkin };
                    _islemler.Items.Add(satir);
                }
                // An out-of-range index, such as -1 after the last item is deleted, selects
                // nothing.
                if (secilecek >= 0 && secilecek < _islemler.Items.Count) _islemler.Items[secilecek].Selected = true;
            }
            finally { _tanimDolduruluyor = false; }

            // The info line is rebuilt on every refill, counting outer boundary rings and hole
            // rings separately.
            var halkalar = _y.SinirHalkalari();
            _tanimBilgi.Text = "Yüzey: " + _y.NoktaSayisi.ToString("N0") + " nokta, " + _y.UcgenSayisi.ToString("N0") + " üçgen, " +
                               halkalar.Count(h => h.Dis) + " dış sınır, " + halkalar.Count(h => !h.Dis) + " boşluk" +
                               (_y.KoridorKaynagi != null ? " — koridor yüzeyi (" + _y.KoridorKaynagi.KoridorAdi + ")"
                                : _y.HacimKaynagi != null ? " — hacim yüzeyi" : "") + ".\n" +
                               ((_y.KoridorKaynagi != null || _y.HacimKaynagi != null)
                                   ? "Bu yüzey kaynağından güncellenir; tanımı değiştirilemez."
                                   : "İşlemler sırayla uygulanır. Yeni işlem Yüzey > Yüzey Tanımı menüsünden ya da Araç Alanı'ndan eklenir; buradaki değişiklikler Tamam/Uygula'da yüzeyi yeniden oluşturur (elle yapılan yüzey düzenlemeleri kaybolur).");
        }

        private int SeciliIslem
        {
            // The first selected row, or -1 when nothing is selected.
            get { return _islemler.SelectedIndices.Count > 0 ? _islemler.SelectedIndices[0] : -1; }
        }

        private void Tasi(int yon)
        {
            // Swaps the selected operation with its neighbour. For example, i=2 with yon=-1 swaps
            // items 2 and 1 and reselects row 1. At either end of the list the call does nothing.
            int i = SeciliIslem, hedef = i + yon;
            if (i < 0 || hedef < 0 || hedef >= _tanim.Ogeler.Count) return;
            var o = _tanim.Ogeler[i]; _tanim.Ogeler[i] = _tanim.Ogeler[hedef]; _tanim.Ogeler[hedef] = o;
            _tanimDegisti = true;
            IslemleriDoldur(hedef);
            // Focus returns to the list after the button click, so the moved row is shown as the
            // active selection.
            _islemler.Focus();
        }

        private void IslemiSil()
        {
            int i = SeciliIslem;
            if (i < 0) return;
            var o = _tanim.Ogeler[i];
            // Asks for confirmation, with an extra warning when the item holds the starting data.
            // Any answer other than Yes leaves the definition unchanged.
            if (MessageBox.Show(this, "\"" + o.TurAdi + (string.IsNullOrEmpty(o.Aciklama) ? "" : " - " + o.Aciklama) +
                "\" işlemi tanımdan silinsin mi?" + (o.Tur == YuzeyVeriTuru.BaslangicVerisi
                    ? "\n\nBaşlangıç verisi silinirse yüzeyin tanımdan önceki noktaları ve üçgenleri çıkar." : ""),
                "Yüzey Tanımı", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            _tanim.Ogeler.RemoveAt(i);
            _tanimDegisti = true;
            // Keeps the same position, or the new last row. For example, deleting row 2 of 3
            // selects row 1. Deleting the only row passes -1, so nothing is selected.
            IslemleriDoldur(Math.Min(i, _tanim.Ogeler.Count - 1));
        }

        // --- Analiz ------------------------------------------------------------------
        private void AnalizSekmesi()
        {
            var s = Sekme("Analiz");
            var ust = new Panel { Dock = DockStyle.Top, Height = 66 };
            Etiket(ust, "Analiz tipi:", 0, 4);
            _analizTipi.SetBounds(0, 22, 140, 23);
            _analizTipi.Items.AddRange(new object[] { "Kotlar", "Eğimler (%)" });
            _analizTipi.SelectedIndex = 0;
            Etiket(ust, "Aralık sayısı:", 154, 4);
            _aralikSayisi.SetBounds(154, 22, 80, 23);
            var stilOrnegi = _y.Stil ?? YuzeyStili.Varsayilan;
            // The style's band count is clamped to the control's 1–64 range, because NumericUpDown
            // throws when given a value outside it.
            _aralikSayisi.Value = Math.Max(1, Math.Min(64, stilOrnegi.AnalizAralikSayisi));
            Etiket(ust, "Renk şeması:", 248, 4);
            _sema.SetBounds(248, 22, 180, 23);
            var tipBicimci = new TurkceEnumConverter(typeof(YuzeyAnalizSemasi));
            // Schemes are added in enum order. Using the enum value as the combo index therefore
            // relies on the values running consecutively from zero.
            foreach (YuzeyAnalizSemasi v in Enum.GetValues(typeof(YuzeyAnalizSemasi)))
                _sema.Items.Add(tipBicimci.ConvertToString(v));
            _sema.SelectedIndex = (int)stilOrnegi.AnalizSemasi;
            var calistir = new Button { Text = "Analizi Çalıştır", Size = new Size(130, 25) };
            calistir.Location = new Point(442, 21);
            calistir.Click += (o, e) => AnaliziCalistir();
            ust.Controls.AddRange(new Control[] { _analizTipi, _aralikSayisi, _sema, calistir });

            _analizListesi.Columns.Add("No", 44);
            _analizListesi.Columns.Add("Renk", 70);
            _analizListesi.Columns.Add("Alt", 110, HorizontalAlignment.Right);
            _analizListesi.Columns.Add("Üst", 110, HorizontalAlignment.Right);
            _analizListesi.Columns.Add("Alan (m²)", 130, HorizontalAlignment.Right);
            _analizListesi.Columns.Add("Oran (%)", 80, HorizontalAlignment.Right);
            // Owner drawing is used only to paint the colour column. Headers and all other cells
            // use the default drawing, and DrawItem is left empty because details rows are drawn
            // cell by cell.
            _analizListesi.OwnerDraw = true;
            _analizListesi.DrawColumnHeader += (o, e) => e.DrawDefault = true;
            _analizListesi.DrawItem += (o, e) => { };
            _analizListesi.DrawSubItem += (o, e) =>
            {
                if (e.ColumnIndex == 1 && e.Item.Tag is Color renk)
                {
                    e.DrawBackground();
                    // The swatch is inset 4 pixels horizontally and 3 vertically inside the cell,
                    // then outlined.
                    var kare = Rectangle.Inflate(e.Bounds, -4, -3);
                    using (var b = new SolidBrush(renk)) e.Graphics.FillRectangle(b, kare);
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, kare);
                }
                else e.DrawDefault = true;
            };
            s.Controls.Add(_analizListesi);
            s.Controls.Add(ust);
            // Runs once at construction, so the tab opens with results already shown.
            AnaliziCalistir();
        }

        private void AnaliziCalistir()
        {
            // Combo index 0 means elevation bands; any other index means slope bands in percent.
            bool kotlar = _analizTipi.SelectedIndex == 0;
            var stilom = SeciliStil ?? _y.Stil;
            // User-defined ranges apply only to elevation analysis. When they are used, the band
            // count and scheme boxes are disabled because they have no effect.
            bool kural = kotlar && stilom != null && stilom.KullaniciAraligiVar;
            _aralikSayisi.Enabled = _sema.Enabled = !kural;
            // Stilde kullanıcı aralıkları varsa kot analizi onları kullanır; yoksa seçili şema ve aralık sayısı geçerlidir.
            var stil = kural ? stilom : new YuzeyStili { AnalizSemasi = (YuzeyAnalizSemasi)Math.Max(0, _sema.SelectedIndex) };
            var araliklar = kotlar
                ? YuzeyIstatistikleri.KotAraliklari(_y, (int)_aralikSayisi.Value, stil)
                : YuzeyIstatistikleri.EgimAraliklari(_y, (int)_aralikSayisi.Value, stil);
            // The total area is the base for the percentage column. A zero total shows 0% for
            // every band instead of dividing by zero.
            double toplam = araliklar.Sum(a => a.Alan);
            string bicim = kotlar ? "0.000" : "0.00";
            // Repainting is suspended while the rows are rebuilt.
            _analizListesi.BeginUpdate();
            _analizListesi.Items.Clear();
            for (int i = 0; i < araliklar.Count; i++)
            {
                var a = araliklar[i];
                // An infinite lower or upper bound is shown as an em dash. The row's Tag holds the
                // band colour that DrawSubItem paints in column 1.
                var satir = new ListViewItem(new[] { (i + 1).ToString(Inv), "",
                    double.IsInfinity(a.Alt) ? "—" : Sayi(a.Alt, bicim),
                    double.IsInfinity(a.Ust) ? "—" : Sayi(a.Ust, bicim), Sayi(a.Alan, "#,##0.00"),
                    Sayi(toplam > 0 ? a.Alan / toplam * 100 : 0, "0.00") })
                { Tag = a.Renk };
                _analizListesi.Items.Add(satir);
            }
            _analizListesi.EndUpdate();
        }

        /// <summary>
        /// Statistics are computed once, when the dialog is built, and are not refreshed after a
        /// later Uygula rebuilds the surface.
        /// </summary>
        private void IstatistikSekmesi()
        {
            var s = Sekme("İstatistikler");
            var liste = Liste();
            liste.Columns.Add("İstatistik", 260);
            liste.Columns.Add("Değer", 360);
            var gGenel = new ListViewGroup("Genel");
            var gAg = new ListViewGroup("Üçgen Ağı (TIN)");
            var gEgim = new ListViewGroup("Eğim");
            liste.Groups.AddRange(new[] { gGenel, gAg, gEgim });
            // Local helper that adds a two-column row to the given group.
            void Satir(ListViewGroup grup, string ad, string deger) { liste.Items.Add(new ListViewItem(new[] { ad, deger }, grup)); }
            var st = YuzeyIstatistikleri.Hesapla(_y);
            Satir(gGenel, "Nokta sayısı", st.NoktaSayisi.ToString(Inv));
            Satir(gGenel, "En küçük X / Y", Sayi(st.EnKucukX) + " / " + Sayi(st.EnKucukY));
            Satir(gGenel, "En büyük X / Y", Sayi(st.EnBuyukX) + " / " + Sayi(st.EnBuyukY));
            Satir(gGenel, "En düşük kot", Sayi(st.EnDusukKot));
            Satir(gGenel, "En yüksek kot", Sayi(st.EnYuksekKot));
            Satir(gGenel, "Ortalama kot", Sayi(st.OrtalamaKot));
            Satir(gGenel, "Dış / iç sınır sayısı", st.DisSinirSayisi + " / " + st.IcSinirSayisi);
            Satir(gAg, "Üçgen sayısı", st.UcgenSayisi.ToString(Inv));
            Satir(gAg, "2B alan (m²)", Sayi(st.Alan2B, "#,##0.00"));
            Satir(gAg, "3B alan (m²)", Sayi(st.Alan3B, "#,##0.00"));
            Satir(gAg, "En küçük üçgen alanı (m²)", Sayi(st.EnKucukUcgenAlani));
            Satir(gAg, "En büyük üçgen alanı (m²)", Sayi(st.EnBuyukUcgenAlani, "#,##0.000"));
            Satir(gAg, "En kısa üçgen kenarı (m)", Sayi(st.EnKisaKenar));
            Satir(gAg, "En uzun üçgen kenarı (m)", Sayi(st.EnUzunKenar));
            Satir(gEgim, "En küçük eğim (%)", Sayi(st.EnKucukEgim, "0.00"));
            Satir(gEgim, "En büyük eğim (%)", Sayi(st.EnBuyukEgim, "0.00"));
            Satir(gEgim, "Ortalama eğim (%, alanla ağırlıklı)", Sayi(st.OrtalamaEgim, "0.00"));
            s.Controls.Add(liste);
        }

        /// <summary>Ad/açıklama/stil ve kilit yüzeye yazılır; tanım değiştiyse yüzey yeniden
        /// oluşturulmak üzere tanım uygulanır.</summary>
        private bool Uygula()
        {
            // A blank or whitespace-only name rejects the whole apply and switches to the Info
            // tab, where the name box is.
            string ad = _ad.Text.Trim();
            if (ad.Length == 0)
            {
                MessageBox.Show(this, "Yüzeyin bir adı olmalı.", "Yüzey Özellikleri", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _sekmeler.SelectedIndex = 0;
                return false;
            }
            _y.Ad = ad;
            _y.Aciklama = _aciklama.Text;
            // With no style selected, the surface keeps its current style.
            if (SeciliStil != null) _y.Stil = SeciliStil;
            _y.Kilitli = _kilitli.Checked;
            if (_y.Kilitli) _y.Secili = false;  // kilitli yüzeyde seçim kalmasın
            Text = "Yüzey Özellikleri - " + ad;

            // The rebuild runs only for a changed definition on an editable surface. Otherwise
            // only the simple properties above are applied.
            if (_tanimDegisti && _tanimiUygula != null)
            {
                bool tamam = _tanimiUygula(_tanim);
                // The callback runs even when the rebuild fails, since the name, style and lock
                // have already been written.
                _uygulandi?.Invoke();
                if (!tamam) return false; // form açık kalır; düzeltip Uygula'ya da basabilir
                _tanimDegisti = false;
                _tanim = _y.Tanim?.Kopyala() ?? new YuzeyTanimi(); // yüzeyden gelen tanım artık çalışan tanım
                // Refills the list from the new copy, keeping the selected index when it is still
                // in range.
                IslemleriDoldur(SeciliIslem);
                return true;
            }
            _uygulandi?.Invoke();
            return true;
        }
    }
}
