/*
 * Draws an open bracket in Draw.ColorProcessDevice: its ends at (±8,−4) drop to a base line along
 * y 0.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class PipeConnectorUnion : Element, IXyElement
{
    public override int Width => 16;
    public override int Height => 5;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (SKPaint paint = new())
        using (SKPath path = new())
        {
            paint.Color = Draw.ColorProcessDevice;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            // A single open path gives one continuous stroke with no closing edge across the top.
            path.MoveTo(-8, -4);
            path.LineTo(-8, 0);
            path.LineTo(+8, 0);
            path.LineTo(+8, -4);
            canvas.DrawPath(path, paint);
        }
    }
}
