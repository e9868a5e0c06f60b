/*
 * Draws a breaker as a 24-unit square whose fill shows the switching state, then overlays status
 * marks at its corners. Paint gets the state from the telemetry status and the normal-open flag
 * through CimDeviceStatus. PaintSimple ignores state and draws a filled square.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements
{
    public class CimBreaker : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
    {
        public const float Radius = 12;

        public override CimClassId ClassId => CimClassId.CimBreaker;
        public bool IsNormalOpen { set; get; }
        public override int Width => 24;
        public override int Height => 24;

        public override void Paint(SKCanvas canvas)
        {
            // The state branches are tested in order, so a status that is both intermediate and
            // unreliable draws as intermediate; an off breaker is the bare outline and an on
            // breaker is filled.
            var status = new CimDeviceStatus(MainTmStatus, IsNormalOpen, false);

            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Stroke;

                if (status.IsIntermediate)
                {
                    DrawOutline(canvas, paint);
                    using (var path = new SKPath())
                    {
                        // Triangle (-12, -12), (12, 12), (-12, 12) fills the lower-left half of
                        // the square along its diagonal.
                        path.MoveTo(-12, -12);
                        path.LineTo(Radius, Radius);
                        path.LineTo(-12, Radius);
                        path.Close();
                        // Fill is set only after the outline is stroked, so the square stays
                        // hollow and only the triangle is solid.
                        paint.Style = SKPaintStyle.Fill;
                        canvas.DrawPath(path, paint);
                    }
                }
                else if (status.IsUnreliable)
                {
                    DrawOutline(canvas, paint);
                    canvas.DrawLine(-12, -12, Radius, Radius, paint);
                    canvas.DrawLine(-12, Radius, Radius, -12, paint);
                }
                else if (status.IsOn)
                {
                    paint.Style = SKPaintStyle.Fill;
                    DrawOutline(canvas, paint);
                }
                else
                {
                    DrawOutline(canvas, paint);
                }

                // Marks do not depend on the state branch; the provider and manual marks both go
                // at the bottom-right corner (Radius, Radius), while the abnormal mark goes at the
                // top-right corner.
                if (status.HasTmProvider)
                {
                    DrawStatusHasTmProviderMark(canvas, Radius, Radius);
                }

                if (status.IsManuallySet)
                {
                    DrawStatusManuallySetMark(canvas, Radius, Radius);
                }

                // An emergency delock mark replaces the operational lock mark, so at most one lock
                // mark is drawn.
                if (status.IsEmergencyDelocked)
                {
                    DrawStatusEmergencyDelockMark(canvas, Radius, Radius);
                }
                else if (status.IsOperLocked)
                {
                    DrawStatusOperLockMark(canvas, Radius, Radius);
                }

                if (status.IsAbnormal)
                {
                    DrawStatusAbnormalMark(canvas, Radius, -12);
                }
            }
        }

        public override void PaintSimple(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Fill;
                DrawOutline(canvas, paint);
            }
        }

        private static void DrawOutline(SKCanvas canvas, SKPaint paint)
        {
            canvas.DrawSquareInCenter(Radius, paint);
        }
    }
}
