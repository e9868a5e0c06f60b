/*
 * Draws a potential transformer as two or three overlapping winding circles of radius 12. Resize
 * must run after WindingsCount is set, because it derives Width and Height from that count before
 * calling PrepareBound. Paint uses the same count to place the circles.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimPotentialTransformer : CimElement, ICimXyElement, IResizableElement, ICimDependableOnTopologyElement
{
    private const float WindingRadius = 12f;
    private const float WindingPadding = 4f;
    private const float WindingPadding4 = -3f;
        
    private int _width;
    private int _height;

    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimPotentialTransformer;

    public override int Width => _width;
    
    public override int Height => _height;

    public int WindingsCount { get; set; }


    public void Resize()
    {
        float width = 0, height = 0;

        // Any count other than 2 or 3 leaves width and height at zero, and Paint then draws
        // nothing.
        switch (WindingsCount)
        {
            case 2:
                width = WindingRadius + WindingRadius;
                // Two windings: 12 + 12 = 24 wide and 24 + 16 = 40 high, matching circles at y ±8
                // that reach from -20 to 20.
                height = WindingRadius + WindingRadius + WindingPadding * 4;
                break;
            case 3:
                // Three windings: 40 by 40, since the lower circles at x ±8 also reach ±20
                // sideways.
                width = WindingRadius + WindingRadius + WindingPadding * 4;
                height = WindingRadius + WindingRadius + WindingPadding * 4;
                break;
        }

        _width = (int)width;
        _height = (int)height;
            
        PrepareBound();
    }

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        void DrawWinding(float x, float y)
        {
            canvas.DrawCircle(x, y, WindingRadius, paint);
        }

        switch (WindingsCount)
        {
            case 2:
                DrawWinding(0, -WindingPadding * 2);
                DrawWinding(0, +WindingPadding * 2);
                break;
            case 3:
                DrawWinding(0, -WindingPadding * 2);
                DrawWinding(-WindingPadding * 2, WindingPadding * 2);
                DrawWinding(+WindingPadding * 2, WindingPadding * 2);
                break;
        }
    }
}
