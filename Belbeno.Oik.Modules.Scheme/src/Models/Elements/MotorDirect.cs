/*
 * Draws a motor as a circle with a bracket and a lead above it and a mirrored bracket and lead
 * below it, all stroked in the element's Color. Height 32 covers the leads from -16 to 16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Двигатель с прямым присоединением
    /// </summary>
    public class MotorDirect : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties
        public override int Width => 16;

        public override int Height => 32;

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
                    // At x ±4, the circle of radius 8 reaches y ±6.93, so brackets starting at y
                    // ±7 begin at its outline.
                    path.MoveTo(-4, -7);
                    path.LineTo(-4, -12);
                    path.LineTo(4, -12);
                    path.LineTo(4, -7);
                    // MoveTo breaks the path so the lead is not joined to the bracket's last
                    // corner.
                    path.MoveTo(0, -16);
                    path.LineTo(0, -12);
                    path.MoveTo(-4, 7);
                    path.LineTo(-4, 12);
                    path.LineTo(4, 12);
                    path.LineTo(4, 7);
                    path.MoveTo(0, 16);
                    path.LineTo(0, 12);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
