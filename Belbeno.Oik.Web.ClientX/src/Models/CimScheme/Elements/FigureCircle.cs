/*
 * Paints an oval filling the FigureWidth by FigureHeight box. It is round only when the two sizes
 * match. The fill is painted first in BgColor, then the outline in Color, and either pass is
 * skipped when its colour is SKColors.Empty.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Фигурный символ - круг.
    /// </summary>
    public class FigureCircle : Element, IXyElement, IFigureElement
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

            // One paint is reused for both passes, so each pass sets its own colour and stroke
            // mode.
            using var paint = new SKPaint();

            if (BgColor != SKColors.Empty)
            {
                paint.Color = BgColor;
                paint.IsStroke = false;
                // For a 20 by 20 figure, this oval covers the rectangle from (-10, -10) to (10,
                // 10).
                canvas.DrawOval(Util.Rect(-halfWidth, -halfHeight, halfWidth, halfHeight), paint);
            }
            // The outline comes after the fill so it is drawn on top. Its width and path effect
            // are set only here, so the fill pass never uses them.
            if (Color != SKColors.Empty)
            {
                paint.Color = Color;
                paint.IsStroke = true;

                paint.SetStrokeWidth(this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
                paint.SetPathEffect(this.Style, this.Weight * this.Scene.SchemeCurrentScale);

                canvas.DrawOval(Util.Rect(-halfWidth, -halfHeight, halfWidth, halfHeight), paint);
            }
        }
    }
}
