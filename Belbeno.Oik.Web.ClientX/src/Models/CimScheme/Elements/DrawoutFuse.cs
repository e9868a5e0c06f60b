/*
 * Paints a fixed drawout fuse: a small centred rectangle crossed by a vertical line from -19 to
 * 19, with drawout contacts at y = ±24, the ends of Height 48. It takes no device state and always
 * looks the same.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class DrawoutFuse : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 8;

        public override int Height => 48;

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

            // The line drawn next passes through this rectangle, because it spans the whole gap
            // between the contacts.
            Draw.DrawRectInCenter(canvas, 4, 8, paint);
            canvas.DrawLine(0, -19, 0, 19, paint);
            Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);
            Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
        }
    }
}
