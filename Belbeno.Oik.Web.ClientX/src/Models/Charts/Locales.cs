/*
 * Supplies a chart locale for the ApexCharts component. Its month and weekday names, their short
 * forms and the toolbar captions all come from members of L, so the chart shows those texts
 * instead of its built-in ones.
 */
using ApexCharts;
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Models.Charts;

public static class Locales
{
    /// <summary>
    /// Because the property is expression-bodied, each read builds a new ChartLocale and reads the
    /// L members again; nothing is cached. Name becomes the string "CustomLocale" through nameof,
    /// and chart options would use that name to select this locale. List position carries meaning:
    /// months run from January to December, and weekdays start at Sunday, in both the full and the
    /// short lists. Reordering or dropping an entry would shift every later label by one slot.
    /// </summary>
    public static ChartLocale CustomLocale => new ChartLocale
    {
        Name = nameof(CustomLocale),
        Options = new LocaleOptions
        {
            Months = new List<string>()
            {
                L.Chart_Months_January,
                L.Chart_Months_February,
                L.Chart_Months_March,
                L.Chart_Months_April,
                L.Chart_Months_May,
                L.Chart_Months_June,
                L.Chart_Months_July,
                L.Chart_Months_August,
                L.Chart_Months_September,
                L.Chart_Months_October,
                L.Chart_Months_November,
                L.Chart_Months_December
            },
            Days = new List<string>()
            {
                L.Chart_Days_Sunday,
                L.Chart_Days_Monday,
                L.Chart_Days_Tuesday,
                L.Chart_Days_Wednesday,
                L.Chart_Days_Thursday,
                L.Chart_Days_Friday,
                L.Chart_Days_Saturday
            },
            ShortMonths = new List<string>()
            {
                L.Chart_Short_Months_January,
                L.Chart_Short_Months_February,
                L.Chart_Short_Months_March,
                L.Chart_Short_Months_April,
                L.Chart_Short_Months_May,
                L.Chart_Short_Months_June,
                L.Chart_Short_Months_July,
                L.Chart_Short_Months_August,
                L.Chart_Short_Months_September,
                L.Chart_Short_Months_October,
                L.Chart_Short_Months_November,
                L.Chart_Short_Months_December
            },
            ShortDays = new List<string>()
            {
                L.Chart_Short_Days_Sunday,
                L.Chart_Short_Days_Monday,
                L.Chart_Short_Days_Tuesday,
                L.Chart_Short_Days_Wednesday,
                L.Chart_Short_Days_Thursday,
                L.Chart_Short_Days_Friday,
                L.Chart_Short_Days_Saturday
            },
            Toolbar = new LocaleToolbar()
            {
                Pan = L.Chart_Toolbar_Pan,
                Reset = L.Chart_Toolbar_Reset,
                Selection = L.Chart_Toolbar_Selection,
                SelectionZoom = L.Chart_Toolbar_SelectionZoom,
                ZoomIn = L.Chart_Toolbar_ZoomIn,
                ZoomOut = L.Chart_Toolbar_ZoomOut
            }
        }
    };
}
