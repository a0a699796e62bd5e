/*
 * A generic WinForms dialog base for editing a list of named items filed under slash-separated
 * folder paths. The tree on the left groups the items by folder. On the right,
 * name/folder/description boxes and a panel that the subclass fills edit whichever item is
 * selected. Structural edits such as add, copy, delete, folder rename, import and preset fill
 * change Liste and then rebuild the whole tree through AgaciKur, which reselects an object so that
 * AfterSelect refreshes Secili and the header. The Dolduruluyor flag stops the header boxes from
 * writing back while they are being filled, and Tamam checks, saves and, in assignment mode,
 * returns a copy.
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
    /// Platform / şev tip kesit kütüphane editörlerinin ortak iskeleti.
    /// </summary>
    /// <remarks>
    /// Ağaçta seçili kayıt <see cref="Secili"/> olarak okunur. Mod şudur:
    ///
    /// - <see cref="Tanim"/> != null -> atama modu: ağaçta seçili tanımın kopyası Tamam'la
    ///   <see cref="Secilen"/> olarak döner.
    /// - <see cref="Tanim"/> == null -> yalnızca kütüphane düzenlenir; <c>Secili</c>'nin kendisi düzenlenir.
    ///
    /// Alt sınıf listeyi verir ve sağ bölmeyi (<see cref="IcerikPaneli"/>) doldurur.
    /// Tipine özel ek dallar <see cref="AltDugumleriEkle"/> / <see cref="AltOgeyiSil"/> ile.
    /// </remarks>
    [DesignerCategory("Code")]
    public abstract class KutuphaneEditoruForm<T> : OlcekliForm where T : class, IKutuphaneOgesi
    {
        /// <summary>
        /// Display name of the item kind, used in the prompt Tamam shows when nothing is selected
        /// in assignment mode.
        /// </summary>
        private readonly string _ogeAdi;

        /// <summary>
        /// Loaded once when the dialog opens. Import merges into its Platformlar and Sevler lists,
        /// and Tamam writes it to the default file with Kaydet(null).
        /// </summary>
        protected readonly TipKesitKutuphanesi Kutuphane;
        protected readonly T Tanim;
        /// <summary>
        /// True only while UstBilgiyiDoldur writes into the header boxes, so their change handlers
        /// don't copy the text back into Secili. It is protected so subclass content controls can
        /// apply the same guard.
        /// </summary>
        protected bool Dolduruluyor;

        /// <summary>
        /// Kept as a field so subclasses can add their own entries to the item menu.
        /// </summary>
        protected readonly ToolStripMenuItem OgeMenusu;

        /// <summary>
        /// The editable list itself. Every rebuild reads it, and add, copy, delete and folder
        /// rename change it in place.
        /// </summary>
        protected abstract List<T> Liste { get; }
        protected abstract T YeniOge();
        /// <summary>
        /// Used both for "copy to library" and for the object handed back in Secilen.
        /// </summary>
        protected abstract T Kopya(T oge);
        /// <summary>
        /// Given the built-in library, yields the preset items of this editor's kind. HazirlariEkle
        /// adds only those whose name and folder are not already in Liste.
        /// </summary>
        protected abstract IEnumerable<T> HazirOgeler(TipKesitKutuphanesi hazir);
        /// <summary>
        /// Called at the end of every UstBilgiyiDoldur, that is after each selection change, with
        /// Secili already updated (null for folders).
        /// </summary>
        protected abstract void IcerigiDoldur();

        /// <summary>Ağaçta seçili kayıt (<see cref="Tanim"/> ya da <see cref="Liste"/> elemanı).</summary>
        protected T Secili { get; private set; }

        /// <summary>
        /// Tamam'la kapatıldığında atanacak öğe (seçili kaydın kopyası). <see cref="Tanim"/> == null
        /// modunda her zaman null kalır.
        /// </summary>
        public T Secilen { get; private set; }

        /// <summary>
        /// HideSelection is off so the selected node stays highlighted while the user types in the
        /// right pane.
        /// </summary>
        protected readonly TreeView Agac = new TreeView
        {
            Dock = DockStyle.Fill,
            HideSelection = false,
            ShowLines = true
        };
        protected readonly ContextMenuStrip AgacMenusu = new ContextMenuStrip();
        protected readonly Panel IcerikPaneli = new Panel { Dock = DockStyle.Fill };
        private readonly TextBox _adKutu = new TextBox();
        private readonly ComboBox _kategoriKutu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
        private readonly TextBox _aciklamaKutu = new TextBox();
        private readonly Panel _sagPanel = new Panel { Dock = DockStyle.Fill };

        /// <summary>
        /// Builds the menus, the tree, the bottom bar and the right pane, then wires the header
        /// boxes. Subclasses must call Baslat afterwards to fill the tree.
        /// </summary>
        protected KutuphaneEditoruForm(T tanim, string baslik, string ogeAdi)
        {
            Kutuphane = TipKesitKutuphanesi.Yukle();
            Tanim = tanim;
            _ogeAdi = ogeAdi;

            Text = baslik;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1180, 720);
            MinimumSize = new Size(900, 560);
            ShowInTaskbar = false;
            MinimizeBox = false;
            KeyPreview = true;

            var menu = new MenuStrip();
            var dosya = new ToolStripMenuItem("Dosya");
            dosya.DropDownItems.Add("Kütüphaneyi Dışa Aktar...", null, (s, e) => DisaAktar());
            dosya.DropDownItems.Add("Kütüphaneden İçe Aktar...", null, (s, e) => IceAktar());
            dosya.DropDownItems.Add(new ToolStripSeparator());
            dosya.DropDownItems.Add("Eksik Hazır Tanımları Ekle", null, (s, e) => HazirlariEkle());

            OgeMenusu = new ToolStripMenuItem(ogeAdi);
            OgeMenusu.DropDownItems.Add("Yeni " + ogeAdi, null, (s, e) => YeniEkle());
            OgeMenusu.DropDownItems.Add("Kopyasını Kütüphaneye Ekle", null, (s, e) => KopyasiniEkle());
            OgeMenusu.DropDownItems.Add("Sil", null, (s, e) => Sil());
            OgeMenusu.DropDownItems.Add(new ToolStripMenuItem("Yeniden Adlandır", null, (s, e) => YenidenAdlandir())
                { ShortcutKeyDisplayString = "F2" });

            menu.Items.Add(dosya);
            menu.Items.Add(OgeMenusu);

            AgacMenusu.Items.Add("Yeni " + ogeAdi, null, (s, e) => YeniEkle());
            AgacMenusu.Items.Add("Kopyasını Kütüphaneye Ekle", null, (s, e) => KopyasiniEkle());
            AgacMenusu.Items.Add("Sil", null, (s, e) => Sil());
            AgacMenusu.Items.Add(new ToolStripMenuItem("Yeniden Adlandır", null, (s, e) => YenidenAdlandir())
                { ShortcutKeyDisplayString = "F2" });

            Agac.ContextMenuStrip = AgacMenusu;
            Agac.LabelEdit = true;
            // Only item nodes (tag of type T) and folder nodes (tag holding the path string) can
            // be renamed inline. Nodes with any other tag have the edit cancelled.
            Agac.BeforeLabelEdit += (s, e) =>
            {
                if (!(e.Node.Tag is T) && !(e.Node.Tag is string)) e.CancelEdit = true;
            };
            Agac.AfterLabelEdit += Agac_AfterLabelEdit;
            Agac.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) Agac.SelectedNode = e.Node; };
            Agac.ImageList = SimgeListesi();
            // Walks up from the clicked node to the nearest item node, so picking a subclass
            // sub-node selects its owning item. Picking a folder leaves Secili null.
            Agac.AfterSelect += (s, e) =>
            {
                TreeNode d = e.Node;
                while (d != null && !(d.Tag is T)) d = d.Parent;
                Secili = d == null ? null : (T)d.Tag;
                UstBilgiyiDoldur();
            };
            // Double click confirms only in assignment mode and only on an item node itself, not
            // on a folder or sub-node.
            Agac.NodeMouseDoubleClick += (s, e) =>
            {
                if (Tanim != null && e.Node != null && e.Node.Tag is T) Tamam();
            };

            var cubuk = new Panel { Dock = DockStyle.Bottom, Height = 42 };
            var tamam = new Button { Text = "Tamam", Size = new Size(96, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right };
            var iptal = new Button { Text = "İptal", Size = new Size(96, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            // Placed from the bar's initial width and anchored right, so both buttons keep the
            // same distance from the right edge when the form is resized.
            tamam.Location = new Point(cubuk.Width - 204, 7);
            iptal.Location = new Point(cubuk.Width - 102, 7);
            tamam.Click += (s, e) => Tamam();
            cubuk.Controls.Add(new Label
            {
                AutoSize = true,
                Location = new Point(8, 14),
                ForeColor = SystemColors.GrayText,
                Text = Tanim != null
                    ? "Tamam: ağaçta seçili " + ogeAdi.ToLowerInvariant()
                      + " tanımı aralığa atanır (çift tık da atar). Kütüphanedeki değişiklikler kaydedilir."
                    : "Tamam: kütüphanedeki değişiklikler kaydedilir."
            });
            cubuk.Controls.Add(tamam);
            cubuk.Controls.Add(iptal);
            // Esc or Cancel closes the dialog without running Tamam, so Kaydet(null) is not
            // called.
            CancelButton = iptal;

            // Sağ üst form alanları
            var ustPanel = new Panel { Dock = DockStyle.Top, Height = 62 };
            ustPanel.Controls.Add(new Label { Text = "Ad:", Location = new Point(6, 9), AutoSize = true });
            _adKutu.SetBounds(70, 6, 300, 22);
            ustPanel.Controls.Add(_adKutu);
            ustPanel.Controls.Add(new Label { Text = "Klasör:", Location = new Point(386, 9), AutoSize = true });
            _kategoriKutu.SetBounds(436, 6, 260, 22);
            ustPanel.Controls.Add(_kategoriKutu);
            ustPanel.Controls.Add(new Label { Text = "(alt klasörler / ile ayrılır)",
                Location = new Point(702, 9), AutoSize = true, ForeColor = SystemColors.GrayText });
            ustPanel.Controls.Add(new Label { Text = "Açıklama:", Location = new Point(6, 37), AutoSize = true });
            _aciklamaKutu.SetBounds(70, 34, 300, 22);
            _aciklamaKutu.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            ustPanel.Controls.Add(_aciklamaKutu);
            // Keeps the description box as wide as the panel minus 80, but never narrower than
            // 200.
            ustPanel.Resize += (s, e) => _aciklamaKutu.Width = Math.Max(200, ustPanel.Width - 80);

            // In WinForms docking, the control added last is laid out first. So the top panel
            // claims its strip and the fill panel takes the rest; the same rule orders the menu,
            // bottom bar and split container below.
            _sagPanel.Controls.Add(IcerikPaneli);
            _sagPanel.Controls.Add(ustPanel);

            var bolme = new SplitContainer
            {
                Dock = DockStyle.Fill,
                FixedPanel = FixedPanel.Panel1
            };
            bolme.Panel1.Controls.Add(Agac);
            bolme.Panel2.Controls.Add(_sagPanel);
            bolme.Panel2.Padding = new Padding(4, 0, 0, 0);
            Controls.Add(bolme);
            Controls.Add(cubuk);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // The splitter width is applied on Load and scaled by DPI, so 270 logical units become
            // 405 pixels at 150% scaling.
            Load += (s, e) => bolme.SplitterDistance = LogicalToDeviceUnits(270);

            // A name edit goes straight into Secili and updates only that node's text. The tree is
            // not re-sorted until the next AgaciKur.
            _adKutu.TextChanged += (s, e) =>
            {
                if (Dolduruluyor || Secili == null) return;
                Secili.Ad = _adKutu.Text;
                TreeNode dugum = DugumBul(Agac.Nodes, Secili);
                if (dugum != null) dugum.Text = DugumMetni(Secili);
                IcerikDegisti();
            };
            _aciklamaKutu.TextChanged += (s, e) => { if (!Dolduruluyor && Secili != null) Secili.Aciklama = _aciklamaKutu.Text; };
            // Deferred with BeginInvoke so that KategoriyiUygula reads the combo's Text after the
            // chosen entry has been applied to it.
            _kategoriKutu.SelectionChangeCommitted += (s, e) => BeginInvoke((Action)KategoriyiUygula);
            // Leaving the box and pressing Enter also apply the folder. KategoriyiUygula returns
            // early when the normalized path is unchanged, so repeated triggers do nothing.
            // SuppressKeyPress keeps Enter from being handled further.
            _kategoriKutu.Validated += (s, e) => KategoriyiUygula();
            _kategoriKutu.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) { KategoriyiUygula(); e.SuppressKeyPress = true; } };
        }

        /// <summary>
        /// Initial selection is Tanim in assignment mode. Otherwise it is the first element of
        /// Liste in list order, not tree order, or nothing when the list is empty.
        /// </summary>
        protected void Baslat()
        {
            T baslangic = Tanim ?? Liste.FirstOrDefault();
            AgaciKur(baslangic);
        }

        /// <summary>Ad değiştiğinde (önizleme tazeleme vb.); alt sınıf isteğe bağlı geçersiz kılar.</summary>
        protected virtual void IcerikDegisti()
        {
        }

        /// <summary>Ağaçta seçili düğümün etiketi.</summary>
        protected object SeciliEtiket => Agac.SelectedNode?.Tag;

        /// <summary>Öğe düğümünün altına ek düğümler; varsayılan yok.</summary>
        protected virtual void AltDugumleriEkle(TreeNode dugum, T oge)
        {
        }

        /// <summary><see cref="AltDugumleriEkle"/> ile eklenen dallardaki bir düğüm silinirken.</summary>
        protected virtual void AltOgeyiSil(object etiket)
        {
        }

        #region Ağaç

        /// <summary>
        /// Draws the four 16x16 icons, which nodes refer to through ImageKey: "klasor" for folders,
        /// "tanim" for list items and "aralik" for the assignment root.
        /// </summary>
        private static ImageList SimgeListesi()
        {
            var liste = new ImageList { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit };
            Bitmap klasor = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(klasor))
            {
                g.FillRectangle(Brushes.Goldenrod, 1, 3, 6, 3);
                g.FillRectangle(Brushes.Gold, 1, 5, 14, 9);
                g.DrawRectangle(Pens.DarkGoldenrod, 1, 5, 13, 8);
            }
            Bitmap tanim = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(tanim))
            {
                g.FillRectangle(Brushes.Black, 3, 3, 10, 10);
                g.DrawLine(Pens.White, 4, 10, 12, 6);
            }
            Bitmap aralik = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(aralik))
            {
                g.FillRectangle(Brushes.RoyalBlue, 2, 2, 12, 12);
                g.DrawLine(Pens.White, 4, 10, 12, 6);
            }
            Bitmap alt = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(alt))
            {
                g.DrawRectangle(Pens.Gray, 2, 2, 11, 11);
                using (Pen p = new Pen(Color.SteelBlue, 2f))
                    g.DrawLine(p, 3, 10, 13, 7);
            }
            liste.Images.Add("klasor", klasor);
            liste.Images.Add("tanim", tanim);
            liste.Images.Add("aralik", aralik);
            liste.Images.Add("alt", alt);
            return liste;
        }

        /// <summary>
        /// The Tanim root is shown with a prefix around its name. That is why YenidenAdlandir puts
        /// back the bare name before an inline edit starts.
        /// </summary>
        private string DugumMetni(T oge)
        {
            return ReferenceEquals(oge, Tanim) ? "TANIM  (" + oge.Ad + ")" : oge.Ad;
        }

        /// <summary>
        /// Depth-first, pre-order search comparing tags with == on object, which is reference
        /// equality. Returns the first match, or null when none matches.
        /// </summary>
        protected static TreeNode DugumBul(TreeNodeCollection dugumler, object etiket)
        {
            foreach (TreeNode d in dugumler)
            {
                if (d.Tag == etiket) return d;
                TreeNode bul = DugumBul(d.Nodes, etiket);
                if (bul != null) return bul;
            }
            return null;
        }

        /// <summary>
        /// Finds or creates the chain of folder nodes for a path. For " A / b /C" the parts A, b
        /// and C give nodes tagged "A", "A/b" and "A/b/C". Names are matched case-insensitively
        /// against folder nodes only, and a null or empty path returns null so the item sits at the
        /// root.
        /// </summary>
        private TreeNode KlasorDugumu(string yol)
        {
            TreeNode dugum = null;
            string tam = "";
            foreach (string parca in (yol ?? "").Split('/').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                tam = tam.Length == 0 ? parca : tam + "/" + parca;
                TreeNodeCollection koleksiyon = dugum == null ? Agac.Nodes : dugum.Nodes;
                TreeNode bulunan = koleksiyon.Cast<TreeNode>()
                    .FirstOrDefault(d => d.Tag is string && string.Equals(d.Text, parca, StringComparison.OrdinalIgnoreCase));
                if (bulunan == null)
                {
                    bulunan = new TreeNode(parca) { Tag = tam, ImageKey = "klasor", SelectedImageKey = "klasor" };
                    koleksiyon.Add(bulunan);
                }
                dugum = bulunan;
            }
            return dugum;
        }

        /// <summary>
        /// Rebuilds the whole tree. The Tanim root comes first in bold, then every list item sorted
        /// by folder and then by name, using current culture and ignoring case.
        /// </summary>
        protected void AgaciKur(object secilecek)
        {
            Agac.BeginUpdate();
            Agac.Nodes.Clear();
            if (Tanim != null)
            {
                var kok = new TreeNode(DugumMetni(Tanim))
                {
                    Tag = Tanim, ImageKey = "aralik", SelectedImageKey = "aralik",
                    NodeFont = new Font(Agac.Font, FontStyle.Bold)
                };
                Agac.Nodes.Add(kok);
                AltDugumleriEkle(kok, Tanim);
            }
            foreach (T oge in Liste.OrderBy(o => o.Kategori ?? "", StringComparer.CurrentCultureIgnoreCase)
                                   .ThenBy(o => o.Ad, StringComparer.CurrentCultureIgnoreCase))
            {
                TreeNode k = KlasorDugumu(oge.Kategori);
                var dugum = new TreeNode(oge.Ad) { Tag = oge, ImageKey = "tanim", SelectedImageKey = "tanim" };
                (k == null ? Agac.Nodes : k.Nodes).Add(dugum);
                AltDugumleriEkle(dugum, oge);
            }
            // Expands everything, then collapses each item node, so folders show open and the item
            // sub-branches show closed.
            Agac.ExpandAll();
            foreach (T oge in Liste)
                DugumBul(Agac.Nodes, oge)?.Collapse(false);
            Agac.EndUpdate();

            // The folder combo gets the distinct non-empty folder names of the list, deduplicated
            // without regard to case.
            _kategoriKutu.Items.Clear();
            foreach (string kategori in Liste.Select(o => o.Kategori ?? "")
                                             .Where(k => k.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase)
                                             .OrderBy(k => k))
                _kategoriKutu.Items.Add(kategori);

            // Selects the node for secilecek, or else the first root node. Setting SelectedNode on
            // the freshly built nodes raises AfterSelect, which refreshes Secili and the header.
            TreeNode secim = (secilecek == null ? null : DugumBul(Agac.Nodes, secilecek))
                             ?? (Agac.Nodes.Count > 0 ? Agac.Nodes[0] : null);
            Agac.SelectedNode = secim;
            // With an empty tree AfterSelect does not fire, so Secili and the header are reset by
            // hand.
            if (secim == null)
            {
                Secili = null;
                UstBilgiyiDoldur();
            }
            else secim.EnsureVisible();
        }

        /// <summary>
        /// When a folder is selected, the folder box shows that folder's path and all three boxes
        /// are disabled.
        /// </summary>
        private void UstBilgiyiDoldur()
        {
            Dolduruluyor = true;
            _adKutu.Text = Secili?.Ad ?? "";
            _kategoriKutu.Text = Secili?.Kategori ?? (Agac.SelectedNode?.Tag as string ?? "");
            _aciklamaKutu.Text = Secili?.Aciklama ?? "";
            _adKutu.Enabled = _kategoriKutu.Enabled = _aciklamaKutu.Enabled = Secili != null;
            Dolduruluyor = false;
            IcerigiDoldur();
        }

        /// <summary>
        /// Normalizes the typed path, so " A / /B " becomes "A/B", and then moves the item. The
        /// ordinal comparison treats a change of case alone as a move.
        /// </summary>
        private void KategoriyiUygula()
        {
            if (Dolduruluyor || Secili == null) return;
            string hedef = string.Join("/", (_kategoriKutu.Text ?? "").Split('/')
                .Select(p => p.Trim()).Where(p => p.Length > 0));
            if (string.Equals(hedef, Secili.Kategori ?? "", StringComparison.Ordinal)) return;
            Secili.Kategori = hedef;
            AgaciKur(Secili);
        }

        /// <summary>Yeni öğe için geçerli klasör: seçili klasör düğümü / öğesi.</summary>
        private string SeciliKlasor()
        {
            // A folder node gives its own path, and an item gives its folder. The Tanim root or no
            // selection gives the root, "".
            if (!(Agac.SelectedNode?.Tag is string klasor))
            {
                if (Secili == null || ReferenceEquals(Secili, Tanim)) return "";
                klasor = Secili.Kategori;
            }
            return klasor;
        }

        /// <summary>
        /// A new item goes into the current folder, is appended to Liste and becomes the selection
        /// after the rebuild.
        /// </summary>
        private void YeniEkle()
        {
            T yeni = YeniOge();
            yeni.Kategori = SeciliKlasor();
            Liste.Add(yeni);
            AgaciKur(yeni);
        }

        private void KopyasiniEkle()
        {
            if (Secili == null) return;
            T kopya = Kopya(Secili);
            // A copy of Tanim keeps its name. Copies of library items get a suffix so the two can
            // be told apart in the tree.
            if (!ReferenceEquals(Secili, Tanim)) kopya.Ad += " - Kopya";
            Liste.Add(kopya);
            AgaciKur(kopya);
        }

        private void Sil()
        {
            // A selection under an item that is not the item node itself belongs to a subclass
            // branch, so it is handed to AltOgeyiSil without a confirmation.
            if (Secili != null && !(SeciliEtiket is T))
            {
                AltOgeyiSil(SeciliEtiket);
                return;
            }
            // Folders (Secili null) and the Tanim root cannot be deleted here.
            if (Secili == null || ReferenceEquals(Secili, Tanim)) return;
            if (MessageBox.Show("\"" + Secili.Ad + "\" kütüphaneden silinsin mi?", Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            string klasor = Secili.Kategori;
            Liste.Remove(Secili);
            // Selects the first remaining item in the same folder, compared case-sensitively.
            // Otherwise it selects Tanim, and if that is null AgaciKur falls back to the first
            // node.
            T sonraki = Liste.FirstOrDefault(o => o.Kategori == klasor) ?? (T)Tanim;
            AgaciKur(sonraki);
        }

        private void YenidenAdlandir()
        {
            TreeNode dugum = Agac.SelectedNode;
            if (dugum == null) return;
            Agac.Focus();
            if (dugum.Tag is T o) dugum.Text = o.Ad; // etiket olarak saf adı göster
            dugum.BeginEdit();
        }

        /// <summary>
        /// Item renames cancel the control's own label update and write the trimmed name into the
        /// item instead. An empty or aborted edit (Label null) keeps the old name.
        /// </summary>
        private void Agac_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            string yeni = (e.Label ?? "").Trim();
            if (e.Node.Tag is T oge)
            {
                e.CancelEdit = true;
                if (yeni.Length > 0) oge.Ad = yeni;
                // The node text and header are set after the event returns, so the prefixed Tanim
                // label is restored over the text the cancelled edit left behind.
                BeginInvoke((Action)(() =>
                {
                    e.Node.Text = DugumMetni(oge);
                    if (ReferenceEquals(oge, Secili)) UstBilgiyiDoldur();
                }));
            }
            else if (e.Node.Tag is string klasor && e.Label != null)
            {
                e.CancelEdit = true;
                // Only the last segment of a folder can be renamed this way, so a name containing
                // "/" is rejected.
                if (yeni.Length == 0 || yeni.Contains("/")) return;
                // Example: renaming folder "A/B" to "C" gives ust "A/" and yeniYol "A/C". An item
                // in "A/B/D" moves to "A/C/D", while "A/BX" is left alone because the prefix test
                // includes the slash.
                string ust = klasor.Contains("/") ? klasor.Substring(0, klasor.LastIndexOf('/') + 1) : "";
                string yeniYol = ust + yeni;
                foreach (T o in Liste)
                {
                    string k = o.Kategori ?? "";
                    if (string.Equals(k, klasor, StringComparison.OrdinalIgnoreCase))
                        o.Kategori = yeniYol;
                    else if (k.StartsWith(klasor + "/", StringComparison.OrdinalIgnoreCase))
                        o.Kategori = yeniYol + k.Substring(klasor.Length);
                }
                T secilecek = Secili;
                // The rebuild is deferred so the node collection is not cleared while the control
                // is still finishing the edit on e.Node.
                BeginInvoke((Action)(() => AgaciKur((object)secilecek ?? yeniYol)));
            }
        }

        #endregion

        #region İçe/dışa aktarma

        private void HazirlariEkle()
        {
            var hazir = TipKesitKutuphanesi.Hazir();
            int eklenen = 0;
            foreach (T o in HazirOgeler(hazir))
            {
                // A preset counts as present when an item has the same exact name and the same
                // folder, with null treated as "".
                if (Liste.Any(m => m.Ad == o.Ad && (m.Kategori ?? "") == (o.Kategori ?? ""))) continue;
                Liste.Add(o);
                eklenen++;
            }
            AgaciKur(Secili);
            MessageBox.Show(eklenen == 0
                    ? "Hazır tanımların hepsi kütüphanede zaten var."
                    : eklenen + " hazır tanım eklendi.",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Writes the in-memory library, including edits not yet saved by Tamam, to the chosen
        /// file. On a write error the dialog stays open.
        /// </summary>
        private void DisaAktar()
        {
            using (var d = new SaveFileDialog
            {
                Title = "Tip Kesit Kütüphanesini Dışa Aktar",
                Filter = "Tip kesit kütüphanesi (*.xml)|*.xml",
                FileName = "TipKesitKutuphanesi.xml"
            })
            {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                try { Kutuphane.Kaydet(d.FileName); }
                catch (Exception ex)
                {
                    MessageBox.Show("Kütüphane kaydedilemedi: " + ex.Message, "Hata",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Merges a library file into the one in memory. Nothing reaches disk until Tamam.
        /// </summary>
        private void IceAktar()
        {
            using (var d = new OpenFileDialog
            {
                Title = "Tip Kesit Kütüphanesinden İçe Aktar",
                Filter = "Tip kesit kütüphanesi (*.xml)|*.xml"
            })
            {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                TipKesitKutuphanesi okunan;
                try { okunan = TipKesitKutuphanesi.Oku(d.FileName); }
                catch (Exception ex)
                {
                    MessageBox.Show("Kütüphane okunamadı: " + ex.Message, "Hata",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Entries with the same name and folder as an imported one are replaced. All
                // others are kept, and the imported entries are appended at the end of both lists,
                // whatever this editor's item kind.
                Kutuphane.Platformlar.RemoveAll(p => okunan.Platformlar.Any(o => o.Ad == p.Ad && o.Kategori == p.Kategori));
                Kutuphane.Platformlar.AddRange(okunan.Platformlar);
                Kutuphane.Sevler.RemoveAll(p => okunan.Sevler.Any(o => o.Ad == p.Ad && o.Kategori == p.Kategori));
                Kutuphane.Sevler.AddRange(okunan.Sevler);
                AgaciKur(Secili);
                MessageBox.Show(okunan.Platformlar.Count + " platform ve " + okunan.Sevler.Count
                                + " şev tanımı içe aktarıldı.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion

        /// <summary>
        /// Returns a warning text that blocks Tamam, or null when the item is acceptable.
        /// </summary>
        protected virtual string Denetle(T oge)
        {
            return null;
        }

        private void Tamam()
        {
            // Validate first completes the edit in the focused control. For example, a folder
            // typed but not yet confirmed is applied through the Validated handler before anything
            // is checked.
            Validate();
            if (Tanim != null && Secili == null)
            {
                MessageBox.Show("Aralığa atanacak " + _ogeAdi.ToLowerInvariant() + " tanımını ağaçta seçin.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Only the selected item is checked. In library-only mode with a folder selected,
            // nothing is checked.
            string hata = Secili != null ? Denetle(Secili) : null;
            if (hata != null)
            {
                MessageBox.Show(hata, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A null path saves to the library's default file, whose name appears in the error
            // text.
            try { Kutuphane.Kaydet(null); }
            catch (Exception ex)
            {
                MessageBox.Show("Kütüphane kaydedilemedi (" + TipKesitKutuphanesi.Dosya + "): " + ex.Message,
                    "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (Tanim != null) Secilen = Kopya(Secili);
            DialogResult = DialogResult.OK;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // F3 adds an item from anywhere in the form, even while a text box has focus.
            if (keyData == Keys.F3)
            {
                YeniEkle();
                return true;
            }
            // F2 is handled only while the tree has focus, so other controls still receive it.
            if (keyData == Keys.F2 && Agac.Focused)
            {
                YenidenAdlandir();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        #region Ortak yardımcılar (alt sınıflar için)

        /// <summary>
        /// Formats with invariant culture, so the decimal mark is always '.'. With the default
        /// pattern, 2.5 gives "2.5", 1.23456 gives "1.235" and 3 gives "3".
        /// </summary>
        protected static string Sayi(double deger, string bicim = "0.###")
        {
            return deger.ToString(bicim, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a grid with fixed rows and single-cell selection. Rows can be added and removed
        /// only from code.
        /// </summary>
        protected static DataGridView Tablo()
        {
            return new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersWidth = 24,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = SystemColors.Window
            };
        }

        protected static void TabloyuHazirla(DataGridView tablo)
        {
            foreach (DataGridViewColumn k in tablo.Columns)
            {
                // Sorting is turned off so rows stay in the order they were added. Columns tagged
                // "sayi" by SayiKolonu are right-aligned.
                k.SortMode = DataGridViewColumnSortMode.NotSortable;
                if (k is DataGridViewTextBoxColumn && k.Tag as string == "sayi")
                    k.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            // Check box and combo cells commit as soon as they change, so their new value takes
            // effect without leaving the cell.
            tablo.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (tablo.IsCurrentCellDirty && (tablo.CurrentCell is DataGridViewCheckBoxCell
                                                 || tablo.CurrentCell is DataGridViewComboBoxCell))
                    tablo.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            // Invalid cell values are swallowed instead of raising an exception dialog.
            tablo.DataError += (s, e) => { e.ThrowException = false; };
        }

        protected static DataGridViewTextBoxColumn SayiKolonu(string baslik, float agirlik)
        {
            return new DataGridViewTextBoxColumn { HeaderText = baslik, FillWeight = agirlik, Tag = "sayi" };
        }

        protected static void Kilitle(DataGridViewCell hucre, bool kilitli)
        {
            hucre.ReadOnly = kilitli;
            // A locked cell is read-only with grey colours. Unlocking sets Color.Empty so the cell
            // inherits the grid's style again.
            hucre.Style.BackColor = kilitli ? Color.FromArgb(240, 240, 240) : Color.Empty;
            hucre.Style.ForeColor = kilitli ? Color.DimGray : Color.Empty;
        }

        /// <summary>
        /// Sekme altı düğme çubuğu. Null öğe ayırıcıdır.
        /// </summary>
        protected static ToolStrip DugmeCubugu(params Tuple<string, string, Action>[] dugmeler)
        {
            var cubuk = new ToolStrip
            {
                GripStyle = ToolStripGripStyle.Hidden,
                Dock = DockStyle.Bottom,
                RenderMode = ToolStripRenderMode.System
            };
            // Each tuple holds button text, tooltip and click action, and a null entry becomes a
            // separator.
            foreach (var d in dugmeler)
            {
                if (d == null) { cubuk.Items.Add(new ToolStripSeparator()); continue; }
                var dugme = new ToolStripButton(d.Item1)
                {
                    DisplayStyle = ToolStripItemDisplayStyle.Text,
                    ToolTipText = d.Item2
                };
                // Copied into a local so each button's handler runs its own action.
                Action islem = d.Item3;
                dugme.Click += (s, e) => islem();
                cubuk.Items.Add(dugme);
            }
            return cubuk;
        }

        protected static Tuple<string, string, Action> Dugme(string metin, string ipucu, Action islem)
        {
            return Tuple.Create(metin, ipucu, islem);
        }

        /// <summary>Listede bir satırı yukarı/aşağı taşır; yeni konumu döndürür.</summary>
        protected static int Tasi<TOge>(List<TOge> liste, int sira, int yon)
        {
            int hedef = sira + yon;
            // Out-of-range moves return the old index. With 5 items, moving row 4 down (yon 1)
            // gives hedef 5 and returns 4. Moving row 2 up (yon -1) places the item at 1 and
            // returns 1.
            if (sira < 0 || sira >= liste.Count || hedef < 0 || hedef >= liste.Count) return sira;
            TOge oge = liste[sira];
            liste.RemoveAt(sira);
            liste.Insert(hedef, oge);
            return hedef;
        }

        protected static int SeciliSatir(DataGridView tablo)
        {
            // Returns -1 when the grid has no current cell.
            return tablo.CurrentCell?.RowIndex ?? -1;
        }

        protected static void SatiriSec(DataGridView tablo, int satir, int kolon = 0)
        {
            if (satir < 0 || satir >= tablo.Rows.Count) return;
            // Row indices out of range are ignored, and the column is clamped to the last column.
            tablo.CurrentCell = tablo.Rows[satir].Cells[Math.Min(kolon, tablo.ColumnCount - 1)];
        }

        #endregion
    }
}
