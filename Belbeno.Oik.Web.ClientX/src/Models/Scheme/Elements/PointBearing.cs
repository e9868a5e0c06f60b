/*
 * Draws a bearing point as a filled circle of radius 4 in the element's current color. That is
 * twice the plain point's radius and exactly fills the declared 8 by 8 box.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Опорная точка
/// </summary>
public class PointBearing : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 8;

    public override int Height => 8;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;


    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();

        paint.Color = Color;
        paint.IsStroke = false;

        canvas.DrawCircle(0, 0, 4, paint);
    }
}
