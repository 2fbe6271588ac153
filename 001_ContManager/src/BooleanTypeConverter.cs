using System;
using System.ComponentModel;
using System.Globalization;

namespace ContManager
{
    /// <summary>
    /// Exposes true or false as Anti-listed text combo box value.
    /// </summary>
    class BooleanTypeConverter : BooleanConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            return ((bool)value) ? "Есть" : "Нет";
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return ((string)value) == "Есть";
        }
    }

    class BooleanTypeYesNoConverter : BooleanConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            return ((bool)value) ? "Да" : "Нет";
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return ((string)value) == "Да";
        }
    }
}
