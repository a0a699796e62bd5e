/*
 * Defines a named slope-hatching pattern: colour, line spacing, line width, and the long/short
 * sequence set by Desen and KisaOran. UzunMu decides whether the line at a given index is long or
 * short, and Oran turns that into a width fraction, so a drawer can get each line's length from
 * its index. Imza joins every setting into one string. Static factories supply standard fill and
 * cut patterns as new instances on each call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace XmlToValnetix.Cizim
{
    /// <summary>Şev çizgileri desenini üreten ad verilmiş kalıp (örneğin "Dolgu Şevi").</summary>
    public class SevKalibi
    {
        /// <summary>Uzun ve kısa çizgilerin sıralanma deseni.</summary>
        [DisplayName("Desen")]
        [System.ComponentModel.TypeConverter(typeof(TurkceEnumConverter))]
        public SevDeseni Desen { get; set; }

        /// <summary>
        /// ToString returns this name, so lists show the pattern by it.
        /// </summary>
        [DisplayName("Kalıp Adı")] public string Ad { get; set; } = "";
        [DisplayName("Renk")] public Color Renk { get; set; } = Color.ForestGreen;

        /// <summary>Çizgiler arasındaki mesafe (metre).</summary>
        [DisplayName("Çizgi Aralığı (m)")]
        [Description("Şev boyunca ardışık iki çizgi arası. Uzaktan bakışta çizgiler sıklaşmasın diye aralık ekranda kendiliğinden büyür.")]
        public double Aralik { get; set; } = 2.0;

        /// <summary>Şev genişliğine göre kısa çizginin oranı.</summary>
        [DisplayName("Kısa Çizgi Oranı")]
        [Description("Kısa çizginin şev genişliğine oranı (0.1 - 0.9).")]
        public double KisaOran { get; set; } = 0.5;

        [DisplayName("Kalınlık (piksel)")]
        public float Kalinlik { get; set; } = 1.0f;

        public override string ToString() => Ad;

        /// <summary>
        /// All properties are value types or strings, so the memberwise copy can be edited without
        /// changing the original.
        /// </summary>
        public SevKalibi Kopyala() => (SevKalibi)MemberwiseClone();

        /// <summary>Verilen sıra numarasındaki çizginin uzun mu kısa mı olduğu.</summary>
        public bool UzunMu(long i)
        {
            // UzunIkiKisa makes indices 0, 3, 6, ... long, giving long, short, short. Any pattern
            // not listed alternates, with long lines on even indices. A negative index such as -3
            // counts as long, and -1 as short.
            switch (Desen)
            {
                case SevDeseni.UzunIkiKisa: return i % 3 == 0;
                case SevDeseni.HepsiUzun: return true;
                default: return i % 2 == 0;
            }
        }

        /// <summary>Kısa çizginin genişlik oranı (uzunsa 1, kısaysa ayar değeri - 0.1..0.9 arası).</summary>
        public double Oran(long i) => UzunMu(i) ? 1.0 : Math.Max(0.1, Math.Min(0.9, KisaOran));

        /// <summary>Kalıbın tüm ayarlarını birleştiren imza metni (önbellek anahtarı olarak kullanılabilir).</summary>
        public string Imza() => Ad + "|" + Renk.ToArgb() + "|" + Aralik + "|" + Desen + "|" + KisaOran + "|" + Kalinlik;

        /// <summary>
        /// The two standard patterns differ only in name and colour; Desen keeps its default value,
        /// Aralik is 2 m and KisaOran is 0.5.
        /// </summary>
        public static SevKalibi VarsayilanDolgu() => new SevKalibi { Ad = "Dolgu Şevi (Standart)", Renk = Color.ForestGreen };
        public static SevKalibi VarsayilanYarma() => new SevKalibi { Ad = "Yarma Şevi (Standart)", Renk = Color.Sienna };

        /// <summary>Hazır şev kalıpları.</summary>
        public static List<SevKalibi> HazirKaliplar() => new List<SevKalibi>
        {
            VarsayilanDolgu(),
            VarsayilanYarma(),
            new SevKalibi { Ad = "Dolgu Şevi (Sık)", Renk = Color.ForestGreen, Aralik = 1.0 },
            new SevKalibi { Ad = "Yarma Şevi (Sık)", Renk = Color.Sienna, Aralik = 1.0 },
            new SevKalibi { Ad = "Dolgu Şevi (Uzun - iki kısa)", Renk = Color.SeaGreen, Desen = SevDeseni.UzunIkiKisa, KisaOran = 0.35 },
            new SevKalibi { Ad = "Yarma Şevi (Uzun - iki kısa)", Renk = Color.Firebrick, Desen = SevDeseni.UzunIkiKisa, KisaOran = 0.35 },
            new SevKalibi { Ad = "Harita (Siyah, seyrek)", Renk = Color.Black, Aralik = 4.0 },
            new SevKalibi { Ad = "Yalnız Uzun Çizgiler", Renk = Color.DimGray, Desen = SevDeseni.HepsiUzun, Aralik = 3.0 },
        };
    }
}
