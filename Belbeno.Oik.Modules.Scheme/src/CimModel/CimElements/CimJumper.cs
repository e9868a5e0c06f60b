/*
 * Draws a jumper as a stroked path taken from PrepareRelativePath, with cable arrows drawn first
 * when IsCableLine is set. Nothing is drawn while IsValid is false.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimJumper : CimXyComplexElement, ICimDependableOnTopologyElement
{
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimJumper;

    /// <summary>
    /// Reports zero size; the drawn extent comes from the path points.
    /// </summary>
    public override int Width => 0;
    public override int Height => 0;
        

    public override void Paint(SKCanvas canvas)
    {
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
