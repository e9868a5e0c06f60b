/*
 * Draws the bearing as an outlined circle of radius 8 around the origin, exactly filling its
 * 16-by-16 size, in the element colour and weight.
 */
#region References

using SkiaSharp;

#endregion

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Bearing : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;

    public override int Height => 16;

    public override bool IsRotateEnabled => default;

    public override bool IsMirrorEnabled => default;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        canvas.DrawCircle(0, 0, 8, paint);
    }
}
