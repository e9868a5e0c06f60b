/*
 * Draws a synchronous motor as a stroked circle with an open inner arc and a short lead above it,
 * all in the element's Color. The circle radius of 8 matches the 16-unit footprint.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Двигатель синхронный
    /// </summary>
    public class MotorSync : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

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
                    canvas.DrawCircle(0, 0, 8, paint);
            
                    // The arc starts at -30 degrees and sweeps -300, ending at -330, which is the
                    // same as 30. This leaves a 60-degree opening centred on the positive x
                    // direction.
                    path.ArcTo(Util.SquareInCenter(4), -30, -300, false);
                    // MoveTo starts the lead separately, so it is not joined to the arc's end.
                    path.MoveTo(0, -8);
                    path.LineTo(0, -10);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
