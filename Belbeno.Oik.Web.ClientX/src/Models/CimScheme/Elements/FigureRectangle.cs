/*
 * Paints a rectangle covering the FigureWidth by FigureHeight box, centred on the origin. It draws
 * an optional fill in BgColor, then an optional outline in Color, and skips any pass whose colour
 * is SKColors.Empty.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Фигурный символ - прямоугольник.
    /// </summary>
    public class FigureRectangle : Element, IXyElement, IFigureElement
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

            // The same paint serves both passes, so each pass resets its colour and stroke mode.
            using var paint = new SKPaint();

            if (BgColor != SKColors.Empty)
            {
                paint.Color = BgColor;
                paint.IsStroke = false;
                // For a 40 by 20 figure, both passes use the corners (-20, -10) and (20, 10).
                Draw.DrawRectWithCoords(canvas, -halfWidth, -halfHeight, halfWidth, halfHeight, paint);
            }
            // The outline is drawn second so it sits over the fill. Its weight and line style are
            // set only for this pass.
            if (Color != SKColors.Empty)
            {
                paint.Color = Color;
                paint.IsStroke = true;

                paint.SetStrokeWidth(this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
                paint.SetPathEffect(this.Style, this.Weight * this.Scene.SchemeCurrentScale);

                Draw.DrawRectWithCoords(canvas, -halfWidth, -halfHeight, halfWidth, halfHeight, paint);
            }
        }
    }
}
