/*
 * Undoable property change. It stores the old and new values with a setter delegate; Do applies
 * the new value and UnDo reapplies the old one, and both repaint the main view afterwards.
 */
using System.Windows.Forms;

namespace ContManager
{
    class CommandChangeProperty : ICommandBase
    {
        protected object oldName = null;
        protected object newName = null;
        protected object component = null;
        /// <summary>
        /// Called as change(component, value). The command itself knows nothing about which
        /// property gets set.
        /// </summary>
        public delegate void ChangeDelegate(object component, object v);
        protected ChangeDelegate change = null;


        public CommandChangeProperty(object old, object newS, ChangeDelegate cd, object component)
        {
            change = cd;
            oldName = old;
            newName = newS;
            this.component = component;
        }

        public override void Do()
        {
            change(component, newName);
            ConfiguratorUI.MainView.Invalidate();
        }

        public override void UnDo()
        {
            change(component, oldName);
            ConfiguratorUI.MainView.Invalidate();
        }


    }
}
