using System;
using System.Text;
using System.Windows;

namespace VehiclesDbUpdateClientApp {
    public partial class OptionsWindow  {
        #region Properties (4)
        // GET E SET DEVONO ESSERE UGUALI
        public string serverFtp { get; set; }
        public string serverFtpFolder { get; set; }
        public string userName  { get; set; }
        public string password { get; set; }
        public string downloadFolder { get; set; }
        public string sqlServer { get; set; }
        public Int32 updateFrequency { get; set; }
        public decimal DownloadUpdateFrequency { get; set; }

        public string BancaDatiPath { get; set; }
        /// <summary>
        /// Read-only title; only "Opzioni " when Application.Current is not an App.
        /// </summary>
        public string OpzioniTitle {
            get {
                StringBuilder title = new StringBuilder();
                title.Append("Opzioni ");
                var app = Application.Current as App;
                if (app != null) 
                    title.Append(app.AppTitle);
                return title.ToString();
            }
        }
        #endregion

        #region Constructors (1)
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsWindow"/> class.
        /// </summary>
        public OptionsWindow() {
            InitializeComponent();
        }
        #endregion

        #region Methods (3)

        // Private Methods (3) 
        /// <summary>
        /// Handles the Click event of the okButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void okButton_Click(object sender, RoutedEventArgs e) {
            // The PasswordBox is not bound, so its text is copied to password here.
            this.DialogResult = true;
            this.password = PasswordBox.Password;
        }

        /// <summary>
        /// Handles the Loaded event of the ServerFtpTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ServerFtpTextBox_Loaded(object sender, RoutedEventArgs e) {
            this.DataContext = this;
            PasswordBox.Password = this.password;
        }

        #endregion
    }


}
