/*
 * Draws a rotatable drawout contact pair whose movable halves show the device state. Paint always
 * draws the fixed first halves at the top and bottom edges. Under maintenance or checkup it stops
 * there. Otherwise it checks unreliable, then malfunction, then on/off, and draws the second
 * halves and a bar or mark. Second halves sit at x=0, or at x=8 when the device is off, and device
 * marks are drawn last.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Chassis : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public byte DefaultState { get; set; }

    public override int Width => 8;

    public override int Height => 48;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, true);

        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        DrawFirstHalf(canvas, paint);

        // This returns before DrawDeviceMarks, so these two drawout states show open contacts and
        // no device marks at all.
        if (deviceStatus.IsDrawoutUnderMaintenance || deviceStatus.IsDrawoutUnderCheckup)
        {
            return;
        }

        // The order of these checks sets the precedence: unreliable beats malfunction, which beats
        // on/off.
        if (deviceStatus.IsUnreliable)
        {
            DrawSecondHalf(0, canvas, paint);
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawSecondHalf(0, canvas, paint);
            // The failure mark spans the gap between the contacts from (-4,19) to (4,-19).
            DrawFailureMark(canvas, -4, 19, 4, -19);
        }
        else if (deviceStatus.IsOn)
        {
            DrawSecondHalf(0, canvas, paint);
            canvas.DrawLine(0, -19, 0, 19, paint);
        }
        else
        {
            // Off: the second halves and the bar shift 8 units right, visibly apart from the first
            // halves at x=0.
            DrawSecondHalf(8, canvas, paint);
            canvas.DrawLine(8, -19, 8, 19, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 4, 24, 4, -24);
    }

    /// <summary>
    /// The first halves sit at y=-24 and y=24, the top and bottom edges of the 48-unit height.
    /// </summary>
    private static void DrawFirstHalf(SKCanvas canvas, SKPaint paint)
    {
        Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.FirstHalf, paint);
        Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.FirstHalf, paint);
    }

    private static void DrawSecondHalf(float x, SKCanvas canvas, SKPaint paint)
    {
        Draw.DrawDrawoutContactUp(canvas, x, -24, Util.DrawoutContactParts.LastHalf, paint);
        Draw.DrawDrawoutContactDown(canvas, x, 24, Util.DrawoutContactParts.LastHalf, paint);
    }
}
