/*
 * Keeps the signed session document that decides whether the program may run. At startup a stored
 * document is verified, or else refreshed once, and if both fail a login dialog must succeed;
 * later, a background refresh and a daily expiry warning work on the same state. GirisYapAsync and
 * SessizYenileAsync both get tokens, save the refresh token through OturumDeposu and then hand off
 * to BelgeAlVeKaydetAsync, which fetches, verifies and stores the document. Aktif is the shared
 * in-memory session, while OturumDeposu holds the persisted record that each step rereads or
 * rewrites. Server failures arrive as OturumHatasi and are mapped to IslemSonucu values that
 * decide whether the stored document is kept, deleted or replaced by a new login.
 */
using System;
using System.Windows.Forms;

namespace XmlToValnetix.Lisans
{
    // Oturum yaşam döngüsünü yönetir: açılışta oturum doğrulama, giriş/çıkış,
    // arka planda üyelik süresi kontrolü ve üyelik bitimi uyarıları.
    internal static class OturumYoneticisi
    {
        /// <summary>
        /// Current verified session, null until startup accepts a stored document or a document
        /// fetch succeeds; it is set only by the startup path for a valid stored document and by
        /// BelgeAlVeKaydetAsync, and Ozet and the warning methods treat null as no session.
        /// </summary>
        public static OturumBilgisi Aktif { get; private set; }
        /// <summary>
        /// Raised with a null sender after each successful document fetch, including background
        /// refreshes that run on a pool thread, so handlers that touch controls must marshal to the
        /// UI thread themselves.
        /// </summary>
        public static event EventHandler OturumGuncellendi;

        /// <summary>
        /// Version text sent to the server with every document request.
        /// </summary>
        private static string UygulamaSurumuMetni
        {
            get { return LisansAyarlari.UygulamaSurumu.ToString(); }
        }

        // Açılışta senkron çalışır (geçerli bir oturum ya da başarılı giriş olmadan
        // program açılmaz). true: program açılabilir; false: uygulama sonlanmalı.
        public static bool BaslangicKontrolu()
        {
            // A null record skips both checks and opens the login dialog with no e-mail filled in.
            KayitliOturum kayit = OturumDeposu.Oku();
            // Reason text handed to the login form; it stays null when there is no record or the
            // stored document is empty, since DurumMesaji gives null for those.
            string giseren_neden = null;
            if (kayit != null)
            {
                OturumBilgisi bilgi;
                BelgeDurumu durum = KayitliyiDegerlendir(kayit, out bilgi);
                if (durum == BelgeDurumu.Gecerli)
                {
                    Aktif = bilgi;
                    // A valid stored document is accepted without contacting the server; the
                    // last-seen time is moved forward before returning.
                    SonGoruleniIlerlet(kayit);
                    return true;
                }
                // The reason comes from the local check first and is replaced only when the
                // refresh below is refused or fails locally, so a network failure still shows, for
                // example, the expired-session message.
                giseren_neden = DurumMesaji(durum);
                // Belge geçersiz görünüyorsa refresh token bir kez daha denenebilir.
                if (!string.IsNullOrEmpty(kayit.RefreshToken))
                {
                    // Runs the async refresh on a pool thread and blocks on its result, so startup
                    // stays synchronous and the awaited calls do not need the UI thread that is
                    // blocked here.
                    IslemCevabi sonuc = System.Threading.Tasks.Task.Run(() => SessizYenileAsync()).GetAwaiter().GetResult();
                    if (sonuc.Sonuc == IslemSonucu.Basarili)
                    {
                        // On success, BelgeAlVeKaydetAsync has already set Aktif.
                        return true;
                    }
                    // AgYok and GirisGerekli keep the earlier local reason.
                    if (sonuc.Sonuc == IslemSonucu.Reddedildi || sonuc.Sonuc == IslemSonucu.YerelHata)
                    {
                        giseren_neden = sonuc.Mesaj;
                    }
                }
            }

            using (var form = new GirisFormu(kayit != null ? kayit.Eposta : null, giseren_neden))
            {
                // True needs both an OK result and a set Aktif, so an OK close of the dialog
                // without a session still ends the program.
                return form.ShowDialog() == DialogResult.OK && Aktif != null;
            }
        }

