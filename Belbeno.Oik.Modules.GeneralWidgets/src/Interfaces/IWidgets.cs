/*
 * Empty marker interfaces over IWidget. None adds members, so each serves only as a distinct type
 * by which one widget variant is exported and found.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Interfaces
{
    // Contracts under which the widgets of this module are exported and registered
    // (WidgetAttribute.DocumentType); one per widget and size.
    public interface IAnalogClock1X1Widget : IWidget { }
    /// <summary>
    /// The 1X1 and 2X2 clocks are separate contracts, so each size is registered as its own widget
    /// even when both share one implementation.
    /// </summary>
    public interface IAnalogClock2X2Widget : IWidget { }
    public interface IConnectivityWidget : IWidget { }
    public interface IDate3X1Widget : IWidget { }
    public interface IDate5X3Widget : IWidget { }
    public interface IDateAndTime2X1Widget : IWidget { }
    public interface IDateAndTime5X3Widget : IWidget { }
    public interface IFskDynamic1X1Widget : IWidget { }
    public interface IFskDynamic2X2Widget : IWidget { }
    public interface IFskStatic1X1Widget : IWidget { }
    public interface IFskStatic2X2Widget : IWidget { }
    public interface IIndicatorDate2X1Widget : IWidget { }
    public interface IIndicatorDate4X2Widget : IWidget { }
    public interface IIndicatorDateWithYear3X1Widget : IWidget { }
    public interface IIndicatorDateWithYear6X2Widget : IWidget { }
    public interface IIndicatorTime2X1Widget : IWidget { }
    public interface IIndicatorTime4X2Widget : IWidget { }
    public interface IIndicatorTimeWithSeconds3X1Widget : IWidget { }
    public interface IIndicatorTimeWithSeconds6X2Widget : IWidget { }
    public interface ILockUiWidget : IWidget { }
    public interface ILogoutWidget : IWidget { }
    /// <summary>
    /// The Open... contracts give each opener tile its own type. Two parts exporting the same
    /// contract would both match an import by that type.
    /// </summary>
    public interface IOpenBookmarkWidget : IWidget { }
    /// <summary>
    /// OpenChartWidgetViewModel exports this type and names it as its DocumentType, so renaming it
    /// must change both places.
    /// </summary>
    public interface IOpenChartWidget : IWidget { }
    public interface IOpenCimSchemeWidget : IWidget { }
    public interface IOpenDocumentByTagWidget : IWidget { }
    public interface IOpenDocumentCatalogWidget : IWidget { }
    public interface IOpenDocumentWidget : IWidget { }
    public interface IOpenEventsArchiveWidget : IWidget { }
    public interface IOpenMapWidget : IWidget { }
    public interface IOpenOscillogramWidget : IWidget { }
    public interface IOpenPlacardsWidget : IWidget { }
    public interface IOpenTmAnalogLookupWidget : IWidget { }
    public interface IOpenTmStatusLookupWidget : IWidget { }
    public interface IOpenTmTagListWidget : IWidget { }
    /// <summary>
    /// OpenTmTreeBrowserWidgetViewModel exports this type and names it in its Widget attribute.
    /// </summary>
    public interface IOpenTmTreeBrowserWidget : IWidget { }
    public interface IServerName2X1Widget : IWidget { }
    public interface IServerName3X1Widget : IWidget { }
    public interface IStartProcessWidget : IWidget { }
    public interface ITgk2Dynamic2X1Widget : IWidget { }
    public interface ITime2X1Widget : IWidget { }
    public interface ITime5X3Widget : IWidget { }
    public interface IUiProfilesWidget : IWidget { }
    public interface IUserCategory2X1Widget : IWidget { }
    public interface IUserCategory3X1Widget : IWidget { }
    public interface IUserName2X1Widget : IWidget { }
    public interface IUserName3X1Widget : IWidget { }
}
