/*
 * Declares nested types for the drawing form: a four-value box struct, a delegate type for
 * per-point transform functions, and enums listing edit commands and selection combine modes.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public partial class CizimEkrani : Form
    {
        /// <summary>
        /// Auto layout lets the runtime order the fields, so this struct cannot be passed to native
        /// code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct SinirKutusu
        {
            public double minX, minY, maxX, maxY;
        }
        /// <summary>
        /// Returns a bool and gives back the new coordinates plus two further values, donus and
        /// olcek.
        /// </summary>
        private delegate bool YerelDonusumIslevi(double x, double y,
            out double yeniX, out double yeniY, out double donus, out double olcek);

        #region DuzenKomutları
        /// <summary>
        /// Yok is the first member, so an unset field of this type equals Yok.
        /// </summary>
        private enum DuzenKomutu
        {
            Yok, PanoyaKopyala, PanoyaKes, ReferansKopyala, Yapistir,
            Uzat, KoseBirlestir, Paralel, Aynala, Hizala, Patlat,
            CokluDogru, TopluDegistir,
            Cit, CokluDogruCiz, NoktaAt, YayCiz, YaziYaz,
            OlcuDogrusal, OlcuHizali, OlcuAcisal, OlcuYaricap, OlcuCap,
            Kilavuz, Sil,
            FeatureLineCiz,
            FeatureLineObjeden,
            YuzeyTanimiEkle,
            PencereYakinlas,
            YazdirmaPenceresi,
            SecilenlereYakinlas,
            EnOneGetir, EnArkayaGonder, BirOne, BirArkaya,
            BlokOlustur, BlokDuzenle, BlokBazNoktasi,
        }

        /// <summary>
        /// Yeni is the default value.
        /// </summary>
        private enum SecimBirlesimi { Yeni, Ekle, Cikar, SecimIcinde }
        #endregion
    }
}
