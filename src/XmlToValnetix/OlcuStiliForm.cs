/*
 * Manages the drawing panel's dimension style list: a list box shows every style with a check mark
 * on the active one, and a property grid edits the selected style in place. The buttons make a
 * style active, create a copy under a new name, rename, or delete it; each of these ends by
 * calling Yenile, which rebuilds the list and reselects a style so the grid follows. Edits made in
 * the grid, renames and deletions invalidate the panel so drawings using the style repaint at
 * once. Names are kept non-blank and unique ignoring case, both on the grid's Ad property and in
 * the name prompt used for new and renamed styles.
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
    /// <summary>
    /// Ölçü stillerini listeler; aktif stil seçimi, yeni stil, yeniden adlandırma ve silme yapılır.
    /// Stil ayarları değiştirilince panel hemen yeniden çizilir.
    /// </summary>
    [DesignerCategory("Code")]
    public class OlcuStiliForm : OlcekliForm
    {
        private readonly CizimPaneli _panel;
        /// <summary>
        /// IntegralHeight is off so the list fills the docked space exactly instead of snapping to
        /// whole item rows.
        /// </summary>
        private readonly ListBox _liste = new ListBox
        {
            Dock = DockStyle.Fill,
            IntegralHeight = false,
        };
        private readonly PropertyGrid _ayarlar = new PropertyGrid
        {
            Dock = DockStyle.Fill,
            ToolbarVisible = false,
            PropertySort = PropertySort.Categorized,
        };

        public OlcuStiliForm(CizimPaneli panel)
        {
            _panel = panel;
            Text = "Ölçü Stilleri";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(720, 460);
            MinimumSize = new Size(560, 360);
            ShowInTaskbar = false;
            MinimizeBox = false;

            Panel sol = new Panel { Dock = DockStyle.Left, Width = 210, Padding = new Padding(8) };
            // The fixed 130-pixel height lets the four buttons wrap onto several rows in the
            // 210-pixel-wide side panel.
            FlowLayoutPanel dugmeler = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 130,
                FlowDirection = FlowDirection.LeftToRight,
            };
            Dugme(dugmeler, "Aktif Yap", AktifYap);
            Dugme(dugmeler, "Yeni...", YeniStil);
            Dugme(dugmeler, "Yeniden Adlandır...", YenidenAdlandir).Width = 120;
            Dugme(dugmeler, "Sil", Sil).Width = 64;

            // The fill-docked list is added first so docking lays out the later top label and
            // bottom button strip before it, and the list takes what remains.
            sol.Controls.Add(_liste);
            sol.Controls.Add(new Label { Text = "Stiller (✓ aktif):", Dock = DockStyle.Top, Height = 20 });
            sol.Controls.Add(dugmeler);

            Panel alt = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            // Kapat is both the accept and the cancel button, so Enter and Esc each close the
            // dialog with OK.
            Button kapat = new Button { Text = "Kapat", DialogResult = DialogResult.OK, Size = new Size(90, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            kapat.Location = new Point(ClientSize.Width - 100, 7);
            alt.Controls.Add(kapat);
            alt.Controls.Add(new Label
            {
                Text = "Boyutlar kağıt birimindedir (mm); çizimdeki boy = boyut × Genel Ölçek. Değişiklik bu stili kullanan bütün ölçülere hemen uygulanır.",
                Location = new Point(10, 4),
                Size = new Size(ClientSize.Width - 120, 32),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                ForeColor = SystemColors.GrayText,
            });

            AcceptButton = kapat;
            CancelButton = kapat;
            // Same docking order: the grid fills what remains after the left and bottom panels.
            Controls.Add(_ayarlar);
            Controls.Add(sol);
            Controls.Add(alt);

            // The active style is matched by reference; inactive names get spaces so the names
            // line up under the check mark.
            _liste.Format += (s, e) => e.Value = (e.ListItem == _panel.AktifOlcuStili ? "✓ " : "    ") + ((OlcuStili)e.ListItem).Ad;
            // The grid edits the selected style object itself, so changes take effect without a
            // separate apply step.
            _liste.SelectedIndexChanged += (s, e) => _ayarlar.SelectedObject = _liste.SelectedItem;
            _liste.DoubleClick += (s, e) => AktifYap();
            _ayarlar.PropertyValueChanged += (s, e) =>
            {
                OlcuStili stil = (OlcuStili)_ayarlar.SelectedObject;
                // A blank name, or one equal to another style's name ignoring case ("Standart" and
                // "standart"), is reverted to the old value before the warning.
                if (e.ChangedItem.PropertyDescriptor?.Name == "Ad" &&
                    (string.IsNullOrWhiteSpace(stil.Ad) || _panel.OlcuStilleri.Any(x => x != stil && string.Equals(x.Ad, stil.Ad, StringComparison.OrdinalIgnoreCase))))
                {
                    stil.Ad = (string)e.OldValue;
                    MessageBox.Show(this, "Stil adı boş olamaz ve başka bir stilin adıyla aynı olamaz.", "Ölçü Stilleri", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _ayarlar.Refresh();
                }
                // The list is rebuilt because the Format text is only recomputed when items are
                // added, so a new name would not show otherwise.
                Yenile(stil);
                _panel.Invalidate();
            };
            // Opens with the active style selected, which also loads it into the grid.
            Yenile(_panel.AktifOlcuStili);
        }

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        private OlcuStili Secili => _liste.SelectedItem as OlcuStili;

        private void Yenile(OlcuStili secilecek)
        {
            _liste.BeginUpdate();
            // Clearing drops the selection, so it is restored afterwards; setting it raises
            // SelectedIndexChanged, which loads the grid.
            _liste.Items.Clear();
            foreach (OlcuStili s in _panel.OlcuStilleri)
                _liste.Items.Add(s);
            _liste.EndUpdate();
            if (secilecek != null)
                _liste.SelectedItem = secilecek;
        }

        private void AktifYap()
        {
            if (Secili == null)
                return;
            _panel.AktifOlcuStili = Secili;
            // Rebuilding redraws the check marks for the new active style.
            Yenile(Secili);
        }

        /// <summary>
        /// Returns the trimmed name, or null on cancel, blank input or a name already used.
        /// </summary>
        private string AdSor(string baslik, string oneri)
        {
            using (OlcekliForm sor = new OlcekliForm
            {
                Text = baslik,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(320, 90),
            })
            {
                sor.Controls.Add(new Label { Text = "Stil adı:", Location = new Point(12, 17), AutoSize = true });
                TextBox kutu = new TextBox { Text = oneri, Location = new Point(80, 14), Size = new Size(228, 20) };
                Button tamam = new Button { Text = "Tamam", Location = new Point(152, 52), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                Button iptal = new Button { Text = "İptal", Location = new Point(233, 52), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
                sor.Controls.AddRange(new Control[] { kutu, tamam, iptal });
                sor.AcceptButton = tamam;
                sor.CancelButton = iptal;
                DialogResult sonuc = sor.ShowDialog(this);
                if (sonuc != DialogResult.OK)
                    return null;
                string ad = kutu.Text.Trim();
                // Every style is checked, including the one being renamed, so renaming to its own
                // current name, even with different case, is refused.
                if (ad.Length == 0 || _panel.OlcuStilleri.Any(s => string.Equals(s.Ad, ad, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show(this, "Stil adı boş olamaz ve başka bir stilin adıyla aynı olamaz.", baslik, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }
                return ad;
            }
        }

        private void YeniStil()
        {
            // The new style is based on the selection, or on the active style when nothing is
            // selected.
            OlcuStili taban = Secili ?? _panel.AktifOlcuStili;
            string ad = AdSor("Yeni Ölçü Stili", taban.Ad + " Kopya");
            if (ad == null)
                return;
            OlcuStili yeni = taban.Kopyala(ad);
            // Liste is pointed at the panel's collection before the style joins it.
            yeni.Liste = _panel.OlcuStilleri;
            _panel.OlcuStilleri.Add(yeni);
            Yenile(yeni);
        }

        private void YenidenAdlandir()
        {
            if (Secili == null)
                return;
            string ad = AdSor("Yeniden Adlandır", Secili.Ad);
            if (ad == null)
                return;
            Secili.Ad = ad;
            Yenile(Secili);
            _panel.Invalidate();
        }

        private void Sil()
        {
            OlcuStili silinecek = Secili;
            if (silinecek == null)
                return;
            // At least one style must always remain, so the last one is never deleted.
            if (_panel.OlcuStilleri.Count <= 1)
            {
                MessageBox.Show(this, "Son ölçü stili silinemez.", "Ölçü Stilleri", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Users are found by reference among the panel's objects that carry a dimension style.
            List<IOlcuStilli> kullananlar = _panel.Nesneler.OfType<IOlcuStilli>().Where(o => o.Stil == silinecek).ToList();
            // Replacement is the active style unless the active one is being deleted, then the
            // first other style: with A (active), B and C, deleting C moves users to A, deleting A
            // moves them to B.
            OlcuStili yeniStil = _panel.OlcuStilleri.First(s => s != silinecek);
            if (_panel.AktifOlcuStili != silinecek)
                yeniStil = _panel.AktifOlcuStili;
            string soru = kullananlar.Count > 0
                ? "\"" + silinecek.Ad + "\" stilini " + kullananlar.Count + " ölçü / kılavuz çizgi kullanıyor. Bunlar \"" + yeniStil.Ad + "\" stiline geçirilip stil silinsin mi?"
                : "\"" + silinecek.Ad + "\" stili silinsin mi?";
            if (MessageBox.Show(this, soru, "Ölçü Stilleri", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // Users are moved before removal so no object is left pointing at a style no longer in
            // the list.
            foreach (IOlcuStilli o in kullananlar)
                o.Stil = yeniStil;
            _panel.OlcuStilleri.Remove(silinecek);
            if (_panel.AktifOlcuStili == silinecek)
                _panel.AktifOlcuStili = yeniStil;
            Yenile(yeniStil);
            _panel.Invalidate();
        }

        /// <summary>
        /// Returns the button so callers can widen it past the default 92 pixels for longer labels.
        /// </summary>
        private static Button Dugme(FlowLayoutPanel dugmeler, string metin, Action eylem)
        {
            Button dugme = new Button { Text = metin, Width = 92, Height = 26 };
            dugme.Click += (s, e) => eylem();
            dugmeler.Controls.Add(dugme);
            return dugme;
        }
    }
}
