/*
 * Paints one horizontal stroked line, FigureWidth long and centred on the origin. Height is fixed
 * at 1, and FigureHeight does not affect the drawing.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class FigureLineHorizontal : Element, IXyElement, IFigureElement
    {
        public override int Width => FigureWidth;

        public override int Height => 1;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public byte Weight { get; set; }

        public Draw.LineStyle Style { get; set; }

        public int FigureWidth { get; set; }

        public int FigureHeight { get; set; }

        public override void Paint(SkiaSharp.SKCanvas canvas)
        {
            float halfWidth = Width / 2f;

            using var paint = new SKPaint()
            {
                IsStroke = true,
                Color = Color
            };

            // The stroke width and line style both receive Weight and Weight scaled by the scene's
            // current scale.
            paint.SetStrokeWidth(this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
            paint.SetPathEffect(this.Style, this.Weight * this.Scene.SchemeCurrentScale);

            // For FigureWidth 30, the line runs from (-15, 0) to (15, 0).
            canvas.DrawLine(-halfWidth, 0, halfWidth, 0, paint);
        }
    }
}