        /// <summary>
        /// Maps a stored record to a status: an empty document gives Yok, and a document that fails
        /// signature decoding gives ImzaGecersiz. Otherwise OturumBelgesi.Kontrol judges it against
        /// the current UTC time and the stored last-seen time, and bilgi is non-null on that path.
        /// </summary>
        private static BelgeDurumu KayitliyiDegerlendir(KayitliOturum kayit, out OturumBilgisi bilgi)
        {
            bilgi = null;
            if (string.IsNullOrEmpty(kayit.Belge))
            {
                return BelgeDurumu.Yok;
            }
            bilgi = OturumBelgesi.Coz(kayit.Belge, kayit.Imza);
            if (bilgi == null)
            {
                return BelgeDurumu.ImzaGecersiz;
            }
            return OturumBelgesi.Kontrol(bilgi, DateTimeOffset.UtcNow, kayit.SonGorulen);
        }

        private static void SonGoruleniIlerlet(KayitliOturum kayit)
        {
            DateTimeOffset su_an = DateTimeOffset.UtcNow;
            // Only moves SonGorulen forward, and writes only when it changes. Example: with 10:00
            // stored and the clock at 09:30, nothing is written; at 10:05 the stored value becomes
            // 10:05.
            if (!kayit.SonGorulen.HasValue || su_an > kayit.SonGorulen.Value)
            {
                kayit.SonGorulen = su_an;
                OturumDeposu.Yaz(kayit);
            }
        }

        public static async System.Threading.Tasks.Task<IslemCevabi> GirisYapAsync(string eposta, string sifre)
        {
            TokenYaniti tokenler;
            try
            {
                tokenler = await SupabaseIstemcisi.GirisYapAsync(eposta, sifre).ConfigureAwait(false);
            }
            catch (OturumHatasi ex)
            {
                // Any error carrying the network flag, including the server-error kind, becomes
                // AgYok; every other error is reported as Reddedildi with its message and code.
                return IslemCevabi.Yeni(ex.AgHatasi ? IslemSonucu.AgYok : IslemSonucu.Reddedildi, ex.Message, ex.Kod);
            }
            // A fresh record holding only the e-mail and refresh token replaces whatever was
            // stored, including any older document and the last warning day. It is saved before
            // the document request, so the refresh token survives a failed fetch.
            var kayit = new KayitliOturum { Eposta = eposta, RefreshToken = tokenler.RefreshToken };
            OturumDeposu.Yaz(kayit);
            return await BelgeAlVeKaydetAsync(kayit, tokenler.AccessToken).ConfigureAwait(false);
        }

        public static async System.Threading.Tasks.Task<IslemCevabi> SessizYenileAsync()
        {
            KayitliOturum kayit = OturumDeposu.Oku();
            // Without a stored refresh token, the only way on is a new login.
            if (kayit == null || string.IsNullOrEmpty(kayit.RefreshToken))
            {
                return IslemCevabi.Yeni(IslemSonucu.GirisGerekli);
            }
            TokenYaniti tokenler;
            try
            {
                tokenler = await SupabaseIstemcisi.TokenYenileAsync(kayit.RefreshToken).ConfigureAwait(false);
            }
            catch (OturumHatasi ex)
            {
                // Unlike login, a non-network token error maps to GirisGerekli rather than
                // Reddedildi, so ArkaPlandaYenile shows no warning for it.
                return IslemCevabi.Yeni(ex.AgHatasi ? IslemSonucu.AgYok : IslemSonucu.GirisGerekli, ex.Message, ex.Kod);
            }
            // The refresh token returned by the server replaces the stored one and is saved before
            // the document request.
            kayit.RefreshToken = tokenler.RefreshToken;
            OturumDeposu.Yaz(kayit);
            return await BelgeAlVeKaydetAsync(kayit, tokenler.AccessToken).ConfigureAwait(false);
        }

