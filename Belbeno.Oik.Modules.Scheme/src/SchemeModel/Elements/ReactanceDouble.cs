/*
 * Draws a double-wound reactor in the element's Color: an open arc, two leads that come in from
 * the top and bottom and bend toward the arc's right side, and a short lead on the left.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Реактор с двойной сборкой
    /// </summary>
    public class ReactanceDouble : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 32;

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
                // The arc runs counter-clockwise from -20° to -340°, which leaves a 40° opening
                // around the +x axis where the leads end at x = 11.5. With forceMoveTo true, no
                // connecting line is drawn to the arc's start.
                path.ArcTo(Util.SquareInCenter(12), -20, -320, true);
                path.MoveTo(0, -16);
                path.LineTo(0, -4);
                path.LineTo(11.5f, -4);
                path.MoveTo(0, +16);
                path.LineTo(0, +4);
                path.LineTo(11.5f, 4);
                path.MoveTo(-12, 0);
                path.LineTo(-16, 0);
                canvas.DrawPath(path, paint);
            }
        }

        #endregion
    }
}
