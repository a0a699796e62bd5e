/*
 * Lays out a named group of ribbon buttons inside a tab. Each add creates the button from a menu
 * item or from an action, then calls Duzenle, which recomputes every position and the group width
 * from scratch. The group's name is painted in a strip along the bottom, with a divider line on
 * the right edge.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace XmlToValnetix.Arayuz
{
    /// <summary>Grup başlığı + düğmeler. Büyük düğmeler yan yana dizilir; küçük düğmeler
    /// en çok üçer tane dikey sütunlara oturur.</summary>
    [DesignerCategory("Code")]
    public sealed class RibbonGrubu : Control
    {
        private const int AdYuksekligi = 17;
        private readonly RibbonCubugu _ribbon;

        internal RibbonGrubu(RibbonCubugu ribbon, string ad)
        {
            _ribbon = ribbon;
            Text = ad;
            Height = 88;
            Margin = new Padding(0, 0, 0, 0);
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = RibbonCubugu.GovdeRengi;
        }

        /// <summary>Kaynak MenuStrip öğesinden (metin, simge, kısayol, alt menü) okunarak düğme.</summary>
        public RibbonDugmesi DugmeEkle(ToolStripMenuItem kaynak, DugmeBoyu boyu,
            string metin = null, string simgeAnahtari = null)
        {
            // A null source item adds nothing and returns null.
            if (kaynak == null) return null;
            string ad = metin ?? KisaMetin(kaynak.Text);
            // The icon key is taken first from the explicit key, then from Tag if it is a string,
            // then from the item text. Large buttons use a 32 px icon, others 16 px.
            string anahtar = simgeAnahtari ?? kaynak.Tag as string ?? kaynak.Text;
            var dugme = new RibbonDugmesi(_ribbon, ad, RibbonSimgeleri.Al(anahtar, boyu == DugmeBoyu.Buyuk ? 32 : 16), boyu)
            {
                Kaynak = kaynak,
                Acilir = kaynak.DropDownItems.Count > 0,
                Ipucu = kaynak.Text.Replace("&", "")
                    + (kaynak.ShortcutKeys != Keys.None
                        ? "  (" + new KeysConverter().ConvertToString(kaynak.ShortcutKeys) + ")" : "")
                    + (string.IsNullOrEmpty(kaynak.ToolTipText) ? "" : "\n" + kaynak.ToolTipText),
            };
            Controls.Add(dugme);
            Duzenle();
            return dugme;
        }

        /// <summary>Bir MenuStrip girdisine karşılık gelmeyen düğme.</summary>
        public RibbonDugmesi DugmeEkle(string metin, Action eylem, DugmeBoyu boyu,
            string simgeAnahtari = null, string ipucu = null, Func<bool> etkinKosulu = null)
        {
            var dugme = new RibbonDugmesi(_ribbon, KisaMetin(metin),
                RibbonSimgeleri.Al(simgeAnahtari ?? metin, boyu == DugmeBoyu.Buyuk ? 32 : 16), boyu)
            {
                Eylem = eylem,
                EtkinKosulu = etkinKosulu,
                Ipucu = ipucu ?? metin.Replace("&", ""),
            };
            Controls.Add(dugme);
            Duzenle();
            return dugme;
        }

        /// <summary>& ve "..." atılır, " (" ile başlayan ek kesilir.</summary>
        public static string KisaMetin(string metin)
        {
            // Null becomes an empty string. For example, "&Save... (Ctrl+S)" becomes "Save
            // (Ctrl+S)" and then "Save".
            string s = (metin ?? "").Replace("&", "").Replace("...", "").Trim();
            int p = s.IndexOf(" (", StringComparison.Ordinal);
            return p > 0 ? s.Substring(0, p).Trim() : s;
        }

        internal void Duzenle()
        {
            // x is the next free column, sutunY is the number of small buttons in the current
            // column, and sutunEn is that column's widest button.
            int x = 3, sutunY = 0, sutunEn = 0;
            foreach (var d in Controls.OfType<RibbonDugmesi>())
            {
                if (d.Boyu == DugmeBoyu.Buyuk)
                {
                    // A large button closes any partly filled small column before it. For example,
                    // two small buttons followed by a large one put the large button at x = 3 +
                    // widest + 2.
                    if (sutunY > 0) { x += sutunEn + 2; sutunY = 0; sutunEn = 0; }
                    d.Location = new Point(x, 2);
                    x += d.Width + 2;
                }
                else
                {
                    // Small buttons stack 23 px apart, up to three per column.
                    d.Location = new Point(x, 2 + sutunY * 23);
                    sutunEn = Math.Max(sutunEn, d.Width);
                    sutunY++;
                    if (sutunY == 3) { x += sutunEn + 2; sutunY = 0; sutunEn = 0; }
                }
            }
            // Closes a trailing partial column so its width is counted.
            if (sutunY > 0) x += sutunEn + 2;
            using (var g = CreateGraphics())
                Width = Math.Max(x + 4, (int)g.MeasureString(Text, RibbonCubugu.Yazi).Width + 14);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The name is drawn in the bottom 17 px, below the buttons.
            var r = new Rectangle(0, Height - AdYuksekligi, Width - 1, AdYuksekligi);
            TextRenderer.DrawText(e.Graphics, Text, RibbonCubugu.Yazi, r,
                Color.FromArgb(95, 95, 95), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            using (var kalem = new Pen(RibbonCubugu.CizgiRengi))
                e.Graphics.DrawLine(kalem, Width - 1, 4, Width - 1, Height - 4);
        }
    }
}
