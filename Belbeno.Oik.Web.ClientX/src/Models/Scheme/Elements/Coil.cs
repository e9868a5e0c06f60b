/*
 * Draws a rotatable inductor: a lead from the top edge, four half-circle bumps centred at y=-9,
 * -3, 3 and 9, then a lead to the bottom edge.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Coil : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 6;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        path.MoveTo(0, -16);
        path.LineTo(0, -12);
        // Each arc starts at -90 degrees and sweeps 180 clockwise. With a 3-unit square around
        // (0,-9), it runs from (0,-12) through x=3 to (0,-6), where the next arc begins.
        path.ArcTo(Util.Square(0, -9, 3), -90, 180, false);
        path.ArcTo(Util.Square(0, -3, 3), -90, 180, false);
        path.ArcTo(Util.Square(0, 3, 3), -90, 180, false);
        path.ArcTo(Util.Square(0, 9, 3), -90, 180, false);
        path.LineTo(0, 16);
       
        canvas.DrawPath(path, paint);
    }
}
