/*
 * Draws a red push button as a grey rounded rectangle, a slightly smaller one in the default
 * border color over it, and a round cap of radius 18 centred at (0,-16) whose shading shows the
 * device state. The values 46 and 61 passed to RectInCenter and DrawDeviceMarks are half of Width
 * 92 and Height 122.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class ButtonRed : Element, IXyElement, IDeviceElement
{
    public byte DefaultState { get; set; }

    public override int Width => 92;

    public override int Height => 122;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState);

        using var paint = new SKPaint();

        paint.IsStroke = false;
        paint.Color = new SKColor(153, 153, 153);
        canvas.DrawRoundRect(Util.RectInCenter(46, 61), 4, 4, paint);

        // This is drawn over the grey rectangle, which is larger by one in each argument, so the
        // grey shows as a thin rim around it.
        paint.Color = Draw.ColorDefaultBorder;
        canvas.DrawRoundRect(Util.RectInCenter(45, 60), 4, 4, paint);

        if (deviceStatus.IsUnreliable)
        {
            paint.Color = Draw.ColorUnreliable;
            canvas.DrawCircle(0, -16, 18, paint);
            DrawUnreliableMark(canvas, deviceStatus, 0, -16, 9);
        }
        else if (deviceStatus.IsOn)
        {
            var point = new SKPoint(0, -16);
            // The on state uses a deeper red from 0.1 to 1. Clamp keeps the end colors beyond the
            // gradient's endpoints, which sit at the corners of the cap's bounding square.
            paint.Shader = SKShader.CreateLinearGradient(point - new SKPoint(18, 18), point + new SKPoint(18, 18), [new SKColor(183, 28, 28), new SKColor(239, 83, 80)], [0.1f, 1f], SKShaderTileMode.Clamp);
            canvas.DrawCircle(point, 18, paint);
        }
        else
        {
            var point = new SKPoint(0, -16);
            // The off state runs from a pale red to the same bright red, so the cap looks lighter
            // than when on.
            paint.Shader = SKShader.CreateLinearGradient(point - new SKPoint(18, 18), point + new SKPoint(18, 18), [new SKColor(239, 154, 154), new SKColor(239, 83, 80)], [0f, 0.9f], SKShaderTileMode.Clamp);
            canvas.DrawCircle(point, 18, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 46, 61, 46, -61);
    }
}
