/*
 * Draws two parallel horizontal lines, 4 apart, across the 16-wide box in Draw.ColorProcessDevice
 * rather than the element Color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class PipeConnectorFlanged : Element, IXyElement
{
    public override int Width => 16;
    public override int Height => 5;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (SKPaint paint = new())
        {
            paint.Color = Draw.ColorProcessDevice;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            canvas.DrawLine(-8, 0, +8, 0, paint);
            // The second line at y −4 sits above the first because Skia's y grows downward.
            canvas.DrawLine(-8, -4, +8, -4, paint);
        }
    }
}
