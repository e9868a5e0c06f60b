// Stand-in for SkiaSharp.Views.WPF's WPFExtensions: conversions between SkiaSharp and WPF colours and bitmaps.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SkiaSharp.Views.WPF
{
    /// <summary>
    /// Only these three conversions exist here; SkiaSharp's WPFExtensions also converts points,
    /// rects, sizes, images and pixmaps.
    /// </summary>
    public static class WPFExtensions
    {
        public static Color ToColor(this SKColor color) => Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);

        public static SKColor ToSKColor(this Color color) => new SKColor(color.R, color.G, color.B, color.A);

        /// <summary>Copies the bitmap's pixels into a new 96-dpi Pbgra32 WriteableBitmap.</summary>
        public static WriteableBitmap ToWriteableBitmap(this SKBitmap skiaBitmap)
        {
            if (skiaBitmap == null)
                return null;

            var bitmap = new WriteableBitmap(skiaBitmap.Width, skiaBitmap.Height, 96, 96, PixelFormats.Pbgra32, null);
            var info = new SKImageInfo(skiaBitmap.Width, skiaBitmap.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            bitmap.Lock();
            using (var pixmap = skiaBitmap.PeekPixels())
                pixmap.ReadPixels(info, bitmap.BackBuffer, bitmap.BackBufferStride, 0, 0);
            bitmap.AddDirtyRect(new Int32Rect(0, 0, skiaBitmap.Width, skiaBitmap.Height));
            bitmap.Unlock();
            return bitmap;
        }
    }
}
