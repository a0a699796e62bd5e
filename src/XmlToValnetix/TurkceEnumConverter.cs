/*
 * Shows enum values as the text in their fields' Description attribute and turns such text back
 * into values. ConvertTo and ConvertFrom both go through Ad, so a value shown by its description
 * parses back to that same value. Anything the two overrides don't handle falls through to the
 * base EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace XmlToValnetix
{
    /// <summary>
    /// Enum değerlerini, alanlarındaki Description özniteliğinde yazan adlarıyla gösterir
    /// ve bu adlardan geri çevirir.
    /// </summary>
    public class TurkceEnumConverter : EnumConverter
    {
        public TurkceEnumConverter(Type tip) : base(tip)
        {
        }

        private string Ad(object deger)
        {
            // A value with no member name, such as an undefined number, makes GetName return null;
            // the empty name then finds no field, and ToString of the value is returned instead.
            var alan = EnumType.GetField(Enum.GetName(EnumType, deger) ?? "");
            var aciklama = alan?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                .OfType<DescriptionAttribute>().FirstOrDefault();
            return aciklama?.Description ?? deger.ToString();
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only values of exactly this enum type become descriptions; null, other types and
            // other targets go to the base converter.
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
                return Ad(value);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string metin)
            {
                // A linear scan where the first match in Enum.GetValues order wins, so of two
                // members with the same description only the earlier is ever returned.
                foreach (var deger in Enum.GetValues(EnumType))
                {
                    if (string.Equals(Ad(deger), metin, StringComparison.CurrentCultureIgnoreCase))
                        return deger;
                }
            }
            // Text matching no description, and non-string input, are handed to the base
            // converter, which parses member names.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
