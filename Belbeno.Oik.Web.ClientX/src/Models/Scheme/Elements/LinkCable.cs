/*
 * Draws a cable-link polyline with an arrow of size 7 on its last segment. Like LinkAir, it works
 * out the last segment's direction phi. The segment line stops 6 units before the end point, and a
 * 9-unit tail continues past the end point in the same direction.
 */
using SkiaSharp;
using System;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class LinkCable : XyComplexElement, IDependableOnTopologyElement
{
    public override int Width => 0;
    public override int Height => 0;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;

    public byte? Weight { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        if (!IsValid)
            return;

        var (x1, y1, x2, y2) = GetLastLineRelativeCoords();
        var phi = (float)Math.Atan2(y2 - y1, x2 - x1);

        using (var paint = new SKPaint())
        using (var path = new SKPath())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint, Weight);
            Draw.DrawArrow(canvas, x1, y1, x2, y2, 7, true, paint);
            PrepareRelativePath(path, true);
            canvas.DrawPath(path, paint);
            // Example: for a last segment from (0, 0) to (100, 0), this line ends at (94, 0).
            canvas.DrawLine(x1, y1, 
                x2 - 6 * (float)Math.Cos(phi), 
                y2 - 6 * (float)Math.Sin(phi),
                paint);
            // The tail continues the same direction past the end point; in the example it runs
            // from (100, 0) to (109, 0).
            canvas.DrawLine(x2, y2,
                x2 + 9 * (float)Math.Cos(phi), 
                y2 + 9 * (float)Math.Sin(phi),
                paint);
        }
    }
}
