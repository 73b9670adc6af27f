/*
 * Exposes the texts of the IXVEVO.Strings resources as static properties. Each property looks up
 * its own name on every read through one shared ResourceManager. GetString follows the current UI
 * culture and falls back to the neutral resources. A name absent from them yields null.
 */
using System.Resources;

namespace IXVEVO
{
    /// <summary>
    /// The texts of Strings.resx.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// The base name must match the embedded resource name, namespace plus file name, or
        /// lookups throw MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager Resources = new ResourceManager("IXVEVO.Strings", typeof(Strings).Assembly);

        public static string Warning_GenericMessage { get { return Resources.GetString("Warning_GenericMessage"); } }
        public static string Warning_Message_Display_Shutdown_Update { get { return Resources.GetString("Warning_Message_Display_Shutdown_Update"); } }
        public static string Warning_Title_Peripheral { get { return Resources.GetString("Warning_Title_Peripheral"); } }
        public static string Error_Configuration { get { return Resources.GetString("Error_Configuration"); } }
        public static string Error_LoadFirmware { get { return Resources.GetString("Error_LoadFirmware"); } }
        /// <summary>
        /// MainViewModel.ShowApproximateTime uses this as a format string, with the summed minutes
        /// as its only argument.
        /// </summary>
        public static string Notify_ApproximateTime { get { return Resources.GetString("Notify_ApproximateTime"); } }
        public static string Title { get { return Resources.GetString("Title"); } }
        public static string Column_Name { get { return Resources.GetString("Column_Name"); } }
        public static string Column_Installed { get { return Resources.GetString("Column_Installed"); } }
        public static string Column_Package { get { return Resources.GetString("Column_Package"); } }
        public static string Button_Continue { get { return Resources.GetString("Button_Continue"); } }
        public static string Button_Cancel { get { return Resources.GetString("Button_Cancel"); } }
        /// <summary>
        /// The main window shows this in an error box when Install returns false.
        /// </summary>
        public static string Error_Install { get { return Resources.GetString("Error_Install"); } }
        /// <summary>
        /// Shown after a successful stage, with Warning_Title_Peripheral as the dialog title and
        /// the project name alongside.
        /// </summary>
        public static string Question_ShutdownUpdate { get { return Resources.GetString("Question_ShutdownUpdate"); } }
        public static string Radio_UpdateNow { get { return Resources.GetString("Radio_UpdateNow"); } }
        public static string Radio_UpdateOffline { get { return Resources.GetString("Radio_UpdateOffline"); } }
        public static string Button_Install { get { return Resources.GetString("Button_Install"); } }
        public static string Button_Later { get { return Resources.GetString("Button_Later"); } }
        public static string Button_Close { get { return Resources.GetString("Button_Close"); } }
    }
}
