/*
 * Flags describe editable parameters of a schema element, read from XML. CreateFlag chooses a
 * subclass from the type attribute, and each subclass reads its name, category, description and
 * its own data from the node. Save and Load keep the current value as text in a Property element.
 * BitfieldFlag maps named choices to integers and, when a ParamLinker is attached, reads and
 * writes the value through that linker. BitfieldPropDescriptor and BitfieldTypeConverter show such
 * a flag in a PropertyGrid as a drop-down limited to its named values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml;

namespace ContManager
{
    /// <summary>
    /// Абстрактный класс для флагов, может иметь статический метод (Create), создающий наследников этого класса, например
    /// BitfieldFlag, WordFlag, Byte Flag
    /// </summary>
    public abstract class CustomFlag
    {
        /// <summary>
        /// Returns null when the node has no type attribute or the type matches none of the listed
        /// names. The match is case-sensitive, so "byte" also gives null.
        /// </summary>
        public static CustomFlag CreateFlag(XmlNode flagNode, DdoModel m)
        {
            if (flagNode.Attributes["type"] == null)
                return null;

            switch (flagNode.Attributes["type"].Value)
            {
                case "BYTE": return new ByteFlag(flagNode);

                case "WORD": return new WordFlag(flagNode);

                case "DWORD": return new WordFlag(flagNode);

                case "BITFIELD": return new BitfieldFlag(flagNode);

                case "STRING": return new StringFlag(flagNode);

                default: return null;
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public ParamLinker Linker
        {
            get { return linker; }
            set { linker = value; }
        }
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public FlagsType FlagType
        {
            get { return flagType; }
        }
        public bool Editable
        {
            get { return editable; }
            set { editable = value; }
        }
        
        #region IPersistence
        /// <summary>
        /// Данные для сохранения: Тэг в XML
        /// </summary>
        public string KPropertyTag = "Property";

        /// <summary>
        /// Данные для сохранения: Атрибут для значения переменной
        /// </summary>
        public string KValueAttr = "value";
        #endregion

        #region Fields
        /// <summary>
        /// Shown until Init replaces it with the node's name attribute. Subclasses set their own
        /// placeholder first.
        /// </summary>
        protected string name = "<>";
        protected string category = String.Empty;
        protected string description = String.Empty;
        protected bool editable = true;
        #endregion

        protected CustomFlag()
        {
        }

        protected ParamLinker linker;
        protected FlagsType flagType;

        /// <summary>
        /// The name attribute is required; without it a NullReferenceException is thrown. Editable
        /// and category are optional. The editable text goes through Convert.ToBoolean, so only
        /// true or false in any letter case is accepted, and other text throws FormatException.
        /// Only the first description child is used.
        /// </summary>
        protected virtual void Init(XmlNode flagNode)
        {
            this.Name = flagNode.Attributes["name"].Value;

            if (flagNode.Attributes["editable"] != null)
                this.Editable = Convert.ToBoolean(flagNode.Attributes["editable"].Value);

            if (flagNode.Attributes["category"] != null)
                this.Category = flagNode.Attributes["category"].Value;

            foreach (XmlNode node in flagNode.ChildNodes)
            {
                if (node.Name == "description")
                {
                    this.Description = node.InnerText;
                    break;
                }
            }
        }

        public virtual PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {
            return null;
        }

        #region IPersistence implementation
        /// <summary>
        /// Сохраняет данные о переменных/флагах схемы
        /// </summary>
        public void Save(XmlNode listRoot, XmlDocument doc)
        {
            // Only the value is written, as a value attribute on a Property element. The flag's
            // name is not stored in it.
            XmlNode newNode = doc.CreateNode(XmlNodeType.Element, KPropertyTag, null);

            XmlAttribute attr = doc.CreateAttribute(KValueAttr);
            attr.Value = this.ValueToStore();
            newNode.Attributes.Append(attr);

            listRoot.AppendChild(newNode);
        }

        /// <summary>
        /// Восстанавливает данные из XML файла, по загруженному узлу
        /// Стандартное значение используется при создании схемы
        /// </summary>		
        public void Load(XmlNode infoNode)
        {
            // Nodes with any other name are ignored. A Property element without a value attribute
            // throws NullReferenceException.
            if (infoNode.Name.Equals(KPropertyTag))
            {
                LoadValue(infoNode.Attributes[KValueAttr].Value);
            }
        }

        /// <summary>
        /// Base flags store an empty string and ignore loaded text; subclasses override both
        /// methods.
        /// </summary>
        public virtual string ValueToStore()
        {
            return String.Empty;
        }

        public virtual void LoadValue(string val)
        {
        }
        #endregion
    }

    /// <summary>
    /// Флаг типа BITFIELD - 4 битных флажка соответствуют разным выводам МК
    /// </summary>
    public class BitfieldFlag : CustomFlag
    {
        public BitfieldFlag(XmlNode flagNode)
            : base()
        {
            this.flagType = FlagsType.EBitfield;
            this.name = "<BITFIELD_U>";

            this.Init(flagNode);
        }

        protected override void Init(XmlNode flagNode)
        {
            base.Init(flagNode);

            // Each entry under bits sets one bit of the mask: ids 0 and 2 give 1 + 4 = 5. The loop
            // goes on past bits, so bits and values may appear in either order.
            foreach (XmlNode node in flagNode)
            {
                if (node.Name.Equals("bits"))
                {
                    foreach (XmlNode bitNode in node)
                    {
                        int id = Convert.ToInt32(bitNode.InnerText),
                         temp = 1 << id;

                        this.BitMask += temp;
                    }

                    continue;
                }

                if (node.Name.Equals("values"))
                {
                    // Each pair is registered in both directions. Dictionary.Add throws
                    // ArgumentException if a name or a number is repeated.
                    foreach (XmlNode valNode in node)
                    {
                        this.AddValue(valNode.Attributes["name"].Value, Convert.ToInt32(valNode.Attributes["val"].Value));
                    }
                }
            }

            // This runs inside the constructor, before any Linker can be attached, so the default
            // is only stored locally. Without a default attribute, the first name the dictionary
            // enumerates is taken. With no values at all, Value stays empty.
            if (flagNode.Attributes["default"] != null)
            {
                Value = flagNode.Attributes["default"].Value;
            }
            else
                foreach (String k in descriptions.Keys)
                {
                    Value = k;
                    break;
                }
        }

        protected int bitMask;
        /// <summary>
        /// Name-to-number and number-to-name tables, kept in step by AddValue.
        /// </summary>
        Dictionary<string, int> descriptions =
           new Dictionary<string, int>(10);
        Dictionary<int, string> descriptionsViceVersa =
           new Dictionary<int, string>(10);

        public override PropertyDescriptor GetNewPropertyDescriptor(Attribute[] attributes)
        {
            BitfieldFlag flag = this;
            return new BitfieldPropDescriptor(ref flag, attributes);
        }

        private string _value = String.Empty;
        public string Value
        {
            get
            {
                // With a linker attached, every read refreshes the stored name from the linker's
                // integer. An integer with no registered name throws KeyNotFoundException.
                if (this.Linker != null)
                    _value = descriptionsViceVersa[Linker.GetIntValue()];

                return _value;
            }
            set
            {
                _value = value;
                // With a linker attached, the name must be registered or KeyNotFoundException is
                // thrown. The string is assigned before this lookup.
                if (this.Linker != null)
                    Linker.SetIntValue(descriptions[value]);
            }
        }

        public int GetConvertedValue()
        {
            // Reads Value first, so with a linker this maps the linker's integer to a name and
            // then back to the same integer.
            return descriptions[Value];
        }

        public int BitMask
        {
            get { return bitMask; }
            set { bitMask = value; }
        }

        public System.Collections.ArrayList GetPossibleValues()
        {
            // A new list is built on every call, so names added later do not appear in a list
            // already handed out.
            System.Collections.ArrayList res = new System.Collections.ArrayList(descriptions.Count);

            foreach (String n in descriptions.Keys)
            {
                res.Add(n);
            }

            return res;
        }

        public void AddValue(string name, int value)
        {
            descriptions.Add(name, value);
            descriptionsViceVersa.Add(value, name);
        }

        #region IPersistence
        /// <summary>
        /// Описывает классовый флаг BITFIELD в виде строчки, которая сохраняется в XML схему
        /// </summary>		
        public override string ValueToStore()
        {
            // The stored text is the value's name, not its integer. LoadValue passes it to the
            // Value setter, which needs that name to be registered when a linker is set.
            return this.Value;
        }

        /// <summary>
        /// Описывает классовый флаг BITFIELD в виде строчки, которая читается из XML схемы
        /// </summary>		
        public override void LoadValue(string val)
        {
            this.Value = val;
        }
        #endregion
    }

    /// <summary>
    /// Свойства привязанного класса BitfieldFlag, свойства взяты почти с BytePropDescriptor (декомпилированного с неоторыми дополнениями)
    /// </summary>	
    public class BitfieldPropDescriptor : PropertyDescriptor
    {
        private BitfieldFlag _flag;

        /// <summary>
        /// The descriptor keeps this same flag instance, so edits in the grid change the flag
        /// directly.
        /// </summary>
        public BitfieldPropDescriptor(ref BitfieldFlag myProperty, Attribute[] attrs)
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
            // Values come only from the bound flag; the component argument is never used.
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

        /// <summary>
        /// Получает или задает свойство, зависящее от соответствующего свойства Editable класса BitfieldFlag
        /// Позволяет менять поведение PropertyGrid'a в зависимости от класса BitfieldFlag.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {				 
                // The grid shows the row as read-only whenever the flag is not Editable, checked
                // on each query.
                return !_flag.Editable;
                    
                }
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override TypeConverter Converter
        {
            // A new converter is built for each request, so it lists the names registered at that
            // moment.
            get { return new BitfieldTypeConverter(_flag); }
        }

        public override void SetValue(object component, object value)
        {
            // The grid's string goes through the Value setter, so an attached linker is updated as
            // well.
            _flag.Value = (String) value;
        }

        public override Type PropertyType
        {
            get { return _flag.Value.GetType(); }
        }
    }

    /// <summary>
    /// Класс-конвертор для BytePropDescriptor (декомпилированного)
    /// </summary>
    class BitfieldTypeConverter : StringConverter
    {
        private System.Collections.ArrayList strings;
        /// <summary>
        /// strings - получает доступные значения, которые можно использовать для прорисовки в PropertyGrids
        /// </summary>
        /// <param name="bf"></param>
        public BitfieldTypeConverter(BitfieldFlag bf)
        {
            strings = bf.GetPossibleValues();
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Exclusive standard values make the grid offer a drop-down list without free text entry.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            StandardValuesCollection col =
               new StandardValuesCollection(strings);

            return col;
        }
    }
}
