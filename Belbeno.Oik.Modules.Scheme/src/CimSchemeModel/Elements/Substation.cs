/*
 * Paints a substation as a circle of radius 16: a filled disc in BgColor, then a ring in Color on
 * top. A colour value of 0 switches its part off, so with both colours at 0 nothing is painted.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Substation : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;
        public override int Height => 32;
        public override bool IsRotateEnabled => false;
        public override bool IsMirrorEnabled => false;
        public byte Weight { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                if (BgColor != 0)
                {
                    paint.Color = BgColor;
                    paint.IsStroke = false;
                    canvas.DrawCircle(0, 0, 16, paint);
                }
                if (Color != 0)
                {
                    paint.Color = Color;
                    paint.IsStroke = true;
                    // Weight is passed both as it is and multiplied by the scene's current scale,
                    // so Weight 2 at scale 1.5 gives 3.
                    Draw.SetStrokeWidth(paint, Weight, (Weight * Scene.SchemeCurrentScale));
                    canvas.DrawCircle(0, 0, 16, paint);
                }
            }
        }
    }
}
