/*
 * Draws a threaded pipe plug as a stroked rectangle from (-8, -4) to (8, 0), in the process-device
 * color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Заглушка на резьбе
/// трубопровода
/// </summary>
public class PipePlugThreaded : Element, IXyElement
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

        // This is the flanged plug's pair of lines with the ends closed.
        Draw.DrawRectWithCoords(canvas, -8, -4, 8, 0, paint);
    }
}
