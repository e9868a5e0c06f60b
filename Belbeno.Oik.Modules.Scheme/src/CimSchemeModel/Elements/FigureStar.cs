/*
 * Paints a five-pointed star fitted to the FigureWidth by FigureHeight box. It builds a closed
 * ten-vertex path alternating outer and inner points, then fills it in BgColor and outlines it in
 * Color when those are nonzero. Sizes that are not square stretch the star along the longer axis.
 */
using System;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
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

        public override void Paint(SKCanvas canvas)
        {
            var outerX = Width / 2f;
            var outerY = Height / 2f;
            // Inner vertices sit at 40 percent of the outer radius on each axis, which sets how
            // deep the notches between the points are.
            var innerX = outerX * 0.4f;
            var innerY = outerY * 0.4f;

            var pts = new SKPoint[10];

            for (var i = 0; i < 10; i++)
            {
                // Angles start at -π/2, which points straight up because y grows downward on the
                // canvas, and step by π/5 (36 degrees). Even indices use the outer radii and odd
                // ones the inner. For a 50 by 50 figure, pts[0] is (0, -25) and pts[1], at -54
                // degrees, is about (5.88, -8.09).
                var angle = -Math.PI / 2 + i * Math.PI / 5;
                if (i % 2 == 0)
                {
                    pts[i] = new SKPoint(outerX * (float)Math.Cos(angle), outerY * (float)Math.Sin(angle));
                }
                else
                {
                    pts[i] = new SKPoint(innerX * (float)Math.Cos(angle), innerY * (float)Math.Sin(angle));
                }
            }

            using (var p = new SKPaint())
            using (var path = new SKPath())
            {
                path.MoveTo(pts[0]);
                for (var i = 1; i < 10; i++)
                {
                    path.LineTo(pts[i]);
                }

                // Closing the path joins pts[9] back to pts[0], which completes both the filled
                // area and the stroke's last corner.
                path.Close();

                if (BgColor != 0)
                {
                    p.Color = BgColor;
                    p.IsStroke = false;
                    canvas.DrawPath(path, p);
                }
                if (Color != 0)
                {
                    p.Color = Color;
                    p.IsStroke = true;
                    Draw.SetStrokeWidth(p, Weight, Weight * Scene.SchemeCurrentScale);
                    Draw.SetPathEffect(p, Style, Weight * Scene.SchemeCurrentScale);
                    canvas.DrawPath(path, p);
                }
            }
        }
    }
}
