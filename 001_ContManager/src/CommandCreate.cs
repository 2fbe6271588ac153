/*
 * Undoable creation. Do adds the held object (or the pasted group's objects) to the main manager
 * and UnDo deletes those same instances, so a redo re-adds the original objects rather than new ones.
 */
using System.Windows.Forms;

namespace ContManager
{
    class CommandCreate : ICommandBase
    {
        protected BaseObjectManager mng = null;
        protected BaseObjectManager[] group = null;

        public CommandCreate(BaseObjectManager m)
        {
            mng = m;
        }

        public CommandCreate(BaseObjectManager[] m)
        {
            group = m;
        }

        public override void Do()
        {
            if (group != null) ConfiguratorUI.MainManager.AddObjects(group);
            else ConfiguratorUI.MainManager.AddObject(mng);
        }

        public override void UnDo()
        {
            if (group != null) ConfiguratorUI.MainManager.DeleteObjects(group);
            else ConfiguratorUI.MainManager.DeleteObject(mng);
        }
    }
}
