/*
 * Draws a bus bar as a stroked path built from the element's relative points; Width and Height are
 * zero because the path defines the shape.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements
{
    public class CimBusBar : CimXyComplexElement, ICimDependableOnTopologyElement
    {
        public override CimClassId ClassId => CimClassId.CimBusBar;
        public override int Width => 0;
        public override int Height => 0;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            using (var path = new SKPath())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Stroke;
                // The 5-unit weight is used only when it scales above one pixel, which means a
                // scale above 0.2. At 0.1 it would be 0.5, so Skia's default hairline is drawn
                // instead.
                if (Draw.BusBarWeight * Scene.CurrentPaintScale > 1)
                    paint.StrokeWidth = Draw.BusBarWeight;

                PrepareRelativePath(path, false);

                canvas.DrawPath(path, paint);
            }
        }
    }
}
