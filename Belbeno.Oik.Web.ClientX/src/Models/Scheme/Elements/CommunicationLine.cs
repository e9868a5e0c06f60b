/*
 * Draws a communication line as a stroked open polyline through the element's relative points,
 * using its Color, optional Weight and line style. Nothing is drawn while IsValid is false.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class CommunicationLine : XyComplexElement, IDependableOnTopologyElement
{
    public byte? Weight { get; set; }

    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        if (!IsValid)
            return;

        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.IsStroke = true;
        paint.Color = Color;
        // A null Weight is passed through unchanged for UpdatePaintWeight to handle.
        UpdatePaintWeight(paint, Weight);
        UpdatePaintStyle(paint);

        PrepareRelativePath(path);

        canvas.DrawPath(path, paint);
    }
}
