/*
 * Paints a shunt reactor in two steps. A temporary Reactance is painted with this element's Scene
 * and Color, and then an earth symbol is drawn at (0,16), where the reactance's lower lead ends.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class ReactanceShunting : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;
        public override int Height => 44;
        public override bool IsRotateEnabled => true;
        public override bool IsMirrorEnabled => true;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                UpdatePaintWeight(paint);

                // The temporary Reactance sets up its own paint, so the local paint here is used
                // only for the earth symbol.
                new Reactance
                {
                    Scene = Scene,
                    Color = Color
                }.Paint(canvas);
                Draw.DrawEarth(canvas, 0, 16, paint);
            }
        }
    }
}
