/*
 * Two dialogs work on drawing data. CizimStiliForm edits the object returned by Kopyala, not the
 * style it was given. An info tab, one PropertyGrid tab per StilSekmesi and a categorized summary
 * tab all bind to that working object, and only Uygula copies it into the real style through Ata.
 * BulDegistirForm finds YaziNesnesi texts on a CizimPaneli with a regular expression built from
 * its options, lists and selects them, and can replace every match after a confirmation. After
 * replacing it calls DegisiklikKaydet and redraws the panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>Çizim stil penceresi.</summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class CizimStiliForm : OlcekliForm
    {
        /// <summary>
        /// The style passed in. The form does not write to it until Uygula, so closing with İptal
        /// before any apply leaves it as the form found it.
        /// </summary>
        private readonly CizimStili _hedef;
        /// <summary>
        /// The working object bound to the text boxes and every PropertyGrid; all edits land here
        /// first.
        /// </summary>
        private readonly CizimStili _stil;
        /// <summary>
        /// Checked for name clashes in Uygula, and the target is appended to it on the first
        /// successful apply if it is not already there.
        /// </summary>
        private readonly List<CizimStili> _liste;
        /// <summary>
        /// Called with the target after each successful apply; may be null.
        /// </summary>
        private readonly Action<CizimStili> _uygulandi;
        /// <summary>
        /// True while Tazele writes into the boxes, so their TextChanged handlers do not copy those
        /// values back into _stil.
        /// </summary>
        private bool _dolduruluyor;
        private readonly TabControl _sekmeler = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Every grid, so Tazele can refresh all of them after a change made on another tab.
        /// </summary>
        private readonly List<PropertyGrid> _izgaralar = new List<PropertyGrid>();

        private readonly TextBox _ad = new TextBox();
        private readonly TextBox _aciklama = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
        /// <summary>
        /// Read-only boxes filled only by Tazele; the user cannot edit the author or the dates.
        /// </summary>
        private readonly TextBox _olusturan = Salt();
        private readonly TextBox _olusturmaTarihi = Salt();
        private readonly TextBox _degistiren = Salt();
        private readonly TextBox _degistirmeTarihi = Salt();

        public CizimStiliForm(CizimStili stil, List<CizimStili> liste, Action<CizimStili> uygulandi)
        {
            _hedef = stil;
            _stil = stil.Kopyala(stil.Ad);
            _stil.Liste = liste;
            _liste = liste;
            _uygulandi = uygulandi;
            Text = stil.TurAdi + " - " + stil.Ad;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(720, 520);
            MinimumSize = new Size(600, 420);
            MinimizeBox = false;
            ShowInTaskbar = false;

            // Tabs are created in a fixed order: Bilgi at index 0, then one tab per StilSekmesi,
            // then Özet last.
            BilgiSekmesi();
            foreach (StilSekmesi sek in _stil.Sekmeler)
            {
                OzellikSekmesi(sek);
            }

            OzetSekmesi();

            FlowLayoutPanel dUgme = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 46,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                Padding = new Padding(8, 9, 8, 0)
            };
            Button tamam = new Button { Text = "Tamam", Size = new Size(90, 27) };
            Button iptal = new Button { Text = "İptal", Size = new Size(90, 27), DialogResult = DialogResult.Cancel };
            Button uyg = new Button { Text = "Uygula", Size = new Size(90, 27) };
            // Tamam closes the dialog only when Uygula accepts the data; a rejected name keeps the
            // form open.
            tamam.Click += delegate
            {
                if (Uygula())
                {
                    DialogResult = DialogResult.OK;
                }
            };
            // Uygula writes to the target but leaves the form open for further edits.
            uyg.Click += delegate { Uygula(); };
            // With RightToLeft flow the first control added sits at the far right, so from left to
            // right the buttons read Tamam, İptal, Uygula.
            dUgme.Controls.AddRange(new Control[] { uyg, iptal, tamam });
            CancelButton = iptal;

            Controls.Add(_sekmeler);
            Controls.Add(dUgme);
            // Refreshing on each tab switch makes a grid show values that were changed on another
            // tab.
            _sekmeler.SelectedIndexChanged += delegate { Tazele(); };
            Tazele();
            // Opens on the first property tab when one exists. For example, two StilSekmesi give
            // four tabs, so index 1 is selected. With no StilSekmesi only Bilgi and Özet exist and
            // the form stays on Bilgi.
            if (_sekmeler.TabPages.Count > 2)
            {
                _sekmeler.SelectedIndex = 1;
            }
        }

        private static TextBox Salt()
        {
            return new TextBox { ReadOnly = true, BackColor = SystemColors.Control };
        }

        private TabPage Sekme(string ad)
        {
            TabPage sayfa = new TabPage(ad) { Padding = new Padding(10), UseVisualStyleBackColor = true };
            _sekmeler.TabPages.Add(sayfa);
            return sayfa;
        }

        private static void Etiket(Control ust, string metin, int x, int y)
        {
            ust.Controls.Add(new Label { Text = metin, AutoSize = true, Location = new Point(x, y) });
        }

        private void Tazele()
        {
            // The flag is cleared in finally, so an exception while filling cannot leave the name
            // and description boxes permanently disconnected from _stil.
            _dolduruluyor = true;
            try
            {
                _ad.Text = _stil.Ad;
                _aciklama.Text = _stil.Aciklama;
                _olusturan.Text = _stil.Olusturan;
                // The "g" format gives the short date and short time in the current culture.
                _olusturmaTarihi.Text = _stil.OlusturmaTarihi.ToString("g");
                _degistiren.Text = _stil.Degistiren;
                _degistirmeTarihi.Text = _stil.DegistirmeTarihi.ToString("g");
                foreach (PropertyGrid izgara in _izgaralar)
                {
                    izgara.Refresh();
                }
            }
            finally
            {
                _dolduruluyor = false;
            }
        }

        private void BilgiSekmesi()
        {
            TabPage sayfa = Sekme("Bilgi");
            Etiket(sayfa, "Ad:", 12, 12);
            _ad.SetBounds(12, 30, 330, 23);
            Etiket(sayfa, "Açıklama:", 12, 64);
            _aciklama.SetBounds(12, 82, 330, 90);
            Etiket(sayfa, "Oluşturan:", 362, 12);
            _olusturan.SetBounds(362, 30, 150, 23);
            Etiket(sayfa, "Oluşturma tarihi:", 522, 12);
            _olusturmaTarihi.SetBounds(522, 30, 160, 23);
            Etiket(sayfa, "Son değiştiren:", 362, 64);
            _degistiren.SetBounds(362, 82, 150, 23);
            Etiket(sayfa, "Değiştirme tarihi:", 522, 64);
            _degistirmeTarihi.SetBounds(522, 82, 160, 23);
            sayfa.Controls.AddRange(new Control[] { _ad, _aciklama, _olusturan, _olusturmaTarihi, _degistiren, _degistirmeTarihi });
            // Only edits made by the user reach _stil; text set by Tazele is ignored because the
            // flag is up.
            _ad.TextChanged += delegate { if (!_dolduruluyor) { _stil.Ad = _ad.Text; } };
            _aciklama.TextChanged += delegate { if (!_dolduruluyor) { _stil.Aciklama = _aciklama.Text; } };
        }

        private void OzellikSekmesi(StilSekmesi sekme)
        {
            TabPage sayfa = Sekme(sekme.Ad);
            // Setting BrowsableAttributes to a single CategoryAttribute limits this grid to
            // properties in sekme.Kategori. NoSort keeps them in the order the grid receives them
            // instead of sorting them alphabetically.
            PropertyGrid izgara = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                PropertySort = PropertySort.NoSort,
                BrowsableAttributes = new System.ComponentModel.AttributeCollection(
                    new System.ComponentModel.CategoryAttribute(sekme.Kategori)),
                SelectedObject = _stil
            };
            _izgaralar.Add(izgara);
            sayfa.Controls.Add(izgara);
            // The hint label is docked to the bottom and added after the Fill grid, so it takes
            // its strip first and the grid fills the rest.
            if (!string.IsNullOrEmpty(sekme.Aciklama))
            {
                sayfa.Controls.Add(new Label
                {
                    Text = sekme.Aciklama,
                    Dock = DockStyle.Bottom,
                    Height = 44,
                    ForeColor = SystemColors.GrayText,
                    Padding = new Padding(0, 6, 0, 0)
                });
            }
        }

        private void OzetSekmesi()
        {
            TabPage sayfa = Sekme("Özet");
            // No category filter here, so this tab shows every browsable property grouped by
            // category.
            PropertyGrid izgara = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                PropertySort = PropertySort.Categorized,
                SelectedObject = _stil
            };
            _izgaralar.Add(izgara);
            sayfa.Controls.Add(izgara);
        }

        private bool Uygula()
        {
            // A null name counts as empty, and surrounding spaces are removed before both checks.
            string ad = (_stil.Ad ?? "").Trim();
            string tur = _stil.TurAdi;
            if (ad.Length == 0)
            {
                MessageBox.Show(this, "Stilin bir adı olmalı.", tur, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Jumps to the Bilgi tab, where the name box is.
                _sekmeler.SelectedIndex = 0;
                return false;
            }
            // Names must be unique only among styles of the exact same runtime type, and the
            // target itself is skipped. For example, "Kalin" clashes with an existing "kalin" of
            // the same type but not with one of a different type.
            if (_liste.Any(s => s != _hedef && s.GetType() == _hedef.GetType() &&
                    string.Equals(s.Ad, ad, StringComparison.OrdinalIgnoreCase)))
            {
                // The type name is lowered with Turkish casing, so an "I" becomes a dotless "ı".
                MessageBox.Show(this, "\"" + ad + "\" adında başka bir " + tur.ToLower(new System.Globalization.CultureInfo("tr-TR")) + " var.",
                    tur, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _sekmeler.SelectedIndex = 0;
                return false;
            }
            _stil.Ad = ad;
            // A new style is linked to the list and added only once; later applies find it already
            // there.
            if (!_liste.Contains(_hedef))
            {
                _hedef.Liste = _liste;
                _liste.Add(_hedef);
            }
            _hedef.Ata(_stil);
            // Change info is read back from the target after Ata, so the Bilgi tab shows what the
            // target now holds.
            _stil.Degistiren = _hedef.Degistiren;
            _stil.DegistirmeTarihi = _hedef.DegistirmeTarihi;
            Text = _hedef.TurAdi + " - " + _hedef.Ad;
            Tazele();
            if (_uygulandi != null)
            {
                // The callback receives the target, not the working copy.
                _uygulandi(_hedef);
            }
            return true;
        }
    }

    /// <summary>Bul / Değiştir penceresi.</summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class BulDegistirForm : OlcekliForm
    {
        private readonly CizimPaneli _panel;
        private readonly TextBox _arananKutu = new TextBox { Width = 300 };
        private readonly TextBox _yeniKutu = new TextBox { Width = 300 };
        private readonly CheckBox _harfKutu = new CheckBox { Text = "Büyük/küçük harf duyarlı", AutoSize = true };
        private readonly CheckBox _tamKutu = new CheckBox { Text = "Yalnızca metnin tamamı eşleşsin", AutoSize = true };
        private readonly CheckBox _joker = new CheckBox { Text = "Joker karakter kullan (* ve ?)", AutoSize = true };
        private readonly RadioButton _tumCizim = new RadioButton { Text = "Bütün çizimde", AutoSize = true, Checked = true };
        private readonly RadioButton _seciliObjeler = new RadioButton { Text = "Seçili objelerde", AutoSize = true };
        private readonly ListBox _sonucListesi = new ListBox { Width = 440, Height = 150, HorizontalScrollbar = true };
        private readonly Label _durumLabel = new Label { AutoSize = true, ForeColor = Color.DarkBlue };
        /// <summary>
        /// Results of the last Bul. Index i here matches row i of _sonucListesi, which the list's
        /// selection handler relies on.
        /// </summary>
        private List<YaziNesnesi> _bulunanlar = new List<YaziNesnesi>();

        public BulDegistirForm(CizimPaneli panel)
        {
            _panel = panel;
            Text = "Bul / Değiştir";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(464, 420);

            Controls.Add(new Label { Text = "Aranan metin:", Location = new Point(12, 15), AutoSize = true });
            _arananKutu.Location = new Point(150, 12);
            Controls.Add(new Label { Text = "Yeni metin:", Location = new Point(12, 43), AutoSize = true });
            _yeniKutu.Location = new Point(150, 40);
            _harfKutu.Location = new Point(14, 72);
            _tamKutu.Location = new Point(14, 94);
            _joker.Location = new Point(14, 116);
            _tumCizim.Location = new Point(260, 72);
            _seciliObjeler.Location = new Point(260, 94);
            // Checked once when the form opens; selection changes made later do not enable or
            // disable this option.
            _seciliObjeler.Enabled = _panel.Nesneler.Any(n => n.Secili);
            Controls.AddRange(new Control[] { _arananKutu, _yeniKutu, _harfKutu, _tamKutu, _joker, _tumCizim, _seciliObjeler });

            Button bulDugme = new Button { Text = "Bul ve Seç", Location = new Point(12, 146), Size = new Size(100, 28) };
            Button degistirDugme = new Button { Text = "Tümünü Değiştir", Location = new Point(118, 146), Size = new Size(120, 28) };
            Button kapatDugme = new Button { Text = "Kapat", Location = new Point(377, 380), Size = new Size(75, 28), DialogResult = DialogResult.Cancel };
            bulDugme.Click += delegate { Bul(true); };
            degistirDugme.Click += delegate { Degistir(); };
            Controls.AddRange(new Control[] { bulDugme, degistirDugme, kapatDugme });

            _sonucListesi.Location = new Point(12, 184);
            _durumLabel.Location = new Point(12, 340);
            Controls.Add(_sonucListesi);
            Controls.Add(_durumLabel);
            Controls.Add(new Label
            {
                Text = "Listeden bir yazı seçince çizimde yalnız o seçilir.",
                Location = new Point(12, 360),
                AutoSize = true,
                ForeColor = SystemColors.GrayText
            });
            // Picking a row makes that text the only selected object. Indexes outside _bulunanlar,
            // including -1 after the list is cleared, are ignored.
            _sonucListesi.SelectedIndexChanged += delegate
            {
                if (_sonucListesi.SelectedIndex < 0 || _sonucListesi.SelectedIndex >= _bulunanlar.Count)
                {
                    return;
                }
                foreach (CizimNesnesi n in _panel.Nesneler)
                {
                    n.Secili = ReferenceEquals(n, _bulunanlar[_sonucListesi.SelectedIndex]);
                }
                _panel.SecimDegistiBildir();
                _panel.Invalidate();
            };

            AcceptButton = bulDugme;
            CancelButton = kapatDugme;
        }

        /// <summary>
        /// Escaping makes every character literal. With wildcards on, the escaped \* and \? become
        /// .* and . again, so "A*1?" ends up as the pattern A.*1. Without "whole text" the pattern
        /// matches anywhere inside a text.
        /// </summary>
        private System.Text.RegularExpressions.Regex Ifade()
        {
            string s = System.Text.RegularExpressions.Regex.Escape(_arananKutu.Text);
            if (_joker.Checked)
            {
                s = s.Replace("\\*", ".*").Replace("\\?", ".");
            }
            if (_tamKutu.Checked)
            {
                s = "^" + s + "$";
            }
            return new System.Text.RegularExpressions.Regex(s,
                _harfKutu.Checked
                    ? System.Text.RegularExpressions.RegexOptions.None
                    : System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        }

        private void Bul(bool sec)
        {
            // An empty search leaves the previous results and selection as they were.
            if (_arananKutu.Text.Length == 0)
            {
                _durumLabel.Text = "Aranan metni yazın.";
                return;
            }
            System.Text.RegularExpressions.Regex ifade = Ifade();
            // Scope is either every text object or only the selected ones. Objects with a null
            // Metin are never matched.
            IEnumerable<YaziNesnesi> aday = _panel.Nesneler.OfType<YaziNesnesi>().Where(y => !_seciliObjeler.Checked || y.Secili);
            _bulunanlar = aday.Where(y => y.Metin != null && ifade.IsMatch(y.Metin)).ToList();
            _sonucListesi.Items.Clear();
            foreach (YaziNesnesi y in _bulunanlar)
            {
                // Coordinates are shown with two decimals in the current culture, for example "Kat
                // 1     (12.50 ; 3.00)".
                _sonucListesi.Items.Add(y.Metin + "     (" + y.KonumX.ToString("0.00") + " ; " + y.KonumY.ToString("0.00") + ")");
            }
            _durumLabel.Text = _bulunanlar.Count + " yazı bulundu.";
            if (sec)
            {
                // The whole selection is replaced: matched texts become selected and every other
                // object is deselected.
                HashSet<CizimNesnesi> kume = new HashSet<CizimNesnesi>(_bulunanlar);
                foreach (CizimNesnesi n in _panel.Nesneler)
                {
                    n.Secili = kume.Contains(n);
                }
                _panel.SecimDegistiBildir();
                _panel.Invalidate();
            }
        }

        private void Degistir()
        {
            // The search is repeated without changing the selection, so the replacement uses the
            // current box contents and options, not an older result.
            Bul(false);
            if (_bulunanlar.Count == 0)
            {
                return;
            }
            if (MessageBox.Show(_bulunanlar.Count + " yazıda \"" + _arananKutu.Text + "\" → \"" + _yeniKutu.Text + "\" değiştirilsin mi?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            System.Text.RegularExpressions.Regex ifade = Ifade();
            foreach (YaziNesnesi y in _bulunanlar)
            {
                // Every match inside a text is replaced, not only the first. Doubling "$" makes
                // the new text literal, so "$1" is inserted as written rather than read as a group
                // reference.
                y.Metin = ifade.Replace(y.Metin, _yeniKutu.Text.Replace("$", "$$"));
            }
            // The change is recorded before the list is refreshed.
            _panel.DegisiklikKaydet();
            _panel.Invalidate();
            _durumLabel.Text = _bulunanlar.Count + " yazı değiştirildi.";
            // Searching again rebuilds the list from the changed texts, so rows and _bulunanlar
            // line up again.
            Bul(false);
        }
    }
}
