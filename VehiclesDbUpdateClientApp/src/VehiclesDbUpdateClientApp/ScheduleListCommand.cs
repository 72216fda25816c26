using System.Windows;

namespace VehiclesDbUpdateClientApp {
    /// <summary>
    /// Shows the upcoming run times of the current update trigger, or a notice when no schedule
    /// exists.
    /// </summary>
    public class ScheduleListCommand : System.Windows.Input.ICommand {
        /// <summary>
        /// Executes the action
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter) {
            var app = (App)Application.Current;
            // Without a trigger there are no run times to list, so the user is told no schedule is
            // set and nothing opens.
            if (app.trigger == null) {
                MessageBox.Show("Non è stata impostata nessuna pianificazione!", "Installazione aggiornamenti banca dati", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK,
                    MessageBoxOptions.DefaultDesktopOnly);
                return;
            }
            // Shows at most the 50 next run times.
            var scheduleListWindow = new ScheduleListWindow { ScheduleDates = app.ListSchedules(50) };
            scheduleListWindow.ShowDialog();
        }
        /// <summary> 
        ///  Determines whether this instance can execute the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance can execute the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool CanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// Occurs when [can execute changed].
        /// </summary>
        public event System.EventHandler CanExecuteChanged {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

    }
}
