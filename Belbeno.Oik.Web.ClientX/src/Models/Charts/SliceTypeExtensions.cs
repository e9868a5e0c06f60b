/*
 * Gives each SliceType a caption from L; Day, Hour and Tracking each have their own text, and any
 * other value shows as "-".
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Models.Charts;

public static class SliceTypeExtensions
{
    public static string ToDisplayName(this SliceType value)
    {
        return value switch
        {
            SliceType.Day => L.Chart_Days,
            SliceType.Hour => L.Chart_Hours,
            SliceType.Tracking => L.Chart_Tracking,
            _ => "-"
        };
    }
}
