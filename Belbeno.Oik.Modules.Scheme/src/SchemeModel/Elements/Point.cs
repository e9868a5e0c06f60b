/*
 * Draws a single metering point as a solid dot in the element's own Color. No line weight is
 * applied because the dot is filled rather than stroked, and the symbol neither rotates nor
 * mirrors.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;
using Svg.Skia;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Одиночная точка учета
    /// </summary>
    public class Point : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 4;

        public override int Height => 4;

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
                // A radius of 2 gives a 4-unit diameter, matching Width and Height.
                canvas.DrawCircle(0, 0, 2f, paint);

            }
        }

        #endregion
    }
}
