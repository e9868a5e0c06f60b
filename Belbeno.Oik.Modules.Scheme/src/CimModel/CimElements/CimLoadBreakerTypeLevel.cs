/*
 * Draws a load breaker type symbol as a vertical stroke from y -18 to 18, crossed near its lower
 * end by a short double bar. Paint forwards to PaintSimple, so no status changes the picture.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimLoadBreakerTypeLevel : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
{
    public const float BreakerFullRadius = 16f; 
    private const float HeightRadius = 18f; 
    private const float ConnectorSize = 4f;

    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimDrawoutBreaker;

    public bool IsNormalOpen { get; set; }

    public override int Width => 24;

    /// <summary>
    /// 18 + 18 = 36, the full length of the vertical stroke.
    /// </summary>
    public override int Height => ((int)HeightRadius) + ((int)HeightRadius);

    public override void Paint(SKCanvas canvas)
    {
        PaintSimple(canvas);
    }

    public override void PaintSimple(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();
        
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        // The stroke is laid down in three pieces, -18 to -16, -16 to 16 and 16 to 18, which join
        // into one line.
        path.MoveTo(0, -HeightRadius);
        path.LineTo(0, -BreakerFullRadius);

        path.MoveTo(0, -BreakerFullRadius);
        path.LineTo(0, +BreakerFullRadius);

        // Two bars one unit apart, at y 15 and 16, each 8 units wide from x -4 to 4.
        path.MoveTo(-ConnectorSize, +BreakerFullRadius - 1);
        path.LineTo(+ConnectorSize, +BreakerFullRadius - 1);

        path.MoveTo(-ConnectorSize, BreakerFullRadius);
        path.LineTo(+ConnectorSize, BreakerFullRadius);

        path.MoveTo(0, BreakerFullRadius);
        path.LineTo(0, HeightRadius);

        canvas.DrawPath(path, paint);
    }
}
