/*
 * Wraps one KesitNoktasi and its PlatformTanimi as an object a PropertyGrid can edit, and raises
 * Degisti after most edits. Geometry and segment properties read and write through G. G is the
 * Dolgu copy when a condition exists and the dolgu definition is being edited, and the point
 * itself otherwise. Because the class implements ICustomTypeDescriptor, GetProperties passes every
 * property through Gorunur, so the grid shows only the fields that the current Tip, direction
 * types and flags use. Properties marked RefreshProperties.All make the grid query them again. Two
 * string converters supply drop-down lists: a closed list of point numbers and an open list of
 * segment codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using XmlToValnetix.Cizim;

namespace XmlToValnetix
{
    /// <summary>
    /// Platform çizgisi üzerindeki tek bir nokta/parça düzenlenirken PropertyGrid'de
    /// gösterilen özellikler. Noktanın tipine göre görünür alanlar değişir; ilişkiler
    /// ve zincir sırası nokta güncellenince yeniden kurulur.
    /// </summary>
    public class KesitNoktasiOzellikleri : ICustomTypeDescriptor
    {
        // Kategorilerin önüne TAB (Categorized görünümde her zaman en üstte olur):
        // noktaya, ardından geometri ve parça değerlerine odaklan.
        private const string KararK = "\t\t\t\t\tKarar (Koşul)";
        /// <summary>
        /// KesisimK and DegerK both carry two tabs, so the tab prefix does not order those two
        /// categories against each other. Only the other categories are ordered by their tab count.
        /// </summary>
        private const string NoktaK = "\t\t\t\tNokta";
        private const string KesisimK = "\t\tKesişim: 2. Parça";
        private const string GeometriK = "\t\t\tNokta Geometrisi";
        private const string DegerK = "\t\tGeometri Değerleri";
        private const string ParcaK = "\tParça";
        private const string DigerK = "Diğer";

        /// <summary>Önceki nokta listesindeki "yok" seçeneği.</summary>
        public const string EksenMetni = "EKS (eksen, 0,0)";

        /// <summary>Düzenlenen nokta; değişiklikler doğrudan ona yapılır.</summary>
        [Browsable(false)]
        public KesitNoktasi Nokta { get; }

        /// <summary>
        /// The definition used to find duplicate numbers, to rewrite references on renumbering, and
        /// to fill both drop-down lists.
        /// </summary>
        [Browsable(false)]
        public PlatformTanimi Platform { get; }
        /// <summary>
        /// When true, renaming skips rewriting other points' references, and changing the previous
        /// point skips BagimlilikSirasinaKoy.
        /// </summary>
        [Browsable(false)]
        public bool Yeni { get; }

        /// <summary>
        /// Chooses which definition G returns. It is kept here, not in the point, so each new
        /// wrapper starts from the constructor's yarmaDuzenle flag.
        /// </summary>
        private DuzenlenenTanim _duzenlenen;

        /// <summary>Noktada yapılan her değişiklikten sonra çağrılır.</summary>
        public event Action Degisti;

        /// <summary>
        /// With the default yarmaDuzenle = true the grid opens on the yarma definition.
        /// </summary>
        public KesitNoktasiOzellikleri(KesitNoktasi nokta, PlatformTanimi platform, bool yeni, bool yarmaDuzenle = true)
        {
            Nokta = nokta;
            Platform = platform;
            Yeni = yeni;
            _duzenlenen = yarmaDuzenle ? DuzenlenenTanim.Yarma : DuzenlenenTanim.Dolgu;
        }

        /// <summary>
        /// The null-conditional invoke means a wrapper with no subscribers works without error.
        /// Aciklama's setter does not call this.
        /// </summary>
        private void Bildir() => Degisti?.Invoke();

        [Category(NoktaK), DisplayName("Nokta Numarası"),
         Description("Noktanın tanımdaki numarası (P1, P2...). Diğer noktalar önceki nokta olarak bununla bağlanır.")]
        public string No
        {
            get => Nokta.No;
            set
            {
                // A null value becomes an empty string, and surrounding spaces are removed before
                // any check.
                var yeni = (value ?? "").Trim();
                // An empty value is ignored, and so is a value that differs from the current one
                // only in case, with no event raised. For example, "p1" typed over "P1" leaves the
                // number as "P1".
                if (yeni.Length == 0 || string.Equals(yeni, Nokta.No, StringComparison.OrdinalIgnoreCase)) return;
                // The duplicate check runs before any reference is rewritten, so a rejected number
                // leaves every point unchanged.
                if (Platform.NoktaBul(yeni) != null) throw new ArgumentException("\"" + yeni + "\" numaralı nokta zaten var.");
                // The loop compares against the old Nokta.No, so the point's own number must only
                // be assigned after it finishes.
                if (!Yeni)
                {
                    // Bu nokta bir sonrakilerin "önceki" bağlantısı / kesişim hedefi olarak
                    // kullanılıyorsa onlar da yeni numarayı alır (yarma ve dolgu tanımı dahil).
                    foreach (var o in Platform.Noktalar)
                    {
                        if (string.Equals(o.OncekiNo, Nokta.No, StringComparison.OrdinalIgnoreCase))
                            o.OncekiNo = yeni;
                        if (string.Equals(o.IkinciNoktaNo, Nokta.No, StringComparison.OrdinalIgnoreCase))
                            o.IkinciNoktaNo = yeni;
                        // Only points with a condition have a Dolgu object, hence the null check
                        // before reading its second point number.
                        if (o.Dolgu != null && string.Equals(o.Dolgu.IkinciNoktaNo, Nokta.No, StringComparison.OrdinalIgnoreCase))
                            o.Dolgu.IkinciNoktaNo = yeni;
                    }
                }
                Nokta.No = yeni;
                Bildir();
            }
        }

        [Category(NoktaK), DisplayName("Nokta Kodu"),
         Description("Noktanın kodu (ör. EKS, RA1, RO_ŞEV). Çizimde noktanın yanına yazılır.")]
        public string Kod
        {
            get => Nokta.Kod;
            // Null is stored as an empty string, and the value is trimmed.
            set { Nokta.Kod = (value ?? "").Trim(); Bildir(); }
        }

        // ---------------------------------------------------------------
        // Tanım düzenle
        // ---------------------------------------------------------------
        // Koşul varsa noktanın yarma ve dolgu için ayrı tanımı olur. Aşağıdaki geometri
        // ve parça alanları, Düzenlenen Tanım'da seçili olana aittir.
        [Category(KararK), DisplayName("Koşul"), TypeConverter(typeof(TurkceEnumConverter)), RefreshProperties(RefreshProperties.All),
         Description("Koşul yoksa parça tek tanımla çizilir. Koşul varsa yarma ve dolgu için " +
                     "ayrı tanım (geometri tipi, değerler, parça kodu) verilir; parçanın başlangıç " +
                     "noktasında arazi üstteyse yarma, altındaysa dolgu tanımı çizilir.")]
        public KosulSecimi Kosul
        {
            // The grid shows the boolean KosulVar as the two-valued KosulSecimi enum.
            get => Nokta.KosulVar ? KosulSecimi.Var : KosulSecimi.Yok;
            set
            {
                // Turning the condition off keeps the existing Dolgu object. Turning it on again
                // skips the copy below, so earlier dolgu values come back.
                Nokta.KosulVar = value == KosulSecimi.Var;
                // Koşul ilk kez verilince dolgu tanımı, yarma tanımının kopyasıyla başlar.
                if (Nokta.KosulVar && Nokta.Dolgu == null)
                {
                    // The dolgu definition starts from the point's current values.
                    Nokta.Dolgu = Nokta.Kopyala();
                    // The copy is cleared of its own condition and nested dolgu, so a dolgu
                    // definition never carries a further level.
                    Nokta.Dolgu.KosulVar = false;
                    Nokta.Dolgu.Dolgu = null;
                }
                Bildir();
            }
        }

        [Category(KararK), DisplayName("Koşula Bakılan Nokta"), TypeConverter(typeof(TurkceEnumConverter)),
         Description("Yarma/dolgu kararı için araziye hangi noktada bakılır. Başlangıç: parçanın " +
                     "başladığı (önceki) nokta. Bitiş: bu nokta; yarma tanımının bitişi arazinin " +
                     "altındaysa yarma, değilse dolgu tanımının bitişi arazinin üstündeyse dolgu çizilir.")]
        public KosulNoktasi KosulaBakilan
        {
            get => Nokta.KosulaBakilan;
            // Stored on the point itself, so it is shared by the yarma and dolgu definitions.
            set { Nokta.KosulaBakilan = value; Bildir(); }
        }

        [Category(KararK), DisplayName("Düzenlenen Tanım"), TypeConverter(typeof(TurkceEnumConverter)),
         RefreshProperties(RefreshProperties.All),
         Description("Aşağıdaki geometri ve parça değerleri hangi tanıma ait: yarma ya da dolgu. " +
                     "Ekranda sanal araziyi sürükleyerek hangisinin çizildiğini görebilirsiniz.")]
        public DuzenlenenTanim Duzenlenen
        {
            get => _duzenlenen;
            // Only the local choice changes. The event still fires, and RefreshProperties.All
            // makes the grid re-read every value through G.
            set { _duzenlenen = value; Bildir(); }
        }

        /// <summary>Düzenlenen tanımın geometrisi: koşul varsa yarma ya da dolgu tanımı.</summary>
        [Browsable(false)]
        public KesitNoktasi Geometri => G;
        /// <summary>
        /// All three conditions must hold to return Dolgu. For example, with KosulVar false, edits
        /// go to Nokta even if _duzenlenen is Dolgu.
        /// </summary>
        private KesitNoktasi G => Nokta.KosulVar && Nokta.Dolgu != null && _duzenlenen == DuzenlenenTanim.Dolgu ? Nokta.Dolgu : Nokta;

        [Category(GeometriK), DisplayName("Tip"), TypeConverter(typeof(TurkceEnumConverter)), RefreshProperties(RefreshProperties.All),
         Description("Noktanın önceki noktaya göre nasıl konumlanacağı.")]
        public NoktaGeometriTipi Tip
        {
            get => G.Tip;
            // Changing the type changes which fields Gorunur shows. RefreshProperties.All on this
            // property rebuilds the grid.
            set { G.Tip = value; Bildir(); }
        }

        [Category(DegerK), DisplayName("Önceki Nokta"), TypeConverter(typeof(OncekiNoktaConverter)),
         Description("Noktanın göre konumlandığı (ve parçanın başladığı) nokta. Ekranda bir noktaya tıklayarak da seçilebilir.")]
        public string OncekiNokta
        {
            // Read from Nokta and not from G, so both definitions share one previous point. An
            // empty number is shown as EksenMetni.
            get => string.IsNullOrWhiteSpace(Nokta.OncekiNo) ? EksenMetni : Nokta.OncekiNo;
            set
            {
                // Choosing EksenMetni, or leaving the field blank, stores an empty number.
                var yeni = value == EksenMetni || string.IsNullOrWhiteSpace(value) ? "" : value.Trim();
                // Existence is checked first, then the self-reference check. Both compare without
                // regard to case.
                if (yeni.Length > 0 && Platform.NoktaBul(yeni) == null) throw new ArgumentException("\"" + yeni + "\" numaralı nokta yok.");
                if (string.Equals(yeni, Nokta.No, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("Nokta kendisine bağlanamaz.");
                Nokta.OncekiNo = yeni;
                // Reordering is skipped for a point marked Yeni.
                if (!Yeni) Platform.BagimlilikSirasinaKoy(); // noktaları bağımlılık sırasına koy
                Bildir();
            }
        }

        [Category(DegerK), DisplayName("Yön"), TypeConverter(typeof(TurkceEnumConverter)),
         Description("Delta X verilmeyen tiplerde noktanın hangi yana gideceği.")]
        public GidisYonu Yon
        {
            // Direction is stored as the single bool Sola. Saga is simply its false value.
            get => G.Sola ? GidisYonu.Sola : GidisYonu.Saga;
            set { G.Sola = value == GidisYonu.Sola; Bildir(); }
        }

        [Category(DegerK), DisplayName("Delta X"), Description("Yatay fark (m); sağa artı, sola eksi.")]
        public double Dx { get => G.Dx; set { G.Dx = value; Bildir(); } }

        [Category(DegerK), DisplayName("Delta Y"), Description("Düşey fark (m); yukarı artı.")]
        public double Dy { get => G.Dy; set { G.Dy = value; Bildir(); } }

        [Category(DegerK), DisplayName("Eğim (%)"), Description("Gidiş yönünde eğim, %: artı yukarı, eksi aşağı (ör. -2.5). 1/1 şev = -100.")]
        public double Egim { get => G.Egim; set { G.Egim = value; Bildir(); } }

        /// <summary>
        /// The sign is dropped: entering -1.5 stores 1.5. Mesafe and Sev2 follow the same rule.
        /// </summary>
        [Category(DegerK), DisplayName("Şev (yatay/düşey)"), Description("1.5 = 3/2, 1 = 1/1, 0 = düşey.")]
        public double Sev { get => G.Sev; set { G.Sev = Math.Abs(value); Bildir(); } }

        [Category(DegerK), DisplayName("Açı (°)"), Description("+X'ten (sağa yatay) saat yönünün tersine açı, derece.")]
        public double Aci { get => G.Aci; set { G.Aci = value; Bildir(); } }

        [Category(DegerK), DisplayName("Mesafe"), Description("Önceki noktaya uzaklık (m).")]
        public double Mesafe { get => G.Mesafe; set { G.Mesafe = Math.Abs(value); Bildir(); } }

        [Category(DegerK), DisplayName("Hedef Parça Kodu"), TypeConverter(typeof(ParcaKoduConverter)),
         Description("Uzatılacak parçanın kodu (ör. Şev): nokta, önceki noktadan verilen eğimle bu koddaki parçaya kadar uzatılır.")]
        public string HedefParcaKodu
        {
            get => G.HedefParcaKodu;
            // Trimmed and null-safe like the other code fields.
            set { G.HedefParcaKodu = (value ?? "").Trim(); Bildir(); }
        }

        [Category(DegerK), DisplayName("Doğrultu Tipi"), TypeConverter(typeof(TurkceEnumConverter)), RefreshProperties(RefreshProperties.All),
         Description("1. parçanın (önceki noktadan çıkan) doğrultusu nasıl verilir: eğim, şev ya da açı.")]
        public DogrultuTipi Dogrultu1
        {
            get => G.Dogrultu1;
            set { G.Dogrultu1 = value; Bildir(); }
        }

        [Category(KesisimK), DisplayName("2. Parçanın Başladığı Nokta"), TypeConverter(typeof(OncekiNoktaConverter)),
         Description("2. parçanın çıktığı nokta. Kesişim noktası 1. ve 2. parçanın doğrultularının kesiştiği yerdir. Parça Çiz'de Ctrl ile bir noktaya tıklayarak da seçilir.")]
        public string IkinciNokta
        {
            // Unlike OncekiNokta this reads G, so the yarma and dolgu definitions each keep their
            // own second point. That is why the rename loop updates both.
            get => string.IsNullOrWhiteSpace(G.IkinciNoktaNo) ? EksenMetni : G.IkinciNoktaNo;
            set
            {
                var yeni = value == EksenMetni || string.IsNullOrWhiteSpace(value) ? "" : value.Trim();
                if (yeni.Length > 0 && Platform.NoktaBul(yeni) == null) throw new ArgumentException("\"" + yeni + "\" numaralı nokta yok.");
                if (string.Equals(yeni, Nokta.No, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("Nokta kendisine bağlanamaz.");
                // Validated with the same rules as OncekiNokta, but no reordering follows.
                G.IkinciNoktaNo = yeni; Bildir();
            }
        }

        [Category(KesisimK), DisplayName("2. Doğrultu Tipi"), TypeConverter(typeof(TurkceEnumConverter)), RefreshProperties(RefreshProperties.All)]
        public DogrultuTipi Dogrultu2
        {
            get => G.Dogrultu2;
            set { G.Dogrultu2 = value; Bildir(); }
        }

        [Category(KesisimK), DisplayName("2. Yön"), TypeConverter(typeof(TurkceEnumConverter))]
        public GidisYonu Yon2 { get => G.Sola2 ? GidisYonu.Sola : GidisYonu.Saga; set { G.Sola2 = value == GidisYonu.Sola; Bildir(); } }

        [Category(KesisimK), DisplayName("2. Eğim (%)"), Description("2. parçanın gidiş yönündeki eğimi: artı yukarı, eksi aşağı.")]
        public double Egim2 { get => G.Egim2; set { G.Egim2 = value; Bildir(); } }

        [Category(KesisimK), DisplayName("2. Şev (yatay/düşey)")]
        public double Sev2 { get => G.Sev2; set { G.Sev2 = Math.Abs(value); Bildir(); } }

        [Category(KesisimK), DisplayName("2. Açı (°)"), Description("+X'ten saat yönünün tersine açı, derece.")]
        public double Aci2 { get => G.Aci2; set { G.Aci2 = value; Bildir(); } }

        [Category(KesisimK), DisplayName("2. Parçayı Çiz"), RefreshProperties(RefreshProperties.All), Description("2. parça (ikinci noktadan kesişime) kendi koduyla çizilir.")]
        public bool IkinciParcaEkle { get => G.IkinciParcaEkle; set { G.IkinciParcaEkle = value; Bildir(); } }

        [Category(KesisimK), DisplayName("2. Parça Kodu"), TypeConverter(typeof(ParcaKoduConverter)),
         Description("2. parçanın kodu (ör. terasman). 1. parçanın kodu Parça başlığındaki Parça Kodu'dur.")]
        public string IkinciParcaKodu { get => G.IkinciParcaKodu; set { G.IkinciParcaKodu = (value ?? "").Trim(); Bildir(); } }

        [Category(DegerK), DisplayName("Ulaşamazsa"), TypeConverter(typeof(TurkceEnumConverter)),
         Description("Hedef parçaya ulaşılamazsa yapılacak işlem.")]
        public UzatmaAlternatifi Alternatif { get => G.Alternatif; set { G.Alternatif = value; Bildir(); } }

        [Category(DegerK), DisplayName("Dever Uygula"), Description("Kurplarda bu eğim yerine güzergahın dever eğimi kullanılır.")]
        public bool DeverUygula { get => G.DeverUygula; set { G.DeverUygula = value; Bildir(); } }

        /// <summary>
        /// This flag alone decides whether ParcaKodu is visible, whatever the Tip.
        /// </summary>
        [Category(ParcaK), DisplayName("Önceki Noktaya Parça Ekle"), Description("Önceki noktayla bu nokta arasına parça (çizgi) eklenir.")]
        public bool ParcaEkle { get => G.ParcaEkle; set { G.ParcaEkle = value; Bildir(); } }

        [Category(ParcaK), DisplayName("Parça Kodu"), TypeConverter(typeof(ParcaKoduConverter)),
         Description("Parçanın (çizginin) kodu: Kaplama, Banket, Balast, Alttemel... Rengi koda göredir; yeni bir kod da yazılabilir.")]
        public string ParcaKodu { get => G.ParcaKodu; set { G.ParcaKodu = (value ?? "").Trim(); Bildir(); } }

        [Category(DigerK), DisplayName("Açıklama")]
        public string Aciklama { get => Nokta.Aciklama; set => Nokta.Aciklama = value ?? ""; }

        // ---------------------------------------------------------------
        // TypeDescriptor
        // ---------------------------------------------------------------
        // Yalnız tipin gerçekten kullandığı özellikler görünür.
        private bool Gorunur(string ad)
        {
            // Matches both slope direction types, so Sev and Sev2 appear for either of them.
            bool SevMi(DogrultuTipi d) => d == DogrultuTipi.SevAsagi || d == DogrultuTipi.SevYukari;
            // Tip, Dogrultu1, Dogrultu2, IkinciParcaEkle and ParcaEkle are read through G, so
            // visibility follows the definition being edited.
            bool pk = Tip == NoktaGeometriTipi.ParcaKesisimi;
            switch (ad)
            {
                // Example: with Tip EgimDx, Dx, Egim and DeverUygula are visible, while Dy, Sev,
                // Aci and Mesafe are hidden.
                case nameof(Dx): return Tip == NoktaGeometriTipi.DxDy || Tip == NoktaGeometriTipi.EgimDx || Tip == NoktaGeometriTipi.DxArazide;
                case nameof(Dy): return Tip == NoktaGeometriTipi.DxDy || Tip == NoktaGeometriTipi.EgimDy || Tip == NoktaGeometriTipi.SevDy;
                case nameof(Egim): return Tip == NoktaGeometriTipi.EgimDx || Tip == NoktaGeometriTipi.EgimDy || Tip == NoktaGeometriTipi.EgimleAraziye || Tip == NoktaGeometriTipi.ParcayaUzat || (pk && Dogrultu1 == DogrultuTipi.Egim);
                case nameof(DeverUygula): return Tip == NoktaGeometriTipi.EgimDx || Tip == NoktaGeometriTipi.EgimDy || Tip == NoktaGeometriTipi.EgimleAraziye || Tip == NoktaGeometriTipi.ParcayaUzat;
                case nameof(Sev): return Tip == NoktaGeometriTipi.SevDy || (pk && SevMi(Dogrultu1));
                case nameof(Aci): return Tip == NoktaGeometriTipi.AciMesafe || (pk && Dogrultu1 == DogrultuTipi.Aci);
                case nameof(Mesafe): return Tip == NoktaGeometriTipi.AciMesafe;
                // For an intersection, a direction is asked for unless the first line is given by
                // angle, because an angle already fixes the side. Yon2 applies the same rule to
                // Dogrultu2.
                case nameof(Yon): return Tip == NoktaGeometriTipi.EgimDy || Tip == NoktaGeometriTipi.SevDy || Tip == NoktaGeometriTipi.EgimleAraziye || Tip == NoktaGeometriTipi.SevUygula || Tip == NoktaGeometriTipi.ParcayaUzat || (pk && Dogrultu1 != DogrultuTipi.Aci);
                case nameof(HedefParcaKodu):
                case nameof(Alternatif): return Tip == NoktaGeometriTipi.ParcayaUzat;
                case nameof(IkinciNokta):
                case nameof(Dogrultu1):
                case nameof(Dogrultu2):
                case nameof(IkinciParcaEkle): return pk;
                case nameof(Yon2): return pk && Dogrultu2 != DogrultuTipi.Aci;
                case nameof(Egim2): return pk && Dogrultu2 == DogrultuTipi.Egim;
                case nameof(Sev2): return pk && SevMi(Dogrultu2);
                case nameof(Aci2): return pk && Dogrultu2 == DogrultuTipi.Aci;
                // The second segment code is shown only for an intersection whose second segment
                // is drawn.
                case nameof(IkinciParcaKodu): return pk && IkinciParcaEkle;
                case nameof(ParcaKodu): return ParcaEkle;
                // The definition selector and the check point only matter once a condition exists.
                case nameof(Duzenlenen):
                case nameof(KosulaBakilan): return Nokta.KosulVar;
            }
            // Any name not listed is always visible, for example No, Kod, Kosul, Tip, OncekiNokta,
            // ParcaEkle and Aciklama.
            return true;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            => new PropertyDescriptorCollection(TypeDescriptor.GetProperties(this, attributes, true)
                .Cast<PropertyDescriptor>().Where(p => Gorunur(p.Name)).ToArray());

        public PropertyDescriptorCollection GetProperties() => GetProperties(null);
        /// <summary>
        /// The remaining members all delegate with noCustomTypeDesc = true, so only the property
        /// list is customised.
        /// </summary>
        public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(this, true);
        public string GetClassName() => TypeDescriptor.GetClassName(this, true);
        public string GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);
        public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
        public PropertyDescriptor GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);
        public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
        public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);
        public EventDescriptorCollection GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
        /// <summary>
        /// Every descriptor belongs to this wrapper, so the grid gets and sets values on it, not on
        /// the point.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) => this;
    }

    /// <summary>Önceki nokta için açılır liste: "EKS" + tanımdaki tüm noktalar.</summary>
    public class OncekiNoktaConverter : System.ComponentModel.StringConverter
    {
        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context) => true;
        /// <summary>
        /// With an exclusive list the grid offers only these entries, so no other number can be
        /// typed in.
        /// </summary>
        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context) => true;
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            // With no context, or an instance of another type, the list holds only EksenMetni.
            var oz = context?.Instance as KesitNoktasiOzellikleri;
            var liste = new List<string> { KesitNoktasiOzellikleri.EksenMetni };
            // The edited point is excluded by reference, matching the setters' self-reference
            // check. The order follows Platform.Noktalar.
            if (oz != null) liste.AddRange(oz.Platform.Noktalar.Where(n => !ReferenceEquals(n, oz.Nokta)).Select(n => n.No));
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(liste);
        }
    }

    /// <summary>
    /// Alttan mutlaka bir kod seçilmesi gerekmez (Exclusive = false): tanımda geçen
    /// kodlar önerilir, dilenirse elle yeni bir kod yazılabilir.
    /// </summary>
    public class ParcaKoduConverter : System.ComponentModel.StringConverter
    {
        /// <summary>
        /// Fixed suggestions, appended after the codes the platform already uses.
        /// </summary>
        private static readonly string[] Siklar =
        {
            "Kaplama", "Binder", "Banket", "Refüj", "Kaldırım",
            "Balast", "Alt Balast", "Temel", "Alttemel", "Formasyon", "Hendek", "Şev"
        };

        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context) => true;
        /// <summary>
        /// Not exclusive, so a code that is not in the list can still be typed.
        /// </summary>
        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context) => false;
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            var liste = (context?.Instance as KesitNoktasiOzellikleri)?.Platform.ParcaKodlari() ?? new List<string>();
            // Platform codes come first. Distinct keeps the first spelling seen and ignores case,
            // so a platform "kaplama" hides the fixed "Kaplama".
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(liste.Concat(Siklar).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
        }
    }
}
