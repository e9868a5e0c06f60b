/*
 * Builds a closed triangle path whose apex points toward positive x, then fills it with BgColor
 * and strokes it with Color. Each pass is skipped when its colour is SKColors.Empty.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Фигурный символ - треугольник.
    /// </summary>
    public class FigureTriangle : Element, IXyElement, IFigureElement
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

            using var paint = new SKPaint();
            using var path = new SKPath();
            // For a 20 by 10 figure, the vertices are (-10, -5), (10, 0) and (-10, 5). The base
            // lies on the left edge and the apex is at the middle of the right edge.
            path.MoveTo(-halfWidth, -halfHeight);
            path.LineTo(halfWidth, 0);
            path.LineTo(-halfWidth, halfHeight);
            // Close adds the left edge back to the start, so the fill area and the outline match.
            path.Close();

            if (BgColor != SKColors.Empty)
            {
                paint.Color = BgColor;
                paint.IsStroke = false;
                canvas.DrawPath(path, paint);
            }

            if (Color != SKColors.Empty)
            {
                paint.Color = Color;
                paint.IsStroke = true;

                // Because these settings come after the fill, only the outline uses Weight scaled
                // by the scene's current scale and the line style.
                paint.SetStrokeWidth(this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
                paint.SetPathEffect(this.Style, this.Weight * this.Scene.SchemeCurrentScale);

                canvas.DrawPath(path, paint);
            }
        }
    }
}
