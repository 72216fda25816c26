/*
 * Turns a boxed int into true or false; the integer parameter names the value that counts as
 * false, with -1 as the default.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace DRAROTEC.Windows.Data.Converters
{
    /// <summary>
    /// Conversor que pasa un valor entero a Booleano (true o false)
    /// </summary> 
    [ValueConversion(typeof(bool), typeof(int))]
    public class IntToBool : ConverterMarkupExtension<IntToBool>
    {
        private object GetBool(object value, int iValueForFalse)
        {
            // Any value that is not a boxed int, such as a long or a string, gives UnsetValue.
            if (!(value is int)) { return DependencyProperty.UnsetValue; }
            int nValor = ((int)value);
            return !(nValor == iValueForFalse);
        }
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            int nIntPar = -1;
            // With parameter "0", a value of 0 gives false and 3 gives true; an unparsable
            // parameter falls back to -1.
            if (parameter != null && !int.TryParse(parameter.ToString(), out nIntPar)) nIntPar = -1;

            return GetBool(value, nIntPar);

        }
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
