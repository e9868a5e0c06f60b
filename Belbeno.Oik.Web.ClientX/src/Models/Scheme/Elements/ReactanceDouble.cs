/*
 * Draws a two-winding compensation coil: an almost full arc, two leads from top and bottom that
 * bend right toward the arc, and a short lead on the left.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Катушка компенсации двухобмоточная
/// </summary>
public class ReactanceDouble : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;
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

        // The arc starts at -20 degrees and sweeps -320, which leaves a 40-degree gap on the
        // right. The horizontal leads at y = ±4 end at x = 11.5, facing that gap. With forceMoveTo
        // true, the arc starts as its own contour.
        path.ArcTo(Util.SquareInCenter(12), -20, -320, true);

        path.MoveTo(0, -16);
        path.LineTo(0, -4);
        path.LineTo(11.5f, -4);

        path.MoveTo(0, 16);
        path.LineTo(0, 4);
        path.LineTo(11.5f, 4);

        path.MoveTo(-12, 0);
        path.LineTo(-16, 0);

        canvas.DrawPath(path, paint);
    }
}
