using Belbeno.Oik.Webadmin.Resources.Localization;
using Telerik.Blazor.Services;

namespace Belbeno.Oik.Webadmin.Services;

/// <summary>
/// Localize telerik components
/// </summary>
public class TelerikBelbenoLocalizer : ITelerikStringLocalizer
{
    public string this[string name] => GetStringFromResource(name);

    /// <summary>
    /// Retrieves a resource string for the specified key
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public string GetStringFromResource(string key)
    {
        // Missing keys yield an empty string rather than null, so components get no text instead
        // of failing.
        return TelerikMessages.ResourceManager.GetString(key, TelerikMessages.Culture) ?? string.Empty;
    }
}
