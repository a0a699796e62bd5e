/*
 * Hosts a panel that either sits docked to one side of a main form with a splitter, or floats in
 * its own tool window that is created lazily and reused. Docking, floating and hiding all move the
 * same control between the two parents and track which one holds it in a flag. A left drag past
 * the system drag threshold on the docked header detaches the panel and hands the drag to the new
 * window. Releasing that window within the snap distance of the matching edge re-docks it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace XmlToValnetix.Arayuz
{
    /// <summary>
    /// Ana pencerenin sağ veya sol kenarına yapışan panel. Başlığından sürüklenerek ayrı bir yüzen pencereye
    /// taşınabilir. Yüzen pencere ana pencerenin o kenarına yaklaştırılıp bırakıldığında panel yeniden yapışır.
    /// </summary>
    public sealed class YuzenPanel
    {
        /// <summary>Pencerenin kenarına bu kadar piksel yaklaşıldığında yapışma gerçekleşir.</summary>
        private const int YapismaMesafesi = 40;

        private readonly Form _ana;
        private readonly Control _panel;
        private readonly Control _baslik;           // yalnızca yapışık haldeyken görünür; sürüklenince ayırma başlar
        private readonly string _pencereBasligi;
        private readonly DockStyle _kenar;
        /// <summary>
        /// Called on every dock to get the child index where the panel and splitter go among the
        /// main form's controls.
        /// </summary>
        private readonly Func<int> _yerlesimSirasi;
        private readonly Splitter _ayirici;

        private Form _pencere;
        /// <summary>
        /// True while the main form is the panel's parent; starts false, so the first Goster call
        /// docks rather than floats.
        /// </summary>
        private bool _yapisik;
        /// <summary>Yapışmadan önce panelin aldığı genişlik; yapışınca bu geri yüklenir.</summary>
        private int _genislik;
        private Point _basilanYer;
        private bool _basili;

        public YuzenPanel(Form ana, Control panel, Control baslik, string pencereBasligi,
                          DockStyle kenar, Func<int> yerlesimSirasi)
        {
            _ana = ana;
            _panel = panel;
            _baslik = baslik;
            _pencereBasligi = pencereBasligi;
            _kenar = kenar;
            _yerlesimSirasi = yerlesimSirasi;
            // Floors the remembered width at 200 so a panel that has not been laid out yet still
            // docks at a usable width.
            _genislik = Math.Max(200, panel.Width);

            _ayirici = new Splitter
            {
                Dock = kenar,
                Width = 4,
                MinSize = 160,
                MinExtra = 200,
                Visible = false
            };

            if (_baslik != null)
            {
                _baslik.Cursor = Cursors.SizeAll;
                _baslik.MouseDown += (s, e) =>
                {
                    _basili = e.Button == MouseButtons.Left;
                    _basilanYer = e.Location;
                };
                _baslik.MouseUp += (s, e) => _basili = false;
                _baslik.MouseMove += (s, e) =>
                {
                    // Only a docked panel detaches; once floating, the tool window's own caption
                    // handles moving.
                    if (!_basili || !_yapisik) return;
                    var surukleme = SystemInformation.DragSize;
                    if (Math.Abs(e.X - _basilanYer.X) < surukleme.Width
                        && Math.Abs(e.Y - _basilanYer.Y) < surukleme.Height) return;
                    // Clearing the pressed flag first makes a single press detach at most once,
                    // even if more move events arrive.
                    _basili = false;
                    SurukleyerekAyir(_basilanYer);
                };
            }
        }

        public bool Acik
        {
            // Reports the visibility of whichever parent currently holds the panel; with no window
            // yet, the floating case reads false.
            get => _yapisik ? _panel.Visible : _pencere?.Visible ?? false;
        }

        public event EventHandler Kapandi;

        public void Goster()
        {
            // With no window ever created there is nowhere to float, so showing falls back to
            // docking.
            if (_yapisik || _pencere == null) Yapistir();
            else
            {
                // Reattaches the panel if it is not currently inside the window, then shows the
                // window owned by the main form.
                if (_panel.Parent != _pencere) PencereyeTasi();
                if (!_pencere.Visible) _pencere.Show(_ana);
                _pencere.Activate();
            }
        }

        public void Kapat()
        {
            if (_yapisik)
            {
                _panel.Visible = false;
                _ayirici.Visible = false;
            }
            else _pencere?.Hide();
            // Raised on every call, whether the panel was docked or floating.
            Kapandi?.Invoke(this, EventArgs.Empty);
        }

        public void AcKapat()
        {
            if (Acik) Kapat();
            else Goster();
        }

        /// <summary>Paneli ayırıcısıyla birlikte ana pencerenin kenarına, yerleşim sırasındaki yerine yapıştırır.</summary>
        public void Yapistir()
        {
            _ana.SuspendLayout();
            _pencere?.Hide();
            _panel.Parent = _ana;
            _panel.Dock = _kenar;
            _panel.Width = _genislik;
            if (_baslik != null) _baslik.Visible = true;
            _panel.Visible = true;
            _ayirici.Parent = _ana;
            _ayirici.Visible = true;
            int sira = _yerlesimSirasi();
            // Setting the splitter to the same index afterwards pushes the panel one place higher;
            // WinForms docks higher indices first, so the panel reaches the edge and the splitter
            // lies just inside it.
            _ana.Controls.SetChildIndex(_panel, sira);
            _ana.Controls.SetChildIndex(_ayirici, sira);
            _yapisik = true;
            _ana.ResumeLayout(true);
        }

        private Form PencereyiAl()
        {
            // Reuses the existing window unless it has been disposed. Example: remembered width
            // 250 and a 900-pixel client height give 280 by 700; at 440 the height floors at 320.
            if (_pencere != null && !_pencere.IsDisposed) return _pencere;
            var ekran = _ana.RectangleToScreen(_ana.ClientRectangle);
            var pencere = new Form
            {
                Text = _pencereBasligi,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                MinimumSize = new Size(200, 240),
                Size = new Size(Math.Max(280, _genislik + 16),
                                Math.Min(700, Math.Max(320, ekran.Height - 200))),
                Location = new Point(ekran.Left + 80, ekran.Top + 140)
            };
            OlcekliForm.EkranDegisincePencereyiOlcekleme(pencere);
            pencere.FormClosing += (s, e) =>
            {
                // A user close is turned into a hide through Kapat so the window and panel
                // survive; other close reasons are left alone.
                if (e.CloseReason != CloseReason.UserClosing) return;
                e.Cancel = true;
                Kapat();
            };

            /* Pencere sürüklenirken yapışma bölgesindeyse yarı saydam görünür; sürükleme bittiğinde
               (ResizeEnd) hâlâ bölgedeyse panel yeniden ana pencereye yapışır. */
            pencere.Move += (s, e) =>
                pencere.Opacity = pencere.Visible && YapismaBolgesinde(pencere) ? 0.6 : 1.0;
            pencere.ResizeEnd += (s, e) =>
            {
                pencere.Opacity = 1.0;
                // ResizeEnd also fires when a move ends, which is when the snap check runs.
                if (YapismaBolgesinde(pencere)) Yapistir();
            };

            _pencere = pencere;
            return pencere;
        }

        private bool YapismaBolgesinde(Form pencere)
        {
            var ekran = _ana.RectangleToScreen(_ana.ClientRectangle);
            // Example: right docking with the client's right edge at screen x 1500; a window
            // ending at 1530 is 30 pixels away, within 40, so it is at the edge.
            bool kenarda = _kenar == DockStyle.Right
                ? Math.Abs(pencere.Right - ekran.Right) <= YapismaMesafesi
                : Math.Abs(pencere.Left - ekran.Left) <= YapismaMesafesi;
            // The window must also overlap the client area vertically; near the edge but wholly
            // above or below does not count.
            bool boyda = pencere.Bottom > ekran.Top && pencere.Top < ekran.Bottom;
            return kenarda && boyda;
        }

        /// <summary>
        /// Paneli yüzen pencereye taşır; panel yapışıkken aldığı genişlik bir sonraki yapışma için saklanır.
        /// </summary>
        private void PencereyeTasi()
        {
            _ana.SuspendLayout();
            // Saves the width only when coming from the docked state, so a floating-to-floating
            // move keeps the earlier width.
            if (_panel.Parent == _ana) _genislik = _panel.Width;
            if (_baslik != null) _baslik.Visible = false;
            _ayirici.Visible = false;
            _panel.Parent = PencereyiAl();
            _panel.Dock = DockStyle.Fill;
            _panel.Visible = true;
            _yapisik = false;
            _ana.ResumeLayout(true);
        }

        /// <summary>
        /// Yapışık panelin başlığı sürüklenince çağrılır: yüzen pencereyi imlecin altına getirir, paneli ona taşır
        /// ve sürüklemeyi pencerenin başlık çubuğu üzerinden sürdürür.
        /// </summary>
        private void SurukleyerekAyir(Point basilanYer)
        {
            var imleç = Cursor.Position;
            int gen = _panel.Width, yuk = _panel.Height;
            var pencere = PencereyiAl();
            pencere.Size = new Size(Math.Max(pencere.MinimumSize.Width, gen + 16),
                                    Math.Max(pencere.MinimumSize.Height, Math.Min(yuk, 700)));
            int baslikYuk = SystemInformation.ToolWindowCaptionHeight;
            // Keeps the grabbed point under the cursor. Example: width 280 pressed at x 50 gives
            // left = cursor − 50; pressed at 260 it is capped at 240, keeping the cursor 40 pixels
            // from the right edge.
            pencere.Location = new Point(imleç.X - Math.Min(basilanYer.X, pencere.Width - YapismaMesafesi),
                                         imleç.Y - baslikYuk / 2);
            PencereyeTasi();
            if (!pencere.Visible) pencere.Show(_ana);
            // Releases the header's mouse capture so the window can take over the button that is
            // still held down.
            ReleaseCapture();
            _baslik.Capture = false;
            // Posts a button-down on the window's caption so the ongoing drag continues as a
            // window move.
            SendMessage(pencere.Handle, 0x00A1, (IntPtr)2, IntPtr.Zero);   /* HT_CAPTION */
        }

        [DllImport("user32.dll")] private static extern bool ReleaseCapture();
        [DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr hWnd, int msg,
                                                                          IntPtr wParam, IntPtr lParam);
    }
}
