using System.IO;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// XML dosyasını (LandXML) nesneye okur. Bozuk XML'de XmlSerializer'ın
    /// InvalidOperationException(XmlException) hatası olduğu gibi çağırana geçer.
    /// </summary>
    public class DosyaDeserializer
    {
        public T XmlDeserializer<T>(string dosyaYolu)
        {
            using (var akis = File.OpenRead(dosyaYolu))
            {
                return XmlDeserializer<T>(akis);
            }
        }

        public T XmlDeserializer<T>(Stream akis)
        {
            var serilestirici = new XmlSerializer(typeof(T));
            return (T)serilestirici.Deserialize(akis);
        }
    }
}
