/*
 * Draws an overhead-line support as an unfilled circle of radius 8 around the element origin,
 * which matches its declared 16 by 16 size; rotation and mirroring are disabled.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Изображение опоры воздушной линии.
/// </summary>
public class Bearing : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;

    public override int Height => 16;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    /// <inheritdoc/>
    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        canvas.DrawCircle(0f, 0f, 8f, paint);
    }
}
