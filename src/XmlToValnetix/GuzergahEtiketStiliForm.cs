/*
 * Edits a kilometre label style through a PropertyGrid bound to a copy of it, so the passed style
 * changes only when OK writes the copy back with Ata, and Cancel needs no undo. The parameterless
 * constructor builds a fresh style named "Yeni Kilometre Etiketi" and edits it the same way, so
 * SonucStil is then that new object. In read-only mode the grid is disabled, a note explains why,
 * and OK returns the style unchanged without calling Ata.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Kilometre etiketi (güzergah etiket) stilinin penceresi: ad, açıklama ve ayarlar bir kopyada düzenlenir, Tamam'la stile
    /// yazılır; yeni stil penceresinde oluşturulan stil <see cref="SonucStil"/>'dir. Salt okunur açılan (şablondan gelen)
    /// stilin değerleri yalnızca gösterilir.
    /// </summary>
    [DesignerCategory("Code")]
    public class GuzergahEtiketStiliForm : OlcekliForm
    {
        private readonly GuzergahEtiketStili _hedef;
        private readonly GuzergahEtiketStili _stil;

        /// <summary>Tamam'la kaydedilen stil (düzenlenen stilin kendisi ya da yeni stil).</summary>
        public GuzergahEtiketStili SonucStil { get; private set; }

        public GuzergahEtiketStiliForm() : this(new GuzergahEtiketStili { Ad = "Yeni Kilometre Etiketi" }, false) { }

        public GuzergahEtiketStiliForm(GuzergahEtiketStili stil) : this(stil, false) { }

        public GuzergahEtiketStiliForm(GuzergahEtiketStili stil, bool saltOkunur)
        {
            _hedef = stil;
            // The grid works on this copy while _hedef stays untouched until OK; the copy keeps
            // the original name, which the title also shows.
            _stil = (GuzergahEtiketStili)stil.Kopyala(stil.Ad);
            Text = stil.TurAdi + " - " + stil.Ad;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 500);
            MinimumSize = new Size(380, 360);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            var izgara = new PropertyGrid
            {
                Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.Categorized,
                SelectedObject = _stil, Enabled = !saltOkunur
            };
            // The panel flows right to left, so the first control added sits at the right edge:
            // İptal is rightmost, Tamam is left of it, and the read-only note is left of both.
            var alt = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 6, 6, 0) };
            var iptal = new Button { Text = "İptal", Size = new Size(80, 26), DialogResult = DialogResult.Cancel };
            var tamam = new Button { Text = "Tamam", Size = new Size(80, 26) };
            alt.Controls.Add(iptal);
            alt.Controls.Add(tamam);
            if (saltOkunur)
                alt.Controls.Add(new Label { Text = "Şablondan gelen stil; değiştirmek için kopyalayın.", AutoSize = true, ForeColor = SystemColors.GrayText, Margin = new Padding(3, 6, 12, 0) });
            AcceptButton = tamam;
            CancelButton = iptal;
            Controls.Add(izgara);
            Controls.Add(alt);

            tamam.Click += (s, e) =>
            {
                if (!saltOkunur)
                {
                    // A null or whitespace-only name shows a warning and returns without setting
                    // DialogResult, so the dialog stays open; otherwise the name is stored
                    // trimmed, e.g. "  Km  " becomes "Km".
                    string ad = (_stil.Ad ?? "").Trim();
                    if (ad.Length == 0)
                    {
                        MessageBox.Show(this, "Stilin bir adı olmalı.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    _stil.Ad = ad;
                    _hedef.Ata(_stil);
                }
                // SonucStil is set in both modes; in read-only mode it is the unchanged original
                // because the Ata call above is skipped.
                SonucStil = _hedef;
                DialogResult = DialogResult.OK;
            };
        }
    }
}
