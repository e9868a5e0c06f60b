/*
 * Draws a line element as one stroked path in the element's colour. It reports zero width and
 * height and turns off rotation and mirroring, so its shape comes only from the path the base
 * class prepares.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    public class AirLine : XyComplexElement, IDependableOnTopologyElement
    {
        public override int Width => 0;
        public override int Height => 0;
        public override bool IsRotateEnabled => false;
        public override bool IsMirrorEnabled => false;
        public byte? Weight { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            if (!IsValid) { return; }
            // Both the paint and the path are native Skia objects, and the using declarations free
            // them when Paint returns, after DrawPath has used them.
            using var paint = new SKPaint();
            using var path = new SKPath();
            paint.IsStroke = true;
            paint.Color = Color;
            UpdatePaintWeight(paint, Weight);
            UpdatePaintStyle(paint);
            PrepareRelativePath(path, forceSlaveAreCoords: false);
            canvas.DrawPath(path, paint);
        }
    }
}
