using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace XmlToValnetix.Cizim
{
	/// <summary>
	/// Stil adı seçimi — etkin listedeki, bu türdeki stillerin adları;
	/// BosOlur ise başta boş bir seçenek de bulunur.
	/// </summary>
	public abstract class StilAdiConverter : StringConverter
	{
		protected abstract Type StilTuru { get; }

		protected virtual bool BosOlur
		{
			get { return true; }
		}
		
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>
		/// Exclusive values make the grid offer a drop-down of these names only, without free text.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// A null active list gives no names, only the blank entry when BosOlur allows it.
			// IsInstanceOfType also matches subclasses of StilTuru.
			var kalem = (CizimStili.EtkinListe ?? new List<CizimStili>())
				.Where(s => StilTuru.IsInstanceOfType(s))
				.Select(s => s.Ad)
				.ToList();
			if (BosOlur) kalem.Insert(0, "");
			return new StandardValuesCollection(kalem);
		}
	}
	
	/// <summary>Stil listesi üzerindeki ortak işlemler — aynı liste ya da aynı
	/// stilin defterde iki kez durmasın diye.</summary>
	public static class StilListesi
	{
		/// <summary>Hazır şablonları gerekirse ekler ve listedeki ilk T türündeki stili döndürür.</summary>
		public static T Varsayilan<T>(List<CizimStili> liste) where T : CizimStili, new()
		{
			HazirlariEkle<T>(liste);
			// First throws if the list had no T and the presets add none.
			return liste.OfType<T>().First();
		}
		
		/// <summary>Listede bu türde hiç stil yoksa hazır şablonları ekler.
		/// Hazır şablonlar HazirStiller metodu üzerinden verilir.</summary>
		public static void HazirlariEkle<T>(List<CizimStili> liste) where T : CizimStili, new()
		{
			// Presets are added only when no style of this type exists; they are never merged by
			// name.
			if (liste.OfType<T>().Any())
				return;
			foreach (var hazir in new T().HazirStiller())
			{
				hazir.Liste = liste;
				liste.Add(hazir);
			}
		}
		
		/// <summary>Ad aranan stil varsa döndürür, yoksa null döndürür.</summary>
		public static T Bul<T>(List<CizimStili> liste, string ad) where T : CizimStili
		{
			if (string.IsNullOrEmpty(ad))
				return null;
			if (liste == null)
				return null;
			return liste.OfType<T>().FirstOrDefault(s => string.Equals(s.Ad, ad, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Kaynak stil listedeyse onu, listede aynı tür ve adda bir stil varsa onu döndürür;
		/// yoksa kaynağın kopyası listeye eklenir ve döndürülür.
		/// </summary>
		public static CizimStili BulVeyaEkle(List<CizimStili> liste, CizimStili kaynak)
		{
			if (kaynak == null)
				return null;
			if (kaynak.Liste == liste && liste.Contains(kaynak))
				return kaynak;
			// Matches the exact runtime type, and the name case-insensitively. The copy keeps the
			// source's name.
			var bulunan = liste.FirstOrDefault(s => s.GetType() == kaynak.GetType() && string.Equals(s.Ad, kaynak.Ad, StringComparison.OrdinalIgnoreCase));
			if (bulunan != null)
				return bulunan;
			bulunan = liste.Contains(kaynak) ? kaynak : kaynak.Kopyala(kaynak.Ad);
			bulunan.Liste = liste;
			liste.Add(bulunan);
			return bulunan;
		}

		/// <summary>İsmi kullanılmayan bir stil adı döndürür.</summary>
		public static string BosAd(List<CizimStili> liste, Type tur, string ad)
		{
			string aday = ad;
			int sayac = 2;
			// Compares the exact type, ignoring case: if "Yol" is taken this gives "Yol (2)", then
			// "Yol (3)".
			while (liste.Any(s => s.GetType() == tur && string.Equals(s.Ad, aday, StringComparison.OrdinalIgnoreCase)))
			{
				aday = ad + " (" + sayac + ")";
				sayac++;
			}
			return aday;
		}

		/// <summary>Listeyi, stil listesindeki T türündeki stillerle ada göre sıralı olarak yeniden doldurur.</summary>
		public static void Sirala<T>(List<T> liste, List<CizimStili> stiller) where T : CizimStili
		{
			// Uses the Turkish culture and ignores case, so i/ı and İ/I sort as in Turkish. The
			// target list is emptied even when no style of type T exists.
			var sirali = stiller.OfType<T>().OrderBy(s => s.Ad, StringComparer.Create(new System.Globalization.CultureInfo("tr-TR"), true)).ToList();
			liste.Clear();
			liste.AddRange(sirali);
		}

		/// <summary>Listenin her ögesini verilen işlevle kopyalar.</summary>
		public static List<T> ListeKopyala<T>(List<T> liste, Func<T, T> kopyala)
		{
			return liste == null ? null : liste.Select(kopyala).ToList();
		}
	}
}
