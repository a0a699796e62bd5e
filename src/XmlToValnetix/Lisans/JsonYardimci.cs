/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, using UTF-8 and the
 * types' DataMember names.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace XmlToValnetix.Lisans
{
    internal static class JsonYardimci
    {
        /// <summary>
        /// Returns the UTF-8 JSON of nesne as a string, using the member names given in the type's
        /// DataContract attributes.
        /// </summary>
        public static string Yaz<T>(T nesne)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, nesne);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Returns null instead of throwing for blank input, malformed JSON, or a parsed value that
        /// is not a T; the "as T" cast yields null in the last case.
        /// </summary>
        public static T Oku<T>(string json) where T : class
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                    return serializer.ReadObject(ms) as T;
            }
            catch (SerializationException) { return null; }
            catch (System.InvalidCastException) { return null; }
            catch (System.ArgumentException) { return null; }
        }
    }
}
