namespace FirmwareInstaller
{
    /// <summary>
    /// Implemented by each firmware DLL of a package; piece is the firmware's display name in the configuration.
    /// </summary>
    public interface IFirmware
    {
        // The version installed on the dock, or null when it cannot be read.
        string ReadVersion(string piece);

        /// <summary>
        /// Writes the image at once. Returning false or throwing counts as a failed install.
        /// </summary>
        bool Flash(string piece, string imagePath);

        // Puts the image on the dock, which applies it when it is next disconnected or restarted.
        bool Stage(string piece, string imagePath);

        /// <summary>
        /// Only called on the DMC piece's implementation.
        /// </summary>
        bool SetPowerSensitivity(string value);
    }
}
