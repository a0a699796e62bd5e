using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix.Cizim
{
    /// <summary>
    /// Bir güzergahın kilometre etiketleri (çentikler, km yazıları, geometri noktaları). Parçalar etiket
    /// stilinden üretilir; stil yoksa nesnenin kendi aralık ve yazı yüksekliği ayarlarıyla. Parçalar güzergah,
    /// stil ya da ayarlar değişene kadar önbellekte tutulur.
    /// </summary>
    public class GuzergahEtiketNesnesi : CizimNesnesi
    {
        [System.NonSerialized] private List<CizimNesnesi> _parcalar = new List<CizimNesnesi>();
        [System.NonSerialized] private string _imza;
        /// <summary>Stil seçilmemişken kendi ayarlarından kurulan stil.</summary>
        [System.NonSerialized] private GuzergahEtiketStili _kendiStili;

        public GuzergahEtiketNesnesi(GuzergahNesnesi guzergah) { Guzergah = guzergah; }

        [DisplayName("Tip"), ReadOnly(true)]
        public override string Tip => "Kilometre Etiketi";

        [Browsable(false)] public GuzergahNesnesi Guzergah { get; }

        /// <summary>Etiket stili; null ise nesnenin kendi ayarları kullanılır.</summary>
        [Browsable(false)] public GuzergahEtiketStili Stil { get; set; }

        [DisplayName("Etiket Stili"), TypeConverter(typeof(GuzergahEtiketStiliAdiConverter)),
         Description("Boşsa aşağıdaki aralık ve yazı yüksekliği kullanılır.")]
        public string StilAdi
        {
            get { return Stil?.Ad ?? ""; }
            set { Stil = StilListesi.Bul<GuzergahEtiketStili>(Stil?.Liste ?? CizimStili.EtkinListe, value); }
        }

        [DisplayName("Aralık (m)"), Description("Stil seçilmemişken yazılı kilometre çentiklerinin aralığı."),
         TypeConverter(typeof(OndalikDegerConverter))]
        public double Aralik { get; set; } = 100;

        [DisplayName("Yazı Yüksekliği (mm)"), Description("Stil seçilmemişken kağıt üzerindeki yazı yüksekliği."),
         TypeConverter(typeof(OndalikDegerConverter))]
        public double YaziYuksekligiMm { get; set; } = 2;

        private GuzergahEtiketStili GecerliStil()
        {
            if (Stil != null) return Stil;
            if (_kendiStili == null) _kendiStili = new GuzergahEtiketStili();
            _kendiStili.AnaAralik = Aralik;
            _kendiStili.YaziYuksekligiMm = YaziYuksekligiMm;
            return _kendiStili;
        }

        /// <summary>Etiket parçaları (nesnenin tabakasında ve stil renksizse nesnenin renginde); güzergah, stil ya da ayar değişince yeniden üretilir.</summary>
        public List<CizimNesnesi> Parcalar()
        {
            GuzergahEtiketStili stil = GecerliStil();
            string imza = stil.Imza(Guzergah) + "|" + Aralik.ToString("R", CultureInfo.InvariantCulture)
                + "|" + YaziYuksekligiMm.ToString("R", CultureInfo.InvariantCulture);
            if (imza != _imza)
            {
                _imza = imza;
                _parcalar = stil.Parcalar(Guzergah);
            }
            foreach (CizimNesnesi parca in _parcalar)
            {
                parca.Tabaka = Tabaka;
                if (stil.Renk.IsEmpty) parca.OzelRenk = OzelRenk;   // stil renksizse etiket nesnesinin rengi
            }
            return _parcalar;
        }

        public override void Ciz(Graphics grafik, CizimGorunum gorunum, int panelGenislik, int panelYukseklik)
        {
            foreach (CizimNesnesi parca in Parcalar())
            {
                parca.Secili = Secili;
                GuvenliCiz(parca, grafik, gorunum, panelGenislik, panelYukseklik);
            }
        }

        public override bool IsabetEttiMi(PointF dunyaNoktasi, double toleransDunya)
            => Parcalar().Any(p => p.IsabetEttiMi(dunyaNoktasi, toleransDunya));

        /// <summary>Aynı güzergaha bağlı, aynı stil ve ayarlarla kopya (önbelleği boş).</summary>
        public GuzergahEtiketNesnesi Kopyala()
        {
            var kopya = (GuzergahEtiketNesnesi)MemberwiseClone();
            kopya._parcalar = new List<CizimNesnesi>();
            kopya._imza = null;
            kopya._kendiStili = null;
            kopya.Secili = false;
            return kopya;
        }
    }
}
