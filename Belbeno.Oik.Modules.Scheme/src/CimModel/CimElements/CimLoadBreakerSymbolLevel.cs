/*
 * Draws a load breaker as a circle whose look follows a device status built from MainTmStatus and
 * IsNormalOpen. It is half filled when intermediate, crossed when unreliable, solid when on and a
 * plain outline otherwise. PaintSimple always draws the solid disc. Every case goes through
 * DrawOutline, whose result depends on the paint style the caller has set.
 */
using Belbeno.Oik.Utils;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

/// <summary>
/// Circle symbol for a load breaker, with radius 8 giving 16 by 16; its appearance is chosen by the
/// main telemetry status and the normal-open state.
/// </summary>
public class CimLoadBreakerSymbolLevel : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
{
    public const float Radius = 8f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimDrawoutBreaker;

    public bool IsNormalOpen { get; set; }
        

    public override int Width => 16;

    public override int Height => 16;

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new CimDeviceStatus(MainTmStatus, IsNormalOpen, false);

        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        // The first matching state wins, so an intermediate status is never shown as unreliable or
        // on.
        if (deviceStatus.IsIntermediate)
        {
            DrawOutline(canvas, paint);

            using var path = new SKPath();
            var cos45 = MathUtil.Cos(45f);
            var sin45 = MathUtil.Sin(45f);

            // The start point uses the same 45-degree angle as the arc's start. The 180-degree
            // sweep and Close then bound a half disc split along a diagonal.
            path.MoveTo(Radius * cos45, Radius * sin45);
            path.ArcTo(Model.Util.SquareInCenter(Radius), 45, 180f, false);
            path.Close();

            paint.Style = SKPaintStyle.Fill;
            canvas.DrawPath(path, paint);
        }
        else if (deviceStatus.IsUnreliable)
        {
            DrawOutline(canvas, paint);

            var cos = MathUtil.Cos(45f);
            var sin = MathUtil.Sin(45f);

            // Both diagonals pass through the centre. Their endpoints are Radius × (cos, sin),
            // which lie on the circle because cos² + sin² = 1, so together they form an X inside
            // it.
            canvas.DrawLine(-Radius * cos, -Radius * sin, +Radius * cos, +Radius * sin, paint);
            canvas.DrawLine(-Radius * cos, +Radius * sin, +Radius * cos, -Radius * sin, paint);
        }
        else if (deviceStatus.IsOn)
        {
            // Fill has to be set before DrawOutline, which draws with whatever style it receives.
            paint.Style = SKPaintStyle.Fill;
            DrawOutline(canvas, paint);
        }
        else
        {
            DrawOutline(canvas, paint);
        }
    }
        
    public override void PaintSimple(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Fill;
        DrawOutline(canvas, paint);
    }

    private static void DrawOutline(SKCanvas canvas, SKPaint paint)
    {
        canvas.DrawCircle(0, 0, Radius, paint);
    }
}
