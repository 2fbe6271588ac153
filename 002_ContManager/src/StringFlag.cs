/*
 * A text flag that works like BoolFlag. It stores a string that is saved and loaded unchanged. A
 * StringPropDescriptor shows it in a property grid and makes it read-only when Editable is false.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Drawing.Design;

namespace ContManager
{
    public class StringFlag : CustomFlag
    {
        private String _value = "";

        public StringFlag(XmlNode flagNode)
        {
            flagType = FlagsType.EString;
            // A placeholder name is set before base Init reads the node, so the flag has a name if
            // Init does not set one.
            name = "<STRING_U>";
            Init(flagNode);            
        }

        public StringFlag(String flagName, bool isEditable)
        {
            flagType = FlagsType.EString;
            Name = flagName;
            Editable = isEditable;
        }

        override protected void Init(XmlNode flagNode)
        {
            base.Init(flagNode);
        }

        public override PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {            
            // A ref argument needs a variable, so this is copied into a local first.
            StringFlag flag = this;
            StringPropDescriptor descr = new StringPropDescriptor(ref flag, attributes);
            return descr;
        }
        
        public String Value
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
            return Value;
        }

        public override void LoadValue(String val)
        {
            Value = val;
        }
    }

    public class StringPropDescriptor : PropertyDescriptor
    {
        StringFlag flag;

        public StringPropDescriptor(ref StringFlag myProperty, Attribute[] attrs)
           : base(myProperty.Name, attrs)
        {
            // Holds a reference to the flag. Reads and writes in the grid go straight to the flag,
            // and the component argument is ignored.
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
            // The grid allows editing only when the flag was marked editable.
            get { return !flag.Editable; }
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
            flag.Value = (String)value;
        }

        public override Type PropertyType
        {

            get
            {

                // Value starts as an empty string, so this gives string. If Value were null,
                // GetType would throw NullReferenceException.
                return flag.Value.GetType();

            }

        }

        #endregion

    }
}
