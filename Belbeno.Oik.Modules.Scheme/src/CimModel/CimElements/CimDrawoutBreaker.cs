/*
 * Draws a drawout breaker as a composite. On each paint, a temporary breaker is built that copies
 * this element's scene, colours, telemetry status, normal-open flag, angle and scale, and it is
 * drawn in the middle through its PaintSimple. Stems and drawout contact marks are then added
 * above and below it. Paint forwards to PaintSimple, so both modes give the same picture.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimDrawoutBreaker : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
{
    /// <summary>
    /// Half-size of the inner breaker, where the stems start; Width 24 is twice this value.
    /// </summary>
    private const float BreakerRadius = 12f;
    private const float HeightRadius = 32f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimDrawoutBreaker;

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

        var breaker = GenerateBreaker();
        breaker.PaintSimple(canvas);

        // The upper stem runs from the breaker edge at y -12 to -24, and the contact mark is
        // placed at -32, so Height 64 is twice HeightRadius.
        canvas.DrawLine(0, -BreakerRadius, 0, -24, paint);

        Draw.DrawDrawoutContactUp(canvas, 0, -32, paint);

        canvas.DrawLine(0, BreakerRadius, 0, 24, paint);

        Draw.DrawDrawoutContactDown(canvas, 0, HeightRadius, paint);
    }
        
    private CimBreaker GenerateBreaker()
    {
        // Rebuilt from the current property values on every paint, so no state has to be kept in
        // sync between the two elements.
        var breaker = new CimBreaker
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
        return breaker;
    }

}
