/*
 * Paints an earthing symbol in a 12 by 16 box: a lead from the top edge at y = -8 down to y = 2,
 * where Draw.DrawEarth places the earth mark.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Earthing : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 12;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var p = new SKPaint { Color = Color, IsStroke = true };
            UpdatePaintWeight(p);

            Draw.DrawEarth(canvas, 0, 2, p);
            canvas.DrawLine(0, -8, 0, 2, p);
        }
    }
}
