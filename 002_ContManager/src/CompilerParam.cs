/*
 * Reads a compiler parameter out of a DdoModel: either a word value from its property list or the
 * name of one of its outputs. The source string and index given at construction decide which
 * getter can succeed. A getter returns false with a default value when the source is unknown, the
 * index is negative or out of range, or the getter does not match the source.
 */
using System;

namespace ContManager
{
    public class CompilerParam
    {
        private DdoModel _parent;
        private CompilerParamSource _srcType = CompilerParamSource.EUnknown;
        private int _srcIndex = -1;

        /// <summary>
        /// Only "param" and "outname" set a source; any other string leaves EUnknown, so all
        /// getters then return false.
        /// </summary>
        public CompilerParam(DdoModel m, string source, int index)
        {
            switch (source)
            {
                case "param":
                    _srcType = CompilerParamSource.EParam;
                    break;
                case "outname":
                    _srcType = CompilerParamSource.EOutputName;
                    break;
            }
            _srcIndex = index;
            _parent = m;
        }

        public bool GetUInt32 (out uint value)
        {
            value = 0;
            if (_srcIndex < 0)
                return false;
            if (_srcType == CompilerParamSource.EUnknown)
                return false;

            if (_srcType == CompilerParamSource.EParam)
            {
                // The index is counted from KFirstPropertyIndex, so with a first index of 2 and
                // index 3 property 5 is read. That slot must hold a WordFlag, or the cast throws.
                if ((DdoModel.KFirstPropertyIndex + _srcIndex) >= _parent.Properties.Count)
                    return false;
                WordFlag p = (WordFlag)_parent.Properties[DdoModel.KFirstPropertyIndex + _srcIndex];
                value = p.Value;
                return true;
            }
            return false;
        }
      
        public bool GetUInt16(out ushort value)
        {
            value = 0;
            if (_srcIndex < 0)
                return false;
            if (_srcType == CompilerParamSource.EUnknown)
                return false;

            if (_srcType == CompilerParamSource.EParam)
            {
                if ((DdoModel.KFirstPropertyIndex + _srcIndex) >= _parent.Properties.Count)
                    return false;
                WordFlag p = (WordFlag)_parent.Properties[DdoModel.KFirstPropertyIndex + _srcIndex];
                // The cast keeps only the low 16 bits of the flag value.
                value = (ushort)p.Value;
                return true;
            }
            return false;
        }

        public bool GetString(out string value)
        {
            value = string.Empty;
            if (_srcIndex < 0)
                return false;
            if (_srcType == CompilerParamSource.EUnknown)
                return false;

            if (_srcType == CompilerParamSource.EOutputName)
            {
                if (_srcIndex >= _parent.Outputs.Count)
                    return false;

                value=_parent.Outputs[_srcIndex].Name;
                return true;
            }
            return false;
        }
    }
}
