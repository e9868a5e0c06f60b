/*
 * Draws a straight end sleeve: a small triangle with a lead entering its apex and another leaving
 * its base, all stroked in the element's Color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Муфта кабельная концевая прямая
    /// </summary>
    public class MuftEndDirect : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 12;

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
                    // The upper lead runs from -8 to the apex at -3, and the base spans x -5 to 5
                    // at y 3.
                    path.MoveTo(0, -8);
                    path.LineTo(0, -3);
                    path.LineTo(5, 3);
                    path.LineTo(-5, 3);
                    path.LineTo(0, -3);
                    // The lower lead runs from y 3 to 8, so the vertical span is -8 to 8, matching
                    // Height 16.
                    path.MoveTo(0, 3);
                    path.LineTo(0, 8);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
