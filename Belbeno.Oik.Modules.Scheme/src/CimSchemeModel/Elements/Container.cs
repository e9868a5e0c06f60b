/*
 * Draws a closed area from the element's relative path. The area is filled with BgColor and
 * outlined with Color, and each step is skipped when its colour is 0.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Container : XyComplexElement
    {
        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            if (!IsValid)
                return;
            
            using var path = new SKPath();
            using var paint = new SKPaint();
            
            PrepareRelativePath(path);
            // Closing the path joins the last point to the first, so both the fill and the outline
            // form a closed shape.
            path.Close();

            // A colour of 0 means the step is skipped. The fill goes first so that the outline
            // lies on top of it.
            if (BgColor != 0)
            {
                paint.Color = BgColor;
                paint.IsStroke = false;
                
                canvas.DrawPath(path, paint);
            }
            
            if (Color != 0)
            {
                paint.Color = Color;
                paint.IsStroke = true;
                
                // The same paint object is reused, switched to stroke mode for the outline.
                canvas.DrawPath(path, paint);
            }
        }
    }
}
