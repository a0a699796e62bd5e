/*
 * Two WinForms dialogs for profile views. ProfilGorunumuForm lists the drawing's routes that have
 * at least one segment, along with the template names from ProfilSablonlari. It fills a profile
 * checklist, a view name and a warning for the chosen route, and the caller reads the choices
 * through its public properties after OK. ProfilSablonlariForm binds a copy of the selected
 * template to a PropertyGrid, marks edits dirty, and writes them only through Kaydet, rebuilding
 * the list afterwards. Pending edits are offered for saving on selection change and on user close,
 * and layer names and colours can be read from a DXF (netDxf) or DWG (ACadSharp) file into the
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>Profil görünümü yerleştirme: güzergah + şablon + yerleştirme noktası.</summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class ProfilGorunumuForm : OlcekliForm
    {
        /// <summary>
        /// Item i of this box is route i of _guzergahlar, since the constructor adds exactly one
        /// entry per route in the same order; Guzergah relies on that index match.
        /// </summary>
        private readonly ComboBox _guzergahKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        private readonly ComboBox _sablonKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        private readonly Label _sablonAciklama = new Label { AutoSize = false, Size = new System.Drawing.Size(420, 34), ForeColor = System.Drawing.SystemColors.GrayText };
        private readonly TextBox _adKutu = new TextBox { Width = 300 };
        private readonly CheckedListBox _boykesitListesi = new CheckedListBox { CheckOnClick = true, IntegralHeight = false, Size = new System.Drawing.Size(420, 130) };
        private readonly CheckBox _projeKutu = new CheckBox { Text = "Proje hattını (düşey geometri) çiz", AutoSize = true, Checked = true };
        private readonly Label _uyari = new Label { AutoSize = false, Size = new System.Drawing.Size(430, 34), ForeColor = System.Drawing.Color.Firebrick };
        /// <summary>
        /// Routes that have at least one segment, in drawing order.
        /// </summary>
        private readonly List<GuzergahNesnesi> _guzergahlar;

        /// <summary>Seçilen güzergah (yerleştirmeden önce).</summary>
        public GuzergahNesnesi Guzergah => _guzergahKutu.SelectedIndex < 0 ? null : _guzergahlar[_guzergahKutu.SelectedIndex];
        /// <summary>Seçilen şablon adı.</summary>
        public string SablonAdi => _sablonKutu.SelectedItem as string ?? "Standart (Y 1/1000 - D 1/100)";
        /// <summary>Kullanıcının yazdığı ad (güzergaha göre önerilir).</summary>
        public string GorunumAdi => _adKutu.Text.Trim();
        /// <summary>Proje hattı çizilsin mi?</summary>
        public bool ProjeHatti => _projeKutu.Checked;
        /// <summary>Seçili yüzey boykesitlerinin adları (tümü seçiliyse boş, hiçbiri seçili değilse ";").</summary>
        public string Boykesitler
        {
            get
            {
                // Example: with A, B and C listed and A and C checked this gives "A;C"; with all
                // three checked it gives "". An empty list also gives "", because both counts are
                // zero.
                return _boykesitListesi.CheckedItems.Count == _boykesitListesi.Items.Count
                    ? ""
                    : _boykesitListesi.CheckedItems.Count == 0 ? ";"
                    : string.Join(";", _boykesitListesi.CheckedItems.Cast<string>());
            }
        }

        /// <summary>
        /// secili preselects a route and sonSablon the last used template; either may be null or
        /// absent from the lists, and the code falls back to the first route and the standard
        /// template.
        /// </summary>
        public ProfilGorunumuForm(IList<CizimNesnesi> nesneler, GuzergahNesnesi secili, string sonSablon)
        {
            // Routes without segments are left out, so they never appear as choices.
            _guzergahlar = nesneler.OfType<GuzergahNesnesi>().Where(g => g.Parcalar.Count > 0).ToList();
            Text = "Profil Görünümü Çiz";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(560, 430);

            int y = 14;
            // Places the label at x=12 and the control at x=120 on the current row, then moves the
            // shared y down by the row height (28 unless given).
            void Satir(string etiket, Control kontrol, int yukseklik = 28)
            {
                Controls.Add(new Label { Text = etiket, Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
                kontrol.Location = new System.Drawing.Point(120, y);
                Controls.Add(kontrol);
                y += yukseklik;
            }

            foreach (var g in _guzergahlar)
                _guzergahKutu.Items.Add(string.IsNullOrWhiteSpace(g.Ad) ? "(adsız güzergah)" : g.Ad);
            Satir("Güzergah:", _guzergahKutu);
            foreach (var s in ProfilSablonlari.Liste)
                _sablonKutu.Items.Add(s.Ad);
            Satir("Şablon:", _sablonKutu, 26);
            _sablonAciklama.Location = new System.Drawing.Point(120, y);
            Controls.Add(_sablonAciklama);
            // Reserves the two-line description label's 34 px height plus a small gap below the
            // template row.
            y += 38;
            Satir("Ad:", _adKutu);
            Controls.Add(new Label { Text = "Çizilecek yüzey boykesitleri:", Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
            y += 22;
            _boykesitListesi.Location = new System.Drawing.Point(120, y);
            Controls.Add(_boykesitListesi);
            y += 136;
            _projeKutu.Location = new System.Drawing.Point(120, y);
            Controls.Add(_projeKutu);
            y += 26;
            _uyari.Location = new System.Drawing.Point(12, y);
            Controls.Add(_uyari);

            // The buttons and hint use fixed positions, independent of the running y.
            var yerlestir = new Button { Text = "Yerleştir", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(366, 392), Size = new System.Drawing.Size(90, 26) };
            var iptal = new Button { Text = "İptal", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(462, 392), Size = new System.Drawing.Size(86, 26) };
            Controls.Add(yerlestir);
            Controls.Add(iptal);
            AcceptButton = yerlestir;
            CancelButton = iptal;
            Controls.Add(new Label { Text = "Yerleştir'den sonra ızgaranın sol alt köşesini ekranda tıklayın (Esc: vazgeç).", Location = new System.Drawing.Point(12, 366), AutoSize = true, ForeColor = System.Drawing.SystemColors.GrayText });

            // Both handlers are attached before the selections below are set, so setting
            // SelectedIndex fills the description, profile list, name and warning straight away.
            _guzergahKutu.SelectedIndexChanged += (s, e) => GuzergahDegisti();
            _sablonKutu.SelectedIndexChanged += (s, e) =>
            {
                // SablonAdi falls back to the standard template name when nothing is selected.
                var sablon = ProfilSablonlari.Bul(SablonAdi);
                // Example: DuseyAbartma 10 prints "10" and 2.5 prints "2.5"; a null band list
                // counts as 0 bands.
                _sablonAciklama.Text = sablon.Aciklama + "  (düşey abartma " + sablon.DuseyAbartma.ToString("0.##") + ", " + (sablon.Bantlar?.Count ?? 0) + " bant)";
            };

            // A null sonSablon is looked up as ""; if it is not found, the standard template is
            // chosen, and if that is missing too, the first entry.
            int sablonIdx = _sablonKutu.Items.IndexOf(sonSablon ?? "");
            _sablonKutu.SelectedIndex = sablonIdx >= 0 ? sablonIdx : Math.Max(0, _sablonKutu.Items.IndexOf("Standart (Y 1/1000 - D 1/100)"));
            // IndexOf gives -1 when secili is null or was filtered out, and Math.Max turns that
            // into the first route.
            if (_guzergahlar.Count > 0)
                _guzergahKutu.SelectedIndex = Math.Max(0, _guzergahlar.IndexOf(secili));
            else
                _uyari.Text = "Çizimde güzergah yok.";
            // With no routes, OK cannot be pressed, so the caller only gets OK with a route
            // selected.
            yerlestir.Enabled = _guzergahlar.Count > 0;
        }

        /// <summary>
        /// Rebuilds the profile checklist with every entry checked, so Boykesitler starts as ""
        /// (all). It also overwrites the name box with a suggestion, which replaces anything typed
        /// for the previous route.
        /// </summary>
        private void GuzergahDegisti()
        {
            var g = Guzergah;
            _boykesitListesi.Items.Clear();
            if (g == null) return;
            foreach (var b in g.Boykesitler)
                _boykesitListesi.Items.Add(b.Ad, true);
            _adKutu.Text = (string.IsNullOrWhiteSpace(g.Ad) ? "Güzergah" : g.Ad) + " Profil";
            // There are three cases: no surface profiles and fewer than two vertical points gives
            // an empty-grid warning, no surface profiles alone gives a design-line-only note, and
            // otherwise the warning is cleared.
            _uyari.Text = g.Boykesitler.Count == 0 && g.Dusey.Count < 2
                ? "Bu güzergahın yüzey boykesiti ve proje hattı yok: yalnızca boş ızgara çizilir. Önce Yüzeyden Boykesit Oluştur'u kullanın."
                : g.Boykesitler.Count == 0 ? "Bu güzergahın yüzey boykesiti yok; yalnızca proje hattı çizilecek." : "";
        }
    }

    /// <summary>Profil şablonlarını düzenleme / oluşturma / kopyalama formu.</summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class ProfilSablonlariForm : OlcekliForm
    {
        /// <summary>
        /// Entries match ProfilSablonlari.Liste by index; SablonSecildi and ListeyiDoldur depend on
        /// this.
        /// </summary>
        private readonly ListBox _liste = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly PropertyGrid _grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = true, PropertySort = PropertySort.Categorized };
        private readonly Label _durum = new Label { Dock = DockStyle.Fill, ForeColor = System.Drawing.Color.DarkBlue, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
        private readonly Button _silDugmesi = new Button { Text = "Sil", Width = 120 };
        /// <summary>
        /// Stored templates are not touched until Kaydet writes this copy.
        /// </summary>
        private ProfilSablonu _calisma; // düzenlenen kopya (grid buna bağlı)
        /// <summary>
        /// Used for deleting, reverting and renaming, because the grid may have changed
        /// _calisma.Ad.
        /// </summary>
        private string _orijinalAd; // seçildiği andaki ad (adı değiştirilmiş olabilir)
        /// <summary>
        /// Set by grid edits and layer import; cleared whenever the list is rebuilt or a template
        /// is freshly selected.
        /// </summary>
        private bool _degisti;

        public ProfilSablonlariForm(string secilecek = null)
        {
            Text = "Profil Şablonları";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(900, 640);
            MinimumSize = new System.Drawing.Size(700, 480);

            var bolme = new SplitContainer { Dock = DockStyle.Fill };
            // Set on Load and converted with LogicalToDeviceUnits, so the 290 logical pixels scale
            // with display DPI.
            Load += (s, e) => bolme.SplitterDistance = LogicalToDeviceUnits(290);

            var sol = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 104, FlowDirection = FlowDirection.TopDown, Padding = new Padding(4) };
            var kopyala = new Button { Text = "Kopyasını Oluştur", Width = 120 };
            var tabaka = new Button { Text = "DWG/DWT'den Tabaka Al...", Width = 160 };
            kopyala.Click += (s, e) => KopyaOlustur();
            _silDugmesi.Click += (s, e) => Sil();
            tabaka.Click += (s, e) => TabakaAktar();
            sol.Controls.AddRange(new Control[] { kopyala, _silDugmesi, tabaka });
            bolme.Panel1.Controls.Add(_liste);
            bolme.Panel1.Controls.Add(sol);
            bolme.Panel1.Padding = new Padding(6);
            bolme.Panel2.Controls.Add(_grid);
            bolme.Panel2.Padding = new Padding(0, 6, 6, 6);

            var altBar = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 42, ColumnCount = 3, Padding = new Padding(6) };
            altBar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            altBar.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            altBar.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 96));
            var kaydet = new Button { Text = "Kaydet", Dock = DockStyle.Fill, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) };
            var kapat = new Button { Text = "Kapat", Dock = DockStyle.Fill, DialogResult = DialogResult.Cancel };
            kaydet.Click += (s, e) => Kaydet();
            altBar.Controls.Add(_durum, 0, 0);
            altBar.Controls.Add(kaydet, 1, 0);
            altBar.Controls.Add(kapat, 2, 0);
            CancelButton = kapat;

            Controls.Add(bolme);
            Controls.Add(altBar);
            // Any grid edit marks the working copy unsaved.
            _grid.PropertyValueChanged += (s, e) => { _degisti = true; Durum("Değişiklikler kaydedilmedi.", false); };
            _liste.SelectedIndexChanged += (s, e) => SablonSecildi();
            FormClosing += (s, e) =>
            {
                // Closes without asking when nothing changed or when the close is not
                // user-initiated.
                if (!_degisti || e.CloseReason != CloseReason.UserClosing) return;
                var sonuc = MessageBox.Show(this, "\"" + _calisma?.Ad + "\" şablonundaki değişiklikler kaydedilsin mi?", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // Cancel keeps the form open, Yes keeps it open only if saving fails, and No
                // closes and drops the edits.
                if (sonuc == DialogResult.Cancel) e.Cancel = true;
                else if (sonuc == DialogResult.Yes && !Kaydet()) e.Cancel = true;
            };
            // Runs last so the initial selection goes through the already wired SablonSecildi.
            ListeyiDoldur(secilecek);
        }

        private void Durum(string metin, bool hata)
        {
            _durum.Text = metin;
            _durum.ForeColor = hata ? System.Drawing.Color.Firebrick : System.Drawing.Color.DarkBlue;
        }

        /// <summary>
        /// A user template that shares a built-in name is shown as "(değiştirilmiş)". One with its
        /// own name is shown plain, and a template that is not a user template is shown as
        /// "(hazır)".
        /// </summary>
        private static string Etiket(ProfilSablonu s)
        {
            return s.Ad + (ProfilSablonlari.KullaniciSablonuMu(s.Ad) ? (ProfilSablonlari.HazirSablonlar().Any(h => h.Ad == s.Ad) ? "  (değiştirilmiş)" : "") : "  (hazır)");
        }

        private void ListeyiDoldur(string secilecek)
        {
            // Clearing the items drops the selection; SablonSecildi ignores the -1 state this
            // causes.
            _liste.BeginUpdate();
            _liste.Items.Clear();
            foreach (var s in ProfilSablonlari.Liste)
                _liste.Items.Add(Etiket(s));
            _liste.EndUpdate();
            int idx = ProfilSablonlari.Liste.ToList().FindIndex(s => s.Ad == secilecek);
            // Cleared before selecting, so the selection change below does not ask to save again.
            _degisti = false;
            // Falls back to the first entry when secilecek is null or not found.
            _liste.SelectedIndex = idx >= 0 ? idx : 0;
        }

        private void SablonSecildi()
        {
            if (_liste.SelectedIndex < 0) return;
            // The clicked template's name is captured before Kaydet rebuilds the list, then
            // reselected. Answering No falls through and discards the edits.
            if (_degisti && _calisma != null && MessageBox.Show(this, "\"" + _calisma.Ad + "\" şablonundaki değişiklikler kaydedilsin mi?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                string ad = ProfilSablonlari.Liste[_liste.SelectedIndex].Ad;
                if (!Kaydet()) return;
                ListeyiDoldur(ad);
                return;
            }
            var sablon = ProfilSablonlari.Liste[_liste.SelectedIndex];
            // Edits go to a copy, so cancelling or switching leaves the stored template unchanged.
            _calisma = sablon.Kopyala();
            _orijinalAd = sablon.Ad;
            _degisti = false;
            _grid.SelectedObject = _calisma;
            bool kullanici = ProfilSablonlari.KullaniciSablonuMu(sablon.Ad);
            bool hazir = ProfilSablonlari.HazirSablonlar().Any(h => h.Ad == sablon.Ad);
            // User override of a built-in gives "revert", user-only gives "delete", and a built-in
            // alone leaves the button disabled.
            _silDugmesi.Text = kullanici && hazir ? "Hazır Haline Dön" : "Sil";
            _silDugmesi.Enabled = kullanici;
            Durum(kullanici ? "Kullanıcı şablonu: " + ProfilSablonlari.Klasor : "Hazır şablon; değiştirip kaydederseniz sizin şablonunuz olarak saklanır.", false);
        }

        /// <summary>Düzenlenen şablonu kaydeder; başarılıysa true.</summary>
        private bool Kaydet()
        {
            // With nothing loaded there is nothing to save, so it reports success and closing can
            // proceed.
            if (_calisma == null) return true;
            // An empty or blank name is rejected before anything is written.
            if (string.IsNullOrWhiteSpace(_calisma.Ad))
            {
                Durum("Şablon adı boş olamaz.", true);
                return false;
            }
            try
            {
                // Adı değiştirildiyse eski kullanıcı şablon dosyasını da kaldır (hazırlarda dokunma).
                if (!string.Equals(_orijinalAd, _calisma.Ad, StringComparison.OrdinalIgnoreCase) && ProfilSablonlari.KullaniciSablonuMu(_orijinalAd) && ProfilSablonlari.HazirSablonlar().All(h => h.Ad != _orijinalAd))
                    ProfilSablonlari.Sil(_orijinalAd);
                // Errors from deleting or writing are shown in the status bar, and false keeps the
                // form and dirty flag as they are.
                ProfilSablonlari.Kaydet(_calisma);
            }
            catch (Exception ex)
            {
                Durum("Kaydedilemedi: " + ex.Message, true);
                return false;
            }
            _degisti = false;
            string ad = _calisma.Ad;
            // Reselects the saved template by its possibly new name, reloading a fresh copy into
            // the grid.
            ListeyiDoldur(ad);
            // Set after the rebuild because SablonSecildi writes its own status line.
            Durum("\"" + ad + "\" kaydedildi; bu şablonu kullanan profil görünümleri yenilendi.", false);
            return true;
        }

        /// <summary>
        /// Copies the working copy, including unsaved edits. Example: "A - Kopya" is used if free,
        /// otherwise "A - Kopya 2", "A - Kopya 3", and so on.
        /// </summary>
        private void KopyaOlustur()
        {
            if (_calisma == null) return;
            var kopya = _calisma.Kopyala();
            string kok = _calisma.Ad + " - Kopya", ad = kok;
            for (int i = 2; ProfilSablonlari.Liste.Any(s => s.Ad == ad); i++) ad = kok + " " + i;
            kopya.Ad = ad;
            // The copy is saved at once as a user template, not a built-in one.
            kopya.Hazir = false;
            try { ProfilSablonlari.Kaydet(kopya); }
            catch (Exception ex) { Durum("Kaydedilemedi: " + ex.Message, true); return; }
            // Clearing the flag before selecting the copy drops any unsaved edits on the source
            // without asking; they survive only in the copy.
            _degisti = false;
            ListeyiDoldur(ad);
        }

        private void Sil()
        {
            // Only user templates can be deleted; the check uses the name at selection time, not
            // the edited one.
            if (_calisma == null || !ProfilSablonlari.KullaniciSablonuMu(_orijinalAd)) return;
            // If a built-in has the same name, deleting the user file brings the built-in back,
            // and it is reselected by that name. Otherwise the first template is selected.
            bool restore = ProfilSablonlari.HazirSablonlar().Any(h => h.Ad == _orijinalAd);
            string soru = restore
                ? "\"" + _orijinalAd + "\" şablonundaki değişiklikler silinip hazır haline dönülsün mü?"
                : "\"" + _orijinalAd + "\" şablonu silinsin mi? Bu şablonu kullanan profil görünümleri varsayılan şablonla çizilir.";
            if (MessageBox.Show(this, soru, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            ProfilSablonlari.Sil(_orijinalAd);
            _degisti = false;
            ListeyiDoldur(restore ? _orijinalAd : null);
        }

        /// <summary>Seçilen DWG/DWT'deki tabaka adlarını şablon bileşeniyle eşleştirip çalışma kopyasına yazar (diskteki kayıt değişmez).</summary>
        private void TabakaAktar()
        {
            if (_calisma == null) return;
            // The file filter also allows all files, so any extension reaches TabakalariOku.
            using (var dlg = new OpenFileDialog { Title = "Tabakaları alınacak çizim / şablon", Filter = "AutoCAD çizim ve şablonları (*.dwt;*.dwg;*.dxf;*.dxt)|*.dwt;*.dwg;*.dxf;*.dxt|Tüm dosyalar (*.*)|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                List<KeyValuePair<string, System.Drawing.Color>> kaynak;
                var onceki = Cursor.Current;
                // The previous cursor is restored on both the failure and success paths.
                Cursor.Current = Cursors.WaitCursor;
                try { kaynak = TabakalariOku(dlg.FileName); }
                catch (Exception ex)
                {
                    Cursor.Current = onceki;
                    Durum("Dosya okunamadı: " + ex.Message, true);
                    return;
                }
                Cursor.Current = onceki;
                // Writes matched layer names and colours into the working copy only; the grid is
                // refreshed because the change did not come through it.
                var eslesen = ProfilSablonlari.TabakalariAktar(_calisma, kaynak, out var eslesmeler);
                _grid.Refresh();
                // With no match, nothing is marked unsaved and the status reports how many layers
                // were read.
                if (eslesen == 0)
                {
                    Durum("Dosyada profil tabakası bulunamadı (" + kaynak.Count + " tabaka okundu).", true);
                    return;
                }
                // Marked unsaved so the result reaches disk only through Kaydet.
                _degisti = true;
                Durum(eslesen + " bileşen " + System.IO.Path.GetFileName(dlg.FileName) + " tabakalarına eşlendi. Kaydet'e basın.", false);
                MessageBox.Show(this, "Eşlenen tabakalar:\n\n" + string.Join("\n", eslesmeler)
                    + "\n\nNot: Civil 3D'nin profil görünümü ve bant stilleri (ızgara aralıkları, bant içerikleri) dosyada Autodesk'e özel nesneler olarak saklanır ve okunamaz; yalnızca tabaka adları ve renkleri aktarıldı.",
                    "Tabaka Aktarımı", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>DWG/DWT/DXF dosyasındaki tabaka adı + renk listesi.</summary>
        private static List<KeyValuePair<string, System.Drawing.Color>> TabakalariOku(string dosya)
        {
            // The extension is compared in lower case. .dxf and .dxt go through netDxf, and every
            // other extension through ACadSharp's DWG reader. Read errors propagate to
            // TabakaAktar.
            string uzanti = System.IO.Path.GetExtension(dosya).ToLowerInvariant();
            if (uzanti == ".dxf" || uzanti == ".dxt")
            {
                var doc = netDxf.DxfDocument.Load(dosya);
                return doc.Layers.Select(l => new KeyValuePair<string, System.Drawing.Color>(l.Name, l.Color.ToColor())).ToList();
            }
            var dwg = ACadSharp.IO.DwgReader.Read(dosya);
            // The colour is rebuilt from its R, G and B values, so the result is fully opaque.
            return dwg.Layers.Select(l => new KeyValuePair<string, System.Drawing.Color>(l.Name, System.Drawing.Color.FromArgb(l.Color.R, l.Color.G, l.Color.B))).ToList();
        }
    }
}
