/*
 * Formats a number of hours as hour:minute text and reads such text back as a decimal count of
 * hours; either direction returns DependencyProperty.UnsetValue when parsing fails or an exception
 * is caught.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace DRAROTEC.Windows.Controls
{
    public class HourMinuteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    double dV = 0;
                    // The value is parsed from its text, so a boxed double and a numeric string
                    // both work; 1.5 becomes "01:30".
                    if (double.TryParse(value.ToString(), out dV))
                    {
                        var sHMTime = TimeSpan.FromHours(dV).ToString(@"hh\:mm");
                        return sHMTime;
                    }
                }
            }
            catch (Exception)
            {
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                decimal dResult = 0;
                TimeSpan TSpan = new TimeSpan();
                // A null value throws on ToString and is caught, so it also ends as UnsetValue.
                if (TimeSpan.TryParse(value.ToString(), out TSpan))
                {
                    // TotalHours reaches a decimal through its current-culture text: "01:30" gives
                    // 1.5 hours, then 1.5m.
                    if (decimal.TryParse(TSpan.TotalHours.ToString(),out dResult))
                    {
                       return dResult;
                    }
                }
            }
            catch (Exception)
            {
            }
            return DependencyProperty.UnsetValue;
        }
    }

}
