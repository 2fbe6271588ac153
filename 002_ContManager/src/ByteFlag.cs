/*
 * Describes a single-byte setting read from an XML node and exposes it to a property grid. The
 * constructor reads the node's "view", "min", "max" and "default" attributes through Init; the
 * descriptor then reads and writes the flag's Value. When ViewStyle is hex, HexByteTypeConverter
 * shows and parses the value in base 16. The value lives in _value unless a Linker is attached, in
 * which case every read and write goes through the linker.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;


namespace ContManager
{
    /// <summary>
    /// Byte-valued flag; MinValue and MaxValue default to the full byte range 0..255.
    /// </summary>
    public class ByteFlag : CustomFlag
    {
        private byte _value;
        protected byte minValue = 0;
        protected byte maxValue = 255;
        protected WordView viewStyle = WordView.ENormal;
        public ByteFlag(XmlNode flagNode)
        {
            flagType = FlagsType.EWord;
            name = "<BYTE_U>";
            // Init runs after the flag type and placeholder name are set, so base.Init can replace
            // the name from the node.
            Init(flagNode);
        }
        protected override void Init(XmlNode flagNode)
        {
            base.Init(flagNode);
            // The view attribute is read first because it decides how min, max and default are
            // parsed below.
            if (flagNode.Attributes["view"] != null)
            {
                if (flagNode.Attributes["view"].Value.Equals("hex"))
                {
                    ViewStyle = WordView.EHex;
                }
            }
            // With a hex view "min" is parsed as hex digits, so "1F" gives 31; with the normal
            // view "1F" makes byte.Parse throw.
            if (flagNode.Attributes["min"] != null)
            {
                if (ViewStyle == WordView.ENormal)
                    MinValue = byte.Parse(flagNode.Attributes["min"].Value);
                else
                    MinValue = byte.Parse(flagNode.Attributes["min"].Value, NumberStyles.AllowHexSpecifier);
            }
            if (flagNode.Attributes["max"] != null)
            {
                if (ViewStyle == WordView.ENormal)
                    MaxValue = byte.Parse(flagNode.Attributes["max"].Value);
                else
                    MaxValue = byte.Parse(flagNode.Attributes["max"].Value, NumberStyles.AllowHexSpecifier);
            }
            // Assigning through Value rather than _value sends the default to the Linker when one
            // is already attached.
            if (flagNode.Attributes["default"] != null)
            {
                if (ViewStyle == WordView.ENormal)
                    Value = byte.Parse(flagNode.Attributes["default"].Value);
                else
                    Value = byte.Parse(flagNode.Attributes["default"].Value, NumberStyles.AllowHexSpecifier);
            }
        }
        public override PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {
            // Copied to a local because the descriptor constructor takes the flag by ref, and this
            // cannot be passed by ref in a class.
            ByteFlag temp = this;
            return new BytePropDescriptor(ref temp, attributes);
        }
        public byte Value
        {
            get
            {
                // An attached Linker owns the value, and _value is then neither read nor updated.
                if (Linker != null)
                {
                    return Linker.GetByteValue();
                }
                return _value;
            }
            set
            {
                if (Linker != null)
                    Linker.SetByteValue(value);
                else
                    _value = value;
            }
        }
        public byte MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
            }
        }
        public byte MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
            }
        }
        public WordView ViewStyle
        {
            get
            {
                return viewStyle;
            }
            set
            {
                viewStyle = value;
            }
        }
        public override string ValueToStore()
        {
            // Always stored in decimal, even for a hex view, so 255 is saved as "255" and not
            // "FF"; LoadValue reads it back the same way.
            return Value.ToString();
        }
        public override void LoadValue(string val)
        {
            Value = Convert.ToByte(val);
        }
    }
    /// <summary>
    /// Property grid entry bound to one ByteFlag; the component argument of each member is ignored.
    /// </summary>
    public class BytePropDescriptor : PropertyDescriptor
    {
        private ByteFlag _flag;
        public BytePropDescriptor(ref ByteFlag myProperty, Attribute[] attrs) :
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
            get
            {
                return null;
            }
        }

        public override object GetValue(object component)
        {
            // Returns the bound flag's Value whichever object the grid passes in.
            return _flag.Value;
        }

        public override string Description
        {
            get
            {
                return _flag.Description;
            }
        }

        public override string Category
        {
            get
            {
                return _flag.Category;
            }
        }

        public override string DisplayName
        {
            get
            {
                return _flag.Name;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return !_flag.Editable;
            }
        }
        /// <summary>
        /// A new hex converter is built on each call when the flag's view is hex; otherwise the
        /// default byte converter is used.
        /// </summary>
        public override TypeConverter Converter
        {
            get
            {
                if (_flag.ViewStyle == WordView.EHex)
                {
                    return new HexByteTypeConverter();
                }
                return base.Converter;
            }
        }
        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override void SetValue(object component, object value)
        {
            // The grid converts text through Converter before calling this, so value arrives
            // already boxed as a byte.
            _flag.Value = (byte)value;
        }

        public override Type PropertyType
        {
            get
            {
                // Boxing the byte makes this typeof(byte).
                return _flag.Value.GetType();
            }
        }

    }
    /// <summary>
    /// Shows bytes as uppercase hex with no padding, so 10 becomes "A" and 255 becomes "FF".
    /// </summary>
    class HexByteTypeConverter : ByteConverter
    {
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            // destType is not checked, so every conversion produces the hex string.
            return Convert.ToString((byte)value, 16).ToUpper();
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Parses base 16, so "ff" and "FF" both give 255; more than two significant digits
            // overflow a byte and throw.
            return Convert.ToByte((string)value, 16);
        }
    }
}
