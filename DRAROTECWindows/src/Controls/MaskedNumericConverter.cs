using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DRAROTEC.Windows.Controls
{
    public class MaskedNumericConverter : IValueConverter
       {
           #region Convert and ConvertBack methods
           public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
           {
               if (value == null) return null;

               // Formats with grouping and two decimals, e.g. 1234.5 gives "1,234.50" under en-US;
               // a non-numeric value is returned unchanged.
               if (targetType.UnderlyingSystemType == typeof(string)) return string.Format("{0:#,0.00}", value);//0,000.00
               return value; // Just return as is..
           }

           public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
           {
               if (value == null) return null;


               HashSet<System.Type> intTypes = new HashSet<Type>() { 
                typeof(Byte), typeof(Decimal), typeof(Nullable<Decimal>), typeof(Double), typeof(Int16), 
                typeof(Int32), typeof(Nullable<Int32>), typeof(Int64), typeof(SByte), typeof(Single), 
                typeof(UInt16), typeof(UInt32), typeof(UInt64) 
            };
               if (intTypes.Contains(targetType.UnderlyingSystemType))
               {
                   HashSet<System.Type> intTypesToGetInt = new HashSet<Type>() { 
                    typeof(Byte), typeof(Int16), typeof(Int32), typeof(Nullable<Int32>),  
                    typeof(Int64), typeof(SByte), 
                    typeof(UInt16), typeof(UInt32), typeof(UInt64) 
                };

                   // Only the group separator is removed, so "1,234.50" parses to 1234.5 for a
                   // double target, and "1,234.00" to 1234 for an integral one. The result has the
                   // target's own type (the underlying one of a nullable).
                   Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
                   string sString2Convert = value.ToString().Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, string.Empty);
                   if (intTypesToGetInt.Contains(targetType.UnderlyingSystemType))
                   {
                       // Integral targets are parsed as Int32, zero decimals allowed; overflow, a
                       // fraction or bad text gives null.
                       try { return System.Convert.ChangeType(int.Parse(sString2Convert, NumberStyles.Number), type); }
                       catch { return null; }
                   }
                   try { return System.Convert.ChangeType(double.Parse(sString2Convert), type); }
                   catch { return null; }
               }
               return value; // Just return as is..
           }
           #endregion
    }
}
