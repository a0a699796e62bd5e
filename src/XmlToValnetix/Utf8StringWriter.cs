/*
 * StringWriter that reports UTF-8 as its encoding instead of UTF-16.
 */
using System.IO;
using System.Text;



namespace XmlToValnetix
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
