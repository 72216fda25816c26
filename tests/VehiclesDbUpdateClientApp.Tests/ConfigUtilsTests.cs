/*
 * Tests the app-settings helpers and the config backup against the test host's own exe
 * configuration file on disk. The first test reads values back through a newly opened
 * configuration, so only what reached the file counts, and it removes its keys in finally so later
 * runs find them missing again; the second deletes earlier backups first.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace VehiclesDbUpdateClientApp.Tests
{
    public class ConfigUtilsTests
    {
        /// <summary>
        /// Opens the configuration anew from disk on each call, so it sees what the helpers saved
        /// and not the caller's in-memory Configuration; an absent key gives null.
        /// </summary>
        private static string Stored(string key)
        {
            KeyValueConfigurationElement setting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[key];
            return setting == null ? null : setting.Value;
        }

        [Fact]
        public void GetAppSettingStoresAMissingKeyAndSetAppSettingOverwrites()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            try
            {
                // The test config already holds 7 for this key, so the default 1 is not taken.
                Assert.Equal("7", ConfigUtils.GetAppSetting(config, "updateInstallationDayInterval", "1"));
                Assert.Equal("1", ConfigUtils.GetAppSetting(config, "provaChiave", "1"));
                Assert.Equal("1", Stored("provaChiave"));
                Assert.Equal("", ConfigUtils.GetAppSetting(config, "provaChiaveVuota"));
                Assert.Equal("", Stored("provaChiaveVuota"));

                ConfigUtils.SetAppSetting(config, "provaChiave", "2");
                Assert.Equal("2", Stored("provaChiave"));
            }
            finally
            {
                config.AppSettings.Settings.Remove("provaChiave");
                config.AppSettings.Settings.Remove("provaChiaveVuota");
                config.Save();
            }
        }

        [Fact]
        public void ConfigBackupWritesTheBakAndANumberedCopyEachTime()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string backups = Path.Combine(baseDirectory, "config_backups");
            if (Directory.Exists(backups))
                Directory.Delete(backups, true);
            string configFile = Path.Combine(baseDirectory, "VehiclesDbUpdateClientApp.exe.config");
            File.Delete(configFile + ".bak");

            ConfigUtils.ConfigBackup();
            ConfigUtils.ConfigBackup();
            ConfigUtils.ConfigBackup();

            Assert.Equal(File.ReadAllText(configFile), File.ReadAllText(configFile + ".bak"));
            // Ordinal order puts the numbered copies first, because the space before "(" sorts
            // below the dot; three calls leave one plain-named copy and copies numbered 2 and 3.
            Assert.Equal(new[] { "VehiclesDbUpdateClientApp.exe (2).config", "VehiclesDbUpdateClientApp.exe (3).config", "VehiclesDbUpdateClientApp.exe.config" },
                Directory.GetFiles(backups).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
        }
    }
}
