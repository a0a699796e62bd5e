using System;
using System.ComponentModel;
using System.Globalization;

namespace XmlToValnetix.Cizim
{
    /// <summary> Özellik penceresindeki sayıların gösterim hassasiyeti (Ekran > Görünüm Hassasiyeti). </summary>
    public static class GorunumAyarlari
    {
        /// <summary> Ondalık değerlerin virgülden sonra gösterilen basamak sayısı. </summary>
        public static int OndalikBasamakSayisi { get; set; } = 3;
    }

    /// <summary>
    /// Özellik penceresinde double değerleri sabit ondalık basamakla gösterir; girişte
    /// ondalık ayracı olarak hem "." hem "," kabul eder.
    /// </summary>
    public class OndalikDegerConverter : DoubleConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is double deger)
            {
                int basamak = Math.Max(0, Math.Min(15, GorunumAyarlari.OndalikBasamakSayisi));
                return deger.ToString("F" + basamak, culture ?? CultureInfo.CurrentCulture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string metin && double.TryParse(metin.Trim().Replace(',', '.'), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out double deger))
                return deger;
            return base.ConvertFrom(context, culture, value);
        }
    }
}
