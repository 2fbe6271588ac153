/*
 * Base command class whose Do and UnDo do nothing unless a subclass overrides them.
 */
namespace ContManager
{
    public class  ICommandBase 
    {
        public virtual void Do()
        {
        }
        public virtual void UnDo()
        {
        }
    }
}
