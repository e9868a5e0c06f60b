// Stand-in for Tin.Core's value converters (Tin.Core.Converters) used in the views.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tin.Core.Converters
{
    /// <summary>A bool to a Visibility, with the values for true and false settable.</summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public Visibility TrueValue { get; set; } = Visibility.Visible;

        public Visibility FalseValue { get; set; } = Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TrueValue);
        }
    }

    /// <summary>Text without leading and trailing white space, both ways.</summary>
    public class TrimmingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Trim() ?? value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Trim() ?? value;
        }
    }
}
