/*
 * Builds a modal dialog that gathers settings for generating a corridor from an alignment. The
 * constructor keeps only alignments with segments and surfaces with triangles, stacks the rows top
 * to bottom with a shared running Y offset, and wires the events. Choosing an alignment
 * (GuzergahDegisti) fills every box from that alignment's typical section and lists setup problems
 * in the status label. Tamam validates the numbers, writes them back into the typical section and
 * closes with OK. The typical-section button also closes with OK but sets TipKesitEditoruIstendi,
 * so the caller must check that flag to tell the two outcomes apart.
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
    /// Koridor üreten ayar ekranı: güzergah ve (varsa) arazi yüzeyi seçilir, kilometre aralığı ve kesit ayarları girilir.
    /// "Tip Kesit Editörü" düğmesi de buradan açılır: tip kesit olmadan koridor oluşmaz.
    /// </summary>
    [DesignerCategory("Code")]
    public class KoridorOlusturForm : OlcekliForm
    {
        /// <summary>
        /// Numbers are formatted with the invariant culture, so the decimal separator is always '.'
        /// whatever the user's locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly TextBox _adKutu = new TextBox { Width = 300 };
        readonly List<GuzergahNesnesi> _guzergahlar;
        /// <summary>
        /// Items are added in the same order as _guzergahlar, so a combo index maps directly to a
        /// list index.
        /// </summary>
        readonly ComboBox _guzergahKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        readonly List<YuzeyNesnesi> _yuzeyler;
        /// <summary>
        /// Row 0 is the "(yok)" entry, so surface i of _yuzeyler sits at combo index i + 1;
        /// AraziYuzeyi and GuzergahDegisti both rely on this offset.
        /// </summary>
        readonly ComboBox _yuzeyKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        readonly CheckBox _kmOtomatik = new CheckBox { Text = "Güzergahın tamamı", AutoSize = true, Checked = true };
        readonly TextBox _basKutu = new TextBox { Width = 90 };
        readonly TextBox _bitKutu = new TextBox { Width = 90 };
        readonly TextBox _aralikKutu = new TextBox { Width = 60 };
        readonly TextBox _kurpAralikKutu = new TextBox { Width = 60 };
        readonly TextBox _sevAramaKutu = new TextBox { Width = 60 };
        readonly CheckBox _geometriKutu = new CheckBox { Text = "Geometri noktalarında, tip kesit sınırlarında ve dever istasyonlarında da kesit al", AutoSize = true };
        readonly CheckBox _deverKutu = new CheckBox { Text = "Kurplarda dever uygula (\"Dever Uygula\" işaretli noktalar)", AutoSize = true };
        readonly Label _durum = new Label { AutoSize = false, Size = new Size(636, 100), ForeColor = Color.Firebrick };
        readonly Button _tamam = new Button { Text = "Oluştur", Size = new Size(90, 26) };
        readonly Button _tipKesit = new Button { Text = "Tip Kesit Editörü...", Size = new Size(130, 26) };

        /// <summary>Seçili güzergah; hiçbiri seçili değilse (liste boşsa) null.</summary>
        public GuzergahNesnesi Guzergah => _guzergahKutu.SelectedIndex < 0 ? null : _guzergahlar[_guzergahKutu.SelectedIndex];
        /// <summary>Ad kutusundaki koridor adı (boşlukları kırpılmış).</summary>
        public string KoridorAdi => _adKutu.Text.Trim();
        /// <summary>Arazi yüzeyi; null ise yok ("(yok)" satırı, _yuzeyKutu indeksi 0 iken).</summary>
        public YuzeyNesnesi AraziYuzeyi => _yuzeyKutu.SelectedIndex <= 0 ? null : _yuzeyler[_yuzeyKutu.SelectedIndex - 1];
        /// <summary>Kilometre aralığı güzergahın tamamı mı?</summary>
        public bool KmOtomatik => _kmOtomatik.Checked;
        /// <summary>Kilometre aralığının başlangıcı; KmOtomatik iken güzergahın başlangıcı, aksi halde kutudaki değer (Tamam'da doldurulur).</summary>
        public double BaslangicKm { get; private set; }
        /// <summary>Kilometre aralığının bitişi; KmOtomatik iken güzergahın bitişi, aksi halde kutudaki değer (Tamam'da doldurulur).</summary>
        public double BitisKm { get; private set; }
        /// <summary>Form, koridor oluşturmak yerine Tip Kesit Editörü açılsın diye mi kapatıldı? DialogResult her iki durumda da OK.</summary>
        public bool TipKesitEditoruIstendi { get; private set; }

        public KoridorOlusturForm(IList<CizimNesnesi> nesneler, GuzergahNesnesi secili)
        {
            // Alignments with no segments and surfaces with no triangles are filtered out here, so
            // they never appear in either combo.
            _guzergahlar = nesneler.OfType<GuzergahNesnesi>().Where(g => g.Parcalar.Count > 0).ToList();
            _yuzeyler = nesneler.OfType<YuzeyNesnesi>().Where(s => s.UcgenSayisi > 0).ToList();
            // Koridorlar arazi yüzeyini (AraziYuzeyiAl) çizimin yüzeyleri arasında adıyla bulur.
            KoridorNesnesi.Yuzeyler = () => nesneler.OfType<YuzeyNesnesi>();

            Text = "Koridor Oluştur"; FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false; ShowInTaskbar = false; ClientSize = new Size(660, 470);
            // Running vertical position captured by the local Satir function; each row advances it
            // by 28 px, and the extra += 6 steps add gaps between groups.
            var satirY = 14;
            Satir("Ad:", new Control[] { _adKutu });
            foreach (GuzergahNesnesi g in _guzergahlar)
                _guzergahKutu.Items.Add(string.IsNullOrWhiteSpace(g.Ad) ? "(adsız güzergah)" : g.Ad);
            Satir("Güzergah:", new Control[] { _guzergahKutu });
            _yuzeyKutu.Items.Add("(yok: şevler yaklaşık, hacim yok)");
            foreach (YuzeyNesnesi y in _yuzeyler) _yuzeyKutu.Items.Add(YuzeyBoykesiti.YuzeyAdiAl(y));
            Satir("Arazi yüzeyi (hedef):", new Control[] { _yuzeyKutu });
            Satir("Kilometre aralığı:", new Control[] { _kmOtomatik });
            Satir("", new Control[] { Yazi("Başlangıç:", 66), _basKutu, Yazi("Bitiş:", 40), _bitKutu });
            satirY += 6;
            Satir("Kesit aralığı (m):", new Control[] { Yazi("Doğrularda", 72), _aralikKutu, Yazi("Kurp ve spirallerde", 120), _kurpAralikKutu });
            Satir("", new Control[] { _geometriKutu });
            Satir("", new Control[] { _deverKutu });
            Satir("Şev arama mesafesi (m):", new Control[] { _sevAramaKutu, Yazi("platform ucundan araziye en çok bu kadar uzanılır", 380, SystemColors.GrayText) });
            satirY += 6;
            _durum.Location = new Point(12, satirY); Controls.Add(_durum);

            // The buttons sit at a fixed Y near the bottom of the 470 px client area, independent
            // of satirY.
            _tipKesit.Location = new Point(12, 432);
            _tamam.Location = new Point(466, 432);
            var iptal = new Button { Text = "İptal", DialogResult = DialogResult.Cancel, Location = new Point(562, 432), Size = new Size(86, 26) };
            Controls.Add(_tipKesit); Controls.Add(_tamam); Controls.Add(iptal);
            AcceptButton = _tamam; CancelButton = iptal;

            // Handlers are attached before the selection is set below, so assigning SelectedIndex
            // raises GuzergahDegisti and fills the boxes for the initial alignment.
            _guzergahKutu.SelectedIndexChanged += (x, e) => GuzergahDegisti();
            _kmOtomatik.CheckedChanged += (x, e) => { _basKutu.Enabled = _bitKutu.Enabled = !_kmOtomatik.Checked; };
            _tamam.Click += (x, e) => Tamam();
            _tipKesit.Click += (x, e) =>
            {
                // Guard for the case where no alignment is selected.
                if (Guzergah == null) return;
                TipKesitEditoruIstendi = true;
                // Setting DialogResult on a modal form closes it; this path gives OK, like Tamam
                // does.
                DialogResult = DialogResult.OK;
            };

            // IndexOf returns -1 when secili is null or was filtered out, and Math.Max then falls
            // back to the first alignment (index 0).
            if (_guzergahlar.Count > 0) _guzergahKutu.SelectedIndex = Math.Max(0, _guzergahlar.IndexOf(secili));
            else _durum.Text = "Çizimde güzergah yok.";

            _tamam.Enabled = _tipKesit.Enabled = _guzergahlar.Count > 0;
            // The range boxes start disabled because _kmOtomatik starts checked, and
            // CheckedChanged does not fire for that initial value.
            _basKutu.Enabled = _bitKutu.Enabled = false;

            // Etiketi solda, kontrolleri yan yana dizerek bir satır yerleştirir ve sonraki satıra geçer.
            void Satir(string etiket, Control[] kontroller)
            {
                Controls.Add(new Label { Text = etiket, Location = new Point(12, satirY + 3), AutoSize = true });
                var sol = 170;
                foreach (Control h in kontroller)
                {
                    // Labels are moved 3 px down so their text lines up with the editable boxes in
                    // the same row.
                    h.Location = new Point(sol, h is Label ? satirY + 3 : satirY);
                    Controls.Add(h);
                    // The next control starts 8 px after this one; for example, a 66 px label at x
                    // = 170 puts the next box at x = 244.
                    sol += h.Width + 8;
                }
                satirY += 28;
            }
        }

        /// <summary>
        /// Fixed-size labels (AutoSize off) give Satir a known Width to use for its left-to-right
        /// spacing.
        /// </summary>
        static Label Yazi(string metin, int genislik, Color? renk = null)
            => new Label { Text = metin, AutoSize = false, Size = new Size(genislik, 18), ForeColor = renk ?? SystemColors.ControlText };

        // ------------------------------------------------------------ güzergah/koridor denetimi

        void GuzergahDegisti()
        {
            var g = Guzergah;
            if (g == null) return;
            var t = g.TipKesit;
            _adKutu.Text = (string.IsNullOrWhiteSpace(g.Ad) ? "Güzergah" : g.Ad) + " Koridor";
            _basKutu.Text = g.BaslangicKm.ToString("0.000", Inv);
            _bitKutu.Text = g.BitisKm.ToString("0.000", Inv);
            // "0.###" drops trailing zeros: 20 shows as "20" and 12.5 as "12.5".
            _aralikKutu.Text = t.KesitAraligi.ToString("0.###", Inv);
            _kurpAralikKutu.Text = t.KurpKesitAraligi.ToString("0.###", Inv);
            _sevAramaKutu.Text = t.SevAramaMesafesi.ToString("0.###", Inv);
            _geometriKutu.Checked = t.GeometriNoktalarindaKesit;
            _deverKutu.Checked = t.DeverUygula;
            // Superelevation can only be chosen when the alignment has superelevation rows. The
            // check state still comes from the typical section, and Tamam saves it even while the
            // box is disabled.
            _deverKutu.Enabled = g.Dever.Satirlar.Count > 0;
            // The stored surface name is matched case-insensitively. If it is found at position k,
            // combo row k + 1 is selected. Otherwise the first real surface is picked if one
            // exists, else "(yok)". For example, an empty stored name with two surfaces selects
            // row 1.
            var sira = _yuzeyler.FindIndex(s => string.Equals(YuzeyBoykesiti.YuzeyAdiAl(s), t.AraziYuzeyi, StringComparison.OrdinalIgnoreCase));
            _yuzeyKutu.SelectedIndex = sira >= 0 ? sira + 1 : (_yuzeyler.Count > 0 ? 1 : 0);

            // Tip kesit ve düşey geometri olmadan koridor oluşmaz: kurulum sorunlarını Tamam'dan önce gösteriyoruz.
            var sorunlar = new List<string>();
            // With no platforms, a single message is reported and the range checks are skipped,
            // since there are no ranges to check.
            if (t.Platformlar.Count == 0)
                sorunlar.Add("Güzergahın tip kesiti yok: önce Tip Kesit Editörü'nde kilometre aralıklarına platform (ve şev) atayın.");
            else
            {
                sorunlar.AddRange(TipKesitTanimi.AralikSorunlari(t.Platformlar, g.BaslangicKm, g.BitisKm, "Platform"));
                if (t.Sevler.Count > 0) sorunlar.AddRange(TipKesitTanimi.AralikSorunlari(t.Sevler, g.BaslangicKm, g.BitisKm, "Şev"));
            }
            // A vertical profile needs at least two points to define any grade.
            if (g.Dusey.Count < 2)
                sorunlar.Add("Güzergahın düşey geometrisi (kırmızı kot) yok: kesitler oluşmaz. Düşey Editörü ya da Boykesit Oluştur ile proje hattı çizin.");
            if (_yuzeyler.Count == 0)
                sorunlar.Add("Çizimde üçgenli yüzey yok: araziye bağlı noktalar (şevler) yaklaşık çizilir, kazı/dolgu hesaplanmaz.");
            _durum.ForeColor = sorunlar.Count == 0 ? Color.DarkGreen : Color.Firebrick;
            // At most five problems are listed; for example, seven problems show five lines plus
            // "... (7 sorun)".
            _durum.Text = sorunlar.Count == 0
                ? "Tip kesit: " + t.Platformlar.Count + " platform, " + t.Sevler.Count + " şev aralığı. Düşey: " + g.Dusey.Count + " some. Hazır."
                : string.Join(Environment.NewLine, sorunlar.Take(5)) + (sorunlar.Count > 5 ? Environment.NewLine + "... (" + sorunlar.Count + " sorun)" : "");
        }

        /// <summary>Tip kesit yoksa Tip Kesit Editörü'nün açılmasını önerir; aksi halde girilen sayıları denetleyip
        /// ayarları güzergahın tip kesitine yazar ve formu kapatır.</summary>
        void Tamam()
        {
            var g = Guzergah;
            if (g == null) return;
            // With no typical section, "Yes" closes the form with the editor flag set, and "No"
            // leaves the form open.
            if (g.TipKesit.Platformlar.Count == 0)
            {
                if (MessageBox.Show(this, "Güzergahın tip kesiti yok. Tip Kesit Editörü açılsın mı?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    TipKesitEditoruIstendi = true;
                    DialogResult = DialogResult.OK;
                }
                return;
            }
            // The || chain stops at the first invalid box, which shows the message and gets focus.
            // The minimums are 0.1 m for both intervals and 1 m for the search distance.
            if (!Sayi(_aralikKutu, 0.1, out var doguAralik) || !Sayi(_kurpAralikKutu, 0.1, out var kurpAralik)
                || !Sayi(_sevAramaKutu, 1, out var arama)) return;
            // These defaults are the alignment's full range and stay in use when the automatic
            // range is checked.
            double bas = g.BaslangicKm, bit = g.BitisKm;
            if (!_kmOtomatik.Checked)
            {
                // double.MinValue as the minimum accepts any parsed number and leaves the "en az"
                // hint out of the message.
                if (!Sayi(_basKutu, double.MinValue, out bas) || !Sayi(_bitKutu, double.MinValue, out bit)) return;
                if (bit <= bas) { MessageBox.Show(this, "Bitiş kilometresi başlangıçtan büyük olmalı.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }
            }
            // These properties are assigned only here, so they hold meaningful values only after
            // Tamam closes the form, not after the editor path.
            BaslangicKm = bas; BitisKm = bit;
            var t = g.TipKesit;
            // Settings are written straight into the alignment's typical-section object before
            // closing; a Cancel never reaches this point, so the object stays unchanged.
            t.KesitAraligi = doguAralik; t.KurpKesitAraligi = kurpAralik; t.SevAramaMesafesi = arama;
            t.GeometriNoktalarindaKesit = _geometriKutu.Checked; t.DeverUygula = _deverKutu.Checked;
            // An empty name is stored when the "(yok)" row is selected.
            t.AraziYuzeyi = AraziYuzeyi == null ? "" : YuzeyBoykesiti.YuzeyAdiAl(AraziYuzeyi);
            DialogResult = DialogResult.OK;
        }

        bool Sayi(TextBox kutu, double enAz, out double deger)
        {
            // The value must parse and be at least enAz; otherwise the user is warned and false is
            // returned.
            if (NcnDosyasi.SayiOku(kutu.Text, out deger) && deger >= enAz) return true;
            MessageBox.Show(this, "Geçerli bir sayı girin" + (enAz > double.MinValue ? " (en az " + enAz.ToString("0.###", Inv) + ")" : "") + ".", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            // Focusing and selecting the bad text lets the user retype it directly.
            kutu.Focus(); kutu.SelectAll();
            return false;
        }
    }

    /// <summary>Kesitte çizilen bir yüzeyin hattı: adı, rengi ve nokta parçaları.</summary>
    public class KesitYuzeyHatti
    {
        /// <summary>Yüzeyin adı.</summary>
        public string Ad;
        /// <summary>Çizgilerin rengi.</summary>
        public Color Renk;
        /// <summary>Yüzeyin parçaları.</summary>
        public List<List<PointD>> Parcalar = new List<List<PointD>>();
    }
}
