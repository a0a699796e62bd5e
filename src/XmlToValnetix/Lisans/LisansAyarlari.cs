/*
 * Holds the licensing constants: product titles, server endpoints and key, the expected document
 * version, timing windows, warning thresholds and the public key parts. It also reports the
 * running program's version.
 */
using System;
using System.Reflection;

namespace XmlToValnetix.Lisans
{
    internal static class LisansAyarlari
    {
        public const string UrunAdi = "SolmeMex";
        public const string UrunAltBaslik = "Güzergah ve Kesit Yazılımı";

        public const string SupabaseUrl = "https://oturum-sunucusu.example";
        public const string AnonKey = "YOUR_SUPABASE_ANON_KEY";
        public const string OturumFonksiyonu = "oturum-al";
        public const string SurumDosyasiUrl =
            "https://oturum-sunucusu.example/storage/v1/object/public/dagitim/surum.json";
        public const string DestekIletisim = "destek@urun-destek.example";

        /// <summary>
        /// OturumBelgesi.Kontrol rejects any document whose "v" field differs from this as
        /// BilinmeyenSurum.
        /// </summary>
        public const int BelgeSurumu = 1;

        public static readonly TimeSpan YenilemeAraligi = TimeSpan.FromHours(24);
        /// <summary>
        /// Slack for clock drift in OturumBelgesi.Kontrol: the clock counts as set back only if it
        /// is more than this behind the issue time or last-seen time.
        /// </summary>
        public static readonly TimeSpan SaatToleransi = TimeSpan.FromMinutes(10);

        public const int OturumUyariGunu = 7;
        public const int UyelikUyariGunu = 15;

        public const string AcikAnahtarModulus =
            "05vwmpGwB+v5F05Au3KrJ/zBW84F6pMIfEke2Qh7msa1Fqdgu6YEIJNcizbUNRA0Ps4kMmleLrPT8FvfpUE4YTOK66wxoYy+EJH0wqpXCqClvb8gGaeUQHmAWLG9TjUrs+Aj48nRzs8tv4gtaWM+Cr6bXwEqYSr0HAA9T4HrTOAf/MRZ9D2D3qGm8AowZ9QLd2r31JFAPGT8UZWPqDueCwhA1Cfyevazm1+fI8045HCy47yh63tY3m0QalUCIGy+aaN0bCXpv7BDg+Aeof+aZ2BFtQgsaeQbG5ajJJGPrGgepGE22BVMRoBzYJY3GRAk8VWOl+42MfZkDZIHNRMbkw==";

        public const string AcikAnahtarExponent = "AQAB";

        /// <summary>
        /// Reduces the assembly version to three parts and drops the revision. Math.Max turns an
        /// undefined build number (-1) into 0, so 2.3 becomes 2.3.0.
        /// </summary>
        public static Version UygulamaSurumu
        {
            get
            {
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                return new Version(v.Major, v.Minor, Math.Max(v.Build, 0));
            }
        }
    }
}
