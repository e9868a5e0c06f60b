/*
 * Paints a bus fork in a 48 by 64 box. A crossbar at y = -16 has ends that rise to the top corners
 * at y = -32, and a stem runs from the crossbar down to the center.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class ForkBus : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 48;

        public override int Height => 64;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var p = new SKPaint { Color = Color, IsStroke = true };
            using var path = new SKPath();
            UpdatePaintWeight(p);
            path.MoveTo(-24, -32);
            path.LineTo(-24, -16);
            path.LineTo(24, -16);
            path.LineTo(24, -32);
            // The stem starts a new subpath at the crossbar's middle and stops at (0, 0), so the
            // lower half of the box stays empty.
            path.MoveTo(0, -16);
            path.LineTo(0, 0);
            canvas.DrawPath(path, p);
        }
    }
}
