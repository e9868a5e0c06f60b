/*
 * Draws a large round button as three circles: a rim of radius 32 matching the 64-unit size, a
 * grey ring of radius 31, and a face of radius 28 filled by state from DeviceStatus. On uses a
 * darker gradient than off, and unreliable a flat unreliable colour with a mark of half the face
 * radius.
 */
#region References

using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;

#endregion

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class ButtonOrdinal : Element, IXyElement, IDeviceElement
{
    public override int Width => 64;

    public override int Height => 64;

    public override bool IsRotateEnabled => default;

    public override bool IsMirrorEnabled => default;

    #region Implementation of IDeviceElement

    public byte DefaultState { get; set; }

    #endregion

    #region Overrides of Element

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus,
            Bindings, DefaultState, default);
        using var paint = new SKPaint();
        paint.IsStroke = default;
        paint.Color = Draw.ColorDefaultBorder;
        canvas.DrawCircle(0, 0, 32, paint);
        paint.Color = new SKColor(128, 128, 128);
        canvas.DrawCircle(0, 0, 31, paint);
        if (deviceStatus.IsUnreliable)
        {
            paint.Color = Draw.ColorUnreliable;
            canvas.DrawCircle(0, 0, 28, paint);
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 14);
        }
        else if (deviceStatus.IsOn)
        {
            // Across the face, the gradient position is (x + y + 56) / 112, about 0.15 to 0.85 for
            // radius 28, so the repeat mode never shows.
            paint.Shader = SKShader.CreateLinearGradient(new SKPoint(-28, -28), new SKPoint(28, 28),
                new SKColor[] { new(0, 0, 0), new(64, 64, 64) }, new[] { 0.1f, 1 }, SKShaderTileMode.Repeat);
            canvas.DrawCircle(0, 0, 28, paint);
        }
        else
        {
            paint.Shader = SKShader.CreateLinearGradient(new SKPoint(-28, -28), new SKPoint(28, 28),
                new SKColor[] { new(128, 128, 128), new(64, 64, 64) }, new[] { 0f, 0.9f }, SKShaderTileMode.Repeat);
            canvas.DrawCircle(0, 0, 28, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 32, 32, 32, -32);
    }

    #endregion
}
