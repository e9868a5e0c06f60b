using System.Windows.Media;

namespace Belbeno.Oik.Modules.Map.V2Model
{
    /// <summary>Colours of map layers and placemarks as stored ("#AARRGGBB", "#RRGGBB" or a colour name).</summary>
    public static class ColorUtil
    {
        public static bool TryParseColor(string text, out Color color)
        {
            color = default;
            if (string.IsNullOrWhiteSpace(text)) return false;
            try
            {
                color = (Color)ColorConverter.ConvertFromString(text.Trim());
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>The default value (transparent black) stands for a colour not given.</summary>
        public static bool IsEmpty(this Color color) => color.A == 0 && color.R == 0 && color.G == 0 && color.B == 0;
    }
}
