/*
 * Draws a single drawout contact mark on its own in the element's colour; both paint modes give
 * the same output and no status is shown.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimDrawoutContact : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
{
    private const float HeightRadius = 4f;
            
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimDrawoutBreaker;

    public bool IsNormalOpen { get; set; }
        

    public override int Width => 10;

    public override int Height => 8;

    public override void Paint(SKCanvas canvas)
    {
        PaintSimple(canvas);
    }

    public override void PaintSimple(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        // The mark is placed at y -8, one full Height above the origin.
        Draw.DrawDrawoutContactUp(canvas, 0, -Height, paint);
    }
}
