/*
 * Strokes, in the element colour, whatever PrepareRelativePath writes into an empty path; an
 * element whose IsValid is false draws nothing. Width and Height are both zero.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Junction : XyComplexElement, IDependableOnTopologyElement
{
    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        if (!IsValid)
        {
            return;
        }
        using (var paint = new SKPaint())
        using (var path = new SKPath())
        {
            paint.IsStroke = true;
            paint.Color = Color;
            UpdatePaintWeight(paint);
            PrepareRelativePath(path, false);
            canvas.DrawPath(path, paint);
        }
    }
}
