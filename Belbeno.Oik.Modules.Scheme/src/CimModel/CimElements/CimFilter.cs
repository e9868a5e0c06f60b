/*
 * Draws a filter symbol in stroke: a 30 by 20 box holding a small circle crossed by a vertical bar
 * and an open bracket. An earth connector is attached at the box's lower edge, y 10.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimFilter : CimElement, ICimXyElement, ICimDependableOnTopologyElement
{
    private const float ContainerWidthRadius = 15f;
    private const float ContainerHeightRadius = 10f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimFilter;

    public override int Width => 30;

    public override int Height => 20;
        

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        Draw.DrawRectInCenter(canvas, ContainerWidthRadius, ContainerHeightRadius, paint);

        using (var circlePath = new SKPath())
        {
            // Antialiasing is on only for the circle; the shared paint is switched back off before
            // the straight lines are drawn.
            paint.IsAntialias = true;

            circlePath.MoveTo(-5, -4);
            circlePath.ArcTo(Model.Util.Square(-5, 0, 4), -90, 359.99f, false);

            canvas.DrawPath(circlePath, paint);
        }

        using (var path = new SKPath())
        {
            paint.IsAntialias = false;

            path.MoveTo(-5, 5);
            path.LineTo(-5, -5);

            // The second MoveTo starts a separate stroke. The next points trace an open bracket
            // from (3,5) up to (3,-5), across to (8,-5) and down to (8,5).
            path.MoveTo(3, 5);
            path.LineTo(3, -5);

            path.LineTo(8, -5);
            path.LineTo(8, 5);

            canvas.DrawPath(path, paint);
        }

        Draw.DrawEarthWithConnector(canvas, 0f, ContainerHeightRadius, paint);
    }
}
