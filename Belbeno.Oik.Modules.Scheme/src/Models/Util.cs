/*
 * Static helpers for the scheme models: small constructors for SkiaSharp rectangles, colour
 * parsing and inversion, a point-to-pixel conversion, a WPF mouse-position extension, and a probe
 * that reports whether SkiaSharp's native library can be called. The functions are independent and
 * keep no state.
 */
using System;
using SkiaSharp;
using System.Windows;
using System.Windows.Input;

namespace Belbeno.Oik.Modules.Scheme.Models
{
    public static class Util
    {
        /// <summary>
        /// Bit values can be combined.
        /// </summary>
        [Flags]
        // ReSharper disable once UnusedMember.Global
        public enum DrawoutContacts
        {
            Up = 0x01,
            Down = 0x02,
            FirstHalfOnly = 0x04,
            LastHalfOnly = 0x08,
        }

        public struct Xy
        {
            public float X { get; set; }
            public float Y { get; set; }

            public Xy(float x, float y)
            {
                X = x;
                Y = y;
            }
        }

        public enum GraphicsApiStatus
        {
            Ok,
            DllNotFound,
            EntryPointNotFound,
            BadImageFormat
        }

        /// <summary>
        /// Probes the native library with one native-backed call; the three load failures are
        /// written to the console and mapped to a status, and any other exception propagates.
        /// </summary>
        public static GraphicsApiStatus GetGraphicsApiStatus()
        {
            try
            {
                SKPMColor.PreMultiply(SKColors.Black); // This should call native API
                return GraphicsApiStatus.Ok;
            }
            catch (DllNotFoundException ex)
            {
                Console.WriteLine(ex.Message);
                return GraphicsApiStatus.DllNotFound;
            }
            catch (EntryPointNotFoundException ex)
            {
                Console.WriteLine(ex.Message);
                return GraphicsApiStatus.EntryPointNotFound;
            }
            catch (BadImageFormatException ex)
            {
                Console.WriteLine(ex.Message);
                return GraphicsApiStatus.BadImageFormat;
            }
        }

        public static SKColor GetSkColor(string rgbString)
        {
            // The success flag is ignored, so an unparseable string returns whatever TryParse left
            // in result rather than throwing.
            SKColor.TryParse(rgbString, out var result);
            return result;
        }

        public static SKColor GetInvertedSkColor(SKColor color)
        {
            // RGB channels are inverted and alpha becomes opaque through the three-argument
            // constructor: (10, 200, 255) becomes (245, 55, 0).
            return new SKColor((byte) (255 - color.Red), (byte) (255 - color.Green), (byte) (255 - color.Blue));
        }

        public static SKRect SquareInCenter(float radius)
        {
            return new SKRect(-radius, -radius, radius, radius);
        }

        public static SKRect Square(float x, float y, float radius)
        {
            // Square centred on (x, y): (10, 20, 5) gives (5, 15, 15, 25).
            return new SKRect(x - radius, y - radius, x + radius, y + radius);
        }

        public static SKRect Rect(float x1, float y1, float x2, float y2)
        {
            return new SKRect(x1, y1, x2, y2);
        }

        public static SKRect RectInCenter(float widthRadius, float heightRadius)
        {
            return new SKRect(-widthRadius, -heightRadius, widthRadius, heightRadius);
        }

        public static SKRect CopyRect(SKRect rect)
        {
            return new SKRect(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        /// <summary>
        /// Multiplies by 4/3, the ratio of 96 pixels to 72 points per inch: 12 gives 16.
        /// </summary>
        public static float FontPtToPx(float px) => px * 4f / 3f;

        public static (float X, float Y) GetCursorPosition(this MouseEventArgs e, object sender)
        {
            // Position is taken relative to sender cast to IInputElement and narrowed from double
            // to float.
            Point position = e.GetPosition(sender as IInputElement);
            return ((float)position.X, (float)position.Y);
        }
    }
}
