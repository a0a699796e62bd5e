/*
 * Private enumerations nested in the partial form class, for use by its other parts.
 */
namespace XmlToValnetix.Las
{
    public partial class LasGoruntuleyiciForm : OlcekliForm
    {
        private enum DuzenKomutu { Sec, CokluDogru, KoseEkle, KoseSil, Bol, Paralel, Olc }

        private enum Renklendirme { Kot, Sinif, Yogunluk, Renk }

        /// <summary>
        /// An unassigned field of this type defaults to Yok, its first member.
        /// </summary>
        private enum YakalamaTuru { Yok, Kose, Bulut, Serbest }
    }
}
