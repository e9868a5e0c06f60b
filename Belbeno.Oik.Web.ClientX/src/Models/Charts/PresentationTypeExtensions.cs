/*
 * Turns a PresentationType into a UI caption; any value other than Chart or Table, such as an
 * undefined cast number, shows as "-".
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Models.Charts;

public static class PresentationTypeExtensions
{
    public static string ToDisplayName(this PresentationType value)
    {
        return value switch
        {
            PresentationType.Chart => L.Chart_PresentChart,
            PresentationType.Table => L.Chart_PresentTable,
            _ => "-"
        };
    }
}
