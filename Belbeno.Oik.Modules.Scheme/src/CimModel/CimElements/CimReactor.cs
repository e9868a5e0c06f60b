/*
 * Draws a reactor as a three-quarter circle of radius 16 whose end is joined to the centre and
 * then carried down to y 16; its size is 32 by 32.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimReactor : CimElement, ICimXyElement, ICimDependableOnTopologyElement
{
    private const float ArcRadius = 16f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimReactor;

    public override int Width => ((int)ArcRadius) + ((int)ArcRadius);

    public override int Height => ((int)ArcRadius) + ((int)ArcRadius);

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
            
        // The arc starts at -90 degrees, the top in Skia's y-down frame, and sweeps 270 degrees
        // clockwise to the left-hand point.
        path.ArcTo(Model.Util.SquareInCenter(ArcRadius), -90, 270, false);
        path.LineTo(0, 0);
        path.LineTo(0, ArcRadius);
        
        canvas.DrawPath(path, paint);
    }
}
