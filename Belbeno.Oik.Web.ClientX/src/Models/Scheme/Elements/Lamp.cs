/*
 * Draws a 16×16 round signal lamp whose fill shows the device state derived from the status
 * signal, the bindings and DefaultState. The lamp has a grey rim of radius 8. In the normal case,
 * the inner disc of radius 6 is shaded in ColorOn or ColorOff with a white highlight. If the
 * status is unreliable, the disc is filled with the unreliable colour and marked instead.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Lamp : Element, IXyElement, IDeviceElement
{
    public override int Width => 16;
    public override int Height => 16;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;

    public byte DefaultState { get; set; }
    public SKColor ColorOn { get; set; }
    public SKColor ColorOff { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, false);

        // Рисуем обрамление
        using (var paint = new SKPaint())
        using (var brush = new SKPaint())
        {
            paint.Color = Draw.ColorDefaultBorder;
            paint.IsStroke = true;
            brush.Color = new SKColor(192, 192, 192);
            brush.IsStroke = false;

            canvas.DrawCircle(0, 0, 8, brush);
            canvas.DrawCircle(0, 0, 8, paint);

            if (status.IsUnreliable)
            {
                brush.Color = Draw.ColorUnreliable;
                canvas.DrawCircle(0, 0, 6, brush);
                DrawUnreliableMark(canvas, status, 0, 0, 6, null, null);
            }
            else
            {
                var lampPos = new SKPoint(0, 0);
                // The highlight centre is offset 3 units up and left of the lamp centre, giving a
                // lit-from-top-left look.
                var lampGlowPos = lampPos - new SKPoint(3, 3);
                var lampCurrentColor = status.IsOn ? ColorOn : ColorOff;

                // The gradient runs from a radius-1 circle at the highlight to a radius-6 circle
                // at the centre. It is white at stop 0 and reaches the lamp colour at 0.25, then
                // Clamp holds the lamp colour across the rest of the disc.
                brush.Shader = SKShader.CreateTwoPointConicalGradient(
                    lampGlowPos, 1,
                    lampPos, 6,
                    new SKColor[] { SKColors.White, lampCurrentColor },
                    [0, 0.25f],
                    SKShaderTileMode.Clamp);

                canvas.DrawCircle(0, 0, 6, brush);
            }

            // The inner outline is drawn after both branches, so it stays on top of the fill.
            canvas.DrawCircle(0, 0, 6, paint);
        }

        DrawDeviceMarks(canvas, status, 6, 6, 6, -6);
    }
}
