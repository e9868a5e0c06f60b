/*
 * Draws the first transformer-station symbol: a stroked square centred on the origin, with an open
 * V from its top corners down to the middle of its bottom edge, in the element's colour.
 */
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;
namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// ЗТП 1.
///
/// Страница 135.
/// </summary>
public class Ztp1 : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;
    
    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var path = new SKPath();
        using var paint = new SKPaint();
        
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        Draw.DrawSquareInCenter(canvas, 16, paint);

        // The path is not closed, so only the two slanted strokes are drawn and no top edge is
        // added.
        path.MoveTo(-16, -16);
        path.LineTo(0, 16);
        path.LineTo(16, -16);

        canvas.DrawPath(path, paint);
    }
}
