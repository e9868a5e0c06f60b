/*
 * Paints a rectangle covering the whole FigureWidth by FigureHeight box, centered at the origin,
 * as an optional BgColor fill followed by an optional Color outline.
 */
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class FigureRectangle : Element, IXyElement, IFigureElement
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
                // Corners are passed as coordinates, from (-w, -h) to (w, h), so a 20 by 10 figure
                // spans (-10, -5) to (10, 5). A zero BgColor leaves the inside unfilled.
                if (BgColor != 0)
                {
                    p.Color = BgColor;
                    p.IsStroke = false;
                    Draw.DrawRectWithCoords(canvas, -w, -h, w, h, p);
                }
                // Drawn after the fill so the border stays visible. A zero Color omits it;
                // otherwise the stroke follows Weight and Style at the current scale.
                if (Color != 0)
                {
                    p.Color = Color;
                    p.IsStroke = true;
                    Draw.SetStrokeWidth(p, Weight, Weight * Scene.SchemeCurrentScale);
                    Draw.SetPathEffect(p, Style, Weight * Scene.SchemeCurrentScale);
                    Draw.DrawRectWithCoords(canvas, -w, -h, w, h, p);
                }
            }
        }
    }
}
