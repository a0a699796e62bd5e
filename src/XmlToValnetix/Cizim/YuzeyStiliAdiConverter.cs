/*
 * Fills a property grid dropdown with the names of the styles in the list that holds the edited
 * surface's style. Only those names are accepted.
 */
using System.ComponentModel;
using System.Linq;

namespace XmlToValnetix.Cizim
{
	/// <summary>
	/// “Stil” seçimi açılır listesi — yüzeyin stilinin bulunduğu listedeki
	/// stil adlarından yalnızca biri seçilebilir.
	/// </summary>
	public class YuzeyStiliAdiConverter : StringConverter
	{
		/// <summary>
		/// Offered only when the grid is editing a YuzeyNesnesi whose style belongs to a list;
		/// otherwise, including with no context, the grid gives no list of choices.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return (context?.Instance as YuzeyNesnesi)?.Stil?.Liste != null;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			var liste = (context?.Instance as YuzeyNesnesi)?.Stil?.Liste;
			// Names keep the list order and are not de-duplicated; with no list, an empty set is
			// returned.
			return new StandardValuesCollection(liste == null ? new string[0] : liste.Select(s => s.Ad).ToArray());
		}
	}
}
