/*
 * Paints a triangle pointing toward +x. Its base is the left edge of the FigureWidth by
 * FigureHeight box and its apex is the middle of the right edge, with an optional BgColor fill and
 * Color outline.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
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

        public override void Paint(SKCanvas canvas)
        {
            var w = Width / 2f;
            var h = Height / 2f;
            using (var p = new SKPaint())
            using (var path = new SKPath())
            {
                // A 20 by 10 figure yields vertices (-10, -5), (10, 0) and (-10, 5); Close adds
                // the left edge back to the start.
                path.MoveTo(-w, -h);
                path.LineTo(w, 0);
                path.LineTo(-w, h);
                path.Close();

                // The fill comes before the outline, and each is skipped when its color is zero.
                // The outline's width and dash come from Weight and Style at the scene's current
                // scale.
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
