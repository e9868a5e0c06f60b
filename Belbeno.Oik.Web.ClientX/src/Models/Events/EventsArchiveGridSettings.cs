/*
 * Builds the events archive grid's column settings from the saved per-column records. When no
 * record matches a column, that column falls back to its built-in visibility. Objects come only
 * from Create, which sets every column, so the null! initialisers are never read as null.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;

namespace Belbeno.Oik.Web.ClientX.Models.Events;

/// <summary>The events archive grid's columns as the user left them (the alerts grid's way).</summary>
public class EventsArchiveGridSettings
{
    public GridColumnSettings Importance { get; private init; } = null!;
    public GridColumnSettings Time { get; private init; } = null!;
    public GridColumnSettings Text { get; private init; } = null!;
    public GridColumnSettings StateString { get; private init; } = null!;
    public GridColumnSettings TypeString { get; private init; } = null!;
    public GridColumnSettings Username { get; private init; } = null!;
    public GridColumnSettings TmAddr { get; private init; } = null!;
    public GridColumnSettings NoteComment { get; private init; } = null!;
    public GridColumnSettings NoteTime { get; private init; } = null!;
    public GridColumnSettings NoteTagName { get; private init; } = null!;
    public GridColumnSettings Actions { get; private init; } = null!;

    private EventsArchiveGridSettings()
    {
    }

    public static EventsArchiveGridSettings Create(List<GridSettingsResponse.Dto> dtos)
    {
        // Looks up a column by its unique name and takes the first match. A null list or no match
        // gives the default visibility with display index 0.
        GridColumnSettings FindOrDefault(string uniqueName, bool defaultIsVisible)
        {
            var dto = dtos?.FirstOrDefault(dto => dto.UniqueName == uniqueName);
            return dto != null
                ? new GridColumnSettings(dto.IsVisible, dto.DisplayIndex)
                : new GridColumnSettings(defaultIsVisible, 0);
        }

        // Visible by default are importance, time, text, state, user and actions. Type, address
        // and the three note columns start hidden.
        return new EventsArchiveGridSettings
        {
            Importance = FindOrDefault("Importance", true),
            Time = FindOrDefault("Time", true),
            Text = FindOrDefault("Text", true),
            StateString = FindOrDefault("StateString", true),
            TypeString = FindOrDefault("TypeString", false),
            Username = FindOrDefault("Username", true),
            TmAddr = FindOrDefault("TmAddr", false),
            NoteComment = FindOrDefault("NoteComment", false),
            NoteTime = FindOrDefault("NoteTime", false),
            NoteTagName = FindOrDefault("NoteTagName", false),
            Actions = FindOrDefault("Actions", true),
        };
    }
}
