/*
 * Draws one horizontal line across the 16-wide box in Draw.ColorProcessDevice, ignoring the
 * element's own Color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class PipeConnector : Element, IXyElement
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
            
            // The line sits at y 0 in a box only 5 high.
            canvas.DrawLine(-8, 0, +8, 0, paint);
        }
    }
}
