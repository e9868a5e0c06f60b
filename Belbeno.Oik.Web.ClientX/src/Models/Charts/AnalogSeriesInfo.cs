/*
 * Groups a series' name, unit, precision and its list of AnalogRetroPoint samples, with empty
 * defaults for strings and list.
 */
#nullable disable

namespace Belbeno.Oik.Web.ClientX.Models.Charts;

public class AnalogSeriesInfo
{
    public string AnalogName { get; set; } = string.Empty;


    public string AnalogUnit { get; init; } = string.Empty;

    public byte Precision { get; init; }

    public List<AnalogRetroPoint> Points { get; set; } = [];
}
