/*
 * A dialog for editing a corridor's settings. It loads the corridor's values into controls on
 * several tab pages, and it writes them back to the corridor only when Uygula passes its checks,
 * either from the Apply button or from OK. The fill and cut slope patterns are edited on copies
 * inside two nested KalipDuzenleyici group boxes, and Uygula copies them back into the corridor.
 * The surfaces tab creates, updates and deletes corridor surfaces through the delegates of the
 * KoridorYuzeyIslemleri object, and it reloads its list after each operation. After a successful
 * write, the uygulandi callback lets the caller react.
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
    /// Koridor özellikleri: kalıplar, kesit sıklığı, görünen çizgiler, koridor yüzeyleri ve istatistikler.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class KoridorOzellikleriForm : OlcekliForm
    {
        /// <summary>
        /// Numbers are shown and parsed with the invariant culture, so '.' is always the decimal
        /// separator, whatever the user's regional settings are.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// This is the first entry of each pattern combo box. It is selected whenever the edited
        /// pattern matches none of the ready-made patterns.
        /// </summary>
        private const string OzelKalip = "(özel)";

        /// <summary>
        /// Within this form, the corridor's properties are assigned only in Uygula. Until then the
        /// controls hold the edits, so Cancel leaves the corridor as it was.
        /// </summary>
        private readonly KoridorNesnesi _k;
        /// <summary>
        /// This may be null, so it is invoked with ?. and only after Uygula has written every
        /// value.
        /// </summary>
        private readonly Action _uygulandi;
        private readonly KalipDuzenleyici _dolgu;
        private readonly KalipDuzenleyici _yarma;
        /// <summary>
        /// The surface list and surface creation guard against this object, and its delegates,
        /// being null.
        /// </summary>
        private readonly KoridorYuzeyIslemleri _yuzeyIslemleri;
        private readonly TabControl _sekmeler = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Both pattern editors share this one list. Their matching by name and by values compares
        /// against its entries.
        /// </summary>
        private readonly List<SevKalibi> _hazirKaliplar = SevKalibi.HazirKaliplar();

        // Bilgi
        private readonly TextBox _ad = new TextBox();
        private readonly TextBox _aciklama = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly TextBox _guzergah = new TextBox { ReadOnly = true, BackColor = SystemColors.Control };
        private readonly ComboBox _arazi = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox _otomatik = new CheckBox { Text = "Otomatik yenile (güzergah, tip kesit ya da arazi değişince)", AutoSize = true };
        private readonly CheckBox _kmOtomatik = new CheckBox { Text = "Güzergahın tamamı", AutoSize = true };
        private readonly TextBox _basKm = new TextBox();
        private readonly TextBox _bitKm = new TextBox();

        // Kesit sıklığı
        private readonly TextBox _aralik = new TextBox();
        private readonly TextBox _kurpAralik = new TextBox();
        private readonly TextBox _sevArama = new TextBox();
        private readonly CheckBox _geometri = new CheckBox { Text = "Geometri noktalarında, tip kesit sınırlarında ve dever istasyonlarında da kesit al", AutoSize = true };
        private readonly CheckBox _dever = new CheckBox { Text = "Deveri uygula", AutoSize = true };

        // Görünüm
        private readonly CheckBox _kesitCizgileri = new CheckBox { Text = "Enkesit çizgilerini çiz", AutoSize = true };
        private readonly CheckBox _oznitelik = new CheckBox { Text = "Noktalardan geçen çizgileri (öznitelik çizgileri) çiz", AutoSize = true };
        private readonly CheckBox _kodaGoreRenk = new CheckBox { Text = "Öznitelik çizgilerini nokta koduna göre renklendir", AutoSize = true };
        private readonly CheckBox _sev = new CheckBox { Text = "Şev çizgilerini çiz", AutoSize = true };

        // Çizgiler
        private readonly ListView _cizgiListesi = Liste(true);
        /// <summary>
        /// This is the only one of the three lists built without checkboxes. The line and section
        /// lists use their checkboxes as selections that Uygula and YuzeyOlustur read.
        /// </summary>
        private readonly ListView _yuzeyListesi = Liste(false);
        private readonly TextBox _yeniYuzeyAdi = new TextBox();
        private readonly RadioButton _ust = new RadioButton { Text = "Üst (kaplama)", AutoSize = true, Checked = true };
        private readonly RadioButton _taban = new RadioButton { Text = "Taban (datum)", AutoSize = true };
        private readonly CheckedListBox _parcalar = new CheckedListBox { CheckOnClick = true, IntegralHeight = false };
        /// <summary>
        /// Each item's Tag holds the section's km as a double. A grey item is a section that failed
        /// to form.
        /// </summary>
        private readonly ListView _kesitListesi = Liste(true);

        public KoridorOzellikleriForm(KoridorNesnesi koridor, IEnumerable<string> yuzeyAdlari, KoridorYuzeyIslemleri yuzeyIslemleri, Action uygulandi)
        {
            _k = koridor;
            _uygulandi = uygulandi;
            _yuzeyIslemleri = yuzeyIslemleri;
            // The editors get copies made by Kopyala, so edits in them do not touch the corridor's
            // patterns until Uygula copies them back.
            _dolgu = new KalipDuzenleyici("Dolgu Şevi", koridor.DolguSevKalibi.Kopyala(), _hazirKaliplar, false);
            _yarma = new KalipDuzenleyici("Yarma Şevi", koridor.YarmaSevKalibi.Kopyala(), _hazirKaliplar, true);

            Text = "Koridor Özellikleri - " + koridor.Ad;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(860, 620);
            MinimumSize = new Size(780, 560);
            MinimizeBox = false;
            ShowInTaskbar = false;

            // The tab order matters: Uygula jumps to a failing tab by index (0 Bilgi, 1 Kesit
            // Sıklığı, 2 Görünüm). Inserting a tab before these would send the user to the wrong
            // page.
            BilgiSekmesi(yuzeyAdlari);
            KesitSekmesi();
            GorunumSekmesi();
            CizgiSekmesi();
            YuzeySekmesi();
            IstatistikSekmesi();

            FlowLayoutPanel alt = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = 46, FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false, Padding = new Padding(8, 9, 8, 0)
            };
            Button tamam = new Button { Text = "Tamam", Size = new Size(90, 27) };
            Button iptal = new Button { Text = "İptal", Size = new Size(90, 27), DialogResult = DialogResult.Cancel };
            Button uygula = new Button { Text = "Uygula", Size = new Size(90, 27) };
            // OK closes the dialog only when Uygula succeeds. On a validation failure the dialog
            // stays open on the tab Uygula selected.
            tamam.Click += (s, e) => { if (Uygula()) DialogResult = DialogResult.OK; };
            uygula.Click += (s, e) => Uygula();
            // With right-to-left flow the first control sits rightmost, so the buttons read Tamam,
            // İptal, Uygula from left to right.
            alt.Controls.AddRange(new Control[] { uygula, iptal, tamam });
            CancelButton = iptal;
            // The fill-docked tabs are added before the bottom-docked bar. Docking handles the
            // later-added bar first, so it claims its strip and the tabs fill what is left.
            Controls.Add(_sekmeler);
            Controls.Add(alt);
            // The dialog opens on the Görünüm tab, at index 2.
            _sekmeler.SelectedIndex = 2;
        }

        private static ListView Liste(bool tikli)
        {
            ListView l = new ListView
            {
                View = View.Details, FullRowSelect = true, GridLines = true,
                CheckBoxes = tikli, HideSelection = false, HeaderStyle = ColumnHeaderStyle.Nonclickable
            };
            return l;
        }

        private TabPage Sekme(string ad)
        {
            TabPage p = new TabPage(ad) { Padding = new Padding(10), UseVisualStyleBackColor = true };
            _sekmeler.TabPages.Add(p);
            return p;
        }

        private static void Etiket(Control ust, string metin, int x, int y)
        {
            ust.Controls.Add(new Label { Text = metin, AutoSize = true, Location = new Point(x, y) });
        }

        /// <summary>
        /// A width of zero or less keeps the control's own width, which is how auto-sized
        /// checkboxes are placed. The control is returned with its own type so the caller can set
        /// Text or Checked in the same expression.
        /// </summary>
        private static T Yerlestir<T>(Control ust, T c, int x, int y, int genislik) where T : Control
        {
            c.Location = new Point(x, y); if (genislik > 0) c.Width = genislik;
            ust.Controls.Add(c);
            return c;
        }

        /// <summary>
        /// The default format drops trailing zeros and keeps at most three decimals: 2.5 gives
        /// "2.5" and 1.23456 gives "1.235".
        /// </summary>
        private static string Sayi(double d, string bicim = "0.###") { return d.ToString(bicim, Inv); }
        /// <summary>
        /// Input is trimmed and commas become dots before an invariant parse, so "12,5" reads as
        /// 12.5. An empty box fails and returns false.
        /// </summary>
        private static bool SayiOku(TextBox kutu, out double deger) { return double.TryParse(kutu.Text.Trim().Replace(',', '.'), NumberStyles.Float, Inv, out deger); }

        private void BilgiSekmesi(IEnumerable<string> yuzeyAdlari)
        {
            TabPage p = Sekme("Bilgi");
            Etiket(p, "Ad:", 12, 12);
            Yerlestir(p, _ad, 12, 30, 360).Text = _k.Ad;
            Etiket(p, "Açıklama:", 12, 64);
            _aciklama.SetBounds(12, 82, 360, 70);
            _aciklama.Text = _k.Aciklama ?? "";
            p.Controls.Add(_aciklama);
            Etiket(p, "Güzergah:", 400, 12);
            Yerlestir(p, _guzergah, 400, 30, 340).Text = _k.GuzergahAdi;
            Etiket(p, "Arazi yüzeyi:", 400, 64);
            // "(yok)" is always index 0, and Uygula saves an empty terrain name for index 0 or for
            // no selection.
            _arazi.Items.Add("(yok)");
            // Empty names and repeated names are skipped, so each surface appears once.
            foreach (string a in yuzeyAdlari.Where(a => !string.IsNullOrEmpty(a)).Distinct())
                _arazi.Items.Add(a);
            if (!string.IsNullOrEmpty(_k.AraziYuzeyi) && !_arazi.Items.Contains(_k.AraziYuzeyi))
                _arazi.Items.Add(_k.AraziYuzeyi); // silinmiş yüzeyin adını sakla
            // Setting SelectedItem to a string selects the matching item. This is why a terrain
            // name missing from the list was added just above.
            _arazi.SelectedItem = string.IsNullOrEmpty(_k.AraziYuzeyi) ? "(yok)" : _k.AraziYuzeyi;
            Yerlestir(p, _arazi, 400, 82, 340);
            Yerlestir(p, _otomatik, 12, 170, 0).Checked = _k.OtomatikYenile;
            GroupBox km = new GroupBox { Text = "Kilometre aralığı", Location = new Point(12, 204), Size = new Size(360, 110) };
            Yerlestir(km, _kmOtomatik, 12, 24, 0).Checked = _k.KmOtomatik;
            double babas, bitis;
            // In automatic mode the boxes show the range reported by Aralik. Otherwise they show
            // the stored start and end km.
            _k.Aralik(out babas, out bitis);
            Etiket(km, "Başlangıç km:", 12, 54);
            Yerlestir(km, _basKm, 12, 72, 150).Text = Sayi(_k.KmOtomatik ? babas : _k.BaslangicKm, "0.000");
            Etiket(km, "Bitiş km:", 180, 54);
            Yerlestir(km, _bitKm, 180, 72, 150).Text = Sayi(_k.KmOtomatik ? bitis : _k.BitisKm, "0.000");
            // The handler keeps the km boxes disabled while the whole alignment is used. The
            // direct call sets the initial state, because Checked was set before the handler was
            // attached.
            _kmOtomatik.CheckedChanged += (o, e) => kmEtkinlik();
            kmEtkinlik();
            p.Controls.Add(km);
        }

        private void KesitSekmesi()
        {
            TabPage p = Sekme("Kesit Sıklığı");
            Etiket(p, "Doğrularda kesit aralığı (m):", 12, 16);
            // These three values must parse as numbers above zero, or Uygula refuses to save and
            // returns to this tab.
            Yerlestir(p, _aralik, 260, 12, 100).Text = Sayi(_k.KesitAraligi);
            Etiket(p, "Kurp ve spirallerde kesit aralığı (m):", 12, 48);
            Yerlestir(p, _kurpAralik, 260, 44, 100).Text = Sayi(_k.KurpKesitAraligi);
            Etiket(p, "Şev arama mesafesi (m):", 12, 80);
            Yerlestir(p, _sevArama, 260, 76, 100).Text = Sayi(_k.SevAramaMesafesi);
            Yerlestir(p, _geometri, 12, 116, 0).Checked = _k.GeometriNoktalarindaKesit;
            Yerlestir(p, _dever, 12, 144, 0).Checked = _k.DeverUygula;
        }

        private void GorunumSekmesi()
        {
            TabPage p = Sekme("Görünüm");
            Yerlestir(p, _kesitCizgileri, 12, 12, 0).Checked = _k.KesitCizgileri;
            Yerlestir(p, _sev, 12, 38, 0).Checked = _k.SevCizgileri;
            p.Controls.Add(new Label
            {
                Text = "Noktalardan geçen çizgiler (öznitelik çizgileri) Öznitelik Çizgileri sekmesinde tek tek açılıp kapatılır.",
                Location = new Point(200, 14), Size = new Size(600, 18), ForeColor = SystemColors.GrayText
            });
            _dolgu.Location = new Point(12, 72);
            _yarma.Location = new Point(384, 72);
            p.Controls.Add(_dolgu);
            p.Controls.Add(_yarma);
            // The pattern editors are enabled only while slope lines are drawn. The call applies
            // this to the initial checkbox value.
            _sev.CheckedChanged += (o, e) => sevEtkinlik();
            sevEtkinlik();
            p.Controls.Add(new Label
            {
                Text = "Şev: araziye bağlanan (Eğimle Araziye / Şev Uygula) parça. Bağlandığı nokta başından yüksekse yarma, alçaksa dolgu şevidir. " +
                       "Çizgiler şevin üstünden aşağı çizilir: dolguda platform kenarından, yarmada arazideki şev üstünden.",
                Location = new Point(12, 420), Size = new Size(740, 36), ForeColor = SystemColors.GrayText
            });
        }

        private void CizgiSekmesi()
        {
            TabPage p = Sekme("Öznitelik Çizgileri");
            Panel ust = new Panel { Dock = DockStyle.Top, Height = 62 };
            Yerlestir(ust, _oznitelik, 0, 4, 0).Checked = _k.OznitelikCizgileri;
            Yerlestir(ust, _kodaGoreRenk, 20, 30, 0).Checked = _k.KodaGoreRenk;
            Button hepsi = Yerlestir(ust, new Button { Text = "Tümünü Seç" }, 440, 4, 110);
            Button hicbiri = Yerlestir(ust, new Button { Text = "Hiçbirini Seçme" }, 556, 4, 110);
            Button ters = Yerlestir(ust, new Button { Text = "Ters Çevir" }, 672, 4, 110);
            hepsi.Click += (o, e) => TikleriAyarla(_cizgiListesi, i => true);
            hicbiri.Click += (o, e) => TikleriAyarla(_cizgiListesi, i => false);
            ters.Click += (o, e) => TikleriAyarla(_cizgiListesi, i => !i.Checked);
            // The local function ciz enables colouring by code, the line list and its three
            // buttons only while attribute lines are drawn. It runs on each change and once at the
            // end of CizgiSekmesi.
            _oznitelik.CheckedChanged += (o, e) => ciz();
            void ciz()
            {
                bool acik = _oznitelik.Checked;
                _kodaGoreRenk.Enabled = _cizgiListesi.Enabled = hepsi.Enabled = hicbiri.Enabled = ters.Enabled = acik;
            }

            _cizgiListesi.Dock = DockStyle.Fill;
            _cizgiListesi.Columns.Add("Çizgi", 200);
            _cizgiListesi.Columns.Add("Kod", 110);
            _cizgiListesi.Columns.Add("Yan", 60);
            _cizgiListesi.Columns.Add("Parça", 50, HorizontalAlignment.Right);
            _cizgiListesi.Columns.Add("Uzunluk (m)", 100, HorizontalAlignment.Right);
            _cizgiListesi.Columns.Add("Km Aralığı", 200);
            _cizgiListesi.SmallImageList = new ImageList { ImageSize = new Size(14, 14), ColorDepth = ColorDepth.Depth32Bit };
            // Lines that share an Anahtar form one row. Rows are sorted by the first member's code
            // (case-insensitive, current culture), then its side, then its Sira.
            foreach (IGrouping<string, KoridorCizgisi> grup in _k.Cizgiler().GroupBy(c => c.Anahtar).OrderBy(g => g.First().Kod, StringComparer.CurrentCultureIgnoreCase).ThenBy(g => g.First().Taraf).ThenBy(g => g.First().Sira))
            {
                KoridorCizgisi ornek = grup.First();
                // Length adds planar distances between consecutive points using columns 0 and 1,
                // and the km range takes the minimum and maximum of column 3. For example, points
                // (0,0) and (3,4) add 5 m. Segments are never joined across separate group
                // members.
                double uzunluk = 0, babas = double.MaxValue, bitis = double.MinValue;
                foreach (KoridorCizgisi k in grup)
                    for (int i = 0; i < k.Noktalar.Count; i++)
                    {
                        babas = Math.Min(babas, k.Noktalar[i][3]);
                        bitis = Math.Max(bitis, k.Noktalar[i][3]);
                        if (i > 0) uzunluk += Math.Sqrt(Math.Pow(k.Noktalar[i][0] - k.Noktalar[i - 1][0], 2) + Math.Pow(k.Noktalar[i][1] - k.Noktalar[i - 1][1], 2));
                    }
                // Each row gets a 14 by 14 icon with a 3-pixel stroke in its code's part colour.
                // The row's image index is the last image just added.
                Color renk = KesitNoktasi.ParcaRengi(ornek.Kod);
                Bitmap resim = new Bitmap(14, 14);
                using (Graphics g = Graphics.FromImage(resim))
                using (Pen fircasi = new Pen(renk, 3)) g.DrawLine(fircasi, 1, 7, 13, 7);
                _cizgiListesi.SmallImageList.Images.Add(resim);
                // A negative Taraf shows as Sol, a positive one as Sağ, and zero as Eksen. The
                // Parça column counts the lines in the group.
                ListViewItem oge = new ListViewItem(new[] { ornek.Etiket, ornek.Kod, ornek.Taraf < 0 ? "Sol" : ornek.Taraf > 0 ? "Sağ" : "Eksen", grup.Count().ToString(Inv), Sayi(uzunluk, "#,##0.00"), GuzergahNesnesi.KmMetni(babas) + " - " + GuzergahNesnesi.KmMetni(bitis) })
                {
                    // The group key in Tag is what Uygula collects from unchecked rows into
                    // GizliCizgiler.
                    Tag = grup.Key, Checked = _k.CizgiGorunur(ornek), ImageIndex = _cizgiListesi.SmallImageList.Images.Count - 1
                };
                _cizgiListesi.Items.Add(oge);
            }
            p.Controls.Add(_cizgiListesi);
            p.Controls.Add(ust);
            p.Controls.Add(new Label
            {
                Text = _cizgiListesi.Items.Count == 0
                    ? "Koridorda öznitelik çizgisi yok: tip kesit noktalarına kod (ör. RA1, EKS) verin."
                    : "Tikli çizgiler çizimde görünür, seçilir ve \"Öznitelik Çizgilerini Çıkar\" ile çıkarılır; tiki kaldırılanlar gizlenir.",
                Dock = DockStyle.Bottom, Height = 30, ForeColor = SystemColors.GrayText, Padding = new Padding(0, 8, 0, 0)
            });
            ciz();
        }

        /// <summary>
        /// The predicate sees each item's current state before it changes, which is how
        /// "!i.Checked" inverts the ticks. BeginUpdate and EndUpdate hold back redrawing until all
        /// items are set.
        /// </summary>
        private static void TikleriAyarla(ListView liste, Func<ListViewItem, bool> tik)
        {
            liste.BeginUpdate();
            foreach (ListViewItem oge in liste.Items) oge.Checked = tik(oge);
            liste.EndUpdate();
        }

        private void YuzeySekmesi()
        {
            TabPage p = Sekme("Yüzeyler");

            // Üstte bu koridordan üretilmiş yüzeyler.
            GroupBox yuzeyler = new GroupBox { Text = "Koridor yüzeyleri", Dock = DockStyle.Top, Height = 160, Padding = new Padding(8) };
            FlowLayoutPanel butonlar = new FlowLayoutPanel
            {
                Dock = DockStyle.Right, Width = 120, FlowDirection = FlowDirection.TopDown,
                Padding = new Padding(6, 0, 0, 0)
            };
            Button guncelle = new Button { Text = "Güncelle", Width = 108 };
            Button sil = new Button { Text = "Sil", Width = 108 };
            Button ayarlariAl = new Button { Text = "Ayarlarını Al", Width = 108 };
            butonlar.Controls.AddRange(new Control[] { guncelle, sil, ayarlariAl });
            _yuzeyListesi.Dock = DockStyle.Fill;
            _yuzeyListesi.Columns.Add("Ad", 170);
            _yuzeyListesi.Columns.Add("Tür", 70);
            _yuzeyListesi.Columns.Add("Parçalar", 170);
            _yuzeyListesi.Columns.Add("Kesitler", 90);
            _yuzeyListesi.Columns.Add("Durum", 160);
            yuzeyler.Controls.Add(_yuzeyListesi);
            yuzeyler.Controls.Add(butonlar);

            // SeciliYuzeyIslemi passes the selected surface to Guncelle and then reloads the list,
            // so the Durum column reflects the update.
            guncelle.Click += (o, e) => SeciliYuzeyIslemi(y => _yuzeyIslemleri.Guncelle(y));
            sil.Click += (o, e) =>
            {
                // Nothing is asked when no surface is selected, and the deletion runs only after
                // the user answers Yes.
                YuzeyNesnesi y = _yuzeyListesi.SelectedItems.Count > 0 ? _yuzeyListesi.SelectedItems[0].Tag as YuzeyNesnesi : null;
                if (y != null && MessageBox.Show(this, "\"" + y.Ad + "\" yüzeyi çizimden silinsin mi?", "Koridor Yüzeyi", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    SeciliYuzeyIslemi(_yuzeyIslemleri.Sil);
            };
            ayarlariAl.Click += (o, e) =>
            {
                if (_yuzeyListesi.SelectedItems.Count > 0 && _yuzeyListesi.SelectedItems[0].Tag is YuzeyNesnesi y)
                    YuzeyAyarlariniAl(y);
            };

            GroupBox yeni = new GroupBox { Text = "Yeni yüzey", Dock = DockStyle.Fill, Padding = new Padding(8) };
            Panel yeniUst = new Panel { Dock = DockStyle.Top, Height = 34 };
            Etiket(yeniUst, "Ad:", 0, 7);
            // The suggested name is the corridor name plus " Üst", with "Koridor" used when the
            // name is blank.
            Yerlestir(yeniUst, _yeniYuzeyAdi, 30, 3, 220).Text = (string.IsNullOrWhiteSpace(_k.Ad) ? "Koridor" : _k.Ad) + " Üst";
            Yerlestir(yeniUst, _ust, 268, 5, 0);
            Yerlestir(yeniUst, _taban, 388, 5, 0);
            Button olustur = Yerlestir(yeniUst, new Button { Text = "Yüzey Oluştur", Height = 26 }, 520, 2, 130);
            // Only the Üst radio button is hooked. The two buttons share a container, so switching
            // to either one changes _ust.Checked and fires this handler in both directions.
            _ust.CheckedChanged += (o, e) =>
            {
                // Ad alana elle yazılmışsa dokunma; varsayılan öneriyi çevir.
                string a = _yeniYuzeyAdi.Text;
                // A name ending in the default suffix swaps suffixes: "Yol Üst" becomes "Yol
                // Taban" and back. The lengths 6 and 4 are the lengths of " Taban" and " Üst". Any
                // other name is left alone.
                if (_ust.Checked && a.EndsWith(" Taban"))
                    _yeniYuzeyAdi.Text = a.Substring(0, a.Length - 6) + " Üst";
                else if (_taban.Checked && a.EndsWith(" Üst"))
                    _yeniYuzeyAdi.Text = a.Substring(0, a.Length - 4) + " Taban";
            };
            olustur.Click += (o, e) => YuzeyOlustur();

            // The table has a fixed 240-pixel column for the part codes, and the section list
            // takes the remaining width.
            TableLayoutPanel govde = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            govde.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 240));
            govde.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            govde.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            Panel sol = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 6, 0) };
            Panel sag = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0) };
            govde.Controls.Add(sol, 0, 0);
            govde.Controls.Add(sag, 1, 0);

            Panel parcaUst = new Panel { Dock = DockStyle.Top, Height = 30 };
            Etiket(parcaUst, "Parçalar (link kodları):", 0, 8);
            Button hepsiP = Yerlestir(parcaUst, new Button { Text = "✓", Height = 24 }, 160, 2, 30);
            Button hicbiriP = Yerlestir(parcaUst, new Button { Text = "✕", Height = 24 }, 194, 2, 30);
            hepsiP.Click += (o, e) => { for (int i = 0; i < _parcalar.Items.Count; i++) _parcalar.SetItemChecked(i, true); };
            hicbiriP.Click += (o, e) => { for (int i = 0; i < _parcalar.Items.Count; i++) _parcalar.SetItemChecked(i, false); };
            _parcalar.Dock = DockStyle.Fill;
            // Every part code starts checked, so the default surface uses all parts.
            foreach (string kod in _k.ParcaKodlari()) _parcalar.Items.Add(kod, isChecked: true);
            sol.Controls.Add(_parcalar);
            sol.Controls.Add(parcaUst);

            Panel kesitUst = new Panel { Dock = DockStyle.Top, Height = 30 };
            Etiket(kesitUst, "Kesitler:", 4, 8);
            Button hepsiK = Yerlestir(kesitUst, new Button { Text = "Tümü", Height = 24 }, 70, 2, 60);
            Button hicbiriK = Yerlestir(kesitUst, new Button { Text = "Hiçbiri", Height = 24 }, 134, 2, 60);
            Button isaretle = Yerlestir(kesitUst, new Button { Text = "Seçilileri İşaretle", Height = 24 }, 198, 2, 130);
            Button isaretKaldir = Yerlestir(kesitUst, new Button { Text = "Seçililerin İşaretini Kaldır", Height = 24 }, 332, 2, 170);
            // "Tümü" checks only sections that formed. Grey rows stay unchecked.
            hepsiK.Click += (o, e) => TikleriAyarla(_kesitListesi, i => i.ForeColor != SystemColors.GrayText);
            hicbiriK.Click += (o, e) => TikleriAyarla(_kesitListesi, i => false);
            // Selected rows become checked unless they are grey. Unselected rows keep their
            // current tick.
            isaretle.Click += (o, e) => TikleriAyarla(_kesitListesi, i => i.Selected ? i.ForeColor != SystemColors.GrayText : i.Checked);
            // Selected rows are unchecked, and unselected rows keep their current tick.
            isaretKaldir.Click += (o, e) => TikleriAyarla(_kesitListesi, i => !i.Selected && i.Checked);
            _kesitListesi.Dock = DockStyle.Fill;
            _kesitListesi.Columns.Add("Km", 110);
            _kesitListesi.Columns.Add("Platform", 160);
            _kesitListesi.Columns.Add("Durum", 260);
            foreach (KoridorKesiti kesit in _k.Kesitler())
            {
                // The status column shows the error text for a failed section, "Yaklaşık noktalı"
                // for an approximate one, and nothing otherwise. A section starts checked only if
                // it is valid.
                ListViewItem oge = new ListViewItem(new[] { GuzergahNesnesi.KmMetni(kesit.Km), kesit.Platform?.Ad ?? "", kesit.Gecerli ? (kesit.Yaklasik ? "Yaklaşık noktalı" : "") : kesit.Hata })
                {
                    Tag = kesit.Km, Checked = kesit.Gecerli
                };
                // The grey foreground is the only marker of a failed section. The check buttons,
                // the ItemCheck handler, YuzeyAyarlariniAl and YuzeyOlustur all test for it.
                if (!kesit.Gecerli) oge.ForeColor = SystemColors.GrayText;
                _kesitListesi.Items.Add(oge);
            }
            // This handler also runs when ticks are set from code, so TikleriAyarla cannot check a
            // grey row either.
            _kesitListesi.ItemCheck += (o, e) =>
            {
                if (e.NewValue == CheckState.Checked && _kesitListesi.Items[e.Index].ForeColor == SystemColors.GrayText)
                    e.NewValue = CheckState.Unchecked; // oluşmayan kesit seçilemez
            };
            sag.Controls.Add(_kesitListesi);
            sag.Controls.Add(kesitUst);

            yeni.Controls.Add(govde);
            yeni.Controls.Add(yeniUst);
            yeni.Controls.Add(new Label
            {
                Text = "Yüzey, işaretli kesitlerde işaretli parçaların üst (ya da alt) zarfından, yan yana işaretli kesitler arasında üçgenlenir; " +
                    "işaretsiz kesitte yüzey kesilir. Seçimler yüzeyde saklanır, Güncelle aynı seçimle yeniden üretir.",
                Dock = DockStyle.Bottom, Height = 34, ForeColor = SystemColors.GrayText
            });

            p.Controls.Add(yeni);
            p.Controls.Add(yuzeyler);
            YuzeyleriDoldur();
        }

        private void YuzeyleriDoldur()
        {
            _yuzeyListesi.BeginUpdate();
            _yuzeyListesi.Items.Clear();
            // If the operations object or its Yuzeyler delegate is null, the list stays empty.
            foreach (YuzeyNesnesi y in _yuzeyIslemleri?.Yuzeyler?.Invoke() ?? Enumerable.Empty<YuzeyNesnesi>())
            {
                KoridorYuzeyKaynagi kaynak = y.KoridorKaynagi;
                // A null code list or km list means everything and is shown as "(hepsi)". The
                // status falls back to "Güncel" when the Durum delegate is missing or returns
                // null.
                _yuzeyListesi.Items.Add(new ListViewItem(new[]
                {
                    y.Ad, kaynak.Ust ? "Üst" : "Taban",
                    kaynak.Kodlar == null ? "(hepsi)" : string.Join(", ", kaynak.Kodlar),
                    kaynak.Kilometreler == null ? "(hepsi)" : kaynak.Kilometreler.Count.ToString(Inv),
                    _yuzeyIslemleri.Durum?.Invoke(y) ?? "Güncel"
                }) { Tag = y });
            }
            _yuzeyListesi.EndUpdate();
        }

        private void SeciliYuzeyIslemi(Action<YuzeyNesnesi> islem)
        {
            // The pattern match both tests the Tag's type and binds it to y. A selected row whose
            // Tag is not a surface gets the same hint as having no selection.
            if (_yuzeyListesi.SelectedItems.Count == 0 || !(_yuzeyListesi.SelectedItems[0].Tag is YuzeyNesnesi y))
            {
                MessageBox.Show(this, "Listeden bir yüzey seçin.", "Koridor Yüzeyi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            islem(y);
            YuzeyleriDoldur();
        }

        /// <summary>Düzenlenen yüzeyin koridordan alınan seçimini denetimlere koyar.</summary>
        private void YuzeyAyarlariniAl(YuzeyNesnesi y)
        {
            KoridorYuzeyKaynagi kaynak = y.KoridorKaynagi;
            _yeniYuzeyAdi.Text = y.Ad;
            _ust.Checked = kaynak.Ust;
            _taban.Checked = !kaynak.Ust;
            // Codes are compared case-insensitively, and a null code list checks every part. A
            // stored code with no row in the list is simply not shown.
            for (int i = 0; i < _parcalar.Items.Count; i++)
                _parcalar.SetItemChecked(i, kaynak.Kodlar == null || kaynak.Kodlar.Contains((string)_parcalar.Items[i], StringComparer.OrdinalIgnoreCase));
            // Rows match stored km values within 0.001, so a stored 1250.0004 checks the row at
            // 1250.0. Grey rows are never checked, even if their km was stored.
            TikleriAyarla(_kesitListesi, oge => oge.ForeColor != SystemColors.GrayText
                && (kaynak.Kilometreler == null || kaynak.Kilometreler.Any(km => Math.Abs(km - (double)oge.Tag) < 0.001)));
        }

        /// <summary>Denetimlerdeki seçimle koridordan yeni bir yüzey üretir.</summary>
        private void YuzeyOlustur()
        {
            string ad = _yeniYuzeyAdi.Text.Trim();
            if (ad.Length == 0)
            {
                MessageBox.Show(this, "Yüzeye bir ad verin.", "Koridor Yüzeyi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            List<string> kodlar = _parcalar.CheckedItems.Cast<string>().ToList();
            // The parts check applies only when the corridor has part codes. With an empty list,
            // the code list is empty and hepsiParca is true.
            if (_parcalar.Items.Count > 0 && kodlar.Count == 0)
            {
                MessageBox.Show(this, "En az bir parça işaretleyin.", "Koridor Yüzeyi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            List<double> kilometreler = _kesitListesi.CheckedItems.Cast<ListViewItem>().Select(i => (double)i.Tag).ToList();
            // At least two sections are required, since the surface is built between neighbouring
            // checked sections.
            if (kilometreler.Count < 2)
            {
                MessageBox.Show(this, "En az iki kesit işaretleyin.", "Koridor Yüzeyi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // When every part or every valid section is checked, null is passed instead of the
            // list, meaning "all". This matches the "(hepsi)" display. For example, with 5 valid
            // sections out of 6 and all 5 checked, hepsiKesit is true.
            bool hepsiParca = kodlar.Count == _parcalar.Items.Count;
            bool hepsiKesit = kilometreler.Count == _kesitListesi.Items.Cast<ListViewItem>().Count(i => i.ForeColor != SystemColors.GrayText);
            // The finally block restores the cursor even if the creation delegate throws.
            Cursor = Cursors.WaitCursor;
            try
            {
                // If the operations object or its Olustur delegate is null, nothing is created,
                // but the list is still reloaded.
                _yuzeyIslemleri?.Olustur?.Invoke(this, ad, _ust.Checked, hepsiParca ? null : kodlar, hepsiKesit ? null : kilometreler);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            YuzeyleriDoldur();
        }

        private void IstatistikSekmesi()
        {
            // The statistics are read once while the form is built, and Uygula does not refresh
            // them.
            TabPage p = Sekme("İstatistikler");
            ListView liste = new ListView
            {
                View = View.Details, FullRowSelect = true, GridLines = true,
                HeaderStyle = ColumnHeaderStyle.Nonclickable, Dock = DockStyle.Fill
            };
            void Satir(string ad, string deger) { liste.Items.Add(new ListViewItem(new[] { ad, deger })); }
            liste.Columns.Add("İstatistik", 260);
            liste.Columns.Add("Değer", 300);
            double babas, bitis;
            _k.Aralik(out babas, out bitis);
            Satir("Km aralığı", GuzergahNesnesi.KmMetni(babas) + " - " + GuzergahNesnesi.KmMetni(bitis));
            Satir("Kesit sayısı", _k.KesitSayisi.ToString(Inv));
            Satir("Oluşmayan kesit", _k.HataliKesitSayisi.ToString(Inv));
            Satir("Yaklaşık noktalı kesit", _k.YaklasikKesitSayisi.ToString(Inv));
            Satir("Öznitelik çizgisi", _k.Cizgiler().Count.ToString(Inv));
            // Cut and fill volumes are listed only when the corridor resolves a terrain surface.
            if (_k.AraziYuzeyiAl() != null)
            {
                Satir("Toplam kazı (m³)", Sayi(_k.ToplamKazi, "#,##0.00"));
                Satir("Toplam dolgu (m³)", Sayi(_k.ToplamDolgu, "#,##0.00"));
            }
            p.Controls.Add(liste);
        }

        /// <summary>Denetimlerdeki değerleri koridora yazar; geçersiz değer varsa ilgili sekmeyi açar.</summary>
        private bool Uygula()
        {
            double aralik, kurpAralik, sevArama;
            // Checks run in this order: spacings, then km range, then slope patterns. Nothing is
            // written to the corridor until all of them pass. The first failure shows a message,
            // switches to its tab and returns false.
            if (!SayiOku(_aralik, out aralik) || !SayiOku(_kurpAralik, out kurpAralik) || !SayiOku(_sevArama, out sevArama)
                || aralik <= 0 || kurpAralik <= 0 || sevArama <= 0)
            {
                MessageBox.Show(this, "Kesit aralıkları ve şev arama mesafesi sıfırdan büyük sayı olmalı.", "Koridor Özellikleri", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _sekmeler.SelectedIndex = 1;
                return false;
            }
            double basKm = 0, bitKm = 0;
            // Km values are checked only in manual mode, and the end must be strictly greater than
            // the start.
            if (!_kmOtomatik.Checked)
            {
                if (!SayiOku(_basKm, out basKm) || !SayiOku(_bitKm, out bitKm) || bitKm <= basKm)
                {
                    MessageBox.Show(this, "Bitiş km'si başlangıç km'sinden büyük olmalı.", "Koridor Özellikleri", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _sekmeler.SelectedIndex = 0;
                    return false;
                }
            }
            SevKalibi dolguKalibi, yarmaKalibi;
            // Oku writes each valid number into its editor's copy even when the call fails.
            // Because of short-circuiting, the cut editor is not read at all when the fill editor
            // fails.
            if (!_dolgu.Oku(out dolguKalibi) || !_yarma.Oku(out yarmaKalibi))
            {
                MessageBox.Show(this, "Şev kalıbının aralığı, kısa çizgi oranı ve kalınlığı sıfırdan büyük sayı olmalı.", "Koridor Özellikleri", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _sekmeler.SelectedIndex = 2;
                return false;
            }
            _k.Ad = _ad.Text.Trim();
            _k.Aciklama = _aciklama.Text;
            // Index 0 is "(yok)", and both it and no selection are saved as an empty name.
            _k.AraziYuzeyi = _arazi.SelectedIndex <= 0 ? "" : (string)_arazi.SelectedItem;
            _k.OtomatikYenile = _otomatik.Checked;
            _k.KmOtomatik = _kmOtomatik.Checked;
            // In automatic mode the stored start and end km are left unchanged.
            if (!_kmOtomatik.Checked)
            {
                _k.BaslangicKm = basKm;
                _k.BitisKm = bitKm;
            }
            _k.KesitAraligi = aralik;
            _k.KurpKesitAraligi = kurpAralik;
            _k.SevAramaMesafesi = sevArama;
            _k.GeometriNoktalarindaKesit = _geometri.Checked;
            _k.DeverUygula = _dever.Checked;
            _k.KesitCizgileri = _kesitCizgileri.Checked;
            _k.OznitelikCizgileri = _oznitelik.Checked;
            _k.KodaGoreRenk = _kodaGoreRenk.Checked;
            _k.SevCizgileri = _sev.Checked;
            List<string> gizli = _cizgiListesi.Items.Cast<ListViewItem>().Where(i => !i.Checked).Select(i => (string)i.Tag).ToList();
            // When no line is hidden, null is saved instead of an empty list.
            _k.GizliCizgiler = gizli.Count == 0 ? null : gizli;
            // Copies are saved so that later edits in the still-open editors cannot change the
            // corridor until the next Uygula.
            _k.DolguSevKalibi = dolguKalibi.Kopyala();
            _k.YarmaSevKalibi = yarmaKalibi.Kopyala();
            Text = "Koridor Özellikleri - " + _k.Ad;
            _uygulandi?.Invoke();
            return true;
        }

        private void kmEtkinlik()
        {
            _basKm.Enabled = _bitKm.Enabled = !_kmOtomatik.Checked;
        }

        private void sevEtkinlik()
        {
            _dolgu.Enabled = _yarma.Enabled = _sev.Checked;
        }

        // --- kalıp düzenleyici ---

        private class KalipDuzenleyici : GroupBox
        {
            /// <summary>
            /// This is the editor's own working copy. Every control change writes into it, and Oku
            /// hands back this same object.
            /// </summary>
            private readonly SevKalibi _kalip;
            private readonly bool _yarma;
            private readonly List<SevKalibi> _hazir;
            /// <summary>
            /// This flag is true while code fills the controls, so their change handlers neither
            /// write back into the pattern nor call Degisti again.
            /// </summary>
            private bool _dolduruluyor;
            private readonly ComboBox _kaliplar = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            private readonly Button _renk = new Button { FlatStyle = FlatStyle.Flat };
            private readonly TextBox _aralik = new TextBox();
            private readonly TextBox _kisaOran = new TextBox();
            private readonly TextBox _kalinlik = new TextBox();
            private readonly ComboBox _desen = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            private readonly Panel _onizleme = new Panel { BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White };

            public KalipDuzenleyici(string baslik, SevKalibi kalip, List<SevKalibi> hazir, bool yarma)
            {
                _kalip = kalip;
                _hazir = hazir;
                _yarma = yarma;
                Text = baslik;
                Size = new Size(360, 340);
                Etiket(this, "Kalıp:", 12, 24);
                Yerlestir(this, _kaliplar, 110, 20, 236);
                _kaliplar.Items.Add(OzelKalip);
                // After the "(özel)" entry, the items are the ready-made SevKalibi objects
                // themselves, so SelectedItem can be compared with them directly.
                foreach (SevKalibi h in hazir) _kaliplar.Items.Add(h);
                Etiket(this, "Renk:", 12, 58);
                Yerlestir(this, _renk, 110, 53, 80).Height = 24;
                Etiket(this, "Çizgi aralığı (m):", 12, 90);
                Yerlestir(this, _aralik, 110, 86, 80);
                Etiket(this, "Desen:", 12, 122);
                Yerlestir(this, _desen, 110, 118, 236);
                // Pattern styles are added in enum value order, and the index is later cast
                // straight to SevDeseni. This requires the enum values to run 0, 1, 2 and so on.
                TurkceEnumConverter dc = new TurkceEnumConverter(typeof(SevDeseni));
                foreach (SevDeseni d in Enum.GetValues(typeof(SevDeseni)))
                    _desen.Items.Add(dc.ConvertToString(d));
                Etiket(this, "Kısa çizgi oranı:", 12, 154);
                Yerlestir(this, _kisaOran, 110, 150, 80);
                Etiket(this, "Kalınlık (piksel):", 200, 154);
                Yerlestir(this, _kalinlik, 300, 150, 46);
                _onizleme.SetBounds(12, 186, 334, 140);
                Controls.Add(_onizleme);
                // Doldur must run before the handlers below are attached. Otherwise, filling the
                // boxes would trigger Oku and Degisti for every field.
                Doldur();

                _kaliplar.SelectedIndexChanged += (o, e) =>
                {
                    // Choosing "(özel)" is not a SevKalibi, so it changes nothing. Only a
                    // ready-made pattern is copied in.
                    if (_dolduruluyor || !(_kaliplar.SelectedItem is SevKalibi k)) return;
                    string ad = k.Ad;
                    // CopyFrom does not copy the name, so the ready-made name is saved before the
                    // copy and set afterwards.
                    CopyFrom(k);
                    _kalip.Ad = ad;
                    Doldur();
                };
                _renk.Click += (o, e) =>
                {
                    using (ColorDialog d = new ColorDialog { Color = _kalip.Renk, FullOpen = true })
                    {
                        if (d.ShowDialog(this) != DialogResult.OK) return;
                        _kalip.Renk = d.Color;
                        Degisti();
                    }
                };
                _desen.SelectedIndexChanged += (o, e) =>
                {
                    if (_dolduruluyor) return;
                    _kalip.Desen = (SevDeseni)_desen.SelectedIndex;
                    Degisti();
                };
                // Each keystroke writes any valid numbers into the pattern through Oku, then
                // rematches the preset and repaints the preview. Invalid text keeps the previous
                // value.
                foreach (TextBox kutu in new[] { _aralik, _kisaOran, _kalinlik })
                    kutu.TextChanged += (o, e) => { if (!_dolduruluyor) { Oku(out _); Degisti(); } };
                _onizleme.Paint += (o, e) => OnizlemeCiz(e.Graphics);
            }

            /// <summary>
            /// This copies colour, spacing, style, short-line ratio and thickness, but not the
            /// name.
            /// </summary>
            private void CopyFrom(SevKalibi k)
            {
                _kalip.Renk = k.Renk; _kalip.Aralik = k.Aralik; _kalip.Desen = k.Desen;
                _kalip.KisaOran = k.KisaOran; _kalip.Kalinlik = k.Kalinlik;
            }

            /// <summary>
            /// The pattern matches a preset only if every field agrees: colour by ARGB, and the
            /// numbers within small tolerances. Without a match, the name becomes the side-specific
            /// "(özel)" name. The combo is changed under the guard so its handler does not copy a
            /// preset back.
            /// </summary>
            private void Degisti()
            {
                SevKalibi eslesen = _hazir.FirstOrDefault(h => h.Renk.ToArgb() == _kalip.Renk.ToArgb() && Math.Abs(h.Aralik - _kalip.Aralik) < 1e-9
                    && h.Desen == _kalip.Desen && Math.Abs(h.KisaOran - _kalip.KisaOran) < 1e-9 && Math.Abs(h.Kalinlik - _kalip.Kalinlik) < 1e-6);
                _kalip.Ad = eslesen?.Ad ?? (_yarma ? "Yarma Şevi (özel)" : "Dolgu Şevi (özel)");
                _dolduruluyor = true;
                _kaliplar.SelectedItem = eslesen ?? (object)OzelKalip;
                _renk.BackColor = _kalip.Renk;
                _dolduruluyor = false;
                _onizleme.Invalidate();
            }

            /// <summary>
            /// Unlike Degisti, this matches the preset by name only, so a renamed pattern with
            /// preset values shows as "(özel)".
            /// </summary>
            private void Doldur()
            {
                _dolduruluyor = true;
                try
                {
                    SevKalibi eslesen = _hazir.FirstOrDefault(h => h.Ad == _kalip.Ad);
                    _kaliplar.SelectedItem = eslesen ?? (object)OzelKalip;
                    _renk.BackColor = _kalip.Renk;
                    _aralik.Text = Sayi(_kalip.Aralik);
                    _desen.SelectedIndex = (int)_kalip.Desen;
                    _kisaOran.Text = Sayi(_kalip.KisaOran);
                    _kalinlik.Text = Sayi(_kalip.Kalinlik);
                }
                finally { _dolduruluyor = false; }
                _onizleme.Invalidate();
            }

            /// <summary>Denetimlerdeki değerleri kalıba yazar; sayı anlaşılmıyorsa eski değer kalır.</summary>
            public bool Oku(out SevKalibi kalip)
            {
                // The same working object is returned rather than a copy. Uygula makes the copy.
                kalip = _kalip;
                bool hepsi = true;
                double deger;
                if (SayiOku(_aralik, out deger) && deger > 0) _kalip.Aralik = deger; else hepsi = false;
                // The short-line ratio must be strictly between 0 and 1: 0.5 is accepted, while 1
                // or 0 is rejected.
                if (SayiOku(_kisaOran, out deger) && deger > 0 && deger < 1) _kalip.KisaOran = deger; else hepsi = false;
                // Thickness is capped at 20 pixels, so an entry of 35 is stored as 20.
                if (SayiOku(_kalinlik, out deger) && deger > 0) _kalip.Kalinlik = (float)Math.Min(20, deger); else hepsi = false;
                return hepsi;
            }

            private void OnizlemeCiz(Graphics g)
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                int genislik = _onizleme.ClientSize.Width;
                int yukseklik = _onizleme.ClientSize.Height;
                // The two edge lines sit 30 pixels inside the top and bottom of the preview.
                float ustY = 30, altY = yukseklik - 30;
                using (Pen kenar = new Pen(Color.DimGray, 2f))
                using (Pen topuk = new Pen(Color.SaddleBrown, 1.5f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                using (Pen cizgi = new Pen(_kalip.Renk, Math.Max(0.5f, _kalip.Kalinlik)))
                using (SolidBrush metin = new SolidBrush(SystemColors.GrayText))
                {
                    // In cut, the dashed brown terrain line is on top and the platform edge is
                    // below. In fill, the platform edge is on top. Ticks always hang down from the
                    // top line.
                    Pen ust = _yarma ? topuk : kenar;
                    Pen alt = _yarma ? kenar : topuk;
                    g.DrawLine(ust, 6, ustY, genislik - 6, ustY);
                    g.DrawLine(alt, 6, altY, genislik - 6, altY);
                    g.DrawString(_yarma ? "arazi (şev üstü)" : "platform kenarı", Font, metin, 8, ustY - 18);
                    g.DrawString(_yarma ? "platform kenarı" : "arazi (şev topuğu)", Font, metin, 8, altY + 3);
                    // Gösterim için aralığı ölçekle; gerçek aralık kalıptadır.
                    float adim = (float)Math.Max(3, Math.Min(60, _kalip.Aralik * 6));
                    // The on-screen step is the real spacing times 6, kept between 3 and 60
                    // pixels: 2 m gives 12 px, 0.2 m gives 3 px and 15 m gives 60 px. The counter
                    // sira numbers the ticks passed to Oran, which sets each tick's fraction of
                    // the full height.
                    long sira = 0;
                    for (float x = 10; x < genislik - 8; x += adim, sira++)
                        g.DrawLine(cizgi, x, ustY, x, ustY + (altY - ustY) * (float)_kalip.Oran(sira));
                }
            }
        }

    }
}
