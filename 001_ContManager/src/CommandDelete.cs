/*
 * Undoable command that removes a set of object managers through ConfiguratorUI.MainManager and
 * adds the same ones back on undo. The constructors copy the given managers into an array the
 * command owns, so later changes to the caller's array don't affect it.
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
            foreach (BaseObjectManager o in obj)
            {
                mng[i] = o;
                i++;
            }
        }
        public override void Do()
        {
            ConfiguratorUI.MainManager.DeleteObjects(mng);
        }
        public override void UnDo()
        {
            ConfiguratorUI.MainManager.AddObjects(mng);
        }
    }
}
