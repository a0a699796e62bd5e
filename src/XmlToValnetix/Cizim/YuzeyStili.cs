/*
 * Holds the display settings of a drawn surface and shows them in a property grid, grouped by the
 * Category names below. KotAnalizAraligi is one colour band of the elevation analysis; YuzeyStili
 * keeps a list of such bands next to the equal-interval colour scheme. AnalizRengi blends the
 * scheme colours, VarsayilanKotAraliklari uses it to build an eight-band table, and
 * KotAraligiIndeksi finds the band for a given elevation. Kopyala and Ata both deep-copy the band
 * list so two styles never share it, and Ata then calls Degisti to stamp the change and raise
 * Surum. HazirStiller builds the ready-made templates from property defaults plus small
 * per-template changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
	/// <summary>Kot analizinin bir aralığı: bu kot aralığında Renk kullanılır.</summary>
	public class KotAnalizAraligi
	{
		public Color Renk { get; set; }

		/// <summary>Aralığın başlangıcı (m).</summary>
		public double Alt { get; set; }

		/// <summary>Aralığın bitişi (m).</summary>
		public double Ust { get; set; }

		/// <summary>
		/// Color and double are value types, so a memberwise clone already shares nothing with the
		/// original band.
		/// </summary>
		public KotAnalizAraligi Kopyala()
		{
			return (KotAnalizAraligi)MemberwiseClone();
		}
	}

	/// <summary>
	/// Çizilen yüzeyin görünüm bilgileri — şu kısımların hepsi tek tek açıp
	/// kapatılabilir: iç/dış sınırlar, ana/ara eş yükseklik eğrileri,
	/// noktalar, üçgenler.
	/// </summary>
	public class YuzeyStili
	{
		// ------------------------------------------------------------
		// Grup adları
		// ------------------------------------------------------------

		public const string BilgiK = "Bilgi";
		/// <summary>
		/// These must be constants because attribute arguments have to be compile-time values; each
		/// becomes a property grid category.
		/// </summary>
		public const string SinirK = "Sınırlar";
		public const string EgriK = "Eş Yükseklik Eğrileri";
		public const string NoktaK = "Noktalar";
		public const string UcgenK = "Üçgenler";
		public const string AnalizK = "Analiz";

		// ------------------------------------------------------------
		// Sınırlar
		// ------------------------------------------------------------

		[System.ComponentModel.Category(SinirK)]
		[System.ComponentModel.DisplayName("İç Sınırlar")]
		[System.ComponentModel.Description("Yüzeydeki boşlukların (deliklerin) kenarları.")]
		public bool IcSinirlar { get; set; }

		// ------------------------------------------------------------
		// Noktalar
		// ------------------------------------------------------------

		[System.ComponentModel.Category(NoktaK)]
		[System.ComponentModel.DisplayName("Noktaları Göster")]
		[System.ComponentModel.Description("Kapalıyken noktalar yalnızca yüzey seçiliyken ya da yüzeyin hiç çizgisi yokken işaretlenir.")]
		public bool NoktaGoster { get; set; }

		[System.ComponentModel.Category(NoktaK)]
		[System.ComponentModel.DisplayName("Simge")]
		[System.ComponentModel.TypeConverter(typeof(TurkceEnumConverter))]
		public YuzeyNoktaSimgesi NoktaSimgesi { get; set; }

		// ------------------------------------------------------------
		// Analiz (kot renklendirme — ayrıntılı son bölümde)
		// ------------------------------------------------------------

		[System.ComponentModel.Category(AnalizK)]
		[System.ComponentModel.DisplayName("Kot Analizini Göster")]
		[System.ComponentModel.Description("Üçgenleri ortalama kotlarına göre renkli doldurur.")]
		public bool AnalizGoster { get; set; }

		[System.ComponentModel.Category(AnalizK)]
		[System.ComponentModel.DisplayName("Aralık Yöntemi")]
		[System.ComponentModel.TypeConverter(typeof(TurkceEnumConverter))]
		[System.ComponentModel.Description("Eşit aralık: en düşük–en yüksek kot arası eşit bölünür. Kullanıcı tanımlı: alttaki tablodaki 8 renk ve kot aralığı.")]
		public YuzeyAnalizYontemi AnalizYontemi { get; set; }
		
		[System.ComponentModel.Category(AnalizK)]
		[System.ComponentModel.DisplayName("Renk Şeması")]
		[System.ComponentModel.TypeConverter(typeof(TurkceEnumConverter))]
		[System.ComponentModel.Description("Eşit aralık yönteminde.")]
		
		public YuzeyAnalizSemasi AnalizSemasi { get; set; }

		/// <summary>
		/// True only when the user-defined method is selected and at least one band exists; a null
		/// or empty list gives false even in user-defined mode. It has no setter, so Ata's
		/// reflection loop skips it.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool KullaniciAraligiVar
		{
			get
			{
				return AnalizYontemi == YuzeyAnalizYontemi.KullaniciTanimli
					&& AnalizKotAraliklari != null && AnalizKotAraliklari.Count > 0;
			}
		}

		/// <summary>
		/// VarsayilanKotAraliklari always builds exactly this many bands.
		/// </summary>
		public const int KullaniciAralikSayisi = 8;

		/// <summary>Kotun içinde olduğu aralığın dizini, yoksa -1.</summary>
		public int KotAraligiIndeksi(double kot)
		{
			// Returns -1 for a null or empty list and for an elevation that no band covers.
			var a = AnalizKotAraliklari;
			if (a == null) return -1;
			int n = a.Count;
			for (int i = 0; i < n; i++)
			{
				var ar = a[i];
				// With more than one band, the first band is open downward and the last band is
				// open upward, so values below or above the whole table still get a colour. Middle
				// bands are closed at both ends, and the first match wins. For bands [0,10],
				// [10,20] and [20,30], the elevation 10 gives index 1 and 20 also gives 1. The
				// elevation -5 gives 0 and 50 gives 2. A single band is tested as a closed range
				// only.
				bool son = i == n - 1 && n > 1;
				if (i == 0 && n > 1 ? kot < ar.Ust : son ? kot >= ar.Alt : kot >= ar.Alt && kot <= ar.Ust)
					return i;
			}
			return -1;
		}

		/// <summary>En düşük–en yüksek kot arasını 8 eşit aralığa
		/// böler — tıpkı eşit aralık yöntemindeki gibi; öntanımlı tablo bunun üzerine kurulur.</summary>
		public static List<KotAnalizAraligi> VarsayilanKotAraliklari(double enDusuk, double enYuksek, YuzeyStili renkler)
		{
			// The negated comparison also catches equal, reversed and NaN limits, which all fall
			// back to a 0–100 range.
			if (!(enYuksek > enDusuk)) { enDusuk = 0; enYuksek = 100; }
		    int kac = KullaniciAralikSayisi;
			var liste = new List<KotAnalizAraligi>(kac);
			// Each band spans an equal step, rounded to three decimals. For 100 to 140, the step
			// is 5, so band 0 is [100,105] and band 7 is [135,140]. Colours come from renkler's
			// scheme, so renkler must not be null.
			for (int i = 0; i < kac; i++)
				liste.Add(new KotAnalizAraligi
				{
					Renk = renkler.AnalizRengi(i, kac),
					Alt = Math.Round(enDusuk + (enYuksek - enDusuk) * i / kac, 3),
					Ust = Math.Round(enDusuk + (enYuksek - enDusuk) * (i + 1) / kac, 3),
				});
			return liste;
		}

		// ------------------------------------------------------------
		// Değişim, yineleme, hazır şablonlar
		// ------------------------------------------------------------

		/// <summary>Bu stilin bulunduğu stil listesi.</summary>
		[System.ComponentModel.Browsable(false)]
		public System.Collections.Generic.List<YuzeyStili> Liste { get; set; }

		/// <summary>
		/// Degisti increments this on every change, and Ata deliberately leaves it alone so the
		/// target keeps its own count.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public int Surum { get; set; }

		/// <summary>
		/// Property grids and lists show the style by its name.
		/// </summary>
		public override string ToString()
		{
			return Ad;
		}

		/// <summary>Değerleri alınmış bir kopya.</summary>
		public YuzeyStili Kopyala(string ad)
		{
			// The clone copies every property shallowly, including Liste and Surum, so the copy
			// points at the same containing list without having been added to it.
			YuzeyStili yeni = (YuzeyStili)MemberwiseClone();
			yeni.Ad = ad;
			// Without this, the copy and the source would share one band list, and editing bands
			// in one would change the other.
			yeni.AnalizKotAraliklari = AraliklariKopyala(AnalizKotAraliklari);
			return yeni;
		}

		private static List<KotAnalizAraligi> AraliklariKopyala(List<KotAnalizAraligi> liste)
		{
			// A null source list becomes an empty list, so copies never carry null bands.
			return liste != null ? liste.Select(a => a.Kopyala()).ToList() : new List<KotAnalizAraligi>();
		}

		/// <summary>Diyalog “Tamam” tıklanınca: değer atayarak yap ki listede duran,
		/// seçili bu stili değiştirsin, başkasını değil.</summary>
		public void Ata(YuzeyStili kaynak)
		{
			// Every public writable property is copied, including Ad and the creation fields.
			// Liste and Surum are skipped so this object stays in its own list with its own
			// version. The band list is skipped here and deep-copied below.
			foreach (var p in typeof(YuzeyStili).GetProperties())
				if (p.CanWrite && p.Name != "Liste" && p.Name != "Surum" && p.Name != "AnalizKotAraliklari")
					p.SetValue(this, p.GetValue(kaynak));
			AnalizKotAraliklari = AraliklariKopyala(kaynak.AnalizKotAraliklari);
			// Runs after the copy so the change stamp overwrites the Degistiren and
			// DegistirmeTarihi values just copied from the source.
			Degisti();
		}

		/// <summary>
		/// Records the current OS user and local time, and raises Surum so holders of an older
		/// Surum value can detect the edit.
		/// </summary>
		public void Degisti()
		{
			Degistiren = Environment.UserName;
			DegistirmeTarihi = DateTime.Now;
			Surum++;
		}

		/// <summary>Seçili renk şemasına göre, sayi aralıktan i’incisinin rengi.</summary>
		public Color AnalizRengi(int i, int sayi)
		{
			// i is expected in 0..sayi-1 and is mapped to t in [0,1]. When sayi is 1 or less, t is
			// 0, which gives the first colour.
			double t = sayi <= 1 ? 0 : (double)i / (sayi - 1);
			Color[] dizi;
			switch (AnalizSemasi)
			{
				case YuzeyAnalizSemasi.MaviKirmizi:
					dizi = new[]
					{
						Color.FromArgb(40, 70, 200), Color.FromArgb(60, 190, 220),
						Color.FromArgb(90, 200, 80), Color.FromArgb(240, 220, 60), Color.FromArgb(220, 50, 40),
					};
					break;
				case YuzeyAnalizSemasi.Gri:
					dizi = new[] { Color.FromArgb(40, 40, 40), Color.FromArgb(225, 225, 225) };
					break;
				// Any scheme other than MaviKirmizi and Gri uses this green-to-brown ramp.
				default:
					dizi = new[]
					{
						Color.FromArgb(40, 130, 60), Color.FromArgb(150, 200, 90),
						Color.FromArgb(235, 220, 140), Color.FromArgb(190, 140, 80), Color.FromArgb(120, 75, 40),
					};
					break;
			}
			// Min keeps k+1 inside the array when t is 1; for example, with 5 stops and x=4, k
			// becomes 3 and f becomes 1, so the result is the last colour. Worked case for
			// MaviKirmizi with i=3 and sayi=8: t≈0.4286 and x≈1.714, so k=1 and f≈0.714. That
			// gives R=60+30·0.714→81, G→197 and B=220−140·0.714→120, with channels truncated by
			// the int cast.
			double x = t * (dizi.Length - 1);
			int k = Math.Min(dizi.Length - 2, (int)Math.Floor(x));
			double f = x - k;
			var a = dizi[k];
			var b = dizi[k + 1];
			return Color.FromArgb(
				(int)(a.R + (b.R - a.R) * f),
				(int)(a.G + (b.G - a.G) * f),
				(int)(a.B + (b.B - a.B) * f));
		}

		/// <summary>Hazır şablonlar.</summary>
		public static List<YuzeyStili> HazirStiller()
		{
			// Every template gets this fixed date and the program name as author, rather than the
			// current user and time from the property initializers.
			var tarih = new DateTime(2026, 1, 1);
			YuzeyStili Yeni(string ad, string aciklama)
			{
				return new YuzeyStili
				{
					Ad = ad,
					Aciklama = aciklama,
					Olusturan = "XmlToValnetix",
					Degistiren = "XmlToValnetix",
					OlusturmaTarihi = tarih,
					DegistirmeTarihi = tarih,
				};
			}
			// Each template starts from the property defaults, so Standart, with no changes, is
			// the 10 m / 2 m contour style. The others switch off or retune only what differs.
			return new List<YuzeyStili>
			{
				Yeni("Standart", "Üçgenler, sınır ve eş yükseklik eğrileri (ana 10 m, ara 2 m)."),
				Yeni("Üçgenler ve Noktalar", "Yalnızca üçgen ağı ve noktalar.").Ayarla(s =>
				{
					s.MajorGoster = s.MinorGoster = false;
					s.SinirGoster = false;
					s.NoktaGoster = true;
				}),
				Yeni("Sınır", "Yalnızca yüzeyin dış ve iç sınırları.").Ayarla(s =>
				{
					s.MajorGoster = s.MinorGoster = false;
					s.UcgenGoster = false;
				}),
				Yeni("TR 0.1m ve 0.5m Aralıklı Eğriler", "Ana eş yükseklik eğrileri 0.5 m'de bir\r\nAra eş yükseklik eğrileri 0.1 m'de bir").Ayarla(s =>
				{
					s.UcgenGoster = false;
					s.MajorAralik = 0.5;
					s.MinorAralik = 0.1;
				}),
				Yeni("TR 1m ve 5m Aralıklı Eğriler", "Ana eş yükseklik eğrileri 5 m'de bir\r\nAra eş yükseklik eğrileri 1 m'de bir").Ayarla(s =>
				{
					s.UcgenGoster = false;
					s.MajorAralik = 5;
					s.MinorAralik = 1;
				}),
				Yeni("Kot Analizi", "Üçgenler kotlarına göre renklendirilir; ana eğriler 5 m'de bir.").Ayarla(s =>
				{
					s.UcgenGoster = false;
					s.MinorGoster = false;
					s.MajorAralik = 5;
					s.MajorRenk = Color.DimGray;
					s.AnalizGoster = true;
				}),
			};
		}

		/// <summary>
		/// Applies the changes to this instance and returns it, so it can be chained inside the
		/// list initializer.
		/// </summary>
		private YuzeyStili Ayarla(System.Action<YuzeyStili> ayar)
		{
			ayar(this);
			return this;
		}
		
		/// <summary>
		/// The initializers capture the OS user and clock when the object is constructed. Ata and
		/// Kopyala overwrite or keep these values, and Degisti refreshes the change fields.
		/// </summary>
		[System.ComponentModel.Category(BilgiK)]
		[System.ComponentModel.DisplayName("Ad")]
		public string Ad { get; set; } = "Standart";

		[System.ComponentModel.Category(BilgiK)]
		[System.ComponentModel.DisplayName("Açıklama")]
		public string Aciklama { get; set; } = "";

		[System.ComponentModel.Category(BilgiK)]
		[System.ComponentModel.DisplayName("Oluşturan")]
		[System.ComponentModel.ReadOnly(true)]
		public string Olusturan { get; set; } = Environment.UserName;

		[System.ComponentModel.Category(BilgiK)]
		[System.ComponentModel.DisplayName("Oluşturma Tarihi")]
		[System.ComponentModel.ReadOnly(true)]
		public DateTime OlusturmaTarihi { get; set; } = DateTime.Now;

		[System.ComponentModel.Category(BilgiK)]
		[System.ComponentModel.DisplayName("Son Değiştiren")]
		[System.ComponentModel.ReadOnly(true)]
		public string Degistiren { get; set; } = Environment.UserName;

		[System.ComponentModel.Category(BilgiK)]
		[System.ComponentModel.DisplayName("Değiştirme Tarihi")]
		[System.ComponentModel.ReadOnly(true)]
		public DateTime DegistirmeTarihi { get; set; } = DateTime.Now;

		// ------------------------------------------------------------
		// Sınırlar
		// ------------------------------------------------------------

		[System.ComponentModel.Category(SinirK)]
		[System.ComponentModel.DisplayName("Sınırları Göster")]
		public bool SinirGoster { get; set; } = true;

		[System.ComponentModel.Category(SinirK)]
		[System.ComponentModel.DisplayName("Dış Sınırlar")]
		[System.ComponentModel.Description("Yüzeyin dış kenarı.")]
		
		public bool DisSinirlar { get; set; } = true;

		[System.ComponentModel.Category(SinirK)]
		[System.ComponentModel.DisplayName("Renk")]
		[System.ComponentModel.Description("Boşsa yüzeyin rengi kullanılır.")]
		public Color SinirRenk { get; set; } = Color.Empty;

		[System.ComponentModel.Category(SinirK)]
		[System.ComponentModel.DisplayName("Kalınlık (piksel)")]
		public float SinirKalinlik { get; set; } = 2f;

		// ------------------------------------------------------------
		// Eş yükseklik eğrileri
		// ------------------------------------------------------------

		[System.ComponentModel.Category(EgriK)]
		[System.ComponentModel.DisplayName("Ana Eğri Aralığı (m)")]
		[System.ComponentModel.Description("Ana (major) eğrilerin kot aralığı.")]
		
		public double MajorAralik { get; set; } = 10;

		[System.ComponentModel.Category(EgriK)]
		[System.ComponentModel.DisplayName("Ara Eğri Aralığı (m)")]
		[System.ComponentModel.Description("Ara (minor) eğrilerin kot aralığı. Ana eğriye denk gelen ara eğri çizilmez.")]
		public double MinorAralik { get; set; } = 2;

		[System.ComponentModel.Category(EgriK)]
		[System.ComponentModel.DisplayName("Ana Eğrileri Göster")]
		public bool MajorGoster { get; set; } = true;

		[System.ComponentModel.Category(EgriK)]
		[System.ComponentModel.DisplayName("Ana Eğri Rengi")]
		public Color MajorRenk { get; set; } = Color.Red;

		[System.ComponentModel.Category(EgriK)]
		[System.ComponentModel.DisplayName("Ana Eğri Kalınlığı (piksel)")]
		public float MajorKalinlik { get; set; } = 1.5f;

		[System.ComponentModel.Category(EgriK)]
		[System.ComponentModel.DisplayName("Ara Eğrileri Göster")]
		public bool MinorGoster { get; set; } = true;

		[System.ComponentModel.Category(EgriK)]
		[System.ComponentModel.DisplayName("Ara Eğri Rengi")]
		public Color MinorRenk { get; set; } = Color.Gray;

		[System.ComponentModel.Category(EgriK)]
		[System.ComponentModel.DisplayName("Ara Eğri Kalınlığı (piksel)")]
		public float MinorKalinlik { get; set; } = 1f;

		// ------------------------------------------------------------
		// Noktalar
		// ------------------------------------------------------------

		[System.ComponentModel.Category(NoktaK)]
		[System.ComponentModel.DisplayName("Renk")]
		[System.ComponentModel.Description("Boşsa yüzeyin rengi kullanılır.")]
		public Color NoktaRenk { get; set; } = Color.Empty;

		[System.ComponentModel.Category(NoktaK)]
		[System.ComponentModel.DisplayName("Boyut (piksel)")]
		public int NoktaBoyutu { get; set; } = 4;

		// ------------------------------------------------------------
		// Üçgenler
		// ------------------------------------------------------------

		[System.ComponentModel.Category(UcgenK)]
		[System.ComponentModel.DisplayName("Üçgenleri Göster")]
		public bool UcgenGoster { get; set; } = true;

		[System.ComponentModel.Category(UcgenK)]
		[System.ComponentModel.DisplayName("Renk")]
		[System.ComponentModel.Description("Boşsa yüzeyin rengi kullanılır.")]
		public Color UcgenRenk { get; set; } = Color.Empty;

		[System.ComponentModel.Category(UcgenK)]
		[System.ComponentModel.DisplayName("Kalınlık (piksel)")]
		public float UcgenKalinlik { get; set; } = 1f;

		// ------------------------------------------------------------
		// Analiz (kot renklendirme)
		// ------------------------------------------------------------


		[System.ComponentModel.Category(AnalizK)]
		[System.ComponentModel.DisplayName("Aralık Sayısı")]
		[System.ComponentModel.Description("Eşit aralık yönteminde.")]
		public int AnalizAralikSayisi { get; set; } = 8;

		[System.ComponentModel.Category(AnalizK)]
		[System.ComponentModel.DisplayName("Saydamlık (%)")]
		public int AnalizSaydamlik { get; set; } = 40;

		/// <summary>Kullanıcı tanımlı aralıklar.</summary>
		[System.ComponentModel.Browsable(false)]
		public System.Collections.Generic.List<KotAnalizAraligi> AnalizKotAraliklari { get; set; } = new System.Collections.Generic.List<KotAnalizAraligi>();
		
		// ------------------------------------------------------------

		public YuzeyStili()
		{
		}

		/// <summary>
		/// One shared instance with all defaults; readonly fixes only the reference, and its
		/// properties can still be set.
		/// </summary>
		public static readonly YuzeyStili Varsayilan = new YuzeyStili();
	}
}
