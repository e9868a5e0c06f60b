/*
 * Chart-versus-table presentation and the slice kind used for chart data.
 */
using System.Text.Json.Serialization;

namespace Belbeno.Oik.Web.ClientX.Models.Charts;

public enum PresentationType
{
    Chart,
    Table
}

public enum SliceType
{
    Day,
    Hour,
    Tracking
}
