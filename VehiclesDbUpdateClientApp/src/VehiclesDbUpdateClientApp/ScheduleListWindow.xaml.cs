/*
 * Dialog that lists dates. It starts with an empty list and makes itself the DataGrid's data
 * context, so XAML bindings read ScheduleDates.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace VehiclesDbUpdateClientApp {
    /// <summary>
    /// Interaction logic for ScheduleListWindow.xaml
    /// </summary>
    public partial class ScheduleListWindow : Window {

        #region Properties (1)

        public List<DateTime> ScheduleDates { get; set; }

        #endregion

        #region Constructors (1)

        public ScheduleListWindow() {
            ScheduleDates = new List<DateTime>();
            InitializeComponent();
            this.ScheduleDatesDataGrid.DataContext = this;
        }

        #endregion


    }
}
