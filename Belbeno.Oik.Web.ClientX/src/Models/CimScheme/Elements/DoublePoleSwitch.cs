/*
 * Draws a double-pole switch, 24 by 24 and mirrorable, as a common contact circle at (0, 8) and
 * two pole circles at (-8, -8) and (8, -8), with the blade showing the state. The intermediate
 * state draws a vertical line that reaches neither pole.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DoublePoleSwitch : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 24; 

    public override int Height => 24; 

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => true;

    public bool IsOnByDefault { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);

        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        canvas.DrawCircle(0f, 8f, 2f, paint);
        canvas.DrawCircle(-8f, -8f, 2f, paint);
        canvas.DrawCircle(8f, -8f, 2f, paint);

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.DrawLine(0f, 6f, 0f, -6f, paint);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else
        {
            // On runs the blade from (1, 6) to (7, -6), from the common circle towards the right
            // pole. Off mirrors it towards the left pole.
            if (deviceStatus.IsOn)
                canvas.DrawLine(1f, 6f, 7f, -6f, paint);
            else
                canvas.DrawLine(-1f, 6f, -7f, -6f, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);
    }
}
