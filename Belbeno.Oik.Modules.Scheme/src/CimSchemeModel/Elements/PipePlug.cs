/*
 * Draws one horizontal line from x −8 to 8 at y 0 in Draw.ColorProcessDevice, the same stroke as
 * PipeConnector.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class PipePlug : Element, IXyElement
{
    public override int Width => 16;
    public override int Height => 5;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (SKPaint paint = new())
        {
            // The element's own Color is not used.
            paint.Color = Draw.ColorProcessDevice;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            canvas.DrawLine(-8, 0, +8, 0, paint);
        }
    }
}
