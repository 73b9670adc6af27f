using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace IXVEVO.FirmwareInstaller
{
    /// <summary>
    /// The package's HPFIConfig.xml.
    /// </summary>
    [XmlRoot("HPFIConfig")]
    public class Configuration
    {
        public const string FileName = "HPFIConfig.xml";

        public string PackageName { get; set; }
        public string ProjectName { get; set; }
        /// <summary>
        /// DeviceVID[i] pairs with DevicePID[i], so both lists must be in the same order, and
        /// DevicePID must be at least as long as DeviceVID.
        /// </summary>
        [XmlElement("DeviceVID")]
        public List<string> DeviceVID { get; set; } = new List<string>();
        [XmlElement("DevicePID")]
        public List<string> DevicePID { get; set; } = new List<string>();
        public bool ForceAllowed { get; set; }
        public bool HideStageOption { get; set; }
        public bool PopupAllowed { get; set; }
        public string PopupMessage { get; set; }
        public bool DetectPlatformForUpdateMode { get; set; }
        public bool AllowedFirmwareUpdateMode { get; set; }
        // Power-button sensitivity values (ms) that -p accepts, and the DMC firmware that can set it.
        public string AllowedValue { get; set; }
        public string DMCDisplayName { get; set; }
        public string DMCVersion { get; set; }
        // Program run before flashing when the package needs the FM0 hook workaround.
        public string FM0Workaround { get; set; }
        [XmlElement("Firmware")]
        public List<FirmwareEntry> Firmware { get; set; } = new List<FirmwareEntry>();

        // Folder of the package: firmware DLLs, images and the workaround are relative to it.
        [XmlIgnore]
        public string PackagePath { get; private set; }

        /// <summary>
        /// Reads the configuration; null when the file is missing or unreadable.
        /// </summary>
        public static Configuration Load(string path)
        {
            // Any failure, including malformed XML, is logged and returned as null, so callers
            // test for null instead of catching.
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    Configuration configuration = (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);
                    // Set here because it is not part of the XML. The full path is taken first so
                    // that a relative path still gives an absolute folder.
                    configuration.PackagePath = Path.GetDirectoryName(Path.GetFullPath(path));
                    return configuration;
                }
            }
            catch (Exception e)
            {
                Global.LogException(e);
                return null;
            }
        }
    }

    public class FirmwareEntry
    {
        public string DisplayName { get; set; }
        public string Dll { get; set; }
        public string Image { get; set; }
        public string Version { get; set; }
        // Minutes the update of this piece takes.
        public int Minutes { get; set; }
    }
}
