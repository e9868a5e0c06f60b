/*
 * Draws a threaded pipe plug as a stroked rectangle with corners (-8,-4) and (8,0) around the
 * origin. It uses the process-device colour and the stroke weight from UpdatePaintWeight, and it
 * can be rotated but not mirrored.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class PipePlugThreaded : Element, IXyElement
    {
        public override int Width => 16;
        public override int Height => 5;
        public override bool IsRotateEnabled => true;
        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Draw.ColorProcessDevice;
                paint.IsStroke = true;
                UpdatePaintWeight(paint);
                Draw.DrawRectWithCoords(canvas, -8, -4, 8, 0, paint);
            }
        }
    }
}
