using System;
using System.Drawing;
using System.Windows.Forms;

namespace XmlToValnetix
{
    /// <summary>
    /// Sistem ekran ölçeği (DPI) 96'dan farklıysa, AutoScaleMode değeri None ya da Inherit olan formu
    /// yüklenirken bir kez bu orana göre ölçekler; ListView ve DataGridView sütunlarını da ayrıca ölçekler.
    /// Pencere başka DPI'lı bir ekrana taşındığında Windows'un yeniden ölçeklemesi engellenir.
    /// </summary>
    public class OlcekliForm : Form
    {
        /// <summary>
        /// Read once per process from the screen's device context, not per monitor. 144 DPI gives
        /// 1.5 and 120 DPI gives 1.25.
        /// </summary>
        public static readonly float SistemDpiOrani = SistemDpiOraniniBul();

        private bool _olceklendi;

        private static float SistemDpiOraniniBul()
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                // 96 DPI is the 100 % baseline, so this ratio is the factor every logical size is
                // multiplied by.
                return g.DpiX / 96f;
            }
        }

        /// <summary>
        /// Formun DpiChanged olayını iptal ederek ekran değişince pencerenin yeniden ölçeklenmesini kapatır.
        /// </summary>
        public static void EkranDegisincePencereyiOlcekleme(Form form)
        {
            // Mono'nun WinForms'unda DpiChanged olayı yoktur (orada pencere yeniden ölçeklenmez de).
            if (typeof(Form).GetEvent("DpiChanged") != null) DpiDegisiminiIptalEt(form);
        }

        /// <summary>
        /// The DpiChanged reference sits in its own method, so it is only resolved after the guard
        /// above has found the event on Form.
        /// </summary>
        private static void DpiDegisiminiIptalEt(Form form)
        {
            form.DpiChanged += delegate(object s, DpiChangedEventArgs e)
            {
                // Cancelling keeps the window at the size set in OnLoad when it moves to a screen
                // with a different DPI.
                e.Cancel = true;
            };
        }

        /// <summary>
        /// Mantıksal (96 DPI) boyutu sistem ölçeğine göre piksele çevirir. Pencere yeniden ölçeklenmediği için sonuç
        /// Control.LogicalToDeviceUnits ile aynıdır; Mono'nun WinForms'unda o yöntem yoktur.
        /// </summary>
        public static new int LogicalToDeviceUnits(int deger)
        {
            // 100 logical pixels at a ratio of 1.25 give 125. Fractions round to the nearest
            // pixel.
            return (int)Math.Round(deger * SistemDpiOrani);
        }

        public OlcekliForm()
        {
            EkranDegisincePencereyiOlcekleme(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Forms that use Font or Dpi auto-scaling are skipped because WinForms scales them
            // itself, and scaling them here would apply the factor twice. Nothing is done at
            // exactly 96 DPI.
            if (!_olceklendi && SistemDpiOrani != 1f && (AutoScaleMode == AutoScaleMode.None || AutoScaleMode == AutoScaleMode.Inherit))
            {
                // The flag is set before scaling, so a second Load on the same instance cannot
                // enlarge the form again.
                _olceklendi = true;
                Scale(new SizeF(SistemDpiOrani, SistemDpiOrani));
                SutunlariOlcekle(this, SistemDpiOrani);
            }

            // Scaling runs before base.OnLoad, so Load handlers already see the scaled sizes.
            base.OnLoad(e);
        }

        /// <summary>
        /// Control.Scale liste sütunlarını kapsamaz: ListView sütun genişlikleri, DataGridView sütun genişlikleri,
        /// satır yüksekliği ve (yeniden boyutlanabiliyorsa) başlık yüksekliği burada alt kontrollerle birlikte ölçeklenir.
        /// </summary>
        private static void SutunlariOlcekle(Control ust, float oran)
        {
            foreach (Control c in ust.Controls)
            {
                if (c is ListView lv)
                {
                    foreach (ColumnHeader ch in lv.Columns)
                    {
                        // Only positive widths are multiplied; zero or negative widths are left as
                        // they are.
                        if (ch.Width > 0)
                            ch.Width = (int)Math.Round(ch.Width * oran);
                    }
                }
                else if (c is DataGridView dgv)
                {
                    foreach (DataGridViewColumn dc in dgv.Columns)
                        dc.Width = (int)Math.Round(dc.Width * oran);

                    dgv.RowTemplate.Height = (int)Math.Round(dgv.RowTemplate.Height * oran);
                    // In the other height modes the grid sizes its header row itself, so only a
                    // user-resizable header gets a fixed, scaled height.
                    if (dgv.ColumnHeadersHeightSizeMode == DataGridViewColumnHeadersHeightSizeMode.EnableResizing)
                        dgv.ColumnHeadersHeight = (int)Math.Round(dgv.ColumnHeadersHeight * oran);
                }

                // Recurses into every child, so lists nested in panels, tab pages or split
                // containers are scaled too.
                SutunlariOlcekle(c, oran);
            }
        }
    }
}
