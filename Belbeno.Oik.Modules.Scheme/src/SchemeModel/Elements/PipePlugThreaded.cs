/*
 * Paints a threaded plug symbol as a stroked box in the process-device colour, inside fixed 16 x 5
 * bounds; rotation is allowed and mirroring is not.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Заглушка резьбовая
    /// </summary>
    public class PipePlugThreaded : Element, IXyElement
    {
        #region Properties

        public override int Width => 16;

        /// <summary>
        /// The 4-unit-tall box drawn in Paint fits inside this Height.
        /// </summary>
        public override int Height => 5;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region IElement Methods

        /// <summary>
        /// An outlined 16 x 4 box drawn above the origin, from y = -4 to 0.
        /// </summary>
        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Draw.ColorProcessDevice;
                paint.IsStroke = true;
                UpdatePaintWeight(paint);
                // The x corners at -8 and 8 centre the box on the anchor point, matching Width 16.
                Draw.DrawRectWithCoords(canvas, -8, -4, 8, 0, paint);
            }
        }        

        #endregion
    }
}
