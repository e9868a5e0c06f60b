/*
 * Draws an overhead line as a stroked path built by the inherited PrepareRelativePath. Color,
 * weight and dash style come from base-class helpers. Width and Height report zero, and rotation
 * and mirroring are disabled.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Изображение воздушной линии.
/// </summary>
public class AirLine : XyComplexElement, IDependableOnTopologyElement
{
    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    #region Public functions

    /// <inheritdoc/>
    public override void Paint(SKCanvas canvas)
    {
        // An invalid element draws nothing, and the check runs before any Skia objects are
        // created.
        if (!IsValid)
        {
            return;
        }

        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.IsStroke = true;
        paint.Color = Color;
        UpdatePaintWeight(paint);
        UpdatePaintStyle(paint);
        PrepareRelativePath(path, false);
        canvas.DrawPath(path, paint);
    }

    #endregion
}
