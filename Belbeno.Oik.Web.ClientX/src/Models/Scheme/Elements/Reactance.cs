/*
 * Draws a reactor coil as one stroked path: a lead runs from the top edge to y = -9, an arc
 * follows, and a lead runs from the origin down to y = 16.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Катушка реактивности
/// </summary>
public class Reactance : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 18;
    public override int Height => 32;

    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => true;


    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        path.MoveTo(0, -16);
        path.LineTo(0, -9);

        // The arc starts at -90 degrees and sweeps 270, so three quarters of the loop are drawn.
        // With forceMoveTo false, the arc joins the upper lead.
        path.ArcTo(Util.SquareInCenter(9), -90, 270, false);

        path.LineTo(0, 0);
        path.LineTo(0, 16);

        canvas.DrawPath(path, paint);
    }
}
