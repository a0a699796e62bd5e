/*
 * Holds the drawing style of one profile-view component, for editing in a property grid and saving
 * as XML. Colours are excluded from direct XML serialization. They travel as text through
 * RenkMetni and TabakaRengiMetni, which convert with ProfilEtiketStili's colour helpers.
 */
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Profil görünümünün bir bileşeninin (ızgara, yazı, profil çizgisi, bant...) çizim stili:
    /// tabaka, renk, kalınlık, çizgi tipi. Renk boşsa tabakanın rengi kullanılır; tabaka çizimde
    /// yoksa <see cref="TabakaRengi"/> (boşsa bileşen rengi) ile oluşturulur.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BilesenStili
    {
        public BilesenStili() { }

        public BilesenStili(string tabaka, Color renk)
        {
            Tabaka = tabaka;
            Renk = renk;
        }

        /// <summary>
        /// Constructors chain upward, so each longer overload first sets the shorter one's fields.
        /// Properties a constructor does not set keep their initializer defaults.
        /// </summary>
        public BilesenStili(string tabaka, Color renk, double kalinlik) : this(tabaka, renk)
        {
            Kalinlik = kalinlik;
        }

        public BilesenStili(string tabaka, Color renk, double kalinlik, bool gorunur) : this(tabaka, renk, kalinlik)
        {
            Gorunur = gorunur;
        }

        [DisplayName("Görünür")]
        public bool Gorunur { get; set; } = true;

        [DisplayName("Tabaka"), Description("Boşsa profil görünümünün tabakası.")]
        public string Tabaka { get; set; } = "";

        [DisplayName("Renk"), Description("Boş (Empty): tabakanın rengi.")]
        [XmlIgnore]
        public Color Renk { get; set; } = Color.Empty;

        [DisplayName("Tabaka Rengi"), Description("Tabaka çizimde yoksa oluşturulurken verilen renk; boşsa bileşenin rengi.")]
        [XmlIgnore]
        public Color TabakaRengi { get; set; } = Color.Empty;

        /// <summary>
        /// Exists only for serialization: the serializer reads and writes this string, and setting
        /// it replaces Renk. It is hidden from the property grid so the colour does not appear
        /// twice.
        /// </summary>
        [Browsable(false)]
        [XmlElement("Renk")]
        public string RenkMetni
        {
            get => ProfilEtiketStili.RenkYaz(Renk);
            set => Renk = ProfilEtiketStili.RenkOku(value);
        }

        [Browsable(false)]
        [XmlElement("TabakaRengi")]
        public string TabakaRengiMetni
        {
            get => ProfilEtiketStili.RenkYaz(TabakaRengi);
            set => TabakaRengi = ProfilEtiketStili.RenkOku(value);
        }

        [DisplayName("Kalınlık (mm)"), Description("0: tabakanın kalınlığı.")]
        public double Kalinlik { get; set; }

        [DisplayName("Çizgi Tipi")]
        public CizgiTipi CizgiTipi { get; set; } = CizgiTipi.Surekli;

        [DisplayName("Çizgi Tipi Ölçeği")]
        public double CizgiTipiOlcegi { get; set; } = 1;

        /// <summary>
        /// Shallow copy via MemberwiseClone: reference-type members would be shared, while strings,
        /// numbers, flags and Color values are copied by value or are immutable.
        /// </summary>
        public BilesenStili Kopyala() => (BilesenStili)MemberwiseClone();
    }
}
