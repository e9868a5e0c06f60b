/*
 * Draws a coil with a core: the same path as Coil, plus two vertical core lines to its right,
 * which is why Width is 12 instead of 6.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class CoilCore : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 12;

        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            using var path = new SKPath();
            
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);

            // This path repeats Coil's point for point; a change to one does not carry over to the
            // other.
            path.MoveTo(0, -16);
            path.LineTo(0, -12);
            path.ArcTo(Model.Util.Square(0, -9, 3), -90, 180, false);
            path.ArcTo(Model.Util.Square(0, -3, 3), -90, 180, false);
            path.ArcTo(Model.Util.Square(0, 3, 3), -90, 180, false);
            path.ArcTo(Model.Util.Square(0, 9, 3), -90, 180, false);
            path.LineTo(0, 16);

            canvas.DrawPath(path, paint);

            // Линии сердечника катушки
            canvas.DrawLine(5, -12, 5, 12, paint);
            // Both core lines span y -12 to 12, the same range as the four bumps.
            canvas.DrawLine(7, -12, 7, 12, paint);
        }
    }
}
