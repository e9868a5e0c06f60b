/*
 * Draws a discharger symbol in an 8 by 16 box that can be rotated but not mirrored. It is a half
 * discharger gap at the origin with a centred rectangle of size 4 and 8 over it.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DischargerCommon : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 8;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false; 

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        Draw.DrawHalfDischargerGap(canvas, 0f, 0f, paint);
        Draw.DrawRectInCenter(canvas, 4f, 8f, paint);
    }
}
