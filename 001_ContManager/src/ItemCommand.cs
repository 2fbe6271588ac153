/*
 * Pairs command codes with display text: ItemCommand couples a code with an editable name, and
 * Instruction couples a code with the DdoManager it targets.
 */
namespace ContManager
{
    public class ItemCommand
    {
        private ushort _code = 0;
        private string _name = "Команда";

        public ItemCommand(ushort code, string name)
        {
            _code = code;
            _name = name;
        }

        public ushort Code
        {
            get
            {
                return _code;
            }

            set
            {
                _code = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// List controls show the command by its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class Instruction
    {
        private ushort _code = 0;
        private DdoManager _item = null;

        public Instruction(ushort code, DdoManager item)
        {
            _code = code;
            _item = item;
        }

        public ushort Code
        {
            get
            {
                return _code;
            }

            set
            {
                _code = value;
            }
        }

        public DdoManager Item
        {
            get
            {
                return _item;
            }

            set
            {
                _item = value;
            }
        }

        public override string ToString()
        {
            // Displays as the model name, an arrow and the name the model gives this code; Item
            // and its Model must be set.
            return Item.Model.Name + " -> " + Item.Model.GetCommandName(Code);
        }
    }
}
