/*
 * Appends lines to two text files in one folder on the user's Desktop: the saving log, and
 * ErrorLog.txt with the current time put first. Both go through Write, which holds one lock and
 * creates the folder when needed. Write swallows every exception, so logging never throws into a
 * caller and a failed write is lost. LogDll only forwards to Log.
 */
using System;
using System.IO;

namespace EMLConverter
{
    /// <summary>
    /// Writes the saving log (Desktop/PRODUCTROOTDIR/PRODUCTNAMEDIR/SavingLog.txt) and the error log
    /// beside it.
    /// </summary>
    public static class Log
    {
        private static readonly object lockObj = new object();

        public static string LogFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR);
        }

        public static void WriteLog(string strLine)
        {
            Write(ConstantsDll.FiveSix, strLine);
        }

        public static void WriteErrorLog(string strLine)
        {
            // The timestamp is joined with no separator, which is why callers start their text
            // with a space.
            Write("ErrorLog.txt", DateTime.Now.ToString() + strLine);
        }

        private static void Write(string strFile, string strLine)
        {
            try
            {
                lock (lockObj)
                {
                    Directory.CreateDirectory(LogFolder());
                    File.AppendAllText(Path.Combine(LogFolder(), strFile), strLine + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// The same log under the name the worker's start lines use.
    /// </summary>
    public static class LogDll
    {
        public static void WriteLog(string strLine)
        {
            Log.WriteLog(strLine);
        }

        public static void WriteErrorLog(string strLine)
        {
            Log.WriteErrorLog(strLine);
        }
    }
}
