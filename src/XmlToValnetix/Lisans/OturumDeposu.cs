/*
 * Stores the session record for the current Windows user as DPAPI-encrypted JSON in oturum.dat
 * under the local application data folder. Oku returns null for every read failure, and Yaz
 * ignores write failures, so a missing cache only means no stored session. A lock makes reads and
 * writes within the process run one at a time. Temizle replaces the record with one that keeps
 * only the e-mail address.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace XmlToValnetix.Lisans
{
    [DataContract]
    internal sealed class KayitliOturum
    {
        [DataMember(Name = "eposta")] public string Eposta;

        [DataMember(Name = "refresh_token")] public string RefreshToken;
        [DataMember(Name = "belge")] public string Belge;
        [DataMember(Name = "imza")] public string Imza;
        [DataMember(Name = "son_gorulen")] public string SonGorulenMetni;
        [DataMember(Name = "son_uyari_gunu")] public string SonUyariGunu;

        /// <summary>
        /// Round-trips through UTC "o" format text. Empty or unparsable text reads back as null,
        /// and assigning null clears the stored text.
        /// </summary>
        public DateTimeOffset? SonGorulen
        {
            get
            {
                DateTimeOffset d = OturumBilgisi.Tarih(SonGorulenMetni);
                return d == DateTimeOffset.MinValue ? (DateTimeOffset?)null : d;
            }
            set
            {
                SonGorulenMetni = value.HasValue
                    ? value.Value.UtcDateTime.ToString("o")
                    : null;
            }
        }
    }

    // Oturum önbelleği: Windows DPAPI (CurrentUser) ile şifreli. İçindeki anlık oturum geçerlilik süresi hâlâ sunucu imzası gerektirdiği için
    // dosyayı açarak oturum tahrif edilemez; DPAPI yalnızca disk imajının taşınmasına karşı ek bir sınırdır.
    internal static class OturumDeposu
    {
        /// <summary>
        /// Protect and Unprotect must use the same entropy. Files written with different bytes fail
        /// to decrypt, and Oku then returns null.
        /// </summary>
        private static readonly byte[] Entropi = Encoding.UTF8.GetBytes("SolmeMex-oturum-v1");
        private static readonly object Kilit = new object();

        public static string Klasor
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "SolmeMex");
            }
        }

        private static string DosyaYolu { get { return Path.Combine(Klasor, "oturum.dat"); } }

        /// <summary>
        /// Returns null when the file is missing, cannot be decrypted, cannot be read, or its JSON
        /// does not parse.
        /// </summary>
        public static KayitliOturum Oku()
        {
            lock (Kilit)
            {
                try
                {
                    if (!File.Exists(DosyaYolu)) return null;
                    byte[] veri = ProtectedData.Unprotect(File.ReadAllBytes(DosyaYolu), Entropi, DataProtectionScope.CurrentUser);
                    return JsonYardimci.Oku<KayitliOturum>(Encoding.UTF8.GetString(veri));
                }
                catch (CryptographicException) { return null; } // bozulmuş/başka kullanıcıya ait
                catch (IOException) { return null; }
                catch (UnauthorizedAccessException) { return null; }
            }
        }

        public static void Yaz(KayitliOturum kayit)
        {
            lock (Kilit)
            {
                try
                {
                    Directory.CreateDirectory(Klasor);
                    byte[] veri = ProtectedData.Protect(Encoding.UTF8.GetBytes(JsonYardimci.Yaz(kayit)), Entropi, DataProtectionScope.CurrentUser);
                    // The data is written to a .tmp file first, so a failed write leaves the
                    // previous oturum.dat untouched. It then replaces the old file by delete and
                    // move.
                    string gecici = DosyaYolu + ".tmp";
                    File.WriteAllBytes(gecici, veri);
                    if (File.Exists(DosyaYolu)) File.Delete(DosyaYolu);
                    File.Move(gecici, DosyaYolu);
                }
                catch (IOException) { }                  // önbellek kaydedilemese de oturum kapanmaz
                catch (UnauthorizedAccessException) { }
                catch (CryptographicException) { }
            }
        }

        public static void Temizle()
        {
            // E-posta önceki kullanıcılarda hatırlatma yapar; imza yokluğu oturumu zaten kapatır.
            KayitliOturum mevcut = Oku();
            // The new record has no refresh token, document or signature. Imza.Dogrula returns
            // false for the empty document, so no session can be restored from it.
            Yaz(new KayitliOturum { Eposta = mevcut != null ? mevcut.Eposta : null });
        }
    }
}
