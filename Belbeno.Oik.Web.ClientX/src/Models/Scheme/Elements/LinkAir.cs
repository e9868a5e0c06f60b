/*
 * Draws an overhead-link polyline whose last segment ends in an arrow with size 11 at its end
 * point. The last segment's direction, phi, is taken from its start to its end. The segment itself
 * is drawn separately and stops 10 units short of the tip.
 */
using SkiaSharp;
using System;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class LinkAir : XyComplexElement, IDependableOnTopologyElement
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
            Draw.DrawArrow(canvas, x1, y1, x2, y2, 11, true, paint);
            PrepareRelativePath(path, true);
            canvas.DrawPath(path, paint);
            // Example: for a last segment from (0, 0) to (100, 0), phi is 0 and the line ends at
            // (90, 0). If both points are equal, Atan2 returns 0 and the line shifts 10 units
            // along -x.
            canvas.DrawLine(x1, y1,
                x2 - 10 * (float)Math.Cos(phi),
                y2 - 10 * (float)Math.Sin(phi),
                paint);
        }
    }
}
