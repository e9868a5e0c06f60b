/*
 * Draws a current transformer as a stroked circle of radius 8 with short leads above and below and
 * a spur to the right, all in the element's color.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements
{
    public class CimCurrentTransformer : CimElement, ICimXyElement, ICimDependableOnTopologyElement
    {
        private const float TransRadius = 8;
        private const float SpurWidth = 6; //< Ширина выступающей из ТТ линии
        private const float ConnectorSize = 4; //< Длина примыкающего коннектора к контуру ТТ

        public override CimClassId ClassId => CimClassId.CimCurrentTransformer;
        public override int Width => 24;
        public override int Height => 24;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Stroke;

                canvas.DrawCircle(0, 0, TransRadius, paint);

                // Each lead runs outward from the circle's edge by ConnectorSize, so it ends at y
                // = ±12, matching the 24-unit Height.
                canvas.DrawLine(0, -TransRadius, 0, -(TransRadius + ConnectorSize), paint);
                canvas.DrawLine(0, TransRadius, 0, TransRadius + ConnectorSize, paint);

                // The spur runs from x = 8 to x = 14.
                canvas.DrawLine(TransRadius, 0, (TransRadius + SpurWidth), 0, paint);
            }
        }
    }
}
