/*
 * Draws a wide triangle with two short legs under its base, all as one stroked path.
 */
using Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class MuftEndBranch : Element, IXyElement, IDependableOnTopologyElement
{
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 28x16
    /// </summary>
    public override int Width => 28;
    
    /// <summary style="show https://www.w3.org/TR/SVG/paths.html">
    /// viewBox bounding box: 28x16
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
            // The apex is at (0,−8) and the base corners are at (±14,4), so the base spans the
            // full width of 28.
            path.LineTo(14, +4);
            path.LineTo(-14, +4);
            path.LineTo(0, -8);
            // Each leg drops from the base at x ±8 to y 8, the bottom of the 16-high box; MoveTo
            // keeps the legs apart from the outline.
            path.MoveTo(-8, +4);
            path.LineTo(-8, +8);
            path.MoveTo(+8, +4);
            path.LineTo(+8, +8);
            canvas.DrawPath(path, paint);
        }
    }
}
