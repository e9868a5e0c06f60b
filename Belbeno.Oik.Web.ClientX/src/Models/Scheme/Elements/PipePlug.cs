/*
 * Draws a pipe plug as one horizontal stroke from x = -8 to 8 across the origin, which matches the
 * declared width of 16. It can be rotated but not mirrored.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Заглушка
/// трубопровода
/// </summary>
public class PipePlug : Element, IXyElement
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
    }
}
