using System.Xml;

namespace ContManager
{
    public class WordFlag : IntegerFlag
    {
        public WordFlag(XmlNode flagNode, DdoModel m)
            : base(flagNode, m)
        {
        }

        public override System.Type ValueType
        {
            get
            {
                return typeof(System.Int16);
            }
        }

    }
}
