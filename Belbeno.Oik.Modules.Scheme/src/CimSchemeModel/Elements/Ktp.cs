/*
 * Draws a 32 by 32 symbol: a centred square from Draw.DrawSquareInCenter with argument 14, two
 * vertical lines at x = -8 and 8 from y = -14 to 14, and a short stub from y = -14 up to the top
 * edge at -16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Ktp : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var path = new SKPath())
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            Draw.DrawSquareInCenter(canvas, 14, paint);
            path.MoveTo(0, -14);
            path.LineTo(0, -16);
            path.MoveTo(-8, -14);
            path.LineTo(-8, 14);
            path.MoveTo(8, -14);
            path.LineTo(8, 14);
            canvas.DrawPath(path, paint);
        }
    }
}
