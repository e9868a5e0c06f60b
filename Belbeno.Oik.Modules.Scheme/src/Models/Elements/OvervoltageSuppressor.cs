/*
 * Draws a surge arrester: a rectangle body from Draw with leads above and below, plus a diagonal
 * stroke across it, all in the element's Color. Height 32 matches the leads ending at -16 and 16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Разрядник
    /// </summary>
    public class OvervoltageSuppressor : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 16;

        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;
        #endregion

        #region Public methods

        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                using (SKPath path = new SKPath())
                {
                    paint.Color = Color;
                    paint.IsStroke = true;
                    // The body is drawn straight onto the canvas, and the path is stroked over it
                    // afterwards.
                    Draw.DrawRectInCenter(canvas, 4, 10, paint);
                    path.MoveTo(0, -16);
                    path.LineTo(0, -10);
                    path.MoveTo(0, 16);
                    path.LineTo(0, 10);
                    // The diagonal rises from (-8, 14) to (-8, 10), then crosses to (8, -10). This
                    // asymmetric stroke is why mirroring is enabled.
                    path.MoveTo(-8, 14);
                    path.LineTo(-8, 10);
                    path.LineTo(8, -10);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
