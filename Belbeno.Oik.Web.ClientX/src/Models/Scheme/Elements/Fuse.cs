/*
 * Draws an 8 by 16 fuse: a rectangle at the centre with a line through it from the top edge at y =
 * -8 to the bottom edge at y = 8. It reads no state and always looks the same.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Предохранитель
    /// </summary>
    public class Fuse : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 8;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            {
                UpdatePaintWeight(paint);

                Draw.DrawRectInCenter(canvas, 4, 8, paint);

                canvas.DrawLine(0, -8, 0, 8, paint);
            }
        }
    }
}
