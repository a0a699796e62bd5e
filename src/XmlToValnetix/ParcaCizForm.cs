/*
 * A tool window shows a cross-section point's properties in a PropertyGrid. Yukle binds the object
 * and chooses between new-point mode, where the Ekle button is visible and is the default button,
 * and edit mode, where Ekle is hidden. Clicking Ekle moves focus into the grid and then raises
 * Eklendi, so subscribers read the committed values through Ozellikler. Yenile redraws the grid
 * after the bound object changes elsewhere.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Parçalı profilde bir kesit noktasının özelliklerini gösteren küçük pencere.
    /// "Yeni" kipinde açıldığında "Ekle" düğmesiyle nokta kesite eklenir.
    /// </summary>
    [DesignerCategory("Code")]
    public class ParcaCizForm : OlcekliForm
    {
        /// <summary>
        /// Holds the object last passed to Yukle and is null until Yukle runs.
        /// </summary>
        public KesitNoktasiOzellikleri Ozellikler { get; private set; }
        /// <summary>
        /// Carries no arguments, so handlers take the point from Ozellikler.
        /// </summary>
        public event Action Eklendi;

        private readonly PropertyGrid _grid = new PropertyGrid
        {
            Dock = DockStyle.Fill,
            ToolbarVisible = false,
            PropertySort = PropertySort.Categorized,
            HelpVisible = true
        };
        private readonly Button _ekle = new Button
        {
            Text = "Ekle",
            Size = new Size(90, 28),
            Anchor = AnchorStyles.Top | AnchorStyles.Right
        };
        private readonly Button _kapat = new Button
        {
            Text = "Kapat",
            Size = new Size(90, 28),
            Anchor = AnchorStyles.Top | AnchorStyles.Right
        };
        private readonly Label _ipucu = new Label
        {
            Dock = DockStyle.Top,
            Height = 46,
            Padding = new Padding(6, 4, 6, 0),
            ForeColor = SystemColors.GrayText
        };

        public ParcaCizForm()
        {
            Text = "Parça Çiz";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(390, 560);
            MinimumSize = new Size(300, 380);
            KeyPreview = true;

            Panel alt = new Panel { Dock = DockStyle.Bottom, Height = 42 };
            // Positions come from the panel's width before docking resizes it, and the Right
            // anchor then keeps the same right-edge offsets: Kapat ends 6 px from the edge and
            // Ekle ends 6 px left of Kapat.
            _ekle.Location = new Point(alt.Width - 192, 7);
            _kapat.Location = new Point(alt.Width - 96, 7);
            alt.Controls.Add(_ekle);
            alt.Controls.Add(_kapat);

            _ekle.Click += (s, e) => EkleTiklandi();
            _kapat.Click += (s, e) => Close();
            // Redrawing every row after an edit shows any property whose displayed value depends
            // on the edited one.
            _grid.PropertyValueChanged += (s, e) => _grid.Refresh();

            // Docking is laid out from the last-added control backwards, so the label and the
            // bottom panel claim their edges first and the Fill grid takes only what remains.
            Controls.Add(_grid);
            Controls.Add(_ipucu);
            Controls.Add(alt);
            AcceptButton = _ekle;
        }

        void EkleTiklandi()
        {
            _grid.Focus(); // sayı düzenlemeyi commit et
            // Raised only after the focus change above, so handlers see the in-progress cell value
            // already applied.
            Eklendi?.Invoke();
        }

        public void Yukle(KesitNoktasiOzellikleri ozellikler)
        {
            Ozellikler = ozellikler;
            _grid.SelectedObject = ozellikler;
            _ekle.Visible = ozellikler.Yeni;
            // In edit mode Enter no longer triggers Ekle, because there is no default button.
            AcceptButton = ozellikler.Yeni ? _ekle : null;
            Text = ozellikler.Yeni ? "Parça Çiz - " + ozellikler.No
                                   : "Nokta Özellikleri - " + ozellikler.No;
            _ipucu.Text = ozellikler.Yeni
                ? "Ekranda bir noktaya tıklayın: önceki nokta olur (kesişimde Ctrl+tık: 2. parçanın noktası). Boş bir yere tıklayın: değerler tıklanan yerden alınır. Ekle: noktayı ekler, sıradakine geçer."
                : "Değişiklikler hemen uygulanır. Ekranda başka bir noktaya tıklayınca onun özellikleri gösterilir.";
        }

        /// <summary>
        /// Re-reads the bound object's values without rebinding, for changes made outside the grid.
        /// </summary>
        public void Yenile()
        {
            _grid.Refresh();
        }
    }
}
