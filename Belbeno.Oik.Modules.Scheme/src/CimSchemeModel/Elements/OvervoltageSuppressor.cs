/*
 * Draws a centred rectangle in the element Color, with leads to the top and bottom edges and a
 * slanted line crossing it.
 */
using Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class OvervoltageSuppressor : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;
    
    public override int Height => 32;
    
    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => true;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        using (var path = new SKPath())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            Draw.DrawRectInCenter(canvas, 
                4,
                10,
                paint);

            // The leads run from the box edges at y ±16 in to y ±10.
            path.MoveTo(0, -16);
            path.LineTo(0, -10);

            path.MoveTo(0, +16);
            path.LineTo(0, 10);

            // A short vertical tick at x −8 runs from y 14 to 10, then continues without a break
            // as the diagonal to (8,−10) across the rectangle.
            path.MoveTo(-8, 14);
            path.LineTo(-8, 10);

            path.LineTo(+8, -10);

            canvas.DrawPath(path, paint);
        }
    }
}
