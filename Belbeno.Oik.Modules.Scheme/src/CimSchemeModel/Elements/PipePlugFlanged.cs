/*
 * Draws a flanged pipe plug as two parallel horizontal lines, at y=0 and y=-4, each running from
 * x=-8 to x=8 around the origin. It uses the process-device colour instead of the element's Color,
 * and it can be rotated but not mirrored.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class PipePlugFlanged : Element, IXyElement
    {
        public override int Width => 16;
        public override int Height => 5;
        public override bool IsRotateEnabled => true;
        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Draw.ColorProcessDevice;
                paint.IsStroke = true;
                UpdatePaintWeight(paint);
                canvas.DrawLine(-8, 0, 8, 0, paint);
                canvas.DrawLine(-8, -4, 8, -4, paint);
            }
        }
    }
}
