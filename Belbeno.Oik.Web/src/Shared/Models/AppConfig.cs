/*
 * Turns the app configuration DTOs into client models for the main menu's placement and its
 * widgets. Each CreateFromDto falls back instead of passing odd input through. A menu location
 * outside the enum becomes Top, and a widget type name that matches no member becomes Unknown.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;

namespace Belbeno.Oik.Web.Shared.Models;

public enum MainMenuLocation
{
    None = -1,
    Top = 0,
    Left = 1,
}

public class MainMenuConfig
{
    public MainMenuLocation Location { get; set; } = MainMenuLocation.Top;

    /// <summary>
    /// Example: 1 is defined and gives Left, while 2 is not defined and gives Top. -1 is defined,
    /// so None is kept.
    /// </summary>
    public static MainMenuConfig CreateFromDto(AppConfigResponse.MainMenuDto dto) =>
        new() { Location = Enum.IsDefined(typeof(MainMenuLocation), dto.Location) ? (MainMenuLocation)dto.Location : MainMenuLocation.Top };
}

/// <summary>A widget of a top panel or of the home page.</summary>
public class WidgetConfig
{
    public WidgetType Type { get; set; }
    /// <summary>In grid cells; the widget's own default when 0.</summary>
    public int Width { get; set; }
    public bool IsHiddenOnMobile { get; set; }
    public CustomIconConfig? CustomIcon { get; set; }
    public string? Uri { get; set; }
    /// <summary>The widget's subject: a document id, a tag's address, the key's statuses.</summary>
    public string? Data { get; set; }

    public static WidgetConfig CreateFromDto(AppConfigResponse.WidgetDto dto) => new()
    {
        Type = Enum.TryParse<WidgetType>(dto.Type, true, out var type) ? type : WidgetType.Unknown,
        Width = dto.Width,
        IsHiddenOnMobile = dto.IsHiddenOnMobile,
        CustomIcon = dto.CustomIcon is null ? null : new CustomIconConfig { Url = dto.CustomIcon.Url, Title = dto.CustomIcon.Title },
        Uri = dto.Uri,
        Data = dto.Data,
    };
}

/// <summary>A custom widget's picture and its title.</summary>
public class CustomIconConfig
{
    public string Url { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
}

public enum WidgetType
{
    /// <summary>
    /// Unknown is the zero value, so a WidgetConfig created without setting Type also reads as
    /// Unknown.
    /// </summary>
    Unknown = 0,
    MainMenu,
    HamburgerLink,
    CompanyLogo,
    Title,
    PageTitle,
    PageIcon,
    AlarmClockWithDate,
    DateTime,
    ServerTime,
    EmergencyEventCounter,
    Alerts,
    AlertsBars,
    Theme,
    Settings,
    Sound,
    Fsk,
    Logout,
    UserName,
    UserCategory,
    UserNameCategory,
    TelecontrolKey,
    ChartLink,
    CustomIcon,
    Document,
    DocumentCatalog,
    EventsArchive,
    LastCimDispatcherScheme,
    LastDispatcherScheme,
    LastExcelDashboard,
    LastPdfReport,
    LastReport,
    LastSvgScheme,
    Placards,
    TmAnalog,
    TmAnalogLookup,
    TmStatusLookup,
    TmTagLists,
    TmTree,
}
