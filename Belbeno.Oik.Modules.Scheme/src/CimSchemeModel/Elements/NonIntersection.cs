/*
 * Draws a vertical line that detours around the centre in a half-circle, as a single stroked path
 * over the 16×16 box.
 */
using Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class NonIntersection : Element, IXyElement, IDependableOnTopologyElement
{
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 16x16
    /// </summary>
    public override int Width => 16;
    
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 16x16
    /// </summary>
    public override int Height => 16;
    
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

            path.MoveTo(0, -8);
            path.LineTo(0, -3);
            // A start angle of −90° is the top of the oval, and a +180° sweep runs clockwise on
            // screen through 0°. The bump therefore bulges to the right and ends at the bottom,
            // and the line then continues to y 8.
            path.ArcTo(Util.SquareInCenter(3), -90, 180, false);        // outside of y +- 3
            path.LineTo(0, 8);
            canvas.DrawPath(path, paint);
        }
    }
}
