/*
 * Appends one line to log.txt in the current working directory, holding the local long time, two
 * spaces and the message.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace ContManager
{
    class LogTools
    {
        public static void Log(string s)
        {
            StreamWriter stream = new StreamWriter("log.txt", true);
            stream.WriteLine(DateTime.Now.ToLongTimeString() + "  " + s);
            stream.Close();
        }
    }
}
