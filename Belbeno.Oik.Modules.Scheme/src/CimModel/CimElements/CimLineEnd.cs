/*
 * Holds two line-end markers, neither of which reads any status. CimLineEndConsumer strokes a
 * 40-unit stem down from the origin that ends in an open arrowhead. CimLineEndSource strokes a
 * short stem and draws a filled triangle pointing upward above the origin.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimLineEndConsumer : CimElement, ICimXyElement, ICimDependableOnTopologyElement
{
    private const float ConnectorSize = 40f; 
    private const float PointerWidthRadius = 16f;
    private const float PointerHeight = 16f;

    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimLineEndConsumer;

    public override int Width => 32;

    public override int Height => 80;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();
            
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
            
        canvas.DrawLine(0, 0, 0, ConnectorSize, paint);
            
        // The arrowhead wings start at (±16, 24) and meet at the stem tip (0, 40), so Width 32 is
        // twice the wing offset and Height 80 is twice the stem.
        path.MoveTo(-PointerWidthRadius, ConnectorSize - PointerHeight);
        path.LineTo(0, ConnectorSize);
        path.LineTo(PointerWidthRadius, ConnectorSize - PointerHeight);
            
        canvas.DrawPath(path, paint);
    }
}

public class CimLineEndSource : CimElement, ICimXyElement, ICimDependableOnTopologyElement
{
    private const float ConnectorSize = 8; 
    private const float PointerWidthRadius = 10f;
    private const float PointerHeight = 30f;

    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimLineEndSource;

    public override int Width => 20;

    public override int Height => 60;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();
            
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
            
        canvas.DrawLine(0, 0, 0, ConnectorSize, paint);

        // Switched to Fill only after the stroked stem is drawn, so that the triangle is filled.
        paint.Style = SKPaintStyle.Fill;
            
        // The triangle's base runs from x -10 to 10 on y 0, with its apex at (0, -30); Width 20
        // and Height 60 are twice these offsets.
        path.MoveTo(-PointerWidthRadius, 0);
        path.LineTo(0, -PointerHeight);
        path.LineTo(PointerWidthRadius, 0);
            
        canvas.DrawPath(path, paint);
    }
}