        private static async System.Threading.Tasks.Task<IslemCevabi> BelgeAlVeKaydetAsync(KayitliOturum kayit, string accessToken)
        {
            BelgeYaniti yanit;
            try
            {
                // Sends the access token together with the machine identity, machine name and app
                // version; the server's answer decides whether this machine gets a document.
                yanit = await SupabaseIstemcisi.OturumAlAsync(accessToken, MakineKimligi.Hesapla(), Environment.MachineName, UygulamaSurumuMetni).ConfigureAwait(false);
            }
            catch (OturumHatasi ex)
            {
                // Covers both real network failures and SUNUCU errors, since both carry the
                // network flag; the stored document is kept.
                if (ex.AgHatasi)
                {
                    return IslemCevabi.Yeni(IslemSonucu.AgYok, ex.Message, ex.Kod);
                }
                // A server code asking for a new login also keeps the stored document untouched.
                if (ex.Kod == "GIRIS_GEREKLI")
                {
                    return IslemCevabi.Yeni(IslemSonucu.GirisGerekli, ex.Message, ex.Kod);
                }
                // Sunucudan gelen bir red: eski (artık geçerli olmayan) belge yerelden silinir.
                kayit.Belge = null;
                kayit.Imza = null;
                OturumDeposu.Yaz(kayit);
                return IslemCevabi.Yeni(IslemSonucu.Reddedildi, ex.Message, ex.Kod);
            }
            OturumBilgisi bilgi = OturumBelgesi.Coz(yanit.Belge, yanit.Imza);
            // A reply that fails local verification leaves the stored record unchanged and is
            // reported as YerelHata.
            if (bilgi == null)
            {
                return IslemCevabi.Yeni(IslemSonucu.YerelHata, "Sunucudan gelen oturum bilgisi doğrulanamadı. Lütfen programı güncelleyin.");
            }
            kayit.Belge = yanit.Belge;
            kayit.Imza = yanit.Imza;
            kayit.Eposta = bilgi.Eposta ?? kayit.Eposta;
            // Last-seen is set to the document's issue time, overwriting any earlier value,
            // whether it was ahead or behind.
            kayit.SonGorulen = bilgi.Verilis;
            OturumDeposu.Yaz(kayit);

            // No last-seen time is passed, so the stored one plays no part in this check; the
            // record is already saved even when the status turns out not valid.
            BelgeDurumu durum = OturumBelgesi.Kontrol(bilgi, DateTimeOffset.UtcNow, null);
            if (durum != BelgeDurumu.Gecerli)
            {
                return IslemCevabi.Yeni(IslemSonucu.YerelHata, DurumMesaji(durum));
            }
            Aktif = bilgi;
            OturumGuncellendi?.Invoke(null, EventArgs.Empty);
            return IslemCevabi.Yeni(IslemSonucu.Basarili);
        }

        public static void CikisYap()
        {
            // Deletes only the persisted record; the in-memory Aktif keeps its value for the
            // running session.
            OturumDeposu.Temizle();
        }

        // Arka plan üyelik süresi kontrolü: belgenin verilişinden bu yana yenileme
        // aralığı geçtiyse sessizce yeniler; oturum reddedilirse programı kapatmaz,
        // bir sonraki açılışta giriş ister.
        public static void ArkaPlandaYenile(Form anaForm)
        {
            // Skips when there is no session or the document is younger than the refresh interval.
            // Example: with a 24-hour interval, a document issued 30 hours ago is refreshed and
            // one issued 20 hours ago is not.
            if (Aktif == null || DateTimeOffset.UtcNow - Aktif.Verilis < LisansAyarlari.YenilemeAraligi)
            {
                return;
            }
            // Fire-and-forget: the caller is not blocked and the task is not awaited. Only a
            // Reddedildi result is shown; AgYok, GirisGerekli and YerelHata stay silent.
            System.Threading.Tasks.Task.Run(async () =>
            {
                IslemCevabi sonuc = await SessizYenileAsync().ConfigureAwait(false);
                if (sonuc.Sonuc == IslemSonucu.Reddedildi)
                {
                    // The message box is posted to the form's UI thread because this code runs on
                    // a pool thread.
                    ArayuzdeCalistir(anaForm, () => MessageBox.Show(
                        anaForm,
                        sonuc.Mesaj + "\n\nAçık çalışmanıza devam edebilirsiniz; program bir sonraki açılışta giriş isteyecek.",
                        "SariCAD",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning));
                }
            });
        }

