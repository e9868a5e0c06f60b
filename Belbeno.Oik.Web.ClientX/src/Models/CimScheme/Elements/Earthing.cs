/*
 * Paints an earth symbol through Draw.DrawEarth at (0, 2), with a lead from y = -8, the top edge
 * of Height 16, down to that same point.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class Earthing : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 12;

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

            Draw.DrawEarth(canvas, 0, 2, paint);

            // The lead is drawn after the earth symbol and ends at y = 2, where DrawEarth was
            // placed.
            canvas.DrawLine(0, -8, 0, 2, paint);
        }
    }
}
