/*
 * Lets a property grid show and edit an IntegerFlag as an ordinary property. IntegerPropDescriptor
 * takes its name, category, description, type and editability from the flag, and reads and writes
 * the flag's Value directly while ignoring the component argument. For flags whose ViewStyle is
 * EHex it supplies HexIntegerTypeConverter, so the grid shows the value in uppercase hex and
 * parses typed hex back into an int.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContManager
{
    /// <summary>
    /// Converts int to Hex and back.
    /// </summary>
    internal class HexIntegerTypeConverter : Int32Converter
    {

        /// <summary>
        /// Converts the integer value to an uppercase hexadecimal string.
        /// </summary>
        /// <param name="context">A formatter context.</param>
        /// <param name="culture">The CultureInfo to use as the current culture.</param>
        /// <param name="value">The Object to convert.</param>
        /// <param name="destType"> The Type to which to convert the value.</param>
        /// <returns>The converted Object.</returns>
        public override object ConvertTo(
            ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture,
            object value,
            Type destType)
        {
            // Ignores culture and destType. For example, 255 gives FF and -1 gives FFFFFFFF, with
            // no prefix.
            return Convert.ToString((int)value, 16).ToUpper();
        }

        /// <summary>
        /// Parses a hexadecimal string into an integer.
        /// </summary>
        /// <param name="context">A formatter context.</param>
        /// <param name="culture">The CultureInfo to use as the current culture.</param>
        /// <param name="value">The Object to convert.</param>
        /// <returns>The converted Object.</returns>
        public override object ConvertFrom(
            ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture,
            object value)
        {
            // Base-16 parse: FF gives 255 and FFFFFFFF gives -1. Text that is not hex throws
            // FormatException.
            return Convert.ToInt32((string)value, 16);
        }
    }

    public class IntegerPropDescriptor : PropertyDescriptor
    {
        IntegerFlag _flag;

        public IntegerPropDescriptor(ref IntegerFlag myProperty, Attribute[] attrs) :
            base(myProperty.Name, attrs)
        {
            _flag = myProperty;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return null; }
        }

        public override object GetValue(object component)
        {
            return _flag.Value;
        }

        public override string Description
        {
            get { return _flag.Description; }
        }

        public override string Category
        {
            get { return _flag.Category; }
        }

        public override string DisplayName
        {
            get { return _flag.Name; }
        }

        public override bool IsReadOnly
        {
            // Flags that are not editable appear greyed out and cannot be changed in the grid.
            get { return !_flag.Editable; }
        }

        public override TypeConverter Converter
        {
            get
            {
                // Creates a new converter on each request. Other view styles fall back to the
                // default converter for PropertyType.
                if (_flag.ViewStyle == WordView.EHex)
                {
                    return new HexIntegerTypeConverter();
                }
                else
                    return base.Converter;
            }
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            // Returning false keeps the grid from showing the value in bold as changed from its
            // default.
            return false;
        }

        public override void SetValue(object component, object value)
        {
            // The grid passes the value already converted, for example the int produced by
            // ConvertFrom. Convert.ToInt32 also accepts other numeric types.
            _flag.Value = Convert.ToInt32(value);
        }

        public override Type PropertyType
        {
            // The type GetValue returns: Mono's grid reports a set as failed when the value read
            // back differs from the converted one.
            get { return typeof(int); }
        }
    }
}
