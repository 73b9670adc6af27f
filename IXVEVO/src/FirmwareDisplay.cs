using FirmwareInstaller;
using IXVEVO.FirmwareInstaller;
using System;
using System.ComponentModel;

namespace IXVEVO
{
    /// <summary>
    /// A row of the firmware table: one firmware piece of the package.
    /// </summary>
    public class FirmwareDisplay : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string installedVersion;

        public FirmwareDisplay(FirmwareEntry entry, IFirmware firmware)
        {
            Entry = entry;
            Firmware = firmware;
        }

        public FirmwareEntry Entry { get; private set; }
        public IFirmware Firmware { get; private set; }
        public string DisplayName { get { return Entry.DisplayName; } }
        public string PackageVersion { get { return Entry.Version; } }
        public string InstalledVersion
        {
            get { return installedVersion; }
            set
            {
                installedVersion = value;
                // Raised so that a bound table cell refreshes after the versions are read from the
                // dock.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstalledVersion)));
            }
        }

        // An unreadable installed version counts as out of date.
        public bool OutOfDate { get { return CompareToPackage() < 0; } }

        // Without force a piece newer than the package is not downgraded.
        public bool CanInstall(bool force)
        {
            return force || CompareToPackage() <= 0;
        }

        public override string ToString()
        {
            return string.Format("{0}: installed {1}, package {2}{3}", DisplayName, InstalledVersion, PackageVersion, OutOfDate ? ", out of date" : "");
        }

        private int CompareToPackage()
        {
            Version installed;
            // Version.Parse throws on a malformed package version, while an unreadable installed
            // version gives -1. Example: installed 1.2.10 against package 1.2.9 gives 1, so the
            // row is not out of date and can install only with force.
            return Version.TryParse(InstalledVersion, out installed) ? installed.CompareTo(Version.Parse(PackageVersion)) : -1;
        }
    }
}
