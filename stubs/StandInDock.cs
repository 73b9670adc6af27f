// STAND-IN: takes the place of the dock maker's firmware DLLs, which are not part of this project.
// It implements IFirmware against a stand-in dock: the folder "dock" beside this DLL, holding for each piece
// "<piece>.version" (the installed version) and "<piece>.staged" (a staged image, applied the next time
// this DLL is loaded), and "power.txt" (the power-button sensitivity). Its images are text files holding their version.
using FirmwareInstaller;
using System;
using System.IO;

namespace StandInFirmware
{
    public class StandInDock : IFirmware
    {
        private readonly string folder = Path.Combine(Path.GetDirectoryName(typeof(StandInDock).Assembly.Location), "dock");

        public StandInDock()
        {
            Directory.CreateDirectory(folder);
            foreach (string staged in Directory.GetFiles(folder, "*.staged"))
            {
                File.Copy(staged, Path.ChangeExtension(staged, ".version"), true);
                File.Delete(staged);
            }
        }

        public string ReadVersion(string piece)
        {
            string file = Path.Combine(folder, piece + ".version");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        public bool Flash(string piece, string imagePath)
        {
            return Write(piece + ".version", imagePath);
        }

        public bool Stage(string piece, string imagePath)
        {
            return Write(piece + ".staged", imagePath);
        }

        public bool SetPowerSensitivity(string value)
        {
            int milliseconds;
            if (!int.TryParse(value, out milliseconds) || milliseconds < 0)
            {
                return false;
            }
            File.WriteAllText(Path.Combine(folder, "power.txt"), value);
            return true;
        }

        private bool Write(string file, string imagePath)
        {
            Version version;
            if (!File.Exists(imagePath) || !Version.TryParse(File.ReadAllText(imagePath).Trim(), out version))
            {
                return false;
            }
            File.WriteAllText(Path.Combine(folder, file), version.ToString());
            return true;
        }
    }
}
