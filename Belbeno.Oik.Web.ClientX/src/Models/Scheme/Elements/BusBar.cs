/*
 * Strokes the element's relative path in its colour, passing the optional weight on to
 * UpdatePaintWeight; nothing is drawn while the point list is invalid.
 */
#region References

using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;

#endregion

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class BusBar : XyComplexElement, IDependableOnTopologyElement
{
    public override int Width => default;

    public override int Height => default;

    public override bool IsRotateEnabled => default;

    public override bool IsMirrorEnabled => default;

    #region Implementation of IWeightedElement

    /// <summary>
    /// Nullable, unlike Arrow's weight; how null is handled is left to UpdatePaintWeight.
    /// </summary>
    public byte? Weight { get; set; }

    #endregion

    #region Overrides of XyComplexElement

    public override void Paint(SKCanvas canvas)
    {
        if (!IsValid)
            return;
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.IsStroke = true;
        paint.Color = Color;
        UpdatePaintWeight(paint, Weight);
        PrepareRelativePath(path);
        canvas.DrawPath(path, paint);
    }

    #endregion
}
