/*
 * Settings for automatic alignment fitting, meant for a property grid. Category, DisplayName and
 * Description attributes group and label each property, and the defaults sit in the property
 * initializers. Kopyala gives an independent copy, and KriterdenAl overwrites the minimum limits
 * from a design criteria row.
 */
using System.ComponentModel;

namespace XmlToValnetix.Cizim
{
    public class OtomatikGuzergahAyari
    {
        /// <summary>
        /// The numeric prefixes make the category names sort alphabetically in the order 0 to 4.
        /// </summary>
        private const string YontemK = "0. Yöntem";
        private const string IzK = "1. İz";
        private const string KriterK = "2. Kriterler";
        private const string SpiralK = "3. Spiral";
        private const string YuvarlamaK = "4. Yuvarlama";

        [Category(YontemK), DisplayName("Yöntem")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        [Description("Köşe tabanlı: başka programdan patlatılarak gelmiş güzergah (doğrular uzun tek parça, kurp/spiraller kısa kirişler; köşeler eksenin üzerinde). İz uydurma: ölçülmüş ya da elle çizilmiş sık noktalı iz. Otomatik: uzun parçalar varsa köşe tabanlı, yoksa iz.")]
        public OtomatikYontem Yontem { get; set; }

        [Category(YontemK), DisplayName("Doğru Sayılan En Kısa Parça (m)")]
        [Description("Köşe tabanlı: bundan uzun parçalar doğrudur (tek kirişe inmiş kurplar ayrıca ayıklanır).")]
        public double DogruEsigi { get; set; } = 40.0;

        [Category(YontemK), DisplayName("Köşe Toleransı (m)")]
        [Description("Köşe tabanlı: köşelerin eksene en büyük uzaklığı (doğru birleştirme ve denetim için).")]
        public double KoseToleransi { get; set; } = 0.005;

        [Category(IzK), DisplayName("Örnekleme Aralığı (m)")]
        [Description("İz bu aralıkla yeniden örneklenir. Sık ölçülmüş hatta 2–5 m, kaba izde 10 m.")]
        public double Ornekleme { get; set; } = 5.0;

        [Category(IzK), DisplayName("Doğru Toleransı (m)")]
        [Description("Doğru kabul edilen bölümdeki iz noktalarının doğruya en büyük uzaklığı (ölçme gürültüsünün 2–3 katı).")]
        public double DogruToleransi { get; set; } = 0.10;

        [Category(KriterK), DisplayName("En Küçük Yarıçap (m)")]
        [Description("0: sınır yok.")]
        public double EnKucukYaricap { get; set; }

        /// <summary>
        /// Categories come from the attribute and not from declaration order, so this property
        /// shows under the trace group and not under the criteria group.
        /// </summary>
        [Category(IzK), DisplayName("Doğru Sayılan En Küçük Yarıçap (m)")]
        [Description("İzin eğriliği bu yarıçaptan büyükse orası doğru adayıdır. Bundan büyük yarıçaplı kurplar ancak doğru toleransını aşıyorsa kurp olarak bulunur.")]
        public double DogruYaricapi { get; set; } = 5000.0;

        [Category(KriterK), DisplayName("En Küçük Ara Doğru Boyu (m)")]
        [Description("İki kurp arasındaki doğrunun en küçük boyu (0: sınır yok).")]
        public double EnKucukDogru { get; set; }

        [Category(SpiralK), DisplayName("Spiral")]
        [TypeConverter(typeof(TurkceEnumConverter))]
        [Description("Otomatik: spiral boyu izden bulunur. Sabit: her kurba verilen boyda spiral. Yok: yalnızca dairesel kurp.")]
        public OtomatikSpiralModu SpiralModu { get; set; }

        [Category(SpiralK), DisplayName("Sabit Spiral Boyu (m)")]
        public double SabitSpiralBoyu { get; set; } = 60.0;

        [Category(SpiralK), DisplayName("En Küçük Spiral Boyu (m)")]
        [Description("Spiral konan kurpta spiralin en küçük boyu (0: sınır yok).")]
        public double EnKucukSpiral { get; set; }

        [Category(SpiralK), DisplayName("Spiral Gereken Yarıçap (m)")]
        [Description("Bu yarıçaptan küçük kurplar spiralsiz bırakılmaz (0: denetlenmez).")]
        public double SpiralGerekenYaricap { get; set; }

        [Category(YuvarlamaK), DisplayName("Yarıçap Yuvarlama (m)")]
        [Description("Bulunan yarıçap bu adıma yuvarlanır (0: yuvarlanmaz).")]
        public double YaricapYuvarlama { get; set; } = 5.0;

        [Category(YuvarlamaK), DisplayName("Spiral Boyu Yuvarlama (m)")]
        [Description("Bulunan spiral boyu bu adıma yuvarlanır (0: yuvarlanmaz).")]
        public double SpiralYuvarlama { get; set; } = 5.0;

        /// <summary>
        /// MemberwiseClone copies every setting field as it stands, so the double settings in the
        /// copy can change without touching the original.
        /// </summary>
        public OtomatikGuzergahAyari Kopyala() => (OtomatikGuzergahAyari)MemberwiseClone();

        /// <summary>Tasarım kriteri satırındaki en küçük sınırları ayara aktarır.</summary>
        public void KriterdenAl(TasarimKriteriSatiri s)
        {
            // A null row leaves every setting unchanged.
            if (s == null) return;
            // These four values are copied even when they are zero, so a row with zero clears the
            // limit that was set before.
            EnKucukYaricap = s.EnKucukYaricap;
            EnKucukDogru = s.EnKucukDogru;
            EnKucukSpiral = s.EnKucukSpiral;
            // The row's SpiralsizYaricap value is stored as SpiralGerekenYaricap.
            SpiralGerekenYaricap = s.SpiralsizYaricap;
            // In Sabit mode the fixed spiral length is only raised, never lowered. For example,
            // with 60 and a row minimum of 80 it becomes 80, and with a minimum of 50 it stays 60.
            if (SpiralModu == OtomatikSpiralModu.Sabit && SabitSpiralBoyu < s.EnKucukSpiral)
                SabitSpiralBoyu = s.EnKucukSpiral;
        }
    }
}
