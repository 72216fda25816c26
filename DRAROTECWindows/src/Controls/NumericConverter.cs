/*
 * Moves numbers between a binding source and a text target. Convert turns a value into text only
 * when the target is string. ConvertBack removes the current culture's group separators and then
 * parses the text into the source's numeric type. A null becomes null, and targets outside the
 * listed numeric types get the value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DRAROTEC.Windows.Controls
{
    public class NumericConverter : IValueConverter
    {
        #region Convert and ConvertBack methods
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            if (targetType.UnderlyingSystemType == typeof(string)) return value.ToString();
            return value; // Just return as is..
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // UnderlyingSystemType of a nullable is the nullable type itself, so decimal? and int?
            // are the only nullables that match; others such as double? reach the end and get the
            // value unchanged.
            HashSet<System.Type> intTypes = new HashSet<Type>() { 
                typeof(Byte), typeof(Decimal), typeof(Nullable<Decimal>), typeof(Double), typeof(Int16), 
                typeof(Int32), typeof(Nullable<Int32>), typeof(Int64), typeof(SByte), typeof(Single), 
                typeof(UInt16), typeof(UInt32), typeof(UInt64) 
            };
            // Integral targets, including Int64 and UInt64, are parsed as Int32, so values outside
            // the Int32 range fail and give null; the result has the target's own type (the
            // underlying one of a nullable).
            if (intTypes.Contains(targetType.UnderlyingSystemType))
            {
                HashSet<System.Type> intTypesToGetInt = new HashSet<Type>() { 
                    typeof(Byte), typeof(Int16), typeof(Int32), typeof(Nullable<Int32>),  
                    typeof(Int64), typeof(SByte), 
                    typeof(UInt16), typeof(UInt32), typeof(UInt64) 
                };

                string sString2Convert = value.ToString().Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, string.Empty);
                Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
                try 
                {
                    if (intTypesToGetInt.Contains(targetType.UnderlyingSystemType))
                    {
                        // Default integer parsing takes no decimal point, so "1,234" gives 1234
                        // once the separator is gone, while "12.5" throws and yields null; for a
                        // Byte target, "300" parses but ChangeType overflows, which also gives
                        // null.
                        return System.Convert.ChangeType(int.Parse(sString2Convert), type); 
                    }
                    else
                    {
                        // Decimal, Single and Double targets go through double: "1,234.5" becomes
                        // 1234.5 and is then converted to the target type.
                        return System.Convert.ChangeType(double.Parse(sString2Convert), type); 
                    }
                } 
                catch { return null; } 
            }
            return value; // Just return as is..
        }
        #endregion
    }
}
