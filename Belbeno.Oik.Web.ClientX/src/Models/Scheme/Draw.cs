/*
 * Holds shared colours and SkiaSharp canvas and paint extensions for drawing scheme symbols:
 * arrowheads, drawout contacts, discharger gaps, an earth mark and arcs. Each symbol helper builds
 * lines or a path around a given point and draws it once with the caller's paint. Except for the
 * arrowheads, the symbols use fixed pixel offsets that do not scale. The paint helpers change the
 * stroke width or set a dash effect only when a weight passes a threshold, and they leave the
 * paint alone otherwise. The dash effects are static instances shared by every paint they are set
 * on.
 */
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;

// ReSharper disable InconsistentNaming
namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public static class Draw
{
    public static readonly SKColor ColorUnreliable = new(255, 255, 255);
    public static readonly SKColor ColorProcessDevice = new(220, 200, 40);
    public static readonly SKColor ColorFailure = new(255, 0, 0);
    public static readonly SKColor ColorManuallySet = new(50, 205, 50);
    public static readonly SKColor ColorAbnormalStatus = new(255, 152, 0/*orange-500*/);
    public static readonly SKColor ColorNormalStatusOff = new(244, 67, 54/*red-500*/);
    public static readonly SKColor ColorHasTmProvider = new(33, 150, 243/*blue-500*/);
    public static readonly SKColor ColorLampOnDefault = new(0, 128, 0);
    public static readonly SKColor ColorLampOffDefault = new(255, 0, 0);
    public static readonly SKColor ColorIsNotVoltagedDefault = new(255, 255, 255);
    public static readonly SKColor ColorIsGroundedDefault = new(205, 255, 155);
    public static readonly SKColor ColorPermittedGround = new(205, 255, 155);
    public static readonly SKColor ColorAnalogIsUnreliable = new(255, 255, 255);
    public static readonly SKColor ColorAnalogIsWarning = new(255, 255, 0);
    public static readonly SKColor ColorAnalogIsAlarm = new(255, 82, 82);
    public static readonly SKColor ColorHasQuickBinding = new(255, 152, 0);
    public static readonly SKColor ColorHasExtraBinding = new(3, 169, 244);
    public static readonly SKColor ColorHasMainStatusBinding = new(233, 30, 99);
    public static readonly SKColor ColorHasMainAnalogBinding = new(156, 39, 176);
    public static readonly SKColor ColorHasParentBinding = new(0, 150, 136);
    public static readonly SKColor ColorHasAbnormalStatus = new(255, 152, 0);
    public static readonly SKColor ColorHasNormalOffStatus = new(244, 67, 54);
    public static readonly SKColor ColorNavigatorSelection = new(255, 0, 0);
    public static readonly SKColor ColorDefaultBorder = new(16, 16, 16);
    public static readonly SKColor ColorDateTime = new(255, 190, 0);
    public static readonly SKColor ColorUnreliableRaldeza = new(255, 53, 255);
    public static readonly byte NavigatorAlphaLevel = 80;

    #region private static fields
    /// <summary>
    /// At or below this weight no dash effect is set, so very thin lines draw solid.
    /// </summary>
    private static readonly float MinWeightToRenderDashLines = 0.25f;
    /// <summary>
    /// Intervals alternate on and off lengths along the path: the dash is 6 on and 3 off, and the
    /// dot is 2 on and 3 off. Dash-dot chains both, and phase 0 starts each pattern on a drawn
    /// segment.
    /// </summary>
    private static readonly SKPathEffect LineStyleDash = SKPathEffect.CreateDash(new float[] { 6f, 3f }, 0);
    private static readonly SKPathEffect LineStyleDot = SKPathEffect.CreateDash(new float[] { 2f, 3f }, 0);
    private static readonly SKPathEffect LineStyleDashDot = SKPathEffect.CreateDash(new float[] { 6f, 3f, 2f, 3f }, 0);
    #endregion

    #region Draw Extensions

    public static void DrawRectInCenter(this SKCanvas canvas, float widthRadius, float heightRadius, SKPaint paint)
    {
        canvas.DrawRect(Util.RectInCenter(widthRadius, heightRadius), paint);
    }

    public static void DrawSquareInCenter(this SKCanvas canvas, float radius, SKPaint paint)
    {
        canvas.DrawRect(Util.SquareInCenter(radius), paint);
    }

    public static void DrawSquare(this SKCanvas canvas, float x, float y, float radius, SKPaint paint)
    {
        canvas.DrawRect(Util.Square(x, y, radius), paint);
    }

    public static void DrawRectWithCoords(this SKCanvas canvas, float x1, float y1, float x2, float y2, SKPaint paint)
    {
        canvas.DrawRect(new SKRect(x1, y1, x2, y2), paint);
    }

    /// <summary>
    /// Draws only the head at (x2,y2), pointing along the direction from (x1,y1); the shaft is not
    /// drawn. The barbs are pointerSize long and sit 30 degrees either side of the backward
    /// direction. For example, a rightward line with size 10 puts the barb ends near (x2-8.66,
    /// y2-5) and (x2-8.66, y2+5).
    /// </summary>
    public static void DrawArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
    {
        float arrowAngleRad = MathUtil.DegreeToRad(30f);
        var angle = (float)Math.Atan2(y2 - y1, x2 - x1);
        using var path = new SKPath();
        // Closed traces tip, barb, barb, tip, so a fill paint gives a solid triangle; open draws a
        // V with the tip in the middle.
        if (isClosed)
        {
            path.MoveTo(x2, y2);
            path.LineTo(x2 - pointerSize * (float)Math.Cos(angle + arrowAngleRad), y2 - pointerSize * (float)Math.Sin(angle + arrowAngleRad));
            path.LineTo(x2 - pointerSize * (float)Math.Cos(angle - arrowAngleRad), y2 - pointerSize * (float)Math.Sin(angle - arrowAngleRad));
            path.LineTo(x2, y2);
        }
        else
        {
            path.MoveTo(x2 - pointerSize * (float)Math.Cos(angle + arrowAngleRad), y2 - pointerSize * (float)Math.Sin(angle + arrowAngleRad));
            path.LineTo(x2, y2);
            path.LineTo(x2 - pointerSize * (float)Math.Cos(angle - arrowAngleRad), y2 - pointerSize * (float)Math.Sin(angle - arrowAngleRad));
        }
        canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// Puts the head at (x1,y1) instead. Its barbs are offset along the line direction, so the head
    /// points away from (x2,y2).
    /// </summary>
    public static void DrawReverseArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
    {
        float arrowAngleRad = MathUtil.DegreeToRad(30f);
        var angle = (float)Math.Atan2(y2 - y1, x2 - x1);
        using var path = new SKPath();
        // Both variants add the offsets, so the closed triangle and the open V lie between x1
        // and x2 and face the same way.
        if (isClosed)
        {
            path.MoveTo(x1, y1);
            path.LineTo(x1 + pointerSize * (float)Math.Cos(angle + arrowAngleRad), y1 + pointerSize * (float)Math.Sin(angle + arrowAngleRad));
            path.LineTo(x1 + pointerSize * (float)Math.Cos(angle - arrowAngleRad), y1 + pointerSize * (float)Math.Sin(angle - arrowAngleRad));
            path.LineTo(x1, y1);
        }
        else
        {
            path.MoveTo(x1 + pointerSize * (float)Math.Cos(angle + arrowAngleRad), y1 + pointerSize * (float)Math.Sin(angle + arrowAngleRad));
            path.LineTo(x1, y1);
            path.LineTo(x1 + pointerSize * (float)Math.Cos(angle - arrowAngleRad), y1 + pointerSize * (float)Math.Sin(angle - arrowAngleRad));
        }
        canvas.DrawPath(path, paint);
    }

    public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, SKPaint paint)
    {
        DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Up, Util.DrawoutContactParts.Default, paint);
    }

    public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
    {
        DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Up, parts, paint);
    }

    public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, SKPaint paint)
    {
        DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Down, Util.DrawoutContactParts.Default, paint);
    }

    public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
    {
        DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Down, parts, paint);
    }

    /// <summary>
    /// Draws chevrons whose tips lie on the vertical line through x. Each flag in parts adds its
    /// own sub-path to one path, so the flags can be combined and the result is drawn in one call.
    /// </summary>
    private static void DrawDrawoutContact(this SKCanvas canvas, float x, float y, Util.DrawoutContactDirection direction, Util.DrawoutContactParts parts, SKPaint paint)
    {
        // Down gives +1, so the arms at y-4 sit above the tip and the V points down the screen; Up
        // gives -1 and mirrors every vertical offset.
        var coordCorrect = direction == Util.DrawoutContactDirection.Down ? 1 : (-1);
        using var path = new SKPath();
        if (parts.HasFlag(Util.DrawoutContactParts.FirstHalf))
        {
            path.MoveTo(x - 4, y - 4 * coordCorrect);
            path.LineTo(x, y);
            path.LineTo(x + 4, y - 4 * coordCorrect);
        }
        // A second chevron facing the same way, 5 px behind the tip; for Down at y=100 the tips
        // are at 100 and 95.
        if (parts.HasFlag(Util.DrawoutContactParts.LastHalf))
        {
            var yy = y - 5 * coordCorrect;
            path.MoveTo(x - 4, yy - 4 * coordCorrect);
            path.LineTo(x, yy);
            path.LineTo(x + 4, yy - 4 * coordCorrect);
        }
        // A chevron 8 px behind the tip with an 8 px bar drawn across its tip.
        if (parts.HasFlag(Util.DrawoutContactParts.SpecialLastHalf))
        {
            var yy = y - 8 * coordCorrect;
            path.MoveTo(x - 4, yy - 4 * coordCorrect);
            path.LineTo(x, yy);
            path.LineTo(x + 4, yy - 4 * coordCorrect);
            path.MoveTo(x - 4, yy);
            path.LineTo(x + 4, yy);
        }
        // The tip is 10 px back, but the arms go toward the first tip, so this chevron faces the
        // opposite way.
        if (parts.HasFlag(Util.DrawoutContactParts.ReversedLastHalf))
        {
            var yy = y - 10 * coordCorrect;
            path.MoveTo(x - 4, yy + 4 * coordCorrect);
            path.LineTo(x, yy);
            path.LineTo(x + 4, yy + 4 * coordCorrect);
        }
        canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// Draws a 6 px upward stroke at x with a 1 px stub at its middle, then a bent stroke from
    /// (x+3,y) through (x+1,y-3) to (x+3,y-6).
    /// </summary>
    public static void DrawDrawoutUnderCheckupSpecial(this SKCanvas canvas, float x, float y, SKPaint paint)
    {
        using var path = new SKPath();
        path.MoveTo(x, y);
        path.LineTo(x, y - 6);
        path.MoveTo(x, y - 3);
        path.LineTo(x + 1, y - 3);
        path.MoveTo(x + 3, y);
        path.LineTo(x + 1, y - 3);
        path.LineTo(x + 3, y - 6);
        canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// Draws two 6 px stubs above and below (x,y) with arrowheads pointing at each other, which
    /// leaves a 4 px gap centred on y.
    /// </summary>
    public static void DrawDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
    {
        canvas.DrawLine(x, y - 8, x, y - 2, paint);
        DrawDischargerGapArrowDown(canvas, x, y - 2, paint);
        canvas.DrawLine(x, y + 8, x, y + 2, paint);
        DrawDischargerGapArrowUp(canvas, x, y + 2, paint);
    }

    /// <summary>
    /// Draws only the upper stub and its downward head of the full gap.
    /// </summary>
    public static void DrawHalfDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
    {
        canvas.DrawLine(x, y - 8, x, y - 2, paint);
        DrawDischargerGapArrowDown(canvas, x, y - 2, paint);
    }

    /// <summary>
    /// The tip is at (x,y) and both 2 px arms rise from it, so the head points down; ArrowUp
    /// mirrors this.
    /// </summary>
    public static void DrawDischargerGapArrowDown(this SKCanvas canvas, float x, float y, SKPaint paint)
    {
        canvas.DrawLine(x, y, x - 2, y - 2, paint);
        canvas.DrawLine(x, y, x + 2, y - 2, paint);
    }

    public static void DrawDischargerGapArrowUp(this SKCanvas canvas, float x, float y, SKPaint paint)
    {
        canvas.DrawLine(x, y, x - 2, y + 2, paint);
        canvas.DrawLine(x, y, x + 2, y + 2, paint);
    }

    /// <summary>
    /// Draws three bars 12, 8 and 4 px wide, 3 px apart, going down from y, with the widest bar at
    /// y.
    /// </summary>
    public static void DrawEarth(this SKCanvas canvas, float x, float y, SKPaint paint)
    {
        using var path = new SKPath();
        path.MoveTo(x - 6, y);
        path.LineTo(x + 6, y);
        path.MoveTo(x - 4, y + 3);
        path.LineTo(x + 4, y + 3);
        path.MoveTo(x - 2, y + 6);
        path.LineTo(x + 2, y + 6);
        canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// Takes an end angle, not a sweep. The start angle is first normalized by MathUtil, and the
    /// sweep from it to endAngle comes from MathUtil too. AddArc puts the arc in a path of its own,
    /// so no chord or centre wedge is drawn.
    /// </summary>
    public static void DrawArc(this SKCanvas canvas, SKRect oval, float startAngle, float endAngle, SKPaint paint)
    {
        using var path = new SKPath();
        var start = MathUtil.NormalizeDegree(startAngle);
        var angle = MathUtil.GetSweepAngleDegrees(start, endAngle);
        path.AddArc(oval, start, angle);
        canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// Only a possibleWeight above 1 sets the width, and then to weight; at 0.8 the paint keeps
    /// whatever width it had.
    /// </summary>
    public static void SetStrokeWidth(this SKPaint paint, float weight, float possibleWeight)
    {
        if (possibleWeight > 1) paint.StrokeWidth = weight;
    }

    /// <summary>
    /// Styles without a case here leave any PathEffect already on the paint, so a paint reused
    /// after a dashed line stays dashed.
    /// </summary>
    public static void SetPathEffect(this SKPaint paint, SettingsSchemeLineStyle style, float possibleWeight)
    {
        if (possibleWeight <= MinWeightToRenderDashLines) return;
        switch (style)
        {
            case SettingsSchemeLineStyle.DashLine: paint.PathEffect = LineStyleDash; break;
            case SettingsSchemeLineStyle.DotLine: paint.PathEffect = LineStyleDot; break;
            case SettingsSchemeLineStyle.DashDotLine: paint.PathEffect = LineStyleDashDot; break;
        }
    }

    /// <summary>
    /// Uses the same 0.25 threshold and the same shared effects as the overload above, but maps the
    /// Modus line styles instead.
    /// </summary>
    public static void SetPathEffect(this SKPaint paint, Modus.LineStyle style, float possibleWeight)
    {
        if (possibleWeight <= MinWeightToRenderDashLines) return;
        switch (style)
        {
            case Modus.LineStyle.Dash: paint.PathEffect = LineStyleDash; break;
            case Modus.LineStyle.Dot: paint.PathEffect = LineStyleDot; break;
            case Modus.LineStyle.DashDot: paint.PathEffect = LineStyleDashDot; break;
        }
    }
    #endregion
}
