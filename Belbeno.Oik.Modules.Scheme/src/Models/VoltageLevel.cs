/*
 * Holds a voltage level's name and display color, which only FromJson sets.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models
{
    public class VoltageLevel
    {
        public string Name { get; private set; }

        public SKColor Color { get; private set; }

        public static VoltageLevel FromJson(string name, string color)
        {
            // Returns null when either argument is null, so callers must check the result.
            // Otherwise the color string is converted by Util.GetSkColor.
            if (name == null || color == null) return null;
            return new VoltageLevel() { Name = name, Color = Util.GetSkColor(color) };
        }
    }
}
