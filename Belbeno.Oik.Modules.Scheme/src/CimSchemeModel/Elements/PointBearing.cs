/*
 * Paints a filled circle of radius 4 centred on the origin in the element's Color, so its diameter
 * equals the 8x8 Width and Height. Rotation and mirroring are off, and no stroke weight is
 * applied.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class PointBearing : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 8;
        public override int Height => 8;
        public override bool IsRotateEnabled => false;
        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = false;
                canvas.DrawCircle(0, 0, 4, paint);
            }
        }
    }
}
