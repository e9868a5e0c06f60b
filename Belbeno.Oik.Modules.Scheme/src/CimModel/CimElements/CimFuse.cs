/*
 * Draws a fuse as a 36 by 14 rectangle centred on the origin. Paint adds a line through its middle
 * only when the device status reports it as on, while PaintSimple always draws that line.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimFuse : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
{
    public const float WidthRadius = 18f;
    private const float HeightRadius = 7f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimFuse;
    public bool IsNormalOpen { get; set; }

    public override int Width => 36;
    public override int Height => 14;
        

    public override void Paint(SKCanvas canvas)
    {
        // The status is built from IsNormalOpen with null passed where other devices pass
        // MainTmStatus.
        var deviceStatus = new CimDeviceStatus(null, IsNormalOpen, false);

        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        Draw.DrawRectInCenter(canvas, WidthRadius, HeightRadius, paint);
                
        // The line spans -18 to +18, the full width of the rectangle.
        if (deviceStatus.IsOn)
            canvas.DrawLine(-18, 0, +WidthRadius, 0, paint);
    }

    public override void PaintSimple(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
                
        Draw.DrawRectInCenter(canvas, WidthRadius, HeightRadius, paint);
        canvas.DrawLine(-18, 0, +WidthRadius, 0, paint);
    }
}
