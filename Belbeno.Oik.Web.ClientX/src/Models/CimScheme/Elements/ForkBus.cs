/*
 * Paints a fork as one stroked path. Two prongs run from the top edge at y = -32, half of Height
 * 64, down to a crossbar at y = -16, and a stem runs from the crossbar's middle down to the
 * origin.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class ForkBus : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 48;

        public override int Height => 64;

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

            // The prongs sit at x = ±24, the ends of Width 48. The stem stops at y = 0, so nothing
            // is drawn below the centre.
            path.MoveTo(-24, -32);
            path.LineTo(-24, -16);
            path.LineTo(24, -16);
            path.LineTo(24, -32);
            path.MoveTo(0, -16);
            path.LineTo(0, 0);

            canvas.DrawPath(path, paint);
        }
    }
}
