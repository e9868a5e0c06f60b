/*
 * Exposes localized texts as static properties. Each one is looked up by its own name through the
 * inherited ResourceManager and Culture.
 */
namespace Belbeno.Oik.Web.ClientX.Resources.Localization;

/// <summary>
/// The client's texts (L.resx) by key: the keys of <see cref="LocalizedStrings"/> and the top-panel
/// widgets' own.
/// </summary>
public class L : LocalizedStrings
{
    /// <summary>
    /// The private constructor leaves only the static members for use.
    /// </summary>
    private L()
    {
    }

    /// <summary>
    /// Looks the key up on every read, so a changed Culture shows at the next access.
    /// ResourceManager.GetString returns null for a missing key.
    /// </summary>
    private static string Get(string key) => ResourceManager.GetString(key, Culture);

    /// <summary>
    /// nameof keeps each key equal to its property name, so the resource must be named exactly like
    /// the property.
    /// </summary>
    public static string TopPanel__FskWidget_ServerOffline => Get(nameof(TopPanel__FskWidget_ServerOffline));
    public static string TopPanel__FskWidget_ServerOnline => Get(nameof(TopPanel__FskWidget_ServerOnline));
    public static string TopPanel__ServerWidget_IsOffline => Get(nameof(TopPanel__ServerWidget_IsOffline));
    public static string TopPanel__ServerWidget_Server => Get(nameof(TopPanel__ServerWidget_Server));
    public static string TopPanel__SoundWidget_IsDisabled => Get(nameof(TopPanel__SoundWidget_IsDisabled));
    public static string TopPanel__SoundWidget_Resume => Get(nameof(TopPanel__SoundWidget_Resume));
    public static string TopPanel__SoundWidget_Suspend => Get(nameof(TopPanel__SoundWidget_Suspend));
    public static string TopPanel__SoundWidget_SuspensionIsDisabled => Get(nameof(TopPanel__SoundWidget_SuspensionIsDisabled));

    /// <summary>
    /// The same lookup serves the app-level and events-archive texts.
    /// </summary>
    public static string App_AccessDenied => Get(nameof(App_AccessDenied));
    public static string App_NotFound => Get(nameof(App_NotFound));
    public static string EventsArchive__Filter_SourceUnion => Get(nameof(EventsArchive__Filter_SourceUnion));
    public static string EventsArchive__Filter_SourceTmEvents => Get(nameof(EventsArchive__Filter_SourceTmEvents));
    public static string EventsArchive__Filter_SourceUserActions => Get(nameof(EventsArchive__Filter_SourceUserActions));
}
