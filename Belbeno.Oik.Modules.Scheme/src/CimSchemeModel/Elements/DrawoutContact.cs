/*
 * Draws a single drawout contact. The lower first half at y = 8 and a connector from -8 to -2 are
 * always drawn. Under drawout checkup or maintenance painting stops there. Otherwise the second
 * half and state marks come from a DeviceStatus built per paint.
 */
using AppBaseNs.DataServices;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class DrawoutContact : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width
    {
        get { return 8; }
    }

    public override int Height
    {
        get { return 16; }
    }

    public override bool IsRotateEnabled
    {
        get { return true; }
    }

    public override bool IsMirrorEnabled
    {
        get { return false; }
    }

    public bool IsOnByDefault { get; set; }


    public override void Paint(SKCanvas canvas)
    {
        //local methods
        void DrawFirstHalfContacts(SKPaint paint) => Draw.DrawDrawoutContactDown(canvas, 0, 8, DrawoutContactParts.FirstHalf, paint);
        void DrawLastHalfContacts(float y, SKPaint paint) => Draw.DrawDrawoutContactDown(canvas, 0, y, DrawoutContactParts.LastHalf, paint);

        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, true);
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;

        UpdatePaintWeight(paint);

        //first half of the drawout contacts
        DrawFirstHalfContacts(paint);

        // connector
        canvas.DrawLine(0, -8, 0, -2, paint);

        if (deviceStatus.IsDrawoutUnderMaintenance || deviceStatus.IsDrawoutUnderCheckup)
        {
            // The early return also skips DrawDeviceMarks.
            return;
        }
        
        if (deviceStatus.IsUnreliable)
        {
            DrawLastHalfContacts(8, paint);
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawLastHalfContacts(8, paint);
            DrawFailureMark(canvas, -4, 3, 4, -3);
        }
        else
        {
            // On puts the second half at y = 8 and bridges -2 to 3. Off draws it at y = 3 with no
            // bridge, leaving the connector unjoined.
            if (deviceStatus.IsOn)
            {
                DrawLastHalfContacts(8, paint);
                canvas.DrawLine(0, -2, 0, 3, paint);
            }
            else
            {
                DrawLastHalfContacts(3, paint);
            }
        }

        DrawDeviceMarks(canvas, deviceStatus, 4, 8, 4, -8);
    }
}
