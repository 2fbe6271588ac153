/*
 * Holds the manager that owns the model, a property table and a comment flag filed under the
 * "_Основные" category. Comment reads and writes through that flag's Value. Clean and Compile are
 * empty hooks for subclasses to override.
 */
using System.Windows.Forms;

namespace ContManager
{
    public class BaseObjectModel
    {
        protected BaseObjectManager manager = null; //менеджер-владелец объекта        
        
        //Флаги        
        protected AssociativeArray properties = new AssociativeArray();        
        protected StringFlag comment = new StringFlag("Комментарий", true);

        public BaseObjectModel(BaseObjectManager m)
        {
            manager = m;
            comment.Category = "_Основные";
        }

        public virtual BaseObjectManager Manager
        {
            get
            {
                return manager;
            }
            set
            {
                manager = value;
            }
        }


        public virtual void Clean()
        {
        }

        public virtual void Compile(int iter)
        {
        }


        public AssociativeArray Properties
        { 
            get
            {
                return properties;
            }
        }

        public string Comment
        {
            get
            {
                return comment.Value;
            }
            set
            {
                comment.Value = value;
            }
        }
    }
}
