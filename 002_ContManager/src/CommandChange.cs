/*
 * Undoable command that applies a value through a supplied delegate: Do passes the new value, UnDo
 * the old one, and each then repaints the main view.
 */
namespace ContManager
{
    class CommandChange<T> : ICommandBase
    {
        public delegate void ChangeDelegate(T n);
        protected ChangeDelegate change;
        protected T oldName;
        protected T newName;

        public CommandChange(T old, T newS, ChangeDelegate cd)
        {
            change = cd;
            oldName = old;
            newName = newS;
        }

        public override void Do()
        {
            change(newName);
            MonitorUI.MainView.Invalidate();
        }

        public override void UnDo()
        {
            change(oldName);
            MonitorUI.MainView.Invalidate();
        }
    }

    
}
