/*
 * Draws a plain 32 by 32 square outline in the element's colour and line weight.
 */
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// ЗТП 2.
///
/// Страница 136.
/// </summary>
public class Ztp2 : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;
    
    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();

        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        // This is the same square as Ztp1, but without the inner V.
        Draw.DrawSquareInCenter(canvas, 16, paint);
    }
}
