/*
 * Writes a string as four header bytes, the last one holding the length (0xFF: a word follows, and
 * after a word of 0xFFFF a double word), followed by two bytes per character, low byte first.
 */
using System;
using System.IO;

namespace ContManager
{
    /// <summary>Класс записи строк в бинарный файл</summary>
    class CStringWriter : BinaryWriter
    {
        public CStringWriter(FileStream fs) : base(fs) {}

        /// <summary>Записать строку в бинарный файл</summary>
        public override void Write(String value)
        {
            int nLength = value.Length;
            byte[] bStrHeader = new byte[4] { 0xFF, 0xFE, 0xFF, 0xFF };
            bStrHeader[3] = (byte)Math.Min(nLength, 255);
            OutStream.Write(bStrHeader, 0, 4);
            if (nLength >= 255)
            {
                Write(nLength < 0xFFFE ? (ushort)nLength : (ushort)0xFFFF);
                if (nLength >= 0xFFFE) Write(nLength);
            }

            for (int i = 0; i < nLength; i++)
            {
                char tmp = value[i];
                // For U+0416 this gives 0x16 then 0x04.
                byte _LB = (byte)tmp;
                byte _HB = (byte)(tmp / 256);
                OutStream.WriteByte(_LB);
                OutStream.WriteByte(_HB);
            }
        }
    }
}
