/*
 * Draws a branch end sleeve: a wide triangle with its apex up and two legs hanging from its base,
 * all stroked in the element's Color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Муфта кабельная концевая ответвительная
    /// </summary>
    public class MuftEndBranch : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 28;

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
                    // The apex is at (0, -8) and the base runs from x -14 to 14 at y 4, which
                    // matches Width 28.
                    path.MoveTo(0, -8);
                    path.LineTo(14, 4);
                    path.LineTo(-14, 4);
                    path.LineTo(0, -8);
                    // The legs at x -8 and 8 drop from the base to y 8, so the drawing spans -8 to
                    // 8, matching Height 16.
                    path.MoveTo(-8, 4);
                    path.LineTo(-8, 8);
                    path.MoveTo(8, 4);
                    path.LineTo(8, 8);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
