/*
 * Strokes two vertical lines at x = -4 and x = 4 that run from y = -8 to 8. They use
 * Draw.ColorProcessDevice rather than the element's Color and fit the 9-by-16 box.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class PipeConnectorMuft : Element, IXyElement {
    public override int Width => 9;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas) {
        using SKPaint paint = new();
        paint.Color = Draw.ColorProcessDevice;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        canvas.DrawLine(0 - 4, 0 - 8, 0 - 4, 0 + 8, paint);
        canvas.DrawLine(0 + 4, 0 - 8, 0 + 4, 0 + 8, paint);
    }
}
