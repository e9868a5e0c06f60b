/*
 * Draws a circle of radius 20 centred at (0, -4), so it spans y = -24 to 16, then a stub from its
 * top at y = -24 up to -32, then a closed triangle with corners (-16, -16) and (16, -16) and its
 * apex (0, 16) on the circle's bottom.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Ktp1 : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;

    public override int Height => 48;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var path = new SKPath())
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            canvas.DrawCircle(0, -4, 20, paint);
            path.MoveTo(0, -24);
            path.LineTo(0, -32);
            canvas.DrawPath(path, paint);
            path.MoveTo(-16, -16);
            path.LineTo(0, 16);
            path.LineTo(16, -16);
            path.Close();
            canvas.DrawPath(path, paint);
        }
    }
}
