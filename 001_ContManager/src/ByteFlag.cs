/*
 * Flag type that adds no behaviour of its own to IntegerFlag; its constructor only hands the XML
 * node and model to the base class.
 */
using System;
using System.Xml;

namespace ContManager
{
    public class ByteFlag:IntegerFlag
    {
        public ByteFlag(XmlNode flagNode, DdoModel m)
            : base(flagNode,m)
        {
            
        }
    }
}
