/*
 * Draws a reactor symbol in the element's Color: a vertical lead from the top, a 270° arc, and a
 * lead down to the bottom edge. Both rotation and mirroring are allowed.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Реактор
    /// </summary>
    public class Reactance : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 18;

        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            using (var path = new SKPath())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                UpdatePaintWeight(paint);
                path.MoveTo(0, -16);
                path.LineTo(0, -9);
                // The arc starts at -90°, the top of the oval, and sweeps 270° clockwise. Because
                // forceMoveTo is false, Skia joins the current point to the start of the arc with
                // a straight line.
                path.ArcTo(Util.SquareInCenter(9), -90, 270, false);
                path.LineTo(0, +0);
                path.LineTo(0, +16);
                canvas.DrawPath(path, paint);
            }
        }

        #endregion
    }
}
