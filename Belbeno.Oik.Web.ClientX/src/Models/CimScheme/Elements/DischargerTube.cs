/*
 * Draws a tube discharger, 8 by 16, as a full discharger gap at the origin with a centred
 * rectangle of size 4 and 8. Only the gap call differs from the common discharger's layout.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DischargerTube : Element, IXyElement, IDependableOnTopologyElement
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

        Draw.DrawDischargerGap(canvas, 0f, 0f, paint);
        Draw.DrawRectInCenter(canvas, 4f, 8f, paint);
    }
}
