using System;
using System.Xml;
using System.ComponentModel;
using System.Globalization;


namespace ContManager
{
    /// <summary>
    /// WORD and DWORD parameters of a description: a 16-bit value, shown decimal or hex (view="hex"),
    /// with min, max and default; a dest linker reads and writes it through Get/SetUInt16Value.
    /// </summary>
    public class WordFlag : CustomFlag
    {
        private ushort _value;
        protected ushort minValue = 0;
        protected ushort maxValue = ushort.MaxValue;
        protected WordView viewStyle = WordView.ENormal;
        public WordFlag(XmlNode flagNode)
        {
            flagType = FlagsType.EWord;
            name = "<WORD_U>";
            Init(flagNode);
        }
        protected override void Init(XmlNode flagNode)
        {
            base.Init(flagNode);
            if (flagNode.Attributes["view"] != null && flagNode.Attributes["view"].Value.Equals("hex"))
            {
                ViewStyle = WordView.EHex;
            }
            NumberStyles style = ViewStyle == WordView.EHex ? NumberStyles.AllowHexSpecifier : NumberStyles.Integer;
            if (flagNode.Attributes["min"] != null)
                MinValue = ushort.Parse(flagNode.Attributes["min"].Value, style);
            if (flagNode.Attributes["max"] != null)
                MaxValue = ushort.Parse(flagNode.Attributes["max"].Value, style);
            if (flagNode.Attributes["default"] != null)
                Value = ushort.Parse(flagNode.Attributes["default"].Value, style);
        }
        public override PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {
            WordFlag temp = this;
            return new WordPropDescriptor(ref temp, attributes);
        }
        public ushort Value
        {
            get
            {
                if (Linker != null)
                {
                    return Linker.GetUInt16Value();
                }
                return _value;
            }
            set
            {
                if (Linker != null)
                    Linker.SetUInt16Value(value);
                else
                    _value = value;
            }
        }
        public ushort MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }
        public ushort MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }
        public WordView ViewStyle
        {
            get { return viewStyle; }
            set { viewStyle = value; }
        }
        public override string ValueToStore()
        {
            return Value.ToString();
        }
        public override void LoadValue(string val)
        {
            Value = Convert.ToUInt16(val);
        }
    }
    public class WordPropDescriptor : PropertyDescriptor
    {
        private WordFlag _flag;
        public WordPropDescriptor(ref WordFlag myProperty, Attribute[] attrs) :
            base(myProperty.Name, attrs)
        {
            _flag = myProperty;
        }
        public override bool CanResetValue(object component) { return false; }
        public override Type ComponentType { get { return null; } }
        public override object GetValue(object component) { return _flag.Value; }
        public override string Description { get { return _flag.Description; } }
        public override string Category { get { return _flag.Category; } }
        public override string DisplayName { get { return _flag.Name; } }
        public override bool IsReadOnly { get { return !_flag.Editable; } }
        public override TypeConverter Converter
        {
            get
            {
                if (_flag.ViewStyle == WordView.EHex)
                {
                    return new HexWordTypeConverter();
                }
                return base.Converter;
            }
        }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }
        public override void SetValue(object component, object value)
        {
            _flag.Value = (ushort)value;
        }
        public override Type PropertyType { get { return typeof(ushort); } }
    }
    class HexWordTypeConverter : UInt16Converter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            return ((ushort)value).ToString("X4");
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return Convert.ToUInt16((string)value, 16);
        }
    }
}
