/*
 * Draws a triangle with its apex at the top edge (0, -8) and its base at y = 4 from x = -8 to 8,
 * then a stub from the middle of the base down to the bottom edge at y = 8.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Link : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        using (var path = new SKPath())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            path.MoveTo(0, -8);
            path.LineTo(8, 4);
            path.LineTo(-8, 4);
            path.Close();
            path.MoveTo(0, 4);
            path.LineTo(0, 8);
            canvas.DrawPath(path, paint);
        }
    }
}
