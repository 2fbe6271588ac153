/*
 * Writes a string as four header bytes, the last one holding the length, followed by two bytes per
 * character, low byte first; strings longer than 255 characters are cut to 255.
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
            if (nLength > 255) nLength = 255;
            byte[] bStrHeader = new byte[4] { 0xFF, 0xFE, 0xFF, 0xFF };
            bStrHeader[3] = (byte)(nLength);
            OutStream.Write(bStrHeader, 0, 4);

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
