/*
 * Draws a bearing metering point as a filled dot in the element's Color, twice the size of the
 * plain point. It cannot be rotated or mirrored.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Одиночная точка учета (опорная)
    /// </summary>
    public class PointBearing : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 8;

        public override int Height => 8;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = false;
                // A radius of 4 gives the 8-unit diameter declared by Width and Height.
                canvas.DrawCircle(0, 0, 4f, paint);

            }
        }
        #endregion
    }
}
