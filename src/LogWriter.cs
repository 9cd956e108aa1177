/*
 * Appends timestamped lines to a log file, named by Global.GetLogFilename() unless FileName is
 * changed. Each call opens, writes and closes the file, and errors are caught and dropped.
 */
using System;
using System.IO;

namespace dalviLia
{
    public class LogWriter : ILogWriter
    {
        private string _fileName = Global.GetLogFilename();
        public string FileName { get { return _fileName; } set { _fileName = value; } }


        public void WriteToLog(string msg)
        {
            var ts = DateTime.Now.ToString("HH-mm-ss");
            try
            {
                using (var sw = File.AppendText(_fileName))
                {
                    // Each line is the time, a tab, then the message; for example
                    // "14-05-09\tstarted".
                    sw.WriteLine($"{ts}\t{msg}");
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
    }
}
