/*
 * Draws a rotatable 32x32 capacitor bank as a triangle hanging from the top edge at (0,-16). Each
 * sloping side is broken by a gap crossed by two short ticks, forming a small capacitor. The base
 * is split at its centre by a third capacitor with vertical plates.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class CapacitorBankBigCapacitors : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;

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
        path.LineTo(0, -16);
        path.MoveTo(0, -16);
        // Left side: from the apex to (-7,-3), a gap, then from (-9,-1) to the base corner
        // (-16,12); the two ticks across the gap are the plates.
        path.LineTo(-7, -3);
        path.MoveTo(-9, -5);
        path.LineTo(-5, -1);
        path.MoveTo(-11, -3);
        path.LineTo(-7, 1);
        path.MoveTo(-9, -1);
        path.LineTo(-16, 12);

        path.MoveTo(0, -16);
        path.LineTo(7, -3);
        path.MoveTo(9, -5);
        path.LineTo(5, -1);
        path.MoveTo(11, -3);
        path.LineTo(7, 1);
        path.MoveTo(9, -1);
        path.LineTo(16, 12);

        // Base: each corner runs inward to x=±2, where vertical plates span y 8 to 16.
        path.MoveTo(-16, 12);
        path.LineTo(-2, 12);

        path.MoveTo(-2, 8);
        path.LineTo(-2, 16);

        path.MoveTo(2, 8);
        path.LineTo(2, 16);

        path.MoveTo(2, 12);
        path.LineTo(16, 12);

        canvas.DrawPath(path, paint);
    }
}
