/*
 * A modal Windows Forms editor for a set of drawing objects on a CizimPaneli, with a property
 * grid, a snap-mode toolbar, undo/redo, DXF import and export, and an editor for a DeverTablosu.
 * The constructor fills the panel with clones of the incoming objects and works on a Kopyala
 * result of the passed table. Panel events drive the property grid, the status labels, the undo
 * menu state and an overlay that previews the lines with dever applied. Tamam closes the dialog
 * only when TipKesitNoktalariniGetir accepts the lines; only then is Nesneler set. A changed dever
 * list can be written back into the route's XML file, and a snapshot of what was saved is exposed
 * in DosyayaKaydedilenDeverTablosu.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using netDxf;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class TipKesitEkrani : OlcekliForm
    {
        private readonly CizimPaneli _cizimPaneli = new CizimPaneli { Dock = DockStyle.Fill, BackColor = Color.White };
        private readonly PropertyGrid _ozellikGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        private readonly ToolStripStatusLabel _konumDurumLabel = new ToolStripStatusLabel("X: 0.000   Y: 0.000");
        /// <summary>
        /// YakalamaModunuGuncelle and the constructor read this list by position, so the order set
        /// in YakalamaCubuguOlustur (Nokta, Uç, Orta, Dik, Merkez, Kesişim) must not change.
        /// </summary>
        private readonly List<ToolStripButton> _yakalamaButonlari = new List<ToolStripButton>();
        private ToolStripMenuItem _geriAlMenuItem;
        private ToolStripMenuItem _ilerleMenuItem;
        /// <summary>
        /// Created inside MenuOlustur; the DeverUygula property and the overlay read its Checked
        /// state, so MenuOlustur must run before either one is used.
        /// </summary>
        private ToolStripMenuItem _deverUygulaMenuItem;
        /// <summary>
        /// May be null; in that case a changed dever list is never offered for saving to a file.
        /// </summary>
        private readonly string _guzergahYolu;

        /// <summary>
        /// Stays null until Tamam passes validation, for example when the dialog is cancelled.
        /// After that it holds a new list of the panel's objects at that moment.
        /// </summary>
        public List<CizimNesnesi> Nesneler { get; private set; }
        public bool DeverUygula { get { return _deverUygulaMenuItem.Checked; } }
        /// <summary>
        /// The working table that the Dever Listesi dialog changes in place and that the overlay
        /// reads; when null is passed in, it starts from a new empty table.
        /// </summary>
        public DeverTablosu DeverTablosu { get; private set; }
        /// <summary>Son tamamlanan dever dosyasina kaydetme islemi sonrasi tabloyu icerir; null ise kaydedilmedi.</summary>
        public DeverTablosu DosyayaKaydedilenDeverTablosu { get; private set; }

        public TipKesitEkrani(IEnumerable<CizimNesnesi> mevcutNesneler, bool deverUygula, DeverTablosu deverTablosu, string guzergahYolu)
        {
            _guzergahYolu = guzergahYolu;
            DeverTablosu = (deverTablosu ?? new DeverTablosu()).Kopyala();
            Text = "Tip Kesit";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1100, 650);
            MinimumSize = new Size(700, 450);
            ShowInTaskbar = false;

            // Inside this panel the Fill grid is added before the Top label. WinForms docks
            // later-added controls first, so the label takes the top strip and the grid fills the
            // rest.
            Panel sag = new Panel { Dock = DockStyle.Left, Width = 260 };
            sag.Controls.Add(_ozellikGrid);
            sag.Controls.Add(new Label { Text = "Özellikler", Dock = DockStyle.Top, Height = 24, Padding = new Padding(6, 4, 0, 4), Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold) });

            Button tamam = new Button { Text = "Tamam", Size = new Size(90, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            Button iptal = new Button { Text = "İptal", Size = new Size(90, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            Panel alt = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            // Both positions come from the panel's default width before it is docked. The Right
            // anchor then keeps the same gap to the right edge when the panel is widened.
            tamam.Location = new Point(alt.Width - 196, 7);
            iptal.Location = new Point(alt.Width - 100, 7);
            alt.Controls.Add(new Label { Text = "Kırmızı artı (0,0) tip kesitin referans noktasıdır. Tip kesit uç uca bağlı tek parça çizgilerden oluşmalıdır.", Location = new Point(8, 13), AutoSize = true });
            alt.Controls.Add(tamam);
            alt.Controls.Add(iptal);
            // Tamam has no DialogResult, so the form stays open until TamamButton_Click validates
            // the lines. İptal closes the form directly and also answers the Escape key through
            // CancelButton.
            tamam.Click += TamamButton_Click;
            CancelButton = iptal;

            StatusStrip durum = new StatusStrip();
            durum.Items.Add(_konumDurumLabel);
            ToolStripStatusLabel komutDurumLabel = new ToolStripStatusLabel { ForeColor = Color.Firebrick };
            durum.Items.Add(komutDurumLabel);

            MenuStrip menu = MenuOlustur();
            ToolStrip yakalamaCubugu = YakalamaCubuguOlustur();

            // The order of adds matters for docking. The menu, added last, is docked first and
            // takes the very top edge above the snap toolbar. The Fill canvas, added first, gets
            // whatever space is left.
            Controls.Add(_cizimPaneli);
            Controls.Add(sag);
            Controls.Add(alt);
            Controls.Add(durum);
            Controls.Add(yakalamaCubugu);
            Controls.Add(menu);
            MainMenuStrip = menu;

            _cizimPaneli.SecimDegisti += (s, nesne) => _ozellikGrid.SelectedObject = nesne;
            _cizimPaneli.FareKonumuDegisti += (s, konum) => _konumDurumLabel.Text = $"X: {konum.X:0.000}   Y: {konum.Y:0.000}";
            _cizimPaneli.NesnelerGuncellendi += (s, e) => _ozellikGrid.Refresh();
            _cizimPaneli.GecmisDegisti += (s, e) => GeriAlMenusunuGuncelle();
            _cizimPaneli.UstCizim += (s, e) => DeverOnizlemesiCiz(e.Graphics);
            // The item exists only after MenuOlustur has run. Setting Checked here fires
            // CheckedChanged, which just invalidates the panel.
            _deverUygulaMenuItem.Checked = deverUygula;
            // Hands the panel the edited object, the property name (null when the item has no
            // descriptor) and the value from before the edit.
            _ozellikGrid.PropertyValueChanged += (s, e) => _cizimPaneli.OzellikDegisti(_ozellikGrid.SelectedObject, e.ChangedItem.PropertyDescriptor?.Name, e.OldValue);
            _cizimPaneli.TutamacSuruklemeAcik = true;
            _cizimPaneli.OrtakUclariBirlikteTasi = true;
            _cizimPaneli.YeniNoktalariMilimetreyeYuvarla = true;
            _cizimPaneli.ReferansNoktasiGoster = true;
            _cizimPaneli.GeriAlAcik = true;
            PanelKomutMenusu komutMenusu = new PanelKomutMenusu(_cizimPaneli, this);
            komutMenusu.Degisti = () => _ozellikGrid.Refresh();
            // Null or empty hints clear the status text; other hints are shown with three leading
            // spaces to separate them from the coordinate label.
            komutMenusu.Ipucu = metin => komutDurumLabel.Text = string.IsNullOrEmpty(metin) ? "" : "   " + metin;

            if (mevcutNesneler != null)
            {
                // Each incoming object is passed through NesneDonusumleri.Klonla before it is
                // added; a null sequence simply starts an empty drawing.
                _cizimPaneli.Nesneler.AddRange(mevcutNesneler.Select(NesneDonusumleri.Klonla));
            }
            // History is cleared after the initial objects are added, so loading them is not an
            // undo step; the menu is then synced with the empty history.
            _cizimPaneli.GecmisiTemizle();
            GeriAlMenusunuGuncelle();
            // Turns on the second button (Uç) by default; its CheckedChanged handler pushes the
            // resulting mode into the panel.
            _yakalamaButonlari[1].Checked = true;
            // Fitting waits until the form is shown and laid out. An empty drawing gets a fixed
            // scale of 40.0 instead of a fit.
            Shown += (s, e) =>
            {
                if (_cizimPaneli.Nesneler.Count > 0)
                {
                    _cizimPaneli.TumObjeleriGoster();
                }
                else
                {
                    _cizimPaneli.Gorunum.Olcek = 40.0;
                }
                _cizimPaneli.Invalidate();
            };
        }

        /// <summary>
        /// Besides building the menu, this assigns _geriAlMenuItem, _ilerleMenuItem and
        /// _deverUygulaMenuItem, which later code uses without null checks.
        /// </summary>
        private MenuStrip MenuOlustur()
        {
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem dosya = new ToolStripMenuItem("Dosya");
            dosya.DropDownItems.Add("Aç (DXF)", null, DosyaAc_Click);
            dosya.DropDownItems.Add("Kaydet (DXF)", null, DosyaKaydet_Click);

            ToolStripMenuItem cizim = new ToolStripMenuItem("Çizim");
            cizim.DropDownItems.Add("Çizgi Çiz", null, (s, e) => _cizimPaneli.AktifArac = CizimAraci.Cizgi);
            ToolStripMenuItem daire = new ToolStripMenuItem("Daire Çiz");
            daire.DropDownItems.Add("Merkez ve Yarıçap", null, (s, e) => _cizimPaneli.AktifArac = CizimAraci.DaireMerkezYaricap);
            daire.DropDownItems.Add("3 Nokta", null, (s, e) => _cizimPaneli.AktifArac = CizimAraci.Daire3Nokta);
            daire.DropDownItems.Add("2 Nokta ve Yarıçap", null, (s, e) => _cizimPaneli.AktifArac = CizimAraci.Daire2NoktaYaricap);
            cizim.DropDownItems.Add(daire);

            ToolStripMenuItem duzenle = new ToolStripMenuItem("Düzenle");
            _geriAlMenuItem = new ToolStripMenuItem("Geri Al", null, (s, e) => _cizimPaneli.GeriAl()) { ShortcutKeys = Keys.Control | Keys.Z };
            _ilerleMenuItem = new ToolStripMenuItem("İlerle", null, (s, e) => _cizimPaneli.Ilerle()) { ShortcutKeys = Keys.Control | Keys.Y };
            duzenle.DropDownItems.Add(_geriAlMenuItem);
            duzenle.DropDownItems.Add(_ilerleMenuItem);
            duzenle.DropDownItems.Add(new ToolStripSeparator());
            duzenle.DropDownItems.Add("Kaydır", null, (s, e) => _cizimPaneli.AktifArac = CizimAraci.Kaydir);
            duzenle.DropDownItems.Add("Döndür", null, (s, e) => _cizimPaneli.AktifArac = CizimAraci.Dondur);
            duzenle.DropDownItems.Add("Kes", null, (s, e) => _cizimPaneli.AktifArac = CizimAraci.Kes);
            duzenle.DropDownItems.Add("Kopyala", null, (s, e) => _cizimPaneli.AktifArac = CizimAraci.Kopyala);
            duzenle.DropDownItems.Add("Ölçekle", null, (s, e) => _cizimPaneli.AktifArac = CizimAraci.Olcekle);

            ToolStripMenuItem dever = new ToolStripMenuItem("Dever");
            _deverUygulaMenuItem = new ToolStripMenuItem("Dever Uygula") { CheckOnClick = true };
            // Redrawing on toggle is what makes the dever overlay appear or disappear, because
            // DeverOnizlemesiCiz checks this item's state.
            _deverUygulaMenuItem.CheckedChanged += (s, e) => _cizimPaneli.Invalidate();
            dever.DropDownItems.Add(_deverUygulaMenuItem);
            dever.DropDownItems.Add("Dever Listesi...", null, DeverListesi_Click);

            menu.Items.Add(dosya);
            menu.Items.Add(cizim);
            menu.Items.Add(duzenle);
            menu.Items.Add(dever);
            return menu;
        }

        /// <summary>
        /// Cancelling the dialog leaves the table untouched. On OK the rows are replaced inside the
        /// same DeverTablosu object, so the overlay sees them at once. A copy taken first lets
        /// AyniMi decide whether anything really changed, and saving is offered only then.
        /// </summary>
        private void DeverListesi_Click(object sender, EventArgs e)
        {
            using (DeverListesiForm form = new DeverListesiForm(DeverTablosu, "Dever Listesi"))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                DeverTablosu eskiTablo = DeverTablosu.Kopyala();
                DeverTablosu.Satirlar.Clear();
                DeverTablosu.Satirlar.AddRange(form.Satirlar);
                _cizimPaneli.Invalidate();
                if (!DeverTablosu.AyniMi(eskiTablo))
                {
                    DeveriGuzergahDosyasinaKaydetmeyiSor();
                }
            }
        }

        /// <summary>
        /// A null route path returns silently. A path whose extension is not ".xml" in any letter
        /// case, for example "route.XML" being accepted, gets only an information message.
        /// Otherwise the user is asked, and "No" keeps the change for this session only.
        /// </summary>
        private void DeveriGuzergahDosyasinaKaydetmeyiSor()
        {
            if (_guzergahYolu == null)
            {
                return;
            }
            string ad = Path.GetFileName(_guzergahYolu);
            string uzanti = Path.GetExtension(_guzergahYolu);
            if (uzanti == null || !uzanti.ToLower().Equals(".xml"))
            {
                MessageBox.Show("Dever listesi değişti. Değişiklik proje kesitlerine uygulanacak, ancak " +
                    ad + " dosyasına kaydedilemiyor: dever yalnızca XML güzergah dosyalarına yazılabilir.",
                    "Dever Listesi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (MessageBox.Show("Dever listesi değişti. Değişiklik " + ad + " güzergah dosyasına kaydedilsin mi?" +
                "\n\nEvet: dosyadaki dever istasyonları bu listeyle değiştirilir (eski dosya " + ad +
                ".bak olarak saklanır).\nHayır: değişiklik yalnızca bu oturumdaki proje kesitlerine uygulanır.",
                "Dever Listesi", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                // The backup overwrites any existing .bak. It is made before the write, so if the
                // write throws, the .bak is already on disk and the error message is shown.
                File.Copy(_guzergahYolu, _guzergahYolu + ".bak", true);
                DeverTablosu.XmlDosyasinaKaydet(_guzergahYolu);
                // Set only after both the copy and the write succeed. On failure it keeps its
                // earlier value, null if nothing was ever saved.
                DosyayaKaydedilenDeverTablosu = DeverTablosu.Kopyala();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Dever güzergah dosyasına kaydedilemedi: " + ex.Message,
                    "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rows whose Yon is anything other than exactly "ccw", including null or another case,
        /// count toward the cw side. Each side takes its largest Dever, or 0 with no rows. Example:
        /// rows (cw 40), (ccw 25), (cw 60) give 60 for cw and 25 for ccw. A side with 0 draws
        /// nothing.
        /// </summary>
        private void DeverOnizlemesiCiz(Graphics grafik)
        {
            if (!_deverUygulaMenuItem.Checked)
            {
                return;
            }
            double sagDever = DeverTablosu.Satirlar.Where(s => s.Yon != "ccw").Select(s => s.Dever).DefaultIfEmpty(0).Max();
            double solDever = DeverTablosu.Satirlar.Where(s => s.Yon == "ccw").Select(s => s.Dever).DefaultIfEmpty(0).Max();
            DeverliKesitCiz(grafik, sagDever, "cw", Color.DarkOrange);
            DeverliKesitCiz(grafik, solDever, "ccw", Color.MediumPurple);
        }

        /// <summary>
        /// Only CizgiNesnesi objects are drawn, each endpoint mapped through DeverTablosu.Uygula
        /// with this amount and direction and then to screen pixels. Along the way it tracks one
        /// endpoint: the largest screen X for "ccw" and the smallest X for any other direction. The
        /// label is placed beside that point. With no lines, nothing is drawn and no label appears.
        /// </summary>
        private void DeverliKesitCiz(Graphics grafik, double deverMm, string yon, Color renk)
        {
            if (deverMm <= 0)
            {
                return;
            }
            PointF? cizgiUcu = null;
            using (Pen pen = new Pen(renk, 1.5f) { DashStyle = DashStyle.Dash })
            {
                foreach (CizgiNesnesi nesne in _cizimPaneli.Nesneler.OfType<CizgiNesnesi>())
                {
                    PointD a = DeverTablosu.Uygula(new PointD(nesne.BaslangicX, nesne.BaslangicY), deverMm, yon);
                    PointD b = DeverTablosu.Uygula(new PointD(nesne.BitisX, nesne.BitisY), deverMm, yon);
                    PointF ekranA = _cizimPaneli.Gorunum.DunyadanEkrana(a.X, a.Y, _cizimPaneli.Width, _cizimPaneli.Height);
                    PointF ekranB = _cizimPaneli.Gorunum.DunyadanEkrana(b.X, b.Y, _cizimPaneli.Width, _cizimPaneli.Height);
                    grafik.DrawLine(pen, ekranA, ekranB);
                    foreach (PointF nokta in new[] { ekranA, ekranB })
                    {
                        // Strict comparison, so when two endpoints share the same X the first one
                        // found is kept.
                        if (!cizgiUcu.HasValue || (yon == "ccw" ? nokta.X > cizgiUcu.Value.X : nokta.X < cizgiUcu.Value.X))
                        {
                            cizgiUcu = nokta;
                        }
                    }
                }
            }
            if (!cizgiUcu.HasValue)
            {
                return;
            }
            using (SolidBrush firca = new SolidBrush(renk))
            {
                string metin = "Dever " + deverMm.ToString("0.#") + " mm (" + yon + ")";
                SizeF olcu = grafik.MeasureString(metin, Font);
                // A ccw label starts 6 pixels right of the tracked point; any other label ends 6
                // pixels left of it.
                float x = yon == "ccw" ? cizgiUcu.Value.X + 6 : cizgiUcu.Value.X - olcu.Width - 6;
                // Keeps the label inside the panel with a 4-pixel margin. Example: a panel 800
                // wide and text 120 wide limit x to the range 4 to 676.
                x = Math.Max(4, Math.Min(x, _cizimPaneli.Width - olcu.Width - 4));
                grafik.DrawString(metin, Font, firca, x, cizgiUcu.Value.Y - olcu.Height - 2);
            }
        }

        private ToolStrip YakalamaCubuguOlustur()
        {
            ToolStrip cubuk = new ToolStrip();
            cubuk.Items.Add(new ToolStripSeparator { Alignment = ToolStripItemAlignment.Right });
            foreach (string[] tanim in new[]
            {
                new[] { "Nokta", "Nokta Yakala" }, new[] { "Uç", "Doğru Ucu Yakala" },
                new[] { "Orta", "Doğru Ortası Yakala" }, new[] { "Dik", "Objeye Dik Yakala" },
                new[] { "Merkez", "Daire/Yay Merkezi Yakala" }, new[] { "Kesişim", "Kesişim Yakala" }
            })
            {
                ToolStripButton b = new ToolStripButton(tanim[0]) { Alignment = ToolStripItemAlignment.Right, CheckOnClick = true, DisplayStyle = ToolStripItemDisplayStyle.Text, ToolTipText = tanim[1] };
                b.CheckedChanged += (s, e) => YakalamaModunuGuncelle();
                _yakalamaButonlari.Add(b);
                cubuk.Items.Add(b);
            }
            return cubuk;
        }

        /// <summary>
        /// Rebuilds the whole flag set from all six buttons on any single change; with none checked
        /// the panel gets Yok.
        /// </summary>
        private void YakalamaModunuGuncelle()
        {
            YakalamaModu modu = YakalamaModu.Yok;
            if (_yakalamaButonlari[0].Checked) modu |= YakalamaModu.Nokta;
            if (_yakalamaButonlari[1].Checked) modu |= YakalamaModu.Uc;
            if (_yakalamaButonlari[2].Checked) modu |= YakalamaModu.Orta;
            if (_yakalamaButonlari[3].Checked) modu |= YakalamaModu.Dik;
            if (_yakalamaButonlari[4].Checked) modu |= YakalamaModu.Merkez;
            if (_yakalamaButonlari[5].Checked) modu |= YakalamaModu.Kesisim;
            _cizimPaneli.AktifYakalamaModu = modu;
        }

        private void GeriAlMenusunuGuncelle()
        {
            _geriAlMenuItem.Enabled = _cizimPaneli.GeriAlinabilir;
            _ilerleMenuItem.Enabled = _cizimPaneli.Ilerlenebilir;
        }

        /// <summary>
        /// Imported objects are appended to what is already drawn, not swapped in. A load exception
        /// or a null document shows an error and leaves the drawing unchanged. A successful import
        /// is recorded as one history step and then zoomed to fit.
        /// </summary>
        private void DosyaAc_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dosya = new OpenFileDialog { Title = "DXF Dosyası Seçin", Filter = "DXF (*.dxf)|*.dxf" })
            {
                if (dosya.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                DxfDocument belge;
                try
                {
                    belge = DxfDocument.Load(dosya.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("DXF dosyası okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (belge == null)
                {
                    MessageBox.Show("DXF dosyası okunamadı.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                _cizimPaneli.Nesneler.AddRange(DxfIceAktarici.Ayikla(belge));
                _cizimPaneli.DegisiklikKaydet();
                _cizimPaneli.TumObjeleriGoster();
                _cizimPaneli.Invalidate();
            }
        }

        /// <summary>
        /// Writes every object in the panel, not only lines. A failure only shows the message; the
        /// drawing itself is not touched.
        /// </summary>
        private void DosyaKaydet_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dosya = new SaveFileDialog { Title = "DXF Olarak Kaydet", Filter = "DXF (*.dxf)|*.dxf", FileName = "tipkesit.dxf" })
            {
                if (dosya.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    DxfDisaAktarici.Kaydet(_cizimPaneli.Nesneler, dosya.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("DXF dosyası kaydedilemedi: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void TamamButton_Click(object sender, EventArgs e)
        {
            string hata;
            List<PointD> noktalar;
            // The ordered points are discarded here; only the pass or fail result and the message
            // matter to this handler.
            if (!TipKesitNoktalariniGetir(_cizimPaneli.Nesneler, out noktalar, out hata))
            {
                MessageBox.Show(hata, "Tip Kesit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            _cizimPaneli.Invalidate();
            Nesneler = _cizimPaneli.Nesneler.ToList();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Static and based only on its arguments. Objects that are not CizgiNesnesi are ignored.
        /// On failure, noktalar is an empty list, never null, and hata explains why. This happens
        /// when there are no lines, or when KseKesit.TekParcaOlarakSirala fails or returns an empty
        /// sequence.
        /// </summary>
        public static bool TipKesitNoktalariniGetir(IEnumerable<CizimNesnesi> nesneler, out List<PointD> noktalar, out string hata)
        {
            noktalar = new List<PointD>();
            hata = null;
            List<CizgiNesnesi> cizgiler = nesneler.OfType<CizgiNesnesi>().ToList();
            if (cizgiler.Count == 0)
            {
                hata = "Tip kesitte hiç çizgi yok. Tip kesiti çizin ya da DXF dosyasından açın.";
                return false;
            }
            List<CizgiNesnesi> dizi;
            if (!KseKesit.TekParcaOlarakSirala(cizgiler, out dizi) || dizi.Count == 0)
            {
                hata = "Tip kesit çizgileri tek parça değil (kopuk, dallanan ya da kapalı çizgi var).\n\n" +
                    "Tip kesit soldan başlayıp sağda biten, uç uca bağlı tek bir çizgi dizisi olmalıdır.";
                return false;
            }
            // The points are the start of the first ordered line and then the end of each line, so
            // three chained lines give four points.
            noktalar.Add(new PointD(dizi[0].BaslangicX, dizi[0].BaslangicY));
            foreach (CizgiNesnesi cizgi in dizi)
            {
                noktalar.Add(new PointD(cizgi.BitisX, cizgi.BitisY));
            }
            return true;
        }
    }
}
