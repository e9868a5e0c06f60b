/*
 * Paints a vertical line centered at the origin whose length is FigureHeight. The reported width
 * is fixed at 1, so FigureWidth changes neither the size nor the drawing.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class FigureLineVertical : Element, IXyElement, IFigureElement
    {
        public override int Width => 1;

        public override int Height => FigureHeight;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public byte Weight { get; set; }

        public Draw.LineStyle Style { get; set; }

        public int FigureWidth { get; set; }
        public int FigureHeight { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            // Half the height goes above the center and half below: a FigureHeight of 30 draws
            // from (0, -15) to (0, 15).
            var h = Height / 2f;
            using (var p = new SKPaint())
            {
                p.IsStroke = true;
                p.Color = Color;
                Draw.SetStrokeWidth(p, Weight, Weight * Scene.SchemeCurrentScale);
                Draw.SetPathEffect(p, Style, Weight * Scene.SchemeCurrentScale);
                canvas.DrawLine(0, -h, 0, h, p);
            }
        }
    }
}
