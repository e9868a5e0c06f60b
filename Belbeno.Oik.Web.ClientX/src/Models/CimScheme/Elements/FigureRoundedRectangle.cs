/*
 * Paints a centred FigureWidth by FigureHeight rectangle with rounded corners. It draws an
 * optional BgColor fill and then an optional Color outline, and skips a pass when its colour is
 * SKColors.Empty.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Фигурный символ - прямоугольник со скругленными углами.
    /// </summary>
    public class FigureRoundedRectangle : Element, IXyElement, IFigureElement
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

            // Reused across both passes, so stroke mode and colour are set again before each draw.
            using var paint = new SKPaint();

            if (BgColor != SKColors.Empty)
            {
                paint.Color = BgColor;
                paint.IsStroke = false;
                // The corner argument is the constant 4 and does not depend on the figure size,
                // Weight or scale. For a 40 by 20 figure the corners are (-20, -10) and (20, 10).
                Draw.DrawRoundRectWithCoords(canvas, -halfWidth, -halfHeight, halfWidth, halfHeight, 4, paint);
            }
            if (Color != SKColors.Empty)
            {
                paint.Color = Color;
                paint.IsStroke = true;

                // Weight scaled by the scene's current scale and the line style are applied only
                // after the fill, so they affect only the outline.
                paint.SetStrokeWidth(this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
                paint.SetPathEffect(this.Style, this.Weight * this.Scene.SchemeCurrentScale);

                Draw.DrawRoundRectWithCoords(canvas, -halfWidth, -halfHeight, halfWidth, halfHeight, 4, paint);
            }
        }
    }
}
