/*
 * Draws a lamp as a grey disc of radius 8 holding an inner disc of radius 6, whose fill shows the
 * device state from a DeviceStatus built on each paint.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Lamp : Element, IXyElement, IDeviceElement
{
    public override int Width => 16;

    public override int Height => 16;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public bool IsOnByDefault { get; set; }

    public SKColor ColorOn { get; set; }

    public SKColor ColorOff { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        DeviceStatus deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);
        using (var paint = new SKPaint())
        using (var shadePaint = new SKPaint())
        {
            paint.Color = Draw.ColorDefaultBorder;
            paint.IsStroke = true;
            shadePaint.Color = new SKColor(192, 192, 192);
            shadePaint.IsStroke = false;
            canvas.DrawCircle(0, 0, 8, shadePaint);
            canvas.DrawCircle(0, 0, 8, paint);
            if (deviceStatus .IsUnreliable)
            {
               shadePaint.Color = Draw.ColorUnreliable;
                canvas.DrawCircle(0, 0, 6, shadePaint);
                DrawUnreliableMark(canvas, deviceStatus , 0, 0, 6);
                
            }
            else
            {
                // The gradient runs from a circle of radius 1 at (-3, -3) to one of radius 6 at
                // the centre. Positions 0 and 1 × (1/2) / 2 = 0.25 put white at the highlight and
                // blend into the main colour, which Clamp holds out to the edge.
                var start = new SKPoint(0f, 0f);
                var end = start - new SKPoint(3f, 3f);
                // Only IsOn picks ColorOn; any other state gets ColorOff.
                var mainColor = deviceStatus.IsOn ? ColorOn : ColorOff;
                SKColor[] colors = { SKColors.White, mainColor };
                float[] positions = { 0f, 1f * (1f / 2f) / 2f };
                shadePaint.Shader = SKShader.CreateTwoPointConicalGradient(end, 1f, start, 6f, colors, positions, SKShaderTileMode.Clamp);
                canvas.DrawCircle(0, 0, 6, shadePaint);
            }
            canvas.DrawCircle(0, 0, 6, paint);
            DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
        }
    }
}
