/*
 * Sorts a bound value by its runtime type into ValueTypes.Integer, ValueTypes.Double or
 * ValueTypes.NoNumeric; it works one way only, since ConvertBack throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DRAROTEC.Windows.Controls
{
    public class NumericToValueTypeConverter : IValueConverter
    {
        #region Convert and ConvertBack methods
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return ValueTypes.NoNumeric;
            
            HashSet<System.Type> NumericTypes = new HashSet<Type>() { 
                typeof(Byte), typeof(Decimal), typeof(Nullable<Decimal>), typeof(Double), typeof(Int16), 
                typeof(Int32), typeof(Nullable<Int32>), typeof(Int64), typeof(SByte), typeof(Single), 
                typeof(UInt16), typeof(UInt32), typeof(UInt64) 
            };
            // The check uses the boxed runtime type, so a numeric string such as "5" is NoNumeric,
            // and a boxed int? arrives as plain Int32; the nullable entries in these sets never
            // match here.
            if (NumericTypes.Contains(value.GetType()))
            {
                HashSet<System.Type> intTypesToGetInt = new HashSet<Type>() { 
                    typeof(Byte), typeof(Int16), typeof(Int32), typeof(Nullable<Int32>),  
                    typeof(Int64), typeof(SByte), 
                    typeof(UInt16), typeof(UInt32), typeof(UInt64) 
                };

                if (intTypesToGetInt.Contains(value.GetType()))
                {
                    return ValueTypes.Integer;
                }
                // Decimal, Double and Single reach this line and are reported as
                // ValueTypes.Double.
                return ValueTypes.Double;
         }
            return ValueTypes.NoNumeric;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
