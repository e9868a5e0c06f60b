/*
 * Draws a communication line as a stroked path that the base class builds from the element's own
 * points. Width and Height are 0 and rotation is off, because the shape comes from that path
 * rather than from a fixed box.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class CommunicationLine : XyComplexElement, IDependableOnTopologyElement
    {
        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            // An invalid element draws nothing; the base class decides validity.
            if (!IsValid)
                return;
            
            using var paint = new SKPaint();
            using var path = new SKPath();
            
            paint.IsStroke = true;
            paint.Color = Color;
            UpdatePaintWeight(paint);
            // Unlike the fixed symbols in these files, the line also goes through
            // UpdatePaintStyle.
            UpdatePaintStyle(paint);
            
            PrepareRelativePath(path);
            canvas.DrawPath(path, paint);
        }
    }
}
