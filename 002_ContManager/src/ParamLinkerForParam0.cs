/*
 * Links a DdoModel's Param0 as a 16-bit value; the other accessors keep the base defaults.
 */
namespace ContManager
{
    public class ParamLinkerForParam0 : ParamLinker
    {
        public ParamLinkerForParam0(string str, DdoModel dm): base(str, dm)
        {
        }

        public override ushort GetUInt16Value()
        {
            return model.Param0;
        }

        public override void SetUInt16Value(ushort val)
        {
            model.Param0 = val;
        }
    }
}
