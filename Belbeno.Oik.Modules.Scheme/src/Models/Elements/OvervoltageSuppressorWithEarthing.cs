/*
 * Draws a surge arrester with an earth symbol by painting a temporary plain arrester and adding
 * earthing at its lower end. Height 44 allows for the earth below the arrester's 32 units.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Разрядник с заземлением
    /// </summary>
    public class OvervoltageSuppressorWithEarthing : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 16;

        public override int Height => 44;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        #endregion

        #region Public methods

        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                // Only Color is copied to the temporary arrester. It draws on the same canvas, so
                // it uses whatever transform the canvas already carries.
                var os = new OvervoltageSuppressor {Color = Color};
                os.Paint(canvas);
                // The earth is placed at (0, 16), where the arrester's lower lead ends.
                Draw.DrawEarth(canvas, 0, 16, paint);
            }
        }

        #endregion
    }
}
