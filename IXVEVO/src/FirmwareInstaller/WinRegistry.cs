/*
 * Reads and writes the installer's settings and state as registry values, opening or creating the
 * key once in the constructor. When that open fails the key stays null: IsOpened is false and
 * LastError holds the message. Getters then return 0, false or null, and setters and Reset do
 * nothing. Integers are stored as DWORD values.
 */
using System;
using Microsoft.Win32;

namespace IXVEVO.FirmwareInstaller
{
    /// <summary>
    /// The installer's settings and state under HKLM\SOFTWARE\HP\IXVEVO, or under its subkey for one dock's serial number.
    /// </summary>
    public class WinRegistry
    {
        public const string KeyPath = @"SOFTWARE\HP\IXVEVO";

        /// <summary>
        /// These are bit flags combined into UpdateFirmwareAutoShutdown, so 1 | 2 = 3 means both
        /// bits are set.
        /// </summary>
        public readonly int SHUTDOWN_UPDATE_BIT = 1;
        public readonly int SILENT_UPDATE_BIT = 2;

        private readonly RegistryKey key;

        public WinRegistry(string serialNumber = null)
        {
            try
            {
                // For serial ABC123 the key becomes SOFTWARE\HP\IXVEVO\ABC123.
                string path = string.IsNullOrEmpty(serialNumber) ? KeyPath : KeyPath + "\\" + serialNumber;
                // CreateSubKey opens the key if it exists and creates it otherwise, with write
                // access; any failure, for instance lacking permission to write under HKLM, lands
                // in the catch.
                key = Registry.LocalMachine.CreateSubKey(path);
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
        }

        public bool IsOpened { get { return key != null; } }
        public string LastError { get; private set; }

        public string LogFileLocation { get { return key?.GetValue("LogFileLocation") as string; } }
        public bool Force { get { return GetInt("Force") != 0; } }
        public bool FlashDisableOnSuccess { get { return GetInt("FlashDisableOnSuccess") != 0; } }

        public int UpdateFirmwareAutoShutdown
        {
            get { return GetInt("UpdateFirmwareAutoShutdown"); }
            set { SetInt("UpdateFirmwareAutoShutdown", value); }
        }

        public int ErrorCode
        {
            get { return GetInt("ErrorCode"); }
            set { SetInt("ErrorCode", value); }
        }

        /// <summary>
        /// Clears the key's values.
        /// </summary>
        public void Reset()
        {
            if (key == null)
            {
                return;
            }
            foreach (string name in key.GetValueNames())
            {
                // This deletes only this key's values, not its subkeys, so Reset on the base key
                // keeps the per-dock serial subkeys.
                key.DeleteValue(name);
            }
        }

        private int GetInt(string name)
        {
            // A missing value reads as the default 0. When the key is null, GetValue is skipped
            // and Convert.ToInt32(null) gives 0.
            return Convert.ToInt32(key?.GetValue(name, 0));
        }

        private void SetInt(string name, int value)
        {
            key?.SetValue(name, value, RegistryValueKind.DWord);
        }
    }
}
