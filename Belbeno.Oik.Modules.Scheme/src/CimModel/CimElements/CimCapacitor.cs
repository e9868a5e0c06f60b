/*
 * Draws a capacitor as two parallel horizontal plates in the element's color, each 16 units wide,
 * at y = -4 and y = 4; these extents give the 16 by 8 Width and Height.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements
{
    public class CimCapacitor : CimElement, ICimXyElement, ICimDependableOnTopologyElement
    {
        private const float WidthRadius = 8;
        private const float HeightRadius = 4;

        public override CimClassId ClassId => CimClassId.CimCapacitor;
        public override int Width => 16;
        public override int Height => 8;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Stroke;

                canvas.DrawLine(-WidthRadius, -HeightRadius, WidthRadius, -HeightRadius, paint);
                canvas.DrawLine(-WidthRadius, +HeightRadius, WidthRadius, +HeightRadius, paint);
            }
        }
    }
}
