/*
 * Colours an accumulator value by its TmFlags for WPF bindings, returning either a Color or a
 * SolidColorBrush depending on the target type. Values with either alert bit set show white, and
 * all other flag values show green.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Converters;

public class TmAccumFlagsToColorConverter : IValueConverter
{
    /// <summary>
    /// Bit masks tested with HasFlag against the bound flags.
    /// </summary>
    private const TmFlags Alerted = (TmFlags)0x0001;
    private const TmFlags SpAlert = (TmFlags)0x8000;

    public object Convert(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        // Only a target type of exactly Color or Brush gets a converted value.
        if (TryGetColorFromTmAccumFlags(value, out var color))
        {
            if (targetType == typeof(Color))
                return color;
            if (targetType == typeof(Brush))
                return new SolidColorBrush(color);
        }
        // Non-TmFlags input, or any other target type, passes through unchanged.
        return value;
    }

    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static bool TryGetColorFromTmAccumFlags(object value, out Color color)
    {
        if (value is not TmFlags flagsList)
        {
            color = default;
            return false;
        }
        // Every TmFlags value yields a colour. For example, flags 0x8001 or 0x0001 give white, and
        // 0x0000 gives green.
        if (flagsList.HasFlag(Alerted) || flagsList.HasFlag(SpAlert))
        {
            color = Color.FromRgb(255, 255, 255);
            return true;
        }
        else
        { 
            color = Color.FromRgb(0, 255, 0);
            return true;
        }
    }
}
