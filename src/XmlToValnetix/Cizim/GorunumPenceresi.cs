using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Çizim panelinin (<see cref="CizimPaneli"/>) nesnelerini, kendi pan/zoom
    /// (<see cref="CizimGorunum"/>) durumuyla bağımsız bir pencerede çizen görünüm
    /// (aynı belgeye ikinci bir pencere benzeri).
    /// </summary>
    [DesignerCategory("Code")]
    public class GorunumPenceresi : Control
    {
        /// <summary>Nesneleri ve ortak ayarları (ör. BackColor) okuyan paylaşılan kaynak.</summary>
        public CizimPaneli Kaynak { get; }

        /// <summary>Bu pencerenin kendi pan/zoom'u (Kaynak'ın görünümünden bağımsız).</summary>
        public CizimGorunum Gorunum { get; } = new CizimGorunum();

        public event EventHandler Aktiflestirildi;

        public GorunumPenceresi(CizimPaneli kaynak)
        {
            Kaynak = kaynak;
            // Double buffering with all painting in WM_PAINT avoids flicker. ResizeRedraw repaints
            // the whole window on resize because the drawing depends on Width and Height.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Önce kaynağın arka plan rengiyle temizlenir, sonra nesneler bu pencerenin görünümüyle çizilir.
            e.Graphics.Clear(Kaynak.BackColor);
            Kaynak.ArkaPlaniVeNesneleriCiz(e.Graphics, Gorunum, Width, Height);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Raised on any mouse button, after the base handler, so the owner learns that this
            // window was clicked.
            if (Aktiflestirildi != null) Aktiflestirildi(this, EventArgs.Empty);
        }
    }
}
