/*
 * Paints one vertical stroked line, FigureHeight long and centred on the origin. Width is fixed at
 * 1, and FigureWidth does not enter the drawing.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Фигурный символ - линия.
    /// </summary>
    public class FigureLineVertical : Element, IXyElement, IFigureElement
    {
        public override int Width => 1;

        public override int Height => FigureHeight;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public byte Weight { get; set; }

        public Draw.LineStyle Style { get; set; }

        public int FigureWidth { get; set; }

        public int FigureHeight { get; set; }

        public override void Paint(SkiaSharp.SKCanvas canvas)
        {
            float halfHeight = Height / 2f;

            using var paint = new SKPaint()
            {
                IsStroke = true,
                Color = Color
            };

            // The stroke width and line style both take Weight and Weight scaled by the scene's
            // current scale.
            paint.SetStrokeWidth(this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
            paint.SetPathEffect(this.Style, this.Weight * this.Scene.SchemeCurrentScale);

            // For FigureHeight 24, the line runs from (0, -12) to (0, 12).
            canvas.DrawLine(0, -halfHeight, 0, halfHeight, paint);
        }
    }
}
