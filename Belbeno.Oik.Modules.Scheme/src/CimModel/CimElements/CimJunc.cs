/*
 * Draws a junction point as a filled dot of radius 3 at the origin and reports a 6 by 6 size; no
 * status affects it.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

/// <summary>
/// Точка присоединения.
/// </summary>
public class CimJunc : CimElement, ICimXyElement, ICimDependableOnTopologyElement
{
    private const float Radius = 3f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimSjunc;

    /// <summary>
    /// Derived from Radius, giving (int)(3 × 2) = 6.
    /// </summary>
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
