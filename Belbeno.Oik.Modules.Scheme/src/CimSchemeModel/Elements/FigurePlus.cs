/*
 * Paints a plus sign: one horizontal and one vertical stroke through the center, spanning the full
 * FigureWidth and FigureHeight. It is styled from Weight and Style at the scene's current scale.
 */
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class FigurePlus : Element, IXyElement, IFigureElement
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
                // The two bars can differ in length. A 20 by 10 figure gives a bar from (-10, 0)
                // to (10, 0) and another from (0, -5) to (0, 5).
                canvas.DrawLine(-w, 0, w, 0, p);
                canvas.DrawLine(0, -h, 0, h, p);
            }
        }
    }
}
