/*
 * Declares the states a licence document can be in and the outcomes of a licence operation.
 */
namespace XmlToValnetix.Lisans
{
    internal enum BelgeDurumu
    {
        Gecerli,
        Yok,
        ImzaGecersiz,
        BilinmeyenSurum,
        BaskaMakine,
        SaatGeriAlinmis,
        SuresiDoldu,
    }

    internal enum IslemSonucu
    {
        Basarili,
        AgYok,
        GirisGerekli,
        Reddedildi,
        YerelHata,
    }
}
