/*
 * Tabaka is a layer record whose ToString returns Ad. TabakaAdiConverter offers the names in the
 * layer list of the edited CizimNesnesi's layer as a fixed drop-down of strings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    public class Tabaka
    {
        public string Ad;
        public System.Drawing.Color Renk = System.Drawing.Color.Black;
        public double CizgiKalinligi;
        public bool Gorunur = true;
        public bool Kilitli;
        public List<Tabaka> Liste;

        public override string ToString() => Ad;
    }

    public class TabakaAdiConverter : StringConverter
    {
        /// <summary>
        /// A list is offered only when the edited object is a CizimNesnesi whose Tabaka has a
        /// non-null Liste.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) =>
            (context?.Instance as CizimNesnesi)?.Tabaka?.Liste != null;

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var liste = (context?.Instance as CizimNesnesi)?.Tabaka?.Liste;
            // With no list an empty set is returned instead of null.
            return new StandardValuesCollection(liste == null
                ? new string[0]
                : liste.Select(t => t.Ad).ToArray());
        }
    }
}
