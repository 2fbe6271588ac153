/*
 * Wraps deletion of one or more managers as an undoable command: Do passes the stored array to
 * MonitorUI.MainManager.DeleteObjects and UnDo passes the same array to AddObjects, so undo
 * restores the very same objects.
 */
namespace ContManager
{
    class CommandDelete : ICommandBase
    {
        protected BaseObjectManager[] mng;

        public CommandDelete(BaseObjectManager obj)
        {
            mng = new BaseObjectManager[1];
            mng[0] = obj;
        }

        public CommandDelete(BaseObjectManager[] obj)
        {
            mng = new BaseObjectManager[obj.GetLength(0)];
            int i = 0;
            foreach (BaseObjectManager t in obj)
            {
                mng[i] = t;
                i++;
            }
        }

        public override void Do()
        {
            MonitorUI.MainManager.DeleteObjects(mng);
        }

        public override void UnDo()
        {
            MonitorUI.MainManager.AddObjects(mng);
        }
    }
}
