/*
 * Draws a drawout disconnector as a composite. A temporary disconnector carrying this element's
 * scene, colours, telemetry status, normal-open flag, angle and scale is painted through its full
 * Paint, then stems and drawout contact marks are added above and below it. Paint forwards to
 * PaintSimple, so both modes draw the same picture.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimDrawoutDisconnector : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
{
    private const float DisconnectorRadius = 12f; 
    private const float HeightRadius = 32f; 
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimDrawoutDisconnector;

    public bool IsNormalOpen { get; set; }
        

    public override int Width => 24;

    public override int Height => 64;

    public override void Paint(SKCanvas canvas)
    {
        PaintSimple(canvas);
    }

    public override void PaintSimple(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        PaintDisconnector(canvas);

        // Stems fill the gap between the disconnector's 12-unit half-size and y ±24; the contacts
        // sit at ±32, which makes Height 64.
        canvas.DrawLine(0, -DisconnectorRadius, 0, -24, paint);

        Draw.DrawDrawoutContactUp(canvas, 0, -32, paint);

        canvas.DrawLine(0, DisconnectorRadius, 0, 24, paint);

        Draw.DrawDrawoutContactDown(canvas, 0, HeightRadius, paint);
    }
        
    private void PaintDisconnector(SKCanvas canvas)
    {
        // Built anew from the current property values on every paint.
        var cimDisconnector = new CimDisconnector
        {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            IsNormalOpen = IsNormalOpen,
            Angle = Angle,
            ScaleX = ScaleX,
            ScaleY = ScaleY
        };

        cimDisconnector.Paint(canvas);
    }
        
}
