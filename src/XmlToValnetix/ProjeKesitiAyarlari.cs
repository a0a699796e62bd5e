/*
 * Plain holder for a route path, drawing objects, a flag and a DeverTablosu whose field starts as
 * a new instance rather than null.
 */
using System.Collections.Generic;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    public class ProjeKesitiAyarlari
    {
        public string GuzergahYolu;
        public List<CizimNesnesi> TipKesitNesneleri;
        public bool DeverUygula;
        public DeverTablosu DeverTablosu = new DeverTablosu();
    }
}
