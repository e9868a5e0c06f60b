/*
 * Draws an arc discharger with earthing. A gap symbol from the shared Draw helpers is centred at y
 * -8, followed by a wavy lead of three half-circle bumps from y 0 down to 16, then a short lead to
 * an earth symbol at y 20.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DischargerArcWithEarthing : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 52;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            using var path = new SKPath();
            
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);

            Draw.DrawDischargerGap(canvas, 0, -8, paint);
            
            // Изгиб
            path.MoveTo(0, 0);
            // The centres 2.5, 7.5 and 12.5 step by 5, so with size 2.5 the bumps follow one
            // another down to y 15. The LineTo to y 16 covers the last unit.
            path.ArcTo(Model.Util.Square(0, 2.5f, 2.5f), -90, 180, false);
            path.ArcTo(Model.Util.Square(0, 7.5f, 2.5f), -90, 180, false);
            path.ArcTo(Model.Util.Square(0, 12.5f, 2.5f), -90, 180, false);
            path.LineTo(0, 16);

            canvas.DrawPath(path, paint);
            
            // Заземление
            canvas.DrawLine(0, 16, 0, 20, paint);
            
            // The earth anchor at y 20 leaves 6 units below it inside the box, whose half-height
            // is 26.
            Draw.DrawEarth(canvas, 0, 20, paint);
        }
    }
}
