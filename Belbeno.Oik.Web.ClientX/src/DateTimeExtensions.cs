namespace Belbeno.Oik.Web.ClientX;

// In the root namespace, so the chart options (which import only ApexCharts) find them too.
public static class DateTimeExtensions
{
    public static long ToUnixTimeMilliseconds(this DateTime time) => new DateTimeOffset(time).ToUnixTimeMilliseconds();

    public static DateTime StripSeconds(this DateTime time) => time.AddTicks(-(time.Ticks % TimeSpan.TicksPerMinute));

    public static DateTime StripMilliSeconds(this DateTime time) => time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));
}
