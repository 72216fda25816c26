/*
 * Edits an update-installation schedule in a modal dialog: the caller sets the public fields,
 * shows the window, and reads the fields back after OK. Window_Loaded copies the fields into the
 * radio buttons, date/time pickers, interval text box and day check boxes. okButton_Click copies
 * the controls back into the fields and closes with a true DialogResult. The schedule type travels
 * as "0", "1" or "2", and weekdays travel as comma-separated numbers from 0 for Sunday to 6 for
 * Saturday. The isScheduled property is recomputed from the radio buttons, and the handlers raise
 * change notifications for it, while BoolToVisibilityConverter maps a bool to Visible or
 * Collapsed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace VehiclesDbUpdateClientApp
{
    /// <summary>
    /// Interaction logic for UpdateInstallationScheduleWindow.xaml
    /// </summary>
    public partial class UpdateInstallationScheduleWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// These fields are only written in okButton_Click, so closing the dialog any other way
        /// leaves the caller's values as they were.
        /// </summary>
        public string updateInstallationCronExpression;
        /// <summary>
        /// Holds "0" for no schedule, "1" for daily or "2" for weekly, matching GetScheduleType and
        /// SetScheduleType.
        /// </summary>
        public string ScheduleType;
        public DateTime? NextRun;
        /// <summary>
        /// Kept as the raw text of the interval box; nothing here parses or checks it as a number.
        /// </summary>
        public string dayInterval;
        /// <summary>
        /// Comma-separated day numbers, e.g. "1,5" for Monday and Friday.
        /// </summary>
        public string OnDaysOfTheWeek;
        public DateTime? OnDaysOfTheWeekAtTime;


        public UpdateInstallationScheduleWindow()
        {
            // Defaults to no schedule, so a caller that never sets the field still gets the No
            // radio button checked on load.
            ScheduleType = "0";
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded rather than in the constructor, so the values shown are the ones the
            // caller set after construction but before showing.
            SetScheduleType(ScheduleType);
            NextRunDateTimePicker.Value = NextRun;
            dayIntervalTextBox.Text = dayInterval;
            SetCheckedDays(OnDaysOfTheWeek);
            OnDaysOfTheWeekAtTimeTimePicker.Value = OnDaysOfTheWeekAtTime;
        }

        /// <summary>
        /// Computed on every read, so it cannot notify by itself; the handlers below raise
        /// PropertyChanged for it whenever a radio button changes.
        /// </summary>
        public bool isScheduled => (dailyRadioButton.IsChecked == true || weeklyRadioButton.IsChecked == true);

        private void dailyRadioButton_Visibility_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("isScheduled");
        }

        private void weeklyRadioButton_Visibility_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("isScheduled");
        }

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void dailyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RaisePropertyChanged("isScheduled");
        }

        private void weeklyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RaisePropertyChanged("isScheduled");
        }

        private void noRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Choosing No unchecks daily or weekly and so changes isScheduled, which is why this
            // handler notifies as well.
            RaisePropertyChanged("isScheduled");
        }

        private void nextRunsButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the list in Sunday-to-Saturday order with a comma only between entries; e.g.
        /// Monday and Friday checked gives "1,5", and nothing checked gives an empty string.
        /// </summary>
        private string GetCheckedDays()
        {
            string days = "";
            if (sunCheckBox.IsChecked == true)
            {
                if (days.Length > 0) { days += ","; }
                days += "0";
            }
            if (monCheckBox.IsChecked == true)
            {
                if (days.Length > 0) { days += ","; }
                days += "1";
            }
            if (tueCheckBox.IsChecked == true)
            {
                if (days.Length > 0) { days += ","; }
                days += "2";
            }
            if (wedCheckBox.IsChecked == true)
            {
                if (days.Length > 0) { days += ","; }
                days += "3";
            }
            if (thuCheckBox.IsChecked == true)
            {
                if (days.Length > 0) { days += ","; }
                days += "4";
            }
            if (friCheckBox.IsChecked == true)
            {
                if (days.Length > 0) { days += ","; }
                days += "5";
            }
            if (satCheckBox.IsChecked == true)
            {
                if (days.Length > 0) { days += ","; }
                days += "6";
            }
            return days;
        }

        /// <summary>
        /// Only checks boxes and never clears them; entries are trimmed so "1, 5" works, and
        /// unknown entries such as "7" or an empty string are ignored.
        /// </summary>
        private void SetCheckedDays(string days)
        {
            if (days == null) { return; }
            string[] daysArr = days.Split(',');
            foreach (string rawDay in daysArr)
            {
                string day = rawDay.Trim();
                if (day == "0")
                {
                    sunCheckBox.IsChecked = true;
                }
                else if (day == "1")
                {
                    monCheckBox.IsChecked = true;
                }
                else if (day == "2")
                {
                    tueCheckBox.IsChecked = true;
                }
                else if (day == "3")
                {
                    wedCheckBox.IsChecked = true;
                }
                else if (day == "4")
                {
                    thuCheckBox.IsChecked = true;
                }
                else if (day == "5")
                {
                    friCheckBox.IsChecked = true;
                }
                else if (day == "6")
                {
                    satCheckBox.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Later checks override earlier ones; if no radio button is checked the result is an empty
        /// string.
        /// </summary>
        private string GetScheduleType()
        {
            string scheduleType = "";
            if (noRadioButton.IsChecked == true)
            {
                scheduleType = "0";
            }
            if (dailyRadioButton.IsChecked == true)
            {
                scheduleType = "1";
            }
            if (weeklyRadioButton.IsChecked == true)
            {
                scheduleType = "2";
            }
            return scheduleType;
        }

        private void SetScheduleType(string ScheduleType)
        {
            switch (ScheduleType)
            {
                case "0":
                    noRadioButton.IsChecked = true;
                    break;
                case "1":
                    dailyRadioButton.IsChecked = true;
                    break;
                case "2":
                    weeklyRadioButton.IsChecked = true;
                    break;
                // Null or any unknown value falls back to no schedule.
                default:
                    noRadioButton.IsChecked = true;
                    break;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            ScheduleType = GetScheduleType();
            NextRun = NextRunDateTimePicker.Value;
            dayInterval = dayIntervalTextBox.Text;
            OnDaysOfTheWeek = GetCheckedDays();
            OnDaysOfTheWeekAtTime = OnDaysOfTheWeekAtTimeTimePicker.Value;
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }
    }

    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool: true maps to Visible, and false maps to Collapsed, so the
            // hidden element takes no layout space.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion from bool to Visibility is supported.
            throw new NotSupportedException();
        }
    }
}
