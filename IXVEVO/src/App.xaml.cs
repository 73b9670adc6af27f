/*
 * Drives the installer from launch to exit. Application_Startup parses command-line switches into
 * the private flags and rejects bad combinations. It then sets up logging, loads the configuration
 * and claims a per-package named mutex. Several modes end early, either by registering or removing
 * the device watcher or by relaunching this executable as the active user with a different switch.
 * Otherwise it builds the main window, may show a warning dialog, and runs the device, version,
 * capacity and install steps on a background task that sends window changes and Shutdown back
 * through the dispatcher. Every path records its outcome in ReturnCode, which Application_Exit
 * turns into the process exit code.
 */
using FirmwareInstaller;
using IXVEVO.FirmwareInstaller;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace IXVEVO
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Process exit codes. 0 is success and each failure value from 101 to 111 is set on one or
        /// more exit paths of Application_Startup or its background task.
        /// </summary>
        public enum ExitCode
        {
            ERROR_SUCCESS = 0,
            ERROR_INSTALL_FAILED = 101,
            ERROR_LOADING_CONFIGURATION = 102,
            ERROR_LOADING_FIRMWARE_DLLS = 103,
            ERROR_CANNOT_INSTALL = 104,
            ERROR_FIRMWARE_OUT_OF_DATE = 105,
            ERROR_ALREADY_RUNING = 106,
            ERROR_DEVICE_NOT_CONNECTED = 107,
            ERROR_FORCE_NOT_ALLOWED = 108,
            ERROR_UPDATE_CAPACITY = 109,
            ERROR_INVALID_PARAM = 110,
            ERROR_SET_POWER_FAILED = 111
        }
        /// <summary>
        /// Written by whichever path ends the run, from the UI thread or the background task.
        /// Application_Exit copies it into the exit code and stores it in the registry.
        /// </summary>
        public ExitCode ReturnCode = ExitCode.ERROR_SUCCESS;

        /// <summary>
        /// Cleared only by -trigger, and set again when a user-mode trigger run turns into a
        /// notification run. While false, InitLogs gives InstallLogWriter an empty path instead of
        /// logFilePath.
        /// </summary>
        private bool log = true;
        /// <summary>
        /// The mode flags below are set only by ParseParams and later adjusted in
        /// Application_Startup. -check, -trigger and -p also turn silent on.
        /// </summary>
        private bool silent = false;
        private bool stage = false;
        private bool nonInteractive = false;
        private bool force = false;
        private bool check = false;
        private bool setupTrigger = false;
        private bool removeTrigger = false;
        private bool triggerEvent = false;
        private bool userNotify = false;

        // Set Power Sensitivity
        private bool setpower = false;
        /// <summary>
        /// Stays empty unless -configPath: is given, and is passed unchanged to
        /// VM.LoadConfiguration.
        /// </summary>
        private string configPath = string.Empty;
        /// <summary>
        /// Filled from -installLogPath: or, failing that, from the registry's LogFileLocation.
        /// InitLogs turns it into the final file path.
        /// </summary>
        private string logFilePath = string.Empty;
        /// <summary>
        /// A relative default resolves against the current working directory. The file is written
        /// only when -check is set.
        /// </summary>
        private string checkFilePath = "HPFI_Version_Check.txt";
        /// <summary>
        /// Holds the text after the first colon of the -p argument. Application_Startup tests it
        /// against Configuration.AllowedValue before passing it to VM.SetPowerSensitivity.
        /// </summary>
        private string powersensitivity = string.Empty;
        /// <summary>
        /// Created at the start of Application_Startup and shared by the startup code, the
        /// background task and Application_Exit.
        /// </summary>
        public MainViewModel VM { get; private set; }

        // Factory mode - for offline installation
        private bool fatoryModeInstall = false;

        // Update while shutdown
        private bool autoRelaunchSystem = false;
        /// <summary>
        /// Set by -as. It is one of the switches that need -silent or -noninteractive, and it is
        /// passed to VM.SetUpdateShutDown after a headless install.
        /// </summary>
        private bool autoShutdown = false;
        /// <summary>
        /// Set by -autoLaunchAfterShutdownUpdate, or taken over from autoRelaunchSystem later in
        /// startup. It suppresses the warning popups and is passed to CheckFirmware.
        /// </summary>
        private bool autoLaunchAfterShutdownUpdate = false;
        /// <summary>
        /// Returns true with no arguments, which means a plain interactive run. Otherwise ret
        /// becomes true once any recognised switch is seen, and unrecognised arguments are ignored
        /// when another switch matched. For example, "-s -x" returns true with silent set, while
        /// "-x" alone prints the error and returns false. -h prints help and returns false at once,
        /// so the caller exits with ERROR_INVALID_PARAM. All comparisons ignore case.
        /// </summary>
        private bool ParseParams(StartupEventArgs e)
        {
            bool ret = false;


            if (e.Args.Length == 0)
            {

                return true;
            }
            foreach (string str in e.Args)
            {
                if (string.Compare(str, "-s", true) == 0 || string.Compare(str, "-silent", true) == 0)
                {
                    silent = ret = true;
                }
                else if (string.Compare(str, "-st", true) == 0 || string.Compare(str, "-stage", true) == 0)
                {
                    stage = ret = true;
                }
                else if (string.Compare(str, "-ni", true) == 0 || string.Compare(str, "-noninteractive", true) == 0)
                {
                    nonInteractive = ret = true;
                }
                else if (string.Compare(str, "-f", true) == 0 || string.Compare(str, "-force", true) == 0)
                {
                    force = ret = true;
                }
                else if (string.Compare(str, "-c", true) == 0 || string.Compare(str, "-check", true) == 0)
                {
                    // Check mode never shows the UI, because it forces silent.
                    check = ret = true;
                    silent = true;
                }
                else if (string.Compare(str, "-usernotify", true) == 0)
                {
                    userNotify = ret = true;
                }
                else if (string.Compare(str, "-setup", true) == 0)
                {
                    setupTrigger = ret = true;
                }
                else if (string.Compare(str, "-remove", true) == 0)
                {
                    removeTrigger = ret = true;
                }
                else if (string.Compare(str, "-trigger", true) == 0)
                {
                    // A watcher-triggered launch starts silent and without a log file. The
                    // user-mode branch in Application_Startup later reverses both.
                    triggerEvent = ret = true;
                    silent = true;
                    log = false;
                }
                else if (string.Compare(str, "-fatoryModeInstall", true) == 0)
                {
                    fatoryModeInstall = ret = true;
                }
                else if (string.Compare(str, "-as", true) == 0 || string.Compare(str, "-autoShutdown", true) == 0)
                {
                    ret = autoShutdown = true;
                }
                else if (string.Compare(str, "-h", true) == 0 || string.Compare(str, "-help", true) == 0)
                {
                    Console.WriteLine("IXVEVO Firmware One Click Installer: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    Console.WriteLine();
                    Console.WriteLine("Argument: –noninteractive or –ni");
                    Console.WriteLine("     Runs the installer without user interaction, but still displays the UI.");
                    Console.WriteLine();
                    Console.WriteLine("Argument: –silent or –s");
                    Console.WriteLine("     Runs the installer in silent mode.");
                    Console.WriteLine();
                    Console.WriteLine("Argument: –force or –f");
                    Console.WriteLine("     Forces the installer to flash each firmware piece to the version included in the package, whether that is an upgrade, downgrade, or a re-flash of the same version.");
                    Console.WriteLine();
                    Console.WriteLine("Argument: –check or –c");
                    Console.WriteLine("     Checks if any firmware is out-of-date.Only returns success if all firmware is up-to-date.");
                    Console.WriteLine();
                    Console.WriteLine("Argument: -stage or - st");
                    Console.WriteLine("Stage firmware on devices and then install firmware while the device is disconnected");
                    Console.WriteLine();
                    Console.WriteLine("Arguments: -p:< parameter >");
                    Console.WriteLine("Set the time that's required to have the power button pressed before it is registered as a button press (in milliseconds).");
                    Console.WriteLine();
                    Console.WriteLine("Argument: –autoShutDown or -as");
                    Console.WriteLine("Automatically shutdown system after firmware update process is complete.");
                    Console.WriteLine();
                    Console.WriteLine("Argument: –configPath: < filePath >");
                    Console.WriteLine("Specify the path of the configuration file to use instead of looking for HPFIConfig.xml next to the executable.");
                    Console.WriteLine();
                    Console.WriteLine("Argument: –installLogPath: < filePath >");
                    Console.WriteLine("Specify the path of the log file generated during installation");
                    Console.WriteLine();

                    Console.WriteLine();
                    Console.WriteLine();
                    return false;
                }
                // Update while shutdown
                else if (string.Compare(str, "-autoLaunchAfterShutdownUpdate", true) == 0)
                {
                    ret = autoLaunchAfterShutdownUpdate = true;
                }
                //  Triggered by relaunch from updated after shutdown
                else if (string.Compare(str, "-autoRelaunchSystem", true) == 0)
                {
                    ret = autoRelaunchSystem = true;
                }
                else if (str.StartsWith("-configPath:", StringComparison.CurrentCultureIgnoreCase))
                {
                    ret = true;
                    // Only the text before the first colon is cut off, so later colons in a path
                    // survive. For example, "-configPath:C:\cfg\a.xml" splits into "-configPath",
                    // "C" and "\cfg\a.xml"; arr[0] has 11 characters, so Substring(12) gives
                    // "C:\cfg\a.xml".
                    string[] arr = str.Split(new char[] { ':' });
                    if (arr.Length >= 2)
                    {
                        configPath = str.Substring(arr[0].Length + 1);
                    }
                }
                else if (str.StartsWith("-installLogPath:", StringComparison.CurrentCultureIgnoreCase))
                {
                    ret = true;
                    string[] arr = str.Split(new char[] { ':' });
                    if (arr.Length >= 2)
                    {
                        logFilePath = str.Substring(arr[0].Length + 1);
                    }
                }
                else if (str.StartsWith("-checkLogPath:", StringComparison.CurrentCultureIgnoreCase))
                {
                    ret = true;
                    string[] arr = str.Split(new char[] { ':' });
                    if (arr.Length >= 2)
                    {
                        checkFilePath = str.Substring(arr[0].Length + 1);
                    }
                }

                // Set Power Sensitivity
                else if (str.StartsWith("-p", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Any remaining argument starting with -p selects the set-power mode and also
                    // makes the run silent. For example, "-p:500" stores "500", while "-p" with no
                    // colon leaves powersensitivity empty.
                    ret = silent = true;
                    setpower = true;
                    string[] arr = str.Split(new char[] { ':' });
                    if (arr.Length >= 2)
                    {
                        powersensitivity = str.Substring(arr[0].Length + 1);
                    }
                }
            }
            // Reached with false only when no argument matched a known switch.
            if (!ret)
            {
                Console.WriteLine("Invalid parameter, please type -h or -help for more information");
            }

            return ret;
        }
        /// <summary>
        /// Resolves the log path. An empty path becomes "&lt;process name&gt;.log" in the temp
        /// folder. Otherwise environment variables are expanded, and an existing directory gets
        /// "&lt;process name&gt;.log" appended to it. The method then initialises InstallLogWriter,
        /// records which switches are set, and initialises CheckVersionLogWriter. It runs a second
        /// time for a user-mode trigger run, after log is turned back on.
        /// </summary>
        private void InitLogs()
        {
            if (logFilePath.Length == 0)
            {
                logFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".log");
            }
            else
            {
                logFilePath = System.Environment.ExpandEnvironmentVariables(logFilePath);
                if (System.IO.Directory.Exists(logFilePath))
                {
                    logFilePath = System.IO.Path.Combine(logFilePath, System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".log");
                }
            }
            // When logging is off, an empty path is passed instead of the resolved one.
            InstallLogWriter.InitializeLog(log ? logFilePath : "", true);
            InstallLogWriter.Log.WriteLine("------------------------------------------------------------");
            InstallLogWriter.Log.WriteLine(string.Format("IXVEVO Firmware Installer Version {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version));
            if (silent)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [Silent]");
            }
            if (nonInteractive)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [Non-interactive]");
            }
            if (force)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [Force]");
            }
            if (stage)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [Stage]");
            }
            if (check)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [Check]");
                if (checkFilePath.Length != 0)
                {
                    InstallLogWriter.Log.WriteLine(string.Format("Check File Path: {0}", checkFilePath));
                }
            }
            if (setupTrigger)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [Setup]");
            }
            if (removeTrigger)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [Remove]");
            }
            if (triggerEvent)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [Trigger]");
            }
            if (autoShutdown)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [AutoShutdown]");
            }
            if (userNotify)
            {
                InstallLogWriter.Log.WriteLine("Command-line argument set [UserNotify]");
            }
            if (configPath.Length != 0)
            {
                InstallLogWriter.Log.WriteLine(string.Format("Command-line argument set [Config Path: {0}]", configPath));
            }
            // With check false, CheckVersionLogWriter ends up as a writer that discards every
            // line.
            CheckVersionLogWriter.InitializeLog(checkFilePath, check);
        }
        
        /// <summary>
        /// The order of steps matters here. The registry is read before logging so a stored log
        /// location can apply. Logging starts before the configuration loads, and the configuration
        /// loads before the mutex because the mutex name includes PackageName. The relaunch and
        /// watcher modes return before any window is built.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Created before argument parsing because its WinRegistry supplies the log location
            // and the force setting.
            VM = new MainViewModel();
            if (!ParseParams(e))
            {
              
                // Global.Log is used here because InstallLogWriter has not been initialised yet.
                Global.Log.Error("Found invalid parameter. Exiting. ");
                ReturnCode = ExitCode.ERROR_INVALID_PARAM;
                Shutdown();
                return;
                
            }
            // These switches need a headless mode. For example, "-f" alone exits with 110, while
            // "-f -s" continues.
            if (force || stage || autoShutdown)
            {
                if (!silent && !nonInteractive)
                {
                    Global.Log.Error("The -st, -f, and -autoShutdown command line parameters are only supported for -silent mode or -nonInteractive mode, not interactive mode. Exiting. ");
                    ReturnCode = ExitCode.ERROR_INVALID_PARAM;
                    Shutdown();
                    return;
                }
            }
            // A registry failure is only logged; startup goes on with whatever WinRegistry
            // returns.
            if (!VM.WinRegistry.IsOpened)
            {
                Global.Log.Error(string.Format("Failed to open/create application Windows registry key - {0}", VM.WinRegistry.LastError));
            }
            // The registry's stored location applies only when no -installLogPath: was given, and
            // it must be set before InitLogs runs.
            if (logFilePath.Length==0 && 
                VM.WinRegistry.LogFileLocation!=null &&
                VM.WinRegistry.LogFileLocation.Length !=0)
            {
                logFilePath = VM.WinRegistry.LogFileLocation;
            }
            InitLogs();
            bool success = VM.LoadConfiguration(configPath, autoLaunchAfterShutdownUpdate);
            if (!success)
            {
                // The message box appears only in a plain interactive run; setup and remove runs
                // stay quiet.
                if (!silent && !nonInteractive && !setupTrigger && !removeTrigger)
                {
                    MessageBox.Show(Strings.Error_Configuration, "IXVEVO Firmware Installer", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                ReturnCode = ExitCode.ERROR_LOADING_CONFIGURATION;
                Shutdown();
                return;
            }

            // A force setting stored in the registry turns force on without -f. This comes after
            // the headless-mode test above, so only the ForceAllowed check further down limits it.
            if (!force && VM.WinRegistry.Force)
            {
                force = true;
            }
            try
            {
                // Only check for multiple instances if NOT notifying the user
                AppRunningMutex = new Mutex(false, "Global\\{db5aadcc-6c8b-4931-8ab3-507cfec4c277}" + VM.Configuration.PackageName);
                // The mutex name is a fixed prefix plus the package name, so different packages do
                // not block each other. WaitOne with a zero timeout tests without waiting. A
                // -usernotify run continues even when another instance holds the mutex. An
                // exception while creating or waiting is treated the same as "already running".
                if (!AppRunningMutex.WaitOne(TimeSpan.Zero, true) && !userNotify)
                {
                    ReturnCode = ExitCode.ERROR_ALREADY_RUNING;
                    Shutdown();
                    return;
                }
            }
            catch (Exception)
            {
                ReturnCode = ExitCode.ERROR_ALREADY_RUNING;
                Shutdown();
                return;
            }

            // Check for setup first
            if (setupTrigger && !ProcessLauncher.IsRunningAsSystem())
            {
                // A -setup run that is not running as system releases the mutex so the child can
                // claim it. It then relaunches itself with -setup as the active user with admin
                // rights, and its own exit code reports only whether that launch succeeded.
                AppRunningMutex.ReleaseMutex();
                bool bRetVal;
                string fullPath = Assembly.GetEntryAssembly().Location;
                bRetVal = ProcessLauncher.LaunchProcessAsActiveUserWithAdminRights(string.Format("\"{0}\" -setup", fullPath));
                ReturnCode = bRetVal ? ExitCode.ERROR_SUCCESS : ExitCode.ERROR_INSTALL_FAILED;
                Shutdown();
                return;
            }

            if (force && !VM.Configuration.ForceAllowed)
            {
                // This also covers force turned on from the registry; the run exits with 108
                // before anything is flashed.
                InstallLogWriter.Log.Error("Force option disabled. Firmware downgrade or re-flash not possible on this device.");
                ReturnCode = ExitCode.ERROR_FORCE_NOT_ALLOWED;
                Shutdown();
                return;
            }
            // These values are handed to the view model before any firmware check or install.
            VM.Force =force;
            VM.Radio_UpdateOffline = stage;

            VM.FactoryModeInstall = fatoryModeInstall;

            if (setupTrigger || removeTrigger)
            {
                if (setupTrigger)
                {
                    // The registry is reset, then one watcher is registered for each VID, paired
                    // by index with DevicePID, so DevicePID needs at least as many entries. The
                    // exit code follows the last pair's result. With no VIDs, success keeps its
                    // true value from LoadConfiguration.
                    InstallLogWriter.Log.WriteLine("Setting up device watcher");
                    VM.WinRegistry.Reset();
                    for (int i = 0; i < VM.Configuration.DeviceVID.Count; i++)
                    {
                        success = OnDemand.Setup(VM.Configuration.PackageName, VM.Configuration.DeviceVID[i], VM.Configuration.DevicePID[i]);
                    }
                }
                else if (removeTrigger)
                {
                    InstallLogWriter.Log.WriteLine("Removing device watcher");
                    // Watchers are removed by package name alone.
                    success = OnDemand.Remove(VM.Configuration.PackageName);
                }
                ReturnCode = success ? ExitCode.ERROR_SUCCESS : ExitCode.ERROR_INSTALL_FAILED;
                Shutdown();
                return;
            }

            //  ==================
            //  Check for any shutdown installs
            if (autoLaunchAfterShutdownUpdate && (VM.WinRegistry.UpdateFirmwareAutoShutdown & VM.WinRegistry.SHUTDOWN_UPDATE_BIT) == VM.WinRegistry.SHUTDOWN_UPDATE_BIT)
            {
                // Confirm from the Kernel event log, then the Power Troubleshooter event log, that the system
                //  was shut down or hibernated; if so, relaunch from system, otherwise exit.
                if (VM.ReadKernelPowerEventLog() || (VM.ReadPowerTroubleshooterEventLog()))
                {
                    // Reached only with -autoLaunchAfterShutdownUpdate and SHUTDOWN_UPDATE_BIT set
                    // in the registry value. When the event logs confirm the shutdown and this
                    // process runs as system, it relaunches itself as the active user with
                    // -autoRelaunchSystem and exits. When not running as system, it continues in
                    // this process.
                    Global.Log.Information("Get S4 S5 from Windows Event log and auto launch from system");
                    // ==== Launch system installer
                    if (ProcessLauncher.IsRunningAsSystem())
                    {
                        AppRunningMutex.ReleaseMutex();
                        bool bRetVal;
                        string fullPath = Assembly.GetEntryAssembly().Location;
                        bRetVal = ProcessLauncher.LaunchProcessAsActiveUserWithAdminRights(string.Format("\"{0}\" -autoRelaunchSystem", fullPath));
                        ReturnCode = bRetVal ? ExitCode.ERROR_SUCCESS : ExitCode.ERROR_INSTALL_FAILED;
                        Shutdown();
                        return;
                    }
                }
                else
                {
                    // No shutdown or hibernate was found, so the run ends with ReturnCode still
                    // ERROR_SUCCESS.
                    Global.Log.Information("Didn't get S4 S5 from Windows Event log");
                    Shutdown();
                    return;
                }
            }

            //  Triggered while the update-on-shutdown flag is set: relaunch as auto launch after shutdown.
            if (triggerEvent && (VM.WinRegistry.UpdateFirmwareAutoShutdown & VM.WinRegistry.SHUTDOWN_UPDATE_BIT)
                    == VM.WinRegistry.SHUTDOWN_UPDATE_BIT)
            {
                // A watcher trigger while the shutdown-update bit is set hands off to a
                // -autoLaunchAfterShutdownUpdate run. "-s" is added when SILENT_UPDATE_BIT is also
                // set. Each bit is tested by masking and comparing the result with the bit itself.
                Global.Log.Verbose("Will relaunch as auto launch after shutdown.");
                AppRunningMutex.ReleaseMutex();
                bool bRetVal;
                string fullPath = Assembly.GetEntryAssembly().Location;
                if ((VM.WinRegistry.UpdateFirmwareAutoShutdown & VM.WinRegistry.SILENT_UPDATE_BIT)
                    == VM.WinRegistry.SILENT_UPDATE_BIT)
                {
                    bRetVal = ProcessLauncher.LaunchProcessAsActiveUserWithAdminRights(
                        string.Format("\"{0}\" -autoLaunchAfterShutdownUpdate -s", fullPath));

                }
                else
                {
                    bRetVal = ProcessLauncher.LaunchProcessAsActiveUserWithAdminRights(
                        string.Format("\"{0}\" -autoLaunchAfterShutdownUpdate", fullPath));

                }
                ReturnCode = bRetVal ? ExitCode.ERROR_SUCCESS : ExitCode.ERROR_INSTALL_FAILED;
                Shutdown();
                return;
            }

            // A process relaunched with -autoRelaunchSystem takes the shutdown-update path from
            // here on: popups are suppressed, the flag goes to CheckFirmware, and the registry
            // flag is cleared after the check.
            autoLaunchAfterShutdownUpdate |= autoRelaunchSystem;
            //  ==== End of shutdown install check.

            if (triggerEvent)
            {
                // Triggered by device attach: running as user shows the notification,
                //  running as system relaunches as the active user.
                if (!ProcessLauncher.IsRunningAsSystem())
                {
                    // Process as user; redisplay logs for the final installation.
                    userNotify = true;
                    // A user-mode trigger run becomes a notification run. It shows the window, and
                    // InitLogs runs again so the log now goes to a real file instead of the empty
                    // path used under -trigger.
                    silent = false;
                    log = true;
                    InitLogs();
                }
                else
                {
                    // A system-mode trigger relaunches as the active user with -usernotify. The
                    // child gets past the mutex check because userNotify bypasses it.
                    InstallLogWriter.Log.WriteLine("Device connected and version out of date. Relaunch and display to user.");

                    Global.Log.Verbose("Will relaunch as user notification.");
                    AppRunningMutex.ReleaseMutex();
                    bool bRetVal;
                    string fullPath = Assembly.GetEntryAssembly().Location;
                    bRetVal = ProcessLauncher.LaunchProcessAsActiveUserWithAdminRights(String.Format("\"{0}\" -usernotify", fullPath));
                    ReturnCode = bRetVal ? ExitCode.ERROR_SUCCESS : ExitCode.ERROR_INSTALL_FAILED;
                    Shutdown();
                    return;
                }
            }
            // These lines only write diagnostics; nothing below reads their results.
            Global.Log.Information("Platform :" + VM.GetCurrentChassisType().ToString());
            Global.Log.Information("Run on Battery :" + VM.IsRunningOnBattery().ToString());
            Global.Log.Information("Battery Charge Status : " + VM.GetBatteryChargeStatus());
            Global.Log.Information("No battery on System : " + VM.IsNoBatteryOnSystem().ToString());

            //  Pass in different parameters to adjust the UI depending or run modes.
            //
            MainWindow wnd = new MainWindow(VM, nonInteractive, userNotify, autoLaunchAfterShutdownUpdate);

            if (!silent && !userNotify)
            {
                // Of the three branches below, the first adds the shutdown-update text to the
                // generic warning. The second uses the generic text alone. The third uses the
                // configuration's PopupMessage when one is set. Every branch is skipped for
                // -noninteractive, for shutdown-update runs and when PopupAllowed is false.
                string warnMessageTitle = Strings.Warning_Title_Peripheral;
                string warnMessageProductName = VM.Configuration.ProjectName;

                // We popup "not to shut down the system" message only:
                //      - when the platform is detected and no system battery is found;
                //      - the configuration flag "AllowedFirmwareUpdateMode" is set along with "DetectPlatformForUpdateMode"
                //          set to false, no matter whether a system battery is found or not.
                if ((VM.Configuration.DetectPlatformForUpdateMode && VM.IsNoBatteryOnSystem()) ||
                    (VM.Configuration.AllowedFirmwareUpdateMode &&
                        (VM.Configuration.DetectPlatformForUpdateMode == false)))
                {
                    //  Check whether the notification is suppressed. 
                    if ((autoLaunchAfterShutdownUpdate == false) &&
                        (VM.Configuration.PopupAllowed == true) && (!nonInteractive))
                    {
                        WindowWarning warning = new WindowWarning(
                            Strings.Warning_GenericMessage + " " + Strings.Warning_Message_Display_Shutdown_Update,
                             warnMessageTitle, warnMessageProductName);
                        warning.ShowDialog();
                        // A dialog result of 1 asks the application to shut down.
                        if (warning.ret == 1)
                        {
                            Shutdown();
                        }        
                    }
                }
                //  Platform detected and a battery is found.
                else if (VM.Configuration.DetectPlatformForUpdateMode && (VM.IsNoBatteryOnSystem() == false))
                {
                    //  Check whether the notification is suppressed. 
                    if ((autoLaunchAfterShutdownUpdate == false) &&
                        (VM.Configuration.PopupAllowed == true) && (!nonInteractive))
                    {
                        WindowWarning warning = new WindowWarning(
                            Strings.Warning_GenericMessage,
                             warnMessageTitle, warnMessageProductName);
                        warning.ShowDialog();
                        if (warning.ret == 1)
                        {
                            Shutdown();
                        }
                    }
                }
                else
                {
                    //  Check whether the notification is suppressed. 
                    if ((VM.Configuration.PopupAllowed == true) && (!nonInteractive) && (autoLaunchAfterShutdownUpdate == false))
                    {
                        string warningMessage = Strings.Warning_GenericMessage;

                        if (VM.Configuration.PopupMessage != null)
                        {
                            warningMessage = VM.Configuration.PopupMessage;
                        }
                        WindowWarning warning = new WindowWarning(
                            warningMessage, warnMessageTitle, warnMessageProductName);
                        warning.ShowDialog();
                        if (warning.ret == 1)
                        {
                            Shutdown();
                        }
                    }
                }
                wnd.Show();
            }

            if (triggerEvent)
            {
                // Only a user-mode trigger run reaches this point, since system-mode trigger runs
                // returned earlier. Its userNotify flag kept the block above from showing the
                // window.
                wnd.Show();
            }

            // Check for updates
            Task.Run(() =>
            {
                // This task runs on a thread-pool thread. Every window change and every Shutdown
                // goes through Current.Dispatcher.Invoke, while ReturnCode and VM are written
                // directly from this thread.
                VM.CanOfflineVisible = VM.Configuration.HideStageOption ?  Visibility.Hidden : Visibility.Visible;

                // Check for device is present
                success = VM.CheckForDevice();
                // With no device, a headless or notification run exits with 107. An interactive
                // run just returns and leaves the window open.
                if (!success)
                {
                    InstallLogWriter.Log.WriteLine("Device not connected.");
                    if (userNotify || nonInteractive || silent)
                    {
                        ReturnCode = ExitCode.ERROR_DEVICE_NOT_CONNECTED;
                        Current.Dispatcher.Invoke(() =>
                        {
                            Shutdown();
                        });
                    }
                    return;
                }

                // Check for version
                if (triggerEvent || userNotify)
                {
                    // System stabilization, device needs some time to enumerate device driver after system restart
                    //  or wake.
                    if (triggerEvent)
                    {
                        // Trigger runs wait 30 seconds before reading versions, since the device
                        // may still be enumerating after a restart or wake.
                        Thread.Sleep(30000);
                    }

                    // Get the installed FW version
                    VM.LoadFirmwareDLLs();
                    // Trigger and notification runs read the installed and package versions here,
                    // and decide from VM.PackageVersionOutOfDate whether to go on.
                    VM.CheckFirmware(false);
                    VM.CheckPackageFirmware(true);
                    if (!VM.PackageVersionOutOfDate)
                    {
                        Global.Log.Verbose("Package version up-to-date");
                        InstallLogWriter.Log.WriteLine("Package version up-to-date");
                        // When the registry asks for it, an up-to-date trigger run removes the
                        // device watcher so later attaches no longer launch the installer.
                        if (triggerEvent && VM.WinRegistry.FlashDisableOnSuccess)
                        {
                            VM.WinRegistry.Reset();
                            InstallLogWriter.Log.WriteLine("Removing device watcher");
                            OnDemand.Remove(VM.Configuration.PackageName);
                        }
                        ReturnCode = ExitCode.ERROR_SUCCESS;
                        Current.Dispatcher.Invoke(() =>
                        {
                            Shutdown();
                        });
                        return;
                    }
                    else
                    {
                        Global.Log.Verbose("Package version out-of-date");
                        InstallLogWriter.Log.WriteLine("Package version up-out-of-date-date");
                    }
                }

                // Check the "capacity"
                success = VM.CheckUpdateCapacity();
                if (!success)
                {
                    // A headless or notification run exits with 109; an interactive run returns
                    // and leaves the window open.
                    InstallLogWriter.Log.WriteLine("The host PC can not update firmware.");
                    if (userNotify || nonInteractive || silent)
                    {
                        ReturnCode = ExitCode.ERROR_UPDATE_CAPACITY;
                        Current.Dispatcher.Invoke(() =>
                        {
                            Shutdown();
                        });
                    }
                    return;
                }

                // Apply FM0 Workaround
                success = VM.IsHookFM0Workaround();
                // The workaround runs synchronously on this task, with the progress bar shown
                // around it.
                if (success)
                {
                    Current.Dispatcher.Invoke(() =>
                    {
                        wnd.ProgressBarStatus.Visibility = Visibility.Visible;
                    });

                    VM.StartHookFM0Workaround();

                    Current.Dispatcher.Invoke(() =>
                    {
                        wnd.ProgressBarStatus.Visibility = Visibility.Hidden;
                    });
                }

                success = VM.LoadFirmwareDLLs();

                // This failure exits with 103 in every mode; the message box appears only in a
                // plain interactive run.
                if (!success)
                {
                    if (!silent && !nonInteractive && !userNotify)
                    {
                        Current.Dispatcher.Invoke(() => { MessageBox.Show(Strings.Error_LoadFirmware, "IXVEVO Firmware Installer", MessageBoxButton.OK, MessageBoxImage.Error); });
                    }
                    InstallLogWriter.Log.WriteLine("Error loading firmware DLLs");
                    ReturnCode = ExitCode.ERROR_LOADING_FIRMWARE_DLLS;
                    Current.Dispatcher.Invoke(() =>
                    {
                        Shutdown();
                    });
                    return;
                }

                Current.Dispatcher.Invoke(() =>
                {
                    // The table is refreshed once the DLLs are loaded, so its rows reflect them.
                    wnd.Table.Items.Refresh();
                });

                if (userNotify)
                {
                    InstallLogWriter.Log.WriteLine("Displaying user notification dialog");

                    // A notification run stops here and leaves the window open with the time
                    // estimate, so the install is driven from the window.
                    VM.ShowApproximateTime();

                    Current.Dispatcher.Invoke(() =>
                    {
                        wnd.Show();
                    });

                    return;
                }

                // Runs in every mode that gets this far, before the check, set-power and install
                // branches below.
                VM.CheckFirmware(autoLaunchAfterShutdownUpdate);

                // Clean up the shutdown install flag
                if (autoLaunchAfterShutdownUpdate)
                {
                    if ((VM.WinRegistry.UpdateFirmwareAutoShutdown & VM.WinRegistry.SHUTDOWN_UPDATE_BIT) ==
                        VM.WinRegistry.SHUTDOWN_UPDATE_BIT)
                    {
                        // The whole registry value is cleared, not just SHUTDOWN_UPDATE_BIT, and
                        // the scheduled task for the package is removed. As a result, the next run
                        // does not take the shutdown-update path again.
                        VM.WinRegistry.UpdateFirmwareAutoShutdown = 0;

                        success = OnDemand.RemoveSchedulerTask(VM.Configuration.PackageName, true);
                    }
                }

                if (check)
                {
                    // Check mode exits with 105 when VM.AnyOutOfDate is set and with 0 otherwise,
                    // without installing anything.
                    InstallLogWriter.Log.WriteLine("Checking firmware versions");
                    VM.SetAndVerifyPackageVersion(true);
                    if (VM.AnyOutOfDate)
                    {
                        InstallLogWriter.Log.WriteLine("Some firmware out-of-date");
                        ReturnCode = ExitCode.ERROR_FIRMWARE_OUT_OF_DATE;
                    }
                    else
                    {
                        InstallLogWriter.Log.WriteLine("Firmware up-to-date");
                    }
                    Current.Dispatcher.Invoke(() =>
                    {
                        Shutdown();
                    });
                    return;
                }

                if (setpower)
                {
                    InstallLogWriter.Log.WriteLine("Set Power Sensitivity");
                    // Out-of-date firmware is installed first. The code then waits 25 seconds and
                    // looks for the device and its versions again before changing the setting.
                    if (VM.PackageVersionOutOfDate)
                    {
                        InstallLogWriter.Log.WriteLine("Some firmware out-of-date");
                        success = VM.Install(false);
                        Thread.Sleep(25000);
                        success = VM.CheckForDevice();
                        VM.CheckFirmware(false);
                    }
                    if (!VM.Configuration.AllowedValue.Contains(powersensitivity))
                    {
                        Global.Log.Error(string.Format("Invalid value for set power sensitivity ({0}) ...", VM.Configuration.AllowedValue));
                        ReturnCode = ExitCode.ERROR_INVALID_PARAM;
                    }
                    else
                    {
                        foreach (FirmwareDisplay fw in VM.DisplayList)
                        {
                            // Version compares each component as a number, so an installed "1.2.0"
                            // is below a configured "1.10.0" and the run exits with 105 without
                            // setting power. Version.Parse throws on text that is not a version.
                            if (fw.DisplayName == VM.Configuration.DMCDisplayName && Version.Parse(fw.InstalledVersion) < Version.Parse(VM.Configuration.DMCVersion))
                            {
                                //
                                // check target version, if target version is older than config version, return error.
                                Global.Log.Error("Some firmware out-of-date");
                                ReturnCode = ExitCode.ERROR_FIRMWARE_OUT_OF_DATE;
                                break;
                            }
                        }
                        // The setting is attempted only when the version loop passed; a failure
                        // gives 111.
                        if (ReturnCode != ExitCode.ERROR_FIRMWARE_OUT_OF_DATE && !VM.SetPowerSensitivity(powersensitivity))
                        {
                            ReturnCode = ExitCode.ERROR_SET_POWER_FAILED;
                        }
                    }


                    Current.Dispatcher.Invoke(() =>
                    {
                        Shutdown();
                    });
                    return;
                }

                if (nonInteractive || silent)
                {
                    // A headless run exits with 104 when VM.CanInstallAll is false, without
                    // installing.
                    if (!VM.CanInstallAll) {
                        InstallLogWriter.Log.WriteLine("Cannot install");
                        ReturnCode = ExitCode.ERROR_CANNOT_INSTALL;
                        Current.Dispatcher.Invoke(() =>
                        {
                            Shutdown();
                        });
                        return;
                    }
                    else
                    {
                        Current.Dispatcher.Invoke(() =>
                        {
                            wnd.ProgressBarStatus.Visibility = Visibility.Visible;
                        });

                        // The exit code is 0 or 101 depending only on VM.Install.
                        success = VM.Install(false);
                        ReturnCode = success ? ExitCode.ERROR_SUCCESS : ExitCode.ERROR_INSTALL_FAILED;

                        Current.Dispatcher.Invoke(() =>
                        {
                            wnd.ProgressBarStatus.Visibility = Visibility.Hidden;
                        });

                        // After a headless install, VM.SetUpdateShutDown is called with the -as
                        // flag when RemainUserToShutDownUpdate is set.
                        if (VM.RemainUserToShutDownUpdate)
                        {
                            VM.SetUpdateShutDown(autoShutdown);

                        }
                        Current.Dispatcher.Invoke(() =>
                        {
                            Shutdown();
                        });
                    }
                }
            });
        }

        // Have a global mutex for checking if the program is running or not
        private static Mutex AppRunningMutex = new Mutex(true, "Global\\{db5aadcc-6c8b-4931-8ab3-507cfec4c277}");

        /// <summary>
        /// Sets the process exit code from ReturnCode. For every code except 106 and 110, it also
        /// logs the code, stores it through WinRegistryWithSerial, disposes the mutex and calls
        /// Environment.Exit, which ends the process with that code. Any exception in these steps is
        /// swallowed.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            e.ApplicationExitCode = (int)ReturnCode;
            if (ReturnCode != ExitCode.ERROR_ALREADY_RUNING && ReturnCode != ExitCode.ERROR_INVALID_PARAM)
            {
                InstallLogWriter.Log.WriteLine("Application Exiting. Return code: {0}", e.ApplicationExitCode);
                try
                {
                    if (VM != null)
                        VM.WinRegistryWithSerial.ErrorCode = (int)ReturnCode;
                    AppRunningMutex.Dispose();
                    System.Windows.Application.Current.Shutdown();
                    Environment.Exit((int)ReturnCode);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
