using System;
using System.Globalization;
using System.Windows.Data;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Converters
{
    /// <summary>
    /// Shared converter instances for views that set converters from code (property grid rows).
    /// </summary>
    public static class Converters
    {
        public static IValueConverter BoolToTextConverter { get; } = new BoolToTextConverter();
    }

    /// <summary>
    /// Shows a yes/no value as the texts of the BoolPresentation given as parameter (the default
    /// one when none is given), and reads such a text back.
    /// </summary>
    public class BoolToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var presentation = parameter as BoolPresentation ?? BoolPresentation.Default;
            return value is bool b ? (b ? presentation.TrueText : presentation.FalseText) : presentation.NullText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var presentation = parameter as BoolPresentation ?? BoolPresentation.Default;
            var text = value as string;
            if (text == presentation.TrueText) return true;
            if (text == presentation.FalseText) return false;
            return null;
        }
    }
}
