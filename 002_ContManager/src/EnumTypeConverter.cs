/*
 * Converts enum values to and from the text in each member's Description attribute, falling back
 * to the member name when a member has no description. Only string is accepted as the source or
 * target type.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using System.Drawing.Design;

namespace ContManager
{
    class EnumTypeConverter : EnumConverter
    {

        private Type _enumType;
        public EnumTypeConverter(Type type) : base(type)
        {
            _enumType = type;
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }
        /// <summary>
        /// Looks up the field by the value's name; a value matching no named member gives a null
        /// name, and the field lookup then throws.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            FieldInfo fi = _enumType.GetField(Enum.GetName(_enumType, value));
            DescriptionAttribute dna = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

            if (dna != null)
                return dna.Description;
            else
                return value.ToString();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // GetFields also returns non-enum fields, but only those with a matching Description
            // are used; the first match wins.
            foreach (FieldInfo fi in _enumType.GetFields())
            {
                DescriptionAttribute dna = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

                if ((dna != null) && ((string)value == dna.Description))
                    return Enum.Parse(_enumType, fi.Name);
            }

            // When no description matches, the text is parsed as a member name, and Enum.Parse
            // throws if that fails too.
            return Enum.Parse(_enumType, (string)value);
        }


    }
}
