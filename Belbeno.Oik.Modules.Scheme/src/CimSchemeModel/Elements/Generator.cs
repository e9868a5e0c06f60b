/*
 * Draws a generator symbol: a circle of radius 16 filling the 32 by 32 box, then, after turning
 * the canvas by -RotateAngle, a path of two joined arcs, one sweeping -210 degrees from -150 and
 * one sweeping 210 degrees from -180.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Generator : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;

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
        canvas.DrawCircle(0, 0, 16, paint);
        canvas.RotateDegrees(-RotateAngle);
        path.ArcTo(Model.Util.Square(-4, 0, 4), -2.5f * 180 / 3, -7 * 180 / 6, false);
        path.ArcTo(Model.Util.Square(+4, 0, 4), -180, 7 * 180 / 6, false);
        canvas.DrawPath(path, paint);
    }
}
