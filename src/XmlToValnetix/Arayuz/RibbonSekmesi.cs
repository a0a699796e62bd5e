/*
 * Holds one ribbon tab: a scrolling, non-wrapping content panel of groups. Its buttons are
 * enumerated through the groups, and Yenile first triggers the opening handlers of registered
 * menus and then updates every button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix.Arayuz
{
    /// <summary>Bir sekmenin içeriği: MenuStrip eylemlerinden yeniden inşa edilen gruplar.</summary>
    public sealed class RibbonSekmesi
    {
        private readonly RibbonCubugu _ribbon;

        internal RibbonSekmesi(RibbonCubugu ribbon, string ad)
        {
            _ribbon = ribbon;
            Ad = ad;
        }

        public string Ad { get; }

        /// <summary>Yalnız belli bir bağlamda görünen sekme.</summary>
        public bool Baglamsal { get; internal set; }

        /// <summary>
        /// Shown and hidden by the owning ribbon. With wrapping off and scrolling on, groups that
        /// do not fit extend sideways.
        /// </summary>
        internal readonly FlowLayoutPanel Icerik = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true,
            Padding = new Padding(2, 2, 2, 0), BackColor = RibbonCubugu.GovdeRengi
        };

        /// <summary>
        /// Sekme yenilenince Opening'i tetiklenen menüler; düğme durumları buna göre güncellenir.
        /// </summary>
        public List<ToolStripMenuItem> GuncellenecekMenuler { get; } = new List<ToolStripMenuItem>();

        public RibbonGrubu GrupEkle(string ad)
        {
            var grup = new RibbonGrubu(_ribbon, ad);
            Icerik.Controls.Add(grup);
            return grup;
        }

        internal IEnumerable<RibbonDugmesi> Dugmeler()
        {
            // Only buttons that sit directly inside groups are returned.
            return Icerik.Controls.OfType<RibbonGrubu>().SelectMany(g => g.Controls.OfType<RibbonDugmesi>());
        }

        internal void Yenile()
        {
            // Menus run first, so their items are current before the buttons read their state.
            foreach (var m in GuncellenecekMenuler) RibbonCubugu.AcilisiTetikle(m);
            foreach (var d in Dugmeler()) d.DurumuDenetle();
        }
    }
}
