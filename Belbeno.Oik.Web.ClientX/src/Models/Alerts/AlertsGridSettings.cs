/*
 * Builds the alert grid's column layout from per-column settings DTOs. Create is the only way to
 * get an instance, because the constructor is private and the properties are init-only. Each
 * column takes its stored visibility and display index, or a fallback when no DTO matches its
 * name.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;

namespace Belbeno.Oik.Web.ClientX.Models.Alerts;

public class AlertsGridSettings
{
    public GridColumnSettings Importance { get; private init; }
    public GridColumnSettings OnTime { get; private init; }
    public GridColumnSettings OffTime { get; private init; }
    public GridColumnSettings Name { get; private init; }
    public GridColumnSettings Type { get; private init; }
    public GridColumnSettings CurrentValue { get; private init; }
    public GridColumnSettings CurrentValueTime { get; private init; }
    public GridColumnSettings Acked { get; private init; }
    public GridColumnSettings TmAddr { get; private init; }
    public GridColumnSettings Actions { get; private init; }

    private AlertsGridSettings()
    {
    }

    public static AlertsGridSettings Create(List<GridSettingsResponse.Dto> dtos)
    {
        // Takes the first DTO whose UniqueName matches exactly. When none matches, the column gets
        // its default visibility and display index 0; for example, an empty list leaves Type,
        // CurrentValueTime and TmAddr hidden and every other column shown.
        GridColumnSettings FindOrDefault(string uniqueName, bool defaultIsVisible)
        {
            var dto = dtos.FirstOrDefault(dto => dto.UniqueName == uniqueName);
            return dto != null
                ? new GridColumnSettings(dto.IsVisible, dto.DisplayIndex)
                : new GridColumnSettings(defaultIsVisible, 0);
        }

        // Some lookup keys differ from the property names: Name reads "Alert.Name", Type reads
        // "Alert.Type" and Acked reads "Ack".
        return new AlertsGridSettings
        {
            Importance = FindOrDefault("Importance", true),
            OnTime = FindOrDefault("OnTime", true),
            OffTime = FindOrDefault("OffTime", true),
            Name = FindOrDefault("Alert.Name", true),
            Type = FindOrDefault("Alert.Type", false),
            CurrentValue = FindOrDefault("CurrentValue", true),
            CurrentValueTime = FindOrDefault("CurrentValueTime", false),
            Acked = FindOrDefault("Ack", true),
            TmAddr = FindOrDefault("TmAddr", false),
            Actions = FindOrDefault("Actions", true),
        };
    }
}
