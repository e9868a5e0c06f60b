/*
 * Renders SVG bytes from a binding into a frozen WPF bitmap no larger than 200 by 80 pixels.
 * Convert loads the bytes with Svg.Skia, scales the picture down to fit while keeping its aspect
 * ratio, draws it onto a SkiaSharp bitmap, and converts the result to a WriteableBitmap. Empty
 * input, unparsable SVG or a zero-sized result all give null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using Serilog;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using Svg.Skia;

namespace AppBaseNs.Converters;

/// <summary>
/// Конвертер для рендеринга SVG-плакатов в WPF <see cref="ImageSource"/>.
/// </summary>
public class PlacardSvgToImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, non-byte-array and empty input give null, so no image is shown.
        if (value is not byte[] svgBytes || svgBytes.Length == 0)
            return null;

        try
        {
            using var svg = new SKSvg();
            using (var stream = new MemoryStream(svgBytes))
                svg.Load(stream);

            if (svg.Picture == null)
                return null;

            var bounds = svg.Picture.CullRect;
            // The scale is capped at 1 so small pictures are never enlarged. For a 400×100 SVG:
            // 200/400 = 0.5 and 80/100 = 0.8, so the scale is 0.5 and the bitmap is 200×50. For a
            // 100×40 SVG both ratios are 2, so the scale stays 1.
            var scale = Math.Min(1f, Math.Min(200f / bounds.Width, 80f / bounds.Height));
            var w = (int)(bounds.Width * scale);
            var h = (int)(bounds.Height * scale);

            // Casting to int truncates, so an empty picture or a very thin one yields a zero
            // dimension, and a zero-sized bitmap is not created.
            if (w <= 0 || h <= 0)
                return null;

            using var bitmap = new SKBitmap(w, h, false);
            using (var canvas = new SKCanvas(bitmap))
            {
                // Clearing to transparent keeps areas the SVG does not paint see-through.
                canvas.Clear();
                if (scale < 1f)
                    canvas.Scale(scale);
                canvas.DrawPicture(svg.Picture);
            }

            var wpfBitmap = bitmap.ToWriteableBitmap();
            // Freezing makes the bitmap read-only, so WPF can share it across threads.
            wpfBitmap.Freeze();
            return wpfBitmap;
        }
        catch (Exception ex)
        {
            // Any load or render failure is logged, and null is returned instead of breaking the
            // binding.
            Log.Error(ex, "Ошибка рендера SVG");
            return null;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
