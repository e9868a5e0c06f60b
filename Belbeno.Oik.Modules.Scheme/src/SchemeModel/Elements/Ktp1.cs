/*
 * Draws a rotatable symbol 32 wide and 48 high in the element's colour at the default weight. It
 * has a radius-20 circle centred at (0, -4), a lead from the circle's top at -24 up to -32, and a
 * downward-pointing triangle inside the circle.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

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
            UpdatePaintWeight(paint, null);

            canvas.DrawCircle(0, -4, 20, paint);

            path.MoveTo(0, -24);
            path.LineTo(0, -32);
            canvas.DrawPath(path, paint);

            // The path still holds the lead segment, so this second DrawPath strokes the lead
            // again along with the closed triangle.
            path.MoveTo(-16, -16);
            path.LineTo(0, +16);
            path.LineTo(16, -16);
            path.Close();
            canvas.DrawPath(path, paint);

        }
    }
}
