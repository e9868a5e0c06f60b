/*
 * Draws a disconnector as two horizontal bars at y = ±12, with a middle stroke that shows the
 * switching state. Paint gets that state from the telemetry status and the normal-open flag
 * through CimDeviceStatus. PaintSimple always draws a vertical middle stroke like the on state,
 * only longer.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements
{
    public class CimDisconnector : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
    {
        private const float WidthRadius = 8;
        public const float HeightRadius = 12;

        public override CimClassId ClassId => CimClassId.CimDisconnector;
        public bool IsNormalOpen { set; get; }
        public override int Width => 24;
        public override int Height => 24;

        public override void Paint(SKCanvas canvas)
        {
            var status = new CimDeviceStatus(MainTmStatus, IsNormalOpen, false);

            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Stroke;

                canvas.DrawLine(-WidthRadius, -HeightRadius, WidthRadius, -HeightRadius, paint);
                canvas.DrawLine(-WidthRadius, +HeightRadius, WidthRadius, +HeightRadius, paint);

                // Branches are tested in order. Intermediate is one diagonal from (-6, -8) to (6,
                // 8). Unreliable is that diagonal plus its mirror, forming an X. On is a vertical
                // stroke from y = -8 to 8. Anything else is a horizontal stroke from x = -7 to 7.
                if (status.IsIntermediate)
                {
                    canvas.DrawLine(-WidthRadius + 2, -HeightRadius + 4, WidthRadius - 2, HeightRadius - 4, paint);
                }
                else if (status.IsUnreliable)
                {
                    canvas.DrawLine(-WidthRadius + 2, -HeightRadius + 4, WidthRadius - 2, HeightRadius - 4, paint);
                    canvas.DrawLine(-WidthRadius + 2, HeightRadius - 4, WidthRadius - 2, -HeightRadius + 4, paint);
                }
                else if (status.IsOn)
                {
                    canvas.DrawLine(0, -HeightRadius + 4, 0, HeightRadius - 4, paint);
                }
                else
                {
                    canvas.DrawLine(-WidthRadius + 1, 0, WidthRadius - 1, 0, paint);
                }
            }
        }

        public override void PaintSimple(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Stroke;

                canvas.DrawLine(-WidthRadius, -HeightRadius, WidthRadius, -HeightRadius, paint);
                canvas.DrawLine(-WidthRadius, +HeightRadius, WidthRadius, +HeightRadius, paint);

                // Reaches y = ±10, two units longer at each end than the on-state stroke.
                canvas.DrawLine(0, -(HeightRadius - 2), 0, HeightRadius - 2, paint);
            }
        }
    }
}
