/*
 * A PropertyGrid drop-down editor lists line types with a drawn sample on each row, and a route
 * style holds per-segment colour, width and line type settings edited through it. The editor
 * handles two enums: CizgiTipi directly, and BoyKesitCizgiTipi, whose values map to CizgiTipi by
 * subtracting one; its Sablondan entry has no sample. GuzergahStili exposes settings for straight,
 * curve and spiral segments plus marker switches. Its Renk, Kalinlik and CizgiTipiAl pick a
 * setting by segment type, and any type other than spiral or curve gets the straight setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace XmlToValnetix.Cizim
{
    /// <summary>Çizgi tipi seçici listesi (PropertyGrid açılır listesi, her satırda çizgi tipinin örneği).</summary>
    public class CizgiTipiEditoru : UITypeEditor
    {
        /// <summary>
        /// DropDown makes the grid call EditValue, which opens the list below the cell.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.DropDown;

        private const int SatirYuksekligi = 20;
        /// <summary>
        /// The list grows up to 18 rows (360 px) and scrolls beyond that, because IntegralHeight is
        /// off.
        /// </summary>
        private const int EnFazlaSatir = 18;

        private static CizgiTipi? Karsilik(object deger)
        {
            if (deger is CizgiTipi c) return c;
            if (deger is BoyKesitCizgiTipi b && b != BoyKesitCizgiTipi.Sablondan) return (CizgiTipi)((int)b - 1);
            return null; // şablondaki çizgi tipi — BoyKesitCizgiTipi.Sablondan
        }
        public override bool GetPaintValueSupported(ITypeDescriptorContext context) => true;
        /// <summary>
        /// A null mapping, such as Sablondan or another type, paints no sample.
        /// </summary>
        public override void PaintValue(PaintValueEventArgs e)
        {
            var c = Karsilik(e.Value);
            if (c != null) CizgiTipiCizici.OrnekCiz(e.Graphics, e.Bounds, c.Value, Color.Black, 1f, .4f);
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var servis = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            // Without the editor service or a value, the value is returned unchanged and no list
            // opens.
            if (servis == null || value == null) return value;
            // The converter is built for the value's own enum, so each row shows that enum's
            // display name.
            var cevirici = new TurkceEnumConverter(value.GetType());
            var liste = new List<object>();
            // For profile line types, the template entry comes first, followed by each ordered
            // line type shifted up by one.
            if (value is BoyKesitCizgiTipi)
            {
                liste.Add(BoyKesitCizgiTipi.Sablondan);
                liste.AddRange(CizgiTipiCizici.Sirali.Select(t => (object)(BoyKesitCizgiTipi)((int)t + 1)));
            }
            else liste.AddRange(CizgiTipiCizici.Sirali.Cast<object>());
            object sonuc = value;
            using (var giris = new ListBox { BorderStyle = BorderStyle.None, DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = SatirYuksekligi, IntegralHeight = false, Width = 402, Height = SatirYuksekligi * Math.Min(EnFazlaSatir, liste.Count) })
            {
                giris.Items.AddRange(liste.ToArray());
                // Preselects the current value so it is highlighted when the list opens.
                giris.SelectedItem = value;
                giris.DrawItem += (s, e) =>
                {
                    if (e.Index < 0) return;
                    e.DrawBackground();
                    var o = giris.Items[e.Index];
                    var c = Karsilik(o);
                    // Rows with no mapped line type get a fixed description in place of the line
                    // type description.
                    CizgiTipiCizici.SatirCiz(e.Graphics, e.Bounds, c, cevirici.ConvertToString(o), c != null ? CizgiTipiCizici.Aciklama(c.Value) : "Profil şablonundaki çizgi tipi", e.Font, e.ForeColor);
                };
                // Closes the drop-down even with no selection; sonuc then keeps the original
                // value.
                void Sec(object s, EventArgs e) { if (giris.SelectedItem != null) sonuc = giris.SelectedItem; servis.CloseDropDown(); }
                giris.Click += Sec;
                giris.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) Sec(s, e); };
                // Returns only after CloseDropDown, so sonuc holds the choice before the list is
                // disposed.
                servis.DropDownControl(giris);
            }
            return sonuc;
        }
    }

    /// <summary>Güzergahın çizimi: doğru, kurp ve spiral parçaları ayrı renk, kalınlık ve çizgi tipinde;
    /// tasarım kriterlerine uymayan yerlerde işaret.</summary>
    public class GuzergahStili : CizimStili
    {
        public const string ParcaK = "Parçalar";
        public const string IsaretK = "İşaretler";

        /// <summary>
        /// A shared instance with all default settings.
        /// </summary>
        public static readonly GuzergahStili Varsayilan = new GuzergahStili();

        [Category(ParcaK)]
        [DisplayName("Doğru Rengi")]
        [Description("Boşsa güzergahın (tabakanın) rengi.")]
        public Color DogruRenk { get; set; } = Color.Empty;
        [Category(ParcaK)]
        [DisplayName("Doğru Kalınlığı (piksel)")]
        public float DogruKalinlik { get; set; } = 1.5f;
        [Category(ParcaK)]
        [DisplayName("Doğru Çizgi Tipi")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        [Editor(typeof(CizgiTipiEditoru), typeof(UITypeEditor))]
        public CizgiTipi DogruCizgiTipi { get; set; }

        [Category(ParcaK)]
        [DisplayName("Kurp Rengi")]
        [Description("Boşsa güzergahın (tabakanın) rengi.")]
        public Color KurpRenk { get; set; } = Color.Empty;
        [Category(ParcaK)]
        [DisplayName("Kurp Kalınlığı (piksel)")]
        public float KurpKalinlik { get; set; } = 1.5f;
        [Category(ParcaK)]
        [DisplayName("Kurp Çizgi Tipi")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        [Editor(typeof(CizgiTipiEditoru), typeof(UITypeEditor))]
        public CizgiTipi KurpCizgiTipi { get; set; }

        [Category(ParcaK)]
        [DisplayName("Spiral Rengi")]
        [Description("Boşsa güzergahın (tabakanın) rengi.")]
        public Color SpiralRenk { get; set; } = Color.Empty;
        [Category(ParcaK)]
        [DisplayName("Spiral Kalınlığı (piksel)")]
        public float SpiralKalinlik { get; set; } = 1.5f;
        [Category(ParcaK)]
        [DisplayName("Spiral Çizgi Tipi")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        [Editor(typeof(CizgiTipiEditoru), typeof(UITypeEditor))]
        public CizgiTipi SpiralCizgiTipi { get; set; }

        [Category(ParcaK)]
        [DisplayName("Çizgi Tipi Ölçeği")]
        [Description("Büyüdükçe çizgi tipi deseni seyrekleşir, küçüldükçe sıklaşır (AutoCAD çizgi tipi ölçeği gibi). 1: normal.")]
        public double CizgiTipiOlcegi { get; set; } = 1;

        [Category(IsaretK)]
        [DisplayName("Kriter İhlalleri")]
        [Description("Güzergaha tasarım kriterleri ve hız verildiyse, kritere uymayan parçalarda uyarı işareti.")]
        public bool KriterIhlalleri { get; set; } = true;
        [Category(IsaretK)]
        [DisplayName("Geometri Noktaları")]
        [Description("Parçaların birleştiği noktalar her zaman işaretlenir (kapalıyken yalnızca seçiliyken).")]
        public bool GeometriNoktalari { get; set; }
        [Category(IsaretK)]
        [DisplayName("Yön Okları")]
        [Description("Güzergahın başında ve her parçanın ortasında gidiş yönü oku.")]
        public bool YonOklari { get; set; }

        public override string TurAdi => "Güzergah Stili";
        public override IEnumerable<StilSekmesi> Sekmeler => new[]
        {
            new StilSekmesi(ParcaK, ParcaK, "Renk boşsa güzergahın (tabakasının) rengi kullanılır. Kalınlıklar ve çizgi tiplerinin deseni ekran pikselidir."),
            new StilSekmesi(IsaretK, IsaretK, "Kriter ihlali işareti, güzergahın Tasarım Kriterleri ve Tasarım Hızı verildiyse çizilir.")
        };

        /// <summary>
        /// Four presets; a null adjuster keeps the defaults.
        /// </summary>
        public override IEnumerable<CizimStili> HazirStiller()
        {
            return new CizimStili[]
            {
                CizimStili.Hazir<GuzergahStili>("Standart", "Bütün parçalar güzergahın renginde.", null),
                CizimStili.Hazir<GuzergahStili>("Renkli Parçalar", "Doğru kırmızı, kurp yeşil, spiral mor.", s => { s.DogruRenk = Color.Red; s.KurpRenk = Color.ForestGreen; s.SpiralRenk = Color.MediumOrchid; }),
                CizimStili.Hazir<GuzergahStili>("Tasarım", "Renkli parçalar, geometri noktaları ve yön okları.", s => { s.DogruRenk = Color.Red; s.KurpRenk = Color.ForestGreen; s.SpiralRenk = Color.MediumOrchid; s.KurpKalinlik = s.SpiralKalinlik = s.DogruKalinlik = 2; s.GeometriNoktalari = true; s.YonOklari = true; }),
                CizimStili.Hazir<GuzergahStili>("Sunum", "Kalın, güzergahın renginde; işaretsiz.", s => { s.KurpKalinlik = s.SpiralKalinlik = s.DogruKalinlik = 3; s.KriterIhlalleri = false; })
            };
        }

        /// <summary>Parçanın renk ayarı.</summary>
        public Color Renk(GuzergahParcaTipi tip) => tip == GuzergahParcaTipi.Spiral ? SpiralRenk : tip == GuzergahParcaTipi.Kurp ? KurpRenk : DogruRenk;
        /// <summary>
        /// Never below 0.5 px, e.g. a width of 0 is drawn at 0.5.
        /// </summary>
        public float Kalinlik(GuzergahParcaTipi tip) => Math.Max(.5f, tip == GuzergahParcaTipi.Spiral ? SpiralKalinlik : tip == GuzergahParcaTipi.Kurp ? KurpKalinlik : DogruKalinlik);
        /// <summary>Parçanın çizgi tipi.</summary>
        public CizgiTipi CizgiTipiAl(GuzergahParcaTipi tip) => tip == GuzergahParcaTipi.Spiral ? SpiralCizgiTipi : tip == GuzergahParcaTipi.Kurp ? KurpCizgiTipi : DogruCizgiTipi;
    }
}
