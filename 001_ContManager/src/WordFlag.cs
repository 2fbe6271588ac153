/*
 * Adds nothing to IntegerFlag; both constructor arguments pass straight through.
 */
using System.Xml;

namespace ContManager
{
    public class WordFlag : IntegerFlag
    {
        public WordFlag(XmlNode flagNode, DdoModel m)
            : base(flagNode, m)
        {
        }

    }
}
