/*
 * Draws a lead down into a small triangle and a longer lead out of its base, as one stroked path
 * no more than 10 units wide.
 */
using Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class MuftEnd : Element, IXyElement, IDependableOnTopologyElement
{
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 10x32
    /// </summary>
    public override int Width => 10;
    
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 10x32
    /// </summary>
    public override int Height => 32;
    
    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        using (var path = new SKPath())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            path.MoveTo(0, -8);
            // The triangle is traced from the apex at (0,−3) to the base corners (±5,2) and back
            // to the apex with LineTo rather than Close.
            path.LineTo(0, -3);
            path.LineTo(+5, +2);
            path.LineTo(-5, +2);
            path.LineTo(0, -3);
            // MoveTo starts the lower lead at the base midpoint without drawing a line through the
            // triangle; the lead runs to y 16.
            path.MoveTo(0, +2);
            path.LineTo(0, +16);
            canvas.DrawPath(path, paint);
        }
    }
}
