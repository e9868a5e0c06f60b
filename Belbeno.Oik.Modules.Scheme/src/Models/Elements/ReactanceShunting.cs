/*
 * Draws a fixed 32 by 44 shunting reactor. It paints a new Reactance in this element's colour on
 * the same canvas, then adds an earth mark at (0, 16), the lower end of that reactor's lead.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class ReactanceShunting : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width
        {
            get
            {
                return 32;
            }
        }

        public override int Height
        {
            get
            {
                return 44;
            }
        }

        public override bool IsRotateEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool IsMirrorEnabled
        {
            get
            {
                return true;
            }
        }

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;

                // The nested Reactance gets no transform of its own, so it shares this element's
                // origin and current canvas transform.
                new Reactance() { Color = Color }.Paint(canvas);

                Draw.DrawEarth(canvas, 0, 16f, paint);
            }
        }
    }
}
