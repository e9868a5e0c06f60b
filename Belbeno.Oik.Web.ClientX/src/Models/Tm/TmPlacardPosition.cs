/*
 * Nine placard positions, Center and eight edges or corners; an unset value equals Center.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public enum TmPlacardPosition
{
    Center,
    TopLeft,
    Top,
    TopRight,
    Left,
    Right,
    BottomLeft,
    Bottom,
    BottomRight
}
