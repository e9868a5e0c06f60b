/*
 * Collects static helpers for Skia scheme drawing: converting and inverting colors, judging
 * lightness by relative luminance, rotating sizes and points, building rectangles, wrapping
 * indices and turning mouse or touch events into float coordinates. All helpers except the cursor
 * ones compute only from their arguments, while the cursor ones read positions relative to the
 * sender element. Two enums describe drawout contact direction and the parts of a contact.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Belbeno.Oik.Utils;
using SkiaSharp;
using Telerik.Windows.Input.Touch;
using Point = System.Windows.Point;
using TouchEventArgs = Telerik.Windows.Input.Touch.TouchEventArgs;

namespace Belbeno.Oik.Modules.Scheme.Model
{
    public static class Util
    {
        public static SKColor GetSkColor(System.Drawing.Color? color)
        {
            if (color is null)
            {
                return SKColor.Empty;
            }

            var c = color.Value;
            return new SKColor(c.R, c.G, c.B, c.A);
        }

        public static SKColor GetSkColor(this string rgbString)
        {
            // An unparsable string leaves color at its default value, so the result is then
            // transparent black with every channel zero.
            SKColor.TryParse(rgbString, out var color);
            return color;
        }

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

        public static SKColor GetInvertedSkColor(SKColor color)
        {
            // XOR with 0x00ffffff flips red, green and blue but keeps alpha; for example, opaque
            // 0xFF102030 becomes 0xFFEFDFCF.
            return new SKColor((uint)color ^ 0x00ffffff);
        }

        public static bool IsColorLight(SKColor color)
        {
            // Luminance runs from 0 to 1, so pure white gives 1 and counts as light, while black
            // gives 0.
            return GetRelativeLuminance(color) > 0.5;
        }

        public static double GetRelativeLuminance(SKColor color)
        {
            // Linearizes an 8-bit sRGB channel: small values are scaled linearly, and larger ones
            // follow the 2.4 power curve.
            double AdjustGamma(byte b)
            {
                var srgb = b / 255.0;
                return srgb <= 0.03928
                    ? srgb / 12.92
                    : Math.Pow((srgb + 0.055) / 1.055, 2.4);
            }
            // Используем формулу из WCAG
            return 0.2126 * AdjustGamma(color.Red)
                 + 0.7152 * AdjustGamma(color.Green)
                 + 0.0722 * AdjustGamma(color.Blue);
        }

        public static (float width, float height) GetUpdatedSizesAfterRotation(float width, float height, float angle)
        {
            var s = MathUtil.Sin(angle);
            var c = MathUtil.Cos(angle);

            // Bounding box of the rotated rectangle: width 10 and height 20 at a quarter turn (sin
            // 1, cos 0) give 20 by 10.
            var newWidth = Math.Abs(width * c) + Math.Abs(height * s);
            var newHeight = Math.Abs(width * s) + Math.Abs(height * c);

            return (newWidth, newHeight);
        }

        public static (float x, float y) GetUpdatedCoordsAfterRotation(float x, float y, float angle)
        {
            var s = MathUtil.Sin(angle);
            var c = MathUtil.Cos(angle);

            // Rotation about the origin: point (1, 0) with sin 1 and cos 0 maps to (0, 1).
            var newX = x * c - y * s;
            var newY = x * s + y * c;

            return (newX, newY);
        }

        public static int NextIndex(int currentIndex, int totalCount)
        {
            // Wraps to zero after the last index, so 4 of 5 gives 0, and a non-positive count
            // yields 0 instead of dividing by zero.
            return totalCount <= 0 ? 0 : (currentIndex + 1) % totalCount;
        }

        public static SKRect SquareInCenter(float radius)
        {
            return new SKRect(-radius, -radius, radius, radius);
        }

        public static SKRect Square(float x, float y, float radius)
        {
            return new SKRect(x - radius, y - radius, x + radius, y + radius);
        }

        public static SKRect Rect(float x1, float y1, float x2, float y2)
        {
            return new SKRect(x1, y1, x2, y2);
        }

        public static SKRect RectInCenter(this float widthRadius, float heightRadius)
        {
            return new SKRect(-widthRadius, -heightRadius, widthRadius, heightRadius);
        }

        public static SKRect CopyRect(SKRect rect)
        {
            return new SKRect(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        public enum DrawoutContactDirection
        {
            Up,
            Down
        }

        [Flags]
        public enum DrawoutContactParts
        {
            /// <summary>
            /// Default 0x03 equals FirstHalf combined with LastHalf.
            /// </summary>
            FirstHalf = 0x01,
            LastHalf = 0x02,
            SpecialLastHalf = 0x04,
            ReversedLastHalf = 0x08,
            Default = 0x03
        }

        /// <summary>
        /// Multiplies by 4/3, the point-to-pixel factor at 96 pixels per inch; for example, 12 pt
        /// gives 16 px.
        /// </summary>
        public static float FontPtToPx(this float px) => px * 4 / 3f;
        public static (float x, float y) GetCursorPosition(this MouseEventArgs e, object sender)
        {
            // The position is taken relative to sender, cast with as, and narrowed from double to
            // float.
            Point element = e.GetPosition(sender as IInputElement);
            return ((float)element.X, (float)element.Y);
        }
        public static (float x, float y) GetCursorPosition(this TouchEventArgs e, object sender)
        {
            Point element = e.GetTouchPoint(sender as IInputElement).Position;
            return ((float)element.X, (float)element.Y);
        }
    }
}
