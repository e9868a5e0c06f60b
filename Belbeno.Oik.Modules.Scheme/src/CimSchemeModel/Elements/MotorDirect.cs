/*
 * Draws a radius-8 circle with a bracket above and below, each fed by a short lead, all as one
 * path over a 16×32 box.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class MotorDirect : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;
    
    public override int Height => 32;
    
    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        using (var path = new SKPath())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            // внешний круг диаметром 16
            canvas.DrawCircle(0, 0, 8, paint);
            // верхние вертикальные линии
            path.MoveTo(-4, -7);
            // The bracket leg starts at (−4,−7), which meets the circle: at x ±4 the circle's edge
            // lies at y ≈ ±6.93.
            path.LineTo(-4, -12);
            path.LineTo(4, -12);
            path.LineTo(4, -7);
            // MoveTo opens a separate subpath for the lead running from the box edge at y −16 to
            // the bracket bar at −12.
            path.MoveTo(0, -16);
            path.LineTo(0, -12);
            // нижние вертикальные линии
            path.MoveTo(-4, 7);
            path.LineTo(-4, 12);
            path.LineTo(4, 12);
            path.LineTo(4, 7);
            path.MoveTo(0, 16);
            path.LineTo(0, 12);
            canvas.DrawPath(path, paint);
        }
    }
}
