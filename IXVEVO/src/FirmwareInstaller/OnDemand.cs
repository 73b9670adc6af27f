using IXVEVO.FirmwareInstaller;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace FirmwareInstaller
{
    /// <summary>
    /// The installer's scheduled tasks: the device watcher and the update at shutdown.
    /// </summary>
    public static class OnDemand
    {
        /// <summary>
        /// The tasks rerun this same exe with their switch.
        /// </summary>
        private static string ExePath { get { return Assembly.GetEntryAssembly().Location; } }

        private static string WatcherTaskName(string packageName)
        {
            return packageName + " Device Watcher";
        }

        private static string ShutdownTaskName(string packageName)
        {
            return packageName + " Shutdown Update";
        }

        /// <summary>
        /// Adds a task, run as SYSTEM when a device starts (Kernel-PnP event 410), that starts this exe with -trigger;
        /// the event cannot be filtered by VID/PID, so the -trigger run looks for the dock itself.
        /// </summary>
        public static bool Setup(string packageName, string vid, string pid)
        {
            string output;
            // The task name is the package name, Device Watcher, then VID_PID, for example "Pkg
            // Device Watcher ABCD_0123". Remove depends on this form. /F replaces an existing task
            // of the same name.
            return Schtasks(string.Format(
                "/Create /F /RU SYSTEM /RL HIGHEST /TN \"{0} {1}_{2}\" /TR \"\\\"{3}\\\" -trigger\" " +
                "/SC ONEVENT /EC Microsoft-Windows-Kernel-PnP/Configuration /MO \"*[System[EventID=410]]\"",
                WatcherTaskName(packageName), vid, pid, ExePath), out output);
        }

        /// <summary>
        /// Removes the device watcher tasks that Setup added for every VID/PID of the package.
        /// </summary>
        public static bool Remove(string packageName)
        {
            string output;
            if (!Schtasks("/Query /FO CSV /NH", out output))
            {
                return false;
            }
            bool success = true;
            // Query output gives task names with a leading backslash. The trailing space is the
            // one Setup puts before the VID, so only Setup's tasks match.
            string prefix = "\\" + WatcherTaskName(packageName) + " ";
            // The task name is the quoted first CSV column. Distinct stops a name that appears on
            // several lines from being deleted twice.
            foreach (string task in output.Split('\n').Select(line => line.Split(',')[0].Trim('"', '\r')).Distinct())
            {
                if (task.StartsWith(prefix))
                {
                    // A failed deletion clears success, but the loop goes on to the remaining
                    // tasks.
                    success &= Schtasks(string.Format("/Delete /F /TN \"{0}\"", task), out output);
                }
            }
            return success;
        }

        /// <summary>
        /// Adds the task that runs this exe -autoLaunchAfterShutdownUpdate as SYSTEM at start-up.
        /// </summary>
        public static bool AddSchedulerTask(string packageName)
        {
            string output;
            return Schtasks(string.Format("/Create /F /RU SYSTEM /RL HIGHEST /SC ONSTART /TN \"{0}\" /TR \"\\\"{1}\\\" -autoLaunchAfterShutdownUpdate\"",
                ShutdownTaskName(packageName), ExePath), out output);
        }

        /// <summary>
        /// Removes the shutdown-update task; without force schtasks asks for confirmation.
        /// </summary>
        public static bool RemoveSchedulerTask(string packageName, bool force)
        {
            string output;
            return Schtasks(string.Format("/Delete {0}/TN \"{1}\"", force ? "/F " : "", ShutdownTaskName(packageName)), out output);
        }

        private static bool Schtasks(string arguments, out string output)
        {
            Global.Log.TraceIn(arguments);
            ProcessStartInfo info = new ProcessStartInfo("schtasks.exe", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                // The output is read to the end before waiting, because waiting first could block
                // once the redirected pipe fills.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Global.Log.TraceOut();
                return process.ExitCode == 0;
            }
        }
    }
}
