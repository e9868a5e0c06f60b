/*
 * Strokes two concentric circles of radius 8 and 4 in the element color, plus a lead from the top
 * of the outer circle at y = -8 up to y = -10.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class MotorAsync : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 16;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas) {
        using SKPaint p = new();
        p.Color = Color;
        p.IsStroke = true;
        UpdatePaintWeight(p);
        canvas.DrawCircle(0, 0, 8, p);
        canvas.DrawCircle(0, 0, 4, p);
        canvas.DrawLine(0, -8, 0, -10, p);
    }
}
