using System;
using System.Globalization;
using System.Windows.Data;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Events.Widgets.Common;

/// <summary>
/// Whether a tile's key is set: true for a VarKey that is not null or empty (the tiles' XAML
/// reads it as the condition of their click behaviour).
/// </summary>
public class VarKeyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => !VarKey.IsNull(value as VarKey);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
