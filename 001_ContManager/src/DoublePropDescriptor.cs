/*
 * Lets a property grid edit a single DoubleFlag. Name, description, category, value type and
 * read-only state are all taken from the flag. GetValue and SetValue ignore the component passed
 * in and work on the flag directly. Resetting is disabled and no value is marked for
 * serialization.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContManager
{
    public class DoublePropDescriptor : PropertyDescriptor
    {
        private DoubleFlag _flag;
        public DoublePropDescriptor(ref DoubleFlag myProperty, Attribute[] attrs)
            : base(myProperty.Name, attrs)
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
            // A flag that is not Editable appears read-only in the grid.
            get { return !_flag.Editable; }
        }

        public override void ResetValue(object component)
        {
            //We do not have a default value to give the property
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override void SetValue(object component, object value)
        {
            _flag.Value = Convert.ToDouble(value);
        }

        public override Type PropertyType
        {
            get { return _flag.ValueType; }
        }
    }
}
