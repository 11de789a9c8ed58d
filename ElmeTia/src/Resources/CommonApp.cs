/*
 * Each path is rebuilt on every read under the user's roaming application-data folder. The log and
 * database paths go through ApplicationDataFolder, so reading either one creates the ElmeTia
 * folder if it is missing.
 */
using System;
using System.IO;

namespace ElmeTia.Resources
{
    /// <summary>
    /// The program's version and its per-user files.
    /// </summary>
    public static class CommonApp
    {
        public static string VersionStr => typeof(CommonApp).Assembly.GetName().Version.ToString();

        public static string ApplicationDataFolder
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElmeTia");
                // Does nothing if the folder already exists.
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string ApplicationLogPath => Path.Combine(ApplicationDataFolder, "ElmeTia.log");

        public static string ApplicationDatabasePath => Path.Combine(ApplicationDataFolder, "ElmeTia.db");
    }
}
