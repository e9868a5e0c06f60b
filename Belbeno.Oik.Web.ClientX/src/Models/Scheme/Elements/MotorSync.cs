/*
 * Strokes a radius-8 circle with an open arc inside it and a lead from y = -8 to y = -10.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class MotorSync : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 16;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas) {
        using SKPaint p = new();
        using SKPath path = new();
        p.Color = Color;
        p.IsStroke = true;
        UpdatePaintWeight(p);
        canvas.DrawCircle(0, 0, 8, p);
        // The arc starts at -30 degrees and sweeps -300, ending at -330 (the same as 30) degrees.
        // This leaves a 60-degree gap centred on the positive x axis.
        path.ArcTo(Util.SquareInCenter(4), -30, -300, false);
        path.MoveTo(0, 0 - 8);
        path.LineTo(0, 0 - 10);
        canvas.DrawPath(path, p);
    }
}
