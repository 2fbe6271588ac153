/*
 * Undoable creation. Do adds the held object to the main manager and UnDo deletes that same
 * instance, so a redo re-adds the original object rather than a new one.
 */
using System.Windows.Forms;

namespace ContManager
{
    class CommandCreate : ICommandBase
    {
        protected BaseObjectManager mng = null;

        public CommandCreate(BaseObjectManager m)
        {
            mng = m;
        }

        public override void Do()
        {
            ConfiguratorUI.MainManager.AddObject(mng);
        }

        public override void UnDo()
        {
            ConfiguratorUI.MainManager.DeleteObject(mng);
        }
    }
}
