/*
 * Paints a new OvervoltageSuppressor that gets only this element's Scene and Color, so its other
 * properties keep their defaults. It then extends a lead from y = 16 to y = 20 and draws an earth
 * symbol at (0, 20). Height is 44 rather than the suppressor's 32.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class OvervoltageSuppressor1WithEarthing : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 16;
    public override int Height => 44;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => true;

    public override void Paint(SKCanvas canvas) {
        using SKPaint paint = new();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        new OvervoltageSuppressor { Scene = Scene, Color = Color }.Paint(canvas);
        canvas.DrawLine(0, 16, 0, 20, paint);
        Draw.DrawEarth(canvas, 0, 20, paint);
    }
}
