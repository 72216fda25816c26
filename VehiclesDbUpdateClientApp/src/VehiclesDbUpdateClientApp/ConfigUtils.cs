using System;
using System.Configuration;
using System.IO;

namespace VehiclesDbUpdateClientApp {
    /// <summary>
    /// Reads and writes appSettings in the executable's config and keeps backup copies of that
    /// file.
    /// </summary>
    class ConfigUtils {
        /// <summary>
        /// Get the app setting value from the configuration
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="key">The app setting name.</param>
        /// <param name="defaultValue">Set the value for the app setting name if the setting does not exist.</param>
        /// <returns>A string of the app setting value</returns>
        public static string GetAppSetting(Configuration config, string key, string defaultValue) {
            if (config.AppSettings.Settings[key] == null) {
                config.AppSettings.Settings.Add(key, defaultValue);
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");
            }
            return config.AppSettings.Settings[key].Value;
        }
        /// <summary>
        /// Get the app setting value from the configuration
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="key">The key.</param>
        /// <returns>string</returns>
        public static string GetAppSetting(Configuration config, string key) {
            // A missing key is stored and returned as an empty string.
            return ConfigUtils.GetAppSetting(config, key, "");
        }
        /// <summary>
        /// Sets the application setting.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public static void SetAppSetting(Configuration config, string key, string value) {
            // Add for a new key, overwrite for an existing one; each call saves and refreshes, so
            // several calls mean several writes.
            if (config.AppSettings.Settings[key] == null) {
                config.AppSettings.Settings.Add(key, value);
            }
            else {
                config.AppSettings.Settings[key].Value = value;
            }
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Gets the name of the copy file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        private static string GetCopyFileName(string fileName) {
            int count = 1;

            // Figure out if we even have a name and where we should copy to
            string folder = Path.GetDirectoryName(fileName);
            string nameOnly = Path.GetFileNameWithoutExtension(fileName);
            string extOnly = Path.GetExtension(fileName);

            // We need to copy until we have a path that doesn't exist.
            while (File.Exists(fileName)) {
                count++;

                // Format: file.txt becomes file (2).txt so the next might
                // be file (3).txt ... file (4).txt
                string newFileName = string.Format("{0} ({1}){2}", nameOnly, count, extOnly);

                // Update the path for the check to see if we are done.
                fileName = System.IO.Path.Combine(folder, newFileName);                
            }

            return fileName;
        }
        

        /// <summary>
        /// Configs the backup.
        /// </summary>
        public static void ConfigBackup() {
            string configFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VehiclesDbUpdateClientApp.exe.config");
            string backupConfigFile = configFile + ".bak";
            string backupFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config_backups");
            string backupConfigFileCopy = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config_backups", "VehiclesDbUpdateClientApp.exe.config");

            // The folder must exist before GetCopyFileName probes it and the copy is written.
            if (!Directory.Exists(backupFolder)) {
                Directory.CreateDirectory(backupFolder);
            }
            // When the config file is absent nothing is copied and no error is raised.
            if (File.Exists(configFile)) {
                // copy config file into .bak file
                File.Copy(configFile, backupConfigFile, true);
                // create a copy config file with a counter appended
                backupConfigFileCopy = GetCopyFileName(backupConfigFileCopy);
                File.Copy(configFile, backupConfigFileCopy, true);
            }
        }
    }
}