        // Üyelik/oturum süresi dolmak üzereyse günde bir kez uyarır.
        public static void UyarilariGoster(Form anaForm)
        {
            if (Aktif == null)
            {
                return;
            }
            DateTimeOffset su_an = DateTimeOffset.UtcNow;
            int uyelik_kalan = OturumBilgisi.KalanGun(Aktif.UyelikBitis, su_an);
            int oturum_kalan = OturumBilgisi.KalanGun(Aktif.OturumBitis, su_an);

            string mesaj = null;
            // The membership warning takes precedence. With 20 membership days and 5 session days
            // left, the session text is chosen; with 10 and 5, only the membership text is.
            if (uyelik_kalan <= 15)
            {
                mesaj = string.Format("Üyeliğiniz {0} gün sonra ({1:dd.MM.yyyy}) sona erecek.\n\nDevam etmek için lütfen bizimle iletişime geçin.", uyelik_kalan, Aktif.UyelikBitis.ToLocalTime());
            }
            else if (oturum_kalan <= 7)
            {
                mesaj = string.Format("Oturumunuz {0} gün sonra sona erecek.\n\nSüre dolmadan programı internete bağlıyken bir kez açmanız yeterli; oturum kendiliğinden yenilenir.", oturum_kalan);
            }
            if (mesaj == null)
            {
                return;
            }

            // The day of the last warning lives in the persisted record. Without a record no
            // warning is shown, and a matching date stops a second warning on the same local day.
            KayitliOturum kayit = OturumDeposu.Oku();
            // Local calendar date in an invariant yyyy-MM-dd form, so the comparison does not
            // depend on the user's culture settings.
            string bugun = DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            if (kayit == null || kayit.SonUyariGunu == bugun)
            {
                return;
            }
            kayit.SonUyariGunu = bugun;
            // The day is saved before the box is shown, so the warning counts as given however the
            // dialog is closed.
            OturumDeposu.Yaz(kayit);
            MessageBox.Show(anaForm, mesaj, "SariCAD", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // Ekran başlığındaki kullanıcı özeti (ör. "Ad Soyad · Plan · Üyelik: gg.aa.yyyy").
        public static string Ozet()
        {
            if (Aktif == null)
            {
                return "";
            }
            return string.Format("{0}  ·  {1}  ·  Üyelik: {2:dd.MM.yyyy}", Aktif.GorunenAd, Aktif.PlanAdi, Aktif.UyelikBitis.ToLocalTime());
        }

        // BelgeDurumu → kullanıcı mesajı (diğer durumlar için null).
        internal static string DurumMesaji(BelgeDurumu durum)
        {
            // Gecerli, Yok and any status not listed fall to default and return null, and
            // BaslangicKontrolu then passes no reason to the login form.
            switch (durum)
            {
                case BelgeDurumu.SuresiDoldu:
                    return "30 günlük oturum süreniz doldu. Devam etmek için internete bağlıyken giriş yapın.";
                case BelgeDurumu.SaatGeriAlinmis:
                    return "Bilgisayarınızın tarih/saat ayarı hatalı görünüyor. Lütfen tarih ve saati düzeltip tekrar deneyin.";
                case BelgeDurumu.BaskaMakine:
                    return "Kayıtlı oturum bu bilgisayara ait değil. Lütfen giriş yapın.";
                case BelgeDurumu.ImzaGecersiz:
                case BelgeDurumu.BilinmeyenSurum:
                    return "Kayıtlı oturum bilgisi okunamadı. Lütfen tekrar giriş yapın.";
                default:
                    return null;
            }
        }

        // Arka plan iş parçacığından arayüz çalıştırır (form kapanmışsa sessizce atlar).
        internal static void ArayuzdeCalistir(Control kontrol, Action islem)
        {
            try
            {
                // These checks avoid posting to a closed or not-yet-created form; the catches
                // cover the form closing between the checks and BeginInvoke.
                if (kontrol == null || kontrol.IsDisposed || !kontrol.IsHandleCreated)
                {
                    return;
                }
                // BeginInvoke queues the action on the control's UI thread and returns without
                // waiting for it.
                kontrol.BeginInvoke(islem);
            }
            catch (ObjectDisposedException)
            {
                // Form kapanırken arka plan görevi tamamlanabilir; uyarısız atlanır.
            }
            catch (InvalidOperationException)
            {
                // Tutamaç kayboldu; atlanır.
            }
        }
    }
}
