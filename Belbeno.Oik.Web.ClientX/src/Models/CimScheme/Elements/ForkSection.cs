/*
 * Paints a single stroked V inside a 16 by 16 box. Its arms run from the upper corners (-8, -8)
 * and (8, -8) down to the origin at the centre, and the lower half is left empty.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class ForkSection : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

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

            path.MoveTo(-8, -8);
            path.LineTo(0, 0);
            path.LineTo(8, -8);

            canvas.DrawPath(path, paint);
        }
    }
}
