/*
 * Draws a capacitor bank with a capacitor on each leg and one on the base, as disconnected
 * segments in a single stroked path. The legs run from the apex at (0,-16) out to (±16,12), the
 * corners of the 32x32 box, and each is broken by two short crossing strokes. The base joins the
 * legs at y=12 around plates at x=±2.
 */
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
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
        path.LineTo(-7, -3);

        path.MoveTo(-9, -5);
        path.LineTo(-5, -1);

        path.MoveTo(-11, -3);
        path.LineTo(-7, 1);

        path.MoveTo(-9, -1);
        path.LineTo(-16, 12);

        path.MoveTo(0, -16);
        path.LineTo(7, -3);

        // The right side mirrors the left with x negated.
        path.MoveTo(9, -5);
        path.LineTo(5, -1);

        path.MoveTo(11, -3);
        path.LineTo(7, 1);

        path.MoveTo(9, -1);
        path.LineTo(16, 12);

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
