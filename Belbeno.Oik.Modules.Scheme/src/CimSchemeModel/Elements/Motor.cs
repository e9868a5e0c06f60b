/*
 * Draws a radius-8 circle that fills the 16×16 box, with the letter M stroked inside it as one
 * open path.
 */
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Motor : Element, IXyElement, IDependableOnTopologyElement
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
            
            // круг диаметром 16
            canvas.DrawCircle(0, 0, 8, paint);
            
            // "М"
            path.MoveTo(-3, +3);
            // Each leg rises from y +3 to y −3 because Skia's y grows downward; the middle vertex
            // dips to y +2, which keeps the letter upright.
            path.LineTo(-3, -3);
            path.LineTo( 0, +2);
            path.LineTo(+3, -3);
            path.LineTo(+3, +3);
            canvas.DrawPath(path, paint);
        }
    }
}
