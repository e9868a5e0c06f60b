/*
 * Turns SVG bytes into a frozen WPF bitmap for data binding. The bytes are parsed with Svg.Skia
 * into a picture, which is drawn onto a SkiaSharp bitmap of the picture's own size and then
 * converted to a WriteableBitmap. Every failure path returns null, so the bound image is simply
 * left empty.
 */
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using Serilog;
using SkiaSharp.Views.WPF;
using Svg.Skia;

namespace Belbeno.Oik.Modules.Scheme.Model;

/// <summary>
/// Конвертер байтов SVG плаката в WPF ImageSource с проверкой на null.
/// </summary>
public class SvgToImageConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        // Null input, input that is not a byte array, and an empty array all give no image. No
        // parsing is attempted for them.
        if (value is not byte[] svgBytes || svgBytes.Length == 0)
            return null;

        try
        {
            using var svg = new SKSvg();
            // The stream can be released right after Load, because the parsed picture is held by
            // the SKSvg object from then on.
            using (var stream = new MemoryStream(svgBytes))
            {
                svg.Load(stream);
            }

            // A document that parses but yields no picture also gives no image.
            if (svg.Picture == null)
                return null;

            // Рендерим Picture в WriteableBitmap для WPF Image
            using var bitmap = new SkiaSharp.SKBitmap((int)svg.Picture.CullRect.Width,
                                                      (int)svg.Picture.CullRect.Height);
            // The bitmap size comes from the picture's cull rectangle, truncated to whole pixels.
            // For example, 120.7 by 80.2 becomes 120 by 80.
            using var canvas = new SkiaSharp.SKCanvas(bitmap);
            // The parameterless Clear fills the bitmap with transparent pixels, so areas the SVG
            // leaves undrawn stay see-through.
            canvas.Clear();
            canvas.DrawPicture(svg.Picture);

            var wpfBitmap = bitmap.ToWriteableBitmap();
            // Freezing makes the bitmap read-only and lets it be used from threads other than the
            // one that created it.
            wpfBitmap.Freeze();
            return wpfBitmap;
        }
        catch (System.Exception ex)
        {
            // Any exception from parsing or rendering is logged and turned into an empty image, so
            // the binding itself never throws.
            Log.Error(ex, "Ошибка рендера плаката");
            return null;
        }
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        // The converter is one-way. Binding back from the target throws.
        throw new System.NotSupportedException();
    }
}
