using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Belbeno.Oik.Utils;

/// <summary>
/// Shared value converters for views ({x:Static UiUtils.BoolToVisibilityConverter}).
/// </summary>
public static class UiUtils
{
    /// <summary>true shows, false collapses.</summary>
    public static readonly IValueConverter BoolToVisibilityConverter = new VisibilityConverter(v => v is true);

    /// <summary>true collapses, false shows.</summary>
    public static readonly IValueConverter InvBoolToVisibilityConverter = new VisibilityConverter(v => v is not true);

    /// <summary>A count above zero shows, zero or none collapses.</summary>
    public static readonly IValueConverter IntToVisibilityConverter = new VisibilityConverter(v => v is int n && n > 0);

    private sealed class VisibilityConverter : IValueConverter
    {
        private readonly Func<object, bool> _isVisible;

        public VisibilityConverter(Func<object, bool> isVisible)
        {
            _isVisible = isVisible;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _isVisible(value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
