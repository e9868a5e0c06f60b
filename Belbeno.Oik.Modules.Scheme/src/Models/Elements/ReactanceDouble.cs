/*
 * Draws a fixed 32 by 32 double reactor symbol as one stroked path. It has a 320-degree arc on the
 * rectangle Util.SquareInCenter(12f) returns, upper and lower leads that bend inward to x 11.5 at
 * y -4 and y 4, and a short left lead from x -12 to -16. Rotation and mirroring are both allowed.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class ReactanceDouble : Element, IXyElement, IDependableOnTopologyElement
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
                return 32;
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
            using (var path = new SKPath())
            {
                paint.Color = Color;
                paint.IsStroke = true;

                // forceMoveTo true starts the arc as its own contour. The negative sweep from -20
                // degrees ends at 20 degrees, which leaves a 40-degree gap around the right-hand
                // side where the two inner leads end.
                path.ArcTo(Util.SquareInCenter(12f), -20, -320, true);
                // Each MoveTo begins a separate contour, so the three leads are not joined to the
                // arc or to each other.
                path.MoveTo(0f, -16f);
                path.LineTo(0f, -4f);
                path.LineTo(11.5f, -4f);

                path.MoveTo(0f, 16f);
                path.LineTo(0f, 4f);
                path.LineTo(11.5f, 4f);

                path.MoveTo(-12f, 0);
                path.LineTo(-16f, 0);

                canvas.DrawPath(path, paint);
            }
        }
    }
}
