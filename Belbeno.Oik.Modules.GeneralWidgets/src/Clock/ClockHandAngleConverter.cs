using System;
using System.Globalization;
using System.Windows.Data;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Turns the dial tiles' CurrentTime into a hand's angle in degrees from 12 o'clock; the
    /// parameter names the hand ("Hour" or "Minute").
    /// </summary>
    public sealed class ClockHandAngleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not DateTime time)
                return 0d;

            return (parameter as string) == "Hour"
                ? time.Hour % 12 * 30d + time.Minute * 0.5
                : time.Minute * 6d + time.Second * 0.1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
