/*
 * Draws a pipe plug as one horizontal stroke 16 units long, centred on the origin, in the process
 * device colour with the element's line weight. It can be rotated but not mirrored.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Заглушка
    /// </summary>
    public class PipePlug : Element, IXyElement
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
                // The line runs from x = -8 to +8, which spans exactly the 16-unit Width.
                canvas.DrawLine(-8f, 0f, +8f, 0f, paint);
            }
        }

        #endregion
    }
}
