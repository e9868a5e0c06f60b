/*
 * Draws the same suppressor, lead and earth symbol as OvervoltageSuppressor1WithEarthing, then
 * adds two horizontal bars from x = -4 to 4 at y = -5 and y = 5 across the body.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class OvervoltageSuppressor2WithEarthing : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 16;
    public override int Height => 44;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => true;

    public override void Paint(SKCanvas canvas) {
        using SKPaint paint = new();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        // The inner suppressor gets only Scene and Color, so its other properties keep their
        // defaults.
        new OvervoltageSuppressor { Scene = Scene, Color = Color }.Paint(canvas);
        canvas.DrawLine(0, 16, 0, 20, paint);
        Draw.DrawEarth(canvas, 0, 20, paint);
        canvas.DrawLine(0 - 4, 0 - 5, 0 + 4, 0 - 5, paint);
        canvas.DrawLine(0 - 4, 0 + 5, 0 + 4, 0 + 5, paint);
    }
}
