/*
 * Draws a junction as the stroked relative path from PrepareRelativePath, preceded by cable arrows
 * when IsCableLine is set. An invalid element draws nothing.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimJunction : CimXyComplexElement, ICimDependableOnTopologyElement
{
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimJunction;

    public override int Width => 0;
    public override int Height => 0;
        

    public override void Paint(SKCanvas canvas)
    {
        // The early return also skips creating the paint and the path.
        if (!IsValid)
            return;

        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        if (IsCableLine)
            PaintCableArrows(canvas, paint);

        PrepareRelativePath(path);

        canvas.DrawPath(path, paint);
    }
}
