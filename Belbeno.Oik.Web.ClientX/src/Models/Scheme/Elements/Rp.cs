/*
 * Draws a reactive power regulator as a stroked square around the origin, with a short stub above
 * it at x = 0 from y = -16 to -21, and diagonal hatching inside.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Регулятор реактивной мощности
/// </summary>
public class Rp : Element, IXyElement, IDependableOnTopologyElement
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

        Draw.DrawSquareInCenter(canvas, 16, paint);

        path.MoveTo(0, -16);
        path.LineTo(0, -21);
        // Each pass draws one diagonal from the top edge to the right edge. For example, i = 0
        // runs from (-16, -16) to (16, 16) and i = 1 from (-8, -16) to (16, 8).
        for (var i = 0; i <= 3; i++)
        {
            path.MoveTo(-(16 - 8 * i), -16);
            path.LineTo(16, 16 - (8 * i));
        }
        // This loop mirrors the first across the main diagonal, from the left edge to the bottom
        // edge. At i = 0 it draws the main diagonal a second time.
        for (var i = 0; i <= 3; i++)
        {
            path.MoveTo(-16, -(16 - 8 * i));
            path.LineTo(16 - (8 * i), 16);
        }
        canvas.DrawPath(path, paint);
    }
}
