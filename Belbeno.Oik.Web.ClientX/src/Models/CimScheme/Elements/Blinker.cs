/*
 * Draws a signal lamp whose look follows the device status built from the scene, the main
 * telemetry status and the bindings. A light gray rounded square goes underneath. Over it, a
 * filled circle of radius 10 shows either the unreliable-state marker or three 60-degree sectors
 * tinted with the on or off color. Device marks are drawn last, so they sit over everything else.
 */
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Изображение "мигалка".
/// </summary>
public class Blinker : Element, IXyElement, IDeviceElement
{
    public override int Width => 24;

    public override int Height => 24;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    /// <inheritdoc/>
    public bool IsOnByDefault { get; set; }

    /// <inheritdoc/>
    public SKColor ColorBgOn { get; set; }

    /// <inheritdoc/>
    public SKColor ColorBgOff { get; set; }

    #region Public functions

    /// <inheritdoc/>
    public override void Paint(SKCanvas canvas)
    {
        // The status is rebuilt on every paint call from current scene data, so nothing is cached
        // between frames.
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

        using var fillPaint = new SKPaint();
        using var internalPaint = new SKPaint();
        using var outlinePaint = new SKPaint();
        using var path = new SKPath();
        // A zero color value means none was set, so the default border color is used instead.
        outlinePaint.Color = BorderColor != 0 ? BorderColor : Draw.ColorDefaultBorder;
        outlinePaint.IsStroke = true;
        fillPaint.Color = BgColor != 0 ? BgColor : Draw.ColorDefaultBorder;
        fillPaint.IsStroke = false;
        internalPaint.IsStroke = false;
        // The gray backing is drawn first so the circle and sectors paint over it; its paint is
        // disposed as soon as the block ends.
        using (var bottomPaint = new SKPaint { Color = new SKColor(192, 192, 192), IsStroke = false })
        {
            canvas.DrawRoundRect(Util.SquareInCenter(12f), 4f, 4f, bottomPaint);
        }

        // In the unreliable state the sectors are not drawn; the circle is filled with the
        // unreliable color and the mark drawn over it.
        if (status.IsUnreliable)
        {
            fillPaint.Color = Draw.ColorUnreliable;
            canvas.DrawCircle(0f, 0f, 10f, fillPaint);
            canvas.DrawCircle(0f, 0f, 10f, outlinePaint);
            DrawUnreliableMark(canvas, status, 0f, 0f, 10f);
        }
        else
        {
            canvas.DrawCircle(0f, 0f, 10f, fillPaint);
            internalPaint.Color = status.IsOn ? ColorBgOn : ColorBgOff;
            // Three closed wedges are built from the center: 0 to -60 degrees, 60 to 120 and 180
            // to 240, leaving unfilled gaps between them, so the lamp alternates colored and
            // background sectors.
            path.MoveTo(0f, 0f);
            path.LineTo(10f, 0f);
            path.ArcTo(Util.SquareInCenter(10f), 0f, -60f, false);
            path.Close();
            path.MoveTo(0f, 0f);
            // The edge runs to the point at 60 degrees on the radius-10 circle, where the second
            // arc starts, so the wedge closes cleanly.
            path.LineTo(10f * MathUtil.Cos(60f), 10f * MathUtil.Sin(60f));
            path.ArcTo(Util.SquareInCenter(10f), 60f, 60f, false);
            path.Close();
            path.MoveTo(0f, 0f);
            path.LineTo(-10f, 0f);
            path.ArcTo(Util.SquareInCenter(10f), 180f, 60f, false);
            path.Close();
            // The wedges are filled and then outlined, and the outer circle is stroked last so it
            // lies over the wedge edges.
            canvas.DrawPath(path, internalPaint);
            canvas.DrawPath(path, outlinePaint);
            canvas.DrawCircle(0f, 0f, 10f, outlinePaint);
        }

        // The mark anchors use 12, the half-size of the 24 by 24 element.
        DrawDeviceMarks(canvas, status, 12f, 12f, 12f, -12f);
    }

    #endregion
}
