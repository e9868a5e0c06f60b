/*
 * Draws two vertical lines at x ±4, each spanning y −8 to 8, in Draw.ColorProcessDevice; the width
 * of 9 covers the 8-unit gap between them.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class PipeConnectorMuft : Element, IXyElement
{
    public override int Width => 9;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (SKPaint paint = new())
        {
            paint.Color = Draw.ColorProcessDevice;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            canvas.DrawLine(-4, -8, -4, +8, paint);
            canvas.DrawLine(+4, -8, +4, +8, paint);
        }
    }
}
