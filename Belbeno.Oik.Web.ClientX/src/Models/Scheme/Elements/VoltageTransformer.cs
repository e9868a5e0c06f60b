/*
 * Draws a voltage transformer as 2, 3 or 4 overlapping winding circles of radius 9 around the
 * element's origin. Its size is not fixed. Resize sets it from WindingsCount and then re-places
 * the bound, and Scene.HandleElement calls Resize after it has read the count from WCount, which
 * defaults to 2.
 */
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;
namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Трансформатор напряжения.
///
/// Страница 134.
/// </summary>
public class VoltageTransformer : Element, IXyElement, IResizableElement, IDependableOnTopologyElement
{
    /// <summary>
    /// These stay 0 until Resize sees a count of 2, 3 or 4. Any other count keeps the earlier size.
    /// </summary>
    private int _width;
    private int _height;

    public override int Width => _width;

    public override int Height => _height;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;


    public byte WindingsCount { get; set; }

    /// <summary>
    /// With 2 windings the circles sit at y = -6 and y = 6 and reach from -15 to 15 vertically and
    /// from -9 to 9 horizontally, which gives the 18 by 30 size.
    /// </summary>
    public void Resize()
    {
        switch (WindingsCount)
        {
            case 2:
                _width = 18;
                _height = 30;
                break;

            case 3:
                _width = 30;
                _height = 30;
                break;

            case 4:
                _width = 42;
                _height = 42;
                break;
        }

        PrepareBound();
    }

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        // A count outside 2 to 4 draws no circles, only an empty element.
        switch (WindingsCount)
        {
            case 2:
                DrawWinding(0, -6);
                DrawWinding(0, 6);
                break;

            case 3:
                DrawWinding(0, -7);
                DrawWinding(6, 0);
                DrawWinding(-6, 0);
                break;

            case 4:
                DrawWinding(0, -7);
                DrawWinding(12, 0);
                DrawWinding(-12, 0);
                DrawWinding(0, 8);
                break;
        }
        return;

        void DrawWinding(float x, float y) => canvas.DrawCircle(x, y, 9, paint);
    }
}
