/*
 * Supplies a ResourceManager, created on first use, for the TelerikMessages resources, plus a
 * settable culture.
 */
namespace Belbeno.Oik.Web.ClientX.Resources.Localization;

/// <summary>The texts of the Telerik components (TelerikMessages.resx) by their message keys.</summary>
public class TelerikMessages
{
    private static System.Resources.ResourceManager _resourceManager;

    private TelerikMessages()
    {
    }

    /// <summary>
    /// Created on first access for this base name in this assembly and reused afterwards.
    /// </summary>
    public static System.Resources.ResourceManager ResourceManager =>
        _resourceManager ??= new System.Resources.ResourceManager(
            "Belbeno.Oik.Web.ClientX.Resources.Localization.TelerikMessages", typeof(TelerikMessages).Assembly);

    /// <summary>
    /// Stays null until it is set.
    /// </summary>
    public static System.Globalization.CultureInfo Culture { get; set; }
}
