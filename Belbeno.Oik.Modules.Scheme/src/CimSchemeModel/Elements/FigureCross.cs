/*
 * Paints an X made of the two diagonals of the FigureWidth by FigureHeight box, stroked in Color
 * with Weight and Style at the scene's current scale.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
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

        public override void Paint(SKCanvas canvas)
        {
            var w = Width / 2f;
            var h = Height / 2f;
            using (var p = new SKPaint())
            {
                p.IsStroke = true;
                p.Color = Color;
                Draw.SetStrokeWidth(p, Weight, Weight * Scene.SchemeCurrentScale);
                Draw.SetPathEffect(p, Style, Weight * Scene.SchemeCurrentScale);
                // Each stroke runs corner to corner. A 20 by 10 figure gives lines from (-10, 5)
                // to (10, -5) and from (-10, -5) to (10, 5).
                canvas.DrawLine(-w, h, w, -h, p);
                canvas.DrawLine(-w, -h, w, h, p);
            }
        }
    }
}
