/*
 * Draws a busbar connection point as a small filled dot, without rotation or mirroring.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Точка соединения с СШ
    /// </summary>
    public class PointBusBar : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 5;

        public override int Height => 5;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region Public methods
        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                // The fill uses the scene's background colour instead of the element's Color. The
                // radius-2 dot therefore paints over whatever lies beneath it in the background
                // colour.
                paint.Color = Scene.BgColor;
                paint.IsStroke = false;
                canvas.DrawCircle(0, 0, 2, paint);
            }
        }

        #endregion
    }
}
