/*
 * Draws a weighted polyline in the element colour along the element's relative path. Paint returns
 * without drawing when the element is not valid. A null Weight is passed unchanged to
 * UpdatePaintWeight.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Junction : XyComplexElement, IDependableOnTopologyElement
{
    public override int Width => 0;
    public override int Height => 0;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;

    public byte? Weight { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        if (!IsValid)
            return;

        using (var paint = new SKPaint())
        using (var path = new SKPath())
        {
            paint.IsStroke = true;
            paint.Color = Color;
            UpdatePaintWeight(paint, Weight);
            PrepareRelativePath(path, false);
            canvas.DrawPath(path, paint);
        }
    }
}
