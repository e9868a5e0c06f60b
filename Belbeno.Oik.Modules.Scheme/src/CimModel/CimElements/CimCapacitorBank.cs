/*
 * Draws a capacitor bank in the element's color as a stroked triangle with a small capacitor
 * symbol in its lower part, all within a 32 by 32 box around the origin. It reports the same class
 * id as the single capacitor.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements
{
    public class CimCapacitorBank : CimElement, ICimXyElement, ICimDependableOnTopologyElement
    {
        private const float WidthRadius = 16;
        private const float HeightRadius = 16;

        private const float CapacitorRadius = 5;
        private const float CapacitorPadding = 4;

        public override CimClassId ClassId => CimClassId.CimCapacitor;
        public override int Width => 32;
        public override int Height => 32;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            using (var path = new SKPath())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Stroke;

                // Apex at (0, -16), base from (-16, 16) to (16, 16).
                path.MoveTo(0, -WidthRadius);
                path.LineTo(-WidthRadius, HeightRadius);
                path.LineTo(WidthRadius, HeightRadius);
                path.Close();
                canvas.DrawPath(path, paint);

                // Plates 10 units wide at y = 4 and y = 8, below the triangle's centre.
                canvas.DrawLine(-CapacitorRadius, CapacitorPadding, CapacitorRadius, CapacitorPadding, paint);
                canvas.DrawLine(-CapacitorRadius, CapacitorPadding * 2, CapacitorRadius, CapacitorPadding * 2, paint);
            }
        }
    }
}
