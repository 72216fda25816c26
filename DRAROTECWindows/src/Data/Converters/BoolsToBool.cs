/*
 * Combines several bound values into one boolean by a rule named in the parameter, and ConvertBack
 * copies a boolean back to the first two sources. Values that are not bool are skipped. The result
 * is the value held after the last bool read, or when the loop stops early, so an empty list gives
 * false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace DRAROTEC.Windows.Data.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolsToBool : MultiConverterMarkupExtension<BoolsToBool> {

        #region Nested Types
        public enum ConvertTypes
        {
            NONE,
            CONVERTBACK_2ND_VAL_ONLY_IF_TRUE,
            IF_a_OR_n,
            IF_a_AND_n,
            IF_NOT_a_ANDNOT_n,
            IF_NOT_a_ANDNOT_b_ANDNOT_c_OR_NOT_ALLTHEOTHERS,
            IF_NOT_a_OR_a_ANDNOT_n,
        }
        #endregion

        #region Methods
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            bool vReturn = false;
            ConvertTypes vConvertType = ConvertTypes.IF_a_AND_n;

            if (parameter != null) {
                // The parameter must be a string; an unknown name, or none, selects IF_a_AND_n.
                if (!Enum.TryParse((string)parameter, out vConvertType)) { vConvertType = ConvertTypes.IF_a_AND_n; }
            }

            bool vIf_NOT_a_ANDNOT_b_ANDNOT_c_NOT1_Value = true;
            bool vIf_NOT_a_ANDNOT_b_ANDNOT_c_NOT2_Value = true;

            for (int i = 0; i < values.Length; i++) {
                // In this mode the second value is left out, and the others are combined by the
                // AND branch at the end.
                if (vConvertType == ConvertTypes.CONVERTBACK_2ND_VAL_ONLY_IF_TRUE && i == 1) {

                }
                else if (values[i] is bool) {
                    vReturn = (bool)values[i];

                    // IF_a_OR_n stops at the first true; otherwise the last bool, false, is
                    // returned.
                    if (vConvertType == ConvertTypes.IF_a_OR_n) {
                        if (vReturn) { break; }
                    }
                    else if (vConvertType == ConvertTypes.IF_NOT_a_ANDNOT_n) {
                        // True only when every bool read is false.
                        if (vReturn) { vReturn = false; break; }
                        else { vReturn = true; }
                    }
                    else if (vConvertType == ConvertTypes.IF_NOT_a_ANDNOT_b_ANDNOT_c_OR_NOT_ALLTHEOTHERS) {
                        // The first flag tracks that none of the first three values is true, the
                        // second that none after the third is; each stays false once a true is
                        // seen, and the result is their OR. [false,false,false,true] gives true,
                        // [true,false,false,true] gives false.
                        if (vIf_NOT_a_ANDNOT_b_ANDNOT_c_NOT1_Value) {
                            if (i < 3) {
                                vReturn = !vReturn;
                                vIf_NOT_a_ANDNOT_b_ANDNOT_c_NOT1_Value = vReturn;
                            }
                        }
                        if (vIf_NOT_a_ANDNOT_b_ANDNOT_c_NOT2_Value) {
                            if (i > 2) {
                                vReturn = !vReturn;
                                vIf_NOT_a_ANDNOT_b_ANDNOT_c_NOT2_Value = vReturn;
                            }
                        }
                        vReturn = vIf_NOT_a_ANDNOT_b_ANDNOT_c_NOT1_Value | vIf_NOT_a_ANDNOT_b_ANDNOT_c_NOT2_Value;
                    }
                    else if (vConvertType == ConvertTypes.IF_NOT_a_OR_a_ANDNOT_n) {
                        // A false first value gives true at once; after a true first value, any
                        // later true gives false, so [true,false] gives true and [true,true] gives
                        // false.
                        if (i == 0) {
                            if (vReturn == false) { vReturn = true; break; }
                        }
                        else {
                            vReturn = !vReturn;
                            if (vReturn == false) { break; }
                        }
                    }
                    else {
                        if (vReturn == false) { break; }
                    }
                }
            }

            return vReturn;
        }


        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            object[] vReturn = new object[targetTypes.Length];
            ConvertTypes vConvertType = ConvertTypes.NONE;

            if (parameter != null) {
                if (!Enum.TryParse((string)parameter, out vConvertType)) { vConvertType = ConvertTypes.NONE; }
            }

            // value must be a boolean, and at least two target types are needed because indices 0
            // and 1 are written; any further targets receive null.
            bool vReturnVal = (bool)value;

            vReturn[0] = vReturnVal;

            if (vConvertType == ConvertTypes.CONVERTBACK_2ND_VAL_ONLY_IF_TRUE) {
                if (vReturnVal == false) {
                    // DoNothing leaves the second binding unchanged when the flag is false, so only
                    // true is pushed back.
                    vReturn[1] = Binding.DoNothing;
                }
                else {
                    vReturn[1] = vReturnVal;
                }
            }
            else {
                vReturn[1] = vReturnVal;
            }

            return vReturn;
        }
        #endregion
    }
}
