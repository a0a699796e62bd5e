/*
 * Adds four behaviours to the CizimEkrani form: finishing a KilavuzNesnesi from the clicked points
 * and a multi-line text, drawing a red preview of the measurement command in progress, moving the
 * properties panel between a docked place on the form and a separate tool window, and opening the
 * right-click menu. The preview reads _komutNoktalari and the cursor on every paint, while
 * KilavuzuTamamla copies those points before ending the command. The panel code keeps
 * _ozellikYapisik as its single docked/floating flag. Each move between modes goes through
 * PaneliPencereyeTasi or OzellikleriYapistir, and both of them update that flag and the panel's
 * parent together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix
{
    partial class CizimEkrani
    {
        #region Kılavuz çizgi

        private void KilavuzuTamamla()
        {
            // New two-element arrays are taken before KomutuBitir runs, so whatever that call does
            // to _komutNoktalari cannot change the points given to the new object.
            var noktalar = _komutNoktalari.Select(k => new[] { k[0], k[1] }).ToList();
            KomutuBitir();

            // The command has already ended here, so with fewer than two points it shows a hint
            // and adds nothing.
            if (noktalar.Count < 2)
            {
                KomutIpucu("Kılavuz Çizgi: en az iki nokta (ok ucu ve bir köşe) gerekir.");
                return;
            }

            // If the dialog is cancelled, nothing is added, even though the points were collected.
            if (!KilavuzYazisiSor(out var metin))
            {
                return;
            }

            var kilavuz = new XmlToValnetix.Cizim.KilavuzNesnesi { Metin = metin, Stil = cizimPaneli1.AktifOlcuStili };
            kilavuz.Koseler.AddRange(noktalar);
            // The object is added without selecting it, so the user can start another one at once.
            Ekle(new List<XmlToValnetix.Cizim.CizimNesnesi> { kilavuz }, sec: false);
            KomutIpucu("Kılavuz çizgi eklendi. Yeni kılavuz için Boşluk.");
        }

        /// <summary>Kılavuz yazısının alındığı küçük, çok satırlı pencere.</summary>
        private bool KilavuzYazisiSor(out string metin)
        {
            metin = null;
            // The using block disposes the dialog and its controls when the method returns,
            // whichever path it takes.
            using (var dlg = new OlcekliForm
            {
                Text = "Kılavuz Çizgi Yazısı",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(380, 170),
            })
            {
                dlg.Controls.Add(new Label { Text = "Açıklama (birden çok satır olabilir; boş bırakılabilir):", Location = new Point(12, 10), AutoSize = true });
                // The box is pre-filled with the last accepted text, so repeated guides can reuse
                // it.
                var kutu = new TextBox
                {
                    Text = _sonKilavuzYazisi,
                    Multiline = true,
                    AcceptsReturn = true,
                    ScrollBars = ScrollBars.Vertical,
                    Location = new Point(12, 30),
                    Size = new Size(356, 92),
                };
                var tamam = new Button { Text = "Tamam", Location = new Point(212, 132), Size = new Size(75, 26), DialogResult = DialogResult.OK };
                var iptal = new Button { Text = "İptal", Location = new Point(293, 132), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };

                // Çok satırlı kutuda Enter yeni satır açar; Ctrl+Enter pencereyi onaylar.
                kutu.KeyDown += (s, e) =>
                {
                    if (e.Control && e.KeyCode == Keys.Return)
                    {
                        // Setting DialogResult on a modal form closes it as OK. SuppressKeyPress
                        // stops the Enter from also adding a newline to the text.
                        dlg.DialogResult = DialogResult.OK;
                        e.SuppressKeyPress = true;
                    }
                };

                dlg.Controls.AddRange(new Control[] { kutu, tamam, iptal });
                // Only a CancelButton is set, with no AcceptButton, so Esc cancels while plain
                // Enter stays in the text box.
                dlg.CancelButton = iptal;
                // The previous text is selected when the dialog appears, so typing replaces it.
                dlg.Shown += (s, e) => kutu.SelectAll();

                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }

                // TrimEnd drops trailing spaces and line breaks. An empty result still counts as
                // accepted and becomes the next default.
                metin = kutu.Text.TrimEnd();
                _sonKilavuzYazisi = metin;
                return true;
            }
        }

        #endregion

        #region Komut önizlemesi

        /// <summary>Henüz yerleştirilmemiş ölçü için, imlece kadar olan durumu kırmızı çizgiyle gösterir.</summary>
        private void OlcuOnizlemesiCiz(Graphics grafik)
        {
            int w = cizimPaneli1.Width, h = cizimPaneli1.Height;
            // The cursor is rounded to whole pixels and then converted to world coordinates, so
            // the preview's last point follows the mouse.
            var eskiYerde = System.Drawing.Point.Round(cizimPaneli1.EtkinFareEkranNoktasi);
            cizimPaneli1.Gorunum.EkrandanDunyayaHassas(eskiYerde, w, h, out double dx, out double dy);

            // Guide preview: the committed corners plus the cursor, drawn in Firebrick with
            // placeholder text. Nothing is drawn before the first click.
            if (_duzenKomutu == DuzenKomutu.Kilavuz)
            {
                // Kılavuzun son köşesi imlecin bulunduğu yerdir.
                if (_komutNoktalari.Count == 0)
                {
                    return;
                }
                var kilavuz = new XmlToValnetix.Cizim.KilavuzNesnesi { Stil = cizimPaneli1.AktifOlcuStili, OzelRenk = Color.Firebrick, Metin = "..." };
                kilavuz.Koseler.AddRange(_komutNoktalari.Select(k => new[] { k[0], k[1] }));
                kilavuz.Koseler.Add(new[] { dx, dy });
                kilavuz.Ciz(grafik, cizimPaneli1.Gorunum, w, h);
                return;
            }

            // Points needed before a full preview object can be built: 3 for angular, 1 for radius
            // or diameter, and 2 for every other command. For example, an angular command with 2
            // clicks falls through to the dashed sketch below.
            int gerekli = _duzenKomutu == DuzenKomutu.OlcuAcisal ? 3 : (_duzenKomutu == DuzenKomutu.OlcuYaricap || _duzenKomutu == DuzenKomutu.OlcuCap ? 1 : 2);
            if (_komutNoktalari.Count >= gerekli)
            {
                var onizleme = OlcuOlustur(dx, dy);
                // OlcuOlustur may return null, and then nothing is drawn.
                if (onizleme != null)
                {
                    onizleme.OzelRenk = Color.Firebrick;
                    onizleme.Ciz(grafik, cizimPaneli1.Gorunum, w, h);
                }
                return;
            }

            if (_komutNoktalari.Count == 0)
            {
                return;
            }

            // Fallback with too few points: a dashed sketch in screen pixels, with a 6×6 square
            // centred on each clicked point.
            var nokta = _komutNoktalari.Select(p => cizimPaneli1.Gorunum.DunyadanEkrana(p[0], p[1], w, h)).ToList();
            using (var kalem = new Pen(Color.Firebrick, 1.2f) { DashStyle = DashStyle.Dash })
            {
                if (_duzenKomutu == DuzenKomutu.OlcuAcisal)
                {
                    // Angular measurement uses the first point as the vertex, so each later point
                    // and the cursor get a line from it.
                    for (int i = 1; i < nokta.Count; i++)
                    {
                        grafik.DrawLine(kalem, nokta[0], nokta[i]);
                    }
                    grafik.DrawLine(kalem, nokta[0], eskiYerde);
                }
                else
                {
                    grafik.DrawLine(kalem, nokta[nokta.Count - 1], eskiYerde);
                }
                foreach (var p in nokta)
                {
                    grafik.DrawRectangle(kalem, p.X - 3f, p.Y - 3f, 6f, 6f);
                }
            }
        }

        #endregion

        #region Özellikleri ayrı pencerede tutma

        private void OzellikleriKur()
        {
            // The docked width is saved before anything changes, so floating window sizes and
            // later re-docking can use it.
            _ozellikGenisligi = ozelliklerPaneli.Width;

            // The panel starts hidden and is opened through OzellikleriGoster.
            ozelliklerPaneli.Visible = false;

            var kapat = new Label
            {
                Text = "✕",
                Dock = DockStyle.Right,
                Width = 24,
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.Hand,
                Font = new Font("Segoe UI", 9f),
            };
            new ToolTip().SetToolTip(kapat, "Özellikleri kapat");
            kapat.Click += (s, e) => OzellikleriKapat();
            kapat.MouseEnter += (s, e) => kapat.ForeColor = Color.Firebrick;
            kapat.MouseLeave += (s, e) => kapat.ForeColor = SystemColors.ControlText;
            // The close label is docked right inside the header label, so it stays at the header's
            // right edge.
            ozelliklerBaslikLabel.Controls.Add(kapat);

            // Başlık çubuğu: tıklayıp sürükleyince panel pencere yapılır ve sürükleme Windows'a devredilir.
            ozelliklerBaslikLabel.Cursor = Cursors.SizeAll;
            new ToolTip().SetToolTip(ozelliklerBaslikLabel, "Sürükleyerek ayrı pencere yapın");
            ozelliklerBaslikLabel.MouseDown += (s, e) =>
            {
                _baslikBasili = e.Button == MouseButtons.Left;
                _baslikBasilanYer = e.Location;
            };
            ozelliklerBaslikLabel.MouseUp += (s, e) => _baslikBasili = false;
            ozelliklerBaslikLabel.MouseMove += (s, e) =>
            {
                // Dragging the header detaches the panel only while it is docked and the left
                // button is down.
                if (!_baslikBasili || !_ozellikYapisik)
                {
                    return;
                }
                var fark = SystemInformation.DragSize;
                // Movement smaller than the system drag size in both axes is treated as a click.
                // Example: with a 4×4 drag size, a 3-pixel move does nothing.
                if (Math.Abs(e.X - _baslikBasilanYer.X) < fark.Width &&
                    Math.Abs(e.Y - _baslikBasilanYer.Y) < fark.Height)
                {
                    return;
                }
                // The flag is cleared first, so further MouseMove events cannot start a second
                // detach.
                _baslikBasili = false;
                OzellikleriSurukleyerekAyir(_baslikBasilanYer);
            };
        }

        /// <summary>
        /// Open means the docked panel is visible in docked mode, or the tool window exists and is
        /// visible in floating mode.
        /// </summary>
        private bool OzelliklerAcik => _ozellikYapisik ? ozelliklerPaneli.Visible : (_ozellikPenceresi?.Visible ?? false);

        private void OzellikleriGoster()
        {
            if (_ozellikYapisik)
            {
                ozelliklerPaneli.Visible = true;
                return;
            }
            var pencere = OzellikPenceresiniAl();
            // The panel is reparented only when it is not already inside the window.
            if (!ReferenceEquals(ozelliklerPaneli.Parent, pencere))
            {
                PaneliPencereyeTasi(pencere);
            }
            if (!pencere.Visible)
            {
                pencere.Show(this);
            }
            pencere.Activate();
        }

        private void OzellikleriKapat()
        {
            if (_ozellikYapisik)
            {
                ozelliklerPaneli.Visible = false;
            }
            else
            {
                _ozellikPenceresi?.Hide();
            }
            cizimPaneli1.Focus();
        }

        private void OzellikleriAcKapat()
        {
            if (OzelliklerAcik)
            {
                OzellikleriKapat();
            }
            else
            {
                OzellikleriGoster();
            }
        }

        private Form OzellikPenceresiniAl()
        {
            // A window that is not disposed is reused, so its position and size stay the same
            // between openings.
            if (_ozellikPenceresi != null && !_ozellikPenceresi.IsDisposed)
            {
                return _ozellikPenceresi;
            }
            var cerceve = RectangleToScreen(ClientRectangle);
            var pencere = new Form
            {
                Text = "Özellikler",
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                MinimumSize = new Size(200, 200),
                Size = new Size(Math.Max(280, _ozellikGenisligi + 20), Math.Min(620, Math.Max(300, cerceve.Height - 200))),
                Location = new Point(cerceve.Left + 80, cerceve.Top + 160),
            };
            OlcekliForm.EkranDegisincePencereyiOlcekleme(pencere);

            pencere.FormClosing += (s, e) =>
            {
                // Only a close by the user is cancelled and turned into hiding, so the window and
                // the panel inside it survive. Other close reasons go ahead.
                if (e.CloseReason != CloseReason.UserClosing)
                {
                    return;
                }
                e.Cancel = true;
                OzellikleriKapat();
            };
            // While the window is in the snap zone it turns semi-transparent as a hint that
            // releasing it there will dock it.
            pencere.Move += (s, e) => pencere.Opacity = pencere.Visible && YapismaBolgesinde(pencere) ? 0.6 : 1.0;
            // ResizeEnd also fires when the user finishes moving the window, so dropping it in the
            // zone docks the panel.
            pencere.ResizeEnd += (s, e) =>
            {
                pencere.Opacity = 1.0;
                if (YapismaBolgesinde(pencere))
                {
                    OzellikleriYapistir();
                }
            };
            _ozellikPenceresi = pencere;
            return pencere;
        }

        /// <summary>Pencerenin sol kenarı, formun sol kenarına yapışacak kadar yakın mı?</summary>
        private bool YapismaBolgesinde(Form pencere)
        {
            var cerceve = RectangleToScreen(ClientRectangle);
            // In the zone means the window's left edge is within YapismaMesafesi of the form
            // client area's left edge and the two overlap vertically.
            return Math.Abs(pencere.Left - cerceve.Left) <= YapismaMesafesi && pencere.Bottom > cerceve.Top && pencere.Top < cerceve.Bottom;
        }

        private void PaneliPencereyeTasi(Form pencere)
        {
            SuspendLayout();
            // The width is remembered only while the panel is still docked in the form. Otherwise
            // it would take the floating window's width.
            if (ReferenceEquals(ozelliklerPaneli.Parent, this))
            {
                _ozellikGenisligi = ozelliklerPaneli.Width;
            }
            // The header label is hidden while floating, because the window's own caption takes
            // its place.
            ozelliklerBaslikLabel.Visible = false;
            ozelliklerPaneli.Parent = pencere;
            ozelliklerPaneli.Dock = DockStyle.Fill;
            ozelliklerPaneli.Visible = true;
            _ozellikYapisik = false;
            ResumeLayout(performLayout: true);
        }

        private void OzellikleriSurukleyerekAyir(Point basilanYer)
        {
            // These are the Windows non-client left-button-down message and the caption hit-test
            // code. Sending them makes Windows treat the press as a drag of the new window's
            // caption.
            const int WmNclbuttondown = 0xA1;
            const int HtCaption = 2;

            var bolgesinde = Cursor.Position;
            var paneliArtik = ozelliklerPaneli.Size;

            var pencere = OzellikPenceresiniAl();
            // The window takes the panel's size plus 16 in width, with height capped at 620 and
            // neither value below the window's minimum size.
            pencere.Size = new Size(Math.Max(pencere.MinimumSize.Width, paneliArtik.Width + 16), Math.Max(pencere.MinimumSize.Height, Math.Min(paneliArtik.Height, 620)));
            var baslik = SystemInformation.ToolWindowCaptionHeight;
            // The window is placed so the cursor keeps its horizontal offset from the press point,
            // limited so that at least YapismaMesafesi pixels of the window stay right of the
            // cursor. Vertically the cursor sits mid-caption. Example: a press at x=50 with the
            // cursor at 1000 gives a left edge of 950.
            pencere.Location = new Point(bolgesinde.X - Math.Min(basilanYer.X, pencere.Width - YapismaMesafesi), bolgesinde.Y - baslik / 2);

            PaneliPencereyeTasi(pencere);
            if (!pencere.Visible)
            {
                pencere.Show(this);
            }
            // Mouse capture is released from the header so the system can take over the button
            // press that is already in progress.
            ReleaseCapture();
            ozelliklerBaslikLabel.Capture = false;
            SendMessage(pencere.Handle, WmNclbuttondown, new IntPtr(HtCaption), IntPtr.Zero);
        }

        private void OzellikleriYapistir()
        {
            SuspendLayout();
            _ozellikPenceresi?.Hide();
            ozelliklerPaneli.Parent = this;
            ozelliklerPaneli.Dock = DockStyle.Left;
            // The docked width saved earlier is restored instead of the floating window's width.
            ozelliklerPaneli.Width = _ozellikGenisligi;
            ozelliklerBaslikLabel.Visible = true;
            ozelliklerPaneli.Visible = true;
            // In WinForms a higher child index is docked earlier. Putting the panel just after the
            // Fill control lets the panel claim its left strip before the Fill control takes the
            // rest.
            var doluKontrol = Controls.Cast<Control>().FirstOrDefault(c => c.Dock == DockStyle.Fill && !ReferenceEquals(c, ozelliklerPaneli));
            if (doluKontrol != null)
            {
                Controls.SetChildIndex(ozelliklerPaneli, Controls.GetChildIndex(doluKontrol) + 1);
            }
            _ozellikYapisik = true;
            ResumeLayout(performLayout: true);
        }

        #endregion

        #region Sağ tık menüsü

        private void SagTikMenusunuKur()
        {
            // Menü yalnızca sağ tuşa ekran boştayken basıldıysa, tuş bırakılınca açılır.
            cizimPaneli1.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    // Whether the menu may open is decided at press time, from EkranBosBekliyor.
                    _sagTikUygun = EkranBosBekliyor();
                }
            };
            cizimPaneli1.MouseUp += (s, e) =>
            {
                if (e.Button != MouseButtons.Right || !_sagTikUygun)
                {
                    return;
                }
                // The flag is reset so that one press opens at most one menu, and the menu is
                // filled for the release point before it is shown.
                _sagTikUygun = false;
                SagTikMenusunuDoldur(e.Location);
                _sagTikMenusu.Show(cizimPaneli1, e.Location);
            };
        }

        #endregion
    }
}
