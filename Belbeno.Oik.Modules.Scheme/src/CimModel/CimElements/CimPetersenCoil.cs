/*
 * Draws a Petersen coil as three stacked arcs forming a winding, a diagonal line with an arrow
 * along it, and an earth connector at the bottom edge, y 19.5.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimPetersenCoil : CimElement, ICimXyElement, ICimDependableOnTopologyElement
{
    private const float HeightRadius = 19.5f; 
    private const float ArcRadius = 6.5f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimPetersenCoil;

    public override int Width => 13;

    public override int Height => 39;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        path.MoveTo(0, -HeightRadius);
        // The arcs are placed at y -13, 0 and 13, steps of twice ArcRadius, so each touches the
        // next; 3 × 13 gives Height 39.
        path.ArcTo(Model.Util.Square(0, -13, ArcRadius), -90, -180, false);
        path.ArcTo(Model.Util.Square(0, 0, ArcRadius), -90, -180, false);
        path.ArcTo(Model.Util.Square(0, 13, ArcRadius), -90, -180, false);
            
        canvas.DrawPath(path, paint);
            
        canvas.DrawLine(-10.5f, -
            HeightRadius, ArcRadius, HeightRadius, paint);

        // The arrow reuses the diagonal's endpoints, with -19.5 being -HeightRadius written out.
        Draw.DrawArrow(canvas, -10.5f, -19.5f, ArcRadius, HeightRadius, 4f, false, paint);

        Draw.DrawEarthWithConnector(canvas, 0, HeightRadius, paint);
    }
}
