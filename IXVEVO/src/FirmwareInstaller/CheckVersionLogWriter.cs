/*
 * Keeps one static writer for version-check output. The writer goes to a file when writing is
 * allowed and a path is given, and otherwise discards every line written through
 * WriteLine(string).
 */
using System;
using System.IO;

namespace IXVEVO.FirmwareInstaller
{
    public class CheckVersionLogWriter : StreamWriter
    {
        public static CheckVersionLogWriter Log { get; private set; }
        /// <summary>
        /// Each call replaces Log. It falls back to a writer over StreamWriter.Null's stream when
        /// writing is off, the path is empty, or opening the file throws; in the last case the
        /// exception is logged first.
        /// </summary>
        public static CheckVersionLogWriter InitializeLog(string logFilePath, bool allowWrite)
        {
            Global.Log.TraceIn(logFilePath);
            try
            {
                if (!allowWrite || string.IsNullOrEmpty(logFilePath))
                {
                    Log = new CheckVersionLogWriter();
                }
                else
                {
                    Log = new CheckVersionLogWriter(logFilePath, allowWrite);
                }
            }
            catch (Exception e)
            {
                Global.LogException(e);
                Log = new CheckVersionLogWriter();
            }
            Global.Log.TraceOut();
            return Log;
        }
        private bool AllowWrite { get; set; }
        /// <summary>
        /// Passing false as the append flag overwrites any existing file. AutoFlush writes each
        /// line through at once.
        /// </summary>
        private CheckVersionLogWriter(string filePath, bool allowWrite)
            : base(filePath, false)
        {
            AllowWrite = allowWrite;
            AutoFlush = true;
        }

        private CheckVersionLogWriter()
            : base(StreamWriter.Null.BaseStream)
        {
        }
        /// <summary>
        /// Only this overload is gated. The null-stream instance leaves AllowWrite false, so it
        /// drops every line.
        /// </summary>
        public override void WriteLine(string value)
        {
            if (AllowWrite)
            {
                base.WriteLine(value);
            }
        }
    }
}
