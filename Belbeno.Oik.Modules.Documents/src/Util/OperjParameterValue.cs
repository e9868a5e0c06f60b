/*
 * Converts date-time parameter values between a fixed invariant text form used for storage and
 * DateTime, and reads values in other common forms leniently.
 */
using System;
using System.Globalization;

namespace Belbeno.Oik.Modules.Documents.Util
{
    /// <summary>
    /// Формат значений параметров вне главных колонок ГД («НАЧАЛО», «КОНЕЦ», «ОТКЛЮЧАЕМ ДО» и т.п.).
    /// </summary>
    public static class OperjParameterValue
    {
        public const string DateTimeValueFormat = "yyyy-MM-dd HH:mm";
        public const string DateTimeDisplayFormat = "dd.MM.yyyy HH:mm";

        public static string FormatDateTime(DateTime? dateTime)
        {
            // Null becomes an empty string, and seconds are dropped because the format stops at
            // minutes.
            return dateTime?.ToString(DateTimeValueFormat, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        public static DateTime? ParseDateTime(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            // Tries the exact stored format first, then the Russian, invariant and current
            // cultures in that order. A value typed in day.month.year form is therefore read
            // day-first by the Russian culture before the invariant culture could read it
            // month-first.
            if (DateTime.TryParseExact(value, DateTimeValueFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                return parsed;
            if (DateTime.TryParse(value, CultureInfo.GetCultureInfo("ru-RU"), DateTimeStyles.None, out parsed))
                return parsed;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                return parsed;
            if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
                return parsed;
            return null;
        }
    }
}
