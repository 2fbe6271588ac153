/*
 * Property flag holding a raw string value that is stored and loaded unchanged. It can be built
 * from an XML node for a model, or from a name plus an editable switch. It exposes itself to a
 * property grid through a StringPropDescriptor bound to this instance.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Xml;

namespace ContManager
{
    public class StringFlag : CustomFlag
    {
        string _value = string.Empty;

        public StringFlag(XmlNode flagNode, DdoModel m)
        {
            ParentModel = m;
            flagType = FlagsType.EString;
            // A placeholder name is set before Init reads the node.
            name = "<STRING_U>";
            Init(flagNode);
        }

        public StringFlag(string flagName, bool isEditable)
        {
            flagType = FlagsType.EString;
            Name = flagName;
            Editable = isEditable;
        }

        protected override void Init(XmlNode flagNode)
        {
            base.Init(flagNode);
        }

        public override PropertyDescriptor GetNewPropertyDescriptor(System.Attribute[] attributes)
        {
            StringFlag cRef = this;
            return (new StringPropDescriptor(ref cRef, attributes));  
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;    
            }
        }

        public override string ValueToStore()
        {
            return Value;
        }

        public override void LoadValue(string val)
        {
            this.Value = val;
        }

    }

}
