/*
 * Drawing helpers shared by scheme elements. It converts colours into SkiaSharp colours, tests
 * colours for lightness through relative luminance, computes rotation geometry, builds rectangles,
 * wraps indexes and converts font sizes. It also declares the small Xy, contact-part and
 * voltage-level types.
 */
using System.Drawing;
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    public static class Util
    {
        /// <summary>
        /// A null colour maps to SKColor.Empty. Otherwise the four channels, alpha included, are
        /// copied one to one.
        /// </summary>
        public static SKColor GetSkColor(Color? color) => 
            color == null
                ? SKColor.Empty
                : new SKColor(color.Value.R, color.Value.G, color.Value.B, color.Value.A);
        public static SKColor GetSkColor(string rgbString)
        {
            // The TryParse result is discarded. The caller gets the out value even when the text
            // did not parse, and never learns that parsing failed.
            SKColor.TryParse(rgbString, out var skColor);
            return skColor;
        }

        /// <summary>
        /// XOR with 0xFFFFFF flips the red, green and blue bytes and leaves alpha alone, so opaque
        /// white 0xFFFFFFFF becomes opaque black 0xFF000000.
        /// </summary>
        public static SKColor GetInvertedSkColor(SKColor color) => 
            new (unchecked((uint)color ^ 0xFFFFFF));
        
        /// <summary>
        /// A read-only value pair; as a struct it is copied on assignment.
        /// </summary>
        public readonly struct Xy
        {
            public float X { get; }
            public float Y { get; }

            public Xy(float x, float y)
            {
                X = x;
                Y = y;
            }
        }

        [Flags]
        public enum DrawoutContactParts
        {
            /// <summary>
            /// Each part is a separate bit, so parts combine with | and Default equals 3, both
            /// halves together.
            /// </summary>
            FirstHalf = 1,
            LastHalf = 2,
            SpecialLastHalf = 4,
            ReversedLastHalf = 8,
            Default = FirstHalf | LastHalf,
        }

        public enum DrawoutContactDirection
        {
            Up,
            Down
        }

        public static readonly SKColor ColorEmpty = SKColors.Empty;
        
        /// <summary>
        /// Проверяет, является ли цвет светлым</summary>
        public static bool IsColorLight(SKColor color) => GetRelativeLuminance(color) > 0.5;

        /// <summary>
        /// Возвращает расчитанную относительную яркость цвета</summary>
        public static double GetRelativeLuminance(SKColor color)
        {
            // Linearises one channel. The byte is scaled to the range 0 to 1, small values are
            // divided by 12.92, and larger values use the 2.4 power curve.
            double AdjustGamma(byte b)
            {
                var normalized = b / 255.0;
                return normalized <= 0.03928
                    ? normalized / 12.92
                    : Math.Pow((normalized + 0.055) / 1.055, 2.4);
            }

            // The weights sum to 1, so the result lies between 0 and 1, and alpha is ignored. Grey
            // 128,128,128 gives about 0.216, so IsColorLight calls it dark.
            return 0.2126 * AdjustGamma(color.Red) + 0.7152 * AdjustGamma(color.Green) + 0.0722 * AdjustGamma(color.Blue);
        }

        /// <summary>
        /// Возвращает размеры описывающего прямоугольника после поворота на заданный угол</summary>
        public static (float, float) GetUpdatedSizesAfterRotation(float width, float height, float angle)
        {
            var sin = MathUtil.Sin(angle);
            var cos = MathUtil.Cos(angle);
            // Absolute values keep the size positive in every quadrant. A 10x20 box turned a
            // quarter turn gives 20x10.
            return (
                Math.Abs(width * cos) + Math.Abs(height * sin),
                Math.Abs(width * sin) + Math.Abs(height * cos));
        }

        /// <summary>
        /// Возвращает координаты точки после поворота на заданный угол</summary>
        public static (float, float) GetUpdatedCoordsAfterRotation(float x, float y, float angle)
        {
            var sin = MathUtil.Sin(angle);
            var cos = MathUtil.Cos(angle);
            // Rotates about the origin, so a point meant to turn about another pivot must first be
            // expressed relative to that pivot.
            return (
                x * cos - y * sin,
                x * sin + y * cos);
        }

        public static int NextIndex(int currentIndex, int totalCount)
        {
            // A count of zero or less returns 0 instead of dividing by zero. Index 4 of 5 wraps to
            // 0. A negative currentIndex can still give a negative result, because C# % keeps the
            // sign of the dividend.
            if (totalCount <= 0)
            {
                return 0;
            }

            return (currentIndex + 1) % totalCount;
        }

        /// <summary>
        /// Rectangles are built as left, top, right, bottom. The InCenter variants are centred on
        /// the origin, and Square(x, y, r) is SquareInCenter(r) moved to (x, y).
        /// </summary>
        public static SKRect SquareInCenter(float radius) => new (-radius, -radius, radius, radius);
        public static SKRect Square(float x, float y, float radius) => new(x - radius, y - radius, x + radius, y + radius);

        public static SKRect Rect(float x1, float y1, float x2, float y2) => new (x1, y1, x2, y2);
        public static SKRect RectInCenter(float widthRadius, float heightRadius) => new (-widthRadius, -heightRadius, widthRadius, heightRadius);

        public static SKRect CopyRect(SKRect rect) => new(rect.Left, rect.Top, rect.Right, rect.Bottom);

        /// <summary>
        /// Возвращает соответствующую считывающей программе ширину, в единицах, обозначающих пиксели, по кеглю в пт</summary>
        public static float FontPtToPx(float px) => px * 4 / 3;
    }

    public class VoltageLevel
    {
        public string Name { get; }
        public SKColor Color { get; }

        public VoltageLevel(string name, string color)
        {
            Name = name;
            // The colour text is parsed once, here, through Util.GetSkColor, which does not report
            // text it cannot parse.
            Color = Util.GetSkColor(color);
        }
    }
}
