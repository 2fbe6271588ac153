/*
 * Writes each string as a 4-byte header whose last byte is the length capped at 255, then a longer
 * length field when needed, then every character as two bytes, low byte first.
 */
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
            
            Byte[] buf = { 0xFF, 0xFE, 0xFF, 0xFF };
            // Example: 300 characters give header byte 255 and a ushort 300; 70000 characters give
            // 255, then 0xFFFF, then the int 70000.
            buf[3] = (Byte)Math.Min(strLen, 255);
            
            OutStream.Write(buf, 0, 4);
            if (strLen >= 255) // 0xFF - длина следует словом, 0xFFFF - двойным словом
            {
                Write(strLen < 0xFFFE ? (ushort)strLen : (ushort)0xFFFF);
                if (strLen >= 0xFFFE) Write(strLen);
            }

            for (int j = 0; j < strLen; j++)
            {
        		ushort uc = (ushort)value[j];
		        OutStream.WriteByte((byte)uc);
		        OutStream.WriteByte((byte)(uc / 256));
            }
        }
    }
}
