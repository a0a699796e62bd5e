/*
 * Sends JSON POST requests to the Supabase auth token endpoint and to an edge function, and turns
 * every failure into an OturumHatasi that carries a code and a network flag. Login and refresh
 * share TokenIsteAsync, document requests go through OturumAlAsync, and all of them send through
 * GonderAsync on one shared HttpClient that adds the apikey header. Timeouts, connection failures
 * and 5xx or malformed replies all set the network flag, so callers treat them as transient; other
 * non-200 replies become specific refusal codes.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization;

namespace XmlToValnetix.Lisans
{
    /// <summary>
    /// Kod is a short code: AG, SUNUCU, COK_FAZLA_DENEME, GIRIS_HATALI, GIRIS_GEREKLI, or one sent
    /// by the edge function. Of those built here, AgHatasi is true only for the AG and SUNUCU
    /// kinds.
    /// </summary>
    internal sealed class OturumHatasi : Exception
    {
        public OturumHatasi(string kod, string mesaj, bool agHatasi = false)
            : base(mesaj)
        {
            Kod = kod;
            AgHatasi = agHatasi;
        }

        public string Kod { get; }
        public bool AgHatasi { get; }
    }

    /// <summary>
    /// DataMember names map the fields to the JSON keys of the token reply.
    /// </summary>
    [DataContract]
    internal sealed class TokenYaniti
    {
        [DataMember(Name = "access_token")] public string AccessToken;
        [DataMember(Name = "refresh_token")] public string RefreshToken;
    }

    [DataContract]
    internal sealed class BelgeYaniti
    {
        [DataMember(Name = "belge")] public string Belge;
        [DataMember(Name = "imza")] public string Imza;
    }

    internal static class SupabaseIstemcisi
    {
        /// <summary>
        /// One client serves every request, created once with a 15-second timeout and the apikey
        /// header, so all calls share its connections and settings.
        /// </summary>
        private static readonly HttpClient Http = YeniIstemci();

        private static HttpClient YeniIstemci()
        {
            return new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(15),
                DefaultRequestHeaders = { { "apikey", LisansAyarlari.AnonKey } }
            };
        }

        public static Task<TokenYaniti> GirisYapAsync(string eposta, string sifre)
        {
            // The e-mail and password travel in the JSON body; only the grant type is in the URL.
            return TokenIsteAsync("password", JsonYardimci.Yaz(new SifreIstegi { Eposta = eposta, Sifre = sifre }));
        }

        public static Task<TokenYaniti> TokenYenileAsync(string refreshToken)
        {
            return TokenIsteAsync("refresh_token", JsonYardimci.Yaz(new YenilemeIstegi { RefreshToken = refreshToken }));
        }

        /// <summary>
        /// Calls the session function with the access token as Bearer. Example: a 403 with kod X
        /// and an empty mesaj throws OturumHatasi X with the default refusal text and no network
        /// flag; a 503, or a 403 whose body has no kod, throws the SUNUCU kind.
        /// </summary>
        public static async Task<BelgeYaniti> OturumAlAsync(string accessToken, string makineId, string makineAdi, string surum)
        {
            string gidilecek_adres = LisansAyarlari.SupabaseUrl + "/functions/v1/" + LisansAyarlari.OturumFonksiyonu;
            string govde = JsonYardimci.Yaz(new OturumIstegi { MakineId = makineId, MakineAdi = makineAdi, UygulamaSurumu = surum });
            Tuple<int, string> cevap = await GonderAsync(gidilecek_adres, govde, accessToken).ConfigureAwait(false);
            if (cevap.Item1 == 200)
            {
                BelgeYaniti yanit = JsonYardimci.Oku<BelgeYaniti>(cevap.Item2);
                // A 200 without both a document and a signature counts as a server fault, not a
                // refusal.
                if (yanit == null || string.IsNullOrEmpty(yanit.Belge) || string.IsNullOrEmpty(yanit.Imza))
                {
                    throw SunucuHatasi();
                }
                return yanit;
            }
            // 4xx: sunucunun anlamlı red kararı; 5xx/ayrıştırılamayan: geçici sunucu hatası.
            HataYaniti hata = JsonYardimci.Oku<HataYaniti>(cevap.Item2);
            if (cevap.Item1 >= 500 || hata == null || string.IsNullOrEmpty(hata.Kod))
            {
                throw SunucuHatasi();
            }
            throw new OturumHatasi(hata.Kod, string.IsNullOrEmpty(hata.Mesaj) ? "Giriş reddedildi." : hata.Mesaj);
        }

        private static async Task<TokenYaniti> TokenIsteAsync(string grantType, string govde)
        {
            // Token requests pass a null bearer, so they carry only the apikey header.
            Tuple<int, string> cevap = await GonderAsync(LisansAyarlari.SupabaseUrl + "/auth/v1/token?grant_type=" + grantType, govde, null).ConfigureAwait(false);
            int kod = cevap.Item1;
            if (kod == 200)
            {
                TokenYaniti yanit = JsonYardimci.Oku<TokenYaniti>(cevap.Item2);
                if (yanit == null || string.IsNullOrEmpty(yanit.AccessToken) || string.IsNullOrEmpty(yanit.RefreshToken))
                {
                    throw SunucuHatasi();
                }
                return yanit;
            }
            // Rate limiting has no network flag, so login reports it as refused and refresh as
            // needing a new login.
            if (kod == 429)
            {
                throw new OturumHatasi("COK_FAZLA_DENEME", "Çok fazla deneme yapıldı. Lütfen birkaç dakika sonra tekrar deneyin.");
            }
            if (kod >= 500)
            {
                throw SunucuHatasi();
            }
            // Any other status, such as 400 or 401, is a refusal whose meaning depends on the
            // grant: a failed password login or an unusable refresh token.
            if (grantType == "password")
            {
                // GoTrue'nun e-posta onayı hatası, genel "hatalı" mesajından ayrışır.
                HataYaniti hata = JsonYardimci.Oku<HataYaniti>(cevap.Item2);
                if (hata != null && hata.ErrorCode == "email_not_confirmed")
                {
                    throw new OturumHatasi("GIRIS_HATALI", "Bu hesabın e-postası henüz onaylanmamış. Lütfen bizimle iletişime geçin.");
                }
                throw new OturumHatasi("GIRIS_HATALI", "E-posta veya şifre hatalı.");
            }
            // Refresh token reddedildi/süresi geçmiş: yalnız yeniden giriş çözer.
            throw new OturumHatasi("GIRIS_GEREKLI", "Oturumunuzun yenilenmesi gerekiyor, lütfen tekrar giriş yapın.");
        }

        /// <summary>
        /// Returns the status code and body for every HTTP status, reading the body even on errors
        /// so callers can parse it; only transport failures throw here. HttpClient raises
        /// TaskCanceledException on its timeout, so a 15-second stall also becomes a network error.
        /// </summary>
        private static async Task<Tuple<int, string>> GonderAsync(string url, string jsonGovde, string bearer)
        {
            using (var istek = new HttpRequestMessage(HttpMethod.Post, url))
            {
                istek.Content = new StringContent(jsonGovde, Encoding.UTF8, "application/json");
                if (bearer != null)
                {
                    istek.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
                }
                try
                {
                    using (HttpResponseMessage cevap = await Http.SendAsync(istek).ConfigureAwait(false))
                    {
                        string icerik = await cevap.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return Tuple.Create((int)cevap.StatusCode, icerik);
                    }
                }
                catch (HttpRequestException)
                {
                    throw AgHatasi();
                }
                catch (TaskCanceledException)
                {
                    throw AgHatasi();
                }
            }
        }

        private static OturumHatasi AgHatasi()
        {
            return new OturumHatasi("AG", "İnternet bağlantısı yok ya da sunucuya ulaşılamıyor. Bağlantınızı kontrol edip tekrar deneyin.", true);
        }

        private static OturumHatasi SunucuHatasi()
        {
            // Also carries the network flag, so callers keep stored data and treat the failure as
            // temporary.
            return new OturumHatasi("SUNUCU", "Sunucuya şu an ulaşılamıyor. Lütfen biraz sonra tekrar deneyin.", true);
        }

        [DataContract]
        internal sealed class SifreIstegi
        {
            [DataMember(Name = "email")] public string Eposta;
            [DataMember(Name = "password")] public string Sifre;
        }

        [DataContract]
        internal sealed class YenilemeIstegi
        {
            [DataMember(Name = "refresh_token")] public string RefreshToken;
        }

        [DataContract]
        internal sealed class OturumIstegi
        {
            /// <summary>
            /// Machine id, machine name and app version go under snake_case JSON keys.
            /// </summary>
            [DataMember(Name = "makine_id")] public string MakineId;
            [DataMember(Name = "makine_adi")] public string MakineAdi;
            [DataMember(Name = "uygulama_surumu")] public string UygulamaSurumu;
        }

        [DataContract]
        internal sealed class HataYaniti
        {
            [DataMember(Name = "kod")] public string Kod;
            [DataMember(Name = "mesaj")] public string Mesaj;
            [DataMember(Name = "error_code")] public string ErrorCode;   // GoTrue alanı
            [DataMember(Name = "error")] public string Error;            // GoTrue alanı
        }
    }
}
