/*
 * Draws a tube discharger as the full gap helper at the origin, plus a rectangle centred on the
 * origin, given the sizes 4 and 8.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DischargerTube : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 8;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);
            
            // Differs from DischargerCommon only in using the full gap instead of the half gap.
            Draw.DrawDischargerGap(canvas, 0, 0, paint);
            Draw.DrawRectInCenter(canvas, 4, 8, paint);
        }
    }
}
