/*
 * Holds one run's installer state and steps, and serves as the main window's data context. The
 * steps go in order: LoadConfiguration, then CheckForDevice, which points WinRegistryWithSerial at
 * the dock's key. After that come LoadFirmwareDLLs, CheckFirmware, and then Install or
 * SetUpdateShutDown. The later steps read Configuration and DisplayList, so they depend on the
 * earlier ones having succeeded. Version checks set PackageVersionOutOfDate and CanInstallAll,
 * whose change notifications update the UI. Other members query the PC's power, battery, chassis
 * and recent power events, or run the FM0 workaround.
 */
using com.hp.siam.provider.sample.models;
using FirmwareInstaller;
using IXVEVO.FirmwareInstaller;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Forms = System.Windows.Forms;

namespace IXVEVO
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Visibility canOfflineVisible;
        private bool canInstallAll;
        private string approximateTime;

        public MainViewModel()
        {
            // Both start as the same base-key instance. CheckForDevice replaces only
            // WinRegistryWithSerial, so WinRegistry keeps pointing at the base key.
            WinRegistry = new WinRegistry();
            WinRegistryWithSerial = WinRegistry;
        }

        public Configuration Configuration { get; private set; }
        public WinRegistry WinRegistry { get; private set; }
        // The dock's own key, named by its serial number; the base key until a dock is found.
        public WinRegistry WinRegistryWithSerial { get; private set; }
        public List<FirmwareDisplay> DisplayList { get; } = new List<FirmwareDisplay>();

        public bool Force { get; set; }
        public bool Radio_UpdateOffline { get; set; }
        public bool FactoryModeInstall { get; set; }
        public bool PackageVersionOutOfDate { get; private set; }
        public bool AnyOutOfDate { get { return PackageVersionOutOfDate; } }
        /// <summary>
        /// Install sets this when at least one piece was staged successfully, and the window then
        /// offers the update at shutdown.
        /// </summary>
        public bool RemainUserToShutDownUpdate { get; private set; }

        public Visibility CanOfflineVisible
        {
            get { return canOfflineVisible; }
            set { canOfflineVisible = value; Notify(); }
        }

        public bool CanInstallAll
        {
            get { return canInstallAll; }
            private set { canInstallAll = value; Notify(); }
        }

        public string ApproximateTime
        {
            get { return approximateTime; }
            private set { approximateTime = value; Notify(); }
        }

        /// <summary>
        /// CallerMemberName supplies the property name, so each setter that calls Notify() raises
        /// PropertyChanged for itself.
        /// </summary>
        private void Notify([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public bool LoadConfiguration(string configPath, bool autoLaunchAfterShutdownUpdate)
        {
            // An empty configPath means HPFIConfig.xml beside the exe. Otherwise environment
            // variables are expanded, so a path such as %ProgramData%\pkg\HPFIConfig.xml works.
            string path = configPath.Length == 0
                ? Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Configuration.FileName)
                : Environment.ExpandEnvironmentVariables(configPath);
            // This writes to the install log, so InstallLogWriter.InitializeLog must have run
            // first, or Log is still null.
            InstallLogWriter.Log.WriteLine(string.Format("Configuration: {0}{1}", path, autoLaunchAfterShutdownUpdate ? " (after shutdown update)" : ""));
            // Configuration is replaced even with null, so a failed load also clears one loaded
            // earlier.
            Configuration = Configuration.Load(path);
            return Configuration != null;
        }

        /// <summary>
        /// Finds a connected dock among the USB devices by the configured VID/PID pairs.
        /// </summary>
        public bool CheckForDevice()
        {
            // Every USB PnP entity is queried once, and each configured VID/PID pair is then
            // matched against this list.
            List<USBDeviceInfo> devices = new List<USBDeviceInfo>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "SELECT DeviceID, PNPDeviceID, Description FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB%'"))
            {
                foreach (ManagementBaseObject device in searcher.Get())
                {
                    devices.Add(new USBDeviceInfo((string)device["DeviceID"], (string)device["PNPDeviceID"], (string)device["Description"]));
                }
            }
            // Pairs are tried in configuration order, with DeviceVID[i] going with DevicePID[i],
            // and the first pair whose device is connected wins.
            for (int i = 0; i < Configuration.DeviceVID.Count; i++)
            {
                // For example, VID 03F0 and PID 1234 give "VID_03F0&PID_1234", which can match
                // anywhere in the PNP device ID, ignoring case.
                string id = string.Format("VID_{0}&PID_{1}", Configuration.DeviceVID[i], Configuration.DevicePID[i]);
                USBDeviceInfo dock = devices.FirstOrDefault(d => d.PnpDeviceID != null && d.PnpDeviceID.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0);
                if (dock != null)
                {
                    InstallLogWriter.Log.WriteLine(string.Format("Device found: {0} ({1})", dock.Description, dock.PnpDeviceID));
                    // The last backslash segment of the PNP device ID is used as the serial, so
                    // USB\VID_03F0&PID_1234\5CG123 gives the subkey 5CG123.
                    WinRegistryWithSerial = new WinRegistry(dock.PnpDeviceID.Substring(dock.PnpDeviceID.LastIndexOf('\\') + 1));
                    return true;
                }
            }
            // With no match, WinRegistryWithSerial keeps its previous key.
            return false;
        }

        /// <summary>
        /// Creates each configured piece's firmware implementation, once; false when a DLL cannot be loaded.
        /// </summary>
        public bool LoadFirmwareDLLs()
        {
            // DisplayList is filled only after every DLL has loaded, so a non-empty list means an
            // earlier call succeeded and nothing is loaded again.
            if (DisplayList.Count > 0)
            {
                return true;
            }
            // Rows are collected separately and added at the end. A DLL that fails therefore
            // leaves DisplayList empty, and a later call retries every entry.
            List<FirmwareDisplay> rows = new List<FirmwareDisplay>();
            foreach (FirmwareEntry entry in Configuration.Firmware)
            {
                try
                {
                    Assembly dll = Assembly.LoadFrom(Path.Combine(Configuration.PackagePath, entry.Dll));
                    // First throws when the assembly has no concrete IFirmware type, and the catch
                    // reports that as a DLL that cannot be loaded. When there are several, the
                    // first in GetTypes order is used.
                    Type type = dll.GetTypes().First(t => typeof(IFirmware).IsAssignableFrom(t) && !t.IsAbstract);
                    // CreateInstance needs a public parameterless constructor; without one it
                    // throws into the same catch.
                    rows.Add(new FirmwareDisplay(entry, (IFirmware)Activator.CreateInstance(type)));
                }
                catch (Exception e)
                {
                    Global.LogException(e);
                    InstallLogWriter.Log.Error("Cannot load firmware DLL " + entry.Dll);
                    return false;
                }
            }
            DisplayList.AddRange(rows);
            return true;
        }

        /// <summary>
        /// Reads the installed versions from the dock, then compares them with the package.
        /// </summary>
        public bool CheckFirmware(bool log)
        {
            foreach (FirmwareDisplay fw in DisplayList)
            {
                try
                {
                    fw.InstalledVersion = fw.Firmware.ReadVersion(fw.DisplayName);
                }
                catch (Exception e)
                {
                    Global.LogException(e);
                    // FirmwareDisplay treats a null version as out of date, so a piece whose read
                    // throws is selected by Install.
                    fw.InstalledVersion = null;
                }
            }
            return CheckPackageFirmware(log);
        }

        /// <summary>
        /// True when every piece is up to date; with log, writes each piece's versions to the install log.
        /// </summary>
        public bool CheckPackageFirmware(bool log)
        {
            if (log)
            {
                DisplayList.ForEach(fw => InstallLogWriter.Log.WriteLine(fw.ToString()));
            }
            // On an empty list Any gives false and All gives true, so with no pieces the package
            // counts as up to date and installable.
            PackageVersionOutOfDate = DisplayList.Any(fw => fw.OutOfDate);
            // CanInstall is false for a piece newer than the package unless Force is set, so one
            // such piece clears CanInstallAll.
            CanInstallAll = DisplayList.All(fw => fw.CanInstall(Force));
            return !PackageVersionOutOfDate;
        }

        /// <summary>
        /// Writes each piece's versions to the check log (-c).
        /// </summary>
        public bool SetAndVerifyPackageVersion(bool log)
        {
            // The check log is always written here, while log controls only the copy that
            // CheckPackageFirmware writes to the install log.
            DisplayList.ForEach(fw => CheckVersionLogWriter.Log.WriteLine(fw.ToString()));
            return CheckPackageFirmware(log);
        }

        /// <summary>
        /// Flashes every out-of-date piece (every piece with Force), or stages it for an offline or factory install;
        /// with recheck the versions are read again afterwards.
        /// </summary>
        public bool Install(bool recheck)
        {
            bool success = true;
            // Offline and factory installs both stage the image instead of flashing it.
            bool stage = Radio_UpdateOffline || FactoryModeInstall;
            RemainUserToShutDownUpdate = false;
            // Force selects every piece, even up-to-date or newer ones. Otherwise only OutOfDate
            // pieces are selected, such as installed 1.2 against package 1.3.
            foreach (FirmwareDisplay fw in DisplayList.Where(fw => Force || fw.OutOfDate))
            {
                string image = Path.Combine(Configuration.PackagePath, fw.Entry.Image);
                InstallLogWriter.Log.WriteLine(string.Format("{0} {1}: {2}", stage ? "Staging" : "Flashing", fw.DisplayName, image));
                bool done;
                try
                {
                    // An exception from a firmware DLL fails only that piece, and the loop goes on
                    // with the next one.
                    done = stage ? fw.Firmware.Stage(fw.DisplayName, image) : fw.Firmware.Flash(fw.DisplayName, image);
                }
                catch (Exception e)
                {
                    Global.LogException(e);
                    done = false;
                }
                if (!done)
                {
                    InstallLogWriter.Log.Error("Failed to install " + fw.DisplayName);
                }
                // success stays true only if every selected piece succeeded, and an empty
                // selection returns true.
                success &= done;
                // Only a successful stage sets this, and once true it stays true for the rest of
                // the loop.
                RemainUserToShutDownUpdate |= done && stage;
            }
            if (recheck)
            {
                // Reading the versions again refreshes InstalledVersion, OutOfDate and
                // CanInstallAll; the result of the check is not used here.
                CheckFirmware(true);
            }
            return success;
        }

        /// <summary>
        /// Sets the update at shutdown and the task that confirms it at the next start; autoShutdown shuts the PC down now.
        /// </summary>
        public bool SetUpdateShutDown(bool autoShutdown)
        {
            // This gives 1 without autoShutdown and 1 | 2 = 3 with it, and writes to the base key,
            // not the dock's key.
            WinRegistry.UpdateFirmwareAutoShutdown = WinRegistry.SHUTDOWN_UPDATE_BIT | (autoShutdown ? WinRegistry.SILENT_UPDATE_BIT : 0);
            // The method's result reflects only the scheduled task; the registry write reports
            // nothing.
            bool success = OnDemand.AddSchedulerTask(Configuration.PackageName);
            InstallLogWriter.Log.WriteLine("Update at shutdown set");
            if (autoShutdown)
            {
                InstallLogWriter.Log.WriteLine("Shutting down");
                // shutdown /s /t 0 starts an immediate power-off, and this method does not wait
                // for it.
                Process.Start(new ProcessStartInfo("shutdown.exe", "/s /t 0") { UseShellExecute = false, CreateNoWindow = true });
            }
            return success;
        }

        public bool SetPowerSensitivity(string value)
        {
            // The DMC row is found by exact display-name match, so with no such row, or before
            // LoadFirmwareDLLs, the result is false.
            FirmwareDisplay dmc = DisplayList.FirstOrDefault(fw => fw.DisplayName == Configuration.DMCDisplayName);
            try
            {
                return dmc != null && dmc.Firmware.SetPowerSensitivity(value);
            }
            catch (Exception e)
            {
                Global.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// The PC can update now: on AC power, or its battery is neither low nor critical.
        /// </summary>
        public bool CheckUpdateCapacity()
        {
            // On AC power the battery is not checked. On battery, a Low or Critical flag blocks
            // the update, while a status of only High or Charging passes.
            return !IsRunningOnBattery() ||
                (GetBatteryChargeStatus() & (Forms.BatteryChargeStatus.Low | Forms.BatteryChargeStatus.Critical)) == 0;
        }

        public bool IsRunningOnBattery()
        {
            return Forms.SystemInformation.PowerStatus.PowerLineStatus == Forms.PowerLineStatus.Offline;
        }

        public Forms.BatteryChargeStatus GetBatteryChargeStatus()
        {
            return Forms.SystemInformation.PowerStatus.BatteryChargeStatus;
        }

        public bool IsNoBatteryOnSystem()
        {
            return (GetBatteryChargeStatus() & Forms.BatteryChargeStatus.NoSystemBattery) != 0;
        }

        // The first SMBIOS chassis type of the PC (3 desktop, 9 laptop, 10 notebook...).
        public int GetCurrentChassisType()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure"))
            {
                foreach (ManagementBaseObject enclosure in searcher.Get())
                {
                    // Only the first enclosure's first chassis type is used, returned from inside
                    // the loop.
                    return ((ushort[])enclosure["ChassisTypes"])[0];
                }
            }
            // Returns 0 when WMI returns no enclosure.
            return 0;
        }

        public bool IsHookFM0Workaround()
        {
            // An empty or absent FM0Workaround element means no workaround is run.
            return !string.IsNullOrEmpty(Configuration.FM0Workaround);
        }

        public void StartHookFM0Workaround()
        {
            InstallLogWriter.Log.WriteLine("Running FM0 workaround " + Configuration.FM0Workaround);
            try
            {
                // The path is relative to the package folder, and the call blocks until that
                // program exits. A failure to start it is only logged, so the caller carries on.
                using (Process process = Process.Start(Path.Combine(Configuration.PackagePath, Configuration.FM0Workaround)))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                Global.LogException(e);
            }
        }

        public void ShowApproximateTime()
        {
            // Sums Minutes over the out-of-date pieces only, e.g. 5 + 12 = 17, and passes that
            // total as the format argument. Setting the property notifies the UI.
            ApproximateTime = string.Format(Strings.Notify_ApproximateTime,
                DisplayList.Where(fw => fw.OutOfDate).Sum(fw => fw.Entry.Minutes));
        }

        // Kernel-Power 109: shutdown transition; 42: entering sleep or hibernation.
        public bool ReadKernelPowerEventLog()
        {
            return FindSystemEvent("Microsoft-Windows-Kernel-Power", 109, 42);
        }

        // Power-Troubleshooter 1: the PC returned from a low power state (hibernation).
        public bool ReadPowerTroubleshooterEventLog()
        {
            return FindSystemEvent("Microsoft-Windows-Power-Troubleshooter", 1);
        }

        // The update at shutdown is confirmed at the next start or wake, so only entries of the last day count.
        private static bool FindSystemEvent(string source, params long[] ids)
        {
            // Entries are walked from the newest backwards, and the loop stops at the first entry
            // older than one day.
            DateTime since = DateTime.Now.AddDays(-1);
            using (EventLog log = new EventLog("System"))
            {
                for (int i = log.Entries.Count - 1; i >= 0 && log.Entries[i].TimeGenerated >= since; i--)
                {
                    // The source name must match exactly and InstanceId must equal one of the
                    // given IDs.
                    if (log.Entries[i].Source == source && ids.Contains(log.Entries[i].InstanceId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
