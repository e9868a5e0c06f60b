/*
 * Paints a diagonal cross: two stroked lines through the centre that join opposite corners of the
 * FigureWidth by FigureHeight box. BgColor is not drawn.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Фигурный символ - косой крест.
    /// </summary>
    public class FigureCross : Element, IXyElement, IFigureElement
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

            using var paint = new SKPaint()
            {
                IsStroke = true,
                Color = Color
            };

            // The width and path effect each take Weight and Weight multiplied by the scene's
            // current scale.
            paint.SetStrokeWidth(this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
            paint.SetPathEffect(this.Style, this.Weight * this.Scene.SchemeCurrentScale);

            // For a 10 by 10 figure, the first line runs from (-5, 5) to (5, -5) and the second
            // from (-5, -5) to (5, 5).
            canvas.DrawLine(-halfWidth, halfHeight, halfWidth, -halfHeight, paint);
            canvas.DrawLine(-halfWidth, -halfHeight, halfWidth, halfHeight, paint);
        }
    }
}
