/*
 * Draws a fuse-disconnector symbol around the origin of a SkiaSharp canvas, in one of two styles
 * read from the scene settings on every paint. Paint gets the style through DetectStyle and hands
 * it to PaintCertainStyle. PaintCertainStyle builds a DeviceStatus from MainTmStatus, Bindings and
 * IsOnByDefault and passes it to the painter for that style. Both painters draw the same end caps
 * and state figure and finish with device marks; the Raldeza painter also colours the symbol by
 * state.
 */
using AppBaseNs.DataPresentation;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class FuseDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    /// <summary>
    /// Used only by the Raldeza painter: pure green marks an off device, pure red an on one.
    /// </summary>
    private static readonly SKColor ColorGreen = new(0, 255, 0);
    private static readonly SKColor ColorRed = new(255, 0, 0);

    public override int Width => 12;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;
    public bool IsOnByDefault { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        SettingsSchemeFuseDisconnectorStyle style = DetectStyle();

        PaintCertainStyle(canvas, style);
    }

    /// <summary>
    /// Public so a caller can paint with a given style whatever the scene setting says; the status
    /// is rebuilt on each call, so a changed state shows on the next paint.
    /// </summary>
    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeFuseDisconnectorStyle style)
    {
        DeviceStatus deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);
        // Any style value other than Raldeza falls back to the default drawing.
        if (style == SettingsSchemeFuseDisconnectorStyle.Raldeza)
        {
            PaintRaldeza(canvas, deviceStatus);
        }
        else
        {
            PaintDefault(canvas, deviceStatus);
        }
    }

    private void PaintDefault(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        // The end caps at y = -8 and 8 sit on the top and bottom edges of the 12 by 16 box.
        canvas.DrawLine(-4, -8, 4, -8, paint);
        canvas.DrawLine(-4, 8, 4, 8, paint);
        // The checks run in this order, so unreliable wins over intermediate, malfunction and on;
        // a status matching none of them is drawn as off.
        if (deviceStatus .IsUnreliable)
        {
            var cellSize = 6f;

            DrawUnreliableMark(canvas, deviceStatus, 0, 0, cellSize);
        }
        else if (deviceStatus.IsIntermediate)
        {
            // Save and Restore keep the turn by -RotateAngle + 45 degrees from reaching the device
            // marks drawn after this branch.
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle + 45);
            Draw.DrawRectInCenter(canvas, 3, 5, paint);
            canvas.DrawLine(0, -5, 0, 5, paint);
            canvas.Restore();
        }
        else if (deviceStatus .IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else if (deviceStatus .IsOn)
        {
            Draw.DrawRectInCenter(canvas, 3, 5, paint);
            canvas.DrawLine(0, -5, 0, 5, paint);
        }
        else
        {
            // Off: the rectangle arguments are swapped against the on case, and the line runs
            // across from x = -5 to 5 instead of down.
            Draw.DrawRectInCenter(canvas, 5, 3, paint);
            canvas.DrawLine(-5, 0, 5, 0, paint);
        }
        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }

    private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        // In Raldeza style the state sets the colour of the whole symbol: red for on, green for
        // off, the element colour for anything else.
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
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        canvas.DrawLine(-4, -8, 4, -8, paint);
        canvas.DrawLine(-4, 8, 4, 8, paint);
        if (deviceStatus .IsUnreliable)
        {
            var cellSize = 6f;

            // An empty fill colour is passed with the Raldeza unreliable colour so the mark
            // matches the symbol's colour.
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, cellSize, SKColor.Empty, Draw.ColorUnreliableRaldeza);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle + 45);
            Draw.DrawRectInCenter(canvas, 3, 5, paint);
            canvas.DrawLine(0, -5, 0, 5, paint);
            canvas.Restore();
        }
        else if (deviceStatus .IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else if (deviceStatus .IsOn)
        {
            Draw.DrawRectInCenter(canvas, 3, 5, paint);
            canvas.DrawLine(0, -5, 0, 5, paint);
        }
        else
        {
            Draw.DrawRectInCenter(canvas, 5, 3, paint);
            canvas.DrawLine(-5, 0, 5, 0, paint);
        }
        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }

    /// <summary>
    /// Read anew on each paint, so a change to the scene setting shows on the next redraw.
    /// </summary>
    private SettingsSchemeFuseDisconnectorStyle DetectStyle()
    {
        var settings = Scene.SchemeSettings;

        return settings.SchemeFuseDisconnectorStyle;
    }
}
