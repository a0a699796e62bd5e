using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace XmlToValnetix.Arayuz
{
    /// <summary>
    /// Şeritteki komut düğmesi. Büyük: 32'lik simge üstte, metin altta (gerekirse iki satır);
    /// küçük: 16'lık simge ve yanında metin; simge: hızlı erişim çubuğunda yalnız simge.
    /// Tıklanınca alt menülü kaynakta menünün kopyası açılır, yoksa kaynak menü öğesi ya da eylem çalışır.
    /// </summary>
    [DesignerCategory("Code")]
    public sealed class RibbonDugmesi : Control
    {
        /// <summary>
        /// Two text lines fit in this height: the icon runs from y 4 to 36, and lines start at y 40
        /// and step by 13, so the second line ends at 66.
        /// </summary>
        private const int BuyukYukseklik = 67;
        private const int KucukYukseklik = 22;
        private readonly RibbonCubugu _ribbon;
        private readonly Image _simge;
        private readonly string[] _satirlar;
        private bool _uzerinde, _basili, _isaretli, _acilir;
        private string _ipucu;

        public RibbonDugmesi(RibbonCubugu ribbon, string metin, Image simge, DugmeBoyu boyu)
        {
            _ribbon = ribbon;
            _simge = simge;
            Boyu = boyu;
            Text = metin ?? "";
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.StandardDoubleClick, false);   // hızlı iki tık iki komuttur
            BackColor = RibbonCubugu.GovdeRengi;
            Margin = Padding.Empty;
            // Only large buttons may split their text. Small and icon-only buttons always keep a
            // single line.
            _satirlar = boyu == DugmeBoyu.Buyuk ? IkiSatir(Text) : new[] { Text };
            // This must come after _ribbon is assigned, because the Ipucu setter registers the
            // text with the ribbon's tooltip component.
            Ipucu = Text;
            // This needs Boyu and _satirlar set first, since the width is measured from the stored
            // lines.
            BoyutuHesapla();
        }

        public DugmeBoyu Boyu { get; }

        /// <summary>Düğmenin karşılığı olan menü öğesi: tıklama, etkinlik ve işaret ondan alınır.</summary>
        public ToolStripMenuItem Kaynak { get; set; }

        /// <summary>Kaynağın alt menüsü var: tıklanınca menünün kopyası açılır.</summary>
        public bool Acilir
        {
            get => _acilir;
            // The drop-down arrow takes 10 px of width, so the size is recomputed whenever this
            // changes.
            set { _acilir = value; BoyutuHesapla(); Invalidate(); }
        }

        public string Ipucu
        {
            get => _ipucu;
            set { _ipucu = value; _ribbon.IpucuKutusu.SetToolTip(this, value); }
        }

        /// <summary>Kaynak menü öğesi olmayan düğmenin komutu.</summary>
        public Action Eylem { get; set; }

        /// <summary>Kaynaksız düğmenin ne zaman etkin olduğu (yoksa her zaman).</summary>
        public Func<bool> EtkinKosulu { get; set; }

        /// <summary>Etkinliği ve işaretini kaynağa (ya da koşula) göre tazeler.</summary>
        public void DurumuDenetle()
        {
            // Kaynak takes precedence. EtkinKosulu is consulted only when there is no Kaynak, and
            // a null condition means always enabled.
            bool etkin = Kaynak != null ? Kaynak.Enabled : (EtkinKosulu == null || EtkinKosulu());
            bool isaretli = Kaynak != null && Kaynak.Checked;
            // Assigning only on change avoids raising EnabledChanged and repainting every time the
            // state is polled.
            if (Enabled != etkin) Enabled = etkin;
            if (_isaretli != isaretli)
            {
                _isaretli = isaretli;
                Invalidate();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // A drop-down button only opens the copied menu below its bottom-left corner. No
            // command has run yet, so KomutCalistiBildir is not called.
            if (Acilir && Kaynak != null)
            {
                _ribbon.MenuKopyasi(Kaynak).Show(this, new Point(0, Height));
                return;
            }
            // Kaynak wins over Eylem. If neither is set, nothing runs, but KomutCalistiBildir is
            // still called.
            if (Kaynak != null) Kaynak.PerformClick();
            else Eylem?.Invoke();
            _ribbon.KomutCalistiBildir();
        }

        protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); _uzerinde = true; Invalidate(); }
        /// <summary>
        /// Leaving also clears the pressed look, so dragging off the button does not leave it drawn
        /// as pressed.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); _uzerinde = false; _basili = false; Invalidate(); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the left button shows the pressed state, but any button release clears it.
            if (e.Button == MouseButtons.Left) { _basili = true; Invalidate(); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _basili = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }

        /// <summary>Büyük düğme metni ortaya en yakın boşluktan iki satıra bölünür.</summary>
        private static string[] IkiSatir(string metin)
        {
            // Text stays on one line if it has no space or is at most 56 px wide.
            if (metin.IndexOf(' ') < 0 || TextRenderer.MeasureText(metin, RibbonCubugu.Yazi).Width <= 56)
                return new[] { metin };
            // The split is at the space nearest the middle. For example, "Yeni Dosya Aç" has
            // length 13, so orta is 6. The spaces are at 4 and 10, at distances 2 and 4, so the
            // result is "Yeni" / "Dosya Aç". On a tie the earlier space wins.
            int orta = metin.Length / 2, en = -1;
            for (int i = 0; i < metin.Length; i++)
                if (metin[i] == ' ' && (en < 0 || Math.Abs(i - orta) < Math.Abs(en - orta))) en = i;
            // en is at least 0 here, because the IndexOf check above guarantees a space.
            return new[] { metin.Substring(0, en), metin.Substring(en + 1) };
        }

        private void BoyutuHesapla()
        {
            // These 10 px match the width OnPaint takes off the last text line for the arrow.
            int ok = _acilir ? 10 : 0;
            switch (Boyu)
            {
                case DugmeBoyu.Buyuk:
                    int en = 0;
                    for (int i = 0; i < _satirlar.Length; i++)
                        en = Math.Max(en, TextRenderer.MeasureText(_satirlar[i], RibbonCubugu.Yazi).Width
                            + (i == _satirlar.Length - 1 ? ok : 0));
                    // The width is the widest line plus 8 px padding, with a minimum of 44. For
                    // example, a 50 px line with an arrow gives 68.
                    Size = new Size(Math.Max(44, en + 8), BuyukYukseklik);
                    break;
                case DugmeBoyu.Kucuk:
                    // The 24 px covers the 16 px icon drawn at x 3 plus a gap. Text is drawn
                    // starting at x 22.
                    Size = new Size(24 + TextRenderer.MeasureText(Text, RibbonCubugu.Yazi).Width + ok, KucukYukseklik);
                    break;
                default:
                    // An icon-only button is a 22 px square, widened only by the arrow.
                    Size = new Size(KucukYukseklik + ok, KucukYukseklik);
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Width-1 and Height-1 keep DrawRectangle's right and bottom edge inside the control.
            var kutu = new Rectangle(0, 0, Width - 1, Height - 1);
            // A disabled button gets no highlight, even when it is checked.
            if (Enabled && (_basili || _isaretli || _uzerinde))
            {
                // Pressed and checked share the dark colours.
                bool koyu = _basili || _isaretli;
                using (var dolgu = new SolidBrush(koyu ? RibbonCubugu.BasiliRengi : RibbonCubugu.UzerindeRengi))
                using (var kenar = new Pen(koyu ? RibbonCubugu.BasiliCerceve : RibbonCubugu.UzerindeCerceve))
                {
                    g.FillRectangle(dolgu, kutu);
                    g.DrawRectangle(kenar, kutu);
                }
            }

            Color yaziRengi = Enabled ? Color.FromArgb(30, 30, 30) : Color.FromArgb(160, 160, 160);
            int simgeBoyu = Boyu == DugmeBoyu.Buyuk ? 32 : 16;
            Point simgeYeri;
            if (Boyu == DugmeBoyu.Buyuk)
            {
                simgeYeri = new Point((Width - simgeBoyu) / 2, 4);
                int y = 40;
                for (int i = 0; i < _satirlar.Length; i++, y += 13)
                {
                    // The last line of a drop-down button is 10 px narrower, so its centred text
                    // leaves room for the arrow.
                    var satir = new Rectangle(0, y, Width - (_acilir && i == _satirlar.Length - 1 ? 10 : 0), 13);
                    TextRenderer.DrawText(g, _satirlar[i], RibbonCubugu.Yazi, satir, yaziRengi,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.Top | TextFormatFlags.NoPrefix);
                    if (_acilir && i == _satirlar.Length - 1)
                        OkCiz(g, (satir.Width + TextRenderer.MeasureText(_satirlar[i], RibbonCubugu.Yazi).Width) / 2 + 3, y + 6, yaziRengi);
                }
            }
            else
            {
                simgeYeri = new Point(3, (Height - simgeBoyu) / 2);
                if (Boyu == DugmeBoyu.Kucuk)
                    TextRenderer.DrawText(g, Text, RibbonCubugu.Yazi, new Rectangle(22, 0, Width - 22, Height), yaziRengi,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                // The triangle spans x-3 to x+4, so it falls in the 10 px reserved at the right
                // edge.
                if (_acilir) OkCiz(g, Width - 8, Height / 2, yaziRengi);
            }

            // Without an icon, only the text and the arrow are drawn.
            if (_simge == null) return;
            var simgeKutusu = new Rectangle(simgeYeri, new Size(simgeBoyu, simgeBoyu));
            if (Enabled) g.DrawImage(_simge, simgeKutusu);
            else
                using (var soluk = new Bitmap(_simge, simgeBoyu, simgeBoyu))
                    ControlPaint.DrawImageDisabled(g, soluk, simgeYeri.X, simgeYeri.Y, BackColor);
        }

        /// <summary>Alt menü işareti: küçük aşağı üçgen.</summary>
        private static void OkCiz(Graphics g, int x, int y, Color renk)
        {
            using (var firca = new SolidBrush(renk))
                g.FillPolygon(firca, new[] { new Point(x - 3, y - 1), new Point(x + 4, y - 1), new Point(x, y + 3) });
        }
    }
}
