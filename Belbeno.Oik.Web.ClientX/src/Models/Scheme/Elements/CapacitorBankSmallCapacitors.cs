/*
 * Draws a rotatable 24x32 capacitor bank: a lead from the top edge to a triangle apex at (0,-8).
 * Each sloping side is broken by a gap crossed by two short ticks, forming a small capacitor. The
 * base is split at its centre by a third capacitor with vertical plates.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class CapacitorBankSmallCapacitors : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 24;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var path = new SKPath();
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        path.MoveTo(0, -16);
        path.LineTo(0, -8);

        path.MoveTo(0, -8);
        // Left side: from the apex to (-5,1), a gap, then from (-7,3) to the base corner (-12,12);
        // the two ticks across the gap are the plates.
        path.LineTo(-5, 1);
        path.MoveTo(-7, -1);
        path.LineTo(-3, 3);
        path.MoveTo(-9, 1);
        path.LineTo(-5, 5);
        path.MoveTo(-7, 3);
        path.LineTo(-12, 12);

        path.MoveTo(0, -8);
        path.LineTo(5, 1);
        path.MoveTo(7, -1);
        path.LineTo(3, 3);
        path.MoveTo(9, 1);
        path.LineTo(5, 5);
        path.MoveTo(7, 3);
        path.LineTo(12, 12);

        // Base: each corner runs inward to x=±2, where vertical plates span y 9 to 15.
        path.MoveTo(-12, 12);
        path.LineTo(-2, 12);

        path.MoveTo(-2, 9);
        path.LineTo(-2, 15);

        path.MoveTo(2, 9);
        path.LineTo(2, 15);

        path.MoveTo(2, 12);
        path.LineTo(12, 12);

        canvas.DrawPath(path, paint);
    }
}
