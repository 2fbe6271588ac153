using System;

namespace ContManager
{
    /// <summary>
    /// Универсальная Команда в МЕНЕДЖЕРЕ, зановоданная схема = Источник инструкции (класс ddo)
    /// Цель инструкции хранится в объекте ddo, что позволяет не плодить множество классов
    /// </summary>
    public class Instruction
    {
        public Instruction(UInt16 code, DdoManager item)
        {
            _code = code;
            _item = item;
        }

        private UInt16 _code;
        public UInt16 Code
        {
            get { return _code; }
            set { _code = value; }
        }

        private DdoManager _item;
        public DdoManager Item
        {
            get { return _item; }
            set { _item = value; }
        }

        public override string ToString()
        {
            return Item.Model.Name + " -> " + Item.Model.GetCommandName(Code);
        }

    }
}
