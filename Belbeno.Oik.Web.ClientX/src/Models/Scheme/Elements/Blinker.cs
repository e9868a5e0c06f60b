/*
 * Draws a round indicator whose state comes from DeviceStatus: a grey rounded square behind a disc
 * and, when the status is reliable, three sectors filled with the on or off background colour. An
 * unreliable status replaces the sectors with a disc in the unreliable colour and a mark. Device
 * marks are drawn last so they sit over everything else.
 */
#region References

using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;

#endregion

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Blinker : Element, IXyElement, IDeviceElement
{
    public override int Width => 24;

    public override int Height => 24;

    public override bool IsRotateEnabled => default;

    public override bool IsMirrorEnabled => default;

    #region Overrides of Element

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus =
            new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, default);
        using var paintBgOff = new SKPaint();
        using var paintBgOn = new SKPaint();
        using var paint = new SKPaint();
        using var path = new SKPath();
        // A colour equal to 0 counts as unset and falls back to the default border colour, both
        // for the border and for the disc background.
        paint.Color = BorderColor != 0 ? BorderColor : Draw.ColorDefaultBorder;
        paint.IsStroke = true;
        paintBgOff.Color = BgColor != 0 ? BgColor : Draw.ColorDefaultBorder;
        paintBgOff.IsStroke = default;
        paintBgOn.IsStroke = default;
        using (var paintOutline = new SKPaint())
        {
            paintOutline.Color = new SKColor(192, 192, 192);
            paintOutline.IsStroke = default;
            canvas.DrawRoundRect(Util.SquareInCenter(12), 4, 4, paintOutline);
        }

        if (deviceStatus.IsUnreliable)
        {
            paintBgOff.Color = Draw.ColorUnreliable;
            canvas.DrawCircle(0, 0, 10, paintBgOff);
            canvas.DrawCircle(0, 0, 10, paint);
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 10);
        }
        else
        {
            canvas.DrawCircle(0, 0, 10, paintBgOff);
            paintBgOn.Color = deviceStatus.IsOn ? ColorBgOn : ColorBgOff;
            path.MoveTo(0, 0);
            path.LineTo(10, 0);
            // The three sectors cover -60 to 0, 60 to 120 and 180 to 240 degrees, so the gaps
            // between them keep the disc background colour.
            path.ArcTo(Util.SquareInCenter(10), 0, -60, false);
            path.Close();
            path.MoveTo(0, 0);
            path.LineTo(10 * MathUtil.Cos(60), 10 * MathUtil.Sin(60));
            path.ArcTo(Util.SquareInCenter(10), 60, 60, false);
            path.Close();
            path.MoveTo(0, 0);
            path.LineTo(-10, 0);
            path.ArcTo(Util.SquareInCenter(10), 180, 60, false);
            path.Close();
            // The sectors are filled first, then outlined, and the rim circle is stroked last so
            // the border stays on top of the fills.
            canvas.DrawPath(path, paintBgOn);
            canvas.DrawPath(path, paint);
            canvas.DrawCircle(0, 0, 10, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 12, 12, 12, -12);
    }

    #endregion

    #region Implementation of IDeviceElement

    public byte DefaultState { get; set; }

    #endregion

    #region Implementation of IBackgroundElement

    public SKColor ColorBgOn { get; set; }

    public SKColor ColorBgOff { get; set; }

    #endregion
}
