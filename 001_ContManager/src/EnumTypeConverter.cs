/*
 * Converts enum values to and from display text taken from each member's DescriptionAttribute, so
 * a property grid can show readable captions instead of member names. Members without a
 * description fall back to their plain name in both directions.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;


namespace ContManager
{
    class EnumTypeConverter : EnumConverter
    {
        private Type _enumType;
        // конструктор
        public EnumTypeConverter(Type type)
            : base(type)
        {
            // The enum type is kept because both conversions look members up by reflection on it.
            _enumType = type;
        }

        // Этим методом мы преобразуем "сложное" значение в строку
        public override bool CanConvertTo(
            ITypeDescriptorContext context,
            Type destType)
        {
            // Only string is offered as a target, so ConvertTo below is only ever asked for text.
            return destType == typeof(string);
        }

        // В этом методе мы "достаем" из атрибутов заданные описания
        // для каждого значения
        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destType)
        {
            // The value is mapped back to its member name, then to the field, because attributes
            // live on the field and not on the value.
            FieldInfo fi = _enumType.GetField(Enum.GetName(_enumType, value));
            DescriptionAttribute dna =
                    (DescriptionAttribute)Attribute.GetCustomAttribute(
                    fi, typeof(DescriptionAttribute));

            if (dna != null)
                return dna.Description;
            else
                return value.ToString();
        }

        public override bool CanConvertFrom(
                ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture, object value)
        {
            // Fields are checked in declaration order and the first whose description equals the
            // text wins, so two members sharing a description always resolve to the earlier one.
            foreach (FieldInfo fi in _enumType.GetFields())
            {
                DescriptionAttribute dna = (DescriptionAttribute)Attribute.GetCustomAttribute(
                    fi, typeof(DescriptionAttribute));

                if ((dna != null) && ((string)value == dna.Description))
                    return Enum.Parse(_enumType, fi.Name);
            }
            // No description matched, so the text is treated as a member name; e.g. "Red" parses
            // directly, while an unknown string makes Enum.Parse throw.
            return Enum.Parse(_enumType, (string)value);
        }
    }
}
