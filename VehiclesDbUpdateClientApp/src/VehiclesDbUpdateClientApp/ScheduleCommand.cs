/*
 * WPF command that edits the update-installation schedule. It reads five schedule settings from
 * the executable's configuration, where missing keys are added with defaults and saved during the
 * read, and passes them to UpdateInstallationScheduleWindow. On a confirmed dialog it writes the
 * edited values back, saves, refreshes appSettings and asks the App to rebuild its update trigger.
 * Cancelling keeps the stored values, apart from defaults added while reading.
 */
using System;
using System.Configuration;
using System.Windows;

namespace VehiclesDbUpdateClientApp {
    public class ScheduleCommand : System.Windows.Input.ICommand {

        /// <summary>
        /// Try parse datetime.
        /// </summary>
        /// <param name="dateTimeString">The date time string.</param>
        /// <returns></returns>
        private DateTime? TryParseDateTime(string dateTimeString) {
            // DateTime.Parse uses the current culture, so values written with ToString below read
            // back only under the same culture. Empty or unparsable text gives null.
            try {
                return DateTime.Parse(dateTimeString);
            }
            catch (Exception) {
                return null;
            }
        }

        #region ICommand Members

        /// <summary>
        /// Executes the action
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter) {
            var updateInstallationScheduleWindow = new UpdateInstallationScheduleWindow();
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            updateInstallationScheduleWindow.ScheduleType = ConfigUtils.GetAppSetting(configuration, "updateInstallationScheduleType", "0");
            // A missing key is stored as an empty string, so on a first run NextRun is null.
            updateInstallationScheduleWindow.NextRun = TryParseDateTime(ConfigUtils.GetAppSetting(configuration, "updateInstallationNextRun"));
            updateInstallationScheduleWindow.dayInterval = ConfigUtils.GetAppSetting(configuration, "updateInstallationDayInterval", "1");
            updateInstallationScheduleWindow.OnDaysOfTheWeek = ConfigUtils.GetAppSetting(configuration, "updateInstallationOnDaysOfTheWeek");
            updateInstallationScheduleWindow.OnDaysOfTheWeekAtTime = TryParseDateTime(ConfigUtils.GetAppSetting(configuration, "updateInstallationOnDaysOfTheWeekAtTime"));

            var resultDialog = updateInstallationScheduleWindow.ShowDialog();
            // ShowDialog returns bool?, so both false and null count as cancel.
            if (resultDialog == true) {
                ConfigUtils.SetAppSetting(configuration, "updateInstallationScheduleType", updateInstallationScheduleWindow.ScheduleType);
                // A null NextRun becomes an empty string, which TryParseDateTime turns back into
                // null on the next read.
                ConfigUtils.SetAppSetting(configuration, "updateInstallationNextRun", updateInstallationScheduleWindow.NextRun.ToString());
                ConfigUtils.SetAppSetting(configuration, "updateInstallationDayInterval", updateInstallationScheduleWindow.dayInterval);
                ConfigUtils.SetAppSetting(configuration, "updateInstallationOnDaysOfTheWeek", updateInstallationScheduleWindow.OnDaysOfTheWeek);
                ConfigUtils.SetAppSetting(configuration, "updateInstallationOnDaysOfTheWeekAtTime", updateInstallationScheduleWindow.OnDaysOfTheWeekAtTime.ToString());
                configuration.Save();
                // Refreshing the section makes later ConfigurationManager.AppSettings reads see
                // the saved values before the trigger is rebuilt.
                ConfigurationManager.RefreshSection("appSettings");

                var app = (App)Application.Current;
                app.CreateUpdateTrigger();
            }
        }

        /// <summary> 
        ///  Determines whether this instance can execute the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance can execute the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool CanExecute(object parameter) {
            // The command is always enabled.
            return true;
        }

        /// <summary>
        /// Occurs when [can execute changed].
        /// </summary>
        public event EventHandler CanExecuteChanged {
            // Forwarding to RequerySuggested lets WPF re-query CanExecute on its own input events.
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        #endregion
    }
}
