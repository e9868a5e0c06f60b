/*
 * Extension helpers for the start and end of a calendar day and a compact text form of a TimeSpan.
 */
using System.Text;

namespace Belbeno.Oik.Webadmin.Extensions;

public static class DateTimeExtensions
{
    public static DateTime StartOfDay(this DateTime date)
    {
        // No DateTimeKind is passed, so both results have Unspecified kind and the input's kind is
        // dropped.
        return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, 0);
    }

    public static DateTime EndOfDay(this DateTime date)
    {
        return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, 999);
    }

    public static string HumanReadableTimeSpan(this TimeSpan timeSpan, bool with_ms = false)
    {
        if (timeSpan.TotalMilliseconds == 0)
        {
            if (with_ms)
                return "0ms";

            return "0s";
        }
        StringBuilder sb = new StringBuilder();
        Action<int, StringBuilder, int> AppendUnit = (int val, StringBuilder displayunit, int zeroplaces) =>
        {
            if (val > 0)
            {
                // For hours this becomes " {0:D2}h", so 1 day, 2 hours and 5 seconds gives "1d 02h
                // 05s" after trimming. Units of zero or less are left out, so a span under one
                // second without milliseconds yields an empty string.
                string format = " {0:DZ}X"
                    .Replace("X", displayunit.ToString())
                    .Replace("Z", zeroplaces.ToString());
                sb.AppendFormat(format, val);
            }
        };

        AppendUnit(timeSpan.Days, new StringBuilder("d"), 1);
        AppendUnit(timeSpan.Hours, new StringBuilder("h"), 2);
        AppendUnit(timeSpan.Minutes, new StringBuilder("m"), 2);
        AppendUnit(timeSpan.Seconds, new StringBuilder("s"), 2);
        if (with_ms)
        {
            AppendUnit(timeSpan.Milliseconds, new StringBuilder("ms"), 3);
        }
        return sb.ToString().TrimStart();
    }
}
