/*
 * Draws a pipeline as one stroked path that the base class builds, in the process-device color and
 * the shared stroke weight. Nothing is drawn while the element reports invalid data.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Линия
/// трубопровода
/// </summary>
public class PipeLine : XyComplexElement
{
    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;


    public override void Paint(SKCanvas canvas)
    {
        // подавляем рисование, если содержит ошибочные данные
        if (!IsValid)
            return;

        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.Color = Draw.ColorProcessDevice;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        // The path is filled by PrepareRelativePath and only outlined, because the paint is
        // stroke-only.
        PrepareRelativePath(path);
        canvas.DrawPath(path, paint);
    }
}
