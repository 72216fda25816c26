/*
 * Maps a boolean to full opacity (1.0) or a dimmed 0.33; an optional string parameter "true" flips
 * which boolean value is dimmed.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace DRAROTEC.Windows.Data.Converters
{
    /// <summary>
    /// Conversor que pasa un valor Bool a un valor de tipo double para edición Opacidad (1 = 100%)
    /// </summary> 
    [ValueConversion(typeof(bool), typeof(double))]
    public class BoolToOpacity : ConverterMarkupExtension<BoolToOpacity>
    {

        #region IValueConverter Members

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double nOpacity = 1.00;
            bool bBool = false;
            bool bValInvertido = false;

            string sPar = parameter as string ?? "";


            if (sPar.Length > 0)
            {
                // Parsing ignores case, and an unparsable parameter leaves the inversion off.
                bool.TryParse(sPar, out bValInvertido);
                
            }

            if (value is bool)
            {
                bool.TryParse(value.ToString(), out bBool);
                // The result is dimmed exactly when the value equals the inversion flag: false
                // without a parameter gives 0.33, and true with parameter "true" gives 0.33; a
                // non-bool value stays at 1.0.
                if ((bBool == false && bValInvertido == false) || (bBool == true && bValInvertido == true)) nOpacity = 0.33;
            }
            return nOpacity;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
        #endregion
    }

}
