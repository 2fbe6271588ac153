/*
 * Wraps one StateDisplayStyle as a CustomFlag named after that style, with a fixed category.
 * GetNewPropertyDescriptor gives a property grid a StateStylePropDescriptor that holds this flag,
 * so the grid's reads and writes go straight to Value.
 */
using System;
using System.ComponentModel;

namespace ContManager
{
    public class StateStyleFlag : CustomFlag
    {
        StateDisplayStyle _value = null;

        //Конструкторы
        public StateStyleFlag(StateDisplayStyle stsToShow)
        {
            _value = stsToShow;
            // The flag's name is copied from the style, so a null stsToShow throws here.
            Name = _value.Name;
            Category = "Стили состояний";
        }

        //Свойства
        public override PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {
            StateStyleFlag thisFlag = this;
            return new StateStylePropDescriptor(ref thisFlag, attributes);
        }

        //Имплементация абстрактных методов
        public StateDisplayStyle Value
        {
            get { return _value; }
            set { _value = value; }
        }
        public override string ValueToStore()
        {
            return Value.ToString();
        }
        public override void LoadValue(string val)
        {
        }
    }


    public class StateStylePropDescriptor : PropertyDescriptor
    {
        StateStyleFlag _flag;

        public StateStylePropDescriptor(ref StateStyleFlag myProperty, Attribute[] attrs) : base(myProperty.Name, attrs)
        {
            _flag = myProperty;
        }
        public override bool CanResetValue(object component) { return false; }
        public override Type ComponentType { get { return null; } }
        /// <summary>
        /// The component argument is ignored, so every object that asks gets this flag's current
        /// style.
        /// </summary>
        public override object GetValue(object component) { return _flag.Value; }
        public override string Description { get { return _flag.Description; } }
        public override string Category { get { return _flag.Category; } }
        public override string DisplayName { get { return _flag.Name; } }
        /// <summary>
        /// The grid treats the row as read-only, but SetValue still casts any value it receives to
        /// StateDisplayStyle.
        /// </summary>
        public override bool IsReadOnly { get { return true; } }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }
        public override void SetValue(object component, object value)
        {
            _flag.Value = (StateDisplayStyle)value;
        }
        /// <summary>
        /// The type is read from the current value at runtime, so this throws while Value is null.
        /// </summary>
        public override Type PropertyType { get { return _flag.Value.GetType(); } }
    }
}
