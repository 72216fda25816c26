using System;
using System.Windows;

namespace VehiclesDbUpdateClientApp {
    /// <summary>
    /// Entry point: the window is created before an Application exists; Run starts the message
    /// loop.
    /// </summary>
    public class MainClass {
        /// <summary>
        /// Mains this instance.
        /// </summary>
        [STAThread]
        public static void Main() {
            var window = new MainWindow();
            window.Show();

            // The app keeps running with no windows open, e.g. in the background, until Shutdown
            // is called.
            var  newApp = new Application();
            // keep the application running until Shutdown is called explicitly
            newApp.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            newApp.Run();
        }
    }
}
