/*
 * Paints a stroked V whose arms run from the upper corners (-16, -8) and (16, -8), the edges of
 * the 32 by 16 box, to the origin. A short vertical runs back up from the origin to y = -8.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class ForkCablePack : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SkiaSharp.SKCanvas canvas)
        {
            using var paint = new SkiaSharp.SKPaint()
            {
                Color = Color,
                IsStroke = true
            };
            UpdatePaintWeight(paint);

            using var path = new SkiaSharp.SKPath();

            path.MoveTo(-16, -8);
            path.LineTo(0, 0);
            path.LineTo(16, -8);
            // MoveTo starts a new subpath at the V's apex, so the vertical is not joined to the
            // right arm.
            path.MoveTo(0, 0);
            path.LineTo(0, -8);

            canvas.DrawPath(path, paint);
        }
    }
}
