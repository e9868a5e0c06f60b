using System;
using System.Globalization;

namespace Belbeno.Oik.Utils;

/// <summary>
/// Lenient conversions for values read from XML attributes, the command line and the clipboard:
/// text is read with the invariant culture, and what cannot be converted gives the default.
/// </summary>
public static class ConvertUtils
{
    /// <summary>
    /// Parses an enum (by name, flags as "A, B", or number) or any other IConvertible type.
    /// </summary>
    public static T Parse<T>(string value, T defaultValue)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return defaultValue;
        }

        var type = typeof(T);
        if (type.IsEnum)
        {
            return Enum.TryParse(type, value, true, out var result) ? (T)result : defaultValue;
        }

        try
        {
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
        {
            return defaultValue;
        }
    }

    public static int ParseInt(string value, int defaultValue = 0)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
    }

    public static bool ParseBool(string value, bool defaultValue)
    {
        return bool.TryParse(value, out var result) ? result : defaultValue;
    }

    /// <summary>
    /// Reads a date written with the invariant culture; null when there is none.
    /// </summary>
    public static DateTime? ParseDateTime(string value)
    {
        return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : null;
    }

    /// <summary>
    /// Takes a comma as well as a point for the decimal separator. "NaN" and "Infinity" are read too.
    /// </summary>
    public static double ParseDoubleEx(this string value, double defValue = double.NaN)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return defValue;
        }

        return double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : defValue;
    }

    /// <summary>
    /// Converts a number or numeric text to int; fractions are rounded.
    /// </summary>
    public static int ToInt(object value, int defaultValue)
    {
        if (value == null)
        {
            return defaultValue;
        }

        try
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
        {
            return defaultValue;
        }
    }

    public static string ToBase16String(byte[] bytes, bool upperCase)
    {
        if (bytes == null)
        {
            return null;
        }

        var hex = Convert.ToHexString(bytes);
        return upperCase ? hex : hex.ToLowerInvariant();
    }

    /// <summary>
    /// Null becomes DBNull.Value for a database parameter.
    /// </summary>
    public static object ToDbNull(this object value)
    {
        return value ?? DBNull.Value;
    }
}
