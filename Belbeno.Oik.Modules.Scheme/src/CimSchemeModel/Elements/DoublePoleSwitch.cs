/*
 * Draws a two-way switch with three connection circles: bottom at (0,8), left at (-8,-8) and right
 * at (8,-8). A blade or mark is chosen from a DeviceStatus built on each paint. Unreliable and
 * malfunction draw marks instead of a blade. Intermediate draws a vertical blade aimed between the
 * top circles. On or off tilts the blade from the bottom toward the right or left circle.
 */
using AppBaseNs.DataServices;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class DoublePoleSwitch : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width
    {
        get { return 24; }
    }

    public override int Height
    {
        get { return 24; }
    }

    public override bool IsRotateEnabled
    {
        get { return true; }
    }

    public override bool IsMirrorEnabled
    {
        get { return true; }
    }

    public bool IsOnByDefault { get; set; }


    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;

        UpdatePaintWeight(paint);

        // draw bottom connection circle
        canvas.DrawCircle(0, 8, 2, paint);

        // draw left connection circle
        canvas.DrawCircle(-8, -8, 2, paint);

        // draw right connection circle
        canvas.DrawCircle(8, -8, 2, paint);

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.DrawLine(0, 6, 0, -6, paint);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else
        {
            if (deviceStatus.IsOn)
            {
                // Starts just right of the bottom circle and ends beside the right circle; off
                // mirrors this to the left.
                canvas.DrawLine(1, 6, 7, -6, paint);
            }
            else
            {
                canvas.DrawLine(-1, 6, -7, -6, paint);
            }
        }

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }
}
