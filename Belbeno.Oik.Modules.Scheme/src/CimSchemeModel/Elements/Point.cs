/*
 * Paints a filled dot of radius 2 at the element origin in the element's Color, which matches the
 * 4x4 Width and Height. It cannot be rotated or mirrored, and no stroke weight is applied.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Point : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 4;
        public override int Height => 4;
        public override bool IsRotateEnabled => false;
        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = false;
                canvas.DrawCircle(0, 0, 2, paint);
            }
        }
    }
}
