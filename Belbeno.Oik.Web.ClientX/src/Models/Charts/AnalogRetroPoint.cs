/*
 * One chart sample: optional value and time, with a settable unreliability flag.
 */
#nullable disable

namespace Belbeno.Oik.Web.ClientX.Models.Charts;

public class AnalogRetroPoint
{
    public decimal? Value { get; init; }

    public DateTime? Time { get; init; }


    public bool IsUnreliable { get; set; }
}
