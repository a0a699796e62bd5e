/*
 * Describes the signed session document and checks it. OturumBilgisi maps the JSON fields, parses
 * the date texts as UTC, and computes display values and remaining days. OturumBelgesi.Coz returns
 * a parsed document only when its signature verifies. Kontrol then decides the status by version,
 * machine id, date presence, clock rollback and expiry, in that order.
 */
using System;
using System.Runtime.Serialization;

namespace XmlToValnetix.Lisans
{
    [DataContract]
    internal sealed class OturumBilgisi
    {
        [DataMember(Name = "v")] public int Surum;
        [DataMember(Name = "kullanici_id")] public string KullaniciId;
        [DataMember(Name = "eposta")] public string Eposta;
        [DataMember(Name = "ad_soyad")] public string AdSoyad;
        [DataMember(Name = "plan")] public string Plan;
        [DataMember(Name = "makine_id")] public string MakineId;
        [DataMember(Name = "verilis")] public string VerilisMetni;
        [DataMember(Name = "oturum_bitis")] public string OturumBitisMetni;
        [DataMember(Name = "uyelik_bitis")] public string UyelikBitisMetni;

        /// <summary>
        /// A date that is missing or cannot be parsed comes back as DateTimeOffset.MinValue, which
        /// Kontrol treats as invalid.
        /// </summary>
        public DateTimeOffset Verilis { get { return Tarih(VerilisMetni); } }
        public DateTimeOffset OturumBitis { get { return Tarih(OturumBitisMetni); } }
        public DateTimeOffset UyelikBitis { get { return Tarih(UyelikBitisMetni); } }

        public string GorunenAd
        {
            get { return !string.IsNullOrWhiteSpace(AdSoyad) ? AdSoyad : Eposta; }
        }

        /// <summary>
        /// Known plan codes get display names; any other code is shown as is, and a null code as
        /// "-".
        /// </summary>
        public string PlanAdi
        {
            get
            {
                if (Plan == "deneme") return "Deneme";
                if (Plan == "standart") return "Standart";
                if (Plan == "pro") return "Pro";
                return Plan ?? "-";
            }
        }

        /// <summary>
        /// Rounds a partial day up and never goes below zero: 0.5 days gives 1, 2.1 gives 3, and
        /// any time at or past the end gives 0.
        /// </summary>
        public static int KalanGun(DateTimeOffset bitis, DateTimeOffset simdi)
        {
            double gun = (bitis - simdi).TotalDays;
            if (gun <= 0) return 0;
            return (int)Math.Ceiling(gun);
        }

        /// <summary>
        /// Parses with the invariant culture. Text without an offset is taken as UTC, and the
        /// result is converted to UTC. Null or unparsable text gives MinValue.
        /// </summary>
        internal static DateTimeOffset Tarih(string metin)
        {
            DateTimeOffset d;
            if (DateTimeOffset.TryParse(metin,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                out d))
                return d;
            return DateTimeOffset.MinValue;
        }
    }

    internal static class OturumBelgesi
    {
        public static OturumBilgisi Coz(string belge, string imza)
        {
            // Önce imza; değilse içerik okunmaz bile.
            if (!Imza.Dogrula(belge, imza)) return null;
            // If the body is not valid Base64, BelgeyiCoz returns null and Oku then returns null
            // too, so callers see a single null for every failure.
            return JsonYardimci.Oku<OturumBilgisi>(Imza.BelgeyiCoz(belge));
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure decides the status. A null document
        /// is reported as ImzaGecersiz, the same status as a failed signature from Coz.
        /// </summary>
        public static BelgeDurumu Kontrol(OturumBilgisi bilgi, DateTimeOffset simdi, DateTimeOffset? sonGorulen)
        {
            if (bilgi == null) return BelgeDurumu.ImzaGecersiz;
            if (bilgi.Surum != LisansAyarlari.BelgeSurumu) return BelgeDurumu.BilinmeyenSurum;
            if (!string.Equals(bilgi.MakineId, MakineKimligi.Hesapla(), StringComparison.OrdinalIgnoreCase))
                return BelgeDurumu.BaskaMakine;

            DateTimeOffset verilis = bilgi.Verilis, oturumBitis = bilgi.OturumBitis;
            if (verilis == DateTimeOffset.MinValue || oturumBitis == DateTimeOffset.MinValue)
                return BelgeDurumu.ImzaGecersiz;

            TimeSpan tol = LisansAyarlari.SaatToleransi;
            // With verilis at 12:00, a clock showing 11:55 passes (11:55 + 10 min = 12:05), while
            // 11:45 fails (11:55 < 12:00).
            if (simdi + tol < verilis) return BelgeDurumu.SaatGeriAlinmis;   // belgeden önceki zaman
            // sonGorulen is the last time recorded in the stored session. A clock more than the
            // tolerance behind it counts as set back, even when it is still after the issue time.
            if (sonGorulen.HasValue && simdi + tol < sonGorulen.Value) return BelgeDurumu.SaatGeriAlinmis;
            // The session ends exactly at oturumBitis; no tolerance is applied here.
            if (simdi >= oturumBitis) return BelgeDurumu.SuresiDoldu;
            return BelgeDurumu.Gecerli;
        }
    }
}
