/*
 * Draws a pump as a circle of radius 16 whose look follows the device state built from the scene,
 * the main telemetry status, the bindings and DefaultState. An unreliable or malfunctioning state
 * gets its own mark, and an on state fills the circle. Every state then gets a stroked outline and
 * the shared device marks.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Насос
/// </summary>
public class Pump : Element, IXyElement, IDeviceElement
{
    public override int Width => 32;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public byte DefaultState { get; set; } = 0;


    public override void Paint(SKCanvas canvas)
    {
        DeviceStatus deviceStatus = new(Scene, MainTmStatus, Bindings, DefaultState);

        using var paint = new SKPaint();

        paint.Color = Draw.ColorProcessDevice;

        void DrawOutline() => canvas.DrawCircle(0, 0, 16, paint);

        if (deviceStatus.IsUnreliable)
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 16);
        else if (deviceStatus.IsMalfunction)
            DrawFailureMark(canvas, -16, 16, 16, -16);
        else if (deviceStatus.IsOn)
        {
            paint.Style = SKPaintStyle.Fill;
            DrawOutline();
        }
        // The style is switched back to stroke after the optional fill, so the outline is drawn in
        // every branch and lies over whatever mark came before it.
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        DrawOutline();

        DrawDeviceMarks(canvas, deviceStatus, 16, 16, 16, -16);
    }
}
