/*
 * Paints the general discharger symbol as half a discharger gap at the origin with a rectangle
 * drawn around the centre, in a stroke paint of the element colour and weight, rotatable but not
 * mirrorable.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Разрядник (общее обозначение)
/// </summary>
public class DischargerCommon: Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 8;
    public override int Height => 16;
    
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            Draw.DrawHalfDischargerGap(canvas, 0, 0, paint);
            Draw.DrawRectInCenter(canvas, 4, 8, paint);
        }
    }
}
