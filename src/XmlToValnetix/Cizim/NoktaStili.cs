/*
 * Defines the styles used to draw survey points. NoktaStili draws a marker shape of a given pixel
 * size at a screen point. NoktaEtiketStili builds a point's label lines from its name, elevation,
 * code and sheet. TanimAnahtariSeti maps point codes to a symbol style, a label style and a layer
 * through wildcard keys. Its Uygula method walks the points, takes the first key that matches each
 * code, looks up the named styles in a supplied list, asks a layer finder for the layer, and
 * counts the points it changed. The two converters name the style type offered to the key's
 * style-name properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Noktanın simgesi: kendi başına bir çizim stili. Rengi boşsa noktanın (tabakanın)
    /// rengiyle çizilir.
    /// </summary>
    public class NoktaStili : CizimStili
    {
        public override string TurAdi { get { return "Nokta Stili"; } }

        /// <summary>Sekme kategorisi.</summary>
        public const string SimgeK = "Simge";

        /// <summary>Simge şekli. <see cref="NoktaSimgesi.Yok"/>: nokta hiç çizilmez.</summary>
        [Category(SimgeK), DisplayName("Simge")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        public NoktaSimgesi Simge { get; set; }

        /// <summary>Simge boyutu: ekran pikseli.</summary>
        [Category(SimgeK), DisplayName("Boyut (piksel)"),
         Description("Simgenin ekrandaki genişliği. Görünüm'de noktalar ölçekliyse simge, "
                   + "Nokta Simge Boyu'nun (mm) bu boy / 6 katıdır ve ölçekle büyür.")]
        public float Boyut { get; set; } = 6f;

        /// <summary>Simge rengi; boşsa noktanın (tabakasının) rengiyle çizilir.</summary>
        [Category(SimgeK), DisplayName("Renk"),
         Description("Boşsa objenin (tabakanın) rengi kullanılır.")]
        public Color Renk { get; set; } = Color.Empty;

        /// <summary>Çizgi kalınlığı (ekran pikseli).</summary>
        [Category(SimgeK), DisplayName("Kalınlık (piksel)")]
        public float Kalinlik { get; set; } = 1.5f;

        /// <summary>
        /// A single shared instance with the property defaults (Boyut 6, Kalinlik 1.5, Renk empty).
        /// Changing its properties changes them for every reader of this field.
        /// </summary>
        public static readonly NoktaStili Varsayilan = new NoktaStili();

        public override IEnumerable<StilSekmesi> Sekmeler
        {
            get
            {
                // The tab is keyed by SimgeK, the same constant used in the properties' Category
                // attributes.
                return new[]
                {
                    new StilSekmesi(SimgeK, SimgeK,
                        "Simge boyutu ekran pikselidir (Görünüm'de noktalar ölçekliyse kağıt "
                      + "mm'sine oranlanır). Renk boşsa nokta tabakasının (ya da kendi) rengiyle "
                      + "çizilir."),
                };
            }
        }

        public override IEnumerable<CizimStili> HazirStiller()
        {
            // Each preset is named and described, and a lambda adjusts only the fields that differ
            // from the defaults; "Standart" passes null instead of a lambda. "Röper" is the only
            // preset with a fixed colour (Firebrick), so it does not follow the layer colour.
            // "Detay Noktası" also thins the stroke to 1 px.
            return new CizimStili[]
            {
                Hazir<NoktaStili>("Standart", "Küçük artı.", null),
                Hazir<NoktaStili>("Poligon", "Daire içinde artı.",
                      s => { s.Simge = NoktaSimgesi.DaireArti; s.Boyut = 11f; }),
                Hazir<NoktaStili>("Röper", "Üçgen.", s =>
                      { s.Simge = NoktaSimgesi.Ucgen; s.Boyut = 11f; s.Renk = Color.Firebrick; }),
                Hazir<NoktaStili>("Sınır Taşı", "Kare içinde artı.",
                      s => { s.Simge = NoktaSimgesi.KareArti; s.Boyut = 9f; }),
                Hazir<NoktaStili>("Detay Noktası", "Çarpı.",
                      s => { s.Simge = NoktaSimgesi.Carpi; s.Boyut = 6f; s.Kalinlik = 1f; }),
                Hazir<NoktaStili>("Nokta", "Küçük dolu daire.",
                      s => { s.Simge = NoktaSimgesi.Nokta; s.Boyut = 4f; }),
            };
        }

        /// <summary>Verilen simgeyi (piksel boyutuyla) verilen renkte çizer.
        /// <see cref="NoktaSimgesi.Yok"/>'ta hiçbir şey çizmez.</summary>
        public static void SimgeCiz(Graphics grafik, PointF p, NoktaSimgesi simge, float boyut,
                                    Color renk, float kalinlik)
        {
            // Returns before a pen is created, so Yok costs no GDI objects.
            if (simge == NoktaSimgesi.Yok)
                return;
            // Half the pixel size, with a floor of 1. For example, Boyut 6 gives r = 3, so the
            // plus arms span 6 px. Boyut 1 gives r = 1 instead of 0.5, so the symbol never shrinks
            // below 2 px across.
            float r = Math.Max(1f, boyut / 2f);  // simge yarıçapı
            // The pen is disposed when the switch finishes. The local Arti and Carpi functions
            // capture this pen, p and r, so they can only be called inside this block.
            using (Pen kalem = new Pen(renk, kalinlik))
            {
                void Arti()
                {
                    grafik.DrawLine(kalem, p.X - r, p.Y, p.X + r, p.Y);
                    grafik.DrawLine(kalem, p.X, p.Y - r, p.X, p.Y + r);
                }
                // k is the half-length of each diagonal along both axes, so an arm tip lies k·√2
                // from the centre.
                void Carpi(float k)
                {
                    grafik.DrawLine(kalem, p.X - k, p.Y - k, p.X + k, p.Y + k);
                    grafik.DrawLine(kalem, p.X - k, p.Y + k, p.X + k, p.Y - k);
                }
                // Any simge value without a case here draws nothing; the pen is still created and
                // then disposed.
                switch (simge)
                {
                    case NoktaSimgesi.Arti:
                        Arti();
                        break;
                    case NoktaSimgesi.Carpi:
                        // A bare cross uses k = 0.75r. With Boyut 6 that gives k = 2.25, so the
                        // tips reach about 3.18 px from the centre, close to the plus arms' reach
                        // of 3.
                        Carpi(r * 0.75f);
                        break;
                    case NoktaSimgesi.Daire:
                        grafik.DrawEllipse(kalem, p.X - r, p.Y - r, 2 * r, 2 * r);
                        break;
                    case NoktaSimgesi.DaireArti:
                        grafik.DrawEllipse(kalem, p.X - r, p.Y - r, 2 * r, 2 * r);
                        Arti();
                        break;
                    case NoktaSimgesi.DaireCarpi:
                        grafik.DrawEllipse(kalem, p.X - r, p.Y - r, 2 * r, 2 * r);
                        // Inside a circle k drops to 0.7r. The tips then sit at 0.7·√2 ≈ 0.99r,
                        // just inside the circle's edge instead of crossing it.
                        Carpi(r * 0.7f);
                        break;
                    case NoktaSimgesi.Kare:
                        grafik.DrawRectangle(kalem, p.X - r, p.Y - r, 2 * r, 2 * r);
                        break;
                    case NoktaSimgesi.KareArti:
                        grafik.DrawRectangle(kalem, p.X - r, p.Y - r, 2 * r, 2 * r);
                        Arti();
                        break;
                    case NoktaSimgesi.Ucgen:
                        // The three vertices lie on a circle of radius r at the top and at ±30°
                        // below the horizontal (cos 30° ≈ 0.87, sin 30° = 0.5), so the triangle is
                        // equilateral and centred on p.
                        grafik.DrawPolygon(kalem, new[]
                        {
                            new PointF(p.X, p.Y - r),
                            new PointF(p.X + r * 0.87f, p.Y + r * 0.5f),
                            new PointF(p.X - r * 0.87f, p.Y + r * 0.5f),
                        });
                        break;
                    case NoktaSimgesi.Nokta:
                        // The dot is filled with a brush of the same colour, so Kalinlik has no
                        // effect on this shape.
                        using (SolidBrush firca = new SolidBrush(renk))
                            grafik.FillEllipse(firca, p.X - r, p.Y - r, 2 * r, 2 * r);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Noktanın numara/kot/kod/pafta yazısı: kendi başına bir çizim stili. İçeriği, yazı
    /// boyunu, konumunu ve rengini belirler.
    /// </summary>
    public class NoktaEtiketStili : CizimStili
    {
        public override string TurAdi { get { return "Nokta Etiket Stili"; } }

        /// <summary>Sekme kategorileri.</summary>
        public const string IcerikK = "İçerik";
        public const string YaziK = "Yazı";

        /// <summary>Etikette nokta numarası yazılsın mı.</summary>
        [Category(IcerikK), DisplayName("Nokta Numarası")]
        public bool AdGoster { get; set; } = true;

        /// <summary>Etikette kot yazılsın mı.</summary>
        [Category(IcerikK), DisplayName("Kot")]
        public bool KotGoster { get; set; } = true;

        /// <summary>Etikette kod yazılsın mı.</summary>
        [Category(IcerikK), DisplayName("Kod")]
        public bool KodGoster { get; set; } = true;

        /// <summary>Etikette pafta yazılsın mı.</summary>
        [Category(IcerikK), DisplayName("Pafta")]
        public bool PaftaGoster { get; set; }

        /// <summary>Bilgiler alt alta değil, aralarında iki boşlukla yan yana yazılır.</summary>
        [Category(IcerikK), DisplayName("Tek Satırda"),
         Description("Bilgiler alt alta değil, aralarında boşlukla yan yana yazılır.")]
        public bool TekSatir { get; set; }

        /// <summary>Kotun ondalık basamağı (0 ile 6 arasına sınırlanır).</summary>
        [Category(IcerikK), DisplayName("Kot Ondalık Basamağı")]
        public int KotOndalik { get; set; } = 2;

        /// <summary>Kotun önüne yazılan ön ek (ör. "Z=").</summary>
        [Category(IcerikK), DisplayName("Kot Öneki"),
         Description("Kotun önüne yazılır (ör. \"Z=\").")]
        public string KotOneki { get; set; } = "";

        /// <summary>Yazı boyu (punto). 0: Görünüm menüsündeki etiket boyu.</summary>
        [Category(YaziK), DisplayName("Yazı Boyu (punto)"),
         Description("0: Görünüm menüsündeki etiket boyu. Görünüm'de noktalar ölçekliyse yazı, "
                   + "Nokta Yazı Yüksekliği'nin (mm) bu punto / Etiket Yazı Büyüklüğü katıdır.")]
        public float YaziBoyu { get; set; }

        /// <summary>Etiketin noktaya göre konumu.</summary>
        [Category(YaziK), DisplayName("Konum")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        public EtiketKonumu Konum { get; set; }

        /// <summary>Yazı rengi; boşsa noktanın rengiyle çizilir.</summary>
        [Category(YaziK), DisplayName("Renk"),
         Description("Boşsa noktanın rengi kullanılır.")]
        public Color Renk { get; set; } = Color.Empty;

        public override IEnumerable<StilSekmesi> Sekmeler
        {
            get
            {
                return new[]
                {
                    new StilSekmesi(IcerikK, IcerikK,
                        "Açık olan bilgiler bu sırayla yazılır: numara, kot, kod, pafta."),
                    new StilSekmesi(YaziK, YaziK,
                        "Yazı boyu ekran puntosudur; Görünüm'de noktalar ölçekliyse kağıt mm'sine "
                      + "oranlanır ve yakınlaştırınca/ölçek değişince büyür."),
                };
            }
        }

        /// <summary>
        /// Each preset starts from the property defaults (name, elevation and code shown) and its
        /// lambda switches off what it does not need. "Yalnızca Kot" also raises the decimals to 3,
        /// and "Kot Noktası" moves the label above the symbol.
        /// </summary>
        public override IEnumerable<CizimStili> HazirStiller()
        {
            return new CizimStili[]
            {
                Hazir<NoktaEtiketStili>("Numara, Kot, Kod", "Alt alta numara, kot ve kod.", null),
                Hazir<NoktaEtiketStili>("Numara ve Kot", "Alt alta numara ve kot.", s => s.KodGoster = false),
                Hazir<NoktaEtiketStili>("Yalnızca Numara", "Nokta numarası.", s =>
                { s.KotGoster = false; s.KodGoster = false; }),
                Hazir<NoktaEtiketStili>("Yalnızca Kot", "Kot (3 ondalık).", s =>
                { s.AdGoster = false; s.KodGoster = false; s.KotOndalik = 3; }),
                Hazir<NoktaEtiketStili>("Kot Noktası", "Simgenin üstünde, tek satırda kot.", s =>
                { s.AdGoster = false; s.KodGoster = false; s.Konum = EtiketKonumu.Ust; s.TekSatir = true; }),
            };
        }

        /// <summary>Verilen nokta için bu stilin etikete yazacağı satırlar: numara, kot, kod,
        /// pafta sırasıyla; tek satır seçiliyse hepsi bir satırda.</summary>
        public List<string> Satirlar(NoktaNesnesi n)
        {
            List<string> satirlar = new List<string>();
            // Name, code and sheet are skipped when blank or whitespace. The elevation line below
            // has no such check, so it is written whenever KotGoster is on.
            if (AdGoster && !string.IsNullOrWhiteSpace(n.NoktaAdi))
                satirlar.Add(n.NoktaAdi);
            // The decimal count is clamped into 0..6: KotOndalik 9 gives "F6" and -1 gives "F0".
            // Invariant culture keeps the decimal point as '.'. For example, prefix "Z=", Z =
            // 12.3456 and 2 decimals give "Z=12.35". A null prefix concatenates as empty.
            if (KotGoster)
                satirlar.Add(KotOneki + n.Z.ToString("F" + Math.Max(0, Math.Min(6, KotOndalik))
                    , System.Globalization.CultureInfo.InvariantCulture));
            if (KodGoster && !string.IsNullOrWhiteSpace(n.Kod))
                satirlar.Add(n.Kod);
            if (PaftaGoster && !string.IsNullOrWhiteSpace(n.Pafta))
                satirlar.Add(n.Pafta);
            // Joins only when there are at least two lines. For example, "P12" and "Z=10.00"
            // become "P12  Z=10.00". An empty list or a single line is returned unchanged.
            if (TekSatir && satirlar.Count > 1)
                return new List<string>(new[] { string.Join("  ", satirlar) });
            return satirlar;
        }
    }

    /// <summary>
    /// Verilen desende kodu uyan noktalara ne atanacağı. Atama alanı boş kalan alanlar
    /// noktanın kendi değeri olarak kalır.
    /// </summary>
    public class TanimAnahtari
    {
        /// <summary>Noktanın koduyla karşılaştırılır; <c>*</c> herhangi bir dizi, <c>?</c> tek
        /// karakter. Büyük/küçük harf ayrılmaz.</summary>
        [DisplayName("Kod Deseni")]
        [Description("Noktanın koduyla karşılaştırılır; * herhangi bir dizi, ? tek karakter. "
                   + "Büyük/küçük harf ayrılmaz.")]
        public string Desen { get; set; } = "*";

        /// <summary>Boşsa noktanın stili değişmez.</summary>
        [DisplayName("Nokta Stili")]
        [TypeConverter(typeof(NoktaStiliAdiConverter))]
        [Description("Boşsa noktanın stili değişmez.")]
        public string NoktaStili { get; set; } = "";

        /// <summary>Boşsa noktanın etiket stili değişmez.</summary>
        [DisplayName("Etiket Stili")]
        [TypeConverter(typeof(NoktaEtiketStiliAdiConverter))]
        [Description("Boşsa noktanın etiket stili değişmez.")]
        public string EtiketStili { get; set; } = "";

        /// <summary>Boşsa noktanın tabakası değişmez; tabaka yoksa oluşturulur.</summary>
        [DisplayName("Tabaka")]
        [Description("Boşsa noktanın tabakası değişmez; tabaka yoksa oluşturulur.")]
        public string Tabaka { get; set; } = "";

        [DisplayName("Açıklama")]
        public string Aciklama { get; set; } = "";

        public TanimAnahtari Kopyala()
        {
            // Every property is a string, so the shallow copy shares nothing that can be changed
            // in place.
            return (TanimAnahtari)MemberwiseClone();
        }

        public bool Uyar(string kod)
        {
            // The whole pattern is escaped first, so characters such as '.' in a code pattern
            // match literally. Then the escaped \* and \? are turned back into ".*" and ".". The ^
            // and $ anchors force a match on the whole code: "P*" matches "P12" and "p" but not
            // "AP1". A null pattern becomes empty and matches only an empty code.
            string kalip = "^" + System.Text.RegularExpressions.Regex.Escape(Desen ?? "")
                               .Replace("\\*", ".*").Replace("\\?", ".") + "$";
            // A null code is compared as an empty string. CultureInvariant makes the
            // case-insensitive comparison independent of the current culture's casing rules, such
            // as the Turkish dotted and dotless i.
            return System.Text.RegularExpressions.Regex.IsMatch(kod ?? "", kalip,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase
              | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        }

        public override string ToString()
        {
            // Shows the pattern, plus an arrow and the point style name when one is set, for
            // example "P* → Poligon".
            return Desen + (string.IsNullOrEmpty(NoktaStili) ? "" : " → " + NoktaStili);
        }
    }

    /// <summary>
    /// Nokta tanım anahtarları: nokta kodundan nokta stiline, etiket stiline ve tabakaya geçiş.
    /// </summary>
    public class TanimAnahtariSeti : CizimStili
    {
        public override string TurAdi { get { return "Tanım Anahtarı Seti"; } }

        /// <summary>Sekme kategorisi.</summary>
        public const string AnahtarK = "Anahtarlar";

        /// <summary>Sırayla denenir; <b>noktaya ilk uyan anahtar</b> uygulanır.</summary>
        [Category(AnahtarK), DisplayName("Anahtarlar"),
         Description("Sırayla denenir; noktaya ilk uyan anahtar uygulanır.")]
        public List<TanimAnahtari> Anahtarlar { get; set; } = new List<TanimAnahtari>();

        /// <summary>Açıksa çizime eklenen (içe aktarılan) noktalara kendiliğinden uygulanır.</summary>
        [Category(AnahtarK), DisplayName("Yeni Noktalara Uygula"),
         Description("Açıksa çizime eklenen (içe aktarılan) noktalara kendiliğinden uygulanır.")]
        public bool Otomatik { get; set; } = true;

        public override IEnumerable<StilSekmesi> Sekmeler
        {
            get
            {
                return new[]
                {
                    new StilSekmesi(AnahtarK, AnahtarK,
                        "Anahtarları düzenlemek için \"Anahtarlar\" satırındaki ... düğmesine "
                      + "basın. Kod deseninde * ve ? kullanılabilir."),
                };
            }
        }

        public override IEnumerable<CizimStili> HazirStiller()
        {
            return new CizimStili[]
            {
                Hazir<TanimAnahtariSeti>("Standart", "Poligon (P*), röper (R*) ve sınır taşı (ST*) kodları. "
                                  + "Kendiliğinden uygulanmaz; açmak için \"Yeni Noktalara "
                                  + "Uygula\".", s =>
                {
                    // Overrides the property default of true, as the preset's description states.
                    s.Otomatik = false;
                    // Order matters because Uygula stops at the first matching key. The style
                    // names match this file's NoktaStili presets ("Poligon", "Röper", "Sınır
                    // Taşı") and NoktaEtiketStili presets exactly, and Bul looks them up by name.
                    s.Anahtarlar = new List<TanimAnahtari>
                    {
                        new TanimAnahtari { Desen = "P*", NoktaStili = "Poligon",
                                            EtiketStili = "Numara, Kot, Kod", Tabaka = "POLIGON",
                                            Aciklama = "Poligon noktaları" },
                        new TanimAnahtari { Desen = "R*", NoktaStili = "Röper",
                                            EtiketStili = "Numara ve Kot", Tabaka = "ROPER",
                                            Aciklama = "Röper noktaları" },
                        new TanimAnahtari { Desen = "ST*", NoktaStili = "Sınır Taşı",
                                            EtiketStili = "Yalnızca Numara", Tabaka = "SINIR_TASI",
                                            Aciklama = "Sınır taşları" },
                    };
                }),
            };
        }

        protected override void IcerigiKopyala()
        {
            // Copies each key through Kopyala so the copied set does not share key objects with
            // the source. A null result is replaced with an empty list, so Anahtarlar is never
            // left null here.
            Anahtarlar = StilListesi.ListeKopyala(Anahtarlar, a => a.Kopyala()) ?? new List<TanimAnahtari>();
        }

        /// <summary>Noktalara bu setteki ilk uyan anahtarı uygular. <paramref name="stiller"/>:
        /// stillerin aranacağı liste; <paramref name="tabaka"/>: tabaka bulucu. Değişen nokta
        /// sayısını döndürür.</summary>
        public int Uygula(IEnumerable<NoktaNesnesi> noktalar, List<CizimStili> stiller,
                          Func<string, Tabaka> tabaka)
        {
            // Counts points, not assignments: a point whose style, label style and layer all
            // change still adds one.
            int degisen = 0;
            foreach (NoktaNesnesi n in noktalar)
            {
                // Null entries in the key list are skipped. A point whose code matches no key is
                // left untouched.
                TanimAnahtari a = System.Linq.Enumerable
                    .FirstOrDefault(Anahtarlar, x => x != null && x.Uyar(n.Kod));
                if (a == null)
                    continue;
                bool oldu = false;
                // Only a style that is found, and is a different object from the point's current
                // one, is assigned and counted as a change.
                NoktaStili ns = StilListesi.Bul<NoktaStili>(stiller, a.NoktaStili);
                if (ns != null && !ReferenceEquals(n.Stil, ns))
                { n.Stil = ns; oldu = true; }
                NoktaEtiketStili es = StilListesi.Bul<NoktaEtiketStili>(stiller, a.EtiketStili);
                if (es != null && !ReferenceEquals(n.EtiketStili, es))
                { n.EtiketStili = es; oldu = true; }
                // Skipped when the key's layer name is blank or no finder is supplied.
                if (!string.IsNullOrWhiteSpace(a.Tabaka) && tabaka != null)
                {
                    // The name is trimmed before it reaches the finder. A null result leaves the
                    // point's layer as it is.
                    Tabaka t = tabaka(a.Tabaka.Trim());
                    if (t != null && !ReferenceEquals(n.Tabaka, t)) { n.Tabaka = t; oldu = true; }
                }
                if (oldu)
                    degisen++;
            }
            return degisen;
        }
    }

    /// <summary>
    /// Nokta stili seçiminin seçenekleri.
    /// </summary>
    public class NoktaStiliAdiConverter : StilAdiConverter
    {
        /// <summary>
        /// Each converter overrides only StilTuru, which names the style type whose names the base
        /// converter offers.
        /// </summary>
        protected override Type StilTuru { get { return typeof(NoktaStili); } }
    }

    /// <summary>
    /// Serves TanimAnahtari.EtiketStili the same way, with label styles as the offered type.
    /// </summary>
    public class NoktaEtiketStiliAdiConverter : StilAdiConverter
    {
        protected override Type StilTuru { get { return typeof(NoktaEtiketStili); } }
    }
}
