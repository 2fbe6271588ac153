/*
 * Adapts one StringFlag to a PropertyDescriptor so a property grid can show and edit it. Value,
 * name, description and category are read from the flag, and edits are written straight into its
 * Value. The component argument is ignored, so every call goes to the flag given at construction.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Windows.Forms;

namespace ContManager
{
    public class StringPropDescriptor : PropertyDescriptor
    {
        StringFlag _flag;

        public StringPropDescriptor(ref StringFlag myProperty, Attribute[] attrs)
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
            get
            {
                return null;
            }
        }
        public override object GetValue(object component)
        {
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
            // Non-editable flags appear read-only.
            get { return !_flag.Editable; }
        }

        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// Returning false keeps the grid from marking the value as changed from its default.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override void SetValue(object component, object value)
        {
            _flag.Value = (string)value;
        }
        public override Type PropertyType
        {
            // The type comes from the current value, a string.
            get { return _flag.Value.GetType(); }
        }
    }
}
