using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Belbeno.Oik.Modules.TmBrowser.Common;

/// <summary>
/// True shows the element, anything else collapses it; one shared instance is used from XAML.
/// </summary>
public sealed class BoolVis : IValueConverter
{
    public static readonly BoolVis Inst = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is true ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is Visibility.Visible;
}
