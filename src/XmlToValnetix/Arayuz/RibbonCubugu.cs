/*
 * Shows menu-strip commands as a ribbon: a header strip with an application button, quick-access
 * buttons and tab captions, above a body panel that shows the active tab's groups. Tabs are
 * created through SekmeEkle or BaglamsalSekmeEkle. Each tab's content panel lives inside _govde,
 * and SekmeSec makes exactly one of them visible. A 400 ms timer raises DurumDenetleniyor and then
 * has the buttons refresh their own state. Menus are copied on demand from the source
 * ToolStripMenuItem trees, and clicks on a copy are forwarded to the source item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace XmlToValnetix.Arayuz
{
    /// <summary>MenuStrip komutlarını katlanabilir ribbon görünümünde sunar.</summary>
    [DesignerCategory("Code")]
    public class RibbonCubugu : Panel
    {
        public const int BaslikYuksekligi = 26;
        public const int GovdeYuksekligi = 94;

        internal static readonly Color GovdeRengi = Color.FromArgb(245, 246, 247);
        internal static readonly Color BaslikRengi = Color.FromArgb(225, 229, 234);
        internal static readonly Color CizgiRengi = Color.FromArgb(210, 213, 218);
        internal static readonly Color UzerindeRengi = Color.FromArgb(229, 241, 251);
        internal static readonly Color UzerindeCerceve = Color.FromArgb(160, 200, 235);
        internal static readonly Color BasiliRengi = Color.FromArgb(204, 228, 247);
        internal static readonly Color BasiliCerceve = Color.FromArgb(98, 162, 228);
        internal static readonly Color BaglamsalRengi = Color.FromArgb(0, 128, 96);
        internal static readonly Font Yazi = new Font("Segoe UI", 8.25f);

        /// <summary>
        /// Looked up by name on a non-public member, so it can be null; AcilisiTetikle then does
        /// nothing.
        /// </summary>
        private static readonly MethodInfo AcilisOlayi =
            typeof(ToolStripDropDownItem).GetMethod("OnDropDownShow",
                BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly Panel _baslik = new Panel { Dock = DockStyle.Top, Height = BaslikYuksekligi, BackColor = BaslikRengi };
        private readonly SekmeBasliklari _basliklar;
        /// <summary>
        /// Holds the application button and quick-access buttons on the left of the header.
        /// </summary>
        private readonly FlowLayoutPanel _sol = new FlowLayoutPanel
        {
            Dock = DockStyle.Left, AutoSize = true, WrapContents = false,
            Padding = new Padding(2, 1, 6, 0), BackColor = BaslikRengi
        };
        private readonly Panel _govde = new Panel { Dock = DockStyle.Fill, BackColor = GovdeRengi };
        private readonly List<RibbonSekmesi> _sekmeler = new List<RibbonSekmesi>();
        /// <summary>
        /// _baglamsalOncesi remembers the last non-contextual tab that was active, so closing the
        /// contextual tab can return to it.
        /// </summary>
        private RibbonSekmesi _aktif, _baglamsal, _baglamsalOncesi;
        /// <summary>
        /// Drives the periodic state refresh wired up in the constructor.
        /// </summary>
        private readonly Timer _durumZamanlayici = new Timer { Interval = 400 };
        internal readonly ToolTip IpucuKutusu = new ToolTip { InitialDelay = 500, ReshowDelay = 100 };
        private bool _daraltilmis;

        public event Action KomutCalisti;
        public event Action DurumDenetleniyor;

        public RibbonCubugu()
        {
            Dock = DockStyle.Top;
            Height = BaslikYuksekligi + GovdeYuksekligi;
            BackColor = GovdeRengi;
            DoubleBuffered = true;

            _basliklar = new SekmeBasliklari(this) { Dock = DockStyle.Fill };
            _baslik.Controls.Add(_basliklar);
            // Added after the caption control, so it claims the left edge first and the captions
            // fill what remains.
            _baslik.Controls.Add(_sol);
            Controls.Add(_govde);   // dock sırası önemli: gövde boşluğu doldursun
            Controls.Add(_baslik);

            _govde.Paint += (s, e) =>
            {
                using (var kalem = new Pen(CizgiRengi))
                    e.Graphics.DrawLine(kalem, 0, _govde.Height - 1, _govde.Width, _govde.Height - 1);
            };

            _durumZamanlayici.Tick += (s, e) =>
            {
                DurumDenetleniyor?.Invoke();
                // When collapsed the body is hidden, so the active tab's buttons are not
                // refreshed. The left strip is still refreshed; OfType skips the application
                // button because it is not a RibbonDugmesi.
                if (_aktif != null && !_daraltilmis)
                    foreach (var d in _aktif.Dugmeler()) d.DurumuDenetle();
                foreach (var d in _sol.Controls.OfType<RibbonDugmesi>()) d.DurumuDenetle();
            };
            _durumZamanlayici.Start();
            Disposed += (s, e) => _durumZamanlayici.Dispose();
        }

        public IReadOnlyList<RibbonSekmesi> Sekmeler => _sekmeler;
        public RibbonSekmesi AktifSekme => _aktif;

        public bool Daraltilmis
        {
            get => _daraltilmis;
            // Collapsing leaves only the 26 px header; expanding restores 26 + 94 = 120 px. The
            // captions are repainted because the active tab is drawn differently when collapsed.
            set { _daraltilmis = value; _govde.Visible = !value; Height = BaslikYuksekligi + (value ? 0 : GovdeYuksekligi); _basliklar.Invalidate(); }
        }

        internal void KomutCalistiBildir()
        {
            KomutCalisti?.Invoke();
            // Deferred with BeginInvoke so the active tab is refreshed after the command's current
            // message handling has finished.
            BeginInvoke(new Action(() => _aktif?.Yenile()));
        }

        // ------------------------------------------------------------- oluşturma API'si

        /// <summary>Menü şeridinin soluna uygulama menüsü düğmesi.</summary>
        public void UygulamaDugmesiEkle(string metin, ToolStripMenuItem menu)
        {
            _sol.Controls.Add(new UygulamaDugmesi(this, metin, menu));
        }

        public void HizliErisimEkle(string ipucu, ToolStripMenuItem kaynak)
        {
            if (kaynak == null) return;
            var dugme = new RibbonDugmesi(this, ipucu, RibbonSimgeleri.Al(ipucu, 16), DugmeBoyu.Simge)
            {
                Kaynak = kaynak, Margin = new Padding(1, 1, 1, 0)
            };
            _sol.Controls.Add(dugme);
        }

        public RibbonSekmesi SekmeEkle(string ad)
        {
            var sekme = new RibbonSekmesi(this, ad);
            _sekmeler.Add(sekme);
            sekme.Icerik.Visible = false;
            _govde.Controls.Add(sekme.Icerik);
            // The first tab added becomes the active tab.
            if (_aktif == null) SekmeSec(sekme);
            _basliklar.Invalidate();
            return sekme;
        }

        public void SekmeSec(RibbonSekmesi sekme)
        {
            // Hides the previous panel so only one tab's content is visible in the body.
            if (_aktif != null) _aktif.Icerik.Visible = false;
            _aktif = sekme;
            // Refreshed before it is shown, so its buttons already reflect the current state when
            // it appears.
            sekme.Yenile();
            sekme.Icerik.Visible = true;
            _basliklar.Invalidate();
        }

        // ------------------------------------------------------------- bağlamsal sekmeler

        /// <summary>Bağlama bağlı sekme; tekrar çağrılırsa öncekinin yerine geçer.</summary>
        public RibbonSekmesi BaglamsalSekmeEkle(string ad)
        {
            // Only a non-contextual tab is remembered, so replacing one contextual tab with
            // another keeps the original return target.
            if (_aktif != null && !_aktif.Baglamsal) _baglamsalOncesi = _aktif;
            BaglamsalSekmeyiKaldir();
            _baglamsal = new RibbonSekmesi(this, ad) { Baglamsal = true };
            _baglamsal.Icerik.Visible = false;
            _sekmeler.Add(_baglamsal);
            _govde.Controls.Add(_baglamsal.Icerik);
            // _aktif is null here only if the removed contextual tab was active. In that case the
            // new tab takes its place; otherwise the user stays on the current tab.
            if (_aktif == null) SekmeSec(_baglamsal);
            _basliklar.Invalidate();
            return _baglamsal;
        }

        public void BaglamsalSekmeyiKapat()
        {
            if (_baglamsal == null) return;
            BaglamsalSekmeyiKaldir();
            // The fallback runs only if the contextual tab was the active one. It goes back to the
            // remembered tab, or to the first tab if nothing was remembered.
            if (_aktif == null) SekmeSec(_baglamsalOncesi ?? _sekmeler[0]);
            _baglamsalOncesi = null;
            _basliklar.Invalidate();
        }

        private void BaglamsalSekmeyiKaldir()
        {
            var eski = _baglamsal;
            if (eski == null) return;
            _baglamsal = null;
            if (_aktif == eski) _aktif = null;
            _sekmeler.Remove(eski);
            _govde.Controls.Remove(eski.Icerik);
            // Clears the tooltips registered for the removed buttons on the shared ToolTip.
            foreach (var d in eski.Dugmeler()) IpucuKutusu.SetToolTip(d, null);
            // Panel hâlâ olay yığınındayken dispose edilmesin diye asenkron
            if (IsHandleCreated) BeginInvoke(new Action(eski.Icerik.Dispose));
            else eski.Icerik.Dispose();
        }

        /// <summary>MenuStrip alt menülerini tembel tutuyor; Opening'i el ile tetikle.</summary>
        internal static void AcilisiTetikle(ToolStripMenuItem menu)
        {
            // A TargetInvocationException from an opening handler is swallowed, so one failing
            // handler does not stop the menu from being copied or the tab from refreshing.
            try { AcilisOlayi?.Invoke(menu, new object[] { EventArgs.Empty }); }
            catch (TargetInvocationException) { }
        }

        // ------------------------------------------------------------- menü kopyası (ortak)

        /// <summary>Kaynak menünün öğelerinden açılır menü kopyası oluşturur.</summary>
        internal ContextMenuStrip MenuKopyasi(ToolStripMenuItem kaynak)
        {
            // A fresh copy is built for each call, so it reflects the source menu's state at that
            // moment.
            var menu = new ContextMenuStrip
            {
                ShowImageMargin = true,
                ShowCheckMargin = kaynak.DropDownItems.OfType<ToolStripMenuItem>().Any(m => m.CheckOnClick || m.Checked),
            };
            MenuOgeleriniKopyala(kaynak, menu.Items);
            // Disposal is posted rather than done inside the Closed handler, so the strip is not
            // disposed while its own event is still running.
            menu.Closed += (s, e) => BeginInvoke(new Action(menu.Dispose));
            return menu;
        }

        private void MenuOgeleriniKopyala(ToolStripMenuItem kaynak, ToolStripItemCollection hedef)
        {
            // Triggers the source's opening handlers first, so lazily filled or state-dependent
            // items exist and are current before they are read.
            AcilisiTetikle(kaynak);
            foreach (var oge in kaynak.DropDownItems)
            {
                if (oge is ToolStripSeparator)
                {
                    hedef.Add(new ToolStripSeparator());
                    continue;
                }

                // Items that are not menu items, or that are not Available, are left out of the
                // copy.
                if (!(oge is ToolStripMenuItem m) || !m.Available) continue;
                var kopya = new ToolStripMenuItem(m.Text, m.Image ?? RibbonSimgeleri.Al(m.Text, 16))
                {
                    Checked = m.Checked,
                    Enabled = m.Enabled,
                    ShortcutKeyDisplayString = m.ShortcutKeyDisplayString
                        ?? (m.ShortcutKeys != Keys.None ? new KeysConverter().ConvertToString(m.ShortcutKeys) : null),
                    ToolTipText = m.ToolTipText,
                };
                // Submenus are copied recursively. Only leaf items get a click handler, which runs
                // the source item's click and then notifies the ribbon.
                if (m.DropDownItems.Count > 0)
                    MenuOgeleriniKopyala(m, kopya.DropDownItems);
                else
                    kopya.Click += (s, e) => { m.PerformClick(); KomutCalistiBildir(); };
                hedef.Add(kopya);
            }
        }

        // ============================================================= sekme başlıkları

        private sealed class SekmeBasliklari : Control
        {
            /// <summary>
            /// Caption strip that draws tab captions and handles hover, tab selection and
            /// collapsing by double-click.
            /// </summary>
            private readonly RibbonCubugu _ribbon;
            private int _uzerinde = -1;

            public SekmeBasliklari(RibbonCubugu ribbon)
            {
                _ribbon = ribbon;
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                         ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                BackColor = BaslikRengi;
            }

            /// <summary>
            /// Computes one caption box per tab, in the same order as _sekmeler, so list indexes
            /// match tab indexes. Each width is the ceiling of the measured text width plus 18,
            /// with a 1 px gap between boxes. For example, a caption measuring 40.2 px gets width
            /// 59, and the next box starts at x = 4 + 59 + 1 = 64.
            /// </summary>
            private List<Rectangle> Kutular(Graphics g)
            {
                var liste = new List<Rectangle>();
                int x = 4;
                foreach (var sekme in _ribbon._sekmeler)
                {
                    int w = (int)Math.Ceiling(g.MeasureString(sekme.Ad, Yazi).Width) + 18;
                    liste.Add(new Rectangle(x, 3, w, Height - 3));
                    x += w + 1;
                }
                return liste;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                var kutular = Kutular(e.Graphics);
                using (var cizgi = new Pen(CizgiRengi))
                {
                    e.Graphics.DrawLine(cizgi, 0, Height - 1, Width, Height - 1);
                    for (int i = 0; i < kutular.Count; i++)
                    {
                        var k = kutular[i];
                        // A tab is drawn as active only while the ribbon is expanded.
                        bool aktif = _ribbon._sekmeler[i] == _ribbon._aktif && !_ribbon._daraltilmis;
                        if (aktif)
                        {
                            using (var f = new SolidBrush(GovdeRengi))
                                e.Graphics.FillRectangle(f, k.X, k.Y, k.Width, k.Height);
                            // Outlined on three sides with the bottom left open, so the tab
                            // visually joins the body below it.
                            e.Graphics.DrawLines(cizgi, new[]
                            {
                                new Point(k.X, k.Bottom), new Point(k.X, k.Y),
                                new Point(k.Right, k.Y), new Point(k.Right, k.Bottom)
                            });
                        }
                        else if (i == _uzerinde)
                        {
                            using (var f = new SolidBrush(Color.FromArgb(236, 239, 243)))
                                e.Graphics.FillRectangle(f, k.X, k.Y, k.Width, k.Height - 1);
                        }
                        bool baglamsal = _ribbon._sekmeler[i].Baglamsal;
                        // A contextual tab gets a 3 px colored band across its top and colored
                        // caption text.
                        if (baglamsal)
                            using (var f = new SolidBrush(BaglamsalRengi))
                                e.Graphics.FillRectangle(f, k.X, k.Y, k.Width + 1, 3);
                        TextRenderer.DrawText(e.Graphics, _ribbon._sekmeler[i].Ad, Yazi, k,
                            baglamsal ? BaglamsalRengi : (aktif ? Color.FromArgb(0, 84, 166) : Color.FromArgb(50, 50, 50)),
                            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    }
                }
            }

            private int Bul(Point p)
            {
                // Measures with a temporary Graphics because there is no paint event here. Returns
                // -1 when the point is over no caption.
                using (var g = CreateGraphics()) return Kutular(g).FindIndex(r => r.Contains(p));
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                int i = Bul(e.Location);
                if (i != _uzerinde) { _uzerinde = i; Invalidate(); }
            }

            protected override void OnMouseLeave(EventArgs e) { _uzerinde = -1; Invalidate(); }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                int i = Bul(e.Location);
                if (i < 0 || e.Button != MouseButtons.Left) return;
                // A double-click toggles collapse instead of selecting.
                if (e.Clicks == 2) { _ribbon.Daraltilmis = !_ribbon.Daraltilmis; return; }
                // A single click on a collapsed ribbon expands it and then selects the tab.
                if (_ribbon._daraltilmis) _ribbon.Daraltilmis = false;
                _ribbon.SekmeSec(_ribbon._sekmeler[i]);
            }
        }

        // ============================================================= uygulama düğmesi

        private sealed class UygulamaDugmesi : Control
        {
            private readonly RibbonCubugu _ribbon;
            private readonly ToolStripMenuItem _menu;
            private bool _uzerinde;

            public UygulamaDugmesi(RibbonCubugu ribbon, string metin, ToolStripMenuItem menu)
            {
                _ribbon = ribbon;
                _menu = menu;
                Text = metin;
                Size = new Size(64, 24);
                Margin = new Padding(0, 0, 6, 0);
                Cursor = Cursors.Hand;
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                         ControlStyles.OptimizedDoubleBuffer, true);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                using (var f = new SolidBrush(_uzerinde ? Color.FromArgb(25, 110, 200) : Color.FromArgb(0, 90, 170)))
                    e.Graphics.FillRectangle(f, ClientRectangle);
                using (var yazi = new Font(RibbonCubugu.Yazi, FontStyle.Bold))
                    TextRenderer.DrawText(e.Graphics, Text, yazi, ClientRectangle, Color.White,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }

            protected override void OnMouseEnter(EventArgs e) { _uzerinde = true; Invalidate(); }
            protected override void OnMouseLeave(EventArgs e) { _uzerinde = false; Invalidate(); }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                    _ribbon.MenuKopyasi(_menu).Show(this, new Point(0, Height));
            }
        }
    }
}
