/*
 * Draws the smaller capacitor bank. A lead runs from (0,-16) to an apex at (0,-8), and two legs,
 * each with two crossing strokes, run out to (±12,12), the corners of the 24-unit width. A base at
 * y=12 surrounds plates at x=±2 from y=9 to y=15. Every segment starts with MoveTo, so none of
 * them are joined.
 */
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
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
        path.LineTo(-5, 1);

        path.MoveTo(-7, -1);
        path.LineTo(-3, 3);

        path.MoveTo(-9, 1);
        path.LineTo(-5, 5);

        path.MoveTo(-7, 3);
        path.LineTo(-12, 12);

        // The right leg mirrors the left with x negated.
        path.MoveTo(0, -8);
        path.LineTo(5, 1);

        path.MoveTo(7, -1);
        path.LineTo(3, 3);

        path.MoveTo(9, 1);
        path.LineTo(5, 5);

        path.MoveTo(7, 3);
        path.LineTo(12, 12);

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
