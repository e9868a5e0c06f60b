/*
 * Draws an automatic breaker symbol as one stroked path in the element's color, centred on the
 * origin. The path is a vertical line from y = -18 to 18, with a small bracket on its right and a
 * short crossbar at y = 16. Paint and PaintSimple draw the same shape.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements
{
    public class CimAutoBreaker : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
    {
        public const float BreakerFullRadius = 16;
        public const float BreakerRadius = 5;
        /// <summary>
        /// Half the height: the path reaches y = ±18, which is why Height is 36.
        /// </summary>
        private const float HeightRadius = 18;
        private const float ConnectorSize = 4;

        public override CimClassId ClassId => CimClassId.CimBreaker;
        public bool IsNormalOpen { set; get; }
        public override int Width => 24;
        public override int Height => 36;

        public override void Paint(SKCanvas canvas)
            => PaintSimple(canvas);

        public override void PaintSimple(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            using (var path = new SKPath())
            {
                paint.Color = Color;

                paint.Style = SKPaintStyle.Stroke;
                path.MoveTo(0, -HeightRadius);
                path.LineTo(0, -16);
                path.MoveTo(0, -16);
                path.LineTo(0, BreakerFullRadius);
                // Open rectangle from (0, -5) to (5, 5) on the right of the line; its left side is
                // the vertical line itself.
                path.MoveTo(0, -BreakerRadius);
                path.LineTo(BreakerRadius, -BreakerRadius);
                path.LineTo(BreakerRadius, BreakerRadius);
                path.LineTo(0, BreakerRadius);
                path.MoveTo(-ConnectorSize, BreakerFullRadius);
                path.LineTo(ConnectorSize, BreakerFullRadius);
                path.MoveTo(0, BreakerFullRadius);
                path.LineTo(0, HeightRadius);

                canvas.DrawPath(path, paint);
            }
        }
    }
}
