/*
 * Contracts for the settings endpoints: the global and user settings returned as raw bytes, the
 * column settings for two grids, the scheme colors and the app layout config. None of these
 * classes overrides RequiredPermission. The two byte endpoints take EmptyEndpointRequest and
 * derive from EndpointWithBytesResponseData, so no response DTO is defined for them. The other
 * endpoints return the typed responses below.
 */
using System.Text.Json.Serialization;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Settings;

/// <summary>The global settings as stored (JSON); the client parses them itself.</summary>
public class GlobalSettingsData : EndpointWithBytesResponseData<EmptyEndpointRequest>
{
    public override string Route => "/api/settings/global";
}

/// <summary>The signed-in user's settings as stored (JSON); the client parses them itself.</summary>
public class UserSettingsData : EndpointWithBytesResponseData<EmptyEndpointRequest>
{
    public override string Route => "/api/settings/user";
}

public class GridSettingsData : EndpointWithoutRequestData<GridSettingsResponse>
{
    public override string Route => "/api/settings/grid";
}

public class GridSettingsResponse : EndpointResponse
{
    /// <summary>
    /// The same column Dto serves the alerts grid (al) and the events archive grid (ev).
    /// </summary>
    [JsonPropertyName("al")] public List<Dto> Alerts { get; set; } = new();
    [JsonPropertyName("ev")] public List<Dto> EventsArchive { get; set; } = new();

    public class Dto
    {
        /// <summary>
        /// Each column is keyed by un. ix gives its display index and v its visibility, both apart
        /// from where it sits in the list.
        /// </summary>
        [JsonPropertyName("un")] public string UniqueName { get; set; } = string.Empty;
        [JsonPropertyName("v")] public bool IsVisible { get; set; }
        [JsonPropertyName("ix")] public int DisplayIndex { get; set; }
    }
}

public class SchemeCustomizationsData : EndpointWithoutRequestData<SchemeCustomizationsResponse>
{
    public override string Route => "/api/settings/scheme-customizations";
}

public class SchemeCustomizationsResponse : EndpointResponse
{
    [JsonPropertyName("c")] public List<Dto> Customizations { get; set; } = new();

    public class Dto
    {
        /// <summary>1 dispatch leader, 2 dispatch area, 3 dispatch controller, other: a voltage level.</summary>
        [JsonPropertyName("id")] public int CustomizationId { get; set; }
        /// <summary>
        /// Value and VoltageLevel have no initializer, so unlike Color they can be null.
        /// </summary>
        [JsonPropertyName("v")] public string Value { get; set; }
        [JsonPropertyName("vl")] public string VoltageLevel { get; set; }
        /// <summary>"R,G,B" or "#RRGGBB".</summary>
        [JsonPropertyName("col")] public string Color { get; set; } = string.Empty;
    }
}

public class AppConfigData : EndpointWithoutRequestData<AppConfigResponse>
{
    public override string Route => "/api/settings/app-config";
}

/// <summary>Only what is set replaces the client's defaults.</summary>
public class AppConfigResponse : EndpointResponse
{
    /// <summary>
    /// home, menu and top have no initializer, so each is null when the server does not set it.
    /// That null is what leaves the client's default in place.
    /// </summary>
    [JsonPropertyName("home")] public string HomePageUri { get; set; }
    [JsonPropertyName("menu")] public MainMenuDto MainMenu { get; set; }
    [JsonPropertyName("top")] public List<PanelDto> TopPanels { get; set; }

    public class MainMenuDto
    {
        [JsonPropertyName("loc")] public int Location { get; set; }
    }

    public class PanelDto
    {
        [JsonPropertyName("hm")] public bool IsHiddenOnMobile { get; set; }
        /// <summary>
        /// None of the three widget lists is initialized, so any of them can be null, not just
        /// empty.
        /// </summary>
        [JsonPropertyName("l")] public List<WidgetDto> LeftWidgets { get; set; }
        [JsonPropertyName("c")] public List<WidgetDto> CenterWidgets { get; set; }
        [JsonPropertyName("r")] public List<WidgetDto> RightWidgets { get; set; }
    }

    public class CustomIconDto
    {
        /// <summary>
        /// Unlike most members of this response, url and title default to empty strings.
        /// </summary>
        [JsonPropertyName("url")] public string Url { get; set; } = string.Empty;
        [JsonPropertyName("title")] public string Title { get; set; } = string.Empty;
    }

    public class WidgetDto
    {
        [JsonPropertyName("t")] public string Type { get; set; } = string.Empty;
        [JsonPropertyName("w")] public int Width { get; set; }
        [JsonPropertyName("hm")] public bool IsHiddenOnMobile { get; set; }
        /// <summary>
        /// ic, u and d have no initializer and can be null, while t defaults to an empty string and
        /// w to 0.
        /// </summary>
        [JsonPropertyName("ic")] public CustomIconDto CustomIcon { get; set; }
        [JsonPropertyName("u")] public string Uri { get; set; }
        [JsonPropertyName("d")] public string Data { get; set; }
    }
}
