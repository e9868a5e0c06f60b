/*
 * Paints a single drawout contact. It always draws the first half of a downward contact at y 8 and
 * a lead from y -8 to -2. The last half and any status mark depend on a DeviceStatus, and checkup
 * or maintenance stop drawing right after the first half.
 */
using static System.Net.Mime.MediaTypeNames;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class DrawoutContact : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    #region Properties, indexers

    public byte DefaultState { get; set; } = 0;

    #endregion

    #region Public and private methods

	public override int Width => 8;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;


    public override void Paint(SKCanvas canvas)
    {
        // True is passed as the last argument, as in the other drawout elements, which exposes the
        // drawout flags.
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, true);

        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        void DrawFirstHalfContacts(SKPaint paint)
        {
            Draw.DrawDrawoutContactDown(canvas, 0, 8f, DrawoutContactParts.FirstHalf, paint);
        }

        DrawFirstHalfContacts(paint);
        canvas.DrawLine(0, -8f, 0, -2f, paint);

        // This early return also skips DrawDeviceMarks at the end.
        if (status.IsDrawoutUnderMaintenance || status.IsDrawoutUnderCheckup)
            return;

        // Unreliable, malfunction and on all draw the last half in place at y 8; only their marks
        // differ.
        if (status.IsUnreliable)
        {
            Draw.DrawDrawoutContactDown(canvas, 0, 8f, DrawoutContactParts.LastHalf, paint);
            DrawUnreliableMark(canvas, status, 0, 0, 6);
        }
        else if (status.IsMalfunction)
        {
            Draw.DrawDrawoutContactDown(canvas, 0, 8f, DrawoutContactParts.LastHalf, paint);
            DrawFailureMark(canvas, -4, 3, 4, -3);
        }
        else if (status.IsOn)
        {
            Draw.DrawDrawoutContactDown(canvas, 0, 8f, DrawoutContactParts.LastHalf, paint);
            // When on, the lead is extended from y -2 to 3 so it joins the contact.
            canvas.DrawLine(0, -2f, 0, 3f, paint);
        }
        else
        {
            // When off, the last half is drawn at y 3 instead of 8, a 5-unit shift toward the
            // lead, and no joining line is drawn.
            Draw.DrawDrawoutContactDown(canvas, 0, 3f, DrawoutContactParts.LastHalf, paint);
        }
        // The device marks go at x 4, in line with the element's ends at y 8 and -8.
        DrawDeviceMarks(canvas, status, 4, 8, 4, -8);
    }

    #endregion
}
