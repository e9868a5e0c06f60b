/*
 * Paints an open arrowhead pointing toward +x, sized by the settable FigureWidth and FigureHeight.
 * It is stroked with Weight and Style, with Weight also multiplied by the scene's current scale.
 */
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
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

        public override void Paint(SKCanvas canvas)
        {
            var w = Width / 2f;
            var h = Height / 2f;
            // The tip sits a quarter of the width in from the right edge, not on it. For a 40 by
            // 20 figure, w = 20, h = 10 and x2 = 10, so the strokes run from (-20, -10) and (-20,
            // 10) to (10, 0).
            var x2 = w / 2f;
            using (var p = new SKPaint())
            {
                p.IsStroke = true;
                p.Color = Color;
                Draw.SetStrokeWidth(p, Weight, Weight * Scene.SchemeCurrentScale);
                Draw.SetPathEffect(p, Style, Weight * Scene.SchemeCurrentScale);
                canvas.DrawLine(-w, -h, x2, 0, p);
                canvas.DrawLine(-w, h, x2, 0, p);
            }
        }
    }
}
