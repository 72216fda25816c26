using System;
using System.Windows;

namespace VehiclesDbUpdateClientApp {
    public class ExitCommand : System.Windows.Input.ICommand {

        #region ICommand Members

        /// <summary>
        /// Executes the action
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter) {
            // Cancel is the default button, so pressing Enter does not exit; DefaultDesktopOnly
            // shows the box on the default desktop.
            MessageBoxResult result = MessageBox.Show("Sei sicuro di volere uscire?", "Aggiornamento Banca Dati Veicoli", MessageBoxButton.OKCancel, MessageBoxImage.Question,
                MessageBoxResult.Cancel, MessageBoxOptions.DefaultDesktopOnly);
            if (result == MessageBoxResult.Cancel) return;
            // Shutdown is needed because the app runs with explicit shutdown mode and stays alive
            // after its windows close.
            Application.Current.Shutdown();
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

        #endregion
    }
}
