/*
 * Draws a diamond on a vertical line with a short side branch to the left, as one stroked path.
 */
using Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class MuftLineBranch : Element, IXyElement, IDependableOnTopologyElement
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
            // The diamond's vertices are (0,−6), (6,0), (0,6) and (−6,0), and the leads add 2
            // units at each end to reach y ±8.
            path.LineTo(0, -6);
            path.LineTo(+6, 0);
            path.LineTo(0, +6);
            path.LineTo(-6, 0);
            path.LineTo(0, -6);
            path.MoveTo(0, +6);
            path.LineTo(0, +8);
            // The stub from (−6,0) to (−8,0) is the only part not symmetric about the vertical
            // axis. MuftLineJoint draws the same diamond without the stub and has mirroring off.
            path.MoveTo(-6, 0);
            path.LineTo(-8, 0);
            canvas.DrawPath(path, paint);
        }
    }
}
