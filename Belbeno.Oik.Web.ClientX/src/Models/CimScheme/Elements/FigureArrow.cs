/*
 * Paints an open arrowhead as two stroked lines. They run from the left corners of a FigureWidth
 * by FigureHeight box to a tip at one quarter of the width right of centre. There is no fill, so
 * BgColor is not used.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Фигурный символ - треугольная стрелка.
    /// </summary>
    public class FigureArrow : Element, IXyElement, IFigureElement
    {
        public override int Width => FigureWidth;

        public override int Height => FigureHeight;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public byte Weight { get; set; }

        public Draw.LineStyle Style { get; set; }

        public int FigureWidth { get; set; }

        public int FigureHeight { get; set; }

        public override void Paint(SkiaSharp.SKCanvas canvas)
        {
            float halfWidth = Width / 2f;
            float halfHeight = Height / 2f;
            float oneQuarterWidth = halfWidth / 2f;

            using var paint = new SKPaint()
            {
                IsStroke = true,
                Color = Color
            };

            // Both the stroke width and the path effect get Weight and Weight multiplied by the
            // scene's current scale.
            paint.SetStrokeWidth(this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
            paint.SetPathEffect(this.Style, this.Weight * this.Scene.SchemeCurrentScale);

            // For a 40 by 20 figure, the lines run from (-20, -10) and (-20, 10) to the tip at
            // (10, 0). The right quarter of the box stays empty.
            canvas.DrawLine(-halfWidth, -halfHeight, oneQuarterWidth, 0, paint);
            canvas.DrawLine(-halfWidth, halfHeight, oneQuarterWidth, 0, paint);
        }
    }
}
