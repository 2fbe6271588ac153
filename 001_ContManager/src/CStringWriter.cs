using System;
using System.IO;

namespace ContManager
{
    class CStringWriter : BinaryWriter
    {
        public CStringWriter( FileStream fs ) : base( fs )
        {
        }

        public override void Write(string value)
        {
            int strLen = value.Length;
            if (strLen > 255)
            {
    		    strLen = 255;
            }
            
            Byte[] buf = { 0xFF, 0xFE, 0xFF, 0xFF };
            buf[3] = (Byte)strLen;
            
            OutStream.Write(buf, 0, 4);

            for (int j = 0; j < strLen; j++)
            {
        		ushort uc = (ushort)value[j];
		        OutStream.WriteByte((byte)uc);
		        OutStream.WriteByte((byte)(uc / 256));
            }
        }
    }
}
