// Stand-in for the date and time pickers of the Xceed WPF toolkit (not served by any package
// registry here): a TextBox whose Value round-trips through the text the user types.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The format the value is shown and typed in.</summary>
        protected virtual string Format { get { return "g"; } }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)d;
            var value = (DateTime?)e.NewValue;
            string text = value.HasValue ? value.Value.ToString(picker.Format, CultureInfo.CurrentCulture) : "";
            if (picker.Text != text)
                picker.Text = text;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            DateTime parsed;
            if (String.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
                Value = parsed;
        }
    }

    public class TimePicker : DateTimePicker
    {
        protected override string Format { get { return "t"; } }
    }
}
