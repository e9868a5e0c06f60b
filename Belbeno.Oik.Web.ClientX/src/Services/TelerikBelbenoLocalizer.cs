/*
 * Supplies Telerik component text from TelerikMessages resources in that class's Culture,
 * returning an empty string for a missing key.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Telerik.Blazor.Services;

namespace Belbeno.Oik.Web.ClientX.Services;

public class TelerikBelbenoLocalizer : ITelerikStringLocalizer
{
    public string this[string name]
        => GetStringFromResource(name);

    public string GetStringFromResource(string key)
        => TelerikMessages.ResourceManager.GetString(key, TelerikMessages.Culture) ?? string.Empty;
}
