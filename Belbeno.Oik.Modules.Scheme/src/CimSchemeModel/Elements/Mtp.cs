/*
 * Draws a stroked triangle with a lead rising from the middle of its top edge, both in one path.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Mtp : Element, IXyElement, IDependableOnTopologyElement
{
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 32x32
    /// </summary>
    public override int Width => 32;
    
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 32x32
    /// </summary>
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
            
            // треугольник с основанием 28
            path.MoveTo(-14, -14);
            // The base runs from (−14,−14) to (14,−14), a width of 28, with the apex at (0,14);
            // Close then joins the last vertex back to the start.
            path.LineTo(0, 14);
            path.LineTo(14, -14);
            path.Close();
            
            // вертикальная линия
            path.MoveTo(0, -14);
            // A new subpath leaves the base midpoint and runs up to y −21, above the triangle.
            path.LineTo(0, -21);
            
            canvas.DrawPath(path, paint);
        }
    }
}
