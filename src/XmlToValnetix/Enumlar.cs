/*
 * Declares option enums for cant type, rotation axis, edited definition, direction and condition
 * choice, each member labelled by a Description attribute.
 */
using System.ComponentModel;

namespace XmlToValnetix
{
    public enum DeverTuru
    {
        [Description("Demiryolu (mm)")]
        Demiryolu,
        [Description("Karayolu (%)")]
        Karayolu,
    }

    public enum DonmeEkseni
    {
        [Description("Eksen")]
        Eksen,
        [Description("İç kenar")]
        IcKenar,
        [Description("Dış kenar")]
        DisKenar,
    }

    public enum DuzenlenenTanim
    {
        [Description("Yarma tanımı")]
        Yarma,
        [Description("Dolgu tanımı")]
        Dolgu,
    }

    public enum GidisYonu
    {
        [Description("Sağa")]
        Saga,
        [Description("Sola")]
        Sola,
    }

    /// <summary>
    /// Yok is zero, so an unset choice means no condition; Var's label calls for separate cut and
    /// fill definitions.
    /// </summary>
    public enum KosulSecimi
    {
        [Description("Koşul yok")]
        Yok,
        [Description("Var: yarma ve dolgu için ayrı tanım")]
        Var,
    }
}
