/*
 * Draws a bearing as a circle outline around the canvas origin in the element's colour, and turns
 * rotation and mirroring off.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    /// <summary>
    /// A 16x16 footprint that matches the radius-8 circle centred on the origin.
    /// </summary>
    public class Bearing : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;
        public override int Height => 16;
        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled { get { return false; } }

        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                // Stroke mode draws only the outline, so the circle stays unfilled.
                paint.IsStroke = true;
                canvas.DrawCircle(0, 0, 8, paint);
            }
        }
    }
}
