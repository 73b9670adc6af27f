/*
 * Sends the installer's diagnostics to System.Diagnostics.Trace through one shared TraceLog
 * instance. It writes call entry and exit, verbose, information and error lines to whatever trace
 * listeners are configured, and LogException records a whole exception as an error.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace IXVEVO.FirmwareInstaller
{
    public static class Global
    {
        public static TraceLog Log { get; } = new TraceLog();

        public static void LogException(Exception e)
        {
            // Exception.ToString includes the type, message, stack trace and any inner exceptions.
            Log.Error(e.ToString());
        }
    }

    public class TraceLog
    {
        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, so TraceIn(path) called
        /// inside InitializeLog writes "-&gt; InitializeLog(path)".
        /// </summary>
        public void TraceIn(object argument = null, [CallerMemberName] string caller = null)
        {
            Trace.WriteLine(string.Format("-> {0}({1})", caller, argument), "Trace");
        }

        public void TraceOut([CallerMemberName] string caller = null)
        {
            Trace.WriteLine("<- " + caller, "Trace");
        }

        public void Verbose(string message)
        {
            Trace.WriteLine(message, "Verbose");
        }

        public void Information(string message)
        {
            Trace.TraceInformation(message);
        }

        public void Error(string message)
        {
            Trace.TraceError(message);
        }
    }
}
