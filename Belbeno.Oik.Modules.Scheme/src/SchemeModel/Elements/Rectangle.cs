/*
 * Draws a free rectangle sized by its X1..X2 and Y1..Y2 coordinates, since Width and Height are 0.
 * A zero BgColor skips the fill and a zero Color skips the outline. The fill is drawn first so the
 * outline lies over it.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Прямоугольник
    /// </summary>
    public class Rectangle : Element
    {
        #region Properties

        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public byte Weight { get; set; }

        public Modus.LineStyle Style { get; set; }

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                if (BgColor != 0)
                {
                    paint.Color = BgColor;
                    paint.IsStroke = false;
                    Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paint);
                }
                if (Color != 0)
                {
                    paint.Color = Color;
                    paint.IsStroke = true;
                    // Weight is passed both as is and multiplied by the current scheme scale, and
                    // that same scaled value sets the dash pattern for Style.
                    Draw.SetStrokeWidth(paint, Weight, Weight * Scene.SchemeCurrentScale);
                    Draw.SetPathEffect(paint, Style, Weight * Scene.SchemeCurrentScale);
                    Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paint);
                }
            }
        }

        #endregion
    }
}
