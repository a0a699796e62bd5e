/*
 * Declares contracts that drawing objects can take on: a kilometre range with a definition name,
 * library metadata, style rebinding, movable grips, and positioned objects built from parts that
 * can be copied.
 */
using System;
using System.Collections.Generic;

namespace XmlToValnetix.Cizim
{
    public interface IKmAraligi
    {
        double BaslangicKm { get; set; }
        double BitisKm { get; set; }
        string TanimAdi { get; }
    }

    public interface IKutuphaneOgesi
    {
        string Ad { get; set; }
        string Kategori { get; set; }
        string Aciklama { get; set; }
    }

    public interface IStilliNesne
    {
        /// <summary>
        /// The argument maps one CizimStili to another, so an implementer can swap each style it
        /// holds for the returned one.
        /// </summary>
        void StilleriBagla(Func<CizimStili, CizimStili> bagla);
    }

    public interface ITutamacli
    {
        IList<double[]> TutamaclariAl();
        bool TutamacTasi(int tutamac, double x, double y);
    }

    public interface IYerlesikParcaliNesne
    {
        double KonumX { get; set; }
        double KonumY { get; set; }
        List<CizimNesnesi> Parcalar();
        CizimNesnesi KopyaAl();
    }
}
