/*
 * Owner-drawn ListBox for ILejantSatiri rows: each row paints a colour square, a check box glyph
 * and the item text. A left click or the Space key flips the row's Tikli flag, repaints that row
 * and raises TikDegisti with it. The check box's horizontal span is recorded while drawing and
 * reused by the mouse handler when TikYalnizKutuda is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

// Lejant listesi: her satırda renk kutusu, tik kutusu ve metin.
namespace XmlToValnetix.Las
{
    internal class LejantliListe : ListBox
    {
        /// <summary>
        /// Check box edges with a 2-pixel margin, taken from the most recently drawn row; all rows
        /// share the same left edge and height, so one pair serves every row. Both stay 0 until the
        /// first draw.
        /// </summary>
        private int _tikSol, _tikSag;

        public event Action<ILejantSatiri> TikDegisti;

        /// <summary>
        /// Açıkken tik yalnız tik kutusuna tıklanınca değişir; kapalıyken satırın herhangi bir
        /// yerine tıklamak tiki değiştirir.
        /// </summary>
        public bool TikYalnizKutuda { get; set; }

        public LejantliListe()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            IntegralHeight = false;
            // Row height follows the font plus 4 pixels; OnFontChanged keeps it in step.
            ItemHeight = (Font.Height + 4);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            ItemHeight = (Font.Height + 4);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0 || e.Index >= Items.Count) return;
            ILejantSatiri satir = Items[e.Index] as ILejantSatiri;
            Rectangle r = e.Bounds;
            int x = r.X + 3;
            // The colour square is the row height minus 6, centred vertically. Items that are not
            // ILejantSatiri get no square and an unchecked glyph but still show their text.
            int kutu = (r.Height - 6);
            Rectangle renkKutusu = new Rectangle(x, r.Y + (r.Height - kutu) / 2, kutu, kutu);
            if (satir != null)
            {
                using (SolidBrush fc = new SolidBrush(satir.Renk))
                    e.Graphics.FillRectangle(fc, renkKutusu);
                e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, renkKutusu);
            }
            x = renkKutusu.Right + 5;
            System.Windows.Forms.VisualStyles.CheckBoxState durum = satir != null && satir.Tikli
                ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal
                : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal;
            Size kutuBoyu = CheckBoxRenderer.GetGlyphSize(e.Graphics, durum);
            CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(x, r.Y + (r.Height - kutuBoyu.Height) / 2), durum);
            _tikSol = x - 2;
            _tikSag = x + kutuBoyu.Width + 2;
            x += kutuBoyu.Width + 4;
            TextRenderer.DrawText(e.Graphics, Items[e.Index].ToString(), Font,
                new Rectangle(x, r.Y, Math.Max(0, r.Right - x), r.Height), e.ForeColor,
                TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            e.DrawFocusRectangle();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int i = IndexFromPoint(e.Location);
            // Clicks outside every row are ignored, and so are clicks outside the recorded check
            // box span when TikYalnizKutuda is set.
            if (e.Button == MouseButtons.Left && i >= 0 && i < Items.Count && GetItemRectangle(i).Contains(e.Location)
                && (!TikYalnizKutuda || (e.X >= _tikSol && e.X <= _tikSag)))
                TikiDegistir(i);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Space flips the selected row, the same as a click.
            if (e.KeyCode == Keys.Space && SelectedIndex >= 0)
            {
                TikiDegistir(SelectedIndex);
                e.Handled = true;
            }
        }

        private void TikiDegistir(int i)
        {
            ILejantSatiri satir = Items[i] as ILejantSatiri;
            if (satir == null) return;
            satir.Tikli = !satir.Tikli;
            // Only the changed row is repainted, and this happens before listeners are told about
            // the change.
            Invalidate(GetItemRectangle(i));
            if (TikDegisti != null) TikDegisti(satir);
        }
    }
}
