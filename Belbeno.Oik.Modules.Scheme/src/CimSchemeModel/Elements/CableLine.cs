/*
 * Draws a cable line as one stroked path built from the element's points and skips invalid lines.
 * Unlike BusBar, it also applies UpdatePaintStyle to the paint and marks no points.
 */
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
public class CableLine : XyComplexElement, IDependableOnTopologyElement
{
    public override int Width { get; } = 0;
    public override int Height { get; } = 0;
    public override bool IsRotateEnabled { get; } = false;
    public override bool IsMirrorEnabled { get; } = false;
    public override void Paint(SKCanvas canvas)
    {
        if (!IsValid) return;

        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.IsStroke = true;
        paint.Color = Color;
        UpdatePaintWeight(paint);
        UpdatePaintStyle(paint);

        PrepareRelativePath(path);
        canvas.DrawPath(path, paint);
    }
}
