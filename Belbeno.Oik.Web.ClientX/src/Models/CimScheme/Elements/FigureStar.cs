/*
 * Builds a closed five-pointed star path inside the FigureWidth by FigureHeight box, then fills it
 * with BgColor and strokes it with Color. Either pass is skipped when its colour is
 * SKColors.Empty.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
using SkiaSharp;
using System;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Фигурный символ - звезда.
    /// </summary>
    public class FigureStar : Element, IXyElement, IFigureElement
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
            // Inner points lie on an ellipse 0.4 times the outer one, one radius for each axis, so
            // the star stretches with the box.
            float rInner1 = halfWidth * 0.4f;
            float rInner2 = halfHeight * 0.4f;

            SKPoint[] points = new SKPoint[10];

            for (int i = 0; i < 10; ++i)
            {
                // The first angle is -90 degrees, which points toward negative y, and each step
                // adds 36 degrees. That gives 10 points alternating between outer and inner.
                double angle = (-Math.PI / 2) + (i * Math.PI / 5);
                // Even indices are tips on the outer ellipse and odd indices are inner corners.
                // For a 100 by 100 figure, point 0 is (0, -50) and point 1, at -54 degrees, is
                // about (11.76, -16.18).
                if (i % 2 == 0)
                {
                    points[i] = new SKPoint(halfWidth * (float)Math.Cos(angle), halfHeight * (float)Math.Sin(angle));
                }
                else
                {
                    points[i] = new SKPoint(rInner1 * (float)Math.Cos(angle), rInner2 * (float)Math.Sin(angle));
                }
            }

            using var paint = new SKPaint();
            using var path = new SKPath();
            path.MoveTo(points[0]);
            for (int i = 1; i < 10; ++i)
            {
                path.LineTo(points[i]);
            }
            // Closing the path joins point 9 back to point 0, so the fill and the stroke share one
            // complete outline.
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

                // Stroke settings are applied after the fill has been drawn, so only the outline
                // uses Weight scaled by the scene's current scale and the line style.
                paint.SetStrokeWidth(this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
                paint.SetPathEffect(this.Style, this.Weight * this.Scene.SchemeCurrentScale);

                canvas.DrawPath(path, paint);
            }
        }
    }
}
