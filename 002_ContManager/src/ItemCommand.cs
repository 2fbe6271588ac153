/*
 * Pairs a numeric command code with a display name. ToString returns the name, so list and combo
 * boxes show it directly.
 */
using System;

namespace ContManager
{
    public class ItemCommand
    {
        public ItemCommand(ushort code, string name)
        {
            _code = code;
            _name = name;
        }

        private UInt16 _code;
        public UInt16 Code
        {
            get { return _code; }
            set { _code = value; }
        }

        private string _name = "Команда";
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override string ToString()
        {
            return Name;
        }

    }
}
