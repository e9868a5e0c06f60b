/*
 * Draws a grounding disconnector: a ground sign of three shrinking bars at the bottom, a lead from
 * the top edge, and a blade between them whose figure shows the device state. Paint reads the
 * style from the scene settings through DetectStyle, and PaintCertainStyle builds a DeviceStatus
 * and calls the painter for that style. The default painter draws everything in the element
 * colour. The Raldeza painter keeps the ground and outer leads in the element colour and draws the
 * contact stubs and blade in a state colour.
 */
using AppBaseNs.DataPresentation;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class GroundDisconnector : Element, IXyElement, IDeviceElement, IGroundingDeviceElement, IDependableOnTopologyElement
{
    /// <summary>
    /// Only the Raldeza painter uses these: green for off, red for on.
    /// </summary>
    private static readonly SKColor ColorGreen = new(0, 255, 0);
    private static readonly SKColor ColorRed = new(255, 0, 0);

    public override int Width => 12;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public bool IsOnByDefault { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        SettingsSchemeGroundDisconnectorStyle style = DetectStyle();

        PaintCertainStyle(canvas, style);
    }

    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeGroundDisconnectorStyle style)
    {
        DeviceStatus deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);
        if (style == SettingsSchemeGroundDisconnectorStyle.Raldeza)
        {
            PaintRaldeza(canvas, deviceStatus);
        }
        else
        {
            PaintDefaultStyle(canvas, deviceStatus);
        }
    }

    private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        // The ground bars at y = 16, 13 and 10 are 4, 8 and 12 units wide; the widest matches the
        // element's 12-unit width.
        path.MoveTo(-2, 16);
        path.LineTo(2, 16);
        path.MoveTo(-4, 13);
        path.LineTo(4, 13);
        path.MoveTo(-6, 10);
        path.LineTo(6, 10);
        path.MoveTo(0, 10);
        path.LineTo(0, 7);
        path.MoveTo(-3, 7);
        path.LineTo(3, 7);
        // The upper lead runs from the top edge (y = -16, half the 32 height) down to a contact
        // bar at y = -7, facing the lower bar at y = 7.
        path.MoveTo(0, -16);
        path.LineTo(0, -7);
        path.MoveTo(-3, -7);
        path.LineTo(3, -7);
        canvas.DrawPath(path, paint);
        // The checks run in this order, so unreliable wins over intermediate, malfunction and on;
        // anything else is drawn as the horizontal off blade.
        if (deviceStatus .IsUnreliable)
        {
            var cellSize = 6f;

            DrawUnreliableMark(canvas, deviceStatus, 0, 0, cellSize);

        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6, 6, 6, -6, paint);
            canvas.Restore();
        }
        else if (deviceStatus .IsMalfunction)
        {
            // IsNotPerpendicular picks the box: 12 by 32 (x ±6, y ±16) when true, 32 by 12 when
            // false; the device marks below use the same choice.
            if (IsNotPerpendicular)
            {
                DrawFailureMark(canvas, -6, 16, 6, -16);
            }
            else
            {
                DrawFailureMark(canvas, -16, 6, 16, -6);
            }
        }
        else if (deviceStatus .IsOn)
        {
            canvas.DrawLine(0, -5, 0, 5, paint);
        }
        else
        {
            canvas.DrawLine(-6, 0, 6, 0, paint);
        }
        if (IsNotPerpendicular)
        {
            DrawDeviceMarks(canvas, deviceStatus, 6, 16, 6, -16);
        }
        else
        {
            DrawDeviceMarks(canvas, deviceStatus, 16, 6, 16, -6);
        }
    }

    private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        path.MoveTo(-2, 16);
        path.LineTo(2, 16);
        path.MoveTo(-4, 13);
        path.LineTo(4, 13);
        path.MoveTo(-6, 10);
        path.LineTo(6, 10);
        path.MoveTo(0, 10);
        // The lower stub stops at y = 9 here; the part from 9 to 7 is drawn later in the state
        // colour.
        path.LineTo(0, 9);
        path.MoveTo(0, -16);
        path.LineTo(0, -9);
        canvas.DrawPath(path, paint);
        if (deviceStatus .IsUnreliable)
        {
            paint.Color = Draw.ColorUnreliableRaldeza;
        }
        else if (deviceStatus .IsOn)
        {
            paint.Color = ColorRed;
        }
        else if (deviceStatus .IsOff)
        {
            paint.Color = ColorGreen;
        }
        else
        {
            paint.Color = Color;
        }
        // Reset is needed: without it the second DrawPath would repaint the ground bars and leads
        // in the state colour.
        path.Reset();
        path.MoveTo(0, 9);
        path.LineTo(0, 7);
        path.MoveTo(0, -9);
        path.LineTo(0, -7);
        path.MoveTo(-3, -7);
        path.LineTo(3, -7);
        canvas.DrawPath(path, paint);
        if (deviceStatus .IsUnreliable)
        {
            var cellSize = 6f;

            DrawUnreliableMark(canvas, deviceStatus, 0, 0, cellSize, SKColor.Empty, Draw.ColorUnreliableRaldeza);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6, 6, 6, -6, paint);
            canvas.Restore();
        }
        else if (deviceStatus .IsMalfunction)
        {
            if (IsNotPerpendicular)
            {
                DrawFailureMark(canvas, -6, 16, 6, -16);
            }
            else
            {
                DrawFailureMark(canvas, -16, 6, 16, -6);
            }
        }
        else if (deviceStatus .IsOn)
        {
            // On: one line from y = -7 to 7 joins both stubs. Off, below: a slanted line runs from
            // the upper stub end to (6, 7), clear of the lower stub at x = 0.
            canvas.DrawLine(0, -7, 0, 7, paint);
        }
        else
        {
            canvas.DrawLine(0, -7, 6, 7, paint);
        }
        if (IsNotPerpendicular)
        {
            DrawDeviceMarks(canvas, deviceStatus, 6, 16, 6, -16);
        }
        else
        {
            DrawDeviceMarks(canvas, deviceStatus, 16, 6, 16, -6);
        }
    }

    private SettingsSchemeGroundDisconnectorStyle DetectStyle()
    {
        var settings = Scene.SchemeSettings;

        return settings.SchemeGroundDisconnectorStyle;
    }
}
