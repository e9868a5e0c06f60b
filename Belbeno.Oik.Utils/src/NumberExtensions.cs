/*
 * Formats a float with a fixed decimal separator, a dot or a comma, instead of the current
 * culture's.
 */
using System.Globalization;

namespace Belbeno.Oik.Utils;

public static class NumberExtensions
{
    public static string ToStringWithDotSeparator(this float number)
    {
        return number.ToString(new NumberFormatInfo { NumberDecimalSeparator = "." });
    }
    public static string ToStringWithCommaSeparator(this float number)
    {
        return number.ToString(new NumberFormatInfo { NumberDecimalSeparator = "," });
    }
}
