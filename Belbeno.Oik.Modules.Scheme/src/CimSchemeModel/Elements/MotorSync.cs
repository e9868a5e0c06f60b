/*
 * Draws a radius-8 circle with an open arc inside it, the arc stroked through its own path.
 */
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class MotorSync : Element, IXyElement, IDependableOnTopologyElement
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
            
            // внешний круг диаметром 16
            canvas.DrawCircle(0, 0, 8, paint);
            
            // дуга - круг, вписанный в квадрат со стороной 8
            path.ArcTo(Util.SquareInCenter(4), -30, -300, false);
            canvas.DrawPath(path, paint);
        }
    }
}
