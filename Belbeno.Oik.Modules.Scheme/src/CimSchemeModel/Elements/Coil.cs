/*
 * Draws a coil as one stroked path: a lead from y -16 to -12, four half-circle bumps down the axis
 * toward positive x, then a lead to y 16.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Coil : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 6;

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

            path.MoveTo(0, -16);
            path.LineTo(0, -12);
            // Each arc starts at -90 degrees, the top of its square, and sweeps 180 through the +x
            // side. The centres step by 6, from -9 to 9, so with size 3 the bumps follow one
            // another from y -12 to 12 between the leads.
            path.ArcTo(Model.Util.Square(0, -9, 3), -90, 180, false);
            path.ArcTo(Model.Util.Square(0, -3, 3), -90, 180, false);
            path.ArcTo(Model.Util.Square(0, 3, 3), -90, 180, false);
            path.ArcTo(Model.Util.Square(0, 9, 3), -90, 180, false);
            path.LineTo(0, 16);

            canvas.DrawPath(path, paint);
        }
    }
}
