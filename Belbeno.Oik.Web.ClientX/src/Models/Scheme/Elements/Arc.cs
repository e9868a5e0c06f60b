/*
 * Draws an elliptical arc from four points in Xy: the first two span the ellipse's box and the
 * last two set the start and end angles around its centre. Resize copies all four into fields,
 * which Paint reads.
 */
#region References

using System;
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;

#endregion

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Arc : XyComplexElement
{
    private float _x3;
    private float _y3;
    private float _x4;
    private float _y4;

    #region Overrides of Element

    public override int Width => default;

    public override int Height => default;

    public override bool IsRotateEnabled => default;

    public override bool IsMirrorEnabled => default;

    /// <summary>
    /// A null Xy also counts as invalid, since the lifted comparison yields false.
    /// </summary>
    protected override bool IsValid => Xy?.Count >= 4;

    public override void Resize()
    {
        if (!IsValid)
            return;
        X1 = Xy[0].X;
        Y1 = Xy[0].Y;
        X2 = Xy[1].X;
        Y2 = Xy[1].Y;
        _x3 = Xy[2].X;
        _y3 = Xy[2].Y;
        _x4 = Xy[3].X;
        _y4 = Xy[3].Y;
    }

    public override bool ContainsPoint(float x, float y)
    {
        return BaseContainsPoint(x, y);
    }

    #endregion

    #region Overrides of XyElement

    protected override void PaintHighlight(SKCanvas canvas, SKColor color)
    {
        BasePaintHighlight(canvas, color);
    }

    #endregion

    #region Overrides of XyComplexElement

    public override void Paint(SKCanvas canvas)
    {
        if (!IsValid)
            return;
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        var rect = Util.Rect(0, 0, X2 - X1, Y2 - Y1).Standardized;
        // The box is relative to the first point, so its absolute centre is (X1 + MidX, Y1 +
        // MidY): with X1 = Y1 = 10 and X2 = Y2 = 30 the centre is (20, 20), and a third point at
        // (30, 20) gives atan2(0, 10) = 0 degrees.
        var start = MathUtil.RadToDegree((float)Math.Atan2(_y3 - rect.MidY - Y1, _x3 - rect.MidX - X1));
        var end = MathUtil.RadToDegree((float)Math.Atan2(_y4 - rect.MidY - Y1, _x4 - rect.MidX - X1));
        Draw.DrawArc(canvas, rect, start, end, paint);
    }

    #endregion
}
