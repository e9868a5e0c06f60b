/*
 * Strokes a polyline in the element's line style and adds an arrowhead computed from the
 * coordinates of its last segment, plus a reverse head when the arrow type is double.
 */
#region References

using System;
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;

#endregion

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Arrow : XyComplexElement
{
    public override int Width => default;

    public override int Height => default;

    public override bool IsRotateEnabled => default;

    public override bool IsMirrorEnabled => default;

    #region Implementation of IWeightedElement

    public byte Weight { get; set; }

    #endregion

    #region Overrides of XyComplexElement

    public override void Paint(SKCanvas canvas)
    {
        const float arrowSizeLine = 6;
        if (!IsValid)
            return;
        var (x1, y1, x2, y2) = GetLastLineRelativeCoords();
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.Color = Color;
        paint.IsStroke = true;
        Draw.SetStrokeWidth(paint, Weight, Weight * Scene.SchemeCurrentScale);
        var arrowSize = arrowSizeLine;
        // Heads grow with the weight: weight 3 gives 6 × 3 = 18, while weights 0 and 1 keep the
        // base size 6.
        if (Weight > 1) arrowSize *= Weight;
        Draw.DrawArrow(canvas, x1, y1, x2, y2, arrowSize, default, paint);
        if (ArrowType == Modus.ArrowType.Double)
            Draw.DrawReverseArrow(canvas, x1, y1, x2, y2, arrowSize, default, paint);
        // The style's path effect is set only after both heads are drawn, so it changes the
        // polyline stroke and not the heads.
        Draw.SetPathEffect(paint, Style, Weight * Scene.SchemeCurrentScale);
        PrepareRelativePath(path);
        canvas.DrawPath(path, paint);
    }

    #endregion

    #region Implementation of ILinedElement

    public Modus.LineStyle Style { get; set; }

    #endregion

    #region Implementation of IArrowedElement

    public Modus.ArrowType ArrowType { get; set; }

    #endregion
}
