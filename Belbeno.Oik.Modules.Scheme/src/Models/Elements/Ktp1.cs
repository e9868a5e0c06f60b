/*
 * Draws a stroked circle centred slightly above the origin, a lead above it, and a closed triangle
 * with its apex pointing down. Height 48 covers the lead top at -32 down to the circle bottom at
 * 16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Блок переходный №1
    /// </summary>
    public class Ktp1 : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties
        public override int Width => 32;

        public override int Height => 48;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region Public methods
        public override void Paint(SKCanvas canvas)
        {
            using (SKPath path = new SKPath())
            {
                using (SKPaint paint = new SKPaint())
                {
                    paint.Color = Color;
                    paint.IsStroke = true;
                    // With centre y -4 and radius 20, the circle spans y -24 to 16, so its top
                    // meets the lead starting at -24.
                    canvas.DrawCircle(0, -4, 20, paint);
                    path.MoveTo(0, -24);
                    path.LineTo(0, -32);
                    // The path is not reset, so the second DrawPath strokes this lead again
                    // together with the triangle.
                    canvas.DrawPath(path, paint);
                    path.MoveTo(-16, -16);
                    path.LineTo(0, 16);
                    path.LineTo(16, -16);
                    path.Close();
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
