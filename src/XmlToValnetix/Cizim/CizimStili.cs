using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace XmlToValnetix.Cizim
{
	/// <summary>Özellik tablosundaki bir sekme: özelliklerin hangi gruba gireceği,
	/// sekmedeki adı ve isteğe bağlı açıklaması.</summary>
	public sealed class StilSekmesi
	{
		public string Kategori;
		public string Ad;
		public string Aciklama;

		public StilSekmesi(string kategori, string ad, string aciklama = null)
		{
			Kategori = kategori;
			Ad = ad;
			Aciklama = aciklama;
		}
	}

	/// <summary>
	/// Çizim nesneleri için ortak stil tabanı: adlandırılmış ayar kümeleri.
	/// Her stil kendi özellik gruplarını gösterir (Sekmeler).
	/// </summary>
	public abstract class CizimStili
	{
		public const string BilgiK = "Bilgi";

		/// <summary>Bu stilin bulunduğu liste.</summary>
		[NonSerialized] private List<CizimStili> _liste;

		// ---------------------------------------------------------------
		//  Alt sınıfların doldurduğu yapı
		// ---------------------------------------------------------------

		/// <summary>Stilin ait olduğu nesnenin adı.</summary>
		[Browsable(false)]
		public abstract string TurAdi { get; }

		/// <summary>Özellik tablosundaki sekmeler, soldan sağa.</summary>
		[Browsable(false)]
		public abstract IEnumerable<StilSekmesi> Sekmeler { get; }

		/// <summary>Hazır şablonlar.</summary>
		public abstract IEnumerable<CizimStili> HazirStiller();

		// ---------------------------------------------------------------
		//  Ortak yapı
		// ---------------------------------------------------------------

		[Browsable(false)]
		public List<CizimStili> Liste
		{
			get { return _liste; }
			set { _liste = value; }
		}

		[Browsable(false)]
		public int Surum { get; set; }

		/// <summary>Stil adı seçimlerinde kullanılan etkin stil listesi.</summary>
		[Browsable(false)]
		public static List<CizimStili> EtkinListe { get; set; }

		public override string ToString()
		{
			return Ad;
		}

		/// <summary>Değerleri alınmış bir kopya.</summary>
		public CizimStili Kopyala(string ad)
		{
			// MemberwiseClone is shallow: the copy shares the list reference and every
			// reference-typed value with this style until IcerigiKopyala replaces them.
			var yeni = (CizimStili)MemberwiseClone();
			yeni.Ad = ad;
			yeni.IcerigiKopyala();
			return yeni;
		}

		/// <summary>Alt sınıfın liste içerdiği durumlarda kopyalanan değerlerin
		/// kaynaklarına paylaşılmasını önler.</summary>
		protected virtual void IcerigiKopyala()
		{
		}

		/// <summary>Diyalog “Tamam” tıklanınca: değer atayarak yap ki listede duran,
		/// seçili bu stili değiştirsin, başkasını değil.</summary>
		public void Ata(CizimStili kaynak)
		{
			// Working from a copy keeps list-typed values of kaynak from being shared with this
			// style. kaynak must be of this style's runtime type or derived from it, since its
			// values are read through this type's properties.
			var kopya = kaynak.Kopyala(kaynak.Ad);
			// Indexers, Liste and Surum are skipped, so this style keeps its own list membership
			// and version. Read-only info fields such as Olusturan are still writable and do get
			// copied.
			foreach (var p in GetType().GetProperties())
				if (p.CanWrite && p.CanRead && p.GetIndexParameters().Length == 0
					&& p.Name != "Liste" && p.Name != "Surum" && p.DeclaringType != typeof(object))
					p.SetValue(this, p.GetValue(kopya));
			// Runs after the copy so Degistiren, DegistirmeTarihi and Surum reflect this
			// assignment, not the source's values.
			Degisti();
		}

		public void Degisti()
		{
			Degistiren = Environment.UserName;
			DegistirmeTarihi = DateTime.Now;
			Surum++;
		}

		// ---------------------------------------------------------------
		//  Hazır şablonlar
		// ---------------------------------------------------------------

		/// <summary>Verilen ad ve açıklamayla bir hazır şablon oluşturur.</summary>
		/// <typeparam name="T">Stil tipi, ör. yüzey stili</typeparam>
		/// <param name="ayar">Oluşturulan stile uygulanacak ayarlar</param>
		/// <returns>Oluşturulan stil</returns>
		protected static T Hazir<T>(string ad, string aciklama, Action<T> ayar = null) where T : CizimStili, new()
		{
			// Templates get a fixed creator and date instead of the current user and time that the
			// property initializers would stamp.
			var tarih = new DateTime(2026, 1, 1);
			var s = new T
			{
				Ad = ad,
				Aciklama = aciklama,
				Olusturan = "XmlToValnetix",
				Degistiren = "XmlToValnetix",
				OlusturmaTarihi = tarih,
				DegistirmeTarihi = tarih,
			};
			// Runs last, so ayar can override any of the fields set above.
			if (ayar != null) ayar(s);
			return s;
		}

		/// <summary>Listedeki T türündeki stiller.</summary>
		public static IEnumerable<T> Turdekiler<T>(IEnumerable<CizimStili> liste) where T : CizimStili
		{
			// A null list yields an empty sequence, never null.
			return (liste != null ? liste.OfType<T>() : null) ?? Enumerable.Empty<T>();
		}

		// ---------------------------------------------------------------

		[Category(BilgiK), DisplayName("Ad")]
		public string Ad { get; set; } = "Standart";

		[Category(BilgiK), DisplayName("Açıklama")]
		public string Aciklama { get; set; } = "";

		[Category(BilgiK), DisplayName("Oluşturan")]
		[ReadOnly(true)]
		public string Olusturan { get; set; } = Environment.UserName;

		[Category(BilgiK), DisplayName("Oluşturma Tarihi")]
		[ReadOnly(true)]
		public DateTime OlusturmaTarihi { get; set; } = DateTime.Now;

		[Category(BilgiK), DisplayName("Son Değiştiren")]
		[ReadOnly(true)]
		public string Degistiren { get; set; } = Environment.UserName;

		[Category(BilgiK), DisplayName("Değiştirme Tarihi")]
		[ReadOnly(true)]
		public DateTime DegistirmeTarihi { get; set; } = DateTime.Now;
	}
}
