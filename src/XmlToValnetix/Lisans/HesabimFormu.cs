/*
 * Shows an account dialog that lists the active session's details and lets the user refresh the
 * session or log out. The constructor builds a single-column layout holding an info table, a
 * status label and three buttons, then fills the table once. BilgileriDoldur rebuilds that table
 * from OturumYoneticisi.Aktif each time it is called. While a refresh is awaited, the mesgul flag
 * disables all three buttons and cancels any close request, and the outcome is shown in the status
 * label. Logging out asks for confirmation, ends the session and restarts the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XmlToValnetix.Lisans
{
    internal sealed class HesabimFormu : Form
    {
        private readonly TableLayoutPanel bilgiTablosu = new TableLayoutPanel();
        private readonly Label durumEtiketi = new Label();
        private readonly Button yenileButonu = new Button();
        private readonly Button cikisButonu = new Button();
        private readonly Button kapatButonu = new Button();
        /// <summary>
        /// True only while a refresh is awaited. Mesgul sets it, and the FormClosing handler reads
        /// it to refuse closing.
        /// </summary>
        private bool mesgul;

        public HesabimFormu()
        {
            Text = "Hesabım";
            Font = new Font("Segoe UI", 9.75F);
            AutoScaleMode = AutoScaleMode.Font;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(20, 16, 20, 12);

            TableLayoutPanel koku = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Dock = DockStyle.Fill };
            bilgiTablosu.ColumnCount = 2;
            bilgiTablosu.AutoSize = true;
            bilgiTablosu.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // The fixed 280-pixel value column matches the MaximumSize width in Satir, so long
            // values wrap instead of widening the dialog.
            bilgiTablosu.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 280));
            koku.Controls.Add(bilgiTablosu);

            durumEtiketi.AutoSize = true;
            // A height of 0 leaves the height unlimited, so text wraps at 420 pixels and the label
            // grows downward.
            durumEtiketi.MaximumSize = new Size(420, 0);
            durumEtiketi.ForeColor = SystemColors.GrayText;
            durumEtiketi.Margin = new Padding(0, 10, 0, 0);
            durumEtiketi.Text = "Oturum, program internete bağlıyken her gün kendiliğinden yenilenir.";
            koku.Controls.Add(durumEtiketi);

            FlowLayoutPanel dugmeler = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, Margin = new Padding(0, 12, 0, 0) };
            Buton(yenileButonu, "Şimdi yenile", YenileButonu_Click);
            Buton(cikisButonu, "Çıkış yap", CikisButonu_Click);
            Buton(kapatButonu, "Kapat", (s, e) => Close());
            dugmeler.Controls.Add(yenileButonu);
            dugmeler.Controls.Add(cikisButonu);
            dugmeler.Controls.Add(kapatButonu);
            koku.Controls.Add(dugmeler);

            Controls.Add(koku);
            // Esc fires the Kapat button's Close, which the FormClosing handler below cancels
            // while a refresh is running.
            CancelButton = kapatButonu;

            FormClosing += (s, e) => { if (mesgul) e.Cancel = true; };

            BilgileriDoldur();
        }

        private static void Buton(Button b, string metin, EventHandler tiklama)
        {
            b.Text = metin;
            b.AutoSize = true;
            b.MinimumSize = new Size(100, 30);
            b.Click += tiklama;
        }

        /// <summary>
        /// Clears and re-adds every row, which is why it can be called again after a successful
        /// refresh. With no active session, only the machine and version rows appear.
        /// SuspendLayout/ResumeLayout batch the layout work for all the added labels.
        /// </summary>
        private void BilgileriDoldur()
        {
            bilgiTablosu.SuspendLayout();
            bilgiTablosu.Controls.Clear();

            OturumBilgisi bilgi = OturumYoneticisi.Aktif;
            DateTimeOffset simdi = DateTimeOffset.UtcNow;

            if (bilgi != null)
            {
                Satir("Ad Soyad", string.IsNullOrWhiteSpace(bilgi.AdSoyad) ? "-" : bilgi.AdSoyad);
                Satir("E-posta", bilgi.Eposta);
                Satir("Plan", bilgi.PlanAdi);
                Satir("Üyelik bitişi",
                    string.Format("{0:dd.MM.yyyy}  ({1} gün)", bilgi.UyelikBitis.ToLocalTime(), OturumBilgisi.KalanGun(bilgi.UyelikBitis, simdi)));
                Satir("Oturum geçerliliği",
                    string.Format("{0} gün  (son yenileme {1:dd.MM.yyyy HH:mm})", OturumBilgisi.KalanGun(bilgi.OturumBitis, simdi), bilgi.Verilis.ToLocalTime()));
            }

            Satir("Bilgisayar", Environment.MachineName);
            Satir("Program sürümü", LisansAyarlari.UygulamaSurumu.ToString());

            bilgiTablosu.ResumeLayout();
        }

        /// <summary>
        /// The table has two columns and fills them left to right, so each call adds one row: a
        /// grey caption, then a value capped at 280 pixels wide.
        /// </summary>
        private void Satir(string baslik, string deger)
        {
            bilgiTablosu.Controls.Add(new Label { Text = baslik, AutoSize = true, ForeColor = SystemColors.GrayText, Margin = new Padding(0, 4, 16, 4) });
            bilgiTablosu.Controls.Add(new Label { Text = deger, AutoSize = true, MaximumSize = new Size(280, 0), Margin = new Padding(0, 4, 0, 4) });
        }

        /// <summary>
        /// The catch turns any exception into a YerelHata answer, so nothing escapes this async
        /// void handler. Mesgul(false) in finally resets the label colour to grey, so the green or
        /// red colour must be set after it, as below.
        /// </summary>
        private async void YenileButonu_Click(object sender, EventArgs e)
        {
            Mesgul(true);
            durumEtiketi.Text = "Yenileniyor...";
            IslemCevabi cevap;
            try
            {
                cevap = await OturumYoneticisi.SessizYenileAsync();
            }
            catch (Exception hata)
            {
                cevap = IslemCevabi.Yeni(IslemSonucu.YerelHata, "Beklenmeyen hata: " + hata.Message);
            }
            finally { Mesgul(false); }

            if (cevap.Sonuc == IslemSonucu.Basarili)
            {
                BilgileriDoldur();
                durumEtiketi.ForeColor = Color.DarkGreen;
                durumEtiketi.Text = "Oturum yenilendi.";
            }
            else
            {
                durumEtiketi.ForeColor = Color.DarkRed;
                // Used when the answer has no message of its own.
                durumEtiketi.Text = cevap.Mesaj ?? "Yenilenemedi. Lütfen programı yeniden başlatıp giriş yapın.";
            }
        }

        private void CikisButonu_Click(object sender, EventArgs e)
        {
            // Button2 makes "No" the default, so pressing Enter does not log out.
            DialogResult cevap = MessageBox.Show(this,
                "Bu bilgisayarda oturumunuz kapatılacak ve program yeniden başlayacak.\n\n"
                + "Kaydedilmemiş çalışmalarınızı önce kaydedin. Devam edilsin mi?",
                "Çıkış yap", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (cevap != DialogResult.Yes) return;

            OturumYoneticisi.CikisYap();
            // Runs after CikisYap has cleared the stored session, so the restarted program starts
            // logged out.
            Application.Restart();
        }

        /// <summary>
        /// Switches the buttons, the wait cursor and the close guard together. Clearing the flag
        /// also resets the status colour to grey.
        /// </summary>
        private void Mesgul(bool deger)
        {
            mesgul = deger;
            yenileButonu.Enabled = !deger;
            cikisButonu.Enabled = !deger;
            kapatButonu.Enabled = !deger;
            UseWaitCursor = deger;
            if (!deger) durumEtiketi.ForeColor = SystemColors.GrayText;
        }
    }
}
