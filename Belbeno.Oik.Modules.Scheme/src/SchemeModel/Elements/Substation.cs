/*
 * Draws a substation as a circle of radius 16, filled with BgColor and outlined in Color, and each
 * part is skipped when its colour is zero. The fill comes first so that the outline covers its
 * edge, and the symbol neither rotates nor mirrors.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Подстанция
    /// </summary>
    public class Substation : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 32;

        public override int Height => 32;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public byte Weight { get; set; }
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
                    canvas.DrawCircle(0, 0, 16, paint);
                }
                if (Color != 0)
                {
                    paint.Color = Color;
                    paint.IsStroke = true;
                    // The outline width takes Weight both as is and scaled by the scheme's current
                    // scale.
                    Draw.SetStrokeWidth(paint, Weight, Weight * Scene.SchemeCurrentScale);
                    canvas.DrawCircle(0, 0, 16, paint);
                }
            }
        }
        #endregion
    }
}
