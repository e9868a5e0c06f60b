/*
 * Paints a two-pole switch with contact circles at (0,8), (-8,-8) and (8,-8). A blade's position
 * and angle, built from the element's DeviceStatus, show whether it is on, off or in between.
 * Unreliable and malfunction states replace the blade with their marks. It allows both rotation
 * and mirroring.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Выключатель двухполюсный
/// </summary>
public class DoublePoleSwitch: Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 24;
    public override int Height => 24;
    
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => true;

    #region "Props"
    
    public byte DefaultState { get; set; }
    #endregion

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState);
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            canvas.DrawCircle(0, 8, 2, paint); // верхний
            canvas.DrawCircle(-8, -8, 2, paint); // нижний левый 
            canvas.DrawCircle(8, -8, 2, paint); // нижний правый 

            if (deviceStatus.IsUnreliable)
            {
                DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
            }
            else if (deviceStatus.IsIntermediate)
            {
                // Blade ends at ±6 stop on the circle edges. Intermediate points straight between
                // the contacts, on leans from (1,6) to the right contact's edge at (7,-6), and off
                // mirrors this towards the left contact.
                canvas.DrawLine(0, 6, 0, -6, paint);
            }
            else if (deviceStatus.IsMalfunction)
            {
                DrawFailureMark(canvas, -8, 8, 8, -8);
            }
            else if (deviceStatus.IsOn)
            {
                canvas.DrawLine(1, 6, 7, -6, paint);
            }
            else
            {
                canvas.DrawLine(-1, 6, -7, -6, paint);
            }

            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }
    }
}
