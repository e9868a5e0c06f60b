/*
 * Draws one withdrawable contact, 8 by 16. A fixed upper part is the first half of a contact at y
 * 8 with a lead from y -8 to -2, and a lower part is set by state. Under checkup or maintenance
 * the method returns after the fixed part, skipping the device marks. Otherwise the last half is
 * drawn at y 8, or at y 3 when off, and the on state adds a line from -2 to 3.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DrawoutContact : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 8; 

    public override int Height => 16; 

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public bool IsOnByDefault { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, true);

        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        DrawTopContact(paint);
        canvas.DrawLine(0, -8, 0, -2, paint);

        if (deviceStatus.IsDrawoutUnderMaintenance || deviceStatus.IsDrawoutUnderCheckup)
        {
            return;
        }
        else if (deviceStatus.IsUnreliable)
        {
            DrawBottomContactFull(8f, paint);
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawBottomContactFull(8f, paint);
            DrawFailureMark(canvas, -4f, 3f, 4f, -3f);
        }
        else if (deviceStatus.IsOn)
        {
            DrawBottomContactFull(8f, paint);
            canvas.DrawLine(0f, -2f, 0f, 3f, paint);
        }
        else
        {
            DrawBottomContactFull(3f, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 4f, 8f, 4f, -8f);

        // Both local helpers call DrawDrawoutContactDown at x 0 and differ only in y and the part
        // drawn.
        void DrawTopContact(SKPaint paint)
            => Draw.DrawDrawoutContactDown(canvas, 0, 8, Util.DrawoutContactParts.FirstHalf, paint);

        void DrawBottomContactFull(float y, SKPaint paint)
            => Draw.DrawDrawoutContactDown(canvas, 0, y, Util.DrawoutContactParts.LastHalf, paint);
    }
}
