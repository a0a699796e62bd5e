/*
 * Carries an operation's outcome with an optional message and code, built through Yeni.
 */
namespace XmlToValnetix.Lisans
{
    internal sealed class IslemCevabi
    {
        public IslemSonucu Sonuc;
        public string Mesaj;
        public string Kod;

        public static IslemCevabi Yeni(IslemSonucu sonuc, string mesaj = null, string kod = null)
        {
            return new IslemCevabi { Sonuc = sonuc, Mesaj = mesaj, Kod = kod };
        }
    }
}
