/*
 * Base class for accessors that read and write one setting of a DdoModel, chosen by a link string.
 * Its getters return 0 and its setters do nothing unless a subclass overrides them.
 */
namespace ContManager
{
    public class ParamLinker
    {
        protected DdoModel model;

        /// <summary>
        /// The first character picks the subclass, 'p' or 'c'; any other character gives null.
        /// </summary>
        public static ParamLinker CreateParamLinker(string link, DdoModel model)
        {
            switch (link[0])
            {
                case 'p':
                    return new ParamLinkerForParam0(link, model);
                case 'c':
                    return new ParamLinkerForConf(link,model);
            }
            return null;
        }

        public ParamLinker(string link, DdoModel dmToModify)
        {
            model = dmToModify;
        }

        public virtual int GetIntValue()
        {
            return 0;
        }

        public virtual void SetIntValue(int val)
        {
        }

        public virtual ushort GetUInt16Value()
        {
            return 0;
        }

        public virtual void SetUInt16Value(ushort val)
        {
        }

        public virtual byte GetByteValue()
        {
            return 0;
        }

        public virtual void SetByteValue(byte val)
        {
        }

    }
}
