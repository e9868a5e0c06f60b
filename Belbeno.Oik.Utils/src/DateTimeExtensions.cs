using System;

namespace Belbeno.Oik.Utils;

/// <summary>The start of the day or hour of a time (its kind kept), as the archive filters' defaults take them.</summary>
public static class DateTimeExtensions
{
    public static DateTime StartOfDay(this DateTime value) => value.Date;

    public static DateTime StartOfHour(this DateTime value) => new(value.Year, value.Month, value.Day, value.Hour, 0, 0, value.Kind);
}
