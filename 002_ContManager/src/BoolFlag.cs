/*
 * A yes/no flag that a property grid can show and edit. BoolFlag holds the value and turns it
 * into, and back from, the string that CustomFlag stores. GetNewPropertyDescriptor wraps the flag
 * in a BoolPropDescriptor, which reads and writes the flag itself and ignores the component
 * argument. That descriptor shows the value as Russian yes/no text through
 * BooleanYesNoTypeConverter.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace ContManager
{
    public class BoolFlag : CustomFlag
    {
        private bool _value = true;

        public BoolFlag(string new_name, string group, bool value) : base()
        {
            name = new_name;
            Category = group;
            _value = value;
        }

        public override PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {
            // A ref argument needs a variable, and this cannot be passed by ref, so it is copied
            // into a local first.
            BoolFlag flag = this;
            BoolPropDescriptor descr = new BoolPropDescriptor(ref flag, attributes);
            return descr;
        }

        public bool Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public override String ValueToStore()
        {
            return Value.ToString();
        }

        public override void LoadValue(String val)
        {
            // Convert.ToBoolean accepts "True" and "False" in any case, which matches what
            // ValueToStore writes. Any other text throws FormatException.
            Value = Convert.ToBoolean(val);
        }
    }

    public class BoolPropDescriptor : PropertyDescriptor
    {
        BoolFlag flag;

        public BoolPropDescriptor(ref BoolFlag myProperty, Attribute[] attrs)
           : base(myProperty.Name, attrs)
        {
            // The descriptor keeps a reference to the flag, so edits in the grid change the flag
            // directly.
            flag = myProperty;
        }

        #region PropertyDescriptor specific

        public override bool CanResetValue(Object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return null; }
        }

        public override object GetValue(Object component)
        {
            return flag.Value;
        }


        public override string Description
        {
            get { return flag.Description; }
        }

        public override string Category
        {
            get { return flag.Category; }
        }

        public override string DisplayName
        {
            get { return flag.Name; }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override TypeConverter Converter
        {
            get { return new BooleanYesNoTypeConverter(); }
        }

        public override void ResetValue(Object component)
        {
        }

        public override bool ShouldSerializeValue(Object component)
        {
            return false;
        }

        public override void SetValue(Object component, object value)
        {
            flag.Value = (bool)value;
        }

        public override Type PropertyType
        {

            get
            {

                // The runtime type of the boxed value, which is always bool.
                return flag.Value.GetType();

            }

        }

        #endregion

    }

    class BooleanYesNoTypeConverter : BooleanConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            // Returns the Russian words for "No" and "Yes" whatever destType is asked for.
            if (!((bool)value))
                return "Нет";
            else
                return "Да";
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Only the exact string "Да" maps to true; any other text gives false. A value that is
            // not a string throws InvalidCastException.
            return ((String)value == "Да");
        }
    }
}
