/*
 * Integer flags read from XML with an optional hex view, bounds and default, plus an outputs-count
 * flag whose value lives in the parent model. Values persist as decimal text in both classes.
 */
using System;
using System.Xml;
using System.ComponentModel;

namespace ContManager
{
	public class IntegerFlag : CustomFlag
	{
		private int _value=0;
		/// <summary>
		/// The bounds are only stored; the Value setter here keeps any int without checking them.
		/// </summary>
		protected int minValue = 0;
		protected int maxValue = Int32.MaxValue;
		protected WordView viewStyle = WordView.ENormal;

		public IntegerFlag(XmlNode flagNode, DdoModel m)
		{
			ParentModel = m;
            flagType = FlagsType.EInteger;
			name = "<INT_U>";
			Init(flagNode);
		}

		/// <summary>
		/// Without XML the name stays at the base placeholder "&lt;&gt;".
		/// </summary>
		public IntegerFlag(DdoModel m)
		{
			ParentModel = m;
            flagType = FlagsType.EInteger;
		}
		protected override void Init(XmlNode flagNode)
		{
			base.Init (flagNode);
			// The view is read first because min, max and default parse as hex only when it is
			// "hex"; any other view stays decimal.
			if(flagNode.Attributes["view"]!=null)
			{
				if(flagNode.Attributes["view"].Value.Equals("hex"))
				{
					this.ViewStyle = WordView.EHex;
				}
			}
			if(flagNode.Attributes["min"]!=null)
			{
				if (this.ViewStyle == WordView.ENormal)
					MinValue = Int32.Parse(flagNode.Attributes["min"].Value);
				else
					MinValue = Int32.Parse(flagNode.Attributes["min"].Value,System.Globalization.NumberStyles.AllowHexSpecifier);
			}
			if(flagNode.Attributes["max"]!=null)
			{
                if (this.ViewStyle == WordView.ENormal)
					MaxValue = Int32.Parse(flagNode.Attributes["max"].Value);
				else
					MaxValue = Int32.Parse(flagNode.Attributes["max"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
			}
			// Without a default attribute the value stays 0.
			if(flagNode.Attributes["default"]!=null)
			{
				if (this.ViewStyle == WordView.ENormal)
					this.Value = Int32.Parse(flagNode.Attributes["default"].Value);
				else
					this.Value = Int32.Parse(flagNode.Attributes["default"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
			}
		}
		public override PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
		{
			IntegerFlag thisFlag = this;
			return new IntegerPropDescriptor(ref thisFlag, attributes);
		}

		#region Properties
		public virtual int Value
		{
			get
			{
				return this._value;
			}
			set
			{
                this._value = value;
			}
		}
		public int MinValue
		{
			get
			{
				return this.minValue;
			}
			set
			{
				this.minValue = value;
			}
		}
		public int MaxValue
		{
			get
			{
				return this.maxValue;
			}
			set
			{
				this.maxValue = value;
			}
		}
		public WordView ViewStyle
		{
			get
			{
				return this.viewStyle;
			}
			set
			{
				this.viewStyle = value;
			}
		}
		#endregion
        public override string ValueToStore()
        {
            return Value.ToString();
        }

        public override void LoadValue(string val)
        {
            // Text that Convert.ToInt32 cannot parse leaves the current value unchanged.
            try
            {
                Value = Convert.ToInt32(val);
            }
            catch { }
        }
    }

    public class OutputCountFlag : IntegerFlag
    {
        public OutputCountFlag(DdoModel model):base(model)
        {
            minValue = 0;
            maxValue = 300;
            Name = "Кол-во выходов";
        }
        /// <summary>
        /// The setter caps requested counts at this limit before passing them to the model.
        /// </summary>
        private int KMaximalOutputsCount = 600;
        public override int Value
        {
            get
            {
                // The count is taken from the model and is not stored: 12 outputs with a minimum
                // of 4 read as 8.
                return ParentModel.Outputs.Count - ParentModel.MinimalOutputsCount;
            }
            set
            {
                if (value > KMaximalOutputsCount)
                    value = KMaximalOutputsCount;
                ParentModel.SetOutputsCount(value);
            }
        }

        public override string ValueToStore()
        {
            return Value.ToString();
        }
        
        public override void LoadValue(string val)
        {
            // Convert.ToUInt16 throws for negative or non-numeric text, or for values above 65535,
            // and nothing catches it here.
            Value = Convert.ToUInt16(val);
        }

    }
}
