namespace ContManager
{
    /// <summary>
    /// базовый класс для действий которые могут быть заданы при связывании двух узлов
    /// </summary>
    public abstract class Action
    {
        protected DdoModel _elem;

        public DdoModel Element
        {
            get { return _elem; }
            set { _elem = value; }
        }

        public virtual void Execute() { }
    }
}
