/*
 * Serves as the base for parameter scripts that turn a device's property flags into configuration
 * bytes. Setting Device copies the device's ConfigurationData into the int array conf, so the
 * script can work with ints. The p, p_int, p_double and p_string helpers look properties up by
 * name and category and return -1, NaN or an empty string when the device, the flag or the
 * expected type is missing. UpdateModelConf writes conf back into the device as bytes.
 * GetBitsValue and SetBitsValue read and write bit fields within one byte.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
    /// <summary>
    /// Abstract builder class
    /// </summary>
    public abstract class ParamsBuilder
    {
        protected DdoModel devcie = null;
        protected int[] conf = null;

        public ParamsBuilder()
        {
        }

        public abstract void Process();

        public DdoModel Device
        {
            get { return devcie; }
            set
            {
                devcie = value;
                // conf is a separate copy, so the script's edits reach the model only when
                // UpdateModelConf runs.
                conf = new int[devcie.ConfigurationData.Length];
                for(int idx = 0; idx < conf.Length; idx++)
                {
                    conf[idx] = devcie.ConfigurationData[idx];
                }
            }
        }

        protected int p(string propName)
        {
            return p(propName, string.Empty);
        }

        /// <summary>
        /// Integer flags return their value and bitfield flags their converted value. For a missing
        /// device, a missing flag or any other flag type the result is -1, which cannot be told
        /// apart from a stored -1.
        /// </summary>
        protected int p(string propName, string catName)
        {
            if(devcie == null)
                return -1;
            CustomFlag flag = Device.Properties.FindByName(propName, catName);
            if(flag == null)
                return -1;
            if(flag.FlagType == FlagsType.EInteger)
                return ((IntegerFlag)flag).Value;
            if(flag.FlagType == FlagsType.EBitfield)
                return ((BitfieldFlag)flag).GetConvertedValue();
            return -1;
        }

        protected int p_int(string propName, string catName)
        {
            return p(propName, catName);
        }

        /// <summary>
        /// Only double flags give a value. Any other case gives NaN, which compares unequal to
        /// everything, itself included.
        /// </summary>
        protected double p_double(string propName, string catName)
        {
            if(devcie == null)
                return double.NaN;
            CustomFlag flag = Device.Properties.FindByName(propName, catName);
            if(flag == null)
                return double.NaN;
            if(flag.FlagType == FlagsType.EDouble)
                return ((DoubleFlag)flag).Value;
            return double.NaN;
        }

        protected string p_string(string propName, string catName)
        {
            if(devcie == null)
                return string.Empty;
            CustomFlag flag = Device.Properties.FindByName(propName, catName);
            if(flag == null)
                return string.Empty;
            if(flag.FlagType == FlagsType.EString)
                return ((StringFlag)flag).Value;
            return string.Empty;
        }

        /// <summary>
        /// The message box is shown first and the exception is thrown afterwards, so this call
        /// never returns normally and stops the running script.
        /// </summary>
        protected void error(string errorMessage)
        {
            MessageBox.Show(errorMessage, "Ошибка компиляции", MessageBoxButtons.OK, MessageBoxIcon.Error);
            throw new Exception(errorMessage);
        }

        internal void UpdateModelConf()
        {
            if(devcie == null)
                return;
            for(int idx = 0; idx < devcie.ConfigurationData.Length; idx++)
            {
                // Only the low 8 bits of each entry are kept, so 300 is stored as 44. This returns
                // early when no device is set.
                devcie.ConfigurationData[idx] = (byte)(conf[idx] % 256);
            }
        }

        /// <summary>
        /// Example: for confByte 180 (10110100), size 3 and offset 2, shifting gives 45 (101101),
        /// the mask is 255 &gt;&gt; 5 = 7, and the result is 5.
        /// </summary>
        public static int GetBitsValue(int confByte, int sizeIdx, int offsetIdx)
        {
            byte shifted = (byte)confByte;
            shifted >>= offsetIdx;
            byte mask = (byte)(255 >> (8 - sizeIdx));
            return shifted & mask;
        }

        /// <summary>
        /// Example: for val 5 and confByte 255, with size 3 and offset 2, the mask is built as 248,
        /// then 7, then 28 (00011100). Clearing gives 227 and OR-ing in 20 gives 247. Bits of val
        /// that go past the size are masked off.
        /// </summary>
        public static int SetBitsValue(int val, int confByte, int sizeIdx, int offsetIdx)
        {
            byte result = (byte)confByte;
            byte mask = 255;
            byte upperShift = (byte)(8 - offsetIdx - sizeIdx);
            mask <<= upperShift;
            mask >>= upperShift + offsetIdx;
            mask <<= offsetIdx;
            result &= (byte)~mask;
            byte newBits = (byte)(((byte)val << offsetIdx) & mask);
            result |= newBits;
            return result;
        }
    }
}
