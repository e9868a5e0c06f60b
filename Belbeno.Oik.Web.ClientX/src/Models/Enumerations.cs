/*
 * Holds the enumerations for tag filtering, page icons, sound slots and telemetry tree node kinds.
 * No member has an explicit value, so each number is its declaration position. For example, Status
 * is 6 and Event3 is 3.
 */
using System.ComponentModel.DataAnnotations;

namespace Belbeno.Oik.Web.ClientX.Models;

public enum ShowTmTags
{
    All,
    AnalogOnly,
    StatusOnly
}

public enum PageIcon
{
    None,
    Home,
    DocumentCatalog,
    EventsArchive,
    TmStatusLookup,
    TmAnalogLookup,
    TmTree,
    TmTagList,
    Placards,
    Chart,
    Scheme,
    CimScheme,
    Svg,
    Report,
    Pdf,
    Alerts,
    Globe,
    ExcelDashboard
}

public enum SoundEntity : int
{
    Event0,
    Event1,
    Event2,
    Event3
}

public enum TmTreeItemType
{
    Root,
    Channel,
    Rtu,
    CategoryAnalog,
    CategoryStatus,
    Analog,
    Status
}
