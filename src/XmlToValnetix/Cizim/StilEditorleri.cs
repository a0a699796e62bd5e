/*
 * Five thin converters, one per style class. Each overrides StilTuru to tell the shared
 * StilAdiConverter base which CizimStili type it serves, so a property of that style type can be
 * edited by picking a style name.
 */
using System.Windows.Forms;
using XmlToValnetix.Cizim;

namespace XmlToValnetix.Cizim
{
    /// <summary>Kod seti stili seçimi.</summary>
    public class KodSetiStiliAdiConverter : StilAdiConverter
    {
        /// <summary>
        /// Only the returned type differs between these converters; adding a new style class needs
        /// another subclass like this one.
        /// </summary>
        protected override System.Type StilTuru { get { return typeof(KodSetiStili); } }
    }

    /// <summary>Kesit stili seçimi.</summary>
    public class KesitStiliAdiConverter : StilAdiConverter
    {
        protected override System.Type StilTuru { get { return typeof(KesitStili); } }
    }

    /// <summary>Kesit görünüm stili seçimi.</summary>
    public class KesitGorunumStiliAdiConverter : StilAdiConverter
    {
        protected override System.Type StilTuru { get { return typeof(KesitGorunumStili); } }
    }

    /// <summary>Hacim tablosu stili seçimi.</summary>
    public class HacimTablosuStiliAdiConverter : StilAdiConverter
    {
        protected override System.Type StilTuru { get { return typeof(HacimTablosuStili); } }
    }

    /// <summary>Koridor stili seçimi.</summary>
    public class KoridorStiliAdiConverter : StilAdiConverter
    {
        protected override System.Type StilTuru { get { return typeof(KoridorStili); } }
    }
}
