/*
 * Draws a fixed 18 by 32 reactor symbol as one stroked path in local coordinates around the
 * origin. The path is a lead from y -16 to -9, a 270-degree arc starting at -90 degrees on the
 * rectangle Util.SquareInCenter(9f) returns, then a line to the centre and on down to y 16.
 * Rotation and mirroring are both allowed.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class Reactance : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width
        {
            get
            {
                return 18;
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

                path.MoveTo(0, -16f);
                path.LineTo(0f, -9f);

                // With forceMoveTo false, ArcTo joins the arc's start to the current point (0, -9)
                // with a straight segment, so the path stays one continuous stroke.
                path.ArcTo(Util.SquareInCenter(9f), -90, 270, false);

                // The line back to the origin carries the stroke from the arc's end to the centre
                // before the lower lead continues to y 16.
                path.LineTo(0f, 0f);
                path.LineTo(0f, 16f);

                canvas.DrawPath(path, paint);
            }
        }
    }
}
