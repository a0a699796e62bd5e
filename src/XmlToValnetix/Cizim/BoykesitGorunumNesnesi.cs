/*
 * Draws a profile (longitudinal section) window for one alignment by building and caching child
 * drawing objects. Every setting and alignment value that can change the picture is folded into a
 * signature string by Imza. Guncelle compares that string with the last one and, only when it
 * differs, asks ProfilCizici to rebuild the parts and the window bounds. Drawing, hit-testing, end
 * points, coordinate conversion and the Parcalar getter all call Guncelle first, so they work on
 * parts that match the current settings. Label, band and hatch settings move in and out through a
 * private package whose elements are each passed through their own Kopyala.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Boyuna kesit (profil) penceresi nesnesi; bir güzergah için çizimde bir profil penceresi açılır.
    /// Kendi içinde alt parçalar tutar; tabakası gizli olan parçalar çizilmez ve seçilmez.
    /// Görünüm <c>ProfilSablonu</c> ile belirlenir; şablon ya da veriler değişince profil yeniden üretilir.
    /// </summary>
    public class BoykesitGorunumNesnesi : CizimNesnesi
    {
        /// <summary>
        /// Signature the current _parcalar was built for. A null value never equals a real
        /// signature, so the next Guncelle rebuilds. Being NonSerialized, it comes back empty after
        /// deserialization, which forces that rebuild.
        /// </summary>
        [NonSerialized] private string _imza;
        /// <summary>
        /// The _g values are the grid window (x min, y min, x max, y max) used for km/kot
        /// conversion. The _t values are the outer frame used for screen culling, hit boxes and end
        /// points. Both sets are written only by ProfilCizici.Uret.
        /// </summary>
        private double _gx0, _gy0, _gx1, _gy1, _tx0, _ty0, _tx1, _ty1;
        /// <summary>
        /// The elevation range and start/end km the last build actually used. These can differ from
        /// AltKot/UstKot/BaslangicKm/BitisKm when the automatic options are on.
        /// </summary>
        private double _altKot, _ustKot, _bas, _bit;

        /// <summary>
        /// Set once in the constructor. Imza, GuzergahAdi and CizilenBoykesitler dereference it, so
        /// a null alignment throws there.
        /// </summary>
        [System.ComponentModel.Browsable(false)] public GuzergahNesnesi Guzergah { get; }

        [System.ComponentModel.Category("Profil Görünümü"), System.ComponentModel.DisplayName("Ad")]
        public string Ad { get; set; } = "";

        [System.ComponentModel.Category("Profil Görünümü"), System.ComponentModel.DisplayName("Şablon"),
         System.ComponentModel.Description("Profil çiziminin şablonu (ölçekler, ızgara, yazılar, bantlar). Değiştirince çizim yeni şablona göre yenilenir."),
         System.ComponentModel.TypeConverter(typeof(ProfilSablonAdiConverter))]
        public string SablonAdi { get; set; } = "Standart (Y 1/1000 - D 1/100)";

        [System.ComponentModel.Category("Aralık"), System.ComponentModel.DisplayName("Km Otomatik"),
         System.ComponentModel.Description("Açıksa güzergahın tamamı çizilir ve güzergah uzayıp kısalınca görünüm de değişir.")]
        public bool KmOtomatik { get; set; } = true;

        [System.ComponentModel.Category("Aralık"), System.ComponentModel.DisplayName("Kot Otomatik"),
         System.ComponentModel.Description("Açıksa kot aralığı çizilen profillerden (şablonun kot payıyla) bulunur.")]
        public bool KotOtomatik { get; set; } = true;

        [System.ComponentModel.Category("Profiller"), System.ComponentModel.DisplayName("Yüzey Boykesitleri"),
         System.ComponentModel.Description("Çizilecek yüzey boykesitlerinin adları (';' ile ayrılır). Boş: güzergahın bütün yüzey boykesitleri; ';': hiçbiri.")]
        public string Boykesitler { get; set; } = "";

        [System.ComponentModel.Category("Profiller"), System.ComponentModel.DisplayName("Proje Hattı"),
         System.ComponentModel.Description("Güzergahın düşey geometrisi (proje/kırmızı hat) çizilsin mi.")]
        public bool ProjeHatti { get; set; } = true;
        [System.ComponentModel.Category("Profil Görünümü"), System.ComponentModel.DisplayName("Açıklama")]
        public string Aciklama { get; set; } = "";

        /// <summary>
        /// Cache filled by Guncelle. Parcalar hands this list out directly rather than a copy.
        /// </summary>
        [System.NonSerialized]
        private List<CizimNesnesi> _parcalar = new List<CizimNesnesi>();

        public BoykesitGorunumNesnesi(GuzergahNesnesi guzergah) { Guzergah = guzergah; }

        [System.ComponentModel.DisplayName("Tip"), System.ComponentModel.ReadOnly(true)]
        public override string Tip => "Profil Görünümü";
        [System.ComponentModel.Category("Profil Görünümü"), System.ComponentModel.DisplayName("Güzergah")]
        public string GuzergahAdi => Guzergah.Ad;
        [System.ComponentModel.Category("Konum"), System.ComponentModel.DisplayName("X"),
         System.ComponentModel.TypeConverter(typeof(OndalikDegerConverter))] public double KonumX { get; set; }
        [System.ComponentModel.Category("Konum"), System.ComponentModel.DisplayName("Y"),
         System.ComponentModel.TypeConverter(typeof(OndalikDegerConverter))] public double KonumY { get; set; }
        [System.ComponentModel.Category("Aralık"), System.ComponentModel.DisplayName("Başlangıç Km"),
         System.ComponentModel.TypeConverter(typeof(OndalikDegerConverter))] public double BaslangicKm { get; set; }
        [System.ComponentModel.Category("Aralık"), System.ComponentModel.DisplayName("Bitiş Km"),
         System.ComponentModel.TypeConverter(typeof(OndalikDegerConverter))] public double BitisKm { get; set; }
        [System.ComponentModel.Category("Aralık"), System.ComponentModel.DisplayName("En Düşük Kot"),
         System.ComponentModel.TypeConverter(typeof(OndalikDegerConverter))] public double AltKot { get; set; }
        [System.ComponentModel.Category("Aralık"), System.ComponentModel.DisplayName("En Yüksek Kot"),
         System.ComponentModel.TypeConverter(typeof(OndalikDegerConverter))] public double UstKot { get; set; }
        /// <summary>Profile basılacak etiketler.</summary>
        [System.ComponentModel.Browsable(false)] public List<ProfilEtiketi> ProfilEtiketleri { get; set; }
        [System.ComponentModel.Browsable(false)] public List<BantTanimi> BantSeti { get; set; }
        [System.ComponentModel.Browsable(false)] public List<ProfilTaramasi> Taramalar { get; set; }

        /// <summary>Etiket/bant/tarama/açıklama için kopya paketi.</summary>
        public object EkAyarlariAl()
        {
            // A null list stays null in the package. Null elements are dropped, and each remaining
            // element is copied through its own Kopyala.
            return new EkAyarlar
            {
                Etiketler = ProfilEtiketleri?.Where(e => e != null).Select(e => e.Kopyala()).ToList(),
                Bantlar = BantSeti?.Where(b => b != null).Select(b => b.Kopyala()).ToList(),
                Taramalar = Taramalar?.Where(t => t != null).Select(t => t.Kopyala()).ToList(),
                Aciklama = Aciklama
            };
        }

        public void EkAyarlariYukle(object kopya)
        {
            // Anything that is not this class's private package is ignored, leaving the current
            // settings unchanged.
            if (!(kopya is EkAyarlar a)) return;
            // The package elements are copied again, so one package can be loaded into several
            // objects without them sharing instances.
            ProfilEtiketleri = a.Etiketler?.Select(x => x.Kopyala()).ToList();
            BantSeti = a.Bantlar?.Select(x => x.Kopyala()).ToList();
            Taramalar = a.Taramalar?.Select(x => x.Kopyala()).ToList();
            Aciklama = a.Aciklama;
        }

        /// <summary>Etiket/bant imzası (önbellek anahtarı).</summary>
        public string EkAyarlarImzasi()
        {
            // Invariant culture with "R" formatting writes doubles in a fixed round-trip form, so
            // the signature does not change with the user's locale.
            var ic = System.Globalization.CultureInfo.InvariantCulture;
            var sb = new System.Text.StringBuilder();
            // The "|e", "|b" and "|t" markers plus a "§" before each element keep sections and
            // element counts apart. For example, a null element still adds "§", so a list of two
            // nulls differs from a list of one.
            sb.Append(Aciklama).Append("|e");
            if (ProfilEtiketleri != null)
                foreach (var e in ProfilEtiketleri)
                    sb.Append('§').Append(e?.Imza());
            sb.Append("|b");
            if (BantSeti != null)
                foreach (var b in BantSeti)
                    sb.Append('§').Append(b == null ? "" : string.Join(";", b.Tur, b.Baslik, b.YukseklikMm.ToString("R", ic),
                        b.Boykesit, b.Profil1, b.Profil2, b.Ondalik, b.YaziMm.ToString("R", ic), b.Aralik.ToString("R", ic)));
            sb.Append("|t");
            if (Taramalar != null)
                foreach (var t in Taramalar)
                    sb.Append('§').Append(t?.Imza());
            return sb.ToString();
        }

        /// <summary>Tabakayı kopyalamadan tüm görünüm verisini kopyalar (çizim önbelleği atılır).</summary>
        public BoykesitGorunumNesnesi Kopyala()
        {
            // MemberwiseClone shares the alignment, the layer reference and the strings with the
            // source. The copy gets a fresh part list and a null signature so it builds its own
            // drawing on first use, and it starts unselected.
            var k = (BoykesitGorunumNesnesi)MemberwiseClone();
            k._parcalar = new List<CizimNesnesi>(); k._imza = null; k.Secili = false;
            // Replaces the label, band and hatch lists the clone shares with the source by freshly
            // copied lists.
            k.EkAyarlariYukle(EkAyarlariAl());
            return k;
        }

        /// <summary>
        /// Looks the template up by name on every call, so the current template list is always
        /// used.
        /// </summary>
        public ProfilSablonu Sablon() => ProfilSablonlari.Bul(SablonAdi);

        /// <summary>Bu profilde çizilecek yüzey boykesitleri (Boykesitler listesine göre, sıra korunur).</summary>
        public List<YuzeyBoykesiti> CizilenBoykesitler()
        {
            // Example: "A; B ;" gives names A and B. ";" gives no names, but because ";" is not
            // whitespace, nothing matches and no section is drawn. A null, empty or
            // whitespace-only value selects every section.
            var adlar = (Boykesitler ?? "").Split(';').Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
            // The result follows the order of Guzergah.Boykesitler, not the order of the names,
            // and repeating a name does not repeat the section.
            return Guzergah.Boykesitler.Where(b => string.IsNullOrWhiteSpace(Boykesitler) || adlar.Contains(b.Ad)).ToList();
        }

        /// <summary>Oto-ızgara: [pencereXMin, pencereYMin, pencereXMax, pencereYMax, altKot, ustKot, km0, km1].</summary>
        public double[] IzgaraSinirlari() { Guncelle(); return new[] { _gx0, _gy0, _gx1, _gy1, _altKot, _ustKot, _bas, _bit }; }

        private string Imza()
        {
            var s = new System.Text.StringBuilder();
            // The km and elevation values are appended even when the automatic flags are on, so
            // editing them still triggers a rebuild.
            s.Append(SablonAdi).Append('|').Append(ProfilSablonlari.Surum)
             .Append('|').Append(KonumX.ToString("R", System.Globalization.CultureInfo.InvariantCulture)).Append(',').Append(KonumY.ToString("R", System.Globalization.CultureInfo.InvariantCulture))
             .Append('|').Append(KmOtomatik).Append(BaslangicKm.ToString("R", System.Globalization.CultureInfo.InvariantCulture)).Append(',').Append(BitisKm.ToString("R", System.Globalization.CultureInfo.InvariantCulture))
             .Append('|').Append(KotOtomatik).Append(AltKot.ToString("R", System.Globalization.CultureInfo.InvariantCulture)).Append(',').Append(UstKot.ToString("R", System.Globalization.CultureInfo.InvariantCulture))
             .Append('|').Append(Boykesitler).Append('|').Append(ProjeHatti)
             .Append('|').Append(Guzergah.Ad).Append('|').Append(Guzergah.GeometriImzasi()).Append('|').Append(Tabaka?.Ad);
            foreach (var b in CizilenBoykesitler())
            {
                // For each drawn section only its name, Surum, point count and line style
                // name/version go in. The point coordinates themselves are not appended.
                var kesitler = b.Noktalar;
                s.Append("|b").Append(b.Ad).Append(',').Append(b.Surum).Append(',').Append(kesitler.Count).Append(',').Append(b.CizgiStili?.Ad).Append(b.CizgiStili?.Surum);
            }
            s.Append("|pc").Append(Guzergah.ProjeCizgiStili?.Ad).Append(Guzergah.ProjeCizgiStili?.Surum);
            // The two null flags tell a null list from an empty one, because EkAyarlarImzasi
            // writes the same text for both.
            s.Append("|x").Append(ProfilEtiketleri != null).Append(BantSeti != null).Append(EkAyarlarImzasi());
            // Each vertical geometry point adds its km, elevation, type as an integer and length.
            foreach (var d in Guzergah.Dusey)
                s.Append("|d").Append(d.Km.ToString("R", System.Globalization.CultureInfo.InvariantCulture)).Append(',')
                 .Append(d.Kot.ToString("R", System.Globalization.CultureInfo.InvariantCulture)).Append(',').Append((int)d.Tip).Append(',')
                 .Append(d.Uzunluk.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            return s.ToString();
        }

        public void Guncelle()
        {
            // Building the signature is cheap next to ProfilCizici.Uret, which runs only when the
            // signature changes.
            var imza = Imza();
            if (imza == _imza) return;
            // The new signature is stored before Uret runs. If Uret throws, later calls see an
            // equal signature and do not retry until some input changes.
            _imza = imza;
            var uretici = new ProfilCizici(this, Sablon());
            // Uret returns the parts and, through the out arguments, fills every cached bound in
            // one pass.
            _parcalar = uretici.Uret(out _gx0, out _gy0, out _gx1, out _gy1, out _tx0, out _ty0, out _tx1, out _ty1,
                out _altKot, out _ustKot, out _bas, out _bit);
        }

        /// <summary>Önbellekteki alt parçalar.</summary>
        public List<CizimNesnesi> Parcalar()
        {
            Guncelle();
            return _parcalar;
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            Guncelle();
            // Both frame corners are mapped to the screen, and min/max is used for each axis, so
            // the test works however the view orients the y axis.
            var p0 = gorunum.DunyadanEkrana(_tx0, _ty0, panelGenislik, panelYukseklik);
            var p1 = gorunum.DunyadanEkrana(_tx1, _ty1, panelGenislik, panelYukseklik);
            // The whole profile is skipped when its frame lies completely outside the panel, for
            // example when both corners' X values are below 0.
            if (Math.Max(p0.X, p1.X) < 0 || Math.Min(p0.X, p1.X) > panelGenislik ||
                Math.Max(p0.Y, p1.Y) < 0 || Math.Min(p0.Y, p1.Y) > panelYukseklik)
                return;
            foreach (var parca in _parcalar)
            {
                // A child with no layer counts as visible.
                if (parca.Tabaka != null && !parca.Tabaka.Gorunur) continue;
                // Children take the parent's selection state so the whole profile highlights
                // together.
                parca.Secili = Secili;
                parca.Ciz(grafik, gorunum, panelGenislik, panelYukseklik);
            }
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
        {
            Guncelle();
            // A cheap check against the frame grown by the tolerance rejects far-away points
            // before the children are tested.
            if (dunyaNoktasi.X < _tx0 - toleransDunya || dunyaNoktasi.X > _tx1 + toleransDunya ||
                dunyaNoktasi.Y < _ty0 - toleransDunya || dunyaNoktasi.Y > _ty1 + toleransDunya)
                return false;
            // Uses the same visibility rule as Ciz, so hidden children cannot be picked.
            return _parcalar.Any(p => (p.Tabaka == null || p.Tabaka.Gorunur) && p.IsabetEttiMi(dunyaNoktasi, toleransDunya));
        }

        /// <summary>Araç çevre kutusu: profil pencere dikdörtgeni.</summary>
        public override IEnumerable<PointF> UcNoktalariAl()
        {
            Guncelle();
            // The four frame corners are returned in order: bottom-left, bottom-right, top-right,
            // top-left, taking y as increasing upward.
            yield return new PointF((float)_tx0, (float)_ty0);
            yield return new PointF((float)_tx1, (float)_ty0);
            yield return new PointF((float)_tx1, (float)_ty1);
            yield return new PointF((float)_tx0, (float)_ty1);
        }

        /// <summary>Pencere içi bir nokta için (km, kot) hesabı; profilin dışındaysa false.</summary>
        public bool KmKotAl(double x, double y, out double km, out double kot)
        {
            Guncelle();
            var sablon = Sablon();
            // One world unit along x equals one km unit, while elevations are stretched by
            // DuseyAbartma. Example: with _bas=1000, _gx0=50, _altKot=100, _gy0=20 and
            // DuseyAbartma=10, the point (80, 70) gives km 1030 and kot 105.
            km = _bas + (x - _gx0);
            kot = _altKot + (y - _gy0) / sablon.DuseyAbartma;
            // km and kot are filled even when the point lies outside the grid window; only the
            // return value reports that case.
            return x >= _gx0 && x <= _gx1 && y >= _gy0 && y <= _gy1;
        }

        /// <summary>(km, kot) → dünya (pencere içi).</summary>
        public void DunyaNoktasi(double km, double kot, out double x, out double y)
        {
            Guncelle();
            var sablon = Sablon();
            // The inverse of KmKotAl, with no range check, so values outside the window map
            // outside it.
            x = _gx0 + (km - _bas);
            y = _gy0 + (kot - _altKot) * sablon.DuseyAbartma;
        }

        /// <summary>
        /// Private, so only packages made by EkAyarlariAl are accepted by EkAyarlariYukle.
        /// </summary>
        private sealed class EkAyarlar
        {
            public List<ProfilEtiketi> Etiketler;
            public List<BantTanimi> Bantlar;
            public List<ProfilTaramasi> Taramalar;
            public string Aciklama;
        }
    }

    /// <summary>Profil şablon adı için açılır liste (Özellikler paneli).</summary>
    public class ProfilSablonAdiConverter : System.ComponentModel.StringConverter
    {
        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context) => true;
        /// <summary>
        /// Marking the values exclusive limits the property grid to the listed template names.
        /// </summary>
        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context) => true;
        /// <summary>
        /// The names are read from ProfilSablonlari.Liste on each call, so the list reflects
        /// templates as they are when the drop-down opens.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
            => new StandardValuesCollection(ProfilSablonlari.Liste.Select(s => s.Ad).ToArray());
    }
}
