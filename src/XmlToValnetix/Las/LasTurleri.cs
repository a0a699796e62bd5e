/*
 * Declares a legend-row contract exposing a colour and a settable tick state, plus enums for
 * coordinate datum, section type and data source.
 */
using System.Drawing;

namespace XmlToValnetix.Las
{
    internal interface ILejantSatiri
    {
        Color Renk { get; }
        bool Tikli { get; set; }
    }

    public enum KoordinatDatumu
    {
        Ed50,
        Itrf96,
        Wgs84,
    }

    public enum LasKesitTipi
    {
        YakinNoktalar,
        Zemin,
        Tunel,
    }

    public enum LasVeriKaynagi
    {
        Lidar,
        Fotogrametri,
    }
}
