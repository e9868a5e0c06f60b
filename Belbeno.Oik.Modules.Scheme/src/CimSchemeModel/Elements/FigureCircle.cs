/*
 * Paints an oval filling the FigureWidth by FigureHeight box, with an optional BgColor fill and an
 * optional Color outline. The shape is a true circle only when both sizes are equal.
 */
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class FigureCircle : Element, IXyElement, IFigureElement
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
                // A zero BgColor skips the fill. The fill is drawn first so the outline lands on
                // top of it.
                if (BgColor != 0)
                {
                    p.Color = BgColor;
                    p.IsStroke = false;
                    canvas.DrawOval(Rect(-w, -h, w, h), p);
                }
                // A zero Color skips the outline, so a figure with both colors zero draws nothing.
                // Stroke width and dash come from Weight and Style, scaled by the scene's current
                // scale.
                if (Color != 0)
                {
                    p.Color = Color;
                    p.IsStroke = true;
                    Draw.SetStrokeWidth(p, Weight, Weight * Scene.SchemeCurrentScale);
                    Draw.SetPathEffect(p, Style, Weight * Scene.SchemeCurrentScale);
                    canvas.DrawOval(Rect(-w, -h, w, h), p);
                }

            }
        }
    }
}
