using System.Windows.Forms;

namespace ContManager
{
    /// <summary>
    /// Базовый класс для всех команд
    /// </summary>
    public class ICommandBase
    {
        virtual public void Do()
        {
        }
        virtual public void UnDo()
        {
        }
    }

    //command thet is about to replace and undo something objectstring with objectstring
    internal class CommandChange<T> : ICommandBase
    {
        //obejct to undo
        protected T oldName;
        //object to do
        protected T newName;
        public delegate void ChangeDelegate(T n);
        protected ChangeDelegate change = null;
        public CommandChange(T old, T newS, ChangeDelegate cd)
        {
            change = cd;
            oldName = old;
            newName = newS;
        }
        public override void Do()
        {
            change(newName);
            ConfiguratorUI.MainView.Invalidate();
        }
        public override void UnDo()
        {
            change(oldName);
            ConfiguratorUI.MainView.Invalidate();
        }

    }


}
