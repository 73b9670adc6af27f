/*
 * Keeps the install log as one static StreamWriter. InitializeLog must run before
 * InstallLogWriter.Log is used, and it never leaves Log null. The writer either appends
 * timestamped lines to a file, or is built over a null stream that drops every line. The null
 * writer is used when writing is off, the path is empty, or the file cannot be opened.
 */
using System;
using System.IO;

namespace IXVEVO.FirmwareInstaller
{
    public class InstallLogWriter : StreamWriter
    {
        public static InstallLogWriter Log { get; private set; }
        public static InstallLogWriter InitializeLog(string logFilePath, bool allowWrite)
        {
            Global.Log.TraceIn(logFilePath);
            try
            {
                if (!allowWrite || string.IsNullOrEmpty(logFilePath))
                {
                    Log = new InstallLogWriter();
                }
                else
                {
                    Log = new InstallLogWriter(logFilePath, allowWrite);
                }
            }
            catch (Exception e)
            {
                Global.LogException(e);
                // Falling back to the discarding writer lets callers keep writing without checking
                // for null.
                Log = new InstallLogWriter();
            }
            Global.Log.TraceOut();
            return Log;
        }
        private bool AllowWrite { get; set; }
        /// <summary>
        /// base(filePath, true) appends to an existing log instead of overwriting it, and AutoFlush
        /// writes each line out at once.
        /// </summary>
        private InstallLogWriter(string filePath, bool allowWrite)
            : base(filePath, true)
        {
            AllowWrite = allowWrite;
            AutoFlush = true;
        }

        /// <summary>
        /// AllowWrite stays false here, so WriteLine drops lines before they reach the null stream.
        /// </summary>
        private InstallLogWriter()
            : base(StreamWriter.Null.BaseStream)
        {
        }
        public override void WriteLine(string value)
        {
            if (AllowWrite)
            {
                base.WriteLine(string.Format("{0:u} {1}", DateTime.Now, value));
            }
        }
        /// <summary>
        /// The message goes to the trace error output, and to the install log prefixed with "Error:
        /// ".
        /// </summary>
        public void Error(string message)
        {
            Global.Log.Error(message);
            WriteLine("Error: " + message);
        }
    }
}
