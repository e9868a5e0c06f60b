/*
 * Paints a cable pack fork as a V from the top corners (-16, -8) and (16, -8) meeting at the
 * center, plus a vertical stroke from the center back up to the top edge.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class ForkCablePack : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var p = new SKPaint { Color = Color, IsStroke = true };
            using var path = new SKPath();
            UpdatePaintWeight(p);
            path.MoveTo(-16, -8);
            path.LineTo(0, 0);
            path.LineTo(16, -8);
            // MoveTo starts a separate subpath, so the middle stroke is not joined to the end of
            // the right arm.
            path.MoveTo(0, 0);
            path.LineTo(0, -8);
            canvas.DrawPath(path, p);
        }
    }
}
