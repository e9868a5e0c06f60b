/*
 * Immutable holders for a named text style and a named voltage level. Each constructor stores its
 * arguments and converts the color string once to an SKColor through the GetSkColor extension, so
 * the string form is not kept.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel
{
    public class CimTextStyle
    {
        public string Name { get; }
        public string FontFamily { get; }
        public float FontSize { get; }
        public int FontWeight { get; }
        public float LineHeight { get; }
        public SKColor Color { get; }

        public CimTextStyle(string name, string fontFamily, float fontSize, int fontWeight, float lineHeight, string color)
        {
            Name = name;
            FontFamily = fontFamily;
            FontSize = fontSize;
            FontWeight = fontWeight;
            LineHeight = lineHeight;
            Color = color.GetSkColor();
        }
    }

    public class CimVoltageLevel
    {
        public string Name { get; }
        public SKColor Color { get; }

        public CimVoltageLevel(string name, string color)
        {
            Name = name;
            Color = color.GetSkColor();
        }
    }
}
