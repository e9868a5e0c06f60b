/*
 * Draws a rotatable inductor with a core: the same lead and four half-circle bumps as the plain
 * coil, plus two parallel vertical lines beside them.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class CoilCore : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 12;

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
        path.ArcTo(Util.Square(0, -9, 3), -90, 180, false);
        path.ArcTo(Util.Square(0, -3, 3), -90, 180, false);
        path.ArcTo(Util.Square(0, 3, 3), -90, 180, false);
        path.ArcTo(Util.Square(0, 9, 3), -90, 180, false);
        path.LineTo(0, 16);

        canvas.DrawPath(path, paint);

        // The core lines at x=5 and x=7 stand clear of the bumps, which reach x=3, and they fit
        // within the 12-unit width.
        canvas.DrawLine(5, -12, 5, 12, paint);
        canvas.DrawLine(7, -12, 7, 12, paint);
    }
}
