/*
 * Declares an empty public class with only a parameterless constructor.
 */
using System.CodeDom;
using Common.Modeller;

namespace XmlToValnetix
{
    public class XMLdataEkle
    {
        public XMLdataEkle()
        {
        }
    }
}
