/*
 * Paints a horizontal line centered at the origin whose length is FigureWidth. The reported height
 * is fixed at 1, so FigureHeight changes neither the size nor the drawing.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class FigureLineHorizontal : Element, IXyElement, IFigureElement
    {
        public override int Width => FigureWidth;

        public override int Height => 1;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public byte Weight { get; set; }

        public Draw.LineStyle Style { get; set; }

        public int FigureWidth { get; set; }
        public int FigureHeight { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            // Half the width goes to each side: a FigureWidth of 30 draws from (-15, 0) to (15,
            // 0).
            var w = Width / 2f;
            using (var p = new SKPaint())
            {
                p.IsStroke = true;
                p.Color = Color;
                Draw.SetStrokeWidth(p, Weight, Weight * Scene.SchemeCurrentScale);
                Draw.SetPathEffect(p, Style, Weight * Scene.SchemeCurrentScale);
                canvas.DrawLine(-w, 0, w, 0, p);
            }
        }
    }
}
