/*
 * Draws a drawout fuse as a fixed 8 by 48 symbol: a rectangle at the centre crossed by a line from
 * y = -19 to 19, with full drawout contacts at y = -24 and y = 24. It reads no device state, so it
 * never changes with telemetry.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Выкатнной предохранитель
    /// </summary>
    public class DrawoutFuse : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 8;

        public override int Height => 48;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            {
                UpdatePaintWeight(paint);

                Draw.DrawRectInCenter(canvas, 4, 8, paint);

                canvas.DrawLine(0, -19, 0, 19, paint);

                Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
            }
        }
    }
}
