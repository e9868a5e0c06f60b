/*
 * Draws a connection point as a filled dot of radius 2 at the origin in the element's color; Width
 * and Height of 4 equal its diameter.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements
{
    public class CimConnector : CimElement, ICimXyElement, ICimDependableOnTopologyElement
    {
        private const float Radius = 2;

        public override CimClassId ClassId => CimClassId.CimConnector;
        public override int Width => 4;
        public override int Height => 4;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Fill;

                canvas.DrawCircle(0, 0, Radius, paint);
            }
        }
    }
}
