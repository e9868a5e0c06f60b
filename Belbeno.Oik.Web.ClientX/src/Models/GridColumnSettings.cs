/*
 * Visibility and display position of one grid column; the position is 0 when the constructor omits
 * it.
 */
namespace Belbeno.Oik.Web.ClientX.Models;

public class GridColumnSettings
{
    public bool IsVisible { get; set; }

    public int DisplayIndex { get; set; }
    
    public GridColumnSettings(bool isVisible, int displayIndex = 0)
    {
        IsVisible = isVisible;
        DisplayIndex = displayIndex;
    }
}
