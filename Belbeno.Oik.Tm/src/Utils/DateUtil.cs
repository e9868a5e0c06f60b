using System;

namespace Belbeno.Oik.Tm.Utils
{
  /// <summary>Unix time (seconds since 1970-01-01 UTC) to and from DateTime.</summary>
  public static class DateUtil
  {
    /// <summary>Local time of a UTC unix timestamp plus milliseconds.</summary>
    public static DateTime GetDateTimeFromTimestamp(long timestamp, int milliseconds = 0)
    {
      return DateTimeOffset.FromUnixTimeSeconds(timestamp).AddMilliseconds(milliseconds).LocalDateTime;
    }

    /// <summary>Unix timestamp of a time; an unspecified kind counts as local time.</summary>
    public static long GetUtcTimestampFromDateTime(DateTime dateTime)
    {
      var utc = dateTime.Kind == DateTimeKind.Utc ? dateTime : dateTime.ToUniversalTime();
      return new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeSeconds();
    }
  }
}
