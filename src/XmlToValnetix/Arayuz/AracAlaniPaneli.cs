/*
 * Builds a docked panel with a title bar, a close button and a set of tabs. Each tab holds a tree
 * above and a virtual list below. A tab's tree is rebuilt from its builder delegate only when the
 * tab is marked dirty and is selected, and every rebuild keeps the expanded paths, the selected
 * node and the scroll position. Selecting a node fills the list from that node's columns and rows,
 * or shows its description. Every command, whether run by double-click, Enter or a menu, goes
 * through Calistir. Calistir runs it later on the UI thread and then rebuilds the current tab, so
 * the tree reflects whatever the command changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix.Arayuz
{
    /// <summary>
    /// Düzen > Araç Alanı: dikeyde iki bölmeli gezgin. Üstte klasör/ağaç görünümü (yönetici seçimleri),
    /// altta seçilen düğümün içeriği — tabloluysa sütunlu liste (sırala, çift tıkla satır eylemini
    /// çalıştır), değilse açıklama metni. Komut düğümleri çift tıklanınca çalışır.
    /// </summary>
    public sealed class AracAlaniPaneli : UserControl
    {
        public AracAlaniPaneli()
        {
            // The tab control is added before the title label because WinForms docks the
            // last-added control first. The label therefore takes the top strip and the tabs fill
            // what is left.
            Width = 290;
            Baslik = new Label
            {
                Text = "Araç Alanı", Dock = DockStyle.Top, Height = 24,
                Padding = new Padding(6, 4, 0, 4),
                Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold),
            };
            var kapat = new Label
            {
                Text = "✕", Dock = DockStyle.Right, Width = 24,
                TextAlign = ContentAlignment.MiddleCenter, Cursor = Cursors.Hand,
                Font = new Font("Segoe UI", 9F),
            };
            var ipucu = new ToolTip();
            ipucu.SetToolTip(kapat, "Araç Alanını kapat");
            ipucu.SetToolTip(Baslik, "Sürükleyerek ayrı pencere yapın");
            // The panel only raises the event; whoever handles it decides what closing means.
            kapat.Click += (s, e) => KapatTiklandi?.Invoke(this, EventArgs.Empty);
            kapat.MouseEnter += (s, e) => kapat.ForeColor = Color.Firebrick;
            kapat.MouseLeave += (s, e) => kapat.ForeColor = SystemColors.ControlText;
            Baslik.Controls.Add(kapat);

            _sekmeKontrolu = new TabControl { Dock = DockStyle.Fill, Multiline = true };
            // Switching tabs rebuilds the new tab only if it is still marked dirty.
            _sekmeKontrolu.SelectedIndexChanged += (s, e) => SeciliSekmeyiKur();
            Controls.Add(_sekmeKontrolu);
            Controls.Add(Baslik);
        }

        public Label Baslik { get; }
        public event EventHandler KapatTiklandi;

        private sealed class Sekme
        {
            public TabPage Sayfa;
            public TreeView Agac;
            public ListView Liste;
            /// <summary>
            /// Shows the row count, the error text or the node description under the tree.
            /// </summary>
            public Label ListeBilgisi;                 // boş tabloda sebebi yazan durum çubuğu
            /// <summary>
            /// Called again on every rebuild, so the tree always reflects current data rather than
            /// a cached copy.
            /// </summary>
            public Func<IEnumerable<AracAlaniDugumu>> Kurucu;
            /// <summary>
            /// Holds the node whose list is shown. Rows, columns, the row action and the row menu
            /// are all read from it later.
            /// </summary>
            public AracAlaniDugumu ListeDugumu;        // listesi gösterilen (en son seçilen) düğüm

            /// <summary>
            /// Starts true so a tab's first selection builds its tree. Yenile sets it again for all
            /// tabs.
            /// </summary>
            public bool Kirli = true;

            // Listedeki satırlar — sanal liste hücreleri buradan üretir
            public List<object> Satirlar = new List<object>();
            /// <summary>
            /// -1 means unsorted. Otherwise it is the index into the shown node's columns.
            /// </summary>
            public int SiralamaSutunu = -1;
            public bool Artan = true;
        }

        private readonly TabControl _sekmeKontrolu;
        private readonly List<Sekme> _sekmeler = new List<Sekme>();
        private readonly ImageList _simgeler = new ImageList
        {
            ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16),
        };
        /// <summary>
        /// Keyed by Image instance, so the same image object is added to the ImageList once and
        /// reused under the same key.
        /// </summary>
        private readonly Dictionary<Image, string> _simgeAnahtarlari = new Dictionary<Image, string>();
        /// <summary>
        /// Stands in for a missing icon so every node still gets an image key.
        /// </summary>
        private static readonly Bitmap BosSimge = new Bitmap(16, 16);
        private readonly ContextMenuStrip _menu = new ContextMenuStrip
        {
            ShowImageMargin = false, ShowCheckMargin = true,
        };
        /// <summary>
        /// Shared by all tabs. It is set on the second press of a double-click on a command node
        /// and cleared in the double-click handler.
        /// </summary>
        private bool _ciftTikAcmayiEngelle;

        /// <summary>Bir sekme ekler; kurucu her çizimde düğüm ağacını YENİDEN üretir.</summary>
        public void SekmeEkle(string ad, Func<IEnumerable<AracAlaniDugumu>> kurucu)
        {
            // Horizontal orientation stacks the tree (Panel1) above the list (Panel2).
            SplitContainer bolme = new SplitContainer
            {
                Dock = DockStyle.Fill, Orientation = Orientation.Horizontal,
                SplitterWidth = 5,
            };
            var sekme = new Sekme
            {
                Kurucu = kurucu,
                Sayfa = new TabPage(ad),
                Agac = new TreeView
                {
                    Dock = DockStyle.Fill, HideSelection = false, ShowNodeToolTips = true,
                    ImageList = _simgeler, BorderStyle = BorderStyle.None, ItemHeight = 20,
                },
                Liste = new ListView
                {
                    Dock = DockStyle.Fill, View = View.Details, VirtualMode = true,
                    FullRowSelect = true, GridLines = true, HideSelection = false,
                    BorderStyle = BorderStyle.None,
                },
                ListeBilgisi = new Label
                {
                    Dock = DockStyle.Top, Height = 20,
                    Padding = new Padding(4, 3, 0, 0),
                    BackColor = SystemColors.ControlLight,
                    AutoEllipsis = true,
                },
            };
            bolme.Panel1.Controls.Add(sekme.Agac);
            bolme.Panel2.Controls.Add(sekme.Liste);
            // The label is added after the list so it docks on top and the list fills the rest of
            // the panel.
            bolme.Panel2.Controls.Add(sekme.ListeBilgisi);
            sekme.Sayfa.Controls.Add(bolme);
            _sekmeKontrolu.TabPages.Add(sekme.Sayfa);
            _sekmeler.Add(sekme);

            // Bölme ölçüldüğü anda ayırıcıyı yüksekliğin %60'ına (en az 80 piksel) ayarla
            bolme.HandleCreated += (s, e) =>
                bolme.SplitterDistance = Math.Max(80, (int)(bolme.Height * 0.6));

            AgacOlaylariniBagla(sekme);
            ListeOlaylariniBagla(sekme);
            // İlk sekmeyi hemen doldur — seçim değişikliği olayı oluşmayacağı için
            if (_sekmeKontrolu.TabPages.Count == 1)
                SeciliSekmeyiKur();
        }

        /// <summary>Bütün sekmeleri kirli işaretler ve seçili sekmeyi YENİDEN OLUŞTURUR.</summary>
        public void Yenile()
        {
            // Only the selected tab is rebuilt now. The others rebuild the next time they are
            // selected.
            foreach (Sekme sekme in _sekmeler)
                sekme.Kirli = true;
            SeciliSekmeyiKur();
        }

        /// <summary>Sadece listeyi yeniden doldurur — ağaç olduğu gibi kalır.</summary>
        public void ListeyiTazele()
        {
            Sekme sekme = SeciliSekme();
            // Calls the node's row source again, so changed data shows without touching tree
            // expansion or selection.
            if (sekme?.ListeDugumu != null)
                ListeyiDoldur(sekme, sekme.ListeDugumu);
        }

        private Sekme SeciliSekme()
        {
            return _sekmeler.FirstOrDefault(s => s.Sayfa == _sekmeKontrolu.SelectedTab);
        }

        private void SeciliSekmeyiKur()
        {
            Sekme sekme = SeciliSekme();
            // A clean tab keeps its tree as it is, so switching back and forth does not call the
            // builder again.
            if (sekme == null || !sekme.Kirli) return;
            sekme.Kirli = false;
            AgaciKur(sekme);
        }

        private string SimgeAnahtari(Image simge)
        {
            if (simge == null) return null;
            if (_simgeAnahtarlari.TryGetValue(simge, out string varolan))
                return varolan;
            // Keys run "s0", "s1", … in order of first use, so they stay unique while the
            // dictionary only grows.
            string anahtar = "s" + _simgeAnahtarlari.Count;
            _simgeler.Images.Add(anahtar, simge);
            _simgeAnahtarlari[simge] = anahtar;
            return anahtar;
        }

        private static string Yol(TreeNode dugum)
        {
            // Builds a path from node Names, for example "Root/Child/Leaf". Siblings with the same
            // name share a path, and the last one built wins when state is restored.
            return dugum.Parent == null ? dugum.Name : Yol(dugum.Parent) + "/" + dugum.Name;
        }

        private void AgaciKur(Sekme sekme)
        {
            TreeView agac = sekme.Agac;

            // Açık yolları, aşağı kaydırmayı KORU
            var acikYollar = new HashSet<string>();
            bool ilkKurulum = agac.Nodes.Count == 0;
            // Descends only into expanded nodes, so an expanded child under a collapsed parent is
            // not remembered.
            void AciklariTopla(TreeNodeCollection dugumler)
            {
                foreach (TreeNode dugum in dugumler)
                {
                    if (dugum.IsExpanded)
                    {
                        acikYollar.Add(Yol(dugum));
                        AciklariTopla(dugum.Nodes);
                    }
                }
            }
            AciklariTopla(agac.Nodes);
            // Seçili düğüm ve üste yaslanmış düğüm — Clear() ağacın en üstüne döndürür, yeniden
            // kurulunca aynı yollardaki düğümler tekrar seçilir ve üste kaydırılır
            string seciliYol = agac.SelectedNode != null ? Yol(agac.SelectedNode) : null;
            string ustYol = agac.TopNode != null ? Yol(agac.TopNode) : null;

            List<AracAlaniDugumu> kok;
            try
            {
                // Null entries from the builder are dropped. Any exception is turned into a single
                // greyed error node, so the panel still draws.
                kok = sekme.Kurucu().Where(k => k != null).ToList();
            }
            catch (Exception ex)
            {
                kok = new List<AracAlaniDugumu> { new AracAlaniDugumu("Hata: " + ex.Message) { Hazir = false } };
            }

            TreeNode secilecek = null;
            TreeNode ustDugum = null;

            void Ekle(TreeNodeCollection hedef, AracAlaniDugumu tanim)
            {
                var dugum = new TreeNode(tanim.Metin)
                {
                    Name = tanim.Anahtar ?? tanim.Metin,
                    Tag = tanim,
                };
                Image simge = tanim.Uyari == null
                    ? (tanim.Simge ?? BosSimge)
                    : AracAlaniSimgeleri.Uyarili(tanim.Simge ?? BosSimge);
                string anahtar = SimgeAnahtari(simge);
                dugum.ImageKey = anahtar;
                dugum.SelectedImageKey = anahtar;

                if (!tanim.Hazir)
                {
                    // Henüz hazır olmayan düğümler soluk ve italik gösterilir
                    dugum.ForeColor = SystemColors.GrayText;
                    dugum.NodeFont = new Font(agac.Font, FontStyle.Italic);
                    dugum.ToolTipText = (tanim.Aciklama != null ? tanim.Aciklama + "\n" : "")
                        + "Bu özellik henüz eklenmedi.";
                }
                else
                {
                    dugum.ToolTipText = (tanim.Uyari != null ? "⚠ " + tanim.Uyari
                        + (tanim.Aciklama != null ? "\n" : "") : "") + tanim.Aciklama;
                    if (tanim.Kalin)
                        dugum.NodeFont = new Font(agac.Font, FontStyle.Bold);
                }
                // The node must be added before Yol runs; otherwise Parent is unset and the path
                // lacks its ancestors.
                hedef.Add(dugum);

                foreach (AracAlaniDugumu alt in tanim.Altlar)
                    Ekle(dugum.Nodes, alt);

                string yol = Yol(dugum);
                // A node's default Acik flag applies only on the very first build. After that, a
                // user's collapse is respected.
                if (acikYollar.Contains(yol) || (ilkKurulum && tanim.Acik))
                    dugum.Expand();
                if (yol == seciliYol)
                    secilecek = dugum;
                if (yol == ustYol)
                    ustDugum = dugum;
            }

            agac.BeginUpdate();
            try
            {
                // Clear and refill happen inside BeginUpdate/EndUpdate so the tree does not redraw
                // for each added node.
                agac.Nodes.Clear();
                foreach (AracAlaniDugumu kokDugum in kok)
                    Ekle(agac.Nodes, kokDugum);
            }
            finally { agac.EndUpdate(); }
            // Setting the selection restores the old node if its path still exists. Otherwise it
            // is null.
            agac.SelectedNode = secilecek;
            if (ustDugum != null)
                agac.TopNode = ustDugum;

            // Called explicitly so the list is also refilled, or cleared, when no node matches the
            // old selected path.
            ListeyiDoldur(sekme, secilecek?.Tag as AracAlaniDugumu);
        }

        private void AgacOlaylariniBagla(Sekme sekme)
        {
            TreeView agac = sekme.Agac;
            agac.AfterSelect += (s, e) => ListeyiDoldur(sekme, e.Node?.Tag as AracAlaniDugumu);

            // Çift tık yalnızca komutu çalıştırır — ağacı AÇIP KAPATMASIN. Bayrak fare basışında
            // kurulur, açma/kapama olayları bayrak kalkana kadar iptal edilir
            agac.MouseDown += (s, e) =>
            {
                TreeNode tiklanan = agac.GetNodeAt(e.Location);
                if (e.Button == MouseButtons.Right && tiklanan != null)
                    agac.SelectedNode = tiklanan;   // sağ tık menüsü geçerli düğümde açılsın
                // e.Clicks > 1 marks the second press of a double-click. Only nodes with a command
                // block expand/collapse, so plain folders still toggle on double-click.
                _ciftTikAcmayiEngelle = e.Clicks > 1
                    && (tiklanan?.Tag as AracAlaniDugumu)?.CiftTik != null;
            };
            agac.BeforeExpand += (s, e) => { if (_ciftTikAcmayiEngelle) e.Cancel = true; };
            agac.BeforeCollapse += (s, e) => { if (_ciftTikAcmayiEngelle) e.Cancel = true; };
            agac.NodeMouseDoubleClick += (s, e) =>
            {
                // Clearing the flag here re-enables normal expand/collapse after the command has
                // been dispatched.
                _ciftTikAcmayiEngelle = false;
                if (e.Button == MouseButtons.Left)
                    Calistir((e.Node.Tag as AracAlaniDugumu)?.CiftTik);
            };

            agac.KeyDown += (s, e) =>
            {
                // Enter seçili düğümün komutunu çalıştırır, F5 yeniler
                if (e.KeyCode == Keys.Return)
                {
                    var dugum = agac.SelectedNode?.Tag as AracAlaniDugumu;
                    if (dugum?.CiftTik != null)
                    {
                        Calistir(dugum.CiftTik);
                        // SuppressKeyPress stops the Enter key press from also reaching the tree
                        // after the command has been dispatched.
                        e.Handled = e.SuppressKeyPress = true;
                    }
                }
                if (e.KeyCode == Keys.F5) { Yenile(); e.Handled = true; }
            };

            agac.NodeMouseClick += (s, e) =>
            {
                if (e.Button != MouseButtons.Right
                    || !(e.Node.Tag is AracAlaniDugumu dugum)) return;
                var komutlar = (dugum.Menu?.Invoke() ?? Enumerable.Empty<AracAlaniKomutu>()).ToList();
                // A node with no menu of its own but with a command gets a bold "Aç" entry that
                // runs that command.
                if (komutlar.Count == 0 && dugum.CiftTik != null)
                    komutlar.Add(new AracAlaniKomutu("Aç", dugum.CiftTik) { Kalin = true });
                if (komutlar.Count > 0)
                    komutlar.Add(AracAlaniKomutu.Ayrac);
                // The empty action still refreshes, because Calistir always calls Yenile after
                // running an action.
                komutlar.Add(new AracAlaniKomutu("Yenile", () => { }));
                MenuGoster(komutlar, agac, e.Location);
            };
        }

        private void ListeOlaylariniBagla(Sekme sekme)
        {
            ListView liste = sekme.Liste;

            // Sanal liste: satırlar önbellekten istendiği anda üretilir
            liste.RetrieveVirtualItem += (s, e) =>
            {
                // In virtual mode the ListView asks for each visible row by index. A blank item is
                // returned whenever there are no columns or the index is past the rows.
                List<AracAlaniSutunu> ss = sekme.ListeDugumu?.Sutunlar;
                object satir = e.ItemIndex < sekme.Satirlar.Count ? sekme.Satirlar[e.ItemIndex] : null;
                if (ss == null || ss.Count == 0 || satir == null)
                {
                    e.Item = new ListViewItem("");
                    return;
                }
                var item = new ListViewItem(Hucre(ss[0], satir));
                for (int i = 1; i < ss.Count; i++)
                    item.SubItems.Add(Hucre(ss[i], satir));
                e.Item = item;
            };

            liste.ColumnClick += (s, e) =>
            {
                // Clicking the same column toggles the direction. A new column starts ascending;
                // for example, column 2 sorts ascending, then descending on the next click.
                if (sekme.SiralamaSutunu == e.Column)
                    sekme.Artan = !sekme.Artan;
                else
                {
                    sekme.SiralamaSutunu = e.Column;
                    sekme.Artan = true;
                }
                Sirala(sekme);
                liste.Invalidate();
            };
            // Çift tık seçili satırlarla düğümün satır eylemini çalıştırır
            liste.DoubleClick += (s, e) =>
            {
                List<object> secili = SeciliSatirlar(sekme);
                if (secili.Count > 0 && sekme.ListeDugumu?.SatirCiftTik != null)
                    Calistir(() => sekme.ListeDugumu.SatirCiftTik(secili));
            };

            liste.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.A && e.Control)
                {
                    // Each index is added one by one, so every row in VirtualListSize ends up
                    // selected.
                    for (int i = 0; i < liste.VirtualListSize; i++)
                        liste.SelectedIndices.Add(i);
                    e.Handled = true;
                }
                if (e.KeyCode == Keys.Return)
                {
                    List<object> secili = SeciliSatirlar(sekme);
                    if (secili.Count > 0 && sekme.ListeDugumu?.SatirCiftTik != null)
                        Calistir(() => sekme.ListeDugumu.SatirCiftTik(secili));
                    // Enter is marked handled even when no row action runs.
                    e.Handled = true;
                }
            };

            liste.MouseUp += (s, e) =>
            {
                if (e.Button != MouseButtons.Right || sekme.ListeDugumu?.SatirMenusu == null) return;
                List<object> secili = SeciliSatirlar(sekme);
                // Without a selected row no menu is shown, so the row menu always receives at
                // least one row.
                if (secili.Count == 0) return;
                MenuGoster(sekme.ListeDugumu.SatirMenusu(secili).ToList(), liste, e.Location);
            };
        }

        private static string Hucre(AracAlaniSutunu sutun, object satir)
        {
            // A failing or null column getter gives an empty cell instead of breaking list drawing
            // or sorting.
            try { return sutun.Deger(satir) ?? ""; }
            catch { return ""; }
        }

        /// <summary>Seçili sekmenin listesinde seçili satırlar.</summary>
        public List<object> SeciliSatirlar()
        {
            Sekme sekme = SeciliSekme();
            return sekme == null ? new List<object>() : SeciliSatirlar(sekme);
        }

        private static List<object> SeciliSatirlar(Sekme sekme)
        {
            var sonuc = new List<object>();
            foreach (int i in sekme.Liste.SelectedIndices)
                if (i < sekme.Satirlar.Count) sonuc.Add(sekme.Satirlar[i]);
            return sonuc;
        }

        private void ListeyiDoldur(Sekme sekme, AracAlaniDugumu dugum)
        {
            ListView liste = sekme.Liste;
            // Aynı tabloyu (aynı sütun başlıklarıyla) gösteriyorsak seçim ve sütun sırasını KORU
            bool ayniTablo = sekme.ListeDugumu != null && dugum != null
                && sekme.ListeDugumu.Sutunlar != null && dugum.Sutunlar != null
                && sekme.ListeDugumu.Sutunlar.Select(c => c.Baslik)
                       .SequenceEqual(dugum.Sutunlar.Select(c => c.Baslik));
            // Only the same column headers, in the same order, count as the same table. Selection
            // is carried over only for up to 1000 selected rows.
            HashSet<object> seciliSatirlar = ayniTablo && liste.SelectedIndices.Count <= 1000
                ? new HashSet<object>(SeciliSatirlar(sekme))
                : new HashSet<object>();

            sekme.ListeDugumu = dugum;
            var yeniSatirlar = new List<object>();
            string hata = null;
            if (dugum?.Sutunlar != null && dugum.Satirlar != null)
            {
                try
                {
                    // A null row sequence is treated as empty. If reading fails part-way, the rows
                    // read so far are dropped and the error is shown in the status bar.
                    foreach (object kalem in dugum.Satirlar() ?? new object[0])
                        yeniSatirlar.Add(kalem);
                }
                catch (Exception ex)
                {
                    yeniSatirlar.Clear();
                    hata = "Liste okunamadı: " + ex.Message;
                }
            }
            sekme.Satirlar = yeniSatirlar;

            liste.BeginUpdate();
            try
            {
                liste.SelectedIndices.Clear();
                // For a different table, columns are rebuilt and sorting is reset. For the same
                // table, the columns, their widths and the sort column are kept.
                if (!ayniTablo)
                {
                    sekme.SiralamaSutunu = -1;
                    liste.Columns.Clear();
                    if (dugum?.Sutunlar != null)
                        foreach (AracAlaniSutunu sutun in dugum.Sutunlar)
                            liste.Columns.Add(sutun.Baslik, sutun.Genislik,
                                sutun.SagaYasli ? HorizontalAlignment.Right : HorizontalAlignment.Left);
                }
                // Fresh rows come in source order, so the kept sort column is applied again before
                // the list size is set.
                Sirala(sekme);
                liste.VirtualListSize = sekme.Satirlar.Count;
                if (seciliSatirlar.Count > 0)
                    for (int i = 0; i < sekme.Satirlar.Count; i++)
                        if (seciliSatirlar.Contains(sekme.Satirlar[i]))
                            liste.SelectedIndices.Add(i);
                liste.Invalidate();
            }
            finally { liste.EndUpdate(); }

            // Status text priority is: read error, then no node, then a node that is not ready,
            // then the row count for tables, then the description or a double-click hint.
            if (hata != null) { sekme.ListeBilgisi.Text = hata; return; }
            if (dugum == null) { sekme.ListeBilgisi.Text = ""; return; }
            if (!dugum.Hazir)
            {
                sekme.ListeBilgisi.Text = dugum.Metin + ": bu özellik henüz eklenmedi.";
                return;
            }
            if (dugum.Sutunlar != null)
                sekme.ListeBilgisi.Text = yeniSatirlar.Count + " öğe"
                    + (dugum.SatirCiftTik != null && yeniSatirlar.Count > 0
                        ? "  —  çift tık: seç ve yakınlaş" : "");
            else
                sekme.ListeBilgisi.Text = dugum.Aciklama
                    ?? (dugum.CiftTik != null ? "Çalıştırmak için çift tıklayın." : "");
        }

        private static void Sirala(Sekme sekme)
        {
            List<AracAlaniSutunu> sutunlar = sekme.ListeDugumu?.Sutunlar;
            // Returns early when unsorted, or when the stored index no longer fits the current
            // columns.
            if (sekme.SiralamaSutunu < 0 || sutunlar == null
                || sekme.SiralamaSutunu >= sutunlar.Count) return;
            AracAlaniSutunu sutun = sutunlar[sekme.SiralamaSutunu];
            // Her hücre BİR KEZ çekilip sonra karşılaştırılır
            var sirali = sekme.Satirlar
                .Select(r => new KeyValuePair<object, string>(r, Hucre(sutun, r)))
                .ToList()
                .Select((k, i) => new { k, i })
                .ToList();
            sirali.Sort((x, y) =>
            {
                int k = Karsilastir(x.k.Value, y.k.Value);
                if (!sekme.Artan) k = -k;
                // List.Sort is not stable, so ties fall back to the original index and equal cells
                // keep their previous order.
                return k == 0 ? x.i.CompareTo(y.i) : k;     // kararlı sıralama
            });
            sekme.Satirlar = sirali.Select(x => x.k.Key).ToList();
        }

        internal static int Karsilastir(string a, string b)
        {
            // Parsing uses the invariant culture, so "1.5" is numeric but "1,5" is compared as
            // text.
            bool an = double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
            bool bn = double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out double y);
            if (an && bn) return x.CompareTo(y);
            // Numbers come before text. For example, "10" vs "9" compares 10 > 9, and "5" vs "abc"
            // gives -1 regardless of direction before inversion.
            if (an != bn) return an ? -1 : 1;       // sayılar her şeyden önce
            return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
        }

        private void MenuGoster(List<AracAlaniKomutu> komutlar, Control kontrol, Point yer)
        {
            _menu.Items.Clear();
            foreach (AracAlaniKomutu komut in komutlar)
            {
                // An entry with null Metin is a separator. It is skipped at the start of the menu
                // and after another separator.
                if (komut.Metin == null)
                {
                    if (_menu.Items.Count > 0
                        && !(_menu.Items[_menu.Items.Count - 1] is ToolStripSeparator))
                        _menu.Items.Add(new ToolStripSeparator());
                    continue;
                }
                var oge = new ToolStripMenuItem(komut.Metin)
                {
                    Enabled = komut.Etkin, Checked = komut.Isaretli == true,
                    ToolTipText = (komut as KomutSecenegi)?.Aciklama,
                };
                if (komut.Kalin)
                    oge.Font = new Font(oge.Font, FontStyle.Bold);
                oge.Click += (s, e) => Calistir(komut.Eylem);
                _menu.Items.Add(oge);
            }
            // A trailing separator is removed, and an empty menu is not shown at all.
            if (_menu.Items.Count > 0 && _menu.Items[_menu.Items.Count - 1] is ToolStripSeparator)
                _menu.Items.RemoveAt(_menu.Items.Count - 1);
            if (_menu.Items.Count > 0)
                _menu.Show(kontrol, yer);
        }

        private void Calistir(Action eylem)
        {
            if (eylem == null) return;
            // BeginInvoke defers the action until the current mouse or key handler has returned.
            // This requires the control's handle to exist.
            BeginInvoke((Action)(() =>
            {
                try { eylem(); }
                catch (Exception ex)
                {
                    MessageBox.Show(FindForm(), ex.Message, "Araç Alanı",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Runs even after a failed action, so the tree always shows the current state.
                Yenile();      // değişiklikleri ağaca yansıt
            }));
        }
    }
}
