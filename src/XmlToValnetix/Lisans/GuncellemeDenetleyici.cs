using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace XmlToValnetix.Lisans
{
    // Hesap menüsündeki "Güncellemeleri denetle": dağıtım sunucusundaki sürüm dosyasını okuyup
    // programın sürümüyle karşılaştırır; sonucu (sunucuya ulaşılamadıysa bunu) kullanıcıya bildirir.
    internal static class GuncellemeDenetleyici
    {
        [DataContract]
        internal sealed class SurumBilgisi
        {
            [DataMember(Name = "surum")] public string Surum;
            [DataMember(Name = "indirme")] public string Indirme;
            [DataMember(Name = "notlar")] public string Notlar;
        }

        public static void ElleDenetle(Form anaForm)
        {
            Task.Run(async () =>
            {
                string mesaj;
                MessageBoxIcon simge = MessageBoxIcon.Information;
                try
                {
                    string json;
                    using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) })
                        json = await http.GetStringAsync(LisansAyarlari.SurumDosyasiUrl).ConfigureAwait(false);
                    SurumBilgisi bilgi = JsonYardimci.Oku<SurumBilgisi>(json);
                    Version yeni;
                    if (bilgi == null || !Version.TryParse(bilgi.Surum ?? "", out yeni))
                    {
                        mesaj = "Sürüm bilgisi okunamadı.";
                        simge = MessageBoxIcon.Warning;
                    }
                    else if (yeni > LisansAyarlari.UygulamaSurumu)
                    {
                        mesaj = "Yeni sürüm var: " + yeni + " (kullandığınız sürüm " + LisansAyarlari.UygulamaSurumu + ")."
                            + (string.IsNullOrWhiteSpace(bilgi.Notlar) ? "" : "\n\n" + bilgi.Notlar)
                            + (string.IsNullOrWhiteSpace(bilgi.Indirme) ? "" : "\n\nİndirme adresi: " + bilgi.Indirme);
                    }
                    else
                    {
                        mesaj = "Programınız güncel (sürüm " + LisansAyarlari.UygulamaSurumu + ").";
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    mesaj = "Güncelleme sunucusuna ulaşılamıyor. İnternet bağlantınızı kontrol edip tekrar deneyin.";
                    simge = MessageBoxIcon.Warning;
                }
                OturumYoneticisi.ArayuzdeCalistir(anaForm, () => MessageBox.Show(anaForm, mesaj, "Güncellemeleri Denetle", MessageBoxButtons.OK, simge));
            });
        }
    }
}
