/*
 * Describes a double-valued flag configured from an XML node. Init lets the base class read the
 * common data, then parses the optional min, max and default attributes with the invariant
 * culture. Every write to Value is clamped into [MinValue, MaxValue]. GetNewPropertyDescriptor
 * wraps the flag in a DoublePropDescriptor so a property grid can show and edit it. ValueToStore
 * and LoadValue convert the value to and from text for storage.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace ContManager
{
    public class DoubleFlag : CustomFlag
    {        
        private double _value = 0;
        protected double minValue = 0;        
        protected double maxValue = double.MaxValue;

        
        public DoubleFlag(XmlNode flagNode, DdoModel m)
        {            
            ParentModel = m;
            flagType = FlagsType.EDouble;
            name = "<double_U>";
            Init(flagNode);
        }

        protected override void Init(XmlNode flagNode)
        {
 	         base.Init(flagNode);

            // Min and max are read before default, so the default is clamped by the new bounds:
            // min="1", max="5", default="9" gives Value 5.
            if (flagNode.Attributes["min"] != null)
            {
                MinValue = Double.Parse(flagNode.Attributes["min"].Value, CultureInfo.InvariantCulture);
            }

            if (flagNode.Attributes["max"] != null)
            {
                MaxValue = Double.Parse(flagNode.Attributes["max"].Value, CultureInfo.InvariantCulture);
            }

            if (flagNode.Attributes["default"] != null)
            {
                Value = Double.Parse(flagNode.Attributes["default"].Value, CultureInfo.InvariantCulture);
            }      
        }

        public override PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {
            DoubleFlag flag = this;
            // The ref argument is a local copy of the this reference, so the descriptor holds this
            // same flag object and its edits reach it.
            DoublePropDescriptor descr = new DoublePropDescriptor(ref flag, attributes);
            return descr;
        }



        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Example: with bounds 0 and 10, setting 12 stores 10 and setting -3 stores 0. If
                // minValue is above maxValue, the outer Math.Max wins and minValue is stored.
                // Changing the bounds later does not re-clamp a value already stored.
                _value = Math.Max(minValue, Math.Min(maxValue, value)); // границы из описания
            }
        }

        public virtual Type ValueType
        {
            get
            {
                return typeof(double);
            }
        }

        public double MinValue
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

        public double MaxValue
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

        public override string ValueToStore()
        {
            // Both conversions use the current culture, unlike the invariant-culture parsing in
            // Init. LoadValue goes through the Value setter, so a loaded value is clamped to the
            // current bounds.
            return Value.ToString();
        }
        public override void LoadValue(string val)
        {
            Value = Convert.ToDouble(val);
        }

    }
}
