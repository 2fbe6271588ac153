/*
 * Appends a time-stamped line to log.txt, opening and closing the file on each call.
 */
using System;
using System.IO;

namespace ContManager
{
    class LogTools
    {
        public static void Log(string s)
        {
            StreamWriter log = new StreamWriter("log.txt", true);
            log.WriteLine(DateTime.Now.ToLongTimeString() + "  " + s);
            log.Close();
        }
    }

    
}
