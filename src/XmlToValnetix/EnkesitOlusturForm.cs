/*
 * Shows a modal dialog that gathers the settings for cutting cross-sections along an alignment:
 * where to cut, how wide, where the elevations come from, and what to do with the result. The
 * constructor builds two tabs and fills them from the drawing's objects and layers. Every edit to
 * the location fields re-runs AyarlariOku and EnkesitHesaplayici.KilometreleriBelirle to show a
 * live section count. The create button runs AyarlariAl, which adds the source settings, checks
 * everything, and closes with OK only on success. After an OK result the caller reads Ayarlar,
 * CizimeEkle and EditordeAc.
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
    /// Güzergah boyunca enkesit oluşturma ayarlarını soran pencere: kesit yerleri ve kot kaynağı.
    /// </summary>
    [DesignerCategory("Code")]
    public class EnkesitOlusturForm : OlcekliForm
    {
        /// <summary>
        /// Holds only alignments that have at least one part. Its order matches the items of
        /// _guzergahKutu, so the combo box's SelectedIndex is used directly as an index into this
        /// list.
        /// </summary>
        private readonly List<GuzergahNesnesi> _guzergahlar;
        /// <summary>
        /// Follows the same order as the items of _yuzeyKutu. AyarlariAl relies on this to turn the
        /// selected index back into a surface.
        /// </summary>
        private readonly List<YuzeyNesnesi> _yuzeyler;

        /// <summary>Onaylanan ayarlar; pencere OK ile kapandığında dolu.</summary>
        public EnkesitAyarlari Ayarlar { get; private set; }

        /// <summary>Kesit çizgileri ve kilometreleri çizime eklensin mi.</summary>
        public bool CizimeEkle
        {
            // Reads the check box at the moment of the call, not a value saved when the dialog
            // closed.
            get { return _cizimeEkleKutu.Checked; }
        }

        /// <summary>Oluşan dosya Kesit Editörü'nde açılsın mı.</summary>
        public bool EditordeAc
        {
            get { return _editordeAcKutu.Checked; }
        }

        /// <summary>
        /// Builds the right-aligned, 90-pixel-wide box used for every numeric entry. The optional
        /// text is its starting value.
        /// </summary>
        private static TextBox Kutu(string metin = "")
        {
            return new TextBox { Width = 90, Text = metin, TextAlign = HorizontalAlignment.Right };
        }

        private readonly ComboBox _guzergahKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly TextBox _basKmKutu = Kutu();
        private readonly TextBox _bitKmKutu = Kutu();
        /// <summary>
        /// The starting values are a 20 m spacing and 30 m on each side of the axis. The two
        /// kilometre boxes stay empty until an alignment is selected.
        /// </summary>
        private readonly TextBox _aralikKutu = Kutu("20");
        private readonly TextBox _solKutu = Kutu("30");
        private readonly TextBox _sagKutu = Kutu("30");
        private readonly TextBox _ekKmKutu = new TextBox { Width = 260 };
        private readonly CheckBox _yuvarlaKutu = new CheckBox { Text = "Aralıklı kesitler aralığın katlarına otursun (0+000, 0+020, ...)", AutoSize = true, Checked = true };
        private readonly CheckBox _geometriKutu = new CheckBox { Text = "Geometri noktalarında da kesit al (doğru / kurp / spiral birleşimleri)", AutoSize = true, Checked = true };
        private readonly CheckBox _basSonKutu = new CheckBox { Text = "Başlangıç ve bitiş kilometresinde kesit al", AutoSize = true, Checked = true };
        private readonly Label _sayiLabel = new Label { AutoSize = true, ForeColor = Color.DarkBlue };

        private readonly RadioButton _yuzeyRadio = new RadioButton { Text = "Üçgen modelden (yüzey objesi):", AutoSize = true };
        private readonly ComboBox _yuzeyKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly RadioButton _objeRadio = new RadioButton { Text = "Seçilen tabakalardaki kotlu çizgi, yay ve dairelerden (eş yükseklik eğrileri, 3B çizgiler)", AutoSize = true };
        private readonly RadioButton _noktaRadio = new RadioButton { Text = "Seçilen tabakalardaki noktalardan (kesit çizgisine en yakın ilerideki ve gerideki noktalar)", AutoSize = true };
        /// <summary>
        /// The starting values are a 5 m search distance, a 0.1 m point spacing and a 0.01 m merge
        /// tolerance. They are parsed only in AyarlariAl.
        /// </summary>
        private readonly TextBox _aramaKutu = Kutu("5");
        private readonly TextBox _noktaAralikKutu = Kutu("0.1");
        private readonly TextBox _birlestirKutu = Kutu("0.01");
        /// <summary>
        /// Its items are TabakaSatiri objects, so the checked items can be cast back to their
        /// layers.
        /// </summary>
        private readonly CheckedListBox _tabakaListesi = new CheckedListBox { CheckOnClick = true, Width = 300, Height = 120, IntegralHeight = false };
        private readonly CheckBox _eksenKutu = new CheckBox { Text = "Eksende (mesafe 0) nokta yoksa iki yanındakilerden enterpolasyonla ekle", AutoSize = true, Checked = true };
        private readonly CheckBox _cizimeEkleKutu = new CheckBox { Text = "Kesit çizgilerini ve kilometrelerini çizime ekle (ENKESİT tabakası)", AutoSize = true, Checked = true };
        private readonly CheckBox _editordeAcKutu = new CheckBox { Text = "Oluşan KSE dosyasını Kesit Editörü'nde aç", AutoSize = true, Checked = true };

        public EnkesitOlusturForm(IList<CizimNesnesi> nesneler, IList<Tabaka> tabakalar, GuzergahNesnesi seciliGuzergah)
        {
            // Alignments with no parts are left out here. Such an alignment can never be selected,
            // even if the caller passes it as the selected one.
            _guzergahlar = nesneler.OfType<GuzergahNesnesi>().Where(g => g.Parcalar.Count > 0).ToList();
            _yuzeyler = nesneler.OfType<YuzeyNesnesi>().ToList();

            Text = "Enkesit Oluştur";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(600, 450);

            TabControl sekmeler = new TabControl { Location = new Point(8, 8), Size = new Size(584, 396) };
            TabPage yerlerSekmesi = new TabPage("Kesit Yerleri");
            TabPage hesapSekmesi = new TabPage("Hesaplama");
            sekmeler.TabPages.Add(yerlerSekmesi);
            sekmeler.TabPages.Add(hesapSekmesi);
            Controls.Add(sekmeler);

            // A running vertical cursor shared by both tabs. The local function SatirEkle captures
            // it and moves it down, and the constructor resets and advances it by hand between
            // groups.
            int y = 14;

            // Lays out one form row: a label at x 12, the control at x 200, and an optional grey
            // unit label just right of the control. It then moves y down by 28.
            void SatirEkle(Control kap, string etiket, Control kontrol, string sonEk = null)
            {
                kap.Controls.Add(new Label { Text = etiket, Location = new Point(12, y + 3), AutoSize = true });
                kontrol.Location = new Point(200, y);
                kap.Controls.Add(kontrol);
                if (sonEk != null)
                    kap.Controls.Add(new Label { Text = sonEk, Location = new Point(200 + kontrol.Width + 6, y + 3), AutoSize = true, ForeColor = SystemColors.GrayText });
                y += 28;
            }

            // Kesit yerleri sekmesi
            foreach (GuzergahNesnesi g in _guzergahlar)
                _guzergahKutu.Items.Add(string.IsNullOrWhiteSpace(g.Ad) ? "(adsız güzergah)" : g.Ad);

            SatirEkle(yerlerSekmesi, "Güzergah:", _guzergahKutu);
            SatirEkle(yerlerSekmesi, "Başlangıç kilometresi:", _basKmKutu, "m");
            SatirEkle(yerlerSekmesi, "Bitiş kilometresi:", _bitKmKutu, "m");
            SatirEkle(yerlerSekmesi, "Kesit aralığı:", _aralikKutu, "m (0: aralıklı kesit yok)");
            SatirEkle(yerlerSekmesi, "Sol genişlik:", _solKutu, "m (eksenin solu)");
            SatirEkle(yerlerSekmesi, "Sağ genişlik:", _sagKutu, "m (eksenin sağı)");
            SatirEkle(yerlerSekmesi, "Ek kilometreler:", _ekKmKutu);
            // y already points at the next row, so y - 4 places this hint directly under the
            // extra-kilometre box.
            yerlerSekmesi.Controls.Add(new Label
            {
                Text = "(ör. 125.5; 0+340; 1250 — ';' ya da boşlukla ayırın)",
                Location = new Point(200, y - 4),
                AutoSize = true,
                ForeColor = SystemColors.GrayText
            });
            // Makes room for the hint line before the three check boxes, which are spaced 24
            // pixels apart.
            y += 18;
            foreach (Control c in new Control[] { _yuvarlaKutu, _geometriKutu, _basSonKutu })
            {
                c.Location = new Point(14, y);
                yerlerSekmesi.Controls.Add(c);
                y += 24;
            }
            _sayiLabel.Location = new Point(14, y + 8);
            yerlerSekmesi.Controls.Add(_sayiLabel);

            // Hesaplama sekmesi
            y = 12;
            _yuzeyRadio.Location = new Point(12, y);
            _yuzeyKutu.Location = new Point(230, y - 2);
            foreach (YuzeyNesnesi t in _yuzeyler)
                _yuzeyKutu.Items.Add(string.IsNullOrWhiteSpace(t.Ad)
                    ? "(adsız yüzey)"
                    : t.Ad + "  (" + t.UcgenSayisi.ToString("N0") + " üçgen)");
            // Selects the first surface, so a surface source has a default whenever any surface
            // exists.
            if (_yuzeyKutu.Items.Count > 0) _yuzeyKutu.SelectedIndex = 0;
            hesapSekmesi.Controls.Add(_yuzeyRadio);
            hesapSekmesi.Controls.Add(_yuzeyKutu);
            y += 28;
            _objeRadio.Location = new Point(12, y);
            hesapSekmesi.Controls.Add(_objeRadio);
            y += 24;
            _noktaRadio.Location = new Point(12, y);
            hesapSekmesi.Controls.Add(_noktaRadio);
            y += 26;
            hesapSekmesi.Controls.Add(new Label { Text = "Arama mesafesi (ileri/geri):", Location = new Point(34, y + 3), AutoSize = true });
            _aramaKutu.Location = new Point(200, y);
            hesapSekmesi.Controls.Add(_aramaKutu);
            hesapSekmesi.Controls.Add(new Label { Text = "m    Nokta aralığı:", Location = new Point(296, y + 3), AutoSize = true });
            _noktaAralikKutu.Location = new Point(400, y);
            _noktaAralikKutu.Width = 60;
            hesapSekmesi.Controls.Add(_noktaAralikKutu);
            hesapSekmesi.Controls.Add(new Label { Text = "m", Location = new Point(464, y + 3), AutoSize = true });
            y += 32;

            hesapSekmesi.Controls.Add(new Label { Text = "Tabakalar (kotlu objeler ve noktalar için):", Location = new Point(12, y), AutoSize = true });
            _tabakaListesi.Location = new Point(14, y + 18);
            foreach (Tabaka tabaka in tabakalar)
            {
                // A layer starts checked only if it is visible and holds at least one of the
                // listed object kinds. All other layers are still listed, but unchecked.
                bool nesnesiVar = nesneler.Any(n => n.Tabaka == tabaka &&
                    (n is NoktaNesnesi || n is CizgiNesnesi || n is YayNesnesi || n is DaireNesnesi ||
                     n is CokluDogruNesnesi || n is SplineNesnesi || n is BlokNesnesi));
                _tabakaListesi.Items.Add(new TabakaSatiri(tabaka), nesnesiVar && tabaka.Gorunur);
            }
            hesapSekmesi.Controls.Add(_tabakaListesi);

            Button hepsi = new Button { Text = "Hepsi", Location = new Point(324, y + 18), Size = new Size(70, 24) };
            Button hicbiri = new Button { Text = "Hiçbiri", Location = new Point(324, y + 46), Size = new Size(70, 24) };
            hepsi.Click += (s, e) =>
            {
                for (int i = 0; i < _tabakaListesi.Items.Count; i++) _tabakaListesi.SetItemChecked(i, true);
            };
            hicbiri.Click += (s, e) =>
            {
                for (int i = 0; i < _tabakaListesi.Items.Count; i++) _tabakaListesi.SetItemChecked(i, false);
            };
            hesapSekmesi.Controls.Add(hepsi);
            hesapSekmesi.Controls.Add(hicbiri);
            // Moves past the list, which starts 18 pixels below y and is 120 pixels tall, plus a
            // small gap.
            y += 146;

            _eksenKutu.Location = new Point(12, y);
            hesapSekmesi.Controls.Add(_eksenKutu);
            y += 26;
            hesapSekmesi.Controls.Add(new Label { Text = "Kesit boyunca birleştirme hassasiyeti:", Location = new Point(12, y + 3), AutoSize = true });
            _birlestirKutu.Location = new Point(230, y);
            hesapSekmesi.Controls.Add(_birlestirKutu);
            hesapSekmesi.Controls.Add(new Label
            {
                Text = "m (bundan yakın noktalar birleşir; 0: kapalı)",
                Location = new Point(326, y + 3),
                AutoSize = true,
                ForeColor = SystemColors.GrayText
            });
            y += 30;
            _cizimeEkleKutu.Location = new Point(12, y);
            hesapSekmesi.Controls.Add(_cizimeEkleKutu);
            y += 22;
            _editordeAcKutu.Location = new Point(12, y);
            hesapSekmesi.Controls.Add(_editordeAcKutu);

            // Alt düğmeler
            Button olustur = new Button { Text = "Oluştur ve Kaydet...", Location = new Point(386, 414), Size = new Size(125, 28) };
            // The cancel button closes the dialog on its own through its DialogResult. The create
            // button has none, so it closes the dialog only when its handler sets OK.
            Button iptal = new Button { Text = "İptal", Location = new Point(517, 414), Size = new Size(75, 28), DialogResult = DialogResult.Cancel };
            olustur.Click += (s, e) =>
            {
                if (AyarlariAl()) DialogResult = DialogResult.OK;
            };
            Controls.Add(olustur);
            Controls.Add(iptal);
            AcceptButton = olustur;
            CancelButton = iptal;

            // Picks the default source: a surface if any exists, otherwise points if the drawing
            // has point objects, otherwise layer objects. These changes happen before the
            // CheckedChanged handlers are attached, so they raise no update.
            if (_yuzeyler.Count > 0) _yuzeyRadio.Checked = true;
            else if (nesneler.OfType<NoktaNesnesi>().Any()) _noktaRadio.Checked = true;
            else _objeRadio.Checked = true;
            // The surface option is greyed out when there are no surfaces, so it cannot be chosen.
            _yuzeyRadio.Enabled = _yuzeyler.Count > 0;

            // Choosing an alignment overwrites both kilometre boxes with its full range. It uses
            // three decimals in invariant culture, so 1250.5 becomes "1250.500". This means the
            // user's earlier edits are lost.
            _guzergahKutu.SelectedIndexChanged += (s, e) =>
            {
                GuzergahNesnesi g = SeciliGuzergah();
                if (g == null) return;
                _basKmKutu.Text = g.BaslangicKm.ToString("0.000", CultureInfo.InvariantCulture);
                _bitKmKutu.Text = g.BitisKm.ToString("0.000", CultureInfo.InvariantCulture);
                SayiyiGuncelle();
            };
            // Any edit that can change where sections fall recalculates the count label. The width
            // boxes are left out because they do not affect the kilometres.
            foreach (Control c in new Control[] { _basKmKutu, _bitKmKutu, _aralikKutu, _ekKmKutu })
                c.TextChanged += (s, e) => SayiyiGuncelle();
            foreach (CheckBox c in new[] { _yuvarlaKutu, _geometriKutu, _basSonKutu })
                c.CheckedChanged += (s, e) => SayiyiGuncelle();
            foreach (RadioButton r in new[] { _yuzeyRadio, _objeRadio, _noktaRadio })
                r.CheckedChanged += (s, e) => KaynakDurumunuGuncelle();

            // IndexOf returns -1 when the passed alignment is null or was filtered out, and
            // Math.Max then falls back to the first alignment. The handlers are attached above, so
            // this assignment also fills the kilometre boxes and the count.
            int seciliIndeks = seciliGuzergah != null ? _guzergahlar.IndexOf(seciliGuzergah) : -1;
            if (_guzergahlar.Count > 0) _guzergahKutu.SelectedIndex = Math.Max(0, seciliIndeks);
            // Applies the enabled states once, because the radio button chosen above was set
            // before its handler existed.
            KaynakDurumunuGuncelle();
        }

        /// <summary>
        /// Returns null when nothing is selected, which happens only when no alignment has any
        /// parts.
        /// </summary>
        private GuzergahNesnesi SeciliGuzergah()
        {
            if (_guzergahKutu.SelectedIndex < 0) return null;
            return _guzergahlar[_guzergahKutu.SelectedIndex];
        }

        /// <summary>
        /// The surface list is usable only with the surface source, and the search and spacing
        /// boxes only with the point source. The layer list is usable with either non-surface
        /// source.
        /// </summary>
        private void KaynakDurumunuGuncelle()
        {
            _yuzeyKutu.Enabled = _yuzeyRadio.Checked;
            _aramaKutu.Enabled = _noktaAralikKutu.Enabled = _noktaRadio.Checked;
            _tabakaListesi.Enabled = !_yuzeyRadio.Checked;
        }

        /// <summary>Kilometreyi okur: "1+250" biçimi ya da düz sayı (m).</summary>
        internal static bool KmOku(string metin, out double km)
        {
            // A text like "1+250" is read as 1 × 1000 + 250 = 1250. Because the check is arti > 0,
            // a leading '+' is not treated as a separator. If either side of the '+' fails to
            // parse, the whole text is parsed as one number instead.
            metin = (metin ?? "").Trim();
            int arti = metin.IndexOf('+');
            double kmKisim, mKisim;
            if (arti > 0 && NcnDosyasi.SayiOku(metin.Substring(0, arti), out kmKisim) &&
                NcnDosyasi.SayiOku(metin.Substring(arti + 1), out mKisim))
            {
                km = kmKisim * 1000d + mKisim;
                return true;
            }
            return NcnDosyasi.SayiOku(metin, out km);
        }

        /// <summary>
        /// Checks only the location-tab fields and stops at the first problem, returning null along
        /// with a message. SayiyiGuncelle ignores the message, while AyarlariAl shows it.
        /// </summary>
        private EnkesitAyarlari AyarlariOku(out string hata)
        {
            hata = null;
            GuzergahNesnesi guzergah = SeciliGuzergah();
            if (guzergah == null)
            {
                hata = "Çizimde güzergah yok.";
                return null;
            }
            double basKm, bitKm;
            // A start equal to the end is accepted; only an end smaller than the start is
            // rejected.
            if (!KmOku(_basKmKutu.Text, out basKm) || !KmOku(_bitKmKutu.Text, out bitKm) || bitKm < basKm)
            {
                hata = "Başlangıç ve bitiş kilometresi sayı olmalı; bitiş başlangıçtan küçük olamaz.";
                return null;
            }
            double aralik;
            if (!NcnDosyasi.SayiOku(_aralikKutu.Text, out aralik) || aralik < 0d)
            {
                hata = "Kesit aralığı sıfır ya da daha büyük bir sayı olmalıdır.";
                return null;
            }
            double sol, sag;
            // Either width may be zero, but not both, so every section has some width.
            if (!NcnDosyasi.SayiOku(_solKutu.Text, out sol) || !NcnDosyasi.SayiOku(_sagKutu.Text, out sag) ||
                sol < 0d || sag < 0d || sol + sag <= 0d)
            {
                hata = "Sol ve sağ genişlik sıfır ya da daha büyük olmalı; toplamları sıfırdan büyük olmalıdır.";
                return null;
            }
            EnkesitAyarlari ayarlar = new EnkesitAyarlari
            {
                Guzergah = guzergah,
                BaslangicKm = basKm,
                BitisKm = bitKm,
                Aralik = aralik,
                SolGenislik = sol,
                SagGenislik = sag,
                AraligaYuvarla = _yuvarlaKutu.Checked,
                GeometriNoktalari = _geometriKutu.Checked,
                BaslangicVeBitis = _basSonKutu.Checked
            };
            // Splits on ';', space and tab, so "0+340" stays in one piece. An empty box adds no
            // extra kilometres, and the first piece that cannot be read rejects the whole set of
            // settings.
            foreach (string parca in _ekKmKutu.Text.Split(new[] { ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double km;
                if (!KmOku(parca, out km))
                {
                    hata = "Ek kilometre okunamadı: " + parca;
                    return null;
                }
                ayarlar.EkKilometreler.Add(km);
            }
            return ayarlar;
        }

        private void SayiyiGuncelle()
        {
            string hata;
            EnkesitAyarlari ayarlar = AyarlariOku(out hata);
            // The label goes blank while the location settings are invalid, rather than showing an
            // error.
            _sayiLabel.Text = ayarlar == null
                ? ""
                : "Oluşturulacak kesit sayısı: " + EnkesitHesaplayici.KilometreleriBelirle(ayarlar).Count.ToString("N0");
        }

        /// <summary>
        /// Completes the settings with the calculation tab and checks them. It stores them in
        /// Ayarlar and returns true only if every check passes; otherwise it shows a warning and
        /// leaves Ayarlar unchanged.
        /// </summary>
        private bool AyarlariAl()
        {
            string hata;
            EnkesitAyarlari ayarlar = AyarlariOku(out hata);
            if (ayarlar != null)
            {
                // The source comes from whichever radio button is checked, and the point source is
                // the fallback.
                ayarlar.Kaynak = _yuzeyRadio.Checked ? EnkesitKaynagi.Yuzey
                               : _objeRadio.Checked ? EnkesitKaynagi.TabakaObjeleri
                               : EnkesitKaynagi.Noktalar;
                // The surface and layer choices are copied no matter which source is chosen. Only
                // the checks below depend on the source.
                ayarlar.Yuzey = _yuzeyKutu.SelectedIndex >= 0 ? _yuzeyler[_yuzeyKutu.SelectedIndex] : null;
                ayarlar.Tabakalar = new HashSet<Tabaka>(_tabakaListesi.CheckedItems.Cast<TabakaSatiri>().Select(t => t.Tabaka));
                ayarlar.EksenNoktasiEkle = _eksenKutu.Checked;

                // The checks run in order and the first failure sets the message. The search
                // distance and point spacing are parsed directly into the settings fields and are
                // required to be positive even when their boxes are disabled. The last check
                // rejects settings that would produce no kilometres at all.
                if (ayarlar.Kaynak == EnkesitKaynagi.Yuzey && ayarlar.Yuzey == null)
                    hata = "Üçgen model seçilmedi.";
                else if (ayarlar.Kaynak != EnkesitKaynagi.Yuzey && ayarlar.Tabakalar.Count == 0)
                    hata = "En az bir tabaka seçin.";
                else if (!NcnDosyasi.SayiOku(_aramaKutu.Text, out ayarlar.AramaMesafesi) || ayarlar.AramaMesafesi <= 0d ||
                         !NcnDosyasi.SayiOku(_noktaAralikKutu.Text, out ayarlar.NoktaAraligi) || ayarlar.NoktaAraligi <= 0d)
                    hata = "Arama mesafesi ve nokta aralığı sıfırdan büyük olmalıdır.";
                else if (!NcnDosyasi.SayiOku(_birlestirKutu.Text, out ayarlar.BirlestirmeHassasiyeti) || ayarlar.BirlestirmeHassasiyeti < 0d)
                    hata = "Birleştirme hassasiyeti sıfır ya da daha büyük olmalıdır.";
                else if (EnkesitHesaplayici.KilometreleriBelirle(ayarlar).Count == 0)
                    hata = "Bu ayarlarla kesit alınacak kilometre yok.";
            }
            // When AyarlariOku returned null, it had already set hata, so this branch also covers
            // invalid location settings.
            if (hata != null)
            {
                MessageBox.Show(hata, "Enkesit Oluştur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            Ayarlar = ayarlar;
            return true;
        }

        /// <summary>Tabaka listesinde bir satır; kapalı tabakalar işaretlenir.</summary>
        private class TabakaSatiri
        {
            /// <summary>
            /// The layer this row stands for. AyarlariAl reads it back from the checked items.
            /// </summary>
            public readonly Tabaka Tabaka;

            public TabakaSatiri(Tabaka tabaka)
            {
                Tabaka = tabaka;
            }

            /// <summary>
            /// The list box shows this text. A hidden layer gets a "(kapalı)" suffix after its
            /// name.
            /// </summary>
            public override string ToString()
            {
                return Tabaka.Ad + (Tabaka.Gorunur ? "" : "  (kapalı)");
            }
        }
    }
}
