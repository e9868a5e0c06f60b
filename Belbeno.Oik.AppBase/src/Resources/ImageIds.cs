// ReSharper disable once CheckNamespace
namespace AppBaseNs.Resources;

/// <summary>
/// Идентификаторы изображений
/// </summary>
public static class ImageIds
{
    /// <summary>
    /// Unlike the others, this identifier is numeric, not a name string.
    /// </summary>
    public static uint Save = 101; // как в OIK_VIEWRES
    public static string Open = "Open";
    public static string Undo = "Undo";
    public static string FullScreen = "FullScreen";
}
