/*
 * Builds the client's grid settings from a server response, converting the alerts and events
 * archive parts each through its own Create factory.
 */
using Belbeno.Oik.Web.ClientX.Models.Alerts;
using Belbeno.Oik.Web.ClientX.Models.Events;
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;

namespace Belbeno.Oik.Web.ClientX.Models;

public class GridSettings
{
    /// <summary>
    /// The private init lets only this class set these; Create sets both, replacing the null!
    /// placeholder.
    /// </summary>
    public AlertsGridSettings Alerts { get; private init; } = null!;
    
    public EventsArchiveGridSettings EventsArchive { get; private init; } = null!;

    public static GridSettings Create(GridSettingsResponse dto)
    {
        return new GridSettings()
        {
            Alerts = AlertsGridSettings.Create(dto.Alerts),
            EventsArchive = EventsArchiveGridSettings.Create(dto.EventsArchive),
        };
    }
}
