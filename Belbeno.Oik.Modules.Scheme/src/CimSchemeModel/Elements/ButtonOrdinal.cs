/*
 * Draws a 64x64 round push button. A disc of radius 32 in the border colour sits under a grey disc
 * of radius 31, leaving a one-unit rim. A face of radius 28 is shaded by device state, then device
 * marks are drawn. Only unreliability and on/off are checked.
 */
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
public class ButtonOrdinal : Element, IXyElement, IDeviceElement
{
    public override int Width => 64;
    public override int Height => 64;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;
    public bool IsOnByDefault { get; set; }
    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

        using var paint = new SKPaint();

        paint.IsStroke = false;

        paint.Color = Draw.ColorDefaultBorder;
        canvas.DrawCircle(0, 0, 32, paint);
        paint.Color = new SKColor(128, 128, 128);
        canvas.DrawCircle(0, 0, 31, paint);

        if (deviceStatus.IsUnreliable)
        {
            paint.Color = Draw.ColorUnreliable;
            canvas.DrawCircle(0, 0, 28, paint);
            // The mark radius of 14 is half the face radius.
            DrawUnreliableMark(
                canvas,
                deviceStatus,
                0,
                0,
                14);
        }
        else if (deviceStatus.IsOn)
        {
            // The gradient spans (-28,-28) to (28,28). The radius-28 face projects onto that
            // diagonal between about t=0.146 and t=0.854, so Repeat never wraps inside the face.
            // On shades from black to dark grey, and off shades from mid grey to dark grey.
            paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(-28, -28),
                        new SKPoint(28, 28),
                        new[]
                        {
                            new SKColor(0, 0, 0),
                            new SKColor(64, 64, 64),
                        },
                        new[]
                        {
                            .1f,
                            1f,
                        },
                        SKShaderTileMode.Repeat);
            canvas.DrawCircle(0, 0, 28, paint);
        }
        else
        {
            paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(-28, -28),
                        new SKPoint(28, 28),
                        new[]
                        {
                            new SKColor(128, 128, 128),
                            new SKColor(64, 64, 64),
                        },
                        new[]
                        {
                            0f,
                            .9f,
                        },
                        SKShaderTileMode.Repeat);
            canvas.DrawCircle(0, 0, 28, paint);
        }

        // Extents of 32 match half of Width and Height.
        DrawDeviceMarks(canvas, deviceStatus, 32, 32, 32, -32);
    }
}
