/*
 * Draws a pole as a filled dot of radius 4 at the origin and reports an 8 by 8 size; it has no
 * state-dependent look.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimPole : CimElement, ICimXyElement, ICimDependableOnTopologyElement
{
    private const float Radius = 4f;  
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimSjunc;

    public override int Width => (int)(Radius * 2);

    public override int Height => (int)(Radius * 2);

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Fill;

        canvas.DrawCircle(0, 0, Radius, paint);
    }
}
