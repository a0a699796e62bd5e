/*
 * These tests cover the login and session gate: a login call when the server cannot be reached, a
 * stored session rejected at startup, and the login form staying open after a failed submit. Two
 * of the tests drive WinForms through Arayuz.Calistir, pumping messages while the form works.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using XmlToValnetix.Lisans;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Açılış kontrolü: oturum sunucusuna ulaşılamaz, kayıtlı oturum sunucu imzası olmadan geçmez.
    public class LisansTestleri
    {
        [Fact]
        public async Task GirisSunucuyaUlasamayincaAgYokDonerVeOturumAcmaz()
        {
            // No session must become active after this call fails.
            IslemCevabi cevap = await OturumYoneticisi.GirisYapAsync("kullanici@ornek.example", "sifre");

            Assert.Equal(IslemSonucu.AgYok, cevap.Sonuc);
            Assert.False(string.IsNullOrEmpty(cevap.Mesaj));
            Assert.Null(OturumYoneticisi.Aktif);
        }

        [Fact]
        public void ImzasiTutmayanKayitliOturumReddedilirVeGirisPenceresiNedeniGosterir()
        {
            string dosya = Path.Combine(OturumDeposu.Klasor, "oturum.dat");
            // The existing session file is saved first and restored in the finally block, so the
            // test does not disturb a real stored session.
            byte[] onceki = File.Exists(dosya) ? File.ReadAllBytes(dosya) : null;
            string belge = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
                "{\"v\":1,\"eposta\":\"sahte@ornek.example\",\"verilis\":\"2026-01-01T00:00:00Z\",\"oturum_bitis\":\"2099-01-01T00:00:00Z\"}"));
            // The stored document is well formed and ends far in the future, but its signature
            // bytes do not verify, so the startup check must fail on the signature.
            OturumDeposu.Yaz(new KayitliOturum { Eposta = "sahte@ornek.example", Belge = belge, Imza = Convert.ToBase64String(new byte[256]) });
            try
            {
                bool acildi = true;
                string gorulenNeden = null, gorulenEposta = null;
                Arayuz.Calistir(() =>
                {
                    // The timer fires on the UI message loop while BaslangicKontrolu runs. It
                    // checks every 200 ms for a login form, reads the shown reason and email, and
                    // closes that form so the call can return.
                    var zamanlayici = new Timer { Interval = 200 };
                    zamanlayici.Tick += (s, e) =>
                    {
                        GirisFormu form = Application.OpenForms.OfType<GirisFormu>().FirstOrDefault();
                        if (form == null) return;
                        zamanlayici.Stop();
                        gorulenNeden = form.Controls.Find("durumEtiketi", true)[0].Text;
                        gorulenEposta = form.Controls.Find("epostaKutusu", true)[0].Text;
                        form.Close();
                    };
                    zamanlayici.Start();
                    acildi = OturumYoneticisi.BaslangicKontrolu();
                    zamanlayici.Dispose();
                });

                Assert.False(acildi);
                Assert.Null(OturumYoneticisi.Aktif);
                // The shown reason must be exactly the message the session manager gives for an
                // invalid signature.
                Assert.Equal(OturumYoneticisi.DurumMesaji(BelgeDurumu.ImzaGecersiz), gorulenNeden);
                // The email box is filled in from the rejected stored session.
                Assert.Equal("sahte@ornek.example", gorulenEposta);
            }
            finally
            {
                if (onceki != null) File.WriteAllBytes(dosya, onceki); else File.Delete(dosya);
            }
        }

        [Fact]
        public void GirisPenceresiGonderilinceRetMesajiylaAcikKalir()
        {
            Arayuz.Calistir(() =>
            {
                using (var form = new GirisFormu(null, null))
                {
                    form.Show();
                    Control eposta = form.Controls.Find("epostaKutusu", true)[0];
                    Control sifre = form.Controls.Find("sifreKutusu", true)[0];
                    var onay = (CheckBox)form.Controls.Find("onayKutusu", true)[0];
                    var giris = (Button)form.Controls.Find("girisButonu", true)[0];
                    Control durum = form.Controls.Find("durumEtiketi", true)[0];

                    eposta.Text = "kullanici@ornek.example";
                    sifre.Text = "sifre";
                    Assert.False(giris.Enabled);   // KVKK onayı olmadan gönderilemez
                    onay.Checked = true;
                    Assert.True(giris.Enabled);

                    giris.PerformClick();
                    Assert.False(giris.Enabled);   // çağrı sürerken ikinci gönderim yok
                    // The loop pumps messages until the button is enabled again, with a 60-second
                    // limit. The asserts that follow then fail instead of hanging if the call
                    // never finishes.
                    DateTime son = DateTime.Now.AddSeconds(60);
                    while (!giris.Enabled && DateTime.Now < son) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

                    Assert.True(giris.Enabled);
                    Assert.True(form.Visible);
                    // The form stays open and does not report OK, and the status label holds the
                    // connection error instead.
                    Assert.NotEqual(DialogResult.OK, form.DialogResult);
                    Assert.Contains("bağlantı", durum.Text);
                }
            });
        }
    }
}
