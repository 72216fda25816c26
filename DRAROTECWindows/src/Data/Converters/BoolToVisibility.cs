/*
 * Turns one boolean, or several, into a Visibility. Both converters read a dash-separated string
 * parameter. Its first part sets the rule: an inversion flag for the single form, a ConvertTypes
 * name for the multi form. A second part "HIDDEN" makes the negative state Hidden instead of
 * Collapsed, and further parts are ignored. Neither converts back: the single form returns
 * Binding.DoNothing and the multi form returns null.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace DRAROTEC.Windows.Data.Converters
{
    /// <summary>
    /// Conversor que pasa un valor Bool a un valor de tipo Visibilidad
    /// </summary> 
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibility : ConverterMarkupExtension<BoolToVisibility>
    {

        #region IValueConverter Members
       
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed is kept for any value that is not a bool, even when the parameter asks for
            // Hidden.
            Visibility resultVisibility = Visibility.Collapsed;
            Visibility resultVisibilityWhenNegate = Visibility.Collapsed;
            bool bBool = false;
            bool bValInvertido = false;

            string sPar = parameter as string ?? "";


            if (sPar.Length > 0)
	        {
                // For example, "true-hidden" turns inversion on and makes the negative state
                // Hidden; bool.TryParse ignores case and leaves the flag false on bad text.
                var parameters = sPar.Split('-').Select(par => par.Trim()).ToList();
                for (int i = 0; i < parameters.Count; i++)
                    if (i == 0)
                    {
                        bool.TryParse(parameters.ElementAt(i).ToString(), out bValInvertido);
                    }
                    else if (i == 1)
                    {
                        if (parameters.ElementAt(i).ToUpper() == "HIDDEN") resultVisibilityWhenNegate = Visibility.Hidden;
                    }

	        }

            if (value is bool)
            {
                bool.TryParse(value.ToString(), out bBool);
                // Without inversion, true gives Visible and false gives the negative state;
                // inversion swaps the two.
                if (bBool == true)resultVisibility = bValInvertido ? resultVisibilityWhenNegate : Visibility.Visible;
                else  resultVisibility = bValInvertido ?  Visibility.Visible : resultVisibilityWhenNegate;
            }
            return resultVisibility;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
        #endregion
    }

    /// <summary>
    /// Conversor que pasa un valor Bool a un valor de tipo Visibilidad
    /// </summary> 
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolsToVisibility : MultiConverterMarkupExtension<BoolsToVisibility>
    {
        #region Nested Types
        /// <summary>
        /// Rule names read from the first parameter part; each one decides how the values combine
        /// into Visible or the negative state. The "After1stCond" rules require the first value to
        /// be true before they look at the rest.
        /// </summary>
        public enum ConvertTypes
        {
            PERFORM_LOGICAL_OR,
            PERFORM_LOGICAL_AND,
            PERFORM_LOGICAL_ORNOT,
            PERFORM_LOGICAL_ANDNOT,
            PERFORM_LOGICAL_ANDNOT_After1stCond,
            PERFORM_LOGICAL_OR_After1stCond,
            PERFORM_LOGICAL_ORNOT_After1stCond,
        }
        #endregion

        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)

        {
            // Starting at Visible means an empty values array gives Visible under every rule.
            Visibility resultVisibility = Visibility.Visible;
            Visibility resultVisibilityWhenNegate = Visibility.Collapsed;
            ConvertTypes convertType = ConvertTypes.PERFORM_LOGICAL_AND;

            string sPar = parameter as string ?? "";


            if (sPar.Length > 0)
            {
                var parameters = sPar.Split('-').Select(par => par.Trim()).ToList();
                for (int i = 0; i < parameters.Count; i++)
                    if (i == 0)
                    {
                        // Enum.TryParse here is case-sensitive; a missing or unknown name gives
                        // AND.
                        if (!Enum.TryParse(parameters.ElementAt(i).ToString(), out convertType)) convertType = ConvertTypes.PERFORM_LOGICAL_AND;
                    }
                    else if (i == 1)
                    {
                        if (parameters.ElementAt(i).ToUpper() == "HIDDEN") resultVisibilityWhenNegate = Visibility.Hidden;
                    }

            }


            // A value that is neither bool nor UnsetValue, null too, makes the foreach cast throw,
            // which gives the hidden state.
            try
            {
                int nCont = 0;
                foreach (object vObjVal in values)
                {
                    // Slots whose binding reports UnsetValue are overwritten with false in the
                    // caller's array, so the cast loop below treats them as false.
                    if (vObjVal == DependencyProperty.UnsetValue) 
                    { 
                        values[nCont] = false; 
                    }
                    nCont ++;
                }
                nCont = 0;
                foreach (bool vB in values)
                {
                    nCont++;

                    // ANDNOT: Visible only when no value is true.
                    if (convertType == ConvertTypes.PERFORM_LOGICAL_ANDNOT)
                    {
                        if (vB == true)
                        {
                            resultVisibility = resultVisibilityWhenNegate; break;
                        }
                    }
                    else if (convertType == ConvertTypes.PERFORM_LOGICAL_OR)
                    {
                        // OR: Visible as soon as one value is true; if none is, the negative state
                        // stays.
                        if (vB == false)
                        {
                            resultVisibility = resultVisibilityWhenNegate;
                        }
                        else
                        {
                            resultVisibility = Visibility.Visible;
                            break;
                        }
                    }
                    else if (convertType == ConvertTypes.PERFORM_LOGICAL_ANDNOT_After1stCond)
                    {
                        // The first value must be true and none of the rest may be: [true,false]
                        // gives Visible, while [true,true] or any list starting with false gives
                        // the negative state.
                        if (nCont > 1)
                        {
                            if (vB == true)
                            {
                                resultVisibility = resultVisibilityWhenNegate; break;
                            }
                            else
                            {
                                resultVisibility = Visibility.Visible;
                            }
                        }
                        else if (vB == false)
                        {
                            resultVisibility = resultVisibilityWhenNegate; break;
                        }
                    }
                    else if (convertType == ConvertTypes.PERFORM_LOGICAL_OR_After1stCond)
                    {
                        // The first value must be true and at least one of the rest true; a single
                        // true value also stays Visible, because nothing later sets the negative
                        // state.
                        if (nCont > 1)
                        {
                            if (vB == false)
                            {
                                resultVisibility = resultVisibilityWhenNegate;
                            }
                            else
                            {
                                resultVisibility = Visibility.Visible;
                                break;
                            }
                        }
                        else if (vB == false)
                        {
                            resultVisibility = resultVisibilityWhenNegate; break;
                        }
                    }
                    else if (convertType == ConvertTypes.PERFORM_LOGICAL_ORNOT_After1stCond)
                    {
                        // The first value must be true and at least one of the rest false:
                        // [true,true,false] gives Visible, [true,true] the negative state.
                        if (nCont > 1)
                        {
                            if (vB == true)
                            {
                                resultVisibility = resultVisibilityWhenNegate;
                            }
                            else
                            {
                                resultVisibility = Visibility.Visible;
                                break;
                            }
                        }
                        else if (vB == false)
                        {
                            resultVisibility = resultVisibilityWhenNegate; break;
                        }
                    }
                    else if (convertType == ConvertTypes.PERFORM_LOGICAL_ORNOT)
                    {
                        // A true first value ends the loop at Visible. Otherwise any later false
                        // gives Visible, so [false,true,false] is Visible and [false,true,true] is
                        // the negative state. A single false value also stays Visible.
                        if (nCont == 1)
                        {
                            if (vB == true)
                            {
                                break;
                            }
                        }
                        else if (nCont > 1)
                        {
                            if (vB == false)
                            {
                                resultVisibility = Visibility.Visible;
                                break;
                            }
                             else
                            {
                                resultVisibility = resultVisibilityWhenNegate;
                            }
                       }
                    }
                    else
                    {
                        // AND: any false value gives the negative state; all true gives Visible.
                        if (vB == false)
                        {
                            resultVisibility = resultVisibilityWhenNegate; break;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is NullReferenceException)
            {
                resultVisibility = resultVisibilityWhenNegate;
            }
            return resultVisibility;
        }

        /// <summary>
        /// Returns null, so nothing is pushed back to the sources.
        /// </summary>
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

}
