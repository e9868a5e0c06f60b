/*
 * Paints a rectangle with rounded corners over the FigureWidth by FigureHeight box, as an optional
 * BgColor fill and then an optional Color outline. Both passes use the same geometry.
 */
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class FigureRoundedRectangle : Element, IXyElement, IFigureElement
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
                if (BgColor != 0)
                {
                    p.Color = BgColor;
                    p.IsStroke = false;
                    // The rounding argument is the constant 4 in both passes, whatever FigureWidth
                    // and FigureHeight are. A zero BgColor skips this fill.
                    Draw.DrawRoundRectWithCoords(canvas, -w, -h, w, h, 4, p);
                }
                // The outline comes second so it sits over the fill. It is skipped for a zero
                // Color; otherwise it is stroked with Weight and Style scaled by the scene's
                // current scale.
                if (Color != 0)
                {
                    p.Color = Color;
                    p.IsStroke = true;
                    Draw.SetStrokeWidth(p, Weight, Weight * Scene.SchemeCurrentScale);
                    Draw.SetPathEffect(p, Style, Weight * Scene.SchemeCurrentScale);
                    Draw.DrawRoundRectWithCoords(canvas, -w, -h, w, h, 4, p);
                }
            }
        }
    }
}
