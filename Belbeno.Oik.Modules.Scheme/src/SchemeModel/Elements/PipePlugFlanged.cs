/*
 * Draws a flanged pipe plug as two parallel horizontal strokes in the process device colour, each
 * 16 units long and centred on x = 0. Rotation is allowed; mirroring is not.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Заглушка фланцевая
    /// </summary>
    public class PipePlugFlanged : Element, IXyElement
    {
        #region Properties

        public override int Width => 16;

        public override int Height => 5;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Draw.ColorProcessDevice;
                paint.IsStroke = true;
                UpdatePaintWeight(paint);
                canvas.DrawLine(-8f, 0f, +8f, 0f, paint);
                // The second line sits 4 units above the first, since y grows downward on the
                // canvas, and forms the flange; together the two lines fit within the 5-unit
                // Height.
                canvas.DrawLine(-8f, -4f, +8f, -4f, paint);
            }
        }

        #endregion
    }
}
