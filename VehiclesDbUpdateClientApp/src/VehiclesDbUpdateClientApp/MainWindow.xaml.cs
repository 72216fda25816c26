/*
 * Code-behind for the main window: one button runs a database update through
 * VehiclesDbUpdateClient, and the other edits the stored settings. The update handler gives the
 * client a Log, so an exception from building or running the client is reported there and shown in
 * a message box. The options handler copies five appSettings values and the server name from the
 * BancaDati connection string into an OptionsWindow. Only when that dialog returns true does it
 * write the values back into the executable's config file and refresh both sections.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Windows;
using DRAROTEC.BancaDati.Update.Client;

namespace VehiclesDbUpdateClientApp {
  /// <summary>
  /// Logica di interazione per MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window {
    public MainWindow() {
      InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e) {
      // The log is created outside the try block so the catch block can still report to it, even
      // if the client constructor throws.
      var log = new Log();
      try {
        var dbUpdateClient = new VehiclesDbUpdateClient();
        dbUpdateClient.log = log;
        dbUpdateClient.UpdateParts();
      } catch (Exception ex) {
        log.ReportException(ex, "DoCheckUpdates");
        MessageBox.Show(String.Format("Non è stato possibile aggiornare la banca dati veicoli.\nEccezione:\n{0}", ex.Message));
      }
    }

    private void optionsButton_Click(object sender, RoutedEventArgs e) {
      var optionsWindow = new OptionsWindow();
      //Get the config values
      optionsWindow.serverFtp = System.Configuration.ConfigurationManager.AppSettings["ftpServer"];
      optionsWindow.serverFtpFolder = System.Configuration.ConfigurationManager.AppSettings["ftpServerFolder"];
      optionsWindow.userName = System.Configuration.ConfigurationManager.AppSettings["ftpServerUserName"];
      optionsWindow.password = System.Configuration.ConfigurationManager.AppSettings["ftpServerPassword"];
      optionsWindow.downloadFolder = System.Configuration.ConfigurationManager.AppSettings["downloadFolder"];


      // The builder is kept so that later only its DataSource changes, and every other
      // connection-string setting is written back unchanged.
      SqlConnectionStringBuilder myConnectionString = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["BancaDati"].ConnectionString);
      string servername = myConnectionString.DataSource;
      optionsWindow.sqlServer = servername;


      // ShowDialog returns a nullable bool, so a false or null result, as on cancel, leaves the
      // file untouched.
      if (optionsWindow.ShowDialog() == true) {
        System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
        //Set the config values: the running settings are read-only, so they are written into the file.
        // Each key must already exist in the file; keys are updated, never added.
        config.AppSettings.Settings["ftpServer"].Value = optionsWindow.serverFtp;
        config.AppSettings.Settings["ftpServerFolder"].Value = optionsWindow.serverFtpFolder;
        config.AppSettings.Settings["ftpServerUserName"].Value = optionsWindow.userName;
        config.AppSettings.Settings["ftpServerPassword"].Value = optionsWindow.password;
        config.AppSettings.Settings["downloadFolder"].Value = optionsWindow.downloadFolder;

        // For example, Data Source=A becomes Data Source=B, while the rest of the string, such as
        // the catalog and credentials, stays as it was read.
        myConnectionString.DataSource = optionsWindow.sqlServer;
        var cs = (System.Configuration.ConnectionStringsSection)config.GetSection("connectionStrings");
        cs.ConnectionStrings["BancaDati"].ConnectionString = myConnectionString.ToString();
        config.Save();
        // Later reads see the saved file.
        ConfigurationManager.RefreshSection("connectionStrings");
        ConfigurationManager.RefreshSection("appSettings");

      }
    }
  }
}
