using System;
using System.Threading;

namespace VehiclesDbUpdateClientApp {
    /// <summary>
    /// Runs the update on a new thread so the UI thread stays responsive.
    /// </summary>
    public class UpdateCommand : System.Windows.Input.ICommand {

        /// <summary>
        /// Executes the action
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter) {
            // Starting again while an earlier run is going starts a second update thread alongside
            // it.
            Thread updateThread = new Thread(((App)System.Windows.Application.Current).DoPartsUpdate);
            updateThread.Start();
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
        public event EventHandler CanExecuteChanged {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

    }
}
