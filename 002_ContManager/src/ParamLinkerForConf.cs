/*
 * Reads and writes a bit field inside one byte of a DdoModel's ConfigurationData. The link string,
 * of the form confB:O:S, gives the byte index, bit offset and bit width.
 */
namespace ContManager
{
    using System;
    using System.Text.RegularExpressions;

    public class ParamLinkerForConf : ParamLinker
    {
        int byteIdx = 0;
        int offsetIdx = 0;
        int sizeIdx = 0;

        public ParamLinkerForConf(string str, DdoModel dm): base(str, dm)
        {
            Regex linkrx = new Regex("conf([\\d]+):([\\d]+):([\\d]+)");
            if (!linkrx.IsMatch(str))
                throw new Exception("ошибка в атрибуте destintaion");
            Match linkm = linkrx.Match(str);
            byteIdx = Convert.ToInt32(linkm.Groups[1].Value);
            offsetIdx = Convert.ToInt32(linkm.Groups[2].Value);
            sizeIdx = Convert.ToInt32(linkm.Groups[3].Value);
        }

        public override byte GetByteValue()
        {
            return model.ConfigurationData[byteIdx];
        }

        public override void SetByteValue(byte val)
        {
            model.ConfigurationData[byteIdx] = val;
        }

        /// <summary>
        /// Take byte 0xB4 with offset 2 and width 3: 0xB4 &gt;&gt; 2 is 0x2D, the mask 0xFF
        /// &gt;&gt; 5 is 0x07, so the result is 5.
        /// </summary>
        public override int GetIntValue()
        {
            byte indConfVal = model.ConfigurationData[byteIdx];
            indConfVal >>= (byte)offsetIdx;
            byte mask = (byte)(0xFF >> (8 - (byte)sizeIdx));
            int val = indConfVal & mask;
            return val;
        }

        /// <summary>
        /// Builds a mask of width bits at offset, clears those bits and ORs in val shifted by
        /// offset. With offset 2 and width 3 the mask is 0x1C, and writing 6 into 0xB4 gives 0xB8.
        /// </summary>
        public override void SetIntValue(int val)
        {
            byte cv = model.ConfigurationData[byteIdx];
            byte mask = 0xFF;
            byte rightZero = (byte)(8 - offsetIdx - sizeIdx);
            mask <<= rightZero;
            mask >>= rightZero;
            mask >>= offsetIdx;
            mask <<= offsetIdx;
            cv &= (byte)~mask;
            byte vl = (byte)((byte)val << offsetIdx);
            cv |= vl;
            model.ConfigurationData[byteIdx] = cv;
        }
    }
}
