/*
 * Draws a line as a stroked path built by PrepareRelativePath, with cable arrows painted before it
 * when IsCableLine holds. An element that fails IsValid is skipped entirely.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimLine : CimXyComplexElement, ICimDependableOnTopologyElement
{
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimLine;

    /// <summary>
    /// Zero size is reported; the path points define the visible extent.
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
