/*
 * Undoable command for one object manager: Do adds it to the main manager, and UnDo deletes that
 * same instance.
 */
namespace ContManager
{
    class CommandCreate : ICommandBase
    {
        protected BaseObjectManager mng;

        public CommandCreate(BaseObjectManager m)
        {
            mng = m;
        }

        public override void Do()
        {
            MonitorUI.MainManager.AddObject(mng);
        }

        public override void UnDo()
        {
            MonitorUI.MainManager.DeleteObject(mng);
        }
    }
}
