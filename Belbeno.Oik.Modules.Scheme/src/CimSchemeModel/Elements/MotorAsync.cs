/*
 * Draws two concentric stroked circles of radius 8 and 4 at the origin; the outer one touches
 * every edge of the 16×16 box.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class MotorAsync : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;
    
    public override int Height => 16;
    
    /// <summary>
    /// The shape is symmetric about its centre, so turning it changes nothing visible.
    /// </summary>
    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            // внешний круг диаметром 16
            canvas.DrawCircle(0, 0, 8, paint);
            // внутренний круг диаметром 8
            canvas.DrawCircle(0, 0, 4, paint);
        }
    }
}
