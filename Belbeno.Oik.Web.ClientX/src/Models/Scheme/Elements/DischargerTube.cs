/*
 * Paints the tubular discharger as a discharger gap at the origin with a rectangle drawn around
 * the centre, stroked in the element colour and weight. It can be rotated but not mirrored.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Разрядник трубчатый
/// </summary>
public class DischargerTube: Element, IXyElement, IDependableOnTopologyElement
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

            Draw.DrawDischargerGap(canvas, 0, 0, paint);
            Draw.DrawRectInCenter(canvas, 4, 8, paint);
        }
    }
}
