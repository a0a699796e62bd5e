using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Düşey kesitte gösterilen bir öğenin tanımı: kaynağı (arazi, proje, yüzey veya iki kaynak
    /// arasındaki fark), başlığı, gösterim biçimi ve rengi.
    /// </summary>
    public class KesitOgesi
    {
        public string Kaynak { get; set; } = "#ARAZI";
        public string Baslik { get; set; } = "Arazi";
        public OgeGosterimi Gosterim { get; set; } = OgeGosterimi.Bant;
        public Color Renk { get; set; } = Color.ForestGreen;
        /// <summary>Kaynak değerleri: arazi, proje, yüzey öneki ve fark bandı.</summary>
        public const string Arazi = "#ARAZI", Proje = "#PROJE", YuzeyOneki = "#YUZEY:", Fark = "#FARK";
        /// <summary>Öğe iki kaynak arasındaki fark bandı mı.</summary>
        public bool FarkMi { get { return Kaynak == Fark; } }
        public string FarkKaynagi1 { get; set; } = "";
        public string FarkKaynagi2 { get; set; } = "";
        /// <summary>Farkın hangi kaynağın noktalarında alındığı (1 veya 2).</summary>
        public int FarkReferansi { get; set; } = 1;
        public string ReferansKaynagi { get { return FarkReferansi == 2 ? FarkKaynagi2 : FarkKaynagi1; } }
        public string DigerKaynak { get { return FarkReferansi == 2 ? FarkKaynagi1 : FarkKaynagi2; } }
        public static string KaynakAdi(string kaynak)
        {
            if (kaynak == Arazi) return "Arazi";
            if (kaynak == Proje) return "Proje hattı";
            if ((kaynak ?? "").StartsWith(YuzeyOneki, StringComparison.Ordinal)) return kaynak.Substring(YuzeyOneki.Length);
            return kaynak ?? "";
        }
        public string FarkAciklamasi
        {
            get { return KaynakAdi(DigerKaynak) + " − " + KaynakAdi(ReferansKaynagi) + " (" + KaynakAdi(ReferansKaynagi) + " noktalarında)"; }
        }
        public bool YuzeyMi { get { return (Kaynak ?? "").StartsWith(YuzeyOneki, StringComparison.Ordinal); } }
        public string YuzeyAdi { get { return YuzeyMi ? Kaynak.Substring(YuzeyOneki.Length) : ""; } }
        private static readonly Color[] YuzeyRenkleri = { Color.ForestGreen, Color.SaddleBrown, Color.RoyalBlue, Color.DarkMagenta, Color.DarkCyan, Color.OrangeRed, Color.Olive, Color.SlateGray };
        /// <summary>Rengi sırasına göre paletten alınan yeni bir yüzey öğesi.</summary>
        public static KesitOgesi Yuzey(string ad, int sira, OgeGosterimi gosterim)
        {
            return new KesitOgesi { Kaynak = YuzeyOneki + ad, Baslik = ad, Gosterim = gosterim, Renk = YuzeyRenkleri[Math.Abs(sira) % YuzeyRenkleri.Length] };
        }
        public KesitOgesi Kopyala()
        {
            return (KesitOgesi)MemberwiseClone();
        }
        public string Imza()
        {
            return Kaynak + "§" + Baslik + "§" + Gosterim + (YuzeyMi || FarkMi ? "§" + Renk.ToArgb() : "") + (FarkMi ? "§" + FarkKaynagi1 + "§" + FarkKaynagi2 + "§" + FarkReferansi : "");
        }
    }

    /// <summary>
    /// Düşey kesitin alan tablosunda bir satır: türü, malzemesi, etiketi ve gösterilip gösterilmediği.
    /// </summary>
    public class AlanSatiri
    {
        public AlanTuru Tur { get; set; }
        public string Malzeme { get; set; } = "";
        public string Etiket { get; set; } = "";
        public bool Goster { get; set; } = true;
        /// <summary>Satırın gösterilen adı; etiket boşsa malzeme adı ya da "Kazı"/"Dolgu" kullanılır.</summary>
        public string GorunenAd
        {
            get { return string.IsNullOrWhiteSpace(Etiket) ? (Tur == AlanTuru.Malzeme ? Malzeme : (Tur == AlanTuru.Kazi ? "Kazı" : "Dolgu")) : Etiket.Trim(); }
        }
        public AlanSatiri Kopyala() { return (AlanSatiri)MemberwiseClone(); }
        public string Imza() { return Tur + "§" + Malzeme + "§" + Etiket + "§" + Goster; }
    }
}
