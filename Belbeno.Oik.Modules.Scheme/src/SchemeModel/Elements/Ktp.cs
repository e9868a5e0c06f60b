/*
 * Draws a rotatable 32 by 32 symbol in the element's colour at the default weight. It is a square
 * of half-size 14 with two vertical bars at x of -8 and 8 spanning its full height. A short stub
 * runs from the square's top up to y -16, the edge of the 32-unit box.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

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
            UpdatePaintWeight(paint, null);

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
