using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace DRAROTEC.Windows.Data.Converters
{
    /// <summary>
    /// Conversor que pasa un valor entero a Visible o Hidden
    /// </summary> 
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class IntToVisibility : ConverterMarkupExtension<IntToVisibility>
    {

        #region IValueConverter Members
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A null value leaves the target property unchanged rather than hiding it.
            if (value == null) return Binding.DoNothing;
            int nIntValue = 0;
            // Text that does not parse as an int counts as 0 and hides the element, e.g. "abc" or
            // "1.5".
            int.TryParse(value.ToString(), out nIntValue);
            return nIntValue == 0 ? Visibility.Hidden : Visibility.Visible;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return Binding.DoNothing;
        }
        #endregion
    }
    /// <summary>
    /// Converts the value of 'A' at compare with 'B' as parameter of this method.
    /// Note: If the parameter received are 'visible' 'hidden' or 'collapsed', 
    /// it is assumed that they are to determine the behavior of returned value of this method.
    /// default behavior is "Hidden"
    /// </summary>
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class CompareValuesToVisibility : ConverterMarkupExtension<CompareValuesToVisibility>
    {
        #region Methods
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parameter format: "[ONNULL]_[HIDDEN|COLLAPSED|VISIBLE]"; only the first two '_'
            // parts are read.
            if (parameter != null)
            {
                Visibility mVisibilityToReturn = Visibility.Hidden;
                bool isOnNull = false;

                string param = parameter.ToString();

                if (param.Length > 0)
                {
                    var parameters = param.Split('_').Select(par => par.Trim()).ToList();
                    for (int i = 0; i < parameters.Count; i++)
                        if (i == 0)
                            isOnNull = parameters.ElementAt(i).ToUpper() == "ONNULL";
                        else if (i == 1)
                        {
                            if (parameters.ElementAt(i).ToUpper() == "HIDDEN") mVisibilityToReturn = Visibility.Hidden;
                            else if (parameters.ElementAt(i).ToUpper() == "COLLAPSED") mVisibilityToReturn = Visibility.Collapsed;
                            else if (parameters.ElementAt(i).ToUpper() == "VISIBLE") mVisibilityToReturn = Visibility.Visible;
                        }

                }

                if (isOnNull)
                {
                    // In ONNULL mode a null value returns the chosen visibility; a non-null value
                    // never falls back to Visible, so "ONNULL_VISIBLE" gives Hidden on mismatch.
                    if (value == null) return mVisibilityToReturn;
                    else if (mVisibilityToReturn == Visibility.Visible)  mVisibilityToReturn = Visibility.Hidden;
                }

                // The match is against the whole parameter text, so with "ONNULL_HIDDEN" the value
                // must equal that exact string to be Visible; without ONNULL a null value gives the
                // chosen visibility.
                return value != null && value.ToString().Equals(parameter.ToString()) ? Visibility.Visible : mVisibilityToReturn;
            }
            else
                return value == null ? Visibility.Hidden : Visibility.Visible;

        }
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
        #endregion
    }
}
