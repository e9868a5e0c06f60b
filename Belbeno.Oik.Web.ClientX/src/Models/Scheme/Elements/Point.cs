/*
 * Draws a nodeless point as a filled circle of radius 2 at the origin, in the element's current
 * color, which fills the declared 4 by 4 box. Rotation and mirroring are both off.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Безузловая точка
/// </summary>
public class Point : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 4;
    public override int Height => 4;

    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = false;
        canvas.DrawCircle(0, 0, 2, paint);
    }
}
