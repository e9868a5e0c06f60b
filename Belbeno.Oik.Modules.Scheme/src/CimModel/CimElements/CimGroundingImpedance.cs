/*
 * Draws a grounding impedance as an 18 by 40 rectangle centred on the origin, with an earth
 * connector fixed at its lower edge; Paint reads no status.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimGroundingImpedance : CimElement, ICimXyElement, ICimDependableOnTopologyElement
{
    private const float RectWidthRadius = 9f;
    private const float RectHeightRadius = 20f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimGroundingImpedance;

    public override int Width => 18;
    public override int Height => 40;
        

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        Draw.DrawRectInCenter(canvas, RectWidthRadius, RectHeightRadius, paint);

        // The connector starts at y 20, the bottom edge of the rectangle.
        Draw.DrawEarthWithConnector(canvas, 0, RectHeightRadius, paint);
    }
}
