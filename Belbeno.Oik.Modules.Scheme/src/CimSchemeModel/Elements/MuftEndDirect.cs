/*
 * Draws a triangle on a vertical line, with leads from the top edge to the apex and from the base
 * to the bottom edge, in one stroked path.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class MuftEndDirect : Element, IXyElement, IDependableOnTopologyElement
{
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 12x16
    /// </summary>
    public override int Width => 12;
    
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 12x16
    /// </summary>
    public override int Height => 16;
    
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
            path.LineTo(0, -3);
            // Base corners at (±5,3) keep the shape inside the 12-wide box. The leads span y −8 to
            // −3 and 3 to 8, so the symbol fills the 16-unit height.
            path.LineTo(+5, +3);
            path.LineTo(-5, +3);
            path.LineTo(0, -3);
            path.MoveTo(0, +3);
            path.LineTo(0, +8);
            canvas.DrawPath(path, paint);
        }
    }
}
