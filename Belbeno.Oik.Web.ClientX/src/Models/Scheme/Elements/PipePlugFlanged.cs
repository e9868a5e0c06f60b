/*
 * Draws a flanged pipe plug as two parallel strokes, each 16 units long, centered on the origin:
 * one on the axis and one 4 units above it.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Заглушка на фланце
/// трубопровода
/// </summary>
public class PipePlugFlanged : Element, IXyElement
{
    public override int Width => 16;
    public override int Height => 5;

    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();

        paint.Color = Draw.ColorProcessDevice;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        canvas.DrawLine(-8, 0, 8, 0, paint);
        // The two lines lie 4 units apart, which stays within the declared height of 5.
        canvas.DrawLine(-8, -4, 8, -4, paint);
    }
}
