using System.Windows;
using System.Windows.Media;

namespace AppBaseNs.Resources;

/// <summary>
/// The application's shared resources: the fonts the grid settings pick from, and the dictionary
/// that ArDictionary merges.
/// </summary>
public static class ArInstance
{
    public static FontFamily FontRoboto { get; } = new FontFamily("Roboto");
    public static FontFamily FontRobotoMono { get; } = new FontFamily("Roboto Mono");
    public static FontFamily FontConsolas { get; } = new FontFamily("Consolas");
    public static FontFamily FontCourierNew { get; } = new FontFamily("Courier New");

    public static ResourceDictionary Dictionary { get; } = new ResourceDictionary
    {
        [ArKeys.MonoFontFamily] = FontRobotoMono,
    };
}
