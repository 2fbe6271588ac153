/*
 * Two BooleanConverter subclasses map a bool to one of two fixed Russian display strings and map
 * those strings back to a bool. Culture, context and the destination type are ignored in both
 * directions.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ContManager
{
    /// <summary>
    /// Shows true or false as "Есть" or "Нет" in the grid's combo box.
    /// </summary>
    class BooleanTypeConverter : BooleanConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            return ((bool)value) ? "Есть" : "Нет";
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only an exact, case-sensitive match gives true, so any other text gives false; a
            // non-string value makes the cast throw.
            return ((string)value) == "Есть";
        }
    }

    class BooleanTypeYesNoConverter : BooleanConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            // Same mapping as above, but with a different word for true; false still shows as
            // "Нет".
            return ((bool)value) ? "Да" : "Нет";
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return ((string)value) == "Да";
        }
    }
}
