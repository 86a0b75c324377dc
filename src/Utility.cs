using System;
using System.IO;

namespace IxbeVik
{
    /// <summary>
    /// Writes the numbered step lines of every window to the day's step log file.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Logs\StepLog_yyyyMMdd.txt beside the program.
        /// </summary>
        public static string LogFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "StepLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"); }
        }

        /// <summary>
        /// Appends the line after the current date and time.
        /// </summary>
        public void LogError(string strMessage)
        {
            lock (typeof(Utility))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + strMessage + Environment.NewLine);
            }
        }
    }
}
