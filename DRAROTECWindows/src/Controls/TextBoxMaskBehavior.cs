/*
 * Attached properties turn a WPF TextBox into a masked editor whose behavior depends on the Mask
 * string: the exact mask hh\:mm selects time editing, a numeric format string selects number
 * editing, and any other mask that compiles as a regular expression selects pattern editing.
 * Setting Mask hooks text-input, key, text-changed, focus and paste handlers onto the box. The
 * input, key, text-changed and focus handlers read Mask on every event and dispatch by mask kind,
 * testing hour, then number, then regex. ValueType decides which symbols are valid and whether
 * numbers parse as Int32 or Double, and MinimumValue and MaximumValue clamp parsed numbers through
 * ValidateLimits. Edits are mostly done by rebuilding Text directly and marking events handled,
 * after which TextChanged reformats the result with the mask.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Globalization;
using System.ComponentModel;

namespace DRAROTEC.Windows.Controls
{
    /// <summary>
    /// Derives from DependencyObject only to own the attached properties; every member is static,
    /// and all per-box state lives in the attached values on each TextBox.
    /// </summary>
    public class TextBoxMaskBehavior : DependencyObject
    {
        #region MinimumValueProperty
        /// <summary>
        /// Lower clamp for numeric input. The default NaN means no user bound, and ValidateLimits
        /// then falls back to the range of the value type.
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.RegisterAttached(
            "MinimumValue",
                            typeof(Double),
                            typeof(TextBoxMaskBehavior),
                            new FrameworkPropertyMetadata(Double.NaN, MinimumValueChangedCallback));

        public static Double GetMinimumValue(DependencyObject obj)
        {
            return (Double)obj.GetValue(MinimumValueProperty);
        }

        public static void SetMinimumValue(DependencyObject obj, Double value)
        {
            obj.SetValue(MinimumValueProperty, value);
        }

        /// <summary>
        /// The range check uses the ValueType attached at the moment the minimum is set; a
        /// ValueType set later does not re-check it, since ValueTypeChangedCallback only calls
        /// ValidateTextBox.
        /// </summary>
        private static void MinimumValueChangedCallback(
                            DependencyObject d,
                            DependencyPropertyChangedEventArgs e)
        {
            TextBox _this = d as TextBox;
            ValueTypes vt = GetValueType(_this);
            Double min = GetMinimumValue(_this);

            // NaN is never equal to itself under ==, but Double.Equals treats NaN as equal to NaN,
            // so this test does detect the unset default.
            if (!min.Equals(Double.NaN))
            {
                switch (vt)
                {
                    case ValueTypes.Integer:
                        // Example: ValueType Integer with MinimumValue -3e9 throws, because -3e9
                        // is below Int32.MinValue (-2147483648); -2e9 is accepted.
                        if (min < Convert.ToDouble(Int32.MinValue))
                            throw new ArgumentOutOfRangeException("Overflow, minimum: " + Int32.MinValue.ToString());
                        break;
                    case ValueTypes.Double:
                        // For Double the limit is the fixed constant -1.7976931348623156e+306, the
                        // same value ValidateLimits clamps to when no minimum is set.
                        if (min < -1.7976931348623156e+306)
                            throw new ArgumentOutOfRangeException("Overflow, minimum: " + (-1.7976931348623156e+306).ToString());
                        break;
                }
            }            
            ValidateTextBox(_this);
        }
        #endregion MinimumValueProperty

        #region MaximumValueProperty
        /// <summary>
        /// Upper clamp, the mirror of MinimumValue; with the NaN default the value type's own
        /// ceiling applies in ValidateLimits.
        /// </summary>
        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.RegisterAttached(
            "MaximumValue",
                            typeof(Double),
                            typeof(TextBoxMaskBehavior),
                            new FrameworkPropertyMetadata(Double.NaN, MaximumValueChangedCallback));

        public static Double GetMaximumValue(DependencyObject obj)
        {
            return (Double)obj.GetValue(MaximumValueProperty);
        }

        public static void SetMaximumValue(DependencyObject obj, Double value)
        {
            obj.SetValue(MaximumValueProperty, value);
        }

        private static void MaximumValueChangedCallback(
                            DependencyObject d,
                            DependencyPropertyChangedEventArgs e)
        {
            TextBox _this = d as TextBox;
            ValueTypes vt = GetValueType(_this);
            Double max = GetMaximumValue(_this);

            if (!max.Equals(Double.NaN))
            {
                switch (vt)
                {
                    case ValueTypes.Integer:
                        // Example: Integer with MaximumValue 3e9 throws because it exceeds
                        // Int32.MaxValue (2147483647), while 2e9 passes.
                        if (max > Convert.ToDouble(Int32.MaxValue))
                            throw new ArgumentOutOfRangeException("Overflow, maximum: " + Int32.MaxValue.ToString());
                        break;
                    case ValueTypes.Double:
                        if (max > 1.7976931348623156e+306)
                            throw new ArgumentOutOfRangeException("Overflow, maximum: " + (1.7976931348623156e+306).ToString());
                        break;
                }
            }

            ValidateTextBox(_this);
        }
        #endregion MaximumValueProperty

        #region MaskProperty
        /// <summary>
        /// The mask both selects the editing mode (see MaskIsHour, MaskIsNumber and
        /// MaskIsRegularExpression) and, for numbers and time, serves as the format string applied
        /// in TextChanged. No default value is given, so it starts as null.
        /// </summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.RegisterAttached(
            "Mask",
                            typeof(String),
                            typeof(TextBoxMaskBehavior),
                            new FrameworkPropertyMetadata(MaskChangedCallback));

        public static string GetMask(DependencyObject obj)
        {
            return (String)obj.GetValue(MaskProperty);
        }

        public static void SetMask(DependencyObject obj, string value)
        {
            obj.SetValue(MaskProperty, value);
        }

        /// <summary>
        /// Rewires the handlers each time Mask changes on a TextBox; any other element type is
        /// ignored after the removal step.
        /// </summary>
        private static void MaskChangedCallback(
                    DependencyObject d,
                    DependencyPropertyChangedEventArgs e)
        {
            // The handlers of the previous mask are removed first, so they never pile up and an
            // empty mask leaves none.
            if (d is TextBox)
            {
                (d as TextBox).PreviewTextInput -= TextBox_PreviewTextInput;
                (d as TextBox).TextChanged -= TextBox_TextChanged;
                (d as TextBox).PreviewKeyDown -= TextBox_PreviewKeyDown;
                (d as TextBox).GotKeyboardFocus -= TextBox_GotKeyboardFocus;
                // A new delegate over the same static method compares equal to the one added
                // earlier, so this removes the existing paste handler.
                DataObject.RemovePastingHandler(d as TextBox, new DataObjectPastingEventHandler(TextBoxPastingEventHandler));
            }

            TextBox _this = d as TextBox;
            if (_this == null)
                return;

            // Strings compare by value here, and only an exact empty string leaves the box
            // unhooked. A null mask still hooks the handlers, but the number and regex tests catch
            // the resulting ArgumentNullException and return false, so every dispatcher falls
            // through and typing proceeds unhandled.
            if (String.Empty != (String)e.NewValue)
            {
                _this.PreviewTextInput += TextBox_PreviewTextInput;
                _this.TextChanged += TextBox_TextChanged;
                _this.PreviewKeyDown += TextBox_PreviewKeyDown;
                _this.GotKeyboardFocus += TextBox_GotKeyboardFocus;
                DataObject.AddPastingHandler(_this, new DataObjectPastingEventHandler(TextBoxPastingEventHandler));
            }
            ValidateTextBox(_this);
        }
        #endregion MaskProperty

        #region Value Type
        /// <summary>
        /// Controls which symbols IsSymbolValid accepts and whether number text parses as Int32 or
        /// Double; NoNumeric accepts any symbol and blocks pasting.
        /// </summary>
        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.RegisterAttached(
            "ValueType",
                            typeof(ValueTypes),
                            typeof(TextBoxMaskBehavior),
                            new FrameworkPropertyMetadata(ValueTypeChangedCallback));

        public static ValueTypes GetValueType(DependencyObject obj)
        {
            return (ValueTypes)obj.GetValue(ValueTypeProperty);
        }

        public static void SetValueType(DependencyObject obj, ValueTypes value)
        {
            obj.SetValue(ValueTypeProperty, value);
        }

        private static void ValueTypeChangedCallback(
                    DependencyObject d,
                    DependencyPropertyChangedEventArgs e)
        {
            TextBox _this = d as TextBox;
            ValidateTextBox(_this);
        }
        #endregion Value Type

        #region Events
        /// <summary>
        /// Places the caret when the box gains keyboard focus; a regular-expression mask leaves the
        /// caret where WPF puts it.
        /// </summary>
        private static void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox _this = sender as TextBox;

            String mask = GetMask(_this);
            ValueTypes vt = GetValueType(_this);

            if (MaskIsHour(mask))
                TextBox_GotKeyboardFocus_Time(sender, e);
            else if (MaskIsNumber(mask))
                TextBox_GotKeyboardFocus_Number(sender, e);
            else if (MaskIsRegularExpression(mask))
            { }
        }

        private static void TextBox_GotKeyboardFocus_Number(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox _this = sender as TextBox;

            // The caret goes just before the decimal separator, so typed digits extend the integer
            // part. Example: '1,234.50' in an en-US culture gets caret 5; text without a separator
            // gets the caret at its end.
            if (_this.Text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                _this.CaretIndex = _this.Text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            else
                _this.CaretIndex = _this.Text.Length;
        }
        private static void TextBox_GotKeyboardFocus_Time(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox _this = sender as TextBox;

            // Time editing overwrites digits from the left, so the caret starts on the first hour
            // digit.
            _this.CaretIndex = 0;
        }

        /// <summary>
        /// Routes Space, Backspace and Delete to the editor of the active mask kind; all other keys
        /// are left to the text-input path.
        /// </summary>
        private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox _this = sender as TextBox;

            String mask = GetMask(_this);

            if (MaskIsHour(mask))
                TextBox_PreviewKeyDown_Time(sender, e);
            else if (MaskIsNumber(mask))
                TextBox_PreviewKeyDown_Number(sender, e);
            else if (MaskIsRegularExpression(mask))
                TextBox_PreviewKeyDown_RegularExpression(sender, e);
        }

        /// <summary>
        /// Performs Backspace and Delete on the raw digits itself, stripping group separators and
        /// keeping the decimal separator, then sets Text so TextChanged reformats it. The caret is
        /// restored by its distance from the end of the text, which survives added or removed group
        /// separators.
        /// </summary>
        private static void TextBox_PreviewKeyDown_Number(object sender, KeyEventArgs e)
        {
            if (GetValueType(sender as TextBox) != ValueTypes.NoNumeric)
            {
                // Space is swallowed for Integer and Double, so it cannot enter the number.
                if (Key.Space == e.Key)
                {
                    e.Handled = true;
                    return;
                }
            }

            if (Key.Back == e.Key)
            {
                TextBox _this = sender as TextBox;

                if (_this.SelectionLength == 0 && 0 < _this.CaretIndex)
                {
                    // Backspace right after the decimal separator only moves the caret left, so
                    // the separator itself cannot be removed this way.
                    if (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == _this.Text.Substring(_this.CaretIndex - 1, 1))
                    {
                        _this.CaretIndex -= 1;
                        e.Handled = true;
                        return;
                    }
                    else if (_this.Text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                            && _this.CaretIndex > _this.Text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + 1)
                    {
                        // Backspace inside the fraction removes the digit before the caret and
                        // appends '0', keeping the count of decimals. Example: '3.45' with the
                        // caret at 4 becomes '3.40' with the caret at 3.
                        int cp = _this.CaretIndex;

                        _this.Text = _this.Text.Substring(0, _this.CaretIndex - 1) + _this.Text.Substring(_this.CaretIndex) + "0";
                        _this.CaretIndex = cp - 1;

                        e.Handled = true;
                        return;
                    }
                }

                if (0 < _this.CaretIndex)
                {
                    Int32 cp;

                    // With a selection, the selection start is shifted by the group separators
                    // before it (f1 minus f2) and its length by those inside it (b1 minus b2), so
                    // the cut lands on the same digits in the stripped text. If the selection held
                    // the decimal separator, the separator is put back.
                    if (0 < _this.SelectionLength)
                    {
                        cp = _this.SelectionStart;

                        Int32 co = _this.Text.Length - cp - _this.SelectionLength;

                        String f1 = _this.Text.Substring(0, cp);
                        String f2 = f1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                        String b1 = _this.Text.Substring(cp, _this.SelectionLength);
                        String b2 = b1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                        String t = _this.Text.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);
                        // Example with ',' grouping: '12,345' with '2,3' selected (start 1, length
                        // 3) gives t '12345', b1 minus b2 is 1, so the result is '1' plus
                        // t.Substring(3), '45', which is '145'.
                        t = t.Substring(0, cp - (f1.Length - f2.Length))
                                + (b2.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) ? NumberFormatInfo.CurrentInfo.NumberDecimalSeparator : String.Empty)
                                + t.Substring(cp - (f1.Length - f2.Length) + _this.SelectionLength - (b1.Length - b2.Length));

                        _this.Text = t;

                        if (b2.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                        {
                            // The caret goes to the decimal separator when the cut contained one;
                            // otherwise it keeps co characters after it, co being the length of
                            // the text that followed the selection.
                            cp = _this.Text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                        }
                        else
                        {
                            cp = _this.Text.Length - co;
                        }

                        // Clamps when reformatting left the text shorter than co.
                        if (cp < 0) cp = 0;
                        _this.CaretIndex = cp;

                        e.Handled = true;
                        return;
                    }

                    // Without a selection, one character before the caret is removed from the
                    // stripped text, so a group separator just before the caret is skipped and the
                    // digit before it goes. Example: '1,234' with the caret at 2 yields '234' with
                    // the caret at 0.
                    cp = _this.CaretIndex;
                    Int32 co2 = _this.Text.Length - cp;

                    String f12 = _this.Text.Substring(0, cp);
                    String f22 = f12.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                    String t2 = _this.Text.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);
                    t2 = t2.Substring(0, cp - (f12.Length - f22.Length) - 1) + t2.Substring(cp - (f12.Length - f22.Length));

                    _this.Text = t2;

                    cp = _this.Text.Length - co2;
                    if (cp < 0) cp = 0;
                    _this.CaretIndex = cp;

                    e.Handled = true;
                    return;
                }
            }
            
            // Delete mirrors Backspace but acts on the character after the caret.
            if (Key.Delete == e.Key)
            {
                TextBox _this = sender as TextBox;

                if (_this.SelectionLength == 0 && _this.CaretIndex < _this.Text.Length)
                {
                    // Delete just before the decimal separator steps over it instead of removing
                    // it.
                    if (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == _this.Text.Substring(_this.CaretIndex, 1))
                    {
                        _this.CaretIndex += 1;
                        e.Handled = true;
                        return;
                    }
                    else if (_this.Text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                            && _this.CaretIndex > _this.Text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                    {
                        // Delete inside the fraction shifts the later decimals left and pads with
                        // '0'. Example: '3.45' with the caret at 2 becomes '3.50', and the caret
                        // stays at 2.
                        int cp = _this.CaretIndex;
                        int dp = _this.Text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

                        _this.Text = _this.Text.Substring(0, cp) + _this.Text.Substring(cp + 1) + "0";
                        _this.CaretIndex = cp;

                        e.Handled = true;
                        return;
                    }
                }

                if (0 < _this.SelectionLength)
                {
                    Int32 cp = _this.SelectionStart;

                    Int32 co = _this.Text.Length - cp - _this.SelectionLength;

                    String f1 = _this.Text.Substring(0, cp);
                    String f2 = f1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                    String b1 = _this.Text.Substring(cp, _this.SelectionLength);
                    String b2 = b1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                    String t = _this.Text.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);
                    t = t.Substring(0, cp - (f1.Length - f2.Length))
                            + (b2.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) ? NumberFormatInfo.CurrentInfo.NumberDecimalSeparator : String.Empty)
                            + t.Substring(cp - (f1.Length - f2.Length) + _this.SelectionLength - (b1.Length - b2.Length));
                    // If only the decimal separator is left, the text is cleared; TextChanged then
                    // turns the empty box into '0'.
                    t = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == t ? String.Empty : t;
                    
                    _this.Text = t;

                    if (b2.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                    {
                        cp = _this.Text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                    }
                    else
                    {
                        cp = _this.Text.Length - co;
                    }

                    if (cp < 0) cp = 0;
                    _this.CaretIndex = cp;

                    e.Handled = true;
                    return;
                }
                else if (_this.CaretIndex < _this.Text.Length)
                {
                    Int32 cp = _this.CaretIndex;
                    Int32 co = _this.Text.Length - cp - 1;

                    // A group separator at the caret lowers co by one, because the removed digit
                    // is the one after it. Example: '1,234' with the caret at 1 becomes '134' with
                    // the caret at 1.
                    if (NumberFormatInfo.CurrentInfo.NumberGroupSeparator == _this.Text.Substring(cp, 1))
                        co--;

                    String f1 = _this.Text.Substring(0, cp);
                    String f2 = f1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                    String t = _this.Text.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);
                    t = t.Substring(0, cp - (f1.Length - f2.Length)) + t.Substring(cp - (f1.Length - f2.Length) + 1);

                    _this.Text = t;

                    cp = _this.Text.Length - co;
                    if (cp < 0) cp = 0;
                    _this.CaretIndex = cp;

                    e.Handled = true;
                    return;
                }
            }
            // Other keys pass through to the TextBox unchanged.
            e.Handled = false;
        }

        /// <summary>
        /// Deleting in a time never shortens it: digits become '0' and separators are stepped over,
        /// so the hh:mm positions stay fixed.
        /// </summary>
        private static void TextBox_PreviewKeyDown_Time(object sender, KeyEventArgs e)
        {
            if (GetValueType(sender as TextBox) != ValueTypes.NoNumeric)
            {
                if (Key.Space == e.Key)
                {
                    e.Handled = true;
                    return;
                }
            }

            if (Key.Back == e.Key)
            {
                TextBox _this = sender as TextBox;

                if (_this.SelectionLength == 0 && _this.CaretIndex > 0)
                {
                    if (_this.Text.Substring(_this.CaretIndex - 1, 1) == DateTimeFormatInfo.CurrentInfo.TimeSeparator)
                    {
                        _this.CaretIndex -= 1;
                        e.Handled = true;
                        return;
                    }
                }

                if (_this.SelectionLength > 0)
                {
                    int cp = _this.SelectionStart;
                    int co = _this.Text.Length - cp - _this.SelectionLength;

                    // Each digit inside the selection becomes '0'. Example: '12:34' with '2:3'
                    // selected becomes '10:04', with the caret at the selection start.
                    String t = _this.Text.Substring(0, cp) + Regex.Replace(_this.Text.Substring(cp, _this.SelectionLength), @"\d", "0") + _this.Text.Substring(cp + _this.SelectionLength);
                    _this.Text = t;
                    _this.CaretIndex = cp;

                    e.Handled = true;
                    return;
                }

                if (_this.CaretIndex > 0 && _this.SelectionLength == 0)
                {
                    int cp = _this.CaretIndex;
                    string t = _this.Text;

                    // Backspace zeroes the digit before the caret and moves left. Example: '12:34'
                    // with the caret at 5 gives '12:30' with the caret at 4.
                    t = t.Substring(0, cp - 1) + "0" + t.Substring(cp);

                    _this.Text = t;

                    cp--;
                    if (cp < 0) cp = 0;
                    _this.CaretIndex = cp;

                    e.Handled = true;
                    return;
                }
            }

            if (Key.Delete == e.Key)
            {
                TextBox _this = sender as TextBox;

                if (_this.SelectionLength == 0 && _this.CaretIndex < _this.Text.Length)
                {
                    // Delete in front of the time separator steps over it, as Backspace does after
                    // it.
                    if (_this.Text.Substring(_this.CaretIndex, 1) == DateTimeFormatInfo.CurrentInfo.TimeSeparator)
                    {
                        _this.CaretIndex += 1;
                        e.Handled = true;
                        return;
                    }
                }

                // Only digits inside the selection are zeroed; with no selection the text is set
                // to itself, so Delete changes nothing but is still handled.
                int cp = _this.SelectionStart;
                int co = _this.Text.Length - cp - _this.SelectionLength;

                String t = _this.Text.Substring(0, cp) + Regex.Replace(_this.Text.Substring(cp, _this.SelectionLength), @"\d", "0") + _this.Text.Substring(cp + _this.SelectionLength);
                _this.Text = t;

                cp = _this.Text.Length - co;
                if (cp < 0) cp = 0;
                _this.CaretIndex = cp;

                e.Handled = true;
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Deletions are applied only if the shortened text still fully matches the mask; the key
        /// is handled either way, so a deletion that would break the pattern is dropped.
        /// </summary>
        private static void TextBox_PreviewKeyDown_RegularExpression(object sender, KeyEventArgs e)
        {
            TextBox _this = sender as TextBox;

            String mask = GetMask(_this);

            // \A and \z anchor the mask to the whole text, so a mask like \d{3} must match all of
            // it, not just a substring.
            string pattern = @"\A" + mask + @"\z";

            if (e.Key == Key.Back)
            {
                if (_this.SelectionLength == 0 && _this.CaretIndex > 0)
                {
                    // A character equal to the culture's time separator is stepped over rather
                    // than deleted, as in time mode.
                    if (_this.Text.Substring(_this.CaretIndex - 1, 1) == DateTimeFormatInfo.CurrentInfo.TimeSeparator)
                    {
                        _this.CaretIndex -= 1;
                        e.Handled = true;
                        return;
                    }
                }

                if (_this.SelectionLength > 0)
                {
                    int cp = _this.SelectionStart;
                    int co = _this.Text.Length - cp - _this.SelectionLength;

                    String t = _this.Text.Substring(0, cp) + _this.Text.Substring(cp + _this.SelectionLength);

                    if (Regex.IsMatch(t, pattern))
                    {
                        _this.Text = t;
                        _this.CaretIndex = cp;
                    }

                    e.Handled = true;
                    return;
                }

                if (_this.CaretIndex > 0 && _this.SelectionLength == 0)
                {
                    int cp = _this.CaretIndex;
                    string t = _this.Text;

                    t = t.Substring(0, cp - 1) + t.Substring(cp);

                    if (Regex.IsMatch(t, pattern))
                    {
                        _this.Text = t;
                        cp--;
                        _this.CaretIndex = cp;
                    }
                    e.Handled = true;
                    return;
                }
            }

            if (e.Key == Key.Delete)
            {
                if (_this.SelectionLength == 0 && _this.CaretIndex < _this.Text.Length)
                {
                    if (_this.Text.Substring(_this.CaretIndex, 1) == DateTimeFormatInfo.CurrentInfo.TimeSeparator)
                    {
                        _this.CaretIndex += 1;
                        e.Handled = true;
                        return;
                    }
                }

                // With no selection, t equals the current text, so Delete removes characters only
                // from a selected range.
                int cp = _this.SelectionStart;
                int co = _this.Text.Length - cp - _this.SelectionLength;

                String t = _this.Text.Substring(0, cp) + _this.Text.Substring(cp + _this.SelectionLength);

                if (Regex.IsMatch(t, pattern))
                {
                    _this.Text = t;
                    _this.CaretIndex = cp;
                }

                e.Handled = true;
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Runs after every Text change, including those made by these handlers, so the number and
        /// time variants reformat the text each time it is set.
        /// </summary>
        private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox _this = sender as TextBox;

            String mask = GetMask(_this);

            if (MaskIsHour(mask))
                TextBox_TextChanged_Time(sender, e);
            else if (MaskIsNumber(mask))
                TextBox_TextChanged_Number(sender, e);
            else if (MaskIsRegularExpression(mask))
                TextBox_TextChanged_RegularExpression(sender, e);
        }

        private static void TextBox_TextChanged_Number(object sender, TextChangedEventArgs e)
        {
            TextBox _this = sender as TextBox;
            // Group separators are removed before parsing, so formatted text such as '1,234'
            // parses back to 1234.
            String txt = _this.Text.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

            String mask = GetMask(_this);

            ValueTypes vt = GetValueType(_this);

            if (mask.Length != 0)
            {
                // Example with mask N2 and Double in en-US: the text '1234.5' formats to
                // '1,234.50'. That assignment raises TextChanged once more, which produces the
                // same string, and assigning an equal value raises no further change, so the chain
                // stops.
                if ( 0 < _this.Text.Length)
                {
                    if (vt.Equals(ValueTypes.Integer))
                    {
                        // The mask is the format string of the composite item {0:mask}. Assigning
                        // Text raises TextChanged again with the formatted text.
                        _this.Text = String.Format("{0:" + mask + "}", Int32.Parse(txt));
                        e.Handled = true;
                    }
                    else
                    {
                        _this.Text = String.Format("{0:" + mask + "}", Double.Parse(txt));
                        e.Handled = true;
                    }
                }
                else
                {
                    // An emptied box becomes '0', which the next TextChanged formats with the
                    // mask.
                    _this.Text = "0";
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Text that parses as a TimeSpan is written back in the mask's format, and text that does
        /// not parse is left as it is. Example: '9:5' becomes '09:05' under hh\:mm.
        /// </summary>
        private static void TextBox_TextChanged_Time(object sender, TextChangedEventArgs e)
        {
            TextBox _this = sender as TextBox;

            String mask = GetMask(_this);
            TimeSpan ts;

            if (TimeSpan.TryParse(_this.Text, null, out ts))
            {
                _this.Text = ts.ToString(mask);
            }

            e.Handled = true;
        }

        private static void TextBox_TextChanged_RegularExpression(object sender, TextChangedEventArgs e)
        {
            TextBox _this = sender as TextBox;

            String mask = GetMask(_this);

            string pattern = @"\A" + mask + @"\z";

            if (Regex.IsMatch(_this.Text, pattern))
            {
            }
            
            e.Handled = true;
        }

        private static void ValidateTextBox(TextBox _this)
        {
        }
        #endregion Events

        #region Paste
        /// <summary>
        /// Paste never inserts at the caret. The clipboard string is parsed and clamped as a whole
        /// by ValidateValue and replaces the entire Text when the result is non-empty. The original
        /// paste command is cancelled in every case.
        /// </summary>
        private static void TextBoxPastingEventHandler(object sender, DataObjectPastingEventArgs e)
        {
            TextBox _this = sender as TextBox;

            // Data that is not a string gives null here, which ValidateValue turns into an empty
            // string, so nothing is pasted.
            string clip = e.DataObject.GetData(typeof(String)) as String;

            clip = ValidateValue(GetMask(_this), GetValueType(_this), clip, GetMinimumValue(_this), GetMaximumValue(_this));

            if (!String.IsNullOrEmpty(clip))
            {
                _this.Text = clip;
            }
            e.CancelCommand();
            e.Handled = true;
        }
        #endregion Paste

        /// <summary>
        /// Typed text reaches these variants before the TextBox inserts it. The number and regex
        /// variants build the new text themselves and always mark the event handled, which stops
        /// the default insertion.
        /// </summary>
        private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox _this = sender as TextBox;

            String mask = GetMask(_this);

            if (MaskIsHour(mask))
                TextBox_PreviewTextInput_Time(sender, e);
            else if (MaskIsNumber(mask))
                TextBox_PreviewTextInput_Number(sender, e);
            else if (MaskIsRegularExpression(mask))
                TextBox_PreviewTextInput_RegularExpression(sender, e);
        }

        /// <summary>
        /// Builds the candidate text w from the separator-free text t, parses and clamps it, and
        /// writes it to Text, which TextChanged reformats. The caret is then restored from co, the
        /// count of characters that should stay after it.
        /// </summary>
        private static void TextBox_PreviewTextInput_Number(object sender, TextCompositionEventArgs e)
        {
            TextBox _this = sender as TextBox;

            // v1 means the typed symbol is allowed for the value type; v2 marks an ordinary
            // insertion rather than a separator or sign; v3 marks a replaced selection that held
            // the decimal separator, so the caret goes to the separator.
            bool v1 = IsSymbolValid(GetMask(_this), e.Text, GetValueType(_this));
            bool v2 = false;
            bool v3 = false;

            if (v1)
            {
                String t = _this.Text.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);
                String w = String.Empty;

                bool v = false;

                Int32 cp = _this.CaretIndex;
                Int32 co = 0;

                // Typing the decimal separator leaves the number unchanged (w = t) and only moves
                // the caret. co counts the characters after the existing separator; with no
                // separator IndexOf gives -1, so co is the whole length and the caret lands at the
                // start. Example: '1.50' with the caret at 0 ends with the caret at 2.
                if (e.Text == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                {
                    Int32 cp1 = _this.Text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + 1;
                    co = _this.Text.Length - cp1;
                    w = t;
                    v = true;
                }

                if (!v && e.Text == NumberFormatInfo.CurrentInfo.NegativeSign)
                {
                    // The negative sign toggles wherever the caret is: it is removed when present
                    // and prefixed otherwise, and co keeps the caret at the same distance from the
                    // end.
                    if (_this.Text.Contains(NumberFormatInfo.CurrentInfo.NegativeSign))
                    {
                        co = _this.Text.Length - cp;
                        w = t.Replace(NumberFormatInfo.CurrentInfo.NegativeSign, String.Empty);
                    }
                    else
                    {
                        co = _this.Text.Length - cp;
                        w = NumberFormatInfo.CurrentInfo.NegativeSign + t;
                    }
                    v = true;
                }

                if (!v)
                {
                    v2 = true;

                    if (0 < _this.SelectionLength)
                    {
                        Int32 cp1 = _this.SelectionStart;

                        co = _this.Text.Length - cp1 - _this.SelectionLength;

                        String f1 = _this.Text.Substring(0, cp1);
                        String f2 = f1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                        String b1 = _this.Text.Substring(cp1, _this.SelectionLength);
                        String b2 = b1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                        String t1 = e.Text;
                        String t2 = t1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                        // A selection is replaced by the typed text using the same
                        // separator-offset arithmetic as Backspace, with the decimal separator
                        // restored if the selection held one.
                        w = t.Substring(0, cp1 - (f1.Length - f2.Length))
                                + t2
                                + (b2.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) ? NumberFormatInfo.CurrentInfo.NumberDecimalSeparator : String.Empty)
                                + t.Substring(cp1 - (f1.Length - f2.Length) + _this.SelectionLength - (b1.Length - b2.Length));

                        if (b2.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                        {
                            v3 = true;
                        }
                    }
                    else
                    {
                        Int32 cp1 = _this.CaretIndex;

                        co = _this.Text.Length - cp1;

                        // Example with a grouping mask: '1,234' with the caret at 1 and '5' typed
                        // gives co 3 instead of 4 and w '15234', which reformats to '15,234', so
                        // the caret lands at 3, after the separator.
                        if (0 < co && NumberFormatInfo.CurrentInfo.NumberGroupSeparator == _this.Text.Substring(cp1, 1))
                            co--;

                        String f1 = _this.Text.Substring(0, cp1);
                        String f2 = f1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                        String t1 = e.Text;
                        String t2 = t1.Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, String.Empty);

                        w = t.Substring(0, cp1 - (f1.Length - f2.Length))
                                + t2
                                + t.Substring(cp1 - (f1.Length - f2.Length));
                    }
                }

                try
                {
                    // double.Parse uses the current culture, so w must use its decimal separator
                    // and sign. Text that fails to parse, such as a lone '-', is replaced by '0'.
                    double nw = double.Parse(w);

                    double nvs = ValidateLimits(GetMinimumValue(_this), GetMaximumValue(_this), nw, GetValueType(_this));

                    // A value outside the limits is replaced by the limit. Example: MaximumValue
                    // 100 with '5' typed after '99' gives w '995', which becomes '100'.
                    if (nw != nvs)
                    {
                        w = nvs.ToString();
                    }
                    else if (nw == 0)
                    {
                        // Zero without a decimal part collapses to '0', so '-0' and '00' become
                        // '0' while '0.00' keeps its decimals.
                        if (!w.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                        {
                            w = "0";
                        }
                    }
                }
                catch
                {
                    w = "0";
                }

                _this.Text = w;

                // When the caret is in the fraction, an inserted digit makes the caret step past
                // it. Example with mask F2: '1.50' with the caret at 2 and '7' typed gives w
                // '1.750', formatted '1.75', with the caret at 3. At the end, '1.50' with the
                // caret at 4 gives '1.507', formatted '1.51', and since the caret is not before
                // the end, the old text t is restored.
                if (_this.Text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                    && cp > _this.Text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                {
                    if (cp < _this.Text.Length)
                    {
                        if (v2)
                        {
                            cp++;
                            co = _this.Text.Length - cp;
                        }
                    }
                    else
                    {
                        if (v2)
                            _this.Text = t;
                    }
                }

                // Otherwise the caret is rebuilt from co, which absorbs any group separators added
                // or removed by reformatting.
                cp = _this.Text.Length - co;
                if (cp < 0) cp = 0;

                if (v3)
                {
                    _this.CaretIndex = _this.Text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                }
                else
                {
                    _this.CaretIndex = cp;
                }
            }

            // Handled is set even for rejected symbols, so nothing the TextBox would insert by
            // itself gets through.
            e.Handled = true;
        }

        /// <summary>
        /// Overwrites one character at the caret with the typed text, moving past a separator
        /// first, and keeps the result only if it parses as a TimeSpan; otherwise the text resets
        /// to '00:00'.
        /// </summary>
        private static void TextBox_PreviewTextInput_Time(object sender, TextCompositionEventArgs e)
        {
            TextBox _this = sender as TextBox;

            bool v1 = IsSymbolValid(GetMask(_this), e.Text, GetValueType(_this));

            // Time editing applies only to this exact mask. A symbol that the value type refuses
            // is swallowed; other hour-like input falls through unhandled.
            if ((GetMask(_this) == "hh\\:mm") & v1 )
            {
                String t = _this.Text;
                String w = String.Empty;
                
                bool v = false;

                Int32 cp = _this.CaretIndex;
                Int32 co = 0;
                // ci is the position written to and cp the caret to restore; both skip the
                // separator together.
                Int32 ci = _this.CaretIndex;

                // Typing at the end of the text is swallowed, so the time never grows longer.
                if (ci >= _this.Text.Length)
                {
                    e.Handled = true;
                    return;
                }

                co = _this.Text.Length - ci;

                if(_this.Text.Substring(ci, 1) == DateTimeFormatInfo.CurrentInfo.TimeSeparator)
                {
                    ci++;
                    cp++;
                }

                String f1 = _this.Text.Substring(0, ci);
                String f1a = f1;
                
                String t1 = e.Text;
                String t1a = t1;

                // Example: '12:34' with the caret at 1 and '5' typed gives '15:34'; the caret then
                // moves to 2 and on to 3 to skip the separator.
                w = t.Substring(0, ci)
                        + t1a
                        + t.Substring(ci + 1);

                try
                {
                    // Example: typing '9' over the first digit of '12:34' gives '92:34', which
                    // TimeSpan.Parse rejects because 92 exceeds 23 hours, so the text becomes
                    // '00:00'.
                    TimeSpan ts = TimeSpan.Parse(w);
                }
                catch
                {
                    w = "00:00";
                }

                _this.Text = w;

                // The caret advances one place and hops over a separator, but stays put on the
                // last position.
                if (cp < _this.Text.Length - 1)
                {
                    cp++;

                    if (_this.Text.Substring(cp, 1) == DateTimeFormatInfo.CurrentInfo.TimeSeparator)
                    {
                        cp++;
                    }
                }

                _this.CaretIndex = cp;

                e.Handled = true;
            }
            else if (!v1)
                e.Handled = true;

        }

        /// <summary>
        /// Accepts a keystroke only if the whole resulting text matches the mask; otherwise text
        /// and caret stay as they were. A selection is replaced; without one a character is
        /// overwritten, and with Insert toggled on, an insertion is tried first with overwrite as
        /// the fallback.
        /// </summary>
        private static void TextBox_PreviewTextInput_RegularExpression(object sender, TextCompositionEventArgs e)
        {
            TextBox _this = sender as TextBox;

            String mask = GetMask(_this);

            String t = _this.Text;
            String w = String.Empty;

            bool v = false;

            Int32 cp = _this.CaretIndex;
            Int32 co = 0;

            Int32 cp_n = _this.CaretIndex;

            string pattern = @"\A" + mask + @"\z";

            if (_this.SelectionLength > 0)
            {
                cp_n = _this.SelectionStart;

                co = _this.Text.Length - cp_n - _this.SelectionLength;
                w = t.Substring(0, cp_n) + e.Text + t.Substring(cp_n + _this.SelectionLength);

                // Example with mask \d{0,3}: '12' fully selected and '7' typed gives '7', while
                // typing 'a' fails the match and is dropped.
                if (Regex.IsMatch(w, pattern))
                {
                    _this.Text = w;
                    cp += e.Text.Length;
                }
            }
            else
            {
                cp_n = _this.CaretIndex;

                co = _this.Text.Length - cp_n;

                // Keyboard.IsKeyToggled reads the keyboard's Insert toggle state, so the same key
                // state switches the mode for every masked box.
                if (Keyboard.IsKeyToggled(Key.Insert))
                {
                    w = t.Substring(0, cp_n) + e.Text + t.Substring(cp_n);

                    if (Regex.IsMatch(w, pattern))
                    {
                        _this.Text = w;
                        cp += e.Text.Length;
                    }
                    else
                    {
                        if(cp_n < t.Length)
                            w = t.Substring(0, cp_n) + e.Text + t.Substring(cp_n + 1);
                        else
                            w = t.Substring(0, cp_n) + e.Text;

                        if (Regex.IsMatch(w, pattern))
                        {
                            _this.Text = w;
                            cp += e.Text.Length;
                        }
                    }
                }
                else
                {
                    // Example with mask \d{0,3}: '125' with the caret at 1 and '9' typed
                    // overwrites to '195'; at the caret 3 the text would be '1256', which fails,
                    // so the key is dropped.
                    if (cp_n < t.Length)
                        w = t.Substring(0, cp_n) + e.Text + t.Substring(cp_n + 1);
                    else
                        w = t.Substring(0, cp_n) + e.Text;

                    if (Regex.IsMatch(w, pattern))
                    {
                        _this.Text = w;
                        cp += e.Text.Length;
                    }
                }
            }

            // The caret is set only when it moved, which leaves it alone after a rejected
            // keystroke.
            if(_this.CaretIndex != cp) 
                _this.CaretIndex = cp;

            e.Handled = true;
        }

        #region Helpers
        /// <summary>
        /// Turns pasted text into a clamped number string for Integer or Double after trimming
        /// whitespace. Null, unparsable text, Int32 text out of range and every other ValueType
        /// give an empty string, which the paste handler treats as nothing to paste. Example: ' 250
        /// ' with MaximumValue 100 yields '100'. The mask is not consulted.
        /// </summary>
        private static String ValidateValue(String mask, ValueTypes vt, String value, Double min, Double max)
        {
            if (String.IsNullOrEmpty(value))
                return String.Empty;

            value = value.Trim();

            switch (vt)
            {
                case ValueTypes.Integer:
                    try
                    {
                        // Int32.Parse rejects text with decimals such as '1.5', so such a paste
                        // yields an empty string for Integer.
                        value = ValidateLimits(min, max, Int32.Parse(value), vt).ToString();
                        return value;
                    }
                    catch
                    {
                        return String.Empty;
                    }

                case ValueTypes.Double:
                    try
                    {
                        value = ValidateLimits(min, max, Double.Parse(value), vt).ToString();
                        return value;
                    }
                    catch
                    {
                        return String.Empty;
                    }

                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Clamps value to [min, max]. A NaN bound is replaced by the type's range: Int32.MinValue
        /// and Int32.MaxValue for Integer, the fixed ±1.7976931348623156e+306 for Double, and no
        /// clamp for other types. The lower bound is checked first, so if min exceeds max, values
        /// below min return min and all others return max.
        /// </summary>
        private static Double ValidateLimits(Double min, Double max, Double value, ValueTypes vt)
        {
            if (!min.Equals(Double.NaN))
            {
                if (value < min)
                    return min;
            }
            else
            {
                switch (vt)
                {
                    case ValueTypes.Integer:
                        if (value < Convert.ToDouble(Int32.MinValue))
                            return Convert.ToDouble(Int32.MinValue);
                        break;
                    case ValueTypes.Double:
                        if (value < -1.7976931348623156e+306)
                            return -1.7976931348623156e+306;
                        break;
                }
            }

            if (!max.Equals(Double.NaN))
            {
                if (value > max)
                    return max;
            }
            else
            {
                switch (vt)
                {
                    case ValueTypes.Integer:
                        if (value > Convert.ToDouble(Int32.MaxValue))
                            return Convert.ToDouble(Int32.MaxValue);
                        break;
                    case ValueTypes.Double:
                        if (value > 1.7976931348623156e+306)
                            return 1.7976931348623156e+306;
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Accepts any text for NoNumeric. For Integer it accepts the negative sign or all-digit
        /// text, and Double also accepts the decimal separator; any other type is rejected.
        /// Char.IsDigit also accepts decimal digits of other scripts, and an empty string passes as
        /// all digits.
        /// </summary>
        private static Boolean IsSymbolValid(String mask, String str, ValueTypes typ)
        {
            switch (typ)
            {
                case ValueTypes.NoNumeric:
                    return true;

                case ValueTypes.Integer:
                    if (str == NumberFormatInfo.CurrentInfo.NegativeSign)
                        return true;
                    break;

                case ValueTypes.Double:
                    if (str == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator
                            || str == NumberFormatInfo.CurrentInfo.NegativeSign)
                        return true;
                    break;
            }

            if (typ.Equals(ValueTypes.Integer) || typ.Equals(ValueTypes.Double))
            {
                foreach (Char c in str)
                {
                    if (!Char.IsDigit(c))
                        return false;
                }
                return true;
            }
            else
                return false;
        }

        private static bool MaskIsHour(string mask)
        {
            // Only this exact literal selects time mode; the time input handler compares against
            // the same string.
            if (mask == @"hh\:mm")
                return true;

            return false;
        }

        /// <summary>
        /// Matches either a standard numeric format letter with up to two precision digits (N2, F0,
        /// C) or a custom pattern, optionally followed by a quoted literal. Inside the brackets
        /// '+-;' is read as a range from '+' to ';', which also covers '/', ':' and every digit. A
        /// null mask throws ArgumentNullException, which the catch below turns into false.
        /// </summary>
        private static bool MaskIsNumber(string mask)
        {
            try
            {
                if (Regex.IsMatch(
                        mask,
                        @"\A[CcDdEeFfGgNnPpRrXx]\d{0,2}\z"))
                    return true;

                if (Regex.IsMatch(
                        mask,
                        @"\A[0#.,%‰Ee+-;]+('.*')?\z"))
                    return true;
            }
            catch (ArgumentException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Any mask that compiles is accepted, so this is the catch-all after the hour and number
        /// checks, which dispatchers run first. A null or malformed pattern raises an
        /// ArgumentException and gives false.
        /// </summary>
        private static bool MaskIsRegularExpression(string mask)
        {
            try
            {
                Regex r = new Regex(mask);
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }
        #endregion Helpers
    }
}
