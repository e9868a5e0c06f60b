/*
 * Holds two init-only coordinates, PositionX and PositionY, set once at creation.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public class ButtonFlatMenuClickedArgs
    {
        public double PositionX { get; init; }
        public double PositionY { get; init; }
    }
}
