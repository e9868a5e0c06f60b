/*
 * Draws a box sized from its stored corners, X2 - X1 by Y2 - Y1, rather than from Width and
 * Height, which both report 0. Rotation and mirroring are disabled.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class Rectangle : Element
    {
        public override int Width
        {
            get
            {
                return 0;
            }
        }

        public override int Height
        {
            get
            {
                return 0;
            }
        }

        public override bool IsRotateEnabled
        {
            get
            {
                return false;
            }
        }

        public override bool IsMirrorEnabled
        {
            get
            {
                return false;
            }
        }

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                // SKColors.Empty means no fill. The fill is painted before the outline, so the
                // outline stays on top of it.
                if (BgColor != SKColors.Empty)
                {
                    paint.Color = BgColor;
                    paint.IsStroke = false;
                    Draw.DrawRect(canvas, 0f, 0f, X2 - X1, Y2 - Y1, paint);
                }

                // An Empty Color skips the outline, so a box with both colours Empty draws
                // nothing.
                if (Color != SKColors.Empty)
                {
                    paint.Color = Color;
                    paint.IsStroke = true;
                    Draw.DrawRect(canvas, 0f, 0f, X2 - X1, Y2 - Y1, paint);
                }
            }
        }
    }
}
