/*
 * Draws a 92x122 panel with a round red button in its upper part. Two stacked rounded rectangles
 * form the body. A circle of radius 18 at (0,-16) is then shaded by device state, followed by
 * device marks. Only unreliability and on/off are checked, and IsMalfunction is not read.
 */
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
public class ButtonRed : Element, IXyElement, IDeviceElement
{
    public override int Width => 92;
    public override int Height => 122;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;
    public bool IsOnByDefault { get; set; }
    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

        using var paint = new SKPaint();

        paint.IsStroke = false;

        paint.Color = new SKColor(153, 153, 153);
        // 46 and 61 are half of Width and Height. The border-coloured rectangle drawn next uses
        // arguments one unit smaller and is painted over this grey one.
        canvas.DrawRoundRect(46f.RectInCenter(61), 4, 4, paint);
        paint.Color = Draw.ColorDefaultBorder;
        canvas.DrawRoundRect(45f.RectInCenter(60), 4, 4, paint);

        if (deviceStatus.IsUnreliable)
        {
            paint.Color = Draw.ColorUnreliable;
            canvas.DrawCircle(0, -16, 18, paint);
            // The mark is centred on the button and uses half the button's radius.
            DrawUnreliableMark(
                canvas,
                deviceStatus,
                0,
                -16,
                9);
        }
        else if (deviceStatus.IsOn)
        {
            var center = new SKPoint(0, -16);
            // The gradient endpoints are the button centre ±18, the corners of its bounding box.
            // The circle projects onto that diagonal between about t=0.146 and t=0.854, so Repeat
            // never wraps. On runs from dark red to lighter red, and off runs from pale pink to
            // the same lighter red.
            paint.Shader = SKShader.CreateLinearGradient(
                        center - new SKPoint(18, 18),
                        center + new SKPoint(18, 18),
                        new[]
                        {
                            new SKColor(183, 28, 28),
                            new SKColor(239, 83, 80),
                        },
                        new[]
                        {
                            .1f,
                            1f,
                        },
                        SKShaderTileMode.Repeat);
            canvas.DrawCircle(center, 18, paint);
        }
        else
        {
            var center = new SKPoint(0, -16);
            paint.Shader = SKShader.CreateLinearGradient(
                        center - new SKPoint(18, 18),
                        center + new SKPoint(18, 18),
                        new[]
                        {
                            new SKColor(239, 154, 154),
                            new SKColor(239, 83, 80),
                        },
                        new[]
                        {
                            0f,
                            .9f,
                        },
                        SKShaderTileMode.Repeat);
            canvas.DrawCircle(center, 18, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 46, 61, 46, -61);
    }
}
